using UnityEngine;

[AddComponentMenu("staticRes/InvItemInfo")]
public class InvItemInfo : MonoBehaviour, IIndexedInfo
{
	public int itemId;
	public int itemNameId;
	public InvItemClass itemClass;
	public InvItemSubClass itemSubClass;
	public WeaponType weaponType;
	public int rare;
	public int minLevel;
	public int maxQuality;
	public int maxSlot;

	public Texture2D iconTexture;
	public Texture2D cardGraphic;

	//equipment and slot item: modifiers of the wearer
	public UnitAttribModifierInfo[] unitAttribModifiers = new UnitAttribModifierInfo[0];
	//slot item: the equipment subclasses it fits in
	public InvItemSubClass applyItemSubClassMin;
	public InvItemSubClass applyItemSubClassMax;

	//food: effect when used in battle
	public ImmediateEffect[] immediateEffects = new ImmediateEffect[0];
	public Transform useParticleEffect;
	public float itemCoolDown;

	//mod exp needed for an equipment to go from mod level i to i+1
	public static int[] modExpTable = new int[] {
		100,  150,  210,  280,  360,   450,   550,   660,   780,   910,
		1050, 1200, 1360, 1530, 1710,  1900,  2100,  2310,  2530,  2760,
		3000, 3250, 3510, 3780, 4060,  4350,  4650,  4960,  5280,  5610,
		5950, 6300, 6660, 7030, 7410,  7800,  8200,  8610,  9030,  9460};

	int IIndexedInfo.InfoId
	{
		get{	return itemId;	}
	}

	//items of these classes are kept as one stack with a quantity
	public static bool isQtyItem( InvItemClass itemClass )
	{
		return itemClass == InvItemClass.FOOD || itemClass == InvItemClass.SLOT_ITEM
			|| itemClass == InvItemClass.MATERIAL || itemClass == InvItemClass.QUEST;
	}

}
