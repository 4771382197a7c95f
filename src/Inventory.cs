/*
 * Holds the player's persistent game state as one Unity component: currencies, energy, rank,
 * characters, supporters, items, stage progress, team choices, achievements and timed daily
 * events. Awake keeps the first instance in the static mainInstance; later copies hand it any
 * resource tables it lacks and then destroy themselves. Once all four info resources are present,
 * finishedResourceLoad either loads the save file or builds a new game, then re-links equipment
 * references and raises the unique-id counters. saveGame writes the fields through
 * AppendSaveString in a fixed order, together with a header, a version and an HMAC-MD5 line, and
 * loadGame checks those lines before LoadSaveString reads the fields back in the same order. The
 * other methods query or change this state: energy regeneration from elapsed time, salary claims,
 * capped resource changes, item stacks, stage checks and rewards, team power, and bing fu event
 * windows.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization;

//this script can be load only once (inside Preload scene) and be a persistent object
[AddComponentMenu("inventory/Inventory")]
public class Inventory : MonoBehaviour, ISaveSerializable
{
    /// <summary>
    /// Lookup tables for characters, supporters, items and stages. testResourceLoadFinished needs
    /// the first four to be non-null on mainInstance before any load or new game runs;
    /// slotItemCompoundInfoRes is not part of that check.
    /// </summary>
    public CharInfoRes charInfoRes;
    public SupporterInfoRes supporterInfoRes;
    public InvItemInfoRes invItemInfoRes;
    public StageInfoRes stageInfoRes;
    public SlotItemCompoundInfoRes slotItemCompoundInfoRes;
    /// <summary>
    /// Read as !initLoadGame || (!OnlineMode &amp;&amp; !loadGame()). When false,
    /// finishedResourceLoad builds a new game. When true in offline mode, it tries the save file
    /// and builds a new game only if loading fails. When true in online mode, it neither loads nor
    /// builds, and the fields keep whatever values they already had.
    /// </summary>
    public bool initLoadGame = false;
    /// <summary>
    /// Applied only by the instance that becomes mainInstance; duplicates are destroyed in Awake
    /// before this is consulted.
    /// </summary>
    public bool persistentInstance = false;
    
    /// <summary>
    /// Joined to Application.persistentDataPath by both saveGame and loadGame, so renaming it
    /// orphans existing saves.
    /// </summary>
    public const string saveFilename = "ThreeKingdomSOK.sav";
    /// <summary>
    /// Written as the first line of the save file and compared with an exact string match on load.
    /// </summary>
    const string SAVE_HEADER = "ZenvaLia-Threekingdom-Sok";
    /// <summary>
    /// Written as the second line. loadGame rejects files whose version is higher than this, and
    /// passes lower versions on to the deserializer.
    /// </summary>
    const int SAVE_VERSION = 1;
    const int MAX_INV_ITEM_DATA = 500;
    public const int ATTRIB_NAME_GROUP_ID = 0;
    /// <summary>
    /// Besides its role as a group id, newGameItem uses this value as the new length of fameTable
    /// and salaryTable.
    /// </summary>
    public const int RANK_NAME_GROUP_ID = 13;

    //--- save begin ----
    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
    {
        //General
        serializer.writeInt(gameLocalUid);
        // Fields are written by position with no names, so LoadSaveString must read the same types
        // in exactly this order. Adding, removing or reordering a write here without the same
        // change there shifts every later read and makes the load fail or produce garbage values.
        serializer.writeString(playerName);
        // The id is stored as a number: null or empty becomes 0, and LoadSaveString turns it back
        // with ToString, so an empty id reloads as "0". A non-numeric id makes long.Parse throw,
        // which escapes saveGame because serialization runs outside its try block.
        serializer.writeLong(string.IsNullOrEmpty(playerUniqueId) ? 0 : long.Parse(playerUniqueId));
        serializer.writeInt(kingdomNameId);
        serializer.writeInt(fame);
        serializer.writeInt(rank);
        serializer.writeInt(kingLevel);
        serializer.writeInt(exp);
        serializer.writeInt(cash);
        serializer.writeInt(goldcoin);
        serializer.writeInt(battleEnergy);
        serializer.writeInt(versusEnergy);
        serializer.writeInt(salaryTaken);
        serializer.writeDateTimeSec(lastGenBattleEnergyTime);
        serializer.writeDateTimeSec(lastGenVersusEnergyTime);
        serializer.writeDateTimeSec(lastResetSalaryTakenDay);
        serializer.writeDateTimeSec(takeSalaryAvailableTime);

        //Inventory
        serializer.writeClassObjectArray(charAttribArray);
        serializer.writeClassObjectArray(supporterAttribArray);
        serializer.writeClassObjectArray(invItemDataArray);
        serializer.writeInt(invBagSize);
        serializer.writeClassObjectArray(stageProgressArray);
        // All tutorial flags are packed into one uint through the TutorBitFlag getter, one bit per
        // lesson.
        serializer.writeUInt(TutorBitFlag);

        //Statistics
        serializer.writeInt(charGetCount);
        serializer.writeInt(maxCharLevel);
        serializer.writeInt(battleWinCount);
        serializer.writeInt(totalKoCount);
        serializer.writeInt(maxChainCount);
        serializer.writeInt(maxDamage);

        //Battle team
        serializer.writeNumArray(battleCharUniqueIds.ConvertAll(System.Convert.ToInt64), null);
        // 0 means no supporter is selected; LoadSaveString maps 0 back to string.Empty.
        serializer.writeLong(string.IsNullOrEmpty(battleSupporterUniqueId) ? 0 : long.Parse(battleSupporterUniqueId));
        serializer.writeNumArray(battleItemIds); //set qualifier to default

        //Versus team
        serializer.writeNumArray(versusCharUniqueIds.ConvertAll(System.Convert.ToInt64), null);
        serializer.writeLong(string.IsNullOrEmpty(versusSupporterUniqueId) ? 0 : long.Parse(versusSupporterUniqueId));

        // Achievement
        serializer.writeInt(totalAchievementPoint);
        
        // Day login Gift
        serializer.writeString(dayLoginStartDate);
        serializer.writeInt(gotDayLoginGiftCount);
        serializer.writeInt(gotPayDayLoginGiftCount);

        // Achievement Own
        serializer.writeClassObjectArray<AchievementOwnCharSupporter>(achievementOwnCharSupporterArray);
        serializer.writeClassObjectArray<AchievementQuest>(achievementQuestArray);
        serializer.writeDateTimeSec(lastGotDayLoginGiftDate);
        serializer.writeDateTimeSec(lastGotPayDayLoginGiftDate);

        // Shopping mall itemmall
        serializer.writeNumArray(purchasedItemmallArray); //set qualifier to default
    }

    /// <summary>
    /// Non-zero once newGameItem has produced an id or a save has been loaded. saveGame checks this
    /// same value and skips writing while it is 0.
    /// </summary>
    public bool GameDataLoaded { get { return gameLocalUid != 0; } }

    //--- save end ----

    public static Inventory mainInstance;
	
    /// <summary>
    /// 0 means no game data yet. Both newGameItem and LoadSaveString set it, and newGameItem maps
    /// its result into positive values.
    /// </summary>
    private int gameLocalUid = 0; //it should have unique id of game instance, persistent data shouldn't load if not match
    public string playerName;
    public string playerUniqueId;
    public int kingdomNameId;

    public int fame = 0;
    public int rank = 0;
    
    public int kingLevel;
    public int exp = 0;
    
    public int cash = 0;
    public int goldcoin = 0;
    public int battleEnergy;
    /// <summary>
    /// Grows by 2 per king level; for example, kingLevel 10 gives 48 + 20 = 68.
    /// </summary>
    public int BattleEnergyMax { get { return 48 + kingLevel * 2; } }
    public int versusEnergy = 0;
    /// <summary>
    /// Integer division, so the cap rises once every five levels: kingLevel 14 gives 3 + 2 = 5, and
    /// kingLevel 15 gives 6.
    /// </summary>
    public int VersusEnergyMax { get { return 3 + (kingLevel / 5) * 1; } }

	/// <summary>
	/// fameTable[rank] is the fame that canLevelUpRank requires at the current rank, the amount
	/// levelUpRank spends, and the cap MaxFame puts on fame. newGameItem truncates this static
	/// array to RANK_NAME_GROUP_ID entries.
	/// </summary>
	public static int[] fameTable = new int[]     {150,  700,  1700, 3400,  5850,   9300,   13800,  19600,  26750,  35500,  45900,  58200, 72450, 88900, 107600, 128800,  152550,  179100,   208500,  241000,  276650,  315700,  358200,  404400,  454350};
	/// <summary>
	/// Indexed by rank through SalaryCash. newGameItem also truncates it to RANK_NAME_GROUP_ID
	/// entries.
	/// </summary>
	public static int[] salaryTable = new int[]   {1150, 1225, 1300, 1375,  1450,   1525,   1600,   1675,   1750,   1825,   2415,   2510, 2600,  2700,  2850,   3000,   3300,    3750,    4750,    5260,    5780,    6310,    6850,    8500,    10000,   12000};
    /// <summary>
    /// Number of salary claims allowed before takeSalary pushes the next claim to the following
    /// midnight.
    /// </summary>
    public const int SALARY_TAKEN_MAX = 3;
    const int MAX_RANK = 12;
    
    /// <summary>
    /// newGameItem uses this as the new length of InvItemInfo.modExpTable.
    /// </summary>
    const int MAX_CHAR_LEVEL = 35;
    const int MAX_MOD_LEVEL = 34;

    public int salaryTaken = 0;
    public int SalaryTaken { get { return salaryTaken; } }
    /// <summary>
    /// Rank beyond the table uses the last entry, so for example rank 3 pays salaryTable[3], and
    /// any rank at or past the length pays the final value.
    /// </summary>
    public int SalaryCash { get { return rank<salaryTable.Length ? salaryTable[rank] : salaryTable[salaryTable.Length-1]; } }
    
	/// <summary>
	/// Point from which battle energy accrues. generateEnergy moves it forward by exactly the time
	/// that whole points consumed, so a partial point carries over to the next call.
	/// </summary>
	private System.DateTime lastGenBattleEnergyTime;
    /// <summary>
    /// At 5 per hour, one point accrues every 12 minutes; the fullBattleEnergyTime and
    /// nextAvailableGenBattleEnergyTime helpers use the same rate.
    /// </summary>
    public float BATTLE_ENERGY_PER_HOUR = 5f;
    private System.DateTime lastGenVersusEnergyTime;
    public float VERSUS_ENERGY_PER_HOUR = 1f;
    private System.DateTime lastResetSalaryTakenDay;
	
    /// <summary>
    /// Earliest moment takeSalary accepts a claim. takeSalary, syncSalaryAvailableTime and
    /// newGameItem move it, and generateEnergy compares against it to reset salaryTaken.
    /// </summary>
    private System.DateTime takeSalaryAvailableTime;

    public List<CharAttrib> charAttribArray;
    public List<SupporterAttrib> supporterAttribArray;
    public List<InvItemData> invItemDataArray;
    /// <summary>
    /// Capacity shared by characters, supporters and item slots together; see isInvBagSizeFull.
    /// </summary>
    public int invBagSize;
    /// <summary>
    /// Kept sorted for List.BinarySearch: new entries go in at the complement of the failed search
    /// index. The order from a loaded save is taken as already sorted.
    /// </summary>
    public List<StageProgress> stageProgressArray;
    /// <summary>
    /// Awake resizes this to TUTOR_LESSON_COUNT before any load, because the TutorBitFlag setter
    /// only writes indices that already exist.
    /// </summary>
    public bool[] tutorFlags;
    const int TUTOR_LESSON_COUNT = 20;
    /// <summary>
    /// Each lesson's numeric value is its index in tutorFlags and its bit in TutorBitFlag. The 20
    /// lessons fill values 0 to 19, and COUNT equals the array length, so a new lesson also needs
    /// TUTOR_LESSON_COUNT raised.
    /// </summary>
    public enum TutorLesson { PROLOGUE, BASIC_CONTROL, CHAR_SKILL, START_BATTLE, TEAM_MEMBER_1, TEAM_MEMBER_2, EQUIP_WEAPON, EQUIP_ARMOR,
        TEAM_SUPPORTER, SUPPORTER_SKILL, EQUIP_SUPPORTER, EQUIP_WEAPON_SP, USE_BATTLE_ITEM,
        //GUI
        GUI_MAIN, GUI_KING, GUI_BU_ZHENG, GUI_BUY_ITEMMALL, GUI_UP_LEVEL, GUI_UP_QUALITY, GUI_TAO_FA,
        COUNT = TUTOR_LESSON_COUNT }
    /// <summary>
    /// Packs flag i into bit i; for example, flags {true, false, true} give 1 | 4 = 5. The setter
    /// reads bit i back for each existing index and ignores higher bits. A uint holds no more than
    /// 32 lessons.
    /// </summary>
    public uint TutorBitFlag {
        get {
            uint tmp = 0;
            for (int i = 0; i < tutorFlags.Length; i ++)
                tmp |= (uint)((tutorFlags[i]?1:0)<<i);
            return tmp;
        }
        set {
            for (int i = 0; i < tutorFlags.Length; i ++)
                tutorFlags[i] = ((ulong)value>>i & 1) == 0 ? false : true;
        }
    }
    
    /// <summary>
    /// Parallel arrays: newgameInvItemQty[i] is the starting quantity for newgameInvItemInfo[i], so
    /// the quantity array must be at least as long as the info array.
    /// </summary>
    public InvItemInfo[] newgameInvItemInfo;
    public int[] newgameInvItemQty;
    /// <summary>
    /// When false, newGameItem gives newgameEquipment only to the first character in
    /// charAttribArray; when true, every starting character receives its own copies.
    /// </summary>
    public bool newgameEquipmentApplyAll;
    public InvItemInfo[] newgameEquipment;

    /// <summary>
    /// gameBingFuArray lists event windows with start and end times; playerBingFuArray records when
    /// the player last claimed each event id. The bing fu methods at the end compare the two.
    /// </summary>
    public List<GameBingFuListData.Data> gameBingFuArray;
    public List<PlayerBingFuListData.Data> playerBingFuArray;

    //statistics
    public int charGetCount = 0;
    public int maxCharLevel = 0;
    public int battleWinCount = 0;
    public int totalKoCount = 0;
    public int maxChainCount = 0;
    public int maxDamage = 0;

    //battle team
    public List<string> battleCharUniqueIds;
    public string battleSupporterUniqueId;
    public List<int> battleItemIds;

    //versus team
    public List<string> versusCharUniqueIds;
    public string versusSupporterUniqueId;

    //popup result message to user
    public enum MessageFlag { VERSUS_MESSAGE, UPDATE_PENDING_RESOURCE, NEW_ACHIEVEMENT, BACKING_MESSAGE };
    /// <summary>
    /// True when bit 0 (VERSUS_MESSAGE) or bit 1 (UPDATE_PENDING_RESOURCE) is set; for example,
    /// serverMsgFlag 6 gives true and 4 gives false.
    /// </summary>
    public bool MessageFlagXiaoXi { get {return (serverMsgFlag&1) != 0 || (serverMsgFlag&2) != 0;} }
    public void ClearMessageFlagXiaoXi()
    {
        // Clears only those two bits and leaves the others, so 7 becomes 4.
        serverMsgFlag = serverMsgFlag & ~(1u<<((int)MessageFlag.VERSUS_MESSAGE));
        serverMsgFlag = serverMsgFlag & ~(1u<<((int)MessageFlag.UPDATE_PENDING_RESOURCE));
    }

    //for single battle
    public StageInfo battleStageInfo;
    public string battleEndLevelName;
    public long battleStageRecordId;

    //for versus battle
    public CharAttrib[] battleGuestCharArray;
    public string battleGuestPlayerId;
    public int battleGuestPlayerIsAlly;

    //total achievement point
    public int totalAchievementPoint;

    //for player war Zhan Li
    public int totalZhanLi;
	
	public string versusRightPlayerName;

	public int versusMySide;

    public CharAttrib[] versusRightChars;
    public SupporterAttrib versusRightSupporter;
	public SoldierAttrib[] versusRightAttribs;
    public int[][] versusRightModifiers;
	
	public string versusLeftPlayerName;

    public CharAttrib[] versusLeftChars;
	public SupporterAttrib versusLeftSupporter;
	public SoldierAttrib[] versusLeftAttribs;
    public int[][] versusLeftModifiers;
	
	//those who will be added
	public int versusRightExpToAdd;
    public int versusRightCashToAdd;
    public int versusRightFameToAdd;
	
	//those who will be added
	public int versusLeftExpToAdd;
	public int versusLeftCashToAdd;
	public int versusLeftFameToAdd;

    /// <summary>
    /// Only the sentinel is stated here; no shown code reads or writes this value.
    /// </summary>
    public long versusPVPRecordId;//-1 if no attack

    public uint serverMsgFlag = 0;
    public int canGotDayLoginGiftFlag = 0;
    public int canGotPayDayLoginGiftFlag = 0;

    // Day login Gift
    public string dayLoginStartDate;
    public int gotDayLoginGiftCount;
    public int gotPayDayLoginGiftCount;
    public string payDayLoginGiftProductIdentifier;

    // Versus Statistics
    public int totalVersusCount;
    public int totalVersusWinCount;
    public int totalVersusWinCash;
    public int totalVersusWinFame;
    
    public int totalVersusByCount;
    public int totalVersusByWinCount;
    public int totalVersusByLoseCash;
    public int totalVersusByLoseFame;

    // Alliance Point
    public int allyPoint;
    public int lastBackingAllyCount;
    public int lastBackingNonAllyCount;
    public int lastBackingAllyPoint;

    // Achievement Own
    public List<AchievementOwnCharSupporter> achievementOwnCharSupporterArray;
    public List<AchievementQuest> achievementQuestArray;

    // Day login Gift
    public System.DateTime lastGotDayLoginGiftDate;
    public System.DateTime lastGotPayDayLoginGiftDate;

    // Shopping mall itemmall
    public List<int> purchasedItemmallArray;

    /// <summary>
    /// Enforces a single live Inventory. The first one becomes mainInstance; later ones act only as
    /// carriers for resource tables.
    /// </summary>
    void Awake()
    {
        // A duplicate copies across only the resources mainInstance still lacks, so a later scene
        // can finish an incomplete set without replacing tables already in place.
        if (mainInstance != null)
        {
            //check out resource
            bool bNewResourceLoaded = false;
            if (mainInstance.charInfoRes == null && charInfoRes != null)
            { mainInstance.charInfoRes = charInfoRes; bNewResourceLoaded = true; }
            if (mainInstance.supporterInfoRes == null && supporterInfoRes != null)
            { mainInstance.supporterInfoRes = supporterInfoRes; bNewResourceLoaded = true; }
            if (mainInstance.invItemInfoRes == null && invItemInfoRes != null)
            { mainInstance.invItemInfoRes = invItemInfoRes; bNewResourceLoaded = true; }
            if (mainInstance.stageInfoRes == null && stageInfoRes != null)
            { mainInstance.stageInfoRes = stageInfoRes; bNewResourceLoaded = true; }
            // finishedResourceLoad runs here only if this duplicate supplied something new and the
            // set is now complete. A duplicate that adds nothing does not load or rebuild the game
            // a second time.
            if (bNewResourceLoaded && testResourceLoadFinished())
            { mainInstance.finishedResourceLoad(); }
            //destroy 
            Destroy(this.gameObject);
            return;
        }
        mainInstance = this;
        // Must happen before finishedResourceLoad, because loading assigns TutorBitFlag, whose
        // setter iterates tutorFlags.Length. Array.Resize also creates the array when it is null.
        System.Array.Resize(ref tutorFlags, TUTOR_LESSON_COUNT);
        
        if (testResourceLoadFinished()) mainInstance.finishedResourceLoad();
        
        // Keeps the object across scene loads, so mainInstance stays valid after the scene that
        // created it unloads.
        if (persistentInstance) DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Checks mainInstance rather than this, so a duplicate calling it reports whether the combined
    /// set is ready.
    /// </summary>
    bool testResourceLoadFinished()
    {
        if (mainInstance != null
            && mainInstance.charInfoRes != null
		    && mainInstance.supporterInfoRes != null
		    && mainInstance.invItemInfoRes != null
            && mainInstance.stageInfoRes != null
            )
            return true;
        return false;
    }

    void finishedResourceLoad()
    {
        // Runs a new game when initLoadGame is false, or in offline mode when loadGame fails; in
        // online mode with initLoadGame set, neither branch runs (see initLoadGame).
        if (!initLoadGame || !GameConfig.OnlineMode && !loadGame()) newGameItem();

        //update static unique id counter
        foreach (CharAttrib eachChar in charAttribArray)
        {
            long id = long.Parse(eachChar.charUniqueId);
            if (id >= CharAttrib.nextUniqueId) CharAttrib.nextUniqueId = id + 1;
            //update each equipment data to inside Inventory
            for (int i = 0; i < 5; i ++)
            {
                InvItemData eqItemData = eachChar.equipment[i];
                if (eqItemData != null)
                    eachChar.equipment[i] = getItemData(eqItemData.itemUniqueId);
            }
        }

        foreach (SupporterAttrib eachSupporter in supporterAttribArray)
        {
            long id = long.Parse(eachSupporter.charUniqueId);
            if (id >= SupporterAttrib.nextUniqueId) SupporterAttrib.nextUniqueId = id + 1;
            // Supporters have two slots, matching addSupporterAttrib.
            for (int i = 0; i < 2; i ++)
            {
                InvItemData eqItemData = eachSupporter.equipment[i];
                if (eqItemData != null)
                    eachSupporter.equipment[i] = getItemData(eqItemData.itemUniqueId);
            }
        }
        // Items get the same counter adjustment, because addInvItemNewSlot draws ids from
        // InvItemData.nextUniqueId.
        foreach (InvItemData eachItem in invItemDataArray)
        {
            long id = long.Parse(eachItem.itemUniqueId);
            if (id >= InvItemData.nextUniqueId) InvItemData.nextUniqueId = id + 1;
        }
    }

    //no save loaded, prepare new game
    void newGameItem()
    {
        // These are static arrays, so the new lengths apply to the whole process. Array.Resize
        // drops entries past the new length and pads with zeros when growing.
        System.Array.Resize(ref fameTable, RANK_NAME_GROUP_ID);
        System.Array.Resize(ref salaryTable, RANK_NAME_GROUP_ID);
        System.Array.Resize(ref CharAttrib.expTable, 36);
        System.Array.Resize(ref InvItemInfo.modExpTable, Inventory.MAX_CHAR_LEVEL);

        // Seeds the id from a hash of text that includes the current tick count.
        // string.GetHashCode can return zero or a negative value, which the next line corrects.
        gameLocalUid = ("P7u;"+System.DateTime.Now.Ticks.ToString("x")).GetHashCode();
        // Maps zero or negative values into the positive range without overflow: 0 gives 1, -10
        // gives 1 - (-5) = 6, and int.MinValue gives 1073741825.
        if (gameLocalUid <= 0) gameLocalUid = 1 - (gameLocalUid / 2);
        // In the editor, large ids are shortened by three digits; for example, 123456789 becomes
        // 123456.
        if (Application.isEditor && gameLocalUid >= 10000000) gameLocalUid /= 1000;

        // Starting all clocks now means no energy accrues for earlier time, and the first salary
        // can be claimed at once.
        lastGenBattleEnergyTime = lastGenVersusEnergyTime = takeSalaryAvailableTime = System.DateTime.Now;
        lastResetSalaryTakenDay = System.DateTime.Today;
        
        dayLoginStartDate = System.DateTime.Today.ToShortDateString();
        // Setting both gift dates to yesterday makes today's gifts claimable on a fresh game.
        lastGotDayLoginGiftDate = System.DateTime.Today.AddDays(-1);
        lastGotPayDayLoginGiftDate = System.DateTime.Today.AddDays(-1);

        //Debug Related
        if (!GameConfig.OnlineMode && GameConfig.DebugMode)
        {
            cash = 1000000;
            goldcoin = 1000;
        }

        // allowFewer is true, so starting items ignore bag capacity; quality 0 applies to any new
        // slot created.
        for (int i = 0; i < newgameInvItemInfo.Length; i ++)
            addInvItemQty(newgameInvItemInfo[i], newgameInvItemQty[i], 0, true);

        // Reports an achievement update for every character already in charAttribArray at this
        // point. Characters added later through addCharAttrib report their own.
        if (OfflineManager.Instance!=null)
        {
            foreach (var each in charAttribArray)
            {
                OfflineManager.Instance.updateAchievementQuest("QUALITY_CHAR_GE", each.quality, 1);
                OfflineManager.Instance.updateAchievementOwnCharSupporter("CHAR", each.charInfo.charInfoId, 1);
            }
        }

        // Each equipment entry is created as a fresh item, added to the inventory with a new
        // unique id, and then equipped with slot -1 passed to equipItem. With no starting
        // characters, no equipment items are created.
        foreach (CharAttrib eachChar in charAttribArray)
        {
            foreach (InvItemInfo eachNewEq in newgameEquipment)
            {
                InvItemData igItemData = InvItemData.createItemData(eachNewEq, 1, 0);
                addInvItemNewSlot(igItemData);
                InvItemData oldItem = null;
                if (eachChar.equipItem(igItemData, -1, out oldItem) >= 0)
                    continue;
            }
            // Stops after the first character unless newgameEquipmentApplyAll is set.
            if (!newgameEquipmentApplyAll) break;
        }
    }

    public void saveGame()
    {
        // Prevents an uninitialised state, with gameLocalUid still 0, from overwriting an existing
        // save.
        if (gameLocalUid == 0) { Debug.Log("saveGame skipped"); return; }

        string destFile = Application.persistentDataPath + "/" + saveFilename;
        // UTF-8 without a byte-order mark. The same encoding produces the bytes that are hashed
        // here and in loadGame, so both sides hash identical input.
        Encoding encoding = new UTF8Encoding(false);
        
        SaveSerializer serializer = new SaveSerializer();
        // writeClassObject on this drives ISaveSerializable.AppendSaveString, which defines the
        // field order.
        serializer.writeClassObject(this);

        String data = serializer.ToString();

        // The HMAC covers only the data line. Header and version are checked separately on load.
        byte[] hmackey = generateHmackey(SAVE_VERSION);
        var hashAlgo = new HMACMD5(hmackey);
        byte[] hashCode = hashAlgo.ComputeHash(encoding.GetBytes(data));

        // Four lines: header, version, data, Base64 HMAC. loadGame reads the data as exactly the
        // third line, so the serialized text must not contain a line break.
        string[] contents = {SAVE_HEADER, SAVE_VERSION.ToString(), data, Convert.ToBase64String(hashCode) };

        try
        {

            // Replaces any existing file. Write failures are only logged, and the caller gets no
            // signal.
            File.WriteAllLines(destFile, contents, encoding);
            Debug.Log("saveGame to " + destFile + " success");
        }
        catch (IOException e) { Debug.Log("saveGame fail " + e); }
        catch (SystemException e) { Debug.Log("saveGame fail " + e); }
    }

    /// <summary>
    /// Returns true only after the header, version, hash and full deserialization succeed. On
    /// false, finishedResourceLoad falls back to newGameItem.
    /// </summary>
    bool loadGame()
    {
        string srcFile = Application.persistentDataPath + "/" + saveFilename;
        Debug.Log("loadGame from " + srcFile);
        try
        {
            Encoding encoding = new UTF8Encoding(false);

            string[] contents = File.ReadAllLines(srcFile, encoding); //may throws UnauthorizedAccessException (SystemException)
            // An empty file, or one with a different first line, is rejected before anything is
            // parsed.
            if (contents.Length < 1 || !contents[0].Equals(SAVE_HEADER))
            { Debug.Log("loadGame fail, inappropriate game header"); return false; }

            int saveVersion;
            // The version must parse as a positive integer. A missing or malformed line counts as
            // an unrecognized version.
            if (contents.Length < 2 || !int.TryParse(contents[1], out saveVersion) || saveVersion <= 0)
            { Debug.Log("loadGame fail, unrecognized save version"); return false; }
            if (saveVersion > SAVE_VERSION) { Debug.Log("loadGame fail, incorrect save game version"); return false; }

            if (contents.Length < 3) { Debug.Log("loadGame fail, missing data"); return false; }
            string jsongameData = contents[2];
            if (contents.Length < 4) { Debug.Log("loadGame fail, missing hash"); return false; }
            string hexHashFile = contents[3];

            // Recomputes the HMAC over the data line with the same key routine and compares the
            // Base64 text exactly; any edit to the data line changes the hash.
            byte[] hmackey = generateHmackey(saveVersion);
            var hashAlgo = new HMACMD5(hmackey);
            byte[] hashCode = hashAlgo.ComputeHash(encoding.GetBytes(jsongameData));
            
            if (!Convert.ToBase64String(hashCode).Equals(hexHashFile))
            { Debug.Log("loadGame fail, hash incorrect"); return false; }

            // Passes the file's version to the reader along with the data text.
            SaveDeserializer deserializer = new SaveDeserializer(jsongameData);
            deserializer.saveVersion = saveVersion;
            // Fields change only inside LoadSaveString, after its reads finish, so a failed parse
            // leaves the current state untouched.
            LoadSaveString(deserializer);

            Debug.Log("load game finish");

            // Applies energy regeneration and the salary reset for the time elapsed since the
            // saved anchors.
            generateEnergy();

            return true;
        }
        catch (IOException e)
        { Debug.Log("loadGame fail " + e); return false; }
        catch (ApplicationException e)
        { Debug.Log("loadGame fail " + e); return false; }
        catch (SerializationException e)
        { Debug.Log("loadGame fail " + e); return false; }
        catch (Exception e)
        { Debug.Log("loadGame fail " + e); return false; }
    }

    /// <summary>
    /// Reads everything into locals first and assigns the fields only after readClassObjectEnd. An
    /// exception partway through leaves every live field as it was.
    /// </summary>
    private void LoadSaveString(SaveDeserializer deserializer)
    {
        // A false start is turned into a SerializationException, which loadGame catches and
        // reports as a failed load.
        if (deserializer.readClassObjectStart())
        {
                //General
                int tmpGameLocalUid = deserializer.readInt();
                string tmpPlayerName = deserializer.readString();
                // Stored as a long, so an id that was saved empty comes back as "0".
                string tmpPUID = deserializer.readLong().ToString();
                int tmpKingdomNameId = deserializer.readInt();
                int tmpFame = deserializer.readInt();
                int tmpRank = deserializer.readInt();
                int tmpKingLevel = deserializer.readInt();
                int tmpExp = deserializer.readInt();
                int tmpCash = deserializer.readInt();
                int tmpGoldcoin = deserializer.readInt();
                int tmpBattleEnergy = deserializer.readInt();
                int tmpVersusEnergy = deserializer.readInt();
                int tmpSalaryTaken = deserializer.readInt();
                DateTime tmpLGBEtime = deserializer.readDateTimeSec();
                DateTime tmpLGVEtime = deserializer.readDateTimeSec();
                DateTime tmpLRSTDay = deserializer.readDateTimeSec();
                DateTime tmpTSATime = deserializer.readDateTimeSec();

                //Inventory
                var tmpCharAttribArray = deserializer.readClassObjectList<CharAttrib>(CharAttrib.LoadSaveStringA);
                var tmpSupporterAttribArray = deserializer.readClassObjectList<SupporterAttrib>(SupporterAttrib.LoadSaveStringA);
                var tmpInvItemDataArray = deserializer.readClassObjectList<InvItemData>(InvItemData.LoadSaveStringA);
                
                int tmpInvBagSize = deserializer.readInt();
                
                var tmpStageProgressArray = deserializer.readClassObjectList<StageProgress>(StageProgress.LoadSaveStringA);
                uint tmpTutorBitFlag = deserializer.readUInt();

                //Statistics
                int tmpCharGetCount = deserializer.readInt();
                int tmpMaxCharLevel = deserializer.readInt();
                int tmpBattleWinCount = deserializer.readInt();
                int tmpTotalKoCount = deserializer.readInt();
                int tmpMaxChainCount = deserializer.readInt();
                int tmpMaxDamage = deserializer.readInt();

                //Battle team
                var tmpBattleCharUniqueIds = deserializer.readNumList<System.Int64>().ConvertAll(System.Convert.ToString);
                // 0 marks no supporter and becomes string.Empty, mirroring the write in
                // AppendSaveString.
                long tmpBattleSupporterUid = deserializer.readLong(); string tmpBattleSupporterUniqueId = tmpBattleSupporterUid==0 ? string.Empty : tmpBattleSupporterUid.ToString();
                var tmpBattleItemIds = deserializer.readIntList();

                //Versus team
                var tmpVersusCharUniqueIds = deserializer.readNumList<System.Int64>().ConvertAll(System.Convert.ToString);
                long tmpVersusSupporterUid = deserializer.readLong(); string tmpVersusSupporterUniqueId = tmpVersusSupporterUid==0 ? string.Empty : tmpVersusSupporterUid.ToString();

                // Achievement
                var tmpTotalAchievementPoint = deserializer.readInt();
                
                // Day login Gift
                var tmpDayLoginStartDate = deserializer.readString();
                var tmpGotDayLoginGiftCount = deserializer.readInt();
                var tmpGotPayDayLoginGiftCount = deserializer.readInt();

                // Achievement Own
                var tmpAchievementOwnCharSupporterArray = deserializer.readClassObjectList<AchievementOwnCharSupporter>(AchievementOwnCharSupporter.LoadSaveStringA);
                var tmpAchievementQuestArray = deserializer.readClassObjectList<AchievementQuest>(AchievementQuest.LoadSaveStringA);
                var tmpLastGotDayLoginGiftDate = deserializer.readDateTimeSec();
                var tmpLastGotPayDayLoginGiftDate = deserializer.readDateTimeSec();


                // Shopping mall itemmall
                var tmpPurchasedItemmallArray = deserializer.readIntList();

            deserializer.readClassObjectEnd();

                gameLocalUid = tmpGameLocalUid;
                playerName = tmpPlayerName;
                playerUniqueId = tmpPUID;
                kingdomNameId = tmpKingdomNameId;
                fame = tmpFame;
                rank = tmpRank;
                kingLevel = tmpKingLevel;
                exp = tmpExp;
                cash = tmpCash;
                goldcoin = tmpGoldcoin;
                battleEnergy = tmpBattleEnergy;
                versusEnergy = tmpVersusEnergy;
                salaryTaken = tmpSalaryTaken;
                lastGenBattleEnergyTime = tmpLGBEtime;
                lastGenVersusEnergyTime = tmpLGVEtime;
                lastResetSalaryTakenDay = tmpLRSTDay;
                takeSalaryAvailableTime = tmpTSATime;

                charAttribArray = tmpCharAttribArray;
                supporterAttribArray = tmpSupporterAttribArray;
                invItemDataArray = tmpInvItemDataArray;
                invBagSize = tmpInvBagSize;
                
                stageProgressArray = tmpStageProgressArray;
                // The property setter spreads the bits into tutorFlags, which Awake has already
                // sized.
                TutorBitFlag = tmpTutorBitFlag;

                charGetCount = tmpCharGetCount;
                maxCharLevel = tmpMaxCharLevel;
                battleWinCount = tmpBattleWinCount;
                totalKoCount = tmpTotalKoCount;
                maxChainCount = tmpMaxChainCount;
                maxDamage = tmpMaxDamage;
                
                battleCharUniqueIds = tmpBattleCharUniqueIds;
                battleSupporterUniqueId = tmpBattleSupporterUniqueId;
                battleItemIds = tmpBattleItemIds;
                versusCharUniqueIds = tmpVersusCharUniqueIds;
                versusSupporterUniqueId = tmpVersusSupporterUniqueId;

                // Achievement
                totalAchievementPoint = tmpTotalAchievementPoint;
                
                // Day login Gift
                dayLoginStartDate = tmpDayLoginStartDate;
                gotDayLoginGiftCount = tmpGotDayLoginGiftCount;
                gotPayDayLoginGiftCount = tmpGotPayDayLoginGiftCount;

                // Achievement Own
                achievementOwnCharSupporterArray = tmpAchievementOwnCharSupporterArray;
                achievementQuestArray = tmpAchievementQuestArray;
                lastGotDayLoginGiftDate = tmpLastGotDayLoginGiftDate;
                lastGotPayDayLoginGiftDate = tmpLastGotPayDayLoginGiftDate;


                // Shopping mall itemmall
                purchasedItemmallArray = tmpPurchasedItemmallArray;
        } else throw new SerializationException("Inventory cannot null");
    }

	/// <summary>
	/// Returns a 64-byte key computed only from constants, so saveGame and loadGame derive
	/// identical bytes. Changing any step makes every existing save fail the hash check.
	/// </summary>
	private static byte[] generateHmackey(int saveVersion)
	{
		byte[] tmpkey = new byte[64];
		tmpkey[0] = 0; tmpkey[1] = 0; tmpkey[2] = 0; tmpkey[3] = 0; 
		tmpkey[4] = 0; tmpkey[5] = 0; tmpkey[6] = 0; tmpkey[7] = 0;
		for (int i=1;i<7;i++)
			tmpkey[i] = (byte)(tmpkey[i]^100);
		for (int i=8;i<64;i++) {
			tmpkey[i] = (byte)(tmpkey[i-8]+54); 
			tmpkey[i] = (byte)(tmpkey[i]^tmpkey[i-7]^26);
		}
		tmpkey[0] |= 1; tmpkey[63] |= 1;
		return tmpkey;
	}
    
    //--- game logic related ---
    
    public void syncLastGenBattleEnergyTime(long seconds) {
        // Sets the anchor to now plus the offset. A negative value puts it in the past, so that
        // many seconds already count toward the next point.
        lastGenBattleEnergyTime = System.DateTime.Now.AddSeconds(seconds);
    }
    
    public void syncLastGenVersusEnergyTime(long seconds) {
        lastGenVersusEnergyTime = System.DateTime.Now.AddSeconds(seconds);
    }

    /// <summary>
    /// Hours still needed to fill up equal missing points divided by the rate, minus time already
    /// elapsed. For example, at cap 68, energy 58 and rate 5 that is 2 hours; with 0.5 hours
    /// elapsed, 1.5 hours remain. Returns zero when full or overdue.
    /// </summary>
    public TimeSpan fullBattleEnergyTime() {
        int bMax = BattleEnergyMax;
        if (battleEnergy < bMax) {
			System.DateTime now = System.DateTime.Now;
            double totalhours = (bMax-battleEnergy)*1f/BATTLE_ENERGY_PER_HOUR - (now-lastGenBattleEnergyTime).TotalHours;
            if (totalhours > 0) return TimeSpan.FromHours(totalhours);
        }
        return new TimeSpan();
    }
    
    /// <summary>
    /// Same calculation for versus energy at its own rate; for example, 2 missing points at 1 per
    /// hour with 0.5 hours elapsed leaves 1.5 hours.
    /// </summary>
    public TimeSpan fullVersusEnergyTime() {
        int vMax = VersusEnergyMax;
        if (versusEnergy < vMax) {
			System.DateTime now = System.DateTime.Now;
            double totalhours = (vMax-versusEnergy)*1f/VERSUS_ENERGY_PER_HOUR - (now-lastGenVersusEnergyTime).TotalHours;
            if (totalhours > 0) return TimeSpan.FromHours(totalhours);
        }
        return new TimeSpan();
    }
        
    /// <summary>
    /// Time until the next single point: 1/rate hours minus elapsed. At 5 per hour that is 12
    /// minutes, so 7 minutes remain after 5. Returns zero when energy is at or above the cap.
    /// </summary>
    public TimeSpan nextAvailableGenBattleEnergyTime() {
        if (battleEnergy < BattleEnergyMax) {
			System.DateTime now = System.DateTime.Now;
            double totalhours = 1/BATTLE_ENERGY_PER_HOUR - (now-lastGenBattleEnergyTime).TotalHours;
            if (totalhours > 0) return TimeSpan.FromHours(totalhours);
        }
        return new TimeSpan();
    }
    
    public TimeSpan nextAvailableGenVersusEnergyTime() {
        if (versusEnergy < VersusEnergyMax) {
			System.DateTime now = System.DateTime.Now;
            double totalhours = 1/VERSUS_ENERGY_PER_HOUR - (now-lastGenVersusEnergyTime).TotalHours;
            if (totalhours > 0) return TimeSpan.FromHours(totalhours);
        }
        return new TimeSpan();
    }

    /// <summary>
    /// Converts time since each anchor into whole energy points. It returns true when at least one
    /// point of either kind accrued, even if the cap absorbed it.
    /// </summary>
    public bool generateEnergy()
    {
        bool ret = false;
		
		System.DateTime now = System.DateTime.Now;
        // Whole points earned are floor(elapsed hours × rate), clamped to 0–10000. A clock set
        // backwards gives a negative span, which clamps to 0. For example, 0.5 hours at 5 per hour
        // gives 2.5, so 2 points.
        int genBC = Mathf.FloorToInt(Mathf.Clamp((float)((now-lastGenBattleEnergyTime).TotalHours * BATTLE_ENERGY_PER_HOUR), 0, 10000));
        int bMax = BattleEnergyMax;
        if (genBC >= 1)
        {
            // On reaching the cap, energy is set to the maximum but never lowered, and the anchor
            // resets to now. Time spent while full therefore does not build up a backlog.
            if (battleEnergy+genBC >= bMax) {
                if (battleEnergy < bMax) battleEnergy = bMax;
                lastGenBattleEnergyTime = now;
            }
            else {
                battleEnergy += genBC;
                // Advances the anchor by exactly the time the whole points used. For example, 2
                // points at 5 per hour moves it 0.4 hours, so 0.1 of the 0.5 hours elapsed carries
                // over.
                lastGenBattleEnergyTime = lastGenBattleEnergyTime.AddHours((double)genBC/BATTLE_ENERGY_PER_HOUR);
            }
            ret = true;
        }

        // Same logic for versus energy at VERSUS_ENERGY_PER_HOUR.
        int genVC = Mathf.FloorToInt(Mathf.Clamp((float)((now-lastGenVersusEnergyTime).TotalHours * VERSUS_ENERGY_PER_HOUR), 0, 10000));
        int vMax = VersusEnergyMax;
        if (genVC >= 1)
        {
            if (versusEnergy+genVC >= vMax) {
                if (versusEnergy < vMax) versusEnergy = vMax;
                lastGenVersusEnergyTime = now;
            }
            else {
                versusEnergy += genVC;
                lastGenVersusEnergyTime = lastGenVersusEnergyTime.AddHours((double)genVC/VERSUS_ENERGY_PER_HOUR);
            }
            ret = true;
        }
        
        // Resets the daily count once every claim is used and the next-midnight time set by the
        // last takeSalary call has passed.
        if (salaryTaken >= SALARY_TAKEN_MAX && System.DateTime.Now >= takeSalaryAvailableTime) {
            salaryTaken = 0;
        }
        
        return ret;
    }
    
    public enum QuantityResourceEnum { NONE, CASH, GOLDCOIN, FAME, BATTLE_ENERGY, VERSUS_ENERGY, EXP };
    /// <summary>
    /// NONE, and any value not listed, reports 0.
    /// </summary>
    public int getQuantityResource(QuantityResourceEnum quantityResourceType)
    {
        switch (quantityResourceType)
        {
            case QuantityResourceEnum.CASH: return cash;
            case QuantityResourceEnum.GOLDCOIN: return goldcoin;
            case QuantityResourceEnum.FAME: return fame;
            case QuantityResourceEnum.BATTLE_ENERGY: return battleEnergy;
            case QuantityResourceEnum.VERSUS_ENERGY: return versusEnergy;
            case QuantityResourceEnum.EXP: return exp;
            default: return 0;
        }
    }

    /// <summary>
    /// Fame is capped at MaxFame and both energies at their maximums. Cash and goldcoin have no
    /// cap, and EXP goes through gainExp, so it can raise the king level.
    /// </summary>
    public void addQuantityResource(QuantityResourceEnum quantityResourceType, int changeValue)
    {
        switch (quantityResourceType)
        {
            case QuantityResourceEnum.CASH: cash += changeValue; break;
            case QuantityResourceEnum.GOLDCOIN: goldcoin += changeValue; break;
            case QuantityResourceEnum.FAME: fame += changeValue; if (fame > MaxFame) fame = MaxFame; break;
            case QuantityResourceEnum.BATTLE_ENERGY: battleEnergy += changeValue; if (battleEnergy > BattleEnergyMax) battleEnergy = BattleEnergyMax; break;
            case QuantityResourceEnum.VERSUS_ENERGY: versusEnergy += changeValue; if (versusEnergy > VersusEnergyMax) versusEnergy = VersusEnergyMax; break;
            case QuantityResourceEnum.EXP: gainExp(changeValue); break;
        }
    }

    /// <summary>
    /// Floors each value at 0; for example, cash 50 minus 80 gives 0. FAME and EXP requests are
    /// ignored.
    /// </summary>
    public void removeQuantityResource(QuantityResourceEnum quantityResourceType, int changeValue)
    {
        switch (quantityResourceType)
        {
            case QuantityResourceEnum.CASH: cash -= changeValue; if (cash < 0) cash = 0; break;
            case QuantityResourceEnum.GOLDCOIN: goldcoin -= changeValue; if (goldcoin < 0) goldcoin = 0; break;
            case QuantityResourceEnum.FAME: break; //can't be removed
            case QuantityResourceEnum.BATTLE_ENERGY: battleEnergy -= changeValue; if (battleEnergy < 0) battleEnergy = 0; break;
            case QuantityResourceEnum.VERSUS_ENERGY: versusEnergy -= changeValue; if (versusEnergy < 0) versusEnergy = 0; break;
            case QuantityResourceEnum.EXP: break; //can't be removed
        }
    }

	/// <summary>
	/// Returns null for rank 0 or below. Otherwise the attack bonus is 10 + 15 × (rank − 1) and the
	/// defence bonus is 10 × (rank − 1); rank 4 gives +55 attack and +30 defence.
	/// </summary>
	public static UnitAttribModifierInfo[] kingAttribModifierAtRank(int kingRank)
	{
		if (kingRank <= 0) return null;
		
		UnitAttribModifierInfo[] modifierInfoArray = new UnitAttribModifierInfo[2];
		modifierInfoArray[0] = new UnitAttribModifierInfo(); 
		modifierInfoArray[0].modifierType = UnitAttribModifierEnum.PHY_ATK_ADD;
        modifierInfoArray[0].modifierValue = 10 + (kingRank-1)*15;
		modifierInfoArray[1] = new UnitAttribModifierInfo(); 
		modifierInfoArray[1].modifierType = UnitAttribModifierEnum.PHY_DEF_ADD;
        modifierInfoArray[1].modifierValue = (kingRank-1)*10;
		
		return modifierInfoArray;
	}

    /// <summary>
    /// Sets the next claim time to now plus the offset in seconds.
    /// </summary>
    public void syncSalaryAvailableTime(long second) {
        takeSalaryAvailableTime = System.DateTime.Now.AddSeconds(second);
    }
    /// <summary>
    /// Returns the time left before the next claim, or zero once that time has passed.
    /// </summary>
    public TimeSpan nextSalaryAvailabelTime() {
        if (takeSalaryAvailableTime >= System.DateTime.Now)
            return takeSalaryAvailableTime - System.DateTime.Now;
        return new TimeSpan(0);
    }
    /// <summary>
    /// Returns 1 once the availability time has passed. Before that, -1 means claims remain but a
    /// cooldown is running, and -2 means the daily claims are used up.
    /// </summary>
    public int canTakeSalary() {
        if (System.DateTime.Now < takeSalaryAvailableTime)
            return salaryTaken < SALARY_TAKEN_MAX ? -1 : -2;
        else return 1;
    }
	/// <summary>
	/// Before the available time it refuses. Cooldowns grow with each claim: the 1st claim waits
	/// (2×1−1)×5 = 5 minutes and the 2nd waits 15 minutes. The claim that reaches SALARY_TAKEN_MAX
	/// blocks until next midnight. Each claim pays SalaryCash at the current rank.
	/// </summary>
	public bool takeSalary() {
        if (System.DateTime.Now < takeSalaryAvailableTime)
            return false;
		if (salaryTaken+1 < SALARY_TAKEN_MAX)
        {
		    salaryTaken ++;
            takeSalaryAvailableTime = System.DateTime.Now.AddMinutes((2*salaryTaken-1)*5);
        } else { // if salaryTaken+1 == SALARY_TAKEN_MAX
		    salaryTaken ++;
            takeSalaryAvailableTime = System.DateTime.Today.AddDays(1);
        }
		cash += SalaryCash;
		return true;
	}

    /// <summary>
    /// Gives the item a new id from the counter only if it has none, then appends it. It does not
    /// check capacity, so callers check bag space first.
    /// </summary>
    bool addInvItemNewSlot(InvItemData newInvItemData, bool newFlag = true)
    {
        //set unique ID
        if (string.IsNullOrEmpty(newInvItemData.itemUniqueId))
            newInvItemData.itemUniqueId = (InvItemData.nextUniqueId ++).ToString();
        //add to list
        newInvItemData.newFlag = newFlag;
        invItemDataArray.Add(newInvItemData);
        return true;
    }

    /// <summary>
    /// Returns whether the inventory changed. A non-stacking item takes a new slot if there is room
    /// or allowFewer is set. A stacking item adds its whole quantity to the first stack with the
    /// same InvItemInfo reference, skipping the bag check, and the passed object is not stored.
    /// </summary>
    public bool addInvItem(InvItemData newInvItemData, bool allowFewer)
    {
        //1. check if it is QtyItem
        if (!newInvItemData.isQtyItem) { //assuming qty = 1 or 0
            if (allowFewer || !isInvBagSizeFull())
                return addInvItemNewSlot(newInvItemData);
            return false; //not modified, unable to expand
        }

        //2. add qty to existing InvItemData, if any
        int tmpIter = newInvItemData.qty;
        // Returning inside the foreach stops the lazy iterator before the list changes, so no
        // enumeration error can occur.
        foreach (InvItemData newItemData in findItemData(newInvItemData.itemInfo)) {
            newItemData.qty += tmpIter;
            return true; //end, not going to use the provided invItem
        }

        //3. if not exist, add to new item slot
        if (tmpIter > 0 && (allowFewer || !isInvBagSizeFull()))
        {
            tmpIter = 0;
            return addInvItemNewSlot(newInvItemData);
        }

        return false; //not modified, unable to expand
    }

    /// <summary>
    /// Returns how many units were added. Non-stacking items get one slot per unit, each with
    /// quantity 1, stopping when the bag fills unless allowFewer is set. For example, 3 units with
    /// one free slot and allowFewer false adds 1.
    /// </summary>
    public int addInvItemQty(InvItemInfo itemInfo, int itemQty, int itemQuality, bool allowFewer)
    {
        if (itemQty <= 0) return 0;
        //1. check if it is QtyItem
        if (!InvItemInfo.isQtyItem(itemInfo.itemClass))
        {
            if (!allowFewer && isInvBagSizeFull()) return 0;
            int ret = 0;
            for (int i = 0; i < itemQty; i++)
            {
                if (!allowFewer && isInvBagSizeFull()) 
                    break;
                InvItemData newInvItemData = InvItemData.createItemData(itemInfo, 1, itemQuality);
                addInvItemNewSlot(newInvItemData);
                ret ++;
            }
            return ret;
        }

        //2. add qty to existing InvItemData, if any
        int tmpIter = itemQty;
        // The whole quantity goes to the first matching stack; tmpIter becomes 0, so later matches
        // receive nothing.
        foreach (InvItemData newItemData in findItemData(itemInfo))
        {
            newItemData.qty += tmpIter;
            tmpIter = 0;			
        }

        //3. if not exist, add to new item slot
        if (tmpIter > 0 && (allowFewer || !isInvBagSizeFull()))
        {
			InvItemData newInvItemData = InvItemData.createItemData(itemInfo, itemQty, itemQuality);
			addInvItemNewSlot(newInvItemData);
        }
        else if (tmpIter > 0) return 0;
        return itemQty;
    }

    /// <summary>
    /// Matches by itemId across all slots, so two InvItemInfo objects sharing an id both count.
    /// </summary>
    public bool isItemExist(int itemId)
    {
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemInfo.itemId == itemId) return true;
        }
        return false;
    }
    /// <summary>
    /// Sums the quantity over every slot with this itemId.
    /// </summary>
    public int getItemQtyX(int itemId)
    {
        int ret = 0;
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemInfo.itemId == itemId) ret += itemData.qty;
        }
        return ret;
    }

    /// <summary>
    /// Lazy iterator over the live list: adding or removing slots while enumerating throws, so
    /// collect the results first if you need to change the list.
    /// </summary>
    public IEnumerable<InvItemData> findItemData(int itemId)
    {
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemInfo.itemId == itemId) yield return itemData;
        }
    }
    
    /// <summary>
    /// Matches by InvItemInfo reference rather than by id, which is how the add and remove methods
    /// pick stacks.
    /// </summary>
    public IEnumerable<InvItemData> findItemData(InvItemInfo itemInfo)
    {
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemInfo == itemInfo) yield return itemData;
        }
    }
    
    //assuming unique, otherwise only return first item
    public InvItemData getItemData(string itemUniqueId)
    {
        // Null or empty ids return null without scanning. Otherwise this is a linear search that
        // returns the first match.
        if (string.IsNullOrEmpty(itemUniqueId)) return null;
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemUniqueId == itemUniqueId) return itemData;
        }
        return null;
    }
    
    /// <summary>
    /// Destroy is required because InvItemData is a Unity object, and Unity defers the actual
    /// destruction to the end of the frame.
    /// </summary>
    public bool removeInvItemSlot(InvItemData invItemData) //remove whole stack
    {
        if (!invItemDataArray.Remove(invItemData)) return false;
        Destroy(invItemData);
        return true;
    }

    /// <summary>
    /// Returns the quantity removed. Non-stacking items must go through removeInvItemSlot. Without
    /// allowFewer the stack must hold the full amount. For example, removing 8 from a stack of 5
    /// with allowFewer removes 5 and deletes the slot.
    /// </summary>
    public int removeInvItemQtyAtSlot(InvItemData itemData, int itemQty, bool allowFewer)
    {
        if (itemQty <= 0) return 0;
        if (!itemData.isQtyItem) return 0; //non-qty item only remove whole item
        if (!allowFewer && itemData.qty < itemQty) return 0;

        int retRemove = Mathf.Min(itemQty, itemData.qty);
        itemData.qty -= retRemove;
        if (itemData.qty <= 0) { //remove from list
            invItemDataArray.Remove(itemData);
            Destroy(itemData);
        }
        return retRemove;
    }

    /// <summary>
    /// Returns the quantity removed across all stacks of this item. Without allowFewer, a first
    /// pass totals the available quantity and returns 0 with no change if it falls short.
    /// </summary>
    public int removeInvItemQty(InvItemInfo itemInfo, int itemQty, bool allowFewer)
    {
        if (itemQty <= 0) return 0;
        if (!InvItemInfo.isQtyItem(itemInfo.itemClass)) return 0; //non-qty item don't remove by qty

        //test first
        if (!allowFewer)
        {
            int remainToTake = itemQty;
            for (int i=invItemDataArray.Count-1; i>=0; i--)
            {
                InvItemData itemData = invItemDataArray[i];
                if (itemData.itemInfo != itemInfo) continue;
                int retRemove = Mathf.Min(remainToTake, itemData.qty);
                remainToTake = remainToTake - retRemove;
            }
            if (remainToTake > 0) return 0;
        }

        //take item from later slot
        int remainToDestory = itemQty;
        // Takes from the last stacks first, walking backwards so RemoveAt does not shift unvisited
        // indices. For example, stacks [4, 3] minus 5 delete the 3-stack and leave 2, returning 5.
        for (int i=invItemDataArray.Count-1; i>=0; i--)
        {
            InvItemData itemData = invItemDataArray[i];
            if (itemData.itemInfo != itemInfo) continue;
            int retRemove = Mathf.Min(remainToDestory, itemData.qty);
            itemData.qty -= retRemove;
            remainToDestory -= retRemove;
            if (itemData.qty <= 0) { //remove from list
                invItemDataArray.RemoveAt(i);
                Destroy(itemData);
            }
            if (remainToDestory <= 0) break;
        }
        return itemQty - remainToDestory;
    }

    /// <summary>
    /// Clears the stage and end-level inputs set up for a single battle.
    /// </summary>
    public void clearBattleInput()
    {
		battleStageInfo = null;
		battleEndLevelName = string.Empty;
    }

    /// <summary>
    /// Returns null when the bag is full and allowFewer is false. Achievement updates run before
    /// the character is created. A negative quality or level selects the CharInfo default. The five
    /// equipment slots match what finishedResourceLoad re-links.
    /// </summary>
    public CharAttrib addCharAttrib(CharInfo charInfo, int quality, int level, bool allowFewer)
	{
        if (!allowFewer && isInvBagSizeFull()) return null;

        if (OfflineManager.Instance!=null) {
            OfflineManager.Instance.updateAchievementQuest("QUALITY_CHAR_GE", quality, 1);
            OfflineManager.Instance.updateAchievementOwnCharSupporter("CHAR", charInfo.charInfoId, 1);
        }
        CharAttrib newCharAttrib = new CharAttrib();
        newCharAttrib.charInfo = charInfo;
        // Takes its id from the static counter that finishedResourceLoad keeps above every loaded
        // id.
        newCharAttrib.charUniqueId = (CharAttrib.nextUniqueId ++).ToString();
        newCharAttrib.kingdomNameId = charInfo.kingdomNameId;
        newCharAttrib.quality = (quality<0) ? charInfo.defaultQuality : quality;
        newCharAttrib.level = (level<0) ? charInfo.initLevel : level;
        newCharAttrib.exp = 0;
        newCharAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
        newCharAttrib.addUnitAttrib = new UnitAttrib();
        newCharAttrib.equipment = new InvItemData[5];
        charAttribArray.Add(newCharAttrib);
        return newCharAttrib;
    }
    /// <summary>
    /// Same bag rule as addCharAttrib. A negative quality uses the default, and two equipment slots
    /// are created, matching the supporter loop in finishedResourceLoad.
    /// </summary>
    public SupporterAttrib addSupporterAttrib(SupporterInfo supporterInfo, int quality, bool allowFewer)
    {
        if (!allowFewer && isInvBagSizeFull()) return null;

        if (OfflineManager.Instance!=null) OfflineManager.Instance.updateAchievementOwnCharSupporter("SUPPORTER", supporterInfo.charInfoId, 1);
        SupporterAttrib newSupporterAttrib = new SupporterAttrib();
        newSupporterAttrib.supporterInfo = supporterInfo;
        newSupporterAttrib.charUniqueId = (SupporterAttrib.nextUniqueId ++).ToString();
        newSupporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
        newSupporterAttrib.quality = (quality<0) ? supporterInfo.defaultQuality : quality;
        //keep all other attrib empty
        newSupporterAttrib.equipment = new InvItemData[2];
        supporterAttribArray.Add(newSupporterAttrib);
        return newSupporterAttrib;
    }

    //about stageInfoId
    public int isStageRequirementPass(StageInfo stageInfo)
    {
        if (battleEnergy < stageInfo.payBattleEnergy)
            return -1;
        if (kingLevel < stageInfo.reqKingLevel)
            return -2;
        if (fame < stageInfo.reqFame || rank < stageInfo.reqRank
            || cash < stageInfo.payCash || goldcoin < stageInfo.payGoldCoin || versusEnergy < stageInfo.payVersusEnergy)
            return -3;
        if (stageInfo.reqStageId != 0) {
            StageProgress stageProc = getStageProcess(stageInfo.reqStageId);
            if (stageProc == null || stageProc.winCount <= 0) return -4;
        }
        if (stageInfo.oneTimeStage) {
            StageProgress stageProc = getStageProcess(stageInfo.stageId);
            if (stageProc != null && stageProc.winCount > 0) return -5;
        }
        return 1;
    }

    /// <summary>
    /// Quick-play variant: -6 means a one-time stage cannot be quick-played. -4 means the
    /// prerequisite stage is missing or has not reached its own reqQuickPlayLimit of quick plays.
    /// -5 means this stage has already used up its quick plays.
    /// </summary>
    public int isStageRequirementPassQuickPlay(StageInfo stageInfo)
    {
        if (battleEnergy < stageInfo.payBattleEnergy)
            return -1;
        if (kingLevel < stageInfo.reqKingLevel)
            return -2;
        if (fame < stageInfo.reqFame || rank < stageInfo.reqRank
            || kingLevel < stageInfo.reqKingLevel
            || cash < stageInfo.payCash || goldcoin < stageInfo.payGoldCoin
            || battleEnergy < stageInfo.payBattleEnergy || versusEnergy < stageInfo.payVersusEnergy)
            return -3;
        if (stageInfo.oneTimeStage)
            return -6;
        if (stageInfo.reqStageId != 0) {
            StageProgress stageProc = getStageProcess(stageInfo.reqStageId);
            StageInfo reqStageInfo = stageInfoRes.getStage(stageInfo.reqStageId);
            if (stageProc == null || reqStageInfo == null || stageProc.quickPlayCount < reqStageInfo.reqQuickPlayLimit) 
                return -4;
        }
        StageProgress stageProcess = getStageProcess(stageInfo.stageId);
        if (stageProcess != null && stageProcess.quickPlayCount >= stageInfo.reqQuickPlayLimit) 
            return -5;

        return 1;
    }

    /// <summary>
    /// A stage shows once it has been played or force-shown, or once its prerequisite stage has
    /// been won.
    /// </summary>
    public bool isShowStage(StageInfo stageInfo)
    {
        //PlayBegin
        StageProgress stageProc = getStageProcess(stageInfo.stageId);
        if (stageProc != null && (stageProc.forceShow || stageProc.playCount > 0)) return true;
        
        //OtherRel
        if (stageInfo.reqStageId != 0) {
            StageProgress reqStageProc = getStageProcess(stageInfo.reqStageId);
            if (reqStageProc != null && reqStageProc.winCount > 0) return true;
        }
        return false;
    }

    //Attention: Stage check & deposit part
    public void payStageRequirement(StageInfo stageInfo) {
        cash -= stageInfo.payCash;
        goldcoin -= stageInfo.payGoldCoin;
        battleEnergy -= stageInfo.payBattleEnergy;
        versusEnergy -= stageInfo.payVersusEnergy;
    }

	/// <summary>
	/// First-clear or replay is decided from winCount before the win is recorded, so this must run
	/// before updateStageProgress adds the win, or first-clear rewards are missed.
	/// </summary>
	public RewardItemReceived gainStageReward(StageInfo stageInfo, RewardItemRec rewardRec, int rewardItemQty)
    {
        RewardItemReceived itemReceive = null;
        if (stageInfo != null)
        {
            StageProgress stageProc = getStageProcess(stageInfo.stageId);
            if (stageProc == null || stageProc.winCount <= 0) { //first complete
                addQuantityResource(QuantityResourceEnum.FAME, stageInfo.rewardFame);
                // Promotion reward only raises rank, never lowers it.
                rank = Mathf.Max(rank, stageInfo.rewardPromoteRank);
				gainExp(stageInfo.rewardExp);
                cash += stageInfo.rewardCash;
                goldcoin += stageInfo.rewardGoldcoin;
                // Energy rewards apply only below the cap and stop at the cap; energy already
                // above the cap is left as is.
                if (battleEnergy < BattleEnergyMax) {
                    battleEnergy = Mathf.Min(battleEnergy+stageInfo.rewardBattleEnergy, BattleEnergyMax);
                }
                if (versusEnergy < VersusEnergyMax) {
                    versusEnergy = Mathf.Min(versusEnergy+stageInfo.rewardVersusEnergy, VersusEnergyMax);
                }
            } else { //repeat replay
                addQuantityResource(QuantityResourceEnum.FAME, stageInfo.replayRewardFame);
				gainExp(stageInfo.replayRewardExp);
                cash += stageInfo.replayRewardCash;
                goldcoin += stageInfo.replayRewardGoldcoin;
                if (battleEnergy < BattleEnergyMax) {
                    battleEnergy = Mathf.Min(battleEnergy+stageInfo.replayRewardBattleEnergy, BattleEnergyMax);
                }
                if (versusEnergy < VersusEnergyMax) {
                    versusEnergy = Mathf.Min(versusEnergy+stageInfo.replayRewardVersusEnergy, VersusEnergyMax);
                }
            }
        }
        if (rewardRec != null)
        {
            itemReceive = new RewardItemReceived();
            itemReceive.sourceRec = rewardRec;
            itemReceive.rewardItemQty = rewardItemQty;
            // A reward record is a resource, an item or a character. For non-stacking items and
            // characters, rewardItemQty is passed on as the quality rather than a count.
            if (rewardRec.resourceType != QuantityResourceEnum.NONE)
            {
                addQuantityResource(rewardRec.resourceType, rewardItemQty);
            }
            else if (rewardRec.itemInfo != null)
            {
                if (InvItemInfo.isQtyItem(rewardRec.itemInfo.itemClass))
                {
                    addInvItemQty(rewardRec.itemInfo, rewardItemQty, 0, true);
                }
                else
                {
                    InvItemData newInvItemData = InvItemData.createItemData(rewardRec.itemInfo, 1, rewardItemQty);
                    if (addInvItemNewSlot(newInvItemData))
                        itemReceive.itemData = newInvItemData;
                    else Destroy(newInvItemData);
                }
            }
            else if (rewardRec.charBaseInfo != null)
            {
                // addCharAttrib is called with allowFewer false, so a full bag leaves charData and
                // supporterData null.
                if (rewardRec.charBaseInfo is CharInfo)
                    itemReceive.charData = addCharAttrib((CharInfo)rewardRec.charBaseInfo, rewardItemQty, 1, false);
                else if (rewardRec.charBaseInfo is SupporterInfo)
                    itemReceive.supporterData = addSupporterAttrib((SupporterInfo)rewardRec.charBaseInfo, rewardItemQty, false);
                //else unknown
            }
		}
        return itemReceive;
	}

    /// <summary>
    /// Same capping rules as the replay branch of gainStageReward, using the quick-play reward
    /// fields.
    /// </summary>
    public void gainStageRewardQuickPlay(StageInfo stageInfo) {
        addQuantityResource(QuantityResourceEnum.FAME, stageInfo.quickPlayRewardFame);
		gainExp(stageInfo.quickPlayRewardExp);
        cash += stageInfo.quickPlayRewardCash;
        goldcoin += stageInfo.quickPlayRewardGoldcoin;
        if (battleEnergy < BattleEnergyMax) {
            battleEnergy = Mathf.Min(battleEnergy+stageInfo.quickPlayRewardBattleEnergy, BattleEnergyMax);
        }
        if (versusEnergy < VersusEnergyMax) {
            versusEnergy = Mathf.Min(versusEnergy+stageInfo.quickPlayRewardVersusEnergy, VersusEnergyMax);
        }
    }

    /// <summary>
    /// Returns the remaining cooldown of the first stage in the chapter, in stageInfoArray order,
    /// whose reset time is still in the future; otherwise zero.
    /// </summary>
    public TimeSpan nextResetStageAvailableTime(int chapterNameId)
    {
        foreach (StageInfo stageInfo in stageInfoRes.stageInfoArray) {
            if (stageInfo == null || stageInfo.chapterNameId != chapterNameId) continue;
            StageProgress stageProc = getStageProcess(stageInfo.stageId);
            if (stageProc != null && stageProc.resetStageAvailableTime > System.DateTime.Now)
                return stageProc.resetStageAvailableTime - System.DateTime.Now;
        }
        return new TimeSpan();
    }

    /// <summary>
    /// Applies the synced offset to every stage in the chapter that has a progress record.
    /// </summary>
    public void syncResetStageAvailableTime(int chapterNameId, long seconds)
    {
        foreach (StageInfo stageInfo in stageInfoRes.stageInfoArray) {
            if (stageInfo == null || stageInfo.chapterNameId != chapterNameId) continue;
            StageProgress stageProc = getStageProcess(stageInfo.stageId);
            if (stageProc != null) stageProc.syncResetStageAvailableTime(seconds);
        }
    }

    /// <summary>
    /// Pass 0 inspects the chapter and pass 1, skipped when testCanReset is set, resets it. A reset
    /// gives every stage with progress a 7-day cooldown and a quick-play count of 0. For example,
    /// two stages off cooldown with counts 2 and 0 reset and return 1.
    /// </summary>
    public int resetStageQuickPlayCount(int chapterNameId, bool testCanReset)
    {
        bool haveQP=false, isOffCD=false, hasAffectStage=true;
        for (int testSave = 0; testSave < (testCanReset ? 1 : 2); testSave ++) {
            foreach (StageInfo stageInfo in stageInfoRes.stageInfoArray) {
                if (stageInfo == null || stageInfo.chapterNameId != chapterNameId) continue;
                StageProgress stageProcess = getStageProcess(stageInfo.stageId);
                if (stageProcess == null) continue;
                if (testSave == 0) {
                    // hasAffectStage stays true only while every stage seen so far is off
                    // cooldown; haveQP becomes true once any stage has quick plays.
                    hasAffectStage = hasAffectStage
                            && stageProcess.resetStageAvailableTime <= System.DateTime.Now;
                    haveQP = haveQP || stageProcess.quickPlayCount > 0;
                    isOffCD = isOffCD || (hasAffectStage && haveQP);
                } else if (testSave == 1 && isOffCD) {
                    stageProcess.resetStageAvailableTime = System.DateTime.Now.AddDays(7);
                    stageProcess.quickPlayCount = 0;
                }
            }
        }
        // Codes are checked in this order: -4 nothing to reset, -3 some stage still on cooldown,
        // -1 no stage met both conditions at the same point in the scan.
        if (!haveQP) return -4; /*noCountToReset*/
        if (!hasAffectStage) return -3; /*offCooldown*/
        if (!isOffCD) return -1; /*onCooldown*/
        return 1;
    }

	//update reasonable exp, and return true if king level up
	public bool gainExp(int expAdd) {
		// Returns true if at least one level was gained. Each level costs
		// CharAttrib.expTable[kingLevel]; for example, with hypothetical costs of 100 and 250,
		// gaining 400 from level 1 at 0 exp ends at level 3 with 50 left.
		bool upLevel = false;
		exp = exp+expAdd;
        if (kingLevel < 1) kingLevel = 1;
		while (true) {
            // At the last level the table supports, exp stops converting and is capped at 999999.
            if (kingLevel+1 >= CharAttrib.expTable.Length) {
                if (exp > 999999) exp = 999999;
                break;
            }
            if (exp >= CharAttrib.expTable[kingLevel]) {
                exp -= CharAttrib.expTable[kingLevel];
                kingLevel ++;
                if (OfflineManager.Instance!=null) OfflineManager.Instance.updateAchievementQuest("KING_LEVEL_GE", kingLevel, 0);
                upLevel = true;
            } else break;
        }
        return upLevel;
	}

	//called after single stage end
    public void updateStageProgress(int stageId, bool isFinish, bool isWin, int clearTime, int killCount, int maxChainCount, bool isQuickPlay = false)
	{
        // Counts the win in battleWinCount for any stage.
        if (isFinish && isWin) battleWinCount++;
        StageProgress stageProcess = new StageProgress();
        stageProcess.stageId = stageId;
        // Probes with a record that only sets stageId, relying on the list being ordered by
        // StageProgress's default comparison. A miss returns the complement of the insertion
        // index.
        int foundIndex = stageProgressArray.BinarySearch(stageProcess);
        if (foundIndex >= 0) stageProcess = stageProgressArray[foundIndex];
        //else new item

        if (isFinish) { 
            stageProcess.playCount ++;
            if (isWin) {
                // The first win sets the best clear time; later wins keep the smaller value.
                stageProcess.bestClearTime = stageProcess.winCount>0 ? Mathf.Min(stageProcess.bestClearTime,clearTime) : clearTime;
                stageProcess.winCount ++;
                if (OfflineManager.Instance!=null) OfflineManager.Instance.updateAchievementQuest("FINISH_STAGE", stageId, 1);
            }

            stageProcess.bestKoCount = Mathf.Max(stageProcess.bestKoCount, killCount);
            stageProcess.bestChainCount = Mathf.Max(stageProcess.bestChainCount, maxChainCount);
        }

        // Quick plays are counted even when isFinish is false.
        if (isQuickPlay) stageProcess.quickPlayCount ++;

        //act
        if (foundIndex < 0) stageProgressArray.Insert(~foundIndex, stageProcess);
    }

    /// <summary>
    /// Replaces the record with the same key, or inserts it in order, and returns the object passed
    /// in.
    /// </summary>
    public StageProgress updateStageProgress(StageProgress stageProcess)
    {
        int foundIndex = stageProgressArray.BinarySearch(stageProcess);
        if (foundIndex >= 0)
            stageProgressArray[foundIndex] = stageProcess;
        else if (foundIndex < 0)
            stageProgressArray.Insert(~foundIndex, stageProcess);
        return stageProcess;
    }
    
    /// <summary>
    /// Returns the stored record or null; the probe object is never added to the list.
    /// </summary>
    public StageProgress getStageProcess(int stageId)
    {
        StageProgress stageProcess = new StageProgress();
        stageProcess.stageId = stageId;
        int foundIndex = stageProgressArray.BinarySearch(stageProcess);
        if (foundIndex >= 0) return stageProgressArray[foundIndex];
        return null;
    }
    
    public bool isStageCleared(int stageId)
    {
        StageProgress stageProcess = new StageProgress();
        stageProcess.stageId = stageId;
        int foundIndex = stageProgressArray.BinarySearch(stageProcess);
        if (foundIndex >= 0) {
            return stageProgressArray[foundIndex].winCount > 0;
        }
        return false;
    }

    /// <summary>
    /// Sums a power score over the battle team. Ids missing from charAttribArray are skipped, and
    /// the king's rank bonus applies only to characters whose non-zero kingdomNameId matches the
    /// player's. In offline mode the result is also stored in totalZhanLi.
    /// </summary>
    public void calcTeamTotalPower(out int power) {
        power = 0;
        float modifySum = 1f; //sum of all modifier each round to multiply char power
        
        SupporterAttrib suppAttrib = null;
        if (!string.IsNullOrEmpty(battleSupporterUniqueId))
        {
            foreach (SupporterAttrib eachSupp in supporterAttribArray) {
                if (battleSupporterUniqueId == eachSupp.charUniqueId) { 
                    suppAttrib = eachSupp;
                    break;
                }
            }
        }
        List<CharAttrib> charAttribInBatList = new List<CharAttrib>();
        foreach (string eachUniqueId in battleCharUniqueIds)
        {
            if (string.IsNullOrEmpty(eachUniqueId)) continue;
            foreach (CharAttrib eachChar in charAttribArray) {
                if (eachUniqueId == eachChar.charUniqueId) {
                    charAttribInBatList.Add(eachChar);
                    break;
                }
            }
        }

        UnitAttrib charAttribsCur = new UnitAttrib();
        UnitAttribModifierInfo[] kingModifiers = kingAttribModifierAtRank(rank);
        foreach (CharAttrib curChar in charAttribInBatList)
        {
            bool isAlly = false;
            if (curChar.kingdomNameId != 0 && curChar.kingdomNameId == kingdomNameId) isAlly = true;
            curChar.calcCurAttrib(charAttribsCur, suppAttrib, isAlly ? kingModifiers : null, charAttribInBatList);
			// For example, hpMax 1000, phyAtk 100, atkSpeed 2, phyDef 80, spMax 50 and moveSpeed
			// 10 give 150 + 62.5 + 100 + 10 + 8.7 = 331.2, which truncates to 331. modifySum stays
			// 1.
			power = power + (int)(modifySum*(0.15f*charAttribsCur.hpMax + 1.25f*charAttribsCur.phyAtk*(1.0f/charAttribsCur.atkSpeed) + 1.25f*charAttribsCur.phyDef + 0.2f*charAttribsCur.spMax + 0.87f*charAttribsCur.moveSpeed));
        }


        if(!GameConfig.OnlineMode) totalZhanLi = power;
    }

	/// <summary>
	/// Uses the same team selection and bonus rule as calcTeamTotalPower, but adds raw attack and
	/// defence.
	/// </summary>
	public void calcTeamTotalAtkDef(out int totalAtk, out int totalDef) {
		totalAtk = 0; totalDef = 0;
		
		SupporterAttrib suppAttrib = null;
		if (!string.IsNullOrEmpty(battleSupporterUniqueId))
		{
			foreach (SupporterAttrib eachSupp in supporterAttribArray) {
				if (battleSupporterUniqueId == eachSupp.charUniqueId) { 
					suppAttrib = eachSupp;
					break;
				}
			}
		}
		
		List<CharAttrib> charAttribInBatList = new List<CharAttrib>();
		foreach (string eachUniqueId in battleCharUniqueIds)
		{
			if (string.IsNullOrEmpty(eachUniqueId)) continue;
			foreach (CharAttrib eachChar in charAttribArray) {
				if (eachUniqueId == eachChar.charUniqueId) {
					charAttribInBatList.Add(eachChar);
					break;
				}
			}
		}
		
		UnitAttrib charAttribsCur = new UnitAttrib();
		UnitAttribModifierInfo[] kingModifiers = kingAttribModifierAtRank(rank);
		foreach (CharAttrib curChar in charAttribInBatList)
		{
			bool isAlly = false;
			if (curChar.kingdomNameId != 0 && curChar.kingdomNameId == kingdomNameId) isAlly = true;
			curChar.calcCurAttrib(charAttribsCur, suppAttrib, isAlly ? kingModifiers : null, charAttribInBatList);
			totalAtk = totalAtk + charAttribsCur.phyAtk;
			totalDef = totalDef + charAttribsCur.phyDef;
		}
	}

    /// <summary>
    /// Searches only the current battle team and its supporter. It returns the charUniqueNameId of
    /// the first holder found, or -1.
    /// </summary>
    public int getItemEquipedToUniqueNameId(InvItemData invItemData)
    {
        foreach (string eachUniqueId in battleCharUniqueIds)
        {
            if (string.IsNullOrEmpty(eachUniqueId)) continue;
            foreach (CharAttrib eachChar in charAttribArray)
            {
                if (eachChar.charUniqueId == eachUniqueId)
                {
                    if (eachChar.isItemEquiped(invItemData))
                        return eachChar.charInfo.charUniqueNameId;
                }
            }
        }
        if (!string.IsNullOrEmpty(battleSupporterUniqueId))
        {
            foreach (SupporterAttrib eachSupporter in supporterAttribArray)
            {
                if (eachSupporter.charUniqueId == battleSupporterUniqueId) { 
                    if (eachSupporter.isItemEquiped(invItemData))
                        return eachSupporter.supporterInfo.charUniqueNameId;
                }
            }
        }
        return -1;
    }
	
	/// <summary>
	/// Same scope as getItemEquipedToUniqueNameId: items worn by characters outside the battle team
	/// are not reported.
	/// </summary>
	public bool isItemEquiped(InvItemData invItemData)
	{
		foreach (string eachUniqueId in battleCharUniqueIds)
		{
			if (string.IsNullOrEmpty(eachUniqueId)) continue;
			foreach (CharAttrib eachChar in charAttribArray)
			{
				if (eachChar.charUniqueId == eachUniqueId)
				{
					if (eachChar.isItemEquiped(invItemData))
						return true;
				}
			}
		}
		if (!string.IsNullOrEmpty(battleSupporterUniqueId))
		{
			foreach (SupporterAttrib eachSupporter in supporterAttribArray)
			{
				if (eachSupporter.charUniqueId == battleSupporterUniqueId) { 
					if (eachSupporter.isItemEquiped(invItemData))
						return true;
				}
			}
		}
		return false;
	}

    public bool isBattleCharUniqueId(string charUniqueId)
    {
        foreach (string eachUniqueId in battleCharUniqueIds)
        {
            if (eachUniqueId == charUniqueId) return true;
        }
        return false;
    }

    public bool isBattleSupporterUniqueId(string charUniqueId)
    {
        if (!string.IsNullOrEmpty(battleSupporterUniqueId) && charUniqueId == battleSupporterUniqueId) return true;
        return false;
    }

    public bool isBattleItemId(int itemId)
    {
        foreach (int eachItemId in battleItemIds)
        {
            if (eachItemId == itemId) return true;
        }
        return false;
    }

    public CharAttrib getCharAttrib(string charUniqueId)
    {
        foreach (CharAttrib eachCharAttrib in charAttribArray)
        {
            if (eachCharAttrib.charUniqueId == charUniqueId) return eachCharAttrib;
        }
        return null;
    }

    /// <summary>
    /// Refuses characters in the battle team; otherwise returns whether the character was in the
    /// list.
    /// </summary>
    public bool removeCharAttrib(CharAttrib charAttrib)
    {
        if (isBattleCharUniqueId(charAttrib.charUniqueId)) return false;
        if (!charAttribArray.Remove(charAttrib)) return false;
        return true;
    }

    public SupporterAttrib getSupporterAttrib(string charUniqueId)
    {
        foreach (SupporterAttrib eachSupporterAttrib in supporterAttribArray)
        {
            if (eachSupporterAttrib.charUniqueId == charUniqueId) return eachSupporterAttrib;
        }
        return null;
    }

    /// <summary>
    /// Refuses the battle supporter; otherwise returns whether it was in the list.
    /// </summary>
    public bool removeSupporterAttrib(SupporterAttrib supporterAttrib)
    {
        if (isBattleSupporterUniqueId(supporterAttrib.charUniqueId)) return false;
        if (!supporterAttribArray.Remove(supporterAttrib)) return false;
        return true;
    }

    /// <summary>
    /// -1 when fame is below fameTable[rank] (150 at rank 0), -2 when no higher rank exists in the
    /// table; otherwise 1.
    /// </summary>
    public int canLevelUpRank()
    {
        if (fame < fameTable[rank]) return -1;
        if (rank + 1 >= fameTable.Length) return -2;
        return 1;
    }

    /// <summary>
    /// Spends the required fame; for example, 200 fame at rank 0 becomes rank 1 with 50 fame.
    /// </summary>
    public bool levelUpRank()
    {
        if (canLevelUpRank() < 0) return false;
        fame -= fameTable[rank];
        rank ++;
        if (OfflineManager.Instance!=null) OfflineManager.Instance.updateAchievementQuest("RANK_GE", rank, 0);
        return true;
    }

    /// <summary>
    /// Caps fame at the current rank's requirement, so fame beyond what promotion needs is lost in
    /// addQuantityResource. For example, 140 + 50 at rank 0 stops at 150.
    /// </summary>
    public int MaxFame { get { return rank<fameTable.Length ? fameTable[rank] : fameTable[fameTable.Length-1]; } }

    /// <summary>
    /// Characters, supporters and item slots share one limit; for example, 10 + 2 + 38 with
    /// invBagSize 50 is full.
    /// </summary>
    public bool isInvBagSizeFull() {
        return charAttribArray.Count+supporterAttribArray.Count+invItemDataArray.Count >= invBagSize;
    }

    /// <summary>
    /// resourceType is cast straight from the server integer. Only a 0 type (NONE) looks up item,
    /// character or supporter info, chosen by the first UID field that is non-empty and not "0", in
    /// that order.
    /// </summary>
    public RewardItemRec convertToRewardItemRec(GameEndStageRewardData.Data rewardData)
    {
        RewardItemRec ret = new RewardItemRec();

        ret.resourceType = (Inventory.QuantityResourceEnum)rewardData._resourceType;

        if (rewardData._resourceType == 0)
        {
            if (!string.IsNullOrEmpty(rewardData._newItemUID) && !rewardData._newItemUID.Equals("0"))
            {
                ret.itemInfo = invItemInfoRes.getItemInfo(rewardData._itemOrCharInfoId);
            } else if (!string.IsNullOrEmpty(rewardData._newCharUID) && !rewardData._newCharUID.Equals("0")) {
                ret.charBaseInfo = charInfoRes.getCharInfo(rewardData._itemOrCharInfoId);
            } else if (!string.IsNullOrEmpty(rewardData._newSupporterUID) && !rewardData._newSupporterUID.Equals("0")) {
                ret.charBaseInfo = supporterInfoRes.getSupporterInfo(rewardData._itemOrCharInfoId);
            }
        }

        return ret;
    }
    
    /// <summary>
    /// Resolves the received reward to records already in the local lists by their UIDs, so the
    /// fields stay null when no matching object is present.
    /// </summary>
    public RewardItemReceived convertToRewardItemReceived(GameEndStageRewardData.Data rewardData, RewardItemRec sourceRec = null)
    {
        var itemReceive = new RewardItemReceived();
        itemReceive.sourceRec = sourceRec!=null ? sourceRec : convertToRewardItemRec(rewardData);
        itemReceive.rewardItemQty = rewardData._randQty;

        if (rewardData._resourceType == 0)
        {
            if (!string.IsNullOrEmpty(rewardData._newItemUID) && !rewardData._newItemUID.Equals("0"))
            {
                itemReceive.itemData = getItemData(rewardData._newItemUID);
            } else if (!string.IsNullOrEmpty(rewardData._newCharUID) && !rewardData._newCharUID.Equals("0")) {
                itemReceive.charData = getCharAttrib(rewardData._newCharUID);
            } else if (!string.IsNullOrEmpty(rewardData._newSupporterUID) && !rewardData._newSupporterUID.Equals("0")) {
                itemReceive.supporterData = getSupporterAttrib(rewardData._newSupporterUID);
            }
        }

        return itemReceive;
    }

    /// <summary>
    /// The key packs the type into the high bits: type 1 with charInfoId 5 gives 65541. A missing
    /// entry is created and inserted in sorted order, so calling this can grow the list.
    /// </summary>
    public AchievementOwnCharSupporter getAchievementOwnCharSupporter(int type, int charInfoId)
    {
        AchievementOwnCharSupporter newAOCS = new AchievementOwnCharSupporter();
        newAOCS._id = (type<<16) + charInfoId;
        int foundIdx = achievementOwnCharSupporterArray.BinarySearch(newAOCS);
        if (foundIdx >= 0)
            return achievementOwnCharSupporterArray[foundIdx];
        else {
            newAOCS._type = type;
            newAOCS._charInfoId = charInfoId;
            achievementOwnCharSupporterArray.Insert(~foundIdx, newAOCS);
            return newAOCS;
        }
    }

    /// <summary>
    /// Same create-on-miss lookup as getAchievementOwnCharSupporter, keyed by _id alone.
    /// </summary>
    public AchievementQuest getAchievementQuest(int id)
    {
        AchievementQuest newAQuest = new AchievementQuest();
        newAQuest._id = id;
        int foundIdx = achievementQuestArray.BinarySearch(newAQuest);
        if (foundIdx >= 0)
            return achievementQuestArray[foundIdx];
        else {
            achievementQuestArray.Insert(~foundIdx, newAQuest);
            return newAQuest;
        }
    }

    /// <summary>
    /// Scans events in list order: the first active one returns zero, the first upcoming one
    /// returns the time until its start, and ended events are skipped. The list order therefore
    /// decides the answer.
    /// </summary>
    public TimeSpan nextAvailableBingFuTime()
    {
        DateTime now = DateTime.Now;

        foreach (GameBingFuListData.Data data in gameBingFuArray)
        {

            DateTime startTime = data._startTime;
            DateTime endTime = data._endTime;
            if (now >= startTime && now <= endTime)
            {
                return new TimeSpan(0);
            }
            else if (now < startTime && now < endTime)
            {
                return startTime - now;
            }
        }
        return new TimeSpan(0);
    }

    /// <summary>
    /// Decides using the first event active now. A claim record for that event makes the result
    /// true only if the last claim fell on an earlier calendar day, which the yyyyMMdd numbers
    /// order correctly; with no record the result is true.
    /// </summary>
    public bool isBingFuFree()
    {
        DateTime now = DateTime.Now;
        foreach (GameBingFuListData.Data data in gameBingFuArray)
        {

            DateTime startTime = data._startTime;
            DateTime endTime = data._endTime;
            if (now >= startTime && now <= endTime)
            {
                bool flag = false;
                foreach (PlayerBingFuListData.Data data1 in playerBingFuArray)
                {
                    DateTime getTime = data1._lastTime;
                    if (data1._bingFuId == data._id)
                    {
                        flag = true;
                        if (int.Parse(now.ToString("yyyyMMdd")) > int.Parse(getTime.ToString("yyyyMMdd")))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (!flag)
                {
                    return true;
                }
            }

        }

        return false;
    }

    public enum BingFuFlag { NULL, GETED, WAITING, NEXT, MISSING }

    /// <summary>
    /// NULL for an empty list or an index past the end; NEXT before the window opens.
    /// </summary>
    public BingFuFlag isBingFuFreeWith(int _bingFuIndex)
    {
        if (gameBingFuArray.Count == 0 || _bingFuIndex >= gameBingFuArray.Count)
        {
            return BingFuFlag.NULL;
        }
        DateTime now = DateTime.Now;
        GameBingFuListData.Data data = gameBingFuArray[_bingFuIndex];
        DateTime startTime = data._startTime;
        DateTime endTime = data._endTime;
        if (now < startTime)
        {
            return BingFuFlag.NEXT;
        }
        bool flag = false;

        // After the window closes, the result is GETED only if the event was claimed today within
        // its window; otherwise it is MISSING.
        if(now > endTime)
        {
            flag = false;
            foreach (PlayerBingFuListData.Data data1 in playerBingFuArray)
            {
                DateTime getTime = data1._lastTime;
                if (data1._bingFuId == data._id)
                {
                    flag = true;
                    if(now.ToString("yyyyMMdd") == getTime.ToString("yyyyMMdd") && 
                       getTime >= startTime && getTime <= endTime)
                    {
                        return BingFuFlag.GETED;
                    }
                    return BingFuFlag.MISSING;

                }
            }
            if (!flag)
            {
                return BingFuFlag.MISSING;
            }
        }

        flag = false;
        // During the window, a claim record from another day means WAITING, a claim today inside
        // the window means GETED, and no record falls through to WAITING below.
        foreach (PlayerBingFuListData.Data data1 in playerBingFuArray)
        {
            DateTime getTime = data1._lastTime;
            if (data1._bingFuId == data._id)
            {
                flag = true;
                if (now >= startTime && now <= endTime)
                {
                    if (now.ToString("yyyyMMdd") == getTime.ToString("yyyyMMdd"))
                    {
                        if(getTime >= startTime && getTime <= endTime)
                        {
                            return BingFuFlag.GETED;
                        }
                        
                    }
                    else
                    {
                        return BingFuFlag.WAITING;
                    }
                }
            }
        }
        if (!flag && now >= startTime && now <= endTime)
        {
            return BingFuFlag.WAITING;
        }

        return BingFuFlag.NULL;
    }

    /// <summary>
    /// Returns the index of the first event, in list order, that is active or upcoming, or -1 when
    /// all have ended.
    /// </summary>
    public int getNextAvailableBingFu()
    {
        DateTime now = DateTime.Now;

        for(int i = 0; i < gameBingFuArray.Count;i++)
        {
            DateTime startTime = gameBingFuArray[i]._startTime;
            DateTime endTime = gameBingFuArray[i]._endTime;
            if (now >= startTime && now <= endTime)
            {
                return i;
            }
            else if (now < startTime && now < endTime)
            {
                return i;
            }
        }

        return -1;
    }
}
