/*
 * Runs the ally-related server calls and a Google purchase check as Unity coroutines on the shared
 * GameConnection component. Each request builds a form with the account's username and token. It
 * then bumps the shared _transactionId, signs that id plus the request parameters with an MD5
 * digest encrypted under the game public key, and posts to a URL built from _urlLink, keeping the
 * live request in _www. Replies pass through validDataSignatureFromServer and are parsed as JSON.
 * The result reaches the matching On... callback with a success flag before OnResultState reports
 * a network error or completion. Two helpers turn JSON into resource and level data objects, and
 * one public entry shows a login popup and then starts the login coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameConnection : MonoBehaviour
{
	/// <summary>
	/// Asks the server to validate a Google purchase receipt and its signature. On an ok status,
	/// the reply's product id, order guid and three integer amounts go to
	/// OnValidateOrderGoogleProduct. Otherwise the callback gets false, zeros, and the server's
	/// statusCode string when one is present.
	/// </summary>
	private IEnumerator requestValidateOrderGoogleProduct(string purchaseInfo, string signature)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);
		form.AddField ("purchaseInfo", purchaseInfo);
		form.AddField ("signature", signature);

		// Incremented before use, so the id sent in the form and the id folded into the checksum
		// are the same new value; for example, if _transactionId was 41, both carry 42.
		_transactionId++;
		// The checksum input is the id followed by the username and each request parameter in form
		// order, joined with no separator; changing this order or the set of fields changes the
		// digest.
		string checksumString = _transactionId.ToString () + LoginAccount.UserName + purchaseInfo + signature;
		// The MD5 digest of that string is encrypted with the public key from
		// GamePublicKeyGannerator, so only the holder of the matching private key can read it
		// back.
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		// _www holds the request in flight on the shared component and is cleared at the end of
		// the coroutine.
		_www = new WWW (_urlLink._prefix + _urlLink._validateOrderGoogleProduct, form);
		// Yielding the WWW suspends the coroutine until the download completes or fails.
		yield return _www;

		// A transport error skips parsing entirely: the callback receives a failure with no status
		// code, and the result state becomes STATE_NETWORK_ERROR.
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnValidateOrderGoogleProduct (
				false,
				null,
				null,
				null,
				0,
				0,
				0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			// validDataSignatureFromServer turns the raw reply into JSON text. A null result
			// leaves jsonObject and statusObject null, so the reply is handled like a non-ok
			// status.
			string json = validDataSignatureFromServer(_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject(json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField("status") : null;
			// statusCode is read up front so the failure callback can pass it along. It stays null
			// when the reply has no such field or did not parse.
			JSONObject statusCodeObject = jsonObject!=null ? jsonObject.GetField("statusCode") : null;
			bool loadDataFlag = false;
			// Only the exact string ok in status counts as success; a missing status or any other
			// value falls through to the failure callback below.
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				string productIdentifier = jsonObject.GetField ("productIdentifier").str;
				string orderGuid = jsonObject.GetField ("orderGuid").str;
				// The amounts arrive as JSON strings and go through int.Parse, which throws on a
				// non-numeric value and ends the coroutine before any callback or state change.
				int goldcoin = int.Parse (jsonObject.GetField ("goldcoin").str);
				int cash = int.Parse (jsonObject.GetField ("cash").str);
				int doubleGain = int.Parse (jsonObject.GetField ("doubleGain").str);
				OnValidateOrderGoogleProduct (
					true,
					null,
					orderGuid,
					productIdentifier,
					goldcoin,
					cash,
					doubleGain);
			}

			// loadDataFlag makes the failure callback run only when the success one did not, so
			// the caller gets exactly one result per reply.
			if(!loadDataFlag)
			{
				OnValidateOrderGoogleProduct (
					false,
					statusCodeObject != null ? statusCodeObject.str : null,
					null,
					null,
					0,
					0,
					0);
			}
			// STATE_FINISHED is reported after the callback whether or not the server said ok;
			// only transport errors use STATE_NETWORK_ERROR.
			OnResultState(ResultState.STATE_FINISHED); 
		}
		// Clearing _www drops the finished request from the shared field.
		_www = null;
	}

	/// <summary>
	/// Fetches the player's ally list. An ok reply must carry playerList, charList and itemList,
	/// each checked and parsed into its own data object, and all three are passed together in one
	/// dictionary to OnGetAllyList.
	/// </summary>
	private IEnumerator requestGetAllyList()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);

		_transactionId++;
		string checksumString = _transactionId.ToString () + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._getAllyList, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnGetAllyList (false, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			JSONObject statusCodeObject = jsonObject!=null ? jsonObject.GetField ("statusCode") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				// This single-pass loop acts as a block that break can leave early. The first list
				// that fails isValidJson stops parsing, clears loadDataFlag and skips the success
				// callback.
				for (int i = 0; i < 1; i++) {	
					// The dictionary is built fresh for each reply and handed over only when all
					// three lists parsed. On a partial failure it is dropped, and the caller gets
					// null instead.
					Dictionary<string, GameConnectionData> allyDataList = new Dictionary<string, GameConnectionData> ();
			
					JSONObject playerListObject = jsonObject.GetField ("playerList");
					if (!GameAllyPlayerListData.isValidJson (playerListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [allyPlayerList] failed");
						break;
					}
					GameAllyPlayerListData allyPlayerListData = (GameAllyPlayerListData)GameAllyPlayerListData.CreateNew ();
					allyPlayerListData.readJson (playerListObject);
					// Entries use fixed key names, and the same three keys appear in the
					// successful result of every list-style request in this file.
					allyDataList.Add ("allyPlayerListData", allyPlayerListData);

					JSONObject charListObject = jsonObject.GetField ("charList");
					if (!GameAllyBattleCharListData.isValidJson (charListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharListData] failed");
						break;
					}
					GameAllyBattleCharListData allyBattleCharListData = (GameAllyBattleCharListData)GameAllyBattleCharListData.CreateNew ();
					allyBattleCharListData.readJson (charListObject);
					allyDataList.Add ("allyBattleCharListData", allyBattleCharListData);

					JSONObject itemListObject = jsonObject.GetField ("itemList");
					if (!GameAllyBattleCharEquipListData.isValidJson (itemListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharEquipListData] failed");
						break;
					}
					GameAllyBattleCharEquipListData allyBattleCharEquipListData = (GameAllyBattleCharEquipListData)GameAllyBattleCharEquipListData.CreateNew ();
					allyBattleCharEquipListData.readJson (itemListObject);
					allyDataList.Add ("allyBattleCharEquipListData", allyBattleCharEquipListData);

					// The success callback sits inside the loop after the last check, so any break
					// above skips it.
					OnGetAllyList (true, allyDataList);
				}
			}
			if(!loadDataFlag)
			{
				// The failure callback here takes only the flag and a null dictionary.
				OnGetAllyList (false, null);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Uses the same request, validation and three-list parsing as requestGetAllyList, but against
	/// the _getRequestAllyList URL, and the result goes to OnGetRequestAllyList.
	/// </summary>
	private IEnumerator requestGetRequestAllyList()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);

		_transactionId++;
		string checksumString = _transactionId.ToString () + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._getRequestAllyList, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnGetRequestAllyList (false, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			JSONObject statusCodeObject = jsonObject!=null ? jsonObject.GetField ("statusCode") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				for (int i = 0; i < 1; i++) {	
					Dictionary<string, GameConnectionData> allyRequestDataList = new Dictionary<string, GameConnectionData> ();
			
					JSONObject playerListObject = jsonObject.GetField ("playerList");
					if (!GameAllyPlayerListData.isValidJson (playerListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [allyPlayerList] failed");
						break;
					}
					GameAllyPlayerListData allyPlayerListData = (GameAllyPlayerListData)GameAllyPlayerListData.CreateNew ();
					allyPlayerListData.readJson (playerListObject);
					allyRequestDataList.Add ("allyPlayerListData", allyPlayerListData);

					JSONObject charListObject = jsonObject.GetField ("charList");
					if (!GameAllyBattleCharListData.isValidJson (charListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharListData] failed");
						break;
					}
					GameAllyBattleCharListData allyBattleCharListData = (GameAllyBattleCharListData)GameAllyBattleCharListData.CreateNew ();
					allyBattleCharListData.readJson (charListObject);
					allyRequestDataList.Add ("allyBattleCharListData", allyBattleCharListData);

					JSONObject itemListObject = jsonObject.GetField ("itemList");
					if (!GameAllyBattleCharEquipListData.isValidJson (itemListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharEquipListData] failed");
						break;
					}
					GameAllyBattleCharEquipListData allyBattleCharEquipListData = (GameAllyBattleCharEquipListData)GameAllyBattleCharEquipListData.CreateNew ();
					allyBattleCharEquipListData.readJson (itemListObject);
					allyRequestDataList.Add ("allyBattleCharEquipListData", allyBattleCharEquipListData);

					OnGetRequestAllyList (true, allyRequestDataList);
				}
			}
			if(!loadDataFlag)
			{
				OnGetRequestAllyList (false, null);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Sends an ally request for targetPlayerId. The reply carries no data to parse, so success
	/// echoes the id passed in, while failure passes the server's statusCode when it has one.
	/// </summary>
	private IEnumerator requestAddAlly(string targetPlayerId)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);
		form.AddField ("targetPlayerId", targetPlayerId);

		_transactionId++;
		// For example, after the increment to 7, username p and target 123 give the checksum input
		// 7p123.
		string checksumString = _transactionId.ToString () + LoginAccount.UserName + targetPlayerId;
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._addAlly, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnAddAlly (false, null, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			JSONObject statusCodeObject = jsonObject!=null ? jsonObject.GetField ("statusCode") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				OnAddAlly (true, null, targetPlayerId);
			}
			if(!loadDataFlag)
			{
				OnAddAlly (false, statusCodeObject != null ? statusCodeObject.str : null, null);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Answers an incoming ally request from requestPlayerId. answer is sent as its decimal text
	/// and also appended to the checksum input. On success both values are echoed to
	/// OnAnswerAddAlly; on failure the callback gets null and 0.
	/// </summary>
	private IEnumerator requestAnswerAddAlly(string requestPlayerId, int answer)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);
		form.AddField ("requestPlayerId", requestPlayerId);
		form.AddField ("answer", answer.ToString ());

		_transactionId++;
		// With id 8, username p, requester 55 and answer 1, the checksum input is 8p551.
		string checksumString = _transactionId.ToString () + LoginAccount.UserName + requestPlayerId + answer.ToString ();
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._answerAddAlly, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnAnswerAddAlly (false, null, null, 0);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			JSONObject statusCodeObject = jsonObject!=null ? jsonObject.GetField ("statusCode") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				OnAnswerAddAlly (true, null, requestPlayerId, answer);
			}
			if(!loadDataFlag)
			{
				OnAnswerAddAlly (false, statusCodeObject != null ? statusCodeObject.str : null, null, 0);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Searches for players by id and nickname, and both values go into the form and the checksum.
	/// An ok reply is parsed into the same three lists as the ally list. Unlike requestGetAllyList,
	/// the failure callback here also carries the server's statusCode.
	/// </summary>
	private IEnumerator requestSearchAlly(string targetPlayerId, string targetNickname)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);
		form.AddField ("targetPlayerId", targetPlayerId);
		form.AddField ("targetNickname", targetNickname);

		_transactionId++;
		string checksumString = _transactionId.ToString () + LoginAccount.UserName + targetPlayerId + targetNickname;
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._searchAlly, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnSearchAlly (false, null, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			JSONObject statusCodeObject = jsonObject!=null ? jsonObject.GetField ("statusCode") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				for (int i = 0; i < 1; i++) {	
					Dictionary<string, GameConnectionData> allyRequestDataList = new Dictionary<string, GameConnectionData> ();
			
					JSONObject playerListObject = jsonObject.GetField ("playerList");
					if (!GameAllyPlayerListData.isValidJson (playerListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [allyPlayerList] failed");
						break;
					}
					GameAllyPlayerListData allyPlayerListData = (GameAllyPlayerListData)GameAllyPlayerListData.CreateNew ();
					allyPlayerListData.readJson (playerListObject);
					allyRequestDataList.Add ("allyPlayerListData", allyPlayerListData);

					JSONObject charListObject = jsonObject.GetField ("charList");
					if (!GameAllyBattleCharListData.isValidJson (charListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharListData] failed");
						break;
					}
					GameAllyBattleCharListData allyBattleCharListData = (GameAllyBattleCharListData)GameAllyBattleCharListData.CreateNew ();
					allyBattleCharListData.readJson (charListObject);
					allyRequestDataList.Add ("allyBattleCharListData", allyBattleCharListData);

					JSONObject itemListObject = jsonObject.GetField ("itemList");
					if (!GameAllyBattleCharEquipListData.isValidJson (itemListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharEquipListData] failed");
						break;
					}
					GameAllyBattleCharEquipListData allyBattleCharEquipListData = (GameAllyBattleCharEquipListData)GameAllyBattleCharEquipListData.CreateNew ();
					allyBattleCharEquipListData.readJson (itemListObject);
					allyRequestDataList.Add ("allyBattleCharEquipListData", allyBattleCharEquipListData);

					OnSearchAlly (true, null, allyRequestDataList);
				}
			}
			if(!loadDataFlag)
			{
				OnSearchAlly (false, statusCodeObject != null ? statusCodeObject.str : null, null);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Removes targetPlayerId from the allies. On an ok status the id passed in is echoed to
	/// OnRemoveAlly; otherwise the callback gets the status code string or null.
	/// </summary>
	private IEnumerator requestRemoveAlly(string targetPlayerId)
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);
		form.AddField ("targetPlayerId", targetPlayerId);

		_transactionId++;
		string checksumString = _transactionId.ToString () + LoginAccount.UserName + targetPlayerId;
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._removeAlly, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnRemoveAlly (false, null, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			JSONObject statusCodeObject = jsonObject!=null ? jsonObject.GetField ("statusCode") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				OnRemoveAlly (true, null, targetPlayerId);
			}
			if(!loadDataFlag)
			{
				OnRemoveAlly (false, statusCodeObject != null ? statusCodeObject.str : null, null);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Loads the backing list with the same three-list parsing as requestGetAllyList. No statusCode
	/// is read here, so failures reach OnLoadAllyBackingList with only false and null.
	/// </summary>
	private IEnumerator requestLoadAllyBackingList()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);

		_transactionId++;
		string checksumString = _transactionId.ToString () + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._loadAllyBackingList, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnLoadAllyBackingList (false, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				for (int i = 0; i < 1; i++) {	
					Dictionary<string, GameConnectionData> allyBackingDataList = new Dictionary<string, GameConnectionData> ();
			
					JSONObject playerListObject = jsonObject.GetField ("playerList");
					if (!GameAllyPlayerListData.isValidJson (playerListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [allyPlayerList] failed");
						break;
					}
					GameAllyPlayerListData allyPlayerListData = (GameAllyPlayerListData)GameAllyPlayerListData.CreateNew ();
					allyPlayerListData.readJson (playerListObject);
					allyBackingDataList.Add ("allyPlayerListData", allyPlayerListData);

					JSONObject charListObject = jsonObject.GetField ("charList");
					if (!GameAllyBattleCharListData.isValidJson (charListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharListData] failed");
						break;
					}
					GameAllyBattleCharListData allyBattleCharListData = (GameAllyBattleCharListData)GameAllyBattleCharListData.CreateNew ();
					allyBattleCharListData.readJson (charListObject);
					allyBackingDataList.Add ("allyBattleCharListData", allyBattleCharListData);

					JSONObject itemListObject = jsonObject.GetField ("itemList");
					if (!GameAllyBattleCharEquipListData.isValidJson (itemListObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [AllyBattleCharEquipListData] failed");
						break;
					}
					GameAllyBattleCharEquipListData allyBattleCharEquipListData = (GameAllyBattleCharEquipListData)GameAllyBattleCharEquipListData.CreateNew ();
					allyBattleCharEquipListData.readJson (itemListObject);
					allyBackingDataList.Add ("allyBattleCharEquipListData", allyBattleCharEquipListData);

					OnLoadAllyBackingList (true, allyBackingDataList);
				}
			}
			if(!loadDataFlag)
			{
				OnLoadAllyBackingList (false, null);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Loads ally info from the whole reply object rather than from a named sub-field:
	/// GameAllyInfoData validates and reads jsonObject itself.
	/// </summary>
	private IEnumerator requestLoadAllyInfo()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("username", LoginAccount.UserName);
		form.AddField ("token", LoginAccount.Token);

		_transactionId++;
		string checksumString = _transactionId.ToString () + LoginAccount.UserName;
		string checksum = Hash.rsaEncrypt (Hash.md5 (checksumString), GamePublicKeyGannerator.GetPublicKey ());
		form.AddField ("transactionId", _transactionId.ToString ());
		form.AddField ("checksum", checksum);

		_www = new WWW (_urlLink._prefix + _urlLink._loadAllyInfo, form);
		yield return _www;
	
		if (_www.error != null) 
		{ 
			EditorLog (_www.error);
			OnLoadAllyInfo (false, null);
			OnResultState(ResultState.STATE_NETWORK_ERROR); 
		} else {
			EditorLog (_www.text);

			string json = validDataSignatureFromServer (_www.text);
			JSONObject jsonObject = json!=null ? new JSONObject (json) : null;
			JSONObject statusObject = jsonObject!=null ? jsonObject.GetField ("status") : null;
			bool loadDataFlag = false;
			if (statusObject!=null && statusObject.str == "ok") {
				loadDataFlag = true;
				// The single-pass loop again lets a failed isValidJson break out with loadDataFlag
				// cleared, so the failure callback below fires instead.
				for (int i = 0; i < 1; i++) {						
					if (!GameAllyInfoData.isValidJson (jsonObject)) {
						loadDataFlag = false;
						EditorLog ("Parse json [allyInfo] failed");
						break;
					}
					GameAllyInfoData allyInfoData = (GameAllyInfoData)GameAllyInfoData.CreateNew ();
					allyInfoData.readJson (jsonObject);
					OnLoadAllyInfo (true, allyInfoData);
				}
			}
			if(!loadDataFlag)
			{
				OnLoadAllyInfo (false, null);
			}
			OnResultState(ResultState.STATE_FINISHED); 
		}
		_www = null;
	}

	/// <summary>
	/// Validates jsonObject as quantity resource data and returns whatever readJson gives back.
	/// When validation fails it logs and returns null, so callers must check for null.
	/// </summary>
	GameConnectionData loadQuantityResourceFromJsonObject(JSONObject jsonObject)
	{
		if (!GameQuantityResourceData.isValidJson (jsonObject)) 
		{
			EditorLog ("Parse json [QuantityResource] failed");
			return null;
		}
		GameQuantityResourceData quantityResourceData = (GameQuantityResourceData)GameQuantityResourceData.CreateNew ();
		return quantityResourceData.readJson (jsonObject);
	}

	/// <summary>
	/// Same pattern for level and experience data: returns null after logging if
	/// GameCharLevelExpData rejects the JSON, otherwise the result of readJson.
	/// </summary>
	GameConnectionData loadCharLevelExpFromJsonObject(JSONObject jsonObject)
	{
		if (!GameCharLevelExpData.isValidJson (jsonObject)) 
		{
			EditorLog ("Parse json [CharLevelExp] failed");
			return null;
		}
		GameCharLevelExpData charLevelExpData = (GameCharLevelExpData)GameCharLevelExpData.CreateNew ();
		return charLevelExpData.readJson (jsonObject);
	}

	/// <summary>
	/// Shows a popup whose text is entry 0 of the Popup text resource group, registered with
	/// GUIPopupStateHandler. The login coroutine is started with bypassId only after the popup is
	/// added, so the popup is queued before the request begins.
	/// </summary>
	public void GameConnet_requestGameLoginForMGame(int bypassId)
	{
		PopupInfo popupInfo = PopupInfo.Create (null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup,0), PopupType.Option, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
		GUIPopupStateHandler.Instance.addPopup (popupInfo);
		StartCoroutine (requestGameLoginForMGame (bypassId));
	}
}
