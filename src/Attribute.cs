// The attribute names' text ids (GameConfig.TextResGroupEnum.Attribute group) that the screens show by name.
public enum Attribute
{
	FAME = 4,
	EXP = 7,
	CASH = 8,
}
