/*
 * Runs a non-player unit's AI each frame by choosing a target or a unit to follow, then picking a
 * normal attack, a skill, a combo follow-up, a walk, a path move or an idle turn, and sending it
 * to unitComponent as a pending or buffered action. onUpdate first calls clearExpectMove to carry
 * last frame's planned move forward. It then runs the target search once searchTargetTime has
 * passed, and finally hands control to onUpdateTarget or onUpdateFollow. Movement toward a goal
 * goes through getDispersedPos, which may swap the goal for a side point that steers around nearby
 * units. When isExpectMoveAndFail reports that the last walk did not get through, movement
 * switches to pathMoveBegin and onUpdatePathMove instead. warnDamageLine and onBeforeHit react to
 * incoming threats by planting a dodge point or issuing a dash step. State shared between frames
 * lives in the lastDispersed*, pathMove*, expectMove and lastLOS* field groups.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 單位控制接口
/// </summary>
[AddComponentMenu("unit/UnitAI")]
public class UnitAI : UnitControllerBase
{
	/// <summary>
	/// Degrees per second, always scaled by Time.deltaTime before use; at 60 fps a unit turns at
	/// most 6 degrees per frame.
	/// </summary>
	private const float TURN_SPEED = 360.0f;		// 最大轉向速度
	/// <summary>
	/// Unlike TURN_SPEED, this is applied as one step without deltaTime, so a buffered combo hit
	/// can swing the facing by up to 45 degrees at once.
	/// </summary>
	private const float COMBO_MAX_TURN = 45.0f;		// combo期間最大轉向角度
	/// <summary>
	/// Sets the delayAttackFlag 2 window, both after a combo is declined and after choosing to dash
	/// away from an arrow.
	/// </summary>
	private const float NO_COMBO_DELAY_TIME = 0.6f;	// combo結束後到下次攻擊的延遲時間
	
	/// <summary>
	/// Lower bound of the random wait used when other units are already attacking the same target;
	/// DISPERSE_MAX_TIME is the upper bound.
	/// </summary>
	private const float MULTI_ATTACKER_DELAY = 0.5f;

	// 被別人圍住時分散移位用
	private const float DISPERSE_MIN_DISTANCE = 2f;
	/// <summary>
	/// Also the lifetime of a newly chosen dispersed point, and the minimum age a dispersed point
	/// must reach before it may be recomputed.
	/// </summary>
	private const float DISPERSE_MIN_TIME = 0.5f;	// 分散走位最短維持時間
	/// <summary>
	/// Also throttles getDispersedPos, so the neighbour scan runs at most once per second.
	/// </summary>
	private const float DISPERSE_MAX_TIME = 1.0f;	// 分散走位最長維持時間
	/// <summary>
	/// Upper bound of the random distance added along the detour ray, so that several units blocked
	/// by the same crowd pick different points.
	/// </summary>
	private const float DISPERSE_SEPARATION_RND_MAX = 1.0f;

	// 角色碰撞用
	private const float COLLISION_MARGIN = 0.1f;
	/// <summary>
	/// Floor for the move speed used in retarget timing, so a slow or zero speed cannot shrink the
	/// divisor in the search-delay formulas.
	/// </summary>
	private const float SAFE_WALK_SPEED = 6f;
	/// <summary>
	/// The path is re-smoothed once the unit has moved more than this far from
	/// pathMoveLastSmoothPos; the check compares squared values.
	/// </summary>
	private const float SMOOTH_INTERVAL_DIST = 8f;
	private const float SMOOTH_TARGET_DIST = 4f;
	private const float SMOOTH_TARGET_RATIO = 0.25f;
	/// <summary>
	/// Forward progress, measured as the dot product with the planned step, must reach 90% of the
	/// step's squared length, or the move counts as blocked.
	/// </summary>
	private const float BLOCKING_ALONG_RATIO = 0.9f;
	/// <summary>
	/// Sideways drift, measured as a cross product, above 5% of the planned step's squared length
	/// also counts as blocked.
	/// </summary>
	private const float BLOCKING_SIDEWAY_RATIO = 0.05f;

	// 避子彈相關數據
	private const float BULLET_RADIUS = 0.5f;
	
	// 招架應對相關
	private const float WARN_ARROW_BOSS_SPARE_LOW = 2f;		// (bodyRadius + BULLET_RADIUS) of boss
	/// <summary>
	/// Dodge chance when the spare distance is at or below the low bound; the chance is
	/// interpolated up to EVADE_PROB_HIGH.
	/// </summary>
	private const float WARN_ARROW_BOSS_EVADE_PROB_LOW = 0.4f;
	/// <summary>
	/// Both spare bounds are multiplied by (bodyRadius + 0.25) in warnDamageLine before use.
	/// </summary>
	private const float WARN_ARROW_BOSS_SPARE_HIGH = 5f;	// (bodyRadius + BULLET_RADIUS) of boss
	private const float WARN_ARROW_BOSS_EVADE_PROB_HIGH = 0.8f;

	// 攻擊距離可重用數據
	private const float LOS_REUSE_RADIUS = 0.25f;
	/// <summary>
	/// Must remain the square of LOS_REUSE_RADIUS (0.25 * 0.25 = 0.0625); it is used both for the
	/// LOS cache and as a distance-scaled tolerance.
	/// </summary>
	private const float LOS_REUSE_RADIUS_SQ = 0.0625f;

	// misc
	private const float READY_SKILL_EXTRA_DIST = 1.5f;
	/// <summary>
	/// Added to normalAttackDelay to form the window after waking up in which onBeforeHit may
	/// trigger a dash.
	/// </summary>
	private const float WAKEUP_DASH_TIME_LIMIT = 0.1f;
	/// <summary>
	/// Damage-protection time granted together with the wake-up dash.
	/// </summary>
	private const float WAKEUP_DASH_INVINCIBLE_TIME = 0.6f;

	/// <summary>
	/// Reused as the attack-area margin, as the bounds of some random delays and as the per-failure
	/// step of the search backoff.
	/// </summary>
	private const float ATTACK_AREA_ERROR = 0.2f;
	/// <summary>
	/// Chasing is held back while the target's current attack area is within this distance of the
	/// unit.
	/// </summary>
	private const float ATTACK_AREA_PREVENT_ADVANCE = 0.5f;
	private const float OUT_RANGE_ATTACK_EXTEND = 0.5f;

	private const float MAX_LOCOMOTION_SPEED_Z = 3f;

	// 跟隨角色相關
	private const float FOLLOW_DISTANCE_OUTER = 6f;
	/// <summary>
	/// When already walking, the unit keeps walking until the gap is at most both body radii plus
	/// INNER. From idle it starts only beyond both radii plus IDLE, which stops it from jittering
	/// at the edge.
	/// </summary>
	private const float FOLLOW_DISTANCE_INNER = 0f;
	private const float FOLLOW_DISTANCE_IDLE = 1.5f;

	// 全局狀態數據
	private NPCAiPara aiPara;
	/// <summary>
	/// A non-null value also tells OnDestroy that onStart ran and the event handlers were attached.
	/// </summary>
	private CharInfo unitCharInfo;
	private float bodyRadius;
	/// <summary>
	/// Includes bodyRadius, so it is measured from this unit's centre; target radius is added where
	/// the range is compared.
	/// </summary>
	private float normalAttackRange;	// 普通攻擊的距離
	/// <summary>
	/// Filled by calcNormalAttackRange and compared with the target's remaining attack time to
	/// decide whether to trade hits.
	/// </summary>
	private float normalAttackDelay;
	private bool isNormalAttackBullet;
	private float maxSkillAttackRange;
	/// <summary>
	/// Left null when the character has no skills; otherwise it lines up index by index with
	/// unitCharInfo.skillAttacks, and each entry includes bodyRadius.
	/// </summary>
	private float[] skillAttackRange;

	// 當前敵人(要跳出警戒範圍後一段時間才recheck，以免追著警戒範圍跑)
	private IAttacked curTarget;
	/// <summary>
	/// Non-null only when curTarget is a Unit; it is always assigned together with curTarget.
	/// </summary>
	private Unit curTargetUnit;
	/// <summary>
	/// Filled from char info for Unit targets, from collider bounds for other targets, or set to 0.
	/// </summary>
	private float curTargetBodyRadius;
	private float curTargetNormalAttackDelay;
	private float curTargetNormalAttackRange;
	/// <summary>
	/// Number of failed searches since the last target change. It drives both the growing backoff
	/// and the unlimited-radius search on every fourth try.
	/// </summary>
	private int searchTargetCount = 0;
	/// <summary>
	/// Time before which no target search runs; float.MaxValue stops searching until onRevive
	/// resets it.
	/// </summary>
	private float searchTargetTime;

	/// <summary>
	/// 0 means no pending delay, 1 means hesitating before starting an attack, and 2 means pausing
	/// after a declined combo or an arrow dash.
	/// </summary>
	private int delayAttackFlag;
	private float delayAttackTime;
	/// <summary>
	/// -1 means no skill is queued; otherwise it indexes skillAttacks and skillAttackRange.
	/// </summary>
	private int nextSkillId = -1;
	/// <summary>
	/// While Time.time is before this value, the skill choice is kept instead of rolled again.
	/// </summary>
	private float nextSkillIdExpireTime;
	/// <summary>
	/// Earliest time the next attack may start; it is pushed forward by aiPara.regularAttackPeriod
	/// after each attack.
	/// </summary>
	private float regularAttackTime;

	/// <summary>
	/// Set while being hit, so the first facing change after recovery snaps straight to the target
	/// instead of turning at TURN_SPEED.
	/// </summary>
	private bool allowWakeupTurn;
	private float lastWakeupTime;
	private float fleeEndTime;

	/// <summary>
	/// Holds a single ID; addHostileGuest fills it only while it is 0, so the first guest attacker
	/// stays recorded.
	/// </summary>
	private int hostileGuestID;		// guest角色，由於其對敵人而言敵意表現唯一來源是buff的isTargeted，所以需要針對其紀錄那個敵人為hostile
	private Unit curFollowUnit;
	private float curFollowBodyRadius;

	// pathfinding数据
	private bool pathMoveEnable;
	/// <summary>
	/// Result from findPath; forced to false when smoothing cannot reach the safe index.
	/// </summary>
	private bool pathMoveFindResult;
	private Vector3 pathMoveStartPos;
	/// <summary>
	/// Reused between paths and cleared in pathMoveBegin; the last entry is the destination.
	/// </summary>
	private List<Vector3> pathMoveWayPoints;
	private PathwayPoint pathMoveDestWayPoint;
	/// <summary>
	/// Index of the waypoint the unit is currently walking toward.
	/// </summary>
	private int pathMoveStepHeading;
	/// <summary>
	/// Waypoints before this index have been passed; smoothing never heads to an earlier index.
	/// </summary>
	private int pathMoveStepSafe;
	private Vector3 pathMoveLastSmoothPos;

	// 判斷碰撞是否可能逼使繞路
	private bool prevExpectMove;
	/// <summary>
	/// prevExpect* holds last frame's planned move, which isExpectMoveAndFail compares against
	/// where the unit actually ended up.
	/// </summary>
	private Vector3 prevExpectMoveFromPos;
	private Vector3 prevExpectMoveDeltaPos;
	private bool expectMove;
	private Vector3 expectMoveFromPos;
	/// <summary>
	/// Current frame's planned move; clearExpectMove moves it into prevExpect* at the start of the
	/// next onUpdate.
	/// </summary>
	private Vector3 expectMoveDeltaPos;

	// LOS test results
	private bool lastLOSTest;
	/// <summary>
	/// Whether the cached line-of-sight ray was clear; it is valid only when lastLOSTest is true.
	/// </summary>
	private bool lastLOSResult;
	private Vector3 lastLOSSourcePos;
	private Vector3 lastLOSTargetPos;
	/// <summary>
	/// Where the cached sphere cast hit; it is only set when lastLOSResult is false.
	/// </summary>
	private Vector3 lastLOSCollidePos;

	// 分散移動目的地数据
	private bool lastDispersedPosFlag;
	/// <summary>
	/// The dispersed point is stored with the unit position it was chosen from, so getDispersedPos
	/// can measure progress along that leg.
	/// </summary>
	private Vector3 lastDispersedMyPos;
	private Vector3 lastDispersedTargetPos;
	private Vector3 lastDispersedPos;
	/// <summary>
	/// Time of the last neighbour scan or dodge decision; it drives the scan throttle.
	/// </summary>
	private float lastDispersedDetectTime;
	private float lastDispersedExpireTime;
	/// <summary>
	/// When true, onUpdateTarget uses a DASH_STEP toward the dodge point instead of walking.
	/// </summary>
	private bool lastDispersedNeedDash;

	/// <summary>
	/// One nearby unit that might block the way to the destination, held in a frame where z points
	/// at the destination and x is the perpendicular axis quarterX.
	/// </summary>
	private struct UnitDisperseData
	{
		public Unit foundUnit;
		public float blockerBodyRadius;
		/// <summary>
		/// Centre-to-centre distance under which this unit would overlap the blocker, less
		/// COLLISION_MARGIN.
		/// </summary>
		public float centerDistLimit;
		public Vector3 blockerFromMe;
		public float blockerFromMeLength;
		public Vector3 blockerFromMeR;
	}

	/// <summary>
	/// Scratch buffers shared by every UnitAI instance; getDispersedPos clears both before and
	/// after use, so nothing carries over between calls.
	/// </summary>
	private static List<UnitDisperseData> nearUnitListA = new List<UnitDisperseData>(16);
	private static	List<UnitDisperseData> nearUnitListB = new List<UnitDisperseData>(16);

	/// <summary>
	/// Gives aiPara a default value so it is never null, even before onStart or when no NPCAiInfo
	/// is found.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		aiPara = NPCAiPara.defaultPara;
	}

	// Use this for initialization
	public override void onStart() {
		// Reads the AI parameters, then caches attack ranges for normal attacks and skills, then
		// schedules the first search and hooks the hit and revive events.
		unitCharInfo = unitComponent.unitAttribComponent.getCharInfo();

		NPCAiInfo aiInfo = null;
		// 怪物直接跳過buff struct拿址
		if (unitCharInfo is NPCInfo) {
			NPCInfo npcInfo = unitCharInfo as NPCInfo;
			// NPC data carries its AI settings directly; other characters look for an NPCAiInfo
			// component on the same object.
			aiInfo = (NPCAiInfo)npcInfo.aiPara;
		} else {
			aiInfo = GetComponent<NPCAiInfo>();
		}
		// A record with no paraRec keeps the default set in Awake.
		if (aiInfo != null && aiInfo.paraRec != null) {
			aiPara = aiInfo.paraRec;
		}

		bodyRadius = unitCharInfo.bodyRadius;
		// calcNormalAttackRange also fills isNormalAttackBullet and normalAttackDelay through its
		// out parameters.
		normalAttackRange = bodyRadius + unitComponent.calcNormalAttackRange(out isNormalAttackBullet, out normalAttackDelay);
		
		maxSkillAttackRange = 0;
		if (unitCharInfo.skillAttacks.Length > 0) {
			skillAttackRange = new float[unitCharInfo.skillAttacks.Length];
			bool isSkillBullet;
			float skillDelay;
			for (int i = 0; i < unitCharInfo.skillAttacks.Length; i++) {
				skillAttackRange[i] = bodyRadius + unitCharInfo.skillAttacks[i].calcAttackRange(out isSkillBullet, out skillDelay);
				// maxSkillAttackRange lets onUpdateTarget skip the per-skill loop when the target
				// is beyond every skill's reach.
				maxSkillAttackRange = Mathf.Max(skillAttackRange[i], maxSkillAttackRange);
			}
		} else {
			nextSkillId = -1;
			// -1 means no skill can ever be in range; skillAttackRange stays null, and that null
			// gates all skill logic.
			maxSkillAttackRange = -1;
		}

		// The first target search waits one second after start.
		searchTargetTime = Time.time + 1.0f;
		// Sets the time one period in the past, so the first attack is not held back by
		// regularAttackTime.
		regularAttackTime = Time.time - aiPara.regularAttackPeriod;

		unitComponent.beforeHitEvent += onBeforeHit;
		unitComponent.reviveEvent += onRevive;
	}
	
	/// <summary>
	/// Unsubscribes only when onStart ran, since that is where the handlers were added.
	/// </summary>
	public void OnDestroy() {
		if (unitCharInfo != null) {
			unitComponent.beforeHitEvent -= onBeforeHit;
			unitComponent.reviveEvent -= onRevive;
		}
	}

	// Update is called once per frame
	public override void onUpdate () {
		// Must run before any movement is issued this frame, so that last frame's plan is moved
		// into prevExpect* before being overwritten.
		clearExpectMove();

		// Searches only while the unit can take a new action, which avoids switching targets in
		// the middle of an attack or a hit reaction.
		if (Time.time >= searchTargetTime && unitComponent.isAcceptingAction()) {
			if (curFollowUnit != null) {
				findNewTargetHasFollow();
			} else {
				findNewTarget();
			}
		}
		// Drops an expired dispersed point, so movement aims at the real target again.
		if (lastDispersedPosFlag && Time.time > lastDispersedExpireTime) {
			lastDispersedPosFlag = false;
		}
		
		// An enemy takes priority over following, and following takes priority over going idle.
		if (curTarget != null) {
			onUpdateTarget();
		} else if (curFollowUnit != null) {
			onUpdateFollow();
		} else if (unitComponent.LatestActionEnum != ActionEnum.IDLE && unitComponent.isAcceptingAction()) {
			unitComponent.setPendingAction(ActionEnum.IDLE);
		}
	}

	/// <summary>
	/// Passing false parks searchTargetTime at float.MaxValue, so a dead unit stops searching until
	/// onRevive sets a new time.
	/// </summary>
	public void onDie() {
		aiClearTarget(false);
	}
	
	public void onRevive() {
		// Resumes searching half a second after revival.
		searchTargetTime = Time.time + 0.5f;
	}

	/// <summary>
	/// Acquires a target when there is none, or looks for a nearer one when the current target is
	/// out of reach; otherwise it leaves the target unchanged.
	/// </summary>
	private void findNewTarget() {
		Unit newTargetUnit = null;
		float targetDist;
		// The distance covered in a quarter second, speed * 0.25, is used below as slack around
		// the attack range.
		float nomalMoveDistPerDeltaTime = Mathf.Max(unitComponent.CurMoveSpeedW, SAFE_WALK_SPEED);

		if (curTarget == null || !curTarget.Targetable) {
			// Searches within radius 32 while searchTargetCount % 4 is 0, 1 or 2, and with no
			// radius limit when it is 3.
			newTargetUnit = searchNearestTargetUnit(searchTargetCount % 4 < 3 ? 32f : float.MaxValue, isValidTarget);
			if (newTargetUnit == null) {
				if (unitComponent.LatestActionEnum != ActionEnum.IDLE) {
					unitComponent.setPendingAction(ActionEnum.IDLE);
				}
				++ searchTargetCount;
				// Backoff grows with each failure: with a count of 5 the wait is 0.2–0.3 s plus
				// 1.0 s, and the extra part is capped at 16 * 0.2 = 3.2 s.
				searchTargetTime = Time.time + Random.Range(ATTACK_AREA_ERROR, 0.3f) + Mathf.Min(searchTargetCount, 16) * ATTACK_AREA_ERROR;
			}
		} else if ((targetDist = Vector3B.HDistance(curTarget.transform.position, transform.position))
			> normalAttackRange + curTargetBodyRadius + nomalMoveDistPerDeltaTime * 0.25f
			) {
			// Looks only for candidates clearly nearer than the current target; at targetDist 10
			// and speed 6 the radius is 10 - 1.5 = 8.5.
			newTargetUnit = searchNearestTargetUnit(targetDist - nomalMoveDistPerDeltaTime * 0.25f, isValidTarget);
			if (newTargetUnit == null || newTargetUnit == curTarget) {
				newTargetUnit = null;
				++ searchTargetCount;
				// Finding no closer target rechecks after the time needed to cover the distance,
				// clamped to 2–3 s.
				searchTargetTime = Time.time + Mathf.Clamp(targetDist / nomalMoveDistPerDeltaTime, 2f, 3f);
			}
		}
		if (newTargetUnit != null) {
			setTargetUnit(newTargetUnit);
		}
	}

	/// <summary>
	/// Same search as findNewTarget, but candidates must stay near curFollowUnit. Combat is
	/// abandoned when the leader is too far away or no valid target exists.
	/// </summary>
	private void findNewTargetHasFollow() {
		Unit newTargetUnit = null;
		bool needFollow = true;
		float targetDist;
		float nomalMoveDistPerDeltaTime = Mathf.Max(unitComponent.CurMoveSpeedW, SAFE_WALK_SPEED);
		
		// Beyond FOLLOW_DISTANCE_OUTER from the leader the unit stops fighting, and aiClearTarget
		// below drops the target so it can catch up.
		if (Vector3B.HSqrDistance(curFollowUnit.transform.position, transform.position) > FOLLOW_DISTANCE_OUTER*FOLLOW_DISTANCE_OUTER) {
			needFollow = false;
		}
		else if (curTarget == null || !curTarget.Targetable || !isValidTargetNearFollowUnit(curTarget)) {
			// The current target is also dropped once it strays too far from the leader.
			newTargetUnit = searchNearestTargetUnit(searchTargetCount % 4 < 3 ? 32f : float.MaxValue, isValidTargetNearFollowUnit);
			if (newTargetUnit == null) {
				needFollow = false;
				++searchTargetCount;
				searchTargetTime = Time.time + Random.Range(ATTACK_AREA_ERROR, 0.3f) + Mathf.Min(searchTargetCount, 16) * ATTACK_AREA_ERROR;
			}
		} else if ((targetDist = Vector3B.HDistance(curTarget.transform.position, transform.position))
			> normalAttackRange + curTargetBodyRadius + nomalMoveDistPerDeltaTime * 0.25f
			) {
			newTargetUnit = searchNearestTargetUnit(targetDist - nomalMoveDistPerDeltaTime * 0.25f, isValidTargetNearFollowUnit);
			if (newTargetUnit == null || newTargetUnit == curTarget) {
				newTargetUnit = null;
				++ searchTargetCount;
				searchTargetTime = Time.time + Mathf.Clamp(targetDist / nomalMoveDistPerDeltaTime, 2f, 3f);
			}
		}
		if (newTargetUnit != null) {
			setTargetUnit(newTargetUnit);
		}
		else if (needFollow == false) {
			// Keeps searching enabled (true), since the follow logic still needs retargeting
			// later.
			aiClearTarget(true);
		}
	}

	/// <summary>
	/// A guest target counts as an enemy only when it is the guest recorded by addHostileGuest.
	/// </summary>
	protected bool isValidTarget(IAttacked candTarget) {
		return defaultValidTarget(candTarget) && (!candTarget.IsGuestTarget || isHostileGuest(candTarget.GetInstanceID()));
	}

	// for performance
	protected bool isValidTarget(Unit candUnit) {
		return defaultValidTarget(candUnit) && (!candUnit.IsGuestTarget || isHostileGuest(candUnit.GetInstanceID()));
	}

	/// <summary>
	/// The candidate plus a 1-unit margin must lie within FOLLOW_DISTANCE_OUTER + normalAttackRange
	/// of the leader. With no leader the distance term compares the candidate with itself and
	/// becomes 0.
	/// </summary>
	protected bool isValidTargetNearFollowUnit(IAttacked candTarget) {
		return defaultValidTarget(candTarget) && (!candTarget.IsGuestTarget || isHostileGuest(candTarget.GetInstanceID()))
			&& (Vector3B.HDistance(candTarget.transform.position, curFollowUnit != null ? curFollowUnit.transform.position : candTarget.transform.position) + 1) <= FOLLOW_DISTANCE_OUTER + normalAttackRange;
	}

	// for performance
	protected bool isValidTargetNearFollowUnit(Unit candUnit) {
		return defaultValidTarget(candUnit) && (!candUnit.IsGuestTarget || isHostileGuest(candUnit.GetInstanceID()))
			&& (Vector3B.HDistance(candUnit.transform.position, curFollowUnit.transform.position) + 1) <= FOLLOW_DISTANCE_OUTER + normalAttackRange;
	}

	protected bool isHostileGuest(int targetInstanceID) {
		return hostileGuestID == targetInstanceID;
	}

	/// <summary>
	/// Records only the first guest that hits this unit; later guests are ignored while an ID is
	/// stored.
	/// </summary>
	protected void addHostileGuest(int targetInstanceID) {
		if (hostileGuestID == 0) {
			hostileGuestID = targetInstanceID;
		}
	}

	/// <summary>
	/// Unit targets are routed to setTargetUnit. Other targets get a radius averaged from their
	/// collider bounds and no attack range, because no stats exist for them.
	/// </summary>
	public override void setTarget(IAttacked newTarget) {
		Debug.LogError("should call UnitAI.setTargetUnit instead");
		if (newTarget == curTarget) {
			return;
		}
		Unit newTargetUnit = newTarget as Unit;
		if (newTargetUnit != null) {
			setTargetUnit(newTargetUnit);
			return;
		}

		aiClearTarget(true);

		curTarget = newTarget;
		curTargetUnit = null;
		curTarget.TargetByList.Add(this);
		Collider col = newTarget.gameObject.collider;
		if (col != null) {
			// Averages the x and z half-extents; extents of 1.0 and 0.5 give a radius of 0.75.
			curTargetBodyRadius = (col.bounds.extents.x + col.bounds.extents.z) * 0.5f;
		} else {
			curTargetBodyRadius = 0f;
		}
		curTargetNormalAttackRange = 0f;
		searchTargetCount = 0;
		searchTargetTime = Time.time + Random.Range(1.5f, 2f);

		pathMoveEnd();
		lastDispersedPosFlag = false;
	}

	/// <summary>
	/// Replaces the target and resets search, path and dispersal state. Giving the same unit again
	/// does nothing.
	/// </summary>
	public void setTargetUnit(Unit newTarget) {
		if (newTarget == curTargetUnit) {
			return;
		}
		// Removes this unit from the old target's TargetByList and resets state through
		// onTargetLost; searchTargetTime is then overwritten below.
		aiClearTarget(true);

		curTarget = newTarget;
		curTargetUnit = newTarget;
		// onUpdateTarget walks TargetByList to count how many others are attacking, so registering
		// here is required.
		curTarget.TargetByList.Add(this);
		curTargetBodyRadius = curTargetUnit.unitAttribComponent.getCharInfo().bodyRadius;
		bool isNABullet;
		// The target's reach and attack delay feed the trade-hit and back-off tests in
		// onUpdateTarget.
		curTargetNormalAttackRange = curTargetBodyRadius + curTargetUnit.calcNormalAttackRange(out isNABullet, out curTargetNormalAttackDelay);
		searchTargetCount = 0;
		// Holds off re-searching for 1.5–2 s, so the new target is not dropped at once.
		searchTargetTime = Time.time + Random.Range(1.5f, 2f);

		// Paths and dispersed points were planned toward the old target and no longer apply.
		pathMoveEnd();
		lastDispersedPosFlag = false;
	}

	/// <summary>
	/// Swaps the target while keeping the search timer, path and dispersal state. Null, a missing
	/// current target or the same target are all ignored.
	/// </summary>
	public override void replaceTarget(IAttacked newTarget) {
		if (curTarget == null || newTarget == null || curTarget == newTarget) {
			return;
		}
		curTarget.TargetByList.Remove(this);
		curTarget = newTarget;
		curTarget.TargetByList.Add(this);
		curTargetUnit = newTarget as Unit;
		if (curTargetUnit != null) {
			curTargetBodyRadius = curTargetUnit.unitAttribComponent.getCharInfo().bodyRadius;
			bool isNABullet;
			curTargetNormalAttackRange = curTargetBodyRadius + curTargetUnit.calcNormalAttackRange(out isNABullet, out curTargetNormalAttackDelay);
		} else {
			curTargetBodyRadius = 0;
			curTargetNormalAttackRange = 0;
		}
	}
	
	/// <summary>
	/// With willFindTarget false, searching is disabled entirely after the target is cleared.
	/// </summary>
	public void aiClearTarget(bool willFindTarget) {
		if (curTarget != null) {
			curTarget.TargetByList.Remove(this);
			onTargetLost();
		}
		if (!willFindTarget) {
			searchTargetTime = float.MaxValue;
		}
	}
	
	public override void onTargetLost() {
		curTarget = null;
		curTargetUnit = null;
		searchTargetCount = 0;
		// A lost target is searched again quickly, within 0.1–0.2 s.
		searchTargetTime = Time.time + Random.Range(0.1f, ATTACK_AREA_ERROR);
		nextSkillId = -1;
		// Expiring the skill choice now makes the next target roll a skill choice at once.
		nextSkillIdExpireTime = Time.time;

		pathMoveEnd();
	}

	/// <summary>
	/// When the unit accepts new actions this decides among attack, dash, chase and idle turning.
	/// During a combo window it may buffer the next hit, and while casting a skill or being hit it
	/// only turns or records state.
	/// </summary>
	protected void onUpdateTarget() {
		Vector3 forward = transform.forward;
		Vector3 toTargetV = curTarget.transform.position - transform.position;
		float toTargetDisH = Vector3B.HMagnitude(toTargetV);

		if (unitComponent.isAcceptingAction()) {
			bool movementCommited = false;
			// Extra reach added when the target is idle and facing this unit.
			float targetHeadingCorrectionDist = 0f;

			// best hit要用
			SkillEvent attackEvent = null;
			bool targetAttackHit = false;
			float targetCurAtkDelay = curTargetNormalAttackDelay;
			// Estimated gap between this unit and the target's next hit area; the default is the
			// target's distance minus its normal reach.
			float targetDistToEventPos = toTargetDisH - curTargetNormalAttackRange; //for aggressive backoff
			Vector3 targetAttackDir = Vector3.zero;
			// Target behaviour is analysed only when aiPara.analyzeAction is set and the target is
			// a Unit.
			if (aiPara.analyzeAction && curTargetUnit != null) {
				if (curTargetUnit.isAcceptingAction()) {
					// 不攻擊+朝我靠近時安全距離增加
					if (toTargetDisH > curTargetBodyRadius) {
						// Equals 0.5 * cos(angle between the target's facing and the direction
						// toward this unit); a target facing straight at this unit adds 0.5.
						targetHeadingCorrectionDist = Mathf.Max(-Vector3.Dot(curTargetUnit.transform.forward, toTargetV), 0) * 0.5f / toTargetDisH;
					}
				} else switch (curTargetUnit.LatestActionEnum) {
				case ActionEnum.MELEE_ATTACK:
					// Reads the target's upcoming damage event, so its timing and area can be
					// compared with this unit's own attack.
					attackEvent = curTargetUnit.getNextAttackEvent();
					targetAttackHit = attackEvent != null;
					if (targetAttackHit) {
						targetCurAtkDelay = curTargetUnit.getEventTimeFromNow(attackEvent.eventTime);
						// targetCurAtkDelay is passed by ref and receives the seconds left until
						// the hit lands.
						targetDistToEventPos = getDistFromAttackEvent(curTargetUnit, attackEvent, ref targetCurAtkDelay, out targetAttackDir);
					}
					break;
				case ActionEnum.DASH_STEP:
					float dashDelay;
					// During a dash, distances are measured from where the dash will end, and the
					// dash time is added to the target's attack delay.
					toTargetV = curTargetUnit.calcSkillEndPosition(out dashDelay) - transform.position;
					toTargetDisH = Vector3B.HMagnitude(toTargetV);
					targetCurAtkDelay += dashDelay;
					targetDistToEventPos = toTargetDisH - curTargetNormalAttackRange;
					break;
				default:
					// Any other busy action uses neutral values of 1, which keep the trade-hit
					// test below from triggering.
					targetCurAtkDelay = 1f;
					targetDistToEventPos = 1f;
					break;
				}
			}

			bool visibleAttack = false;
			if (unitComponent.meleeWeaponMotion != null && unitComponent.meleeWeaponMotion.normalAttackSeq.Length > 0) {
				// A bullet attacker also needs a clear line of sight to count the target as in
				// range.
				visibleAttack = toTargetDisH <= normalAttackRange + curTargetBodyRadius + targetHeadingCorrectionDist
						&& (!isNormalAttackBullet || lineOfSightTest());
			}

			bool visibleSkillAttack = false;
			if (skillAttackRange != null) {
				// Rolls the skill choice again at most once per second while no skill is held, or
				// every 2 s after one is picked.
				if (Time.time >= nextSkillIdExpireTime) {
					nextSkillId = -1;
					nextSkillIdExpireTime = Time.time + 1f;
					// Tries skills only when the target is within the longest skill range plus
					// 1.5, and only with probability aiPara.skillAttackProb.
					if (toTargetDisH <= maxSkillAttackRange + curTargetBodyRadius + READY_SKILL_EXTRA_DIST && aiPara.skillAttackProb > Random.value) {
						for (int i = 0; i < unitCharInfo.skillAttacks.Length; i++) {
							if (toTargetDisH <= skillAttackRange[i] + curTargetBodyRadius) {
								// Among the skills that reach the target and whose cost can be
								// paid, keeps the one with the shortest range.
								if (nextSkillId < 0 || skillAttackRange[i] < skillAttackRange[nextSkillId]) {
									if (unitComponent.canPaySkillCost(ActionEnum.SKILL_ATTACK_AI, unitCharInfo.skillAttacks[i], i)) {
										nextSkillId = i;
										nextSkillIdExpireTime = Time.time + 2f;
									}
								}
							}
						}
					}
				}
				// The chosen skill stays queued until it expires, but fires only while the target
				// is inside that skill's range.
				if (nextSkillId >= 0 && toTargetDisH <= skillAttackRange[nextSkillId] + curTargetBodyRadius) {
					visibleSkillAttack = true;
				}
			}
				
			// 排除看不見的
			if (visibleAttack || visibleSkillAttack) {
				// A target behind this unit is never attacked unless it is closer than bodyRadius.
				if (toTargetDisH > bodyRadius && Vector3.Dot(toTargetV, forward) < 0f) {
					// 正背面皆不考慮攻
					visibleAttack = false;
					visibleSkillAttack = false;
				}
			}
			if (visibleAttack || visibleSkillAttack) {
				// Bullet users need line of sight; melee users hold off while the target is
				// already in a hit reaction.
				if ((isNormalAttackBullet && !lineOfSightTest())
					|| (!isNormalAttackBullet && curTargetUnit != null && curTargetUnit.LatestActionEnum == ActionEnum.BEING_HIT)
					) {
					visibleAttack = false;
					visibleSkillAttack = false;
				}
			}

			// Skips a normal attack that would land after the target's hit when this unit is
			// inside its area. With a delay of 0.3 and a gap of 0.8, 0.8 - 0.9 = -0.1 < 0.2, so
			// the attack is skipped.
			if (visibleAttack && targetAttackHit && normalAttackDelay > targetCurAtkDelay && targetDistToEventPos - 3*targetCurAtkDelay < ATTACK_AREA_ERROR) {
				visibleAttack = false;
			}

			if (visibleAttack || visibleSkillAttack) {
				// On the first frame an attack becomes possible, a hesitation delay is rolled; it
				// is not rolled again while the flag stays 1.
				if (delayAttackFlag != 1) {
					delayAttackFlag = 1;
					// Lower initiative gives a longer wait; initiative 0.5 gives 0.51 and, with
					// analyzeAction, a delay of 0.051–0.151 s.
					float antiAttackProb = 1.01f - aiPara.attackInitiative;
					if (aiPara.analyzeAction) {
						delayAttackTime = Time.time + Random.Range(antiAttackProb*0.1f, 0.1f + antiAttackProb*0.1f);
					} else {
						delayAttackTime = Time.time + Random.Range(antiAttackProb*ATTACK_AREA_ERROR, ATTACK_AREA_ERROR + antiAttackProb*0.3f);
					}
					// When both attacks are possible, a failed skill roll keeps the normal attack
					// and blocks skill choice until just after the delay.
					if (visibleAttack && visibleSkillAttack && aiPara.skillAttackProb <= Random.value) {
						visibleSkillAttack = false;
						nextSkillId = -1;
						nextSkillIdExpireTime = delayAttackTime + 0.1f;
					}
				}
				if (visibleAttack) {
					// The attack waits for both the hesitation delay and the regular attack
					// period.
					visibleAttack = Time.time >= delayAttackTime && Time.time >= regularAttackTime;		// 其他角色在攻擊中則也會拖延攻擊
				}
				if (visibleSkillAttack) {
					visibleSkillAttack = Time.time >= delayAttackTime && Time.time >= regularAttackTime;	// 其他角色在攻擊中則也會拖延攻擊
				}
			} else {
				// Losing attack opportunity resets the flag, so hesitation is rolled again next
				// time.
				delayAttackFlag = 0;
			}

			if (visibleAttack || visibleSkillAttack) {
				// Counts other units already attacking the same target.
				int attackingTargeters = 0;
				ActionEnum otherActionEnum;
				foreach (UnitControllerBase unitCtrl in curTarget.TargetByList) {
					if (unitCtrl == this) {
						continue;
					}
					otherActionEnum = unitCtrl.unitComponent.LatestActionEnum;
					if (otherActionEnum == ActionEnum.MELEE_ATTACK || otherActionEnum == ActionEnum.SKILL_ATTACK_AI) {
						++ attackingTargeters;
					}
				}
				// With other attackers, the chance to join is initiative divided by their count;
				// initiative 0.6 with 2 attackers gives 0.3.
				if (attackingTargeters == 0 || aiPara.attackInitiative > Random.value * attackingTargeters) {
					float attackDegree;

					// After recovering from a hit, the facing snaps straight to the target;
					// otherwise it turns at most TURN_SPEED * deltaTime.
					if (allowWakeupTurn) {
						attackDegree = Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg;
						allowWakeupTurn = false;
					} else {
						attackDegree = Mathf.MoveTowardsAngle(transform.eulerAngles.y
							, Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg
							, TURN_SPEED * Time.deltaTime);
					}

					if (visibleSkillAttack) {
						unitComponent.setPendingAction(ActionEnum.SKILL_ATTACK_AI, unitCharInfo.skillAttacks[nextSkillId], attackDegree, nextSkillId);
						nextSkillId = -1;
						// Skill cooldown shrinks as skill probability rises; a skillAttackProb of
						// 0.25 gives 10 / 1.25 = 8 s.
						nextSkillIdExpireTime = Time.time + 10f / (1 + aiPara.skillAttackProb);
					} else if (visibleAttack) {
						// Always opens with the first entry of the normal attack sequence; later
						// hits come from the combo branch.
						unitComponent.setPendingAction(ActionEnum.MELEE_ATTACK, unitComponent.meleeWeaponMotion.normalAttackSeq[0], attackDegree, 0);
					}
					delayAttackFlag = 0;
					regularAttackTime = Time.time + aiPara.regularAttackPeriod;
					movementCommited = true;
				} else {
					// Being outvoted by other attackers re-enters hesitation for 0.5–1.0 s.
					delayAttackFlag = 1;
					delayAttackTime = Time.time + Random.Range(MULTI_ATTACKER_DELAY, DISPERSE_MAX_TIME);
				}
			}
			// A dodge planned in warnDamageLine with a dash runs here once, as long as it has not
			// expired and no attack was issued.
			if (!movementCommited && lastDispersedPosFlag
				&& lastDispersedNeedDash
				&& Time.time < lastDispersedExpireTime) {
				unitComponent.setPendingAction(ActionEnum.DASH_STEP, stepSkillInfo
					, Mathf.Atan2(lastDispersedPos.x - lastDispersedMyPos.x, lastDispersedPos.z - lastDispersedMyPos.z) * Mathf.Rad2Deg, 0);
				lastDispersedPosFlag = false;
				movementCommited = true;
			}

			// 距離過遠會追下去
			if (!movementCommited && unitComponent.CurMoveSpeedW > 0) {
				// While walking, the unit keeps closing to normalAttackRange; from idle it starts
				// only beyond normalAttackRange plus the target's radius.
				if (toTargetDisH > (unitComponent.LatestActionEnum == ActionEnum.WALK ? normalAttackRange : normalAttackRange + curTargetBodyRadius)
					|| (isNormalAttackBullet && !lineOfSightTest())) {
					// Does not step into the target's imminent hit area.
					if (!targetAttackHit || targetDistToEventPos > ATTACK_AREA_PREVENT_ADVANCE) {
						int dispersingType = 0;

						// Pathfinding
						if (!pathMoveEnable && isExpectMoveAndFail()) {
							if (curTargetUnit != null && curTargetUnit.CurPathwayPoint != null) {
								pathMoveBegin(curTargetUnit.transform.position, curTargetUnit.CurPathwayPoint);
								lastDispersedPosFlag = false;
								movementCommited = true;
							}
						} else {
							// Moves toward a dispersed point when one is active; dispersingType 0
							// means the goal is the target itself.
							toTargetV = getDispersedPos(curTarget, out dispersingType) - transform.position;
							toTargetDisH = Vector3B.HMagnitude(toTargetV);
							// A path is kept only while heading straight at the target; a detour
							// cancels it at the next check.
							if (dispersingType == 0 && pathMoveEnable) {
								pathMoveUpdateTarget(curTarget.transform.position, curTargetUnit.CurPathwayPoint);
								movementCommited = true;
							}
						}
						if (pathMoveEnable && !movementCommited) {
							pathMoveEnd();
						}

						if (pathMoveEnable) {
							// onUpdatePathMove returns false once the path ends, and the direct
							// walk below then takes over this frame.
							movementCommited = onUpdatePathMove();
						}

						if (!movementCommited) {
							// Normalizes the flat direction and scales it to the current move
							// speed.
							Vector3 moveVector = new Vector3(toTargetV.x * unitComponent.CurMoveSpeedW / toTargetDisH, 0f,
								toTargetV.z * unitComponent.CurMoveSpeedW / toTargetDisH);
							unitComponent.setPendingAction(ActionEnum.WALK, moveVector);
							// Records the planned displacement, so the next frame can tell whether
							// the unit was blocked.
							setExpectMove(transform.position, moveVector * Time.deltaTime);
							movementCommited = true;
						}
					}
				}
			}

			// Nothing else was issued, so the unit stands still and turns toward the target.
			if (!movementCommited) {
				Vector3 moveEuler = transform.eulerAngles;
				if (allowWakeupTurn) {
					moveEuler.y = Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg;
					allowWakeupTurn = false;
				} else {
					moveEuler.y = Mathf.MoveTowardsAngle(moveEuler.y
						, Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg
						, TURN_SPEED * Time.deltaTime);
				}
				transform.eulerAngles = moveEuler;
				unitComponent.setPendingAction(ActionEnum.IDLE);
				movementCommited = true;
			}
		} else if (unitComponent.isAcceptingBufferedAction()) {
			// Combo continuation is decided only while no follow-up is buffered yet.
			if (unitComponent.BufferedActionEnum == ActionEnum.NULL) {
				// After a declined combo, further combo rolls wait NO_COMBO_DELAY_TIME.
				if (delayAttackFlag != 2 || Time.time > delayAttackTime) {
					// The sequence wraps: after its last hit, index 0 is tried.
					int nextMeleeAttackIdx = unitComponent.CurNormalAttackSeq() + 1;
					if (nextMeleeAttackIdx >= unitComponent.meleeWeaponMotion.normalAttackSeq.Length) {
						nextMeleeAttackIdx = 0;
					}

					float attackProb = 0;
					// A missing entry in comboProbArray gives a probability of 0, so the combo
					// always ends at that point.
					if (nextMeleeAttackIdx < aiPara.comboProbArray.Length) {
						attackProb = aiPara.comboProbArray[nextMeleeAttackIdx];
					}
					// Continues only when the target is neither overlapping nor out of reach, and
					// the combo roll succeeds.
					if (toTargetDisH >= bodyRadius + curTargetBodyRadius && toTargetDisH <= normalAttackRange + curTargetBodyRadius
						&& attackProb > Random.value) {
						float toTargetDegree = Mathf.MoveTowardsAngle(transform.eulerAngles.y
							, Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg
							, COMBO_MAX_TURN);
						unitComponent.setBufferedAction(ActionEnum.MELEE_ATTACK, unitComponent.meleeWeaponMotion.normalAttackSeq != null ? unitComponent.meleeWeaponMotion.normalAttackSeq[nextMeleeAttackIdx] : null, toTargetDegree, nextMeleeAttackIdx);
					} else {
						// A declined combo starts the pause in which no further combo is rolled.
						delayAttackFlag = 2;
						delayAttackTime = Time.time + NO_COMBO_DELAY_TIME;
					}
				}
			}
		} else if (unitComponent.LatestActionEnum == ActionEnum.SKILL_ATTACK_AI) {
			// While casting an AI skill, the unit keeps turning toward the target at TURN_SPEED.
			Vector3 moveEuler = transform.eulerAngles;
			moveEuler.y = Mathf.MoveTowardsAngle(moveEuler.y
				, Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg
				, TURN_SPEED * Time.deltaTime);
			transform.eulerAngles = moveEuler;
		} else if (unitComponent.LatestActionEnum == ActionEnum.BEING_HIT) {
			// The next facing change may snap, and the time of waking up is recorded for
			// onBeforeHit's wake-up dash window.
			allowWakeupTurn = true;
			if (unitComponent.isWakingUp()) {
				lastWakeupTime = Time.time;
			}
		}

		// 非UnitAI主动，固定转向
		if (aiPara.attackingAngularSpeed > 0) {
			// Turns during MELEE_ATTACK and SKILL_ATTACK, whoever started them, at
			// aiPara.attackingAngularSpeed per second.
			if (unitComponent.LatestActionEnum == ActionEnum.MELEE_ATTACK || unitComponent.LatestActionEnum == ActionEnum.SKILL_ATTACK) {
				Vector3 moveEuler = transform.eulerAngles;
				moveEuler.y = Mathf.MoveTowardsAngle(moveEuler.y, Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg
						, aiPara.attackingAngularSpeed * Time.deltaTime);
				transform.eulerAngles = moveEuler;
			}
		}
	}

	/// <summary>
	/// Walks toward the followed unit, with the same blocked-move and dispersal handling as target
	/// chasing. Speed is eased down near the leader, and once the leader is close enough the unit
	/// idles and faces it.
	/// </summary>
	protected void onUpdateFollow() {
		Vector3 toTargetV = curFollowUnit.transform.position - transform.position;
		float toTargetDisH = Vector3B.HMagnitude(toTargetV);

		if (unitComponent.isAcceptingAction()) {
			bool movementCommited = false;

			if (!movementCommited && unitComponent.CurMoveSpeedW > 0) {
				// Hysteresis: a walking unit stops only once the gap between bodies closes to
				// FOLLOW_DISTANCE_INNER (0). An idle unit starts moving only beyond 1.5.
				if (toTargetDisH > (unitComponent.LatestActionEnum == ActionEnum.WALK ? FOLLOW_DISTANCE_INNER : FOLLOW_DISTANCE_IDLE) + bodyRadius + curFollowBodyRadius) {
					int dispersingType = 0;
					
					// Pathfinding
					if (!pathMoveEnable && isExpectMoveAndFail()) {
						if (curFollowUnit.CurPathwayPoint != null) {
							pathMoveBegin(curFollowUnit.transform.position, curFollowUnit.CurPathwayPoint);
							lastDispersedPosFlag = false;
							movementCommited = true;
						}
					} else {
						toTargetV = getDispersedPos(curFollowUnit, out dispersingType) - transform.position;
						toTargetDisH = Vector3B.HMagnitude(toTargetV);
						if (dispersingType == 0 && pathMoveEnable) {
							pathMoveUpdateTarget(curFollowUnit.transform.position, curFollowUnit.CurPathwayPoint);
							movementCommited = true;
						}
					}
					if (pathMoveEnable && !movementCommited) {
						pathMoveEnd();
					}
					
					if (pathMoveEnable) {
						movementCommited = onUpdatePathMove();
					}

					if (!movementCommited) {
						// Gap between the two bodies, used to ease speed near the leader.
						float dist2node = toTargetDisH - bodyRadius - curFollowBodyRadius;
						float speedNear = unitComponent.CurMoveSpeedW * 0.25f;
						// With a moving leader, near speed is capped at half the leader's speed,
						// so this unit settles beside it instead of overtaking.
						if (curFollowUnit.CurMoveSpeedW > 0 && curFollowUnit.CurMoveSpeedW * 0.5f < speedNear) // 跟人规则，这样大部分情况下会平行跟随
							speedNear = curFollowUnit.CurMoveSpeedW * 0.5f;
						// Lerp clamps its factor, so a gap of 0.75 or less gives speedNear and 1.5
						// or more gives full speed. At speed 8 with a leader at 2, speedNear is 1
						// and a gap of 1.125 gives 4.5.
						float desireSpeed = Mathf.Lerp(speedNear, unitComponent.CurMoveSpeedW, (dist2node - 0.75f) / 0.75f);
						
						int dt;
						// Calling again in the same frame does not rescan once a scan has run,
						// since lastDispersedDetectTime was just set.
						toTargetV = getDispersedPos(curFollowUnit, out dt) - transform.position;
						toTargetDisH = Vector3B.HMagnitude(toTargetV);
						
						Vector3 moveVector = new Vector3(toTargetV.x * desireSpeed / toTargetDisH, 0f,
						                                 toTargetV.z * desireSpeed / toTargetDisH);
						unitComponent.setPendingAction(ActionEnum.WALK, moveVector);
						setExpectMove(transform.position, moveVector * Time.deltaTime);
						movementCommited = true;
					}
				}
			}

			// The unit is close enough, or cannot move, so it idles and turns toward the leader.
			if (!movementCommited) {
				Vector3 moveEuler = transform.eulerAngles;
				if (allowWakeupTurn) {
					moveEuler.y = Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg;
					allowWakeupTurn = false;
				} else {
					moveEuler.y = Mathf.MoveTowardsAngle(moveEuler.y
						, Mathf.Atan2(toTargetV.x, toTargetV.z) * Mathf.Rad2Deg
						, TURN_SPEED * Time.deltaTime);
				}
				transform.eulerAngles = moveEuler;
				unitComponent.setPendingAction(ActionEnum.IDLE);
				movementCommited = true;
			}
		} else if (unitComponent.LatestActionEnum == ActionEnum.BEING_HIT) {
			allowWakeupTurn = true;
			if (unitComponent.isWakingUp()) {
				lastWakeupTime = Time.time;
			}
		}
	}

	/// <summary>
	/// 取得我現在要分散移位的位置。未分散時回傳的是target的position，dispersingType是分散類型
	/// </summary>
	private Vector3 getDispersedPos(IAttacked moveTarget, out int dispersingType) {

		// When nearby units stand in the way, a side point is chosen by bending two boundary rays
		// outward around them. The shorter detour is taken and kept until it expires, the goal
		// moves far or the unit passes it.
		Vector3 dstPos = moveTarget.transform.position;
		Vector3 mePos = transform.position;
		Vector3 toDst = dstPos - mePos;
		float toDstDis;
		// Rescans neighbours at most once per DISPERSE_MAX_TIME, and never when dispersal is
		// disabled.
		if (!aiPara.disperseMoveDisable && Time.time - lastDispersedDetectTime > DISPERSE_MAX_TIME) {
			// Skips dispersal when already touching the goal.
			if ((toDstDis = Vector3B.HMagnitude(toDst)) > bodyRadius + curTargetBodyRadius) {
				// Recomputes only when no point is active, or, once the point is older than
				// DISPERSE_MIN_TIME, when it has expired or the goal has moved. At distance 8 the
				// allowed squared shift is 4 + 64 * 0.0625 = 8, which is about 2.83 units.
				if (
					!lastDispersedPosFlag || 
					(Time.time - lastDispersedDetectTime > DISPERSE_MIN_TIME && (						// 分散走位最短維持時間
						Vector3B.HSqrDistance(dstPos, lastDispersedTargetPos) > 4f + toDstDis * toDstDis * LOS_REUSE_RADIUS_SQ
						|| Time.time > lastDispersedExpireTime)		// 分散走位最長維持時間
					)
				) {
					nearUnitListA.Clear();
					List<UnitDisperseData> nearBlockers = nearUnitListA;		// 可能會block我走向目的地的unit list
					Vector3 toDstDir = Vector3B.HNormalized(toDst);
					// quarterX is toDstDir rotated 90 degrees in the ground plane; it forms the x
					// axis of the local frame.
					Vector3 quarterX = new Vector3(toDstDir.z, toDstDir.y, -toDstDir.x);
					// The destination itself in the local frame.
					Vector3 quarterZ = new Vector3(0f, 0f, toDstDis);

					// 檢查附近的unit有無擋到
					Collider[] surroundUnits = Physics.OverlapSphere(mePos, bodyRadius + DISPERSE_MIN_DISTANCE + 2f, Unit.allUnitsLayerMask);
					foreach (Collider col in surroundUnits) {
						if (!col.enabled) {
							continue;
						}
						Unit surroundUnit = Unit.getUnit(col);
						// Skips this unit, the goal itself and dead units.
						if (surroundUnit == null || surroundUnit == unitComponent || surroundUnit == moveTarget || surroundUnit.unitAttribComponent.IsDead) {
							continue;
						}

						UnitDisperseData blocker = new UnitDisperseData();
						blocker.foundUnit = surroundUnit;
						blocker.blockerBodyRadius = surroundUnit.unitAttribComponent.getCharInfo().bodyRadius;
						blocker.centerDistLimit = bodyRadius + blocker.blockerBodyRadius - COLLISION_MARGIN;
						blocker.blockerFromMe = surroundUnit.transform.position - mePos;
						blocker.blockerFromMeLength = Vector3B.HMagnitude(blocker.blockerFromMe);
						blocker.blockerFromMeR.x = Vector3B.HDotProduct(blocker.blockerFromMe, quarterX);
						blocker.blockerFromMeR.y = 0f;
						// Projects the blocker offset onto the local axes: x is the sideways
						// offset and z the forward distance.
						blocker.blockerFromMeR.z = Vector3B.HDotProduct(blocker.blockerFromMe, toDstDir);
						nearBlockers.Add(blocker);
					}

					if (nearBlockers.Count > 0) {
						// Both boundary rays start aimed straight at the destination.
						Vector3 leftmostD = quarterZ;
						float leftmostDis = toDstDis;
						Vector3 leftmostDir = Vector3.forward;
						Vector3 rightmostD = quarterZ;
						float rightmostDis = toDstDis;
						Vector3 rightmostDir = Vector3.forward;

						nearUnitListB.Clear();
						List<UnitDisperseData> nextBlockers = nearUnitListB;
						// Each pass bends the rays around the blockers they touch, and carries the
						// untouched blockers to the next pass. A bent ray may hit them later, so
						// at most min(count, 4) passes run.
						for (int i = Mathf.Min(nearBlockers.Count, 4); i > 0; i --) {
							foreach (UnitDisperseData blocker in nearBlockers) {
								bool isBlocker = false;
								// 在「向左最極限」線的左側且接近（..ular dist < center dist limit）者
								float projLength = Vector3B.HDotProduct(blocker.blockerFromMeR, leftmostDir);
								// A blocker counts as hit when it lies within centerDistLimit of
								// the ray segment, or within that limit of the ray's end point
								// when it lies beyond the end.
								if (
									// exactly projectile
									(projLength > 0f && projLength < leftmostDis 
										&& Mathf.Abs(Vector3B.HCrossProduct(blocker.blockerFromMeR, leftmostDir)) < blocker.centerDistLimit)
									// not exactly
									|| (projLength >= leftmostDis && Vector3B.HSqrDistance(blocker.blockerFromMeR, leftmostD) < blocker.centerDistLimit * blocker.centerDistLimit)
									) {
									Vector3 temporalL = blocker.blockerFromMeR;
									// Offsets the blocker sideways by the combined radii plus
									// margin, giving a point the ray must pass to clear it.
									temporalL.x += blocker.blockerBodyRadius + bodyRadius + COLLISION_MARGIN;
									// This cross-product sign test replaces the ray only when the
									// new point turns it further toward +x, so the ray only ever
									// widens.
									if (temporalL.x * leftmostD.z > leftmostD.x * temporalL.z) {
										leftmostD = temporalL;
										leftmostDis = Vector3B.HMagnitude(leftmostD);
										leftmostDir = leftmostD * (1f / leftmostDis);
									}
									isBlocker = true;
								}
								// 在「向右最極限」線的右側且接近（..ular dist < center dist limit）者
								projLength = Vector3B.HDotProduct(blocker.blockerFromMeR, rightmostDir);
								if (
									// exactly projectile
									(projLength > 0f && projLength < rightmostDis
										&& Mathf.Abs(Vector3B.HCrossProduct(blocker.blockerFromMeR, rightmostDir)) < blocker.centerDistLimit)
									// not exactly
									|| (projLength >= rightmostDis && Vector3B.HSqrDistance(blocker.blockerFromMeR, rightmostD) < blocker.centerDistLimit * blocker.centerDistLimit)
								) {
									Vector3 temporalR = blocker.blockerFromMeR;
									// Mirror of the step above: the offset goes toward -x and the
									// ray only turns further toward -x.
									temporalR.x -= blocker.blockerBodyRadius + bodyRadius + COLLISION_MARGIN;
									if (temporalR.x * rightmostD.z < rightmostD.x * temporalR.z) {
										rightmostD = temporalR;
										rightmostDis = Vector3B.HMagnitude(rightmostD);
										rightmostDir = rightmostD * (1f / rightmostDis);
									}
									isBlocker = true;
								}
								if (!isBlocker) {
									nextBlockers.Add(blocker);
								}
							}
							// Stops early once a pass leaves no untouched blockers; otherwise the
							// list roles swap.
							if (nextBlockers.Count == 0) {
								break;
							} else {
								List<UnitDisperseData> swapList = nearBlockers;
								nearBlockers = nextBlockers;
								nextBlockers = swapList;
								nextBlockers.Clear();
							}
						}

						// see which is closer, if y == z
						Vector3 bestD;
						float bestDis;
						// Picks the side with the shorter two-leg route, from here to the ray's
						// end and from there to the destination.
						if (leftmostDis + Vector3B.HDistance(leftmostD, quarterZ) <= rightmostDis + Vector3B.HDistance(rightmostD, quarterZ)) {
							bestD = leftmostD;
							bestDis = leftmostDis;
						} else {
							bestD = rightmostD;
							bestDis = rightmostDis;
						}

						// A bestD.x of 0 means neither ray moved, so nothing blocks the way and no
						// point is set.
						if (bestD.x != 0f) {
							// Pushes the point out along the chosen ray by up to 1; with bestDis 3
							// and a random value of 0.5, the ratio is 3.5 / 3 ≈ 1.167.
							float randomRatio = (bestDis + Random.value * DISPERSE_SEPARATION_RND_MAX) / bestDis;
							lastDispersedPosFlag = true;
							// Converts the local point back to world space.
							lastDispersedPos = mePos + quarterX * (bestD.x * randomRatio) + toDstDir * (bestD.z * randomRatio);	// 強制繞行以引出路線的差異，而不考慮是口字型或日字型繞行
							lastDispersedExpireTime = Time.time + DISPERSE_MIN_TIME;
							lastDispersedMyPos = mePos;
							lastDispersedTargetPos = dstPos;
							lastDispersedNeedDash = false;
						}
					}

					lastDispersedDetectTime = Time.time;

					// Clears the shared buffers, so other instances start with empty lists.
					nearUnitListA.Clear();
					nearUnitListB.Clear();
				}
			}
		}

		// With no active point the real goal is returned as type 0.
		if (!lastDispersedPosFlag) {
			dispersingType = 0;
			return dstPos;
		} else {
			Vector3 toDisperseV = lastDispersedPos - lastDispersedMyPos;
			// The point counts as passed once progress along the planned leg reaches its full
			// length.
			if (Vector3B.HDotProduct(mePos - lastDispersedMyPos, toDisperseV) >= Vector3B.HSqrMagnitude(toDisperseV)) {
				// 若维持路线把角色带到错误的路线的去，那会有两种统一可能性：
				// 1.已经通过中心线了（人的位置在中心线的右边），这个可以直接引导
				// 2.未通过中心线（人的位置在中心线的左边），这个会导致人反走，这个时候需要修正目标点到新的中心线去（产生与情景1产生相同效果）
				// 然后，我们还要解决一种特殊情况，实际上又开始会有第3种情景，如下的a项：
				//     @ --
				//          ---> lastDispersedPos     我们的角色走到这里就会进行a项修正，因为是并行的，所以还是会反走
				Vector3 newDstPos = dstPos + (lastDispersedPos - lastDispersedMyPos);
				// a项：就是防止角色跑到新建的路线另一侧去，如果会跑到，那就强行限制在直线上（有特殊情况时，直接让它跑得更远修正情况）
				float projPos = Vector3B.HDotProduct(newDstPos - mePos, toDisperseV);
				if (projPos < 0.0f) { // 表明角色已经到这条射线的另一侧了
					// Slides the shifted goal back along the leg until it is level with the unit,
					// so the unit cannot turn back along the leg.
					newDstPos -= (toDisperseV * (projPos / Vector3B.HSqrMagnitude(toDisperseV)));
				}
				// Type 2: the dispersed point is passed, and the goal is the destination offset by
				// the detour leg.
				dispersingType = 2;
				return newDstPos;
			} else {
				// Type 1: still heading to the dispersed point.
				dispersingType = 1;
				return lastDispersedPos;
			}
		}
	}

	/// <summary>
	/// 子彈測試器種的注視器。
	/// </summary>
	/// <param name="sourceUnit">射击者</param>
	/// <param name="startPos">射击起点</param>
	/// <param name="lineDir">射击方向</param>
	/// <param name="lineDist">射击距离</param>
	/// <param name="isNearest">最近</param>
	public override void warnDamageLine(Unit sourceUnit, Vector3 startPos, Vector3 lineDir, float lineDist, bool isNearest) {
		// Reacts to a warned damage line by planting a dodge point, with a dash during melee when
		// aiPara allows. Only hostile sources are handled, and only with analyzeAction enabled.
		if ( ! Unit.isHostileSide(unitComponent.sideId, sourceUnit.sideId)) {
			return;
		}
		if ( ! aiPara.analyzeAction) {
			return;
		}
		Vector3 mePos = transform.position;
		// Projection of this unit's position onto the line direction, used as the distance along
		// the shot.
		float toMeDist = Vector3.Dot(mePos - startPos, lineDir);
		// Its sign picks which perpendicular becomes dodgeDirection, and distToLine is then made
		// non-negative.
		float distToLine = Vector3B.HCrossProduct(mePos - startPos, lineDir);
		Vector3 dodgeDirection;
		if (distToLine >= 0) {
			dodgeDirection = new Vector3(- lineDir.z, 0f, lineDir.x);
		} else {
			distToLine = - distToLine;
			dodgeDirection = new Vector3(lineDir.z, 0f, - lineDir.x);
		}
		// toMeDist of 6 gives 6 / 15 + 0.35 = 0.75 s.
		float timeUntilPass = toMeDist / 15f + 0.35f;
		// Reachable move distance in that time plus the current offset, minus the body radius and
		// 0.25. A negative value returns without setting a dodge.
		float lineDistFromMe = unitComponent.CurMoveSpeedW * timeUntilPass + distToLine - bodyRadius - 0.25f;
		if (lineDistFromMe < 0) {
			return;
		}
		
		float prob;
		if (aiPara.analyzeAction) {
			// With bodyRadius 0.75 the bounds are 2 and 5; lineDistFromMe 3.5 gives InverseLerp
			// 0.5 and a dodge chance of 0.6.
			prob = Mathf.Lerp(WARN_ARROW_BOSS_EVADE_PROB_LOW, WARN_ARROW_BOSS_EVADE_PROB_HIGH,
			                  Mathf.InverseLerp((WARN_ARROW_BOSS_SPARE_LOW) * (bodyRadius + 0.25f), (WARN_ARROW_BOSS_SPARE_HIGH) * (bodyRadius + 0.25f), lineDistFromMe));
		} else {
			return;
		}
		
		if (Random.value < prob) {
			lastDispersedPosFlag = true;
			lastDispersedNeedDash = false;
			
			// During a melee attack the along-line shift is dropped; the unit may also clear its
			// buffered combo and dash instead.
			if (unitComponent.LatestActionEnum == ActionEnum.MELEE_ATTACK) {
				lineDistFromMe = 0;
				if (aiPara.dashOnArrowProb > 0 && Random.value < aiPara.dashOnArrowProb) {		// ready to roll
					if (unitComponent.BufferedActionEnum != ActionEnum.NULL) {
						unitComponent.clearBufferedAction();
					}
					delayAttackFlag = 2;
					delayAttackTime = Time.time + NO_COMBO_DELAY_TIME;
					lastDispersedNeedDash = true;
				}
			}

			// choose whether to rush right or left by target position
			lastDispersedPos = mePos + (dodgeDirection * (bodyRadius + 0.25f - distToLine*0.5f));
			if (curTarget != null) {
				Vector3 relativeDodgePos = curTarget.transform.position - mePos;
				// Shifts the point along the line toward the target's side, and further sideways
				// when the target lies in the dodge direction.
				lastDispersedPos += lineDistFromMe * unitComponent.CurMoveSpeedW / 15f * Mathf.Sign(Vector3.Dot(relativeDodgePos, lineDir)) * lineDir
					+ Mathf.Max(Vector3B.HDotProduct(relativeDodgePos, dodgeDirection), 0f) * dodgeDirection;
			}

			lastDispersedMyPos = mePos;
			lastDispersedTargetPos = sourceUnit.transform.position;
			lastDispersedDetectTime = Time.time;
			// The dodge point expires when the projectile is expected to pass.
			lastDispersedExpireTime = Time.time + timeUntilPass;
		}
	}

	/// <summary>
	/// On being hit, the unit may dash within a short window after waking up; a guest attacker is
	/// recorded as a valid target.
	/// </summary>
	private void onBeforeHit(IAttacker attacker) {
		// wake-up step
		if (aiPara.wakeupDashProb > 0 && Random.value < aiPara.wakeupDashProb && Time.time < lastWakeupTime + normalAttackDelay + WAKEUP_DASH_TIME_LIMIT) {
			if (unitComponent.isAcceptingAction() || unitComponent.LatestActionEnum == ActionEnum.MELEE_ATTACK) {
				if (unitComponent.LatestActionEnum != ActionEnum.DASH_STEP && stepSkillInfo != null && curTarget != null) {
					Vector3 backOffVector = curTarget.transform.position - transform.position;
					// When within normalAttackRange + 5 of the target, the heading is jittered by
					// a random point inside the combined radii.
					if (Vector3B.HSqrMagnitude(backOffVector) <= (normalAttackRange + 5f) * (normalAttackRange + 5f)) {
						Vector2 rand = Random.insideUnitCircle * (curTargetBodyRadius + bodyRadius);
						backOffVector.x += rand.x;
						backOffVector.z += rand.y;
					}
					// The heading comes from the direction toward the target, after any jitter.
					unitComponent.setPendingAction(ActionEnum.DASH_STEP, stepSkillInfo
						, Mathf.Atan2(backOffVector.x, backOffVector.z) * Mathf.Rad2Deg, 0);
					unitComponent.addProtectFurtherDamage(WAKEUP_DASH_INVINCIBLE_TIME);
				}
			}
		}

		if (attacker.IsGuestTarget) {
			addHostileGuest(attacker.GetInstanceID());
		}
	}

	/// <summary>
	/// Sets the leader; an active dispersed point is dropped when a target exists, so chasing
	/// re-plans.
	/// </summary>
	public override void setFollowUnit(Unit followUnit) {
		curFollowUnit = followUnit;
		curFollowBodyRadius = curFollowUnit.unitAttribComponent.getCharInfo().bodyRadius;
		
		if (curTarget != null)
			lastDispersedPosFlag = false;
	}

	/// <summary>
	/// Plans a fresh path from the current position and smooths it. When smoothing cannot reach the
	/// safe index, the search is treated as failed.
	/// </summary>
	private void pathMoveBegin(Vector3 newDestPos, PathwayPoint destPathwayPoint) {
		pathMoveDestWayPoint = destPathwayPoint;

		if (pathMoveWayPoints == null) {
			pathMoveWayPoints = new List<Vector3>(16);
		} else {
			pathMoveWayPoints.Clear();
		}
		
		pathMoveStartPos = transform.position;
		pathMoveFindResult = PathwayRoot.sceneInstance.findPath(pathMoveWayPoints, pathMoveStartPos, newDestPos, unitComponent.CurPathwayPoint, pathMoveDestWayPoint);
		pathMoveStepSafe = 0;
		// smoothPath returns the index to head for; an index below pathMoveStepSafe means no
		// usable shortcut.
		pathMoveStepHeading = PathwayRoot.sceneInstance.smoothPath(unitComponent.characterController.radius, unitComponent.characterController.height, transform.position, pathMoveWayPoints, pathMoveStepSafe, pathMoveFindResult);
		if (pathMoveStepHeading < pathMoveStepSafe) {
			pathMoveFindResult = false;
			pathMoveStepHeading = pathMoveStepSafe;
		}
		pathMoveLastSmoothPos = pathMoveStartPos;
		pathMoveEnable = true;
	}

	/// <summary>
	/// Keeps the current path unless the goal moved beyond a distance-scaled tolerance, the unit
	/// moved far since the last smoothing, or the last move was blocked.
	/// </summary>
	private void pathMoveUpdateTarget(Vector3 newDestPos, PathwayPoint newPathwayPoint) {
		if (!pathMoveEnable) {
			pathMoveBegin(newDestPos, newPathwayPoint);
			return;
		}
		// true if the target destination doesn't change much
		float winterView = 4*4 + Vector3B.HSqrDistance(newDestPos, transform.position) * LOS_REUSE_RADIUS_SQ;
		if (Vector3B.HSqrDistance(pathMoveWayPoints[pathMoveWayPoints.Count - 1], newDestPos) > winterView
			|| Vector3B.HSqrDistance(pathMoveLastSmoothPos, transform.position) > SMOOTH_INTERVAL_DIST * SMOOTH_INTERVAL_DIST
			|| isExpectMoveAndFail()) {
			// With the same destination pathway point, only the last waypoint is moved and the
			// path re-smoothed; failing that, the path is planned again.
			if (pathMoveDestWayPoint == newPathwayPoint) {
				pathMoveWayPoints[pathMoveWayPoints.Count - 1] = newDestPos;
				pathMoveLastSmoothPos = transform.position;
				pathMoveStepHeading = PathwayRoot.sceneInstance.smoothPath(unitComponent.characterController.radius, unitComponent.characterController.height, transform.position, pathMoveWayPoints, pathMoveStepSafe, true);
				if (pathMoveStepHeading < pathMoveStepSafe) {
					pathMoveBegin(newDestPos, newPathwayPoint);
				}
			} else {
				pathMoveBegin(newDestPos, newPathwayPoint);
			}
		}
	}
	
	/// <summary>
	/// Steers along the waypoint list and returns true when a walk was issued. It ends the path and
	/// returns false once the last waypoint is reached.
	/// </summary>
	private bool onUpdatePathMove() {
		if (!pathMoveEnable) {
			return false;
		}
		
		float step = unitComponent.CurMoveSpeedW * Time.deltaTime;
		Vector3 toNode = pathMoveWayPoints[pathMoveStepHeading] - transform.position;
		float distH = Vector3B.HMagnitude(toNode);
		// A waypoint within one eighth of this frame's step counts as reached. It is replaced by
		// the current position, and smoothing restarts from the next index.
		while (distH < step * 0.125f) {
			if (pathMoveStepHeading >= pathMoveWayPoints.Count - 1) {
				pathMoveEnd();
				return false;
			}
			pathMoveWayPoints[pathMoveStepHeading] = transform.position;
			pathMoveStepSafe = pathMoveStepHeading + 1;
			pathMoveStepHeading = PathwayRoot.sceneInstance.smoothPath(unitComponent.characterController.radius, unitComponent.characterController.height, transform.position, pathMoveWayPoints, pathMoveStepSafe, false);
			pathMoveLastSmoothPos = transform.position;
			if (pathMoveStepHeading >= pathMoveWayPoints.Count - 1) {
				pathMoveEnd();
				return false;
			}
			toNode = pathMoveWayPoints[pathMoveStepHeading] - transform.position;
			distH = Vector3B.HMagnitude(toNode);
		}
		Vector3 moveSpeed;
		// On the final stretch the velocity is set to land exactly on the node this frame.
		if (distH < step) {
			moveSpeed = toNode * (1f / Time.deltaTime);
		} else {
			moveSpeed = toNode * (unitComponent.CurMoveSpeedW / distH);
		}
		moveSpeed.y = 0f;
		unitComponent.setPendingAction(ActionEnum.WALK, moveSpeed);
		setExpectMove(transform.position, moveSpeed * Time.deltaTime);
		return true;
	}

	private void pathMoveEnd() {
		pathMoveEnable = false;
	}

	/// <summary>
	/// Checks line of sight to the target. A cached result is reused while both ends stay near the
	/// cached segment; otherwise a fresh sphere cast runs.
	/// </summary>
	private bool lineOfSightTest() {
		Vector3 sourcePos = transform.position;
		Vector3 targetPos = curTarget.transform.position;
		float distSq = (targetPos - sourcePos).sqrMagnitude;
		// Overlapping units always see each other.
		if (distSq < (bodyRadius + curTargetBodyRadius) * (bodyRadius + curTargetBodyRadius)) {
			return true;
		}
		if (lastLOSTest) {
			// LOS use previous data
			if (lastLOSResult) {	// succeeded
				// A clear cached line stays valid while both ends lie on the cached segment.
				if (insideLightOfSightVol(sourcePos, 0) && insideLightOfSightVol(targetPos, 0)) {
					return true;
				}
			} else {				// failed
				// A blocked cached line stays valid while the source is before the hit point and
				// the target beyond it.
				if (insideLightOfSightVol(sourcePos, 1) && insideLightOfSightVol(targetPos, 2)) {
					return false;
				}
			}
		}
		// Real LOS test
		distSq = Mathf.Sqrt(distSq);
		RaycastHit collisionInfo;
		// Sphere cast of radius 0.75 against bullet-colliding layers with all unit layers
		// excluded, so units never block the test.
		lastLOSResult = !Physics.SphereCast(sourcePos, 0.75f, (targetPos - sourcePos) * (1f / distSq),
			out collisionInfo, distSq, Bullet.CollideLayerMask & ~(Unit.allUnitsLayerMask));
		if (!lastLOSResult) {
			lastLOSCollidePos = collisionInfo.point;
		}
		lastLOSSourcePos = sourcePos;
		lastLOSTargetPos = targetPos;
		lastLOSTest = true;
		return lastLOSResult;
	}

	/// <summary>
	/// Type 0 requires the point between source and target; type 1, between source and hit point;
	/// type 2, between hit point and target. All types also require it within 0.25 of the cached
	/// line.
	/// </summary>
	private bool insideLightOfSightVol (Vector3 unitPos, int intervalType) {
		Vector3 dirSourceToUnit = unitPos - lastLOSSourcePos;
		Vector3 dirSourceToTarget = lastLOSTargetPos - lastLOSSourcePos;
		float projDST = Vector3.Dot(dirSourceToUnit, dirSourceToTarget);
		float magDSTSq = dirSourceToTarget.sqrMagnitude;
		// On a clear result the collision projection is unused, because types 1 and 2 are only
		// asked for after a failure.
		float projCDT = lastLOSResult ? 0.5f : Vector3.Dot(lastLOSCollidePos - lastLOSSourcePos, dirSourceToTarget);
		if ((intervalType == 0 && (projDST < 0 || projDST > magDSTSq))
			|| (intervalType == 1 && (projDST < 0 || projDST >= projCDT))
			|| (intervalType == 2 && (projDST <= projCDT || projDST >= magDSTSq))) {
			return false;
		}
		return Vector3.Cross(dirSourceToUnit, dirSourceToTarget).sqrMagnitude
				<= LOS_REUSE_RADIUS_SQ * dirSourceToTarget.sqrMagnitude;
	}

	/// <summary>
	/// Called at the start of each onUpdate. The previous frame's plan becomes prev*, or prev* is
	/// cleared when no move was planned, so a blocked check never uses an older move.
	/// </summary>
	private void clearExpectMove() {
		// 新设计：
		// 人移动在Update计算的前一条逻辑命令处理完时，发送expectMove命令
		// 在释放logic锁后，人执行其他的逻辑时，就假设是移动失败，使用expectMove命令拿到的值计算是否碰到东西
		// 然后，在onUpdate时，invoke了这个方法来标记为没有移动，那幺下一帧时，expectMove判断过后就会是移动成功
		if (expectMove) {
			prevExpectMove = expectMove;
			prevExpectMoveFromPos = expectMoveFromPos;
			prevExpectMoveDeltaPos = expectMoveDeltaPos;
			expectMove = false;
		} else {
			prevExpectMove = false;
		}
	}

	private void setExpectMove(Vector3 fromPos, Vector3 deltaPos) {
		expectMove = true;
		expectMoveFromPos = fromPos;
		expectMoveDeltaPos = deltaPos;
	}

	/// <summary>
	/// Returns false when no move was planned last frame. With a planned step of length 0.1,
	/// forward progress below 0.009 or sideways drift above 0.0005, in dot and cross units, counts
	/// as blocked.
	/// </summary>
	private bool isExpectMoveAndFail() {
		if ( ! prevExpectMove) {
			return false;
		}
		float prevMoveLenSq = Vector3B.HSqrMagnitude(prevExpectMoveDeltaPos);
		return Vector3B.HDotProduct(transform.position - prevExpectMoveFromPos, prevExpectMoveDeltaPos) < prevMoveLenSq * BLOCKING_ALONG_RATIO
			|| Mathf.Abs(Vector3B.HCrossProduct(transform.position - prevExpectMoveFromPos, prevExpectMoveDeltaPos)) > prevMoveLenSq * BLOCKING_SIDEWAY_RATIO;
	}

	/// <summary>
	/// get the distance of my unit from the attack area of source unit's attack event (box or fan, whichever is nearer),
	/// accompanied with the direction from the attack area toward me.
	/// </summary>
	/// <returns>The distance from attack event.</returns>
	/// <param name="sourceUnit">attacking unit</param>
	/// <param name="sve">corresponding attack SkillEvent for evasion calculation</param>
	/// <param name="attackDeltaTime">Attack delay time remains.</param>
	/// <param name="targetAttackDir">Target attack direction (normalized).</param>
	private float getDistFromAttackEvent(Unit sourceUnit, SkillEvent sve, ref float attackDeltaTime, out Vector3 targetAttackDir) {
		// Returns how far this unit is outside the damage area; negative values mean inside. It
		// also gives the world direction from the area toward the unit.
		float locoMyHeight = unitComponent.unitAttribComponent.getCharInfo().bodyHeight;
		CharInfo sourceCharInfo = sourceUnit.unitAttribComponent.getCharInfo();
		float locoSHeight = sourceCharInfo.bodyHeight;
		// 我在攻擊者本地座標中的位置，扣除攻擊者到事件時間為止的位移
		Vector3 locoSToMe = sourceUnit.transform.InverseTransformPoint(transform.position) - sourceUnit.getLocomotionDelta(sve.eventTime);
		// Adjusts height by half the difference in body heights.
		locoSToMe.y += (locoMyHeight - locoSHeight) * 0.5f;

		float bestDist = float.MaxValue;
		Vector3 bestPoint = Vector3.forward;
		// Only damage events are measured; other types return float.MaxValue with a forward
		// direction.
		switch (sve.skillEventType) {
			case SkillEventEnum.DAMAGE_SINGLE:
			case SkillEventEnum.DAMAGE_MULTIPLE:
				float nextDist;
				// box condition test
				Vector3 halfBox = sve.paraPos;
				halfBox.z = sve.paraPos.z * 0.5f;
				Vector3 boxCenter = new Vector3(0f, 0f, sve.paraPos.z * 0.5f);
				float locoHDist = Vector3B.HMagnitude(locoSToMe);
				float sumBodyRadius = sourceCharInfo.bodyRadius + bodyRadius;
				// Per-axis distance outside the box, with 0 on axes where this unit is within the
				// box.
				Vector3 outsideBox = Vector3.Max(Vector3B.Abs(locoSToMe - boxCenter) - halfBox, Vector3.zero);
				float boxDist = outsideBox.z - sumBodyRadius;
				Vector3 boxPoint = new Vector3(0f, 0f, locoSToMe.z - boxCenter.z);
				nextDist = outsideBox.x - sumBodyRadius;
				// Uses the larger of the x and z gaps, the nearest face.
				if (nextDist > boxDist) {
					boxDist = nextDist;
					boxPoint = new Vector3(locoSToMe.x - boxCenter.x, 0f, 0f);
				}
				// In a corner region the straight-line distance to the corner applies instead.
				if (outsideBox.x > 0f && outsideBox.z > 0f) {
					if ((nextDist = Vector3B.HMagnitude(outsideBox) - sumBodyRadius) > boxDist) {
						boxDist = nextDist;
						boxPoint = new Vector3(Mathf.MoveTowards(locoSToMe.x - boxCenter.x, 0f, halfBox.x), 0f, Mathf.MoveTowards(locoSToMe.z - boxCenter.z, 0f, halfBox.z));
					}
				}

				// fan-shaped condition test
				float attackDegree = sve.paraEulerAngles.y;
				// Angle from paraEulerAngles.y and radius from paraEulerAngles.z; the radial gap
				// is the starting distance.
				float attackRange = sve.paraEulerAngles.z;
				float fanDist = locoHDist - attackRange - sumBodyRadius;
				Vector3 fanPoint = new Vector3(locoSToMe.x, 0f, locoSToMe.z);
				// Below 90 degrees, the distance beyond each of the two edge lines is compared,
				// and the largest gap wins.
				if (attackDegree < 90f) {
					float cosDegree = Mathf.Cos(attackDegree * Mathf.Deg2Rad);
					float sinDegree = Mathf.Sin(attackDegree * Mathf.Deg2Rad);
					nextDist = locoSToMe.x * cosDegree - locoSToMe.z * sinDegree - bodyRadius;
					if (nextDist > fanDist) {
						fanDist = nextDist;
						fanPoint = new Vector3(cosDegree, 0f, -sinDegree);
					}
					nextDist = -locoSToMe.x * cosDegree - locoSToMe.z * sinDegree - bodyRadius;
					if (nextDist > fanDist) {
						fanDist = nextDist;
						fanPoint = new Vector3(-cosDegree, 0f, -sinDegree);
					}
				} else if (attackDegree < 180f) {
					// Between 90 and 180 degrees, the distance behind the fan's back edge is used.
					nextDist = -locoSToMe.z - Mathf.Cos(attackDegree * Mathf.Deg2Rad) * attackRange - bodyRadius;
					if (nextDist > fanDist) {
						fanDist = nextDist;
						fanPoint = new Vector3(0f, 0f, -1f);
					}
				}

				// The nearer of the two shapes gives the result.
				if (boxDist < fanDist) {
					bestDist = boxDist;
					bestPoint = boxPoint;
				} else {
					bestDist = fanDist;
					bestPoint = fanPoint;
				}
				break;
		}

		// Converts the local direction to world space for the caller.
		targetAttackDir = sourceUnit.transform.TransformDirection(bestPoint.normalized);
		return bestDist;
	}

}
