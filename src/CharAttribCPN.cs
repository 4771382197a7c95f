/*
 * Feeds a player character's numbers to the UnitAttribCPN base. The base attributes come from the
 * CharAttrib plus the supporter's primary gain. The modifier vector adds the equipment, supporter
 * and king modifiers to whatever the base class posts.
 */
using UnityEngine;

//battle attributes of a player's character: from its CharAttrib, the team's supporter and the king's rank
[AddComponentMenu("unit/CharAttribCPN")]
public class CharAttribCPN : UnitAttribCPN
{
	public CharAttrib charAttrib;

	SupporterAttrib supporter;
	UnitAttribModifierInfo[] kingAttribModifiers;

	public SupporterAttrib Supporter
	{
		get { return supporter; }
		set
		{
			// A supporter changes both the primary gain used for the base attributes and the
			// modifier vector, so both are marked outdated; king modifiers only touch the vector.
			supporter = value;
			setBaseAttribOutdate();
			setModifierVectorOutdate();
		}
	}

	public UnitAttribModifierInfo[] KingAttribModifiers
	{
		get { return kingAttribModifiers; }
		set
		{
			kingAttribModifiers = value;
			setModifierVectorOutdate();
		}
	}

	public override CharInfo getCharInfo()
	{
		return charAttrib != null ? charAttrib.charInfo : null;
	}

	public override void recalcBaseAttrib()
	{
		// Without a character or its info, the base falls back to safe values.
		if( charAttrib == null || charAttrib.charInfo == null )
			baseAttrib.resetSafeValue();
		else
			charAttrib.calcBaseUnitAttrib(baseAttrib, supporter != null ? supporter.unitCharPrimaryAttribGain : null);
		baseAttribUpToDate = true;
	}

	protected override void postToModifierVector()
	{
		base.postToModifierVector();
		if( charAttrib != null )
			charAttrib.postToModifierVector(modifierVector);
		if( supporter != null )
			supporter.postToModifierVector(modifierVector);
		if( kingAttribModifiers != null )
		{
			foreach( UnitAttribModifierInfo attribModifier in kingAttribModifiers )
				modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue;
		}
	}
}
