//modifiers that only characters have, as indices into the same modifier vector as UnitAttribModifierEnum
public enum CharModifierTypeEnum
{
	MP_GAIN = UnitAttribModifierEnum.MP_GAIN
}
