/*
 * Relays server results to subscribed event delegates and runs the coroutines that send signed
 * POST requests for login, rankings, dropping units or items, and equipping. Each request
 * coroutine fills a WWWForm with the account's username and token plus its own fields, increments
 * the shared _transactionId, and adds a checksum: the MD5 of the transaction id, username and
 * request fields concatenated, encrypted with the game public key. It stores the request in the
 * shared _www field, yields until the download ends, and then either reports a network error or
 * passes the reply through validDataSignatureFromServer. It then checks for status "ok", parses
 * the expected sections, calls the matching On... handler exactly once, reports the result state,
 * and clears _www.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class GameConnection : MonoBehaviour
{
    /// <summary>
    /// Relays a keycode product result to useKeycodeProductEvent. The null check skips the call
    /// when no delegate has subscribed, because invoking a null delegate throws a
    /// NullReferenceException; every handler below uses the same guard.
    /// </summary>
    private void OnUseKeycodeProduct(bool result, string statusCode, Dictionary<string, GameConnectionData> useKeycodeProductData)
    {
        if( useKeycodeProductEvent != null )
        {
            useKeycodeProductEvent(result, statusCode, useKeycodeProductData);
        }
    }

    /// <summary>
    /// Relays only a success flag and the parsed gift list, with no status code, so subscribers
    /// cannot tell a server refusal from a parse failure through this event.
    /// </summary>
    private void OnGetDayLoginGiftList(bool result, GameDayLoginGiftListData dayLoginGiftListData)
    {
        if( getDayLoginGiftListEvent != null )
        {
            getDayLoginGiftListEvent(result, dayLoginGiftListData);
        }
    }

    /// <summary>
    /// Passes the raw status code with the gift data so subscribers can react to the specific
    /// server result when result is false.
    /// </summary>
    private void OnGetDayLoginGift(bool result, string statusCode, Dictionary<string, GameConnectionData> getDayLoginGiftData)
    {
        if( getDayLoginGiftEvent != null )
        {
            getDayLoginGiftEvent(result, statusCode, getDayLoginGiftData);
        }
    }

    /// <summary>
    /// Same shape as the daily login gift list relay, but raised on getPayDayLoginGiftListEvent, so
    /// the two lists reach separate subscribers.
    /// </summary>
    private void OnGetPayDayLoginGiftList(bool result, GameDayLoginGiftListData dayLoginGiftListData)
    {
        if( getPayDayLoginGiftListEvent != null )
        {
            getPayDayLoginGiftListEvent(result, dayLoginGiftListData);
        }
    }

    private void OnGetPayDayLoginGift(bool result, string statusCode, Dictionary<string, GameConnectionData> getPayDayLoginGiftData)
    {
        if( getPayDayLoginGiftEvent != null )
        {
            getPayDayLoginGiftEvent(result, statusCode, getPayDayLoginGiftData);
        }
    }

    /// <summary>
    /// Carries the chosen payMethod and productIdentifier next to the order data so the subscriber
    /// can continue the purchase flow for the same product it requested.
    /// </summary>
    private void OnOrder360PayDayLoginGift(bool result, string statusCode, string payMethod, string productIdentifier, GameOrder360Data order360Data)
    {
        if( order360PayDayLoginGiftEvent != null )
        {
            order360PayDayLoginGiftEvent(result, statusCode, payMethod, productIdentifier, order360Data);
        }
    }

    /// <summary>
    /// Keyed by orderGuid so a subscriber can match the validation result to the order it created
    /// earlier.
    /// </summary>
    private void OnValidateOrder360PayDayLoginGift(bool result, string orderGuid, Dictionary<string, GameConnectionData> dayLoginGiftData)
    {
        if( validateOrder360PayDayLoginGiftEvent != null )
        {
            validateOrder360PayDayLoginGiftEvent(result, orderGuid, dayLoginGiftData);
        }
    }

    /// <summary>
    /// Echoes achievementId so subscribers can tell which achievement's reward this result belongs
    /// to when several claims are outstanding.
    /// </summary>
    private void OnGetAchievementQuestReward(bool result, string statusCode, int achievementId, Dictionary<string, GameConnectionData> getAchievementQuestRewardDataList)
    {
        if( getAchievementQuestRewardEvent != null )
        {
            getAchievementQuestRewardEvent(result, statusCode, achievementId, getAchievementQuestRewardDataList);
        }
    }

    /// <summary>
    /// Reports the order result together with the goldcoin, cash and doubleGain values as received,
    /// forwarded unchanged to validateOrderGoogleProductEvent.
    /// </summary>
    private void OnValidateOrderGoogleProduct(bool result, string statusCode, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain)
    {
        if( validateOrderGoogleProductEvent != null )
        {
            validateOrderGoogleProductEvent(result, statusCode, orderGuid, productIdentifier, goldcoin, cash, doubleGain);
        }
    }

    /// <summary>
    /// Relays the loaded ally list; the dictionary is passed through as is, so subscribers share
    /// the same instance.
    /// </summary>
    private void OnGetAllyList(bool result, Dictionary<string, GameConnectionData> allyDataList)
    {
        if( getAllyListEvent != null )
        {
            getAllyListEvent(result, allyDataList);
        }
    }

    private void OnGetRequestAllyList(bool result, Dictionary<string, GameConnectionData> allyRequestDataList)
    {
        if( getRequestAllyListEvent != null )
        {
            getRequestAllyListEvent(result, allyRequestDataList);
        }
    }

    /// <summary>
    /// Echoes targetPlayerId so the subscriber knows which player the add request concerned, even
    /// on failure.
    /// </summary>
    private void OnAddAlly(bool result, string statusCode, string targetPlayerId)
    {
        if( addAllyEvent != null )
        {
            addAllyEvent(result, statusCode, targetPlayerId);
        }
    }

    /// <summary>
    /// Echoes both the requesting player and the answer value given, so the subscriber can update
    /// that specific request entry.
    /// </summary>
    private void OnAnswerAddAlly(bool result, string statusCode, string requestPlayerId, int answer)
    {
        if( answerAddAllyEvent != null )
        {
            answerAddAllyEvent(result, statusCode, requestPlayerId, answer);
        }
    }

    /// <summary>
    /// Relays search results with the server status code for a failed or empty search.
    /// </summary>
    private void OnSearchAlly(bool result, string statusCode, Dictionary<string, GameConnectionData> searchAllyDataList)
    {
        if( searchAllyEvent != null )
        {
            searchAllyEvent(result, statusCode, searchAllyDataList);
        }
    }

    /// <summary>
    /// Echoes the removed player's id, mirroring OnAddAlly's arguments.
    /// </summary>
    private void OnRemoveAlly(bool result, string statusCode, string targetPlayerId)
    {
        if( removeAllyEvent != null )
        {
            removeAllyEvent(result, statusCode, targetPlayerId);
        }
    }

    private void OnLoadAllyBackingList(bool result, Dictionary<string, GameConnectionData> allyBackingDataList)
    {
        if( loadAllyBackingListEvent != null )
        {
            loadAllyBackingListEvent(result, allyBackingDataList);
        }
    }

    /// <summary>
    /// Relays a single ally's info object rather than a dictionary.
    /// </summary>
    private void OnLoadAllyInfo(bool result, GameConnectionData allyInfoData)
    {
        if( loadAllyInfoEvent != null )
        {
            loadAllyInfoEvent(result, allyInfoData);
        }
    }

    /// <summary>
    /// Forwards addValue along with the list, so subscribers receive both the change amount and the
    /// resulting list data.
    /// </summary>
    private void OnGetBingFuList(bool result, int addValue, PlayerBingFuListData getBingFuData)
    {
        if( getBingFuEvent != null )
        {
            getBingFuEvent(result, addValue, getBingFuData);
        }
    }

    /// <summary>
    /// Unwraps a signed server reply of the form "|signature|json" and returns the JSON text, or
    /// null when the reply cannot be used. For example, "|abc|{...}" gives index 4, sign "abc" and
    /// the JSON starting at position 5. Every null return means the caller's status lookup finds
    /// nothing and it reports failure.
    /// </summary>
    private string validDataSignatureFromServer(string content)
    {
        // The literal reply "maintain" is not signed JSON; it is turned into a game status
        // callback with code "-99" before any format checks run.
        if( content == "maintain" )
        {
            OnCheckGameStatus(false, "-99");
            return null;
        }

        // split sinature and content by '|' char
        int index = -1;
        // Short-circuit order matters here: the second '|' is searched only after confirming that
        // the content is non-empty and starts with '|'. The search begins at position 1 so that
        // the leading separator is not found again.
        if( content.Length == 0 || content[0] != '|' || (index = content.IndexOf("|",1)) == -1 )
        {
            Debug.Log("Error format download from server");
            return null;
        }

        // The signature is the text strictly between the two separators; the length index - 1
        // excludes both '|' characters.
        string sign = content.Substring(1, index - 1);
        string jsonString = content.Substring(index + 1);

        // using public key from game server to check it was modify or not
        if( !Hash.rsaVerifyHash(jsonString, sign, GamePublicKeyGannerator.GetPublicKey()) )
        {
            Debug.Log("Error format download from server");
            return null;
        }

        JSONObject jsonObject = jsonString != null ? new JSONObject(jsonString) : null;
        JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
        JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;
        // A non-ok status with statusCode "-1" is routed to OnCheckGameStatus instead of the
        // caller, and null is returned. Other non-ok replies are returned intact so callers can
        // read their statusCode.
        if (statusObject != null && statusObject.str != "ok" &&
            statusCodeObject != null && statusCodeObject.str == "-1")
        {
            OnCheckGameStatus(false, "-1");
            return null;
        }

        return jsonString;
    }

    /// <summary>
    /// Logs into the game server and, on success, delivers all player sections in one dictionary
    /// through OnGameLogin. bypassId is sent as a form field and is not part of the checksum.
    /// </summary>
    IEnumerator requestGameLogin(int bypassId)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("gameIdentifier", _gameIdentifier);
        form.AddField("gameVersionCode", _gameVersionCode.ToString());
        form.AddField("bypassId", bypassId.ToString());

        // After the increment, the lower 32 bits keep the running counter and the upper 32 bits
        // are replaced by a routing value. Every other request coroutine only increments, so later
        // ids keep the upper half chosen here.
        _transactionId ++;
        // When ForceDemoAccToDemoServer is set, the account "demoacc" gets upper value 2 (1L<<33
        // equals 2L<<32). For example, counter 5 becomes 8589934597.
        if (GameConfig.ForceDemoAccToDemoServer && LoginAccount.UserName == "demoacc")
            _transactionId = (1L<<33) | (_transactionId  & 0xFFFFFFFFL);
        else if (GameConfig.ForceDemoAccToDemoServer && ((GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK || GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE) && (LoginDialog.instance().zalrovikUid == "1664026" || LoginDialog.instance().zalrovikUid == "1743757" || LoginDialog.instance().zalrovikUid == "1743758" || LoginDialog.instance().zalrovikUid == "1743759"))) 
            _transactionId = (1L<<33) | (_transactionId  & 0xFFFFFFFFL);
        else if (GameConfig.ForceDemoAccToDemoServer && (LoginAccount.UserName == "demoacc2" || LoginAccount.UserName == "demoacc3" || LoginAccount.UserName == "demoacc4" || LoginAccount.UserName == "demoacc5" || LoginAccount.UserName == "demoacc6" || LoginAccount.UserName == "demoacc7" || LoginAccount.UserName == "demoacc8" || LoginAccount.UserName == "demoacc9" ))
            _transactionId = (3L<<32) | (_transactionId  & 0xFFFFFFFFL);
        else
            _transactionId = (((long)(int)GameConfig.GameServerID)<<32) | (_transactionId  & 0xFFFFFFFFL);

        // The long is concatenated in decimal, so an id of 4294967301, user "u", game "g" and
        // version 3 produce "4294967301ug3". The server must rebuild the same string in the same
        // field order for the checksum to match.
        string checksumString = _transactionId + LoginAccount.UserName + _gameIdentifier + _gameVersionCode.ToString();
        // The MD5 digest of the string is encrypted with the game public key; changing either hash
        // step or the key breaks every request.
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        // Stored in the shared _www field before yielding, so the field refers to the request in
        // flight until it is cleared at the end.
        _www = new WWW(_urlLink._prefix + _urlLink._gameLogin, form);
        // Suspends the coroutine until the WWW download finishes, whether it succeeds or fails.
        yield return _www;

        // A transport error reports a null status code, which differs from the parse-failure path
        // below, where the code is empty or comes from the server.
        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnGameLogin(false, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            // json is null whenever the signature check rejected the reply, and the null chain
            // leaves statusObject null, so the ok branch is skipped.
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            JSONObject statusCodeObject = jsonObject != null ? jsonObject.GetField("statusCode") : null;

            // Starts false so that any path that does not reach a successful OnGameLogin falls
            // into the single failure call below.
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                loadDataFlag = true;
                EditorLog(jsonObject.print());
                // A loop that runs once, so that break can leave the parsing early. Each failed
                // section resets loadDataFlag and breaks, skipping the success call.
                for (int loadComplete = 0; loadComplete < 1; loadComplete++)
                {
                    JSONObject playerInfoObject = jsonObject.GetField("playerInfo");
                    // Each section follows the same order: validate with isValidJson, then create
                    // an instance with CreateNew and fill it with readJson. Reading is never
                    // attempted on JSON that failed validation.
                    if( !GameLoginPlayerInfoData.isValidJson(playerInfoObject) )
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [playerInfo] failed");
                        break;
                    }
                    // CreateNew returns a base-typed object that is cast with as; the result is
                    // used without a null check, relying on CreateNew returning the matching
                    // subtype.
                    GameLoginPlayerInfoData playerInfoData = GameLoginPlayerInfoData.CreateNew() as GameLoginPlayerInfoData;
                    playerInfoData.readJson(playerInfoObject);

                    JSONObject playerCharObject = jsonObject.GetField("playerChar");
                    if( !GameLoginPlayerCharData.isValidJson(playerCharObject) )
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [playerChar] failed");
                        break;
                    }
                    GameLoginPlayerCharData playerCharData = GameLoginPlayerCharData.CreateNew() as GameLoginPlayerCharData;
                    playerCharData.readJson(playerCharObject);

                    JSONObject playerCharSupportObject = jsonObject.GetField("playerCharSupport");
                    if( !GameLoginPlayerCharSupportData.isValidJson(playerCharSupportObject) )
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [playerCharSupport] failed");
                        break;
                    }
                    GameLoginPlayerCharSupportData playerCharSupportData = GameLoginPlayerCharSupportData.CreateNew() as GameLoginPlayerCharSupportData;
                    playerCharSupportData.readJson(playerCharSupportObject);

                    JSONObject playerItemObject = jsonObject.GetField("playerItem");
                    if( !GameLoginPlayerItemData.isValidJson(playerItemObject) )
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [playerItem] failed");
                        break;
                    }
                    GameLoginPlayerItemData playerItemData = GameLoginPlayerItemData.CreateNew() as GameLoginPlayerItemData;
                    playerItemData.readJson(playerItemObject);

                    JSONObject playerStageProgressObject = jsonObject.GetField("playerStageProgress");
                    if( !GameLoginPlayerStageProgressData.isValidJson(playerStageProgressObject) )
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [playerStageProgress] failed");
                        break;
                    }
                    GameLoginPlayerStageProgressData playerStageProgressData = GameLoginPlayerStageProgressData.CreateNew() as GameLoginPlayerStageProgressData;
                    playerStageProgressData.readJson(playerStageProgressObject);

                    JSONObject systemMessageObject = jsonObject.GetField("systemMessage");
                    if( !GameSystemMessageData.isValidJson(systemMessageObject) )
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [systemMessage] failed");
                        break;
                    }
                    GameSystemMessageData systemMessageData = GameSystemMessageData.CreateNew() as GameSystemMessageData;
                    systemMessageData.readJson(systemMessageObject);

                    JSONObject configObject = jsonObject.GetField("config");
                    if( !GameConfigData.isValidJson(configObject) )
                    {
                        loadDataFlag = false;
                        EditorLog("Parse json [config] failed");
                        break;
                    }
                    GameConfigData configData = GameConfigData.CreateNew() as GameConfigData;
                    configData.readJson(configObject);

                    // The dictionary keys match the JSON field names they were read from, so
                    // consumers look up each section by the same name the server used.
                    Dictionary<string, GameConnectionData> playerData = new Dictionary<string, GameConnectionData>();
                    playerData.Add("playerInfo",              playerInfoData);
                    playerData.Add("playerChar",              playerCharData);
                    playerData.Add("playerCharSupport",       playerCharSupportData);
                    playerData.Add("playerItem",              playerItemData);
                    playerData.Add("playerStageProgress",     playerStageProgressData);
                    playerData.Add("systemMessage",           systemMessageData);
                    playerData.Add("config",                  configData);
                    // The two extra sections are required only when EnableGetFreeBingFu is set. A
                    // failure in either one fails the whole login, even though the seven core
                    // sections already parsed.
                    if (GameConfig.EnableGetFreeBingFu)
                    {
                        JSONObject bingfuDataObject = jsonObject.GetField("BingFuData");
                        if( !GameBingFuListData.isValidJson(bingfuDataObject) )
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [allyPlayerList] failed");
                            break;
                        }
                        GameBingFuListData bingfuListData = GameBingFuListData.CreateNew() as GameBingFuListData;
                        bingfuListData.readJson(bingfuDataObject);

                        JSONObject bingfuLogDataObject = jsonObject.GetField("BingFuLogData");
                        if( !PlayerBingFuListData.isValidJson(bingfuLogDataObject) )
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [allyPlayerList] failed");
                            break;
                        }
                        PlayerBingFuListData bingfuLogData = PlayerBingFuListData.CreateNew() as PlayerBingFuListData;
                        bingfuLogData.readJson(bingfuLogDataObject);
                        // Prints the parsed log data before it is added to the dictionary.
                        bingfuLogData.print();

                        // Stored under "bingfu" and "bingfuLog", not under their JSON field names,
                        // unlike the core sections above.
                        playerData.Add("bingfu", bingfuListData);
                        playerData.Add("bingfuLog", bingfuLogData);
                    }
                    // Success is reported inside the loop; loadDataFlag is still true at this
                    // point, so the failure call below is skipped and OnGameLogin runs only once.
                    OnGameLogin(true, null, playerData);
                }
            }

            // server return false or client couldnt not process loaded data
            if( !loadDataFlag )
            {
                // When the signature check failed there is no statusCode object, so string.Empty
                // is passed; a server refusal passes its own code through.
                OnGameLogin(false, statusCodeObject != null ? statusCodeObject.str : string.Empty, null);
            }

            // Sent after both success and failure once a response arrived; STATE_NETWORK_ERROR is
            // used only for transport errors.
            OnResultState(ResultState.STATE_FINISHED);
        }

        // Released so the shared field does not keep a finished request alive.
        _www = null;
    }

    /// <summary>
    /// Loads one ranking type. Both ranking sections are optional: an absent section is passed to
    /// OnLoadRanking as null, but a present and invalid one fails the request.
    /// </summary>
    IEnumerator requestLoadRanking(string rankingType)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("rankingType", rankingType);

        _transactionId ++;
        // The checksum covers the transaction id, username and rankingType in that order; the
        // token is sent but not hashed.
        string checksumString = _transactionId + LoginAccount.UserName + rankingType;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._loadRanking, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnLoadRanking(false, rankingType, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                loadDataFlag = true;
                for( int loadComplete = 0; loadComplete < 1; loadComplete ++ )
                {
                    JSONObject rankingInfoObject = jsonObject.GetField("rankingInfo");
                    // Both fields are read before either is validated, so a reply with only
                    // rankingInfo yields OnLoadRanking(true, type, info, null).
                    JSONObject rankingTaoFaInfoObject = jsonObject.GetField("rankingTaoFaInfo");
                    GameLoadRankingInfoData   loadRankingInfoData   = null;
                    GameLoadRankingTaoFaInfoData loadRankingTaoFaInfoData = null;
                    if( rankingInfoObject != null )
                    {
                        if( !GameLoadRankingInfoData.isValidJson(rankingInfoObject) )
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [rankingInfo] failed");
                            break;
                        }
                        loadRankingInfoData = GameLoadRankingInfoData.CreateNew() as GameLoadRankingInfoData;
                        loadRankingInfoData.readJson(rankingInfoObject);
                    }
                    if( rankingTaoFaInfoObject != null )
                    {
                        if( !GameLoadRankingTaoFaInfoData.isValidJson(rankingTaoFaInfoObject) )
                        {
                            loadDataFlag = false;
                            EditorLog("Parse json [rankingTaoFaInfo] failed");
                            break;
                        }
                        loadRankingTaoFaInfoData = GameLoadRankingTaoFaInfoData.CreateNew() as GameLoadRankingTaoFaInfoData;
                        loadRankingTaoFaInfoData.readJson(rankingTaoFaInfoObject);
                    }
                    // Also reached when neither section is present, reporting success with two
                    // null data objects.
                    OnLoadRanking(true, rankingType, loadRankingInfoData, loadRankingTaoFaInfoData);
                }
            }

            // server return false or client couldnt not process loaded data
            if( !loadDataFlag )
            {
                // rankingType is echoed even on failure so the caller knows which ranking request
                // failed.
                OnLoadRanking(false, rankingType, null, null);
            }

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// Asks the server to drop one item. The reply carries no parsed data, so only the status
    /// decides the result.
    /// </summary>
    IEnumerator requestDropItem(string itemUID, int itemId)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        // Calling ToString on a string returns the same text, so the field is the UID unchanged.
        form.AddField("itemUID", itemUID.ToString());
        form.AddField("itemId", itemId.ToString());

        _transactionId ++;
        // itemId is appended in decimal after the UID: id 7, user "u", UID "abc" and item 12 give
        // "7uabc12". The UID and number are not separated, so the server must rebuild the string
        // from the same fields.
        string checksumString = _transactionId + LoginAccount.UserName + itemUID + itemId;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._dropItem, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnDropItem(false, itemUID);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                loadDataFlag = true;
            }

            // A single call covers both outcomes: true only for a signed reply whose status is
            // "ok", false for a rejected signature or any other status.
            OnDropItem(loadDataFlag, itemUID);

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// Asks the server to drop one character, identified by both its UID and charInfoId, and
    /// reports the result through OnDropChar.
    /// </summary>
    IEnumerator requestDropChar(string charUID, int charInfoId)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("charUID", charUID.ToString());
        form.AddField("charInfoId", charInfoId.ToString());

        _transactionId ++;
        // Same layout as the item drop checksum: id, username, then the UID followed directly by
        // the decimal charInfoId.
        string checksumString = _transactionId + LoginAccount.UserName + charUID + charInfoId;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._dropChar, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnDropChar(false, charUID);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                loadDataFlag = true;
            }

            // The UID is echoed for both outcomes so the caller can identify which character the
            // result refers to.
            OnDropChar(loadDataFlag, charUID);

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// Supporter counterpart of requestDropChar, using the supporterUID field and endpoint.
    /// </summary>
    IEnumerator requestDropSupporter(string supporterUID, int charInfoId)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("supporterUID", supporterUID.ToString());
        form.AddField("charInfoId", charInfoId.ToString());

        _transactionId ++;
        string checksumString = _transactionId + LoginAccount.UserName + supporterUID + charInfoId;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._dropSupporter, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnDropSupporter(false, supporterUID);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                loadDataFlag = true;
            }

            // As with the other drop requests, no response body beyond status is read.
            OnDropSupporter(loadDataFlag, supporterUID);

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// Equips or unequips an item on a character, according to equipFlag, and on success passes the
    /// quantity resource data parsed from the reply to OnCharEquipItem.
    /// </summary>
    IEnumerator requestCharEquipItem(string charUID, int equipFlag, string itemUID, int itemId)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("charUID", charUID.ToString());
        form.AddField("equipFlag", equipFlag.ToString());
        form.AddField("itemUID", itemUID.ToString());
        form.AddField("itemId", itemId.ToString());

        _transactionId ++;
        // The checksum order is id, username, charUID, equipFlag, itemUID, itemId: id 9, user "u",
        // charUID "c1", flag 1, item "i2" and 30 give "9uc11i230".
        string checksumString = _transactionId + LoginAccount.UserName + charUID + equipFlag + itemUID + itemId;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._charEquipItem, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnCharEquipItem(false, charUID, equipFlag, itemUID, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                // Single-pass loop as in login: a null result from
                // loadQuantityResourceFromJsonObject breaks out with loadDataFlag still false.
                for( int loadComplete = 0; loadComplete < 1; loadComplete ++ )
                {
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if( quantityResourceData == null )
                    {
                        break;
                    }

                    // Set only after the resource data parsed, so status "ok" alone is not enough
                    // for success.
                    loadDataFlag = true;
                    OnCharEquipItem(true, charUID, equipFlag, itemUID, quantityResourceData);
                }
            }

            // process false when return false or loaded json data is nil or wrong format
            if( !loadDataFlag )
            {
                // All request arguments are echoed back on failure, with null resource data.
                OnCharEquipItem(false, charUID, equipFlag, itemUID, null);
            }

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// Supporter version of requestCharEquipItem, with the same checksum field order and success
    /// rule.
    /// </summary>
    IEnumerator requestSupporterEquipItem(string supporterUID, int equipFlag, string itemUID, int itemId)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("supporterUID", supporterUID.ToString());
        form.AddField("equipFlag", equipFlag.ToString());
        form.AddField("itemUID", itemUID.ToString());
        form.AddField("itemId", itemId.ToString());

        _transactionId ++;
        string checksumString = _transactionId + LoginAccount.UserName + supporterUID + equipFlag + itemUID + itemId;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._supporterEquipItem, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnSupporterEquipItem(false, supporterUID, equipFlag, itemUID, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                for( int loadComplete = 0; loadComplete < 1; loadComplete ++ )
                {
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if( quantityResourceData == null )
                    {
                        break;
                    }

                    loadDataFlag = true;
                    OnSupporterEquipItem(true, supporterUID, equipFlag, itemUID, quantityResourceData);
                }
            }

            // process false when return false or loaded json data is nil or wrong format
            if( !loadDataFlag )
            {
                OnSupporterEquipItem(false, supporterUID, equipFlag, itemUID, null);
            }

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// Places up to three characters in one request, each slot sent as a UID and charInfoId pair,
    /// all six values covered by the checksum in slot order.
    /// </summary>
    IEnumerator requestEquipChar(string charUID1, int charInfoId1, string charUID2, int charInfoId2, string charUID3, int charInfoId3)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("charUID1", charUID1.ToString());
        form.AddField("charInfoId1", charInfoId1.ToString());
        form.AddField("charUID2", charUID2.ToString());
        form.AddField("charInfoId2", charInfoId2.ToString());
        form.AddField("charUID3", charUID3.ToString());
        form.AddField("charInfoId3", charInfoId3.ToString());

        _transactionId ++;
        // Values are concatenated without separators, so the pairs ("a", 1) and ("a1", ...) can
        // produce overlapping text. The server must parse the fields the same way when it checks
        // the checksum.
        string checksumString = _transactionId + LoginAccount.UserName + charUID1 + charInfoId1 + charUID2 + charInfoId2 + charUID3 + charInfoId3;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._equipChar, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            // On a transport error the UIDs are passed as null, whereas the failure after a
            // response, further down, passes the three UIDs supplied by the caller.
            OnEquipChar(false, null, null, null, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                for( int loadComplete = 0; loadComplete < 1; loadComplete ++ )
                {
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if( quantityResourceData == null )
                    {
                        break;
                    }

                    loadDataFlag = true;
                    // Success requires both status "ok" and quantity resource data parsed from the
                    // reply.
                    OnEquipChar(true, charUID1, charUID2, charUID3, quantityResourceData);
                }
            }

            // process false when return false or loaded json data is nil or wrong format
            if( !loadDataFlag )
            {
                OnEquipChar(false, charUID1, charUID2, charUID3, null);
            }

            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }

    /// <summary>
    /// Places one supporter by supporterUID and charInfoId; success again depends on the quantity
    /// resource data in the reply.
    /// </summary>
    IEnumerator requestEquipSupporter(string supporterUID, int charInfoId)
    {
        // send POST request
        WWWForm form = new WWWForm();
        form.AddField("username", LoginAccount.UserName);
        form.AddField("token", LoginAccount.Token);
        form.AddField("supporterUID", supporterUID.ToString());
        form.AddField("charInfoId", charInfoId.ToString());

        _transactionId ++;
        string checksumString = _transactionId + LoginAccount.UserName + supporterUID + charInfoId;
        string checksum = Hash.rsaEncrypt(Hash.md5(checksumString), GamePublicKeyGannerator.GetPublicKey());
        form.AddField("transactionId", _transactionId.ToString());
        form.AddField("checksum", checksum);

        _www = new WWW(_urlLink._prefix + _urlLink._equipSupporter, form);
        yield return _www;

        if( _www.error != null )
        {
            // received error
            EditorLog(_www.error);

            OnEquipSupporter(false, supporterUID, null);
            OnResultState(ResultState.STATE_NETWORK_ERROR);
        }
        else
        {
            // request successfully
            EditorLog(_www.text);

            // valid received JSON data
            string json = validDataSignatureFromServer(_www.text);
            JSONObject jsonObject = json != null ? new JSONObject(json) : null;
            JSONObject statusObject = jsonObject != null ? jsonObject.GetField("status") : null;
            bool loadDataFlag = false;
            if( statusObject != null && statusObject.str == "ok" )
            {
                for( int loadComplete = 0; loadComplete < 1; loadComplete ++ )
                {
                    GameConnectionData quantityResourceData = loadQuantityResourceFromJsonObject(jsonObject);
                    if( quantityResourceData == null )
                    {
                        break;
                    }

                    loadDataFlag = true;
                    OnEquipSupporter(true, supporterUID, quantityResourceData);
                }
            }

            // process false when return false or loaded json data is nil or wrong format
            if( !loadDataFlag )
            {
                // loadDataFlag is always false inside this branch, so this reports failure just as
                // a literal false would.
                OnEquipSupporter(loadDataFlag, supporterUID, null);
            }

            // The finished state follows the handler call so subscribers see the result before the
            // state change.
            OnResultState(ResultState.STATE_FINISHED);
        }

        _www = null;
    }
}
