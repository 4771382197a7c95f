/*
 * Sends gift, reward and keycode requests to the game server as Unity coroutines, and turns each
 * signed JSON reply into game data objects that are handed to a callback. Every request method
 * builds a form with the account credentials, bumps the shared _transactionId, signs a checksum
 * string made from that id and the request's key fields, and posts the form through the shared
 * _www field to a URL built from _urlLink. When the reply arrives, its text goes through
 * validDataSignatureFromServer, is parsed, and must carry status "ok" before the section data
 * classes read their parts. Each method calls its own On... callback first and then OnResultState,
 * and clears _www at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameConnection : MonoBehaviour
{	
    #region Use Keycode Product

    /// <summary>
    /// Coroutine that redeems a keycode and must be started with StartCoroutine, because the yield
    /// below waits for the download. On an "ok" reply it reads five parts: keycode product,
    /// characters, supporters, items and resource quantities. It passes them to OnUseKeycodeProduct
    /// in one dictionary. All five must parse; a single failure sends the failure callback instead.
    /// </summary>
    private IEnumerator requestUseKeycodeProduct(string keycode)
    {
        WWWForm form = new WWWForm();
        // Credentials are read from the static LoginAccount when the coroutine first runs, so they
        // must already be set by then.
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("keycode", keycode);

        // The counter is bumped before it is used, so the checksum and the form carry the same new
        // value. It also rises for requests that later fail, so an id is never sent twice.
        _transactionId++;

        // Fields are joined with no separator. For example, a new id of 8, user "p1" and keycode
        // "AB12" give "8p1AB12".
        string checksumString =
            _transactionId + LoginAccount.UserName + keycode;
        // The MD5 digest of that string is RSA-encrypted with the key from
        // GamePublicKeyGannerator. Changing which fields feed the string, or their order, changes
        // the checksum that is posted.
        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        // The URL is the shared prefix plus this endpoint's path. The handle is kept in _www so
        // the rest of this coroutine can read the reply after the yield.
        _www = new WWW(_urlLink._prefix + _urlLink._useKeycodeProduct, form);
        // Yielding the WWW suspends the coroutine until the download completes or fails.
        yield return _www;

        // A transport failure skips parsing entirely. The callback gets no status code and no
        // data, and the result state becomes STATE_NETWORK_ERROR instead of STATE_FINISHED.
        if (_www.error != null)
        {
            EditorLog(_www.error);

            OnUseKeycodeProduct(false, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // The raw reply is logged before any check, so it appears even when its signature is
            // rejected.
            EditorLog(_www.text);

            // A null result is treated as a reply that failed the signature check. Every later
            // lookup then yields null, and the request ends in the failure callback.
            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            // statusCode is read up front because it is forwarded to the callback in both
            // outcomes, or null if the reply has none.
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            // Stays false unless every part below parses. It alone decides whether the failure
            // callback runs after the block.
            bool loadDataFlag = false;

            // Any status other than the string "ok", including a missing one, skips parsing and
            // goes straight to the failure callback with whatever statusCode came back.
            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
				for (int i = 0; i < 1; i++)
				{
                    // The single-pass loop exists only so that each failed check can break out to
                    // the loadDataFlag test below. Parts are read in this order, and the first
                    // invalid one stops the rest.
                    JSONObject keycodeProductObject = jsonObject.GetField("keycodeProduct");
                    if (!GameKeycodeProductData.isValidJson(keycodeProductObject))
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [keycodeProduct] failed");
                        break;
                    }

                    // CreateNew returns the base type, hence the cast. readJson then fills the new
                    // object from the sub-object that was just validated.
                    GameKeycodeProductData keycodeProductData = GameKeycodeProductData.CreateNew() as GameKeycodeProductData;
                    keycodeProductData.readJson(keycodeProductObject);

                    // Character data uses the login data class, so it is read in the same shape
                    // the login reply uses.
                    JSONObject playerCharObject = jsonObject.GetField("playerChar");
                    if (!GameLoginPlayerCharData.isValidJson(playerCharObject))
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [playerChar] failed");
                        break;
                    }

                    GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
                    playerCharData.readJson(playerCharObject);

                    JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
                    if (!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [playerCharSupport] failed");
                        break;
                    }

                    GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
                    playerCharSupportData.readJson(playerCharSupportObject);

                    JSONObject playerItemObject = jsonObject.GetField("playerItem");
                    if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [playerItem] failed");
                        break;
                    }

                    GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
                    playerItemData.readJson(playerItemObject);

					// Unlike the other parts, resource quantities are read by a helper from the
					// whole reply object, and a null return marks failure.
					GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
					if (quantityResourceData == null)
					{
						loadDataFlag = false;
						
						EditorLog("Parse json [quantityResource] failed");
						break;
					}

                    
                    // combine to Dictionary 
                    Dictionary<string, GameConnectionData> useKeycodeProductData = new Dictionary<string, GameConnectionData>();
                    // These keys are what the dictionary's reader must look up. Each literal is
                    // added once, so Add never throws for a duplicate key.
                    useKeycodeProductData.Add("keycodeProduct", keycodeProductData);
                    useKeycodeProductData.Add("playerChar", playerCharData);
                    useKeycodeProductData.Add("playerCharSupport", playerCharSupportData);
                    useKeycodeProductData.Add("playerItem", playerItemData);
                    useKeycodeProductData.Add("quantityResource", quantityResourceData);

                    // Set before the callback so that the failure branch after the loop cannot
                    // also fire for this reply.
                    loadDataFlag = true;
                    OnUseKeycodeProduct(true, statusCodeObject != null ? statusCodeObject.str : null, useKeycodeProductData);

				}
            }

            // Reached with false on a rejected signature, a non-"ok" status or any part that
            // failed to parse. Each of these reports the same way, differing only in the status
            // code.
            if (!loadDataFlag)
            {
                // load data failed
                OnUseKeycodeProduct(false, statusCodeObject != null ? statusCodeObject.str : null, null);
            }

            // Runs on every outcome except a network error, including parse and signature
            // failures, and always after the data callback.
            OnResultState(ResultState.STATE_FINISHED);
        }

        // Clears the shared handle once this coroutine no longer needs the reply.
        _www = null;
	}

    #endregion

    #region Day Login Gift

    /// <summary>
    /// Fetches the regular login gift list. The checksum covers only the id and user name because
    /// the request has no other fields. Success hands one GameDayLoginGiftListData to
    /// OnGetDayLoginGiftList.
    /// </summary>
    private IEnumerator requestGetDayLoginGiftList()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);

        _transactionId++;

        // A new id of 8 and user "p1" give "8p1".
        string checksumString =
            _transactionId + LoginAccount.UserName;
        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._getDayLoginGiftList, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);

            // This callback takes no status code, so network, signature, status and parse failures
            // all look the same to it; only OnResultState tells a network error apart.
            OnGetDayLoginGiftList(false, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);

            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            // No statusCode is read here, since neither callback of this request takes one.
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;

            bool loadDataFlag = false;

            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
                for (int i = 0; i < 1; i++)
                {
                    // The list sits under its own key, unlike the single-gift replies, which are
                    // read from the top-level object.
                    JSONObject dayLoginGiftListObject = jsonObject.GetField("dayLoginGiftList");
                    if (!GameDayLoginGiftListData.isValidJson(dayLoginGiftListObject))
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [dayLoginGiftList] failed");
                        break;
                    }

                    GameDayLoginGiftListData dayLoginGiftListData = GameDayLoginGiftListData.CreateNew() as GameDayLoginGiftListData;
                    dayLoginGiftListData.readJson(dayLoginGiftListObject);


                    // Set before the callback so the failure check after the loop is skipped.
                    loadDataFlag = true;
                    OnGetDayLoginGiftList(true, dayLoginGiftListData);

                }
            }

            if (!loadDataFlag)
            {
                // load data failed
                OnGetDayLoginGiftList(false, null);
            }

            // Marks the request finished even when the list could not be read.
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }
    /// <summary>
    /// Claims the login gift for one day. On success the dictionary always holds the gift and the
    /// resource quantities. It also holds character, supporter and item entries, but only for those
    /// kinds whose UID on the gift data is not "0".
    /// </summary>
    private IEnumerator requestGetDayLoginGift(int day)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        // The int overload of AddField sends the day as its decimal text.
        form.AddField("day", day);

        _transactionId++;

        // The day is appended last, so id 8, user "p1" and day 3 give "8p13".
        string checksumString =
            _transactionId + LoginAccount.UserName + day;
        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._getDayLoginGift, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);

            // Network failure passes null as the status code, while the failure branch after
            // parsing passes an empty string when none was returned.
            OnGetDayLoginGift(false, null,  null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);

            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            // statusCode is read up front but reaches only the failure callback; the success call
            // passes null.
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            bool loadDataFlag = false;

            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
                for (int i = 0; i < 1; i++)
                {
                    // Built inside the single-pass loop, so a break discards it together with any
                    // entries already added.
                    Dictionary<string, GameConnectionData> dayLoginGiftDataList = new Dictionary<string, GameConnectionData>();

                    // The gift is validated and read from the whole reply object, not from a
                    // nested field.
                    if (!GameDayLoginGiftData.isValidJson(jsonObject))
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [dayLoginGift] failed");
                        break;
                    }

                    GameDayLoginGiftData dayLoginGiftData = GameDayLoginGiftData.CreateNew() as GameDayLoginGiftData;
                    dayLoginGiftData.readJson(jsonObject);
                    // The gift goes under the key "dayLoginGiftData"; the paid-gift request uses a
                    // different key.
                    dayLoginGiftDataList.Add("dayLoginGiftData", dayLoginGiftData);

                    // Resource quantities are required. A null from the helper fails the request
                    // even when the gift itself parsed.
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if (quantityResourceData == null)
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [quantityResource] failed");
                        break;
                    }

                    dayLoginGiftDataList.Add("quantityResource", quantityResourceData);

					// Each optional section is parsed only when its UID on the gift data is
					// anything other than the string "0". Otherwise the key is absent from the
					// dictionary, so readers must check for it. Once a section is required, a
					// malformed one fails the whole request.
					if (dayLoginGiftData._data._newCharUID != "0")
					{
						JSONObject playerCharObject = jsonObject.GetField("playerChar");
						if (!GameLoginPlayerCharData.isValidJson(playerCharObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerChar] failed");
							break;
						}
						
						GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
						playerCharData.readJson(playerCharObject);
						
						dayLoginGiftDataList.Add("playerChar", playerCharData);
					}

					// The supporter section follows the same rule, using _newSupporterUID.
					if (dayLoginGiftData._data._newSupporterUID != "0")
					{
						JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
						if (!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerCharSupport] failed");
							break;
						}
						
						GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
						playerCharSupportData.readJson(playerCharSupportObject);
						
						dayLoginGiftDataList.Add("playerCharSupport", playerCharSupportData);
					}

					// The item section follows the same rule, using _newItemUID.
					if (dayLoginGiftData._data._newItemUID != "0")
					{
						JSONObject playerItemObject = jsonObject.GetField("playerItem");
						if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerItem] failed");
							break;
						}
						
						GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
						playerItemData.readJson(playerItemObject);
						
						dayLoginGiftDataList.Add("playerItem", playerItemData);
					}

                    loadDataFlag = true;
                    // The success callback gets null for the status code, even if the reply
                    // carried one.
                    OnGetDayLoginGift(true, null, dayLoginGiftDataList);

                }
            }

            if (!loadDataFlag)
            {
                // load data failed
                OnGetDayLoginGift(false, statusCodeObject != null ? statusCodeObject.str : string.Empty, null);
            }

            // Always follows the gift callback, on success and on failure alike.
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    #endregion


    #region Pay Day Login Gift

    /// <summary>
    /// Same flow as requestGetDayLoginGiftList but for the paid gift list endpoint. The reply is
    /// read from the same dayLoginGiftList key into the same data class, and success goes to
    /// OnGetPayDayLoginGiftList.
    /// </summary>
    private IEnumerator requestGetPayDayLoginGiftList()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);

        _transactionId++;

        // Same layout as the free list: a new id of 8 and user "p1" give "8p1".
        string checksumString =
            _transactionId + LoginAccount.UserName;
        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._getPayDayLoginGiftList, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);

            // As with the free list, the callback takes no status code, so all failures reach it
            // as false with null data.
            OnGetPayDayLoginGiftList(false, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);

            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            
            bool loadDataFlag = false;
            
            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
                for (int i = 0; i < 1; i++)
                {
                    // Reads the same key name as the free list reply, so both lists share
                    // GameDayLoginGiftListData.
                    JSONObject dayLoginGiftListObject = jsonObject.GetField("dayLoginGiftList");
                    if (!GameDayLoginGiftListData.isValidJson(dayLoginGiftListObject))
                    {
                        loadDataFlag = false;
                        
                        EditorLog("Parse json [dayLoginGiftList] failed");
                        break;
                    }
                    
                    GameDayLoginGiftListData dayLoginGiftListData = GameDayLoginGiftListData.CreateNew() as GameDayLoginGiftListData;
                    dayLoginGiftListData.readJson(dayLoginGiftListObject);
                    
                    
                    loadDataFlag = true;
                    OnGetPayDayLoginGiftList(true, dayLoginGiftListData);
                    
                }
            }
            
            if (!loadDataFlag)
            {
                // load data failed
                OnGetPayDayLoginGiftList(false, null);
            }
            
            OnResultState(ResultState.STATE_FINISHED);
        }
        
        _www = null;
    }
    /// <summary>
    /// Paid-gift counterpart of requestGetDayLoginGift, with the same checksum layout and the same
    /// conditional sections. It differs in the endpoint, the callback, the log text and the
    /// dictionary key of the gift entry.
    /// </summary>
    private IEnumerator requestGetPayDayLoginGift(int day)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("day", day);

        _transactionId++;

        // Id 8, user "p1" and day 5 give "8p15", the same form as the free day gift.
        string checksumString =
            _transactionId + LoginAccount.UserName + day;
        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._getPayDayLoginGift, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);

            OnGetPayDayLoginGift(false, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);

            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            // Read up front for the failure callback, which falls back to string.Empty when it is
            // missing.
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            bool loadDataFlag = false;

            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
                for (int i = 0; i < 1; i++)
                {
                    Dictionary<string, GameConnectionData> dayLoginGiftDataList = new Dictionary<string, GameConnectionData>();

                    if (!GameDayLoginGiftData.isValidJson(jsonObject))
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [payDayLoginGift] failed");
                        break;
                    }

                    GameDayLoginGiftData dayLoginGiftData = GameDayLoginGiftData.CreateNew() as GameDayLoginGiftData;
                    dayLoginGiftData.readJson(jsonObject);
                    // Stored under "payDayLoginGiftData", not "dayLoginGiftData", so readers of
                    // OnGetPayDayLoginGift must use this key.
                    dayLoginGiftDataList.Add("payDayLoginGiftData", dayLoginGiftData);

                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if (quantityResourceData == null)
                    {
                        loadDataFlag = false;

                        EditorLog("Parse json [quantityResource] failed");
                        break;
                    }

                    dayLoginGiftDataList.Add("quantityResource", quantityResourceData);

					// As in the free day gift, each section below is required only when its UID
					// differs from "0", and it is left out of the dictionary otherwise.
					if (dayLoginGiftData._data._newCharUID != "0")
					{
						JSONObject playerCharObject = jsonObject.GetField("playerChar");
						if (!GameLoginPlayerCharData.isValidJson(playerCharObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerChar] failed");
							break;
						}
						
						GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
						playerCharData.readJson(playerCharObject);
						
						dayLoginGiftDataList.Add("playerChar", playerCharData);
					}

					if (dayLoginGiftData._data._newSupporterUID != "0")
					{
						JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
						if (!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerCharSupport] failed");
							break;
						}

						GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
						playerCharSupportData.readJson(playerCharSupportObject);
						
						dayLoginGiftDataList.Add("playerCharSupport", playerCharSupportData);
					}

					if (dayLoginGiftData._data._newItemUID != "0")
					{
						JSONObject playerItemObject = jsonObject.GetField("playerItem");
						if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerItem] failed");
							break;
						}
						
						GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
						playerItemData.readJson(playerItemObject);
						
						dayLoginGiftDataList.Add("playerItem", playerItemData);
					}

                    loadDataFlag = true;
                    // Success passes null as the status code; the dictionary holds the gift, the
                    // quantities and any required sections.
                    OnGetPayDayLoginGift(true, null, dayLoginGiftDataList);

                }
            }

            if (!loadDataFlag)
            {
                // load data failed
                OnGetPayDayLoginGift(false, statusCodeObject != null ? statusCodeObject.str : string.Empty, null);
            }

            // Reached after either callback, unless the transport itself failed.
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;

    }
    /// <summary>
    /// Creates an order for a paid login gift. It posts the authorization code, pay method, product
    /// identifier and day. On success it passes the parsed order info to OnOrder360PayDayLoginGift,
    /// together with the pay method and product it was created for.
    /// </summary>
    private IEnumerator requestOrder360PayDayLoginGift(string authorCode, string payMethod, string productIdentifier, int day)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        // authorCode is posted but is not part of the checksum string below.
        form.AddField("authorCode", authorCode);
        form.AddField("payMethod", payMethod);
        form.AddField("productIdentifier", productIdentifier);
        form.AddField("day", day);

        _transactionId++;

        // Parts are joined in the order id, user, pay method, product, day. For example, 8, "p1",
        // "m", "prod" and 3 give "8p1mprod3".
        string checksumString =
            _transactionId + LoginAccount.UserName + payMethod + productIdentifier + day;

        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._order360PayDayLoginGift, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);

            // On network failure payMethod and productIdentifier are passed as null too, unlike
            // the failure branch after parsing, which passes them back.
            OnOrder360PayDayLoginGift(false, null, null, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);

            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            // Forwarded on failure, or as string.Empty when absent; the success call passes null
            // instead.
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            bool loadDataFlag = false;

            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
                for (int i = 0; i < 1; i++)
                {
                    // The order details sit under "order360Info" and are validated before anything
                    // is created.
                    JSONObject order360DataObject = jsonObject.GetField("order360Info");
                    if (!GameOrder360Data.isValidJson(order360DataObject))
                    {
                        loadDataFlag = false;
                        
                        EditorLog("Parse json [order360Info] failed");
                        break;
                    }
                    
                    GameOrder360Data order360Data = GameOrder360Data.CreateNew() as GameOrder360Data;
                    order360Data.readJson(order360DataObject);
                    
                    loadDataFlag = true;
                    // Echoes the request's payMethod and productIdentifier, so the callback knows
                    // which purchase the order belongs to without any state of its own.
                    OnOrder360PayDayLoginGift(true, null, payMethod, productIdentifier, order360Data);
                    
                }
            }

            if (!loadDataFlag)
            {
                // load data failed
                OnOrder360PayDayLoginGift(false, statusCodeObject != null ? statusCodeObject.str : string.Empty, payMethod, productIdentifier, null);
            }

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }
    /// <summary>
    /// Validates a paid order by its GUID. On success it reads the same gift, resource and
    /// conditional sections as the day gift requests, keyed "dayLoginGiftData". It echoes orderGuid
    /// to OnValidateOrder360PayDayLoginGift on success and on parse failure.
    /// </summary>
    private IEnumerator requestValidateOrder360PayDayLoginGift(string orderGuid)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("orderGuid", orderGuid);

        _transactionId++;

        // Id 8, user "p1" and a GUID string g give "8p1" followed by g.
        string checksumString =
            _transactionId + LoginAccount.UserName + orderGuid;

        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._validateOrder360PayDayLoginGift, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);

            // A network failure passes null here instead of the orderGuid.
            OnValidateOrder360PayDayLoginGift(false, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);

            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            // No statusCode is read, because neither callback of this request takes one.
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;

            bool loadDataFlag = false;

            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
                for (int i = 0; i < 1; i++)
                {
                    Dictionary<string, GameConnectionData> dayLoginGiftDataList = new Dictionary<string, GameConnectionData>();

                    if (!GameDayLoginGiftData.isValidJson(jsonObject))
                    {
                        loadDataFlag = false;
                        
                        EditorLog("Parse json [dayLoginGift] failed");
                        break;
                    }
                    
                    GameDayLoginGiftData dayLoginGiftData = GameDayLoginGiftData.CreateNew() as GameDayLoginGiftData;
                    dayLoginGiftData.readJson(jsonObject);
                    // The key is "dayLoginGiftData", the same as the free gift, not the
                    // "payDayLoginGiftData" used by requestGetPayDayLoginGift.
                    dayLoginGiftDataList.Add("dayLoginGiftData", dayLoginGiftData);                    
                    
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if (quantityResourceData == null)
                    {
                        loadDataFlag = false;
                        
                        EditorLog("Parse json [quantityResource] failed");
                        break;
                    }
                    
                    dayLoginGiftDataList.Add("quantityResource", quantityResourceData);

					// Same conditional sections as the day gift requests: each one is read only
					// when its UID is not "0".
					if (dayLoginGiftData._data._newCharUID != "0")
					{
						JSONObject playerCharObject = jsonObject.GetField("playerChar");
						if (!GameLoginPlayerCharData.isValidJson(playerCharObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerChar] failed");
							break;
						}
						
						GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
						playerCharData.readJson(playerCharObject);
						
						dayLoginGiftDataList.Add("playerChar", playerCharData);
					}

					if (dayLoginGiftData._data._newSupporterUID != "0")
					{
						JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
						if (!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerCharSupport] failed");
							break;
						}
						
						GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
						playerCharSupportData.readJson(playerCharSupportObject);
						
						dayLoginGiftDataList.Add("playerCharSupport", playerCharSupportData);
					}

					if (dayLoginGiftData._data._newItemUID != "0")
					{
						JSONObject playerItemObject = jsonObject.GetField("playerItem");
						if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
						{
							loadDataFlag = false;
							
							EditorLog("Parse json [playerItem] failed");
							break;
						}
						
						GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
						playerItemData.readJson(playerItemObject);
						
						dayLoginGiftDataList.Add("playerItem", playerItemData);
					}


                    loadDataFlag = true;
                    // The dictionary goes with the orderGuid, so a caller waiting on several
                    // orders can match the result.
                    OnValidateOrder360PayDayLoginGift(true, orderGuid, dayLoginGiftDataList);

                }
            }

            if (!loadDataFlag)
            {
                // load data failed
                OnValidateOrder360PayDayLoginGift(false, orderGuid, null);
            }

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;

    }

    #endregion

    #region Achievement Quest

    /// <summary>
    /// Claims the reward for one achievement. The achievementId is passed back to every
    /// OnGetAchievementQuestReward call, including network failure, so the caller can tell which
    /// claim finished.
    /// </summary>
    private IEnumerator requestGetAchievementQuestReward(int achievementId)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        // Sent as text. The checksum appends the same int, so id 8, user "p1" and achievement 42
        // give "8p142".
        form.AddField("achievementId", achievementId.ToString());
        
        _transactionId++;
        
        string checksumString =
            _transactionId + LoginAccount.UserName + achievementId;
        string checksum = Hash.rsaEncrypt(
            Hash.md5(checksumString),
            GamePublicKeyGannerator.GetPublicKey());

        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._getAchievementQuestReward, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);

            OnGetAchievementQuestReward(false, null, achievementId, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);

            string json = validDataSignatureFromServer(_www.text);

            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            // Forwarded on failure, or null when absent, whereas the day gift requests fall back
            // to an empty string.
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            bool loadDataFlag = false;

            if (statusObject != null && statusObject.str == "ok")
            {
                // parse data
                for (int i = 0; i < 1; i++)
                {
                    Dictionary<string, GameConnectionData> achievementQuestRewardDataList = new Dictionary<string, GameConnectionData>();
                    
                    // Reward data is read from the top-level reply. Its UID fields decide which
                    // optional sections follow, in the same way as the day gift requests.
                    if (!GameAchievementQuestRewardData.isValidJson(jsonObject))
                    {
                        loadDataFlag = false;
                        
                        EditorLog("Parse json [achievementQuestReward] failed");
                        break;
                    }
                    
                    GameAchievementQuestRewardData achievementQuestRewardData = GameAchievementQuestRewardData.CreateNew() as GameAchievementQuestRewardData;
                    achievementQuestRewardData.readJson(jsonObject);
                    // Stored under "achievementQuestRewardData", and each following section is
                    // added under the same keys the gift requests use.
                    achievementQuestRewardDataList.Add("achievementQuestRewardData", achievementQuestRewardData);
                    
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if (quantityResourceData == null)
                    {
                        loadDataFlag = false;
                        
                        EditorLog("Parse json [quantityResource] failed");
                        break;
                    }
                    
                    achievementQuestRewardDataList.Add("quantityResource", quantityResourceData);
                    
                    // A character section is required only when _newCharUID is not "0"; the
                    // supporter and item checks below follow the same rule.
                    if (achievementQuestRewardData._data._newCharUID != "0")
                    {
                        JSONObject playerCharObject = jsonObject.GetField("playerChar");
                        if (!GameLoginPlayerCharData.isValidJson(playerCharObject))
                        {
                            loadDataFlag = false;
                            
                            EditorLog("Parse json [playerChar] failed");
                            break;
                        }
                        
                        GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
                        playerCharData.readJson(playerCharObject);
                        
                        achievementQuestRewardDataList.Add("playerChar", playerCharData);
                    }
                    
                    if (achievementQuestRewardData._data._newSupporterUID != "0")
                    {
                        JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
                        if (!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
                        {
                            loadDataFlag = false;
                            
                            EditorLog("Parse json [playerCharSupport] failed");
                            break;
                        }
                        
                        GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
                        playerCharSupportData.readJson(playerCharSupportObject);
                        
                        achievementQuestRewardDataList.Add("playerCharSupport", playerCharSupportData);
                    }
                    
                    if (achievementQuestRewardData._data._newItemUID != "0")
                    {
                        JSONObject playerItemObject = jsonObject.GetField("playerItem");
                        if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
                        {
                            loadDataFlag = false;
                            
                            EditorLog("Parse json [playerItem] failed");
                            break;
                        }
                        
                        GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
                        playerItemData.readJson(playerItemObject);
                        
                        achievementQuestRewardDataList.Add("playerItem", playerItemData);
                    }
                    
                    loadDataFlag = true;
                    // Success passes null as the status code, plus the achievementId and the
                    // assembled dictionary.
                    OnGetAchievementQuestReward(true, null, achievementId, achievementQuestRewardDataList);
                    
                }
            }

            // Runs for a rejected signature, a non-"ok" status, or any required section that
            // failed to parse.
            if (!loadDataFlag)
            {
                // load data failed
                OnGetAchievementQuestReward(false, statusCodeObject != null ? statusCodeObject.str : null, achievementId, null);
            }

            // Always follows the reward callback, so listeners on the result state see the data
            // outcome first.
            OnResultState(ResultState.STATE_FINISHED);
        }

        // Clears the shared handle, as every request in this file does when it ends.
        _www = null;
    }


    #endregion
}
