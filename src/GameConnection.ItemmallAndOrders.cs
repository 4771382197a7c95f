/*
 * Sends one authenticated form POST per game-server action (item embedding, item-mall loads and
 * purchases, purchase and order validation, game-status check, tutorial flag, battle item use,
 * versus lookups) and reports each outcome through a matching On... callback followed by
 * OnResultState. Every coroutine follows the same path: build a WWWForm with username and token,
 * increment the shared _transactionId, sign the field values into a checksum, post to
 * _urlLink._prefix plus an endpoint, and yield until the download ends. A transport error gives a
 * failure callback and STATE_NETWORK_ERROR. Otherwise the text goes through
 * validDataSignatureFromServer and a "status" check, then a failure or success callback and
 * STATE_FINISHED. All of them share the _www field and the _transactionId counter.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public partial class GameConnection : MonoBehaviour
{
    /// <summary>
    /// 强发箱潜 访问URL
    /// 返回GameLoginQuantityResourceData和GameLoginPlayerItemData
    /// </summary>
    /// <param name="mode">模式</param>
    /// <param name="slotIndex">位置编号</param>
    /// <param name="reqMoney">请求金币</param>
    /// <param name="reqGoldcoin">请求宝石</param>
    /// <param name="itemUID">箱子编号</param>
    /// <param name="embedItemUID">嵌入物编号</param>
    /// <returns>IEnumerator</returns>
    private IEnumerator requestQiangFaXiangQian(int mode, int slotIndex, int reqMoney, int reqGoldcoin, string itemUID, string embedItemUID)
    {
        // Each request here starts with the same username and token fields from LoginAccount,
        // followed by the action's own parameters as strings.
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("mode", mode.ToString());
        form.AddField("slotIndex", slotIndex.ToString());
        form.AddField("reqMoney", reqMoney.ToString());
        form.AddField("reqGoldcoin", reqGoldcoin.ToString());
        form.AddField("itemUID", itemUID);
        form.AddField("embedItemUID", embedItemUID);
        
        // The counter is bumped before the checksum is built, so the value inside the checksum and
        // the transactionId field are the same number; every request in this class draws from this
        // one shared counter.
        _transactionId++;
        // The values are joined with no separators in this fixed order, so changing the order or
        // the set of values changes the checksum. Example: id 5, user "u", mode 1, slotIndex 2,
        // reqMoney 100, reqGoldcoin 0, itemUID "A", embedItemUID "B" gives "5u121000AB".
        string checksumString = _transactionId + LoginAccount.UserName + mode.ToString() + slotIndex.ToString() + 
            reqMoney.ToString() + reqGoldcoin.ToString() + itemUID + embedItemUID;
        // The MD5 digest of the joined string is RSA-encrypted with the key from
        // GamePublicKeyGannerator.GetPublicKey(), and the result is sent as the checksum field.
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        // _www holds the in-flight request so it can be read after the yield; the coroutine
        // resumes here only once the download has finished or failed.
        _www = new WWW(_urlLink._prefix + _urlLink._qiangFaXiangQian, form);
        yield return _www;

        // A transport-level error skips all parsing: the action's failure callback runs first,
        // then the network-error state.
        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnQiangFaXiangQian(false, null, null, 0, 0);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);
            // When validDataSignatureFromServer returns null, jsonObject and statusObject both end
            // up null, so the response takes the failure path below but still ends with
            // STATE_FINISHED, not a network error.
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;

            bool loadDataFlag = false;
            if (statusObject != null && statusObject.str == "ok")
            {
                // Both values arrive as JSON strings and are parsed to int before any part of the
                // payload is checked.
                int xiangQianResult = int.Parse(jsonObject.GetField("xiangQianResult").str);
                int newItemUID = int.Parse(jsonObject.GetField("newItemUID").str);
                
                loadDataFlag = true;
                // This loop body runs exactly once; it serves as a block that any failed check can
                // leave with break, landing on the shared failure handling with loadDataFlag reset
                // to false.
                for (int i = 0; i < 1; i++)
                {
                    // The quantity-resource part is required; if it cannot be loaded, no item data
                    // is read at all.
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if (quantityResourceData == null)
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [quantityResource] failed");
                        break;
                    }

                    GameLoginPlayerItemData playerItemData = null;
                    // A playerItem object is read only when the server reports a positive
                    // newItemUID; with newItemUID 0 the success callback gets a null item.
                    if (newItemUID > 0)
                    {
                        JSONObject playerItemObject = jsonObject.GetField("playerItem");
                        if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [playerItem] failed");
                            break;
                        }
                        playerItemData = (GameLoginPlayerItemData)GameLoginPlayerItemData.CreateNew();
                        playerItemData.readJson(playerItemObject);
                    }
                    
                    // The success callback gets the caller's mode together with the server's
                    // xiangQianResult.
                    OnQiangFaXiangQian(true, quantityResourceData, playerItemData, mode, xiangQianResult);
                }
            }

            // Each parsed response produces exactly one callback: the success call above, or this
            // failure call when the status was not "ok" or a check broke out of the loop.
            if (!loadDataFlag)
            {
                OnQiangFaXiangQian(false, null, null, 0, 0);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        // Cleared on both branches once the response has been handled.
        _www = null;
    }

    /// <summary>
    /// 访问服务器，加载扭蛋机箱
    /// </summary>
    /// <param name="allyEggFlag">原石扭蛋机标识，0普通机，1原石机</param>
    private IEnumerator requestLoadItemmall(int allyEggFlag)
    {
        // allyEggFlag picks the machine (0 normal, 1 the other kind per the doc comment); it is
        // both sent as a field and included in the checksum.
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("allyEggFlag", allyEggFlag.ToString());

        _transactionId++;
        // Example: id 12, user "u", allyEggFlag 1 gives "12u1".
        string checksumString = _transactionId.ToString() + LoginAccount.UserName + allyEggFlag.ToString();
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._loadItemmall, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnLoadItemmall(false, null);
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
                loadDataFlag = true;
                
                for (int i = 0; i < 1; i++)
                {
                    // The mall data sits under "itemmallData" and is checked with isValidJson
                    // before an instance is created; CreateNew's result is cast to the concrete
                    // type so readJson can fill it.
                    JSONObject itemmallObject = jsonObject.GetField("itemmallData");
                    if (!GameItemmallData.isValidJson(itemmallObject))
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [itemmall] failed");
                        break;
                    }

                    GameItemmallData itemmallData = (GameItemmallData)GameItemmallData.CreateNew();
                    itemmallData.readJson(itemmallObject);
                    OnLoadItemmall(true, itemmallData);
                }
            }

            // Reached when the status is missing or not "ok", or when the itemmallData check
            // failed; the callback then gets null data.
            if (!loadDataFlag)
            {
                OnLoadItemmall(false, null);
            }
            // STATE_FINISHED follows the data callback on both the success and failure paths.
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，加载扭蛋机解锁箱子
    /// </summary>
    /// <param name="allyEggFlag">原石扭蛋机标识，0普通机，1原石机</param>
    private IEnumerator requestLoadItemmallEggPool(int allyEggFlag)
    {
        // Same flow as requestLoadItemmall, differing only in endpoint, response field name and
        // the data type built from it.
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("allyEggFlag", allyEggFlag.ToString());

        _transactionId++;
        // Example: id 13, user "u", allyEggFlag 0 gives "13u0".
        string checksumString = _transactionId.ToString() + LoginAccount.UserName + allyEggFlag.ToString();
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._loadItemmallEggPool, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnLoadItemmallEggPool(false, null);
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
                loadDataFlag = true;

                for (int i = 0; i < 1; i++)
                {
                    // The egg-pool payload is read from "itemmallEggPoolData"; a missing or
                    // invalid object ends in the failure callback below.
                    JSONObject itemmallEggPoolObject = jsonObject.GetField("itemmallEggPoolData");
                    if (!GameItemmallEggPoolData.isValidJson(itemmallEggPoolObject))
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [itemmallEggPoolData] failed");
                        break;
                    }

                    GameItemmallEggPoolData itemmallEggPoolData = (GameItemmallEggPoolData)GameItemmallEggPoolData.CreateNew();
                    itemmallEggPoolData.readJson(itemmallEggPoolObject);
                    OnLoadItemmallEggPool(true, itemmallEggPoolData);
                }
            }

            if (!loadDataFlag)
            {
                // Failure callback with null data for a non-"ok" status or a failed payload check.
                OnLoadItemmallEggPool(false, null);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }
    
    /// <summary>
    /// 访问服务器，加载扭蛋机必出箱子
    /// </summary>
    private IEnumerator requestLoadItemmallBoxGroup()
    {
        // This request carries no action parameters beyond username and token.
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);

        _transactionId++;
        // Only the counter and username are signed here. Example: id 14, user "u" gives "14u".
        string checksumString = _transactionId.ToString() + LoginAccount.UserName;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._loadItemmallBoxGroup, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnLoadItemmallBoxGroup(false, null);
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
                loadDataFlag = true;

                for (int i = 0; i < 1; i++)
                {
                    // The box-group payload is under "itemmallBoxGroupData" and goes through the
                    // same validate, CreateNew, readJson sequence as the other loaders.
                    JSONObject itemmallBoxGroupObject = jsonObject.GetField("itemmallBoxGroupData");
                    if (!GameItemmallBoxGroupData.isValidJson(itemmallBoxGroupObject))
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [itemmallBoxGroupData] failed");
                        break;
                    }

                    GameItemmallBoxGroupData itemmallBoxGroupData = (GameItemmallBoxGroupData)GameItemmallBoxGroupData.CreateNew();
                    itemmallBoxGroupData.readJson(itemmallBoxGroupObject);
                    OnLoadItemmallBoxGroup(true, itemmallBoxGroupData);
                }
            }

            if (!loadDataFlag)
            {
                // Failure callback with null data for a non-"ok" status or a failed payload check.
                OnLoadItemmallBoxGroup(false, null);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，购买扭蛋机箱子
    /// </summary>
    /// <param name="itemmallId">箱子物种标识</param>
    private IEnumerator requestBuyItemmall(string itemmallId, int promotePrice)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("itemmallId", itemmallId);
        // promotePrice is sent as its decimal text and also appended to the checksum string.
        form.AddField("promotePrice", promotePrice.ToString());

        _transactionId++;
        // The int promotePrice is appended as text. Example: id 20, user "u", itemmallId "M1",
        // promotePrice 150 gives "20uM1150".
        string checksumString = _transactionId + LoginAccount.UserName + itemmallId + promotePrice;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._buyItemmall, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnBuyItemmall(false, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            // statusCode is read up front so that a server-side failure can pass the server's code
            // to the failure callback.
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            bool loadDataFlag = false;
            if (statusObject != null && statusObject.str == "ok")
            {
                loadDataFlag = true;
                // Results are gathered under fixed keys: "buyItemmallData" and "quantityResource"
                // always, and "playerChar", "playerCharSupport" and "playerItem" only when the
                // purchase created them. If a check breaks out, this partly filled dictionary is
                // dropped and never passed on.
                Dictionary<string, GameConnectionData> buyItemmallDataList = new Dictionary<string, GameConnectionData>();

                for (int i = 0; i < 1; i++)
                {
                    // The purchase data is validated and read from the top-level response object
                    // itself, not from a sub-field.
                    if (!GameBuyItemmallData.isValidJson(jsonObject))
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [buyItemmall] failed");
                        break;
                    }
                    
                    GameBuyItemmallData buyItemmallData = (GameBuyItemmallData)GameBuyItemmallData.CreateNew();
                    buyItemmallData.readJson(jsonObject);
                    buyItemmallDataList.Add("buyItemmallData", buyItemmallData);

                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if (quantityResourceData == null)
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [quantityResource] failed");
                        break;
                    }
                    buyItemmallDataList.Add("quantityResource", quantityResourceData);

                    // The new-UID fields are compared as strings; only a value other than "0"
                    // makes the matching playerChar object required and read.
                    if (buyItemmallData._data._newCharUID != "0")
                    {
                        JSONObject playerCharObject = jsonObject.GetField("playerChar");
                        if (!GameLoginPlayerCharData.isValidJson(playerCharObject))
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [playerChar] failed");
                            break;
                        }
                        GameLoginPlayerCharData playerCharData = (GameLoginPlayerCharData)GameLoginPlayerCharData.CreateNew();
                        playerCharData.readJson(playerCharObject);
                        buyItemmallDataList.Add("playerChar", playerCharData);
                    }

                    // A supporter object is expected only when _newSupporterUID is not "0", and an
                    // invalid one fails the whole purchase result.
                    if (buyItemmallData._data._newSupporterUID != "0")
                    {
                        JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
                        if (!GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject))
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [playerCharSupport] failed");
                            break;
                        }
                        GameLoginPlayerCharSupportData playerCharSupportData = (GameLoginPlayerCharSupportData)GameLoginPlayerCharSupportData.CreateNew();
                        playerCharSupportData.readJson(playerCharSupportObject);
                        buyItemmallDataList.Add("playerCharSupport", playerCharSupportData);
                    }

                    // A new item is handled the same way: read "playerItem" only when _newItemUID
                    // is not "0".
                    if (buyItemmallData._data._newItemUID != "0")
                    {
                        JSONObject playerItemObject = jsonObject.GetField("playerItem");
                        if (!GameLoginPlayerItemData.isValidJson(playerItemObject))
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [playerItem] failed");
                            break;
                        }
                        GameLoginPlayerItemData playerItemData = (GameLoginPlayerItemData)GameLoginPlayerItemData.CreateNew();
                        playerItemData.readJson(playerItemObject);
                        buyItemmallDataList.Add("playerItem", playerItemData);
                    }
                    
                    // On success no status code is passed, only the collected dictionary.
                    OnBuyItemmall(true, null, buyItemmallDataList);
                }
            }

            if (!loadDataFlag)
            {
                // The server's statusCode is passed when present, null otherwise; this also covers
                // an "ok" status whose payload failed a check.
                OnBuyItemmall(false, statusCodeObject != null ? statusCodeObject.str : null, null);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，验证扭蛋机箱子
    /// </summary>
    /// <param name="productIdentifier">箱子物种标识</param>
    /// <param name="receipt">应用购买单（ios客户端专用）</param>
    /// <param name="sandbox">0正常充值，1调试充值（ios客户端专用）</param>
    private IEnumerator requestValidateItemmall(string productIdentifier, string receipt, int sandbox)
    {
        // receipt and sandbox are marked in the doc comment as used by the iOS client; both are
        // sent and signed along with productIdentifier.
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("productIdentifier", productIdentifier);
        form.AddField("receipt", receipt);
        form.AddField("sandbox", sandbox.ToString());

        _transactionId++;
        // Example: id 21, user "u", product "P", receipt "R", sandbox 0 gives "21uPR0".
        string checksumString = _transactionId + LoginAccount.UserName + productIdentifier + receipt + sandbox;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._validateItemmall, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            // On a transport error productIdentifier is passed as null, while the server-failure
            // call below passes the caller's productIdentifier.
            OnValidateItemmall(false, null, 0, 0, 0);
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
                loadDataFlag = true;

                // goldcoin, cash and doubleGain come back as strings and are parsed to int before
                // the success callback.
                int goldcoin = int.Parse(jsonObject.GetField("goldcoin").str);
                int cash = int.Parse(jsonObject.GetField("cash").str);
                int doubleGain = int.Parse(jsonObject.GetField("doubleGain").str);

                OnValidateItemmall(true, productIdentifier, goldcoin, cash, doubleGain);
            }

            if (!loadDataFlag)
            {
                // Failure callback keeps productIdentifier but reports zero for all three amounts.
                OnValidateItemmall(false, productIdentifier, 0, 0, 0);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，检测游戏状态
    /// </summary>
    private IEnumerator requestCheckGameStatus()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        // _gameIdentifier and _gameVersionCode come from instance fields, not from parameters.
        form.AddField("gameIdentifier", _gameIdentifier);
        form.AddField("gameVersionCode", _gameVersionCode.ToString());

        _transactionId++;
        // Example: id 22, user "u", identifier "G", version code 3 gives "22uG3".
        string checksumString = _transactionId + LoginAccount.UserName + _gameIdentifier + _gameVersionCode;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._checkGameStatus, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnCheckGameStatus(false, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            // statusCode is read so the failure callback can report the server's reason.
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            bool loadDataFlag = false;
            if (statusObject != null && statusObject.str == "ok")
            {
                loadDataFlag = true;
                OnCheckGameStatus(true, null);
            }

            if (!loadDataFlag)
            {
                // A server-side failure passes string.Empty when there is no statusCode, whereas
                // the network-error path passes null; a handler can use this to tell the two
                // apart.
                OnCheckGameStatus(false, statusCodeObject != null ? statusCodeObject.str : string.Empty);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 设置玩家TUTOR状态
    /// </summary>
    private IEnumerator requestSetTutorFlag(Inventory.TutorLesson tutorLesson)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        // The lesson enum is sent as its int value.
        form.AddField("tutorLesson", (int)tutorLesson);

        _transactionId++;
        // The enum is cast to int, so its number, not its name, is signed. Example: id 23, user
        // "u", lesson value 2 gives "23u2".
        string checksumString = _transactionId + LoginAccount.UserName + (int)tutorLesson;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._setTutorFlag, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnSetTutorFlag(false, tutorLesson);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;

            bool loadDataFlag = false;
            // Success here depends only on an "ok" status; no payload is read.
            if (statusObject != null && statusObject.str == "ok")
            {
                loadDataFlag = true;
            }

            // Unlike the other requests, one call carries the outcome, and tutorLesson is echoed
            // on both branches.
            OnSetTutorFlag(loadDataFlag, tutorLesson);
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，使用道具
    /// </summary>
    private IEnumerator requestUseBattleItem(int itemId)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("itemId", itemId.ToString());

        _transactionId++;
        // Example: id 24, user "u", itemId 7 gives "24u7".
        string checksumString = _transactionId + LoginAccount.UserName + itemId;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._useBattleItem, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            // The caller's itemId is echoed on every path, with a null useItemUID when the use did
            // not succeed.
            OnUseBattleItem(false, null, itemId);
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
                loadDataFlag = true;
                // The UID of the used item is taken as the server's string and passed on without
                // conversion.
                string useItemUID = jsonObject.GetField("useItemUID").str;
                OnUseBattleItem(true, useItemUID, itemId);
            }

            if (!loadDataFlag)
            {
                OnUseBattleItem(false, null, itemId);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，订单
    /// </summary>
    private IEnumerator requestOrderProduct(string payMethod, string productIdentifier)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("payMethod", payMethod);
        form.AddField("productIdentifier", productIdentifier);

        _transactionId++;
        // Example: id 25, user "u", payMethod "M", product "P" gives "25uMP".
        string checksumString = _transactionId + LoginAccount.UserName + payMethod + productIdentifier;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._orderProduct, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            // On a transport error even payMethod and productIdentifier are passed as null; the
            // server-failure call below echoes both.
            OnOrderProduct(false, null, null, null, null, 0, 0);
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
                loadDataFlag = true;
                // productName is passed through Util.DecodeEncodedNonAsciiCharacters before it
                // reaches the callback; orderGuid is used as received.
                string productName = Util.DecodeEncodedNonAsciiCharacters(jsonObject.GetField("productName").str);
                string orderGuid = jsonObject.GetField("orderGuid").str;

                // InvariantCulture makes "4.99" parse as 4.99 regardless of the device's locale,
                // including locales whose decimal separator is a comma.
                float priceUSD = float.Parse(jsonObject.GetField("priceUSD").str, System.Globalization.CultureInfo.InvariantCulture);
                float priceRMB = float.Parse(jsonObject.GetField("priceRMB").str, System.Globalization.CultureInfo.InvariantCulture);
                
                OnOrderProduct(true, payMethod, productIdentifier, productName, orderGuid, priceUSD, priceRMB);
            }

            if (!loadDataFlag)
            {
                // Server-side failure keeps the caller's payMethod and productIdentifier but
                // reports no name, no order id and zero prices.
                OnOrderProduct(false, payMethod, productIdentifier, null, null, 0, 0);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，订单验证
    /// </summary>
    /// <param name="orderGuid">方案物种标识</param>
    private IEnumerator requestValidateOrderProduct(string orderGuid)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("orderGuid", orderGuid);

        _transactionId++;
        // Example: id 26, user "u", orderGuid "O" gives "26uO".
        string checksumString = _transactionId + LoginAccount.UserName + orderGuid;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._validateOrderProduct, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            // orderGuid is echoed on both failure paths so the handler knows which order failed.
            OnValidateOrderProduct(false, orderGuid, null, 0, 0, 0);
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
                loadDataFlag = true;
                
                // Here productIdentifier comes from the server response, not from a parameter; the
                // amounts are parsed to int as in requestValidateItemmall.
                string productIdentifier = jsonObject.GetField("productIdentifier").str;
                int goldcoin = int.Parse(jsonObject.GetField("goldcoin").str);
                int cash = int.Parse(jsonObject.GetField("cash").str);
                int doubleGain = int.Parse(jsonObject.GetField("doubleGain").str);

                OnValidateOrderProduct(true, orderGuid, productIdentifier, goldcoin, cash, doubleGain);
            }

            if (!loadDataFlag)
            {
                OnValidateOrderProduct(false, orderGuid, null, 0, 0, 0);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// 访问服务器，访问VS角色信息
    /// </summary>
    private IEnumerator requestLoadVersusTarget(int mode, int startIndex, int limitCount)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("mode", mode.ToString());
        form.AddField("startIndex", startIndex.ToString());
        form.AddField("limitCount", limitCount.ToString());

        _transactionId++;
        // mode, startIndex and limitCount are appended as numbers. Example: id 30, user "u", mode
        // 1, startIndex 0, limitCount 20 gives "30u1020".
        string checksumString = _transactionId + LoginAccount.UserName + mode + startIndex + limitCount;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._loadVersusTarget, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            // mode, startIndex and limitCount are echoed on every path so the handler can tell
            // which page the result belongs to.
            OnLoadVersusTarget(false, mode, startIndex, limitCount, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            EditorLog(_www.text);
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;

            // In this method loadDataFlag starts false and becomes true only after the payload is
            // read, so the break below needs no reset.
            bool loadDataFlag = false;
            if (statusObject != null && statusObject.str == "ok")
            {
                for (int i = 0; i < 1; i++)
                {
                    // The target list is read from "versusTargetInfo"; an invalid object leaves
                    // loadDataFlag false and leads to the failure callback.
                    JSONObject versusTargetInfoObject = jsonObject.GetField("versusTargetInfo");
                    if (!GameVersusTargetData.isValidJson(versusTargetInfoObject))
                    {
                        EditorLog("Parse json [versusTargetInfo] failed");
                        break;
                    }

                    GameVersusTargetData versusTargetdata = (GameVersusTargetData)GameVersusTargetData.CreateNew();
                    versusTargetdata.readJson(versusTargetInfoObject);
                    loadDataFlag = true;
                    OnLoadVersusTarget(true, mode, startIndex, limitCount, versusTargetdata);
                }
            }

            if (!loadDataFlag)
            {
                // Failure callback with the echoed paging values and null data.
                OnLoadVersusTarget(false, mode, startIndex, limitCount, null);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }
    
    /// <summary>
    /// 访问服务器，访问玩家VS角色状态信息
    /// </summary>
    private IEnumerator requestLoadVersusCharStatus()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);

        _transactionId++;
        // Only the counter and username are signed. Example: id 31, user "u" gives "31u".
        string checksumString = _transactionId + LoginAccount.UserName;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._loadVersusCharStatus, form);
        yield return _www;

        if (_www.error != null)
        {
            EditorLog(_www.error);
            OnLoadVersusCharStatus(false, null);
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
                // As in requestLoadVersusTarget, the flag becomes true only once
                // "versusCharStatusInfo" is valid and has been read.
                for (int i = 0; i < 1; i++)
                {
                    JSONObject versusCharStatusInfoObject = jsonObject.GetField("versusCharStatusInfo");
                    if (!GameVersusCharStatusData.isValidJson(versusCharStatusInfoObject))
                    {
                        EditorLog("Parse json [versusCharStatusInfo] failed");
                        break;
                    }

                    GameVersusCharStatusData versusCharStatusData = (GameVersusCharStatusData)GameVersusCharStatusData.CreateNew();
                    versusCharStatusData.readJson(versusCharStatusInfoObject);
                    loadDataFlag = true;
                    OnLoadVersusCharStatus(true, versusCharStatusData);
                }
            }

            if (!loadDataFlag)
            {
                // Failure callback with null data for a non-"ok" status or a failed payload check.
                OnLoadVersusCharStatus(false, null);
            }
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }
}
