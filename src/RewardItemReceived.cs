/*
 * Holds one granted reward: the record it came from, the produced item, character or supporter
 * data, and a quantity. Clone gives the copy its own instances of whichever of those three are
 * set.
 */
using UnityEngine;
using System;


[System.Serializable]
public class RewardItemReceived : ICloneable
{
	public RewardItemRec sourceRec;
	public InvItemData itemData;
	public CharAttrib charData;
	public SupporterAttrib supporterData;
	public int rewardItemQty;
	
	public object Clone()
	{
		// MemberwiseClone leaves sourceRec shared and copies rewardItemQty; each non-null data
		// field is then replaced by a copy.
		RewardItemReceived rewardItemReceived = (RewardItemReceived) this.MemberwiseClone();
		if( itemData != null )
		{
			rewardItemReceived.itemData = UnityEngine.Object.Instantiate(itemData) as InvItemData;
		}
		if( charData != null )
		{
			rewardItemReceived.charData = charData.Clone() as CharAttrib;
		}
		if( supporterData != null )
		{
			rewardItemReceived.supporterData = supporterData.Clone() as SupporterAttrib;
		}
		return rewardItemReceived;
	}
}
