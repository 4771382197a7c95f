// The place of a resource's name in the Attribute group of the text table (TextResLang).
public enum Attribute
{
	EXP = 4,
	CASH = 7,
	FAME = 9,
}
