/*
 * Acts as the single persistent client for the game server. One component instance survives scene
 * loads, and on wake it picks a server URL prefix and a base for the transaction id. It exposes
 * one public method per server operation. Each of these methods first passes the shared gate
 * canMakeRequest, which needs init to have run, a valid login token and no request in flight; it
 * then starts a matching request coroutine and returns true, and otherwise returns false. Results
 * reach the rest of the game through static events, each raised by a private On wrapper that skips
 * the call when no handler is subscribed.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameConnection : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Awake runs, since Awake writes its _prefix on every path; a missing
    /// reference throws there and leaves no server prefix set.
    /// </summary>
    public UrlLink _urlLink;

    /// <summary>
    /// Receives the gate outcomes STATE_LOGIN_REQUIRE and STATE_BUSY from canMakeRequest, so a
    /// caller that got false from a public method can learn why. The one exception is when init was
    /// never called, which raises nothing here.
    /// </summary>
    public static event OnResultStateDelegate resultStateEvent;
    /// <summary>
    /// These events are static, so their handlers outlive any one GameConnection and stay
    /// subscribed across scene loads until removed. A handler belonging to a destroyed object keeps
    /// being invoked unless it unsubscribes. Each event pairs by name with a public request method
    /// and a private On wrapper.
    /// </summary>
    public static event OnGameLoginDelegate gameLoginEvent;
    public static event OnLoadRankingDelegate loadRankingEvent;
    public static event OnDropItemDelegate dropItemEvent;
    public static event OnDropCharDelegate dropCharEvent;
    public static event OnDropSupporterDelegate dropSupporterEvent;
    public static event OnCharEquipItemDelegate charEquipItemEvent;
    public static event OnSupporterEquipItemDelegate supporterEquipItemEvent;
    public static event OnEquipCharDelegate equipCharEvent;
    public static event OnEquipSupporterDelegate equipSupporterEvent;
    public static event OnSetBattleItemDelegate setBattleItemEvent;
    public static event OnUpRankDelegate upRankEvent;
    public static event OnTakeSalaryDelegate takeSalaryEvent;
    public static event OnResetQuickPlayDelegate resetQuickPlayEvent;
    public static event OnStartStageQuickPlayDelegate startStageQuickPlayEvent;
    public static event OnStartStageDelegate startStageEvent;
    public static event OnEndStageDelegate endStageEvent;
    public static event OnEndStagePaidBoxDelegate endStagePaidBoxEvent;
    public static event OnQiangFaUpLevelDelegate qiangFaUpLevelEvent;
    public static event OnQiangFaUpQualityDelegate qiangFaUpQualityEvent;
    public static event OnQiangFaXiangQianDelegate qiangFaXiangQianEvent;
    public static event OnloadItemmallDelegate loadItemmallEvent;
    public static event OnloadItemmallEggPoolDelegate loadItemmallEggPoolEvent;
    public static event OnloadItemmallBoxGroupDelegate loadItemmallBoxGroupEvent;
    public static event OnBuyItemmallDelegate buyItemmallEvent;
    public static event OnValidateItemmallDelegate validateItemmallEvent;
    public static event OnCheckGameStatusDelegate checkGameStatusEvent;
    public static event OnSetTutorFlagDelegate setTutorFlagEvent;
    public static event OnUseBattleItemDelegate useBattleItemEvent;
    public static event OnOrderProductDelegate orderProductEvent;
    public static event OnValidateOrderProductDelegate validateOrderProductEvent;
    public static event OnLoadVersusTargetDelegate loadVersusTargetEvent;
    public static event OnLoadVersusCharStatusDelegate loadVersusCharStatusEvent;
    public static event OnStartVersusPVPDelegate startVersusPVPEvent;
    public static event OnEndVersusPVPRewardBoxDelegate endVersusPVPRewardBoxEvent;
    public static event OnEndVersusPVPPaidBoxDelegate endVersusPVPPaidBoxEvent;
    public static event OnProcessMessageFlagDelegate processMessageFlagEvent;
    public static event OnCheckMessageFlagDelegate checkMessageFlagEvent;
    public static event OnLoadAchievementDelegate loadAchievementEvent;
    public static event OnOrder360ProductDelegate order360ProductEvent;
    /// <summary>
    /// Breaks the naming pattern of its neighbours; it pairs with do360AuthorCodeToToken and
    /// On360AuthorCodeToToken.
    /// </summary>
    public static event On360AuthorCodeToTokenDelegate on360AuthorCodeToTokenEvent;
    public static event OnUseKeycodeProductDelegate useKeycodeProductEvent;
    public static event OnGetDayLoginGiftListDelegate getDayLoginGiftListEvent;
    public static event OnGetDayLoginGiftDelegate getDayLoginGiftEvent;
    public static event OnGetPayDayLoginGiftListDelegate getPayDayLoginGiftListEvent;
    public static event OnGetPayDayLoginGiftDelegate getPayDayLoginGiftEvent;
    public static event OnOrder360PayDayLoginGiftDelegate order360PayDayLoginGiftEvent;
    public static event OnValidateOrder360PayDayLoginGiftDelegate validateOrder360PayDayLoginGiftEvent;
    public static event OnGetAchievementQuestRewardDelegate getAchievementQuestRewardEvent;
    public static event OnValidateOrderGoogleProductDelegate validateOrderGoogleProductEvent;
    public static event OnGetAllyListDelegate getAllyListEvent;
    public static event OnGetRequestAllyListDelegate getRequestAllyListEvent;
    public static event OnAddAllyDelegate addAllyEvent;
    public static event OnAnswerAddAllyDelegate answerAddAllyEvent;
    public static event OnSearchAllyDelegate searchAllyEvent;
    public static event OnRemoveAllyDelegate removeAllyEvent;
    public static event OnLoadAllyBackingListDelegate loadAllyBackingListEvent;
    public static event OnLoadAllyInfoDelegate loadAllyInfoEvent;
    /// <summary>
    /// Pairs by name with getBingFu, even though that method's coroutine is called
    /// requestGetBingFuInfo.
    /// </summary>
    public static event OnGetBingFuDelegate getBingFuEvent;

    /// <summary>
    /// Holds the first instance to wake. Awake uses it to reject later copies, and OnDestroy clears
    /// it only when that same instance goes.
    /// </summary>
    private static GameConnection _instance;
    /// <summary>
    /// isBusy checks only whether this field is non-null, so the gate treats the connection as busy
    /// while it holds a request. This allows one request at a time.
    /// </summary>
    private WWW _www;
    /// <summary>
    /// Stays false until init runs; while it is false, canMakeRequest refuses every request without
    /// raising any result state.
    /// </summary>
    private bool _inited = false;
    /// <summary>
    /// Set once in Awake. The upper bits hold either the server ID shifted left by 32 or the fixed
    /// value 1 &lt;&lt; 33 for the accounts matched there.
    /// </summary>
    private long _transactionId;
    private string _gameIdentifier;
    private int _gameVersionCode;

    /// <summary>
    /// Unity runs Awake before Start, so for objects loaded together the singleton, transaction id
    /// base and URL prefix are ready before other components' Start methods call in.
    /// </summary>
    void Awake()
    {
        // A second GameConnection, such as one in a scene loaded later, destroys its whole
        // GameObject. It returns before touching any shared state, which leaves the first instance
        // in charge.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        // Keeps the first instance across scene loads, which is what lets later copies be detected
        // and dropped.
        DontDestroyOnLoad(this);

        // All three special branches need ForceDemoAccToDemoServer; with it off, every account
        // takes the server-ID value below. Because || and && short-circuit, LoginDialog.instance()
        // is reached only when the user-name test fails and the server ID is one of the two
        // checked here.
        if (GameConfig.ForceDemoAccToDemoServer && ((LoginAccount.UserName == "demoacc") || ((GameConfig.GameServerID == GameConfig.ServerID.SERVER_FUNIMAX || GameConfig.GameServerID == GameConfig.ServerID.SERVER_FUNIMAX_APPSTORE) &&
            (LoginDialog.instance().funimaxUid == "1000001" || LoginDialog.instance().funimaxUid == "1000002" ||
            LoginDialog.instance().funimaxUid == "1000003" || LoginDialog.instance().funimaxUid == "1000004"))))
        {
            // 1 << 33 equals 8589934592. The cast to long must come first: C# masks an int shift
            // count to five bits, so an int shifted by 33 would only shift by 1.
            _transactionId = (long)1 << 33;
        }
        else if (GameConfig.ForceDemoAccToDemoServer && (LoginAccount.UserName == "testuser1"))
        {
            // Gives the same value as the first branch; these branches differ only in which
            // accounts they match.
            _transactionId = (long)1 << 33;
        }
        else if (GameConfig.ForceDemoAccToDemoServer && ((LoginAccount.UserName == "testuser2") || (LoginAccount.UserName == "testuser3")))
        {
            _transactionId = (long)1 << 33;
        }
        else
        {
            // Puts the server ID in the upper 32 bits and leaves the lower 32 bits zero. For
            // example, an ID of 3 gives 3 << 32 = 12884901888, and an ID of 2 gives 8589934592,
            // the same base as the branches above.
            _transactionId = (long)GameConfig.GameServerID << 32;
        }

        // DebugMode ignores the selected server and points every request prefix at the local debug
        // address, whatever GameServerID is.
        if (GameConfig.DebugMode)
        {
            _urlLink._prefix = GameConfig.DEBUG_LOCAL_GAMECONNECTION;
        }
        else
        {
            // The ServerID enum value indexes GameConnectionLink directly. The array therefore
            // needs an entry at every position a configured ID can take; otherwise this throws
            // IndexOutOfRangeException.
            _urlLink._prefix = GameConfig.GameConnectionLink[(int)GameConfig.GameServerID];
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Clears the singleton only if this object is the registered one, so a duplicate destroyed in
    /// Awake does not null out the live instance.
    /// </summary>
    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Returns null before the first Awake and after the live instance is destroyed, so code that
    /// runs early or during teardown needs a null check.
    /// </summary>
    public static GameConnection instance()
    {
        return _instance;
    }

    /// <summary>
    /// Must be called before any request; until then every public request method except the
    /// gameLogin exemption returns false. Calling it again just overwrites the identifier and
    /// version code.
    /// </summary>
    public void init(string gameIdentifier, int gameVersionCode)
    {
        _inited = true;
        _gameIdentifier = gameIdentifier;
        _gameVersionCode = gameVersionCode;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// True while _www is non-null. Callers can poll this and wait before sending the next request
    /// instead of relying on the STATE_BUSY result.
    /// </summary>
    public bool isBusy()
    {
        return (_www != null);
    }

    /// <summary>
    /// The gate used by every request method. Its checks run in a fixed order: init first, then the
    /// token, then busy. So a caller with an expired token and a request in flight hears only
    /// STATE_LOGIN_REQUIRE.
    /// </summary>
    private bool canMakeRequest()
    {
        // A missing init is refused silently: no result state is raised, so listeners on
        // resultStateEvent cannot tell this case from no call at all.
        if (!_inited)
        {
            return false;
        }

        if (!LoginAccount.isTokenValid())
        {
            // Raised synchronously inside the caller's request method, before that method returns
            // false, so handlers run before the caller sees the result.
            OnResultState(ResultState.STATE_LOGIN_REQUIRE);
            return false;
        }
        else if (isBusy())
        {
            // A second request while one is in flight is rejected, not queued; the caller must try
            // again once isBusy turns false.
            OnResultState(ResultState.STATE_BUSY);
            return false;
        }

        return true;
    }

    /// <summary>
    /// For the exempt server IDs this returns true but sends nothing, so no gameLoginEvent follows,
    /// and callers must not wait for one there. That check comes before canMakeRequest, so on those
    /// servers it succeeds even before init and without a valid token.
    /// </summary>
    public bool gameLogin(int bypassId)
    {
        // GameConfig.ServerID.SERVER_GAMEVIEW_GOOGLE_PLAY and GameConfig.ServerID.SERVER_GAMEVIEW_MOL_PLAY has no game start
        if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_GAMEVIEW_GOOGLE_PLAY ||
            GameConfig.GameServerID == GameConfig.ServerID.SERVER_GAMEVIEW_MOL_PLAY ||
            GameConfig.GameServerID == GameConfig.ServerID.SERVER_PLAY168)
        {
            return true;
        }

        if (canMakeRequest())
        {
            // The coroutine runs on this MonoBehaviour, so destroying this object or deactivating
            // its GameObject stops it before its event can fire.
            StartCoroutine(requestGameLogin(bypassId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Every public method from here on has the same shape as gameLogin without the exemption. True
    /// means the coroutine was started, not that the server accepted the request; the outcome comes
    /// later through the matching static event.
    /// </summary>
    public bool loadRanking(string rankingType)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadRanking(rankingType));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends both the instance UID and the catalog id; OnDropItem reports back only the UID.
    /// </summary>
    public bool dropItem(string itemUID, int itemId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestDropItem(itemUID, itemId));
            return true;
        }

        return false;
    }

    public bool dropChar(string charUID, int charInfoId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestDropChar(charUID, charInfoId));
            return true;
        }

        return false;
    }

    public bool dropSupporter(string supporterUID, int charInfoId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestDropSupporter(supporterUID, charInfoId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// equipFlag goes to the request unchanged and is echoed by OnCharEquipItem, so handlers get
    /// back the same flag the caller sent.
    /// </summary>
    public bool charEquipItem(string charUID, int equipFlag, string itemUID, int itemId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestCharEquipItem(charUID, equipFlag, itemUID, itemId));
            return true;
        }

        return false;
    }

    public bool supporterEquipItem(string supporterUID, int equipFlag, string itemUID, int itemId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestSupporterEquipItem(supporterUID, equipFlag, itemUID, itemId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets three character slots in one request; OnEquipChar reports back only the three UIDs, not
    /// the info ids.
    /// </summary>
    public bool equipChar(string charUID1, int charInfoId1, string charUID2, int charInfoId2, string charUID3, int charInfoId3)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestEquipChar(charUID1, charInfoId1, charUID2, charInfoId2, charUID3, charInfoId3));
            return true;
        }

        return false;
    }

    public bool equipSupporter(string supporterUID, int charInfoId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestEquipSupporter(supporterUID, charInfoId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets all three battle item slots at once; OnSetBattleItem echoes the three ids in the same
    /// order.
    /// </summary>
    public bool setBattleItem(int itemId1, int itemId2, int itemId3)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestSetBattleItem(itemId1, itemId2, itemId3));
            return true;
        }

        return false;
    }

    public bool upRank()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestUpRank());
            return true;
        }

        return false;
    }

    public bool takeSalary()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestTakeSalary());
            return true;
        }

        return false;
    }

    public bool resetQuickPlay(int chapterNameId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestResetQuickPlay(chapterNameId));
            return true;
        }

        return false;
    }

    public bool startStageQuickPlay(int stageInfoId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestStartStageQuickPlay(stageInfoId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// backingPlayerId is later reported back by OnEndStage along with an isAlly value.
    /// </summary>
    public bool startStage(int stageInfoId, string backingPlayerId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestStartStage(stageInfoId, backingPlayerId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the stageRecordId that startStageEvent handlers receive from OnStartStage, and sends
    /// all the stage totals in one request. OnEndStage echoes the record and stage ids.
    /// </summary>
    public bool endStage(long stageRecordId, int stageInfoId, int killMobExpAdd, int killMobCashAdd, int killMobFameAdd, int isFinish, int isWin, int clearTime, int killCount, int maxChainCount, int[] usedItem)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestEndStage(stageRecordId, stageInfoId, killMobExpAdd, killMobCashAdd, killMobFameAdd, isFinish, isWin, clearTime, killCount, maxChainCount, usedItem));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the same record and stage ids as endStage; its result arrives on endStagePaidBoxEvent
    /// with a dictionary of end-stage data.
    /// </summary>
    public bool endStagePaidBox(long stageRecordId, int stageInfoId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestEndStagePaidBox(stageRecordId, stageInfoId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// jisiListLength is passed separately from jisiList and jisiListType, not read from the
    /// arrays, so callers must keep it consistent with both.
    /// </summary>
    public bool qiangFaUpLevel(int type, string uniqueId, int mode, int jisiListLength, string[] jisiList, int[] jisiListType, int reqMoney, int reqGoldcoin, int expAdd)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestQiangFaUpLevel(type, uniqueId, mode, jisiListLength, jisiList, jisiListType, reqMoney, reqGoldcoin, expAdd));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same pattern as qiangFaUpLevel but without a type array; the result event adds the updated
    /// item data and the new quality.
    /// </summary>
    public bool qiangFaUpQuality(int type, string uniqueId, int mode, int jisiListLength, string[] jisiList, int reqMoney, int reqGoldcoin, int percentage, int quality, int resInfoId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestQiangFaUpQuality(type, uniqueId, mode, jisiListLength, jisiList, reqMoney, reqGoldcoin, percentage, quality, resInfoId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// mode is echoed by OnQiangFaXiangQian, so one handler can serve every mode and branch on it.
    /// </summary>
    public bool qiangFaXiangQian(int mode, int slotIndex, int reqMoney, int reqGoldcoin, string itemUID, string embedItemUID)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestQiangFaXiangQian(mode, slotIndex, reqMoney, reqGoldcoin, itemUID, embedItemUID));
            return true;
        }

        return false;
    }

    public bool loadItemmall(int allyEggFlag)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadItemmall(allyEggFlag));
            return true;
        }

        return false;
    }

    public bool loadItemmallEggPool(int allyEggFlag)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadItemmallEggPool(allyEggFlag));
            return true;
        }

        return false;
    }

    /// <summary>
    /// The public name differs from its coroutine, requestGetBingFuInfo; bingFuFlag goes through
    /// unchanged.
    /// </summary>
    public bool getBingFu(int bingFuFlag)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetBingFuInfo(bingFuFlag));
            return true;
        }

        return false;
    }

    public bool loadItemmallBoxGroup()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadItemmallBoxGroup());
            return true;
        }

        return false;
    }

    /// <summary>
    /// promotePrice goes with the request; OnBuyItemmall reports a string statusCode and a
    /// dictionary of purchase data.
    /// </summary>
    public bool buyItemmall(string itemmallId, int promotePrice)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestBuyItemmall(itemmallId, promotePrice));
            return true;
        }

        return false;
    }

    /// <summary>
    /// sandbox is an int, not a bool, and is sent as given.
    /// </summary>
    public bool validateItemmall(string productIdentifier, string receipt, int sandbox)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestValidateItemmall(productIdentifier, receipt, sandbox));
            return true;
        }

        return false;
    }

    public bool checkGameStatus()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestCheckGameStatus());
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// OnSetTutorFlag echoes the same TutorLesson value, so a handler can match the reply to its
    /// call.
    /// </summary>
    public bool setTutorFlag(Inventory.TutorLesson tutorLesson)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestSetTutorFlag(tutorLesson));
            return true;
        }

        return false;
    }

    public bool useBattleItem(int itemId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestUseBattleItem(itemId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// OnOrderProduct delivers an orderGuid, and that is the argument validateOrderProduct takes.
    /// </summary>
    public bool orderProduct(string payMethod, string productIdentifier)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestOrderProduct(payMethod, productIdentifier));
            return true;
        }

        return false;
    }

    public bool validateOrderProduct(string orderGuid)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestValidateOrderProduct(orderGuid));
            return true;
        }

        return false;
    }

    /// <summary>
    /// OnLoadVersusTarget reports the mode, the startIndex and an endIndex together with the target
    /// data.
    /// </summary>
    public bool loadVersusTarget(int mode, int startIndex, int limitCount)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadVersusTarget(mode, startIndex, limitCount));
            return true;
        }

        return false;
    }

    public bool loadVersusCharStatus()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadVersusCharStatus());
            return true;
        }

        return false;
    }

    /// <summary>
    /// OnStartVersusPVP reports an int statusCode, unlike the string status codes of the login and
    /// purchase replies.
    /// </summary>
    public bool startVersusPVP(string targetPlayerId, int mode)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestStartVersusPVP(targetPlayerId, mode));
            return true;
        }

        return false;
    }

    /// <summary>
    /// versusBoxId is echoed by OnEndVersusPVPRewardBox next to its int statusCode.
    /// </summary>
    public bool endVersusPVPRewardBox(long versusPVPRecordId, int versusBoxId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestEndVersusPVPRewardBox(versusPVPRecordId, versusBoxId));
            return true;
        }

        return false;
    }

    public bool endVersusPVPPaidBox(long versusPVPRecordId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestEndVersusPVPPaidBox(versusPVPRecordId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// loadDefault is an int flag passed through; OnProcessMessageFlag returns a dictionary of
    /// message data.
    /// </summary>
    public bool processMessageFlag(int loadDefault)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestProcessMessageFlag(loadDefault));
            return true;
        }

        return false;
    }

    /// <summary>
    /// OnCheckMessageFlag hands the flag back as a uint.
    /// </summary>
    public bool checkMessageFlag()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestCheckMessageFlag());
            return true;
        }

        return false;
    }

    public bool loadAchievement()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadAchievement());
            return true;
        }

        return false;
    }

    /// <summary>
    /// authorCode comes first; OnOrder360Product echoes only payMethod and productIdentifier
    /// together with the order data.
    /// </summary>
    public bool order360Product(string authorCode, string payMethod, string productIdentifier)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestOrder360Product(authorCode, payMethod, productIdentifier));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses a do prefix, unlike the other request methods; its result arrives through
    /// on360AuthorCodeToTokenEvent as a token string.
    /// </summary>
    public bool do360AuthorCodeToToken(string authorCode)
    {
        if (canMakeRequest())
        {
            StartCoroutine(request360AuthorCodeToToken(authorCode));
            return true;
        }

        return false;
    }

    public bool useKeycodeProduct(string keycode)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestUseKeycodeProduct(keycode));
            return true;
        }

        return false;
    }

    public bool getDayLoginGiftList()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetDayLoginGiftList());
            return true;
        }

        return false;
    }

    public bool getDayLoginGift(int day)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetDayLoginGift(day));
            return true;
        }

        return false;
    }

    public bool getPayDayLoginGiftList()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetPayDayLoginGiftList());
            return true;
        }

        return false;
    }

    public bool getPayDayLoginGift(int day)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetPayDayLoginGift(day));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes the same arguments as order360Product plus a day; validateOrder360PayDayLoginGift
    /// later takes an orderGuid.
    /// </summary>
    public bool order360PayDayLoginGift(string authorCode, string payMethod, string productIdentifier, int day)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestOrder360PayDayLoginGift(authorCode, payMethod, productIdentifier, day));
            return true;
        }

        return false;
    }

    public bool validateOrder360PayDayLoginGift(string orderGuid)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestValidateOrder360PayDayLoginGift(orderGuid));
            return true;
        }

        return false;
    }

    public bool getAchievementQuestReward(int achievementId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetAchievementQuestReward(achievementId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends the purchase data and its signature exactly as given.
    /// </summary>
    public bool validateOrderGoogleProduct(string purchaseInfo, string signature)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestValidateOrderGoogleProduct(purchaseInfo, signature));
            return true;
        }

        return false;
    }

    public bool getAllyList()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetAllyList());
            return true;
        }

        return false;
    }

    public bool getRequestAllyList()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestGetRequestAllyList());
            return true;
        }

        return false;
    }

    public bool addAlly(string targetPlayerId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestAddAlly(targetPlayerId));
            return true;
        }

        return false;
    }

    public bool answerAddAlly(string requestPlayerId, int answer)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestAnswerAddAlly(requestPlayerId, answer));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends both the player id and the nickname to the request as given.
    /// </summary>
    public bool searchAlly(string targetPlayerId, string targetNickname)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestSearchAlly(targetPlayerId, targetNickname));
            return true;
        }

        return false;
    }

    public bool removeAlly(string targetPlayerId)
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestRemoveAlly(targetPlayerId));
            return true;
        }

        return false;
    }

    public bool loadAllyBackingList()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadAllyBackingList());
            return true;
        }

        return false;
    }

    public bool loadAllyInfo()
    {
        if (canMakeRequest())
        {
            StartCoroutine(requestLoadAllyInfo());
            return true;
        }

        return false;
    }

    /// <summary>
    /// Every private wrapper from here on has this shape: it tests the static event for null, then
    /// invokes it, so raising an event with no subscribers does nothing. Handlers run synchronously
    /// in subscription order, and an exception thrown by one skips the rest.
    /// </summary>
    private void OnResultState(ResultState state)
    {
        if (resultStateEvent != null)
        {
            resultStateEvent(state);
        }
    }

    /// <summary>
    /// Passes the login outcome, a string statusCode and the player data dictionary straight
    /// through to handlers.
    /// </summary>
    private void OnGameLogin(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData)
    {
        if (gameLoginEvent != null)
        {
            gameLoginEvent(result, statusCode, playerData);
        }
    }

    /// <summary>
    /// Carries both ranking payloads alongside the rankingType that was requested.
    /// </summary>
    private void OnLoadRanking(bool result, string rankingType, GameLoadRankingInfoData rankingData, GameLoadRankingTaoFaInfoData rankingTaoFaData)
    {
        if (loadRankingEvent != null)
        {
            loadRankingEvent(result, rankingType, rankingData, rankingTaoFaData);
        }
    }

    private void OnDropItem(bool result, string itemUID)
    {
        if (dropItemEvent != null)
        {
            dropItemEvent(result, itemUID);
        }
    }

    private void OnDropChar(bool result, string charUID)
    {
        if (dropCharEvent != null)
        {
            dropCharEvent(result, charUID);
        }
    }

    private void OnDropSupporter(bool result, string supporterUID)
    {
        if (dropSupporterEvent != null)
        {
            dropSupporterEvent(result, supporterUID);
        }
    }

    private void OnCharEquipItem(bool result, string charUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData)
    {
        if (charEquipItemEvent != null)
        {
            charEquipItemEvent(result, charUID, equipFlag, itemUID, quantityResourceData);
        }
    }

    private void OnSupporterEquipItem(bool result, string supporterUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData)
    {
        if (supporterEquipItemEvent != null)
        {
            supporterEquipItemEvent(result, supporterUID, equipFlag, itemUID, quantityResourceData);
        }
    }

    private void OnEquipChar(bool result, string charUID1, string charUID2, string charUID3, GameConnectionData quantityResourceData)
    {
        if (equipCharEvent != null)
        {
            equipCharEvent(result, charUID1, charUID2, charUID3, quantityResourceData);
        }
    }

    private void OnEquipSupporter(bool result, string supporterUID, GameConnectionData quantityResourceData)
    {
        if (equipSupporterEvent != null)
        {
            equipSupporterEvent(result, supporterUID, quantityResourceData);
        }
    }

    private void OnSetBattleItem(bool result, int itemId1, int itemId2, int itemId3)
    {
        if (setBattleItemEvent != null)
        {
            setBattleItemEvent(result, itemId1, itemId2, itemId3);
        }
    }

    /// <summary>
    /// Hands back the new rank and fame values with the outcome.
    /// </summary>
    private void OnUpRank(bool result, int rank, int fame)
    {
        if (upRankEvent != null)
        {
            upRankEvent(result, rank, fame);
        }
    }

    /// <summary>
    /// Reports salaryTaken, salaryAvailableTime and the resulting cash together.
    /// </summary>
    private void OnTakeSalary(bool result, int salaryTaken, int salaryAvailableTime, int cash)
    {
        if (takeSalaryEvent != null)
        {
            takeSalaryEvent(result, salaryTaken, salaryAvailableTime, cash);
        }
    }

    /// <summary>
    /// Includes both a status code and its description string.
    /// </summary>
    private void OnResetQuickPlay(bool result, int chapterNameId, string statusCode, string statusCodeDes)
    {
        if (resetQuickPlayEvent != null)
        {
            resetQuickPlayEvent(result, chapterNameId, statusCode, statusCodeDes);
        }
    }

    private void OnStartStageQuickPlay(bool result, int stageInfoId, GameConnectionData quantityResourceData, GameConnectionData charLevelExpData)
    {
        if (startStageQuickPlayEvent != null)
        {
            startStageQuickPlayEvent(result, stageInfoId, quantityResourceData, charLevelExpData);
        }
    }

    /// <summary>
    /// Delivers the stageRecordId that endStage and endStagePaidBox take as their first argument.
    /// </summary>
    private void OnStartStage(bool result, int stageInfoId, long stageRecordId, GameConnectionData quantityResourceData)
    {
        if (startStageEvent != null)
        {
            startStageEvent(result, stageInfoId, stageRecordId, quantityResourceData);
        }
    }

    /// <summary>
    /// Also reports backingPlayerId and an isAlly int, which tie the result to the backing player
    /// passed to startStage.
    /// </summary>
    private void OnEndStage(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData, string backingPlayerId, int isAlly)
    {
        if (endStageEvent != null)
        {
            endStageEvent(result, stageRecordId, stageInfoId, endStageData, backingPlayerId, isAlly);
        }
    }

    private void OnEndStagePaidBox(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData)
    {
        if (endStagePaidBoxEvent != null)
        {
            endStagePaidBoxEvent(result, stageRecordId, stageInfoId, endStageData);
        }
    }

    private void OnQiangFaUpLevel(bool result, GameConnectionData quantityResourceData, int level, int exp)
    {
        if (qiangFaUpLevelEvent != null)
        {
            qiangFaUpLevelEvent(result, quantityResourceData, level, exp);
        }
    }

    private void OnQiangFaUpQuality(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int upQualityResult, int newQuality)
    {
        if (qiangFaUpQualityEvent != null)
        {
            qiangFaUpQualityEvent(result, quantityResourceData, playerItemData, upQualityResult, newQuality);
        }
    }

    private void OnQiangFaXiangQian(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int mode, int xiangQianResult)
    {
        if (qiangFaXiangQianEvent != null)
        {
            qiangFaXiangQianEvent(result, quantityResourceData, playerItemData, mode, xiangQianResult);
        }
    }

    private void OnLoadItemmall(bool result, GameConnectionData itemmallData)
    {
        if (loadItemmallEvent != null)
        {
            loadItemmallEvent(result, itemmallData);
        }
    }

    private void OnLoadItemmallEggPool(bool result, GameConnectionData itemmallEggPoolData)
    {
        if (loadItemmallEggPoolEvent != null)
        {
            loadItemmallEggPoolEvent(result, itemmallEggPoolData);
        }
    }

    private void OnLoadItemmallBoxGroup(bool result, GameConnectionData itemmallBoxGroupData)
    {
        if (loadItemmallBoxGroupEvent != null)
        {
            loadItemmallBoxGroupEvent(result, itemmallBoxGroupData);
        }
    }

    private void OnBuyItemmall(bool result, string statusCode, Dictionary<string, GameConnectionData> buyItemmallDataList)
    {
        if (buyItemmallEvent != null)
        {
            buyItemmallEvent(result, statusCode, buyItemmallDataList);
        }
    }

    /// <summary>
    /// doubleGain is an int here, as in OnValidateOrderProduct.
    /// </summary>
    private void OnValidateItemmall(bool result, string productIdentifier, int goldcoin, int cash, int doubleGain)
    {
        if (validateItemmallEvent != null)
        {
            validateItemmallEvent(result, productIdentifier, goldcoin, cash, doubleGain);
        }
    }

    private void OnCheckGameStatus(bool result, string status)
    {
        if (checkGameStatusEvent != null)
        {
            checkGameStatusEvent(result, status);
        }
    }

    private void OnSetTutorFlag(bool result, Inventory.TutorLesson tutorLesson)
    {
        if (setTutorFlagEvent != null)
        {
            setTutorFlagEvent(result, tutorLesson);
        }
    }

    private void OnUseBattleItem(bool result, string useItemUID, int itemId)
    {
        if (useBattleItemEvent != null)
        {
            useBattleItemEvent(result, useItemUID, itemId);
        }
    }
    
    /// <summary>
    /// Reports the price as floats in two currencies, alongside the orderGuid that
    /// validateOrderProduct takes.
    /// </summary>
    private void OnOrderProduct(bool result, string payMethod, string productIdentifier, string productName, string orderGuid, float priceUSD, float priceRMB)
    {
        if (orderProductEvent != null)
        {
            orderProductEvent(result, payMethod, productIdentifier, productName, orderGuid, priceUSD, priceRMB);
        }
    }

    private void OnValidateOrderProduct(bool result, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain)
    {
        if (validateOrderProductEvent != null)
        {
            validateOrderProductEvent(result, orderGuid, productIdentifier, goldcoin, cash, doubleGain);
        }
    }

    private void OnLoadVersusTarget(bool result, int mode, int startIndex, int endIndex, GameVersusTargetData versusTargetData)
    {
        if (loadVersusTargetEvent != null)
        {
            loadVersusTargetEvent(result, mode, startIndex, endIndex, versusTargetData);
        }
    }

    private void OnLoadVersusCharStatus(bool result, GameVersusCharStatusData versusCharStatusData)
    {
        if (loadVersusCharStatusEvent != null)
        {
            loadVersusCharStatusEvent(result, versusCharStatusData);
        }
    }

    private void OnStartVersusPVP(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList)
    {
        if (startVersusPVPEvent != null)
        {
            startVersusPVPEvent(result, statusCode, versusDataList);
        }
    }

    /// <summary>
    /// Echoes versusBoxId, so a handler can tell which reward box the reply belongs to.
    /// </summary>
    private void OnEndVersusPVPRewardBox(bool result, int statusCode, int versusBoxId, Dictionary<string, GameConnectionData> versusDataList)
    {
        if (endVersusPVPRewardBoxEvent != null)
        {
            endVersusPVPRewardBoxEvent(result, statusCode, versusBoxId, versusDataList);
        }
    }

    private void OnEndVersusPVPPaidBox(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList)
    {
        if (endVersusPVPPaidBoxEvent != null)
        {
            endVersusPVPPaidBoxEvent(result, statusCode, versusDataList);
        }
    }

    private void OnProcessMessageFlag(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList)
    {
        if (processMessageFlagEvent != null)
        {
            processMessageFlagEvent(result, processMessageFlagDataList);
        }
    }

    private void OnCheckMessageFlag(bool result, uint messageFlag)
    {
        if (checkMessageFlagEvent != null)
        {
            checkMessageFlagEvent(result, messageFlag);
        }
    }

    private void OnLoadAchievement(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList)
    {
        if (loadAchievementEvent != null)
        {
            loadAchievementEvent(result, loadAchievementDataList);
        }
    }

    private void OnOrder360Product(bool result, string payMethod, string productIdentifier, GameOrder360Data order360Data)
    {
        if (order360ProductEvent != null)
        {
            order360ProductEvent(result, payMethod, productIdentifier, order360Data);
        }
    }

    /// <summary>
    /// Passes the token string returned for the author code to subscribed handlers.
    /// </summary>
    private void On360AuthorCodeToToken(bool result, string token)
    {
        if (on360AuthorCodeToTokenEvent != null)
        {
            on360AuthorCodeToTokenEvent(result, token);
        }
    }
}
