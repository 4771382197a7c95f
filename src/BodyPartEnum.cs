/// <summary>
/// 可替換的身體部位 (index of NPCInfo.changePartPrefabs)
/// </summary>
public enum BodyPartEnum
{
	HEAD = 0,
	BODY,
	ARM,
	LEG,
}
