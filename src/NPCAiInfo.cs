/*
 * Holds one NPCAiPara record as a component on an object.
 */
using UnityEngine;

[AddComponentMenu("staticRes/NPCAiInfo")]
public class NPCAiInfo : MonoBehaviour
{
	public NPCAiPara paraRec;
}
