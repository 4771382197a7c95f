/*
 * Gives WeaponOnHand its own component-menu entry for bows, adding no behaviour.
 */
using UnityEngine;

[AddComponentMenu("weapon bullet/BowOnHand")]
public class BowOnHand : WeaponOnHand
{
}
