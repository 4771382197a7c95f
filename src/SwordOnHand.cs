/*
 * A WeaponOnHand component type for swords that adds no members of its own.
 */
using UnityEngine;

[AddComponentMenu("weapon bullet/SwordOnHand")]
public class SwordOnHand : WeaponOnHand
{
}
