/*
 * Describes one owned supporter: its SupporterInfo definition, a unique id held as a string, a
 * kingdom, a quality, and two equipment slots for a weapon and an accessory. The ability
 * properties choose between the info's normal and max-quality ability sets by quality. The postTo
 * methods add those modifiers, an MP gain and the equipment's modifiers into caller-supplied
 * vectors indexed by modifier type. equipItem both tests and performs equipping. Saving writes the
 * fields in the same order that LoadSaveString reads them back.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SupporterAttrib : ISaveSerializable
{
	public const int WEAPON_SLOT = 0;
	public const int ACCESSORY_SLOT = 1;
	public const int EQUIP_SLOT_COUNT = 2;
	
	/// <summary>
	/// Indexed by slot number; equipItem only uses a slot whose entry here equals the item's
	/// subclass.
	/// </summary>
	public static InvItemSubClass[] EQUIP_SLOT_SUBCLASS = new InvItemSubClass[]{InvItemSubClass.SUPPORTER_WEAPON, InvItemSubClass.SUPPORTER_ACCESSORY};
	
	public SupporterInfo supporterInfo;
	public string charUniqueId;
	public int kingdomNameId;
	public int quality;
	
	public InvItemData[] equipment = new InvItemData[EQUIP_SLOT_COUNT];
	
	public static long nextUniqueId = 30000;
	
	void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt( supporterInfo.charInfoId );
		// charUniqueId must parse as a long; loading reads it back with readLong and turns it into
		// a string again.
		serializer.writeLong( long.Parse(charUniqueId) );
		serializer.writeInt( kingdomNameId );
		serializer.writeInt( quality );
		// Equipment with every slot empty is written as a single null object rather than an array
		// of nulls.
		if( equipment == null || isEmptyEquipment() )
		{
			serializer.writeClassObject(null);
		}
		else
		{
			serializer.writeClassObjectArray<InvItemData>(equipment);
		}
	}

	public SupporterInfo.SupporterAbilityInfo supporterAbility
	{
		get
		{
			// Quality at or above MaxQuality selects maxQualityAbility; every property below reads
			// from whichever set this returns.
			if( quality >= supporterInfo.MaxQuality )
			{
				return supporterInfo.maxQualityAbility;
			}
			else
			{
				return supporterInfo.normalAbility;
			}
		}
	}
	
	public CharPrimaryAttrib unitCharPrimaryAttribGain
	{
		get
		{
			return supporterAbility.unitCharPrimaryAttribGain;
		}
	}

	public UnitAttribModifierInfo[] unitAttribModifiers
	{
		get
		{
			return supporterAbility.unitAttribModifiers;
		}
	}

	public CharPrimaryAttrib soldierCharPrimaryAttribGain
	{
		get
		{
			return supporterAbility.soldierCharPrimaryAttribGain;
		}
	}
	
	public UnitAttribModifierInfo[] soldierAttribModifiers
	{
		get
		{
			return supporterAbility.soldierAttribModifiers;
		}
	}	
	
	public UnitAttribModifierInfo[] opponentAttribModifiers
	{
		get
		{
			return supporterAbility.opponentAttribModifiers;
		}
	}	
	
	public SkillInfo[] supporterSkills
	{
		get
		{
			return supporterAbility.supporterSkills;
		}
	}

	public SupporterAttrib Clone()
	{
		return (SupporterAttrib) this.MemberwiseClone();
	}

	public void postToModifierVector( int[] modifierVector )
	{
		foreach( UnitAttribModifierInfo attribModifier in unitAttribModifiers )
		{
			modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue;
		}

		//	kingdom support

		int kingdomSupportMultiPercentage = 20;
		if( kingdomNameId != 0 && Inventory.mainInstance != null
				&& kingdomNameId == Inventory.mainInstance.kingdomNameId )
		{
			kingdomSupportMultiPercentage = 24;
		}

		// Integer arithmetic runs left to right, so truncation happens only at the final division:
		// table values 10 and 100 give 10*100*20/400 = 50, or 60 at 24 percent. rare and quality
		// must be valid indices into the two tables.
		modifierVector[(int)CharModifierTypeEnum.MP_GAIN] += UnitAttrib.mpAbsorbTable[supporterInfo.rare] * UnitAttrib.qualityMultiTable[quality] * kingdomSupportMultiPercentage / 400;

		//	equipment
		foreach( InvItemData invItemData in equipment )
		{
			// Empty slots and items without an itemInfo add nothing.
			if( invItemData == null || invItemData.itemInfo == null )
				continue;
			invItemData.postToModifierVector(modifierVector, true);
		}
	}


	public void postToSoldierModifierVector( int[] modifierVector )
	{
		// Unlike postToModifierVector, this adds no MP gain; soldier modifiers and equipment
		// modifiers only.
		foreach( UnitAttribModifierInfo attribModifier in soldierAttribModifiers )
		{
			modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue;
		}

		//	equipment
		foreach( InvItemData invItemData in equipment )
		{
			if( invItemData == null || invItemData.itemInfo == null )
				continue;
			invItemData.postToModifierVector(modifierVector, true);
		}
	}
	

	public void postToOpponentModifierVector( int[] modifierVector )
	{
		foreach( UnitAttribModifierInfo attribModifier in opponentAttribModifiers )
		{
			modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue;
		}
	}
	
	/// <summary>
	/// A slot of zero or more limits the search to that one slot and must be below
	/// EQUIP_SLOT_COUNT; a negative slot searches all slots. The method returns -1 when the item
	/// has no info, is not an EQUIP item, or no searched slot matches its subclass.
	/// </summary>
	public int equipItem( InvItemData itemData, int slot, out InvItemData replacedItemData, bool realOrTest )
	{
		int slotMin, slotMax;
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
		if( itemInfo == null )
		{	
			return -1;
		}
		
		if( itemInfo.itemClass != InvItemClass.EQUIP )
		{
			return -1;
		}
		
		// slot is reused as the result. The first empty matching slot ends the search; otherwise
		// the last matching slot found is kept, and its current item becomes replacedItemData.
		slot = -1;
		for( int i = slotMin ; i <= slotMax ; ++i )
		{
			if( EQUIP_SLOT_SUBCLASS[i] == itemInfo.itemSubClass )
			{
				slot = i;
				if( equipment[i] == null )	
					break;	//	break immediately, don't check the other slot after, also empty slot if found
			}
		}
		
		if( slot >= 0 )
		{
			replacedItemData = equipment[slot];
			// With realOrTest false nothing changes, which lets canEquipItem ask only whether some
			// slot fits.
			if( realOrTest )	equipment[slot] = itemData;
		}
		
		return slot;
	}
	
	public bool canEquipItem( InvItemData itemData )
	{
		InvItemData replacedItemData;
		if( equipItem( itemData, -1, out replacedItemData, false) < 0 )
			return false;
		return true;
	}
	
	public bool isEmptyEquipment()
	{
		for(int i = 0 ; i < equipment.Length ; ++i )
		{
			if( equipment[i] != null )
				return false;
		}
		return true;
	}
	
	public void unequipAllItem()
	{
		for( int i = 0 ; i < EQUIP_SLOT_COUNT ; ++i )
		{
			equipment[i] = null;
		}
	}
	
	/// <summary>
	/// Matches by reference and returns the freed slot index, or -1. Passing null returns the first
	/// empty slot's index.
	/// </summary>
	public int unequipItem( InvItemData itemData )
	{
		for( int i = 0 ; i < EQUIP_SLOT_COUNT ; ++i )
		{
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
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Creates an empty instance and fills it from the deserializer.
	/// </summary>
	public static SupporterAttrib LoadSaveStringA( SaveDeserializer deserializer )
	{
		SupporterAttrib supporterAttrib = new SupporterAttrib();
		supporterAttrib.LoadSaveString(deserializer);
		return supporterAttrib;
	}

	public void LoadSaveString(SaveDeserializer deserializer)
	{
		int supporterAttribId = deserializer.readInt();
		// Needs Inventory.mainInstance and its supporterInfoRes to be set before loading.
		supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo( supporterAttribId );
		charUniqueId = deserializer.readLong().ToString();
		kingdomNameId = deserializer.readInt();
		quality = deserializer.readInt();
		equipment = deserializer.readClassObjectArray(new SaveDeserializer.LoadObjectDelegate<InvItemData>(InvItemData.LoadSaveStringA), EQUIP_SLOT_COUNT);
		// The check comes after every field is read, so this record's data is fully consumed
		// before the exception is thrown.
		if( supporterInfo == null )
			throw new System.ApplicationException(string.Format("supporterInfo {0} not found", supporterAttribId));
	}

	public static SupporterAttrib createSupporterAttrib( SupporterInfo supporterInfo, int quality )
	{
		// charUniqueId is left null and must be assigned before saving, since AppendSaveString
		// parses it.
		return new SupporterAttrib() {
			supporterInfo = supporterInfo,
			kingdomNameId = supporterInfo.kingdomNameId,
			quality = quality,
			equipment = new InvItemData[2],
		};
	}
}
