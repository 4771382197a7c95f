/*
 * Static data of one character type: attributes by level, usable weapons, skills, teammate
 * bonuses, body size and the model bundles, with loading and status checks spread over every
 * bundle.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("staticRes/CharInfo")]
public class CharInfo : CharBaseInfo, IStoreAssetPath
{
	[System.Serializable]
	public class WeaponCategory
	{
		public WeaponType weaponType;
		public WeaponOnHand weaponPrefab;
	}

	public int rare;
	public int defaultQuality;
	public int initLevel = 1;

	//attributes at level 1 and quality 0, and what each level adds
	public CharPrimaryAttrib initCharPrimaryAttrib = new CharPrimaryAttrib();
	public CharPrimaryAttrib levelUpCharPrimaryAttrib = new CharPrimaryAttrib();
	public UnitAttrib initUnitAttrib = new UnitAttrib();

	public WeaponCategory[] weaponCategories = new WeaponCategory[0];
	public WeaponOnHand defaultWeaponPrefab;
	public SkillInfo[] skillAttacks = new SkillInfo[0];
	public TeammateAttribModifier[] teammateAttribModifiers = new TeammateAttribModifier[0];

	public float bodyRadius = 0.5f;
	public float bodyHeight = 2f;
	public AudioClip[] soundEffects = new AudioClip[0];

	//model and animation bundles of the character
	public DynLoadedRes[] modelResArray = new DynLoadedRes[0];

	public override int DefaultQuality
	{
		get
		{
			return defaultQuality;
		}
	}

	public override int MaxQuality
	{
		get
		{
			// The top quality is two above the default but not above 3, unless the default itself
			// is higher: default 0 gives 2, defaults 1 or 2 give 3, and default 4 gives 4.
			return Mathf.Min(defaultQuality + 2, Mathf.Max(3, defaultQuality));
		}
	}

	public bool canUseWeapon( WeaponType weaponType )
	{
		foreach( WeaponCategory weaponCategory in weaponCategories )
		{
			if( weaponCategory.weaponType == weaponType )
				return true;
		}
		return false;
	}

	public static DamageType getWeaponDamageType( WeaponType weaponType )
	{
		// Only bows deal ranged damage; every other weapon type counts as melee.
		if( weaponType == WeaponType.BOW )
			return DamageType.PHY_RANGE;
		return DamageType.PHY_MELEE;
	}

	public IEnumerator loadRes()
	{
		foreach( DynLoadedRes modelRes in modelResArray )
		{
			if( modelRes != null )
			{
				// Bundles load one after another, each enumerator run to its end before the next
				// starts, so the whole method can be driven as a single coroutine.
				IEnumerator enumtor = modelRes.loadRes();
				while( enumtor.MoveNext() )
					yield return enumtor.Current;
			}
		}
	}

	public void freeRes()
	{
		foreach( DynLoadedRes modelRes in modelResArray )
		{
			if( modelRes != null )
				modelRes.freeRes();
		}
	}

	public void addLoadResRefCount()
	{
		foreach( DynLoadedRes modelRes in modelResArray )
		{
			if( modelRes != null )
				modelRes.addLoadResRefCount();
		}
	}

	public bool isLoadResSuccess()
	{
		foreach( DynLoadedRes modelRes in modelResArray )
		{
			// Success and finish require every non-null bundle; an empty array reports both as
			// true and is never in progress.
			if( modelRes != null && !modelRes.isLoadResSuccess() )
				return false;
		}
		return true;
	}

	public bool isLoadResFinish()
	{
		foreach( DynLoadedRes modelRes in modelResArray )
		{
			if( modelRes != null && !modelRes.isLoadResFinish() )
				return false;
		}
		return true;
	}

	public bool isLoadResInProgress()
	{
		foreach( DynLoadedRes modelRes in modelResArray )
		{
			if( modelRes != null && modelRes.isLoadResInProgress() )
				return true;
		}
		return false;
	}
}
