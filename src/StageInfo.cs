/*
 * Defines one stage: its ids and names, unlock requirements, entry costs, and separate rewards for
 * first clear, the paid box, replays and quick play, plus win conditions. InfoId exposes stageId
 * so StageInfoRes can place the stage in its id-indexed array. The context menu methods are editor
 * helpers. They copy one random-drop list over another, or rewrite the qtyMin and qtyMax of
 * existing drop entries in place.
 */
using UnityEngine;

[AddComponentMenu("staticRes/StageInfo")]
public class StageInfo : MonoBehaviour, IIndexedInfo
{
	public const int MAP_NAME_GROUP_ID = 8;
	public const int STAGE_NAME_GROUP_ID = 9;
	public const int CHAPTER_NAME_GROUP_ID = 10;
	public const int CHAPTER_COUNT = 6;
	public int stageId;
	public int stageNameId;
	public int mapNameId;
	public int chapterNameId;
	public int hardMode;
	public int enemyMilitaryForce;
	
	public string levelName;
	public string battleWaveName;
	public string spawnProgrammeGameObjectName;

	public int reqFame;
	public int reqRank;
	public int reqKingLevel;
	public int reqStageId;
	public bool oneTimeStage;
	public int reqQuickPlayLimit;	//	the number of successful monthly play needed to unlock quickPlay. 0 for disabled
	
	public int payCash;
	public int payGoldCoin;
	public int payBattleEnergy;
	public int payVersusEnergy;
	
	public int rewardFame;
	public int rewardPromoteRank;
	public int rewardExp;
	public int rewardCash;
	public int rewardGoldcoin;
	public int rewardBattleEnergy;
	public int rewardVersusEnergy;

	public RewardItemRec[] rewardRandomItems;
	
	public int paidBoxCash;
	public int paidBoxGoldCoin;
	public RewardItemRec[] paidBoxRandomItems;
	
	public int replayRewardFame;
	public int replayRewardExp;
	public int replayRewardCash;
	public int replayRewardGoldcoin;
	public int replayRewardBattleEnergy;
	public int replayRewardVersusEnergy;
	public RewardItemRec[] replayRewardRandomItems;

	public int quickPlayRewardFame;
	public int quickPlayRewardExp;
	public int quickPlayRewardCash;
	public int quickPlayRewardGoldcoin;
	public int quickPlayRewardBattleEnergy;
	public int quickPlayRewardVersusEnergy;
	
	public int timeLimit;
	public int winKoCount;
	public int[] winBossNameIds;

	/// <summary>
	/// StageInfoRes finds this stage at index stageId minus its firstStageId, so stageId must match
	/// the stage's position in that array.
	/// </summary>
	int IIndexedInfo.InfoId
	{
		get{	return stageId;	}
	}					

	[ContextMenu("copy rewardItems to paidRewardItem")]
	public void copyRewardToPaidReward()
	{
		// Replaces the paid box list with a RewardItemRec.CloneArray copy of the first-clear list;
		// the previous paid box entries are dropped.
		paidBoxRandomItems = RewardItemRec.CloneArray(rewardRandomItems);
	}

	[ContextMenu("copy rewardItems to replayRewardItem")]
	public void copyRewardToReplayReward()
	{
		replayRewardRandomItems = RewardItemRec.CloneArray(rewardRandomItems);
	}
	
	[ContextMenu("copy paidRewardItem to replayRewardItem")]
	public void copyPaidRewardToReplayReward()
	{
		replayRewardRandomItems = RewardItemRec.CloneArray(paidBoxRandomItems);
	}

	[ContextMenu("set droplist exp and cash")]
	public void setDropListExpCash()
	{
		//	set all drop list, cash and exp to min and max as the xxxReward
		foreach( RewardItemRec rec in rewardRandomItems )
		{
			if( rec.resourceType == Inventory.QuantityResourceEnum.CASH )
			{
				rec.qtyMin = rec.qtyMax = rewardCash;
			}
			else if( rec.resourceType == Inventory.QuantityResourceEnum.EXP )
			{
				rec.qtyMin = rec.qtyMax = rewardExp;
			}
		}

		// The paid box list also takes rewardCash and rewardExp; paidBoxCash and paidBoxGoldCoin
		// play no part here.
		foreach( RewardItemRec rec in paidBoxRandomItems )
		{
			if( rec.resourceType == Inventory.QuantityResourceEnum.CASH )
			{
				rec.qtyMin = rec.qtyMax = rewardCash;
			}
			else if( rec.resourceType == Inventory.QuantityResourceEnum.EXP )
			{
				rec.qtyMin = rec.qtyMax = rewardExp;
			}
		}

		// The replay list takes the replay amounts instead.
		foreach( RewardItemRec rec in replayRewardRandomItems )
		{
			if( rec.resourceType == Inventory.QuantityResourceEnum.CASH )
			{
				rec.qtyMin = rec.qtyMax = replayRewardCash;
			}
			else if( rec.resourceType == Inventory.QuantityResourceEnum.EXP )
			{
				rec.qtyMin = rec.qtyMax = replayRewardExp;
			}
		}
	}

	[ContextMenu("turn droplist quality to 0")]
	public void setDropListQuality0()
	{
		//	set all drop list, normal quality to 0,0
		foreach( RewardItemRec rec in rewardRandomItems )
		{
			// Because && binds tighter than ||, this matches non-quantity items or any entry with
			// a charBaseInfo; per the comment above, these entries use the qty range as a quality.
			// The paid box list is not touched by this method.
			if( rec.itemInfo != null && !InvItemInfo.isQtyItem( rec.itemInfo.itemClass ) || rec.charBaseInfo != null )
			{
				rec.qtyMin = 0;
				rec.qtyMax = 0;
			}
		}

		foreach( RewardItemRec rec in replayRewardRandomItems )
		{
			if( rec.itemInfo != null && !InvItemInfo.isQtyItem( rec.itemInfo.itemClass ) || rec.charBaseInfo != null )
			{
				rec.qtyMin = 0;
				rec.qtyMax = 0;
			}
		}
	}

	[ContextMenu("restore rewardItems, replayRewardItem default quality")]
	public void setDropListDefaultQuality()
	{
		//	set all drop list, normal quality to itemInfo.rare / baseCharInfo.default quality
		foreach( RewardItemRec rec in rewardRandomItems )
		{
			// Items take their rare value capped at 4, so rare 6 gives 4 and rare 2 gives 2.
			// Characters take DefaultQuality. Quantity items reach the else-if and change only
			// when charBaseInfo is also set.
			if( rec.itemInfo != null && !InvItemInfo.isQtyItem( rec.itemInfo.itemClass ) )
			{
				rec.qtyMax = rec.qtyMin = Mathf.Min( rec.itemInfo.rare, 4 );
			}
			else if( rec.charBaseInfo != null )
			{
				rec.qtyMax = rec.qtyMin = rec.charBaseInfo.DefaultQuality;
			}
		}

		foreach( RewardItemRec rec in replayRewardRandomItems )
		{
			if( rec.itemInfo != null && !InvItemInfo.isQtyItem( rec.itemInfo.itemClass ) )
			{
				rec.qtyMax = rec.qtyMin = Mathf.Min( rec.itemInfo.rare, 4 );
			}
			else if( rec.charBaseInfo != null )
			{
				rec.qtyMax = rec.qtyMin = rec.charBaseInfo.DefaultQuality;
			}
		}
	}

	/// <summary>
	/// Same rule as the method above, applied only to the paid box list.
	/// </summary>
	[ContextMenu("restore paidRewardItem default quality")]
	public void setPaidDropListDefaultQuality()
	{
		//	set all drop list, normal quality to itemInfo.rare / baseCharInfo.default quality
		foreach( RewardItemRec rec in paidBoxRandomItems )
		{
			if( rec.itemInfo != null && !InvItemInfo.isQtyItem( rec.itemInfo.itemClass ) )
			{
				rec.qtyMax = rec.qtyMin = Mathf.Min( rec.itemInfo.rare, 4 );
			}
			else if( rec.charBaseInfo != null )
			{
				rec.qtyMax = rec.qtyMin = rec.charBaseInfo.DefaultQuality;
			}
		}
	}
}
