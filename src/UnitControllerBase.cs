/*
 * Base for the unit controllers. Awake finds the Unit on the same object, and every hook is left
 * empty for subclasses to override. Subclasses also get hostile-target checks and a search for the
 * nearest living unit on the horizontal plane.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 單位控制基底 (UnitPlayer: the player's input, UnitAI: the computer); Unit calls onStart / onUpdate
/// </summary>
public abstract class UnitControllerBase : MonoBehaviour
{
	public SkillInfo stepSkillInfo;		// 閃避 (dash step)

	[HideInInspector]
	public Unit unitComponent;

	protected virtual void Awake() {
		unitComponent = GetComponent<Unit>();
	}

	public virtual void onStart() {
	}

	public virtual void onUpdate() {
	}

	public virtual void setTarget(IAttacked newTarget) {
	}

	public virtual void replaceTarget(IAttacked newTarget) {
	}

	public virtual void onTargetLost() {
	}

	public virtual void warnDamageLine(Unit sourceUnit, Vector3 startPos, Vector3 lineDir, float lineDist, bool isNearest) {
	}

	public virtual void setFollowUnit(Unit followUnit) {
	}

	protected bool defaultValidTarget(IAttacked candTarget) {
		// A target counts only when it is non-null, targetable, alive and hostile to this unit's
		// side according to isTargetType.
		return candTarget != null && candTarget.Targetable && !candTarget.UnitAttribComponent.IsDead
			&& candTarget.isTargetType(unitComponent, unitComponent.sideId, SkillTargetEnum.HOSTILE);
	}

	// for performance
	protected bool defaultValidTarget(Unit candUnit) {
		// This overload also rejects the unit itself and compares the two sides directly through
		// isHostileSide.
		return candUnit != null && candUnit != unitComponent && candUnit.Targetable && !candUnit.unitAttribComponent.IsDead
			&& Unit.isHostileSide(unitComponent.sideId, candUnit.sideId);
	}

	/// <summary>
	/// 最近的有效目標 (horizontal distance, at most maxDist)
	/// </summary>
	protected Unit searchNearestTargetUnit(float maxDist, System.Predicate<Unit> isValid) {
		Unit nearest = null;
		// Distances are compared squared, so no square roots are taken; float.MaxValue is kept as
		// it is, because squaring it would overflow to infinity.
		float nearestSqDist = maxDist < float.MaxValue ? maxDist * maxDist : float.MaxValue;
		Vector3 mePos = transform.position;
		foreach (Unit candUnit in Unit.livingUnits) {
			if (candUnit == unitComponent || !isValid(candUnit)) {
				continue;
			}
			float sqDist = Vector3B.HSqrDistance(candUnit.transform.position, mePos);
			// Because of <=, a later unit at an equal distance replaces the earlier one, and a
			// unit exactly at maxDist still qualifies.
			if (sqDist <= nearestSqDist) {
				nearest = candUnit;
				nearestSqDist = sqDist;
			}
		}
		return nearest;
	}
}
