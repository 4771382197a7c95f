/*
 * Runs a guided walkthrough of five numbered states with sub-steps. The draw callback paints only
 * the components the current step points at, plus a blinking or fixed highlight and a tip text.
 * onButtonPressed advances the step when the expected control is pressed. In online mode, equip
 * actions advance only when the matching server result event reports success; offline they advance
 * directly on the press. enterState subscribes the three result handlers and leaveState removes
 * them. All step changes are queued through the base class and applied at the end of each
 * onDummyDrawComponent call.
 */
using UnityEngine;

public class GUITutorBuZhengStateHandler : GUITutorBaseHandler
{
	public override string getName()
	{
		return "TutorBuZhengState";
	}

	/// <summary>
	/// Looks up, by name, every group and component the walkthrough draws or highlights. The draw
	/// code reads their rects, so this must run before the first draw.
	/// </summary>
	public override void init()
	{
		this._menu = GUIMain.Instance.getGUIComponentGroup("menu");
		this._btnBuZheng = GUIMain.Instance.getGUIComponent(this._menu, "btnBuZheng");
		this._buZhengHeadIcon = GUIMain.Instance.getGUIComponentGroup("buZhengHeadIcon");
		this._headIcon1 = GUIMain.Instance.getGUIComponent(this._buZhengHeadIcon, "btnHeadIcon1");
		this._headIcon2 = GUIMain.Instance.getGUIComponent(this._buZhengHeadIcon, "btnHeadIcon2");
		this._zhuangBeiEquiped = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquiped");
		this._zhuangBeiEquipType = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquipType");
		this._radTouKui = GUIMain.Instance.getGUIComponent(this._zhuangBeiEquipType, "radTouKui");
		this._radKuiJia = GUIMain.Instance.getGUIComponent(this._zhuangBeiEquipType, "radKuiJia");
		this._radTuiJia = GUIMain.Instance.getGUIComponent(this._zhuangBeiEquipType, "radTuiJia");
		this._radShiPin = GUIMain.Instance.getGUIComponent(this._zhuangBeiEquipType, "radShiPin");
		this._touKui = GUIMain.Instance.getGUIComponent(this._zhuangBeiEquipType, "touKui");
		this._kuiJia = GUIMain.Instance.getGUIComponent(this._zhuangBeiEquipType, "kuiJia");
		this._tuiJia = GUIMain.Instance.getGUIComponent(this._zhuangBeiEquipType, "tuiJia");
		this._buZhengRadEquip = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquip");
		this._radWuQi = GUIMain.Instance.getGUIComponent(this._buZhengRadEquip, "radWuQi");
		this._buZhengRadB = GUIMain.Instance.getGUIComponentGroup("buZhengRadB");
		this._btnChangeChar = GUIMain.Instance.getGUIComponent(this._buZhengRadB, "btnChangeChar");
		this._zhuangBeiScrollList = GUIMain.Instance.getGUIComponentGroup("zhuangBeiScrollList");
		this._btnEquip = GUIMain.Instance.getGUIComponent(this._zhuangBeiScrollList, "btnEquip");
		this._zhuangBeiA = GUIMain.Instance.getGUIComponentGroup("zhuangBeiA");
		this._btnBack = GUIMain.Instance.getGUIComponent(this._zhuangBeiA, "btnBack");
		this._item1 = GUIMain.Instance.getGUIComponent(this._buZhengRadB, "item1");
		this._item2 = GUIMain.Instance.getGUIComponent(this._buZhengRadB, "item2");
		this._item3 = GUIMain.Instance.getGUIComponent(this._buZhengRadB, "item3");
		this._btnItem1 = GUIMain.Instance.getGUIComponent(this._buZhengRadB, "btnItem1");
		this._btnItem2 = GUIMain.Instance.getGUIComponent(this._buZhengRadB, "btnItem2");
		this._btnItem3 = GUIMain.Instance.getGUIComponent(this._buZhengRadB, "btnItem3");
	}

	/// <summary>
	/// Starts at state 0, sub-step 0 and hooks the server result events that drive the equip steps.
	/// It also reports the BU_ZHENG tutor as not finished.
	/// </summary>
	public override void enterState(EnterStateParam param)
	{
		this.setTutorState(0);
		GameConnectionEvent.Instance.charEquipItemEvent += this.charEquipItemResult;
		GameConnectionEvent.Instance.equipCharEvent += this.equipCharResult;
		GameConnectionEvent.Instance.setBattleItemEvent += this.setBattleItemResult;
		GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.BU_ZHENG, false);
	}

	/// <summary>
	/// Unlike the base class, this does not destroy the component; it only unsubscribes. The null
	/// check covers the case where the connection object no longer exists.
	/// </summary>
	public override void leaveState()
	{
		if (GameConnectionEvent.Instance != null)
		{
			GameConnectionEvent.Instance.charEquipItemEvent -= this.charEquipItemResult;
			GameConnectionEvent.Instance.equipCharEvent -= this.equipCharResult;
			GameConnectionEvent.Instance.setBattleItemEvent -= this.setBattleItemResult;
		}
	}

	/// <summary>
	/// Returns false for a press that matches the current step and advances it, and true for all
	/// other presses. Each branch checks both the group and component name and the exact state and
	/// sub-step. For example, btnBuZheng moves 0.0 to state 1, 3.9 to 3.10 and 4.3 to 4.4.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		if (groupName == "menu")
		{
			if (name == "btnBuZheng")
			{
				if (this._tutorState == 0 && this._tutorSubStep == 0)
				{
					this.nextTutorState();
					return false;
				}
				if (this._tutorState == 3 && this._tutorSubStep == 9)
				{
					this.nextTutorSubStep();
					return false;
				}
				if (this._tutorState == 4 && this._tutorSubStep == 3)
				{
					this.nextTutorSubStep();
					return false;
				}
			}
		}
		else if (groupName == "buZhengHeadIcon")
		{
			if (name == "btnHeadIcon1")
			{
				if (this._tutorState == 1 && this._tutorSubStep == 0)
				{
					this.nextTutorState();
					return false;
				}
			}
			else if (name == "btnHeadIcon2" && this._tutorState == 2 && this._tutorSubStep == 1)
			{
				this.nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "buZhengRadB")
		{
			if (name == "btnChangeChar")
			{
				if (this._tutorState == 2 && this._tutorSubStep == 2)
				{
					this.nextTutorSubStep();
					return false;
				}
			}
			else if (name == "btnItem2" && this._tutorState == 4 && this._tutorSubStep == 1)
			{
				this.nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "buZhengRadEquip")
		{
			if (this._tutorState == 3 && name == "radWuQi" && this._tutorSubStep == 1)
			{
				this.nextTutorSubStep();
				return false;
			}
		}
		else if (groupName == "zhuangBeiA")
		{
			if (name == "btnBack" && this._tutorState == 2 && this._tutorSubStep == 4)
			{
				this.nextTutorState();
				return false;
			}
		}
		else if (groupName == "zhuangBeiScrollList")
		{
			// This branch does not check the state. Offline, any press of btnEquip advances the
			// sub-step. Online, the first press only marks a wait and returns false, and the
			// advance comes from a result handler. A second press while still waiting falls
			// through to return true.
			if (name == "btnEquip")
			{
				if (!GameConfig.OnlineMode)
				{
					this.nextTutorSubStep();
					return false;
				}
				if (!this._waitServerResult)
				{
					this._waitServerResult = true;
					return false;
				}
			}
		}
		else if (groupName == "zhuangBeiEquipType" && this._tutorState == 3 && ((name == "radTouKui" && this._tutorSubStep == 3) || (name == "radKuiJia" && this._tutorSubStep == 5) || (name == "radTuiJia" && this._tutorSubStep == 7)))
		{
			this.nextTutorSubStep();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Called once per GUI pass. Texture 0 of the component is the highlight and texture 1 is the
	/// tip background. Each step wraps its drawing in GUI.BeginGroup so the component rects apply
	/// relative to their group. The tip box sits at (160, 200), or lower at y 400 on steps that
	/// show the equipment list.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		Texture2D texture2D = component._texture2DList[0];
		Texture2D texture2D2 = component._texture2DList[1];
		Rect rect = new Rect(160f, 200f, 400f, 120f);
		if (this._tutorState == 0)
		{
			if (this._tutorSubStep == 0)
			{
				GUI.BeginGroup(this._menu._groupRect);
				GUIMain.Instance.drawGUIComponent(this._menu, 0, this._btnBuZheng, 0);
				// Step 0.0 blinks btnBuZheng and waits for the press handled in onButtonPressed.
				this.drawBlinkTexture(this._btnBuZheng._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 10), texture2D2);
			}
		}
		else if (this._tutorState == 1)
		{
			if (this._tutorSubStep == 0)
			{
				GUI.BeginGroup(this._buZhengHeadIcon._groupRect);
				GUIMain.Instance.drawGUIComponent(this._buZhengHeadIcon, 0, this._headIcon1, 0);
				// Here the highlight is drawn without blinking. Either a press on btnHeadIcon1 or
				// the timed wait moves on to state 2.
				GUIMain.Instance.drawScaleTexture(this._headIcon1._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 6), texture2D2);
				this.waitTimeNextState();
			}
		}
		else if (this._tutorState == 2)
		{
			// Sub-step 2.0 shows only a tip and advances by timer or by the dummy button.
			if (this._tutorSubStep == 0)
			{
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 11), texture2D2);
				this.waitTimeNextSubStep();
			}
			else if (this._tutorSubStep == 1)
			{
				GUI.BeginGroup(this._buZhengHeadIcon._groupRect);
				GUIMain.Instance.drawGUIComponent(this._buZhengHeadIcon, 0, this._headIcon2, 0);
				this.drawBlinkTexture(this._headIcon2._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 12), texture2D2);
			}
			else if (this._tutorSubStep == 2)
			{
				GUI.BeginGroup(this._buZhengRadB._groupRect);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._btnChangeChar, 0);
				this.drawBlinkTexture(this._btnChangeChar._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 13), texture2D2);
			}
			else if (this._tutorSubStep == 3)
			{
				// Step 2.3 shows the equipped group and the whole scroll list with btnEquip
				// blinking. It advances when equipCharResult reports success, or on the press
				// itself when offline.
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._zhuangBeiScrollList._groupRect);
				for (int i = 0; i < this._zhuangBeiScrollList._guiComponentList.Length; i++)
				{
					GUIMain.Instance.drawGUIComponent(this._zhuangBeiScrollList, 0, this._zhuangBeiScrollList._guiComponentList[i], i);
				}
				this.drawBlinkTexture(this._btnEquip._rect, texture2D);
				GUI.EndGroup();
				Rect rect2 = new Rect(160f, 400f, 400f, 120f);
				this.drawTips(rect2, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), texture2D2);
			}
			else if (this._tutorSubStep == 4)
			{
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._zhuangBeiA._groupRect);
				// Pressing btnBack here moves straight to state 3.
				GUIMain.Instance.drawGUIComponent(this._zhuangBeiA, 0, this._btnBack, 10);
				this.drawBlinkTexture(this._btnBack._rect, texture2D);
				GUI.EndGroup();
				Rect rect3 = new Rect(160f, 400f, 400f, 120f);
				this.drawTips(rect3, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 15), texture2D2);
			}
		}
		else if (this._tutorState == 3)
		{
			if (this._tutorSubStep == 0)
			{
				GUI.BeginGroup(this._buZhengRadEquip._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._buZhengRadEquip);
				GUI.EndGroup();
				// The fixed highlight covers the whole radio group rect, drawn outside BeginGroup
				// so that rect is used in screen space.
				GUIMain.Instance.drawScaleTexture(this._buZhengRadEquip._groupRect, texture2D);
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 7), texture2D2);
				this.waitTimeNextSubStep();
			}
			else if (this._tutorSubStep == 1)
			{
				GUI.BeginGroup(this._buZhengRadEquip._groupRect);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadEquip, 0, this._radWuQi, 0);
				this.drawBlinkTexture(this._radWuQi._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 16), texture2D2);
			}
			else if (this._tutorSubStep == 2)
			{
				// The even sub-steps 2, 4, 6 and 8 of state 3 repeat this list view. Each is left
				// through charEquipItemResult, or through an offline press, before the next radio
				// step.
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._zhuangBeiScrollList._groupRect);
				for (int j = 0; j < this._zhuangBeiScrollList._guiComponentList.Length; j++)
				{
					GUIMain.Instance.drawGUIComponent(this._zhuangBeiScrollList, 0, this._zhuangBeiScrollList._guiComponentList[j], j);
				}
				this.drawBlinkTexture(this._btnEquip._rect, texture2D);
				GUI.EndGroup();
				Rect rect4 = new Rect(160f, 400f, 400f, 120f);
				this.drawTips(rect4, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), texture2D2);
			}
			else if (this._tutorSubStep == 3)
			{
				GUI.BeginGroup(this._zhuangBeiEquipType._groupRect);
				GUIMain.Instance.drawGUIComponent(this._zhuangBeiEquipType, 0, this._radTouKui, 0);
				GUIMain.Instance.drawGUIComponent(this._zhuangBeiEquipType, 0, this._touKui, 0);
				this.drawBlinkTexture(this._radTouKui._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 17), texture2D2);
			}
			else if (this._tutorSubStep == 4)
			{
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._zhuangBeiScrollList._groupRect);
				for (int k = 0; k < this._zhuangBeiScrollList._guiComponentList.Length; k++)
				{
					GUIMain.Instance.drawGUIComponent(this._zhuangBeiScrollList, 0, this._zhuangBeiScrollList._guiComponentList[k], k);
				}
				this.drawBlinkTexture(this._btnEquip._rect, texture2D);
				GUI.EndGroup();
				Rect rect5 = new Rect(160f, 400f, 400f, 120f);
				this.drawTips(rect5, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), texture2D2);
			}
			else if (this._tutorSubStep == 5)
			{
				GUI.BeginGroup(this._zhuangBeiEquipType._groupRect);
				GUIMain.Instance.drawGUIComponent(this._zhuangBeiEquipType, 0, this._radKuiJia, 0);
				GUIMain.Instance.drawGUIComponent(this._zhuangBeiEquipType, 0, this._kuiJia, 0);
				this.drawBlinkTexture(this._radKuiJia._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 18), texture2D2);
			}
			else if (this._tutorSubStep == 6)
			{
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._zhuangBeiScrollList._groupRect);
				for (int l = 0; l < this._zhuangBeiScrollList._guiComponentList.Length; l++)
				{
					GUIMain.Instance.drawGUIComponent(this._zhuangBeiScrollList, 0, this._zhuangBeiScrollList._guiComponentList[l], l);
				}
				this.drawBlinkTexture(this._btnEquip._rect, texture2D);
				GUI.EndGroup();
				Rect rect6 = new Rect(160f, 400f, 400f, 120f);
				this.drawTips(rect6, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), texture2D2);
			}
			else if (this._tutorSubStep == 7)
			{
				GUI.BeginGroup(this._zhuangBeiEquipType._groupRect);
				GUIMain.Instance.drawGUIComponent(this._zhuangBeiEquipType, 0, this._radTuiJia, 0);
				GUIMain.Instance.drawGUIComponent(this._zhuangBeiEquipType, 0, this._tuiJia, 0);
				this.drawBlinkTexture(this._radTuiJia._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 19), texture2D2);
			}
			else if (this._tutorSubStep == 8)
			{
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._zhuangBeiScrollList._groupRect);
				for (int m = 0; m < this._zhuangBeiScrollList._guiComponentList.Length; m++)
				{
					GUIMain.Instance.drawGUIComponent(this._zhuangBeiScrollList, 0, this._zhuangBeiScrollList._guiComponentList[m], m);
				}
				this.drawBlinkTexture(this._btnEquip._rect, texture2D);
				GUI.EndGroup();
				Rect rect7 = new Rect(160f, 400f, 400f, 120f);
				this.drawTips(rect7, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), texture2D2);
			}
			else if (this._tutorSubStep == 9)
			{
				// No tip is drawn at 3.9. Pressing btnBuZheng moves to 3.10.
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._menu._groupRect);
				GUIMain.Instance.drawGUIComponent(this._menu, 0, this._btnBuZheng, 10);
				this.drawBlinkTexture(this._btnBuZheng._rect, texture2D);
				GUI.EndGroup();
			}
			else if (this._tutorSubStep == 10)
			{
				// 3.10 draws nothing and only queues state 4. The change is applied at the end of
				// this same call.
				this.nextTutorState();
			}
		}
		else if (this._tutorState == 4)
		{
			if (this._tutorSubStep == 0)
			{
				// Clears battle item slot 1, when that slot exists and is set, so the walkthrough
				// starts from an empty slot before asking the player to fill it.
				if (Inventory.mainInstance.battleItemIds.Count >= 2 && Inventory.mainInstance.battleItemIds[1] != 0)
				{
					Inventory.mainInstance.battleItemIds[1] = 0;
				}
				GUI.BeginGroup(this._buZhengRadB._groupRect);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._item1, 0);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._item2, 0);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._item3, 0);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._btnItem1, 0);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._btnItem2, 0);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._btnItem3, 0);
				// Builds one highlight box from item1's top-left corner to item3's bottom-right
				// corner, less 2 on each far edge. Example: item1 at (10,10,50,50) and item3 at
				// (130,10,50,50) give x 10 to 178, y 10 to 58.
				Rect rect8 = this._item1._rect;
				rect8.xMax = this._item3._rect.xMax - 2f;
				rect8.yMax = this._item3._rect.yMax - 2f;
				GUIMain.Instance.drawScaleTexture(rect8, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 9), texture2D2);
				this.waitTimeNextSubStep();
			}
			else if (this._tutorSubStep == 1)
			{
				GUI.BeginGroup(this._buZhengRadB._groupRect);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._item2, 0);
				GUIMain.Instance.drawGUIComponent(this._buZhengRadB, 0, this._btnItem2, 0);
				this.drawBlinkTexture(this._item2._rect, texture2D);
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 20), texture2D2);
			}
			else if (this._tutorSubStep == 2)
			{
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._zhuangBeiScrollList._groupRect);
				// With at least two list entries, the list is drawn with 1 instead of 0 as the
				// second argument. The blink is moved down by _nextItemDeltaY, so it sits on the
				// second row's equip button. Otherwise the first row is used. setBattleItemResult
				// or an offline press advances.
				if (this._zhuangBeiScrollList._listItemDetail._curItemCount >= 2)
				{
					for (int n = 0; n < this._zhuangBeiScrollList._guiComponentList.Length; n++)
					{
						GUIMain.Instance.drawGUIComponent(this._zhuangBeiScrollList, 1, this._zhuangBeiScrollList._guiComponentList[n], n);
					}
					Rect rect9 = this._btnEquip._rect;
					rect9.y += this._zhuangBeiScrollList._listItemDetail._nextItemDeltaY;
					this.drawBlinkTexture(rect9, texture2D);
				}
				else
				{
					for (int num = 0; num < this._zhuangBeiScrollList._guiComponentList.Length; num++)
					{
						GUIMain.Instance.drawGUIComponent(this._zhuangBeiScrollList, 0, this._zhuangBeiScrollList._guiComponentList[num], num);
					}
					this.drawBlinkTexture(this._btnEquip._rect, texture2D);
				}
				GUI.EndGroup();
				this.drawTips(rect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 14), texture2D2);
			}
			else if (this._tutorSubStep == 3)
			{
				GUI.BeginGroup(this._zhuangBeiEquiped._groupRect);
				GUIMain.Instance.drawGUIComponentGroup(this._zhuangBeiEquiped);
				GUI.EndGroup();
				GUI.BeginGroup(this._menu._groupRect);
				GUIMain.Instance.drawGUIComponent(this._menu, 0, this._btnBuZheng, 10);
				this.drawBlinkTexture(this._btnBuZheng._rect, texture2D);
				GUI.EndGroup();
			}
			else if (this._tutorSubStep == 4)
			{
				// Reports the tutor finished. This repeats on every draw while at 4.4, since
				// nothing advances past it.
				GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.BU_ZHENG, true);
			}
		}
		// The flags are set only by the waitTime methods and cleared on each step change, so the
		// full-screen catcher exists only during timed steps.
		if (this._enableDummyButtonNextState || this._enableDummyButtonNextSubStep)
		{
			this.drawDummyButton(this._screenRect, string.Empty);
		}
		// Running this last means step changes requested by presses, callbacks or the timers show
		// up on the next draw, never partway through this one.
		this.updatePending();
		return true;
	}

	/// <summary>
	/// Any result clears the wait, but only a success at one of the list sub-steps 2, 4, 6 or 8 of
	/// state 3 advances. A failure lets the next btnEquip press start a new wait.
	/// </summary>
	private void charEquipItemResult(bool result)
	{
		this._waitServerResult = false;
		if (result && this._tutorState == 3 && (this._tutorSubStep == 2 || this._tutorSubStep == 4 || this._tutorSubStep == 6 || this._tutorSubStep == 8))
		{
			this.nextTutorSubStep();
		}
	}

	/// <summary>
	/// Only a success while at 2.3 advances. The character ids are not used here.
	/// </summary>
	private void equipCharResult(bool result, string charUID1, string charUID2, string charUID3)
	{
		this._waitServerResult = false;
		if (result && this._tutorState == 2 && this._tutorSubStep == 3)
		{
			this.nextTutorSubStep();
		}
	}

	/// <summary>
	/// Only a success while at 4.2 advances.
	/// </summary>
	private void setBattleItemResult(bool result)
	{
		this._waitServerResult = false;
		if (result && this._tutorState == 4 && this._tutorSubStep == 2)
		{
			this.nextTutorSubStep();
		}
	}

	private GUIMain.GUIComponentGroup _menu;

	private GUIMain.GUIComponentGroup _buZhengHeadIcon;

	private GUIMain.GUIComponentGroup _buZhengRadEquip;

	private GUIMain.GUIComponentGroup _buZhengRadB;

	private GUIMain.GUIComponentGroup _zhuangBeiScrollList;

	private GUIMain.GUIComponentGroup _zhuangBeiA;

	private GUIMain.GUIComponentGroup _zhuangBeiEquiped;

	private GUIMain.GUIComponentGroup _zhuangBeiEquipType;

	private GUIMain.GUIComponent _btnBuZheng;

	private GUIMain.GUIComponent _btnZhengTao;

	private GUIMain.GUIComponent _headIcon1;

	private GUIMain.GUIComponent _headIcon2;

	private GUIMain.GUIComponent _btnChangeChar;

	private GUIMain.GUIComponent _btnEquip;

	private GUIMain.GUIComponent _btnBack;

	private GUIMain.GUIComponent _radWuQi;

	private GUIMain.GUIComponent _radTouKui;

	private GUIMain.GUIComponent _radKuiJia;

	private GUIMain.GUIComponent _radTuiJia;

	private GUIMain.GUIComponent _radShiPin;

	private GUIMain.GUIComponent _touKui;

	private GUIMain.GUIComponent _kuiJia;

	private GUIMain.GUIComponent _tuiJia;

	private GUIMain.GUIComponent _item1;

	private GUIMain.GUIComponent _item2;

	private GUIMain.GUIComponent _item3;

	private GUIMain.GUIComponent _btnItem1;

	private GUIMain.GUIComponent _btnItem2;

	private GUIMain.GUIComponent _btnItem3;

	/// <summary>
	/// Set by the first online btnEquip press and cleared by any of the three result handlers.
	/// </summary>
	private bool _waitServerResult;

	/// <summary>
	/// Declared in order 0 to 4, matching the integer _tutorState values compared throughout this
	/// class.
	/// </summary>
	public enum TutorState
	{
		BU_ZHENG_ICON,
		HEAD_ICON,
		CHANGE_CHAR,
		EQUIP,
		BATTLE_ITEM
	}
}
