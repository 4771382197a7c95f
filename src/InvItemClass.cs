/// <summary>
/// Item kinds; every kind but EQUIP stacks by quantity, per isQtyItem.
/// </summary>
public enum InvItemClass
{
	EQUIP,
	FOOD,
	SLOT_ITEM,
	MATERIAL,
	QUEST
}
