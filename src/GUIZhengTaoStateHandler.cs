/*
 * Runs the stage-selection screen. It builds a horizontal chapter list and a vertical stage list
 * from the resource stage table, filtered by a regular/event stage-type flag and a hard-mode
 * level. It draws each list item and the selected stage's details through the dummy-draw callback.
 * When the confirm button is pressed it checks the stage requirements and shows a popup for each
 * kind of failure. If the checks pass, it starts the stage through the ally-backing state, a
 * server command, or locally. The start-result event is subscribed in enterState and removed in
 * leaveState, so those two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements PopupHandler so that the chargeEnergy and invSizeFull popups created with this as
/// owner report their button presses back to onPopupButtonPressed.
/// </summary>
public class GUIZhengTaoStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Chapter name ids at or above this value are event chapters, and their list index is the id
	/// minus this base. For example, id 13 is event list item 2.
	/// </summary>
	const int INSTANCE_BASE_CHAPTER = 11;//活動関卡章節基準
	const float _stageBgSlope = -0.2011f;
	GUIMain.GUIComponentGroup _chapterGroup;
	GUIMain.GUIComponent _chapterGroupListItem;
	GUIMain.GUIComponentGroup _stageGroup;
	GUIMain.GUIComponent _btnStageType;
	GUIMain.GUIComponent _btnHardMode;
	GUIMain.GUIComponent _nextStageGroupComponent;
	StageInfoRes _stageInfoRes;
	List<StageInfo> _displayStageInfo;

	/// <summary>
	/// False lists regular chapters and true lists event chapters. _hardMode is also used as an
	/// index into _stageSetBgColor, so drawing expects it to be 0 or 1.
	/// </summary>
	bool _stageType;
	int _hardMode;
	/// <summary>
	/// Holds the chapter name id (offset by the base for event chapters), while
	/// _selectedChapterIndex holds the position in the chapter list.
	/// </summary>
	int _selectedChapterNameId;
	int _selectedChapterIndex;
	StageInfo _selectedStageInfo;
	GUICharIconHandler _charIconHandler;
	int _totalPower;
	bool _requirementPass;

	/// <summary>
	/// Static so it outlives this component. startStage sets it, and enterState with "PreStage"
	/// reads it to restore the selection.
	/// </summary>
	static StageInfo _prePlayedStage;//玩到的最後關卡
	/// <summary>
	/// A value of -1 means no team head icon is highlighted. It is reset on every enterState.
	/// </summary>
	int _selectedCardIndex = -1;

	/// <summary>
	/// The stage row tint is chosen by hard mode: index 0 leaves the texture untinted and index 1
	/// tints it orange.
	/// </summary>
	static Color[] _stageSetBgColor = new Color[] { Color.white, new Color(1f, 0.78f, 0.46f) };

	/// <summary>
	/// Ends by selecting regular stages, difficulty 0 and chapter 0. That call writes to
	/// _btnStageType and _btnHardMode, so the zhengTaoB group and its buttons must exist by then.
	/// </summary>
	public override void init()
	{
		_displayStageInfo = new List<StageInfo>();

		_charIconHandler = (GUICharIconHandler)GUIStateHandler.attachComponentTo<GUICharIconHandler>(this.gameObject);

		_chapterGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoHScroll");
		_chapterGroupListItem = GUIMain.Instance.getGUIComponent(_chapterGroup, "btnStageCategory");
		_stageGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoVScroll");
		GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoB");
		if (componentGroup != null)
		{
			_nextStageGroupComponent = GUIMain.Instance.getGUIComponent(componentGroup, "btnNextStageGroup");
			_btnStageType = GUIMain.Instance.getGUIComponent(componentGroup, "btnStageType");
			_btnHardMode = GUIMain.Instance.getGUIComponent(componentGroup, "btnHardMode");
		}
		_stageInfoRes = Inventory.mainInstance.stageInfoRes;
		selectStageTypeHardMode(false, 0);
	}

	public override string getName()
	{
		return "ZhengTao";
	}
	
	/// <summary>
	/// Offline mode needs no subscription because startStage calls startStageResult directly.
	/// Removing a freshly made delegate works because delegates compare equal by target and method.
	/// </summary>
	void setGameConnectionEventHandler(bool flag)
	{
		if (!GameConfig.OnlineMode)
		{
			return;
		}
		if (GameConnectionEvent.Instance == null)
		{
			return;
		}
		if (flag)
		{
			GameConnectionEvent.Instance.startStageEvent += new GameConnectionEvent.OnStartStageDelegate(this.startStageResult);
		}
		else
		{
			GameConnectionEvent.Instance.startStageEvent -= new GameConnectionEvent.OnStartStageDelegate(this.startStageResult);
		}
	}
	/// <summary>
	/// The string param "progressStage" jumps to the last played regular stage, and "PreStage"
	/// restores the last started stage without moving on to the next one. Any other param keeps the
	/// previous selection.
	/// </summary>
	public override void enterState(EnterStateParam param)
	{	
		_charIconHandler.enterState(param);
		setGameConnectionEventHandler(true);
		_selectedCardIndex = -1;

		bool enableProgressStageSelect = false;
		bool enablePreStageSelect = false;
		if (param != null && param is EnterStateStringParam)
		{
			enableProgressStageSelect = (((EnterStateStringParam)param)._stringParam == "progressStage");
			enablePreStageSelect = (((EnterStateStringParam)param)._stringParam == "PreStage");
			
		}
		if (enableProgressStageSelect)
		{
			autoSelectProgressChapterStage();
		}
		else if (_prePlayedStage != null && enablePreStageSelect)
		{
			bool isActStage = (_prePlayedStage.chapterNameId >= INSTANCE_BASE_CHAPTER);
			autoChapterSelect(isActStage, _prePlayedStage.hardMode, _prePlayedStage.chapterNameId);
			autoStageSelect(_prePlayedStage.stageId, false);
		}
		// Team power is recalculated on every entry, because the team may have changed in another
		// state.
		Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
	}

	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
	}

	/// <summary>
	/// Always returns true. An OK on chargeEnergy opens the shop state and passes the popup id as
	/// its string param. An OK on invSizeFull starts the selected stage despite the full bag.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		if (popupId == "chargeEnergy")
		{
			if (buttonType == PopupButtonType.OK)
			{
				GUIStateHandler newState = (GUIStateHandler)GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(this.gameObject);
				EnterStateStringParam enterStateParam = new EnterStateStringParam();
				enterStateParam._stringParam = popupId;
				GUIMainEventHandler.Instance.updateState(newState, enterStateParam);
			}
		}
		//挖寶庫滿
		else if (popupId == "invSizeFull")
		{
			if (buttonType == PopupButtonType.OK)
			{
				startStage(_selectedStageInfo);
			}
		}
		return true;
	}
	/// <summary>
	/// Returns true only for the back and confirm buttons. The stage-type and hard-mode toggles
	/// update the lists and return false.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = component._name;
		if (groupName == "btnBack")
		{
			GUIStateHandler newState = (GUIStateHandler)GUIStateHandler.attachComponentTo<GUIMainStateHandler>(this.gameObject);
			if (newState != null)
			{
				GUIMainEventHandler.Instance.updateState(newState, null);
			}
			return true;
		}
		else if (groupName == "btnZhengTao")
		{
			if (_selectedStageInfo != null)
			{
				// A positive code means the stage can start. A code of -1 offers the energy shop,
				// -4 names the prerequisite stage, and -2 or any other non-positive code shows a
				// fixed error text.
				int bConfirmable = Inventory.mainInstance.isStageRequirementPass(_selectedStageInfo);
				if (bConfirmable > 0)
				{
					if (Inventory.mainInstance.isInvBagSizeFull()) //挖寶庫滿
					{
						PopupInfo popup = PopupInfo.Create(this, "invSizeFull",
						                                   TextResLang.get(GameConfig.TextResGroupEnum.Popup, 62) + "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 63),
						                                   PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
						GUIPopupStateHandler.Instance.addPopup(popup);
					}
					else
					{
						startStage(_selectedStageInfo);
					}
				}
				else if (bConfirmable == -1)
				{
					//體力不足
					PopupInfo popup = PopupInfo.Create(this, "chargeEnergy", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 46),
					                                   PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				else if (bConfirmable == -2)
				{
					PopupInfo popup = PopupInfo.Create(null, "Error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 8),
					                                   PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				else if (bConfirmable == -4)
				{
					StageInfo stageInfo = Inventory.mainInstance.stageInfoRes.getStage(_selectedStageInfo.reqStageId);
					int stageNameId = stageInfo.stageNameId;
					string stageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageNameId);
					PopupInfo popup = PopupInfo.Create(null, "Error", string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 9), stageName),
					                                   PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				else
				{
					//您沒有足夠的衝關勳功，無法出戰。
					PopupInfo popup = PopupInfo.Create(null, "Error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 10),
					                                   PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
			}
			return true;
		}
		else if (groupName == "btnStageType")
		{
			this.selectStageType(component._selected);
		}
		else if (groupName == "btnHardMode")
		{
			this.selectHardMode(component._selected ? 1 : 0);
		}
		return false;
	}

	/// <summary>
	/// Records _prePlayedStage before anything else, so a later "PreStage" entry can restore it.
	/// Online, the guest fields are cleared. The flow then either moves to the ally-backing state
	/// or sends the start command with a placeholder backing id, and the reply arrives through
	/// startStageEvent. Offline, the result is applied at once with record id 0.
	/// </summary>
	public void startStage(StageInfo stageInfo)
	{
		_prePlayedStage = stageInfo;
		
		GUIMainEventHandler.DefaultState("ZhengTao");
		Inventory.mainInstance.battleStageInfo = stageInfo;
		Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
		if (GameConfig.OnlineMode)
		{
			Inventory.mainInstance.battleGuestPlayerId = string.Empty;
			Inventory.mainInstance.battleGuestPlayerIsAlly = 0;
			Inventory.mainInstance.battleGuestCharArray = null;
			if (GameConfig.EnableAllyBacking)
			{
				//進入練功狀態
				GUIStateHandler newState = (GUIStateHandler)GUIStateHandler.attachComponentTo<GUIBackingStateHandler>(this.gameObject);
				GUIMainEventHandler.Instance.updateState(newState, null);
			}
			else
			{
				GameStartStageCmd cmd = new GameStartStageCmd();
				cmd._stageInfoId = stageInfo.stageId;
				cmd._backingPlayerId = "0";//不用此值
				GameConnectionEvent.Instance.excuteCmd(cmd);
			}
		}
		else
		{
			startStageResult(true, stageInfo.stageId, 0);
		}
	}

	/// <summary>
	/// A chapter click rebuilds the stage list for the current type and difficulty. A stage click
	/// only changes the selection, and only for an index inside the displayed list.
	/// </summary>
	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if (groupName == "zhengTaoHScroll")
		{
			if (componentName == "btnStageCategory")
			{
				selectChapter(_stageType, _hardMode, listItemIndex);
			}
		}
		else if (groupName == "zhengTaoVScroll")
		{
			if (listItemIndex >= 0 && listItemIndex < _displayStageInfo.Count)
			{
				_selectedStageInfo = _displayStageInfo[listItemIndex];
			}
		}
		return false;
	}
	/// <summary>
	/// Returns true when a component was drawn or handled here, and false to leave it to the
	/// default drawing.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		if (groupName == "zhengTaoHScroll")
		{
			if (componentName == "dummySetBg")
			{
				// The dummy holds two textures per chapter. Item i copies textures 2i and 2i+1
				// into the chapter button, so chapter 2 uses 4 and 5. It copies only when that
				// pair exists.
				if (listItemIndex * 2 + 1 < component._texture2DList.Length)
				{
					_chapterGroupListItem._texture2DList[0] = component._texture2DList[listItemIndex * 2];
					_chapterGroupListItem._texture2DList[1] = component._texture2DList[listItemIndex * 2 + 1];
				}

				return true;
			}
		}
		else if (groupName == "zhengTaoVScroll")
		{
			if (listItemIndex >= 0 && listItemIndex < _displayStageInfo.Count)
			{
				// Dummy components carry the rect of item 0, so each item is shifted by its index
				// times the per-item delta. Item 3 moves by three deltas on each axis.
				rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
				rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
				if (componentName == "select1" || componentName == "select2")
				{
					if (_displayStageInfo[listItemIndex] == _selectedStageInfo)
					{
						GUI.DrawTexture(rect, component._texture2DList[0]);
					}
					return true;
				}
				else if (componentName == "stageSetBg")
				{
					//cache, 否則會隨 count 變大，時間增加 50%
					Color lastColor = UnityEngine.GUI.color;
					// The current GUI color is multiplied by the difficulty tint and then
					// restored, so later draws are not tinted.
					UnityEngine.GUI.color = lastColor * _stageSetBgColor[_hardMode];
					GUI.DrawTexture(rect, component._texture2DList[0]);
					UnityEngine.GUI.color = lastColor;
					return true;
				}
				else if (componentName == "stageSetFg")
				{
					StageInfo stageInfo = _displayStageInfo[listItemIndex];
					// mapNameId is used as a 1-based texture index, so mapNameId 3 draws texture
					// 2. Stages whose requirement check is not positive are drawn grayed.
					if (component._texture2DList.Length >= stageInfo.mapNameId)
					{
						int bConfirmable = Inventory.mainInstance.isStageRequirementPass(stageInfo);
						//cache, 否則會隨 count 變大，時間增加 50%
						Color lastColor = UnityEngine.GUI.color;
						if (bConfirmable <= 0)
						{
							UnityEngine.GUI.color = lastColor * Color.gray;
						}
						GUI.DrawTexture(rect, component._texture2DList[stageInfo.mapNameId - 1]);
						UnityEngine.GUI.color = lastColor;
					}
					return true;
				}
				else if (componentName == "index")
				{
					// Shows a 1-based position, not the stage id.
					GUI.Label(rect, (listItemIndex + 1).ToString());
					return true;
				}
				else if (componentName == "name")
				{
					int stageNameId = _displayStageInfo[listItemIndex].stageNameId;
					string stageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageNameId);
					GUI.Label(rect, stageName);
					return true;
				}
				else if (componentName == "reqLevel")
				{
					GUI.Label(rect, _displayStageInfo[listItemIndex].reqKingLevel.ToString());
					return true;
				}
				else if (componentName == "reqEnergy")
				{
					GUI.Label(rect, _displayStageInfo[listItemIndex].payBattleEnergy.ToString());
					return true;
				}
				else if (componentName == "reqStageId")
				{
					StageInfo stageInfo = _displayStageInfo[listItemIndex];
					// The hint appears only when all of these hold: a prerequisite exists, it has
					// not been won, the stage is in an event chapter, and the prerequisite sits in
					// a different chapter. It names that chapter with the same +1 text offset used
					// by chapterName.
					if (stageInfo.reqStageId != 0)
					{
						StageProgress stageProgress = Inventory.mainInstance.getStageProcess(stageInfo.reqStageId);
						if ((stageProgress == null) || (stageProgress.winCount <= 0))
						{
							if ((stageInfo.chapterNameId >= INSTANCE_BASE_CHAPTER) &&
							    (Inventory.mainInstance != null))
							{
								StageInfo reqStage = Inventory.mainInstance.stageInfoRes.getStage(stageInfo.reqStageId);
								if ((reqStage != null) && (stageInfo.chapterNameId != reqStage.chapterNameId))
								{
									//前往第{章節名}的{關卡名}過關
									string reqStageName = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 26)
									                                    , TextResLang.get(GameConfig.TextResGroupEnum.Chapter, reqStage.chapterNameId + 1)
									                                    , TextResLang.get(GameConfig.TextResGroupEnum.Stage, reqStage.stageNameId));
									GUI.Label(rect, reqStageName);
								}
							}
						}
					}
					return true;
				}
			}
		}
		else if (groupName == "zhengTaoA")
		{
			// All detail components in this group are skipped, and return false, until a stage is
			// selected.
			if (_selectedStageInfo == null)
			{
				return false;
			}
			if (componentName == "zhengTaoBar")
			{
				// The bar width is scaled by the energy fraction. For example, 30 of 60 energy
				// draws half the texture width.
				rect.width *= GuiProgressBar.safeDiv(Inventory.mainInstance.battleEnergy, Inventory.mainInstance.BattleEnergyMax);
				GUI.DrawTexture(rect, component._texture2DList[0]);
				return true;
			}
			if (componentName == "zhengTaoBarNum")
			{
				GUI.Label(rect, Inventory.mainInstance.battleEnergy.ToString() + "/" + Inventory.mainInstance.BattleEnergyMax.ToString());
				return true;
			}
			if (componentName == "zhengTaoTime")
			{
				TimeSpan remainingTime = Inventory.mainInstance.nextAvailableGenBattleEnergyTime();
				// Uses only the Hours, Minutes and Seconds parts of the TimeSpan, so 1h 5m 3s
				// shows as "01:05:03" and any whole days are not shown.
				string displayString = string.Format("{0:00}:{1:00}:{2:00}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
				GUI.Label(rect, displayString, GUIMain._middleCenterLabel);
				return true;
			}
			else if (componentName == "chapterName")
			{
				string chapterName;
				int chapterNameId = _selectedChapterNameId;
				if (_selectedStageInfo != null)
				{
					chapterNameId = _selectedStageInfo.chapterNameId;
				}
				//活動關卡
				if (chapterNameId >= INSTANCE_BASE_CHAPTER)
				{
					chapterName = TextResLang.get(GameConfig.TextResGroupEnum.Chapter, INSTANCE_BASE_CHAPTER);
				}
				else
				{
					chapterName = TextResLang.get(GameConfig.TextResGroupEnum.Chapter, chapterNameId + 1);
				}
				GUI.Label(rect, chapterName);
				return true;
			}
			else if (componentName == "stageName")
			{
				int stageNameId = _selectedStageInfo.stageNameId;
				string stageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageNameId);
				GUI.Label(rect, stageName);
				return true;
			}
			else if (componentName == "reqLevel")
			{
				GUI.Label(rect, _selectedStageInfo.reqKingLevel.ToString());
				return true;
			}
			else if (componentName == "reqEnergy")
			{
				GUI.Label(rect, _selectedStageInfo.payBattleEnergy.ToString());
				return true;
			}
			else if (componentName == "winConditions")
			{
				//顯示過關條件
				int lineHeight = 28;
				Color lastColor = GUI.color;
				GUI.color = Color.white;
				string content = null;
				bool displayWinCondition = false;
				//計時
				if (_selectedStageInfo.timeLimit > 0)
				{
					int min = _selectedStageInfo.timeLimit / 60;
					int sec = _selectedStageInfo.timeLimit % 60;
					content = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 10);
					GUI.Label(rect, String.Format(content, min, sec), GUIMain._upperLeftLabel);
					rect.y += lineHeight;
					displayWinCondition = true;
				}
				//連殺
				if (_selectedStageInfo.winKoCount > 0)
				{
					content = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 11);
					GUI.Label(rect, content + _selectedStageInfo.winKoCount, GUIMain._upperLeftLabel);
					rect.y += lineHeight;
					displayWinCondition = true;
				}
				//KO boss
				content = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 12);
				for (int i = 0; i < _selectedStageInfo.winBossNameIds.Length; ++i)
				{
					string charName = TextResLang.get(GameConfig.TextResGroupEnum.Char, _selectedStageInfo.winBossNameIds[i]);
					GUI.Label(rect, content + charName, GUIMain._upperLeftLabel);
					rect.y += lineHeight;
					displayWinCondition = true;
				}
				//預設條件:全滅敵人
				if (!displayWinCondition)
				{
					content = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 13);
					GUI.Label(rect, content, GUIMain._upperLeftLabel);
				}
				GUI.color = lastColor;
				return true;
			}
			else if (componentName == "chapterUnavail")
			{
				// The message appears only when the selected chapter has no stages at this
				// difficulty.
				if (_stageGroup._listItemDetail._curItemCount == 0)
				{
					GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Popup, 70), GUIMain._middleCenterLabel);
				}
				return true;
			}
			else if (componentName == "name")
			{
				// Four team slots are drawn 80 px apart, matching the head icons below.
				for (int i = 0; i < 4; ++i)
				{
					_charIconHandler.drawName(rect, i);
					rect.x += 80;
				}
				return true;
			}
			else if (componentName == "totalPower")
			{
				GUI.Label(rect, Inventory.mainInstance.totalZhanLi.ToString());
				return true;
			}
			else if (componentName == "headIcon1")
			{
				Rect headIconRect = rect;
				for (int i = 0; i < 4; ++i)
				{
					GUI.DrawTexture(headIconRect, component._texture2DList[0]);

					// drawHeadIcon reads component._rect, so its x is moved to the current slot
					// for the call and then put back. Clicking a slot highlights it and opens that
					// character's card popup.
					component._rect.x = headIconRect.x;
					_charIconHandler.drawHeadIcon(component, i);
					component._rect.x = rect.x;

					if (_selectedCardIndex == i)
					{
						GUI.DrawTexture(headIconRect, component._texture2DList[1]);
					}
					if (GUIMain.Instance.drawDummyButton(headIconRect))
					{
						_selectedCardIndex = i;
						GUIPopupCardStateHandler.Instance.display(_charIconHandler.getCharCardInfoList(i), false);
					}
					headIconRect.x += 80;
				}
				return true;
			}
			else if (componentName == "stageListBg" || componentName == "chapterListBg")
			{
				Matrix4x4 lastMatrix = GUI.matrix;
				Matrix4x4 newMatrix = UnityEngine.Matrix4x4.identity;
				// This builds a horizontal shear: x' = x + slope * (y - top). Points on the
				// component's top edge stay put, and a point 100 px lower moves about 20 px left.
				// The shear is multiplied onto the current matrix so existing GUI scaling is kept,
				// and the old matrix is restored afterwards.
				newMatrix[0, 1] = _stageBgSlope;
				newMatrix[0, 3] = -_stageBgSlope * component._rect.y;
				GUI.matrix = lastMatrix * newMatrix;//斜背景圖不會對 GUI 產生干擾
				GUI.DrawTexture(rect, component._texture2DList[1]);
				GUI.matrix = lastMatrix;
				return true;
			}
		}
		return false;
	}
	//設定關卡分類
	private void selectStageTypeHardMode(bool stageType, int hardMode)
	{
		this._stageType = stageType;
		this._hardMode = hardMode;
		this._btnStageType._selected = stageType;
		this._btnHardMode._selected = (hardMode > 0);

		int chapters = countChapters(_stageType, _hardMode);
		//隱藏章節最後一個按鈕
		if (!_stageType)
		{
			chapters++;
		}
		this._chapterGroup._listItemDetail._curItemCount = Mathf.Min(chapters + 1, this._chapterGroup._listItemDetail._maxDisplayItemCount);//Display up to
		GUIMain.Instance.resetScrollPos(this._chapterGroup);

		this.selectChapter(_stageType, _hardMode, 0);
	}

	/// <summary>
	/// Works like selectStageTypeHardMode but leaves the difficulty as it is.
	/// </summary>
	private void selectStageType(bool stageType)
	{
		this._stageType = stageType;
		this._btnStageType._selected = stageType;

		int chapters = countChapters(_stageType, _hardMode);
		//隱藏章節最後一個按鈕
		if (!_stageType)
		{
			chapters++;
		}
		this._chapterGroup._listItemDetail._curItemCount = Mathf.Min(chapters + 1, this._chapterGroup._listItemDetail._maxDisplayItemCount);//Display up to
		GUIMain.Instance.resetScrollPos(this._chapterGroup);

		this.selectChapter(_stageType, _hardMode, 0);
	}
	/// <summary>
	/// Remembers the selected stage's name id and chapter before the lists are rebuilt. The scroll
	/// position is read before selectChapter resets it. The chapter index is kept while it is
	/// within range, and otherwise falls back to 0. The stage with the same name id in the new
	/// difficulty is then reselected.
	/// </summary>
	private void selectHardMode(int hardMode)
	{
		int selectedStageNameId = (_selectedStageInfo != null) ? _selectedStageInfo.stageNameId : -1;
		int selectedChapterNameId = (_selectedStageInfo != null) ? _selectedStageInfo.chapterNameId : -1;
		this._hardMode = hardMode;
		this._btnHardMode._selected = (hardMode > 0);

		int chapters = countChapters(_stageType, _hardMode);
		//隱藏章節最後一個按鈕
		if (!_stageType)
		{
			chapters++;
		}
		this._chapterGroup._listItemDetail._curItemCount = Mathf.Min(chapters + 1, this._chapterGroup._listItemDetail._maxDisplayItemCount);//Display up to
		
		float x = this._stageGroup._listItemDetail._scrolledX;
		float y = this._stageGroup._listItemDetail._scrolledY;
		this.selectChapter(_stageType, _hardMode, ((_selectedChapterIndex <= chapters) ? _selectedChapterIndex : 0));
		//旗下章節有指定關卡
		if (selectedStageNameId >= 0)
		{
			Debug.Log("start select stage");
			for (int i = 0; i < _displayStageInfo.Count; ++i)
			{
				if (_displayStageInfo[i].stageNameId == selectedStageNameId)
				{
					// The list's selected index is packed into the upper 16 bits, so item 3 is
					// stored as 196608.
					_stageGroup._selectedComponentIndex = i << 16;
					_selectedStageInfo = _displayStageInfo[i];
					// The old scroll position is restored only when the chapter is the same, since
					// otherwise the offsets would belong to a different list.
					if (selectedChapterNameId == _selectedChapterNameId)
					{
						GUIMain.Instance.onScroll(this._stageGroup, x, y);
						Debug.Log("preserve scoll");
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns the highest list index among stages of the given difficulty and type, or -1 when
	/// none match. Event ids are offset by the base, so regular ids 0 to 4 give 4. The parameters
	/// shadow the fields of the same names and are the values actually used.
	/// </summary>
	private int countChapters(bool _stageType, int _hardMode)
	{
		int chapters = -1;
		foreach (StageInfo stageInfo in _stageInfoRes.stageInfoArray)
		{
			if (stageInfo == null)
			{
				continue;
			}
			if (stageInfo.hardMode != _hardMode)
			{
				continue;
			}
			//一般關卡
			if (!_stageType && (stageInfo.chapterNameId < INSTANCE_BASE_CHAPTER))
			{
				chapters = Mathf.Max(chapters, stageInfo.chapterNameId);
			}
			//活動關卡
			else if (_stageType && (stageInfo.chapterNameId >= INSTANCE_BASE_CHAPTER))
			{
				chapters = Mathf.Max(chapters, stageInfo.chapterNameId - INSTANCE_BASE_CHAPTER);
			}
		}
		return chapters;
	}

	/// <summary>
	/// Collects the matching stages in resource-table order and selects the first one. If none
	/// match, the previous _selectedStageInfo is left in place. Both lists' counts and the packed
	/// chapter selection are updated here.
	/// </summary>
	private void selectChapter(bool _stageType, int _hardMode, int chapterIndex)
	{
		GUIMain.Instance.resetScrollPos(this._stageGroup);
		this._displayStageInfo.Clear();
		//一般關卡
		if (!_stageType)
		{
			_selectedChapterNameId = chapterIndex;
		}
		//活動關卡
		else
		{
			_selectedChapterNameId = INSTANCE_BASE_CHAPTER + chapterIndex;
		}
		_selectedChapterIndex = chapterIndex;
		_chapterGroup._selectedComponentIndex = (chapterIndex << 16) + 1;//年花板的 "btnAct" 使用
		//檢索出所屬關卡
		foreach (StageInfo stageInfo in _stageInfoRes.stageInfoArray)
		{
			if (stageInfo == null)
			{
				continue;
			}
			if ((stageInfo.hardMode == _hardMode) && (stageInfo.chapterNameId == _selectedChapterNameId))
			{
				_displayStageInfo.Add(stageInfo);
			}
		}
		if (_displayStageInfo.Count > 0)
		{
			_selectedStageInfo = _displayStageInfo[0];
		}
		this._stageGroup._listItemDetail._curItemCount = _displayStageInfo.Count;
	}

	/// <summary>
	/// Does nothing when result is false. On success it shows a popup. Only offline does it pay the
	/// stage cost, save, and load the stage: either the level plus its wave scene added on top, or
	/// both through the loading page.
	/// </summary>
	void startStageResult(bool result, int stageInfoId, long stageRecordId)
	{
		if (result)
		{
			StageInfo stageInfo = _stageInfoRes.getStage(stageInfoId);
			if (!stageInfo)
			{
				return;
			}
			PopupInfo popup = PopupInfo.Create(this, "zhengTao",
			                                   TextResLang.get(GameConfig.TextResGroupEnum.Popup, 11),
			                                   PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popup);
			if (!GameConfig.OnlineMode)
			{
				Inventory.mainInstance.payStageRequirement(stageInfo);
				Inventory.mainInstance.saveGame();
				GUIMainEventHandler.DefaultState("ZhengTao");
				Inventory.mainInstance.battleStageInfo = stageInfo;
				Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
				Inventory.mainInstance.battleStageRecordId = stageRecordId;
				if (!GameConfig.EnableLoadingScene)
				{
					Application.LoadLevel(stageInfo.levelName);
					Application.LoadLevelAdditive(stageInfo.battleWaveName);
				}
				else
				{
					GUILoadindPageEventHandler.helpLoadZhengTaoLevel(stageInfo.levelName, stageInfo.battleWaveName);
				}
			}
		}
	}
	/// <summary>
	/// Scans the progress array from its last entry and takes the first played regular stage of the
	/// given difficulty. It then selects that stage's chapter and the stage, with moving on to the
	/// next stage allowed.
	/// </summary>
	void autoSelectProgressChapterStage(int hardMode = 0)
	{
		for (int i = Inventory.mainInstance.stageProgressArray.Count - 1; i >= 0; --i)
		{
			StageProgress stageProgress = Inventory.mainInstance.stageProgressArray[i];
			if (stageProgress.playCount <= 0)
			{
				continue;
			}
			StageInfo stageInfo = _stageInfoRes.getStage(stageProgress.stageId);
			if (stageInfo == null)
			{
				continue;
			}
			if (stageInfo.chapterNameId >= INSTANCE_BASE_CHAPTER)//不用 stageInfoRes.isInstance(stageInfo.chapterNameId)
			{
				continue;
			}
			//跳過不同難度關卡
			if (stageInfo.hardMode != hardMode)
			{
				continue;
			}
			autoChapterSelect(false, stageInfo.hardMode, stageInfo.chapterNameId);
			autoStageSelect(stageInfo.stageId);
			break;
		}
	}
	//按指定章節備份開啟衝關畫面
	void autoChapterSelect(bool stageType, int hardMode, int chapterNameId)
	{
		selectStageTypeHardMode(stageType, hardMode);
		int chapterIndex = stageType ? (chapterNameId - INSTANCE_BASE_CHAPTER) : chapterNameId;//轉換為列表索引
		selectChapter(stageType, hardMode, chapterIndex);
		//自動捲動至新行
		float lastX = this._chapterGroup._listItemDetail._curItemCount * this._chapterGroup._listItemDetail._nextItemDeltaX - this._chapterGroup._groupRect.width;
		float x = -Mathf.Min(lastX, chapterIndex * this._chapterGroup._listItemDetail._nextItemDeltaX);
		GUIMain.Instance.onScroll(this._chapterGroup, x, 0);
	}
	/// <summary>
	/// Finds the list index of the given stage. When moving on is allowed, a stage that has this id
	/// as its prerequisite takes over if its requirement passes. The loop ends at the first such
	/// stage whether or not it passes.
	/// </summary>
	public void autoStageSelect(int stageInfoId, bool enableSelectNextStage = true)
	{
		int selectedIndex = -1;
		for (int i = 0; i < _displayStageInfo.Count; ++i)
		{
			if (_displayStageInfo[i].stageId == stageInfoId)
			{
				selectedIndex = i;
				if (!enableSelectNextStage)
				{
					break;
				}
			}
			//檢查下一關前置關卡需求
			else if (_displayStageInfo[i].reqStageId == stageInfoId)
			{
				if (Inventory.mainInstance.isStageRequirementPass(_displayStageInfo[i]) > 0)
				{
					selectedIndex = i;
				}
				break;
			}
		}
		if (selectedIndex != -1)
		{
			_stageGroup._selectedComponentIndex = selectedIndex << 16;
			_selectedStageInfo = _displayStageInfo[selectedIndex];
			//自動捲動至新行
			float lastY = this._stageGroup._listItemDetail._curItemCount * this._stageGroup._listItemDetail._nextItemDeltaY - this._stageGroup._groupRect.height;
			float y = -Mathf.Min(lastY, selectedIndex * this._stageGroup._listItemDetail._nextItemDeltaY);
			float x = ((y / this._stageGroup._listItemDetail._nextItemDeltaY) * this._stageGroup._listItemDetail._nextItemDeltaX);
			GUIMain.Instance.onScroll(this._stageGroup, x, y);
		}
	}
	/// <summary>
	/// Returns 0 when no stage is selected.
	/// </summary>
	public int getSelectedStageId()
	{
		return ((_selectedStageInfo != null) ? _selectedStageInfo.stageId : 0);
	}
}
