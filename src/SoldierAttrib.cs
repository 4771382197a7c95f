//attributes of a squad of soldiers in a versus battle
[System.Serializable]
public class SoldierAttrib
{
	public int orderSpeed;
	public int spMax;
	public int phyAtkLow;
	public int phyAtkHigh;
	public int phyDef;
	public int critical;

	/// <summary>
	/// Sets the smallest values: 1 for speed, sp max and attack, 0 for defence and critical.
	/// </summary>
	public void resetSafeValue()
	{
		orderSpeed = 1;
		spMax = 1;
		phyAtkLow = 1;
		phyAtkHigh = 1;
		phyDef = 0;
		critical = 0;
	}

	/// <summary>
	/// Copies all six fields.
	/// </summary>
	public void copyValues( SoldierAttrib src )
	{
		orderSpeed = src.orderSpeed;
		spMax = src.spMax;
		phyAtkLow = src.phyAtkLow;
		phyAtkHigh = src.phyAtkHigh;
		phyDef = src.phyDef;
		critical = src.critical;
	}

	//this = baseAttrib changed by the modifier vector
	public void applyModifier( SoldierAttrib baseAttrib, int[] modifierVector )
	{
		// The flat attack bonus and the attack percent apply to both ends of the attack range.
		int phyAtkAdd = modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD];
		int atkPercent = modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_PERCENT_MODIFIER];

		// Each field reads only its own base value, so baseAttrib may be this object; speed floors
		// at 1, e.g. base 3 with ORDER_SPEED_ADD -5 gives 1.
		orderSpeed = System.Math.Max(1, baseAttrib.orderSpeed + modifierVector[(int)UnitAttribModifierEnum.ORDER_SPEED_ADD]);
		spMax = System.Math.Max(1, baseAttrib.spMax + modifierVector[(int)UnitAttribModifierEnum.SP_MAX_ADD]);
		phyAtkLow = UnitAttrib.Gain(baseAttrib.phyAtkLow + phyAtkAdd + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MIN] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD_LOW], atkPercent, 1);
		phyAtkHigh = UnitAttrib.Gain(baseAttrib.phyAtkHigh + phyAtkAdd + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_MAX] + modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_ADD_HIGH], atkPercent, 1);
		// If the modifiers push high below low, high is raised to low: low 12 and high 9 become 12
		// and 12.
		if( phyAtkHigh < phyAtkLow )
			phyAtkHigh = phyAtkLow;
		phyDef = UnitAttrib.Gain(baseAttrib.phyDef + modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_ADD], modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_PERCENT_MODIFIER], 0);
		critical = System.Math.Max(0, baseAttrib.critical + modifierVector[(int)UnitAttribModifierEnum.CRITICAL_ADD]);
	}
}
