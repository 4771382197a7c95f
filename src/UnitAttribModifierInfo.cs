/// <summary>
/// Pairs one modifier index with the value it contributes there.
/// </summary>
[System.Serializable]
public class UnitAttribModifierInfo
{
	public UnitAttribModifierEnum modifierType;
	public int modifierValue;
}
