/*
 * Holds one buff's settings: the attribute it changes, by how much, for how long, and how it is
 * shown. Two buffs collide when type, collision group and value sign match, with zero counting as
 * positive.
 */
using UnityEngine;

[AddComponentMenu("staticRes/BuffInfo")]
public class BuffInfo : MonoBehaviour
{
	public UnitAttribModifierEnum modifierType;
	
	public int modifierValue = 0;
	
	public float duration = 0;
	
	public int collisionGroup = 0;
	
	public int cleanLevel = 0;
	
	public bool keepAtDead = false;
	
	public Texture2D icon = null;
	
	public Transform attachmentPrefab = null;
	
	public string attachBoneName = null;
	
	public bool isColliding(BuffInfo otherBuffInfo)
	{
		return modifierType == otherBuffInfo.modifierType && collisionGroup == otherBuffInfo.collisionGroup && (modifierValue >= 0) == (otherBuffInfo.modifierValue >= 0);
	}
}
