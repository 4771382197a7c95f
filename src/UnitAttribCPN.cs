using UnityEngine;
using System.Collections.Generic;

//attributes of a unit in battle: base attributes, the modifier vector over them, current hp and mp
[AddComponentMenu("unit/UnitAttribCPN")]
public class UnitAttribCPN : MonoBehaviour
{
	protected UnitAttrib baseAttrib = new UnitAttrib();
	protected bool baseAttribUpToDate = false;
	protected int[] modifierVector = new int[(int)UnitAttribModifierEnum.ULTIMATE_COUNT];
	protected bool modifierVectorUpToDate = false;

	UnitAttrib curAttrib = new UnitAttrib();
	bool curAttribUpToDate = false;
	int curHp;
	int curMp;
	bool isDead = false;

	public virtual CharInfo getCharInfo()
	{
		return null;
	}

	//called when the unit starts: full hp, no mp
	public virtual void onStart()
	{
		curHp = CurAttrib.hpMax;
		curMp = 0;
		curSp = CurAttrib.spMax;
		isDead = false;
	}

	//called each battle step: follows attribute changes, keeps hp and mp within their max
	public virtual void onUpdate()
	{
		UnitAttrib attrib = CurAttrib;
		curHp = Mathf.Min(curHp, attrib.hpMax);
		curMp = Mathf.Min(curMp, attrib.mpMax);
		updateBattle();
	}

	public virtual void recalcBaseAttrib()
	{
		baseAttrib.resetSafeValue();
		baseAttribUpToDate = true;
	}

	//fills modifierVector (cleared before); units add what modifies them
	protected virtual void postToModifierVector()
	{
		postBuffsToModifierVector();
	}

	public void setModifierVectorOutdate()
	{
		modifierVectorUpToDate = false;
		curAttribUpToDate = false;
	}

	public void setBaseAttribOutdate()
	{
		baseAttribUpToDate = false;
		curAttribUpToDate = false;
	}

	public int getModifier( UnitAttribModifierEnum modifierEnum )
	{
		updateModifierVector();
		return modifierVector[(int)modifierEnum];
	}

	void updateModifierVector()
	{
		if( modifierVectorUpToDate )
			return;
		System.Array.Clear(modifierVector, 0, modifierVector.Length);
		postToModifierVector();
		modifierVectorUpToDate = true;
	}

	public UnitAttrib CurAttrib
	{
		get
		{
			if( !baseAttribUpToDate )
			{
				recalcBaseAttrib();
				curAttribUpToDate = false;
			}
			if( !modifierVectorUpToDate )
			{
				updateModifierVector();
				curAttribUpToDate = false;
			}
			if( !curAttribUpToDate )
			{
				curAttrib.applyModifier(baseAttrib, modifierVector);
				curAttribUpToDate = true;
			}
			return curAttrib;
		}
	}

	public int CurHp
	{
		get { return curHp; }
	}

	public int CurMp
	{
		get { return curMp; }
		set { curMp = Mathf.Clamp(value, 0, CurAttrib.mpMax); }
	}

	public bool IsDead
	{
		get { return isDead; }
	}

	//hp changed by delta (within 0..hpMax); the unit dies at 0
	protected void changeHp( int delta )
	{
		if( isDead )
			return;
		curHp = Mathf.Clamp(curHp + delta, 0, CurAttrib.hpMax);
		if( curHp <= 0 )
			isDead = true;
	}

	//uses a food item on this unit; realOrTest false only tells whether it would do anything
	public bool applyItemEffect( InvItemData itemData, bool isInactiveMember, bool realOrTest )
	{
		bool effective = false;
		UnitAttrib attrib = CurAttrib;
		foreach( ImmediateEffect effect in itemData.itemInfo.immediateEffects )
		{
			int hpChange = effect.hpChange + attrib.hpMax * effect.hpChangePerMax / 100;
			int mpChange = effect.mpChange + attrib.mpMax * effect.mpChangePerMax / 100;
			if( effect.raiseDead )
			{
				if( !isDead )
					continue;
				effective = true;
				if( realOrTest )
				{
					isDead = false;
					curHp = Mathf.Clamp(hpChange, 1, attrib.hpMax);
					if( unitComponent != null )
						unitComponent.onRevive();
				}
				continue;
			}
			if( isDead )
				continue;
			if( effect.cleanBuffLevel > 0 && buffs.Exists(delegate(BuffRec buff) { return buff.buffInfo.cleanLevel <= effect.cleanBuffLevel; }) )
			{
				effective = true;
				if( realOrTest )
					cleanBuff(effect.cleanBuffLevel, 0, false);
			}
			if( hpChange > 0 )
				hpChange = hpChange * (100 + getModifier(UnitAttribModifierEnum.SUFFER_HEAL_GAIN)) / 100;
			if( (hpChange > 0 && curHp < attrib.hpMax) || hpChange < 0 || (mpChange > 0 && curMp < attrib.mpMax) || mpChange < 0 )
				effective = true;
			if( realOrTest )
			{
				changeHp(hpChange);
				CurMp = curMp + mpChange;
			}
		}
		return effective;
	}

	//----- battle: the unit, damage, death, skill costs and cooldowns, buffs, experience

	class BuffRec
	{
		public BuffInfo buffInfo;
		public float endTime;
	}

	const float SP_REGEN_TIME = 1f;		//seconds to regain one dash point

	protected Unit unitComponent;
	public int painDef = 0;				//hits whose painLevel is not above it do not stun

	List<BuffRec> buffs = new List<BuffRec>();
	Dictionary<SkillInfo, float> skillAvailTimes = new Dictionary<SkillInfo, float>();
	int curSp;
	float spRegenTime;
	int gainedExp;

	protected virtual void Awake()
	{
		unitComponent = GetComponent<Unit>();
	}

	public int CurSp
	{
		get { return curSp; }
	}

	public int CurPainDef
	{
		get { return painDef; }
	}

	public int GainedExp
	{
		get { return gainedExp; }
	}

	//the hit of an attacker: (attack * 2 - defence), doubled on a critical hit; returns HIT/KILL/CRITICAL | amount
	public DamageResult sufferAttackDamage( IAttacker attacker, DamageType damageType, UnitBattleAttrib attackerAttrib, int atkPercent, int atkAdd, int para3 )
	{
		if( isDead || attackerAttrib == null )
			return DamageResult.NOEFFECT;
		DamageResult result = DamageResult.HIT;
		int damage = attackerAttrib.calcAttack(atkPercent, atkAdd) * 2 - CurAttrib.phyDef;
		if( Mathf.Clamp(attackerAttrib.critical, 1, 80) > Random.Range(0, 100) )
		{
			damage *= 2;
			result |= DamageResult.CRITICAL;
		}
		damage = Mathf.Clamp(damage, 1, 999999);
		result |= (DamageResult)damage;
		if( curHp - damage <= 0 )
		{
			setDead(attacker);
			result |= DamageResult.KILL;
		}
		else
			changeHp(-damage);
		return result;
	}

	public virtual void setDead( IAttacker attacker )
	{
		curHp = 0;
		isDead = true;
		buffs.RemoveAll(delegate(BuffRec buff) { return !buff.buffInfo.keepAtDead; });
		setModifierVectorOutdate();
	}

	//heals amount (raised by SUFFER_HEAL_GAIN); a dead unit only when raiseDead, then it revives
	public bool heal( int amount, bool raiseDead )
	{
		if( isDead && !raiseDead )
			return false;
		amount = amount * (100 + getModifier(UnitAttribModifierEnum.SUFFER_HEAL_GAIN)) / 100;
		if( isDead )
		{
			isDead = false;
			curHp = Mathf.Clamp(amount, 1, CurAttrib.hpMax);
			if( unitComponent != null )
				unitComponent.onRevive();
			return true;
		}
		changeHp(amount);
		return true;
	}

	//skillIdx: 0.. the char's skills, -1 dash or supporter skill
	public bool canPaySkillCost( int skillIdx, SkillInfo skillInfo )
	{
		if( skillInfo == null || isDead )
			return false;
		return curMp >= skillInfo.mpCost && (skillInfo.lifeCost <= 0 || curHp > skillInfo.lifeCost) && curSp >= skillInfo.dashPtCost
			&& getRemainUseSkillTime(skillIdx, skillInfo) <= 0f;
	}

	public void paySkillCost( int skillIdx, SkillInfo skillInfo )
	{
		CurMp = curMp - skillInfo.mpCost;
		if( skillInfo.lifeCost > 0 )
			changeHp(-Mathf.Min(skillInfo.lifeCost, curHp - 1));
		curSp = Mathf.Max(curSp - skillInfo.dashPtCost, 0);
		skillAvailTimes[skillInfo] = Time.time + skillInfo.skillCoolDown;
	}

	public float getRemainUseSkillTime( int skillIdx, SkillInfo skillInfo )
	{
		float availTime;
		if( skillInfo == null || !skillAvailTimes.TryGetValue(skillInfo, out availTime) )
			return 0f;
		return Mathf.Max(availTime - Time.time, 0f);
	}

	//a buff replaces the buffs it collides with; duration 0 lasts until removed
	public void addBuff( BuffInfo buffInfo, bool fromOther )
	{
		if( buffInfo == null || (isDead && !buffInfo.keepAtDead) )
			return;
		buffs.RemoveAll(delegate(BuffRec buff) { return buff.buffInfo.isColliding(buffInfo); });
		BuffRec rec = new BuffRec();
		rec.buffInfo = buffInfo;
		rec.endTime = buffInfo.duration > 0 ? Time.time + buffInfo.duration : float.MaxValue;
		buffs.Add(rec);
		setModifierVectorOutdate();
	}

	public void removeBuff( BuffInfo buffInfo )
	{
		if( buffs.RemoveAll(delegate(BuffRec buff) { return buff.buffInfo == buffInfo; }) > 0 )
			setModifierVectorOutdate();
	}

	//removes up to maxCount (0: all) buffs whose cleanLevel is not above cleanLevel
	public void cleanBuff( int cleanLevel, int maxCount, bool fromOther )
	{
		int count = 0;
		for( int i = buffs.Count - 1; i >= 0 && (maxCount <= 0 || count < maxCount); i-- )
		{
			if( buffs[i].buffInfo.cleanLevel <= cleanLevel )
			{
				buffs.RemoveAt(i);
				count++;
			}
		}
		if( count > 0 )
			setModifierVectorOutdate();
	}

	//experience won in this battle (the battle adds it to the characters at its end)
	public void gainExp( int exp, bool fromKill )
	{
		gainedExp += exp;
	}

	void updateBattle()
	{
		if( buffs.RemoveAll(delegate(BuffRec buff) { return Time.time >= buff.endTime; }) > 0 )
			setModifierVectorOutdate();
		if( curSp >= CurAttrib.spMax )
			spRegenTime = Time.time + SP_REGEN_TIME;
		else if( Time.time >= spRegenTime )
		{
			curSp++;
			spRegenTime = Time.time + SP_REGEN_TIME;
		}
	}

	void postBuffsToModifierVector()
	{
		foreach( BuffRec buff in buffs )
			modifierVector[(int)buff.buffInfo.modifierType] += buff.buffInfo.modifierValue;
	}
}
