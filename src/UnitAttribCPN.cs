using UnityEngine;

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
		isDead = false;
	}

	//called each battle step: follows attribute changes, keeps hp and mp within their max
	public virtual void onUpdate()
	{
		UnitAttrib attrib = CurAttrib;
		curHp = Mathf.Min(curHp, attrib.hpMax);
		curMp = Mathf.Min(curMp, attrib.mpMax);
	}

	public virtual void recalcBaseAttrib()
	{
		baseAttrib.resetSafeValue();
		baseAttribUpToDate = true;
	}

	//fills modifierVector (cleared before); units add what modifies them
	protected virtual void postToModifierVector()
	{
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
				}
				continue;
			}
			if( isDead )
				continue;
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
}
