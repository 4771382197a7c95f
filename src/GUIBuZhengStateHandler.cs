/*
 * Drives the team-formation screen. It shows four selectable cards: slots 0 to 2 take the
 * character equipment radio group and slot 3 takes the supporter one. It also shows team totals,
 * equipment slot icons, battle items and an optional 3D preview of the selected character.
 * `_selectedCardIndex` is the shared state that drawing and button handling both read.
 * `changeSelected` updates group visibility, rebuilds the equipment icon arrays and refreshes the
 * preview after any selection change. Equipment, item and change-character buttons all switch to
 * `GUIZhuangBeiStateHandler`, passing the selected card's info and an action string. `init` must
 * run before `enterState`, because it fetches the groups, the previewer and the font that the
 * other methods use.
 */
using UnityEngine;

public class GUIBuZhengStateHandler : GUIStateHandler
{
	/// <summary>
	/// Supplies card info, head icons and battle item icons and quantities by card index. Both
	/// drawing and button handling ask it about the current `_selectedCardIndex`.
	/// </summary>
	private GUICharIconHandler _charIconHandler;

	private GUIMain.GUIComponentGroup _equipTypeGroup;

	private GUIMain.GUIComponentGroup _equipSupporterGroup;

	private UnitPreviewer _unitPreviewer;

	/// <summary>
	/// Card slot 0 to 3, where 3 is the supporter slot. It starts at 0 and is not reset by
	/// `enterState`, so a later entry keeps the previous selection.
	/// </summary>
	private int _selectedCardIndex;

	/// <summary>
	/// Icon per equipment slot for the selected card. The index is the position of the matching
	/// subclass in `EQUIP_SLOT_SUBCLASS`, and null means the slot is empty. `updateEquipButtonIcon`
	/// reallocates it with five entries on every call.
	/// </summary>
	private Texture2D[] _equipItemTexture;

	/// <summary>
	/// Parallel to `_equipItemTexture`. A true entry marks a texture taken from an equipped item's
	/// icon, and the draw code insets that icon inside its slot rectangle.
	/// </summary>
	private bool[] _iconTexture;

	private int _totalAtk;

	private int _totalDef;

	private int _totalPower;

	/// <summary>
	/// Toggled by `btnCg3D`. When true, the model background and the unit preview are drawn, and
	/// the card front is drawn with its last argument false.
	/// </summary>
	private bool _displayModel;

	private GuiTextureFont _itemQtyTextureFont;

	public override void init()
	{
		// The group names and the `fontItemQty` font must exist. `GUIMainEventHandler` must sit on
		// the same GameObject, because the previewer and font come from it.
		this._charIconHandler = GUIStateHandler.attachComponentTo<GUICharIconHandler>(base.gameObject);
		this._equipTypeGroup = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquip");
		this._equipSupporterGroup = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquipSupporter");
		GUIMainEventHandler component = base.gameObject.GetComponent<GUIMainEventHandler>();
		this._unitPreviewer = component._unitPreviewer;
		this._itemQtyTextureFont = component.getGUITextureFont("fontItemQty");
	}

	public override string getName()
	{
		return "BuZheng";
	}

	public override void enterState(EnterStateParam param)
	{
		// `updateModel` changes `enabled` only while `_displayModel` is true. With the 2D view,
		// the previewer therefore stays enabled from here until `leaveState`.
		this._unitPreviewer.enabled = true;
		this._charIconHandler.enterState(param);
		// Attack, defence and power totals are computed once per entry and cached. Selecting
		// another card does not recompute them.
		Inventory.mainInstance.calcTeamTotalAtkDef(out this._totalAtk, out this._totalDef);
		Inventory.mainInstance.calcTeamTotalPower(out this._totalPower);
		// `changeSelected` reads card info from `_charIconHandler`, so it runs after that
		// handler's own `enterState`.
		this.changeSelected();
	}

	public override void leaveState()
	{
		if (this._unitPreviewer != null)
		{
			this._unitPreviewer.enabled = false;
		}
	}

	/// <summary>
	/// Returns true for every recognised button, even when attaching the equipment state returns
	/// null. Unrecognised names fall through to false.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		if (groupName == "buZhengRadEquip")
		{
			// The five character equipment radios. The radio name itself becomes `_action`, so the
			// receiving state sees which slot was pressed.
			if (name == "radWuQi" || name == "radTouKui" || name == "radKuiJia" || name == "radTuiJia" || name == "radShiPin")
			{
				GUIStateHandler equipState = GUIStateHandler.attachComponentTo<GUIZhuangBeiStateHandler>(base.gameObject);
				if (equipState != null)
				{
					EnterStateZhuangBeiParam equipParam = new EnterStateZhuangBeiParam();
					equipParam._selectedItemCharSupporterInfo = this.getSelectedCharSupporter();
					equipParam._action = name;
					GUIMainEventHandler.Instance.updateState(equipState, equipParam);
				}
				return true;
			}
		}
		else if (groupName == "buZhengRadEquipSupporter")
		{
			if (name == "radSupporterWuQi" || name == "radSupporterFaBao")
			{
				GUIStateHandler supporterEquipState = GUIStateHandler.attachComponentTo<GUIZhuangBeiStateHandler>(base.gameObject);
				if (supporterEquipState != null)
				{
					EnterStateZhuangBeiParam supporterEquipParam = new EnterStateZhuangBeiParam();
					supporterEquipParam._selectedItemCharSupporterInfo = this.getSelectedCharSupporter();
					supporterEquipParam._action = name;
					GUIMainEventHandler.Instance.updateState(supporterEquipState, supporterEquipParam);
				}
				return true;
			}
		}
		else if (groupName == "buZhengRadB")
		{
			if (name == "btnCg3D")
			{
				this.changeView();
				return true;
			}
			if (name == "btnChangeChar")
			{
				GUIStateHandler changeCharState = GUIStateHandler.attachComponentTo<GUIZhuangBeiStateHandler>(base.gameObject);
				if (changeCharState != null)
				{
					EnterStateZhuangBeiParam changeCharParam = new EnterStateZhuangBeiParam();
					changeCharParam._selectedItemCharSupporterInfo = this.getSelectedCharSupporter();
					// Maps the card slot to an action. For an index outside 0 to 3, no case
					// matches and `_action` is left as the new parameter object holds it.
					switch (this._selectedCardIndex)
					{
					case 0:
						changeCharParam._action = "changeChar1";
						break;
					case 1:
						changeCharParam._action = "changeChar2";
						break;
					case 2:
						changeCharParam._action = "changeChar3";
						break;
					case 3:
						changeCharParam._action = "changeSupporter";
						break;
					}
					GUIMainEventHandler.Instance.updateState(changeCharState, changeCharParam);
				}
				return true;
			}
			// Battle item buttons also go to the equipment state, with the button name as the
			// action.
			if (name == "btnItem1" || name == "btnItem2" || name == "btnItem3")
			{
				GUIStateHandler itemState = GUIStateHandler.attachComponentTo<GUIZhuangBeiStateHandler>(base.gameObject);
				if (itemState != null)
				{
					EnterStateZhuangBeiParam itemParam = new EnterStateZhuangBeiParam();
					itemParam._selectedItemCharSupporterInfo = this.getSelectedCharSupporter();
					itemParam._action = name;
					GUIMainEventHandler.Instance.updateState(itemState, itemParam);
				}
				return true;
			}
		}
		else if (groupName == "buZhengHeadIcon")
		{
			// Each head icon selects its card slot. `changeSelected` then refreshes the groups,
			// icons and preview for that slot.
			if (name == "btnHeadIcon1")
			{
				this._selectedCardIndex = 0;
				this.changeSelected();
				return true;
			}
			if (name == "btnHeadIcon2")
			{
				this._selectedCardIndex = 1;
				this.changeSelected();
				return true;
			}
			if (name == "btnHeadIcon3")
			{
				this._selectedCardIndex = 2;
				this.changeSelected();
				return true;
			}
			if (name == "btnHeadIcon4")
			{
				this._selectedCardIndex = 3;
				this.changeSelected();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when it handled drawing itself. Item and equipment slots return false when they
	/// have nothing to draw, leaving that component to the caller.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		Rect rect = component._rect;
		if (groupName == "buZhengA")
		{
			if (name == "cardFrontBg")
			{
				GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			if (name == "cardBackBg")
			{
				GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			if (name == "modelBg")
			{
				if (this._displayModel)
				{
					GUI.DrawTexture(rect, component._texture2DList[1]);
				}
				return true;
			}
			if (name == "cardFront")
			{
				// With the model shown, the last argument is false, so the card front is drawn
				// differently beside the 3D preview.
				this._charIconHandler.drawCard(componentGroup, component, this._selectedCardIndex, true, !this._displayModel);
				return true;
			}
			if (name == "cardBack")
			{
				this._charIconHandler.drawCard(componentGroup, component, this._selectedCardIndex, false, true);
				return true;
			}
			if (name == "totalAtk")
			{
				GUI.Label(rect, this._totalAtk.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "totalDefense")
			{
				GUI.Label(rect, this._totalDef.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "totalZhanLi")
			{
				// Unlike attack and defence, this total is read from the inventory every time it
				// is drawn rather than cached on entry.
				GUI.Label(rect, Inventory.mainInstance.totalZhanLi.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "unitPreview")
			{
				ItemCharSupporterInfo selectedInfo = this._charIconHandler.getCharCardInfoList(this._selectedCardIndex);
				// Only character cards get a 3D preview. Supporter or empty slots draw nothing
				// even with `_displayModel` on.
				if (this._displayModel && selectedInfo != null && selectedInfo._isChar && this._unitPreviewer != null)
				{
					this._unitPreviewer.drawGUI(rect);
				}
				return true;
			}
			if (name == "notEq")
			{
				if (this.getSelectedCharSupporter() != null)
				{
					// Draws a placeholder at each empty slot, stepping 98 px down per slot. For
					// example, if slot 1 is empty, the mark lands at the original y + 98. The slot
					// count comes from the character or supporter table and must not exceed the
					// five-entry texture array.
					if (this._selectedCardIndex != 3)
					{
						for (int i = 0; i < CharAttrib.EQUIP_SLOT_SUBCLASS.Length; i++)
						{
							if (this._equipItemTexture[i] == null)
							{
								GUI.DrawTexture(rect, component._texture2DList[0]);
							}
							rect.y += 98f;
						}
					}
					else
					{
						for (int j = 0; j < SupporterAttrib.EQUIP_SLOT_SUBCLASS.Length; j++)
						{
							if (this._equipItemTexture[j] == null)
							{
								GUI.DrawTexture(rect, component._texture2DList[0]);
							}
							rect.y += 98f;
						}
					}
				}
				return true;
			}
		}
		else if (groupName == "buZhengHeadIcon")
		{
			if (name == "btnHeadIcon1")
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				// The frame is always drawn. The highlight overlay appears only when a head icon
				// was actually drawn for this slot and it is the selected one.
				if (this._charIconHandler.drawHeadIcon(component, 0) && this._selectedCardIndex == 0)
				{
					GUI.DrawTexture(rect, component._texture2DList[1]);
				}
				return true;
			}
			if (name == "btnHeadIcon2")
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				if (this._charIconHandler.drawHeadIcon(component, 1) && this._selectedCardIndex == 1)
				{
					GUI.DrawTexture(rect, component._texture2DList[1]);
				}
				return true;
			}
			if (name == "btnHeadIcon3")
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				if (this._charIconHandler.drawHeadIcon(component, 2) && this._selectedCardIndex == 2)
				{
					GUI.DrawTexture(rect, component._texture2DList[1]);
				}
				return true;
			}
			if (name == "btnHeadIcon4")
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				if (this._charIconHandler.drawHeadIcon(component, 3) && this._selectedCardIndex == 3)
				{
					GUI.DrawTexture(rect, component._texture2DList[1]);
				}
				return true;
			}
		}
		else if (groupName == "buZhengRadB")
		{
			if (name == "item1")
			{
				if (this._charIconHandler.drawBattleItemIcon(rect, 0))
				{
					// The quantity is drawn 60 px right of the icon rectangle, anchored
					// lower-left.
					rect.x += 60f;
					this._itemQtyTextureFont.drawString(rect, this._charIconHandler.getBattleItemQty(0).ToString(), 1f, 1f, TextAnchor.LowerLeft);
					return true;
				}
				return false;
			}
			else if (name == "item2")
			{
				if (this._charIconHandler.drawBattleItemIcon(rect, 1))
				{
					rect.x += 60f;
					this._itemQtyTextureFont.drawString(rect, this._charIconHandler.getBattleItemQty(1).ToString(), 1f, 1f, TextAnchor.LowerLeft);
					return true;
				}
				return false;
			}
			else if (name == "item3")
			{
				if (this._charIconHandler.drawBattleItemIcon(rect, 2))
				{
					rect.x += 60f;
					this._itemQtyTextureFont.drawString(rect, this._charIconHandler.getBattleItemQty(2).ToString(), 1f, 1f, TextAnchor.LowerLeft);
					return true;
				}
				return false;
			}
		}
		else if (groupName == "buZhengRadEquip")
		{
			if (name == "wuQi")
			{
				if (this._equipItemTexture[0] != null)
				{
					// Item icons are inset. For example, an 80×80 rectangle at (100,200) becomes
					// 70×70 at (103,204).
					if (this._iconTexture[0])
					{
						rect.x += 3f;
						rect.y += 4f;
						rect.width -= 10f;
						rect.height -= 10f;
					}
					GUI.DrawTexture(rect, this._equipItemTexture[0]);
					return true;
				}
				return false;
			}
			else if (name == "touKui")
			{
				if (this._equipItemTexture[1] != null)
				{
					if (this._iconTexture[1])
					{
						rect.x += 3f;
						rect.y += 4f;
						rect.width -= 10f;
						rect.height -= 10f;
					}
					GUI.DrawTexture(rect, this._equipItemTexture[1]);
					return true;
				}
				return false;
			}
			else if (name == "kuiJia")
			{
				if (this._equipItemTexture[2] != null)
				{
					if (this._iconTexture[2])
					{
						rect.x += 3f;
						rect.y += 4f;
						rect.width -= 10f;
						rect.height -= 10f;
					}
					GUI.DrawTexture(rect, this._equipItemTexture[2]);
					return true;
				}
				return false;
			}
			else if (name == "tuiJia")
			{
				if (this._equipItemTexture[3] != null)
				{
					if (this._iconTexture[3])
					{
						rect.x += 3f;
						rect.y += 4f;
						rect.width -= 10f;
						rect.height -= 10f;
					}
					GUI.DrawTexture(rect, this._equipItemTexture[3]);
					return true;
				}
				return false;
			}
			else if (name == "shiPin")
			{
				if (this._equipItemTexture[4] != null)
				{
					if (this._iconTexture[4])
					{
						rect.x += 3f;
						rect.y += 4f;
						rect.width -= 10f;
						rect.height -= 10f;
					}
					GUI.DrawTexture(rect, this._equipItemTexture[4]);
					return true;
				}
				return false;
			}
		}
		else if (groupName == "buZhengRadEquipSupporter")
		{
			// Supporter slots reuse indices 0 and 1 of the same arrays, which
			// `updateEquipButtonIcon` fills from the supporter table when a supporter is selected.
			if (name == "supporterWuQi")
			{
				if (this._equipItemTexture[0] != null)
				{
					if (this._iconTexture[0])
					{
						rect.x += 3f;
						rect.y += 4f;
						rect.width -= 10f;
						rect.height -= 10f;
					}
					GUI.DrawTexture(rect, this._equipItemTexture[0]);
					return true;
				}
				return false;
			}
			else if (name == "supporterFaBao")
			{
				if (this._equipItemTexture[1] != null)
				{
					if (this._iconTexture[1])
					{
						rect.x += 3f;
						rect.y += 4f;
						rect.width -= 10f;
						rect.height -= 10f;
					}
					GUI.DrawTexture(rect, this._equipItemTexture[1]);
					return true;
				}
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the card info for the current slot, which may be null for an empty slot.
	/// </summary>
	private ItemCharSupporterInfo getSelectedCharSupporter()
	{
		return this._charIconHandler.getCharCardInfoList(this._selectedCardIndex);
	}

	/// <summary>
	/// Hides both equipment groups first, then shows at most one. Slots 0 to 2 show the character
	/// group and slot 3 the supporter group, and only when the slot holds a card.
	/// </summary>
	private void changeSelected()
	{
		this._equipTypeGroup._visible = false;
		this._equipSupporterGroup._visible = false;
		ItemCharSupporterInfo selectedCharSupporter = this.getSelectedCharSupporter();
		if (this._selectedCardIndex == 0)
		{
			this._equipTypeGroup._visible = (selectedCharSupporter != null);
		}
		else if (this._selectedCardIndex == 1)
		{
			this._equipTypeGroup._visible = (selectedCharSupporter != null);
		}
		else if (this._selectedCardIndex == 2)
		{
			this._equipTypeGroup._visible = (selectedCharSupporter != null);
		}
		else if (this._selectedCardIndex == 3)
		{
			this._equipSupporterGroup._visible = (selectedCharSupporter != null);
		}
		this.updateEquipButtonIcon(this.getSelectedCharSupporter());
		this.updateModel();
	}

	/// <summary>
	/// Reallocating the arrays clears icons left over from the previously selected card. Each
	/// equipped item fills the first slot whose subclass matches its own. Null entries and items
	/// with no matching subclass are skipped, and a later item with the same subclass overwrites an
	/// earlier one.
	/// </summary>
	public void updateEquipButtonIcon(ItemCharSupporterInfo selectedInfo)
	{
		this._equipItemTexture = new Texture2D[5];
		this._iconTexture = new bool[5];
		if (selectedInfo != null)
		{
			if (selectedInfo._isChar)
			{
				foreach (InvItemData charEquip in selectedInfo.CharAttrib.equipment)
				{
					if (!(charEquip == null))
					{
						for (int i = 0; i < CharAttrib.EQUIP_SLOT_SUBCLASS.Length; i++)
						{
							if (charEquip.itemInfo.itemSubClass == CharAttrib.EQUIP_SLOT_SUBCLASS[i])
							{
								this._equipItemTexture[i] = charEquip.itemInfo.iconTexture;
								this._iconTexture[i] = true;
								break;
							}
						}
					}
				}
			}
			else if (selectedInfo._isSupporter)
			{
				foreach (InvItemData supporterEquip in selectedInfo.SupporterAttrib.equipment)
				{
					if (!(supporterEquip == null))
					{
						for (int j = 0; j < SupporterAttrib.EQUIP_SLOT_SUBCLASS.Length; j++)
						{
							if (supporterEquip.itemInfo.itemSubClass == SupporterAttrib.EQUIP_SLOT_SUBCLASS[j])
							{
								this._equipItemTexture[j] = supporterEquip.itemInfo.iconTexture;
								this._iconTexture[j] = true;
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Flips between the card and 3D views and reapplies the preview for the current card.
	/// </summary>
	private void changeView()
	{
		this._displayModel = !this._displayModel;
		this.updateModel();
	}

	/// <summary>
	/// Does nothing while the card view is active. Otherwise it loads the selected character into
	/// the previewer, or disables the previewer for a supporter or empty slot.
	/// </summary>
	private void updateModel()
	{
		if (this._displayModel && this._unitPreviewer != null)
		{
			ItemCharSupporterInfo selectedInfo = this._charIconHandler.getCharCardInfoList(this._selectedCardIndex);
			if (selectedInfo != null && selectedInfo._isChar)
			{
				this._unitPreviewer.enabled = true;
				this._unitPreviewer.setPendingCharAttrib(selectedInfo.CharAttrib, null);
			}
			else
			{
				this._unitPreviewer.enabled = false;
			}
		}
	}
}
