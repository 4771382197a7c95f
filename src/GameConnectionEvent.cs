/*
 * Relays the static GameConnection callbacks to the screens. One persistent instance subscribes to
 * them in Awake and unsubscribes in OnDestroy. Each handler writes a successful answer into
 * Inventory.mainInstance first and then raises its own matching event, so listeners read an
 * Inventory that is already updated. Login data that arrives before any Inventory exists is parked
 * in _pendingPlayerData and loaded by the first Update that finds one. Shared helpers rebuild
 * items, characters, supporters, stage progress and resource totals from the server's keyed
 * GameConnectionData dictionaries, and raiseInvChanged then tells the screens.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The screens' side of GameConnection: runs their commands, puts what the server answers into the Inventory
/// and tells the screens through its events.
/// </summary>
public class GameConnectionEvent : GameConnectionEventBase
{
    /// <summary>
    /// Several delegates swap a GameConnection dictionary for the one typed record picked out of
    /// it, such as the buy or day-login gift data, so listeners need no key lookups.
    /// </summary>
    public delegate void OnResultStateDelegate(GameConnection.ResultState state);
    public delegate void OnCheckGameStatusDelegate(bool result, string statusCode);
    public delegate void OnGameLoginDelegate(bool result, string statusCode);
    public delegate void OnBuyItemmallDelegate(bool result, string statusCode, GameBuyItemmallData buyItemmallData);
    public delegate void OnResultDelegate(bool result);
    public delegate void OnEquipCharDelegate(bool result, string charUID1, string charUID2, string charUID3);
    public delegate void OnEquipSupporterDelegate(bool result, string supporterUID);
    public delegate void OnResetQuickPlayDelegate(bool result, string statusCode);
    public delegate void OnStartStageQuickPlayDelegate(bool result, int stageInfoId);
    public delegate void OnStartStageDelegate(bool result, int stageInfoId, long stageRecordId);
    public delegate void OnEndStageDelegate(bool result, long stageRecordId, int stageInfoId, GameEndStageRewardData endStageReward);
    public delegate void OnUseBattleItemDelegate(bool result, string itemUniqueId, int itemId);
    public delegate void OnQiangFaUpLevelDelegate(bool result, int expAdded, int newLevel);
    public delegate void OnQiangFaUpQualityDelegate(bool result, InvItemData newItemData, int upQualityResult, int newQuality);
    public delegate void OnStartVersusPVPDelegate(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList);
    public delegate void OnEndVersusPVPBoxDelegate(bool result, int statusCode, int versusBoxId, GameEndStageRewardData reward);
    public delegate void OnProcessMessageFlagDelegate(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList);
    public delegate void OnDayLoginGiftDelegate(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData);
    public delegate void OnInvChangedDelegate();
    public delegate void OnAchievementQuestRewardDelegate(bool result, string statusCode, int achievementId, GameAchievementQuestRewardData achievementQuestRewardData);

    /// <summary>
    /// Each event is raised after the Inventory update of its handler. endStage and endStagePaidBox
    /// share one signature, as do the three day-login gift events and the two versus box events.
    /// </summary>
    public event OnResultStateDelegate resultStateEvent;
    public event OnCheckGameStatusDelegate checkGameStatusEvent;
    public event OnGameLoginDelegate gameLoginEvent;
    public event OnBuyItemmallDelegate buyItemmallEvent;
    public event OnResultDelegate charEquipItemEvent;
    public event OnResultDelegate supporterEquipItemEvent;
    public event OnEquipCharDelegate equipCharEvent;
    public event OnEquipSupporterDelegate equipSupporterEvent;
    public event OnResultDelegate setBattleItemEvent;
    public event OnResultDelegate upRankEvent;
    public event OnResultDelegate takeSalaryEvent;
    public event OnResetQuickPlayDelegate resetQuickPlayEvent;
    public event OnStartStageQuickPlayDelegate startStageQuickPlayEvent;
    public event OnStartStageDelegate startStageEvent;
    public event OnEndStageDelegate endStageEvent;
    public event OnEndStageDelegate endStagePaidBoxEvent;
    public event OnUseBattleItemDelegate useBattleItemEvent;
    public event OnQiangFaUpLevelDelegate qiangFaUpLevelEvent;
    public event OnQiangFaUpQualityDelegate qiangFaUpQualityEvent;
    public event OnStartVersusPVPDelegate startVersusPVPEvent;
    public event OnEndVersusPVPBoxDelegate endVersusPVPRewardBoxEvent;
    public event OnEndVersusPVPBoxDelegate endVersusPVPPaidBoxEvent;
    public event OnProcessMessageFlagDelegate processMessageFlagEvent;
    public event OnDayLoginGiftDelegate getDayLoginGiftEvent;
    public event OnDayLoginGiftDelegate getPayDayLoginGiftEvent;
    public event OnDayLoginGiftDelegate validatePayDayLoginGiftEvent;
    public event OnInvChangedDelegate invItemDataChangedEvent;
    public event OnInvChangedDelegate invCharAttribChangedEvent;
    public event OnInvChangedDelegate invSupporterAttribChangedEvent;
    public event OnAchievementQuestRewardDelegate getAchievementQuestRewardEvent;

    /// <summary>
    /// Set by the first Awake and cleared only when that same object is destroyed.
    /// </summary>
    private static GameConnectionEvent _instance;

    // the game login's data, kept until there is an Inventory to take it
    private Dictionary<string, GameConnectionData> _pendingPlayerData;

    public static GameConnectionEvent Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The first instance survives scene loads and subscribes once. Any later copy is destroyed and
    /// returns before subscribing, so a duplicate never adds a second set of handlers to
    /// GameConnection's events.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        DontDestroyOnLoad(gameObject);
        setGameConnectionHandler(true);
    }

    void OnDestroy()
    {
        // Only the instance that subscribed unsubscribes, because GameConnection's events are
        // static and keep their handlers until they are removed.
        if (_instance == this)
        {
            setGameConnectionHandler(false);
            _instance = null;
        }
    }

    protected override void Update()
    {
        // The field is copied and cleared before loading, so a throw inside loadPlayerData is not
        // retried every frame. base.Update runs after this check on every frame.
        if (_pendingPlayerData != null && Inventory.mainInstance != null)
        {
            Dictionary<string, GameConnectionData> playerData = _pendingPlayerData;
            _pendingPlayerData = null;
            loadPlayerData(Inventory.mainInstance, playerData);
        }

        base.Update();
    }

    /// <summary>
    /// The player must log in again: the token is dropped and no command waits any more.
    /// </summary>
    public void relogin()
    {
        // The pending login data goes as well, so an Inventory created later does not receive the
        // old player's data. saveAccount then stores the cleared token and the zero expiry.
        clearCmd();
        _pendingPlayerData = null;
        LoginAccount.Token = null;
        LoginAccount.TokenExpireTime = 0;
        LoginAccount.saveAccount();
    }

    /// <summary>
    /// Both branches must list the same handlers; a handler that is added but never removed stays
    /// on the static event after this object is gone. The tutor flag subscription raises no event
    /// of its own, and the XiangQian and drop subscriptions raise only the inventory-changed
    /// events.
    /// </summary>
    private void setGameConnectionHandler(bool flag)
    {
        if (flag)
        {
            GameConnection.resultStateEvent += onResultState;
            GameConnection.checkGameStatusEvent += onCheckGameStatus;
            GameConnection.gameLoginEvent += onGameLogin;
            GameConnection.buyItemmallEvent += onBuyItemmall;
            GameConnection.charEquipItemEvent += onCharEquipItem;
            GameConnection.supporterEquipItemEvent += onSupporterEquipItem;
            GameConnection.equipCharEvent += onEquipChar;
            GameConnection.equipSupporterEvent += onEquipSupporter;
            GameConnection.setBattleItemEvent += onSetBattleItem;
            GameConnection.upRankEvent += onUpRank;
            GameConnection.takeSalaryEvent += onTakeSalary;
            GameConnection.resetQuickPlayEvent += onResetQuickPlay;
            GameConnection.startStageQuickPlayEvent += onStartStageQuickPlay;
            GameConnection.startStageEvent += onStartStage;
            GameConnection.endStageEvent += onEndStage;
            GameConnection.endStagePaidBoxEvent += onEndStagePaidBox;
            GameConnection.useBattleItemEvent += onUseBattleItem;
            GameConnection.qiangFaUpLevelEvent += onQiangFaUpLevel;
            GameConnection.qiangFaUpQualityEvent += onQiangFaUpQuality;
            GameConnection.qiangFaXiangQianEvent += onQiangFaXiangQian;
            GameConnection.startVersusPVPEvent += onStartVersusPVP;
            GameConnection.endVersusPVPRewardBoxEvent += onEndVersusPVPRewardBox;
            GameConnection.endVersusPVPPaidBoxEvent += onEndVersusPVPPaidBox;
            GameConnection.processMessageFlagEvent += onProcessMessageFlag;
            GameConnection.getDayLoginGiftEvent += onGetDayLoginGift;
            GameConnection.getPayDayLoginGiftEvent += onGetPayDayLoginGift;
            GameConnection.validateOrder360PayDayLoginGiftEvent += onValidateOrder360PayDayLoginGift;
            GameConnection.dropItemEvent += onDropItem;
            GameConnection.dropCharEvent += onDropChar;
            GameConnection.dropSupporterEvent += onDropSupporter;
            GameConnection.setTutorFlagEvent += onSetTutorFlag;
            GameConnection.getAchievementQuestRewardEvent += onGetAchievementQuestReward;
        }
        else
        {
            GameConnection.resultStateEvent -= onResultState;
            GameConnection.checkGameStatusEvent -= onCheckGameStatus;
            GameConnection.gameLoginEvent -= onGameLogin;
            GameConnection.buyItemmallEvent -= onBuyItemmall;
            GameConnection.charEquipItemEvent -= onCharEquipItem;
            GameConnection.supporterEquipItemEvent -= onSupporterEquipItem;
            GameConnection.equipCharEvent -= onEquipChar;
            GameConnection.equipSupporterEvent -= onEquipSupporter;
            GameConnection.setBattleItemEvent -= onSetBattleItem;
            GameConnection.upRankEvent -= onUpRank;
            GameConnection.takeSalaryEvent -= onTakeSalary;
            GameConnection.resetQuickPlayEvent -= onResetQuickPlay;
            GameConnection.startStageQuickPlayEvent -= onStartStageQuickPlay;
            GameConnection.startStageEvent -= onStartStage;
            GameConnection.endStageEvent -= onEndStage;
            GameConnection.endStagePaidBoxEvent -= onEndStagePaidBox;
            GameConnection.useBattleItemEvent -= onUseBattleItem;
            GameConnection.qiangFaUpLevelEvent -= onQiangFaUpLevel;
            GameConnection.qiangFaUpQualityEvent -= onQiangFaUpQuality;
            GameConnection.qiangFaXiangQianEvent -= onQiangFaXiangQian;
            GameConnection.startVersusPVPEvent -= onStartVersusPVP;
            GameConnection.endVersusPVPRewardBoxEvent -= onEndVersusPVPRewardBox;
            GameConnection.endVersusPVPPaidBoxEvent -= onEndVersusPVPPaidBox;
            GameConnection.processMessageFlagEvent -= onProcessMessageFlag;
            GameConnection.getDayLoginGiftEvent -= onGetDayLoginGift;
            GameConnection.getPayDayLoginGiftEvent -= onGetPayDayLoginGift;
            GameConnection.validateOrder360PayDayLoginGiftEvent -= onValidateOrder360PayDayLoginGift;
            GameConnection.dropItemEvent -= onDropItem;
            GameConnection.dropCharEvent -= onDropChar;
            GameConnection.dropSupporterEvent -= onDropSupporter;
            GameConnection.setTutorFlagEvent -= onSetTutorFlag;
            GameConnection.getAchievementQuestRewardEvent -= onGetAchievementQuestReward;
        }
    }

    #region connection state

    private void onResultState(GameConnection.ResultState state)
    {
        // A login-required state drops the waiting commands before listeners hear of it, so a
        // screen reacting to it starts with nothing queued.
        if (state == GameConnection.ResultState.STATE_LOGIN_REQUIRE)
        {
            clearCmd();
        }

        if (resultStateEvent != null)
        {
            resultStateEvent(state);
        }
    }

    private void onCheckGameStatus(bool result, string statusCode)
    {
        // Any failed check clears the waiting commands before the event. statusCode is passed on
        // unchanged for the screens to interpret.
        if (!result)
        {
            clearCmd();
        }

        if (checkGameStatusEvent != null)
        {
            checkGameStatusEvent(result, statusCode);
        }
    }

    private void onGameLogin(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData)
    {
        // On success the data goes straight into the Inventory if one exists; otherwise Update
        // loads it later.
        if (result)
        {
            if (Inventory.mainInstance != null)
            {
                loadPlayerData(Inventory.mainInstance, playerData);
            }
            else
            {
                _pendingPlayerData = playerData;
            }
        }
        else if (!string.IsNullOrEmpty(statusCode))
        {
            // maintenance, new version or an invalid session: the same answers as checkGameStatus
            onCheckGameStatus(false, statusCode);
        }

        if (gameLoginEvent != null)
        {
            gameLoginEvent(result, statusCode);
        }
    }

    #endregion

    #region inventory

    private void loadPlayerData(Inventory inv, Dictionary<string, GameConnectionData> playerData)
    {
        // Replaces the player's whole state, with scalar fields from playerInfo and then the
        // collections cleared and refilled. The indexer throws on a missing key, so playerInfo,
        // playerItem, playerChar, playerCharSupport and playerStageProgress must be present, and
        // systemMessage too when the pool exists. bingfu is optional, but when it is present
        // bingfuLog must be present as well.
        GameLoginPlayerInfoData info = playerData["playerInfo"] as GameLoginPlayerInfoData;

        inv.playerUniqueId = info._id;
        inv.playerName = info._nickname;
        inv.kingdomNameId = info._kingdomNameId;
        inv.fame = info._fame;
        inv.rank = info._rank;
        inv.kingLevel = info._kingLevel;
        inv.exp = info._exp;
        inv.cash = info._cash;
        inv.goldcoin = info._goldCoin;
        inv.battleEnergy = info._battleEnergy;
        inv.versusEnergy = info._versusEnergy;
        inv.salaryTaken = info._salaryTaken;
        // Time values go through the Inventory's sync methods instead of plain assignment, so
        // Inventory does the conversion.
        inv.syncSalaryAvailableTime(info._takeSalaryAvailableTime);
        inv.syncLastGenBattleEnergyTime(info._lastGenBattleEnergyTime);
        inv.syncLastGenVersusEnergyTime(info._lastGenVersusEnergyTime);
        inv.TutorBitFlag = info._tutorBitFlag;
        inv.charGetCount = info._charGetCount;
        inv.maxCharLevel = info._maxCharLevel;
        inv.battleWinCount = info._battleWinCount;
        inv.totalKoCount = info._totalKoCount;
        inv.maxChainCount = info._maxChainCount;
        inv.maxDamage = info._maxDamage;
        inv.invBagSize = info._invSize;
        inv.totalZhanLi = info._totalZhanLi;
        inv.serverMsgFlag = info._msgFlag;
        inv.totalVersusCount = info._totalVersusCount;
        inv.totalVersusWinCount = info._totalVersusWinCount;
        inv.totalVersusWinCash = info._totalVersusWinCash;
        inv.totalVersusWinFame = info._totalVersusWinFame;
        inv.totalVersusByCount = info._totalVersusByCount;
        inv.totalVersusByWinCount = info._totalVersusByWinCount;
        inv.totalVersusByLoseCash = info._totalVersusByLoseCash;
        inv.totalVersusByLoseFame = info._totalVersusByLoseFame;
        inv.canGotDayLoginGiftFlag = info._canGotDayLoginGiftFlag;
        inv.dayLoginStartDate = info._dayLoginStartDate;
        inv.gotDayLoginGiftCount = info._gotDayLoginGiftCount;
        inv.canGotPayDayLoginGiftFlag = info._canGotPayDayLoginGiftFlag;
        inv.gotPayDayLoginGiftCount = info._gotPayDayLoginGiftCount;
        inv.totalAchievementPoint = info._totalAchievementPoint;
        inv.allyPoint = info._allyPoint;
        inv.lastBackingAllyCount = info._lastBackingAllyCount;
        inv.lastBackingNonAllyCount = info._lastBackingNonAllyCount;
        inv.lastBackingAllyPoint = info._lastBackingAllyPoint;

        // the server's state replaces whatever the Inventory held
        inv.invItemDataArray.Clear();
        inv.charAttribArray.Clear();
        inv.supporterAttribArray.Clear();
        inv.stageProgressArray.Clear();
        // Items are added before characters and supporters because their equipment slots are
        // resolved with getItemData against the list just refilled; with the order reversed, every
        // equipment slot would come out null.
        addPlayerItems(inv, playerData["playerItem"] as GameLoginPlayerItemData);
        addPlayerChars(inv, playerData["playerChar"] as GameLoginPlayerCharData);
        addPlayerSupporters(inv, playerData["playerCharSupport"] as GameLoginPlayerCharSupportData);
        updateStageProgress(inv, playerData["playerStageProgress"] as GameLoginPlayerStageProgressData);

        // Empty battle slots are dropped, so three slots with one empty give a list of two ids.
        // Battle item ids keep all three values as sent.
        inv.battleCharUniqueIds = new List<string> { uid(info._battleCharUID1), uid(info._battleCharUID2), uid(info._battleCharUID3) }.FindAll(id => id != null);
        inv.battleSupporterUniqueId = uid(info._battleSupportCharUID1);
        inv.battleItemIds = new List<int> { info._battleItemID1, info._battleItemID2, info._battleItemID3 };
        // Versus slots keep null entries, so this list always has three positions.
        inv.versusCharUniqueIds = new List<string> { uid(info._versusCharUID1), uid(info._versusCharUID2), uid(info._versusCharUID3) };
        inv.versusSupporterUniqueId = uid(info._versusSupportCharUID1);

        if (playerData.ContainsKey("bingfu"))
        {
            // The two bingfu lists are taken as the server's own lists and replace the previous
            // ones.
            inv.gameBingFuArray = (playerData["bingfu"] as GameBingFuListData)._dataList;
            inv.playerBingFuArray = (playerData["bingfuLog"] as PlayerBingFuListData)._dataList;
        }

        if (GameConnectionDataPool.Instance != null)
        {
            // The system message is stored in the shared pool only when the pool exists; otherwise
            // the systemMessage key is never read.
            GameConnectionDataPool.Instance._systemMessageData = playerData["systemMessage"] as GameSystemMessageData;
        }

        // Raised once after everything is loaded, so listeners never see a half-filled inventory.
        raiseInvChanged();
    }

    // "0" is the server's empty slot
    private static string uid(string uniqueId)
    {
        // Null, empty and "0" all become null, so callers test one value; for example "0" gives
        // null and "12" gives "12".
        return (string.IsNullOrEmpty(uniqueId) || uniqueId == "0") ? null : uniqueId;
    }

    private void applyQuantityResource(GameConnectionData quantityResourceData)
    {
        // The values overwrite the Inventory's totals instead of adding to them, so applying the
        // same answer twice gives the same result.
        GameQuantityResourceData resource = quantityResourceData as GameQuantityResourceData;
        Inventory inv = Inventory.mainInstance;
        // Does nothing for missing data, data of another type, or no Inventory, so handlers can
        // pass whatever a key lookup returned. It raises no event; callers that need the screens
        // refreshed call raiseInvChanged or addNewItemCharSupporter.
        if (resource == null || resource._data == null || inv == null)
        {
            return;
        }

        GameQuantityResourceData.Data data = resource._data;
        inv.kingLevel = data._kingLevel;
        inv.exp = data._exp;
        inv.cash = data._cash;
        inv.goldcoin = data._goldcoin;
        inv.fame = data._fame;
        inv.battleEnergy = data._battleEnergy;
        inv.versusEnergy = data._versusEnergy;
        inv.syncLastGenBattleEnergyTime(data._lastGenBattleEnergyTime);
        inv.syncLastGenVersusEnergyTime(data._lastGenVersusEnergyTime);
        inv.totalZhanLi = data._totalZhanLi;
        inv.serverMsgFlag = data._msgFlag;
        inv.invBagSize = data._invSize;
        inv.allyPoint = data._allyPoint;
    }

    private void addPlayerItems(Inventory inv, GameLoginPlayerItemData itemData)
    {
        // Merges rows by unique id. An id already in the bag has its fields overwritten, and a new
        // id is created and appended.
        if (itemData == null || itemData._dataList == null)
        {
            return;
        }

        foreach (GameLoginPlayerItemData.Data data in itemData._dataList)
        {
            InvItemInfo itemInfo = inv.invItemInfoRes.getItemInfo(data._itemInfoId);
            // Rows whose item info id is unknown are logged and skipped, so they never reach the
            // bag.
            if (itemInfo == null)
            {
                Debug.Log("unknown item " + data._itemInfoId);
                continue;
            }

            InvItemData item = inv.getItemData(data._id);
            if (item == null)
            {
                item = InvItemData.createItemData(itemInfo, data._itemQty, data._quality);
                item.itemUniqueId = data._id;
                inv.invItemDataArray.Add(item);
            }
            // These assignments run for new and existing items alike, so both paths end with the
            // same values.
            item.qty = data._itemQty;
            item.quality = data._quality;
            item.modExp = data._modExp;
            item.modLevel = data._modLevel;
            // The slot array length follows _slotCount, but only three embedded ids exist. A slot
            // count of 5 gives five slots with the last two null, and an embedded id of 0 or below
            // also leaves its slot empty.
            item.slotItemInfos = new InvItemInfo[data._slotCount];
            int[] embedItemIds = { data._embedItemId1, data._embedItemId2, data._embedItemId3 };
            for (int i = 0; i < data._slotCount && i < embedItemIds.Length; i++)
            {
                item.slotItemInfos[i] = embedItemIds[i] > 0 ? inv.invItemInfoRes.getItemInfo(embedItemIds[i]) : null;
            }
        }
    }

    private void addPlayerChars(Inventory inv, GameLoginPlayerCharData charData)
    {
        // Merges characters by unique id in the same way as addPlayerItems; rows with an unknown
        // character info id are logged and skipped.
        if (charData == null || charData._dataList == null)
        {
            return;
        }

        foreach (GameLoginPlayerCharData.Data data in charData._dataList)
        {
            CharInfo charInfo = inv.charInfoRes.getCharInfo(data._charInfoId);
            if (charInfo == null)
            {
                Debug.Log("unknown char " + data._charInfoId);
                continue;
            }

            CharAttrib charAttrib = inv.getCharAttrib(data._id);
            if (charAttrib == null)
            {
                charAttrib = new CharAttrib();
                charAttrib.charUniqueId = data._id;
                inv.charAttribArray.Add(charAttrib);
            }
            charAttrib.charInfo = charInfo;
            charAttrib.kingdomNameId = data._kingdomNameId;
            charAttrib.quality = data._quality;
            charAttrib.level = data._level;
            charAttrib.exp = data._exp;
            charAttrib.addCharPrimaryAttrib = data._charPrimaryAttrib;
            charAttrib.addUnitAttrib = data._unitAttrib;
            // Each character gets a fresh five-slot array, so _equipItemUIDs must hold at least
            // five entries. An id above 0 is looked up as a string in the bag, so the items must
            // already be loaded; an id that is not in the bag gives null.
            charAttrib.equipment = new InvItemData[5];
            for (int i = 0; i < 5; i++)
            {
                charAttrib.equipment[i] = data._equipItemUIDs[i] > 0 ? inv.getItemData(data._equipItemUIDs[i].ToString()) : null;
            }
        }
    }

    private void addPlayerSupporters(Inventory inv, GameLoginPlayerCharSupportData supporterData)
    {
        // Works like addPlayerChars but with two equipment slots; supporter infos are looked up in
        // supporterInfoRes with the row's _charInfoId.
        if (supporterData == null || supporterData._dataList == null)
        {
            return;
        }

        foreach (GameLoginPlayerCharSupportData.Data data in supporterData._dataList)
        {
            SupporterInfo supporterInfo = inv.supporterInfoRes.getSupporterInfo(data._charInfoId);
            if (supporterInfo == null)
            {
                Debug.Log("unknown supporter " + data._charInfoId);
                continue;
            }

            SupporterAttrib supporterAttrib = inv.getSupporterAttrib(data._id);
            if (supporterAttrib == null)
            {
                supporterAttrib = new SupporterAttrib();
                supporterAttrib.charUniqueId = data._id;
                inv.supporterAttribArray.Add(supporterAttrib);
            }
            supporterAttrib.supporterInfo = supporterInfo;
            supporterAttrib.kingdomNameId = data._kingdomNameId;
            supporterAttrib.quality = data._quality;
            supporterAttrib.equipment = new InvItemData[2];
            for (int i = 0; i < 2; i++)
            {
                supporterAttrib.equipment[i] = data._equipItemUIDs[i] > 0 ? inv.getItemData(data._equipItemUIDs[i].ToString()) : null;
            }
        }
    }

    private void updateStageProgress(Inventory inv, GameLoginPlayerStageProgressData progressData)
    {
        if (progressData == null || progressData._dataList == null)
        {
            return;
        }

        // Each row becomes a new StageProgress, and merging with any existing progress is left to
        // inv.updateStageProgress.
        foreach (GameLoginPlayerStageProgressData.Data data in progressData._dataList)
        {
            StageProgress stageProgress = new StageProgress();
            stageProgress.stageId = data._stageInfoId;
            stageProgress.playCount = data._playCount;
            stageProgress.quickPlayCount = data._quickPlayCount;
            stageProgress.winCount = data._winCount;
            stageProgress.bestClearTime = data._bestClearTime;
            stageProgress.bestKoCount = data._bestKoCount;
            stageProgress.bestChainCount = data._bestChainCount;
            // The server sends the reset wait as seconds from now, and it becomes a local clock
            // time here; for example 3600 means one hour after this answer is handled.
            stageProgress.resetStageAvailableTime = System.DateTime.Now.AddSeconds(data._resetStageAvailableTime);
            inv.updateStageProgress(stageProgress);
        }
    }

    private void updateCharLevelExp(GameConnectionData charLevelExpData)
    {
        GameCharLevelExpData levelExp = charLevelExpData as GameCharLevelExpData;
        Inventory inv = Inventory.mainInstance;
        // Only level and exp change, and only for characters already in the Inventory; rows with
        // unknown ids are ignored. It raises no event itself.
        if (levelExp == null || levelExp._dataList == null || inv == null)
        {
            return;
        }

        foreach (GameCharLevelExpData.Data data in levelExp._dataList)
        {
            CharAttrib charAttrib = inv.getCharAttrib(data._id);
            if (charAttrib != null)
            {
                charAttrib.level = data._level;
                charAttrib.exp = data._exp;
            }
        }
    }

    // the new cards and items some answers bring (playerChar, playerCharSupport, playerItem)
    private void addNewItemCharSupporter(Dictionary<string, GameConnectionData> dataList)
    {
        // Items come first because characters and supporters in the same answer look up their
        // equipment in the bag. Missing keys are skipped, and raiseInvChanged fires even when none
        // of the three keys is present.
        Inventory inv = Inventory.mainInstance;
        if (dataList == null || inv == null)
        {
            return;
        }

        GameConnectionData data;
        if (dataList.TryGetValue("playerItem", out data))
        {
            addPlayerItems(inv, data as GameLoginPlayerItemData);
        }
        if (dataList.TryGetValue("playerChar", out data))
        {
            addPlayerChars(inv, data as GameLoginPlayerCharData);
        }
        if (dataList.TryGetValue("playerCharSupport", out data))
        {
            addPlayerSupporters(inv, data as GameLoginPlayerCharSupportData);
        }
        raiseInvChanged();
    }

    private void raiseInvChanged()
    {
        // All three inventory events fire together whatever actually changed, in item, character,
        // supporter order.
        if (invItemDataChangedEvent != null)
        {
            invItemDataChangedEvent();
        }
        if (invCharAttribChangedEvent != null)
        {
            invCharAttribChangedEvent();
        }
        if (invSupporterAttribChangedEvent != null)
        {
            invSupporterAttribChangedEvent();
        }
    }

    private static GameConnectionData get(Dictionary<string, GameConnectionData> dataList, string key)
    {
        // Returns null for a null dictionary or a missing key instead of throwing, so callers can
        // chain it with as-casts that also yield null.
        GameConnectionData data = null;
        if (dataList != null)
        {
            dataList.TryGetValue(key, out data);
        }
        return data;
    }

    #endregion

    #region results

    private void onBuyItemmall(bool result, string statusCode, Dictionary<string, GameConnectionData> buyItemmallDataList)
    {
        // Totals are applied before new items, and both before the event. The event gets the
        // buyItemmallData record, or null when the key is absent.
        if (result)
        {
            applyQuantityResource(get(buyItemmallDataList, "quantityResource"));
            addNewItemCharSupporter(buyItemmallDataList);
        }

        if (buyItemmallEvent != null)
        {
            buyItemmallEvent(result, statusCode, get(buyItemmallDataList, "buyItemmallData") as GameBuyItemmallData);
        }
    }

    private void onCharEquipItem(bool result, string charUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData)
    {
        Inventory inv = Inventory.mainInstance;
        // Equipping or unequipping happens only when both the character and the item are found,
        // but the resource totals are applied either way.
        if (result && inv != null)
        {
            CharAttrib charAttrib = inv.getCharAttrib(charUID);
            InvItemData itemData = inv.getItemData(itemUID);
            if (charAttrib != null && itemData != null)
            {
                // equipFlag 1 equips through CharAttrib.equipItem, and the displaced item returned
                // in oldItemData is not kept; any other value unequips. The only event raised is
                // charEquipItemEvent.
                if (equipFlag == 1)
                {
                    InvItemData oldItemData;
                    charAttrib.equipItem(itemData, -1, out oldItemData, true);
                }
                else
                {
                    charAttrib.unequipItem(itemData);
                }
            }
            applyQuantityResource(quantityResourceData);
        }

        if (charEquipItemEvent != null)
        {
            charEquipItemEvent(result);
        }
    }

    private void onSupporterEquipItem(bool result, string supporterUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData)
    {
        Inventory inv = Inventory.mainInstance;
        // Same flow as onCharEquipItem, for a supporter and its items.
        if (result && inv != null)
        {
            SupporterAttrib supporterAttrib = inv.getSupporterAttrib(supporterUID);
            InvItemData itemData = inv.getItemData(itemUID);
            if (supporterAttrib != null && itemData != null)
            {
                if (equipFlag == 1)
                {
                    InvItemData oldItemData;
                    supporterAttrib.equipItem(itemData, -1, out oldItemData, true);
                }
                else
                {
                    supporterAttrib.unequipItem(itemData);
                }
            }
            applyQuantityResource(quantityResourceData);
        }

        if (supporterEquipItemEvent != null)
        {
            supporterEquipItemEvent(result);
        }
    }

    private void onEquipChar(bool result, string charUID1, string charUID2, string charUID3, GameConnectionData quantityResourceData)
    {
        if (result && Inventory.mainInstance != null)
        {
            // Empty or "0" ids are removed, so ("a", "0", "b") stores the two-item list [a, b].
            // The event still passes the three ids as the server sent them.
            Inventory.mainInstance.battleCharUniqueIds = new List<string> { uid(charUID1), uid(charUID2), uid(charUID3) }.FindAll(id => id != null);
            applyQuantityResource(quantityResourceData);
        }

        if (equipCharEvent != null)
        {
            equipCharEvent(result, charUID1, charUID2, charUID3);
        }
    }

    private void onEquipSupporter(bool result, string supporterUID, GameConnectionData quantityResourceData)
    {
        if (result && Inventory.mainInstance != null)
        {
            // The slot becomes null when the server sends an empty or "0" id.
            Inventory.mainInstance.battleSupporterUniqueId = uid(supporterUID);
            applyQuantityResource(quantityResourceData);
        }

        if (equipSupporterEvent != null)
        {
            equipSupporterEvent(result, supporterUID);
        }
    }

    private void onSetBattleItem(bool result, int itemId1, int itemId2, int itemId3)
    {
        if (result && Inventory.mainInstance != null)
        {
            // All three ids are stored as sent, with no filtering of empty slots.
            Inventory.mainInstance.battleItemIds = new List<int> { itemId1, itemId2, itemId3 };
        }

        if (setBattleItemEvent != null)
        {
            setBattleItemEvent(result);
        }
    }

    private void onUpRank(bool result, int rank, int fame)
    {
        if (result && Inventory.mainInstance != null)
        {
            // The server sends the new rank and fame as totals, which replace the old values.
            Inventory.mainInstance.rank = rank;
            Inventory.mainInstance.fame = fame;
        }

        if (upRankEvent != null)
        {
            upRankEvent(result);
        }
    }

    private void onTakeSalary(bool result, int salaryTaken, int salaryAvailableTime, int cash)
    {
        if (result && Inventory.mainInstance != null)
        {
            // salaryAvailableTime is converted by syncSalaryAvailableTime, and cash is stored as
            // the new total.
            Inventory.mainInstance.salaryTaken = salaryTaken;
            Inventory.mainInstance.syncSalaryAvailableTime(salaryAvailableTime);
            Inventory.mainInstance.cash = cash;
        }

        if (takeSalaryEvent != null)
        {
            takeSalaryEvent(result);
        }
    }

    private void onResetQuickPlay(bool result, int chapterNameId, string statusCode, string statusCodeDes)
    {
        if (result && Inventory.mainInstance != null)
        {
            // Resets the quick-play counts of the whole chapter through Inventory. Listeners get
            // statusCode only.
            Inventory.mainInstance.resetStageQuickPlayCount(chapterNameId, false);
        }

        if (resetQuickPlayEvent != null)
        {
            resetQuickPlayEvent(result, statusCode);
        }
    }

    private void onStartStageQuickPlay(bool result, int stageInfoId, GameConnectionData quantityResourceData, GameConnectionData charLevelExpData)
    {
        if (result && Inventory.mainInstance != null)
        {
            // Records a quick play of the stage through Inventory.updateStageProgress, then
            // applies the totals and character levels, all before the event.
            Inventory.mainInstance.updateStageProgress(stageInfoId, false, false, 0, 0, 0, true);
            applyQuantityResource(quantityResourceData);
            updateCharLevelExp(charLevelExpData);
        }

        if (startStageQuickPlayEvent != null)
        {
            startStageQuickPlayEvent(result, stageInfoId);
        }
    }

    private void onStartStage(bool result, int stageInfoId, long stageRecordId, GameConnectionData quantityResourceData)
    {
        // Totals are applied before the event, and the event fires before the scene load.
        // Listeners therefore see the started stage while the current scene is still up. The load
        // happens only on success.
        if (result)
        {
            applyQuantityResource(quantityResourceData);
        }

        if (startStageEvent != null)
        {
            startStageEvent(result, stageInfoId, stageRecordId);
        }

        if (result)
        {
            loadStageLevel(stageInfoId, stageRecordId);
        }
    }

    // the stage the server started: its levels load, as ZhengTao loads them offline
    private void loadStageLevel(int stageInfoId, long stageRecordId)
    {
        Inventory inv = Inventory.mainInstance;
        // An unknown stage id, or no Inventory, leaves the current scene as it is.
        StageInfo stageInfo = (inv != null) ? inv.stageInfoRes.getStage(stageInfoId) : null;
        if (stageInfo == null)
        {
            return;
        }

        // The stage, the end level and the record id are stored before the load begins.
        inv.battleStageInfo = stageInfo;
        inv.battleEndLevelName = "Rfo_chi_camp";
        inv.battleStageRecordId = stageRecordId;
        // Without the loading scene, the stage level replaces the current one and the battle wave
        // level is added on top. Otherwise both names go to the loading page helper.
        if (!GameConfig.EnableLoadingScene)
        {
            Application.LoadLevel(stageInfo.levelName);
            Application.LoadLevelAdditive(stageInfo.battleWaveName);
        }
        else
        {
            GUILoadindPageEventHandler.helpLoadZhengTaoLevel(stageInfo.levelName, stageInfo.battleWaveName);
        }
    }

    private void onEndStage(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData, string backingPlayerId, int isAlly)
    {
        if (result)
        {
            // Totals, character exp, stage progress and new cards are applied before the event, so
            // the result screen reads updated values.
            applyEndStageData(endStageData);
            // the helper of the battle, whom the camp offers to add as an ally
            Inventory.mainInstance.battleGuestPlayerId = backingPlayerId;
        }

        if (endStageEvent != null)
        {
            endStageEvent(result, stageRecordId, stageInfoId, get(endStageData, "endStageReward") as GameEndStageRewardData);
        }
    }

    private void onEndStagePaidBox(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData)
    {
        if (result)
        {
            // Same updates as onEndStage but without storing a guest player.
            applyEndStageData(endStageData);
        }

        if (endStagePaidBoxEvent != null)
        {
            endStagePaidBoxEvent(result, stageRecordId, stageInfoId, get(endStageData, "endStageReward") as GameEndStageRewardData);
        }
    }

    private void applyEndStageData(Dictionary<string, GameConnectionData> endStageData)
    {
        // Shared by stage and versus endings. Every key is optional, because get yields null and
        // each step ignores null. Totals come first, then character levels and exp, then stage
        // progress, then new items, characters and supporters, and that last step raises the
        // inventory events.
        applyQuantityResource(get(endStageData, "quantityResource"));
        updateCharLevelExp(get(endStageData, "charLevelExpData"));
        if (Inventory.mainInstance != null)
        {
            updateStageProgress(Inventory.mainInstance, get(endStageData, "playerStageProgress") as GameLoginPlayerStageProgressData);
        }
        addNewItemCharSupporter(endStageData);
    }

    // BattleMain.useItem took the item from the bag before it asked
    private void onUseBattleItem(bool result, string itemUniqueId, int itemId)
    {
        // Nothing in the Inventory changes here; the answer is only relayed.
        if (useBattleItemEvent != null)
        {
            useBattleItemEvent(result, itemUniqueId, itemId);
        }
    }

    private void onQiangFaUpLevel(bool result, GameConnectionData quantityResourceData, int level, int exp)
    {
        if (result)
        {
            // Only the totals come back from the server, so the inventory events are raised by
            // hand to refresh the screens.
            applyQuantityResource(quantityResourceData);
            raiseInvChanged();
        }

        if (qiangFaUpLevelEvent != null)
        {
            // Arguments go in the delegate's order (exp, then level), which is the reverse of this
            // handler's parameter order.
            qiangFaUpLevelEvent(result, exp, level);
        }
    }

    private void onQiangFaUpQuality(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int upQualityResult, int newQuality)
    {
        InvItemData newItemData = null;
        Inventory inv = Inventory.mainInstance;
        if (result && inv != null)
        {
            applyQuantityResource(quantityResourceData);
            // The upgraded item returns as a player-item record and is merged into the bag. The
            // first row's id is then looked up, so listeners get the live InvItemData. They get
            // null on failure or when the list is empty.
            addPlayerItems(inv, playerItemData);
            if (playerItemData != null && playerItemData._dataList != null && playerItemData._dataList.Count > 0)
            {
                newItemData = inv.getItemData(playerItemData._dataList[0]._id);
            }
            raiseInvChanged();
        }

        if (qiangFaUpQualityEvent != null)
        {
            qiangFaUpQualityEvent(result, newItemData, upQualityResult, newQuality);
        }
    }

    private void onQiangFaXiangQian(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int mode, int xiangQianResult)
    {
        if (result && Inventory.mainInstance != null)
        {
            // Applies the totals and refreshes the inventory screens but raises no event of its
            // own.
            applyQuantityResource(quantityResourceData);
            raiseInvChanged();
        }
    }

    private void onStartVersusPVP(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList)
    {
        // Versus data is loaded into the Inventory before the event, and the event still receives
        // the raw dictionary.
        if (result && Inventory.mainInstance != null)
        {
            loadVersusData(Inventory.mainInstance, versusDataList);
        }

        if (startVersusPVPEvent != null)
        {
            startVersusPVPEvent(result, statusCode, versusDataList);
        }
    }

    // the versus the server fought: the player on the left against the target, what the player wins or loses (added
    // when VersusMain reports it), and the log VersusMain plays out
    private void loadVersusData(Inventory inv, Dictionary<string, GameConnectionData> versusDataList)
    {
        // Both versusPVPPlayerInfo and versusPVPCharInfo must be present with their types;
        // otherwise the as-cast yields null and the field access throws.
        GameVersusPVPPlayerInfoData.Data info = (get(versusDataList, "versusPVPPlayerInfo") as GameVersusPVPPlayerInfoData)._data;
        List<GameVersusPVPCharInfoData.Data> charRows = (get(versusDataList, "versusPVPCharInfo") as GameVersusPVPCharInfoData)._dataList;

        inv.versusEnergy = info._versusEnergy;
        inv.syncLastGenVersusEnergyTime(info._lastGenVersusEnergyTime);
        inv.versusPVPRecordId = info._versusPVPRecordId;
        // The player is always the left side (0). The right side gets no supporter and no
        // modifiers.
        inv.versusMySide = 0;
        inv.versusLeftPlayerName = inv.playerName;
        inv.versusRightPlayerName = info._targetNickName;
        loadVersusTeam(inv, charRows, new[] { info._charUID1, info._charUID2, info._charUID3 }, out inv.versusLeftChars, out inv.versusLeftAttribs);
        loadVersusTeam(inv, charRows, new[] { info._targetCharUID1, info._targetCharUID2, info._targetCharUID3 }, out inv.versusRightChars, out inv.versusRightAttribs);
        inv.versusLeftModifiers = null;
        inv.versusRightModifiers = null;
        // The left supporter is the player's chosen versus supporter when that id is set and still
        // found in the Inventory.
        inv.versusLeftSupporter = uid(inv.versusSupporterUniqueId) != null ? inv.getSupporterAttrib(inv.versusSupporterUniqueId) : null;
        inv.versusRightSupporter = null;
        // Cash is mirrored between the sides, while fame and exp go to the left only; for example
        // a _winLoseCash of 50 stores 50 for the left and -50 for the right.
        inv.versusLeftCashToAdd = info._winLoseCash;
        inv.versusLeftFameToAdd = info._winLoseFame;
        inv.versusLeftExpToAdd = info._winLoseExp;
        inv.versusRightCashToAdd = -info._winLoseCash;
        inv.versusRightFameToAdd = 0;
        inv.versusRightExpToAdd = 0;

        if (GameConnectionDataPool.Instance != null)
        {
            // The fight log is stored in the shared pool only when the pool exists.
            GameConnectionDataPool.Instance._versusLogRecData = get(versusDataList, "versusLogRec") as GameVersusLogRecData;
        }
    }

    // a side's cards (the player's own cards where it has them) and their versus values as the server counted them
    private static void loadVersusTeam(Inventory inv, List<GameVersusPVPCharInfoData.Data> charRows, string[] charUIDs, out CharAttrib[] chars, out SoldierAttrib[] attribs)
    {
        // Empty slots, slots missing from charRows and slots with an unknown info id are skipped,
        // so both arrays stay aligned and can be shorter than three. A character the Inventory
        // holds is reused. An opponent gets a fresh CharAttrib with only info, id, kingdom and
        // level, and it is never added to the Inventory.
        List<CharAttrib> charList = new List<CharAttrib>();
        List<SoldierAttrib> attribList = new List<SoldierAttrib>();
        foreach (string charUID in charUIDs)
        {
            // A row is matched by the raw slot id; for example, slots ("c1", "0", "c9") with rows
            // only for c1 and c9 give two entries.
            GameVersusPVPCharInfoData.Data row = uid(charUID) == null ? null : charRows.Find(r => r._id == charUID);
            CharInfo charInfo = row == null ? null : inv.charInfoRes.getCharInfo(row._charInfoId);
            if (charInfo == null)
            {
                continue;
            }
            CharAttrib charAttrib = inv.getCharAttrib(charUID);
            if (charAttrib == null)
            {
                charAttrib = new CharAttrib();
                charAttrib.charInfo = charInfo;
                charAttrib.charUniqueId = charUID;
                charAttrib.kingdomNameId = row._kingdomNameId;
                charAttrib.level = row._level;
            }
            // Each SoldierAttrib holds the server's figures for the fight, not values computed
            // locally from the CharAttrib.
            SoldierAttrib attrib = new SoldierAttrib();
            attrib.spMax = row._spMax;
            attrib.phyAtkLow = row._phyAtkLow;
            attrib.phyAtkHigh = row._phyAtkHigh;
            attrib.phyDef = row._phyDef;
            attrib.critical = row._critical;
            attrib.orderSpeed = row._orderSpeed;
            charList.Add(charAttrib);
            attribList.Add(attrib);
        }
        chars = charList.ToArray();
        attribs = attribList.ToArray();
    }

    private void onEndVersusPVPRewardBox(bool result, int statusCode, int versusBoxId, Dictionary<string, GameConnectionData> versusDataList)
    {
        if (result)
        {
            // Versus reward boxes share the stage-ending updates and their keys.
            applyEndStageData(versusDataList);
        }

        if (endVersusPVPRewardBoxEvent != null)
        {
            // The box id is passed through, and the reward record comes from the same dictionary
            // as the Inventory updates.
            endVersusPVPRewardBoxEvent(result, statusCode, versusBoxId, get(versusDataList, "endStageReward") as GameEndStageRewardData);
        }
    }

    private void onEndVersusPVPPaidBox(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList)
    {
        if (result)
        {
            applyEndStageData(versusDataList);
        }

        if (endVersusPVPPaidBoxEvent != null)
        {
            // Uses the reward-box event signature, with -1 as the box id for the paid box.
            endVersusPVPPaidBoxEvent(result, statusCode, -1, get(versusDataList, "endStageReward") as GameEndStageRewardData);
        }
    }

    private void onProcessMessageFlag(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList)
    {
        if (result)
        {
            // Totals first, then any new cards or items, and both before listeners receive the
            // whole dictionary.
            applyQuantityResource(get(processMessageFlagDataList, "quantityResource"));
            addNewItemCharSupporter(processMessageFlagDataList);
        }

        if (processMessageFlagEvent != null)
        {
            processMessageFlagEvent(result, processMessageFlagDataList);
        }
    }

    private void onGetDayLoginGift(bool result, string statusCode, Dictionary<string, GameConnectionData> dayLoginGiftData)
    {
        if (result)
        {
            // The totals and any granted items are applied first.
            applyQuantityResource(get(dayLoginGiftData, "quantityResource"));
            addNewItemCharSupporter(dayLoginGiftData);
            // After the server grants the gift, the count rises by one and the flag is cleared
            // locally, so the Inventory matches without reloading the player; for example a count
            // of 3 becomes 4.
            Inventory.mainInstance.gotDayLoginGiftCount++;
            Inventory.mainInstance.canGotDayLoginGiftFlag = 0;
        }

        if (getDayLoginGiftEvent != null)
        {
            getDayLoginGiftEvent(result, statusCode, get(dayLoginGiftData, "dayLoginGiftData") as GameDayLoginGiftData);
        }
    }

    private void onGetAchievementQuestReward(bool result, string statusCode, int achievementId, Dictionary<string, GameConnectionData> achievementQuestRewardDataList)
    {
        if (result)
        {
            // The reward's totals and any new cards are applied before the event carries the
            // achievement id back with the reward record.
            applyQuantityResource(get(achievementQuestRewardDataList, "quantityResource"));
            addNewItemCharSupporter(achievementQuestRewardDataList);
        }

        if (getAchievementQuestRewardEvent != null)
        {
            getAchievementQuestRewardEvent(result, statusCode, achievementId, get(achievementQuestRewardDataList, "achievementQuestRewardData") as GameAchievementQuestRewardData);
        }
    }

    private void onGetPayDayLoginGift(bool result, string statusCode, Dictionary<string, GameConnectionData> dayLoginGiftData)
    {
        if (result)
        {
            applyQuantityResource(get(dayLoginGiftData, "quantityResource"));
            addNewItemCharSupporter(dayLoginGiftData);
            // Same as the free gift but for the paid counters; for example gotPayDayLoginGiftCount
            // 0 becomes 1 and the flag drops to 0.
            Inventory.mainInstance.gotPayDayLoginGiftCount++;
            Inventory.mainInstance.canGotPayDayLoginGiftFlag = 0;
        }

        if (getPayDayLoginGiftEvent != null)
        {
            getPayDayLoginGiftEvent(result, statusCode, get(dayLoginGiftData, "payDayLoginGiftData") as GameDayLoginGiftData);
        }
    }

    private void onValidateOrder360PayDayLoginGift(bool result, string orderGuid, Dictionary<string, GameConnectionData> dayLoginGiftData)
    {
        if (result)
        {
            // Validation applies what the answer carries but changes no gift counters. orderGuid
            // goes out in the delegate's statusCode position.
            applyQuantityResource(get(dayLoginGiftData, "quantityResource"));
            addNewItemCharSupporter(dayLoginGiftData);
        }

        if (validatePayDayLoginGiftEvent != null)
        {
            validatePayDayLoginGiftEvent(result, orderGuid, get(dayLoginGiftData, "payDayLoginGiftData") as GameDayLoginGiftData);
        }
    }

    private void onDropItem(bool result, string itemUID)
    {
        Inventory inv = Inventory.mainInstance;
        if (result && inv != null)
        {
            // The item's slot is removed only if it is still in the bag, but the inventory events
            // fire even when it was already gone.
            InvItemData itemData = inv.getItemData(itemUID);
            if (itemData != null)
            {
                inv.removeInvItemSlot(itemData);
            }
            raiseInvChanged();
        }
    }

    private void onDropChar(bool result, string charUID)
    {
        Inventory inv = Inventory.mainInstance;
        if (result && inv != null)
        {
            // The character is removed when found, and the inventory events fire either way.
            CharAttrib charAttrib = inv.getCharAttrib(charUID);
            if (charAttrib != null)
            {
                inv.removeCharAttrib(charAttrib);
            }
            raiseInvChanged();
        }
    }

    private void onDropSupporter(bool result, string supporterUID)
    {
        Inventory inv = Inventory.mainInstance;
        if (result && inv != null)
        {
            // The supporter is removed when found, and the inventory events fire either way.
            SupporterAttrib supporterAttrib = inv.getSupporterAttrib(supporterUID);
            if (supporterAttrib != null)
            {
                inv.removeSupporterAttrib(supporterAttrib);
            }
            raiseInvChanged();
        }
    }

    private void onSetTutorFlag(bool result, Inventory.TutorLesson tutorLesson)
    {
        if (result && Inventory.mainInstance != null)
        {
            // Sets the lesson's entry by its enum value. No event is raised, and the login's
            // TutorBitFlag is not changed here.
            Inventory.mainInstance.tutorFlags[(int)tutorLesson] = true;
        }
    }

    #endregion
}
