/*
 * Defines the callback shapes and result codes used by GameConnection, a family of command
 * objects, and the classes that turn server JSON into player state. A caller fills a command's
 * public fields, calling reset first where the class has one so its arrays exist, and then calls
 * excute. excute fetches the shared GameConnection through instance() and passes the fields to one
 * of its methods in a fixed order. Every excute here returns true whatever that call does, so the
 * return value carries no outcome. GameConnectionData is the base for parsed responses: readJson
 * fills fields from a JSONObject and returns the same instance.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class GameConnection : MonoBehaviour
{
    /// <summary>
    /// Callback signatures for GameConnection requests. Apart from this one, which carries a
    /// ResultState, each delegate takes a bool result as its first parameter, followed by the
    /// values that request reports back.
    /// </summary>
    public delegate void OnResultStateDelegate(ResultState state);
    public delegate void OnSetBattleItemDelegate(bool result, int itemId1, int itemId2, int itemId3);
    public delegate void OnTakeSalaryDelegate(bool result, int salaryTaken, int salaryAvailableTime, int cash);
    public delegate void OnUpRankDelegate(bool result, int rank, int fame);
    public delegate void OnResetQuickPlayDelegate(bool result, int chapterNameId, string statusCode, string statusCodeDes);
    /// <summary>
    /// Quick play reports two separate data objects, one for resources and one for character level
    /// and experience, where the plain stage start reports a single resource object plus a long
    /// stage record id.
    /// </summary>
    public delegate void OnStartStageQuickPlayDelegate(bool result, int stageInfoId, GameConnectionData quantityResourceData,
                                                       GameConnectionData charLevelExpData);
    public delegate void OnStartStageDelegate(bool result, int stageInfoId, long stageRecordId, GameConnectionData quantityResourceData);
    public delegate void OnSupporterEquipItemDelegate(bool result, string supporterUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData);
    public delegate void OnQiangFaUpLevelDelegate(bool result, GameConnectionData quantityResourceData, int level, int exp);
    public delegate void OnQiangFaUpQualityDelegate(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int upQualityResult, int newQuality);
    public delegate void OnloadItemmallDelegate(bool result, GameConnectionData itemmallData);
    public delegate void OnloadItemmallEggPoolDelegate(bool result, GameConnectionData itemmallEggPoolData);
    public delegate void OnloadItemmallBoxGroupDelegate(bool result, GameConnectionData itemmallBoxGroupData);
    public delegate void OnValidateItemmallDelegate(bool result, string productIdentifier, int goldcoin, int cash, int doubleGain);
    public delegate void OnSetTutorFlagDelegate(bool result, Inventory.TutorLesson tutorLesson);
    public delegate void OnUseBattleItemDelegate(bool result, string itemUniqueId, int itemId);
    public delegate void OnOrderProductDelegate(bool result, string payMethod, string productIdentifier, string productName, string orderGuid, float priceUSD, float priceRMB);
    public delegate void OnValidateOrderProductDelegate(bool result, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain);
    /// <summary>
    /// Delegates ending in a Dictionary&lt;string, GameConnectionData&gt; report a keyed set of
    /// parsed entries instead of fixed fields, so a listener must look up entries by key.
    /// </summary>
    public delegate void OnValidateOrder360PayDayLoginGiftDelegate(bool result, string orderGuid, Dictionary<string, GameConnectionData> dayLoginGiftData);
    public delegate void OnValidateOrderGoogleProductDelegate(bool result, string statusCode, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain);
    public delegate void OnStartVersusPVPDelegate(bool result, int statusCode, Dictionary<string, GameConnectionData> versusDataList); 
    public delegate void OnUseKeycodeProductDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> useKeycodeProductData);
    public delegate void OnProcessMessageFlagDelegate(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList);
    public delegate void OnQiangFaXiangQianDelegate(bool result, GameConnectionData quantityResourceData, GameLoginPlayerItemData playerItemData, int mode, int xiangQianResult);
    public delegate void OnSearchAllyDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> searchAllyDataList);
    public delegate void OnRemoveAllyDelegate(bool result, string statusCode, string targetPlayerId);

    /// <summary>
    /// Only STATE_LOGIN_REQUIRE is pinned to 0; the others take 1, 2 and 3 in declaration order, so
    /// an int 3 casts to STATE_FINISHED. Inserting a member earlier in the list renumbers every
    /// value after it.
    /// </summary>
    public enum ResultState
    {
        STATE_LOGIN_REQUIRE = 0,
        STATE_BUSY,
        STATE_NETWORK_ERROR,
        STATE_FINISHED
    }

}

/// <summary>
/// Base for queued requests: each subclass holds the arguments of one GameConnection call as public
/// fields and replays them in excute.
/// </summary>
public abstract class GameConnectionCmd
{
    /// <summary>
    /// Runs the stored request. The overrides shown all return true after making their call, so
    /// callers cannot use the result to detect failure.
    /// </summary>
    public abstract bool excute();

}

public class GameConnectionInitCmd : GameConnectionCmd
{
    public string _gameIdentifier;
    public int _gameVersionCode;

    public override bool excute()
    {
        // Forwards the game identifier and version code unchanged. Other commands also reach
        // GameConnection through instance(), so they all act on the same shared object.
        GameConnection.instance().init(_gameIdentifier, _gameVersionCode);
        return true;
    }
}

public class GameConnectionLoginCmd : GameConnectionCmd
{
    public int _bypassId;

    public override bool excute()
    {
        GameConnection.instance().gameLogin(_bypassId);
        return true;
    }
}

public class GameLoadRankingCmd : GameConnectionCmd
{
    public string _rankingType;

    public override bool excute()
    {
        GameConnection.instance().loadRanking(_rankingType);
        return true;
    }
}

public class GameDropItemCmd : GameConnectionCmd
{
    public string _itemUID;
    public int _itemId;

    public override bool excute()
    {
        GameConnection.instance().dropItem(_itemUID, _itemId);
        return true;
    }
}

public class GameDropCharCmd : GameConnectionCmd
{
    public string _charUID;
    public int _charInfoId;

    public override bool excute()
    {
        GameConnection.instance().dropChar(_charUID, _charInfoId);
        return true;
    }
}

public class GameDropSupporterCmd : GameConnectionCmd
{
    public string _supporterUID;
    public int _charInfoId;

    public override bool excute()
    {
        GameConnection.instance().dropSupporter(_supporterUID, _charInfoId);
        return true;
    }
}

/// <summary>
/// Sends one equip or unequip request for either a character or a supporter, depending on which UID
/// field is set.
/// </summary>
public class GameEuipItemCmd : GameConnectionCmd
{
    public string _charUID;
    public string _supporterUID;
    public bool _equipFlag;
    public string _itemUID;
    public int _itemId;

    /// <summary>
    /// Clears both owner UIDs, so excute sends nothing until one of them is filled again. The item
    /// UID becomes the string "0" rather than null. _equipFlag is left as it was, so a reused
    /// command keeps its previous equip direction.
    /// </summary>
    public void reset()
    {
        _charUID = null;
        _supporterUID = null;
        _itemUID = "0";
        _itemId = 0;
    }

    public override bool excute()
    {
        // The character UID is checked first, so if both UIDs are set only charEquipItem runs. If
        // both are null, no call is made and true is still returned.
        if(_charUID != null)
        {
            // The bool flag is sent as an int: true becomes 1 and false becomes 0.
            GameConnection.instance().charEquipItem(_charUID, (_equipFlag == true) ? 1 : 0, _itemUID, _itemId);
        }
        else if(_supporterUID != null)
        {
            GameConnection.instance().supporterEquipItem(_supporterUID, (_equipFlag == true) ? 1 : 0, _itemUID, _itemId);
        }

        return true;
    }
}

public class GameEquipCharCmd : GameConnectionCmd
{
    /// <summary>
    /// Three parallel slots; index i of _charUID pairs with index i of _charInfoId. excute reads
    /// exactly indices 0 to 2.
    /// </summary>
    public string[] _charUID = new string[3];
    public int[] _charInfoId = new int[3];

    /// <summary>
    /// Puts every slot back to the string "0" and id 0. The arrays are created with the object, so
    /// this overwrites their contents and does not reallocate them.
    /// </summary>
    public void reset()
    {
        for (int i = 0; i < 3; i++)
        {
            _charUID[i] = "0";
            _charInfoId[i] = 0;
        }
    }

    public override bool excute()
    {
        // Arguments are interleaved per slot: UID then info id for slot 0, then slot 1, then slot
        // 2.
        GameConnection.instance().equipChar(_charUID[0], _charInfoId[0], _charUID[1], _charInfoId[1], _charUID[2], _charInfoId[2]);
        return true;
    }
}

public class GameEquipSupporterCmd : GameConnectionCmd
{
    public string _supporterUID;
    public int _charInfoId;

    public override bool excute()
    {
        GameConnection.instance().equipSupporter(_supporterUID, _charInfoId);
        return true;
    }
}

public class GameSetBattleItemCmd : GameConnectionCmd
{
    /// <summary>
    /// Three item ids, sent in index order as the first, second and third arguments of
    /// setBattleItem.
    /// </summary>
    public int[] _itemId = new int[3];

    public void reset()
    {
        for (int i = 0; i < 3; i++)
        {
            _itemId[i] = 0;
        }
    }

    public override bool excute()
    {
        GameConnection.instance().setBattleItem(_itemId[0], _itemId[1], _itemId[2]);
        return true;
    }
}

public class GameTakeSalaryCmd : GameConnectionCmd
{
    /// <summary>
    /// Takes no arguments; the request depends only on the connection's own state.
    /// </summary>
    public override bool excute()
    {
        GameConnection.instance().takeSalary();
        return true;
    }
}

public class GameUpRankCmd : GameConnectionCmd
{
    public override bool excute()
    {
        GameConnection.instance().upRank();
        return true;
    }
}

public class GameResetQuickPlayCmd : GameConnectionCmd
{
    public int _chapterNameId;

    public override bool excute()
    {
        GameConnection.instance().resetQuickPlay(_chapterNameId);
        return true;
    }
}

public class GameStartStageQuickPlayCmd : GameConnectionCmd
{
    public int _stageInfoId;

    public override bool excute()
    {
        GameConnection.instance().startStageQuickPlay(_stageInfoId);
        return true;
    }
}

public class GameStartStageCmd : GameConnectionCmd
{
    public int _stageInfoId;
    /// <summary>
    /// Passed through as given, including null if the caller never sets it.
    /// </summary>
    public string _backingPlayerId;

    public override bool excute()
    {
        GameConnection.instance().startStage(_stageInfoId, _backingPlayerId);
        return true;
    }
}

/// <summary>
/// Carries the result of a finished stage. _usedItem is null until reset runs, and excute passes it
/// as is.
/// </summary>
public class GameEndStageCmd : GameConnectionCmd
{
    public long _stageRecordId;
    public int _stageInfoId;
    public int _killMobExpAdd;
    public int _killMobCashAdd;
    public int _killMobFameAdd;
    public int _isFinish;
    public int _isWin;
    public int _clearTime;
    public int _killCount;
    public int _maxChainCount;
    public int[] _usedItem;

    /// <summary>
    /// Zeroes every counter and allocates a new three-slot _usedItem array. Because the array is
    /// replaced, an array passed to an earlier endStage call keeps its old values.
    /// </summary>
    public void reset()
    {
        _stageRecordId = 0;
        _stageInfoId = 0;
        _killMobExpAdd = 0;
        _killMobCashAdd = 0;
        _killMobFameAdd = 0;
        _isFinish = 0;
        _isWin = 0;
        _clearTime = 0;
        _killCount = 0;
        _maxChainCount = 0;
        _usedItem = new int[3];
        for (int i = 0; i < 3; i++)
        {
            _usedItem[i] = 0;
        }
    }

    public override bool excute()
    {
        // The order here must match endStage's parameter list. Most arguments are ints, so
        // swapping two of them would still compile while sending wrong values.
        GameConnection.instance().endStage(_stageRecordId, _stageInfoId, _killMobExpAdd, _killMobCashAdd, _killMobFameAdd,
            _isFinish, _isWin, _clearTime, _killCount, _maxChainCount, _usedItem);
        return true;
    }
}

public class GameEndStagePaidBoxCmd : GameConnectionCmd
{
    public long _stageRecordId;
    public int _stageInfoId;

    public override bool excute()
    {
        GameConnection.instance().endStagePaidBox(_stageRecordId, _stageInfoId);
        return true;
    }
}

/// <summary>
/// Holds the arguments for qiangFaUpLevel. The _jisi arrays stay null until reset creates them.
/// </summary>
public class GameQiangFaUpLevelCmd : GameConnectionCmd
{
    public int _type;
    public string _uniqueId;
    public int _mode;
    public int _jisiListLength;
    public string[] _jisiList;
    public int[] _jisiListType;
    public int _reqMoney;
    public int _reqGoldcoin;
    public int _expAdd;

    /// <summary>
    /// Creates five-slot _jisiList and _jisiListType arrays, filled with "0" and 0. _jisiListLength
    /// is not set here and is never derived from the arrays, so it is sent exactly as the caller
    /// assigns it, separately from the fixed length of 5.
    /// </summary>
    public void reset()
    {
        _jisiList = new string[5];
        _jisiListType = new int[5];
        for (int i = 0; i < 5; i++)
        {
            _jisiList[i] = "0";
            _jisiListType[i] = 0;
        }
    }

    public override bool excute()
    {
        // All nine fields are passed in declaration order; the arrays are handed over by
        // reference.
        GameConnection.instance().qiangFaUpLevel(
            _type,
            _uniqueId,
            _mode,
            _jisiListLength,
            _jisiList,
            _jisiListType,
            _reqMoney,
            _reqGoldcoin,
            _expAdd);
        return true;
    }
}

/// <summary>
/// Same pattern as the level-up command, but with a single _jisiList and extra _percentage,
/// _quality and _resInfoId values.
/// </summary>
public class GameQiangFaUpQualityCmd : GameConnectionCmd
{
    public int _type;
    public string _uniqueId;
    public int _mode;
    public int _jisiListLength;
    public string[] _jisiList;
    public int _reqMoney;
    public int _reqGoldcoin;
    public int _percentage;
    public int _quality;
    public int _resInfoId;

    public void reset()
    {
        // Only three slots here, compared with five in the level-up command, each initialised to
        // "0". _jisiListLength again stays whatever the caller sets.
        _jisiList = new string[3];
        for (int i = 0; i < 3; i++)
        {
            _jisiList[i] = "0";
        }
    }

    public override bool excute()
    {
        GameConnection.instance().qiangFaUpQuality(
            _type,
            _uniqueId,
            _mode,
            _jisiListLength,
            _jisiList,
            _reqMoney,
            _reqGoldcoin,
            _percentage,
            _quality,
            _resInfoId);
        return true;
    }
}

public class GameLoadItemmallCmd : GameConnectionCmd
{
    public int _allyEggFlag;

	/// <summary>
	/// Starts the flag at 0, so a command that is created and executed without setting it sends 0.
	/// </summary>
	public GameLoadItemmallCmd()
	{
		_allyEggFlag = 0;
	}

    public override bool excute()
    {
        GameConnection.instance().loadItemmall(_allyEggFlag);
        return true;
    }
}

public class GameLoadItemmallEggPoolCmd : GameConnectionCmd
{
    public int _allyEggFlag;

	public GameLoadItemmallEggPoolCmd()
	{
		_allyEggFlag = 0;
	}
	
    public override bool excute()
    {
        GameConnection.instance().loadItemmallEggPool(_allyEggFlag);
        return true;
    }
}

public class GameGetBingFuCmd : GameConnectionCmd
{
	public int _bingFuFlag;

	/// <summary>
	/// Same default-to-0 pattern as the item mall commands; the flag is forwarded unchanged to
	/// getBingFu.
	/// </summary>
	public GameGetBingFuCmd()
	{
		_bingFuFlag = 0;
	}
	
	public override bool excute()
	{
		GameConnection.instance().getBingFu(_bingFuFlag);
		return true;
	}
}

public class GameLoadItemmallBoxGroupCmd : GameConnectionCmd
{
    public override bool excute()
    {
        GameConnection.instance().loadItemmallBoxGroup();
        return true;
    }
}

public class GameBuyItemmallCmd : GameConnectionCmd
{
    public string _itemmallId;
    /// <summary>
    /// Sent with the item mall id as given; this command does no price check.
    /// </summary>
    public int _promotePrice;

    public override bool excute()
    {
        GameConnection.instance().buyItemmall(_itemmallId, _promotePrice);
        return true;
    }
}

public class GameValidateItemmallCmd : GameConnectionCmd
{
    public string _productIdentifier;
    public string _receipt;
    /// <summary>
    /// Sent as an int, not a bool, alongside the receipt string.
    /// </summary>
    public int _sandbox;

    public override bool excute()
    {
        GameConnection.instance().validateItemmall(_productIdentifier, _receipt, _sandbox);
        return true;
    }
}

public class GameCheckGameStatusCmd : GameConnectionCmd
{
    public override bool excute()
    {
        GameConnection.instance().checkGameStatus();
        return true;
    }
}

public class GameSetTutorFlagCmd : GameConnectionCmd
{
    /// <summary>
    /// Uses the Inventory.TutorLesson enum value directly. The matching callback reports the same
    /// type back.
    /// </summary>
    public Inventory.TutorLesson _tutorLesson;

    public override bool excute()
    {
        GameConnection.instance().setTutorFlag(_tutorLesson);
        return true;
    }
}

public class GameSetUseBattleItemCmd : GameConnectionCmd
{
    /// <summary>
    /// Although the class name says "Set", this forwards to useBattleItem with just the item id.
    /// </summary>
    public int _itemId;

    public override bool excute()
    {
        GameConnection.instance().useBattleItem(_itemId);
        return true;
    }
}

public class GameOrderProductCmd : GameConnectionCmd
{
    public string _payMethod;
    public string _productIdentifier;

    public override bool excute()
    {
        GameConnection.instance().orderProduct(_payMethod, _productIdentifier);
        return true;
    }
}

/// <summary>
/// Adds an author code before the pay method and product identifier. Otherwise it mirrors
/// GameOrderProductCmd.
/// </summary>
public class GameOrder360ProductCmd : GameConnectionCmd
{
    public string _authorCode;
    public string _payMethod;
    public string _productIdentifier;

    public override bool excute()
    {
        GameConnection.instance().order360Product(_authorCode, _payMethod, _productIdentifier);
        return true;
    }
}

public class GameValidateOrderProductCmd : GameConnectionCmd
{
    public string _orderGuid;

    public override bool excute()
    {
        GameConnection.instance().validateOrderProduct(_orderGuid);
        return true;
    }
}

public class GameLoadVersusTargetCmd : GameConnectionCmd
{
    /// <summary>
    /// The three ints are forwarded in the order mode, start index and limit count. Since all share
    /// a type, the order is what keeps them apart.
    /// </summary>
    public int _mode;
    public int _startIndex;
    public int _limitCount;

    public override bool excute()
    {
        GameConnection.instance().loadVersusTarget(_mode, _startIndex, _limitCount);
        return true;
    }
}

public class GameLoadVersusCharStatusCmd : GameConnectionCmd
{
    public override bool excute()
    {
        GameConnection.instance().loadVersusCharStatus();
        return true;
    }
}

public class GameStartVersusPVPCmd : GameConnectionCmd
{
    public string _targetPlayerId;
    public int _mode;

    public override bool excute()
    {
        GameConnection.instance().startVersusPVP(_targetPlayerId, _mode);
        return true;
    }
}

public class GameEndVersusPVPRewardBoxCmd : GameConnectionCmd
{
    /// <summary>
    /// The record id is a long, matching the long stage record id used by the stage commands.
    /// </summary>
    public long _versusPVPRecordId;
    public int _versusBoxId;

    public override bool excute()
    {
        GameConnection.instance().endVersusPVPRewardBox(_versusPVPRecordId, _versusBoxId);
        return true;
    }
}

public class GameEndVersusPVPPaidBoxCmd : GameConnectionCmd
{
    public long _versusPVPRecordId;

    public override bool excute()
    {
        GameConnection.instance().endVersusPVPPaidBox(_versusPVPRecordId);
        return true;
    }
}

public class GameProcessMessageFlagCmd : GameConnectionCmd
{
	/// <summary>
	/// An int forwarded unchanged to processMessageFlag.
	/// </summary>
	public int _loadDefault;
	
	public override bool excute()
	{
		GameConnection.instance().processMessageFlag(_loadDefault);
		return true;
	}
}

public class GameCheckMessageFlagCmd : GameConnectionCmd
{
	public override bool excute()
	{
		GameConnection.instance().checkMessageFlag();
		return true;
	}
}

public class GameXiangQianCmd : GameConnectionCmd
{
	/// <summary>
	/// Six values forwarded to qiangFaXiangQian in declaration order: two ints, two cost ints, then
	/// two item UID strings. The slot index and UIDs are not checked here.
	/// </summary>
	public int _mode;
	public int _slotIndex;
	public int _reqMoney;
	public int _reqGoldcoin;
	public string _itemUID;
	public string _embedItemUID;
	
	public override bool excute()
	{
		GameConnection.instance().qiangFaXiangQian(
			_mode,
			_slotIndex,
			_reqMoney,
			_reqGoldcoin,
			_itemUID,
			_embedItemUID);
		return true;
	}
}

public class GameLoadAchievementCmd : GameConnectionCmd
{
	public override bool excute()
	{
		GameConnection.instance().loadAchievement();
		return true;
	}
}

public class GameUseKeycodeProductCmd : GameConnectionCmd
{
	/// <summary>
	/// The keycode string is passed through without trimming or checks.
	/// </summary>
	public string _keycode;
	
	public override bool excute()
	{
		GameConnection.instance().useKeycodeProduct(_keycode);
		return true;
	}
}

public class GameGetDayLoginGiftListCmd : GameConnectionCmd
{
	public override bool excute()
	{
		GameConnection.instance().getDayLoginGiftList();
		return true;
	}
}

public class GameGetDayLoginGiftCmd : GameConnectionCmd
{
	/// <summary>
	/// The day number is forwarded unchanged. The free and paid login gift commands use the same
	/// int field.
	/// </summary>
	public int _day;
	
	public override bool excute()
	{
		GameConnection.instance().getDayLoginGift(_day);
		return true;
	}
}

public class GameGetPayDayLoginGiftListCmd : GameConnectionCmd
{
	public override bool excute()
	{
		GameConnection.instance().getPayDayLoginGiftList();
		return true;
	}
}

public class GameGetPayDayLoginGiftCmd : GameConnectionCmd
{
	public int _day;
	
	public override bool excute()
	{
		GameConnection.instance().getPayDayLoginGift(_day);
		return true;
	}
}

public class GameOrder360PayDayLoginGiftCmd : GameConnectionCmd
{
    public string _authorCode;
    public string _payMethod;
    public string _productIdentifier;
    /// <summary>
    /// The day is appended after the same three strings used by GameOrder360ProductCmd.
    /// </summary>
    public int _day;
    
    public override bool excute()
    {
        GameConnection.instance().order360PayDayLoginGift(_authorCode, _payMethod, _productIdentifier, _day);
        return true;
    }
}

public class GameValidateOrder360PayDayLoginGiftCmd : GameConnectionCmd
{
    public string _orderGuid;
    
    public override bool excute()
    {
        GameConnection.instance().validateOrder360PayDayLoginGift(_orderGuid);
        return true;
    }
}

public class Game360AuthorCodeToTokenCmd : GameConnectionCmd
{
    /// <summary>
    /// Only the author code is sent; whatever token results is not stored on this command.
    /// </summary>
    public string _authorCode;
    
    public override bool excute()
    {
        GameConnection.instance().do360AuthorCodeToToken(_authorCode);
        return true;
    }
}

public class GameGetAchievementQuestRewardCmd : GameConnectionCmd
{
	public int _achievementId;
	
	public override bool excute()
	{
		GameConnection.instance().getAchievementQuestReward(_achievementId);
		return true;
	}
}

public class GameValidateOrderGoogleProductCmd : GameConnectionCmd
{
    /// <summary>
    /// The purchase info and signature are forwarded as two separate strings, in that order.
    /// </summary>
    public string _purchaseInfo;
    public string _signature;

	public override bool excute()
	{
		GameConnection.instance().validateOrderGoogleProduct(_purchaseInfo, _signature);
		return true;
	}
}

public class GameGetAllyListCmd : GameConnectionCmd
{
	public override bool excute()
	{
		GameConnection.instance().getAllyList();
		return true;
	}
}

public class GameGetRequestAllyListCmd : GameConnectionCmd
{
	public override bool excute()
	{
		GameConnection.instance().getRequestAllyList();
		return true;
	}
}

public class GameAddAllyCmd : GameConnectionCmd
{
	public string _targetPlayerId;

	public override bool excute()
	{
		GameConnection.instance().addAlly(_targetPlayerId);
		return true;
	}
}

public class GameSearchAllyCmd : GameConnectionCmd
{
    /// <summary>
    /// Both identifiers are sent together; this command does not require either one to be filled.
    /// </summary>
    public string _targetPlayerId;
    public string _targetNickname;
    
    public override bool excute()
    {
        GameConnection.instance().searchAlly(_targetPlayerId, _targetNickname);
        return true;
    }
}

public class GameAnswerAddAllyCmd : GameConnectionCmd
{
	public string _requestPlayerId;
	/// <summary>
	/// The answer is an int, forwarded unchanged with the requesting player's id.
	/// </summary>
	public int _answer;
	
	public override bool excute()
	{
		GameConnection.instance().answerAddAlly(_requestPlayerId, _answer);
		return true;
	}
}

public class GameRemoveAllyCmd : GameConnectionCmd
{
	public string _targetPlayerId;

	public override bool excute()
	{
		GameConnection.instance().removeAlly(_targetPlayerId);
		return true;
	}
}

public class GameLoadAllyBackingListCmd : GameConnectionCmd
{
	public override bool excute()
	{
		GameConnection.instance().loadAllyBackingList();
		return true;
	}
}

public class GameLoadAllyInfoCmd : GameConnectionCmd
{
    public override bool excute()
    {
        GameConnection.instance().loadAllyInfo();
        return true;
    }
}


/// <summary>
/// Base for parsed server payloads. Subclasses override readJson and can call the base first. The
/// base readJson reads nothing and returns this, which lets a parse be written as one expression.
/// </summary>
public class GameConnectionData
{
    public GameConnectionData()
    {
    }

    /// <summary>
    /// Virtual so that code holding a GameConnectionData reference reaches the subclass parser.
    /// </summary>
    public virtual GameConnectionData readJson(JSONObject json)
    {
        return this;
    }

    public void print()
    {

    }
}

/// <summary>
/// Snapshot of the player record from the server, with every field filled by readJson. Values that
/// look numeric arrive as JSON strings and are parsed here.
/// </summary>
public class GameLoginPlayerInfoData : GameConnectionData
{
    public string _id;
    public string _username;
    public string _nickname;
    public int _newCreatePlayer;
    public int _kingdomNameId;
    public int _fame;
    public int _rank;
    public int _kingLevel;
    public int _exp;
    public int _cash;
    public int _goldCoin;
    public int _battleEnergy;
    public int _maxBattleEnergy;
    public int _versusEnergy;
    public int _maxVersusEnergy;
    public int _salaryTaken;
    public long _takeSalaryAvailableTime;
    public long _lastGenBattleEnergyTime;
    public long _lastGenVersusEnergyTime;
    public uint _tutorBitFlag;
    public int _charGetCount;
    public int _maxCharLevel;
    public int _battleWinCount;
    public int _totalKoCount;
    public int _maxChainCount;
    public int _maxDamage;
    public string _battleCharUID1;
    public string _battleCharUID2;
    public string _battleCharUID3;
    public string _battleSupportCharUID1;
    public int _battleItemID1;
    public int _battleItemID2;
    public int _battleItemID3;
    public string _versusCharUID1;
    public string _versusCharUID2;
    public string _versusCharUID3;
    public string _versusSupportCharUID1;
    public int _invSize;
    public int _totalZhanLi;
    public uint _msgFlag;
    public int _totalVersusCount;
    public int _totalVersusWinCount;
    public int _totalVersusWinCash;
    public int _totalVersusWinFame;
    public int _totalVersusByCount;
    public int _totalVersusByWinCount;
    public int _totalVersusByLoseCash;
    public int _totalVersusByLoseFame;
    public int _canGotDayLoginGiftFlag;
    public string _dayLoginStartDate;
    public int _gotDayLoginGiftCount;
    public int _canGotPayDayLoginGiftFlag;
    public int _gotPayDayLoginGiftCount;
    public int _totalAchievementPoint;
    public int _allyPoint;
    public int _lastBackingAllyCount;
    public int _lastBackingNonAllyCount;
    public int _lastBackingAllyPoint;

    /// <summary>
    /// Returned through the base type, so a caller can write CreateNew().readJson(json) and get
    /// back the filled object.
    /// </summary>
    public static GameConnectionData CreateNew()
    {
        return new GameLoginPlayerInfoData();
    }

    public static bool isValidJson(JSONObject json)
    {
        bool result = true;

        return result;
    }
    
    /// <summary>
    /// Reads each key with GetField and takes its string form. Numeric fields go through int.Parse,
    /// long.Parse or uint.Parse, which throw on non-numeric or out-of-range text, so one bad field
    /// aborts the whole parse. Fields assigned before the failure keep their new values.
    /// </summary>
    public override GameConnectionData readJson(JSONObject json)
    {
        // Calls the base so that any parsing added to GameConnectionData also runs here. Its
        // return value is ignored because it is this.
        base.readJson(json);

        // Id and username are stored as raw strings without any conversion.
        _id = json.GetField("id").str;
        _username = json.GetField("username").str;
        // Only the nickname passes through Util.DecodeEncodedNonAsciiCharacters before it is
        // stored.
        _nickname = Util.DecodeEncodedNonAsciiCharacters(json.GetField("nickname").str);
        _newCreatePlayer = int.Parse(json.GetField("newCreatePlayer").str);
        _kingdomNameId = int.Parse(json.GetField("kingdomNameId").str);
        _fame = int.Parse(json.GetField("fame").str);
        _rank = int.Parse(json.GetField("rank").str);
        _kingLevel = int.Parse(json.GetField("kingLevel").str);
        _exp = int.Parse(json.GetField("exp").str);
        _cash = int.Parse(json.GetField("cash").str);
        _goldCoin = int.Parse(json.GetField("goldCoin").str);
        _battleEnergy = int.Parse(json.GetField("battleEnergy").str);
        _maxBattleEnergy = int.Parse(json.GetField("maxBattleEnergy").str);
        _versusEnergy = int.Parse(json.GetField("versusEnergy").str);
        _maxVersusEnergy = int.Parse(json.GetField("maxVersusEnergy").str);
        _salaryTaken = int.Parse(json.GetField("salaryTaken").str);
        // The three time values are parsed as long, unlike the other counters. This lets them hold
        // values beyond the int range.
        _takeSalaryAvailableTime = long.Parse(json.GetField("takeSalaryAvailableTime").str);
        _lastGenBattleEnergyTime = long.Parse(json.GetField("lastGenBattleEnergyTime").str);
        _lastGenVersusEnergyTime = long.Parse(json.GetField("lastGenVersusEnergyTime").str);
        _charGetCount = int.Parse(json.GetField("charGetCount").str);
        _maxCharLevel = int.Parse(json.GetField("maxCharLevel").str);
        _battleWinCount = int.Parse(json.GetField("battleWinCount").str);
        _totalKoCount = int.Parse(json.GetField("totalKoCount").str);
        _maxChainCount = int.Parse(json.GetField("maxChainCount").str);
        _maxDamage = int.Parse(json.GetField("maxDamage").str);
        // Character UIDs stay strings; they are the same kind of value the equip commands send
        // back.
        _battleCharUID1 = json.GetField("battleCharUID1").str;
        _battleCharUID2 = json.GetField("battleCharUID2").str;
        _battleCharUID3 = json.GetField("battleCharUID3").str;
        _battleSupportCharUID1 = json.GetField("battleSupportCharUID1").str;
        _battleItemID1 = int.Parse(json.GetField("battleItemID1").str);
        _battleItemID2 = int.Parse(json.GetField("battleItemID2").str);
        _battleItemID3 = int.Parse(json.GetField("battleItemID3").str);
        _versusCharUID1 = json.GetField("versusCharUID1").str;
        _versusCharUID2 = json.GetField("versusCharUID2").str;
        _versusCharUID3 = json.GetField("versusCharUID3").str;
        _versusSupportCharUID1 = json.GetField("versusSupportCharUID1").str;
        // The JSON key is "tutorFlag", while the field is _tutorBitFlag. It is parsed as uint, so
        // a negative value in the text throws instead of wrapping.
        _tutorBitFlag = uint.Parse(json.GetField("tutorFlag").str);
        _invSize = int.Parse(json.GetField("invSize").str);
        _totalZhanLi = int.Parse(json.GetField("totalZhanLi").str);
        // Parsed as uint as well; GameCheckMessageFlagCmd and GameProcessMessageFlagCmd work with
        // this same flag on the server side.
        _msgFlag = uint.Parse(json.GetField("msgFlag").str);
        _totalVersusCount = int.Parse(json.GetField("totalVersusCount").str);
        _totalVersusWinCount = int.Parse(json.GetField("totalVersusWinCount").str);
        _totalVersusWinCash = int.Parse(json.GetField("totalVersusWinCash").str);
        _totalVersusWinFame = int.Parse(json.GetField("totalVersusWinFame").str);
        _totalVersusByCount = int.Parse(json.GetField("totalVersusByCount").str);
        _totalVersusByWinCount = int.Parse(json.GetField("totalVersusByWinCount").str);
        _totalVersusByLoseCash = int.Parse(json.GetField("totalVersusByLoseCash").str);
        _totalVersusByLoseFame = int.Parse(json.GetField("totalVersusByLoseFame").str);
        _canGotDayLoginGiftFlag = int.Parse(json.GetField("canGotDayLoginGiftFlag").str);
        // Kept as the raw string from the server and not parsed into a date.
        _dayLoginStartDate = json.GetField("dayLoginStartDate").str;
        _gotDayLoginGiftCount = int.Parse(json.GetField("gotDayLoginGiftCount").str);
        _canGotPayDayLoginGiftFlag = int.Parse(json.GetField("canGotPayDayLoginGiftFlag").str);
        _gotPayDayLoginGiftCount = int.Parse(json.GetField("gotPayDayLoginGiftCount").str);
        _totalAchievementPoint = int.Parse(json.GetField("totalAchievementPoint").str);
        _allyPoint = int.Parse(json.GetField("allyPoint").str);
        _lastBackingAllyCount = int.Parse(json.GetField("lastBackingAllyCount").str);
        _lastBackingNonAllyCount = int.Parse(json.GetField("lastBackingNonAllyCount").str);
        _lastBackingAllyPoint = int.Parse(json.GetField("lastBackingAllyPoint").str);

        // Returns the same instance the fields were written into.
        return this;
    }
}
