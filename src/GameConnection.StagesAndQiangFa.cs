/*
 * Coroutines that send stage, rank, salary, battle item and QiangFa upgrade requests to the game
 * server and turn its signed JSON replies into callbacks. Each one builds a WWWForm with the login
 * user name and token plus its own fields, increments the shared _transactionId, and sends that id
 * with a checksum built from the id, the user name and the request values. The in-flight WWW is
 * held in the shared _www field while the coroutine yields on it, and the field is cleared at the
 * end. A transport error leads to the failure form of the request's On... callback and then
 * STATE_NETWORK_ERROR. Otherwise the reply passes through validDataSignatureFromServer, a "status"
 * of "ok" decides success, and OnResultState(STATE_FINISHED) follows the callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;

public partial class GameConnection : MonoBehaviour
{
	#region request
	/// <summary>
	/// Sends three battle item ids. Success comes only from the reply status, and OnSetBattleItem
	/// receives the same three ids it was given, whatever the outcome.
	/// </summary>
	IEnumerator requestSetBattleItem(int itemId1, int itemId2, int itemId3)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		
		form.AddField("itemId1", itemId1.ToString());
		form.AddField("itemId2", itemId2.ToString());
		form.AddField("itemId3", itemId3.ToString());
		
		// Incrementing before building the checksum makes the checksum string and the
		// transactionId field carry the same value. For example, 41 becomes 42, and for user bob
		// with items 5, 0 and 7 the string is 42bob507, because values are concatenated with no
		// separators.
		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName + itemId1 + itemId2 + itemId3;
		// The concatenated string goes through Hash.md5, and that result is passed to
		// Hash.rsaEncrypt with the key from GamePublicKeyGannerator.GetPublicKey. Every request in
		// this class uses the same scheme.
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._setBattleItem, form);
		// Yielding the WWW suspends the coroutine until the request finishes; _www stays set the
		// whole time and is only cleared at the end of the method.
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnSetBattleItem(false, itemId1, itemId2, itemId3);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);

			// The result is treated as JSON text. A null result, a missing status field or any
			// status other than ok all leave loadDataFlag false, yet the state reported is
			// STATE_FINISHED rather than a network error.
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;

			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				loadDataFlag = true;
			}
			
			this.OnSetBattleItem(loadDataFlag, itemId1, itemId2, itemId3);
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	/// <summary>
	/// Asks the server to raise the rank. On an ok reply the new rank and fame are passed to
	/// OnUpRank; otherwise OnUpRank gets false and two zeros.
	/// </summary>
	IEnumerator requestUpRank()
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		
		_transactionId++;
		// Only the transaction id and user name go into the checksum, since this request carries
		// no other values; id 7 and user bob give 7bob.
		string checksumString = _transactionId + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._upRank, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnUpRank(false, 0, 0);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				loadDataFlag = true;
				// Each number is read from the .str of its JSON node and parsed with int.Parse, so
				// the code expects these values as JSON strings.
				int newRank = int.Parse(jsonObject.GetField("rank").str);
				int newFame = int.Parse(jsonObject.GetField("fame").str);
				this.OnUpRank(loadDataFlag, newRank, newFame);
			}
			
			// This guard fires the failure callback only when the success branch did not, so
			// OnUpRank is called once per parsed reply.
			if(!loadDataFlag)
			{
				this.OnUpRank(loadDataFlag, 0, 0);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;	
	}
	
	/// <summary>
	/// Posts to the take-salary endpoint. Success passes salaryTaken, salaryAvailableTime and cash,
	/// each parsed from a string field; failure passes three zeros.
	/// </summary>
	IEnumerator requestTakeSalary()
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		
		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._takeSalary, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnTakeSalary(false, 0, 0, 0);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				loadDataFlag = true;				
				// All three values are parsed before the callback, and they are passed in the same
				// order to OnTakeSalary.
				int salaryTaken = int.Parse(jsonObject.GetField("salaryTaken").str);
				int salaryAvailableTime = int.Parse(jsonObject.GetField("salaryAvailableTime").str);
				int cash = int.Parse(jsonObject.GetField("cash").str);
				this.OnTakeSalary(loadDataFlag, salaryTaken, salaryAvailableTime,cash);
			}
			
			if(!loadDataFlag)
			{
				this.OnTakeSalary(loadDataFlag,0,0,0);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;		
	}
	
	/// <summary>
	/// Requests a quick-play reset for one chapter. Unlike the other requests here, the callback
	/// also receives the statusCode and statusCodeExtra strings from any parsed reply, whether or
	/// not status is ok. On a network error both are null.
	/// </summary>
	IEnumerator requestResetQuickPlay(int chapterNameId)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("chapterNameId", chapterNameId.ToString());
		
 		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName + chapterNameId;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._resetQuickPlay, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnResetQuickPlay(false, chapterNameId, null, null);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			// These are read before the status check so that they reach OnResetQuickPlay even when
			// status is not ok. Either one is null if its field, or the whole reply, is missing.
			JSONObject statusCodeObject = jsonObject!=null?jsonObject.GetField("statusCode"):null;
			JSONObject statusCodeDescObject = jsonObject!=null?jsonObject.GetField("statusCodeExtra"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				loadDataFlag = true;
			}
			
			this.OnResetQuickPlay(loadDataFlag, chapterNameId, statusCodeObject!=null?statusCodeObject.str:null, statusCodeDescObject!=null?statusCodeDescObject.str:null);
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	/// <summary>
	/// Starts a stage in quick play. Success needs both the charLevelExp block and the quantity
	/// resources to load, and both are handed to OnStartStageQuickPlay.
	/// </summary>
	IEnumerator requestStartStageQuickPlay(int stageInfoId)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("stageInfoId", stageInfoId.ToString());
		
 		_transactionId++;
		string checksumString = _transactionId + LoginAccount.UserName + stageInfoId;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._startStageQuickPlay, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnStartStageQuickPlay(false, stageInfoId, null, null);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				// The single-pass loop acts as a block that break can leave. A null from either
				// loader skips the success callback, so loadDataFlag stays false and the failure
				// callback below runs instead.
				for(int i=0; i<1; i++)
				{
					GameConnectionData charLevelExpData = loadCharLevelExpFromJsonObject(jsonObject.GetField("charLevelExp"));
					if(charLevelExpData == null)
						break;

					GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if(quantityResourceData == null)
						break;
					
					loadDataFlag = true;
					OnStartStageQuickPlay(true, stageInfoId, quantityResourceData, charLevelExpData);
				}
			}
			
			if(!loadDataFlag)
			{
				this.OnStartStageQuickPlay(false, stageInfoId, null, null);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	/// <summary>
	/// Starts a stage with a backing player id. The server's stageRecordId comes back as a 64-bit
	/// value, matching the long stageRecordId taken by requestEndStage and requestEndStagePaidBox.
	/// </summary>
	IEnumerator requestStartStage(int stageInfoId, string backingPlayerId)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("stageInfoId", stageInfoId.ToString());
		form.AddField("backingPlayerId", backingPlayerId);
		
 		_transactionId++;
		// The checksum covers the transaction id, user name and stageInfoId; backingPlayerId is
		// sent as a form field but is not part of it.
		string checksumString = _transactionId + LoginAccount.UserName + stageInfoId;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._startStage, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnStartStage(false, stageInfoId, 0, null);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				for(int i=0; i<1; i++)
				{
					// stageRecordId is parsed with Int64.Parse because it is kept as a long. It is
					// read before the resource data, so if the resource load fails it is discarded
					// and the failure callback reports 0.
					long stageRecordId = System.Int64.Parse(jsonObject.GetField("stageRecordId").str);
					
					GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if(quantityResourceData == null)
						break;
					
					loadDataFlag = true;
					this.OnStartStage(true, stageInfoId, stageRecordId, quantityResourceData);
				}
			}
			
			if(!loadDataFlag)
			{
				this.OnStartStage(false, stageInfoId, 0, null);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	/// <summary>
	/// Reports the result of a stage run and loads what the server returns for it; usedItem must
	/// hold at least three entries, sent as usedItem1 to usedItem3. On success, OnEndStage gets a
	/// dictionary keyed quantityResource, charLevelExpData and playerStageProgress. When a reward
	/// is present it also holds endStageReward and, as the reward requires, playerChar,
	/// playerCharSupport and playerItem. The backing player id and isAlly are passed alongside.
	/// </summary>
	IEnumerator requestEndStage(long stageRecordId, int stageInfoId, int killMobExpAdd, int killMobCashAdd, int killMobFameAdd, int isFinish,
		int isWin, int clearTime, int killCount, int maxChainCount, int[] usedItem)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("stageRecordId", stageRecordId.ToString());
		form.AddField("stageInfoId", stageInfoId.ToString());
		form.AddField("killMobExpAdd", killMobExpAdd.ToString());
		form.AddField("killMobCashAdd", killMobCashAdd.ToString());
		form.AddField("killMobFameAdd", killMobFameAdd.ToString());
		form.AddField("isFinish", isFinish.ToString());
		form.AddField("isWin", isWin.ToString());
		form.AddField("clearTime", clearTime.ToString());
		form.AddField("killCount", killCount.ToString());
		form.AddField("maxChainCount", maxChainCount.ToString());
		form.AddField("usedItem1", usedItem[0].ToString());
		form.AddField("usedItem2", usedItem[1].ToString());
		form.AddField("usedItem3", usedItem[2].ToString());
		
 		_transactionId++;
		// Every sent value except the token goes into the checksum in form order: transaction id,
		// user name, record id, stage id, the three kill bonuses, the finish and win flags, the
		// three counters and the three used items.
		string checksumString = _transactionId + LoginAccount.UserName + stageRecordId + stageInfoId +
			killMobExpAdd + killMobCashAdd + killMobFameAdd + isFinish + isWin + clearTime + killCount + maxChainCount +
				usedItem[0] + usedItem[1] + usedItem[2];
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._endStage, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnEndStage(false, stageRecordId, stageInfoId, null, null, 0);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				loadDataFlag = true;
				// backingPlayerId and isAlly are read before the data loop. If a later part fails,
				// the failure callback passes null and 0 instead of these values.
				string backingPlayerId = jsonObject.GetField("backingPlayerId").str;
				int isAlly = int.Parse( jsonObject.GetField("isAlly").str );
				// A missing reward field is allowed and only leaves out the reward keys. A reward
				// that is present but fails isValidJson fails the whole reply.
				JSONObject rewardObject = jsonObject.GetField("reward");
				
				Dictionary<string, GameConnectionData> endStageData = new Dictionary<string, GameConnectionData>();
				// Inside this single-pass loop, each failed part sets loadDataFlag back to false,
				// logs which JSON part failed and breaks to the shared failure callback. The
				// partly filled dictionary is then discarded.
				for(int i=0; i<1; i++)
				{
					GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if(quantityResourceData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [quantityResource] failed");
						break;
					}
					endStageData.Add("quantityResource", quantityResourceData);
					
					GameConnectionData charLevelExpData = loadCharLevelExpFromJsonObject(jsonObject.GetField("charLevelExp"));
					if(charLevelExpData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [charLevelExpData] failed");
						break;
					}
					endStageData.Add("charLevelExpData", charLevelExpData);					

					JSONObject playerStageProgressObject = jsonObject.GetField("playerStageProgress");
					// playerStageProgress must pass isValidJson before CreateNew and readJson run,
					// so readJson is only called on a node that passed that check.
					if(!GameLoginPlayerStageProgressData.isValidJson(playerStageProgressObject))
					{
						loadDataFlag = false;
						EditorLog("Parse json [playerStageProgress] failed");						
						break;
					}					
					GameLoginPlayerStageProgressData playerStageProgressData = (GameLoginPlayerStageProgressData)GameLoginPlayerStageProgressData.CreateNew();
					playerStageProgressData.readJson(playerStageProgressObject);
					endStageData.Add("playerStageProgress", playerStageProgressData);					
					
					if(rewardObject != null)
					{
						if(!GameEndStageRewardData.isValidJson(rewardObject))
						{
							loadDataFlag = false;
							EditorLog("Parse json [reward] failed");							
							break;
						}

						GameEndStageRewardData endStageRewardData = (GameEndStageRewardData)GameEndStageRewardData.CreateNew();
						endStageRewardData.readJson(rewardObject);
						endStageData.Add("endStageReward", endStageRewardData);

						//new char
						if(endStageRewardData._data._newCharUID != "0")
						{
							// The reward's _newCharUID is compared as a string with "0". Any other
							// value makes playerChar required, and if playerChar is missing or
							// invalid the reply fails.
							JSONObject playerCharObject = jsonObject.GetField("playerChar");
							if(!GameLoginPlayerCharData.isValidJson(playerCharObject))
							{
								loadDataFlag = false;
								EditorLog("Parse json [playerChar] failed");								
								break;
							}						
							GameLoginPlayerCharData playerCharData = (GameLoginPlayerCharData)GameLoginPlayerCharData.CreateNew();
							playerCharData.readJson(playerCharObject);
							endStageData.Add("playerChar", playerCharData);
						}

						//new supporter
						if(endStageRewardData._data._newSupporterUID != "0")
						{
							// Likewise, a _newSupporterUID other than "0" makes a valid
							// playerCharSupport block required.
							JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
							if(!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
							{
								loadDataFlag = false;
								EditorLog("Parse json [playerCharSupport] failed");								
								break;
							}
							GameLoginPlayerCharSupportData playerCharSupportData = (GameLoginPlayerCharSupportData)GameLoginPlayerCharSupportData.CreateNew();
							playerCharSupportData.readJson(playerCharSupportObject);
							endStageData.Add("playerCharSupport", playerCharSupportData);
						}

						//new item
						if(endStageRewardData._data._newItemUID != "0")
						{
							// Likewise, a _newItemUID other than "0" makes a valid playerItem
							// block required.
							JSONObject playerItemObject = jsonObject.GetField("playerItem");
							if(!GameLoginPlayerItemData.isValidJson(playerItemObject))
							{
								loadDataFlag = false;
								EditorLog("Parse json [playerItem] failed");								
								break;	
							}
							GameLoginPlayerItemData playerItemData = (GameLoginPlayerItemData)GameLoginPlayerItemData.CreateNew();
							playerItemData.readJson(playerItemObject);
							endStageData.Add("playerItem", playerItemData);							
						}
					}
					
					// This is reached only when every required part has loaded. loadDataFlag is
					// still true here, so the failure callback below is skipped.
					this.OnEndStage(true, stageRecordId, stageInfoId, endStageData, backingPlayerId, isAlly);
				}
			}
			
			if(!loadDataFlag)
			{
				this.OnEndStage(false, stageRecordId, stageInfoId, null, null, 0);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	/// <summary>
	/// Follows the same flow as requestEndStage for the paid box. The request carries only the
	/// record and stage ids, the dictionary has the same keys except playerStageProgress, and no
	/// backing player or ally flag is read.
	/// </summary>
	IEnumerator requestEndStagePaidBox(long stageRecordId, int stageInfoId)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("stageRecordId", stageRecordId.ToString());
		form.AddField("stageInfoId", stageInfoId.ToString());
		
		_transactionId++;
		// For example, id 9, user bob, record 1001 and stage 3 give 9bob10013.
		string checksumString = _transactionId + LoginAccount.UserName + stageRecordId + stageInfoId;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._endStagePaidBox, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnEndStagePaidBox(false, stageRecordId, stageInfoId, null);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				loadDataFlag = true;
				JSONObject rewardObject = jsonObject.GetField("reward");
				
				Dictionary<string, GameConnectionData> endStageData = new Dictionary<string, GameConnectionData>();
				for(int i=0; i<1; i++)
				{
					GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if(quantityResourceData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [quantityResource] failed");
						break;
					}
					endStageData.Add("quantityResource", quantityResourceData);
					
					GameConnectionData charLevelExpData = loadCharLevelExpFromJsonObject(jsonObject.GetField("charLevelExp"));
					if(charLevelExpData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [charLevelExpData] failed");
						break;
					}
					endStageData.Add("charLevelExpData", charLevelExpData);					
					
					// As in requestEndStage, a missing reward field means no reward keys rather
					// than a failure.
					if(rewardObject != null)
					{
						if(!GameEndStageRewardData.isValidJson(rewardObject))
						{
							loadDataFlag = false;
							EditorLog("Parse json [reward] failed");							
							break;
						}
						
						GameEndStageRewardData endStageRewardData = (GameEndStageRewardData)GameEndStageRewardData.CreateNew();
						endStageRewardData.readJson(rewardObject);
						endStageData.Add("endStageReward", endStageRewardData);
						
						//new char
						if(endStageRewardData._data._newCharUID != "0")
						{
							JSONObject playerCharObject = jsonObject.GetField("playerChar");
							if(!GameLoginPlayerCharData.isValidJson(playerCharObject))
							{
								loadDataFlag = false;
								EditorLog("Parse json [playerChar] failed");								
								break;
							}						
							GameLoginPlayerCharData playerCharData = (GameLoginPlayerCharData)GameLoginPlayerCharData.CreateNew();
							playerCharData.readJson(playerCharObject);
							endStageData.Add("playerChar", playerCharData);
						}
						
						//new supporter
						if(endStageRewardData._data._newSupporterUID != "0")
						{
							JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
							if(!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
							{
								loadDataFlag = false;
								EditorLog("Parse json [playerCharSupport] failed");								
								break;
							}
							GameLoginPlayerCharSupportData playerCharSupportData = (GameLoginPlayerCharSupportData)GameLoginPlayerCharSupportData.CreateNew();
							playerCharSupportData.readJson(playerCharSupportObject);
							endStageData.Add("playerCharSupport", playerCharSupportData);
						}
						
						//new item
						if(endStageRewardData._data._newItemUID != "0")
						{
							JSONObject playerItemObject = jsonObject.GetField("playerItem");
							if(!GameLoginPlayerItemData.isValidJson(playerItemObject))
							{
								loadDataFlag = false;
								EditorLog("Parse json [playerItem] failed");								
								break;	
							}
							GameLoginPlayerItemData playerItemData = (GameLoginPlayerItemData)GameLoginPlayerItemData.CreateNew();
							playerItemData.readJson(playerItemObject);
							endStageData.Add("playerItem", playerItemData);							
						}
					}
					
					this.OnEndStagePaidBox(true, stageRecordId, stageInfoId, endStageData);
				}
			}
			
			if(!loadDataFlag)
			{
				this.OnEndStagePaidBox(false, stageRecordId, stageInfoId, null);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	/// <summary>
	/// Sends a QiangFa level-up with a list of jisi entries and their types. On an ok reply the new
	/// level and exp are read, and success also needs the quantity resources to load.
	/// </summary>
	IEnumerator requestQiangFaUpLevel(int type, string uniqueId, int mode, int jisiListLength, string[] jisiList, int[] jisiListType, int reqMoney, int reqGoldcoin, int expAdd)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("type", type.ToString());
		form.AddField("uniqueId", uniqueId);
		form.AddField("mode", mode.ToString());
		form.AddField("jisiListLength", jisiListLength.ToString());
		
		// Field names are 1-based, so jisiList[0] is sent as jisiList1 and five entries become
		// jisiList1 to jisiList5. jisiListType must be at least as long as jisiList, and its
		// entries go through the integer AddField overload.
		for(int count=1; count<=jisiList.Length; count++)
		{
			form.AddField("jisiList"+count, jisiList[count-1]);
			form.AddField("jisiListType"+count, jisiListType[count-1]);
		}
		
		form.AddField("reqMoney", reqMoney.ToString());
		form.AddField("reqGoldcoin", reqGoldcoin.ToString());
		form.AddField("expAdd", expAdd.ToString());
		
		_transactionId++;
		// The checksum takes the first five entries of jisiList and then of jisiListType, after
		// jisiListLength, so both arrays need at least five entries. jisiListLength is the
		// caller's value and is sent apart from the array length.
		string checksumString = _transactionId + LoginAccount.UserName + type + uniqueId + mode + jisiListLength + jisiList[0] + jisiList[1] + jisiList[2] + jisiList[3] + jisiList[4] +
			jisiListType[0] + jisiListType[1] + jisiListType[2] + jisiListType[3] + jisiListType[4] + reqMoney + reqGoldcoin + expAdd;
		
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix+_urlLink._qiangFaUpLevel, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnQiangFaUpLevel(false, null, 0, 0);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				// level and exp are parsed before the resources load. If the resources fail, these
				// values are dropped and the callback gets null and zeros.
				int level = int.Parse(jsonObject.GetField("level").str);
				int exp = int.Parse(jsonObject.GetField("exp").str);
				
				GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
				if(quantityResourceData != null)
				{
					loadDataFlag = true;
					this.OnQiangFaUpLevel(true, quantityResourceData, level, exp);
				}
			}
			
			if(!loadDataFlag)
			{
				this.OnQiangFaUpLevel(false, null, 0, 0);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;		
	}
	
	/// <summary>
	/// Sends a QiangFa quality upgrade. The reply gives the new quality, an upQualityResult code
	/// and a newItemUID, and a positive newItemUID means a playerItem block must also load.
	/// </summary>
	IEnumerator requestQiangFaUpQuality(int type, string uniqueId, int mode, int jisiListLength, string[] jisiList,
	                                                                int reqMoney, int reqGoldcoin, int percentage, int quality, int resInfoId)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("type", type.ToString());
		form.AddField("uniqueId", uniqueId);
		form.AddField("mode", mode.ToString());
		form.AddField("jisiListLength", jisiListLength.ToString());
		
		// Only the jisi entries are sent here, with 1-based names as in requestQiangFaUpLevel; no
		// type fields accompany them.
		for(int count=1; count<=jisiList.Length; count++)
		{
			form.AddField("jisiList"+count, jisiList[count-1]);
		}
		
		form.AddField("reqMoney", reqMoney.ToString());
		form.AddField("reqGoldcoin", reqGoldcoin.ToString());
		form.AddField("percentage", percentage.ToString());
		form.AddField("quality", quality.ToString());
		form.AddField("resInfoId", resInfoId.ToString());

		_transactionId++;
		// The checksum uses the first three jisi entries, so jisiList needs at least three.
		// reqMoney, reqGoldcoin, percentage, quality and resInfoId then follow in form order.
		string checksumString = _transactionId + LoginAccount.UserName + type + uniqueId + mode + jisiListLength
            + jisiList[0] + jisiList[1] + jisiList[2] + reqMoney + reqGoldcoin + percentage + quality + resInfoId;

		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);

		_www = new WWW(_urlLink._prefix+_urlLink._qiangFaUpQuality, form);
		yield return _www;
		if (_www.error != null)
		{
			EditorLog (_www.error);
			this.OnQiangFaUpQuality(false, null, null, 0, 0);
			this.OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			string json = this.validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null?new JSONObject(json):null;
			JSONObject statusObject = jsonObject!=null?jsonObject.GetField("status"):null;
			
			bool loadDataFlag = false;
			if(statusObject != null && statusObject.str == "ok")
			{
				int newQuality = int.Parse(jsonObject.GetField("quality").str);
				int upQualityResult = int.Parse(jsonObject.GetField("upQualityResult").str);
				// newItemUID is parsed as an int here, while the end-stage rewards compare their
				// UIDs with the string "0".
				int newItemUID = int.Parse(jsonObject.GetField("newItemUID").str);
				loadDataFlag = true;
				for(int i=0; i<1; i++)
				{
					GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if(quantityResourceData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [quantityResource] failed");
						break;
					}
					
					// playerItemData stays null when newItemUID is 0 or less, and the success
					// callback still runs with that null, so OnQiangFaUpQuality must accept a null
					// item.
					GameLoginPlayerItemData playerItemData = null;
					if(newItemUID > 0)
					{
						JSONObject playerItemObject = jsonObject.GetField("playerItem");
						if(!GameLoginPlayerItemData.isValidJson(playerItemObject))
						{
							loadDataFlag = false;
							EditorLog("Parse json [playerItem] failed");								
							break;	
						}					
						playerItemData = (GameLoginPlayerItemData)GameLoginPlayerItemData.CreateNew();
						playerItemData.readJson(playerItemObject);
					}
					
					// upQualityResult and newQuality are passed in that order, after the item,
					// regardless of whether a new item was created.
					this.OnQiangFaUpQuality(true, quantityResourceData, playerItemData, upQualityResult, newQuality);
				}
			}
			
			if(!loadDataFlag)
			{
				this.OnQiangFaUpQuality(false, null, null, 0, 0);
			}			
			
			this.OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;		
	}
	#endregion
}
