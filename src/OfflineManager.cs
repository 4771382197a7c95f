/*
 * Runs offline versions of shop purchases, store purchase crediting, daily login gifts, and
 * achievement progress and rewards. Each operation applies its result straight to
 * Inventory.mainInstance, and most of them save the game afterwards. A single instance survives
 * scene loads and is reached through Instance; it removes itself when GameConfig.OnlineMode is
 * set. Callers pass in catalog lists or GUI data and get results back through the delegate types
 * declared below; the payloads carry the unique ids of any granted item, character or supporter.
 * Achievement progress needs the quest table, which the OfflineResourceLoader on the same
 * GameObject loads once and this class then caches. resetDayLoginStartDate sets the eligibility
 * flags that both login gift methods check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OfflineManager : MonoBehaviour {
	
	/// <summary>
	/// In these result callbacks, result is the success flag, statusCode is null or "ok" as passed
	/// by this class, and the payload holds the granted uids. In validateItemmall the int is 1 when
	/// the doubled first-purchase bonus applied and 0 otherwise.
	/// </summary>
	public delegate void BuyItemmallResultDelegate(bool result, string statusCode, GameBuyItemmallData buyItemmallData);
	public delegate void GetAchievementQuestRewardResultDelegate(bool result, string statusCode, int achievementId, GameAchievementQuestRewardData achievementQuestRewardData);
	public delegate void GetDayLoginGiftResultDelegate(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData);
	public delegate void GetPayDayLoginGiftResultDelegate(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData);
	public delegate void validateItemmallResultDelegate(bool result, string productIdentifier, int doubleGain);
	
	// ===== static Instancce =====
	
	static OfflineManager _instance;

	// ===== local variables =====
	
	OfflineResourceLoader _resourceLoader;
	/// <summary>
	/// Quest definitions stay null until loadResourceAchievementResult stores them;
	/// requestUpdateAchievementQuest starts that load on first use.
	/// </summary>
	GameAchievementQuestData _achievementQuestData;

	// ===== properties =====

	public static OfflineManager Instance {
		get {
			return _instance;
		}
	}
	
	public OfflineResourceLoader ResourceLoader {
		get {
			return _resourceLoader;
		}
	}
	
	// Use this for initialization
	void Awake () {
		// Offline and online modes exclude each other, so in online mode this object removes
		// itself and Instance stays null.
		if(GameConfig.OnlineMode) {
			Destroy(gameObject);
			return;
		}
		// Only the first instance is kept; any later copy destroys its GameObject before it can
		// replace _instance.
		if(_instance != null) {
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
		gameObject.name = this.GetType().ToString();
		
		DontDestroyOnLoad(this);
		
		// The loader must sit on the same GameObject; requestUpdateAchievementQuest uses it
		// through ResourceLoader.
		_resourceLoader = GetComponent<OfflineResourceLoader>();
	}
	
	void OnDestroy () {
		// Clears the static only when the kept instance is destroyed, so destroyed duplicates
		// never blank it.
		if(_instance == this) _instance = null;
	}

	/// <summary>
	/// Finds the catalog entry by id, charges either the promotional or the normal price, and then
	/// grants rewards in one of three ways. With no egg pool and no box group it grants the entry's
	/// own rewards; otherwise it grants one random egg pool entry or every box group entry. If
	/// neither the pool nor the box grants anything, it returns the charged amount and the callback
	/// reports false.
	/// </summary>
	public void buyItemmall(
		string itemmallId,
		List<GameItemmallData.Data> itemmallDataList,
		List<GameItemmallEggPoolData.Data> itemmallEggPoolDataList,
		List<GameItemmallEggPoolData.Data> itemmallBoxGroupDataList,
		BuyItemmallResultDelegate callback) {

		GameItemmallData.Data thisItemmallData = null;
		foreach(GameItemmallData.Data data in itemmallDataList) {
			if(data._id == itemmallId) {
				thisItemmallData = data;
				break;
			}
		}

		if(thisItemmallData == null) {
			callback(false, null, null);
			return;
		}
		Inventory inv = Inventory.mainInstance;
		
		// The promotion is active when now lies between begin and end, both inclusive; this one
		// flag chooses the price set for the balance check, the charge and the refund at the end.
		bool isPromote = (thisItemmallData._promoteDateBegin <= System.DateTime.Now
			&& System.DateTime.Now <= thisItemmallData._promoteDateEnd);
		if(isPromote) {
			// Each currency is checked only when its cost is positive, so a zero cost never blocks
			// the purchase; the cash check is made first.
			if(thisItemmallData._promoteCostCash > 0
				&& thisItemmallData._promoteCostCash > inv.getQuantityResource(Inventory.QuantityResourceEnum.CASH)) {
				return;
			} else if(thisItemmallData._promoteCostGoldcoin > 0
				&& thisItemmallData._promoteCostGoldcoin > inv.getQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN)) {
				return;
			}
		} else {
			if(thisItemmallData._costCash > 0
				&& thisItemmallData._costCash > inv.getQuantityResource(Inventory.QuantityResourceEnum.CASH)) {
				return;
			} else if(thisItemmallData._costGoldcoin > 0
				&& thisItemmallData._costGoldcoin > inv.getQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN)) {
				return;
			}
		}

		// Both currencies are deducted from the price set chosen above, and the refund near the
		// end gives back the same amounts.
		if(isPromote) {
			inv.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, thisItemmallData._promoteCostCash);
			inv.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, thisItemmallData._promoteCostGoldcoin);
		} else {
			inv.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, thisItemmallData._costCash);
			inv.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, thisItemmallData._costGoldcoin);
		}
		GameBuyItemmallData buyItemmallData = (GameBuyItemmallData)GameBuyItemmallData.CreateNew();
		buyItemmallData._data = new GameBuyItemmallData.Data();
		buyItemmallData._data._id = itemmallId;
		buyItemmallData._data._newQty = thisItemmallData._qty;
		// The uid fields start as "0" and are overwritten only for the kind of reward actually
		// granted.
		buyItemmallData._data._newItemUID = "0";
		buyItemmallData._data._newCharUID = "0";
		buyItemmallData._data._newSupporterUID = "0";
		// Direct path: used only when the entry points to neither an egg pool nor a box group.
		if(thisItemmallData._eggPoolGroupId == 0 && thisItemmallData._boxGroupId == 0) {
			if(thisItemmallData._addBattleEnergy > 0) {
				inv.addQuantityResource(Inventory.QuantityResourceEnum.BATTLE_ENERGY, 9999);
			}
			if(thisItemmallData._addVersusEnergy > 0) {
				inv.addQuantityResource(Inventory.QuantityResourceEnum.VERSUS_ENERGY, 9999);
			}
			if(thisItemmallData._addCash > 0) {
				inv.addQuantityResource(Inventory.QuantityResourceEnum.CASH, thisItemmallData._addCash);
			}
			if(thisItemmallData._addGoldcoin > 0) {
				inv.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, thisItemmallData._addGoldcoin);
			}
			// For stacking items the uid of the first matching stack is reported. For other kinds
			// nextUniqueId - 1 is taken as the id of the grant that addItemCharSupporter just
			// made.
			if(thisItemmallData._itemOrCharInfoId > 0 && addItemCharSupporter(thisItemmallData._type, thisItemmallData._itemOrCharInfoId, thisItemmallData._quality, thisItemmallData._qty)) {
				if(thisItemmallData._type == "item") {
					InvItemInfo invItemInfo = inv.invItemInfoRes.getItemInfo(thisItemmallData._itemOrCharInfoId);
					if(invItemInfo != null) {
						if(InvItemInfo.isQtyItem(invItemInfo.itemClass)) {
							foreach(InvItemData invItemData in inv.findItemData(invItemInfo)) {
								buyItemmallData._data._newItemUID = invItemData.itemUniqueId.ToString();
								break;
							}
						} else {
							buyItemmallData._data._newItemUID = (InvItemData.nextUniqueId - 1).ToString();
						}
					}
				} else if(thisItemmallData._type == "char") {
					buyItemmallData._data._newCharUID = (CharAttrib.nextUniqueId - 1).ToString();
				} else if(thisItemmallData._type == "supporter") {
					buyItemmallData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1).ToString();
				}
			}
			
			// The callback runs before the save; the direct path reports true even when no item,
			// char or supporter was added.
			callback(true, null, buyItemmallData);
			Inventory.mainInstance.saveGame();
			return;
		} else {
			// Egg pool path: it gathers every pool entry with the matching group id and picks one
			// at random.
			if(thisItemmallData._eggPoolGroupId > 0) {
				List<GameItemmallEggPoolData.Data> tmpItemmallEggPoolDataList = new List<GameItemmallEggPoolData.Data>();
				foreach(GameItemmallEggPoolData.Data data in itemmallEggPoolDataList) {
					if(data._groupId == thisItemmallData._eggPoolGroupId) {
						tmpItemmallEggPoolDataList.Add(data);
					}
				}
				if(tmpItemmallEggPoolDataList.Count > 0) {
					// The int form of Random.Range excludes the upper bound, so with 4 matches the
					// index is 0 to 3, each equally likely.
					int tmpRan = Random.Range (0, tmpItemmallEggPoolDataList.Count);
					GameItemmallEggPoolData.Data eggPoolData = tmpItemmallEggPoolDataList[tmpRan];
					
					if(addItemCharSupporter(eggPoolData._type, eggPoolData._itemOrCharInfoId, eggPoolData._quality, eggPoolData._qty)) {
						if(eggPoolData._type == "item") {
							InvItemInfo invItemInfo = inv.invItemInfoRes.getItemInfo(eggPoolData._itemOrCharInfoId);
							if(invItemInfo != null) {
								if(InvItemInfo.isQtyItem(invItemInfo.itemClass)) {
									foreach(InvItemData invItemData in inv.findItemData(invItemInfo)) {
										buyItemmallData._data._newItemUID = invItemData.itemUniqueId.ToString();
										break;
									}
								} else {
									buyItemmallData._data._newItemUID = (InvItemData.nextUniqueId - 1).ToString();
								}
							}
						} else if(eggPoolData._type == "char") {
							buyItemmallData._data._newCharUID = (CharAttrib.nextUniqueId - 1).ToString();
						} else if(eggPoolData._type == "supporter") {
							buyItemmallData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1).ToString();
						}
						
						callback(true, null, buyItemmallData);
						Inventory.mainInstance.saveGame();
						return;
					}
				}
			}
		}
		// Control also reaches here when the egg pool had no matching entries or its pick was not
		// granted. Every matching box entry is granted, because addItemCharSupporter is evaluated
		// before the flag test; only the first successful grant fills the uid fields.
		if(thisItemmallData._boxGroupId > 0) {
			bool boxItemFlag = false;
			foreach(GameItemmallEggPoolData.Data data in itemmallBoxGroupDataList) {
				if(data._groupId == thisItemmallData._boxGroupId) {
					if(addItemCharSupporter(data._type, data._itemOrCharInfoId, data._quality, data._qty) && !boxItemFlag) {
						boxItemFlag = true;
						if(data._type == "item") {
							InvItemInfo invItemInfo = inv.invItemInfoRes.getItemInfo(data._itemOrCharInfoId);
							if(invItemInfo != null) {
								if(InvItemInfo.isQtyItem(invItemInfo.itemClass)) {
									foreach(InvItemData invItemData in inv.findItemData(invItemInfo)) {
										buyItemmallData._data._newItemUID = invItemData.itemUniqueId.ToString();
										break;
									}
								} else {
									buyItemmallData._data._newItemUID = (InvItemData.nextUniqueId - 1).ToString();
								}
							}
						} else if(data._type == "char") {
							buyItemmallData._data._newCharUID = (CharAttrib.nextUniqueId - 1).ToString();
						} else if(data._type == "supporter") {
							buyItemmallData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1).ToString();
						}
					}
				}
			}
			if(boxItemFlag) {
				callback(true, null, buyItemmallData);
				Inventory.mainInstance.saveGame();
				return;
			}
		}
		// Reached only when neither the pool nor the box granted anything. It refunds exactly what
		// was deducted, using the same isPromote choice.
		inv.addQuantityResource(Inventory.QuantityResourceEnum.CASH, isPromote ? thisItemmallData._promoteCostCash : thisItemmallData._costCash);
		inv.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, isPromote ? thisItemmallData._promoteCostGoldcoin : thisItemmallData._costGoldcoin);
		callback(false, null, null);
	}

	/// <summary>
	/// Returns true when the info id resolves for type "item", "char" or "supporter" (matched
	/// exactly, in lowercase); otherwise it returns false and adds nothing. Stacking items are
	/// added in one call with the full qty, while other items, chars and supporters get one add
	/// call per unit. A qty of 0 still returns true with nothing added.
	/// </summary>
	public bool addItemCharSupporter(string type, int itemOrCharInfoId, int quality, int qty) {
		Inventory inv = Inventory.mainInstance;
		
		if(type == "item") {
			InvItemInfo invItemInfo = inv.invItemInfoRes.getItemInfo(itemOrCharInfoId);
			if(invItemInfo != null) {
				if(InvItemInfo.isQtyItem(invItemInfo.itemClass)) {
					inv.addInvItemQty(invItemInfo, qty, quality, true);
				} else {
					for(int i=0; i<qty; i++) {
						inv.addInvItemQty(invItemInfo, 1, quality, true);
					}
				}
				return true;
			}
		} else if(type == "char") {
			CharInfo charInfo = inv.charInfoRes.getCharInfo(itemOrCharInfoId);
			if(charInfo != null) {
				for(int i=0; i<qty; i++) {
					inv.addCharAttrib(charInfo, quality, 1, true);
				}
				return true;
			}
		} else if(type == "supporter") {
			SupporterInfo supporterInfo = inv.supporterInfoRes.getSupporterInfo(itemOrCharInfoId);
			if(supporterInfo != null) {
				for(int i=0; i<qty; i++) {
					inv.addSupporterAttrib(supporterInfo, quality, true);
				}
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Loader callback: a failed load leaves the cache null, and requestUpdateAchievementQuest then
	/// logs an error.
	/// </summary>
	private void loadResourceAchievementResult(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList) {
		if(result) {
			_achievementQuestData = (GameAchievementQuestData)loadAchievementDataList["achievementQuest"];
		}
	}

	/// <summary>
	/// Adds qty to the ownership counter, which is looked up by category 1 for "CHAR" or 2 for
	/// "SUPPORTER" plus the info id. These type strings are uppercase, unlike those in
	/// addItemCharSupporter; any other string changes nothing but still saves.
	/// </summary>
	public void updateAchievementOwnCharSupporter(string type, int charInfoId, int qty) {
		if(type == "CHAR") {
			AchievementOwnCharSupporter achievementOwnCharSupporter = Inventory.mainInstance.getAchievementOwnCharSupporter(1, charInfoId);
			achievementOwnCharSupporter._counter += qty;
		} else if(type == "SUPPORTER") {
			AchievementOwnCharSupporter achievementOwnCharSupporter = Inventory.mainInstance.getAchievementOwnCharSupporter(2, charInfoId);
			achievementOwnCharSupporter._counter += qty;
		}
		Inventory.mainInstance.saveGame();
	}

	/// <summary>
	/// Runs as a coroutine because the quest table may need loading first, so the counters may
	/// change only after this call returns.
	/// </summary>
	public void updateAchievementQuest(string type, int value1, int value2) {
		StartCoroutine(requestUpdateAchievementQuest(type, value1, value2));
	}
	private IEnumerator requestUpdateAchievementQuest(string type, int value1, int value2) {
		if(_achievementQuestData == null) {
			// Waits for the loader coroutine, whose result callback fills _achievementQuestData.
			yield return StartCoroutine(ResourceLoader.loadResourceAchievement(loadResourceAchievementResult));
		}
		if(_achievementQuestData == null) {
			Debug.Log("Error requestUpdateAchievementQuest");
			yield return true;
			yield break;
		}
		List<GameAchievementQuestData.Data> questList = new List<GameAchievementQuestData.Data>();
		// Level and rank quests store the current value rather than adding to it, capped at the
		// requirement. For example, value1 12 with reqCounter 10 gives 10; value2 is not used.
		if(type == "KING_LEVEL_GE" || type == "RANK_GE") {
			foreach(GameAchievementQuestData.Data data in _achievementQuestData._dataList) {
				if(data._type == type) {
					questList.Add(data);
				}
			}
			foreach(GameAchievementQuestData.Data data in questList) {
				AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(data._id);
				achievementQuest._counter = Mathf.Min(value1, data._reqCounter);
			}
		} else if(type == "QUALITY_CHAR_GE") {
			// Quality quests match every definition whose reqValue is at most value1 and add
			// value2 to each, capped at the requirement. For example, counter 3 plus value2 2 with
			// reqCounter 4 gives 4.
			foreach(GameAchievementQuestData.Data data in _achievementQuestData._dataList) {
				if(data._type == type && value1 >= data._reqValue) {
					questList.Add(data);
				}
			}
			foreach(GameAchievementQuestData.Data data in questList) {
				AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(data._id);
				achievementQuest._counter = Mathf.Min((achievementQuest._counter + value2), data._reqCounter);
			}
		} else if(type == "FINISH_STAGE") {
			// Stage quests match only definitions whose reqValue equals value1 exactly; value2 is
			// added with the same cap.
			foreach(GameAchievementQuestData.Data data in _achievementQuestData._dataList) {
				if(data._type == type && value1 == data._reqValue) {
					questList.Add(data);
				}
			}
			foreach(GameAchievementQuestData.Data data in questList) {
				AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(data._id);
				achievementQuest._counter = Mathf.Min((achievementQuest._counter + value2), data._reqCounter);
			}
		}
		// Saves even when the type matched no quest.
		Inventory.mainInstance.saveGame();
	}

	/// <summary>
	/// Login gifts run in 14-day windows that start at dayLoginStartDate, stored as a short date
	/// string, and end 13 days later. Once today is past the end, the start moves forward by whole
	/// windows and both claim counters reset. For example, 30 days after the start ts.Days is 30,
	/// 30 / 14 is 2, and the new start is the old start plus 28.
	/// </summary>
	public void resetDayLoginStartDate() {
		System.DateTime dayLoginStartDate = System.Convert.ToDateTime(Inventory.mainInstance.dayLoginStartDate);
		System.DateTime dayLoginEndDate = dayLoginStartDate.AddDays(13);
		
		Debug.Log(dayLoginStartDate.ToShortDateString()
		          + "-" + dayLoginEndDate.ToShortDateString()
		          + " " + System.DateTime.Today.ToShortDateString());
		
		if(System.DateTime.Today.Date > dayLoginEndDate.Date) {
			System.TimeSpan ts = System.DateTime.Today.Date - dayLoginStartDate;
			Inventory.mainInstance.dayLoginStartDate = dayLoginStartDate.AddDays((ts.Days / 14) * 14).ToShortDateString();
			Inventory.mainInstance.gotDayLoginGiftCount = 0;
			Inventory.mainInstance.gotPayDayLoginGiftCount = 0;
			dayLoginStartDate = System.Convert.ToDateTime(Inventory.mainInstance.dayLoginStartDate);
			dayLoginEndDate = dayLoginStartDate.AddDays(13);
			Inventory.mainInstance.saveGame();
		}
		
		// Both flags are recomputed on every call: a gift can be claimed when the last claim was
		// on an earlier day. The flags alone are not saved here.
		Inventory.mainInstance.canGotDayLoginGiftFlag = (System.DateTime.Today.Date > Inventory.mainInstance.lastGotDayLoginGiftDate.Date) ? 1 : 0;
		Inventory.mainInstance.canGotPayDayLoginGiftFlag = (System.DateTime.Today.Date > Inventory.mainInstance.lastGotPayDayLoginGiftDate.Date) ? 1 : 0;
	}

	/// <summary>
	/// Grants only when today's flag is set and fewer than 14 gifts were claimed in the window. The
	/// count, date and flag are updated first, so a second call on the same day fails the check.
	/// </summary>
	public void getDayLoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> giftList, GetDayLoginGiftResultDelegate callback) {
		if(Inventory.mainInstance.canGotDayLoginGiftFlag > 0 && Inventory.mainInstance.gotDayLoginGiftCount < 14) {
			Inventory.mainInstance.gotDayLoginGiftCount++;
			Inventory.mainInstance.lastGotDayLoginGiftDate = System.DateTime.Today;
			Inventory.mainInstance.canGotDayLoginGiftFlag = 0;
			
			GameDayLoginGiftData dayLoginGiftData = addGiftListPrice(day, giftList);
			callback(true, "ok", dayLoginGiftData);
			Inventory.mainInstance.saveGame();
		}
	}

	public void getPayDayLoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> giftList, GetPayDayLoginGiftResultDelegate callback) {
		if(Inventory.mainInstance.canGotPayDayLoginGiftFlag > 0 && Inventory.mainInstance.gotPayDayLoginGiftCount < 14) {
			Inventory.mainInstance.gotPayDayLoginGiftCount++;
			Inventory.mainInstance.lastGotPayDayLoginGiftDate = System.DateTime.Today;
			Inventory.mainInstance.canGotPayDayLoginGiftFlag = 0;
			
			// The paid variant also charges 15 goldcoin before granting the gift.
			Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, 15);
			
			GameDayLoginGiftData dayLoginGiftData = addGiftListPrice(day, giftList);
			callback(true, "ok", dayLoginGiftData);
			Inventory.mainInstance.saveGame();
		}
	}

	/// <summary>
	/// day is a 1-based index into giftList; when the list is shorter, it returns null and grants
	/// nothing. Only the first positive resource is granted, checked in the order cash, fame,
	/// goldcoin, exp; the item, char or supporter is granted only when all four are zero.
	/// </summary>
	public GameDayLoginGiftData addGiftListPrice(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> giftList) {
		
		if(giftList.Count < day) {
			return null;
		}
		
		GameDayLoginGiftData gameDayLoginGiftData = (GameDayLoginGiftData)GameDayLoginGiftData.CreateNew();
		gameDayLoginGiftData._data = new GameDayLoginGiftData.Data();
		gameDayLoginGiftData._data._day = day;
		
		GUIGiftStateHandler.ListItemCharSupporterResourceInfo data = giftList[day-1];
		Inventory inv = Inventory.mainInstance;
		
		if(data._cash > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.CASH, data._cash);
		} else if(data._fame > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.FAME, data._fame);
		} else if(data._goldcoin > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, data._goldcoin);
		} else if(data._exp > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.EXP, data._exp);
		} else if(data._itemCharSupporterInfo != null) {
			if(data._itemCharSupporterInfo._isItem) {
				inv.addInvItem(data._itemCharSupporterInfo.ItemData, true);
				InvItemInfo invItemInfo = data._itemCharSupporterInfo.ItemData.itemInfo;
				if(InvItemInfo.isQtyItem(invItemInfo.itemClass)) {
					foreach(InvItemData invItemData in inv.findItemData(invItemInfo)) {
						gameDayLoginGiftData._data._newItemUID = invItemData.itemUniqueId.ToString();
						break;
					}
				} else {
					gameDayLoginGiftData._data._newItemUID = (InvItemData.nextUniqueId - 1).ToString();
				}
			} else if(data._itemCharSupporterInfo._isChar) {
				inv.addCharAttrib(data._itemCharSupporterInfo.CharAttrib.charInfo, data._itemCharSupporterInfo.CharAttrib.quality, -1, true);
				gameDayLoginGiftData._data._newCharUID = (CharAttrib.nextUniqueId - 1).ToString();
			} else if(data._itemCharSupporterInfo._isSupporter) {
				inv.addSupporterAttrib(data._itemCharSupporterInfo.SupporterAttrib.supporterInfo, data._itemCharSupporterInfo.SupporterAttrib.quality, true);
				gameDayLoginGiftData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1).ToString();
			}
		}
		
		return gameDayLoginGiftData;
	}

	/// <summary>
	/// Every positive reward field is granted independently, along with the bag size increase and
	/// at most one item, char or supporter. The quest is then marked as rewarded, the callback runs
	/// and the game is saved.
	/// </summary>
	public void getAchievementQuestReward(GUIChengJiuStateHandler.ListAchievementQuestData data, GetAchievementQuestRewardResultDelegate callback) {
		
		GameAchievementQuestRewardData gameAchievementQuestRewardData = (GameAchievementQuestRewardData)GameAchievementQuestRewardData.CreateNew();
		gameAchievementQuestRewardData._data = new GameAchievementQuestRewardData.Data();
		gameAchievementQuestRewardData._data._achievementId = data._questData._id;

		Inventory inv = Inventory.mainInstance;
		GameAchievementQuestData.Data questData = data._questData;
		if(questData._rewardBagSize > 0) {
			gameAchievementQuestRewardData._data._addedInvSize = questData._rewardBagSize;
			// Bag size grows directly; _addedInvSize keeps its default when the reward is zero.
			inv.invBagSize += questData._rewardBagSize;
		}
		if(questData._rewardGoldcoin > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, questData._rewardGoldcoin);
		}
		if(questData._rewardCash > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.CASH, questData._rewardCash);
		}
		if(questData._rewardFame > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.FAME, questData._rewardFame);
		}
		if(questData._rewardExp > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.EXP, questData._rewardExp);
		}

		if(data._itemCharSupporterInfo != null) {
			if(data._itemCharSupporterInfo._isItem) {
				inv.addInvItem(data._itemCharSupporterInfo.ItemData, true);
				InvItemInfo invItemInfo = data._itemCharSupporterInfo.ItemData.itemInfo;
				if(InvItemInfo.isQtyItem(invItemInfo.itemClass)) {
					foreach(InvItemData invItemData in inv.findItemData(invItemInfo)) {
						gameAchievementQuestRewardData._data._newItemUID = invItemData.itemUniqueId.ToString();
						break;
					}
				} else {
					gameAchievementQuestRewardData._data._newItemUID = (InvItemData.nextUniqueId - 1).ToString();
				}
			} else if(data._itemCharSupporterInfo._isChar) {
				inv.addCharAttrib(data._itemCharSupporterInfo.CharAttrib.charInfo, data._itemCharSupporterInfo.CharAttrib.quality, -1, true);
				gameAchievementQuestRewardData._data._newCharUID = (CharAttrib.nextUniqueId - 1).ToString();
			} else if(data._itemCharSupporterInfo._isSupporter) {
				inv.addSupporterAttrib(data._itemCharSupporterInfo.SupporterAttrib.supporterInfo, data._itemCharSupporterInfo.SupporterAttrib.quality, true);
				gameAchievementQuestRewardData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1).ToString();
			}
		}

		AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(gameAchievementQuestRewardData._data._achievementId);
		achievementQuest._gotReward = 1;
		
		callback(true, "ok", gameAchievementQuestRewardData._data._achievementId, gameAchievementQuestRewardData);
		Inventory.mainInstance.saveGame();
	}
	
	/// <summary>
	/// Credits a completed store purchase by matching productIdentifier against the catalog. An
	/// unknown product calls back with false and 0 without changing anything.
	/// </summary>
	public void purchaseResult(string productIdentifier, List<GameItemmallData.Data> itemmallDataList, validateItemmallResultDelegate callback) {
		
		GameItemmallData.Data thisItemmallData = null;
		foreach(GameItemmallData.Data data in itemmallDataList) {
			if(data._productIdentifier == productIdentifier) {
				thisItemmallData = data;
				break;
			}
		}
		
		if(thisItemmallData == null) {
			callback(false, productIdentifier, 0);
			return;
		}

		Inventory inv = Inventory.mainInstance;
		
		int doubleGain = 1;
		if(thisItemmallData._enableDoubleGain > 0) {
			doubleGain = 2;
			
			// The first purchase of a double-gain product pays double: if its id is not yet in
			// purchasedItemmallArray, the multiplier stays 2. For example, _addCash 100 gives 200
			// the first time and 100 afterwards. _id must parse as an int.
			foreach(int purchasedId in inv.purchasedItemmallArray) {
				if(purchasedId == int.Parse(thisItemmallData._id)) {
					doubleGain = 1;
					break;
				}
			}
		}

		// The id is recorded only on a doubled purchase, which is what limits the bonus to once
		// per product.
		if(doubleGain == 2) {
			inv.purchasedItemmallArray.Add(int.Parse(thisItemmallData._id));
		}
		
		if(thisItemmallData._addCash > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.CASH, thisItemmallData._addCash * doubleGain);
		}
		if(thisItemmallData._addGoldcoin > 0) {
			inv.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, thisItemmallData._addGoldcoin * doubleGain);
		}

		// Here the save happens before the callback, the opposite order to buyItemmall.
		Inventory.mainInstance.saveGame();
		
		// The third argument is a 1 or 0 flag for the bonus, not the multiplier that was applied.
		callback(true, productIdentifier, (doubleGain == 2) ? 1 : 0);
	}
}
