/*
 * Shows the achievement quests in a scroll list and claims their rewards. On enterState it hooks
 * the connection's load and reward events (online only) and asks for the list, either as a command
 * to the server or from the offline resource loader; both routes end in loadAchievementResult.
 * That method rebuilds _displayList, sorted by _sortOrder, and resizes the scroll group. getReward
 * sends a claim, and getAchievementQuestRewardResult marks the quest as rewarded in the list and
 * shows a popup. While an online claim is waiting for its answer, _waitReward blocks further
 * claims. Drawing reads _displayList by list item index, and leaveState unhooks the events.
 */
using System.Collections.Generic;
using UnityEngine;

// The achievements: each quest with its progress and reward; a reached one gives its reward once.
public class GUIChengJiuStateHandler : GUIStateHandler
{
	/// <summary>
	/// One row of the list: the quest and, when it gives an item, general or strategist, that
	/// reward prepared for drawing (null otherwise).
	/// </summary>
	public class ListAchievementQuestData
	{
		public GameAchievementQuestData.Data _questData;
		public ItemCharSupporterInfo _itemCharSupporterInfo;
	}

	private GUIMain.GUIComponentGroup _chengJiuScrollGroup;
	private List<ListAchievementQuestData> _displayList;
	/// <summary>
	/// True while an online reward claim is out; it is cleared by any result and on entering the
	/// state.
	/// </summary>
	private bool _waitReward;

	public override void init()
	{
		_displayList = new List<ListAchievementQuestData>();
		_chengJiuScrollGroup = GUIMain.Instance.getGUIComponentGroup("chengJiuScroll");
	}

	public override string getName()
	{
		return "ChengJiu";
	}

	void setGameConnectionEventHandler(bool flag)
	{
		// Offline there are no server events to hook, because the results arrive through the
		// callbacks passed to OfflineManager.
		if (!GameConfig.OnlineMode)
			return;

		if (flag)
		{
			GameConnection.loadAchievementEvent += loadAchievementResult;
			if (GameConnectionEvent.Instance != null)
			{
				GameConnectionEvent.Instance.getAchievementQuestRewardEvent += getAchievementQuestRewardResult;
			}
		}
		else
		{
			GameConnection.loadAchievementEvent -= loadAchievementResult;
			if (GameConnectionEvent.Instance != null)
			{
				GameConnectionEvent.Instance.getAchievementQuestRewardEvent -= getAchievementQuestRewardResult;
			}
		}
	}

	public override void enterState(EnterStateParam param)
	{
		setGameConnectionEventHandler(true);
		// Reset on entry, because an answer that arrives after leaving the state finds its handler
		// removed and would otherwise leave claims blocked.
		_waitReward = false;
		loadAchievement();
	}

	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
	}

	void loadAchievement()
	{
		if (GameConfig.OnlineMode)
		{
			GameConnectionEvent.Instance.excuteCmd(new GameLoadAchievementCmd());
		}
		else
		{
			OfflineManager.Instance.ResourceLoader.loadAchievement(loadAchievementResult);
		}
	}

	// offline the quests come with no progress: the player's own counters are in the inventory.
	public void loadAchievementResult(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList)
	{
		// The list is cleared first, so a failed load shows an empty list instead of old rows.
		_displayList.Clear();

		if (result)
		{
			GameAchievementQuestData questData = (GameAchievementQuestData)loadAchievementDataList["achievementQuest"];
			foreach (GameAchievementQuestData.Data data in questData._dataList)
			{
				// Offline, the quest data object itself is overwritten with the counter and reward
				// flag of the inventory's record for the same id.
				if (!GameConfig.OnlineMode)
				{
					AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(data._id);
					data._counter = achievementQuest._counter;
					data._gotReward = achievementQuest._gotReward;
				}

				ListAchievementQuestData listData = new ListAchievementQuestData();
				listData._questData = data;
				// Only a positive id means a thing is given; rewards made only of resources leave
				// _itemCharSupporterInfo null.
				if (data._rewardItemCharSupporterId > 0)
				{
					listData._itemCharSupporterInfo = GUIShangChengStateHandler.createItemCharSupporter(data._rewardItemCharSupporterType, data._rewardItemCharSupporterId, data._quality, data._qty);
				}
				_displayList.Add(listData);
			}
			// Sorted ascending by _sortOrder, whatever order the data came in.
			_displayList.Sort((a, b) => a._questData._sortOrder.CompareTo(b._questData._sortOrder));
		}

		// The scroll group draws as many rows as _displayList holds, so a failed load leaves it
		// with zero rows.
		_chengJiuScrollGroup._listItemDetail._curItemCount = _displayList.Count;
		GUIMain.Instance.fixScrollPos(_chengJiuScrollGroup, true);
	}

	public static bool canGetReward(GameAchievementQuestData.Data questData)
	{
		// Claimable when the reward has not been taken (_gotReward is 0) and the counter has
		// reached the requirement: a counter of 5 against a requirement of 5 qualifies, 4 does
		// not, and 7 does.
		return questData._gotReward == 0 && questData._counter >= questData._reqCounter;
	}

	public void getReward(ListAchievementQuestData data)
	{
		// Presses are ignored while a claim is out or when the quest is not claimable, so the same
		// quest cannot be sent twice from this screen.
		if (_waitReward || !canGetReward(data._questData))
		{
			return;
		}

		if (GameConfig.OnlineMode)
		{
			// The flag is set before sending, so further presses are ignored until the answer
			// comes in.
			_waitReward = true;
			GameGetAchievementQuestRewardCmd cmd = new GameGetAchievementQuestRewardCmd();
			cmd._achievementId = data._questData._id;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			// Offline no flag is set; the result is passed to the same handler through the
			// callback.
			OfflineManager.Instance.getAchievementQuestReward(data, getAchievementQuestRewardResult);
		}
	}

	public void getAchievementQuestRewardResult(bool result, string statusCode, int achievementId, GameAchievementQuestRewardData achievementQuestRewardData)
	{
		// The flag is cleared on every answer, success or failure, so the player can try again
		// after a failure.
		_waitReward = false;

		PopupInfo popupInfo;
		if (result)
		{
			// Every row with the returned id is marked, so on the next draw the claim button
			// disappears and the rewarded mark shows.
			foreach (ListAchievementQuestData data in _displayList)
			{
				if (data._questData._id == achievementId)
				{
					data._questData._gotReward = 1;
				}
			}
			popupInfo = PopupInfo.Create(null, "getAchievementReward", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 150),
			                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
		}
		else
		{
			popupInfo = PopupInfo.Create(null, "getAchievementReward", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 131),
			                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
		}
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		if (groupName == "chengJiuA")
		{
			if (componentName == "btnBack")
			{
				GUIMainEventHandler.Instance.updateState((GUIStateHandler)attachComponentTo<GUIMainStateHandler>(gameObject));
				return true;
			}
		}
		else if (groupName == "chengJiuScroll")
		{
			// Only rows that exist in _displayList can be claimed.
			if (componentName == "btnGetReward" && listItemIndex < _displayList.Count)
			{
				getReward(_displayList[listItemIndex]);
				return true;
			}
		}

		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;

		if (groupName == "chengJiuA")
		{
			if (componentName == "point")
			{
				GUI.Label(rect, Inventory.mainInstance.totalAchievementPoint.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
		}
		else if (groupName == "chengJiuScroll")
		{
			// Rows past the end of the list count as drawn but show nothing.
			if (listItemIndex >= _displayList.Count)
			{
				return true;
			}
			// Component rects describe the first row; each later row is offset by its index times
			// the group's per-row delta, so row 2 with a deltaY of 80 moves down 160.
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

			ListAchievementQuestData data = _displayList[listItemIndex];
			GameAchievementQuestData.Data questData = data._questData;
			if (componentName == "name")
			{
				GUI.Label(rect, questData._name ?? string.Empty, GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "counter")
			{
				// The shown count is capped at the requirement, so a counter of 12 against 10
				// shows 10/10.
				GUI.Label(rect, Mathf.Min(questData._counter, questData._reqCounter).ToString() + "/" + questData._reqCounter.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			if (componentName == "reward")
			{
				GUI.Label(rect, getRewardText(data), GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "icon")
			{
				if (data._itemCharSupporterInfo != null)
				{
					// The frame is drawn first, then the reward icon inset by 3 pixels at a fixed
					// size of 62x62.
					GUI.DrawTexture(rect, component._texture2DList[0]);
					rect.x += 3;
					rect.y += 3;
					rect.width = 62;
					rect.height = 62;
					GUI.DrawTexture(rect, data._itemCharSupporterInfo.getDisplayIcon());
				}
				return true;
			}
			if (componentName == "btnGetReward")
			{
				// The button is drawn only while the reward can be claimed, and a press is passed
				// to GUIMain.Instance.onButtonPressed with this row's index.
				if (canGetReward(questData))
				{
					GUIStyle style = GUIMain.Instance.getGUIStyle();
					style.normal.background = component._texture2DList[0];
					style.active.background = component._texture2DList[1];
					if (GUI.Button(rect, string.Empty, style))
					{
						GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
					}
				}
				return true;
			}
			if (componentName == "gotReward")
			{
				if (questData._gotReward > 0)
				{
					GUI.DrawTexture(rect, component._texture2DList[0]);
				}
				return true;
			}
		}

		return false;
	}

	// the reward in words: points, resources and the thing given.
	public static string getRewardText(ListAchievementQuestData data)
	{
		GameAchievementQuestData.Data questData = data._questData;
		List<string> parts = new List<string>();
		// The four resource rewards are matched by position with the attribute text ids that label
		// them; amounts of zero or less are left out.
		int[] values = new int[] {questData._rewardCash, questData._rewardGoldcoin, questData._rewardFame, questData._rewardExp};
		int[] attributeIds = new int[] {8, 9, 4, 7};
		for (int i = 0; i < values.Length; i ++)
		{
			if (values[i] > 0)
			{
				parts.Add(TextResLang.get(GameConfig.TextResGroupEnum.Attribute, attributeIds[i]) + " " + values[i].ToString());
			}
		}
		if (questData._rewardBagSize > 0)
		{
			parts.Add(TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 12) + " " + questData._rewardBagSize.ToString());
		}
		if (data._itemCharSupporterInfo != null)
		{
			// A quantity suffix is added only above one, so a quantity of 3 gives " x3".
			parts.Add(data._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance) + (questData._qty > 1 ? " x" + questData._qty.ToString() : string.Empty));
		}
		// The parts are joined with ", "; a quest with no rewards gives an empty string.
		return string.Join(", ", parts.ToArray());
	}
}
