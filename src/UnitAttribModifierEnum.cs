//index of a modifier in a modifier vector (int[ULTIMATE_COUNT]); text group 14 holds the title and group 2 the format of each
public enum UnitAttribModifierEnum
{
	HP_MAX_ADD,
	HP_MAX_GAIN,				//percent
	MP_MAX_ADD,
	PHY_ATK_MIN,
	PHY_ATK_MAX,
	PHY_ATK_PERCENT_MODIFIER,	//percent
	PHY_ATK_ADD,				//= 6
	PHY_DEF_ADD,
	PHY_DEF_PERCENT_MODIFIER,	//percent
	SP_MAX_ADD,
	CRITICAL_ADD,
	ATK_SPEED_GAIN,				//percent
	MOVE_SPEED_GAIN,			//percent
	ORDER_SPEED_ADD,
	MP_GAIN,					//mp gained on each hit
	ENERGY_GAIN_ADD,
	EXP_GAIN,					//percent
	SUFFER_HEAL_GAIN,			//percent

	PHY_ATK_ADD_LOW = 42,
	PHY_ATK_ADD_HIGH = 43,
	ULTIMATE_COUNT = 44
}
