/*
 * Runs an enemy schedule over time. Update starts each event whose time has come; an event can
 * change the head-count and weight limits, queue NPCs, drop a chest or start a child spawner.
 * spawnFromQueue then releases queued NPCs onto the coolest unused spawn points while the limits
 * allow. A child that reports to its parent puts its units into the parent's lists, so the
 * parent's limit checks and death tracking cover them. checkUnits drops dead units and raises the
 * event once the schedule, the queue, every reporting child and the field are all empty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 敵人出現：runs an EnemySpawnProgramme at its EnemySpawnPoints; raises lastUnitDieEvent when the programme
/// has spawned everything and the last of its enemies died
/// </summary>
[AddComponentMenu("battle field/EnemySpawner")]
public class EnemySpawner : MonoBehaviour
{
	public EnemySpawnProgramme spawnProgramme;	// none: the object named by the stage's spawnProgrammeGameObjectName
	public Transform npcUnitPrefab;			// Unit + NPCAttribCPN + UnitAI
	public int enemySideId = 1;
	public EnemySpawnPoint[] spawnPoints;	// empty: the EnemySpawnPoints under this object

	public event System.Action lastUnitDieEvent;

	private struct SpawnRequest
	{
		public NPCInfo npcInfo;
		public int enemyWeight;
	}

	/// <summary>
	/// Set only for children created by startEvent that report upward; such a child keeps no units
	/// of its own.
	/// </summary>
	private EnemySpawner parentSpawner;
	private float programmeTime;
	private int nextEventIndex;
	private int mostHeadCount;
	private int mostEnemyWeight;
	private int totalWaveNumber;
	private bool programmeDone;
	private bool lastUnitDieRaised;
	private List<SpawnRequest> spawnQueue = new List<SpawnRequest>();
	private List<Unit> spawnedUnits = new List<Unit>();
	/// <summary>
	/// Kept parallel to spawnedUnits index for index, so a removal must take from both lists.
	/// </summary>
	private List<int> spawnedWeights = new List<int>();
	private List<EnemySpawner> childSpawners = new List<EnemySpawner>();
	private List<ItemOnFloor> spawnedChests = new List<ItemOnFloor>();

	public int AliveHeadCount {
		get { return spawnedUnits.Count; }
	}

	void Start() {
		if (spawnPoints == null || spawnPoints.Length == 0) {
			spawnPoints = GetComponentsInChildren<EnemySpawnPoint>();
		}
		if (spawnProgramme == null && parentSpawner == null && Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null
			&& !string.IsNullOrEmpty(Inventory.mainInstance.battleStageInfo.spawnProgrammeGameObjectName)) {
			GameObject programmeObj = GameObject.Find(Inventory.mainInstance.battleStageInfo.spawnProgrammeGameObjectName);
			if (programmeObj != null) {
				spawnProgramme = programmeObj.GetComponent<EnemySpawnProgramme>();
			}
		}
		// Without any programme the spawner counts as done, so with no units alive the event is
		// raised on the first Update.
		if (spawnProgramme == null) {
			programmeDone = true;
			return;
		}
		mostHeadCount = spawnProgramme.initMostHeadCount;
		mostEnemyWeight = spawnProgramme.initMostEnemyWeight;
		foreach (EnemySpawnEvent spawnEvent in spawnProgramme.spawnEvents) {
			totalWaveNumber = Mathf.Max(totalWaveNumber, spawnEvent.waveNumber);
		}
	}

	void Update() {
		if (spawnProgramme != null && !programmeDone) {
			programmeTime += Time.deltaTime;
			EnemySpawnEvent[] spawnEvents = spawnProgramme.spawnEvents;
			// Events are taken in array order while their time has passed, so spawnEvents must be
			// sorted by eventSpawnTime; an event with an earlier time placed after a later one
			// waits for it.
			while (nextEventIndex < spawnEvents.Length && spawnEvents[nextEventIndex].eventSpawnTime <= programmeTime) {
				startEvent(spawnEvents[nextEventIndex]);
				++ nextEventIndex;
			}
			if (nextEventIndex >= spawnEvents.Length) {
				if (spawnProgramme.looping) {
					nextEventIndex = 0;
					programmeTime = 0f;
				} else {
					// programmeDone waits for an empty queue and is tried again every frame; a
					// looping programme never becomes done.
					programmeDone = spawnQueue.Count == 0;
				}
			}
		}
		spawnFromQueue();
		checkUnits();
	}

	private void startEvent(EnemySpawnEvent spawnEvent) {
		// A limit of 0 or less in an event keeps the current limit.
		if (spawnEvent.mostHeadCount > 0) {
			mostHeadCount = spawnEvent.mostHeadCount;
		}
		if (spawnEvent.mostEnemyWeight > 0) {
			mostEnemyWeight = spawnEvent.mostEnemyWeight;
		}
		if (spawnEvent.waveNumber > 0) {
			BattleMain battleMain = BattleMain.findInstance;
			if (battleMain != null) {
				battleMain.setWaveNumber(spawnEvent.waveNumber, totalWaveNumber);
			}
		}
		queueSpawn(spawnEvent.spawnNPCInfo, spawnEvent.headCount, spawnEvent.assignEnemyWeight);
		queueSpawn(spawnEvent.spawnNPCInfo2, spawnEvent.headCount2, spawnEvent.assignEnemyWeight2);
		if (spawnEvent.spawnChest) {
			spawnChest(spawnEvent.spawnChestInfo != null ? spawnEvent.spawnChestInfo : spawnProgramme.defaultSpawnChestInfo);
		}
		if (spawnEvent.extraProgramme != null) {
			GameObject childObj = new GameObject("EnemySpawner " + spawnEvent.extraProgramme.name);
			childObj.transform.parent = transform;
			childObj.transform.localPosition = Vector3.zero;
			EnemySpawner child = childObj.AddComponent<EnemySpawner>();
			child.spawnProgramme = spawnEvent.extraProgramme;
			child.npcUnitPrefab = npcUnitPrefab;
			child.enemySideId = enemySideId;
			child.spawnPoints = spawnPoints;
			// Only a reporting child gets the parent link; other children keep their own units,
			// and this spawner does not wait for them.
			child.parentSpawner = spawnEvent.extraProgramme.reportUnitToParentSpawner ? this : null;
			childSpawners.Add(child);
		}
	}

	private void queueSpawn(NPCInfo npcInfo, int headCount, int assignEnemyWeight) {
		if (npcInfo == null || headCount <= 0) {
			return;
		}
		for (int i = 0; i < headCount; i++) {
			SpawnRequest request = new SpawnRequest();
			// Each head is translated separately, so one event can produce a mix of the target
			// NPCs. Weight is split by integer division: weight 10 over 3 heads gives 3 each.
			request.npcInfo = translateNPCInfo(npcInfo);
			request.enemyWeight = assignEnemyWeight / headCount;
			spawnQueue.Add(request);
		}
	}

	private NPCInfo translateNPCInfo(NPCInfo npcInfo) {
		if (spawnProgramme.translateNPCInfoTable != null) {
			foreach (NPCInfoPair pair in spawnProgramme.translateNPCInfoTable) {
				if (pair.source == npcInfo && pair.targets != null && pair.targets.Length > 0) {
					return pair.targets[Random.Range(0, pair.targets.Length)];
				}
			}
		}
		return npcInfo;
	}

	private ChestInfo translateChestInfo(ChestInfo chestInfo) {
		if (spawnProgramme.translateChestInfoTable != null) {
			foreach (ChestInfoPair pair in spawnProgramme.translateChestInfoTable) {
				if (pair.source == chestInfo && pair.targets != null && pair.targets.Length > 0) {
					return pair.targets[Random.Range(0, pair.targets.Length)];
				}
			}
		}
		return chestInfo;
	}

	// 場上的頭數與武力值在上限內時才排出，每個出現點每次最多一隻 (選最冷的點)
	private void spawnFromQueue() {
		if (spawnQueue.Count == 0 || npcUnitPrefab == null || spawnPoints.Length == 0) {
			return;
		}
		// When the child reports upward, head count and weight are counted on the parent but
		// checked against this spawner's own limits.
		EnemySpawner counter = parentSpawner != null ? parentSpawner : this;
		List<EnemySpawnPoint> usedPoints = new List<EnemySpawnPoint>();
		while (spawnQueue.Count > 0 && counter.spawnedUnits.Count < mostHeadCount) {
			SpawnRequest request = spawnQueue[0];
			// When nothing is alive the weight limit is skipped, so a request heavier than the
			// limit still spawns instead of blocking forever. The queue is first in, first out, so
			// a blocked head holds back everything behind it.
			if (counter.totalWeight() + request.enemyWeight > mostEnemyWeight && counter.spawnedUnits.Count > 0) {
				break;
			}
			EnemySpawnPoint spawnPoint = null;
			foreach (EnemySpawnPoint point in spawnPoints) {
				// Each point is used at most once per call, and the one with the lowest
				// SpawnHotRate is picked.
				if (!usedPoints.Contains(point) && (spawnPoint == null || point.SpawnHotRate < spawnPoint.SpawnHotRate)) {
					spawnPoint = point;
				}
			}
			// The coolest point is used if its rate is below 1 or no higher than the latest
			// event's preferSpawnHotRate; every spawn adds 1 to that rate.
			if (spawnPoint == null || (spawnPoint.SpawnHotRate >= 1f && spawnPoint.SpawnHotRate > currentPreferHotRate())) {
				break;
			}
			usedPoints.Add(spawnPoint);
			spawnQueue.RemoveAt(0);
			spawnPoint.SpawnHotRate = spawnPoint.SpawnHotRate + 1f;
			Unit unit = spawnUnit(request.npcInfo, spawnPoint);
			counter.spawnedUnits.Add(unit);
			counter.spawnedWeights.Add(request.enemyWeight);
		}
	}

	private float currentPreferHotRate() {
		// Before any event has started, and right after a loop restart, this reads the first
		// event.
		int eventIndex = Mathf.Clamp(nextEventIndex - 1, 0, spawnProgramme.spawnEvents.Length - 1);
		return spawnProgramme.spawnEvents.Length > 0 ? spawnProgramme.spawnEvents[eventIndex].preferSpawnHotRate : 0f;
	}

	private int totalWeight() {
		int weight = 0;
		foreach (int w in spawnedWeights) {
			weight += w;
		}
		return weight;
	}

	private Unit spawnUnit(NPCInfo npcInfo, EnemySpawnPoint spawnPoint) {
		Transform unitTransform = Instantiate(npcUnitPrefab, spawnPoint.RandomPos(), spawnPoint.transform.rotation) as Transform;
		NPCAttribCPN npcAttrib = unitTransform.GetComponent<NPCAttribCPN>();
		npcAttrib.npcInfo = npcInfo;
		Unit unit = unitTransform.GetComponent<Unit>();
		unit.sideId = enemySideId;
		return unit;
	}

	private void spawnChest(ChestInfo chestInfo) {
		if (chestInfo == null || spawnPoints.Length == 0) {
			return;
		}
		// Claimed or destroyed chests stop counting toward mostChestCount.
		spawnedChests.RemoveAll(delegate(ItemOnFloor chest) { return chest == null || chest.Claimed; });
		if (spawnedChests.Count >= spawnProgramme.mostChestCount) {
			return;
		}
		EnemySpawnPoint spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)];
		ItemOnFloor spawned = translateChestInfo(chestInfo).spawn(spawnPoint.RandomPos(), spawnPoint.transform.rotation);
		if (spawned != null) {
			spawnedChests.Add(spawned);
		}
	}

	// 死亡的單位移出；全部排出且全部死亡時通知一次
	private void checkUnits() {
		// Iterating from the end keeps the indices valid while removing from both parallel lists.
		for (int i = spawnedUnits.Count - 1; i >= 0; i--) {
			Unit unit = spawnedUnits[i];
			if (unit == null || unit.unitAttribComponent.IsDead) {
				spawnedUnits.RemoveAt(i);
				spawnedWeights.RemoveAt(i);
			}
		}
		if (!lastUnitDieRaised && programmeDone && spawnQueue.Count == 0 && spawnedUnits.Count == 0 && childrenDone()) {
			lastUnitDieRaised = true;
			if (lastUnitDieEvent != null) {
				lastUnitDieEvent();
			}
		}
	}

	private bool childrenDone() {
		foreach (EnemySpawner child in childSpawners) {
			// Reporting children's units are already in this spawner's list, so only their
			// schedules and queues are checked here.
			if (child != null && child.parentSpawner == this && !(child.programmeDone && child.spawnQueue.Count == 0)) {
				return false;
			}
		}
		return true;
	}
}
