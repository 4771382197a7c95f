//the abilities of a unit as indices into its modifier vector (UnitAttribModifierEnum)
public enum AttribType
{
	Int = UnitAttribModifierEnum.PHY_ATK_PERCENT_MODIFIER	//fighting ability, in percent
}
