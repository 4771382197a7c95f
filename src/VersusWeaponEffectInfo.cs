using System;
using UnityEngine;

/// <summary>
/// 武器種別の攻撃演出 (what a soldier group of one weapon type shows when it strikes)
/// </summary>
[Serializable]
public class VersusWeaponEffectInfo
{
	public WeaponType weaponType;

	//arrows shot by every soldier of the group (bows), or null
	public Bullet arrowModelPrefab;

	//effect shown on the target group, or null
	public Transform attackEffectOnTargetPrefab;
}
