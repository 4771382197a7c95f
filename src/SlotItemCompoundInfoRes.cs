/*
 * Holds a table of item compound rows on a component and answers lookups by item id with linear
 * scans. getSlotItemCompoundInfo returns the first row whose _itemId matches, or null. The other
 * two methods only count rows whose _compoundItemId is positive, returning either the required
 * card count or whether such a row exists.
 */
using UnityEngine;

[System.Serializable]
public class SlotItemCompoundInfo
{
    //合成的物品类型id
    public int _itemId;
    //材料卡id
    public int _compoundItemId;
    //需要的合成材料卡的张数
    public int _reqCounter;
    //点券百分比
    public int _cashPercentage;
    //正向百分比
    public int _goldcoinPercentage;
}

public class SlotItemCompoundInfoRes : MonoBehaviour
{
    public SlotItemCompoundInfo[] _slotItemCompoundInfoArray;

    public SlotItemCompoundInfo getSlotItemCompoundInfo(int itemInfoId)
    {
        foreach(SlotItemCompoundInfo slotItemCompoundInfo in _slotItemCompoundInfoArray)
        {
            if(slotItemCompoundInfo._itemId == itemInfoId)
            {
                return slotItemCompoundInfo;
            }
        }

        return null;
    }

    public int upQualityReqJiSiCardCount(int itemInfoId)
    {
        foreach(SlotItemCompoundInfo slotItemCompoundInfo in _slotItemCompoundInfoArray)
        {
            // A matching row whose _compoundItemId is zero or less is passed over and the scan
            // continues, so a later row with the same id can still supply the count. If no row
            // qualifies, the result is 0.
            if(slotItemCompoundInfo._itemId == itemInfoId)
            {
                if (slotItemCompoundInfo._compoundItemId > 0)
                {
                    return slotItemCompoundInfo._reqCounter;
                }
            }
        }

        return 0;
    }

    public bool canUpQuality(int itemInfoId)
    {
        foreach (SlotItemCompoundInfo slotItemCompoundInfo in _slotItemCompoundInfoArray)
        {
            if (slotItemCompoundInfo._itemId == itemInfoId)
            {
                if (slotItemCompoundInfo._compoundItemId > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
