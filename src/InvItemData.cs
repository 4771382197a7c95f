/*
 * An owned item as a ScriptableObject: its stats feed a modifier vector and it writes and reads
 * itself as a save record. postToModifierVector adds the item's modifiers into the vector,
 * equipment scaled by quality and mod level. AppendSaveString and LoadSaveString must keep the
 * same field order, and loading looks up InvItemInfo through Inventory.mainInstance, which must
 * exist by then.
 */
using System;
using UnityEngine;

//an item owned by the player: a stack of qty items (qty items), or one equipment with its quality, mod level and slots
public class InvItemData : ScriptableObject, ISaveSerializable
{
	//percent an equipment's modifiers gain with each mod level
	public const int MOD_LEVEL_GAIN_PERCENT = 5;

	public InvItemInfo itemInfo;
	public string itemUniqueId;
	public int qty;
	public int quality;
	public int modLevel;
	public int modExp;
	public bool newFlag;
	public InvItemInfo[] slotItemInfos = new InvItemInfo[0];

	public static long nextUniqueId = 50000;

	public bool isQtyItem
	{
		get
		{
			return InvItemInfo.isQtyItem(itemInfo.itemClass);
		}
	}

	public int MaxSlot
	{
		get
		{
			return slotItemInfos == null ? 0 : slotItemInfos.Length;
		}
	}

	public static InvItemData createItemData( InvItemInfo itemInfo, int qty, int quality )
	{
		InvItemData itemData = ScriptableObject.CreateInstance<InvItemData>();
		itemData.itemInfo = itemInfo;
		itemData.qty = qty;
		itemData.quality = quality;
		// Slots start empty, one per itemInfo.maxSlot; itemUniqueId is left unset here.
		itemData.slotItemInfos = new InvItemInfo[itemInfo.maxSlot];
		return itemData;
	}

	//adds the modifiers of the item (an equipment: grown by its quality and mod level); isEquip: also those of its slot items
	public void postToModifierVector( int[] modifierVector, bool isEquip )
	{
		int percent = 100;
		if( itemInfo.itemClass == InvItemClass.EQUIP )
		{
			// Quality is clamped into the table; e.g. a table value of 120 with modLevel 4 gives
			// 120 * 120 / 100 = 144 percent.
			percent = UnitAttrib.qualityMultiTable[Mathf.Clamp(quality, 0, UnitAttrib.qualityMultiTable.Length-1)]
				* (100 + modLevel * MOD_LEVEL_GAIN_PERCENT) / 100;
		}
		foreach( UnitAttribModifierInfo attribModifier in itemInfo.unitAttribModifiers )
		{
			// Integer division truncates: a modifier of 50 at 144 percent adds 7200 / 100 = 72.
			modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue * percent / 100;
		}

		if( !isEquip || slotItemInfos == null )
			return;
		foreach( InvItemInfo slotItemInfo in slotItemInfos )
		{
			if( slotItemInfo == null )
				continue;
			foreach( UnitAttribModifierInfo attribModifier in slotItemInfo.unitAttribModifiers )
			{
				// Slot items add their modifiers at full value, not scaled by percent.
				modifierVector[(int)attribModifier.modifierType] += attribModifier.modifierValue;
			}
		}
	}

	void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt( itemInfo.itemId );
		// itemUniqueId must hold a decimal whole number here, since it is saved as a long.
		serializer.writeLong( long.Parse(itemUniqueId) );
		serializer.writeInt( qty );
		serializer.writeInt( quality );
		serializer.writeInt( modLevel );
		serializer.writeInt( modExp );
		serializer.writeBool( newFlag );
		int[] slotItemIds = new int[MaxSlot];
		for( int i = 0 ; i < slotItemIds.Length ; ++i )
		{
			// Empty slots are saved as id 0 and restored as null.
			slotItemIds[i] = slotItemInfos[i] == null ? 0 : slotItemInfos[i].itemId;
		}
		serializer.writeNumArray( slotItemIds );
	}

	public static InvItemData LoadSaveStringA( SaveDeserializer deserializer )
	{
		InvItemData itemData = ScriptableObject.CreateInstance<InvItemData>();
		itemData.LoadSaveString(deserializer);
		return itemData;
	}

	public void LoadSaveString(SaveDeserializer deserializer)
	{
		InvItemInfoRes invItemInfoRes = Inventory.mainInstance.invItemInfoRes;
		int itemInfoId = deserializer.readInt();
		itemInfo = invItemInfoRes.getItemInfo( itemInfoId );
		itemUniqueId = deserializer.readLong().ToString();
		qty = deserializer.readInt();
		quality = deserializer.readInt();
		modLevel = deserializer.readInt();
		modExp = deserializer.readInt();
		newFlag = deserializer.readBool();
		int[] slotItemIds = deserializer.readIntArray();
		slotItemInfos = new InvItemInfo[slotItemIds.Length];
		for( int i = 0 ; i < slotItemIds.Length ; ++i )
		{
			// An id the table does not know also gives a null slot.
			slotItemInfos[i] = slotItemIds[i] == 0 ? null : invItemInfoRes.getItemInfo( slotItemIds[i] );
		}
		// The check comes after every field is read, so the whole record is consumed before the
		// exception.
		if( itemInfo == null )
			throw new ApplicationException(string.Format("itemInfo {0} not found", itemInfoId));
	}
}
