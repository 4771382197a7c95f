/*
 * Component that holds a serialized array of EnemySpawnProgramme instances and two stage ID
 * constants.
 */
using UnityEngine;



/// <summary>
/// 本ゲーム静的データ類貯蓄場だよ
/// </summary>
[AddComponentMenu("staticRes/EnemySpawnProgrammeRes")]
public class EnemySpawnProgrammeRes : MonoBehaviour
{
	public EnemySpawnProgramme[] spawnProgrammes;       // ゲーム内で使用されるイベントリストだよ
	
	private const int FIRST_STAGE_ID = 401;
	private const int HARD_FIRST_STAGE_ID = 501;
}
