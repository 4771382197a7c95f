/*
 * Holds the game's global build settings as static members: language and text-group enums, popup
 * text indexes, the selected server with per-server URL tables, and feature flags read elsewhere.
 * The ServerID ordinal is the shared index into the four link arrays, so each array must keep one
 * entry per enum value, in enum order. GameServerID is fixed at compile time from kGameServerID,
 * while most other public static fields can be changed at runtime. isHideAsset is the only method
 * and reads a private flag table whose size comes from HideAssetRule.
 */
using UnityEngine;


public static class GameConfig {
    
    
    /// <summary>
    /// Values are implicit ordinals: ENG is 0, then CHS 1, CHT 2 and CHN 3, so code that stores or
    /// compares them as integers depends on this order.
    /// </summary>
    public enum LangVersion
    {
        ENG = 0,          
        CHS,         
        CHT,        
        CHN,        
    }
    
    


#region globalConfig

	//this param should generaled like itemText.txt
    public enum TextResGroupEnum{
		/// <summary>
		/// Members take ordinals from 0 in declaration order, Attribute 0 through LogMessage 19, so
		/// inserting a member in the middle shifts every later group index.
		/// </summary>
		Attribute,
		Rare,
		Modifier,
		ItemClass,
		ItemType,
		WeaponType,
		Kingdom,
	 	Char,
        Map,
        Stage,
        Chapter,
        Item,
        Skill,
        Rank,
        ModifierTitle,
        Extra,
        Popup,
        CutScene,
        GuiTutor,
        LogMessage
	}
	
	// index of the register and connect texts in the Popup group
	public static class TextKey {
		/// <summary>
		/// Values run in sequence from 160 to 182, then LOGIN_ERROR jumps to 193, leaving 183 to
		/// 192 unnamed here. As const fields they are copied into calling code at compile time.
		/// </summary>
		public const int REGISTER_OK = 160;
		public const int REGISTER_ERROR = 161;
		public const int REGISTER_ERROR_ACTOR = 162;
		public const int REGISTER_ERROR_NICKNAME = 163;
		public const int REGISTER_ERROR_EMAIL = 164;
		public const int REGISTER_EMAIL_WRONG_FORMAT = 165;
		public const int CONNECT_MAINTAIN = 166;
		public const int CONNECT_ERROR = 167;
		public const int REGISTER_NICKNAME_WRONG_FORMAT2 = 168;
		public const int REGISTER_USERNAME_WRONG_FORMAT = 169;
		public const int REGISTER_PASSWORD_WRONG_FORMAT = 170;
		public const int REGISTER_CONFIRM_PASSWORD_WRONG_FORMAT = 171;
		public const int REGISTER_KEYCODE_WRONG_FORMAT = 172;
		public const int REGISTER_REQUIRE_KEYCODE = 173;
		public const int REGISTER_NOT_REQUIRE_KEYCODE = 174;
		public const int REGISTER_KEYCODE_NOT_EXIST = 175;
		public const int REGISTER_KEYCODE_USED = 176;
		public const int REGISTER_KEYCODE_DELETED = 177;
		public const int ACCOUNT_BAND = 178;
		public const int REGISTER_ERROR_WRONG_TIME = 179;
		public const int REGISTER_ERROR_GAME_NOT_OPEN = 180;
		public const int REGISTER_ERROR_ACCOUNT_API = 181;
		public const int REGISTER_ERROR_UNKNOWN = 182;
		public const int LOGIN_ERROR = 193;
	}
	
	/// <summary>
	/// DEFAULT is 0 and isHideAsset never looks it up; only rules above it have a usable flag.
	/// </summary>
	public enum HideAssetRule 
	{
		DEFAULT = 0,
		ZENVALIA_ONLY = 1,
	}

    /// <summary>
    /// One flag per HideAssetRule value, length ZENVALIA_ONLY + 1 = 2. A new bool array starts all
    /// false, so every rule reads as not hidden until an entry is set.
    /// </summary>
    private static bool[] hideAssetRuleFlags = new bool[(int) HideAssetRule.ZENVALIA_ONLY + 1];
	

    /// <summary>
    /// Ordinals 0 to 19 index LoginLink, GameConnectionLink, DownloadLink and DiscussLink. A new
    /// server must be appended here and given an entry at the same position in each of those
    /// arrays.
    /// </summary>
    public enum ServerID
    {
        APPLE_STORE = 0,
        IOS_91PAY,
        DEMO_SERVER,
        DEMO_SERVER2,
        SING_MA,
        SERVER_360,
		SERVER_CM,
        SERVER_UNICOM,
		SERVER_ZALROVIK,
		SERVER_CHT_GOOGLE_PLAY,
		SERVER_CHS_GOOGLE_PLAY,    
		APPLE_STORE_CHT,
		SERVER_OFFLINE,
		SERVER_ZALROVIK_APPSTORE,
		SERVER_DALDARIO,
		SERVER_GAMEVIEW_GOOGLE_PLAY,
		SERVER_GAMEVIEW_MOL_PLAY,
		SERVER_FUNIMAX,
		SERVER_FUNIMAX_APPSTORE,
		SERVER_PLAY168,
    }
    
    #region          
                                       
    /// <summary>
    /// The single switch that chooses which server this build targets. As a const it is fixed at
    /// compile time and feeds GameServerID.
    /// </summary>
    public const ServerID kGameServerID =  ServerID.SERVER_CHS_GOOGLE_PLAY; 
                        
    #endregion            

    /// <summary>
    /// These are shared fallback URLs that many table entries below reference. Static initializers
    /// run in textual order, so both fields are already set when the arrays read them.
    /// </summary>
    public static string DefaultLoginLink = "http://3kingdomgame.example/account/";
    public static string DefaultGameConnectionLink = "http://3kingdomgame.example/gamelogic/";       	

    /// <summary>
    /// VersionCode is a compile-time constant. GameVersionCode starts equal to it (28) but is a
    /// mutable field, so runtime code may set a different value.
    /// </summary>
    public const int VersionCode = 28;        
    public static int GameVersionCode = VersionCode;

    /// <summary>
    /// Indexed by (int)ServerID. For example, SERVER_CHS_GOOGLE_PLAY is ordinal 10, and its entry
    /// is DefaultLoginLink. SERVER_OFFLINE maps to null, so callers that use its entry get no URL.
    /// </summary>
    public static string[] LoginLink = {
        DefaultLoginLink, //APPLE_STORE
        DefaultLoginLink, //IOS_91PAY
        DefaultLoginLink, //DEMO_SERVER
        DefaultLoginLink, //DEMO_SERVER2
		DefaultLoginLink, //SING_MA
		"http://203.0.113.10:15756/account/", //SERVER_360
		"http://203.0.113.10:15756/account/", //SERVER_CM
        DefaultLoginLink, //SERVER_UNICOM	
		"http://s1.ws.publisher.example/account/",//SERVER_ZALROVIK	
		"http://3kingcht.example:15756/account/",   //SERVER_CHT_GOOGLE_PLAY
		DefaultLoginLink,//SERVER_CHS_GOOGLE_PLAY	
		"http://3kingcht.example:15756/account/",	//APPLE_STORE_CHT
		null,//SERVER_OFFLINE 
		"http://s1.ws.publisher.example/account/",//SERVER_ZALROVIK_APPSTORE
		"http://s1.ws.publisher.example/account/",//SERVER_DALDARIO    
		"http://s1.ws.publisher.example/account/",//SERVER_GAMEVIEW_GOOGLE_PLAY	
		"http://s1.ws.publisher.example/account/",//SERVER_GAMEVIEW_MOL_PLAY
		DefaultLoginLink, //SERVER_FUNIMAX
		DefaultLoginLink, //SERVER_FUNIMAX_APPSTORE
		DefaultLoginLink, //SERVER_PLAY168
    };
    
    
    /// <summary>
    /// Parallel to LoginLink: the same ServerID ordinal selects the game-logic endpoint, again with
    /// null for SERVER_OFFLINE.
    /// </summary>
    public static string[] GameConnectionLink = {
		DefaultGameConnectionLink, //APPLE_STORE
		DefaultGameConnectionLink, //IOS_91PAY
		DefaultGameConnectionLink, //DEMO_SERVER
		DefaultGameConnectionLink, //DEMO_SERVER2
		DefaultGameConnectionLink, //SING_MA
		"http://203.0.113.10:15756/gamelogic/", //SERVER_360
		"http://203.0.113.10:15756/gamelogic/", //SERVER_CM
		DefaultGameConnectionLink, //SERVER_UNICOM
		"http://s1.ws.publisher.example/gamelogic/",//SERVER_ZALROVIK	
		"http://3kingcht.example:15756/gamelogic/",//SERVER_CHT_GOOGLE_PLAY
		DefaultGameConnectionLink,//SERVER_CHS_GOOGLE_PLAY	
		"http://3kingcht.example:15756/gamelogic/",	//APPLE_STORE_CHT
		null,//SERVER_OFFLINE 
		"http://s1.ws.publisher.example/gamelogic/",//SERVER_ZALROVIK_APPSTORE
		"http://s1.ws.publisher.example/gamelogic/", //SERVER_DALDARIO
		"http://s1.ws.publisher.example/gamelogic/",//SERVER_GAMEVIEW_GOOGLE_PLAY
		"http://s1.ws.publisher.example/gamelogic/",//SERVER_GAMEVIEW_MOL_PLAY
		DefaultGameConnectionLink, //SERVER_FUNIMAX
		DefaultGameConnectionLink, //SERVER_FUNIMAX_APPSTORE
		DefaultGameConnectionLink, //SERVER_PLAY168
    };
	

	/// <summary>
	/// Per-server store or download page, indexed by ServerID ordinal. A null entry means that
	/// server has no link.
	/// </summary>
	public static string[] DownloadLink = {
		null, //APPLE_STORE
		null, //IOS_91PAY
		null, //DEMO_SERVER
		null, //DEMO_SERVER2
		null, //SING_MA
		"http://bbs.forum.example/forum-1550-1.html", //SERVER_360 for win
		null, //SERVER_CM
		null, //SERVER_UNICOM
		"http://play.google.com/store/apps/details?id=com.zalrovik.threekingdom.cht", //SERVER_ZALROVIK
		"http://play.google.com/store/apps/details?id=com.albelix.threekingdom.cht", //SERVER_CHT_GOOGLE_PLAY
		"http://play.google.com/store/apps/details?id=com.albelix.threekingdom.chs", //SERVER_CHS_GOOGLE_PLAY
		null, //APPLE_STORE_CHT
		null, //SERVER_OFFLINE
		null, //SERVER_ZALROVIK_APPSTORE
		null, //SERVER_DALDARIO 
		"http://play.google.com/store/apps/details?id=com.gv.threekingdom.cht", //SERVER_GAMEVIEW_GOOGLE_PLAY
		null, //SERVER_GAMEVIEW_MOL_PLAY
		null, //SERVER_FUNIMAX
		null, //SERVER_FUNIMAX_APPSTORE
		null, //SERVER_PLAY168
	};

	/// <summary>
	/// Per-server discussion link in the same ServerID order. Only four of the twenty entries are
	/// non-null.
	/// </summary>
	public static string[] DiscussLink = {
		null, //APPLE_STORE
		null, //IOS_91PAY
		null, //DEMO_SERVER
		null, //DEMO_SERVER2
		null, //SING_MA
		"http://bbs.forum.example/forum-1550-1.html", //SERVER_360 for win
		null, //SERVER_CM
		null, //SERVER_UNICOM
		"market://details?id=com.zalrovik.threekingdom.cht", //SERVER_ZALROVIK
		"market://details?id=com.albelix.threekingdom.cht", //SERVER_CHT_GOOGLE_PLAY
		"market://details?id=com.albelix.threekingdom.chs", //SERVER_CHS_GOOGLE_PLAY
		null, //APPLE_STORE_CHT
		null, //SERVER_OFFLINE
		null, //SERVER_ZALROVIK_APPSTORE
		null, //SERVER_DALDARIO
		null, //SERVER_GAMEVIEW_GOOGLE_PLAY
		null, //SERVER_GAMEVIEW_MOL_PLAY
		null, //SERVER_FUNIMAX
		null, //SERVER_FUNIMAX_APPSTORE
		null, //SERVER_PLAY168
	};

 
    public static bool OnlineMode = true;
    /// <summary>
    /// The GameIdentifier initializer below reads DebugMode. Because static initializers run in
    /// textual order, that read sees this false value.
    /// </summary>
    public static bool DebugMode = false;
    public static bool ValidateInSandBox = false;
    

    public static bool DisplayBuildInfo = false;
    public static string BuildInfo = "Build20140522-b1";

    /// <summary>
    /// Copies the compile-time choice into a readonly static field. Unlike a const, its value is
    /// read at runtime rather than baked into referencing code.
    /// </summary>
    public static readonly ServerID GameServerID = kGameServerID;

    public static bool ForceDemoAccToDemoServer = true;
	
	public static bool EnableChargeGoldcoin = true;
		
	public static bool EnableContactButton = true;
	public static bool EnableZenvaliaLogoPage = true;
	public static bool EnableBackgroundMusic = true;
	public static bool EnableSoundEffect = true;

	public static bool DisplaySoundPage = false;

	public static bool EnableLoadingScene = true;
	

	//if !EnableLoginBypass, xuser's char could not join battle
	public static bool EnableLoginBypass = true;

	public static bool EnableSlotItemUpQuality = true;

	public static bool EnableChapterOneLowAbility = false;
	
	public static bool EnableAllyBacking = true;
	
	public static bool GuestCharControlable = true;
	
	public static bool EnableGetFreeBingFu = true;
	

    //Debug local lcation
    public static string DEBUG_LOCAL_LOGIN = "http://10.2.216.193:82/account/";

    public static string DEBUG_LOCAL_GAMECONNECTION = "http://10.2.216.193:82/gameLogic/";
    
    
    /// <summary>
    /// Defaults to CHS, ordinal 1.
    /// </summary>
    public static LangVersion GameLangVersion = LangVersion.CHS;
    
	//actually ios/android use different sdk identifier, so the identifier here seems meanless
    public static string GameIdentifier = DebugMode ? "com.albelix.threekingdom.chs" :  "com.albelix.threekingdom.chs";

	//android plugin uses below setting, not GameConfig.GameIdentifier
    public static readonly ItemMallManager.AndroidPayMethod androidPayMethod = ItemMallManager.AndroidPayMethod.GOOGLE_MARKET;


    public static int UP_LEVEL_JISI_CARD_NUM = 5;


	
	// for 360 login
	public static bool  ENABLE_360_LOGIN = false  ;		
	
	//quick login
	public static bool ENABLE_QUICK_LOGIN = false ;
	
	// keycode register
	public static bool ENABLE_KEYCODE_REGISTER = false ;
	
	// partner site login door 
	public static bool MGAME_LOGIN_DOOR = false ;
	
	// Daldario login door
	public static bool DALDARIO_LOGIN_DOOR = false ;
	
	// Play168 login door
	public static bool PLAY168_LOGIN_DOOR = false ;
	
	// Jalberix login door
	public static bool JALBERIX_LOGIN_DOOR = false ;
	
#endregion


    /// <summary>
    /// Returns a rule's flag only when the value is strictly above DEFAULT and below the flag table
    /// length (2), so ZENVALIA_ONLY is the only rule looked up. DEFAULT, negative values and casts
    /// such as (HideAssetRule)5 all return false instead of indexing the array out of range.
    /// </summary>
    public static bool isHideAsset(HideAssetRule hideAssetRuleId)
    {
        if (hideAssetRuleId > HideAssetRule.DEFAULT && hideAssetRuleId < (HideAssetRule)hideAssetRuleFlags.Length)
        {
            return hideAssetRuleFlags[(int)hideAssetRuleId];
        }

        return false;
    }
	
}
