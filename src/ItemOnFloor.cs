/*
 * A pickup that, when a player unit enters its trigger, grants whatever prizes are set: an item,
 * an item quantity, a resource amount and a skill event. It then spawns an optional prefab, plays
 * its animation, marks itself claimed and destroys its object 0.1 seconds later.
 */
using UnityEngine;

[AddComponentMenu("battle field/ItemOnFloor")]
public class ItemOnFloor : MonoBehaviour {
	public Transform unlockPrefab;
	public InvItemData prizeItemData;
	public InvItemInfo prizeItemInfo;
	public int prizeItemQty = 0;
	public Inventory.QuantityResourceEnum prizeResouceType;
	public int prizeResourceQty = 0;
	private SkillInfo prizeSkillInfo = null;
	/// <summary>
	/// Set after the first player pickup, so any trigger entry during the 0.1 second delay before
	/// destruction grants nothing.
	/// </summary>
	private bool claimed = false;
	
	public bool Claimed {
		get { return this.claimed; }
		set { this.claimed = value; }
	}
	
	public SkillInfo PrizeSkillInfo
	{
		get { return this.prizeSkillInfo; }
		set { this.prizeSkillInfo = value; }
	}
	
	void OnTriggerEnter(Collider hitCollider) {
		if(!claimed) {
			Unit unitRef;
			
			unitRef = Unit.getUnit(hitCollider);
			if(unitRef != null && unitRef.isPlayer()) {
				if(prizeItemData != null) {
					Inventory.mainInstance.addInvItem(prizeItemData, true);
				}
				if(prizeItemInfo != null && prizeItemQty > 0) {
					// Quantity items receive prizeItemQty as their count, while any other item is
					// added once and prizeItemQty is passed as the third argument.
					if(InvItemInfo.isQtyItem(prizeItemInfo.itemClass)) {
						Inventory.mainInstance.addInvItemQty(prizeItemInfo, prizeItemQty, 0, true);
					} else {
						Inventory.mainInstance.addInvItemQty(prizeItemInfo, 1, prizeItemQty, true);
					}
				}
				if(prizeResouceType != Inventory.QuantityResourceEnum.NONE && prizeResourceQty != 0) {
					Inventory.mainInstance.addQuantityResource(prizeResouceType, prizeResourceQty);
				}
				if(this.prizeSkillInfo != null) {
					unitRef.executeSkillEvent(prizeSkillInfo, 0f, 5f);
				}
				if(unlockPrefab != null) {
					Instantiate(unlockPrefab, transform.position, transform.rotation);
				}
				if(animation != null) {
					animation.Play();
				}
				claimed = true;
				Destroy(gameObject, 0.1f);
			}
		}
	}
}
