/*
 * Loads game tables bundled under a Resources offline folder, each through a public method that
 * starts a coroutine. Every coroutine waits one frame, loads its TextAsset, passes the text to
 * validDataSignatureFromServer, which splits off a leading signature and checks it with
 * Hash.rsaVerifyHash, then parses the remaining JSON into the matching data object and hands it to
 * the caller's delegate. The delegate is called only on success and always with true; a missing,
 * empty or unverified file is only logged, so the caller then gets no callback at all. The
 * itemmall and achievement loaders also adjust the parsed data before handing it over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using UnityEngine;

/// <summary>
/// Derives from MonoBehaviour because the loaders run through StartCoroutine; Unity stops those
/// coroutines if this component's GameObject is deactivated or destroyed, and then no callback
/// arrives.
/// </summary>
public class OfflineResourceLoader : MonoBehaviour {
    // Delegate methods
    public delegate void GetDayLoginGiftListResultDelegate(bool result, GameDayLoginGiftListData dayLoginGiftListData);
    /// <summary>
    /// Each delegate receives the parsed table; the bool is always true from this class, as failure
    /// paths never call back.
    /// </summary>
    public delegate void GetPayDayLoginGiftListResultDelegate(bool result, GameDayLoginGiftListData dayLoginGiftListData);
    public delegate void LoadItemmallResultDelegate(bool result, GameItemmallData itemmallData);
    public delegate void LoadItemmallEggpoolResultDelegate(bool result, GameItemmallEggPoolData itemmallEggPoolData);
    public delegate void LoadItemmallBoxGroupResultDelegate(bool result, GameItemmallBoxGroupData itemmallBoxGroupData);
    /// <summary>
    /// The dictionary keys are the JSON field names ownCharSupporter and achievementQuest.
    /// </summary>
    public delegate void LoadAchievementResultDelegate(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList);

    /**
     *  Public methods
     */
    public void loadItemmall(LoadItemmallResultDelegate callback){
        // Returns at once; the callback runs on a later frame from inside the coroutine.
        StartCoroutine(loadResourceItemmall(callback));
    }

    IEnumerator loadResourceItemmall(LoadItemmallResultDelegate callback){
        // Yielding 0 defers the rest to the next frame, so the callback never runs inside the
        // caller's own call to loadItemmall.
        yield return 0;

        // Resources.Load takes a path relative to a Resources folder without extension and returns
        // null when no TextAsset exists there, which leads to the else branch.
        TextAsset itemmallFileAsset = (TextAsset)Resources.Load("offline/itemmall",typeof(TextAsset));
        if(itemmallFileAsset != null && itemmallFileAsset.text.Length > 0) {
            // Null means the text lacked the |signature|message layout or the signature did not
            // verify; either way nothing is parsed.
            string itemmallText = validDataSignatureFromServer(itemmallFileAsset.text);
            if (itemmallText == null) {
                Debug.Log("Fail load resource");
                yield break;
            }
            JSONObject itemmallFileObject = new JSONObject(itemmallText);
            // Only the itemmallData field of the verified JSON is read.
            JSONObject itemmallObject = itemmallFileObject.GetField("itemmallData");
            GameItemmallData itemmallData = (GameItemmallData)GameItemmallData.CreateNew();
            itemmallData.readJson(itemmallObject);

            // The purchase list comes from Inventory.mainInstance, which must already exist when
            // this coroutine runs.
            Inventory myInventory = Inventory.mainInstance;
            // Clears the double-gain flag on items already bought: an item with _id "5" and
            // _enableDoubleGain 1 drops to 0 when purchasedItemmallArray contains 5. Items whose
            // flag is 0 or less skip the search.
            foreach (GameItemmallData.Data anItem in itemmallData._dataList) {
                if(anItem._enableDoubleGain > 0){
                    foreach(int purchasedId in myInventory.purchasedItemmallArray){
                        // _id is parsed once per purchased id compared; a non-numeric _id throws
                        // FormatException and ends the coroutine without a callback.
                        if(purchasedId == int.Parse(anItem._id)){
                            anItem._enableDoubleGain = 0;
                            break;
                        }
                    }
                }
            }

            // The only place the callback is reached; every failure path above ends in a log line.
            callback(true, itemmallData);
        } else {
            Debug.Log("Fail load resource");
        }
    }


    public void loadItemmallEggPool(LoadItemmallEggpoolResultDelegate callback){
        StartCoroutine(loadResourceItemmallEggPool(callback));
    }
    
    IEnumerator loadResourceItemmallEggPool(LoadItemmallEggpoolResultDelegate callback){
        yield return 0;
        
        TextAsset itemmallEggPoolFileAsset = (TextAsset)Resources.Load("offline/itemmalleggpool",typeof(TextAsset));
        if(itemmallEggPoolFileAsset != null && itemmallEggPoolFileAsset.text.Length > 0) {
            string itemmallEggPoolText = validDataSignatureFromServer(itemmallEggPoolFileAsset.text);
            if (itemmallEggPoolText == null) {
                Debug.Log("Fail load resource");
                yield break;
            }
            JSONObject itemmallEggPoolFileObject = new JSONObject(itemmallEggPoolText);
            // Reads only the itemmallEggPoolData field; the flow otherwise matches
            // loadResourceItemmall without the purchase adjustment.
            JSONObject itemmallEggPoolObject = itemmallEggPoolFileObject.GetField("itemmallEggPoolData");
            GameItemmallEggPoolData itemmallEggPoolData = (GameItemmallEggPoolData)GameItemmallEggPoolData.CreateNew();
            itemmallEggPoolData.readJson(itemmallEggPoolObject);

            callback(true, itemmallEggPoolData);
        } else {
            Debug.Log("Fail load resource");
        }
    }
    
    public void loadItemmallBoxGroup(LoadItemmallBoxGroupResultDelegate callback){
        StartCoroutine(loadResourceItemmallBoxGroup(callback));
    }
    
    IEnumerator loadResourceItemmallBoxGroup(LoadItemmallBoxGroupResultDelegate callback){
        yield return 0;
        
        TextAsset itemmallBoxGroupFileAsset = (TextAsset)Resources.Load("offline/itemmallboxgroup",typeof(TextAsset));
        if(itemmallBoxGroupFileAsset != null && itemmallBoxGroupFileAsset.text.Length > 0) {
            string itemmallBoxGroupText = validDataSignatureFromServer(itemmallBoxGroupFileAsset.text);
            if (itemmallBoxGroupText == null) {
                Debug.Log("Fail load resource");
                yield break;
            }
            JSONObject itemmallBoxGroupFileObject = new JSONObject(itemmallBoxGroupText);
            // Reads only the itemmallBoxGroupData field of the verified JSON.
            JSONObject itemmallBoxGroupObject = itemmallBoxGroupFileObject.GetField("itemmallBoxGroupData");
            GameItemmallBoxGroupData itemmallBoxGroupData = (GameItemmallBoxGroupData)GameItemmallBoxGroupData.CreateNew();
            itemmallBoxGroupData.readJson(itemmallBoxGroupObject);
            
            callback(true, itemmallBoxGroupData);
        } else {
            Debug.Log("Fail load resource");
        }
    }

    public void loadAchievement(LoadAchievementResultDelegate callback){
        StartCoroutine(loadResourceAchievement(callback));
    }

    /// <summary>
    /// Public, unlike the other coroutines, so a caller may also start or yield on it directly; the
    /// result still goes only to the callback.
    /// </summary>
    public IEnumerator loadResourceAchievement(LoadAchievementResultDelegate callback){
        yield return 0;

        TextAsset achievementFileAsset = (TextAsset)Resources.Load("offline/achievement", typeof(TextAsset));
        if(achievementFileAsset != null && achievementFileAsset.text.Length>0) {

            string achievementText = validDataSignatureFromServer(achievementFileAsset.text);
            if (achievementText == null) {
                Debug.Log("Fail load resource");
                yield break;
            }
            JSONObject achievementFileObject = new JSONObject(achievementText);
            // Both achievement tables come from one file, under the fields ownCharSupporter and
            // achievementQuest.
            JSONObject achievementOwnCharSupporterObject = achievementFileObject.GetField("ownCharSupporter");
            GameAchievementOwnCharSupporterData ownCharSupporterData = (GameAchievementOwnCharSupporterData)GameAchievementOwnCharSupporterData.CreateNew();
            ownCharSupporterData.readJson(achievementOwnCharSupporterObject);

            JSONObject achievementQuestObject = achievementFileObject.GetField("achievementQuest");
            GameAchievementQuestData achievementQuestData = (GameAchievementQuestData)GameAchievementQuestData.CreateNew();
            achievementQuestData.readJson(achievementQuestObject);

            // reset value
            ownCharSupporterData._dataList.Clear();
            // The tables are handed over with no progress: the supporter list is emptied and each
            // quest's _counter and _gotReward are set to 0, so only the quest definitions from the
            // file remain.
            foreach(GameAchievementQuestData.Data achievementQuestSubData in achievementQuestData._dataList){
                achievementQuestSubData._counter = 0;
                achievementQuestSubData._gotReward = 0;
            }

            // Keyed by the same names as the JSON fields, so callers look tables up by those
            // strings.
            Dictionary<string, GameConnectionData> loadAchievementDataList = new Dictionary<string, GameConnectionData>();
            loadAchievementDataList.Add("ownCharSupporter", ownCharSupporterData);
            loadAchievementDataList.Add("achievementQuest", achievementQuestData);

            callback(true, loadAchievementDataList);
        } else {
            Debug.Log("Fail load resource");
        }
    }

    public void getDayLoginGiftList(GetDayLoginGiftListResultDelegate callback){
        StartCoroutine(getResourceDayLoginGiftList(callback));
    }
    
    IEnumerator getResourceDayLoginGiftList(GetDayLoginGiftListResultDelegate callback){
        yield return 0;
        
        TextAsset dayLoginGiftListFileAsset = (TextAsset)Resources.Load("offline/daylogin",typeof(TextAsset));
        if(dayLoginGiftListFileAsset != null && dayLoginGiftListFileAsset.text.Length > 0) {
            string dayLoginGiftListText = validDataSignatureFromServer(dayLoginGiftListFileAsset.text);
            if (dayLoginGiftListText == null) {
                Debug.Log("Fail load resource");
                yield break;
            }
            JSONObject dayLoginGiftListFileObject = new JSONObject(dayLoginGiftListText);
            // Reads the dayLoginGiftList field of the daylogin file.
            JSONObject dayLoginGiftListObject = dayLoginGiftListFileObject.GetField("dayLoginGiftList");
            GameDayLoginGiftListData dayLoginGiftListData = (GameDayLoginGiftListData)GameDayLoginGiftListData.CreateNew();
            dayLoginGiftListData.readJson(dayLoginGiftListObject);
            
            callback(true, dayLoginGiftListData);
        } else {
            Debug.Log("Fail load resource");
        }
    }
    
    public void getPayDayLoginGiftList(GetPayDayLoginGiftListResultDelegate callback){
        StartCoroutine(getResourcePayDayLoginGiftList(callback));
    }
    
    IEnumerator getResourcePayDayLoginGiftList(GetPayDayLoginGiftListResultDelegate callback){
        yield return 0;
        
        // Same flow and the same dayLoginGiftList field name as getResourceDayLoginGiftList, but
        // read from the paydaylogin file.
        TextAsset dayLoginGiftListFileAsset = (TextAsset)Resources.Load("offline/paydaylogin",typeof(TextAsset));
        if(dayLoginGiftListFileAsset != null && dayLoginGiftListFileAsset.text.Length > 0) {
            string dayLoginGiftListText = validDataSignatureFromServer(dayLoginGiftListFileAsset.text);
            if (dayLoginGiftListText == null) {
                Debug.Log("Fail load resource");
                yield break;
            }
            JSONObject dayLoginGiftListFileObject = new JSONObject(dayLoginGiftListText);
            JSONObject dayLoginGiftListObject = dayLoginGiftListFileObject.GetField("dayLoginGiftList");
            GameDayLoginGiftListData dayLoginGiftListData = (GameDayLoginGiftListData)GameDayLoginGiftListData.CreateNew();
            dayLoginGiftListData.readJson(dayLoginGiftListObject);
            
            callback(true, dayLoginGiftListData);
        } else {
            Debug.Log("Fail load resource");
        }
    }

    /**
     *  Private methods
     */
    private string validDataSignatureFromServer(string content) {
        // Index of the second '|'; stays -1 until the format test below assigns it inside the
        // condition.
        int c = -1;

        //split content
        if (content.Length == 0 || content[0] != '|' || (c = content.IndexOf("|", 1)) == -1) {
            // Rejects empty text, text not starting with '|', and text with no second '|' after
            // index 0.
            Debug.Log("Error format download from server");
            return null;
        }

        // For "|abc|{...}" c is 4, so signature is "abc" and message starts at index 5; any later
        // '|' stays inside message, and "||x" yields an empty signature.
        string signature = content.Substring(1, c - 1);
        string message = content.Substring(c + 1);

        // The key comes from GamePublicKeyGannerator.GetPublicKey; a failed check returns null
        // just like a bad format.
        if (!Hash.rsaVerifyHash(message, signature, GamePublicKeyGannerator.GetPublicKey())) {
            Debug.Log("Error format download from server");
            return null;
        }
        // Only the message after the signature is returned, so callers parse the JSON without the
        // prefix.
        return message;
    }
}
