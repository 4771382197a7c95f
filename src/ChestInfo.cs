/*
 * Describes a chest and its prize, and places a copy of the chest in the scene.
 */
using UnityEngine;

/// <summary>
/// 宝箱データ: the chest an EnemySpawnEvent drops and what it holds
/// </summary>
[AddComponentMenu("staticRes/ChestInfo")]
public class ChestInfo : MonoBehaviour {
	public ItemOnFloor chestPrefab;
	public InvItemInfo prizeItemInfo;
	public int prizeItemQty = 0;
	public Inventory.QuantityResourceEnum prizeResouceType;
	public int prizeResourceQty = 0;
	public SkillInfo prizeSkillInfo;
	
	public ItemOnFloor spawn(Vector3 pos, Quaternion rot) {
		if(chestPrefab == null) {
			return null;
		}
		// The prefab must carry an ItemOnFloor, and the new chest receives this info's prize
		// fields; a missing prefab returns null.
		ItemOnFloor chest = Instantiate(chestPrefab, pos, rot) as ItemOnFloor;
		chest.prizeItemInfo = prizeItemInfo;
		chest.prizeItemQty = prizeItemQty;
		chest.prizeResouceType = prizeResouceType;
		chest.prizeResourceQty = prizeResourceQty;
		chest.PrizeSkillInfo = prizeSkillInfo;
		return chest;
	}
}
