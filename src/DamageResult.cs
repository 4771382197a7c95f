/// <summary>
/// 傷害結果：flags in the high bits, the damage amount in the low 24 bits ((int)result & 0xFFFFFF)
/// </summary>
[System.Flags]
public enum DamageResult
{
	NOEFFECT = 0,
	HIT = 1 << 24,
	KILL = 1 << 25,
	CRITICAL = 1 << 26,
}
