/*
 * Runs the equipment screen, where the player chooses gear, three battle food slots, battle
 * characters and the supporter for a selected character or supporter. enterState subscribes to
 * connection events and turns an action string into a Mode. Button presses in the named component
 * groups also go through changeMode, which rebuilds the candidate list and the "currently
 * equipped" entry, then sorts the list and resizes the scroll list. onDummyDrawComponent draws the
 * rows from that state. Each equip or unequip either sends a server command, whose result event
 * later calls changeMode, or edits Inventory directly offline and calls changeMode at once.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// State handler for the "ZhuangBei" screen. The fields below hold state shared between button
/// handling, drawing and the server-result callbacks.
/// </summary>
public class GUIZhuangBeiStateHandler : GUIStateHandler
{
	/// <summary>
	/// The order of these values is relied on. changeMode indexes its subclass mapping with the
	/// first seven values and tests mode &lt; SUPPORTER_WEAPON, and the food code gets a battle
	/// item slot from mode - FOOD_1. Inserting or reordering values shifts all of these.
	/// </summary>
	public enum Mode
	{
		WEAPON,
		TOU_KUI,
		KUI_JIA,
		TUI_JIA,
		SHI_PIN,
		SUPPORTER_WEAPON,
		SUPPORTER_FA_BAO,
		FOOD_1,
		FOOD_2,
		FOOD_3,
		CHAR_1,
		CHAR_2,
		CHAR_3,
		SUPPORTER,
	}
	GUIMain.GUIComponentGroup _bgGroup;
	GUIMain.GUIComponentGroup _equipTypeGroup;
	GUIMain.GUIComponentGroup _equipSupporterGroup;
	GUIMain.GUIComponentGroup _rMenuGroup;
	GUIMain.GUIComponentGroup _rMenuItemGroup;
	GUIMain.GUIComponentGroup _equipedGroup;
	GUIMain.GUIComponentGroup _scrollList;
	GUIMain.GUIComponent _btnBack;
	GUICharIconHandler _charIconHandler;
	
	string _pendingButtonPressName;
	
	/// <summary>
	/// Candidate rows for the scroll list. changeMode rebuilds it and sortDelegate replaces its
	/// contents. Button and draw callbacks index it with listItemIndex.
	/// </summary>
	List<ItemCharSupporterInfo> _displayList;
	/// <summary>
	/// Created once in init and then reset and refilled by every changeMode. When it is empty, the
	/// "zhuangBeiEquiped" group draws nothing.
	/// </summary>
	ItemCharSupporterInfo _equipedItemCharSupporterInfo;
	/// <summary>
	/// The character or supporter being edited. It may be null, or reset to empty after an unequip.
	/// Equipping a character or supporter makes the new one the selection.
	/// </summary>
	ItemCharSupporterInfo _selectedItemCharSupporterInfo;
	
	/// <summary>
	/// Holds the character sent in an online equip command, so that equipCharResult can make it the
	/// selection once the server returns the new roster.
	/// </summary>
	ItemCharSupporterInfo _pendingEquipCharAttrib;
	
	/// <summary>
	/// Mode most recently applied by changeMode. Refresh calls pass it back in, and setBattleItem
	/// derives the food slot from it.
	/// </summary>
	Mode _selectedMode;
	/// <summary>
	/// Per-slot icons of the selected entry's current equipment, indexed by position in
	/// EQUIP_SLOT_SUBCLASS. Only updateEquipButtonIcon allocates these arrays, and it runs only in
	/// the seven equipment modes.
	/// </summary>
	private Texture2D[] _equipItemTexture;
	private bool[] _iconTexture;
	
	/// <summary>
	/// Chooses descending rarity order in changeMode. Nothing in this class assigns it.
	/// </summary>
	private bool _sortFlag = true;
	/// <summary>
	/// Horizontal shift applied in the food, character and supporter modes to make room for the
	/// right-hand menu. -90 moves the three groups 90 units left.
	/// </summary>
	private float _rightMenuDeltaX = -90; 
	/// <summary>
	/// Positions captured in init. changeMode restores them before adding the shift, so repeated
	/// mode changes do not accumulate it: a default of 100 becomes 10 every time, not 10 and then
	/// -80.
	/// </summary>
	private float _defaultBgGroupX;
	private float _defaultEquipedGroupX;
	private float _defaultScrollListX;
	
	public override void init()
	{
		// Group names must match the layout loaded by GUIMain. Any later access to a group that
		// was not found here fails.
		_bgGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiA");
		_equipTypeGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquipType");
		_equipSupporterGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquipSupporter");
		_rMenuGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiRMenu");
		_rMenuItemGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiRMenuItem");
		_equipedGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquiped");
		_scrollList = GUIMain.Instance.getGUIComponentGroup("zhuangBeiScrollList");
		
		// Same group as _bgGroup, looked up again only to find the back button inside it.
		GUIMain.GUIComponentGroup zhuangBeiAGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiA");
		_btnBack = GUIMain.Instance.getGUIComponent(zhuangBeiAGroup, "btnBack");

		// Must run before any changeMode call, because changeMode writes these values back into
		// the group rects.
		_defaultBgGroupX = _bgGroup._groupRect.x;
		_defaultEquipedGroupX = _equipedGroup._groupRect.x;
		_defaultScrollListX = _scrollList._groupRect.x;
		_charIconHandler = (GUICharIconHandler)GUIStateHandler.attachComponentTo<GUICharIconHandler>(gameObject);
		// These objects are reused for the lifetime of the handler. Later code only resets and
		// refills them, so they are never null after init.
		_equipedItemCharSupporterInfo = new  ItemCharSupporterInfo();
		_displayList = new List<ItemCharSupporterInfo>();
		_pendingEquipCharAttrib = new ItemCharSupporterInfo();
	}

	public override string getName()
	{
		return "ZhuangBei";
	}
		
	/// <summary>
	/// Removes the event subscriptions added in enterState, so server results no longer refresh
	/// this screen after it is left.
	/// </summary>
	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
	}
	
	/// <summary>
	/// Adds (flag true) or removes (flag false) the five server-result handlers. It does nothing
	/// offline or when there is no connection instance. enterState and leaveState must stay paired,
	/// because a second add without a remove would run every handler twice per event.
	/// </summary>
	void setGameConnectionEventHandler(bool flag)
	{
		if(!GameConfig.OnlineMode)
		{
			return;
		}
		
		if(GameConnectionEvent.Instance == null)
		{
			return;
		}
		
		if(flag)
		{
			GameConnectionEvent.Instance.charEquipItemEvent += charEquipItemResult;
			GameConnectionEvent.Instance.supporterEquipItemEvent += supporterEquipItemResult;
			GameConnectionEvent.Instance.equipCharEvent += equipCharResult;
			GameConnectionEvent.Instance.equipSupporterEvent += equipSupporterResult;
			GameConnectionEvent.Instance.setBattleItemEvent += setBattleItemResult;
		}
		else
		{
			GameConnectionEvent.Instance.charEquipItemEvent -= charEquipItemResult;
			GameConnectionEvent.Instance.supporterEquipItemEvent -= supporterEquipItemResult;
			GameConnectionEvent.Instance.equipCharEvent -= equipCharResult;
			GameConnectionEvent.Instance.equipSupporterEvent -= equipSupporterResult;
			GameConnectionEvent.Instance.setBattleItemEvent -= setBattleItemResult;	
		}		
	}
	
	public override void enterState(EnterStateParam param)
	{
		// Subscribes before any command can be sent from this screen, so the first result is not
		// missed.
		setGameConnectionEventHandler(true);
		_charIconHandler.enterState(param);
		// Cleared first, so that entering with any other parameter type leaves no selection and no
		// mode change.
		_selectedItemCharSupporterInfo = null;
		
		if(param is EnterStateZhuangBeiParam)
		{
			EnterStateZhuangBeiParam enterStateParam =(EnterStateZhuangBeiParam)param;
			_selectedItemCharSupporterInfo = enterStateParam._selectedItemCharSupporterInfo;
			string action = enterStateParam._action;
			// Each action string is also the name of the radio or menu button to highlight, except
			// the four character and supporter actions, which all highlight btnChangeChar. An
			// unrecognised action selects nothing and leaves the previous list in place.
			if(action == "radWuQi")
			{
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, action);
				changeMode(Mode.WEAPON, true);
			}
			else if(action =="radTouKui")
			{
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, action);
				changeMode(Mode.TOU_KUI, true);
			}
			else if(action == "radKuiJia")
			{
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, action);
				changeMode(Mode.KUI_JIA, true);
			}
			else if (action == "radTuiJia")
			{
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, action);
				changeMode(Mode.TUI_JIA, true);
			}
			else if(action == "radShiPin")
			{
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, action);
				changeMode(Mode.SHI_PIN, true);	
			}
			else if(action == "radSupporterWuQi")
			{
				GUIMain.Instance.selectGUIComponent(_equipSupporterGroup, action);
				changeMode(Mode.SUPPORTER_WEAPON, true);
			}
			else if(action == "radSupporterFaBao")
			{
				GUIMain.Instance.selectGUIComponent(_equipSupporterGroup, action);
				changeMode(Mode.SUPPORTER_FA_BAO, true);
			}
			else if (action == "btnItem1")
			{
				GUIMain.Instance.selectGUIComponent(_rMenuItemGroup, action);
				changeMode(Mode.FOOD_1, true);
			}
			else if(action == "btnItem2")
			{
				GUIMain.Instance.selectGUIComponent(_rMenuItemGroup, action);
				changeMode(Mode.FOOD_2, true);
			}
			else if(action == "btnItem3")
			{
				GUIMain.Instance.selectGUIComponent(_rMenuItemGroup, action);
				changeMode(Mode.FOOD_3, true);
			}
			else if(action == "changeChar1")
			{
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.CHAR_1, true);
			}
			else if(action == "changeChar2")
			{
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.CHAR_2, true);
			}
			else if(action == "changeChar3")
			{
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.CHAR_3, true);
			}
			else if(action == "changeSupporter")
			{
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.SUPPORTER, true);
			}
		}
	}
		
	/// <summary>
	/// Returns true when the press was handled here, and false so other handlers may take it. Every
	/// press in "zhuangBeiScrollList" counts as handled, even when it is not btnEquip.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentGroupName = componentGroup._groupName;
		string componentName = component._name;
		
		if (componentGroupName == "zhuangBeiA")
		{
			if(componentName == "btnBack")
			{
				// Switches to the GUIBuZhengStateHandler state on the same game object, with no
				// parameter.
				GUIStateHandler nextStateHandler = ((GUIStateHandler)GUIStateHandler.attachComponentTo<GUIBuZhengStateHandler>(gameObject));
			    GUIMainEventHandler.Instance.updateState(nextStateHandler, null);
				return true;
			}
		}
		else if (componentGroupName == "zhuangBeiEquipType")
		{
			if (componentName == "radWuQi")
			{
				changeMode(Mode.WEAPON, true);
			    return true;
			}
			else if (componentName == "radTouKui")
			{
				changeMode(Mode.TOU_KUI, true);
			    return true;
			}
			else if (componentName == "radKuiJia")
			{
				changeMode(Mode.KUI_JIA, true);
			    return true;
			}
			else if (componentName == "radTuiJia")
			{
				changeMode(Mode.TUI_JIA, true);
			    return true;
			}
			else if (componentName == "radShiPin")
			{
				changeMode(Mode.SHI_PIN, true);	
			    return true;
			}
		}
		else if (componentGroupName == "zhuangBeiEquipSupporter")
		{
			if (componentName == "radSupporterWuQi")
			{
				changeMode(Mode.SUPPORTER_WEAPON, true);
				return true;
			}
			else if (componentName == "radSupporterFaBao")
			{
				changeMode(Mode.SUPPORTER_FA_BAO, true);
				return true;
			}
		}
		else if (componentGroupName == "zhuangBeiRMenuItem")
		{
			if(componentName == "btnItem1")
			{
				changeMode(Mode.FOOD_1, true);	
				return true;		
			}
			else if(componentName == "btnItem2")
			{
				changeMode(Mode.FOOD_2, true);
				return true;
			}
			else if(componentName == "btnItem3")
			{
				changeMode(Mode.FOOD_3, true);
				return true;
			}
		}
		else if (componentGroupName == "zhuangBeiEquiped")
		{
			if (componentName == "btnSort")
			{				
				// Opens the sort popup over the current list. The id passed combines this
				// handler's hash with the mode index, and the popup hands its result back through
				// sortDelegate.
				GUIPopupSortStateHandler.FilterMethod filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_JIANG_FU;
				
				GUIPopupSortStateHandler.Instance.display(filterMethod,
														  GetHashCode() + (int)_selectedMode, 
														  _displayList , 
														  new GUIPopupSortStateHandler.SortDelegate(sortDelegate));
				
				return true;
			}
			else if(componentName == "btnUnequip")
			{
				// Which unequip runs depends on the kind of entry shown as equipped: gear, a food
				// slot, a battle character or the supporter.
				if(_selectedItemCharSupporterInfo != null && _equipedItemCharSupporterInfo != null)
				{
					if(_equipedItemCharSupporterInfo._isItem)
					{
						if(_equipedItemCharSupporterInfo.ItemData.itemInfo.itemClass == InvItemClass.EQUIP)
						{
							unequipItem(_equipedItemCharSupporterInfo.ItemData);
						}
						else if(_equipedItemCharSupporterInfo.ItemData.itemInfo.itemClass == InvItemClass.FOOD)
						{
							setBattleItem(null);	
						}
					}
					else if(_equipedItemCharSupporterInfo._isChar)
					{
						// A character is only removed when at least two are in battle, so the last
						// battle character cannot be unequipped here.
						if(Inventory.mainInstance.battleCharUniqueIds.Count >= 2)
                        {
                            unequipChar();            
                        }
						
					}
					else if(_equipedItemCharSupporterInfo._isSupporter)
					{
						unequipSupporter();
					}
				}	
				
				return true;
			}
		}
		else if (componentGroupName == "zhuangBeiScrollList")
		{
			if(componentName == "btnEquip")
			{
				// listItemIndex comes from the scroll list and addresses _displayList directly.
				// The row's kind and item class decide which equip path runs.
				if(_displayList[listItemIndex]._isItem)
				{
					if(_displayList[listItemIndex].ItemData.itemInfo.itemClass == InvItemClass.EQUIP)
					{
						equipItem(_displayList[listItemIndex].ItemData);
					}
					else if(_displayList[listItemIndex].ItemData.itemInfo.itemClass == InvItemClass.FOOD)
					{
						setBattleItem(_displayList[listItemIndex].ItemData);	
					}
				}
				else if(_displayList[listItemIndex]._isChar)
				{
					equipChar(_displayList[listItemIndex].CharAttrib);
				}
				else if(_displayList[listItemIndex]._isSupporter)
				{
					equipSupporter(_displayList[listItemIndex].SupporterAttrib);
				}
			}	
			return true;
		}
		return false;
	}
		
	/// <summary>
	/// Custom drawing for placeholder components. Returning true means this method drew it (or
	/// chose to draw nothing); returning false leaves it to default drawing.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentGroupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		
		if (componentGroupName == "zhuangBeiRMenuItem")
		{
			switch(componentName)
			{
			case "battleItemIcon1":
			{
				// Slots 0 to 2 match the three battle food slots.
				return _charIconHandler.drawBattleItemIcon(rect, 0);
			}
			case "battleItemIcon2":
			{
			    return _charIconHandler.drawBattleItemIcon(rect, 1);
			}
			case "battleItemIcon3":
			{
			    return _charIconHandler.drawBattleItemIcon(rect, 2);
			}
			}			
		}
		else if (componentGroupName == "zhuangBeiEquiped" ||
				 componentGroupName == "zhuangBeiScrollList")
		{
			ItemCharSupporterInfo itemCharSupporterInfo = null;
			if(componentGroupName == "zhuangBeiScrollList")
			{
				// Rows beyond the list get no entry and draw nothing. The rect is moved by the row
				// index times the list step: row 2 with a Y step of 80 is drawn 160 lower.
				if(listItemIndex < _displayList.Count)
				{
					rect.x += listItemIndex*componentGroup._listItemDetail._nextItemDeltaX;
                    rect.y += listItemIndex*componentGroup._listItemDetail._nextItemDeltaY;
					itemCharSupporterInfo = _displayList[listItemIndex];	
				}
			}
			else
			{
				// The equipped panel draws nothing when changeMode found no equipped entry.
				itemCharSupporterInfo = _equipedItemCharSupporterInfo.isEmpty() ? null : _equipedItemCharSupporterInfo;
			}						
				
			if(itemCharSupporterInfo == null)
			{
				return true;	
			}

			switch(componentName)
			{
				case "icon":
				{
					// Draws the frame texture first, then the entry icon inset by 3 at 62 by 62 on
					// top of it.
					GUI.DrawTexture(rect, component._texture2DList[0]);
                    rect.x += 3;
                    rect.y += 3;
                    rect.width = 62;
                    rect.height = 62;
                    GUI.DrawTexture(rect, itemCharSupporterInfo.getDisplayIcon());
                    return true;
				}
				case "btnIcon":
				{
                    // The popup opens only when this entry type allows a card and the invisible
                    // button was clicked.
                    if(ItemCharSupporterInfo.canDisplayPopupCard(itemCharSupporterInfo) && GUIMain.Instance.drawDummyButton(rect))
                    {
                        if(ItemCharSupporterInfo.canDisplayPopupCard(itemCharSupporterInfo))
                        {
                            GUIPopupCardStateHandler.Instance.display(itemCharSupporterInfo, false);
                        }
                    }
					
					return true;
				}
				case "embedIcon":
				{
					if(itemCharSupporterInfo._isItem)
					{
                        // One socket per array element, 24 units apart. Element slots that are not
                        // null get the filled overlay drawn on top of the empty frame.
                        InvItemInfo[] embedItemInfo = itemCharSupporterInfo.getEmbedItemInfo();
                        if(embedItemInfo != null)
                        {
                            for(int i = 0; i < embedItemInfo.Length; i++)
                            {
                                GUI.DrawTexture(rect, component._texture2DList[0]);
                                if(embedItemInfo[i] != null)
                                {
                                    GUI.DrawTexture(rect, component._texture2DList[1]);
                                }
                                rect.x += 24;
                            }
                        }
					}
					return true;	
				}
				case "star":
				{
					if(itemCharSupporterInfo.canDisplayQuality())
					{
						 // 星星
						int playerMaxQuality = itemCharSupporterInfo.getMaxQuality();
						int quality = itemCharSupporterInfo.getQuality();
						// The loop runs up to and including the maximum, so it draws max+1 stars.
						// With a maximum of 4 and a quality of 2 it draws five stars, and indices
						// 0 to 2 are filled.
						for(int i = 0; i <= playerMaxQuality; i++)
						{
						    if(quality >= i)
						    {
						        GUI.DrawTexture(rect, component._texture2DList[1]);
						        rect.x += component._texture2DList[1].width;
						    }
						    else
						    {
						        GUI.DrawTexture(rect, component._texture2DList[0]);
						        rect.x += component._texture2DList[0].width;
						    }							
						}
					}
					
					return true;						
				}
				case "rare":
				{
					if(itemCharSupporterInfo.canDisplayRare())
					{
					    // The rarity value is used directly as an index into the component's
					    // texture list, so the list needs one texture per rarity value.
					    GUI.DrawTexture(rect, component._texture2DList[itemCharSupporterInfo.getRare()]);
					}
					return true;
				}
				case "level":
				{
					string lvText;
                    int lvValue;
                    // Draws only when the entry reports a level or quantity, as the returned label
                    // followed by the number.
                    if(itemCharSupporterInfo.getLevelOrQuantity(TextResLang.textResInstance, out lvText, out lvValue))
                    {
					     GUI.Label(rect , lvText + lvValue, GUIMain._middleLeftLabel);
                    }
					return true;
				}
				case "name":
				{
					 GUI.Label(rect, itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
					return true;
				}
				case "attr":
				{
					// Up to four attributes on one row. Type 1 appends a percent sign, type 2
					// shows only the text, and other types append the number. Each drawn attribute
					// advances 130 units for type 4 and 160 otherwise. Indices the entry does not
					// fill are skipped without advancing.
					int numOfAttrt = 4;
				    for(int i = 0; i < numOfAttrt; i++)
				    {
				        string value;
				        string name;
				        int param;
				        int attrValueType;
				        if(itemCharSupporterInfo.getAttr(TextResLang.textResInstance, i, out name, out value, out param, out attrValueType, false))
				        {
							if(attrValueType == 1)
							{
								GUI.Label(rect, value + param.ToString() + "%", GUIMain._upperLeftLabel);	
							}
							else if(attrValueType == 2)
							{
								GUI.Label(rect, value, GUIMain._upperLeftLabel);	
							}
							else
							{
					            GUI.Label(rect, value + param.ToString(), GUIMain._upperLeftLabel);
							}
					        rect.x += attrValueType == 4 ? 130 : 160;
				        }
				    }
					return true;
				}
				case "btnEquip":
				{
					// In food modes the equip button is hidden for any item already in any battle
					// slot, not only in the current one.
					if(_selectedMode == Mode.FOOD_1 || 
					   _selectedMode == Mode.FOOD_2 ||
					   _selectedMode == Mode.FOOD_3 )
					{
						foreach(int battleItemId in Inventory.mainInstance.battleItemIds)
						{
							if(itemCharSupporterInfo.ItemData.itemInfo.itemId == battleItemId)
							{
								return true;
							}
						}
					}
					
					GUIStyle s = GUIMain.Instance.getGUIStyle();
					s.normal.background = component._texture2DList[0];
					s.active.background = component._texture2DList[1];
					// Drawn as a real button with the component's two textures. A click passes the
					// same group, index and component to GUIMain.Instance.onButtonPressed.
					if(GUI.Button(rect, string.Empty, s))
					{
					    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
					}	
					return true;
				}
			}
		}	
		else if (componentGroupName == "zhuangBeiEquipType")
		{
			if (componentName == "wuQi")
			{
				// Shows the icon of the gear in this slot instead of the default graphic. It
				// returns false for an empty slot, so the default is drawn. _iconTexture is set
				// whenever a texture is set, so a drawn icon is always inset by 3,4 and shrunk by
				// 10.
				if(_equipItemTexture[0] != null)
				{
					if(_iconTexture[0])
					{
						rect.x += 3;
						rect.y += 4;	
						rect.width -= 10;
						rect.height -= 10;
					}
					
					GUI.DrawTexture(rect, _equipItemTexture[0]);
					return true;
				}
		
				return false;
					
			}
			else if (componentName == "touKui")
			{
				if(_equipItemTexture[1] != null)
				{
					if(_iconTexture[1])
					{
						rect.x += 3;
						rect.y += 4;	
						rect.width -= 10;
						rect.height -= 10;
					}
					
					GUI.DrawTexture(rect, _equipItemTexture[1]);
					return true;
				}
		
				return false;
			}
			else if (componentName == "kuiJia")
			{
				if(_equipItemTexture[2] != null)
				{
					if(_iconTexture[2])
					{
						rect.x += 3;
						rect.y += 4;	
						rect.width -= 10;
						rect.height -= 10;
					}
					GUI.DrawTexture(rect, _equipItemTexture[2]);
					return true;
				}				
		
				return false;
					
			}
			else if (componentName == "tuiJia")
			{
				if(_equipItemTexture[3] != null)
				{
					if(_iconTexture[3])
					{
						rect.x += 3;
						rect.y += 4;	
						rect.width -= 10;
						rect.height -= 10;
					}
					GUI.DrawTexture(rect, _equipItemTexture[3]);
					return true;
				}						
				
				return false;
			}
			else if (componentName == "shiPin")
			{
				if(_equipItemTexture[4] != null)
				{
					if(_iconTexture[4])
					{
						rect.x += 3;
						rect.y += 4;	
						rect.width -= 10;
						rect.height -= 10;
					}
					GUI.DrawTexture(rect, _equipItemTexture[4]);
					return true;
				}		
				
				return false;
			}
		}
		else if (componentGroupName == "zhuangBeiEquipSupporter")
		{
			if (componentName == "supporterWuQi")
			{
				// Supporter slots use indices 0 and 1 of the same arrays, filled from
				// SupporterAttrib.EQUIP_SLOT_SUBCLASS.
				if(_equipItemTexture[0] != null)
				{
					if(_iconTexture[0])
					{
						rect.x += 3;
						rect.y += 4;	
						rect.width -= 10;
						rect.height -= 10;
					}
					GUI.DrawTexture(rect, _equipItemTexture[0]);
					return true;
				}
		
				return false;			
			}
			else if (componentName == "supporterFaBao")
			{
				if(_equipItemTexture[1] != null)
				{
					if(_iconTexture[1])
					{
						rect.x += 3;
						rect.y += 4;	
						rect.width -= 10;
						rect.height -= 10;
					}
					GUI.DrawTexture(rect, _equipItemTexture[1]);
					return true;
				}

				return false;		
			}
		}

		return false;
	}

	/// <summary>
	/// Central refresh. It clears the list and equipped entry, hides every menu, restores group
	/// positions, fills both from Inventory for the given mode, saves when offline, sorts, and
	/// resizes the scroll list. Every equip path and server result calls it again with
	/// _selectedMode. resetScrollPos is true only for user mode switches.
	/// </summary>
	void changeMode(Mode mode, bool resetScrollPos = false)
	{
		_selectedMode = mode;
		_displayList.Clear();
		Inventory inv = Inventory.mainInstance;
        _equipedItemCharSupporterInfo.reset();
        _rMenuGroup._visible = false;
		_rMenuItemGroup._visible = false;
		_equipTypeGroup._visible = false;
		_equipSupporterGroup._visible = false;
		_btnBack._visible = false;
		_bgGroup._groupRect.x = _defaultBgGroupX;
		_equipedGroup._groupRect.x = _defaultEquipedGroupX;
		_scrollList._groupRect.x = _defaultScrollListX;
		switch(mode)
		{
			case Mode.WEAPON:
			case Mode.TOU_KUI:
			case Mode.KUI_JIA:
			case Mode.TUI_JIA:
			case Mode.SHI_PIN:
			case Mode.SUPPORTER_WEAPON:
			case Mode.SUPPORTER_FA_BAO:
			{
				// Gear modes show one of the two tab groups: character slots for the first five
				// modes and supporter slots for the last two.
				_equipTypeGroup._visible = mode < Mode.SUPPORTER_WEAPON ? true : false;
				_equipSupporterGroup._visible = mode >= Mode.SUPPORTER_WEAPON ? true : false;
				// Maps each gear mode to an item subclass value by its enum index. For example,
				// SUPPORTER_WEAPON has index 5 and selects subclass 7.
				int[] mapping = new int[] {1, 2, 3, 4, 5, 7, 8};
				foreach(InvItemData invItemData in inv.invItemDataArray)
				{
					InvItemInfo invItemInfo = invItemData.itemInfo;
					// Candidates must match the slot's subclass, must not be worn by anyone, and
					// must be wearable by the selected character or supporter. With no selection
					// the list stays empty.
					if((int)invItemInfo.itemSubClass == mapping[(int)mode] &&
						!Inventory.mainInstance.isItemEquiped(invItemData))
                    {
						if(_selectedItemCharSupporterInfo != null)
						{
							if((_selectedItemCharSupporterInfo._isChar && _selectedItemCharSupporterInfo.CharAttrib.canEquipItem( invItemData)) || 
								(_selectedItemCharSupporterInfo._isSupporter && _selectedItemCharSupporterInfo.SupporterAttrib.canEquipItem( invItemData)))
							{
								ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();								 
								itemCharSupporterInfo.ItemData = invItemData;
								_displayList.Add(itemCharSupporterInfo);
							}
						}
					}
                }

				// The equipped entry is the first item in the selection's equipment with the same
				// subclass. Null equipment slots are skipped.
				if(_selectedItemCharSupporterInfo != null)
				{
					if(_selectedItemCharSupporterInfo._isChar)
					{
						foreach(InvItemData invItemData in _selectedItemCharSupporterInfo.CharAttrib.equipment)
						{
							if(invItemData != null)
							{
								InvItemInfo invItemInfo = invItemData.itemInfo;
								if((int)invItemInfo.itemSubClass == mapping[(int)mode])
		                        {
									_equipedItemCharSupporterInfo.ItemData = invItemData;		
									break;
								}
							}
						}
					}
					else if(_selectedItemCharSupporterInfo._isSupporter)
					{
						foreach(InvItemData invItemData in _selectedItemCharSupporterInfo.SupporterAttrib.equipment)
						{
							if(invItemData != null)
							{
								InvItemInfo invItemInfo = invItemData.itemInfo;
								if((int)invItemInfo.itemSubClass == mapping[(int)mode])
		                        {
									_equipedItemCharSupporterInfo.ItemData = invItemData;		
									break;
								}
							}
						}
					}
				}
					
				updateEquipButtonIcon();
				break;
			}
			case Mode.FOOD_1:
			case Mode.FOOD_2:
			case Mode.FOOD_3:
			{
				_rMenuItemGroup._visible = true;
				_btnBack._visible = true;
		        // Applied after the reset above, so the shift is always relative to the default
		        // position.
		        _bgGroup._groupRect.x += _rightMenuDeltaX;
		        _equipedGroup._groupRect.x += _rightMenuDeltaX;
		        _scrollList._groupRect.x += _rightMenuDeltaX;
				// exist stays false here, so every food item in the inventory is listed.
				foreach(InvItemData invItemData in inv.invItemDataArray)
				{
					InvItemInfo invItemInfo = invItemData.itemInfo;
					if(invItemInfo.itemClass == InvItemClass.FOOD)
					{
						bool exist = false;
						if(!exist)
						{
							
							ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
							itemCharSupporterInfo.ItemData = invItemData;
							_displayList.Add(itemCharSupporterInfo);
						}
					}
				}
				// Only the slot for this mode is looked up. FOOD_2 reads battleItemIds[1]. If the
				// list is shorter than that, or the id is 0 or not found, nothing is shown as
				// equipped.
				for(int i = 0; i < inv.battleItemIds.Count; i++)
				{
					if(mode - Mode.FOOD_1 == i)
					{
						int battleItemId = inv.battleItemIds[i];
						foreach(ItemCharSupporterInfo itemCharSupporterInfo in _displayList)
						{
							if(itemCharSupporterInfo._isItem &&
							   itemCharSupporterInfo.ItemData.itemInfo.itemId == battleItemId)
							{
								_equipedItemCharSupporterInfo.ItemData = itemCharSupporterInfo.ItemData;
								break;
							}
						}
						break;
					}
				}
				 _charIconHandler.refreshBattleItemInfo();
				break;
			}
            case Mode.CHAR_1:
			case Mode.CHAR_2:
			case Mode.CHAR_3:
            {
				_rMenuGroup._visible = true;
				_btnBack._visible = true;
		        _bgGroup._groupRect.x += _rightMenuDeltaX;
		        _equipedGroup._groupRect.x += _rightMenuDeltaX;
		        _scrollList._groupRect.x += _rightMenuDeltaX;
                // Candidates are only listed when nothing is selected or a character is selected.
                // With a supporter selected the list stays empty.
                if(_selectedItemCharSupporterInfo == null ||
				   _selectedItemCharSupporterInfo.isEmpty() ||
				   _selectedItemCharSupporterInfo._isChar)
				{
                    //get uniqueNameId for battle char and supporter
                    List<int> uniqueNameIdList = new List<int>(); 
                    // Collects the name ids of every battle character and the battle supporter, so
                    // that other copies sharing a name id are excluded.
                    getBattleUniqueNameId(uniqueNameIdList);

                    if(_selectedItemCharSupporterInfo != null &&
                        _selectedItemCharSupporterInfo._isChar)
                    {    
                        // The selected character's own name id is taken out of the exclusions, so
                        // other characters with that name id can replace it. Remove drops only the
                        // first matching entry.
                        uniqueNameIdList.Remove(_selectedItemCharSupporterInfo.CharAttrib.charInfo.charUniqueNameId);
                    }

					// Characters already in battle are excluded by unique id, and the rest by name
					// id.
					foreach(CharAttrib charAttrib in inv.charAttribArray)
					{
                        bool exist = false;
                        foreach(string battleCharUniqueId in inv.battleCharUniqueIds)
                        {
                            if(charAttrib.charUniqueId == battleCharUniqueId)
                            {
                                exist = true;
                                break;

                            }
                        }

                        if(!exist)
                        {
                            foreach(int uniqueNameId in uniqueNameIdList)
                            {
                                if (charAttrib.charInfo.charUniqueNameId == uniqueNameId)
                                {
                                    exist = true;
                                    break;
                                }
                            }
                        }


						if(!exist)
						{
							ItemCharSupporterInfo itemCharSupporter = new ItemCharSupporterInfo();
							itemCharSupporter.CharAttrib = charAttrib;
							_displayList.Add(itemCharSupporter);
						}
					}
				}
			
				// The character being replaced is shown as the equipped entry.
				if(_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isChar)
				{
					_equipedItemCharSupporterInfo.CharAttrib = _selectedItemCharSupporterInfo.CharAttrib;
				}

                break;
            }
			case Mode.SUPPORTER:
			{
				_rMenuGroup._visible = true;
				_btnBack._visible = true;
		        _bgGroup._groupRect.x += _rightMenuDeltaX;
		        _equipedGroup._groupRect.x += _rightMenuDeltaX;
		        _scrollList._groupRect.x += _rightMenuDeltaX;
				// Mirrors the character case: listing happens only with no selection or a
				// supporter selected, and the selected supporter's name id stops being an
				// exclusion.
				if(_selectedItemCharSupporterInfo == null ||
				   _selectedItemCharSupporterInfo.isEmpty() ||
				   _selectedItemCharSupporterInfo._isSupporter)
				{
				    //get uniqueNameId for battle char and supporter
                    List<int> uniqueNameIdList = new List<int>(); 
                    getBattleUniqueNameId(uniqueNameIdList);
                     
                    if(_selectedItemCharSupporterInfo != null &&
                        _selectedItemCharSupporterInfo._isSupporter)
                    {    
                        uniqueNameIdList.Remove(_selectedItemCharSupporterInfo.SupporterAttrib.supporterInfo.charUniqueNameId);
                    }
                    
                    //get supporter
					foreach(SupporterAttrib supporterAttrib in inv.supporterAttribArray)
                    {
                        // The current battle supporter is excluded by unique id.
                        if(supporterAttrib.charUniqueId != Inventory.mainInstance.battleSupporterUniqueId)
                        {
                            bool exist = false;
                            foreach(int uniqueNameId in uniqueNameIdList)
                            {
                                if(supporterAttrib.supporterInfo.charUniqueNameId == uniqueNameId)
                                {
                                    exist = true;
                                    break;
                                }
                            }
                            

                            if(!exist)
                            {
                                
                                ItemCharSupporterInfo itemCharSupporter = new ItemCharSupporterInfo();
                                itemCharSupporter.SupporterAttrib = supporterAttrib;
                                _displayList.Add(itemCharSupporter);
                            }                        
                        }
                    }
				}
				

                if(_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isSupporter)
                {
                    _equipedItemCharSupporterInfo.SupporterAttrib = _selectedItemCharSupporterInfo.SupporterAttrib;
                }
				
				break;
			}
			default:
				// An unknown mode returns before saving, sorting and resizing.
				return;
		}
		// Offline, every mode change saves, and this is how each offline equip or unequip below
		// gets persisted.
		if(!GameConfig.OnlineMode)
		{
			Inventory.mainInstance.saveGame();
		}
		
		if(_displayList.Count > 1)
		{
			if(_sortFlag)
			{
				ItemCharSupporterInfo.Sort(_displayList, new ItemCharSupporterInfo.RareDecendingComparer());
			}
			else
			{
				ItemCharSupporterInfo.Sort(_displayList, new ItemCharSupporterInfo.RareAscendingComparer());
			}
		}

		// The scroll list's item count must follow _displayList, or the draw callbacks would be
		// asked for rows beyond it.
		_scrollList._listItemDetail._curItemCount = _displayList.Count;
        GUIMain.Instance.fixScrollPos(_scrollList, resetScrollPos);
	}

	/// <summary>
	/// Sets or clears the battle food slot for the current food mode. pos is the slot index, 0 to 2
	/// for FOOD_1 to FOOD_3. A null item clears the slot.
	/// </summary>
	void setBattleItem(InvItemData invItemData)
	{
		int pos = _selectedMode - Mode.FOOD_1;
		if(invItemData == null)
		{
			if(GameConfig.OnlineMode)
			{
				// The command carries every slot, so all current ids are copied and only the
				// chosen slot is set to 0.
				GameSetBattleItemCmd c = new GameSetBattleItemCmd();
                c.reset();
				for(int i = 0; i < Inventory.mainInstance.battleItemIds.Count; i++)
				{
					if(pos == i)
					{
						c._itemId[i] = 0;
					}
					else
					{
						c._itemId[i] = Inventory.mainInstance.battleItemIds[i];
					}
				}		 
				GameConnectionEvent.Instance.excuteCmd(c);
			}
			else
			{
				// Offline, a slot beyond the stored list cannot be cleared and is left alone.
				if(pos < Inventory.mainInstance.battleItemIds.Count )
				{
					Inventory.mainInstance.battleItemIds[pos] = 0;
					changeMode(_selectedMode);
				}
			}			
		}
		else
		{
			// Pads the list to three slots so any food slot can be written. For example, [5] with
			// FOOD_3 becomes [5, 0, 0] before slot 2 is set. The padding also changes the
			// Inventory list in online mode.
			while(Inventory.mainInstance.battleItemIds.Count < 3)
			{
				Inventory.mainInstance.battleItemIds.Add(0);
			}
			if(GameConfig.OnlineMode)
			{
				GameSetBattleItemCmd c = new GameSetBattleItemCmd();
                c.reset();
				for(int i = 0; i < Inventory.mainInstance.battleItemIds.Count; i++)
				{
					if(pos == i)
					{
						c._itemId[i] = invItemData.itemInfo.itemId;
					}
					else
					{
						c._itemId[i] = Inventory.mainInstance.battleItemIds[i];
					}
				}				 
				GameConnectionEvent.Instance.excuteCmd(c);
			}
			else
			{
				if(pos < Inventory.mainInstance.battleItemIds.Count )
				{					
					Inventory.mainInstance.battleItemIds[pos] = invItemData.itemInfo.itemId;
					changeMode(_selectedMode);
				}
			}			
		}		
	}
	
	/// <summary>
	/// Removes a piece of gear from the selected character or supporter. It does nothing without
	/// such a selection. Online the command's result arrives through charEquipItemResult or
	/// supporterEquipItemResult. Offline the change is made directly and the screen refreshed.
	/// </summary>
	void unequipItem(InvItemData equipItemData)
	{
		if(_selectedItemCharSupporterInfo == null ||
		   !(_selectedItemCharSupporterInfo._isChar || _selectedItemCharSupporterInfo._isSupporter))
		{
			return;
		}

        if(GameConfig.OnlineMode)
        {
            // Only the UID field for the selection's kind is filled in.
            GameEuipItemCmd c = new GameEuipItemCmd();
            c._equipFlag = false;
			c._itemUID = equipItemData.itemUniqueId;
			c._itemId = equipItemData.itemInfo.itemId;
			if(_selectedItemCharSupporterInfo._isChar)
			{
				c._charUID = _selectedItemCharSupporterInfo.CharAttrib.charUniqueId;
			}
			else if(_selectedItemCharSupporterInfo._isSupporter)
			{
				c._supporterUID = _selectedItemCharSupporterInfo.SupporterAttrib.charUniqueId;
			}
			GameConnectionEvent.Instance.excuteCmd(c);
		}
		else
		{
			if(_selectedItemCharSupporterInfo._isChar)
			{
				_selectedItemCharSupporterInfo.CharAttrib.unequipItem(equipItemData);
				changeMode(_selectedMode);
			}
			else if(_selectedItemCharSupporterInfo._isSupporter)
			{
				_selectedItemCharSupporterInfo.SupporterAttrib.unequipItem(equipItemData);
				changeMode(_selectedMode);
			}
		}
    }
	
	/// <summary>
	/// Same flow as unequipItem with _equipFlag true. Offline, the equip call reports the item it
	/// displaced through an out value, which is not used here.
	/// </summary>
	void equipItem(InvItemData equipItemData)
	{
		if(_selectedItemCharSupporterInfo == null ||
		   !(_selectedItemCharSupporterInfo._isChar || _selectedItemCharSupporterInfo._isSupporter))
		{
			return;
		}
			
        if(GameConfig.OnlineMode)
        {
            GameEuipItemCmd c = new GameEuipItemCmd();
            c._equipFlag = true;
			c._itemUID = equipItemData.itemUniqueId;
			c._itemId = equipItemData.itemInfo.itemId;
			if(_selectedItemCharSupporterInfo._isChar)
			{
				c._charUID = _selectedItemCharSupporterInfo.CharAttrib.charUniqueId;
			}
			else if(_selectedItemCharSupporterInfo._isSupporter)
			{
				c._supporterUID = _selectedItemCharSupporterInfo.SupporterAttrib.charUniqueId;
			}
			GameConnectionEvent.Instance.excuteCmd(c);
		}
		else
		{
			if(_selectedItemCharSupporterInfo._isChar)
			{
            	InvItemData outUnequipInvItem;
            	_selectedItemCharSupporterInfo.CharAttrib.equipItem(equipItemData, -1, out outUnequipInvItem, true);
  				changeMode(_selectedMode);
			}
			else if(_selectedItemCharSupporterInfo._isSupporter)
			{
            	InvItemData outUnequipInvItem;
            	_selectedItemCharSupporterInfo.SupporterAttrib.equipItem(equipItemData, -1, out outUnequipInvItem, true);
  				changeMode(_selectedMode);
			}
		}
	}
	

	/// <summary>
	/// Puts a character into battle. It replaces the selected battle character in place, or is
	/// added when nothing selected is in battle and fewer than three are in battle.
	/// </summary>
	void equipChar(CharAttrib charAttrib)
    {
        //get index of the selected char in battleCharUniqueIds, return -1 if not selected
        int selectedCharIndex = -1;
        if(_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isChar)
        {
            // selectedCharIndex stays -1 when the selection is not a character or is not currently
            // in battle.
            for(int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
            {
                if(Inventory.mainInstance.battleCharUniqueIds[i] == _selectedItemCharSupporterInfo.CharAttrib.charUniqueId)
                {
                    selectedCharIndex = i;
                    break;
                }
            }
        }

        
        if(GameConfig.OnlineMode)
        {
            // Remembered so that equipCharResult can select it once the server confirms.
            _pendingEquipCharAttrib.reset();
            _pendingEquipCharAttrib.CharAttrib = charAttrib;
            GameEquipCharCmd c = new GameEquipCharCmd();
            c.reset();
            int nextIndex = 0;
            // Builds the full roster in order with the selected slot swapped. Roster [A, B] with B
            // selected and new C gives [A, C]. Every unique id must resolve through getCharAttrib.
            for(int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
            {
                string battleCharUniqueId = (Inventory.mainInstance.battleCharUniqueIds[i]);
                if(i == selectedCharIndex)
                {
                    c._charUID[nextIndex] = charAttrib.charUniqueId;
                    c._charInfoId[nextIndex] = Inventory.mainInstance.getCharAttrib(charAttrib.charUniqueId).charInfo.charInfoId;
                    nextIndex++;
                }
                else
                {
                    c._charUID[nextIndex] = battleCharUniqueId;
                    c._charInfoId[nextIndex] = Inventory.mainInstance.getCharAttrib(battleCharUniqueId).charInfo.charInfoId;
                    nextIndex++;
                }
            }
            
            // With no selected slot, the new character is appended if there is room. [A, B] plus C
            // gives [A, B, C], and a full roster is sent unchanged.
            if(selectedCharIndex == -1 && nextIndex < 3)
            {
                c._charUID[nextIndex] = charAttrib.charUniqueId;
                c._charInfoId[nextIndex] = Inventory.mainInstance.getCharAttrib(charAttrib.charUniqueId).charInfo.charInfoId;
                nextIndex++;
            }

            GameConnectionEvent.Instance.excuteCmd(c);
        }
        else
        {
            bool success = false;
            if(selectedCharIndex >= 0)
            {
                // The replaced character has all its gear removed before it leaves the roster.
                _selectedItemCharSupporterInfo.CharAttrib.unequipAllItem();
                Inventory.mainInstance.battleCharUniqueIds[selectedCharIndex] = charAttrib.charUniqueId;
                success = true;
            }
            else if(Inventory.mainInstance.battleCharUniqueIds.Count < 3)
            {
                Inventory.mainInstance.battleCharUniqueIds.Add(charAttrib.charUniqueId);
                success = true;
            }

            // With three in battle and no selected slot, nothing changes, but the list is still
            // refreshed.
            if(success)
            {
                if(_selectedItemCharSupporterInfo == null)
                {
                    _selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
                }
                _selectedItemCharSupporterInfo.reset();
                _selectedItemCharSupporterInfo.CharAttrib = charAttrib;
               
            }      

            changeMode(_selectedMode);            
        }
    }
	
	/// <summary>
	/// Removes the selected character from the battle roster. It does nothing unless a character is
	/// selected.
	/// </summary>
	void unequipChar()
    {			
		if(_selectedItemCharSupporterInfo == null ||
		   !_selectedItemCharSupporterInfo._isChar)
		{
			return;
		}

        if(GameConfig.OnlineMode)
        {
            GameEquipCharCmd c = new GameEquipCharCmd();
            c.reset();
            int nextIndex = 0;
            // The command lists the roster minus the selected character, keeping the order of the
            // others.
            for(int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
            {
                string battleCharUniqueId = (Inventory.mainInstance.battleCharUniqueIds[i]);
                if(battleCharUniqueId != _selectedItemCharSupporterInfo.CharAttrib.charUniqueId)
                {
                    c._charUID[nextIndex] = battleCharUniqueId;
                    c._charInfoId[nextIndex] = Inventory.mainInstance.getCharAttrib(battleCharUniqueId).charInfo.charInfoId;
                    nextIndex++;
                }
            }
            GameConnectionEvent.Instance.excuteCmd(c);
        }
        else
        {
            for(int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
            {
                if(Inventory.mainInstance.battleCharUniqueIds[i] == _selectedItemCharSupporterInfo.CharAttrib.charUniqueId)
                {
                    // The character's gear is removed and the selection cleared. The refresh then
                    // lists candidates because the selection is empty.
                    _selectedItemCharSupporterInfo.CharAttrib.unequipAllItem();
                    Inventory.mainInstance.battleCharUniqueIds.RemoveAt(i);
                    _selectedItemCharSupporterInfo.reset();
                    break;
                }
            }
                        
            changeMode(_selectedMode);  
        }
        

    }
	

	/// <summary>
	/// Makes the given supporter the battle supporter. Online the result arrives in
	/// equipSupporterResult.
	/// </summary>
	void equipSupporter(SupporterAttrib supporterAttrib)
    {    
        if(GameConfig.OnlineMode)
        {
            GameEquipSupporterCmd c = new GameEquipSupporterCmd();
            c._supporterUID = supporterAttrib.charUniqueId;
            c._charInfoId = supporterAttrib.supporterInfo.charInfoId;
            GameConnectionEvent.Instance.excuteCmd(c);
        }
        else
        {
            if(_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isSupporter)
            {
                // Offline, the previous supporter's gear is removed only when that supporter is
                // the current selection.
                _selectedItemCharSupporterInfo.SupporterAttrib.unequipAllItem();
            }
            Inventory.mainInstance.battleSupporterUniqueId = supporterAttrib.charUniqueId;
            
            if(_selectedItemCharSupporterInfo == null)
            {
                _selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
            }
            _selectedItemCharSupporterInfo.reset();
            _selectedItemCharSupporterInfo.SupporterAttrib = supporterAttrib;
            changeMode(_selectedMode);
        }
    }
    
    /// <summary>
    /// Clears the battle supporter. It does nothing unless a supporter is selected.
    /// </summary>
    void unequipSupporter()
    {
		if(_selectedItemCharSupporterInfo == null ||
		   !_selectedItemCharSupporterInfo._isSupporter)
		{
			return;
		}
        if(GameConfig.OnlineMode)
        {
            GameEquipSupporterCmd c = new GameEquipSupporterCmd();
            // "0" is the value equipSupporterResult treats as no supporter.
            c._supporterUID = "0";
            c._charInfoId = 0;
            GameConnectionEvent.Instance.excuteCmd(c);
        }
        else
        {
            // Offline, no supporter is stored as an empty string.
            Inventory.mainInstance.battleSupporterUniqueId = string.Empty;
            _selectedItemCharSupporterInfo.SupporterAttrib.unequipAllItem();
            _selectedItemCharSupporterInfo.reset();
            changeMode(_selectedMode); 
        }
    }
    
    /// <summary>
    /// Appends to the list passed in, which the caller creates fresh. Battle characters are added
    /// in charAttribArray order, followed by the battle supporter if it is found. Duplicate name
    /// ids are kept.
    /// </summary>
    void getBattleUniqueNameId(List<int> uniqueNameIdList)
    {
        foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
        {                    
            foreach(string battleCharUniqueId in Inventory.mainInstance.battleCharUniqueIds)
            {
                if(charAttrib.charUniqueId == battleCharUniqueId)
                {
                    uniqueNameIdList.Add(charAttrib.charInfo.charUniqueNameId);
                    break;
                }
            }
        }

        foreach(SupporterAttrib supporterAttrib in 	Inventory.mainInstance.supporterAttribArray)
        {
            if(Inventory.mainInstance.battleSupporterUniqueId == supporterAttrib.charUniqueId)
            {
                uniqueNameIdList.Add(supporterAttrib.supporterInfo.charUniqueNameId);
                break;
            }
        }        
    }
	
	void updateEquipButtonIcon()
	{
		// New arrays on every call, so slots without gear stay null and the default button graphic
		// is drawn for them.
		_equipItemTexture = new Texture2D[5];
		_iconTexture = new bool[5];	
		if(_selectedItemCharSupporterInfo != null)
		{
			if(_selectedItemCharSupporterInfo._isChar)
			{
				foreach(InvItemData invItemData in _selectedItemCharSupporterInfo.CharAttrib.equipment)			
				{
					if(invItemData == null)
					{
						continue;
					}
					
					// A slot index is the position of the item's subclass in EQUIP_SLOT_SUBCLASS.
					// It must stay below 5, the size of these arrays.
					for(int i=0; i<CharAttrib.EQUIP_SLOT_SUBCLASS.Length; ++i)
					{
						if(invItemData.itemInfo.itemSubClass == CharAttrib.EQUIP_SLOT_SUBCLASS[i])	
						{
							_equipItemTexture[i] = invItemData.itemInfo.iconTexture;
							_iconTexture[i] = true;
							break;
						}
					}
				}
			}
			else if(_selectedItemCharSupporterInfo._isSupporter)
			{
				foreach(InvItemData invItemData in _selectedItemCharSupporterInfo.SupporterAttrib.equipment)			
				{
					if(invItemData == null)
					{
						continue;
					}
					
					for(int i=0; i<SupporterAttrib.EQUIP_SLOT_SUBCLASS.Length; ++i)
					{
						if(invItemData.itemInfo.itemSubClass == SupporterAttrib.EQUIP_SLOT_SUBCLASS[i])	
						{
							_equipItemTexture[i] = invItemData.itemInfo.iconTexture;
							_iconTexture[i] = true;
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Server result for an online gear change. Only success refreshes the screen. On failure the
	/// list keeps showing the state from before the command.
	/// </summary>
	void charEquipItemResult(bool result)
	{
		if(result)
		{
			changeMode(_selectedMode);
		}
	}
	
	void supporterEquipItemResult(bool result)
	{
		if(result)
		{
			changeMode(_selectedMode);
		}		
	}
	
	/// <summary>
	/// The server returns up to three battle character ids in roster order after an online roster
	/// change.
	/// </summary>
	void equipCharResult(bool result, string charUID1, string charUID2, string charUID3)
	{		
		if(result)
		{
			// If the pending character is now in the roster, it becomes the selection and the
			// pending entry is cleared. If it is not found, the pending entry is left unchanged.
			if(_pendingEquipCharAttrib._isChar)
			{
				int battleCharIndex = -1;
				if(_pendingEquipCharAttrib.CharAttrib.charUniqueId == charUID1)
				{
					battleCharIndex = 0;
				}
				else if(_pendingEquipCharAttrib.CharAttrib.charUniqueId == charUID2)
				{
					battleCharIndex = 1;
				}
				else if(_pendingEquipCharAttrib.CharAttrib.charUniqueId == charUID3)
				{
					battleCharIndex = 2;
				}
				if(battleCharIndex >= 0)
				{
					if(_selectedItemCharSupporterInfo == null)
					{
						_selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
					}
	                _selectedItemCharSupporterInfo.reset();
	                _selectedItemCharSupporterInfo.CharAttrib = _pendingEquipCharAttrib.CharAttrib;
	                _pendingEquipCharAttrib.reset();	
				}
			}
			else if(_selectedItemCharSupporterInfo != null &&
				_selectedItemCharSupporterInfo._isChar &&
			    _selectedItemCharSupporterInfo.CharAttrib.charUniqueId != charUID1 &&
				_selectedItemCharSupporterInfo.CharAttrib.charUniqueId != charUID2 &&
				_selectedItemCharSupporterInfo.CharAttrib.charUniqueId != charUID3)
			{
				_selectedItemCharSupporterInfo.reset();
			}
			changeMode(_selectedMode);
		}
	}
	
	void equipSupporterResult(bool result, string supporterUID)
	{
		if(result)
		{
			// An empty or "0" id means the supporter was removed, so its gear is cleared and the
			// selection reset.
			if(string.IsNullOrEmpty(supporterUID) ||
				supporterUID == "0")
			{
				if(_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isSupporter)
				{
					_selectedItemCharSupporterInfo.SupporterAttrib.unequipAllItem();
					_selectedItemCharSupporterInfo.reset();	
				}
			}
			else
			{
				if(_selectedItemCharSupporterInfo == null)
				{
					_selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
				}
				_selectedItemCharSupporterInfo.reset();
				// Otherwise the selection becomes the supporter the server reports, looked up by
				// its UID.
				_selectedItemCharSupporterInfo.SupporterAttrib	= Inventory.mainInstance.getSupporterAttrib(supporterUID);
			}
			changeMode(_selectedMode);
		}
	}
	
	void setBattleItemResult(bool result)
	{
		if(result)
		{
			changeMode(_selectedMode);
		}
	}

	
	/// <summary>
	/// Callback from the sort popup. It replaces the list contents with the popup's order and
	/// resets the scroll position. A null result keeps the current list. The next changeMode sorts
	/// by rarity again.
	/// </summary>
	public void sortDelegate(List<ItemCharSupporterInfo> sortedItemCharSupporterInfoList)
	{
		if(sortedItemCharSupporterInfoList == null)
		{
			return;	
		}
		
		_displayList.Clear();
		
		foreach(ItemCharSupporterInfo itemCharSupporterInfo in sortedItemCharSupporterInfoList)
		{
			_displayList.Add(itemCharSupporterInfo);	
		}
					
		_scrollList._listItemDetail._curItemCount = _displayList.Count;
		GUIMain.Instance.fixScrollPos(_scrollList, true);
	}
	
}
