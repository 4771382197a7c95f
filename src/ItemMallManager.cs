/*
 * Runs Android in-app purchasing as a persistent Unity singleton. It works through one of several
 * payment providers: Google Play billing, the 360, CM and Unicom VAC plugins, or the 168 and MOL
 * order screens. A purchase requested while billing is down is queued, and Update then walks
 * shopStep through STOP, WAIT_INIT, FINISH_INIT and the billing-availability steps to IDLE, where
 * it replays queued requests one per frame. Server work goes out through static events for order
 * creation, order validation and Google receipt validation, and the matching result methods carry
 * the flow on, alongside the plugin callbacks subscribed in Start. Outcomes reach the game through
 * purchasedEvent, purchaseFailEvent, purchaseCancelEvent and refundedEvent, and the last few
 * status lines are kept for DrawGUI.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ItemMallManager : MonoBehaviour {

    /// <summary>
    /// The step that Update and every callback switch on. A callback normally acts only when the
    /// current step matches the step it expects, so a late or duplicate callback is ignored or only
    /// logged.
    /// </summary>
    public enum ShopStepEnum {
        STOP = 0,                   // UNAVAILABLE后等待一段时间再支付用
        UNAVAILABLE,                // 初始化不可用（接近FAILED_END）
        FAILED_END,                 // 初始化失败（只能忽略本次购买）
        WAIT_INIT,                  // 等待初始化
        FINISH_INIT,                // 初始化完成
        WAIT_BILLING_AVAILABLE,     // 等待购买可用性
        FINISH_BILLING_AVAILABLE,   // 购买可用性完成
        WAIT_PRODUCT_LIST,          // 等待产品列表
        FINISH_PRODUCT_LIST,        // 产品列表完成
        WAIT_VALIDATE_STORED_RECEIPT, // 等待检测原有交易记录（购买过且没有finish的交易）
        FINISH_VALIDATE_STORED_RECEIPT, // 检测原有交易记录完成
        IDLE,                       // IAP等待状态
        WAIT_RESTORE_TRANSACTION,   // IAP等待状态（restoreTransaction，变FINISH_BILLING_AVAILABLE）
        FINISH_RESTORE_TRANSACTION, // 之前申请了Transaction恢复所以直接转IDLE
        WAIT_PURCHASE,              // IAP等待状态（确认购买否）
        VALIDATE_PURCHASE,          // 确认是否购买
        WAIT_VALIDATE_PURCHASE,     // IAP等待状态（确认购买否，变FINISH_INIT）
        FINISH_VALIDATE_PURCHASE,   // 确认购买成功
        FINISH_PURCHASE,            // IAP交易完成（变IDLE）
        WAIT_VALIDATE_NEW_RECEIPT,  // XCode4.6 IAP等待状态（验证新的paymentTransaction）
        FINISH_VALIDATE_NEW_RECEIPT // XCode4.6 IAP等待状态（验证新的paymentTransaction，退钱）
    };
    // IAP产品id分开是因为不同的concrete product要对应苹果网站上不同product列表
    public static string gameIdentifier = GameConfig.GameIdentifier;

    public static string productPrefix = gameIdentifier + ".";
    private const bool VALIDATE_RECEIPT_IN_SANDBOX_SERVER = false;
    private const float CONNECT_SERVER_DELAY = 3.0f; // 轮诊模式调这个值
    private const float VALIDATE_PAY_RESULT_DELAY = 9.0f; // 轮诊模式调这个值
    /// <summary>
    /// Number of retries allowed by validatePaidDelegateEvent after the first failed validation.
    /// </summary>
    private const float VALIDATE_PAY_TRY = 3;
    /// <summary>
    /// Despite its note, this works as the "provider initialised" flag. billingSupportedEvent sets
    /// it during WAIT_INIT, FINISH_INIT reads it, STOP skips straight to FINISH_INIT while it is
    /// true, and MsgStopBillingService clears it.
    /// </summary>
    private bool initTest = false; // IOS LINK临时调试用
    /// <summary>
    /// Set by billingSupportedEvent only while in WAIT_BILLING_AVAILABLE, and read by FINISH_INIT
    /// and FINISH_BILLING_AVAILABLE. MsgStopBillingService resets it, so each restart checks
    /// availability again.
    /// </summary>
    private bool canMakePayments = false;

    /// <summary>
    /// Public and changed from many callbacks, so the Update switch always acts on whatever the
    /// last callback left here.
    /// </summary>
    public ShopStepEnum shopStep;
    /// <summary>
    /// Realtime stamp of the last step change. Update uses it for the 3-second wait in STOP, the
    /// one-frame delay in VALIDATE_PURCHASE and the 120-second idle shutdown.
    /// </summary>
    private float shopStepTime; // for timeout
    /// <summary>
    /// Pending restore request. MsgRestoreCompleteTransaction sets it when billing is down, and the
    /// IDLE step replays it once the queue is empty.
    /// </summary>
    private bool restoreTransaction = false;

    /// <summary>
    /// Copied from GameConfig in Awake on every load rather than kept by Unity serialization.
    /// </summary>
    [NonSerialized]
    public ItemMallManager.AndroidPayMethod androidPayMethod;

    public enum AndroidPayMethod
    {
        GOOGLE_MARKET,
        PAY_360,
        PAY_CM,
        PAY_FUNIMAX,
        PAY_FUNIMAX_MYCARD,
        PAY_VAC,
        PAY_168,
        PAY_GAMEVIEW_GOOGLE,
        PAY_GAMEVIEW_MOL
    }

    public enum IOSPayMethod
    {
        APPLE_STORE,
        IOS_91PAY
    }

    ///////// product restore 360
    public static List<string> requestProductTitle = new List<string>();
    //////////////////
    public static List<string> requestProductIdentifiers = new List<string>();
    /// <summary>
    /// Parallel lists filled by outside code: entry i of the title and consumable lists belongs to
    /// entry i of requestProductIdentifiers. The STOP step will not start billing until the
    /// identifier list is non-empty.
    /// </summary>
    public static List<bool> requestProductIsConsumable = new List<bool>();

    //MSG
    public delegate void MsgReceiptValidateDelegate(string param);
    public static event MsgReceiptValidateDelegate receiptValidateEvent;

    /// <summary>
    /// Raised by purchaseSuccessful with a null receipt and a quantity of 1.
    /// </summary>
    public delegate void MsgProductPurchasedDelegate(string productIdentifier, string receipt, int quantity);
    public static event MsgProductPurchasedDelegate purchasedEvent;

    public delegate void MsgProductPurchaseCancelDelegate(string pram);
    public static event MsgProductPurchaseCancelDelegate purchaseCancelEvent;

    public delegate void MsgProductPurchaseFailDelegate(string pram);
    public static event MsgProductPurchaseFailDelegate purchaseFailEvent;

    public delegate void MsgProductRefundedDelegate(string param);
    public static event MsgProductRefundedDelegate refundedEvent;

    /// <summary>
    /// The payMethod argument is one of "GVONE", "GIAP", "CMPay", "VACPay" or "360Pay", and
    /// extraFlag carries the 360 authorization code or null. The answer comes back through
    /// orderProductResult or order360ProductResult.
    /// </summary>
    public delegate void MsgRequestOrderProductDelegate(string payMethod, string productIdentifier, string extraFlag);
    public static event MsgRequestOrderProductDelegate requestOrderProductEvent;

    /// <summary>
    /// Raised with the order id from a 360 or CM success. validateOrderProductResult then ends the
    /// purchase.
    /// </summary>
    public delegate void MsgRequestValidateOrderProductDelegate(string orderGuid);
    public static event MsgRequestValidateOrderProductDelegate requestValidateOrderProductEvent;

    /// <summary>
    /// Raised with a Google purchase's original JSON and signature, for a new purchase or an owned
    /// one found at startup. validateOrderGoogleProductResult carries the result back.
    /// </summary>
    public delegate void MsgRequestValidateGoogleOrderProductDelegate(string purchaseInfo, string signature);
    public static event MsgRequestValidateGoogleOrderProductDelegate requestValidateGoogleOrderProductEvent;

    /// <summary>
    /// Set by the first Awake and cleared only by that same instance's OnDestroy.
    /// </summary>
    private static ItemMallManager _instance = null; // 真实单例
    public static ItemMallManager Instance {
        get { return _instance; }
    }
    /// <summary>
    /// A second copy destroys its own GameObject and returns before touching shared state. The
    /// first copy becomes the instance and survives scene loads.
    /// </summary>
    void Awake() {
        if (_instance != null) {
            GameObject.Destroy(gameObject);
            return;
        }
        _instance = this;
        // Renames the GameObject to the class name, so every surviving manager carries the same
        // object name.
        gameObject.name = this.GetType().ToString();
        DontDestroyOnLoad (this);
        androidPayMethod = GameConfig.androidPayMethod;
        // Picks which stored string Update later turns into the Google Play key. The GameView
        // server shares the CHT string, and any other server leaves encAndroidKey empty.
        if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_FUNIMAX)
        {
            encAndroidKey = funimaxEncAndroidKey;
        }
        else if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CHT_GOOGLE_PLAY)
        {
            encAndroidKey = chtEncAndroidKey;
        }
        else if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CHS_GOOGLE_PLAY)
        {
            encAndroidKey = chsEncAndroidKey;
        }
        else if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_GAMEVIEW_GOOGLE_PLAY)
        {
            encAndroidKey = chtEncAndroidKey;
        }

        // For CM payments the plugin is initialised here, and its background-music answer also
        // decides sound effects. Both settings are written to PlayerPrefs as 1 or 0 and saved.
        if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM)
        {
            UnityCMPlugin.init();
            GameConfig.EnableBackgroundMusic = UnityCMPlugin.isBackgroundMusicEnable(GameConfig.EnableBackgroundMusic);
            GameConfig.EnableSoundEffect = GameConfig.EnableBackgroundMusic;
            PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic ? 1 : 0);
            PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
    // Use this for initialization
    private static bool _staticInited = false;

    /// <summary>
    /// Subscribes to every provider's callbacks whatever the pay method; only the active provider
    /// raises them. It also puts the machine in UNAVAILABLE and creates delayPurchaseQueue, which
    /// every purchase, stop and 360 login path uses.
    /// </summary>
    void Start () {

        if (!_staticInited) {
            _staticInited = true;

        }

        // The 360, CM and VAC failure and cancel events share the generic purchaseFailed and
        // purchaseCancelled handlers, so those handlers cannot tell which provider called.
        GoogleIABManager.billingSupportedEvent += g_billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += g_billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        Unity360PluginMsgManager.onAuthorizationCodeEvent += login360AuthorCode;
        Unity360PluginMsgManager.paySuccessfulEvent += purchase360Successful;
        Unity360PluginMsgManager.payCancelledEvent += purchaseCancelled;
        Unity360PluginMsgManager.payFailedEvent += purchaseFailed;
        UnityCMPluginMsgManager.purchaseOKEvent += purchaseCMSuccessful;
        UnityCMPluginMsgManager.purchaseCancelEvent += purchaseCancelled;
        UnityCMPluginMsgManager.purchaseFailEvent += purchaseFailed;
        UnicomVACPluginMsgManager.purchaseOKEvent += purchaseSuccessful;
        UnicomVACPluginMsgManager.purchaseFailEvent += purchaseCancelled;
        UnicomVACPluginMsgManager.purchaseCancelEvent += purchaseFailed;

        initTest = false;
        shopStep = ShopStepEnum.UNAVAILABLE;
        shopStepTime =  Time.realtimeSinceStartup;
        lastLogMessageTime = Time.time;
        delayPurchaseQueue = new List<string>();
    }

    /// <summary>
    /// Only the registered instance unsubscribes, matching Start. A duplicate destroyed in Awake
    /// leaves the singleton's subscriptions alone.
    /// </summary>
    void OnDestroy() {
        if (_instance != this) {
            return;
        }
        _instance = null;
        GoogleIABManager.billingSupportedEvent -= g_billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= g_billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        Unity360PluginMsgManager.onAuthorizationCodeEvent -= login360AuthorCode;
        Unity360PluginMsgManager.paySuccessfulEvent -= purchase360Successful;
        Unity360PluginMsgManager.payCancelledEvent -= purchaseCancelled;
        Unity360PluginMsgManager.payFailedEvent -= purchaseFailed;
        UnityCMPluginMsgManager.purchaseOKEvent -= purchaseCMSuccessful;
        UnityCMPluginMsgManager.purchaseCancelEvent -= purchaseCancelled;
        UnityCMPluginMsgManager.purchaseFailEvent -= purchaseFailed;
        UnicomVACPluginMsgManager.purchaseOKEvent -= purchaseSuccessful;
        UnicomVACPluginMsgManager.purchaseFailEvent -= purchaseCancelled;
        UnicomVACPluginMsgManager.purchaseCancelEvent -= purchaseFailed;
    }

    /// <summary>
    /// Per-server stored strings. Awake copies one of them into encAndroidKey, and the STOP step
    /// transforms it into the key passed to GoogleIAB.init.
    /// </summary>
    private string chsEncAndroidKey = "nmBlbGtnoLKDLHGLTDD=DDFJTDC@r<G5Rj`|TDD@bFFNLHGLu7|O`h@PIpr2_2.c7CjNB*nhqDH5Ih\u007F1R@acss}4Hb`qcJ<L]Av@o\\pSiLW\\@bKq2N\u007FF_=P404U\u007FgMg}3wUBRWKF]pLKrikid<Fd3raHbfrFmDwfDiunGU1]\u007FQo_106B\\p73k4KL\\KR1tOWlBGJ@CnbDJaUJfI|5]MsubgLom}2n@]bnV]tRI73\u007F]tKjD|2Qp@aD7t2tudkkPSmSmwDQ_uLAAhNDM@wtQfvoRbq<l4sfAnh]gkf\u007Ficoq7mdvR2o5ULkL.vio\\=j5_6WTFoSCVTM_sR\u007Fc72dbpLhm}\u007F}7S*M0Qo0}BBwI7L12SdWQHkf6Fu.k|w=S70Vso4DSTDD=DDFJTDGDr3AL";
    private string chtEncAndroidKey = "nmBlbGtnoLKDLHGLTDD=DDFJTDC@r<G5Kko.TDD@bFFNLHGL64@RSaNrpNfLkTLKT4pHW5_FI1GVlKIW]HhFJPF1]kW@ioAqlR}l3sR7\\W\\jC}uh*Wi\u007FrgN}Wm3I=PUgs@WAO56V0]jN6WR=RwpfJiwiAn2i\\6Tb2DvBvuldC_QFiQ\\jqBMLS12FIWMfm`@hGCvP`5J.\u007F1_M4}4hTRFq72PVfD]wjMQ0K@<d3.F*.fmOr=Mljs4@*VJ7\u007FOoWmSobR*U|D5KnvpqtO.ukG@U_V|3nQ1TBruq}0fbF_sH2ABLQFttD5`315=aPkq]s|}wkPVB6M0a0PSDf3\\3LB|_\\gbh7IDatN2wJm\u007F7`F40||Ps]]ww.]wnsC5so_U2\u007FsL=qTDD=DDFJTDGDroAL";
    private string funimaxEncAndroidKey = "nmBlbGtnoLKDLHGLTDD=DDFJTDC@r<G5ImIBTDD@bFFNLHGLLK_d|IH0LbPCmU|j4RiJwSRAwt7W7<aitG\\1u]m.g]ld*DnaFS\u007Fu4sUg]v]am@_a.rSVa`3B`]DJDc1PD5|OUADuS_UTPLIwM5TV@wOdf0d4IVtjbCIv1i=03`]ShRKG4.\u007FQ4TOtCb@MSD0J|Vp1wJA@tLnsg_uHDDhS*Fnu@v7n.\u007F]dD4a@qF\u007Fub5i\\nI5p7qa0kDqC1w]<Kmv\\MKwm.\\T\u007FIC5j.K5t*O<6WmWhKCGlG3rHL<RqatV0u*TPnQd]Uod6gLvcILq0ba75vwFlDICg4sNDnNRu`7P65`}M=\u007FvUD2Tm|@\\`NFG]p\u007F\\a}KT3D6O2jKgi21v1IvB\\TDD=DDFJTDGDTAAL";
    private string gameview1EncAndroidKey = "nmBlbGtnoLKDLHGLTDD=DDFJTDC@r<G5n0fMTDD@bFFNLHGLS@TvOuI=@3v3\\]K02c`\u007FHg2WMB2.5AsQL.utc\u007F5D\u007FvVv1OGth}rMabh4`aS=iK7`kWhmLrtwJ}3VvuVQk*AJbdNl52lnUSpdh=\\KHNvQt|04sPa75J3|_rNg}NVf\u007Funq5.GOu}gblP}2g5PPiaPLGFOlS.\\n6\\BILrH\\6K5j|jM1\u007FI*U@5L3SbVrn`<Vo0KlLjoC=Ba6P<]1dLgu7DIpl1G\u007FTSwOAO4]F3fMU53n\\l2Drn]]32Ca`1}a5WQm\\}g=uV@J7IOI*|rNnh0wA0mV7UAqiwdb@pcKV\\6=LtQWUip]305qr\\15vs7DBUFiWWomo\u007FBOB<0NPk]n6pKa00000000TDGDrbAL";

    /// <summary>
    /// Holds the string chosen in Awake and stays empty when the server ID matched none of the
    /// handled servers.
    /// </summary>
    private string encAndroidKey = string.Empty;
    /// <summary>
    /// Number of characters the STOP step produces from encAndroidKey.
    /// </summary>
    private int androidKeyLen = 392;
    /// <summary>
    /// Owned Google purchases reported by the inventory query, waiting for server validation and
    /// consumption. The head is validated first and removed in validateOrderGoogleProductResult.
    /// </summary>
    private List<GooglePurchase> googlePurchaseList = new List<GooglePurchase>();

    // Update is called once per frame
    void Update () {
        // Steps without a case here, such as WAIT_INIT, WAIT_PURCHASE or WAIT_RESTORE_TRANSACTION,
        // stay put until a callback or a result method moves them on.
        switch (shopStep) {
            // STOP is entered from UNAVAILABLE by a purchase or restore request.
            case ShopStepEnum.STOP: {
                    // When initialisation already succeeded, it skips straight to the post-init
                    // checks.
                    if (initTest ) {
                        shopStep = ShopStepEnum.FINISH_INIT;
                        shopStepTime = Time.realtimeSinceStartup;

                    } else if (Time.realtimeSinceStartup > shopStepTime+CONNECT_SERVER_DELAY && requestProductIdentifiers.Count > 0){ // 复数product id时添加的判断(init凑出一个非空列表)
                        // Starts provider initialisation, but only after CONNECT_SERVER_DELAY
                        // seconds in STOP and once product ids exist. For example, a request at
                        // t=100 stamps 97, so the check 100 > 97+3 first passes on the next frame.
                        shopStep = ShopStepEnum.WAIT_INIT;
                        shopStepTime = Time.realtimeSinceStartup;
                        LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,0));// WAIT_INIT
                    // Google reports initialisation asynchronously through g_billingSupportedEvent
                    // or g_billingNotSupportedEvent.
                    if (androidPayMethod == AndroidPayMethod.GOOGLE_MARKET) {
                            char[] pwd = new char[androidKeyLen];
                            for (int i = 0; i < androidKeyLen; i++)
                            {
                                // Reads the stored string out of order (index i^13, so i=0 reads
                                // index 13 and i=13 reads index 0) and XORs each character with 5.
                                // Because i^13 reaches 399 at i=386, encAndroidKey must hold at
                                // least 400 characters here.
                                pwd[i] = (char)(encAndroidKey[i ^ 13] ^ 5);
                            }
                            string key = new string(pwd);
                            GoogleIAB.init(key);
                            // Signature checking is left to the server through
                            // requestValidateGoogleOrderProductEvent rather than done by the
                            // plugin.
                            GoogleIAB.setAutoVerifySignatures(false);

                        } else {

                            // These providers have no asynchronous support check. Calling
                            // billingSupportedEvent(true) while in WAIT_INIT sets initTest and
                            // moves straight to FINISH_INIT.
                            if (androidPayMethod == AndroidPayMethod.PAY_360) {
                                Unity360Plugin.init();
                                billingSupportedEvent(true);
                            }
                            if (androidPayMethod == AndroidPayMethod.PAY_CM) {
                                UnityCMPlugin.init();
                                billingSupportedEvent(true);

                            }
                            if (androidPayMethod == AndroidPayMethod.PAY_VAC)
                            {
                                UnicomVACPlugin.init();
                                billingSupportedEvent(true);
                            }
                        // The 168 and MOL flows skip the init and availability checks and go
                        // directly to IDLE, with initTest set so a later STOP skips to
                        // FINISH_INIT.
                        if (androidPayMethod == AndroidPayMethod.PAY_168)
                        {
                            Debug.Log("--PLAY168 SHOP--");
                            initTest = true;
                            shopStep = ShopStepEnum.IDLE;
                            shopStepTime = Time.realtimeSinceStartup;
                        }
                        if (androidPayMethod == AndroidPayMethod.PAY_GAMEVIEW_MOL)
                        {
                            Debug.Log("--MOL SHOP--");
                            initTest = true;
                            shopStep = ShopStepEnum.IDLE;
                            shopStepTime = Time.realtimeSinceStartup;
                        }
                    }
                    }
                    break;
                }
            // FINISH_INIT branches on the outcome recorded by billingSupportedEvent.
            case ShopStepEnum.FINISH_INIT: {
                    if (!initTest) {
                        // FAILED_END is terminal for the shown paths: MsgRequestPurchase only logs
                        // there, and MsgStopBillingService returns without changing it. Queued
                        // purchases and a pending restore are dropped.
                        shopStep = ShopStepEnum.FAILED_END;
                    shopStepTime = Time.realtimeSinceStartup;
                        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 4),false)); // FINISH_INIT
                        delayPurchaseQueue.Clear();
                        restoreTransaction = false;
                } else {
                        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 4), true)); // FINISH_INIT
                    
                    // Skips the availability check when payments were already confirmed.
                    if (canMakePayments) {
                            shopStep = ShopStepEnum.FINISH_BILLING_AVAILABLE;
                        shopStepTime = Time.realtimeSinceStartup;
                    } else {
                        shopStep = ShopStepEnum.WAIT_BILLING_AVAILABLE;
                        shopStepTime = Time.realtimeSinceStartup;
                            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 1)); // WAIT_BILLING_AVAILABLE
                        if (androidPayMethod == AndroidPayMethod.GOOGLE_MARKET) {
                                // For Google the inventory query is the availability check: its
                                // success calls billingSupportedEvent(true) and also returns any
                                // owned, unconsumed purchases.
                                GoogleIAB.queryInventory (requestProductIdentifiers.ToArray ());

                            } else {
                            if (androidPayMethod == AndroidPayMethod.PAY_360) {
                                    billingSupportedEvent(true);
                                }
                            if (androidPayMethod == AndroidPayMethod.PAY_CM) {
                                    billingSupportedEvent(true);
                                }
                                if (androidPayMethod == AndroidPayMethod.PAY_VAC)
                                {
                                    billingSupportedEvent(true);
                                }
                            }
                        }
                    }
                    break;
                }
            // An unavailable result falls back to UNAVAILABLE rather than FAILED_END, so the next
            // purchase request restarts the whole cycle.
            case ShopStepEnum.FINISH_BILLING_AVAILABLE: {
                    if (!canMakePayments) {
                        shopStep = ShopStepEnum.UNAVAILABLE;
                        shopStepTime = Time.realtimeSinceStartup;
                        LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,9)); // FINISH_BILLING_AVAILABLE.failed
                        delayPurchaseQueue.Clear();
                        restoreTransaction = false;
                    } else {
                        shopStep = ShopStepEnum.IDLE;
                        shopStepTime = Time.realtimeSinceStartup;
                        LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 5)); // FINISH_BILLING_AVAILABLE.OK
                    }
                    break;
                }
            // FINISH_VALIDATE_PURCHASE, FINISH_RESTORE_TRANSACTION and FINISH_PURCHASE all settle
            // to IDLE one frame later and restamp the time, which restarts the idle timeout.
            case ShopStepEnum.FINISH_VALIDATE_PURCHASE: {
                    shopStep = ShopStepEnum.IDLE;
                    shopStepTime = Time.realtimeSinceStartup;

                    break;
                }
            // Checks owned Google purchases one at a time. The time test keeps each check on a
            // later frame than the step change that led here.
            case ShopStepEnum.VALIDATE_PURCHASE:
                {
                    if (Time.realtimeSinceStartup > shopStepTime)
                    {
                        // With nothing left to check, the machine returns to IDLE through
                        // FINISH_VALIDATE_PURCHASE.
                        if (googlePurchaseList.Count == 0)
                        {
                            shopStep = ShopStepEnum.FINISH_VALIDATE_PURCHASE;
                            shopStepTime = Time.realtimeSinceStartup;
                            break;
                        }
                        // Only the head purchase is sent. Its result, through
                        // validateOrderGoogleProductResult and the consume callbacks, brings the
                        // machine back here for the next one.
                        shopStep = ShopStepEnum.WAIT_VALIDATE_PURCHASE; // WAIT_VALIDATE_PURCHASE
                        shopStepTime = Time.realtimeSinceStartup;
                        LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2));
                        if (androidPayMethod == AndroidPayMethod.GOOGLE_MARKET)
                        {
                            if (googlePurchaseList.Count > 0)
                            {
                                if (requestValidateGoogleOrderProductEvent != null)
                                {
                                    requestValidateGoogleOrderProductEvent(googlePurchaseList[0].originalJson, googlePurchaseList[0].signature);  // 确认产品是否购买OK
                                }
                                else
                                {
                                    // Without a validation handler, all pending owned purchases
                                    // are dropped and buying resumes.
                                    shopStep = ShopStepEnum.IDLE;
                                    shopStepTime = Time.realtimeSinceStartup;
                                    googlePurchaseList.Clear();
                                }
                            }
                        }
                    }
                }
                break;
            case ShopStepEnum.FINISH_RESTORE_TRANSACTION: {
                    shopStep = ShopStepEnum.IDLE;
                    shopStepTime = Time.realtimeSinceStartup;

                    break;
                }
            case ShopStepEnum.FINISH_PURCHASE: {
                    shopStep = ShopStepEnum.IDLE;
                    shopStepTime = Time.realtimeSinceStartup;

                    break;
                }

            // IDLE handles at most one queued item per frame, queued items before a pending
            // restore, and shuts billing down after 120 seconds without a step change.
            case ShopStepEnum.IDLE:
                {
                    if (delayPurchaseQueue.Count > 0)
                    {
                        string pid = delayPurchaseQueue[0];
                        delayPurchaseQueue.RemoveAt(0);
                        // "!STOP!" is the marker MsgStopBillingService queues when it is called
                        // mid-transaction.
                        if (pid.Equals("!STOP!"))
                        {
                            MsgStopBillingService();
                        }
                        else
                        {
                            MsgRequestPurchase(pid);
                        }
                    }
                    else if (restoreTransaction)
                    {
                        restoreTransaction = false;
                        MsgRestoreCompleteTransaction();
                    }
                    else if ((Time.realtimeSinceStartup - shopStepTime) > 2 * 60)
                    {
                        // Drops to UNAVAILABLE, so a later purchase goes through STOP and
                        // re-initialises.
                        MsgStopBillingService();
                    }
                }
                break;
        }
    }

    private List<string> logMessageList;
    private string concatLogMessage = string.Empty;
    const int MAX_RESULT_LIST = 4;
    const int MAX_LINE_LENGTH = 90;
    private float lastLogMessageTime;
    /// <summary>
    /// Draws the joined status lines for 10 seconds of game time after the last LogMessage call,
    /// over an optional half-transparent background.
    /// </summary>
    public void DrawGUI(Rect drawRect,Texture2D bg)
    {
        if (!string.IsNullOrEmpty(concatLogMessage) && (Time.time - lastLogMessageTime) < 10.0f)
        {
            if (bg != null)
            {
                GUIStyle tempGUIStyle = GUIMain.Instance.getGUIStyle();
                // Sets the background's stretch borders around its centre: a 64-pixel-wide texture
                // gets left 30 and right 34.
                int horizontalCutted = bg.width / 2;
                int verticalCutted = bg.height / 2;
                tempGUIStyle.border.left = horizontalCutted - 2;
                tempGUIStyle.border.top = verticalCutted - 2;
                tempGUIStyle.border.right = horizontalCutted + 2;
                tempGUIStyle.border.bottom = verticalCutted + 2;
                tempGUIStyle.normal.background = bg;
                Color tempBackgroundColor = Color.white;
                tempBackgroundColor.a = 0.5f;
                Color tempColor = GUI.color;
                GUI.color = tempBackgroundColor;
                GUI.Box(drawRect, string.Empty, tempGUIStyle);
                // Border and GUI.color are put back after the box, so later users of the style and
                // GUI state see their earlier values.
                tempGUIStyle.border = new RectOffset(0, 0, 0, 0);
                GUI.color = tempColor;
            }
            // The shared label style is switched to white, unwrapped text only for this draw, and
            // its previous wrap and colour are restored afterwards.
            bool keepNoWrap = GUIMain._upperLeftLabel.wordWrap;
            GUIMain._upperLeftLabel.wordWrap = false;
            Color tempLabelColor = GUIMain._upperLeftLabel.normal.textColor;
            Color tempColor2 = Color.white;
            GUIMain._upperLeftLabel.normal.textColor = tempColor2;
            GUI.Label(drawRect, concatLogMessage, GUIMain._upperLeftLabel);
            GUIMain._upperLeftLabel.normal.textColor = tempLabelColor;
            GUIMain._upperLeftLabel.wordWrap = keepNoWrap;
        }
    }
    public bool IsIdle()
    {
        return shopStep == ShopStepEnum.IDLE;
    }
    /// <summary>
    /// Keeps the last MAX_RESULT_LIST lines, dropping the oldest first, and refreshes the text and
    /// timestamp that DrawGUI shows.
    /// </summary>
    public void LogMessage(string logStr)
    {
        if (logMessageList == null)
        {
            logMessageList = new List<string>();
        }
        if (logMessageList.Count >= MAX_RESULT_LIST)
            logMessageList.RemoveAt(0);

        // Lines of MAX_LINE_LENGTH characters or more are cut to their first 90 characters, so a
        // 120-character message shows as 90.
        if (logStr.Length < MAX_LINE_LENGTH)
        {
            logMessageList.Add(logStr);
        }
        else
        {
            logMessageList.Add(logStr.Remove(MAX_LINE_LENGTH));
        }
        concatLogMessage = string.Join("\n", logMessageList.ToArray());
        lastLogMessageTime = Time.time;
    }
    /// <summary>
    /// Returns null for null input, the matching title for a known id, and any other string
    /// unchanged. The failure path relies on that last case to log plain error text as is.
    /// </summary>
    public string translateProductTitle(string productIdentifier) {
        if (productIdentifier == null)
        {
            return null;
        }

        for (int i = 0; i < requestProductIdentifiers.Count; ++i)
        {
            if(productIdentifier.Equals(requestProductIdentifiers[i]))
            {
                // Relies on requestProductTitle having an entry at every index of a matching
                // identifier.
                return requestProductTitle[i];
            }
        }

        return productIdentifier;
    }

    /// <summary>
    /// Linear search of requestProductIdentifiers. Unlike translateProductTitle, it expects a
    /// non-null id.
    /// </summary>
    public bool isValidProduct(string productIdentifier)
    {
        for (int i = 0; i < requestProductIdentifiers.Count; ++i)
        {
            if (productIdentifier.Equals(requestProductIdentifiers[i]))
            {
                return true;
            }
        }

        return false;
    }

    public bool isProductIdentifierConsumable(string productIdentifier)
    {
        // Stops at the shorter of the two lists, so an id beyond the flags list reports false.
        // With 5 ids and 3 flags, the id at index 4 gives false.
        for (int i = 0; i < requestProductIdentifiers.Count && i < requestProductIsConsumable.Count; ++i)
        {
            if (productIdentifier.Equals(requestProductIdentifiers[i]))
            {
                return requestProductIsConsumable[i];
            }
        }

        return false;
    }

    // Request a purchase.
    public void MsgRequestPurchase(string productIdentifier)
    {
        Debug.Log("MsgRequestPurchase " + productIdentifier);
        // A request while billing is shut down does not fail. It is queued, and the stamp is
        // backdated by CONNECT_SERVER_DELAY so STOP starts initialising on the next frame without
        // the usual wait.
        if (shopStep == ShopStepEnum.UNAVAILABLE)
        {
            shopStep = ShopStepEnum.STOP;
            shopStepTime = Time.realtimeSinceStartup - CONNECT_SERVER_DELAY;
            delayPurchaseQueue.Add(productIdentifier);
        }
        else if (shopStep == ShopStepEnum.FAILED_END) {
            // In FAILED_END the request is only answered with a log line and is not queued.
            bool canLogIn = false;
            if (!canLogIn) {
                LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 7)); // disable authentication
            }
        } else if (shopStep == ShopStepEnum.IDLE) {
            // Only IDLE starts a purchase. An unknown id is only logged and leaves the machine
            // idle.
            if (!isValidProduct(productIdentifier)) {
                LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 7)); // invalid product
            }
            else {
                LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 8), translateProductTitle(productIdentifier)));
                // WAIT_PURCHASE is left through purchaseSuccessful, purchaseFailed,
                // purchaseCancelled, purchaseRefunded, callPurchaseState, the order and validation
                // result methods, or consumePurchaseSucceededEvent.
                shopStep = ShopStepEnum.WAIT_PURCHASE;
                shopStepTime = Time.realtimeSinceStartup;
                if (androidPayMethod == AndroidPayMethod.PAY_168)
                {
                    Debug.Log("call payment");
                    // The 168 and MOL flows hand the order to scene objects found by name, so
                    // those objects must exist. callPurchaseState then reports the result.
                    Play168UI mf168 = GameObject.Find("Play168Object").GetComponent<Play168UI>();
                    mf168.OnOrderDetail(productIdentifier);
                }
                else if (androidPayMethod == AndroidPayMethod.PAY_GAMEVIEW_MOL)
                {
                    Debug.Log("call payment");
                    MFaceUI mfgame1 = GameObject.Find("MGameObject").GetComponent<MFaceUI>();
                    mfgame1.OnOrderDetail(productIdentifier);
                }
                else if (androidPayMethod == AndroidPayMethod.GOOGLE_MARKET)
                {
                    if (requestOrderProductEvent != null)
                    {
                        // Google orders are first created through the server handler.
                        // orderProductResult then starts the store purchase with the returned
                        // order id.
                        if (GameConfig.MGAME_LOGIN_DOOR)
                        {
                            requestOrderProductEvent("GVONE", productIdentifier, null);
                        }
                        else
                        {
                            requestOrderProductEvent("GIAP", productIdentifier, null);
                        }
                    }
                    else
                    {
                        // With no order handler the attempt is cancelled, which moves
                        // WAIT_PURCHASE to FINISH_PURCHASE and then IDLE.
                        purchaseCancelled("order failed: no handler");
                    }
                }
                else
                {
                    if (androidPayMethod == AndroidPayMethod.PAY_360)
                    {
                        // The 360 flow parks the product id in the queue during login. Update does
                        // not pop it because the step is WAIT_PURCHASE, and login360AuthorCode
                        // takes it.
                        delayPurchaseQueue.Add(productIdentifier);

                        Unity360Plugin.login();
                    }
                    if (androidPayMethod == AndroidPayMethod.PAY_CM)
                    {
                        if (requestOrderProductEvent != null)
                        {
                            requestOrderProductEvent("CMPay", productIdentifier, null);
                        }
                        else
                        {
                            purchaseCancelled("order failed: no handler");
                        }
                    }
                    if (androidPayMethod == AndroidPayMethod.PAY_VAC)
                    {
                        if (requestOrderProductEvent != null)
                        {
                            requestOrderProductEvent("VACPay", productIdentifier, null);
                        }
                        else
                        {
                            purchaseCancelled("order failed: no handler");
                        }
                    }
                }
            }
        } else if (shopStep == ShopStepEnum.STOP && !canMakePayments) {
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 9));
        } else {
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 12));
        }
    } // MsgRequestPurchase

    void g_billingSupportedEvent()
    {
        billingSupportedEvent(true);
    }

    void g_billingNotSupportedEvent(string error)
    {
        Debug.Log(error);
        billingSupportedEvent(false);
    }

    /// <summary>
    /// The meaning depends on the step. In WAIT_INIT it records whether init succeeded, and in
    /// WAIT_BILLING_AVAILABLE whether payments are possible. In any other step it only logs.
    /// </summary>
    void billingSupportedEvent(bool isSupported) {
        if (shopStep == ShopStepEnum.WAIT_INIT) {
             initTest = isSupported;
             shopStep = ShopStepEnum.FINISH_INIT;
             shopStepTime = Time.realtimeSinceStartup;
         }
         else if (shopStep == ShopStepEnum.WAIT_BILLING_AVAILABLE) {
             canMakePayments = isSupported;
             shopStep = ShopStepEnum.FINISH_BILLING_AVAILABLE;
             shopStepTime = Time.realtimeSinceStartup;
        }
        else {
            LogMessage("billingSupportedEvent " + isSupported);
        }
    }

    void purchaseFailed(string error) {
        // The error text is passed through translateProductTitle, so a product id is logged as its
        // title and other text is logged unchanged.
        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 15), translateProductTitle(error)));
        if (shopStep == ShopStepEnum.WAIT_PURCHASE) {
            shopStep = ShopStepEnum.FINISH_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
        if (purchaseFailEvent != null) {
            purchaseFailEvent(error);  // 购买失败
        }

    } // purchaseFailed

    /// <summary>
    /// The step advances only from WAIT_PURCHASE, but listeners are told in any step.
    /// </summary>
    void purchaseCancelled(string productIdentifier) {
        LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 10));// purchase cancelled
        if (shopStep == ShopStepEnum.WAIT_PURCHASE) {
            shopStep = ShopStepEnum.FINISH_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
        if (purchaseCancelEvent != null) {
            purchaseCancelEvent(productIdentifier);  // 购买取消

        }
    }

    /// <summary>
    /// 订单的产品检测回调函数
    /// </summary>
    /// <param name="productIdentifier">Product identifier.</param>
    void validatePaidDelegateEvent(string productIdentifier, string orderNo, string transNo, int validate)
    {
        // Acts only while in WAIT_VALIDATE_PURCHASE and first moves to WAIT_PURCHASE so that
        // purchaseFailed or purchaseSuccessful can close the attempt.
        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 1), (validate == 1)));
        if (shopStep == ShopStepEnum.WAIT_VALIDATE_PURCHASE)
        {
            shopStep = ShopStepEnum.WAIT_PURCHASE;
            if (validate == 0)
            {
                // After a failed check it retries up to VALIDATE_PAY_TRY times. With the count at
                // 0, 1 and 2 it reports failure and goes back to VALIDATE_PURCHASE; the fourth
                // failure finds 3, reports the final failure and resets the count.
                if (validateTryCount >= VALIDATE_PAY_TRY)
                {
                    purchaseFailed(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 3),false));
                    validateTryCount = 0;
                }
                else
                {
                    purchaseFailed(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2));
                    // Overrides the FINISH_PURCHASE just set by purchaseFailed so the check runs
                    // again.
                    shopStep = ShopStepEnum.VALIDATE_PURCHASE;
                    shopStepTime = Time.realtimeSinceStartup;

                    validateTryCount++;
                }
            }
            else
            {
                purchaseSuccessful(productIdentifier);
            }
        }
    }

    /// <summary>
    /// 通过产品检测完成后的交易回调
    /// </summary>
    /// <param name="productIdentifier">Product identifier.</param>
    int validateTryCount = 0;
    /// <summary>
    /// Each success is reported as a single unit with no receipt.
    /// </summary>
    void purchaseSuccessful(string productIdentifier) {
        int quantity = 1;
        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 11), translateProductTitle(productIdentifier)));
        if (shopStep == ShopStepEnum.WAIT_PURCHASE) {
            shopStep = ShopStepEnum.FINISH_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
        if (purchasedEvent != null) {

            purchasedEvent(productIdentifier, null, quantity);  // 认证通过
        }
    } // purchaseSuccessful

    void purchaseRefunded(string productIdentifier) {
        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 22), translateProductTitle(productIdentifier)));
        if (shopStep == ShopStepEnum.WAIT_PURCHASE) {
            shopStep = ShopStepEnum.FINISH_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
        if (refundedEvent != null) {
            refundedEvent(productIdentifier);
        }
    } // purchaseRefunded

    /// <summary>
    /// Update has no case for WAIT_RESTORE_TRANSACTION. This method and restoreTransactionsFinished
    /// move it on to FINISH_RESTORE_TRANSACTION and then IDLE.
    /// </summary>
    void restoreTransactionsFailed(string error) {
        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 20), error));
        if (shopStep == ShopStepEnum.WAIT_RESTORE_TRANSACTION) {
            shopStep = ShopStepEnum.FINISH_RESTORE_TRANSACTION;
            shopStepTime = Time.realtimeSinceStartup;
        }
    } // restoreTransactionsFailed

    void restoreTransactionsFinished() {
        if (shopStep == ShopStepEnum.WAIT_RESTORE_TRANSACTION) {
            shopStep = ShopStepEnum.FINISH_RESTORE_TRANSACTION;
            shopStepTime = Time.realtimeSinceStartup;
        }
    } // restoreTransactionsFinished

    /// <summary>
    /// Restores only apply to Google Play. When billing is down, the request is remembered and the
    /// start-up cycle begun, and IDLE replays it.
    /// </summary>
    public void MsgRestoreCompleteTransaction()
    {
        if (androidPayMethod != ItemMallManager.AndroidPayMethod.GOOGLE_MARKET)
        {
            return;
        }
        if (shopStep == ShopStepEnum.UNAVAILABLE) {
            shopStep = ShopStepEnum.STOP;
            shopStepTime = Time.realtimeSinceStartup - CONNECT_SERVER_DELAY;
            restoreTransaction = true;
        }
        else if (shopStep == ShopStepEnum.IDLE) {
            shopStep = ShopStepEnum.WAIT_RESTORE_TRANSACTION;
            shopStepTime = Time.realtimeSinceStartup;
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 19)); // MsgRestoreCompleteTransaction
        } else if (shopStep == ShopStepEnum.STOP && !canMakePayments) {
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,9));
        } else {
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,12));
        }
    } // MsgRestoreCompleteTransaction

    // Request to stop billing service.
    public void MsgStopBillingService() {
        // Already stopped states need nothing.
        if (shopStep == ShopStepEnum.STOP || shopStep == ShopStepEnum.UNAVAILABLE || shopStep == ShopStepEnum.FAILED_END) {
            return;
        } else if (shopStep == ShopStepEnum.IDLE) {
            // An idle service is shut down at once: Google's service is unbound, and both flags
            // are cleared so the next start repeats init and the availability check.
            shopStep = ShopStepEnum.UNAVAILABLE;
            shopStepTime = Time.realtimeSinceStartup;

            if (androidPayMethod == AndroidPayMethod.GOOGLE_MARKET) {
                LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,13)); // MsgStopBillingService
                GoogleIAB.unbindService();
            }
            canMakePayments = false;
            initTest = false;
        } else {
            // Mid-transaction the stop is deferred. IDLE picks the marker up after any purchases
            // queued before it.
            delayPurchaseQueue.Add("!STOP!");
        }
    } // MsgStopBillingService

    /// <summary>
    /// Created in Start. It holds product ids waiting for billing, the 360 product during login and
    /// "!STOP!" markers.
    /// </summary>
    private List<string> delayPurchaseQueue;

    /// <summary>
    /// True in every step where no provider operation is in progress: stopped, unavailable, failed
    /// or idle.
    /// </summary>
    public bool GetShopIdle() {
        return shopStep == ShopStepEnum.STOP || shopStep == ShopStepEnum.UNAVAILABLE || shopStep == ShopStepEnum.FAILED_END || shopStep == ShopStepEnum.IDLE;
    }

    /// <summary>
    /// Reports a purchase in progress, or an owned Google purchase queued for checking.
    /// </summary>
    public bool IsWaitingPurchase() {
        return shopStep == ShopStepEnum.WAIT_PURCHASE ||
            shopStep == ShopStepEnum.VALIDATE_PURCHASE;
    }

    /// <summary>
    /// Answer to requestOrderProductEvent for Google, CM and VAC. On success the step stays
    /// WAIT_PURCHASE until the provider's callback, and on failure the attempt ends.
    /// </summary>
    public void orderProductResult(bool result, string payMethod, string productIdentifier, string productName, string orderGuid, float priceUSD, float priceRMB) {
        if (result) {
            if (GameConfig.androidPayMethod == AndroidPayMethod.GOOGLE_MARKET) {
                    GoogleIAB.purchaseProduct(productIdentifier, orderGuid);
            }
            if (GameConfig.androidPayMethod == AndroidPayMethod.PAY_CM) {
                UnityCMPlugin.sendSms(productIdentifier, orderGuid);
            }
            if (GameConfig.androidPayMethod == AndroidPayMethod.PAY_VAC)
            {
                UnicomVACPlugin.purchase(productIdentifier, productName, priceRMB.ToString(), orderGuid);
            }
        }
        else {
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,21));
            shopStep = ShopStepEnum.FINISH_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
    } // orderProductResult

    /// <summary>
    /// Answer to the 360 order request. It forwards the server's order data to the 360 payment
    /// screen, and the result arrives through purchase360Successful or the shared failure and
    /// cancel handlers.
    /// </summary>
    public void order360ProductResult(bool result, string payMethod, string productIdentifier, GameOrder360Data order360Data)
    {
        if (result)
        {
            {
                Unity360Plugin.pay(order360Data._itemmallId, order360Data._accessToken, order360Data._username, order360Data._qihooUserId, order360Data._orderGuid, order360Data._productName, order360Data._priceRMB, order360Data._exchangeRate, order360Data._appName, order360Data._notifyUri, order360Data._appExt1, order360Data._appExt2);

            }
        }
        else
        {
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 21));
            shopStep = ShopStepEnum.FINISH_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
    }  // order360ProductResult

    /// <summary>
    /// The result is only logged; both outcomes end the purchase and return to IDLE.
    /// </summary>
    public void validateOrderProductResult(bool result, string productIdentifier) {
        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 3),result));
        //20150619 VAC SDK在充值成功回调中调服务器,客户端没有这个安排
        shopStep = ShopStepEnum.FINISH_PURCHASE;
        shopStepTime = Time.realtimeSinceStartup;
    } // validateOrderProductResult

    /// <summary>
    /// Callback from the 360 login started in MsgRequestPurchase. It needs a non-empty code and a
    /// parked product id to place the order with the code attached; otherwise it cancels and
    /// empties the whole queue.
    /// </summary>
    private void login360AuthorCode(string authorCode)
    {
        //用authorCode去服务器创建订单，返回orderData替换以下微端支付
        if (authorCode != null && authorCode.Length > 0 && delayPurchaseQueue.Count> 0)
        {
            string pid = delayPurchaseQueue[0];
            delayPurchaseQueue.RemoveAt(0);
            if (requestOrderProductEvent != null)
            {
                requestOrderProductEvent("360Pay", pid, authorCode);
            }
            else
            {
                purchaseCancelled("order failed: no handler");
            }
        }
        else
        {
            purchaseCancelled("order failed: fail authorCode");
            delayPurchaseQueue.Clear();
        }
    } // login360AuthorCode

    /// <summary>
    /// A 360 payment success is not final. The order id goes to server validation, and
    /// validateOrderProductResult closes the attempt.
    /// </summary>
    private void purchase360Successful(string orderGUID)
    {
        // orderGUID 和请求申购时指定的值相同。这个值可以用来在服务器端验证申购结果，需要额外的HTTP请求发送到应用的服务器。
        LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2));

        if (requestValidateOrderProductEvent != null)
        {
            requestValidateOrderProductEvent(orderGUID);
        }
        else
        {
            purchaseFailed("no validate handler");
        }
    } // purchase360Successful

    /// <summary>
    /// Same route as the 360 success: server validation before the purchase is closed.
    /// </summary>
    private void purchaseCMSuccessful(string orderId)
    {
        // orderGUID 和请求申购时指定的值相同。这个值可以用来在服务器端验证申购结果，需要额外的HTTP请求发送到应用的服务器。
        Debug.Log("purchaseCMSuccessful: " + orderId);
        LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2));

        if (requestValidateOrderProductEvent != null)
        {
            requestValidateOrderProductEvent(orderId);
        }
        else
        {
            purchaseFailed("no validate handler");
        }
    } // purchaseCMSuccessful

    /// <summary>
    /// Removes the head of googlePurchaseList whatever the outcome. During a new purchase it
    /// consumes on success or fails the attempt. During the startup check it consumes on success,
    /// and on failure moves to the next owned purchase or finishes when none remain.
    /// </summary>
    public void validateOrderGoogleProductResult(bool result, string productIdentifier) {
        LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 3),result));
        if (googlePurchaseList.Count > 0)
        {
            googlePurchaseList.RemoveAt(0);
        }
        if (shopStep == ShopStepEnum.WAIT_PURCHASE) {
            if (result) {
                GoogleIAB.consumeProduct(productIdentifier);  // 认证通过
            } else {
                purchaseFailed(productIdentifier);  // 购买失败
            }
        }
        else if (shopStep == ShopStepEnum.WAIT_VALIDATE_PURCHASE) {
            if (result) {
                GoogleIAB.consumeProduct(productIdentifier); // 认证通过
            } else {
                if (googlePurchaseList.Count > 0)
                {
                    shopStep = ShopStepEnum.VALIDATE_PURCHASE;
                    shopStepTime = Time.realtimeSinceStartup;
                }else
                {
                    shopStep = ShopStepEnum.FINISH_VALIDATE_PURCHASE;
                    shopStepTime = Time.realtimeSinceStartup;
                }
            }
        } else {
            shopStep = ShopStepEnum.FINISH_VALIDATE_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
    } // validateOrderGoogleProductResult

    /// <summary>
    /// Confirms billing first, which sets FINISH_BILLING_AVAILABLE, then adds any owned purchases
    /// to googlePurchaseList.
    /// </summary>
    private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        billingSupportedEvent(true);
        if (purchases!=null)
        {
            foreach (GooglePurchase gp in purchases)
            {
                googlePurchaseList.Add(gp);
            }
        }
         // 存货得到处理
        if(googlePurchaseList.Count>0)
        {
            // When owned purchases exist, queued requests are dropped and the step is switched to
            // VALIDATE_PURCHASE, replacing FINISH_BILLING_AVAILABLE, so they are checked before
            // any new buying.
            delayPurchaseQueue.Clear();// 去除之前的消耗
            LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 23));
            shopStep = ShopStepEnum.VALIDATE_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// A failed query counts as billing unavailable, which leads to UNAVAILABLE.
    /// </summary>
    private void queryInventoryFailedEvent(string error)
    {
        billingSupportedEvent(false);
    }


    /// <summary>
    /// New Google purchase waiting for the server check. The answer arrives in
    /// validateOrderGoogleProductResult while the step is still WAIT_PURCHASE.
    /// </summary>
    private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        if (requestValidateGoogleOrderProductEvent != null)
        {
            requestValidateGoogleOrderProductEvent(purchaseData, signature);  // 确认产品是否购买OK
        }
    }

    private void purchaseSucceededEvent(GooglePurchase purchase)
    {
    }

    /// <summary>
    /// Consumption ends a new purchase. During the startup check it sends the machine back to
    /// VALIDATE_PURCHASE for the next owned purchase.
    /// </summary>
    private void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        if (shopStep == ShopStepEnum.WAIT_PURCHASE)
        {
            LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 3),true));
            shopStep = ShopStepEnum.FINISH_PURCHASE;
        }
        else if (shopStep == ShopStepEnum.WAIT_VALIDATE_PURCHASE)
        {
            shopStep = ShopStepEnum.VALIDATE_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// A failed consume fails a new purchase, while the startup check moves on to the next item
    /// anyway.
    /// </summary>
    private void consumePurchaseFailedEvent(string error)
    {
        if (shopStep == ShopStepEnum.WAIT_PURCHASE)
        {
            purchaseFailed(error);
        }
        else if (shopStep == ShopStepEnum.WAIT_VALIDATE_PURCHASE)
        {
            // 不管成功失败都是要消耗的
            shopStep = ShopStepEnum.VALIDATE_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Result entry for the 168 and MOL flows: 1 is success and returns true, -1 is failure, 0 is
    /// cancel, and any other value silently returns false. Any of them closes a waiting purchase.
    /// </summary>
    public bool callPurchaseState(int _state, string _name, string _productIdentifier)
    {

        bool ret = true;
        switch (_state)
        {
            case 1:
                LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,11), _name));
                LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,23));
                if (purchasedEvent != null)
                {
                    Debug.Log("success");
                    Debug.Log(_productIdentifier);
                }
                break;
            case -1:
                LogMessage(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,15), _name));
                ret = false;
                break;
            case 0:
                LogMessage(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage,10));
                ret = false;
                break;
            default:
                ret = false;
                break;
        }
        if (shopStep == ShopStepEnum.WAIT_PURCHASE)
        {
            shopStep = ShopStepEnum.FINISH_PURCHASE;
            shopStepTime = Time.realtimeSinceStartup;
        }
        return ret;
    }
}
