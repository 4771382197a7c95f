/*
 * Static definition of a supporter: rarity, default quality, a passive skill name id, and the
 * normal and max-quality ability sets that SupporterAttrib chooses between. Its resource methods
 * load nothing and report loading as already finished and successful.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("staticRes/SupporterInfo")]
public class SupporterInfo : CharBaseInfo, IStoreAssetPath
{
	[System.Serializable]
	public class SupporterAbilityInfo
	{
		public CharPrimaryAttrib unitCharPrimaryAttribGain;
		public UnitAttribModifierInfo[] unitAttribModifiers;
		public CharPrimaryAttrib soldierCharPrimaryAttribGain;
		public UnitAttribModifierInfo[] soldierAttribModifiers;
		public UnitAttribModifierInfo[] opponentAttribModifiers;
		public SkillInfo[] supporterSkills;
	}
	
	public int rare;
	
	public int defaultQuality;
	
	public int passiveSkillNameId;
	
	public SupporterAbilityInfo normalAbility;
	public SupporterAbilityInfo maxQualityAbility;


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
			// This is defaultQuality plus 2, capped at 3 unless defaultQuality is higher: 0 gives
			// 2, 1 and 2 give 3, and 4 gives 4.
			return Mathf.Min(defaultQuality + 2, Mathf.Max(3, defaultQuality));
		}
	}

	public IEnumerator loadRes()
	{
		yield break;
	}

	public void freeRes()
	{
	}

	public void addLoadResRefCount()
	{
	}

	public bool isLoadResSuccess()
	{
		return true;
	}
	
	public bool isLoadResFinish()
	{
		return true;
	}

	public bool isLoadResInProgress()
	{	
		return false;
	}

}
