using System;
using UnityEngine;

/// <summary>
/// 時系列表
/// </summary>
/// 
[Serializable] public class EnemySpawnEvent
{
	public float eventSpawnTime;					// イベントが発火する時刻
	
	public int mostHeadCount;						// 場に出現させて良い総ユニット数
	public int mostEnemyWeight;						// 場に出現させて良い武力値
	
	public int waveNumber;							// ほとんど使われない
	
	public float preferSpawnHotRate;				// 次ポップ予約枠のSpawnHotRateが下回っている間も排出する
	
	public NPCInfo spawnNPCInfo;					// リストA:登場ユニット
	public int  headCount;							// リストA:登場数
	/// <summary>
	/// Example: a weight of 10 with headCount 5 gives 10 * 4 / 5 * 5 = 40. List B with headCount2 5
	/// gives 10 * 1 / 5 * 5 = 10.
	/// </summary>
	public int  assignEnemyWeight;					// リストA:登場武力値 = 武力値 * 4 / 5 * headCount;
	public NPCInfo spawnNPCInfo2;					// リストB:登場ユニット
	public int headCount2;							// リストB:登場数
	public int assignEnemyWeight2;					// リストB:登場武力値 = 武力値 * 1 / 5 * headCount2;
	
	public bool spawnChest;							// 宝箱降臨?
	public ChestInfo spawnChestInfo;				// 宝箱データ
	
	public EnemySpawnProgramme extraProgramme;		// こちら経由でサブプログラムに処理を渡す事ができます
}
/// <summary>
/// MasterReplaceHelperの関係上行の途中に空欄を挟まれると大変困ります　端の方によせています
/// </summary>
[Serializable] public class NPCInfoPair
{
	public NPCInfo source;
	/// <summary>
	/// Pairs one source entry with its replacement candidates.
	/// </summary>
	public NPCInfo[] targets;
}

/// <summary>
/// MasterReplaceHelperの関係上行の途中に空欄を挟まれると大変困ります　端の方によせています
/// </summary>
[Serializable] public class ChestInfoPair
{
	public ChestInfo source;
	public ChestInfo[] targets;
}


/// <summary>
/// ModalWarpのロジックから呼ぶ用です
/// </summary>
[AddComponentMenu("battle field/EnemySpawnProgramme")]
public class EnemySpawnProgramme : MonoBehaviour
{
	public int initMostHeadCount = 16;					// 場のユニット上限(頭数
	public int initMostEnemyWeight = 160;					// 場のユニット上限(武力値
	public int mostChestCount = 8;							// 場の宝箱上限
	
	public bool looping;									// ループ再生フラグだよ
	public bool reportUnitToParentSpawner;					// boss倒してもマスター死亡チェックに参加されるのは望ましくないと思われます
	
	/// <summary>
	/// A timeline ordered by eventSpawnTime. The caps set at the start apply until an event
	/// overrides them.
	/// </summary>
	public EnemySpawnEvent[] spawnEvents;					// 関連付けられたイベントリスト
	
	public NPCInfoPair[] translateNPCInfoTable;				// リストAからの変換テーブル
	public ChestInfoPair[] translateChestInfoTable;			// 宝箱データからの変換テーブル
	public ChestInfo defaultSpawnChestInfo;					// 宝箱を出現させたいがChestInfoを取り違えているようだ
	
	private const int NPCTABLE_TARGET_LENGTH = 1;			// 変数個数担保用 あまりに多い場合はプログラム側でエラーを発行する
	
	
}
