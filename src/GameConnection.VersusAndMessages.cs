/*
 * Sends signed POST requests for a PVP match start, two kinds of PVP box claim, message-flag
 * checks, achievement loading, and an order and token exchange, then turns each server reply into
 * typed data objects for a callback. Every coroutine follows the same path: it fills a WWWForm
 * with the login name and token plus its own fields, bumps the shared _transactionId, builds an
 * encrypted checksum, posts to _urlLink._prefix plus its endpoint, and yields until the reply
 * arrives. The reply text goes through validDataSignatureFromServer, and when its "status" field
 * equals "ok" it is parsed section by section into a Dictionary keyed by section name. Each
 * coroutine reports through its own On... callback, then through OnResultState, and finally clears
 * the shared _www field.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public partial class GameConnection : MonoBehaviour
{
	/// <param name="targetPlayerId">Target player identifier.</param>
	/// <param name="mode">Mode.</param>
	IEnumerator requestStartVersusPVP(string targetPlayerId, int mode)
	{
		// Starts a PVP match against targetPlayerId. On success the callback gets true, code 1 and
		// three parsed sections; on a bad reply it gets false and the server's statusCode; on a
		// network error it gets false and 0.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("targetPlayerId", targetPlayerId.ToString());
		form.AddField("mode", mode.ToString());
		
		// The counter is bumped before both the checksum and the transactionId field are built, so
		// the number hashed and the number sent are the same. Example: counter 4 becomes 5, and
		// user u1, target 77 and mode 2 concatenate with no separators to 5u1772.
		_transactionId++;
		string checksumString = _transactionId.ToString() + LoginAccount.UserName + targetPlayerId + mode;
		// The checksum is the MD5 of that string, RSA-encrypted with the key from
		// GamePublicKeyGannerator. Changing the order of the concatenated parts changes the hash.
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		// _www is object state shared by every request in this class. It holds this request until
		// the reply is handled and is set back to null at the end.
		_www = new WWW(_urlLink._prefix + _urlLink._startVersusPVP, form);
		
		// Yielding the WWW suspends the coroutine until the download finishes or fails.
		yield return _www;
		
		// A transport error skips all parsing. The callback gets false with code 0, and
		// OnResultState reports STATE_NETWORK_ERROR instead of STATE_FINISHED.
		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			OnStartVersusPVP(false, 0, null);
			
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			// When validDataSignatureFromServer returns null, jsonObject, statusObject and
			// statusCodeObject all stay null, and the reply is handled as a failure with code 0.
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			var statusCodeObject = (jsonObject!=null)?jsonObject.GetField("statusCode"):null;
			bool loadDataFlag = false;
			// Only a status of exactly "ok" enters parsing. Any other status falls through to the
			// failure callback with the server's statusCode.
			if(statusObject!=null && statusObject.str == "ok")
			{
				// This loop runs once. It exists so that each break can abandon parsing at the
				// first invalid section and leave loadDataFlag false.
				for(var i = 0; i < 1; ++ i)
				{
					// read data
					if(GameVersusPVPPlayerInfoData.isValidJson(jsonObject) == false)
					{
						EditorLog("Parse json [versusPVPPlayerInfo] failed");
						break;
					}
					// Each section is handled the same way: isValidJson can reject it, and
					// otherwise CreateNew plus readJson fills a fresh object. Player info is read
					// from the top-level object itself.
					GameVersusPVPPlayerInfoData versusPVPPlayerInfo = GameVersusPVPPlayerInfoData.CreateNew() as GameVersusPVPPlayerInfoData;
					versusPVPPlayerInfo.readJson(jsonObject);
				
					// Character info and the log record, unlike player info, come from their own
					// named sub-objects.
					var versusPVPCharInfoObject = jsonObject.GetField("versusPVPCharInfo");
					if(GameVersusPVPCharInfoData.isValidJson(versusPVPCharInfoObject) == false)
					{
						EditorLog("Parse json [versusPVPCharInfo] failed");
						break;
					}
					GameVersusPVPCharInfoData versusPVPCharInfo = GameVersusPVPCharInfoData.CreateNew() as GameVersusPVPCharInfoData;
					versusPVPCharInfo.readJson(versusPVPCharInfoObject);
				
					var versusLogRecObject = jsonObject.GetField("versusLogRec");
					if(GameVersusLogRecData.isValidJson(versusLogRecObject) == false)
					{
						EditorLog("Parse json [versusLogRec] failed");
						break;
					}
					GameVersusLogRecData versusLogRec = GameVersusLogRecData.CreateNew() as GameVersusLogRecData;
					versusLogRec.readJson(versusLogRecObject);
				
					// pack into array
					Dictionary<string, GameConnectionData> versusDataList = new Dictionary<string, GameConnectionData>();
					// The callback receives each parsed object under these three string keys.
					versusDataList.Add("versusPVPPlayerInfo", versusPVPPlayerInfo);
					versusDataList.Add("versusPVPCharInfo", versusPVPCharInfo);
					versusDataList.Add("versusLogRec", versusLogRec);
				
					// This is set before the success callback so that the failure branch below
					// does not fire as well.
					loadDataFlag = true;
				
					OnStartVersusPVP(true, 1, versusDataList);
				}
			}
			if(loadDataFlag == false)
			{
				// statusCode is parsed from its string form. For example, a statusCode of "3"
				// reports failure code 3, and a missing statusCode reports 0.
				OnStartVersusPVP(false, (statusCodeObject!=null)?int.Parse(statusCodeObject.str):0, null);
			}
			
			// Both success and parse failure report STATE_FINISHED once a reply has arrived.
			OnResultState(ResultState.STATE_FINISHED);
		}
		// Releases the finished request from the shared field.
		_www = null;
	}

	/// <param name="versusPVPRecordId">Versus PV precord identifier.</param>
	/// <param name="versusBoxId">Versus box identifier.</param>
	IEnumerator requestEndVersusPVPRewardBox(long versusPVPRecordId, int versusBoxId)
	{
		// Claims reward box versusBoxId for PVP record versusPVPRecordId. versusBoxId is passed
		// back in every callback, on success or failure, so the caller can tell which box a result
		// belongs to.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("versusPVPRecordId", versusPVPRecordId.ToString());
		form.AddField("versusBoxId", versusBoxId.ToString());
		
		_transactionId++;
		// Example: counter 9 becomes 10, and user u1, record 1234 and box 3 concatenate to
		// 10u112343. The long and the int are written as decimal text.
		string checksumString = _transactionId.ToString() + LoginAccount.UserName + versusPVPRecordId + versusBoxId;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix + _urlLink._endVersusPVPRewardBox, form);
		
		yield return _www;
		
		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			OnEndVersusPVPRewardBox(false, 0, versusBoxId, null);
			
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			var statusCodeObject = (jsonObject!=null)?jsonObject.GetField("statusCode"):null;
			bool loadDataFlag = false;
			if(statusObject!=null && statusObject.str == "ok")
			{
				// The reward section is optional. When it is absent, the claim still succeeds with
				// only the resource and character-experience entries.
				var rewardObject = jsonObject.GetField("reward");
				var endVersusPVPRewardBoxData = new Dictionary<string, GameConnectionData>();
				for(var i = 0; i < 1; ++ i)
				{
					// Resources are loaded from the whole reply, while character experience is
					// read from its own charLevelExp field.
					var quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if(quantityResourceData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [quantityResource] failed");
						break;
					}
					else
					{
						endVersusPVPRewardBoxData.Add("quantityResource", quantityResourceData);
					}// loadQuantityResourceFromJsonObject
					
					var charLevelExpData = loadCharLevelExpFromJsonObject(jsonObject.GetField("charLevelExp"));
					if(charLevelExpData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [charLevelExpData] failed");
						break;
					}
					endVersusPVPRewardBoxData.Add("charLevelExpData", charLevelExpData);
					
					if(rewardObject != null)
					{
						if(GameEndStageRewardData.isValidJson(rewardObject) == false)
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [reward] failed");
							break;
						}
						GameEndStageRewardData endStageRewardData = GameEndStageRewardData.CreateNew() as GameEndStageRewardData;
						endStageRewardData.readJson(rewardObject);
						endVersusPVPRewardBoxData.Add("endStageReward", endStageRewardData);
						
						// When the reward's new character UID is anything but the string "0", the
						// reply must also carry a valid playerChar section; otherwise the whole
						// load fails.
						if(endStageRewardData._data._newCharUID != "0")
						{
							var playerCharObject = jsonObject.GetField("playerChar");
							if(GameLoginPlayerCharData.isValidJson(playerCharObject) == false)
							{
								loadDataFlag = false;
								
								EditorLog("Parse json [playerChar] failed");
								break;
							}
							GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
							playerCharData.readJson(playerCharObject);
							
							endVersusPVPRewardBoxData.Add("playerChar", playerCharData);
						}// playerCharObject
						// The same rule applies to supporters: a UID other than "0" requires a
						// valid playerCharSupport section.
						if(endStageRewardData._data._newSupporterUID != "0")
						{
							var playerCharSupportObject = jsonObject.GetField("playerCharSupport");
							if(GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject) == false)
							{
								loadDataFlag = false;
								
								EditorLog("Parse json [playerCharSupport] failed");
								break;
							}
							GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
							playerCharSupportData.readJson(playerCharSupportObject);
							endVersusPVPRewardBoxData.Add("playerCharSupport", playerCharSupportData);
						}// playerCharSupportObject
						// The same rule applies to items: a UID other than "0" requires a valid
						// playerItem section.
						if(endStageRewardData._data._newItemUID != "0")
						{
							var playerItemObject = jsonObject.GetField("playerItem");
							if(GameLoginPlayerItemData.isValidJson(playerItemObject) == false)
							{
								loadDataFlag = false;
								
								EditorLog("Parse json [playerItem] failed");
								break;
							}
							GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
							playerItemData.readJson(playerItemObject);
							endVersusPVPRewardBoxData.Add("playerItem", playerItemData);
						}// playerItemObject
					}// rewardObject != null
					// This is reached only when no break fired. The dictionary then holds
					// quantityResource and charLevelExpData, plus endStageReward and any new char,
					// supporter or item entries.
					loadDataFlag = true;
					OnEndVersusPVPRewardBox(true, 1, versusBoxId, endVersusPVPRewardBoxData);
				}// for i
			}// statusObject
			if(loadDataFlag == false)
			{
				// A break after an "ok" status also ends up here, with whatever statusCode the
				// reply carried, or 0 if it carried none.
				OnEndVersusPVPRewardBox(false, (statusCodeObject!=null)?int.Parse(statusCodeObject.str):0, versusBoxId, null);
			}//! loadDataFlag
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}

	/// <param name="versusPVPRecordId">Versus PVP record identifier.</param>
	IEnumerator requestEndVersusPVPPaidBox(long versusPVPRecordId)
	{
		// Settles the paid box for a PVP record. Reply parsing is the same as for the reward-box
		// claim, except that no box id is sent, hashed or passed to the callback.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("versusPVPRecordId", versusPVPRecordId.ToString());
		
		_transactionId++;
		// Example: counter 11 becomes 12, and user u1 with record 1234 gives 12u11234.
		string checksumString = _transactionId.ToString() + LoginAccount.UserName + versusPVPRecordId;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix + _urlLink._endVersusPVPPaidBox, form);
		
		yield return _www;
		
		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			OnEndVersusPVPPaidBox(false, 0, null);
			
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			var statusCodeObject = (jsonObject!=null)?jsonObject.GetField("statusCode"):null;
			bool loadDataFlag = false;
			if(statusObject!=null && statusObject.str == "ok")
			{
				// As with the reward box, a missing reward section still allows success, with only
				// resources and character experience in the dictionary.
				var rewardObject = jsonObject.GetField("reward");
				var endVersusPVPPaidBoxData = new Dictionary<string, GameConnectionData>();
				for(var i = 0; i < 1; ++ i)
				{
					var quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if(quantityResourceData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [quantityResource] failed");
						break;
					}
					else
					{
						endVersusPVPPaidBoxData.Add("quantityResource", quantityResourceData);
					}// loadQuantityResourceFromJsonObject
					
					var charLevelExpData = loadCharLevelExpFromJsonObject(jsonObject.GetField("charLevelExp"));
					if(charLevelExpData == null)
					{
						loadDataFlag = false;
						EditorLog("Parse json [charLevelExpData] failed");
						break;
					}
					endVersusPVPPaidBoxData.Add("charLevelExpData", charLevelExpData);
					
					if(rewardObject != null)
					{
						if(GameEndStageRewardData.isValidJson(rewardObject) == false)
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [reward] failed");
							break;
						}
						GameEndStageRewardData endStageRewardData = GameEndStageRewardData.CreateNew() as GameEndStageRewardData;
						endStageRewardData.readJson(rewardObject);
						endVersusPVPPaidBoxData.Add("endStageReward", endStageRewardData);
						
						// A UID other than "0" makes the matching playerChar, playerCharSupport or
						// playerItem section required, just as in the reward-box claim.
						if(endStageRewardData._data._newCharUID != "0")
						{
							var playerCharObject = jsonObject.GetField("playerChar");
							if(GameLoginPlayerCharData.isValidJson(playerCharObject) == false)
							{
								loadDataFlag = false;
								
								EditorLog("Parse json [playerChar] failed");
								break;
							}
							GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
							playerCharData.readJson(playerCharObject);
							
							endVersusPVPPaidBoxData.Add("playerChar", playerCharData);
						}// playerCharObject
						if(endStageRewardData._data._newSupporterUID != "0")
						{
							var playerCharSupportObject = jsonObject.GetField("playerCharSupport");
							if(GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject) == false)
							{
								loadDataFlag = false;
								
								EditorLog("Parse json [playerCharSupport] failed");
								break;
							}
							GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
							playerCharSupportData.readJson(playerCharSupportObject);
							endVersusPVPPaidBoxData.Add("playerCharSupport", playerCharSupportData);
						}// playerCharSupportObject
						if(endStageRewardData._data._newItemUID != "0")
						{
							var playerItemObject = jsonObject.GetField("playerItem");
							if(GameLoginPlayerItemData.isValidJson(playerItemObject) == false)
							{
								loadDataFlag = false;
								
								EditorLog("Parse json [playerItem] failed");
								break;
							}
							GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
							playerItemData.readJson(playerItemObject);
							endVersusPVPPaidBoxData.Add("playerItem", playerItemData);
						}// playerItemObject
					}// rewardObject != null
					// Success reports code 1. Any break above leaves loadDataFlag false, so the
					// request falls to the failure call with the server's statusCode.
					loadDataFlag = true;
					OnEndVersusPVPPaidBox(true, 1, endVersusPVPPaidBoxData);
				}// for i
			}// statusObject
			if(loadDataFlag == false)
			{
				OnEndVersusPVPPaidBox(false, (statusCodeObject!=null)?int.Parse(statusCodeObject.str):0, null);
			}//! loadDataFlag
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}

	/// <param name="loadDefault">Load default.</param>
	IEnumerator requestProcessMessageFlag(int loadDefault)
	{
		// Fetches pending message data, with loadDefault sent and hashed as given. Three integer
		// flags in the reply decide which sections are read, and every section is taken from the
		// top-level object.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("loadDefault", loadDefault.ToString());

		_transactionId++;
		// Example: counter 7 becomes 8, and user u1 with loadDefault 1 gives 8u11.
		string checksumString = _transactionId.ToString() + LoginAccount.UserName + loadDefault;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());

		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
				
		_www = new WWW(_urlLink._prefix + _urlLink._processMessageFlag, form);
		
		yield return _www;

		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			// Unlike the versus requests, this callback carries no status code, so network
			// failures and parse failures both appear as false with null data.
			OnProcessMessageFlag(false, null);

			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			bool loadDataFlag = false;
			if(statusObject!=null && statusObject.str == "ok")
			{
				for(var i = 0; i < 1; ++ i)
				{
					var processMessageFlagDataList = new Dictionary<string, GameConnectionData>();
					var haveVersusMessageData = jsonObject.GetField ("haveVersusMessage");
					// haveVersusMessage is read as an integer. A value above 0 requires both
					// versusMessage and playerVersusDetail to be valid, while 0 or less skips
					// both.
					if(int.Parse (haveVersusMessageData.str) > 0)
					{
						var versusMessageObject = jsonObject.GetField("versusMessage");
						if(GameVersusMessageData.isValidJson(versusMessageObject) == false)
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [versusMessage] failed");
							break;
						}
						GameVersusMessageData versusMessageData = GameVersusMessageData.CreateNew() as GameVersusMessageData;
						versusMessageData.readJson(versusMessageObject);
						processMessageFlagDataList.Add("versusMessage", versusMessageData);
					
						var playerVersusDetailObject = jsonObject.GetField("playerVersusDetail");
						if(GamePlayerVersusDetailData.isValidJson(playerVersusDetailObject) == false)
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerVersusDetail] failed");
							break;
						}
						GamePlayerVersusDetailData playerVersusDetailData = GamePlayerVersusDetailData.CreateNew() as GamePlayerVersusDetailData;
						playerVersusDetailData.readJson(playerVersusDetailObject);
						processMessageFlagDataList.Add ("playerVersusDetail", playerVersusDetailData);
					}// haveVersusMessageData
					
					var haveBackingMessageData = jsonObject.GetField ("haveBackingMessage");
					// A positive haveBackingMessage requires a valid backingMessage section.
					if(int.Parse (haveBackingMessageData.str) > 0)
					{
						var backingMessageObject = jsonObject.GetField("backingMessage");
						if(GameBackingMessageData.isValidJson(backingMessageObject) == false)
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [backingMessage] failed");
							break;
						}
						GameBackingMessageData backingMessageData = GameBackingMessageData.CreateNew() as GameBackingMessageData;
						backingMessageData.readJson(backingMessageObject);
						processMessageFlagDataList.Add("backingMessage", backingMessageData);
					}// haveBackingMessageData
					
					var updatedPendingResourceData = jsonObject.GetField ("updatedPendingResource");
					// A positive updatedPendingResource requires resources, playerChar and
					// playerCharSupport together. If any one of them is missing or invalid, the
					// whole request fails.
					if(int.Parse (updatedPendingResourceData.str) > 0)
					{
						// quantityResource
						var quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
						if(quantityResourceData == null)
						{
							loadDataFlag = false;
							EditorLog("Parse json [quantityResource] failed");
							break;
						}
						else
						{
							processMessageFlagDataList.Add("quantityResource", quantityResourceData);
						}

						var playerCharObject = jsonObject.GetField("playerChar");
						if(GameLoginPlayerCharData.isValidJson(playerCharObject) == false)
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerChar] failed");
							break;
						}
						GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
						playerCharData.readJson(playerCharObject);
						processMessageFlagDataList.Add("playerChar", playerCharData);
						
						var playerCharSupportObject = jsonObject.GetField("playerCharSupport");
						if(GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject) == false)
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerCharSupport] failed");
							break;
						}
						GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
						playerCharSupportData.readJson(playerCharSupportObject);
						processMessageFlagDataList.Add("playerCharSupport", playerCharSupportData);
					}// updatedPendingResourceData

					// With all three flags at 0 or below, the callback still reports success, with
					// an empty dictionary.
					loadDataFlag = true;
					OnProcessMessageFlag(true, processMessageFlagDataList);
				}
			}
			if(loadDataFlag == false)
			{
				OnProcessMessageFlag(false, null);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}

	IEnumerator requestCheckMessageFlag()
	{
		// Polls a single message flag value. Only the user name follows the counter in the
		// checksum string, for example 3u1.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		
		_transactionId++;
		string checksumString = _transactionId.ToString() + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
		
		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix + _urlLink._checkMessageFlag, form);
		
		yield return _www;
		
		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			OnCheckMessageFlag(false, 0);

			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			bool loadDataFlag = false;
			if(statusObject!=null && statusObject.str == "ok")
			{
				for(var i = 0; i < 1; ++ i)
				{
					// messageFlag arrives as text and is parsed as an unsigned integer, so "5"
					// becomes 5 before it is handed to the callback.
					uint messageFlag = uint.Parse(jsonObject.GetField("messageFlag").str);

					loadDataFlag = true;
					OnCheckMessageFlag(true, messageFlag);
				}
			}
			if(loadDataFlag == false)
			{
				// Failures and network errors both pass 0, so the first argument is the only thing
				// that separates them from a real flag of 0.
				OnCheckMessageFlag(false, 0);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}

	IEnumerator requestLoadAchievement()
	{
		// Loads achievement data. ownCharSupporter and achievementQuest must both be valid;
		// otherwise the callback gets false and null.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		
		_transactionId++;
		string checksumString = _transactionId.ToString() + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());

		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
				
		_www = new WWW(_urlLink._prefix + _urlLink._loadAchievement, form);
		
		yield return _www;

		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			OnLoadAchievement(false, null);

			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			bool loadDataFlag = false;
			if(statusObject!=null && statusObject.str == "ok")
			{
				for(var i = 0; i < 1; ++ i)
				{
					var loadAchievementDataList = new Dictionary<string, GameConnectionData>();

					var ownCharSupporterObject = jsonObject.GetField("ownCharSupporter");
					if(GameAchievementOwnCharSupporterData.isValidJson(ownCharSupporterObject) == false)
					{
						loadDataFlag = false;
						
						EditorLog("Parse json [ownCharSupporter] failed");
						break;
					}
					GameAchievementOwnCharSupporterData ownCharSupporterData = GameAchievementOwnCharSupporterData.CreateNew() as GameAchievementOwnCharSupporterData;
					ownCharSupporterData.readJson(ownCharSupporterObject);
					loadAchievementDataList.Add ("ownCharSupporter", ownCharSupporterData);

					// This section is checked only after ownCharSupporter is already in the
					// dictionary, but a failure here still discards the whole dictionary.
					var achievementQuestObject = jsonObject.GetField("achievementQuest");
					if(GameAchievementQuestData.isValidJson(achievementQuestObject) == false)
					{
						loadDataFlag = false;
						
						EditorLog("Parse json [achievementQuest] failed");
						break;
					}
					GameAchievementQuestData achievementQuestData = GameAchievementQuestData.CreateNew() as GameAchievementQuestData;
					achievementQuestData.readJson(achievementQuestObject);
					loadAchievementDataList.Add ("achievementQuest", achievementQuestData);
					
					loadDataFlag = true;
					OnLoadAchievement(true, loadAchievementDataList);
				}
			}
			if(loadDataFlag == false)
			{
				OnLoadAchievement(false, null);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	/// <param name="authorCode">Author code.</param>
	/// <param name="payMethod">Pay method.</param>
	/// <param name="productIdentifier">Product identifier.</param>
	IEnumerator requestOrder360Product(string authorCode, string payMethod, string productIdentifier)
	{
		// Places an order for productIdentifier with payMethod. The reply's order360Info section
		// is parsed into a GameOrder360Data and handed to the callback together with the two
		// strings.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("authorCode", authorCode);
		form.AddField("payMethod", payMethod);
		form.AddField("productIdentifier", productIdentifier);

		_transactionId++;
		// Example: counter 20 becomes 21, and user u1, payMethod p and product x1 give 21u1px1.
		string checksumString = _transactionId.ToString() + LoginAccount.UserName + payMethod + productIdentifier;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());

		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
		
		_www = new WWW(_urlLink._prefix + _urlLink._order360Product, form);
		
		yield return _www;
		
		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			// A network error passes null for payMethod and productIdentifier as well, whereas a
			// status or parse failure below echoes them back.
			OnOrder360Product(false, null, null, null);
			
			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			bool loadDataFlag = false;
			if(statusObject!=null && statusObject.str == "ok")
			{
				for(var i = 0; i < 1; ++ i)
				{
					// order360Info
					var order360DataObject = jsonObject.GetField("order360Info");
					if(GameOrder360Data.isValidJson(order360DataObject) == false)
					{
						loadDataFlag = false;
						
						EditorLog("Parse json [order360Info] failed");
						break;
					}
					GameOrder360Data order360Data = GameOrder360Data.CreateNew() as GameOrder360Data;
					order360Data.readJson(order360DataObject);
					
					loadDataFlag = true;
					OnOrder360Product(true, payMethod, productIdentifier, order360Data);
				}// order360DataObject
			}// statusObject
			if(loadDataFlag == false)
			{
				OnOrder360Product(false, payMethod, productIdentifier, null);
			}//! loadDataFlag
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
	
	IEnumerator request360AuthorCodeToToken(string authorCode)
	{
		// Exchanges authorCode for a token string. Only status and token are read from the reply,
		// so this request uses no single-pass loop.
		WWWForm form = new WWWForm();
		form.AddField("username", LoginAccount.UserName);
		form.AddField("token", LoginAccount.Token);
		form.AddField("authorCode", authorCode);
		
		_transactionId++;
		// Example: counter 30 becomes 31, and user u1 with code ab gives 31u1ab.
		string checksumString = _transactionId.ToString() + LoginAccount.UserName + authorCode;
		string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());

		form.AddField("transactionId", _transactionId.ToString());
		form.AddField("checksum", checksum);
				
		_www = new WWW(_urlLink._prefix + _urlLink._360AuthorCodeToToken, form);
		
		yield return _www;

		if(_www.error != null)
		{
			EditorLog (_www.error);
			
			On360AuthorCodeToToken(false, null);

			OnResultState(ResultState.STATE_NETWORK_ERROR);
		}
		else
		{
			EditorLog (_www.text);
			
			var json = validDataSignatureFromServer(_www.text);
			var jsonObject = (json!=null)?new JSONObject(json):null;
			var statusObject = (jsonObject!=null)?jsonObject.GetField("status"):null;
			bool loadDataFlag = false;
			if(statusObject!=null && statusObject.str == "ok")
			{
				loadDataFlag = true;
				// The token field's text is handed to the callback unchanged.
				string token = jsonObject.GetField("token").str;
				On360AuthorCodeToToken(true, token);
			}
			if(loadDataFlag == false)
			{
				// A non-"ok" status or an unreadable reply passes false and a null token.
				On360AuthorCodeToToken(false, null);
			}
			
			OnResultState(ResultState.STATE_FINISHED);
		}
		_www = null;
	}
}
