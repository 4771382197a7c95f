/*
 * NPC record holding rewards, AI settings, replacement part meshes and a radar marker.
 */
using UnityEngine;

[AddComponentMenu("staticRes/NPCInfo")]
public class NPCInfo : CharInfo {
	public int exp;
	public int cash;
	public int fame;
	public NPCAiInfo aiPara;
	public SkinnedMeshRenderer[] changePartPrefabs;
	public GUITexture radarObjectPrefab;
}
