//attributes of a unit in battle
[System.Serializable]
public class UnitAttrib
{
	/// <summary>
	/// Each of the nine fields is a whole-number stat. resetSafeValue, copyValues, add and
	/// applyModifier each name every field by hand, so a new field has to be added to all four.
	/// </summary>
	public int hpMax;
	public int mpMax;
	public int spMax;
	public int phyAtk;
	public int phyDef;
	public int critical;
	public int atkSpeed;
	public int moveSpeed;
	public int orderSpeed;

	//mp gained on each hit, by rare of the supporter
	public static int[] mpAbsorbTable = new int[] {4, 5, 6, 8, 10, 12};
	//percent of attributes, by quality
	public static int[] qualityMultiTable = new int[] {100, 110, 120, 135, 150, 170};

	//modifiers shown as percent
	public static bool[] ModifierShowPercent = makeModifierShowPercent();

	/// <summary>
	/// Sized ULTIMATE_COUNT so that any enum value can index it; the seven listed indexes are true
	/// and every other entry keeps the default false of a new bool array.
	/// </summary>
	static bool[] makeModifierShowPercent()
	{
		bool[] ret = new bool[(int)UnitAttribModifierEnum.ULTIMATE_COUNT];
		ret[(int)UnitAttribModifierEnum.HP_MAX_GAIN] = true;
		ret[(int)UnitAttribModifierEnum.PHY_ATK_PERCENT_MODIFIER] = true;
		ret[(int)UnitAttribModifierEnum.PHY_DEF_PERCENT_MODIFIER] = true;
		ret[(int)UnitAttribModifierEnum.ATK_SPEED_GAIN] = true;
		ret[(int)UnitAttribModifierEnum.MOVE_SPEED_GAIN] = true;
		ret[(int)UnitAttribModifierEnum.EXP_GAIN] = true;
		ret[(int)UnitAttribModifierEnum.SUFFER_HEAL_GAIN] = true;
		return ret;
	}

	//smallest values a unit can act with
	public void resetSafeValue()
	{
		// Hp, sp, attack and the three speeds stay at least 1, while mp, defence and critical may
		// be 0, the same floors that applyModifier uses.
		hpMax = 1;
		mpMax = 0;
		spMax = 1;
		phyAtk = 1;
		phyDef = 0;
		critical = 0;
		atkSpeed = 1;
		moveSpeed = 1;
		orderSpeed = 1;
	}

	/// <summary>
	/// Unlike add, there is no null check here, so src must not be null.
	/// </summary>
	public void copyValues( UnitAttrib src )
	{
		hpMax = src.hpMax;
		mpMax = src.mpMax;
		spMax = src.spMax;
		phyAtk = src.phyAtk;
		phyDef = src.phyDef;
		critical = src.critical;
		atkSpeed = src.atkSpeed;
		moveSpeed = src.moveSpeed;
		orderSpeed = src.orderSpeed;
	}

	public void add( UnitAttrib src )
	{
		if( src == null )
			return;
		hpMax += src.hpMax;
		mpMax += src.mpMax;
		spMax += src.spMax;
		phyAtk += src.phyAtk;
		phyDef += src.phyDef;
		critical += src.critical;
		atkSpeed += src.atkSpeed;
		moveSpeed += src.moveSpeed;
		orderSpeed += src.orderSpeed;
	}

	//this = baseAttrib changed by the modifier vector
	public void applyModifier( UnitAttrib baseAttrib, int[] modifierVector )
	{
		// Both pairs are averaged with integer division: ADD 5, MIN 10, MAX 15, LOW 3, HIGH 4
		// gives 5 + 12 + 3 = 20.
		int phyAtkAdd = modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD]
			+ (modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MAX]) / 2
			+ (modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD_LOW] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD_HIGH]) / 2;

		// The flat add goes in before the percent gain: base 100, HP_MAX_ADD 20 and HP_MAX_GAIN 10
		// give 120 * 110 / 100 = 132, and the result is never below 1.
		hpMax = Gain(baseAttrib.hpMax + modifierVector[(int)UnitAttribModifierEnum.HP_MAX_ADD], modifierVector[(int)UnitAttribModifierEnum.HP_MAX_GAIN], 1);
		mpMax = System.Math.Max(0, baseAttrib.mpMax + modifierVector[(int)UnitAttribModifierEnum.MP_MAX_ADD]);
		spMax = System.Math.Max(1, baseAttrib.spMax + modifierVector[(int)UnitAttribModifierEnum.SP_MAX_ADD]);
		phyAtk = Gain(baseAttrib.phyAtk + phyAtkAdd, modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_PERCENT_MODIFIER], 1);
		phyDef = Gain(baseAttrib.phyDef + modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD], modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_PERCENT_MODIFIER], 0);
		critical = System.Math.Max(0, baseAttrib.critical + modifierVector[(int)UnitAttribModifierEnum.CRITICAL_ADD]);
		// The speeds take only a percent gain; no flat add applies to them.
		atkSpeed = Gain(baseAttrib.atkSpeed, modifierVector[(int)UnitAttribModifierEnum.ATK_SPEED_GAIN], 1);
		moveSpeed = Gain(baseAttrib.moveSpeed, modifierVector[(int)UnitAttribModifierEnum.MOVE_SPEED_GAIN], 1);
		orderSpeed = System.Math.Max(1, baseAttrib.orderSpeed + modifierVector[(int)UnitAttribModifierEnum.ORDER_SPEED_ADD]);
	}

	//value raised by percent, not below min
	public static int Gain( int value, int percent, int min )
	{
		// Integer division truncates toward zero, so 15 at +10 gives 165 / 100 = 16; a percent of
		// -100 or less gives 0 or below, and then min is returned.
		return System.Math.Max(min, value * (100 + percent) / 100);
	}
}
