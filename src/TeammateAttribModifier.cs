//modifiers a character gets while the named teammates (or supporters) are in his team, or while he wears the named item
[System.Serializable]
public class TeammateAttribModifier
{
	public int charUniqueNameId;
	public int charUniqueNameId2;
	public int itemNameId;
	public UnitAttribModifierInfo[] attributeModifiers;
}
