/// <summary>
/// Flag bits, so HOSTILE | ALLY (3) selects targets of both sides.
/// </summary>
[System.Flags]
public enum SkillTargetEnum
{
	HOSTILE = 1,
	ALLY = 2
}
