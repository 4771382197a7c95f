//indexes text group 4; a slot item fits the equipment whose subclass is in its [applyItemSubClassMin, applyItemSubClassMax]
public enum InvItemSubClass
{
	NONE,
	WEAPON,
	HELMET,
	BODY_ARMOR,
	LEG_ARMOR,
	ACCESSORY,
	SUPPORTER_WEAPON,
	SUPPORTER_ACCESSORY,
	SHIELD,
	HAND_W = WEAPON,	//weapon held in hand
	FOOD_HP = SHIELD + 1,
	FOOD_MP,
	FOOD_REVIVE,
	SLOT_ITEM
}
