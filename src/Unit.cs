/*
 * Runs one fighting unit and ties together its attributes (UnitAttribCPN), its controller
 * (UnitControllerBase), its movement and its hits. Each frame, Update first updates the
 * attributes, starts the dying action once the unit is dead, and otherwise lets the controller
 * run; the controller asks for an action through setPendingAction, which updateAction picks up in
 * the same frame. A skill action walks through its SkillInfo events by time, moves the unit along
 * the skill's locomotion curves, and at its end starts any buffered combo action. Damage flows
 * from execSkillEvent through searchTargetInArea and damageTarget into the target's IAttacked
 * methods, then back to onMakeDamage and onKill. Every unit is kept in a static list from Awake to
 * OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 戰鬥單位：動作、技能事件、移動、受傷、死亡與復活
/// </summary>
[AddComponentMenu("unit/Unit")]
public class Unit : MonoBehaviour, IAttacked, IAttacker
{
	/// <summary>
	/// Only the first entry of normalAttackSeq is read here (calcNormalAttackRange); the other
	/// entries are handed out by index through setPendingAction.
	/// </summary>
	[System.Serializable]
	public class WeaponMotion
	{
		public SkillInfo[] normalAttackSeq;	// 普通攻擊連段
	}

	/// <summary>
	/// The stun used when the hit data gives no positive stunTime.
	/// </summary>
	private const float BEING_HIT_TIME = 0.4f;		// 受擊硬直
	/// <summary>
	/// isWakingUp turns true this long before the stun ends; for example, a 0.4 s stun that starts
	/// at t = 10 ends at 10.4, so waking starts at 10.25.
	/// </summary>
	private const float WAKEUP_TIME = 0.15f;		// 受擊硬直最後的起身時間
	/// <summary>
	/// After this time isDyingFinish is true, and a body with removeDeadBody is destroyed
	/// DEAD_BODY_TIME later, so 2.5 s after death.
	/// </summary>
	private const float DYING_TIME = 1.5f;			// 死亡動畫
	private const float DEAD_BODY_TIME = 1f;		// 死亡動畫結束後屍體保留時間
	/// <summary>
	/// The impact speed drops by 30 per second, so a 6 m/s knockback stops after 0.2 s, having
	/// moved about 0.6 m.
	/// </summary>
	private const float IMPACT_DECELERATION = 30f;
	/// <summary>
	/// Finding the nearest pathway point is done at most twice a second rather than every frame.
	/// </summary>
	private const float PATHWAY_POINT_INTERVAL = 0.5f;
	/// <summary>
	/// Degrees per second, so a unit turning around by 180° while walking takes 0.25 s.
	/// </summary>
	private const float WALK_TURN_SPEED = 720f;
	private const float WALK_SPEED_PER_MOVE_SPEED = 0.06f;	// moveSpeed 100 walks 6 m/s

	/// <summary>
	/// isHostileSide compares for inequality only, so any two different ids are hostile.
	/// </summary>
	public int sideId;				// 0: player side, 1: enemy side
	public bool guestTarget;		// guest, an enemy targets it only after it attacked that enemy
	public bool removeDeadBody;		// the body goes away once dying finished (enemies)
	public WeaponMotion meleeWeaponMotion;
	public WeaponOnHand meleeWeapon;

	[HideInInspector]
	public UnitAttribCPN unitAttribComponent;
	[HideInInspector]
	public UnitControllerBase unitControllerComponent;
	[HideInInspector]
	public CharacterController characterController;
	[HideInInspector]
	public UnitPartChanger partChangerComponent;

	/// <summary>
	/// Shared by all scenes: Awake adds each unit and OnDestroy removes it.
	/// </summary>
	private static List<Unit> allUnits = new List<Unit>();
	/// <summary>
	/// Each Awake ORs in the bit of its unit's layer, so the mask covers every layer any unit has
	/// been on.
	/// </summary>
	private static int unitsLayerMask = 0;

	/// <summary>
	/// Walks a copy of the list, so units created or destroyed by the caller while it loops do not
	/// disturb the loop; destroyed (null) and untargetable units are skipped.
	/// </summary>
	public static IEnumerable<Unit> livingUnits {
		get {
			foreach (Unit unit in allUnits.ToArray()) {
				if (unit != null && unit.Targetable) {
					yield return unit;
				}
			}
		}
	}

	public static int allUnitsLayerMask {
		get { return unitsLayerMask; }
	}

	/// <summary>
	/// Walks up the parents from the collider, so a collider on a bone or any child still finds the
	/// Unit on the root.
	/// </summary>
	public static Unit getUnit(Collider col) {
		if (col == null) {
			return null;
		}
		for (Transform t = col.transform; t != null; t = t.parent) {
			Unit unit = t.GetComponent<Unit>();
			if (unit != null) {
				return unit;
			}
		}
		return null;
	}

	public static bool isHostileSide(int sideA, int sideB) {
		return sideA != sideB;
	}

	public event System.Action<IAttacked> killEvent;
	public event System.Action<int> damageHitEvent;
	public event System.Action<IAttacker> beingHitEvent;
	public event System.Action<IAttacker> beforeHitEvent;
	public event System.Action reviveEvent;

	private UnitTeam team;
	/// <summary>
	/// The controllers that target this unit; startDie and OnDestroy empty the list and tell each
	/// of them onTargetLost.
	/// </summary>
	private List<UnitControllerBase> targetByList = new List<UnitControllerBase>();
	private bool onStartDone;
	/// <summary>
	/// Set by setInactiveOnStartDone; Start deactivates the object only after its setup has run, so
	/// a unit created inactive still gets its weapon, attributes and controller started.
	/// </summary>
	private bool inactiveOnStartDone;

	// 動作
	private ActionEnum latestActionEnum = ActionEnum.NONE;
	/// <summary>
	/// A single slot, where NULL means empty: a later setPendingAction before the next Update
	/// overwrites the earlier one, and updateAction takes it once.
	/// </summary>
	private ActionEnum pendingActionEnum = ActionEnum.NULL;
	private Vector3 pendingMoveVelocity;
	private SkillInfo pendingSkillInfo;
	private float pendingYaw;
	private int pendingIdx;
	/// <summary>
	/// The combo input given during a skill; finishSkillAction starts it when the current skill
	/// ends.
	/// </summary>
	private ActionEnum bufferedActionEnum = ActionEnum.NULL;
	private SkillInfo bufferedSkillInfo;
	private float bufferedYaw;
	private int bufferedIdx;

	private Vector3 moveVelocity;
	private SkillInfo curSkillInfo;
	private int curNormalAttackSeq;
	/// <summary>
	/// The start time is in Time.time; nextSkillEventTime and lastLocomotionTime are seconds since
	/// that start.
	/// </summary>
	private float actionStartTime;
	private float actionDuration;
	private float nextSkillEventTime;
	private float lastLocomotionTime;
	private float actionEndTime;
	private float dieTime;
	private bool deadBodyRemoved;
	/// <summary>
	/// Attributes captured when the skill starts; curBattleAttrib hands them to the skill's later
	/// damage events and bullets.
	/// </summary>
	private UnitBattleAttrib skillBattleAttrib;
	/// <summary>
	/// Keyed by the event's para1 (attach point); startAction detaches them all.
	/// </summary>
	private Dictionary<int, Bullet> attachedBullets = new Dictionary<int, Bullet>();

	private Vector3 impactVelocity;
	/// <summary>
	/// canSufferDamage refuses damage until Time.time reaches this value.
	/// </summary>
	private float protectFurtherDamageTime;
	private PathwayPoint curPathwayPoint;
	/// <summary>
	/// A reused helper handed to findNearestPathwayPoint on each lookup.
	/// </summary>
	private NearestPathwayPoint nearestPathwayPoint = new NearestPathwayPoint();
	private float nextPathwayPointTime;

	#region properties
	public UnitTeam Team {
		get { return team; }
		set { team = value; }
	}

	public List<UnitControllerBase> TargetByList {
		get { return targetByList; }
	}

	public UnitAttribCPN UnitAttribComponent {
		get { return unitAttribComponent; }
	}

	public int SideId {
		get { return sideId; }
	}

	public bool IsGuestTarget {
		get { return guestTarget; }
	}

	/// <summary>
	/// False until Start has finished, while the object is inactive, and while dead; livingUnits
	/// filters on it.
	/// </summary>
	public bool Targetable {
		get { return onStartDone && gameObject.active && !unitAttribComponent.IsDead; }
	}

	public bool OnStartDone {
		get { return onStartDone; }
	}

	public ActionEnum LatestActionEnum {
		get { return latestActionEnum; }
	}

	public ActionEnum BufferedActionEnum {
		get { return bufferedActionEnum; }
	}

	/// <summary>
	/// moveSpeed times 0.06 gives metres per second: moveSpeed 100 walks 6 m/s, and a dead unit 0.
	/// </summary>
	public float CurMoveSpeedW {
		get { return unitAttribComponent.IsDead ? 0f : unitAttribComponent.CurAttrib.moveSpeed * WALK_SPEED_PER_MOVE_SPEED; }
	}

	public PathwayPoint CurPathwayPoint {
		get { return curPathwayPoint; }
	}
	#endregion

	#region life cycle
	void Awake() {
		unitAttribComponent = GetComponent<UnitAttribCPN>();
		unitControllerComponent = GetComponent<UnitControllerBase>();
		characterController = GetComponent<CharacterController>();
		partChangerComponent = GetComponent<UnitPartChanger>();
		unitsLayerMask |= 1 << gameObject.layer;
		allUnits.Add(this);
	}

	/// <summary>
	/// onStart runs before getCharInfo is read. A default weapon is made only when none is set in
	/// the inspector, preferring defaultWeaponPrefab over the first weapon category. onStartDone is
	/// set last, so Update and Targetable wait until the unit is idle and fully set up.
	/// </summary>
	void Start() {
		unitAttribComponent.onStart();
		CharInfo charInfo = unitAttribComponent.getCharInfo();
		if (meleeWeapon == null && charInfo != null) {
			if (charInfo.defaultWeaponPrefab != null) {
				changeMeleeWeapon(charInfo.defaultWeaponPrefab, null, 0);
			} else if (charInfo.weaponCategories.Length > 0) {
				changeMeleeWeapon(charInfo.weaponCategories[0].weaponPrefab, null, 0);
			}
		}
		if (unitControllerComponent != null) {
			unitControllerComponent.onStart();
		}
		startAction(ActionEnum.IDLE);
		onStartDone = true;
		if (inactiveOnStartDone) {
			inactiveOnStartDone = false;
			gameObject.SetActiveRecursively(false);
		}
	}

	void OnDestroy() {
		allUnits.Remove(this);
		clearTargetBy();
	}

	/// <summary>
	/// The death check follows the attribute update, so a unit that dies there starts dying in the
	/// same frame. The controller runs only while alive and enabled, before updateAction, so an
	/// action it asks for is taken in that frame.
	/// </summary>
	void Update() {
		if (!onStartDone) {
			return;
		}
		unitAttribComponent.onUpdate();
		if (Time.time >= nextPathwayPointTime && PathwayRoot.sceneInstance != null) {
			nextPathwayPointTime = Time.time + PATHWAY_POINT_INTERVAL;
			curPathwayPoint = PathwayRoot.sceneInstance.findNearestPathwayPoint(transform.position, nearestPathwayPoint);
		}
		if (unitAttribComponent.IsDead) {
			if (latestActionEnum != ActionEnum.DIE) {
				startDie();
			}
		} else if (unitControllerComponent != null && unitControllerComponent.enabled) {
			unitControllerComponent.onUpdate();
		}
		updateAction();
		updateImpact();
	}

	public void setInactiveOnStartDone() {
		inactiveOnStartDone = true;
	}
	#endregion

	#region actions
	public bool isPlayer() {
		return unitControllerComponent is UnitPlayer;
	}

	/// <summary>
	/// Looks up the current action in ActionEnumInfo.table by its enum value.
	/// </summary>
	public bool isAcceptingAction() {
		return !unitAttribComponent.IsDead && ActionEnumInfo.table[(int)latestActionEnum].isAcceptingAction;
	}

	// 連段輸入時間：攻擊的傷害事件已過
	public bool isAcceptingBufferedAction() {
		// True only during a melee or skill attack, once no damage or bullet event lies ahead, or
		// from the start when the skill sets initAcceptingBufferedAction.
		if (unitAttribComponent.IsDead || curSkillInfo == null) {
			return false;
		}
		if (latestActionEnum != ActionEnum.MELEE_ATTACK && latestActionEnum != ActionEnum.SKILL_ATTACK) {
			return false;
		}
		return curSkillInfo.initAcceptingBufferedAction || getNextAttackEvent() == null;
	}

	public bool isWakingUp() {
		return latestActionEnum == ActionEnum.BEING_HIT && Time.time >= actionEndTime - WAKEUP_TIME;
	}

	public bool isDyingFinish() {
		return latestActionEnum == ActionEnum.DIE && Time.time >= dieTime + DYING_TIME;
	}

	public int CurNormalAttackSeq() {
		return curNormalAttackSeq;
	}

	/// <summary>
	/// Leaves pendingMoveVelocity, yaw and idx as they were; only the skill is cleared.
	/// </summary>
	public void setPendingAction(ActionEnum actionEnum) {
		pendingActionEnum = actionEnum;
		pendingSkillInfo = null;
	}

	public void setPendingAction(ActionEnum actionEnum, Vector3 newMoveVelocity) {
		pendingActionEnum = actionEnum;
		pendingMoveVelocity = newMoveVelocity;
		pendingSkillInfo = null;
	}

	public void setPendingAction(ActionEnum actionEnum, SkillInfo skillInfo, float yawDegree, int idx) {
		pendingActionEnum = actionEnum;
		pendingSkillInfo = skillInfo;
		pendingYaw = yawDegree;
		pendingIdx = idx;
	}

	public void setBufferedAction(ActionEnum actionEnum, SkillInfo skillInfo, float yawDegree, int idx) {
		bufferedActionEnum = actionEnum;
		bufferedSkillInfo = skillInfo;
		bufferedYaw = yawDegree;
		bufferedIdx = idx;
	}

	public void clearBufferedAction() {
		bufferedActionEnum = ActionEnum.NULL;
		bufferedSkillInfo = null;
	}

	// skillIdx: 0.. for the char's skills, -1 for dash and supporter
	public bool canPaySkillCost(ActionEnum actionEnum, SkillInfo skillInfo, int skillIdx) {
		if (skillInfo == null) {
			return false;
		}
		return unitAttribComponent.canPaySkillCost(costIndex(actionEnum, skillIdx), skillInfo);
	}

	/// <summary>
	/// Skill attacks pay from the slot of their own skill; every other action pays with index -1.
	/// </summary>
	private static int costIndex(ActionEnum actionEnum, int idx) {
		return (actionEnum == ActionEnum.SKILL_ATTACK || actionEnum == ActionEnum.SKILL_ATTACK_AI) ? idx : -1;
	}

	private void updateAction() {
		// The pending action is taken even when the unit is dead; it is then dropped.
		if (pendingActionEnum != ActionEnum.NULL) {
			ActionEnum actionEnum = pendingActionEnum;
			pendingActionEnum = ActionEnum.NULL;
			if (!unitAttribComponent.IsDead) {
				switch (actionEnum) {
				case ActionEnum.WALK:
					moveVelocity = pendingMoveVelocity;
					// While already walking, only the velocity changes, so the walk animation is
					// not restarted each frame.
					if (latestActionEnum != ActionEnum.WALK) {
						startAction(ActionEnum.WALK);
					}
					break;
				case ActionEnum.MELEE_ATTACK:
				case ActionEnum.SKILL_ATTACK:
				case ActionEnum.SKILL_ATTACK_AI:
				case ActionEnum.DASH_STEP:
					startSkillAction(actionEnum, pendingSkillInfo, pendingYaw, pendingIdx);
					break;
				default:
					// Asking again for the current action does nothing unless the table marks it
					// as retriggering.
					if (actionEnum != latestActionEnum || ActionEnumInfo.table[(int)actionEnum].isRetriggering) {
						startAction(actionEnum);
					}
					break;
				}
			}
		}

		switch (latestActionEnum) {
		case ActionEnum.WALK:
			if (moveVelocity != Vector3.zero) {
				Vector3 euler = transform.eulerAngles;
				// Atan2(x, z) gives the yaw from +z, so a velocity of (1, 0, 0) turns the unit
				// toward 90°, at most WALK_TURN_SPEED degrees per second.
				euler.y = Mathf.MoveTowardsAngle(euler.y, Mathf.Atan2(moveVelocity.x, moveVelocity.z) * Mathf.Rad2Deg, WALK_TURN_SPEED * Time.deltaTime);
				transform.eulerAngles = euler;
				moveBy(moveVelocity * Time.deltaTime);
			}
			break;
		case ActionEnum.MELEE_ATTACK:
		case ActionEnum.SKILL_ATTACK:
		case ActionEnum.SKILL_ATTACK_AI:
		case ActionEnum.DASH_STEP:
			float actionTime = Time.time - actionStartTime;
			if (curSkillInfo.locomotionEnable) {
				// Moves by the difference of the curves between this frame and the last one. For
				// example, with z going 0 to 2 over 0.5 s, frames at 0.2 s and 0.3 s move about
				// 0.4 m forward. The time is clamped to actionDuration, and the local step is
				// turned by the unit's current rotation.
				float locoTime = Mathf.Min(actionTime, actionDuration);
				Vector3 locoDelta = getLocomotionDelta(locoTime) - getLocomotionDelta(lastLocomotionTime);
				lastLocomotionTime = locoTime;
				moveBy(transform.TransformDirection(locoDelta));
			}
			// Runs the events in [nextSkillEventTime, actionTime]; since nextSkillEventTime starts
			// at 0, events at time 0 run on the first frame. With events at 0.2 and 0.5, a frame
			// at 0.21 runs the 0.2 event and sets the next time to 0.5; after the last event it is
			// float.MaxValue.
			if (actionTime >= nextSkillEventTime) {
				nextSkillEventTime = executeSkillEvent(curSkillInfo, nextSkillEventTime, actionTime);
			}
			// Checked after the events, so an event that falls exactly at the end still runs
			// before the skill finishes.
			if (actionTime >= actionDuration) {
				finishSkillAction();
			}
			break;
		case ActionEnum.BEING_HIT:
			if (Time.time >= actionEndTime) {
				startAction(ActionEnum.IDLE);
			}
			break;
		case ActionEnum.DIE:
			if (removeDeadBody && !deadBodyRemoved && Time.time >= dieTime + DYING_TIME) {
				deadBodyRemoved = true;
				Destroy(gameObject, DEAD_BODY_TIME);
			}
			break;
		}
	}

	/// <summary>
	/// Clears curSkillInfo, so callers that start a skill must set it afterwards; curBattleAttrib
	/// then falls back to fresh attributes.
	/// </summary>
	private void startAction(ActionEnum actionEnum) {
		detachAllBullets();
		latestActionEnum = actionEnum;
		curSkillInfo = null;
		actionStartTime = Time.time;
		if (actionEnum != ActionEnum.WALK) {
			moveVelocity = Vector3.zero;
		}
		playAnimation(ActionEnumInfo.table[(int)actionEnum].animationName);
	}

	private void startSkillAction(ActionEnum actionEnum, SkillInfo skillInfo, float yawDegree, int idx) {
		// A melee attack costs nothing. Any other skill that cannot be paid starts nothing, and
		// the current action goes on.
		if (skillInfo == null) {
			return;
		}
		int skillIdx = costIndex(actionEnum, idx);
		if (actionEnum != ActionEnum.MELEE_ATTACK) {
			if (!unitAttribComponent.canPaySkillCost(skillIdx, skillInfo)) {
				return;
			}
			unitAttribComponent.paySkillCost(skillIdx, skillInfo);
		}
		startAction(actionEnum);
		clearBufferedAction();
		curSkillInfo = skillInfo;
		if (actionEnum == ActionEnum.MELEE_ATTACK) {
			curNormalAttackSeq = idx;
		}
		// The facing snaps to the requested yaw at once; a walk turns gradually instead.
		transform.eulerAngles = new Vector3(0f, yawDegree, 0f);
		actionDuration = calcSkillDuration(skillInfo);
		nextSkillEventTime = 0f;
		lastLocomotionTime = 0f;
		skillBattleAttrib = new UnitBattleAttrib(unitAttribComponent);
		// The skill's own animation replaces the action animation that startAction played.
		if (!string.IsNullOrEmpty(skillInfo.animationName)) {
			playAnimation(skillInfo.animationName);
		}
	}

	// 技能結束：接著緩衝的動作 (連段)，沒有時回到 IDLE
	private void finishSkillAction() {
		if (bufferedActionEnum != ActionEnum.NULL && !unitAttribComponent.IsDead) {
			ActionEnum actionEnum = bufferedActionEnum;
			SkillInfo skillInfo = bufferedSkillInfo;
			clearBufferedAction();
			startSkillAction(actionEnum, skillInfo, bufferedYaw, bufferedIdx);
			// The buffered skill started only when its action and skill are now current. If it
			// could not be paid, curSkillInfo is still the finishing skill, so its end animation
			// below can be read.
			if (latestActionEnum == actionEnum && curSkillInfo == skillInfo) {
				return;
			}
		}
		// Read before startAction, which clears curSkillInfo.
		string endAnimationName = curSkillInfo.endAnimationName;
		startAction(ActionEnum.IDLE);
		if (!string.IsNullOrEmpty(endAnimationName)) {
			playAnimation(endAnimationName);
			// The idle animation is queued so it follows the end animation.
			string idleAnimationName = ActionEnumInfo.table[(int)ActionEnum.IDLE].animationName;
			if (animation != null && animation[idleAnimationName] != null) {
				animation.PlayQueued(idleAnimationName);
			}
		}
	}

	// 技能時間：最後的事件或位移曲線的結束，動畫較長則以動畫為準
	private float calcSkillDuration(SkillInfo skillInfo) {
		// The longest of the last event time, the end of the locomotion curves and the animation
		// length; for example, events at 0.3 and 0.6, curves ending at 0.5 and a 0.8 s animation
		// give 0.8.
		float duration = 0f;
		if (skillInfo.events != null) {
			foreach (SkillEvent skillEvent in skillInfo.events) {
				duration = Mathf.Max(duration, skillEvent.eventTime);
			}
		}
		if (skillInfo.locomotionEnable) {
			duration = Mathf.Max(duration, Mathf.Max(curveEndTime(skillInfo.locomotionX), Mathf.Max(curveEndTime(skillInfo.locomotionY), curveEndTime(skillInfo.locomotionZ))));
		}
		Animation anim = animation;
		if (anim != null && !string.IsNullOrEmpty(skillInfo.animationName)) {
			AnimationState animState = anim[skillInfo.animationName];
			if (animState != null) {
				duration = Mathf.Max(duration, animState.length);
			}
		}
		return duration;
	}

	private static float curveEndTime(AnimationCurve curve) {
		if (curve == null || curve.length == 0) {
			return 0f;
		}
		// The keys of an AnimationCurve are in time order, so the last key is where the curve
		// ends.
		return curve.keys[curve.length - 1].time;
	}

	private void playAnimation(string animationName) {
		Animation anim = animation;
		if (anim != null && anim[animationName] != null) {
			anim.Play(animationName);
		}
	}

	private void moveBy(Vector3 delta) {
		// The CharacterController stops the move at colliders; without an enabled controller, the
		// position is set directly.
		if (characterController != null && characterController.enabled) {
			characterController.Move(delta);
		} else {
			transform.position += delta;
		}
	}

	private void startDie() {
		startAction(ActionEnum.DIE);
		clearBufferedAction();
		// Clears a pending action so that it cannot override DIE in this frame's updateAction.
		pendingActionEnum = ActionEnum.NULL;
		dieTime = Time.time;
		clearTargetBy();
		UnitAI unitAI = unitControllerComponent as UnitAI;
		if (unitAI != null) {
			unitAI.onDie();
		}
		CharInfo charInfo = unitAttribComponent.getCharInfo();
		// The death sound is entry 2 of the character's soundEffects.
		if (GameConfig.EnableSoundEffect && audio != null && charInfo != null && charInfo.soundEffects != null && charInfo.soundEffects.Length > 2 && charInfo.soundEffects[2] != null) {
			audio.PlayOneShot(charInfo.soundEffects[2]);
		}
	}

	// 復活 (UnitAttribCPN calls it when the dead is raised)
	public void onRevive() {
		// Lets a body with removeDeadBody be scheduled for removal again if it dies again.
		deadBodyRemoved = false;
		startAction(ActionEnum.IDLE);
		if (reviveEvent != null) {
			reviveEvent();
		}
	}

	private void clearTargetBy() {
		// The list is copied and emptied before the callbacks, so an onTargetLost that changes the
		// list does not disturb the loop.
		UnitControllerBase[] targetBys = targetByList.ToArray();
		targetByList.Clear();
		foreach (UnitControllerBase targetBy in targetBys) {
			if (targetBy != null) {
				targetBy.onTargetLost();
			}
		}
	}

	public void addProtectFurtherDamage(float protectTime) {
		// Keeps the later end: protection until t = 12 stays when, at t = 10, one more second
		// (until 11) is added.
		protectFurtherDamageTime = Mathf.Max(protectFurtherDamageTime, Time.time + protectTime);
	}
	#endregion

	#region skill events
	/// <summary>
	/// 執行時間在 [fromTime, toTime] 的技能事件，回傳下一個事件的時間 (float.MaxValue: 沒有了)
	/// </summary>
	public float executeSkillEvent(SkillInfo skillInfo, float fromTime, float toTime) {
		float nextTime = float.MaxValue;
		if (skillInfo == null || skillInfo.events == null) {
			return nextTime;
		}
		foreach (SkillEvent skillEvent in skillInfo.events) {
			// Both bounds are inclusive; the returned time is the earliest event strictly after
			// toTime.
			if (skillEvent.eventTime >= fromTime && skillEvent.eventTime <= toTime) {
				execSkillEvent(skillInfo, skillEvent);
			} else if (skillEvent.eventTime > toTime && skillEvent.eventTime < nextTime) {
				nextTime = skillEvent.eventTime;
			}
		}
		return nextTime;
	}

	private void execSkillEvent(SkillInfo skillInfo, SkillEvent skillEvent) {
		switch (skillEvent.skillEventType) {
		case SkillEventEnum.DAMAGE_SINGLE:
			{
				IAttacked nearest = null;
				float nearestDist = float.MaxValue;
				foreach (IAttacked target in searchTargetInArea(skillInfo, skillEvent)) {
					// The target with the smallest Vector3B.HSqrDistance to this unit gets the
					// hit.
					float dist = Vector3B.HSqrDistance(target.transform.position, transform.position);
					if (dist < nearestDist) {
						nearest = target;
						nearestDist = dist;
					}
				}
				if (nearest != null) {
					damageTarget(nearest, skillEvent);
				}
			}
			break;
		case SkillEventEnum.DAMAGE_MULTIPLE:
			foreach (IAttacked target in searchTargetInArea(skillInfo, skillEvent)) {
				damageTarget(target, skillEvent);
			}
			break;
		case SkillEventEnum.HEAL_SINGLE:
		case SkillEventEnum.HEAL_MULTIPLE:
			// The single kinds act on the first target found in collider order, not on the nearest
			// one.
			foreach (IAttacked target in searchTargetInArea(skillInfo, skillEvent)) {
				target.receiveHeal(this, skillInfo, skillEvent);
				if (skillEvent.skillEventType == SkillEventEnum.HEAL_SINGLE) {
					break;
				}
			}
			break;
		case SkillEventEnum.BUFF_SINGLE:
		case SkillEventEnum.BUFF_MULTIPLE:
			foreach (IAttacked target in searchTargetInArea(skillInfo, skillEvent)) {
				target.UnitAttribComponent.addBuff(skillEvent.paraBuffInfo, true);
				if (skillEvent.skillEventType == SkillEventEnum.BUFF_SINGLE) {
					break;
				}
			}
			break;
		case SkillEventEnum.CLEAN_BUFF_SINGLE:
		case SkillEventEnum.CLEAN_BUFF_MULTIPLE:
			foreach (IAttacked target in searchTargetInArea(skillInfo, skillEvent)) {
				target.UnitAttribComponent.cleanBuff(skillEvent.para1, skillEvent.para2, true);
				if (skillEvent.skillEventType == SkillEventEnum.CLEAN_BUFF_SINGLE) {
					break;
				}
			}
			break;
		case SkillEventEnum.ATTACH_BUFF:
			// Applies to the unit itself, not to the targets.
			unitAttribComponent.addBuff(skillEvent.paraBuffInfo, false);
			break;
		case SkillEventEnum.DETACH_BUFF:
			unitAttribComponent.removeBuff(skillEvent.paraBuffInfo);
			break;
		case SkillEventEnum.FIRE_BULLET:
			fireBullet(skillInfo, skillEvent);
			break;
		case SkillEventEnum.ATTACH_BULLET:
			{
				Bullet bullet = fireBullet(skillInfo, skillEvent);
				if (bullet != null) {
					// Parented so that the bullet moves with the unit; a bullet already at the
					// same para1 goes back to the cache first.
					bullet.transform.parent = transform;
					detachBullet(skillEvent.para1);
					attachedBullets[skillEvent.para1] = bullet;
				}
			}
			break;
		case SkillEventEnum.DETACH_BULLET:
			detachBullet(skillEvent.para1);
			break;
		case SkillEventEnum.CREATE_GAMEOBJECT:
			if (skillEvent.paraPrefab != null) {
				// paraPos is in the unit's local space.
				Instantiate(skillEvent.paraPrefab, transform.TransformPoint(skillEvent.paraPos), transform.rotation);
			}
			break;
		case SkillEventEnum.PLAY_SOUND:
			if (GameConfig.EnableSoundEffect && audio != null && skillEvent.sound != null) {
				audio.PlayOneShot(skillEvent.sound);
			}
			break;
		case SkillEventEnum.CAMERA_SHAKE:
			GameObject cameraObj = GameObject.FindWithTag("MainCamera");
			if (cameraObj != null && cameraObj.transform.root.animation != null) {
				cameraObj.transform.root.animation.Play("CameraEffectShake");
			}
			break;
		}
	}

	private UnitBattleAttrib curBattleAttrib() {
		// While a skill runs, the snapshot taken at its start is used; otherwise the current
		// attributes are read anew.
		return (skillBattleAttrib != null && curSkillInfo != null) ? skillBattleAttrib : new UnitBattleAttrib(unitAttribComponent);
	}

	// paraPos: box (half width, height, length), paraEulerAngles: fan (y half angle, z range)
	private List<IAttacked> searchTargetInArea(SkillInfo skillInfo, SkillEvent skillEvent) {
		List<IAttacked> targets = new List<IAttacked>();
		// A wide sphere first: the larger of the fan range and the length of paraPos, plus body
		// radius and 2 m. For paraPos (1, 0, 2), no fan and a 0.5 body, that is about 4.74 m.
		// inUnitSearchArea then checks each target exactly.
		float bodyRadius = unitAttribComponent.getCharInfo().bodyRadius;
		float searchRadius = Mathf.Max(skillEvent.paraEulerAngles.z, skillEvent.paraPos.magnitude) + bodyRadius + 2f;
		foreach (Collider foundCol in Physics.OverlapSphere(transform.position, searchRadius, IAttackedStatic.allAttackedLayerMask)) {
			IAttacked foundTarget = IAttackedStatic.getIAttacked(foundCol);
			// A target with several colliders is found more than once but is added only once.
			if (foundTarget == null || targets.Contains(foundTarget)) {
				continue;
			}
			// Depending on targetDead, the skill reaches either only dead or only living targets.
			if (foundTarget.UnitAttribComponent.IsDead != skillInfo.targetDead) {
				continue;
			}
			if (!foundTarget.isTargetType(this, sideId, skillInfo.targetMask)) {
				continue;
			}
			// The unit itself is taken without the area test whenever its target mask lets it in.
			if ((object)foundTarget == this || foundTarget.inUnitSearchArea(transform, transform.InverseTransformPoint(foundTarget.transform.position), bodyRadius, 0f, skillEvent.paraPos, skillEvent.paraEulerAngles)) {
				targets.Add(foundTarget);
			}
		}
		return targets;
	}

	private void damageTarget(IAttacked target, SkillEvent skillEvent) {
		if (!target.canSufferDamage(this, sideId)) {
			return;
		}
		// A before-hit reaction may change the target, so canSufferDamage is asked again.
		if (target.execBeforeHitEvent(this)) {
			if (!target.canSufferDamage(this, sideId)) {
				return;
			}
		}
		DamageResult result = target.UnitAttribComponent.sufferAttackDamage(this, skillEvent.paraDamageType, curBattleAttrib(), skillEvent.para1, skillEvent.para2, skillEvent.para3);
		if ((result & DamageResult.HIT) != 0) {
			// Hit data, and with it stagger and knockback, is taken only when the target was not
			// killed.
			AttackHitData hitData = (((result & DamageResult.KILL) == 0) && skillEvent.attackHitInfo != null) ? skillEvent.attackHitInfo.getHitData(target.UnitAttribComponent.CurPainDef) : null;
			target.onSufferDamage(this, result, hitData);
			if (skillEvent.paraVelocity != Vector3.zero) {
				// paraVelocity is in the attacker's frame, turned by its yaw.
				target.addImpact(Quaternion.Euler(0, transform.eulerAngles.y, 0) * skillEvent.paraVelocity);
			}
			if (skillEvent.paraPrefab != null) {
				Instantiate(skillEvent.paraPrefab, target.ClosestPointOnBounds(transform.position), transform.rotation);
			}
			// The low 24 bits of the result are what onMakeDamage gets as damage.
			onMakeDamage(target, (int)result & 0xFFFFFF);
		}
		if ((result & DamageResult.KILL) != 0) {
			onKill(target);
		}
	}

	private Bullet fireBullet(SkillInfo skillInfo, SkillEvent skillEvent) {
		if (skillEvent.paraPrefab == null) {
			return null;
		}
		Bullet bulletPrefab = skillEvent.paraPrefab.GetComponent<Bullet>();
		if (bulletPrefab == null) {
			return null;
		}
		SkillEvent bulletEvent = null;
		if (skillInfo.bulletEvents != null && skillInfo.bulletEvents.Length > 0) {
			// para2 picks the bullet event and is clamped: para2 = 5 with two bullet events uses
			// index 1.
			bulletEvent = skillInfo.bulletEvents[Mathf.Clamp(skillEvent.para2, 0, skillInfo.bulletEvents.Length - 1)];
		}
		Quaternion fireRot = Quaternion.Euler(0f, transform.eulerAngles.y + skillEvent.paraEulerAngles.y, 0f);
		Vector3 firePos = transform.TransformPoint(skillEvent.paraPos);
		Bullet bullet = Bullet.InstantiateFromCache(bulletPrefab, firePos, fireRot);
		Vector3 overrideVelocity = skillEvent.paraVelocity != Vector3.zero ? skillEvent.paraVelocity : Vector3.zero;
		bullet.init(this, skillInfo, bulletEvent, curBattleAttrib(), overrideVelocity);

		// 提醒在彈道上的敵人
		Vector3 fireDir = fireRot * Vector3.forward;
		// The warning line's length is forward speed times lifetime; each other living unit that
		// has a controller is warned.
		float fireDist = (overrideVelocity.z != 0f ? overrideVelocity.z : bullet.initLocalVelocity.z) * bullet.lifeTime;
		foreach (Unit unit in livingUnits) {
			if (unit != this && unit.unitControllerComponent != null) {
				unit.unitControllerComponent.warnDamageLine(this, firePos, fireDir, fireDist, false);
			}
		}
		return bullet;
	}

	private void detachBullet(int attachPointIdx) {
		Bullet bullet;
		if (attachedBullets.TryGetValue(attachPointIdx, out bullet)) {
			attachedBullets.Remove(attachPointIdx);
			if (bullet != null) {
				// The bullet goes back to the cache rather than being destroyed.
				Bullet.DestroyToCache(bullet);
			}
		}
	}

	private void detachAllBullets() {
		if (attachedBullets.Count == 0) {
			return;
		}
		// The keys are copied because detachBullet removes entries from the dictionary.
		foreach (int attachPointIdx in new List<int>(attachedBullets.Keys)) {
			detachBullet(attachPointIdx);
		}
	}

	// 下一個攻擊事件 (null: 攻擊已結束或不在攻擊中)
	public SkillEvent getNextAttackEvent() {
		if (curSkillInfo == null || curSkillInfo.events == null) {
			return null;
		}
		float actionTime = Time.time - actionStartTime;
		SkillEvent next = null;
		foreach (SkillEvent skillEvent in curSkillInfo.events) {
			// Events still ahead or just due count; the earliest damage or bullet event wins.
			if (skillEvent.eventTime < actionTime) {
				continue;
			}
			if (skillEvent.skillEventType == SkillEventEnum.DAMAGE_SINGLE || skillEvent.skillEventType == SkillEventEnum.DAMAGE_MULTIPLE
				|| skillEvent.skillEventType == SkillEventEnum.FIRE_BULLET || skillEvent.skillEventType == SkillEventEnum.ATTACH_BULLET) {
				if (next == null || skillEvent.eventTime < next.eventTime) {
					next = skillEvent;
				}
			}
		}
		return next;
	}

	/// <summary>
	/// Negative once the event time has passed.
	/// </summary>
	public float getEventTimeFromNow(float eventTime) {
		return eventTime - (Time.time - actionStartTime);
	}

	// 技能位移 (本地座標)
	public Vector3 getLocomotionDelta(float time) {
		if (curSkillInfo == null || !curSkillInfo.locomotionEnable) {
			return Vector3.zero;
		}
		return new Vector3(
			curSkillInfo.locomotionX != null ? curSkillInfo.locomotionX.Evaluate(time) : 0f,
			curSkillInfo.locomotionY != null ? curSkillInfo.locomotionY.Evaluate(time) : 0f,
			curSkillInfo.locomotionZ != null ? curSkillInfo.locomotionZ.Evaluate(time) : 0f);
	}

	public Vector3 calcSkillEndPosition(out float delay) {
		float actionTime = Time.time - actionStartTime;
		if (curSkillInfo == null) {
			delay = 0f;
			return transform.position;
		}
		// The locomotion still to come, turned by the current rotation; delay is the time left,
		// never below 0.
		delay = Mathf.Max(actionDuration - actionTime, 0f);
		return transform.position + transform.TransformDirection(getLocomotionDelta(actionDuration) - getLocomotionDelta(Mathf.Min(actionTime, actionDuration)));
	}

	public float calcNormalAttackRange(out bool isBullet, out float attackDelay) {
		if (meleeWeaponMotion != null && meleeWeaponMotion.normalAttackSeq != null && meleeWeaponMotion.normalAttackSeq.Length > 0) {
			return meleeWeaponMotion.normalAttackSeq[0].calcAttackRange(out isBullet, out attackDelay);
		}
		isBullet = false;
		attackDelay = 0f;
		return 0f;
	}

	// 換武器：weaponPrefab 掛在 attach point (SkillInfo.attachBoneNames) 上；weaponMotion 為 null 時保留目前連段
	public void changeMeleeWeapon(WeaponOnHand weaponPrefab, WeaponMotion weaponMotion, int attachPointIdx) {
		if (meleeWeapon != null) {
			Destroy(meleeWeapon.gameObject);
			meleeWeapon = null;
		}
		if (weaponMotion != null) {
			meleeWeaponMotion = weaponMotion;
		}
		if (weaponPrefab == null) {
			return;
		}
		Transform attachPoint = null;
		// attachPointIdx 0 means index 3; other values are clamped into attachBoneNames.
		string boneName = SkillInfo.attachBoneNames[Mathf.Clamp(attachPointIdx != 0 ? attachPointIdx : 3, 0, SkillInfo.attachBoneNames.Length - 1)];
		if (boneName != null) {
			attachPoint = findChild(transform, boneName);
		}
		if (attachPoint == null) {
			// With no bone name, or no bone of that name, the weapon hangs on the unit's root.
			attachPoint = transform;
		}
		meleeWeapon = Instantiate(weaponPrefab, attachPoint.position, attachPoint.rotation) as WeaponOnHand;
		meleeWeapon.transform.parent = attachPoint;
	}

	private static Transform findChild(Transform parent, string childName) {
		// Depth first: the first match in child order, at any depth, wins.
		foreach (Transform child in parent) {
			if (child.name == childName) {
				return child;
			}
			Transform found = findChild(child, childName);
			if (found != null) {
				return found;
			}
		}
		return null;
	}
	#endregion

	#region IAttacked
	public bool isTargetType(IAttacker attacker, int attackerSideId, SkillTargetEnum targetMask) {
		if (isHostileSide(attackerSideId, sideId)) {
			return (targetMask & SkillTargetEnum.HOSTILE) != 0;
		}
		return (targetMask & SkillTargetEnum.ALLY) != 0;
	}

	public bool canSufferDamage(IAttacker attacker, int attackerSideId) {
		// A unit on the same side as the attacker is never damaged here, whatever the target mask
		// says.
		return onStartDone && gameObject.active && !unitAttribComponent.IsDead && isHostileSide(attackerSideId, sideId)
			&& Time.time >= protectFurtherDamageTime;
	}

	public bool execBeforeHitEvent(IAttacker attacker) {
		// True whenever any handler is subscribed, whether or not it changed anything.
		if (beforeHitEvent == null) {
			return false;
		}
		beforeHitEvent(attacker);
		return true;
	}

	public void onSufferDamage(IAttacker attacker, DamageResult result, AttackHitData hitData) {
		// Raised for killing hits as well, before the unit starts dying.
		if (beingHitEvent != null) {
			beingHitEvent(attacker);
		}
		if ((result & DamageResult.KILL) != 0 || unitAttribComponent.IsDead) {
			if (latestActionEnum != ActionEnum.DIE) {
				startDie();
			}
			return;
		}
		// Without hit data the damage is taken but the current action is not interrupted.
		if (hitData != null) {
			clearBufferedAction();
			pendingActionEnum = ActionEnum.NULL;
			startAction(ActionEnum.BEING_HIT);
			actionEndTime = Time.time + (hitData.stunTime > 0f ? hitData.stunTime : BEING_HIT_TIME);
			Unit attackerUnit = attacker as Unit;
			if (hitData.knockBackSpeed != 0f && attackerUnit != null) {
				// Pushed horizontally away from the attacker, and only when the attacker is a
				// Unit.
				addImpact(Vector3B.HNormalized(transform.position - attackerUnit.transform.position) * hitData.knockBackSpeed);
			}
		}
	}

	public void addImpact(Vector3 impactVel) {
		impactVelocity += impactVel;
	}

	private void updateImpact() {
		if (impactVelocity != Vector3.zero) {
			moveBy(impactVelocity * Time.deltaTime);
			impactVelocity = Vector3.MoveTowards(impactVelocity, Vector3.zero, IMPACT_DECELERATION * Time.deltaTime);
		}
	}

	public Vector3 ClosestPointOnBounds(Vector3 pos) {
		Collider col = collider;
		return col != null ? col.ClosestPointOnBounds(pos) : transform.position;
	}

	public bool inUnitSearchArea(Transform searcher, Vector3 localPos, float extendRadius, float extendHeight, Vector3 searchDimension, Vector3 searchEAngles) {
		float r = unitAttribComponent.getCharInfo().bodyRadius + extendRadius;
		float hDist = Vector3B.HMagnitude(localPos);
		// box: x in [-dim.x, dim.x], z in [0, dim.z]
		if (searchDimension.z > 0f
			&& Mathf.Abs(localPos.x) <= searchDimension.x + r
			&& localPos.z >= -r && localPos.z <= searchDimension.z + r
			&& (searchDimension.y <= 0f || Mathf.Abs(localPos.y) <= searchDimension.y + extendHeight + unitAttribComponent.getCharInfo().bodyHeight)) {
			return true;
		}
		// fan: within range and angle
		if (searchEAngles.z > 0f && hDist <= searchEAngles.z + r) {
			// A target overlapping the searcher, or a fan of half angle 180° or more, is always
			// inside.
			if (hDist <= r || searchEAngles.y >= 180f) {
				return true;
			}
			float angle = Mathf.Abs(Mathf.Atan2(localPos.x, localPos.z) * Mathf.Rad2Deg);
			// The half angle is widened by asin(r / hDist) for the target's radius: with r 0.5 at
			// 2 m, that adds about 14.5°, so a 30° fan takes up to 44.5°.
			return angle <= searchEAngles.y + (float)System.Math.Asin(Mathf.Min(r / hDist, 1f)) * Mathf.Rad2Deg;
		}
		return false;
	}

	public void receiveHeal(IAttacker healer, SkillInfo skillInfo, SkillEvent healEvent) {
		if (unitAttribComponent.IsDead && !healEvent.paraHealDead) {
			return;
		}
		int hpMax = unitAttribComponent.CurAttrib.hpMax;
		// A per-hundred share of hpMax plus a flat amount, in integer maths: hpMax 1234, para1 10,
		// para2 50 heal 123 + 50 = 173.
		unitAttribComponent.heal(hpMax * healEvent.para1 / 100 + healEvent.para2, healEvent.paraHealDead);
	}
	#endregion

	#region IAttacker
	public void onMakeDamage(IAttacked target, int damage) {
		if (!unitAttribComponent.IsDead) {
			CharInfo charInfo = unitAttribComponent.getCharInfo();
			// rare is clamped into mpAbsorbTable, and a unit without CharInfo uses entry 0.
			int rare = charInfo != null ? Mathf.Clamp(charInfo.rare, 0, UnitAttrib.mpAbsorbTable.Length - 1) : 0;
			// MP is gained only while the attacker is alive; damageHitEvent is raised either way.
			unitAttribComponent.CurMp += UnitAttrib.mpAbsorbTable[rare] + unitAttribComponent.getModifier(UnitAttribModifierEnum.MP_GAIN);
		}
		if (damageHitEvent != null) {
			damageHitEvent(damage);
		}
	}

	public void onKill(IAttacked target) {
		if (killEvent != null) {
			killEvent(target);
		}
	}
	#endregion
}
