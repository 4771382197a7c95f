/*
 * Turns the battle screen's joystick and buttons into actions for the player's unit on each
 * onUpdate. The checks run in a fixed priority: attack, skill, dash step, then walk or idle. The
 * first check that queues an action ends that frame's input. Directions are turned to follow the
 * main camera's yaw. Attacks aim along the joystick, or else at the nearest hostile in range.
 * onStart must run first, since it caches BattleMain, the char info and the normal attack range.
 */
using UnityEngine;

/// <summary>
/// 玩家控制：讀取 BattleMain 的搖桿與按鈕，驅動玩家的 Unit
/// </summary>
[AddComponentMenu("unit/UnitPlayer")]
public class UnitPlayer : UnitControllerBase
{
	private const float AUTO_AIM_EXTRA_RANGE = 2f;	// 普通攻擊自動瞄準：攻擊距離外再多一點
	private const float JOYSTICK_DEAD_ZONE = 0.1f;

	private BattleMain battleMain;
	private CharInfo unitCharInfo;
	private float normalAttackRange;

	public override void onStart() {
		battleMain = BattleMain.findInstance;
		unitCharInfo = unitComponent.unitAttribComponent.getCharInfo();
		bool isBullet;
		float attackDelay;
		// The reach is counted from the unit's center, so the body radius is added to it; the
		// bullet and delay outputs are not used.
		normalAttackRange = unitCharInfo.bodyRadius + unitComponent.calcNormalAttackRange(out isBullet, out attackDelay);
	}

	public override void onUpdate() {
		if (battleMain == null) {
			return;
		}

		// 攻擊
		if (battleMain.attackButton != null && battleMain.attackButton.GetButtonDown()) {
			onAttackButton();
			// Returning here lets an attack press win over any skill, dash or move input in the
			// same frame.
			return;
		}

		// 技能
		if (battleMain.skillButton != null && battleMain.skillButton.GetButtonDown()
			&& unitCharInfo.skillAttacks.Length > 0 && unitComponent.isAcceptingAction()) {
			SkillInfo skillInfo = unitCharInfo.skillAttacks[0];
			if (unitComponent.canPaySkillCost(ActionEnum.SKILL_ATTACK, skillInfo, 0)) {
				unitComponent.setPendingAction(ActionEnum.SKILL_ATTACK, skillInfo, aimYaw(float.MaxValue), 0);
				return;
			}
		}

		Vector3 moveDir = joystickDirection();

		// 閃避
		Vector3 stepDir = Vector3.zero;
		if (battleMain.dashButton != null && battleMain.dashButton.GetButtonDown()) {
			// The dash button steps along the joystick, or straight ahead when there is no
			// joystick input; the four step buttons step relative to the camera.
			stepDir = moveDir != Vector3.zero ? moveDir : transform.forward;
		} else if (battleMain.stepUpButton != null && battleMain.stepUpButton.GetButtonDown()) {
			stepDir = cameraRotation() * Vector3.forward;
		} else if (battleMain.stepDownButton != null && battleMain.stepDownButton.GetButtonDown()) {
			stepDir = cameraRotation() * -Vector3.forward;
		} else if (battleMain.stepLeftButton != null && battleMain.stepLeftButton.GetButtonDown()) {
			stepDir = cameraRotation() * -Vector3.right;
		} else if (battleMain.stepRightButton != null && battleMain.stepRightButton.GetButtonDown()) {
			stepDir = cameraRotation() * Vector3.right;
		}
		// Unlike skills and walking, a dash step is also accepted while the unit takes only
		// buffered actions.
		if (stepDir != Vector3.zero && stepSkillInfo != null
			&& (unitComponent.isAcceptingAction() || unitComponent.isAcceptingBufferedAction())
			&& unitComponent.canPaySkillCost(ActionEnum.DASH_STEP, stepSkillInfo, 0)) {
			// Atan2(x, z) gives a yaw with 0 along +z and 90 along +x, as Unity's euler y does;
			// for example, (1, 0, 0) gives 90.
			unitComponent.setPendingAction(ActionEnum.DASH_STEP, stepSkillInfo, Mathf.Atan2(stepDir.x, stepDir.z) * Mathf.Rad2Deg, 0);
			return;
		}

		// 移動
		if (unitComponent.isAcceptingAction()) {
			if (moveDir != Vector3.zero) {
				unitComponent.setPendingAction(ActionEnum.WALK, moveDir * unitComponent.CurMoveSpeedW);
			} else if (unitComponent.LatestActionEnum != ActionEnum.IDLE) {
				unitComponent.setPendingAction(ActionEnum.IDLE);
			}
		}
	}

	private void onAttackButton() {
		Unit.WeaponMotion motion = unitComponent.meleeWeaponMotion;
		if (motion == null || motion.normalAttackSeq == null || motion.normalAttackSeq.Length == 0) {
			return;
		}
		if (unitComponent.isAcceptingAction()) {
			unitComponent.setPendingAction(ActionEnum.MELEE_ATTACK, motion.normalAttackSeq[0], aimYaw(normalAttackRange + AUTO_AIM_EXTRA_RANGE), 0);
		} else if (unitComponent.isAcceptingBufferedAction() && unitComponent.BufferedActionEnum == ActionEnum.NULL) {
			// Buffers the next hit of the combo, and only when nothing is buffered yet; with a
			// three-hit sequence, index 2 is followed by index 0.
			int nextSeq = unitComponent.CurNormalAttackSeq() + 1;
			if (nextSeq >= motion.normalAttackSeq.Length) {
				nextSeq = 0;
			}
			unitComponent.setBufferedAction(ActionEnum.MELEE_ATTACK, motion.normalAttackSeq[nextSeq], aimYaw(normalAttackRange + AUTO_AIM_EXTRA_RANGE), nextSeq);
		}
	}

	// 攻擊方向：搖桿方向，沒有時面向範圍內最近的敵人，再沒有時維持目前方向
	private float aimYaw(float autoAimRange) {
		Vector3 moveDir = joystickDirection();
		if (moveDir != Vector3.zero) {
			return Mathf.Atan2(moveDir.x, moveDir.z) * Mathf.Rad2Deg;
		}
		Unit nearest = searchNearestTargetUnit(autoAimRange, defaultValidTarget);
		if (nearest != null) {
			Vector3 toTarget = nearest.transform.position - transform.position;
			return Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
		}
		return transform.eulerAngles.y;
	}

	private Vector3 joystickDirection() {
		if (battleMain.moveJoystick == null || !battleMain.moveJoystick.enabled) {
			return Vector3.zero;
		}
		Vector3 axis = new Vector3(battleMain.moveJoystick.GetXAxis(), 0f, battleMain.moveJoystick.GetYAxis());
		float axisLength = axis.magnitude;
		// A tilt under the dead zone counts as none; one longer than 1 is scaled to length 1, so
		// (0.8, 0.8), of length 1.13, becomes about (0.71, 0.71).
		if (axisLength < JOYSTICK_DEAD_ZONE) {
			return Vector3.zero;
		}
		return cameraRotation() * (axisLength > 1f ? axis / axisLength : axis);
	}

	private Quaternion cameraRotation() {
		// The camera is looked up by tag on every call; without one, yaw 0 makes the input follow
		// world axes.
		GameObject cameraObj = GameObject.FindWithTag("MainCamera");
		float yaw = cameraObj != null ? cameraObj.transform.eulerAngles.y : 0f;
		return Quaternion.Euler(0f, yaw, 0f);
	}
}
