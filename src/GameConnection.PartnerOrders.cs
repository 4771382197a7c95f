/*
 * Client-side network requests for login, partner purchase orders and BingFu rewards, each run as
 * a Unity coroutine that posts a WWWForm, yields until the reply arrives, then reports back
 * through the class's callbacks. Every request adds one to the shared _transactionId counter.
 * Login puts a server ID into the counter's upper 32 bits, and later requests keep that prefix. A
 * purchase runs in three steps: an order request opens the partner's payment UI, a finish request
 * posts the partner's result to a notify script, and on success that calls the matching validate
 * request. Each reply passes through validDataSignatureFromServer before any JSON is read, and a
 * null result from it sends the request down its failure path.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public partial class GameConnection : MonoBehaviour
{
	#region "GameConnection UrlLink"
	
	/// <summary>
	/// Serializable, so Unity can store and edit these URL strings as one grouped field in the
	/// inspector.
	/// </summary>
	[System.Serializable]
	public class UrlLink
	{
		/// <summary>
		/// Base URL. The requests below add a fixed script name to it, such as "gameLogin.php" or
		/// "../payment/168/notify.php". The BingFu request adds the _getBingFu field to it instead.
		/// </summary>
		public string			_prefix;
		
		/// <summary>
		/// One path string per server action. Of all these fields, the requests here read only
		/// _prefix and _getBingFu.
		/// </summary>
		public string			_gameLogin;
		public string			_loadRanking;
		public string			_dropItem;
		public string			_dropChar;
		public string			_dropSupporter;
		public string			_qiangFaUpLevel;
		public string			_qiangFaUpQuality;
		public string			_qiangFaXiangQian;
		public string			_startStage;
		public string			_endStage;
		public string			_endStagePaidBox;
		public string			_equipChar;
		public string			_equipSupporter;
		public string			_charEquipItem;
		public string			_supporterEquipItem;
		public string			_setBattleItem;
		public string			_upRank;
		public string			_takeSalary;
		public string			_resetQuickPlay;
		public string			_startStageQuickPlay;
		public string			_loadItemmall;
		public string			_loadItemmallEggPool;
		public string			_loadItemmallBoxGroup;
		public string			_buyItemmall;
		public string			_validateItemmall;
		public string			_checkGameStatus;
		public string			_setTutorFlag;
		public string			_useBattleItem;
		public string			_orderProduct;
		public string			_validateOrderProduct;
		public string			_loadVersusTarget;
		public string			_loadVersusCharStatus;
		public string			_startVersusPVP;
		public string			_endVersusPVPRewardBox;
		public string			_endVersusPVPPaidBox;
		public string			_processMessageFlag;
		public string			_checkMessageFlag;
		public string			_loadAchievement;
		public string			_order360Product;
		public string			_360AuthorCodeToToken;
		public string			_useKeycodeProduct;
		public string			_getDayLoginGiftList;
		public string			_getDayLoginGift;
		public string			_getPayDayLoginGiftList;
		public string			_getPayDayLoginGift;
		public string			_order360PayDayLoginGift;
		public string			_validateOrder360PayDayLoginGift;
		public string			_getAchievementQuestReward;
		public string			_validateOrderGoogleProduct;
		public string			_getAllyList;
		public string			_getRequestAllyList;
		public string			_addAlly;
		public string			_answerAddAlly;
		public string			_searchAlly;
		public string			_removeAlly;
		public string			_loadAllyBackingList;
		public string			_loadAllyInfo;
		public string			_getBingFu;
	}
	
	#endregion
	
	#region "GameConnection Delegates"
	
	/// <summary>
	/// Callback signatures for server actions. Each one starts with a success flag, and on failure
	/// the request methods pass null or zero for the data arguments.
	/// </summary>
	public delegate void On360AuthorCodeToTokenDelegate(bool result, string token);
	public delegate void OnAddAllyDelegate(bool result, string statusCode, string targetPlayerId);
	public delegate void OnAnswerAddAllyDelegate(bool result, string statusCode, string targetPlayerId, int answer);
	/// <summary>
	/// The dictionary maps section names from the reply to parsed data objects, which the receiver
	/// must cast back to their concrete types.
	/// </summary>
	public delegate void OnBuyItemmallDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> buyItemmallDataList);
	public delegate void OnCharEquipItemDelegate(bool result, string charUID, int equipFlag, string itemUID, GameConnectionData quantityResourceData);
	public delegate void OnCheckGameStatusDelegate(bool result, string statusCode);
	public delegate void OnCheckMessageFlagDelegate(bool result, uint messageFlag);
	public delegate void OnDropCharDelegate(bool result, string charUID);
	public delegate void OnDropItemDelegate(bool result, string itemUID);
	public delegate void OnDropSupporterDelegate(bool result, string supporterUID);
	/// <summary>
	/// backingPlayerId and isAlly report which helper player, if any, took part in the stage.
	/// </summary>
	public delegate void OnEndStageDelegate(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData, string backingPlayerId, int isAlly);
	public delegate void OnEndStagePaidBoxDelegate(bool result, long stageRecordId, int stageInfoId, Dictionary<string, GameConnectionData> endStageData);
	public delegate void OnEndVersusPVPPaidBoxDelegate(bool result, int statusCode, Dictionary<string, GameConnectionData> rewardBoxDataList);
	public delegate void OnEndVersusPVPRewardBoxDelegate(bool result, int statusCode, int versusBoxId, Dictionary<string, GameConnectionData> rewardBoxDataList);
	public delegate void OnEquipCharDelegate(bool result, string charUID1, string charUID2, string charUID3, GameConnectionData quantityResourceData);
	public delegate void OnEquipSupporterDelegate(bool result, string supporterUID, GameConnectionData quantityResourceData);
	public delegate void OnGetAchievementQuestRewardDelegate(bool result, string statusCode, int achievementId, Dictionary<string, GameConnectionData> achievementQuestRewardDataList);
	public delegate void OnGetAllyListDelegate(bool result, Dictionary<string, GameConnectionData> allyDataList);
	public delegate void OnGetDayLoginGiftDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> getDayLoginGiftData);
	public delegate void OnGetDayLoginGiftListDelegate(bool result, GameDayLoginGiftListData dayLoginGiftListData);
	public delegate void OnGetPayDayLoginGiftDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> getDayLoginGiftData);
	public delegate void OnGetPayDayLoginGiftListDelegate(bool result, GameDayLoginGiftListData dayLoginGiftListData);
	public delegate void OnGetRequestAllyListDelegate(bool result, Dictionary<string, GameConnectionData> allyRequestDataList);
	public delegate void OnLoadAchievementDelegate(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList);
	public delegate void OnLoadAllyBackingListDelegate(bool result, Dictionary<string, GameConnectionData> allyRequestDataList);
	public delegate void OnLoadAllyInfoDelegate(bool result, GameConnectionData allyInfoData);
	public delegate void OnLoadRankingDelegate(bool result, string rankingType, GameLoadRankingInfoData loadRankingData, GameLoadRankingTaoFaInfoData rankingTaoFaData);
	public delegate void OnLoadVersusCharStatusDelegate(bool result, GameVersusCharStatusData versusCharStatusData);
	public delegate void OnLoadVersusTargetDelegate(bool result, int mode, int startIndex, int limitCount, GameVersusTargetData versusTargetData);
	public delegate void OnOrder360PayDayLoginGiftDelegate(bool result, string statusCode, string payMethod, string productIdentifier, GameOrder360Data order360Data);
	
	#endregion
	
	#region "GameConnection Login" 
	
	/// <summary>
	/// On success, playerData holds the sections "playerInfo", "playerChar", "playerCharSupport",
	/// "playerItem", "playerStageProgress", "systemMessage" and "config". When
	/// GameConfig.EnableGetFreeBingFu is set, it also holds "bingfu" and "bingfuLog". On failure,
	/// statusCode carries the server's statusCode string (empty if missing) or null after a network
	/// error.
	/// </summary>
	public delegate void OnGameLoginDelegate(bool result, string statusCode, Dictionary<string, GameConnectionData> playerData);
	
	/// <summary>
	/// Posts the account credentials, game identity and bypassId to gameLogin.php. It parses each
	/// required section of the reply and calls OnGameLogin exactly once: true with the section
	/// dictionary when all sections parse, otherwise false. The "login" popup is removed on every
	/// path once the reply arrives.
	/// </summary>
	public IEnumerator requestGameLoginForMGame(int bypassId)
	{
		// ready post data
		WWWForm form = new WWWForm();
		form.AddField("username", 			LoginAccount.UserName);
		form.AddField("token", 				LoginAccount.Token);
		form.AddField("gameIdentifier", 	GameConfig.GameIdentifier);
		form.AddField("gameVersionCode", 	GameConfig.GameVersionCode.ToString());
		form.AddField("bypassId", 			bypassId.ToString());
		// Adds one to the counter first, so the re-tagging below works on the new low 32 bits.
		_transactionId++;
		// The listed demo accounts get 2 as the upper 32 bits instead of GameServerID, but only
		// when ForceDemoAccToDemoServer is on. Example: if the counter's low half is 5, the result
		// is (2 << 32) + 5 = 8589934597.
		if(	GameConfig.ForceDemoAccToDemoServer && LoginAccount.UserName == "demo_gv_user")
		{
			// Masking with 0xffffffff drops any server prefix a previous login left in the upper
			// half before adding the new one.
			_transactionId	  = (2L << 32) + (_transactionId & 0xffffffffu);
		}
		else
		{
			if(	GameConfig.ForceDemoAccToDemoServer && (LoginAccount.UserName == "demo_pay_user_a" || LoginAccount.UserName == "demo_pay_user_b"))
			{
	            _transactionId = (2L << 32) + (_transactionId & 0xffffffffu);
			}
			else
			{
				// Normal case: GameServerID goes in the upper 32 bits. Example: server ID 3 and
				// low half 5 give (3 << 32) + 5 = 12884901893. Later requests only add one, so
				// they carry this prefix forward until the low half overflows into it.
				_transactionId      = ((long)GameConfig.GameServerID << 32) + (_transactionId & 0xffffffffu);
			}
		}
		// The checksum covers the tagged transactionId, username, game identifier and version
		// code, concatenated with no separators. It is an MD5 of that string, RSA-encrypted with
		// the public key from GamePublicKeyGannerator. The same pattern recurs in every request
		// below that sends a checksum.
		string checksumString 				= _transactionId.ToString() + LoginAccount.UserName + GameConfig.GameIdentifier + GameConfig.GameVersionCode.ToString();
		string checksum						= Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		form.AddField("transactionId", 		_transactionId.ToString());
		form.AddField("checksum", 			checksum);
				
		// post request
		WWW _www = new WWW(_urlLink._prefix + "gameLogin.php", form);
		// Suspends the coroutine until the WWW request finishes or fails.
		yield return _www;

		// load data
		if (_www.error != null)
		{
			// Network failure: the popup is closed before the failure callback, so listeners never
			// see it still open.
			this.EditorLog(_www.error); 
			GUIPopupStateHandler.Instance.removePopup("login");
			OnGameLogin(false, null, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		}
		else
		{
			// A null result here leaves jsonObject and statusObject null, which sends the code
			// straight to the failure callback with an empty status code.
			string json	= validDataSignatureFromServer(_www.text);
			JSONObject jsonObject 				= json != null ? new JSONObject(json) : null;
			JSONObject statusObject 			= jsonObject != null ? jsonObject.GetField("status") : null;
			JSONObject statusCodeObject 		= jsonObject != null ? jsonObject.GetField("statusCode") : null;
			
			// parse data if status is ok
			bool loadDataFlag = 	false;
			// Only a status string of exactly "ok" starts parsing. Any other value skips straight
			// to the failure callback.
			if (statusObject != null && (statusObject.str == "ok"))
			{
				loadDataFlag		= true;
				this.EditorLog(jsonObject.print());
                 
                // A loop that runs once, so any failed section can break out to the shared failure
                // handling below without reaching OnGameLogin(true).
                for(int i=0;i<1;i++)
				{
					// load playerInfo
					JSONObject 		playerInfoObject		= jsonObject.GetField("playerInfo");
					// Each section is checked with isValidJson before CreateNew and readJson, so
					// readJson only ever sees JSON that passed the type's own check.
					if (!GameLoginPlayerInfoData.isValidJson(playerInfoObject))
					{
						loadDataFlag 	= false;
						this.EditorLog("Parse json [playerInfo] failed"); 
						break;
					}		
					GameLoginPlayerInfoData 		playerInfoData		= (GameLoginPlayerInfoData) GameLoginPlayerInfoData.CreateNew();
					playerInfoData.readJson(playerInfoObject);		

					// load playerChar
					JSONObject 		playerCharObject		= jsonObject.GetField("playerChar");
					if (!GameLoginPlayerCharData.isValidJson(playerCharObject))
					{
						loadDataFlag 	= false;
						this.EditorLog("Parse json [playerChar] failed"); 
						break;
					}		
					GameLoginPlayerCharData 		playerCharData		= (GameLoginPlayerCharData) GameLoginPlayerCharData.CreateNew();
					playerCharData.readJson(playerCharObject);		
					
					// load playerCharSupport
					JSONObject 		playerCharSupportObject		= jsonObject.GetField("playerCharSupport");
					if (!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
					{
						loadDataFlag 	= false;
						this.EditorLog("Parse json [playerCharSupport] failed"); 
						break;
					}		
					GameLoginPlayerCharSupportData 		playerCharSupportData		= (GameLoginPlayerCharSupportData) GameLoginPlayerCharSupportData.CreateNew();
					playerCharSupportData.readJson(playerCharSupportObject);		
							
					// load playerItem
					JSONObject 		playerItemObject		= jsonObject.GetField("playerItem");
					if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
					{
						loadDataFlag 	= false;
						this.EditorLog("Parse json [playerItem] failed"); 
						break;
					}		
					GameLoginPlayerItemData 		playerItemData		= (GameLoginPlayerItemData) GameLoginPlayerItemData.CreateNew();
					playerItemData.readJson(playerItemObject);	
							
					// load playerStageProgress
					JSONObject 		playerStageProgressObject		= jsonObject.GetField("playerStageProgress");
					if (!GameLoginPlayerStageProgressData.isValidJson(playerStageProgressObject))
					{
						loadDataFlag 	= false;
						this.EditorLog("Parse json [playerStageProgress] failed"); 
						break;
					}		
					GameLoginPlayerStageProgressData 		playerStageProgressData		= (GameLoginPlayerStageProgressData) GameLoginPlayerStageProgressData.CreateNew();
					playerStageProgressData.readJson(playerStageProgressObject);		
					
					
					// load systemMessage
					JSONObject 		systemMessageObject		= jsonObject.GetField("systemMessage");
					if (!GameSystemMessageData.isValidJson(systemMessageObject))
					{
						loadDataFlag 	= false;
						this.EditorLog("Parse json [systemMessage] failed"); 
						break;
					}		
					GameSystemMessageData 		systemMessageData		= (GameSystemMessageData) GameSystemMessageData.CreateNew();
					systemMessageData.readJson(systemMessageObject);
					
					
					// load config
					JSONObject 		configObject		= jsonObject.GetField("config");
					if (!GameConfigData.isValidJson(configObject))
					{
						loadDataFlag 	= false;
						this.EditorLog("Parse json [config] failed"); 
						break;
					}		
					GameConfigData 		configData		= (GameConfigData) GameConfigData.CreateNew();
					configData.readJson(configObject);
					// Filled only after every required section has parsed. The keys are the names
					// receivers use to look sections up.
					Dictionary<string, GameConnectionData> playerData = new Dictionary<string, GameConnectionData>();
					playerData.Add("playerInfo", 			(GameConnectionData)playerInfoData);
					playerData.Add("playerChar", 			(GameConnectionData)playerCharData);
					playerData.Add("playerCharSupport", 	(GameConnectionData)playerCharSupportData);
					playerData.Add("playerItem",			(GameConnectionData)playerItemData);
					playerData.Add("playerStageProgress",	(GameConnectionData)playerStageProgressData);
					playerData.Add("systemMessage", 		(GameConnectionData)systemMessageData);
					playerData.Add("config", 				(GameConnectionData)configData);
                    
                    // check if free bingfu is enabled
                    if (GameConfig.EnableGetFreeBingFu)
                    {
                        
                        // The BingFu sections are required only when free BingFu is enabled. If
                        // that flag is off, their absence from the reply does not fail the login.
                        JSONObject bingfuDataObject = jsonObject.GetField("BingFuData");
                        
                        if (!GameBingFuListData.isValidJson(bingfuDataObject))
                        {
                            loadDataFlag = false;
                            this.EditorLog("Parse json [allyPlayerList] failed"); 
                            break;
                        }
                        GameBingFuListData bingfuListData = (GameBingFuListData) GameBingFuListData.CreateNew();
                        bingfuListData.readJson(bingfuDataObject);
                        
                        
                        JSONObject bingfuLogDataObject = jsonObject.GetField("BingFuLogData");
                        if (!PlayerBingFuListData.isValidJson(bingfuLogDataObject))
                        {
                            loadDataFlag = false;
                            this.EditorLog("Parse json [allyPlayerList] failed"); 
                            break;
                        }
                        PlayerBingFuListData bingfuLogData = (PlayerBingFuListData) PlayerBingFuListData.CreateNew();
                        bingfuLogData.readJson(bingfuLogDataObject);
                        bingfuLogData.print();
                        

                        // Added last, so the seven base sections are present whether or not these
                        // two are.
                        playerData.Add("bingfu", 	            (GameConnectionData)bingfuListData);
                        playerData.Add("bingfuLog",	            (GameConnectionData)bingfuLogData);
                    }
					
					// callback
					OnGameLogin(true, null, playerData);
				}
			}
			// Reached after both success and parse failure, so the popup closes once the reply has
			// been handled.
			GUIPopupStateHandler.Instance.removePopup("login");

			// Covers a non-"ok" status, an invalid signature, and a break out of the parsing loop.
			if (!loadDataFlag)
			{
				OnGameLogin(false, statusCodeObject != null ? statusCodeObject.str : string.Empty, null);
			}

			// Sent on every path except a network error, including a failed login, so
			// STATE_FINISHED means only that a reply was handled.
			OnResultState(ResultState.STATE_FINISHED);
		}
		// Drops the local reference once the reply has been handled.
		_www = null;
	}
	
	#endregion

	#region "GameConnection Order168Product"
	
	/// <summary>
	/// Callback type for the 360 order flow. The partner order requests below report their failures
	/// through OnOrderProduct instead.
	/// </summary>
	public delegate void OnOrder360ProductDelegate(bool result, string payMethod, string productIdentifier, GameOrder360Data order360Data);

	/// <summary>
	/// Entry point for a 168 purchase. It starts the coroutine and returns at once, and the outcome
	/// arrives later through callbacks.
	/// </summary>
	public void order168Product(string payMethod, string productIdentifier)
	{
		StartCoroutine(requestOrder168Product(payMethod, productIdentifier));
	}

	/// <summary>
	/// Asks the game server to create an order for productIdentifier, then hands the returned order
	/// details to the Play168UI component to start payment. Success does not call OnOrderProduct;
	/// only failures do.
	/// </summary>
	private IEnumerator requestOrder168Product(string payMethod, string productIdentifier)
	{
		// ready post data
		WWWForm form = new WWWForm();
		form.AddField("username", 			LoginAccount.UserName);
		form.AddField("token", 				LoginAccount.Token);
		form.AddField("payMethod",			payMethod);
		form.AddField("productIdentifier",	productIdentifier);
		_transactionId++;
		// The checksum covers the transaction ID, username, pay method and product identifier.
		string checksumString 				= _transactionId.ToString() + LoginAccount.UserName + payMethod + productIdentifier;
		string checksum						= Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		form.AddField("transactionId", 		_transactionId.ToString());
		form.AddField("checksum", 			checksum);
				
		// post request
		WWW _www = new WWW(_urlLink._prefix + "order168Product.php", form);
		yield return _www;

		// Network failure reports null payMethod and productIdentifier. The non-"ok" path below
		// passes them back instead.
		if (_www.error != null)
		{
			this.EditorLog(_www.error); 
			OnOrderProduct(false, null, null, null, null, 0, 0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		}
		else
		{
			this.EditorLog(_www.text); 
						
			// validate data signature from server
			string json = validDataSignatureFromServer(_www.text); 
			// A null signature result makes statusObject null, which leads to the failure
			// callback.
			JSONObject jsonObject   = json != null ? new JSONObject(json) : null;
			JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
			
			// parse data if status is ok
			bool loadDataFlag = false;
			// loadDataFlag is set before the price check, so a price mismatch below does not
			// trigger the failure callback at the end.
			if ((statusObject != null) && (statusObject.str == "ok"))
			{
				loadDataFlag  = true;	
				// The product name is passed through Util.DecodeEncodedNonAsciiCharacters before
				// use. The other fields are used as the server sent them.
				string productName            = Util.DecodeEncodedNonAsciiCharacters(jsonObject.GetField("productName").str);
                string orderGuid              = jsonObject.GetField("orderGuid").str;
                string priceUSD               = jsonObject.GetField("priceUSD").str;
                string priceRMB               = jsonObject.GetField("priceRMB").str;
                string itemmallId             = jsonObject.GetField("itemmallId").str;
                string desc	                  = jsonObject.GetField("desc").str;
				
				// Payment starts only when the two price strings match exactly as text. On a
				// mismatch, this branch reports failure and STATE_NETWORK_ERROR, and then still
				// reaches STATE_FINISHED below.
				if(priceUSD != priceRMB){
					this.EditorLog(_www.error); 
					OnOrderProduct(false, null, null, null, null, 0, 0);
					OnResultState(ResultState.STATE_NETWORK_ERROR); 
				}else{
					// GameObject.Find returns null when no active object has this name, and the
					// GetComponent call on it would then throw.
					Play168UI play168Plugin = GameObject.Find("Play168Object").GetComponent<Play168UI>();
					// Gives the plugin an object name and the method name "OnPayed" before payment
					// starts.
					play168Plugin.SetState("Play168Object", "OnPayed");
					
	                // The USD price string is passed as the payment amount, along with the
	                // server's orderGuid so the order can be matched later.
	                play168Plugin.CallPayment(productIdentifier,
	                                        productName,
	                                        desc,
	                                        itemmallId,
	                                        priceUSD,
	                                        orderGuid);
				}
			}			

			// callback
			if (!loadDataFlag)
			{
				// Unlike the network-error path, this failure passes back the requested payMethod
				// and productIdentifier.
				OnOrderProduct(false, payMethod, productIdentifier, null, null, 0, 0);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}
	
	/// <summary>
	/// Second step of a 168 purchase. It takes the partner's comma-separated result string and the
	/// orderGuid from the order step, and posts them to the 168 notify script.
	/// </summary>
	public void finish168OrderProduct(string _productIdentifier, string _infor, string _bypass, string _orderGuid)
	{
		StartCoroutine(requestfinish168OrderProduct(_productIdentifier, _infor, _bypass, _orderGuid));
	}
	
	IEnumerator requestfinish168OrderProduct(string _productIdentifier, string _infor, string _bypass, string _orderGuid)
	{
		// Fields 2 to 6 of the split are read, so _infor needs at least seven comma-separated
		// parts, or indexing throws. Fields 0 and 1 are not sent.
		string[] payData = _infor.Split(',');
		// ready post data
		WWWForm form = new WWWForm();
		form.AddField("user_id", 			LoginAccount.UserName);
		form.AddField("token", 				LoginAccount.Token);
		form.AddField("product_id",			_productIdentifier);
		form.AddField("order_id",			payData[2]);
	    form.AddField("trans_id",			payData[3]);
	    form.AddField("way",				payData[4]);
		form.AddField("itemChange",         payData[5]);
	    form.AddField("bypass",				_bypass);
		
		_transactionId++;
		// The checksum covers only the transaction ID, username and orderGuid. The partner fields
		// in the form are not part of it.
		string checksumString 				= _transactionId.ToString() + LoginAccount.UserName + _orderGuid;
		// "1" only when ForceDemoAccToDemoServer is on and the user is one of the two demo pay
		// accounts. Otherwise "0".
		string orderDemo = "0";
		if(GameConfig.ForceDemoAccToDemoServer && (LoginAccount.UserName == "demo_pay_user_a" || LoginAccount.UserName == "demo_pay_user_b"))
		{
        	orderDemo = "1";
		}
		string checksum						= Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		form.AddField("transactionId", 		_transactionId.ToString());
		form.AddField("checksum", 			checksum);
	    form.AddField("order_amount",		payData[6]);
		form.AddField("order_guid",		    _orderGuid);
        form.AddField("order_demo",         orderDemo);

		// post request
		WWW _www = new WWW(_urlLink._prefix + "../payment/168/notify.php", form);
		// The URL climbs one level above _prefix to reach the payment directory.
		yield return _www;

		if (_www.error != null)
		{
			this.EditorLog(_www.error); 
			OnValidateOrderProduct(false, _orderGuid, null, 0, 0, 0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		}
		else
		{
			this.EditorLog(_www.text); 
						
			// validate data signature from server
			string json = validDataSignatureFromServer(_www.text); 
			JSONObject jsonObject   = json != null ? new JSONObject(json) : null;
			JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
			
			// parse data if status is ok
			bool loadDataFlag = false;
			if ((statusObject != null) && (statusObject.str == "ok"))
			{
				// An "ok" reply does not report success here. It starts the validate request,
				// which sends the final result.
				loadDataFlag  = true;	
				
				// send validate to app server
				ValidateOrder168Product(_productIdentifier);
			}			

			// callback
			if (!loadDataFlag)
			{
				// Reports failure keyed by the orderGuid, with no product or currency amounts.
				OnValidateOrderProduct(false, _orderGuid, null, 0, 0, 0);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}
	
	#endregion

	#region "GameConnection ValidateOrder168Product"

    /// <summary>
    /// Third step of a 168 purchase. The product identifier is sent as the purchaseInfo form field.
    /// </summary>
    public void ValidateOrder168Product(string _productIdentifier)
	{
		StartCoroutine(requestValidateOrder168Product(_productIdentifier));
	}

	/// <summary>
	/// Asks the game server to confirm the order and return the granted amounts. Both success and
	/// failure go to OnValidateOrderGoogleProduct.
	/// </summary>
	private IEnumerator requestValidateOrder168Product(string purchaseInfo)
	{
		// ready post data
		WWWForm form = new WWWForm();
		form.AddField("username", 		LoginAccount.UserName);
		form.AddField("token", 			LoginAccount.Token);
		// The checksum below covers the transaction ID, username and this purchaseInfo value.
		form.AddField("purchaseInfo",	purchaseInfo);
		_transactionId++;
		string checksumString 			= _transactionId.ToString() + LoginAccount.UserName + purchaseInfo;
		string checksum					= Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		form.AddField("transactionId", 	_transactionId.ToString());
		form.AddField("checksum", 		checksum);
				
		// post request
		WWW www = new WWW(_urlLink._prefix + "validate168OrderProduct.php", form);
		yield return www;

		// load data
		if (www.error != null)
		{
			this.EditorLog(www.error); 
			OnValidateOrderGoogleProduct(false, null, null, null, 0, 0, 0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		}
		else
		{
			this.EditorLog(www.text); 
						
			// validate data signature from server
			string json = validDataSignatureFromServer(www.text); 
			JSONObject jsonObject = json != null ? new JSONObject(json) : null;
			JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
			JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;
			
			// parse data if status is ok
			bool loadDataFlag = 	false;
			if ((statusObject != null) && (statusObject.str == "ok"))
			{
				loadDataFlag  = true;
				string productIdentifier	        = jsonObject.GetField("productIdentifier").str;
				string orderGuid	                = jsonObject.GetField("orderGuid").str;
				// The amounts come from the reply as strings and are parsed with int.Parse, which
				// throws on text that is not a whole number.
				int goldcoin						= int.Parse(jsonObject.GetField("goldcoin").str);
				int cash							= int.Parse(jsonObject.GetField("cash").str);
				int doubleGain						= int.Parse(jsonObject.GetField("doubleGain").str);

				// Success passes a null status code, with the server's orderGuid and
				// productIdentifier rather than the values that were sent.
				OnValidateOrderGoogleProduct(true, null, orderGuid, productIdentifier, goldcoin, cash, doubleGain);
			}			

			// callback
			if (!loadDataFlag)
			{
				// On failure, the server's statusCode string is passed on if present, otherwise
				// null.
				OnValidateOrderGoogleProduct(false, statusCodeObject != null ? statusCodeObject.str : null, null, null, 0, 0, 0);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		www = null;
	}
	
	#endregion

	#region "GameConnection OrderGVMOLProduct"
	
	/// <summary>
	/// Entry point for a GVMOL purchase. It works like order168Product, but also sends userID in
	/// the "cid" field and uses the MFaceUI component.
	/// </summary>
	public void orderGVMOLProduct(string payMethod, string productIdentifier, string userID)
	{
		StartCoroutine(requestOrderGVMOLProduct(payMethod, productIdentifier, userID));
	}

	/// <summary>
	/// Creates the order on the game server and passes the returned details to MFaceUI.CallPayment.
	/// There is no price comparison here, so an "ok" reply always starts payment.
	/// </summary>
	private IEnumerator requestOrderGVMOLProduct(string payMethod, string productIdentifier, string userID)
	{
		// ready post data
		WWWForm form = new WWWForm();
		form.AddField("username", 			LoginAccount.UserName);
		form.AddField("token", 				LoginAccount.Token);
		form.AddField("payMethod",			payMethod);
		form.AddField("productIdentifier",	productIdentifier);
		_transactionId++;
		string checksumString 				= _transactionId.ToString() + LoginAccount.UserName + payMethod + productIdentifier;
		string checksum						= Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		form.AddField("transactionId", 		_transactionId.ToString());
		form.AddField("checksum", 			checksum);
		// "cid" is added after the checksum and is not part of it.
		form.AddField("cid",				userID);
				
		// post request
		WWW _www = new WWW(_urlLink._prefix + "orderGVMOLProduct.php", form);
		yield return _www;

		if (_www.error != null)
		{
			this.EditorLog(_www.error); 
			OnOrderProduct(false, null, null, null, null, 0, 0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		}
		else
		{
			this.EditorLog(_www.text); 
						
			// validate data signature from server
			string json = validDataSignatureFromServer(_www.text); 
			JSONObject jsonObject   = json != null ? new JSONObject(json) : null;
			JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
			
			// parse data if status is ok
			bool loadDataFlag = 	false;
			if ((statusObject != null) && (statusObject.str == "ok"))
			{
				loadDataFlag  = true;	
				string productName            = Util.DecodeEncodedNonAsciiCharacters(jsonObject.GetField("productName").str);
                string orderGuid              = jsonObject.GetField("orderGuid").str;
                string priceUSD               = jsonObject.GetField("priceUSD").str;
                string priceRMB               = jsonObject.GetField("priceRMB").str;
                string itemmallId             = jsonObject.GetField("itemmallId").str;
                string desc	                  = jsonObject.GetField("desc").str;
				
				// Found by object name. A missing "MGameObject" makes GetComponent throw, as with
				// the 168 flow.
				MFaceUI mfacePlugin = GameObject.Find("MGameObject").GetComponent<MFaceUI>();
				mfacePlugin.SetState("MGameObject", "OnPayed");	
				
                mfacePlugin.CallPayment(productIdentifier,
                                        productName,
                                        desc,
                                        itemmallId,
                                        priceUSD,
                                        orderGuid);
			}			

			// callback
			if (!loadDataFlag)
			{
				OnOrderProduct(false, payMethod, productIdentifier, null, null, 0, 0);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}
	
	/// <summary>
	/// Second step of a GVMOL purchase. It posts the partner's result string and orderGuid to the
	/// GVMOL notify script.
	/// </summary>
	public void finishGVMOLOrderProduct(string _productIdentifier, string _infor, string _bypass, string _orderGuid)
	{
		StartCoroutine(requestfinishGVMOLOrderProduct(_productIdentifier, _infor, _bypass, _orderGuid));
	}
	
	/// <summary>
	/// Same shape as the 168 finish step, but with different form field names for payData fields 2
	/// to 4, a different notify script, and order_demo always "0".
	/// </summary>
	IEnumerator requestfinishGVMOLOrderProduct(string _productIdentifier, string _infor, string _bypass, string _orderGuid)
	{
		Debug.Log("start");
		// As in the 168 flow, _infor must have at least seven comma-separated parts, because
		// indices 2 to 6 are read.
		string[] payData = _infor.Split(',');
		// ready post data
		WWWForm form = new WWWForm();
		form.AddField("user_id", 			LoginAccount.UserName);
		form.AddField("token", 				LoginAccount.Token);
		form.AddField("product_id",			_productIdentifier);
		form.AddField("appOrderGuid",			payData[2]);
	    form.AddField("payment_statusDate",			payData[3]);
	    form.AddField("payment_id",			payData[4]);
		form.AddField("itemChange",         payData[5]);
	    form.AddField("bypass",				_bypass);
		
		_transactionId++;
		string checksumString 				= _transactionId.ToString() + LoginAccount.UserName + _orderGuid;

		string checksum						= Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		form.AddField("transactionId", 		_transactionId.ToString());
		form.AddField("checksum", 			checksum);
	    form.AddField("order_amount",		payData[6]);
		form.AddField("order_guid",		    _orderGuid);
	    // Always "0", so no GVMOL order is marked as a demo order, whatever the account.
	    form.AddField("order_demo",		    "0");

		// post request
		WWW _www = new WWW(_urlLink._prefix + "../payment/allazo/notify.php", form);
		yield return _www;

		if (_www.error != null)
		{
			this.EditorLog(_www.error); 
			OnValidateOrderProduct(false, _orderGuid, null, 0, 0, 0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		}
		else
		{
			this.EditorLog(_www.text); 
						
			// validate data signature from server
			string json = validDataSignatureFromServer(_www.text); 
			JSONObject jsonObject   = json != null ? new JSONObject(json) : null;
			JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
			
			// parse data if status is ok
			bool loadDataFlag = false;
			if ((statusObject != null) && (statusObject.str == "ok"))
			{
				// Starts the GVMOL validate request, which sends the final result callback.
				loadDataFlag  = true;	
				
				// send validate to app server
				ValidateOrderGVMOLProduct(_productIdentifier);
			}			

			// callback
			if (!loadDataFlag)
			{
				OnValidateOrderProduct(false, _orderGuid, null, 0, 0, 0);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}
	
	#endregion
	
	#region "GameConnection ValidateOrderGVMOLProduct"
	
    /// <summary>
    /// Third step of a GVMOL purchase. Like the 168 version, it passes the product identifier on as
    /// purchaseInfo.
    /// </summary>
    public void ValidateOrderGVMOLProduct(string _productIdentifier)
	{
		StartCoroutine(requestValidateOrderGVMOLProduct(_productIdentifier));
	}

	/// <summary>
	/// Posts to validateGVMOLOrderProduct.php and reports through OnValidateOrderGoogleProduct,
	/// with the same reply parsing as the 168 validate request.
	/// </summary>
	private IEnumerator requestValidateOrderGVMOLProduct(string purchaseInfo)
	{
		// ready post data
		WWWForm form = new WWWForm();
		form.AddField("username", 		LoginAccount.UserName);
		form.AddField("token", 			LoginAccount.Token);
		form.AddField("purchaseInfo",	purchaseInfo);
		_transactionId++;
		string checksumString 			= _transactionId.ToString() + LoginAccount.UserName + purchaseInfo;
		string checksum					= Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		form.AddField("transactionId", 	_transactionId.ToString());
		form.AddField("checksum", 		checksum);
				
		// post request
		WWW _www = new WWW(_urlLink._prefix + "validateGVMOLOrderProduct.php", form);
		yield return _www;

		// load data
		if (_www.error != null)
		{
			this.EditorLog(_www.error); 
			OnValidateOrderGoogleProduct(false, null, null, null, 0, 0, 0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		}
		else
		{
			this.EditorLog(_www.text); 
						
			// validate data signature from server
			string json = validDataSignatureFromServer(_www.text); 
			JSONObject jsonObject = json != null ? new JSONObject(json) : null;
			JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
			JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;
			
			// parse data if status is ok
			bool loadDataFlag = 	false;
			if ((statusObject != null) && (statusObject.str == "ok"))
			{
				loadDataFlag  = true;
				string productIdentifier	        = jsonObject.GetField("productIdentifier").str;
				string orderGuid	                = jsonObject.GetField("orderGuid").str;
				int goldcoin						= int.Parse(jsonObject.GetField("goldcoin").str);
				int cash							= int.Parse(jsonObject.GetField("cash").str);
				int doubleGain						= int.Parse(jsonObject.GetField("doubleGain").str);

				OnValidateOrderGoogleProduct(true, null, orderGuid, productIdentifier, goldcoin, cash, doubleGain);
			}			

			// callback
			if (!loadDataFlag)
			{
				OnValidateOrderGoogleProduct(false, statusCodeObject != null ? statusCodeObject.str : null, null, null, 0, 0, 0);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	#endregion


    #region "GetBingFu"

    /// <summary>
    /// addValue is the positive amount granted on success and -1 on failure. getBingFuData is the
    /// refreshed BingFu log.
    /// </summary>
    public delegate void OnGetBingFuDelegate(bool result, int addValue, PlayerBingFuListData getBingFuData);

    /// <summary>
    /// Sends a BingFu ID and reads back the granted amount and the updated BingFu log. It calls
    /// OnGetBingFuList once, true only when the status is "ok", the amount is positive and the log
    /// parses.
    /// </summary>
    private IEnumerator requestGetBingFuInfo(int _bingFuFlag)
    {
        // ready post data
        WWWForm form = new WWWForm();

        // Unlike the other requests, no checksum or token is sent, only the transaction ID,
        // username and bingfuId.
        _transactionId++;
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("username", LoginAccount.UserName);
        form.AddField("bingfuId", _bingFuFlag);
       
        // Assigns the class-level _www rather than a local variable, and the URL path comes from
        // the configured _getBingFu field.
        _www = new WWW(_urlLink._prefix + _urlLink._getBingFu, form);
        yield return _www;

        if (_www.error != null)
        {
            // Uses Debug.Log directly, so network errors here are logged even when DebugMode is
            // off.
            Debug.Log(_www.error);
            OnGetBingFuList(false, -1, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            JSONObject statusCode = jsonObject != null ? jsonObject.GetField("statusCode") : null;
            // The granted amount is read from statusCode. A missing statusCode gives -1, and a
            // non-numeric one makes int.Parse throw.
            int addValue = statusCode != null ? int.Parse(statusCode.str) : -1;
            // parse data if status is ok
            bool loadDataFlag = true;
            // loadDataFlag starts true here, so every rejected case below must clear it to reach
            // the failure callback.
            if (statusObject != null && (statusObject.str == "ok"))
            {
                // Zero and negative amounts are rejected. Example: statusCode "3" gives addValue 3
                // and a success callback with 3, while "0" or "-2" leads to failure with -1.
                if (addValue > 0)
                {
                    // A loop that runs once, so a log that fails isValidJson can break out to the
                    // failure callback.
                    for (int i = 0; i < 1; i++)
                    {
                        JSONObject 		bingfuDataObject = jsonObject.GetField("BingFuLogData");
                        if (!PlayerBingFuListData.isValidJson(bingfuDataObject))
                        {
                            loadDataFlag = false;
                            this.EditorLog("Parse json [allyPlayerList] failed");
                            break;
                        }
                        // The log is parsed from "BingFuLogData", the same key used for
                        // "bingfuLog" at login.
                        PlayerBingFuListData bingfuListData = (PlayerBingFuListData)PlayerBingFuListData.CreateNew();
                        bingfuListData.readJson(bingfuDataObject);

                        // callback
                        OnGetBingFuList(true, Mathf.Abs(addValue), bingfuListData);
                    }
                }
                else
                {
                    // The log text says "Value == 0", but negative amounts also land here.
                    loadDataFlag = false;
                    this.EditorLog("Value == 0");
                }
            }
            else
            {
                loadDataFlag = false;
                this.EditorLog("state == fail");
            }

            // callback
            if (!loadDataFlag)
            {
                // Failure always reports -1 and null data, whatever the cause.
                OnGetBingFuList(false, -1, null);
            }

            OnResultState(ResultState.STATE_FINISHED);
        }
        _www = null;
    }
    #endregion

//############################################
// Unity Editor Log
//############################################
	private void EditorLog(string msg)
	{
		// Messages are written only in debug mode. Call sites that must always log use Debug.Log
		// directly.
		if (GameConfig.DebugMode == true)
		{
			Debug.Log(msg);
		}
	}
}
