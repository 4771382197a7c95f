using UnityEngine;

//a weapon held by a unit (model attached to the hand bone)
public class WeaponOnHand : MonoBehaviour
{
	public WeaponType weaponType;
}
