/*
 * Runs the king status screen, which has a king-detail tab and a battle-detail tab. init is called
 * once. Each enterState call then records which state opened the screen, subscribes to the online
 * rank and salary result events, and caches star counts and team totals; leaveState removes those
 * subscriptions. onButtonPressed switches tabs, goes back, or checks whether salary or a rank-up
 * is allowed, then either sends an online command or applies the change locally and saves. Either
 * way, success ends in the upRankResult or takeSalaryResult popup. onDummyDrawComponent draws
 * every named label of both groups from the inventory or from the cached values.
 */
using UnityEngine;

public class GUIKingStateHandler : GUIStateHandler {
	/// <summary>
	/// Selects which detail group is visible. Only init resets it, so the last chosen tab is
	/// restored when the screen is entered again.
	/// </summary>
	public enum Mode
	{
		KING_DETAIL,
		VERSUS_DETAIL,
	}
	
	GUIMain.GUIComponentGroup _kingDetailGroup;
	GUIMain.GUIComponentGroup _battleDetailGroup;
	
	
	/// <summary>
	/// Count of characters and supporters per quality value, where the index is the quality (0..4).
	/// calcStarNum rebuilds these on each enterState, and the AStar/BStar labels read them.
	/// </summary>
	int[] _charStarNum;
	int[] _supporterStarNum;
	
	/// <summary>
	/// Team totals computed once in enterState, so they do not change while the screen stays open.
	/// </summary>
	int _totalAtk;
	int _totalDef;
	int _totalPower;
	
	
	Mode _selectedMode;
	/// <summary>
	/// State to return to when Back is pressed; null makes Back fall through to a newly attached
	/// main state handler.
	/// </summary>
	GUIStateHandler _fromStateHandler = null;
	
	public override void init ()
	{
		_kingDetailGroup = GUIMain.Instance.getGUIComponentGroup("kingDetail");
		_battleDetailGroup = GUIMain.Instance.getGUIComponentGroup("kingBattleDetail");
		
		GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("kingA");
		
		// The help button is hidden unless the configured Android pay method is PAY_360, matching
		// the check in the btnHelp branch.
		GUIMain.GUIComponent component = GUIMain.Instance.getGUIComponent(componentGroup, "btnHelp");
		component._visible = false;
		if(GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_360)
		{
			component._visible = true;
		}
		
		// Five slots, one per quality value; calcStarNum indexes them directly by quality.
		_charStarNum = new int[5];
		_supporterStarNum = new int[5];
		
		_selectedMode = Mode.KING_DETAIL;
	}
	
	void setGameConnectionEventHandler(bool flag)
	{
		// In offline mode no events are used; onButtonPressed calls the result handlers directly
		// instead.
		if(!GameConfig.OnlineMode)
		{
			return;
		}
		
		if(GameConnectionEvent.Instance == null)
		{
			return;
		}
		
		// Handlers are added on enter and removed on leave, so enterState and leaveState must stay
		// paired or each extra enter would add another copy and show duplicate popups.
		if(flag)
		{
			GameConnectionEvent.Instance.upRankEvent += upRankResult;
			GameConnectionEvent.Instance.takeSalaryEvent += takeSalaryResult;
		}
		else
		{
			GameConnectionEvent.Instance.upRankEvent -= upRankResult;
			GameConnectionEvent.Instance.takeSalaryEvent -= takeSalaryResult;
		}
	}
	public override void leaveState ()
	{
		setGameConnectionEventHandler(false);
	}
	
	public override void enterState (EnterStateParam param)
	{
		// Reset on every entry so that a caller from an earlier entry is not reused when this
		// entry has no EnterFromGUIStateParam.
		_fromStateHandler = null;
		if(param != null && param is EnterFromGUIStateParam)
		{
			_fromStateHandler = ((EnterFromGUIStateParam)param)._stateHandler;
		}
		
		setGameConnectionEventHandler(true);
	
		// Recomputed on every entry so that changes made elsewhere since the last visit show up
		// here.
		calcStarNum();
		Inventory.mainInstance.calcTeamTotalAtkDef(out _totalAtk, out _totalDef);
		Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
	
		// Reapplies the stored tab, because the group visibility may have been changed while
		// another state was active.
		_kingDetailGroup._visible = _selectedMode == Mode.KING_DETAIL ? true : false;
		_battleDetailGroup._visible = _selectedMode == Mode.VERSUS_DETAIL ? true : false;
	}
	
	public override string getName ()
	{
		return "King";
	}
	
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Back, help, salary and rank buttons return true. The two tab radio buttons only switch
		// visibility, then fall through to return false.
		string strComponentName = component._name;
		if(strComponentName == "radKingDetail")
		{
			_kingDetailGroup._visible = true;
			_battleDetailGroup._visible = false;
			_selectedMode = Mode.KING_DETAIL;
		}
		else if(strComponentName == "radBattleDetail")
		{
			_kingDetailGroup._visible = false;
			_battleDetailGroup._visible = true;
			_selectedMode = Mode.VERSUS_DETAIL;
		}
		else if(strComponentName == "btnBack")
		{
			// Goes back to the state that opened this screen if there was one; otherwise it
			// attaches a GUIMainStateHandler to this game object and switches to it.
			if(_fromStateHandler != null)
			{
				GUIMainEventHandler.Instance.updateState(_fromStateHandler, null);
			}
			else
			{
				GUIStateHandler nextState = attachComponentTo<GUIMainStateHandler>(gameObject);
				if(nextState != null)
				{
					GUIMainEventHandler.Instance.updateState(nextState, null);
				}
			}
			return true;
		}
		else if(strComponentName == "btnHelp")
		{
			if(GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_360)
			{
				Application.OpenURL("http://bbs.360safe.com/thread-1655758-1-2.html");
				return true;
			}
			return true;
		}
		else if(strComponentName == "btnGainSalary")
		{
			// A result of -1 or -2 shows a different popup for each, and 1 takes the salary. Any
			// other value does nothing, but the press still counts as handled.
			int canTakeSalary = Inventory.mainInstance.canTakeSalary();
			PopupInfo popupInfo;
			if(canTakeSalary == -1)
			{
				popupInfo = PopupInfo.Create(null, "takeSalary",
										TextResLang.get(GameConfig.TextResGroupEnum.Popup, 36),
										PopupType.YESNO, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
			else if(canTakeSalary == -2)
			{
				popupInfo = PopupInfo.Create(null, "takeSalary",
										TextResLang.get(GameConfig.TextResGroupEnum.Popup, 37),
										PopupType.YESNO, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}

			if(canTakeSalary == 1)
			{
				// Online, the command is only sent here; the popup comes later through
				// takeSalaryEvent once the result arrives.
				if(GameConfig.OnlineMode)
				{
					GameTakeSalaryCmd cmd = new GameTakeSalaryCmd();
					GameConnectionEvent.Instance.excuteCmd(cmd);
				}
				else
				{
					// Offline, the popup appears only on success, but the game is saved whether
					// takeSalary succeeded or not.
					if(Inventory.mainInstance.takeSalary())
					{
						takeSalaryResult(true);
					}
					
					Inventory.mainInstance.saveGame();
				}
			}
			return true;
		}
		else if(strComponentName == "btnUpRank")
		{
			// Uses the same result codes as the salary branch: -1 and -2 show popups, 1 ranks up,
			// and anything else is ignored.
			int canLevelUpRank = Inventory.mainInstance.canLevelUpRank();
			PopupInfo popupInfo;
			if(canLevelUpRank == -1)
			{
				popupInfo = PopupInfo.Create(null, "upRank",
										TextResLang.get(GameConfig.TextResGroupEnum.Popup, 41),
										PopupType.YESNO, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
			else if(canLevelUpRank == -2)
			{
				popupInfo = PopupInfo.Create(null, "upRank",
										TextResLang.get(GameConfig.TextResGroupEnum.Popup, 42),
										PopupType.YESNO, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}

			if(canLevelUpRank == 1)
			{
				// Online, the rank-up popup is shown later by upRankResult through upRankEvent;
				// offline, it is shown right away on success, followed by a save.
				if(GameConfig.OnlineMode)
				{
					GameUpRankCmd cmd = new GameUpRankCmd();
					GameConnectionEvent.Instance.excuteCmd(cmd);
				}
				else
				{
					if(Inventory.mainInstance.levelUpRank())
					{
						upRankResult(true);
					}
					
					Inventory.mainInstance.saveGame();
				}
			}
			return true;
		}
		
		return false;
	}
	
	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string uiItemName = component._name;
		Rect rect = component._rect;
		
		
		Inventory inventory = Inventory.mainInstance;
		// With no inventory, false is returned for every component, so the caller handles the
		// drawing itself.
		if(inventory == null)
		{
			return false;
		}
		if(groupName == "kingDetail")
		{
			if(uiItemName == "nickname")
			{
				GUI.Label(rect, inventory.playerName, GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "level")
			{
				GUI.Label(rect, inventory.kingLevel.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "cash")
			{
				GUI.Label(rect, inventory.cash.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "kingdomName")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Kingdom, inventory.kingdomNameId), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "exp")
			{
				// Shows current experience against the expTable entry at the current king level,
				// for example 120/300.
				GUI.Label(rect, inventory.exp.ToString() + "/" + CharAttrib.expTable[inventory.kingLevel].ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "goldcoin")
			{
				GUI.Label(rect, inventory.goldcoin.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "battleEnergy")
			{
				GUI.Label(rect, inventory.battleEnergy.ToString() + "/" + inventory.BattleEnergyMax.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "nextGenBattleEnergyTime")
			{
				// Only Hours, Minutes and Seconds are formatted, so any whole days in the span are
				// dropped; 1 day 2:05:09 is shown as 02:05:09.
				System.TimeSpan timeSpan = Inventory.mainInstance.nextAvailableGenBattleEnergyTime();
				string strTimeSpan = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				GUI.Label(rect, strTimeSpan, GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "fullBattleEnergyTime")
			{
				System.TimeSpan timeSpan = Inventory.mainInstance.fullBattleEnergyTime();
				string strTimeSpan = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				GUI.Label(rect, strTimeSpan, GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "versusEnergy")
			{
				GUI.Label(rect, inventory.versusEnergy.ToString() + "/" + inventory.VersusEnergyMax.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "nextGenVersusEnergyTime")
			{
				System.TimeSpan timeSpan = Inventory.mainInstance.nextAvailableGenVersusEnergyTime();
				string strTimeSpan = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				GUI.Label(rect, strTimeSpan, GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "fullVersusEnergyTime")
			{
				System.TimeSpan timeSpan = Inventory.mainInstance.fullVersusEnergyTime();
				string strTimeSpan = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				GUI.Label(rect, strTimeSpan, GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "rank")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Rank, inventory.rank), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "fame")
			{
				// Fame cap for the current rank. When rank is not below the table length, the
				// previous entry is used instead; with a 5-entry table and rank 5, index 4 is
				// read.
				int maxFameForThisRank = inventory.rank < Inventory.fameTable.Length ? 
										Inventory.fameTable[inventory.rank] : Inventory.fameTable[inventory.rank - 1];
				
				GUI.Label(rect, inventory.fame.ToString() + "/" + maxFameForThisRank.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "addAtk")
			{
				// Index 0 of the rank's modifier array is shown as the attack bonus and index 1 as
				// the defence bonus; a null array shows "0".
				UnitAttribModifierInfo[] ukingAddAttribArray = Inventory.kingAttribModifierAtRank(inventory.rank);
				if(ukingAddAttribArray != null)
				{
					GUI.Label(rect, ukingAddAttribArray[0].modifierValue.ToString(), GUIMain._middleLeftLabel);
				}
				else
				{
					GUI.Label(rect, "0", GUIMain._middleLeftLabel);
				}
				return true;
			}
			else if(uiItemName == "addDef")
			{
				UnitAttribModifierInfo[] ukingAddAttribArray = Inventory.kingAttribModifierAtRank(inventory.rank);
				if(ukingAddAttribArray != null)
				{
					GUI.Label(rect, ukingAddAttribArray[1].modifierValue.ToString(), GUIMain._middleLeftLabel);
				}
				else
				{
					GUI.Label(rect, "0", GUIMain._middleLeftLabel);
				}
				return true;
			}
			else if(uiItemName == "reqFame")
			{
				int maxFameForThisRank = inventory.rank < Inventory.fameTable.Length ? 
										Inventory.fameTable[inventory.rank] : Inventory.fameTable[inventory.rank - 1];
				
				// Fame still needed is the cap minus current fame; for example, a cap of 1000 with
				// fame 750 shows 250.
				GUI.Label(rect, (maxFameForThisRank - inventory.fame).ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "salary")
			{
				System.TimeSpan timeSpan = inventory.nextSalaryAvailabelTime();
				// Builds "cash (taken/3) hh:mm:ss" with a fixed limit of 3; for example,
				// SalaryCash 500 and salaryTaken 1 give "500 (1/3) 02:05:09".
				string strName = string.Format("{0} ({1}/{2}) {3:00}:{4:00}:{5:00}", inventory.SalaryCash, inventory.salaryTaken, 3, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				GUI.Label(rect, strName, GUIMain._middleLeftLabel);
				return true;
			}
		}
		else if(groupName == "kingBattleDetail")
		{
			// AStar1..5 show the character counts for qualities 0..4, and BStar1..5 do the same
			// for supporters, both from the arrays cached in enterState.
			if(uiItemName == "AStar1")
			{
				GUI.Label(rect, _charStarNum[0].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "AStar2")
			{
				GUI.Label(rect, _charStarNum[1].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "AStar3")
			{
				GUI.Label(rect, _charStarNum[2].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "AStar4")
			{
				GUI.Label(rect, _charStarNum[3].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "AStar5")
			{
				GUI.Label(rect, _charStarNum[4].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "BStar1")
			{
				GUI.Label(rect, _supporterStarNum[0].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "BStar2")
			{
				GUI.Label(rect, _supporterStarNum[1].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "BStar3")
			{
				GUI.Label(rect, _supporterStarNum[2].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "BStar4")
			{
				GUI.Label(rect, _supporterStarNum[3].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "BStar5")
			{
				GUI.Label(rect, _supporterStarNum[4].ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if(uiItemName == "totalZhanLi")
			{
				GUI.Label(rect, inventory.totalZhanLi.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "totalAtk")
			{
				GUI.Label(rect, _totalAtk.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "totalDef")
			{
				GUI.Label(rect, _totalDef.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusAtkCount")
			{
				GUI.Label(rect, inventory.totalVersusCount.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusDefenseCount")
			{
				GUI.Label(rect, inventory.totalVersusByCount.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusWinRatio")
			{
				// Whole-number percentage from integer division, for example 7 wins out of 9 gives
				// 700/9 = 77. A count of zero shows "0" instead of dividing.
				GUI.Label(rect, inventory.totalVersusCount > 0 ? (inventory.totalVersusWinCount * 100 / inventory.totalVersusCount).ToString() : "0", GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusWinRatio2")
			{
				GUI.Label(rect, inventory.totalVersusByCount > 0 ? (inventory.totalVersusByWinCount * 100 / inventory.totalVersusByCount).ToString() : "0", GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusTotalGainCash")
			{
				GUI.Label(rect, inventory.totalVersusWinCash.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusTotalLoseCash")
			{
				GUI.Label(rect, inventory.totalVersusByLoseCash.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusTotalGainFame")
			{
				GUI.Label(rect, inventory.totalVersusWinFame.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if(uiItemName == "versusTotalLoseFame")
			{
				GUI.Label(rect, inventory.totalVersusByLoseFame.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
		}
		
		return false;
	}
	
	void calcStarNum()
	{
		// Both arrays are cleared first, because the counts add up and this method runs on every
		// enterState.
		for(int i=0;i<_charStarNum.Length;i++)
		{
			_charStarNum[i] = 0;
		}
		for(int i=0;i<_supporterStarNum.Length;i++)
		{
			_supporterStarNum[i] = 0;
		}
		
		foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
		{
			// Quality is used directly as the index, so every quality must lie in 0..4 to fit the
			// 5-slot arrays.
			_charStarNum[charAttrib.quality] += 1;
		}
		
		foreach(SupporterAttrib supporterAttrib in Inventory.mainInstance.supporterAttribArray)
		{
			_supporterStarNum[supporterAttrib.quality] += 1;
		}
	}
	
	void upRankResult(bool result)
	{
		if(result)
		{
			PopupInfo popupInfo;
			
			// Runs after the rank has already gone up, so rank is the new rank and rank - 1 is the
			// one just left. The popup text is filled with the new rank's name and its salaryTable
			// entry.
			string strFormat = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 38), 
									TextResLang.get(GameConfig.TextResGroupEnum.Rank, Inventory.mainInstance.rank),
									Inventory.salaryTable[Inventory.mainInstance.rank]
									);
			strFormat += "\n";
			
			UnitAttribModifierInfo[] prvUKingAttribModifierInfoArray = Inventory.kingAttribModifierAtRank(Inventory.mainInstance.rank - 1);
			UnitAttribModifierInfo[] curUKingAttribModifierInfoArray = Inventory.kingAttribModifierAtRank(Inventory.mainInstance.rank);
			// When the previous rank has no modifier array, both "before" values are shown as 0
			// next to the new rank's attack and defence values.
			if(prvUKingAttribModifierInfoArray == null)
			{
				strFormat += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 39), 
										0,
										curUKingAttribModifierInfoArray[0].modifierValue
										);
				strFormat += "\n";
				prvUKingAttribModifierInfoArray = Inventory.kingAttribModifierAtRank(Inventory.mainInstance.rank);
				strFormat += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 40), 
										0,
										curUKingAttribModifierInfoArray[1].modifierValue
										);
			}
			else
			{
				strFormat += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 39), 
										prvUKingAttribModifierInfoArray[0].modifierValue,
										curUKingAttribModifierInfoArray[0].modifierValue
										);
				strFormat += "\n";
				strFormat += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 40), 
										prvUKingAttribModifierInfoArray[1].modifierValue,
										curUKingAttribModifierInfoArray[1].modifierValue
										);
			}
			
			popupInfo = PopupInfo.Create(null, "upRank", strFormat, 
									PopupType.OK, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}
	
	void takeSalaryResult(bool result)
	{
		PopupInfo popupInfo;
		// Success shows the salaryTable amount for the current rank. Failure reuses the popup text
		// of the -1 eligibility case in onButtonPressed.
		if(result)
		{
			popupInfo = PopupInfo.Create(null, "takeSalary",
									string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 35),
												Inventory.salaryTable[Inventory.mainInstance.rank]),
									PopupType.OK, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
		}
		else
		{
			popupInfo = PopupInfo.Create(null, "takeSalary",
									TextResLang.get(GameConfig.TextResGroupEnum.Popup, 36),
									PopupType.YESNO, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
		}
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}
}
