//kind of weapon; indexes the weapon icons and text group WeaponType
public enum WeaponType
{
	NULL,
	SWORD,
	BLADE,
	SPEAR,
	HALBERD,
	BOW,
	FAN
}
