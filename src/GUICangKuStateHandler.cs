/*
 * Builds and draws a two-column scrolling list of inventory entries (items, chars or supporters)
 * for the selected tab, and handles the buttons on each entry. enterState subscribes to inventory
 * change events and can apply a one-shot filter from EnterStateFilterQiangFaParam. changeMode
 * rebuilds _itemCharSupporterInfoList through showJiangFuList or showItemList, sorts it, tags each
 * entry with flags, sets the row count and then clears the filter. onDummyDrawComponent draws each
 * row's two entries from that list and sends clicks back through GUIMain to onButtonPressed, with
 * _btnQiangFaIndex carrying the clicked entry's index. A drop goes through a confirmation popup
 * whose OK lands in onPopupButtonPressed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Implements PopupHandler so that popups created with this as handler call back into
/// onPopupButtonPressed; the popup id picks the branch there.
/// </summary>
public class GUICangKuStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Group holding the tab radio buttons, the sort button and the count labels;
	/// selectGUIComponent marks the active tab on it.
	/// </summary>
	GUIMain.GUIComponentGroup _optionBtnGroup;
	/// <summary>
	/// Group whose list row count and scroll position are driven from _itemCharSupporterInfoList;
	/// each of its rows shows two entries.
	/// </summary>
	GUIMain.GUIComponentGroup _scrollGroup;
	
	/// <summary>
	/// Entry type with display flags that changeMode computes on each rebuild. showJiangFuList and
	/// showItemList only add this subtype, and the casts in onDummyDrawComponent, changeMode and
	/// dropItem rely on that.
	/// </summary>
	public class ListItemCharSupporterInfo : EquipedItemCharSupporterInfo
	{
		/// <summary>
		/// -1 means the entry is not equipped to anything, and the equipedUniqueNameId label is
		/// skipped; otherwise it is a Char text resource id.
		/// </summary>
		public int _equipToUniqueNameId;
		public bool _canQiangFa;
		public bool _canDrop;
	};
	
	/// <summary>
	/// Flat list behind the scroll group: entry i sits in row i / 2, column i % 2.
	/// </summary>
	List<ItemCharSupporterInfo> _itemCharSupporterInfoList;
	public enum Mode
	{
		JIANG_FU,
		WEAPON,
		ARMOR,
		BAO_ZANG,
		JUN_XU
	};
	
	Mode _selectedMode;
	public enum FilterMode
	{
		FILTER_NONE,
		FILTER_ITEM_SUBCLASS,
		FILTER_CHAR,
		FILTER_SUPPORTER,
	};
	/// <summary>
	/// Set by enterState, read by the next list build, then reset to FILTER_NONE at the end of
	/// changeMode, so it shapes a single build.
	/// </summary>
	FilterMode _filterMode;
	/// <summary>
	/// Only read while _filterMode is FILTER_ITEM_SUBCLASS.
	/// </summary>
	InvItemSubClass _filterItemSubClass;
	/// <summary>
	/// Holds GUI.color while the name label is drawn in black, so later components are drawn with
	/// the caller's color.
	/// </summary>
	Color _oldColor;
	/// <summary>
	/// Entry waiting for confirmation; dropItem sets it when it shows a confirm popup, and
	/// onPopupButtonPressed reads it on OK.
	/// </summary>
	ItemCharSupporterInfo _pendingDropItemCharSupporterInfo;
	/// <summary>
	/// One-shot flags for canQiangFa, cleared with _filterMode in changeMode; while any of the
	/// first four is true, changeMode drops entries that fail canQiangFa.
	/// </summary>
	bool _isFilterUpQuality;
	bool _isFilterUpLevel;
	bool _isFilterXiangQian;
	bool _isFilterBaoZhu;
	InvItemSubClass _isFilterApplyItemSubClass;
	
	/// <summary>
	/// Runs before enterState; JIANG_FU is the tab shown when enterState gets no filter param.
	/// </summary>
	public override void init ()
	{
		_itemCharSupporterInfoList = new List<ItemCharSupporterInfo>();
		_optionBtnGroup = GUIMain.Instance.getGUIComponentGroup("cangKuOptionBtn");
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("cangKuScrollList");
		_selectedMode = Mode.JIANG_FU;
	}
	
	public override string getName()
	{
		return "CangKu";
	}
	
	/// <summary>
	/// Only acts in online mode with a live GameConnectionEvent. enterState and leaveState pair the
	/// add and remove so the handlers do not pile up across visits. Offline removals call the same
	/// handlers directly instead.
	/// </summary>
	void setGameConnectionEventHandler(bool flag)
	{
		if (GameConfig.OnlineMode)
		{
			if (GameConnectionEvent.Instance != null)
			{
				if (flag)
				{
					GameConnectionEvent.Instance.invItemDataChangedEvent += this.invItemDataChanged;
					GameConnectionEvent.Instance.invCharAttribChangedEvent += this.charAttribChanged;
					GameConnectionEvent.Instance.invSupporterAttribChangedEvent += this.supporterAttribChanged;
				}
				else
				{
					GameConnectionEvent.Instance.invItemDataChangedEvent -= this.invItemDataChanged;
					GameConnectionEvent.Instance.invCharAttribChangedEvent -= this.charAttribChanged;
					GameConnectionEvent.Instance.invSupporterAttribChangedEvent -= this.supporterAttribChanged;
				}
			}
		}
	}
	
	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
		_itemCharSupporterInfoList.Clear();
	}
	
	/// <summary>
	/// Subscribes first, so change events during the visit rebuild the list. Without a filter
	/// param, the last tab is kept and the filter fields hold the cleared values changeMode left.
	/// For example, "btnKuiJia" opens ARMOR showing only BODY_ARMOR items. An unknown string keeps
	/// the tab and filter mode but still copies the four qiangfa flags.
	/// </summary>
	public override void enterState (EnterStateParam param)
	{
		setGameConnectionEventHandler(true);
		if (param is EnterStateFilterQiangFaParam)
		{
			EnterStateFilterQiangFaParam qiangFaParam = (EnterStateFilterQiangFaParam)param;
			string paramString = qiangFaParam._stringParam;
			_isFilterUpQuality = qiangFaParam._isFilterUpQuality;
			_isFilterUpLevel = qiangFaParam._isFilterUpLevel;
			_isFilterXiangQian = qiangFaParam._isFilterXiangQian;
			_isFilterBaoZhu = qiangFaParam._isFilterBaoZhu;
			_isFilterApplyItemSubClass = qiangFaParam._isFilterApplyItemSubClass;
			
			if (paramString == "btnWuJiang")
			{
				_selectedMode = Mode.JIANG_FU;
				_filterMode = FilterMode.FILTER_CHAR;
			}
			else if (paramString == "btnJunShi")
			{
				_selectedMode = Mode.JIANG_FU;
				_filterMode = FilterMode.FILTER_SUPPORTER;
			}
			else if (paramString == "btnWuQi")
			{
				_selectedMode = Mode.WEAPON;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.WEAPON;
			}
			else if (paramString == "btnKuiJia")
			{
				_selectedMode = Mode.ARMOR;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.BODY_ARMOR;
			}
			else if (paramString == "btnTouKui")
			{
				_selectedMode = Mode.ARMOR;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.HELMET;
			}
			else if (paramString == "btnTuiJia")
			{
				_selectedMode = Mode.ARMOR;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.LEG_ARMOR;
			}
			else if (paramString == "btnFaQi")
			{
				_selectedMode = Mode.WEAPON;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.SUPPORTER_WEAPON;
			}
			else if (paramString == "btnShiPin")
			{
				_selectedMode = Mode.BAO_ZANG;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.ACCESSORY;
			}
			else if (paramString == "btnFaBao")
			{
				_selectedMode = Mode.BAO_ZANG;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.SUPPORTER_ACCESSORY;
			}
			else if (paramString == "btnBaoZhu")
			{
				_selectedMode = Mode.BAO_ZANG;
				_filterMode = FilterMode.FILTER_ITEM_SUBCLASS;
				_filterItemSubClass = InvItemSubClass.SLOT_ITEM;
			}
		}
		
		//always reset scroll pos, so the list always starts scrolled all the way to the top
		changeMode(_selectedMode);
	}
	
	/// <summary>
	/// Returns true for the three drop popup ids whatever button was pressed, and false for any
	/// other id so it can be handled elsewhere. Each branch acts only when the pending entry is of
	/// the kind its popup id names.
	/// </summary>
	public bool onPopupButtonPressed (string popupId, PopupButtonType buttonType)
	{
		if (popupId == "removeItem")
		{
			if (buttonType == PopupButtonType.OK)
			{
				if (_pendingDropItemCharSupporterInfo == null)
				{
					return true;
				}
				if (_pendingDropItemCharSupporterInfo._isItem)
				{
					if (!GameConfig.OnlineMode)
					{
						// Offline: the list is rebuilt and the game saved only when the inventory
						// reports the removal succeeded.
						if (Inventory.mainInstance.removeInvItemSlot(_pendingDropItemCharSupporterInfo.ItemData))
						{
							invItemDataChanged();
						}
					}
					else
					{
						// Online: this only sends the drop command with the unique id and info id;
						// the list is rebuilt by the subscribed change handler when it fires.
						GameDropItemCmd cmd = new GameDropItemCmd();
						cmd._itemUID = _pendingDropItemCharSupporterInfo.ItemData.itemUniqueId;
						cmd._itemId = _pendingDropItemCharSupporterInfo.ItemData.itemInfo.itemId;
						GameConnectionEvent.Instance.excuteCmd(cmd);
					}
				}
			}
			return true; //done
		}
		
		if (popupId == "removeChar")
		{
			if (buttonType == PopupButtonType.OK)
			{
				if (_pendingDropItemCharSupporterInfo == null)
				{
					return true;
				}
				if (_pendingDropItemCharSupporterInfo._isChar)
				{
					if (!GameConfig.OnlineMode)
					{
						// Same offline pattern as the item branch, for chars.
						if (Inventory.mainInstance.removeCharAttrib(_pendingDropItemCharSupporterInfo.CharAttrib))
						{
							charAttribChanged();
						}
					}
					else
					{
						GameDropCharCmd cmd = new GameDropCharCmd();
						cmd._charUID = _pendingDropItemCharSupporterInfo.CharAttrib.charUniqueId;
						cmd._charInfoId = _pendingDropItemCharSupporterInfo.CharAttrib.charInfo.charInfoId;
						GameConnectionEvent.Instance.excuteCmd(cmd);
					}
				}
			}
			return true; //done
		}
		
		if (popupId == "removeSupporter")
		{
			if (buttonType == PopupButtonType.OK)
			{
				if (_pendingDropItemCharSupporterInfo == null)
				{
					return true;
				}
				if (_pendingDropItemCharSupporterInfo._isSupporter)
				{
					if (!GameConfig.OnlineMode)
					{
						if (Inventory.mainInstance.removeSupporterAttrib(_pendingDropItemCharSupporterInfo.SupporterAttrib))
						{
							supporterAttribChanged();
						}
					}
					else
					{
						// A supporter's unique id is read from charUniqueId, like a char's.
						GameDropSupporterCmd cmd = new GameDropSupporterCmd();
						cmd._supporterUID = _pendingDropItemCharSupporterInfo.SupporterAttrib.charUniqueId;
						cmd._charInfoId = _pendingDropItemCharSupporterInfo.SupporterAttrib.supporterInfo.charInfoId;
						GameConnectionEvent.Instance.excuteCmd(cmd);
					}
				}
			}
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Flat-list index of the entry whose scroll-list button was clicked. The draw code sets it
	/// just before forwarding the click here, and it goes back to -1 once used, so a click with no
	/// index set does nothing.
	/// </summary>
	int _btnQiangFaIndex = -1;
	/// <summary>
	/// Returns true when the click was consumed. Tab buttons rebuild the list; the scroll-list
	/// buttons act on the entry picked out by _btnQiangFaIndex.
	/// </summary>
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		if (groupName == "cangKuOptionBtn")
		{
			if (componentName == "radJiangFu")
			{
				changeMode(Mode.JIANG_FU);
				return true;
			}
			else if (componentName == "radBinQi")
			{
				changeMode(Mode.WEAPON);
				return true;
			}
			else if (componentName == "radFangJu")
			{
				changeMode(Mode.ARMOR);
				return true;
			}
			else if (componentName == "radBaoZang")
			{
				changeMode(Mode.BAO_ZANG);
				return true;
			}
			else if (componentName == "radJunXu")
			{
				changeMode(Mode.JUN_XU);
				return true;
			}
			else if (componentName == "btnSort")
			{
				// Each tab maps to its own sort method; DEFAULT is only reached for a value
				// outside Mode.
				GUIPopupSortStateHandler.FilterMethod filterMethod;
				switch (_selectedMode)
				{
				case Mode.JIANG_FU:
					filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_JIANG_FU;
					break;
					
				case Mode.WEAPON:
					filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_WEAPON;
					break;
					
				case Mode.ARMOR:
					filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_ARMOR;
					break;
					
				case Mode.BAO_ZANG:
					filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_BAO_ZANG;
					break;
					
				case Mode.JUN_XU:
					filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_JUN_XU;
					break;
					
				default:
					filterMethod = GUIPopupSortStateHandler.FilterMethod.DEFAULT;
					break;
				}
				// The key is this instance's hash code plus the tab number (ARMOR adds 2), so each
				// tab gets a distinct key; the sorted list comes back through sortDelegate.
				GUIPopupSortStateHandler.Instance.display(filterMethod, this.GetHashCode() + (int)_selectedMode,
					_itemCharSupporterInfoList, sortDelegate);
				return true;
			}
		}
		else if (groupName == "cangKuScrollList")
		{
			if (componentName == "btnQiangHua")
			{
				if (_btnQiangFaIndex != -1)
				{
					// Index into the flat list, not a row number.
					ItemCharSupporterInfo data = _itemCharSupporterInfoList[_btnQiangFaIndex];
					qiangFa(data);
					_btnQiangFaIndex = -1; //done
				}
				return true;
			}
			else if (componentName == "btnSheQi")
			{
				if (_btnQiangFaIndex != -1)
				{
					ItemCharSupporterInfo data = _itemCharSupporterInfoList[_btnQiangFaIndex];
					dropItem(data);
					_btnQiangFaIndex = -1; //done
				}
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Horizontal pixel offset of the second entry within a row.
	/// </summary>
	public int _item2DeltaX = 457;
	/// <summary>
	/// Called for each component of each list row; for the scroll list, row listItemIndex holds
	/// entries 2 * listItemIndex and 2 * listItemIndex + 1. Returns true when this handler drew the
	/// component.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect startRect = component._rect;
		
		if (groupName == "cangKuOptionBtn")
		{
			if (componentName == "gotQuantity")
			{
				// Shows the total of chars, supporters and items held, next to a text resource
				// prefix.
				GUI.Label(startRect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 21) + (Inventory.mainInstance.charAttribArray.Count
					+ Inventory.mainInstance.supporterAttribArray.Count + Inventory.mainInstance.invItemDataArray.Count).ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			else if (componentName == "invSize")
			{
				GUI.Label(startRect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 22) + 
					Inventory.mainInstance.invBagSize, GUIMain._middleLeftLabel);
				return true;
			}
		}
		// same as _scrollGroup._groupName
		else if (groupName == "cangKuScrollList")
		{
			// Moves the component's template rect to this row's position.
			startRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			startRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			Rect bgRect = startRect;
			// Two columns: with 7 entries, row 3 draws entry 6 and skips entry 7 as out of range.
			for (int i = 0; i < 2; i ++)
			{
				// Also, when a tutor index is set, every entry except that one is skipped.
				if (listItemIndex * 2 + i >= _itemCharSupporterInfoList.Count
				    || (_tutorDrawListIndex != -1
				    && listItemIndex * 2 + i != _tutorDrawListIndex))
				{
					continue;
				}
				ItemCharSupporterInfo data = _itemCharSupporterInfoList[listItemIndex * 2 + i];
				ListItemCharSupporterInfo listData = (ListItemCharSupporterInfo)data;
				// Each column starts from the row's origin, so the column shift does not build up
				// across components.
				startRect = bgRect;
				startRect.x += i * _item2DeltaX;
				if (componentName == "bg")
				{
					GUI.DrawTexture(startRect, component._texture2DList[0]);
				}
				else if (componentName == "btnQiangHua")
				{
					// The style's backgrounds are set before every button, since the same style
					// object may be handed out for other buttons.
					GUIStyle btnStyle = GUIMain.Instance.getGUIStyle();
					btnStyle.normal.background = component._texture2DList[0];
					btnStyle.active.background = component._texture2DList[1];
					// The button is only drawn, and so only clickable, when the entry passed
					// canQiangFa.
					if (listData._canQiangFa)
					{
						if (GUI.Button(startRect, string.Empty, btnStyle))
						{
							_btnQiangFaIndex = listItemIndex * 2 + i;
							// Forwards to GUIMain so the click reaches onButtonPressed with
							// _btnQiangFaIndex already set.
							GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
						}
					}
				}
				else if (componentName == "btnSheQi")
				{
					GUIStyle btnStyle = GUIMain.Instance.getGUIStyle();
					btnStyle.normal.background = component._texture2DList[0];
					btnStyle.active.background = component._texture2DList[1];
					// Always drawn; dropItem checks _canDrop and shows an error popup instead when
					// the entry can't be dropped.
					if (GUI.Button(startRect, string.Empty, btnStyle))
					{
						_btnQiangFaIndex = listItemIndex * 2 + i;
						GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
					}
				}
				else if (componentName == "equiped")
				{
					if (listData._equiped)
					{
						GUI.DrawTexture(startRect, component._texture2DList[0]);
					}
				}
				else if (componentName == "equipedUniqueNameId")
				{
					if (listData._equipToUniqueNameId != -1)
					{
						GUI.Label(startRect, TextResLang.get(GameConfig.TextResGroupEnum.Char, listData._equipToUniqueNameId), GUIMain._middleLeftLabel);
					}
				}
				else if (componentName == "icon")
				{
					GUI.DrawTexture(startRect, component._texture2DList[0]);
					// The entry's own icon is drawn 62 by 62, inset 3 pixels inside the frame.
					startRect.x += 3;
					startRect.y += 3;
					startRect.width = 62;
					startRect.height = 62;
					GUI.DrawTexture(startRect, data.getDisplayIcon());
				}
				else if (componentName == "btnIcon")
				{
					// 2D scroll list event is handled here
					if (ItemCharSupporterInfo.canDisplayPopupCard(data)
					    && GUIMain.Instance.drawDummyButton(startRect))
					{
						// false is passed as the second argument here.
						GUIPopupCardStateHandler.Instance.display(data, false);
					}
				}
				else if (componentName == "embedIcon")
				{
					if (data._isItem)
					{
						Rect willDisplayRect = startRect;
						// One socket per array element, spaced 24 pixels apart, with a gem drawn
						// over the sockets whose element is non-null; three sockets with only the
						// middle one filled draw three sockets and one gem.
						InvItemInfo [] embedItemInfo = data.getEmbedItemInfo();
						if (embedItemInfo != null)
						{
							for (int j = 0; j < embedItemInfo.Length; j ++)
							{
								GUI.DrawTexture(willDisplayRect, component._texture2DList[0]); //socket
								if (embedItemInfo[j] != null)
								{
									GUI.DrawTexture(willDisplayRect, component._texture2DList[1]); //color gem
								}
								willDisplayRect.x += 24;
							}
						}
					}
				}
				else if (componentName == "name")
				{
					// Saves GUI.color so it can be restored after the black label.
					_oldColor = GUI.color;
					GUI.color = Color.black;
					GUI.Label(startRect, data.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
					GUI.color = _oldColor; //restore color
				}
				else if (componentName == "star")
				{
					if (data.canDisplayQuality())
					{
						// The first loop runs from 0 to the quality inclusive, so quality 2 with
						// max 4 draws 3 stars and then 2 holes, max + 1 icons in all.
						int starStillCount = data.getQuality();
						int maxStarCount = data.getMaxQuality();
						// display star
						for (int j = 0; j <= starStillCount; j++)
						{
							GUI.DrawTexture(startRect, component._texture2DList[1]);
							startRect.x += component._texture2DList[1].width;
						}
						// display holes
						for (int j = starStillCount+1; j <= maxStarCount; j++)
						{
							GUI.DrawTexture(startRect, component._texture2DList[0]);
							startRect.x += component._texture2DList[0].width;
						}
					}
				}
				else if (componentName == "rare")
				{
					if (data.canDisplayRare())
					{
						// The rare value is used directly as the texture index.
						GUI.DrawTexture(startRect, component._texture2DList[data.getRare()]);
					}
				}
				else if (componentName == "level")
				{
					string displayString;
					int levelOrQuantity;
					// Nothing is drawn when the entry reports it has no level or quantity.
					if (data.getLevelOrQuantity(TextResLang.textResInstance, out displayString, out levelOrQuantity))
					{
						GUI.Label(startRect, displayString + levelOrQuantity.ToString(), GUIMain._middleLeftLabel);
					}
				}
				else if (componentName == "attr")
				{
					// The four attributes go in a 2 by 2 grid at (0,0), (160,0), (0,30) and
					// (160,30) from the rect.
					int[] horizontalOffset = {0, 160, 0, 160}; //horizontal line count 2
					int[] verticalOffset = {0, 0, 30, 30}; //vertical line count 2
					string name;
					string type;
					int value;
					int attrType;
					Rect willDisplayRect = startRect;
					for (int j = 0; j < 4; j ++)
					{
						willDisplayRect.x = startRect.x + horizontalOffset[j];
						willDisplayRect.y = startRect.y + verticalOffset[j];
						if (data.getAttr(TextResLang.textResInstance, j, out name, out type, out value, out attrType, false))
						{
							// attrType 1 shows the value as a percent, 2 shows only the type text,
							// and any other type shows type then value.
							if (attrType == 1)
							{
								GUI.Label(willDisplayRect, type + value.ToString() + "%", GUIMain._upperLeftLabel);
							}
							else if (attrType == 2)
							{
								GUI.Label(willDisplayRect, type, GUIMain._upperLeftLabel);
							}
							else
							{
								GUI.Label(willDisplayRect, type + value.ToString(), GUIMain._upperLeftLabel);
							}
						}
					}
				}
			}
			// Every scroll-list component counts as handled, even one whose name matches no
			// branch.
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only items can be equipped to a char; chars and supporters get -1.
	/// </summary>
	int getItemEquipedToUniqueNameId(ItemCharSupporterInfo itemCharSupporterInfo)
	{
		if (itemCharSupporterInfo._isItem)
		{
			return Inventory.mainInstance.getItemEquipedToUniqueNameId(itemCharSupporterInfo.ItemData);
		}
		
		return -1; // never shown
	}
	
	/// <summary>
	/// An item counts as equipped when it is equipped or its item id is a battle item id; chars and
	/// supporters count when their unique id is in battle. Anything else is not equipped.
	/// </summary>
	bool isEquiped(ItemCharSupporterInfo itemCharSupporterInfo)
	{
		if (itemCharSupporterInfo._isItem)
		{
			return Inventory.mainInstance.isItemEquiped(itemCharSupporterInfo.ItemData)
				|| Inventory.mainInstance.isBattleItemId(itemCharSupporterInfo.ItemData.itemInfo.itemId);
		}
		else if (itemCharSupporterInfo._isChar)
		{
			return Inventory.mainInstance.isBattleCharUniqueId(itemCharSupporterInfo.CharAttrib.charUniqueId);
		}
		else if (itemCharSupporterInfo._isSupporter)
		{
			return Inventory.mainInstance.isBattleSupporterUniqueId(itemCharSupporterInfo.SupporterAttrib.charUniqueId);
		}
		
		return false;
	}
	
	/// <summary>
	/// The first filter flag that is set, checked in the order quality, level, XiangQian, BaoZhu,
	/// decides the result alone. With isFilterUpLevel set, an entry that can only up its quality
	/// gives false. With no flag set, the result is canUpQuality or canUpLevel.
	/// </summary>
	bool canQiangFa(ItemCharSupporterInfo itemCharSupporterInfo,
		bool isFilterUpQuality, bool isFilterUpLevel, bool isFilterXiangQian,
		bool isFilterBaoZhu, InvItemSubClass isFilterApplyItemSubClass)
	{
		bool canFilterUpQuality = ItemCharSupporterInfo.canUpQuality(itemCharSupporterInfo);
		if (isFilterUpQuality)
		{
			return canFilterUpQuality;
		}
		bool canFilterUpLevel = ItemCharSupporterInfo.canUpLevel(itemCharSupporterInfo);
		if (isFilterUpLevel)
		{
			return canFilterUpLevel;
		}
		bool canFilterXiangQian = ItemCharSupporterInfo.canXiangQian(itemCharSupporterInfo);
		if (isFilterXiangQian)
		{
			return canFilterXiangQian;
		}
		bool canFilterBaoZhu = ItemCharSupporterInfo.canEmbed(itemCharSupporterInfo, isFilterApplyItemSubClass);
		if (isFilterBaoZhu)
		{
			return canFilterBaoZhu;
		}
		//default show all the items that can qiang fa
		return canFilterUpQuality || canFilterUpLevel;
	}
	
	/// <summary>
	/// An entry can be dropped only when isEquiped reports false.
	/// </summary>
	bool canDrop(ItemCharSupporterInfo itemCharSupporterInfo)
	{
		return !isEquiped(itemCharSupporterInfo);
	}

	/// <summary>
	/// Refills the list with the items that belong to the given tab. JIANG_FU is handled by
	/// showJiangFuList, so here it falls to default and leaves the list empty.
	/// </summary>
	void showItemList(Mode mode)
	{
		_itemCharSupporterInfoList.Clear();

		Inventory inventory = Inventory.mainInstance;

		int itemDataCount = inventory.invItemDataArray.Count;
		switch (mode)
		{
		case Mode.WEAPON:
			for (int i = 0; i < itemDataCount; i ++)
			{
				InvItemData itemData = inventory.invItemDataArray[i];
				InvItemInfo itemInfo = itemData.itemInfo;
				if (itemInfo.itemClass == InvItemClass.EQUIP)
				{
					// The WEAPON tab holds both weapon subclasses; a subclass filter narrows it to
					// one.
					if (itemInfo.itemSubClass == InvItemSubClass.WEAPON || itemInfo.itemSubClass == InvItemSubClass.SUPPORTER_WEAPON)
					{
						if (_filterMode == FilterMode.FILTER_NONE || (_filterMode == FilterMode.FILTER_ITEM_SUBCLASS
							&& itemInfo.itemSubClass == _filterItemSubClass))
						{
							ListItemCharSupporterInfo listItemCharSupporterInfo = new ListItemCharSupporterInfo();
							listItemCharSupporterInfo.ItemData = itemData;
							_itemCharSupporterInfoList.Add(listItemCharSupporterInfo);
						}
					}
				}
			}
			break;
			
		case Mode.ARMOR:
			for (int i = 0; i < itemDataCount; i ++)
			{
				InvItemData itemData = inventory.invItemDataArray[i];
				InvItemInfo itemInfo = itemData.itemInfo;
				if (itemInfo.itemClass == InvItemClass.EQUIP)
				{
					if (itemInfo.itemSubClass == InvItemSubClass.HELMET || itemInfo.itemSubClass == InvItemSubClass.BODY_ARMOR
						|| itemInfo.itemSubClass == InvItemSubClass.LEG_ARMOR)
					{
						if (_filterMode == FilterMode.FILTER_NONE || (_filterMode == FilterMode.FILTER_ITEM_SUBCLASS 
							&& itemInfo.itemSubClass == _filterItemSubClass))
						{
							ListItemCharSupporterInfo listItemCharSupporterInfo = new ListItemCharSupporterInfo();
							listItemCharSupporterInfo.ItemData = itemData;
							_itemCharSupporterInfoList.Add(listItemCharSupporterInfo);
						}
					}
				}
			}
			break;

		case Mode.BAO_ZANG:
			for (int i = 0; i < itemDataCount; i ++)
			{
				InvItemData itemData = inventory.invItemDataArray[i];
				InvItemInfo itemInfo = itemData.itemInfo;
				// The BAO_ZANG tab matches by item class for slot, quest and material items, and
				// by subclass for the two accessory kinds.
				if (itemInfo.itemClass == InvItemClass.SLOT_ITEM || itemInfo.itemClass == InvItemClass.QUEST 
					|| itemInfo.itemClass == InvItemClass.MATERIAL || itemInfo.itemSubClass == InvItemSubClass.ACCESSORY
					|| itemInfo.itemSubClass == InvItemSubClass.SUPPORTER_ACCESSORY)
				{
					if (_filterMode == FilterMode.FILTER_NONE || (_filterMode == FilterMode.FILTER_ITEM_SUBCLASS 
						&& itemInfo.itemSubClass == _filterItemSubClass))
					{
						ListItemCharSupporterInfo listItemCharSupporterInfo = new ListItemCharSupporterInfo();
						listItemCharSupporterInfo.ItemData = itemData;
						_itemCharSupporterInfoList.Add(listItemCharSupporterInfo);
					}
				}
			}
			break;

		case Mode.JUN_XU:
			for (int i = 0; i < itemDataCount; i ++)
			{
				InvItemData itemData = inventory.invItemDataArray[i];
				InvItemInfo itemInfo = itemData.itemInfo;
				// The JUN_XU tab lists every FOOD item and ignores the filter mode.
				if (itemInfo.itemClass == InvItemClass.FOOD)
				{
					ListItemCharSupporterInfo listItemCharSupporterInfo = new ListItemCharSupporterInfo();
					listItemCharSupporterInfo.ItemData = itemData;
					_itemCharSupporterInfoList.Add(listItemCharSupporterInfo);
				}
			}
			break;

		default:
			break;
		}
	}
	
	/// <summary>
	/// Chars are added before supporters. FILTER_CHAR keeps only chars, FILTER_SUPPORTER keeps only
	/// supporters, and FILTER_NONE keeps both.
	/// </summary>
	void showJiangFuList(Mode mode)
	{
		_itemCharSupporterInfoList.Clear();
		
		if (_filterMode == FilterMode.FILTER_NONE || _filterMode == FilterMode.FILTER_CHAR)
		{
			foreach (CharAttrib ca in Inventory.mainInstance.charAttribArray)
			{
				ListItemCharSupporterInfo container = new ListItemCharSupporterInfo();
				container.CharAttrib = ca;
				_itemCharSupporterInfoList.Add(container);
			}
		}
		
		if (_filterMode == FilterMode.FILTER_NONE || _filterMode == FilterMode.FILTER_SUPPORTER)
		{
			foreach (SupporterAttrib ca in Inventory.mainInstance.supporterAttribArray)
			{
				ListItemCharSupporterInfo container = new ListItemCharSupporterInfo();
				container.SupporterAttrib = ca;
				_itemCharSupporterInfoList.Add(container);
			}
		}
	}
	
	/// <summary>
	/// Order matters: build, sort, tag flags and drop filtered entries, size the rows, fix the
	/// scroll, then clear the one-shot filter so the next rebuild (a tab click or change event)
	/// shows the full tab.
	/// </summary>
	void changeMode(Mode mode, bool resetScrollPos = true)
	{
		switch (mode)
		{
		case Mode.JIANG_FU:
			showJiangFuList(mode);
			GUIMain.Instance.selectGUIComponent(_optionBtnGroup, "radJiangFu");
			break;
			
		case Mode.WEAPON:
			showItemList(mode);
			GUIMain.Instance.selectGUIComponent(_optionBtnGroup, "radBinQi");
			break;
			
		case Mode.ARMOR:
			showItemList(mode);
			GUIMain.Instance.selectGUIComponent(_optionBtnGroup, "radFangJu");
			break;
			
		case Mode.BAO_ZANG:
			showItemList(mode);
			GUIMain.Instance.selectGUIComponent(_optionBtnGroup, "radBaoZang");
			break;

		case Mode.JUN_XU:
			showItemList(mode);
			GUIMain.Instance.selectGUIComponent(_optionBtnGroup, "radJunXu");
			break;
			
		// An unknown mode returns before anything else, so the list, the filter and _selectedMode
		// stay as they were.
		default:
			return;
		}

		sort();

		// Walks backwards so RemoveAt does not shift entries not yet visited.
		for (int i = _itemCharSupporterInfoList.Count - 1; i >= 0; i--)
		{
			ItemCharSupporterInfo data = _itemCharSupporterInfoList[i];
			ListItemCharSupporterInfo listData = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[i];
			listData._equiped = isEquiped(data);
			listData._equipToUniqueNameId = getItemEquipedToUniqueNameId(data);
			listData._canQiangFa = canQiangFa(data, _isFilterUpQuality, _isFilterUpLevel,
				_isFilterXiangQian, _isFilterBaoZhu, _isFilterApplyItemSubClass);
			listData._canDrop = canDrop(data);

			if (!listData._canQiangFa)
			{
				// Entries that fail canQiangFa are removed only while a filter flag is active;
				// otherwise they stay and just lose their button.
				if (_isFilterUpQuality || _isFilterUpLevel || _isFilterXiangQian || _isFilterBaoZhu)
				{
					_itemCharSupporterInfoList.RemoveAt(i);
				}
			}
		}

		// Rows are entries divided by two, rounded up: 5 entries give Ceil(2.5) = 3 rows, and an
		// empty list gives 0.
		_scrollGroup._listItemDetail._curItemCount = 0;
		if (_itemCharSupporterInfoList.Count > 0)
		{
			//two columns per row
			_scrollGroup._listItemDetail._curItemCount = (int)Mathf.Ceil(_itemCharSupporterInfoList.Count / 2f);
		}

		// The change handlers pass false, so a rebuild after a drop keeps the current scroll
		// position.
		GUIMain.Instance.fixScrollPos(_scrollGroup, resetScrollPos);
		_selectedMode = mode;
		_filterMode = FilterMode.FILTER_NONE;
		_isFilterUpQuality = false;
		_isFilterUpLevel = false;
		_isFilterXiangQian = false;
		_isFilterBaoZhu = false;
		_isFilterApplyItemSubClass = InvItemSubClass.NONE;
		// The sort popup's key state is reset after every rebuild.
		GUIPopupSortStateHandler.Instance.resetHashCode();
	}
	
	/// <summary>
	/// true selects the descending rare comparer, false the ascending one.
	/// </summary>
	bool _sortFlag = true; //first time from big to small
	void sort()
	{
		// Lists of zero or one entry are left as they are.
		if (_itemCharSupporterInfoList.Count > 1)
		{
			if (_sortFlag)
			{
				ItemCharSupporterInfo.Sort(_itemCharSupporterInfoList, new ItemCharSupporterInfo.RareDecendingComparer());
			}
			else
			{
				ItemCharSupporterInfo.Sort(_itemCharSupporterInfoList, new ItemCharSupporterInfo.RareAscendingComparer());
			}
		}
	}
	
	/// <summary>
	/// Attaches the QiangFa state handler to the same GameObject and switches to it with the chosen
	/// entry; if the attach returns null, nothing happens.
	/// </summary>
	void qiangFa(ItemCharSupporterInfo data)
	{
		GUIStateHandler targetStateHandler = GUIStateHandler.attachComponentTo<GUIQiangFaStateHandler>(this.gameObject);
		if (targetStateHandler != null)
		{
			EnterStateItemCharSupporterInfoParam param = new EnterStateItemCharSupporterInfoParam();
			param._itemCharSupporterInfo = data;
			GUIMainEventHandler.Instance.updateState(targetStateHandler, param);
		}
	}
	
	/// <summary>
	/// Entries that can't be dropped get an auto-cancel error popup with no handler, so no callback
	/// follows. Droppable ones get an OK/Cancel popup whose id matches a branch of
	/// onPopupButtonPressed, and they are recorded as pending for that callback.
	/// </summary>
	void dropItem(ItemCharSupporterInfo data)
	{
		string popupMessage = null;
		PopupInfo popupInfo;
		ListItemCharSupporterInfo listData = (ListItemCharSupporterInfo)data;
		if (!listData._canDrop)
		{
			if (listData._isItem)
			{
				popupMessage = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 47);
			}
			else if (listData._isChar)
			{
				popupMessage = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 48),
					TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 20));
			}
			else if (listData._isSupporter)
			{
				popupMessage = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 48),
					TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 70));
			}
			popupInfo = PopupInfo.Create(null, "error", popupMessage, PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else
		{
			if (data._isItem)
			{
				InvItemClass itemClass = data.ItemData.itemInfo.itemClass;
				popupMessage = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 18),
					TextResLang.get(GameConfig.TextResGroupEnum.ItemClass, (int)itemClass));
				popupInfo = PopupInfo.Create(this, "removeItem", popupMessage, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				
				_pendingDropItemCharSupporterInfo = listData;
			}
			else if (data._isChar)
			{
				popupMessage = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 18),
					TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 20));
				popupInfo = PopupInfo.Create(this, "removeChar", popupMessage, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				
				_pendingDropItemCharSupporterInfo = listData;
			}
			else if (data._isSupporter)
			{
				popupMessage = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 18),
					TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 70));
				popupInfo = PopupInfo.Create(this, "removeSupporter", popupMessage, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
				
				_pendingDropItemCharSupporterInfo = listData;
			}
		}
	}
	
	/// <summary>
	/// Offline, the change is saved first; then the current tab is rebuilt, keeping the scroll
	/// position.
	/// </summary>
	void invItemDataChanged()
	{
		if (!GameConfig.OnlineMode)
		{
			Inventory.mainInstance.saveGame();
		}
		changeMode(_selectedMode, false);
	}
	
	void charAttribChanged()
	{
		if (!GameConfig.OnlineMode)
		{
			Inventory.mainInstance.saveGame();
		}
		changeMode(_selectedMode, false);
	}
	
	void supporterAttribChanged()
	{
		if (!GameConfig.OnlineMode)
		{
			Inventory.mainInstance.saveGame();
		}
		changeMode(_selectedMode, false);
	}
	
	/// <summary>
	/// Searches from the end, so it returns the highest flat-list index of an equipped item with
	/// this id, or -1 when none is listed.
	/// </summary>
	public int findItemEquipedIndex(int itemId)
	{
		int itemIndex = -1;
		for (int i = _itemCharSupporterInfoList.Count - 1; i >= 0; i--)
		{
			ItemCharSupporterInfo cangKuItem = _itemCharSupporterInfoList[i];
			if (cangKuItem._isItem && cangKuItem.ItemData.itemInfo.itemId == itemId
				&& Inventory.mainInstance.isItemEquiped(cangKuItem.ItemData))
			{
				itemIndex = i;
				break;
			}
		}
		
		return itemIndex;
	}
	
	/// <summary>
	/// Same backward search for a char in battle with this info id; returns -1 when none is listed.
	/// </summary>
	public int findBattleCharIndex(int charInfoId)
	{
		int charIndex = -1;
		for (int i = _itemCharSupporterInfoList.Count - 1; i >= 0; i--)
		{
			ItemCharSupporterInfo cangKuChar = _itemCharSupporterInfoList[i];
			if (cangKuChar._isChar && cangKuChar.CharAttrib.charInfo.charInfoId == charInfoId
				&& Inventory.mainInstance.isBattleCharUniqueId(cangKuChar.CharAttrib.charUniqueId))
			{
				charIndex = i;
				break;
			}
		}
		
		return charIndex;
	}
	
	/// <summary>
	/// Scrolls to the top, then down by index times the row height; index 3 with a row height of
	/// 100 scrolls by -300.
	/// </summary>
	public void scrollPos(int index)
	{
		GUIMain.Instance.resetScrollPos(_scrollGroup);
		GUIMain.Instance.onScroll(_scrollGroup, 0, -index * _scrollGroup._listItemDetail._nextItemDeltaY);
	}
	
	/// <summary>
	/// -1 draws every entry; any other value limits the scroll list to the entry at that flat-list
	/// index.
	/// </summary>
	int _tutorDrawListIndex = -1;
	public void tutorDrawComponent(int tutorDrawListIndex)
	{
		_tutorDrawListIndex = tutorDrawListIndex;
	}
	
	/// <summary>
	/// A null result leaves the list as it was. Otherwise the entries are copied into the existing
	/// list object, the row count is recomputed the same way as in changeMode, and the scroll goes
	/// back to the top.
	/// </summary>
	public void sortDelegate(List<ItemCharSupporterInfo> sortedItemCharSupporterInfoList)
	{
		if (sortedItemCharSupporterInfoList == null)
		{
			return;
		}
		
		_itemCharSupporterInfoList.Clear();

		foreach (ItemCharSupporterInfo item in sortedItemCharSupporterInfoList)
		{
			_itemCharSupporterInfoList.Add(item);
		}

		_scrollGroup._listItemDetail._curItemCount = 0;
		if (_itemCharSupporterInfoList.Count > 0)
		{
			//two columns per row
			_scrollGroup._listItemDetail._curItemCount = (int)Mathf.Ceil(_itemCharSupporterInfoList.Count / 2f);
		}
		
		GUIMain.Instance.fixScrollPos(_scrollGroup, true);
	}
}
