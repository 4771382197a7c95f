//indexes text group 4; a slot item fits the equipment whose subclass is in its [applyItemSubClassMin, applyItemSubClassMax]
//values as the screens name them: ZhuangBei's supporter tabs 7 and 8, the sort popup's 5, 8, 19 and 10, 11, 12
public enum InvItemSubClass
{
	NONE,
	WEAPON,
	HELMET,
	BODY_ARMOR,
	LEG_ARMOR,
	ACCESSORY,
	SHIELD,
	SUPPORTER_WEAPON,
	SUPPORTER_ACCESSORY,
	HAND_W = WEAPON,	//weapon held in hand
	FOOD_HP = 10,
	FOOD_MP,
	FOOD_REVIVE,
	SLOT_ITEM = 19
}
