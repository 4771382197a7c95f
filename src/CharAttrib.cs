/*
 * Turns one owned character's progress and gear into battle numbers. calcPrimaryAttrib scales the
 * CharInfo's starting and per-level attributes by quality and adds trained points.
 * calcBaseUnitAttrib converts those into unit attributes using the per-point constants.
 * calcCurAttrib then sums the equipment, supporter, king and teammate modifiers into one vector
 * and applies it to that base. equipItem and the unequip methods keep the five-slot equipment
 * array. Saving and loading go through the same fields in the same order, and the resource methods
 * forward to the shared CharInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//a character owned by the player: level, exp, quality, attributes added by training, equipment
[System.Serializable]
public class CharAttrib : ISaveSerializable, IStoreAssetPath
{
	public const int WEAPON_SLOT = 0;
	public const int HELMET_SLOT = 1;
	public const int BODY_ARMOR_SLOT = 2;
	public const int LEG_ARMOR_SLOT = 3;
	public const int ACCESSORY_SLOT = 4;
	public const int EQUIP_SLOT_COUNT = 5;

	/// <summary>
	/// Index i gives the item subclass that slot i accepts; equipItem matches on it, so its order
	/// must follow the slot constants above.
	/// </summary>
	public static InvItemSubClass[] EQUIP_SLOT_SUBCLASS = new InvItemSubClass[]{InvItemSubClass.WEAPON, InvItemSubClass.HELMET, InvItemSubClass.BODY_ARMOR, InvItemSubClass.LEG_ARMOR, InvItemSubClass.ACCESSORY};

	//how the primary attributes make the unit attributes
	public const int HP_PER_VIT = 10;
	public const int HP_PER_STR = 2;
	public const int ATK_PER_STR = 2;
	public const int DEF_PER_VIT = 1;
	public const int CRITICAL_PER_DEX = 1;
	public const int ORDER_SPEED_PER_DEX = 1;
	public const int SP_PER_LEAD = 2;
	//soldiers strike between these percents of their attack
	public const int SOLDIER_ATK_LOW_PERCENT = 90;
	public const int SOLDIER_ATK_HIGH_PERCENT = 110;

	public CharInfo charInfo;
	public string charUniqueId;
	public int kingdomNameId;
	public int quality;
	public int level = 1;
	public int exp;
	/// <summary>
	/// Trained points added on top of what level and quality give; calcPrimaryAttrib and
	/// calcBaseUnitAttrib add them last.
	/// </summary>
	public CharPrimaryAttrib addCharPrimaryAttrib = new CharPrimaryAttrib();
	public UnitAttrib addUnitAttrib = new UnitAttrib();

	/// <summary>
	/// One entry per slot, null when the slot is empty; the slot loops below rely on the length
	/// being EQUIP_SLOT_COUNT.
	/// </summary>
	public InvItemData[] equipment = new InvItemData[EQUIP_SLOT_COUNT];

	public static long nextUniqueId = 10000;

	//exp needed to go from level i to i+1; the last level is expTable.Length-1
	public static int[] expTable = new int[] {
		0,     100,   320,   650,   1060,  1540,  2100,  2730,  3430,  4190,
		5010,  5890,  6830,  7830,  8880,  9990,  11140, 12350, 13610, 14920,
		16280, 17690, 19150, 20650, 22200, 23800, 25440, 27120, 28850, 30630,
		32440, 34300, 36200, 38150, 40130, 42160, 44230, 46340, 48490, 50680,
		52910, 55170, 57480, 59830, 62210, 64630, 67090, 69590, 72130, 74700};

	void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		// The field order here is the save format and LoadSaveString reads it back in the same
		// order, so adding or moving a field must change both. charUniqueId is written as a long,
		// so it must hold a number string.
		serializer.writeInt( charInfo.charInfoId );
		serializer.writeLong( long.Parse(charUniqueId) );
		serializer.writeInt( kingdomNameId );
		serializer.writeInt( quality );
		serializer.writeInt( level );
		serializer.writeInt( exp );
		serializer.writeInt( addCharPrimaryAttrib.str );
		serializer.writeInt( addCharPrimaryAttrib.vit );
		serializer.writeInt( addCharPrimaryAttrib.dex );
		serializer.writeInt( addCharPrimaryAttrib.lead );
		serializer.writeInt( addUnitAttrib.hpMax );
		serializer.writeInt( addUnitAttrib.mpMax );
		serializer.writeInt( addUnitAttrib.spMax );
		serializer.writeInt( addUnitAttrib.phyAtk );
		serializer.writeInt( addUnitAttrib.phyDef );
		serializer.writeInt( addUnitAttrib.critical );
		serializer.writeInt( addUnitAttrib.atkSpeed );
		serializer.writeInt( addUnitAttrib.moveSpeed );
		serializer.writeInt( addUnitAttrib.orderSpeed );
		serializer.writeClassObjectArray<InvItemData>(equipment);
	}

	public static CharAttrib LoadSaveStringA( SaveDeserializer deserializer )
	{
		CharAttrib charAttrib = new CharAttrib();
		charAttrib.LoadSaveString(deserializer);
		return charAttrib;
	}

	public void LoadSaveString(SaveDeserializer deserializer)
	{
		int charInfoId = deserializer.readInt();
		// The character is looked up by id in the main inventory's table; a missing id is only
		// reported after every field has been read, so the reader has already passed this record
		// when the exception is thrown.
		charInfo = Inventory.mainInstance.charInfoRes.getCharInfo( charInfoId );
		charUniqueId = deserializer.readLong().ToString();
		kingdomNameId = deserializer.readInt();
		quality = deserializer.readInt();
		level = deserializer.readInt();
		exp = deserializer.readInt();
		addCharPrimaryAttrib = new CharPrimaryAttrib();
		addCharPrimaryAttrib.str = deserializer.readInt();
		addCharPrimaryAttrib.vit = deserializer.readInt();
		addCharPrimaryAttrib.dex = deserializer.readInt();
		addCharPrimaryAttrib.lead = deserializer.readInt();
		addUnitAttrib = new UnitAttrib();
		addUnitAttrib.hpMax = deserializer.readInt();
		addUnitAttrib.mpMax = deserializer.readInt();
		addUnitAttrib.spMax = deserializer.readInt();
		addUnitAttrib.phyAtk = deserializer.readInt();
		addUnitAttrib.phyDef = deserializer.readInt();
		addUnitAttrib.critical = deserializer.readInt();
		addUnitAttrib.atkSpeed = deserializer.readInt();
		addUnitAttrib.moveSpeed = deserializer.readInt();
		addUnitAttrib.orderSpeed = deserializer.readInt();
		equipment = deserializer.readClassObjectArray(new SaveDeserializer.LoadObjectDelegate<InvItemData>(InvItemData.LoadSaveStringA), EQUIP_SLOT_COUNT);
		if( charInfo == null )
			throw new System.ApplicationException(string.Format("charInfo {0} not found", charInfoId));
	}

	public static CharAttrib createCharAttrib( CharInfo charInfo, int quality )
	{
		// A new character starts at the CharInfo's initial level with no exp, no trained points
		// and empty slots; charUniqueId is not set here and must be filled before saving, since
		// AppendSaveString parses it.
		return new CharAttrib() {
			charInfo = charInfo,
			kingdomNameId = charInfo.kingdomNameId,
			quality = quality,
			level = charInfo.initLevel,
			addCharPrimaryAttrib = new CharPrimaryAttrib(),
			addUnitAttrib = new UnitAttrib(),
			equipment = new InvItemData[EQUIP_SLOT_COUNT],
		};
	}

	public CharAttrib Clone()
	{
		// MemberwiseClone copies fields shallowly, so only the equipment array is made anew: the
		// clone and the original share the trained-attribute objects and the item objects, and
		// changes to those show in both.
		CharAttrib clone = (CharAttrib) this.MemberwiseClone();
		clone.equipment = (InvItemData[]) equipment.Clone();
		return clone;
	}

	//adds exp, going up levels through expTable; returns true if the level went up
	public bool gainExp( int expAdd )
	{
		bool upLevel = false;
		exp += expAdd;
		if( level < 1 )
			level = 1;
		while( true )
		{
			// With 50 table entries the loop stops at level 49, where exp is capped at 999999
			// instead of buying further levels.
			if( level+1 >= expTable.Length )
			{
				if( exp > 999999 )
					exp = 999999;
				break;
			}
			// Each level's cost is taken off exp, so exp holds progress into the current level.
			// Example: level 1, exp 0, gainExp(500): 500 ≥ 100 gives level 2 with 400, then 400 ≥
			// 320 gives level 3 with 80, then 80 < 650 stops and true is returned.
			if( exp >= expTable[level] )
			{
				exp -= expTable[level];
				level ++;
				upLevel = true;
			}
			else break;
		}
		return upLevel;
	}

	//primary attributes: those of the char info at this level and quality, and those added
	public void calcPrimaryAttrib( CharPrimaryAttrib dst )
	{
		// Level 1 adds no level-up points, and a level below 1 is treated the same way. The
		// quality index is clamped into the multiplier table, whose entries are percentages.
		int levelUps = Mathf.Max(0, level - 1);
		int qualityMulti = UnitAttrib.qualityMultiTable[Mathf.Clamp(quality, 0, UnitAttrib.qualityMultiTable.Length-1)];
		CharPrimaryAttrib init = charInfo.initCharPrimaryAttrib;
		CharPrimaryAttrib levelUp = charInfo.levelUpCharPrimaryAttrib;
		// Integer math truncates after the multiplier. Example: init str 10, level-up str 3 and
		// level 5 give 10 + 3*4 = 22; with a multiplier of 150 that becomes 22*150/100 = 33.
		dst.str = (init.str + levelUp.str * levelUps) * qualityMulti / 100;
		dst.vit = (init.vit + levelUp.vit * levelUps) * qualityMulti / 100;
		dst.dex = (init.dex + levelUp.dex * levelUps) * qualityMulti / 100;
		dst.lead = (init.lead + levelUp.lead * levelUps) * qualityMulti / 100;
		dst.add(addCharPrimaryAttrib);
	}

	//unit attributes before modifiers; primaryGain: primary attributes a supporter adds, or null
	public void calcBaseUnitAttrib( UnitAttrib dst, CharPrimaryAttrib primaryGain )
	{
		CharPrimaryAttrib primary = new CharPrimaryAttrib();
		calcPrimaryAttrib(primary);
		// The supporter's gain is added before conversion, so it goes through the same per-point
		// rates as the character's own points; a null gain adds nothing.
		primary.add(primaryGain);

		// Starts from the CharInfo's fixed unit attributes. Example: vit 10 and str 5 add 10*10 +
		// 5*2 = 110 hpMax, 5*2 = 10 phyAtk and 10 phyDef.
		dst.copyValues(charInfo.initUnitAttrib);
		dst.hpMax += primary.vit * HP_PER_VIT + primary.str * HP_PER_STR;
		dst.phyAtk += primary.str * ATK_PER_STR;
		dst.phyDef += primary.vit * DEF_PER_VIT;
		dst.critical += primary.dex * CRITICAL_PER_DEX;
		dst.orderSpeed += primary.dex * ORDER_SPEED_PER_DEX;
		dst.spMax += primary.lead * SP_PER_LEAD;
		dst.add(addUnitAttrib);
	}

	//soldier attributes before modifiers; primaryGain: primary attributes a supporter adds to soldiers, or null
	public void calcBaseSoldierAttrib( SoldierAttrib dst, CharPrimaryAttrib primaryGain )
	{
		UnitAttrib unitAttrib = new UnitAttrib();
		calcBaseUnitAttrib(unitAttrib, primaryGain);
		dst.orderSpeed = unitAttrib.orderSpeed;
		dst.spMax = unitAttrib.spMax;
		// Soldier attack is a range around the leader's phyAtk, truncated: phyAtk 95 gives
		// 95*90/100 = 85 low and 95*110/100 = 104 high.
		dst.phyAtkLow = unitAttrib.phyAtk * SOLDIER_ATK_LOW_PERCENT / 100;
		dst.phyAtkHigh = unitAttrib.phyAtk * SOLDIER_ATK_HIGH_PERCENT / 100;
		dst.phyDef = unitAttrib.phyDef;
		dst.critical = unitAttrib.critical;
	}

	//attributes now: base attributes changed by equipment, supporter, king and teammate modifiers
	public void calcCurAttrib( UnitAttrib dst, SupporterAttrib supporter, UnitAttribModifierInfo[] kingModifiers, IEnumerable<CharAttrib> teamMembers )
	{
		UnitAttrib baseAttrib = new UnitAttrib();
		calcBaseUnitAttrib(baseAttrib, supporter != null ? supporter.unitCharPrimaryAttribGain : null);

		// One slot per modifier type, all starting at zero. Each source below only adds into it,
		// so the order of the sources does not change the sum.
		int[] modifierVector = new int[(int)UnitAttribModifierEnum.ULTIMATE_COUNT];
		postToModifierVector(modifierVector);
		if( supporter != null )
			supporter.postToModifierVector(modifierVector);
		if( kingModifiers != null )
		{
			foreach( UnitAttribModifierInfo attribModifier in kingModifiers )
				modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue;
		}
		foreach( TeammateAttribModifier teammateAttribModifier in charInfo.teammateAttribModifiers )
		{
			// The single supporter is wrapped in an array so it can count as a named teammate;
			// without a supporter, only team members can meet the condition.
			if( !isTeammateAttribModifierActive(teammateAttribModifier, teamMembers, supporter != null ? new SupporterAttrib[]{supporter} : null) )
				continue;
			foreach( UnitAttribModifierInfo attribModifier in teammateAttribModifier.attributeModifiers )
				modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue;
		}

		dst.applyModifier(baseAttrib, modifierVector);
	}

	//modifiers of the equipment
	public void postToModifierVector( int[] modifierVector )
	{
		foreach( InvItemData invItemData in equipment )
		{
			// Empty slots and items with no info add nothing.
			if( invItemData == null || invItemData.itemInfo == null )
				continue;
			invItemData.postToModifierVector(modifierVector, true);
		}
	}

	//true when the named teammates (other members or supporters) are in the team and the named item is worn
	public bool isTeammateAttribModifierActive( TeammateAttribModifier teammateAttribModifier, IEnumerable<CharAttrib> teamMembers, IEnumerable<SupporterAttrib> teamSupporters )
	{
		// A zero id means that condition is unused; when both names are set, both teammates must
		// be present.
		if( teammateAttribModifier.charUniqueNameId != 0 && !isInTeam(teammateAttribModifier.charUniqueNameId, teamMembers, teamSupporters) )
			return false;
		if( teammateAttribModifier.charUniqueNameId2 != 0 && !isInTeam(teammateAttribModifier.charUniqueNameId2, teamMembers, teamSupporters) )
			return false;
		// The item condition is met by the named item sitting in any equipment slot.
		if( teammateAttribModifier.itemNameId != 0 )
		{
			foreach( InvItemData invItemData in equipment )
			{
				if( invItemData != null && invItemData.itemInfo != null && invItemData.itemInfo.itemNameId == teammateAttribModifier.itemNameId )
					return true;
			}
			return false;
		}
		return true;
	}

	bool isInTeam( int charUniqueNameId, IEnumerable<CharAttrib> teamMembers, IEnumerable<SupporterAttrib> teamSupporters )
	{
		if( teamMembers != null )
		{
			foreach( CharAttrib member in teamMembers )
			{
				// The reference check skips the character itself, so a modifier naming this
				// character's own unique name needs another member or a supporter with that name.
				if( member != null && member != this && member.charInfo != null && member.charInfo.charUniqueNameId == charUniqueNameId )
					return true;
			}
		}
		if( teamSupporters != null )
		{
			foreach( SupporterAttrib supporter in teamSupporters )
			{
				if( supporter != null && supporter.supporterInfo != null && supporter.supporterInfo.charUniqueNameId == charUniqueNameId )
					return true;
			}
		}
		return false;
	}

	//weapon type of the equipped weapon, else the first the character can use
	public WeaponType getCurWeaponType()
	{
		// An equipped weapon decides the type. With an empty weapon slot the first weapon category
		// is used, and a character with no categories gets WeaponType.NULL.
		InvItemData weapon = equipment[WEAPON_SLOT];
		if( weapon != null && weapon.itemInfo != null )
			return weapon.itemInfo.weaponType;
		if( charInfo.weaponCategories.Length > 0 )
			return charInfo.weaponCategories[0].weaponType;
		return WeaponType.NULL;
	}

	//slot the item goes to (slot < 0: the first fitting, preferring an empty one), -1 if it can't be equipped; realOrTest: equip it
	public int equipItem( InvItemData itemData, int slot, out InvItemData replacedItemData, bool realOrTest = true )
	{
		int slotMin, slotMax;
		// A slot of 0 or more limits the search to that one slot; a negative slot searches all
		// five.
		if( slot >= 0 )
		{
			slotMin = slotMax = slot;
		}
		else
		{
			slotMin = 0;
			slotMax = EQUIP_SLOT_COUNT-1;
		}

		replacedItemData = null;

		InvItemInfo itemInfo = itemData.itemInfo;
		// These cases return -1 and change nothing: the item is not equipment, the level is below
		// the item's minimum, or the weapon type is one the character can't use.
		if( itemInfo == null || itemInfo.itemClass != InvItemClass.EQUIP )
			return -1;
		if( level < itemInfo.minLevel )
			return -1;
		if( itemInfo.itemSubClass == InvItemSubClass.WEAPON && !charInfo.canUseWeapon(itemInfo.weaponType) )
			return -1;

		slot = -1;
		// Among matching slots the last one is kept, unless an empty one is met first, which ends
		// the search. With each subclass in exactly one slot, this finds the single slot that
		// fits.
		for( int i = slotMin ; i <= slotMax ; ++i )
		{
			if( EQUIP_SLOT_SUBCLASS[i] == itemInfo.itemSubClass )
			{
				slot = i;
				if( equipment[i] == null )
					break;
			}
		}

		if( slot >= 0 )
		{
			// replacedItemData is set even in test mode, so a caller can see what would be swapped
			// out; only realOrTest true writes the slot.
			replacedItemData = equipment[slot];
			if( realOrTest )	equipment[slot] = itemData;
		}

		return slot;
	}

	public bool canEquipItem( InvItemData itemData )
	{
		InvItemData replacedItemData;
		// A test-only call over all slots, so nothing gets equipped.
		return equipItem( itemData, -1, out replacedItemData, false ) >= 0;
	}

	public void unequipAllItem()
	{
		for( int i = 0 ; i < EQUIP_SLOT_COUNT ; ++i )
		{
			equipment[i] = null;
		}
	}

	public int unequipItem( InvItemData itemData )
	{
		for( int i = 0 ; i < EQUIP_SLOT_COUNT ; ++i )
		{
			// Compares by reference and clears only the first slot holding that object, returning
			// its index or -1.
			if( equipment[i] == itemData )
			{
				equipment[i] = null;
				return i;
			}
		}
		return -1;
	}

	public bool isItemEquiped( InvItemData itemData )
	{
		for( int i = 0 ; i < EQUIP_SLOT_COUNT ; ++i )
		{
			if( equipment[i] == itemData )
				return true;
		}
		return false;
	}

	//the character's model
	public IEnumerator loadRes()
	{
		// The model bundles belong to the CharInfo, so characters sharing one CharInfo share the
		// loading and its reference count.
		return charInfo.loadRes();
	}

	public void freeRes()
	{
		charInfo.freeRes();
	}

	public void addLoadResRefCount()
	{
		charInfo.addLoadResRefCount();
	}

	public bool isLoadResSuccess()
	{
		return charInfo.isLoadResSuccess();
	}

	public bool isLoadResFinish()
	{
		return charInfo.isLoadResFinish();
	}

	public bool isLoadResInProgress()
	{
		return charInfo.isLoadResInProgress();
	}
}
