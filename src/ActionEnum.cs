/// <summary>
/// 單位動作 (index of ActionEnumInfo.table for NONE..SKILL_ATTACK_AI)
/// </summary>
public enum ActionEnum
{
	NULL = -1,			// no action (e.g. nothing buffered)
	NONE = 0,
	IDLE,
	DIE,
	BEING_HIT,
	WALK,
	MELEE_ATTACK,
	SKILL_ATTACK,
	DASH_STEP,
	SKILL_ATTACK_AI,
}
