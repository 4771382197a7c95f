/*
 * Runs the card enhancement screen in three modes: level up by sacrificing cards for exp, quality
 * up with a chance of success, and embedding a gem into an item's free slot. The target card and
 * the sacrificed list arrive through enterState, often on return from the JiSi choosing state. The
 * cost, exp and chance rules are shared by the labels in onDummyDrawComponent and by the requests.
 * A request first passes checkRequest; offline it changes Inventory and saves at once, online it
 * sends a command, sets _waitServerResult and applies the outcome in the matching server result
 * handler, hooked on entry and unhooked on leave. Outcomes are reported through addPopup.
 */
using System.Collections.Generic;
using UnityEngine;

// Enhancement: raise the level (ShengJi), the quality (ShengXin) or embed a gem (XiangQian) of a card,
// with sacrificed cards chosen in JiSi.
public class GUIQiangFaStateHandler : GUIStateHandler, PopupHandler
{
    /// <summary>
    /// Picks which of the three panels is visible, and which rules requireJiSiCardCount, the cost
    /// label and the requests use.
    /// </summary>
    public enum Mode
    {
        UP_LEVEL,
        UP_QUALITY,
        XIANG_QIAN,
    }

    // the cuiLian modes of the requests: normal costs cash, high costs gold coins
    public const int CUI_LIAN_NORMAL = 0;
    public const int CUI_LIAN_HIGH = 1;

    /// <summary>
    /// Price and exp constants used by the rules region below; worked values appear at each rule.
    /// </summary>
    public const int UP_LEVEL_UNIT_PRICE = 76;
    public const int UP_LEVEL_HIGH_GOLDCOIN = 5;
    public const int UP_LEVEL_CARD_EXP = 20;
    public const int UP_QUALITY_UNIT_PRICE = 1500;
    public const int UP_QUALITY_HIGH_GOLDCOIN = 20;
    /// <summary>
    /// Upper bound on the sacrificed-card count of a quality up for a card that is not a gem.
    /// </summary>
    public const int UP_QUALITY_JISI_CARD_MAX = 3;
    public const int XIANG_QIAN_UNIT_PRICE = 500;

    private GUICharIconHandler _charIconHandler;

    private GUIMain.GUIComponentGroup _optionGroup;
    private GUIMain.GUIComponentGroup _shengJiGroup;
    private GUIMain.GUIComponentGroup _shengXinGroup;
    private GUIMain.GUIComponentGroup _xiangQianGroup;

    private Mode _mode = Mode.UP_LEVEL;
    private int _cuiLianMode = CUI_LIAN_NORMAL;
    /// <summary>
    /// The card being enhanced. It is null until one is chosen, and a mode switch resets it to null
    /// when the card cannot be enhanced in the new mode.
    /// </summary>
    private ItemCharSupporterInfo _itemCharSupporterInfo;
    /// <summary>
    /// Cards to sacrifice; in XIANG_QIAN mode only the first entry is used, as the gem. Cleared on
    /// each success, on a mode switch and by removeJiSiCards.
    /// </summary>
    private List<ItemCharSupporterInfo> _jiSiSelectedList = new List<ItemCharSupporterInfo>();
    /// <summary>
    /// True from sending a command until its result method runs. checkRequest refuses new requests
    /// meanwhile, and the server handlers ignore events while it is false.
    /// </summary>
    private bool _waitServerResult = false;
    /// <summary>
    /// The exp gain sent with the last online level up. It is kept because the server result
    /// carries the new exp and level, not the gain.
    /// </summary>
    private int _pendingExpAdd;
    /// <summary>
    /// Slot index sent with the last online embed, reused by xiangQianServerResult to fill the same
    /// slot.
    /// </summary>
    private int _pendingSlotIndex;

    public override void init()
    {
        _charIconHandler = (GUICharIconHandler)attachComponentTo<GUICharIconHandler>(gameObject);

        _optionGroup = GUIMain.Instance.getGUIComponentGroup("qiangFaOptionBtn");
        _shengJiGroup = GUIMain.Instance.getGUIComponentGroup("qiangFaShengJi");
        _shengXinGroup = GUIMain.Instance.getGUIComponentGroup("qiangFaShengXin");
        _xiangQianGroup = GUIMain.Instance.getGUIComponentGroup("qiangFaXiangQian");
    }

    public override string getName()
    {
        return "QiangFa";
    }

    public override void enterState(EnterStateParam param)
    {
        // Return from JiSi restores the card and the mode and copies the chosen list. The embed
        // flag wins over the quality flag when both are set.
        if (param is EnterStateJiSiParam)
        {
            EnterStateJiSiParam jiSiParam = (EnterStateJiSiParam)param;
            _itemCharSupporterInfo = jiSiParam._itemCharSupporterInfo;
            _mode = jiSiParam._filterByEmbed ? Mode.XIANG_QIAN : (jiSiParam._filterByUpQuality ? Mode.UP_QUALITY : Mode.UP_LEVEL);
            _jiSiSelectedList.Clear();
            if (jiSiParam._jiSiSelectedList != null)
            {
                _jiSiSelectedList.AddRange(jiSiParam._jiSiSelectedList);
            }
        }
        else if (param is EnterStateItemCharSupporterInfoParam)
        {
            // A card picked elsewhere keeps the current mode if the card allows it, else switches
            // to level up, else to quality up. When it allows neither, the mode stays as it was.
            _itemCharSupporterInfo = ((EnterStateItemCharSupporterInfoParam)param)._itemCharSupporterInfo;
            _jiSiSelectedList.Clear();
            if (!canEnhance(_itemCharSupporterInfo, _mode))
            {
                if (ItemCharSupporterInfo.canUpLevel(_itemCharSupporterInfo))
                {
                    _mode = Mode.UP_LEVEL;
                }
                else if (ItemCharSupporterInfo.canUpQuality(_itemCharSupporterInfo))
                {
                    _mode = Mode.UP_QUALITY;
                }
            }
        }
        else
        {
            // Any other entry clears the target and the chosen cards.
            _itemCharSupporterInfo = null;
            _jiSiSelectedList.Clear();
        }

        // Clearing the flag drops any result still pending from a previous visit, since the
        // handlers ignore events while it is false.
        _waitServerResult = false;
        _charIconHandler.enterState(param);
        // Hooked on each entry and unhooked in leaveState, so server results reach this handler
        // only while the screen is active.
        setGameConnectionEventHandler(true);
        updateModeGroup();
    }

    public override void leaveState()
    {
        setGameConnectionEventHandler(false);
    }

    void setGameConnectionEventHandler(bool flag)
    {
        // Offline, or with no connection instance, no events are hooked; the offline request paths
        // call the result methods directly.
        if (!GameConfig.OnlineMode || GameConnectionEvent.Instance == null)
        {
            return;
        }

        if (flag)
        {
            GameConnectionEvent.Instance.qiangFaUpLevelEvent += upLevelServerResult;
            GameConnectionEvent.Instance.qiangFaUpQualityEvent += upQualityServerResult;
            GameConnection.qiangFaXiangQianEvent += xiangQianServerResult;
        }
        else
        {
            GameConnectionEvent.Instance.qiangFaUpLevelEvent -= upLevelServerResult;
            GameConnectionEvent.Instance.qiangFaUpQualityEvent -= upQualityServerResult;
            GameConnection.qiangFaXiangQianEvent -= xiangQianServerResult;
        }
    }

    /// <summary>
    /// Shows only the current mode's panel and selects the matching radio button.
    /// </summary>
    void updateModeGroup()
    {
        _shengJiGroup._visible = (_mode == Mode.UP_LEVEL);
        _shengXinGroup._visible = (_mode == Mode.UP_QUALITY);
        _xiangQianGroup._visible = (_mode == Mode.XIANG_QIAN);

        string radName = _mode == Mode.UP_LEVEL ? "radShengJi" : (_mode == Mode.UP_QUALITY ? "radShengXin" : "radXiangQian");
        GUIMain.Instance.selectGUIComponent(_optionGroup, radName);
    }

    /// <summary>
    /// XIANG_QIAN also needs the item to have at least one slot.
    /// </summary>
    public static bool canEnhance(ItemCharSupporterInfo info, Mode mode)
    {
        switch (mode)
        {
            case Mode.UP_LEVEL:
                return ItemCharSupporterInfo.canUpLevel(info);
            case Mode.UP_QUALITY:
                return ItemCharSupporterInfo.canUpQuality(info);
            case Mode.XIANG_QIAN:
                return ItemCharSupporterInfo.canXiangQian(info) && info.ItemData.MaxSlot > 0;
        }
        return false;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;

        if (groupName == "qiangFaOptionBtn")
        {
            // Any option name other than radShengJi and radShengXin is taken as XIANG_QIAN.
            Mode mode = compName == "radShengJi" ? Mode.UP_LEVEL : (compName == "radShengXin" ? Mode.UP_QUALITY : Mode.XIANG_QIAN);
            if (mode != _mode)
            {
                _mode = mode;
                // A new mode clears the chosen cards, since they were chosen for the old mode, and
                // drops the target card if the new mode cannot enhance it.
                _jiSiSelectedList.Clear();
                if (_itemCharSupporterInfo != null && !canEnhance(_itemCharSupporterInfo, _mode))
                {
                    _itemCharSupporterInfo = null;
                }
            }
            // Runs even when the mode is unchanged, so the radio selection is set again.
            updateModeGroup();
            return true;
        }
        else if (groupName == "qiangFaLeftPanelMenu")
        {
            // Opens the CangKu state to pick a target, passing the pressed menu name and filter
            // flags for the current mode.
            EnterStateFilterQiangFaParam param = new EnterStateFilterQiangFaParam();
            param._stringParam = compName;
            param._isFilterUpLevel = (_mode == Mode.UP_LEVEL);
            param._isFilterUpQuality = (_mode == Mode.UP_QUALITY);
            param._isFilterXiangQian = (_mode == Mode.XIANG_QIAN);
            GUIMainEventHandler.Instance.updateState((GUIStateHandler)attachComponentTo<GUICangKuStateHandler>(gameObject), param);
            return true;
        }
        else if (groupName == "qiangFaShengJi" || groupName == "qiangFaShengXin" || groupName == "qiangFaXiangQian")
        {
            if (compName == "radNormalCuiLian")
            {
                _cuiLianMode = CUI_LIAN_NORMAL;
                return true;
            }
            if (compName == "radHighCuiLian")
            {
                _cuiLianMode = CUI_LIAN_HIGH;
                return true;
            }
            if (compName == "btnChooseCard")
            {
                chooseCard();
                return true;
            }
            if (compName == "btnUpLevel")
            {
                upLevel();
                return true;
            }
            if (compName == "btnUpStar")
            {
                upQuality();
                return true;
            }
            if (compName == "btnXiangQian")
            {
                xiangQian();
                return true;
            }
        }

        return false;
    }

    void chooseCard()
    {
        if (_itemCharSupporterInfo == null)
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 192));
            return;
        }

        // The JiSi state gets a copy of the chosen list and the required count; its choice comes
        // back as an EnterStateJiSiParam handled by enterState.
        EnterStateJiSiParam param = new EnterStateJiSiParam();
        param._filterByUpQuality = (_mode == Mode.UP_QUALITY);
        param._filterByEmbed = (_mode == Mode.XIANG_QIAN);
        param._requireJiSiCardCount = requireJiSiCardCount();
        param._itemCharSupporterInfo = _itemCharSupporterInfo;
        param._jiSiSelectedList = new List<ItemCharSupporterInfo>(_jiSiSelectedList);
        GUIMainEventHandler.Instance.updateState((GUIStateHandler)attachComponentTo<GUIJiSiStateHandler>(gameObject), param);
    }

    #region the rules of enhancement

    // cards a quality up takes: a gem's compound rule, else one more than the quality (at most 3)
    public int requireJiSiCardCount()
    {
        // Level up takes GameConfig.UP_LEVEL_JISI_CARD_NUM cards and an embed takes one gem.
        if (_mode == Mode.UP_LEVEL)
        {
            return GameConfig.UP_LEVEL_JISI_CARD_NUM;
        }
        if (_mode == Mode.XIANG_QIAN)
        {
            return 1;
        }
        if (isSlotItem(_itemCharSupporterInfo))
        {
            return Inventory.mainInstance.slotItemCompoundInfoRes.upQualityReqJiSiCardCount(_itemCharSupporterInfo.ItemData.itemInfo.itemId);
        }
        // For other cards, quality 0 gives min(0 + 2, 3) = 2, and quality 1 or higher gives 3.
        // This reads the target card, so it needs one to be set.
        return Mathf.Min(_itemCharSupporterInfo.getQuality() + 2, UP_QUALITY_JISI_CARD_MAX);
    }

    /// <summary>
    /// A gem is an inventory item whose class is SLOT_ITEM; a null info gives false.
    /// </summary>
    static bool isSlotItem(ItemCharSupporterInfo info)
    {
        return info != null && info._isItem && info.ItemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM;
    }

    // the exp a sacrificed card gives: by its rare and its level (an item's mod level, a strategist's quality)
    public static int cardExp(ItemCharSupporterInfo info)
    {
        // A card of none of the three kinds counts as level 1.
        int level = 1;
        if (info._isItem)
        {
            level = info.ItemData.modLevel + 1;
        }
        else if (info._isChar)
        {
            level = info.CharAttrib.level;
        }
        else if (info._isSupporter)
        {
            level = info.SupporterAttrib.quality + 1;
        }
        // An item of rare 2 and mod level 3 gives 20 * (2 + 1) * (3 + 1) = 240 exp; a general of
        // rare 0 and level 5 gives 20 * 1 * 5 = 100.
        return UP_LEVEL_CARD_EXP * (info.getRare() + 1) * level;
    }

    /// <summary>
    /// Sums cardExp over the chosen cards. High cuiLian adds half, rounded down by integer
    /// division, so 241 becomes 241 * 3 / 2 = 361.
    /// </summary>
    public int upLevelExpAdd()
    {
        int expAdd = 0;
        foreach (ItemCharSupporterInfo info in _jiSiSelectedList)
        {
            expAdd += cardExp(info);
        }
        return _cuiLianMode == CUI_LIAN_HIGH ? expAdd * 3 / 2 : expAdd;
    }

    /// <summary>
    /// Cash is charged only in normal cuiLian: 76 per chosen card times the target's level plus
    /// one. Level 4 with two cards costs 76 * 5 * 2 = 760; high cuiLian costs no cash.
    /// </summary>
    public int upLevelReqMoney()
    {
        return _cuiLianMode == CUI_LIAN_NORMAL ? UP_LEVEL_UNIT_PRICE * (_itemCharSupporterInfo.getLevel() + 1) * _jiSiSelectedList.Count : 0;
    }

    /// <summary>
    /// Gold coins are charged only in high cuiLian, 5 per chosen card, so 3 cards cost 15.
    /// </summary>
    public int upLevelReqGoldcoin()
    {
        return _cuiLianMode == CUI_LIAN_HIGH ? UP_LEVEL_HIGH_GOLDCOIN * _jiSiSelectedList.Count : 0;
    }

    /// <summary>
    /// Grows with the target's quality: quality 2 costs 1500 * 3 = 4500 cash in normal cuiLian, or
    /// 20 * 3 = 60 gold coins in high cuiLian (next method).
    /// </summary>
    public int upQualityReqMoney()
    {
        return _cuiLianMode == CUI_LIAN_NORMAL ? UP_QUALITY_UNIT_PRICE * (_itemCharSupporterInfo.getQuality() + 1) : 0;
    }

    public int upQualityReqGoldcoin()
    {
        return _cuiLianMode == CUI_LIAN_HIGH ? UP_QUALITY_HIGH_GOLDCOIN * (_itemCharSupporterInfo.getQuality() + 1) : 0;
    }

    // the chance of success in percent: a gem's compound rule, else less for each quality (high cuiLian always succeeds)
    public int upQualityPercentage()
    {
        // A gem takes its chance from its compound info, the gold coin figure or the cash figure
        // depending on the cuiLian mode.
        if (isSlotItem(_itemCharSupporterInfo))
        {
            SlotItemCompoundInfo compoundInfo = Inventory.mainInstance.slotItemCompoundInfoRes.getSlotItemCompoundInfo(_itemCharSupporterInfo.ItemData.itemInfo.itemId);
            return _cuiLianMode == CUI_LIAN_HIGH ? compoundInfo._goldcoinPercentage : compoundInfo._cashPercentage;
        }
        // Otherwise normal cuiLian loses 20 per quality down to a floor of 20: quality 3 gives 100
        // - 60 = 40, and quality 4 or more gives 20.
        return _cuiLianMode == CUI_LIAN_HIGH ? 100 : Mathf.Max(100 - _itemCharSupporterInfo.getQuality() * 20, 20);
    }

    /// <summary>
    /// Returns the first free slot below MaxSlot, counting an index past the end of slotItemInfos
    /// as free, or -1 when all slots are filled. With MaxSlot 3 and slotItemInfos holding one
    /// filled entry, it returns 1.
    /// </summary>
    public int xiangQianSlotIndex()
    {
        InvItemData itemData = _itemCharSupporterInfo.ItemData;
        for (int i = 0; i < itemData.MaxSlot; ++i)
        {
            if (i >= itemData.slotItemInfos.Length || itemData.slotItemInfos[i] == null)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Later slots cost more: slot 0 costs 500 and slot 1 costs 500 * 2 = 1000 cash.
    /// </summary>
    public int xiangQianReqMoney(int slotIndex)
    {
        return XIANG_QIAN_UNIT_PRICE * (slotIndex + 1);
    }

    // refused when nothing is chosen or the player lacks the cash or the gold coins
    bool checkRequest(int reqMoney, int reqGoldcoin)
    {
        // While a request is outstanding, the press is refused with no popup.
        if (_waitServerResult)
        {
            return false;
        }
        if (_itemCharSupporterInfo == null)
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 192));
            return false;
        }
        if (_jiSiSelectedList.Count == 0)
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 183));
            return false;
        }
        // The checks run in this order, so only the first failing rule shows a popup.
        if (Inventory.mainInstance.cash < reqMoney)
        {
            addPopup("error", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 184), reqMoney));
            return false;
        }
        if (Inventory.mainInstance.goldcoin < reqGoldcoin)
        {
            addPopup("error", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 185), reqGoldcoin));
            return false;
        }
        return true;
    }

    #endregion

    #region the requests

    void upLevel()
    {
        // Without a target or chosen cards, checkRequest(0, 0) only shows the matching popup. The
        // costs below are not computed here, since they read the target card.
        if (_itemCharSupporterInfo == null || _jiSiSelectedList.Count == 0)
        {
            checkRequest(0, 0);
            return;
        }

        int reqMoney = upLevelReqMoney();
        int reqGoldcoin = upLevelReqGoldcoin();
        // The exp is computed before any card is removed, because removeJiSiCards empties the list
        // it sums.
        int expAdd = upLevelExpAdd();
        if (!checkRequest(reqMoney, reqGoldcoin))
        {
            return;
        }

        if (GameConfig.OnlineMode)
        {
            GameQiangFaUpLevelCmd cmd = new GameQiangFaUpLevelCmd();
            cmd.reset();
            cmd._type = _itemCharSupporterInfo.getType();
            cmd._uniqueId = uniqueId(_itemCharSupporterInfo);
            cmd._mode = _cuiLianMode;
            // The full count is sent, while the copy loop stops at the length of the command's
            // array.
            cmd._jisiListLength = _jiSiSelectedList.Count;
            for (int i = 0; i < _jiSiSelectedList.Count && i < cmd._jisiList.Length; ++i)
            {
                cmd._jisiList[i] = uniqueId(_jiSiSelectedList[i]);
                cmd._jisiListType[i] = _jiSiSelectedList[i].getType();
            }
            cmd._reqMoney = reqMoney;
            cmd._reqGoldcoin = reqGoldcoin;
            cmd._expAdd = expAdd;
            _pendingExpAdd = expAdd;
            // Blocks further requests until upLevelServerResult clears the flag through
            // upLevelResult.
            _waitServerResult = true;
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            // Offline, the cost, the sacrifice, the exp gain and the save all happen here; then
            // the same result method as online shows the popup.
            Inventory inventory = Inventory.mainInstance;
            inventory.cash -= reqMoney;
            inventory.goldcoin -= reqGoldcoin;
            removeJiSiCards();

            int newLevel = gainExp(_itemCharSupporterInfo, expAdd);
            inventory.saveGame();
            upLevelResult(true, expAdd, newLevel);
        }
    }

    // the level after adding exp: a general's own rule, an item's mod level by InvItemInfo.modExpTable
    public static int gainExp(ItemCharSupporterInfo info, int expAdd)
    {
        // A general levels through its own gainExp; any other card is treated as an item whose mod
        // exp is raised here.
        if (info._isChar)
        {
            info.CharAttrib.gainExp(expAdd);
            return info.CharAttrib.level;
        }

        InvItemData itemData = info.ItemData;
        itemData.modExp += expAdd;
        // Carries exp over one level at a time while a next entry exists in modExpTable, so the
        // highest reachable mod level is modExpTable.Length - 1 and spare exp stays in modExp. It
        // returns the one-based level that cardExp and upLevelServerResult also use.
        while (itemData.modLevel + 1 < InvItemInfo.modExpTable.Length && itemData.modExp >= InvItemInfo.modExpTable[itemData.modLevel])
        {
            itemData.modExp -= InvItemInfo.modExpTable[itemData.modLevel];
            itemData.modLevel++;
        }
        return itemData.modLevel + 1;
    }

    void upQuality()
    {
        // The same early exit as in upLevel.
        if (_itemCharSupporterInfo == null || _jiSiSelectedList.Count == 0)
        {
            checkRequest(0, 0);
            return;
        }

        int reqMoney = upQualityReqMoney();
        int reqGoldcoin = upQualityReqGoldcoin();
        int percentage = upQualityPercentage();
        if (!checkRequest(reqMoney, reqGoldcoin))
        {
            return;
        }
        // The count rule is checked after the costs, so a player short of cash sees the cost popup
        // first.
        if (_jiSiSelectedList.Count < requireJiSiCardCount())
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 183));
            return;
        }

        bool slotItem = isSlotItem(_itemCharSupporterInfo);
        // The compounded gem's id is read before the stack is reduced.
        int resInfoId = slotItem ? Inventory.mainInstance.slotItemCompoundInfoRes.getSlotItemCompoundInfo(_itemCharSupporterInfo.ItemData.itemInfo.itemId)._compoundItemId : 0;

        if (GameConfig.OnlineMode)
        {
            GameQiangFaUpQualityCmd cmd = new GameQiangFaUpQualityCmd();
            cmd.reset();
            cmd._type = _itemCharSupporterInfo.getType();
            cmd._uniqueId = uniqueId(_itemCharSupporterInfo);
            cmd._mode = _cuiLianMode;
            cmd._jisiListLength = _jiSiSelectedList.Count;
            for (int i = 0; i < _jiSiSelectedList.Count && i < cmd._jisiList.Length; ++i)
            {
                cmd._jisiList[i] = uniqueId(_jiSiSelectedList[i]);
            }
            cmd._reqMoney = reqMoney;
            cmd._reqGoldcoin = reqGoldcoin;
            cmd._percentage = percentage;
            // The quality asked for is one above the current one.
            cmd._quality = _itemCharSupporterInfo.getQuality() + 1;
            cmd._resInfoId = resInfoId;
            _waitServerResult = true;
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            Inventory inventory = Inventory.mainInstance;
            inventory.cash -= reqMoney;
            inventory.goldcoin -= reqGoldcoin;

            // Random.Range with ints returns 0 to 99, so a percentage of 100 always succeeds and
            // 40 succeeds on 40 of the 100 values.
            bool success = Random.Range(0, 100) < percentage;
            InvItemData newItemData = null;
            if (slotItem)
            {
                // the gems of the stack are compounded into one gem of the next kind
                InvItemData stack = _itemCharSupporterInfo.ItemData;
                // The chosen count is taken from the stack whether or not the compound succeeds.
                inventory.removeInvItemQtyAtSlot(stack, _jiSiSelectedList.Count, false);
                if (success)
                {
                    InvItemInfo compoundInfo = inventory.invItemInfoRes.getItemInfo(resInfoId);
                    inventory.addInvItemQty(compoundInfo, 1, 0, true);
                    // Keeps the last matching item data found, which is passed on as the new gem.
                    foreach (InvItemData each in inventory.findItemData(compoundInfo))
                    {
                        newItemData = each;
                    }
                }
            }
            else
            {
                removeJiSiCards();
                if (success)
                {
                    setQuality(_itemCharSupporterInfo, _itemCharSupporterInfo.getQuality() + 1);
                }
                // A card that is not a gem keeps its own item data, so upQualityResult leaves it
                // as the target.
                newItemData = _itemCharSupporterInfo._isItem ? _itemCharSupporterInfo.ItemData : null;
            }
            inventory.saveGame();
            // getQuality is read after setQuality, so it gives the new quality on success and the
            // old one on failure.
            upQualityResult(true, newItemData, success ? 1 : 0, _itemCharSupporterInfo.getQuality());
        }
    }

    /// <summary>
    /// Writes the quality to whichever of the three kinds the card is.
    /// </summary>
    static void setQuality(ItemCharSupporterInfo info, int quality)
    {
        if (info._isItem)
        {
            info.ItemData.quality = quality;
        }
        else if (info._isChar)
        {
            info.CharAttrib.quality = quality;
        }
        else if (info._isSupporter)
        {
            info.SupporterAttrib.quality = quality;
        }
    }

    void xiangQian()
    {
        // The same early exit as in upLevel.
        if (_itemCharSupporterInfo == null || _jiSiSelectedList.Count == 0)
        {
            checkRequest(0, 0);
            return;
        }

        // A full item is refused before any cost check.
        int slotIndex = xiangQianSlotIndex();
        if (slotIndex < 0)
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 190));
            return;
        }
        int reqMoney = xiangQianReqMoney(slotIndex);
        if (!checkRequest(reqMoney, 0))
        {
            return;
        }

        // The first chosen card is the gem.
        InvItemData gem = _jiSiSelectedList[0].ItemData;
        if (GameConfig.OnlineMode)
        {
            GameXiangQianCmd cmd = new GameXiangQianCmd();
            // Embedding always uses normal mode and costs cash only.
            cmd._mode = CUI_LIAN_NORMAL;
            cmd._slotIndex = slotIndex;
            cmd._reqMoney = reqMoney;
            cmd._reqGoldcoin = 0;
            cmd._itemUID = _itemCharSupporterInfo.ItemData.itemUniqueId;
            cmd._embedItemUID = gem.itemUniqueId;
            _pendingSlotIndex = slotIndex;
            _waitServerResult = true;
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
        else
        {
            Inventory.mainInstance.cash -= reqMoney;
            embed(_itemCharSupporterInfo.ItemData, slotIndex, gem);
            Inventory.mainInstance.saveGame();
            showXiangQianResult(true);
        }
    }

    // the gem takes the slot and leaves the bag
    static void embed(InvItemData itemData, int slotIndex, InvItemData gem)
    {
        // The array can be shorter than MaxSlot, as xiangQianSlotIndex allows, so it is grown
        // first to keep slotIndex in range.
        if (itemData.slotItemInfos.Length < itemData.MaxSlot)
        {
            System.Array.Resize(ref itemData.slotItemInfos, itemData.MaxSlot);
        }
        itemData.slotItemInfos[slotIndex] = gem.itemInfo;

        // A stackable gem loses one from its stack; a single gem leaves its inventory slot.
        if (gem.isQtyItem)
        {
            Inventory.mainInstance.removeInvItemQtyAtSlot(gem, 1, false);
        }
        else
        {
            Inventory.mainInstance.removeInvItemSlot(gem);
        }
    }

    /// <summary>
    /// Removes each chosen card from Inventory by its kind, then empties the list.
    /// </summary>
    void removeJiSiCards()
    {
        Inventory inventory = Inventory.mainInstance;
        foreach (ItemCharSupporterInfo info in _jiSiSelectedList)
        {
            if (info._isItem)
            {
                inventory.removeInvItemSlot(info.ItemData);
            }
            else if (info._isChar)
            {
                inventory.removeCharAttrib(info.CharAttrib);
            }
            else if (info._isSupporter)
            {
                inventory.removeSupporterAttrib(info.SupporterAttrib);
            }
        }
        _jiSiSelectedList.Clear();
    }

    /// <summary>
    /// A card that is neither an item nor a general is read as a supporter.
    /// </summary>
    static string uniqueId(ItemCharSupporterInfo info)
    {
        if (info._isItem)
        {
            return info.ItemData.itemUniqueId;
        }
        if (info._isChar)
        {
            return info.CharAttrib.charUniqueId;
        }
        return info.SupporterAttrib.charUniqueId;
    }

    #endregion

    #region the results

    // the server's answer: the card's new level and exp (a cost already applied by GameConnectionEvent); the sacrificed cards are gone
    void upLevelServerResult(bool result, int exp, int level)
    {
        // Events that arrive with no request pending, or after enterState cleared the flag, are
        // ignored.
        if (!_waitServerResult)
        {
            return;
        }

        if (result)
        {
            removeJiSiCards();
            // An item's mod level is stored zero-based, so a level of 5 from the server becomes
            // modLevel 4.
            if (_itemCharSupporterInfo._isChar)
            {
                _itemCharSupporterInfo.CharAttrib.level = level;
                _itemCharSupporterInfo.CharAttrib.exp = exp;
            }
            else if (_itemCharSupporterInfo._isItem)
            {
                _itemCharSupporterInfo.ItemData.modLevel = level - 1;
                _itemCharSupporterInfo.ItemData.modExp = exp;
            }
        }
        // The popup shows the gain kept in _pendingExpAdd, not the server's exp.
        upLevelResult(result, _pendingExpAdd, level);
    }

    /// <summary>
    /// Shared by the offline path and upLevelServerResult; it clears the wait flag on success and
    /// on failure.
    /// </summary>
    void upLevelResult(bool result, int expAdded, int newLevel)
    {
        _waitServerResult = false;
        if (result)
        {
            _jiSiSelectedList.Clear();
            addPopup("upLevel", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 186), expAdded, newLevel));
        }
        else
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 191));
        }
    }

    // the server's answer: a compounded gem comes as a new item (added by GameConnectionEvent); the sacrificed cards are gone
    void upQualityServerResult(bool result, InvItemData newItemData, int upQualityResult, int newQuality)
    {
        if (!_waitServerResult)
        {
            return;
        }

        if (result)
        {
            if (isSlotItem(_itemCharSupporterInfo))
            {
                // The gem stack loses the sacrificed count; the target is updated in
                // upQualityResult.
                Inventory.mainInstance.removeInvItemQtyAtSlot(_itemCharSupporterInfo.ItemData, _jiSiSelectedList.Count, true);
            }
            else
            {
                removeJiSiCards();
                if (upQualityResult > 0)
                {
                    setQuality(_itemCharSupporterInfo, newQuality);
                }
            }
        }
        // this. is needed because the parameter named upQualityResult hides the method.
        this.upQualityResult(result, newItemData, upQualityResult, newQuality);
    }

    void upQualityResult(bool result, InvItemData newItemData, int upQualityResult, int newQuality)
    {
        _waitServerResult = false;
        if (!result)
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 191));
            return;
        }

        _jiSiSelectedList.Clear();
        // Different item data means a gem compound made a new item, which becomes the target.
        if (newItemData != null && newItemData != _itemCharSupporterInfo.ItemData)
        {
            // a compounded gem is a new card
            ItemCharSupporterInfo info = new ItemCharSupporterInfo();
            info.ItemData = newItemData;
            _itemCharSupporterInfo = info;
        }
        else if (isSlotItem(_itemCharSupporterInfo) && !Inventory.mainInstance.invItemDataArray.Contains(_itemCharSupporterInfo.ItemData))
        {
            // The gem stack is no longer in the inventory, so no target is kept.
            _itemCharSupporterInfo = null;
        }

        if (upQualityResult > 0)
        {
            // newQuality is zero-based here, so the popup shows it plus one.
            addPopup("upQuality", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 187), newQuality + 1));
        }
        else
        {
            addPopup("upQuality", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 188));
        }
    }

    // the server's answer: the gem takes the slot and leaves the bag here, as offline (GameConnectionEvent applies the cash)
    void xiangQianServerResult(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int mode, int xiangQianResult)
    {
        if (!_waitServerResult)
        {
            return;
        }

        if (result)
        {
            // Fills the slot saved when the command was sent, using the first chosen card as the
            // gem, the same steps the offline path takes.
            embed(_itemCharSupporterInfo.ItemData, _pendingSlotIndex, _jiSiSelectedList[0].ItemData);
        }
        showXiangQianResult(result);
    }

    void showXiangQianResult(bool result)
    {
        _waitServerResult = false;
        if (result)
        {
            _jiSiSelectedList.Clear();
            addPopup("xiangQian", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 189));
        }
        else
        {
            addPopup("error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 191));
        }
    }

    /// <summary>
    /// Every popup has a single OK button and this handler as its owner; onPopupButtonPressed only
    /// accepts the press.
    /// </summary>
    void addPopup(string popupId, string tips)
    {
        PopupInfo popupInfo = PopupInfo.Create(this, popupId, tips, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
        GUIPopupStateHandler.Instance.addPopup(popupInfo);
    }

    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        return true;
    }

    #endregion

    /// <summary>
    /// Draws only the card and labels of the three mode panels; other groups return false and are
    /// drawn elsewhere.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;
        Rect rect = component._rect;

        if (groupName != "qiangFaShengJi" && groupName != "qiangFaShengXin" && groupName != "qiangFaXiangQian")
        {
            return false;
        }

        if (compName == "card")
        {
            if (_itemCharSupporterInfo != null)
            {
                if (_itemCharSupporterInfo._isItem)
                {
                    _charIconHandler.drawItemCard(rect, _itemCharSupporterInfo.ItemData, true);
                }
                else if (_itemCharSupporterInfo._isChar)
                {
                    _charIconHandler.drawCharCard(rect, _itemCharSupporterInfo.CharAttrib, true, true);
                }
                else if (_itemCharSupporterInfo._isSupporter)
                {
                    _charIconHandler.drawSupporterCharCard(rect, _itemCharSupporterInfo.SupporterAttrib, true);
                }
            }
            return true;
        }
        if (compName == "jisiCount")
        {
            // With no target, the required count shows as 0.
            int require = _itemCharSupporterInfo != null ? requireJiSiCardCount() : 0;
            GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 97), _jiSiSelectedList.Count, require), GUIMain._middleLeftLabel);
            return true;
        }
        if (_itemCharSupporterInfo == null)
        {
            // Without a target, these three labels are claimed as drawn but left blank, so no rule
            // reads the missing card.
            return compName == "cost" || compName == "expAdd" || compName == "percentage";
        }
        if (compName == "cost")
        {
            int reqMoney = 0, reqGoldcoin = 0;
            if (_mode == Mode.UP_LEVEL)
            {
                reqMoney = upLevelReqMoney();
                reqGoldcoin = upLevelReqGoldcoin();
            }
            else if (_mode == Mode.UP_QUALITY)
            {
                reqMoney = upQualityReqMoney();
                reqGoldcoin = upQualityReqGoldcoin();
            }
            else
            {
                // A full item (slot -1) shows the price of slot 0, which is 500.
                reqMoney = xiangQianReqMoney(Mathf.Max(xiangQianSlotIndex(), 0));
            }
            // Only one currency is shown: gold coins when any are required, else cash.
            string str = reqGoldcoin > 0 ? string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 94), reqGoldcoin) : string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 93), reqMoney);
            GUI.Label(rect, str, GUIMain._middleLeftLabel);
            return true;
        }
        if (compName == "expAdd")
        {
            GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 95), upLevelExpAdd()), GUIMain._middleLeftLabel);
            return true;
        }
        if (compName == "percentage")
        {
            GUI.Label(rect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 96), upQualityPercentage()), GUIMain._middleLeftLabel);
            return true;
        }

        return false;
    }
}
