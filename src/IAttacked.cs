using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 可被攻擊者
/// </summary>
public interface IAttacked
{
	UnitAttribCPN UnitAttribComponent { get; }
	Transform transform { get; }
	GameObject gameObject { get; }
	int GetInstanceID();
	bool Targetable { get; }
	List<UnitControllerBase> TargetByList { get; }
	bool IsGuestTarget { get; }

	bool isTargetType(IAttacker attacker, int attackerSideId, SkillTargetEnum targetMask);
	bool canSufferDamage(IAttacker attacker, int attackerSideId);
	// returns true if a before-hit reaction ran (the target may have changed state)
	bool execBeforeHitEvent(IAttacker attacker);
	void onSufferDamage(IAttacker attacker, DamageResult result, AttackHitData hitData);
	void addImpact(Vector3 impactVelocity);
	Vector3 ClosestPointOnBounds(Vector3 pos);
	// localPos: my position in the searcher's local frame; area = box (searchDimension) or fan (searchEAngles.y degrees, searchEAngles.z range)
	bool inUnitSearchArea(Transform searcher, Vector3 localPos, float extendRadius, float extendHeight, Vector3 searchDimension, Vector3 searchEAngles);
	void receiveHeal(IAttacker healer, SkillInfo skillInfo, SkillEvent healEvent);
}
