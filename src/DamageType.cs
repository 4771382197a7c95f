/// <summary>
/// Two physical damage kinds, one melee and one ranged.
/// </summary>
public enum DamageType
{
	PHY_MELEE,
	PHY_RANGE
}
