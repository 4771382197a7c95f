/*
 * Shows the stages of a chosen chapter so the player can quick-play them ("taoFa") or reset their
 * quick-play counts, and switches between an experience panel and a fame panel. init gathers the
 * panel groups, caches the stage table and fills the list for chapter 0. enterState subscribes to
 * the connection result events and leaveState unsubscribes them. Button presses check
 * requirements, then either show an error popup, send a command when online, or apply the change
 * locally. The local path reports through the same result methods that the server events call.
 * onDummyDrawComponent draws each stage row from _displayStageInfo, which selectChapter rebuilds.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIRenWuStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Size of _expGroup. changeMode loops up to this count, so it must equal the number of groups
	/// that init fills.
	/// </summary>
	private int EXP_GROUP_COUNT = 4;

	private GUIMain.GUIComponentGroup _chapterGroup;
	private GUIMain.GUIComponent _chapterGroupListItem;

	private GUIMain.GUIComponentGroup _stageGroup;
	private GUIMain.GUIComponent _stageGroupListItem;

	private StageInfo[] _stageInfoArray;
	/// <summary>
	/// Stages of the selected chapter with hardMode 0, in table order. A list index here is the row
	/// index of the stage scroll group, which the button and draw handlers rely on.
	/// </summary>
	private List<StageInfo> _displayStageInfo;
	/// <summary>
	/// The chapter used for resetting quick-play counts and for asking when the next reset is
	/// allowed.
	/// </summary>
	private int _selectedChapterNameId;
	private StageInfo _selectedStageInfo;

	private GUIMain.GUIComponentGroup _fameGroup;
	private GUIMain.GUIComponentGroup[] _expGroup;

	/// <summary>
	/// Holds GUI.color while row text is drawn in black, so the earlier color can be restored
	/// afterwards.
	/// </summary>
	private Color _oldColor;

	public GUIRenWuStateHandler()
	{
	}

	public override void init()
	{
		_displayStageInfo = new List<StageInfo>();

		_fameGroup = GUIMain.Instance.getGUIComponentGroup("renWuShengWang");
		_expGroup = new GUIMain.GUIComponentGroup[EXP_GROUP_COUNT];
		_expGroup[0] = GUIMain.Instance.getGUIComponentGroup("renWuExpA");
		_expGroup[1] = GUIMain.Instance.getGUIComponentGroup("renWuExpVScroll");
		_expGroup[2] = GUIMain.Instance.getGUIComponentGroup("renWuExpHScroll");
		_expGroup[3] = GUIMain.Instance.getGUIComponentGroup("renWuExpB");

		// The horizontal scroll group lists chapters and the vertical one lists stages. The
		// chapter button template fetched here gets its textures swapped per item while drawing.
		_chapterGroup = _expGroup[2];
		_chapterGroupListItem = GUIMain.Instance.getGUIComponent(_chapterGroup, "btnStageCategory");
		_stageGroup = _expGroup[1];

		_stageInfoArray = Inventory.mainInstance.stageInfoRes.stageInfoArray;

		// This must stay last, because selectChapter uses _stageGroup and _stageInfoArray assigned
		// above.
		selectChapter(0);
	}

	public override string getName()
	{
		return "RenWu";
	}

	public override void leaveState()
	{
		// Removes the handlers added in enterState, so results arriving while this screen is
		// inactive are not handled here.
		setGameConnectionEventHandler(false);
	}

	public override void enterState(EnterStateParam param)
	{
		setGameConnectionEventHandler(true);
		
		// Each entry starts on the experience panel, whatever panel was shown before.
		changeMode(1);
	}

	public void setGameConnectionEventHandler(bool flag)
	{
		// Without a connection event instance nothing is subscribed or removed.
		if (GameConnectionEvent.Instance == null)
		{
			return;
		}
		
		if (flag)
		{
			GameConnectionEvent.Instance.resetQuickPlayEvent += resetQuickPlayResult;
			GameConnectionEvent.Instance.startStageQuickPlayEvent += startStageQuickPlayResult;
		}
		else
		{
			GameConnectionEvent.Instance.resetQuickPlayEvent -= resetQuickPlayResult;
			GameConnectionEvent.Instance.startStageQuickPlayEvent -= startStageQuickPlayResult;
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		// Returns true when the press is handled. Every press in "renWuExpA" counts as handled,
		// even if it is not btnRestart.
		if (groupName == "renWuA")
		{
			if (componentName == "radExp")
			{
				changeMode(1);
				return true;
			}
			else if (componentName == "radFame")
			{
				changeMode(2);
				return true;
			}
		}
		else if (groupName == "renWuExpA")
		{
			if (componentName == "btnRestart")
			{
				resetStageQuickPlayCount();
			}
			return true;
		}
		else if (groupName == "renWuExpVScroll")
		{
			if (componentName == "btnTaoFa")
			{
				// The row index is checked against the displayed stages before indexing, so a
				// stale row does nothing.
				if (listItemIndex >= 0 && listItemIndex < _displayStageInfo.Count)
				{
					StageInfo selectedStageInfo = _displayStageInfo[listItemIndex];
					taoFa(selectedStageInfo);
				}
				return true;
			}
		}

		return false;
	}

	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentName = component._name;

		if (componentName == "btnStageCategory")
		{
			selectChapter(listItemIndex);
		}
		
		// Always returns false, even after changing chapter.
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect r = component._rect;

		if (groupName == "renWuExpHScroll")
		{
			if (componentName == "dummySetBg")
			{
				// The dummy's texture list holds two textures per chapter. For example, item 2
				// uses entries 4 and 5, which are copied into the chapter button template before
				// that item is drawn.
				if (listItemIndex * 2 + 1 < component._texture2DList.Length)
				{
					_chapterGroupListItem._texture2DList[0] = component._texture2DList[listItemIndex * 2];
					_chapterGroupListItem._texture2DList[1] = component._texture2DList[listItemIndex * 2 + 1];
				}
				return true;
			}
		}
		else if (groupName == "renWuExpVScroll")
		{
			if (listItemIndex < 0 || listItemIndex >= _displayStageInfo.Count)
			{
				return false;
			}

			// The component rect describes the first row. It is shifted by the row index times the
			// per-item delta; for example, row 3 with delta Y 40 moves down 120.
			r.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			r.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			if (componentName == "playCountBar")
			{
				StageInfo si = _displayStageInfo[listItemIndex];
				if (si.reqQuickPlayLimit > 0)
				{
					StageProgress sp = Inventory.mainInstance.getStageProcess(si.stageId);
					int quickPlayCount = sp != null ? sp.quickPlayCount : 0;
					Rect r2 = r;
					// The bar width is scaled by count over limit in integer math, multiplying
					// first. For example, count 3, limit 5 and width 200 give 600 / 5 = 120. The
					// group clips the texture to that width.
					r2.width = quickPlayCount * r2.width / si.reqQuickPlayLimit;
					GUI.BeginGroup(r2);
					// Inside BeginGroup coordinates are relative to the group, so the texture is
					// drawn from its origin at the full rect size and only the clipped part shows.
					r.x = r.y = 0;
					GUI.DrawTexture(r, component._texture2DList[0]);
					GUI.EndGroup();
				}
				return true;
			}

			_oldColor = GUI.color;
			GUI.color = Color.black;
			
			bool stop = false;
			if (componentName == "index")
			{
				// Row numbers are shown starting at 1.
				GUI.Label(r, (listItemIndex + 1).ToString());
				stop = true;
			}
			else if (componentName == "name")
			{
				int stageNameId = _displayStageInfo[listItemIndex].stageNameId;
				string stageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageNameId);
				GUI.Label(r, stageName);
				stop = true;
			}
			else if (componentName == "reqLevel")
			{
				GUI.Label(r, _displayStageInfo[listItemIndex].reqKingLevel.ToString());
				stop = true;
			}
			else if (componentName == "reqEnergy")
			{
				GUI.Label(r, _displayStageInfo[listItemIndex].payBattleEnergy.ToString());
				stop = true;
			}
			else if (componentName == "prize")
			{
				StageInfo si = _displayStageInfo[listItemIndex];
				// Each reward is paired by position with the attribute text id in the next array.
				// Rewards of zero or less are skipped, and each shown label moves right by one
				// rect width.
				int[] rewards = new int[] {si.quickPlayRewardFame, si.quickPlayRewardExp, si.quickPlayRewardCash, si.quickPlayRewardGoldcoin, si.quickPlayRewardBattleEnergy, si.quickPlayRewardVersusEnergy};
				int[] rewardStrId = new int[] {4, 7, 8, 9, 11, 10};
				for (int i = 0; i < rewards.Length; i++)
				{
					if (rewards[i] > 0)
					{
						GUI.Label(r, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, rewardStrId[i]) + ": " + rewards[i].ToString(), GUIMain._middleLeftLabel);
						r.x += r.width;
					}
				}
				stop = true;
			}
			else if (componentName == "playCountNum")
			{
				StageInfo si = _displayStageInfo[listItemIndex];
				if (si.reqQuickPlayLimit > 0)
				{
					StageProgress sp = Inventory.mainInstance.getStageProcess(si.stageId);
					int quickPlayCount = sp != null ? sp.quickPlayCount : 0;
					// Integer percentage; for example, 3 plays of a 5 limit shows "60%".
					GUI.Label(r, (quickPlayCount * 100 / si.reqQuickPlayLimit).ToString() + "%");
				}
				stop = true;
			}

			GUI.color = _oldColor;
			return stop;
		}

		return false;
	}

	/// <summary>
	/// 切换模式
	/// </summary>
	/// <param name="mode">模式</param>
	private void changeMode(int mode)
	{
		// Mode 1 shows the experience groups and mode 2 the fame group. Any other value hides all
		// of them.
		bool expMode = (mode == 1);
		bool prestigeMode = (mode == 2);

		for (int i = 0; i < EXP_GROUP_COUNT; i++)
		{
			_expGroup[i]._visible = expMode;
		}

		_fameGroup._visible = prestigeMode;
	}

	/// <summary>
	/// 选择章节
	/// </summary>
	/// <param name="chapterNameId">章节名Id</param>
	private void selectChapter(int chapterNameId)
	{
		GUIMain.Instance.resetScrollPos(_stageGroup);
		_displayStageInfo.Clear();

		int numStage = _stageInfoArray.Length;
		for (int i = 0; i < numStage; i++)
		{
			StageInfo si = _stageInfoArray[i];
			// Skips null entries and keeps only stages of this chapter with hardMode 0.
			if (si != null && si.chapterNameId == chapterNameId && si.hardMode == 0)
			{
				_displayStageInfo.Add(si);
			}
		}

		_selectedChapterNameId = chapterNameId;
		if (_displayStageInfo.Count > 0)
		{
			_selectedStageInfo = _displayStageInfo[0];
		}

		// Sets the stage list's row count, which bounds the listItemIndex values the handlers
		// receive.
		_stageGroup._listItemDetail._curItemCount = _displayStageInfo.Count;
		GUIMain.Instance.resetScrollPos(_stageGroup);
	}

	private void taoFa(StageInfo stageInfo)
	{
		// A negative code means the stage cannot be quick-played. -1 opens the chargeEnergy popup
		// with this handler, so onPopupButtonPressed receives the choice. Other negative codes
		// show error popups with no handler.
		int requirementResult = Inventory.mainInstance.isStageRequirementPassQuickPlay(stageInfo);
		PopupInfo pi;
		if (requirementResult < 0)
		{
			if (requirementResult == -1) // 挑战值不足
			{
				pi = PopupInfo.Create(this, "chargeEnergy", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 46), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
				return;
			}
			else if (requirementResult == -2)
			{
				pi = PopupInfo.Create(null, "Error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 8), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
				return;
			}
			else if (requirementResult == -4) // 前置关卡没打过
			{
				// For -4, the prerequisite stage is looked up by reqStageId and its name is
				// formatted into the message.
				StageInfo requiredStageInfo = Inventory.mainInstance.stageInfoRes.getStage(stageInfo.reqStageId);
				int requiredStageNameId = requiredStageInfo.stageNameId;
				string requiredStageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, requiredStageNameId);
				pi = PopupInfo.Create(null, "Error", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 9), requiredStageName), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
				return;
			}
			else if (requirementResult == -5)
			{
				pi = PopupInfo.Create(null, "Error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 17), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
				return;
			}
			else
			{
				pi = PopupInfo.Create(null, "Error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 10), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
				return;
			}
		}

		// Online, the result arrives later through startStageQuickPlayEvent. Offline, the cost is
		// paid, rewards are granted and every battle character found gains the quick-play
		// experience. Progress is then updated and the result method is called directly, as the
		// event would.
		if (GameConfig.OnlineMode)
		{
			GameStartStageQuickPlayCmd startStageQuickPlayCmd = new GameStartStageQuickPlayCmd();
			startStageQuickPlayCmd._stageInfoId = stageInfo.stageId;
			GameConnectionEvent.Instance.excuteCmd(startStageQuickPlayCmd);
		}
		else
		{
			Inventory.mainInstance.payStageRequirement(stageInfo);
			Inventory.mainInstance.gainStageRewardQuickPlay(stageInfo);
			int rewardAllBattleCharExp = stageInfo.quickPlayRewardExp;
			if (rewardAllBattleCharExp > 0)
			{
				foreach(string uniqueId in Inventory.mainInstance.battleCharUniqueIds)
				{
					CharAttrib ca = Inventory.mainInstance.getCharAttrib(uniqueId);
					if (ca != null)
					{
						ca.gainExp(rewardAllBattleCharExp);
					}
				}
			}
			
			Inventory.mainInstance.updateStageProgress(stageInfo.stageId, false, false, 0, 0, 0, true);
			
			startStageQuickPlayResult(true, stageInfo.stageId);
		}
	}
	
	/// <summary>
	/// On success, builds one "name    + amount" line per positive reward, joined by newlines;
	/// experience 50 and cash 100 give two lines. It saves only offline and shows nothing if the
	/// result is false or the stage is not found.
	/// </summary>
	private void startStageQuickPlayResult(bool result, int stageInfoId)
	{
		if (result)
		{
			StageInfo si = Inventory.mainInstance.stageInfoRes.getStage(stageInfoId);
			if (si != null)
			{
				int[] rewards = new int[] {si.quickPlayRewardFame, si.quickPlayRewardExp, si.quickPlayRewardCash, si.quickPlayRewardGoldcoin, si.quickPlayRewardBattleEnergy, si.quickPlayRewardVersusEnergy};
				int[] rewardStrId = new int[] {4, 7, 8, 9, 11, 10};
				string text = string.Empty;
				for (int i = 0; i < rewards.Length; i++)
				{
					if (rewards[i] > 0)
					{
						if (text != string.Empty) { text += "\n"; }
						text += TextResLang.get(GameConfig.TextResGroupEnum.Attribute, rewardStrId[i]) + "    + " + rewards[i].ToString();
					}
				}

				if (!GameConfig.OnlineMode)
				{
					Inventory.mainInstance.saveGame();
				}

				PopupInfo pi = PopupInfo.Create(null, "quickPlayTaoFa", text, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
			}
		}
	}

	private void resetStageQuickPlayCount()
	{
		PopupInfo pi = null;

		// Called with true here and with false after the player confirms. Code 1 opens a
		// confirmation popup routed to onPopupButtonPressed, -3 and -4 go straight to the failure
		// display, and other codes show nothing.
		int resultCode = Inventory.mainInstance.resetStageQuickPlayCount(_selectedChapterNameId, true);
		if (resultCode == 1)
		{
			pi = PopupInfo.Create(this, "resetQuickPlay", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 27), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(pi);
		}
		else if (resultCode == -3)
		{
			resetQuickPlayResult(false, "-3");
		}
		else if (resultCode == -4)
		{
			resetQuickPlayResult(false, "-4");
		}
	}

	/// <summary>
	/// Called by the server event and locally with the same status strings. Success shows a timed
	/// popup. "-3" formats the time until the next reset as days, hours, minutes and seconds, "-4"
	/// shows another message, and any other failure code shows nothing.
	/// </summary>
	private void resetQuickPlayResult(bool result, string statusCode)
	{
		PopupInfo pi = null;

		if (result)
		{
			pi = PopupInfo.Create(null, "resetQuickPlayResult", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 29), PopupType.TIMED_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(pi);
		}
		else
		{
			if (statusCode == "-3")
			{
				System.TimeSpan ts = Inventory.mainInstance.nextResetStageAvailableTime(_selectedChapterNameId);
				pi = PopupInfo.Create(null, "resetQuickPlayResult", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 28), ts.Days, ts.Hours, ts.Minutes, ts.Seconds), PopupType.TIMED_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
			}
			else if (statusCode == "-4")
			{
				pi = PopupInfo.Create(null, "resetQuickPlayResult", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 30), PopupType.TIMED_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(pi);
			}
		}
	}

	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		// Handles only the two popup ids this handler creates and returns false for any other.
		if (popupId == "resetQuickPlay")
		{
			if (buttonType == PopupButtonType.OK)
			{
				if (GameConfig.OnlineMode)
				{
					GameResetQuickPlayCmd resetQuickPlayCmd = new GameResetQuickPlayCmd();
					resetQuickPlayCmd._chapterNameId = _selectedChapterNameId;
					GameConnectionEvent.Instance.excuteCmd(resetQuickPlayCmd);
				}
				else
				{
					// Offline the reset is applied to the selected chapter and the game is saved
					// only when the code is positive.
					int resultCode = Inventory.mainInstance.resetStageQuickPlayCount(_selectedChapterNameId, false);
					if (resultCode > 0)
					{
						Inventory.mainInstance.saveGame();
					}
				}
			}

			return true;
		}
		else if (popupId == "chargeEnergy")
		{
			if (buttonType == PopupButtonType.OK)
			{
				// Confirming the energy popup attaches the shop state handler to the same game
				// object and switches to it, passing the popup id as its string parameter.
				GUIStateHandler guiStateHandler = attachComponentTo<GUIShangChengStateHandler>(gameObject);
				EnterStateStringParam param = new EnterStateStringParam();
				param._stringParam = popupId;
				GUIMainEventHandler.Instance.updateState(guiStateHandler, param);
			}
			
			return true;
		}
		
		return false;
	}
}
