/*
 * Serializable state of one chest box: its costs, roulette timing and seed, the received reward,
 * and an end-stage dialog handle with its close callback.
 */
using System;
using UnityEngine;

[Serializable]
public class ChestBoxState {
    public int boxId;

    public bool enabled;

    // Roulette

    public bool showOpenButton;

    public int costCash;

    public int costGoldCoin;

    public bool rouletteOn;

    public EndStageMenu.DialogHandle dialogHandle;

    public EndStageMenu.OnButtonDelegate closeDialogCallback;

    [NonSerialized]
    public RewardItemRec[] rouletteItemList;

    public float rouletteStartTime;

    public int rouletteRandomSeed;

    public bool hasRewardItem;

    public RewardItemReceived itemReceived;

    /// <summary>
    /// Reads through itemReceived, so that must be set before this or rewardItemQty is read.
    /// </summary>
    public RewardItemRec rewardItem {
        get  {  return itemReceived.sourceRec;  }
    }

    public int rewardItemQty {
        get  {  return itemReceived.rewardItemQty;  }
    }

    public bool dialogOn
    {
        get  {  return dialogHandle != null && ! dialogHandle.dialogClosed;  }
    }

    /// <summary>
    /// Clears the handle before the callback runs, so dialogOn is already false inside it.
    /// </summary>
    public void onRouletteDialogOk ()
    {
        dialogHandle = null;

        if (closeDialogCallback != null)
            closeDialogCallback ();
    }
}
