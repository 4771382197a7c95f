/*
 * Runs the ally screen, which has four modes: the player's allies, incoming ally requests,
 * nickname search results and an ally-point egg shop. changeMode switches between them and is
 * called again after each server reply, so visibility, row counts and the egg shop slots stay in
 * step with the data. enterState subscribes the reply handlers and asks for the ally list, and
 * leaveState unsubscribes them. onButtonPressed turns clicks into commands sent through
 * GameConnectionEvent. onDummyDrawComponent draws every row, and in the shop it also records which
 * slot was clicked. A purchase passes through buyItemmall, a confirmation popup that calls back
 * into onPopupButtonPressed, and then buyItemmallResult, which either shows a reward popup or
 * passes the result to the egg list popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Works both as a GUI state, which getName identifies as "Ally", and as a popup handler. The
/// second role lets the purchase confirmation popup, created with this as its owner, call back into
/// onPopupButtonPressed.
/// </summary>
public class GUIAllyStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Both groups are looked up by name in init. The scroll list group is the one whose rect moves
	/// by _deltaY when the search controls are shown or hidden.
	/// </summary>
	public GUIMain.GUIComponentGroup _allyAGroup;
	public GUIMain.GUIComponentGroup _allyScrollListGroup;

	/// <summary>
	/// Controls for the search row. changeMode shows them only in REQUEST_ADD_ALLY mode.
	/// </summary>
	public GUIMain.GUIComponent _inputBg;
	public GUIMain.GUIComponent _inputTips;
	public GUIMain.GUIComponent _tips;
	public GUIMain.GUIComponent _scrollListBg;
	public GUIMain.GUIComponent _btnSearch;
	public GUIMain.GUIComponent _btnRemove;
	/// <summary>
	/// One set of row buttons is shared by every row of the scroll list. changeMode shows only the
	/// buttons that fit the current mode, for example remove in ALLY_LIST and accept or reject in
	/// ALLY_REQUEST_LIST.
	/// </summary>
	public GUIMain.GUIComponent _btnRequest;
	public GUIMain.GUIComponent _btnAccept;
	public GUIMain.GUIComponent _btnReject;

	private List<ListItemData> _allyList;
	private List<ListItemData> _requestAllyList;
	private List<ListItemData> _searchResultList;
	/// <summary>
	/// Refers to one of the three lists above and is not a copy, so removing an entry from
	/// _allyList also removes its row from the screen. It is null in EGG_POOL mode, and the ally
	/// rows index into it.
	/// </summary>
	private List<ListItemData> _displayList;
	
	private Mode _selectedMode;
	/// <summary>
	/// Height in pixels taken by the search row. init moves the ally list up by this amount and
	/// makes it taller by the same amount. changeMode reverses that while the search row is
	/// visible.
	/// </summary>
	private float _deltaY = 40;
	/// <summary>
	/// Filled each frame from the text field drawn over the "tips" component, and read when the
	/// search button is pressed.
	/// </summary>
	private string _targetNickname = string.Empty;

	private float _backupSrollListY;
	private float _backupSrollListBgY;

	private GameAllyInfoData.Data _allyInfoData;
	/// <summary>
	/// Shop entries from the last loadItemmallResult. changeMode keeps only the "allyEgg" entries
	/// when it builds the shop slots.
	/// </summary>
	private List<GameItemmallData.Data> _itemmallDataList;
	/// <summary>
	/// Egg pool contents for all groups. An entry belongs to a shop item when its _groupId matches
	/// that item's _eggPoolGroupId.
	/// </summary>
	private List<GameItemmallEggPoolData.Data> _itemmallEggPoolDataList;
	/// <summary>
	/// Shop slots rebuilt on every changeMode call, and filled only in EGG_POOL mode. Each shop row
	/// draws two slots, so slot index = row * 2 + column.
	/// </summary>
	private List<GUIShangChengStateHandler.ItemmallSlot> _itemmallSlotList;
	private GUIMain.GUIComponentGroup _shopScrollGroup;
	/// <summary>
	/// Textures that findIconByName searches by texture name to give shop slots their icons.
	/// </summary>
	private Texture2D[] _iconList;
	/// <summary>
	/// Horizontal offset in pixels of the second slot in each shop row.
	/// </summary>
	public int _item2DeltaX = 458;

	/// <summary>
	/// Slot index chosen by a click during drawing, because the GUI callback receives only the row
	/// index. onButtonPressed reads it and then sets it back to -1, which means no slot is pending.
	/// </summary>
	private int _btnBuyListIndex = -1;
	/// <summary>
	/// Created once and reused. It holds the pending shop id between buyItemmall and the OK press
	/// in onPopupButtonPressed.
	/// </summary>
	private GameBuyItemmallCmd _buyItemmallCmd;

	/// <summary>
	/// One row of the ally, request or search list, filled by getListItemData from the server
	/// tables.
	/// </summary>
	public class ListItemData
	{
		public string _playerId;
		public string _charUId;
		public string _nickname;
		public string _rank;
		public int _kingdomNameId;
		public int _atk;
		public int _def;
		
		public int _totalZhanLi;
		public int _isAlly;
		public int _kingLevel;

		/// <summary>
		/// The player's battle character with its equipment on. It supplies the row's icon, name,
		/// stars, level and kingdom.
		/// </summary>
		public ItemCharSupporterInfo _itemCharSupporterInfo;
	}
	
	/// <summary>
	/// Chooses which list backs the scroll list and which controls are visible.
	/// </summary>
	public enum Mode
	{
		ALLY_LIST,
		ALLY_REQUEST_LIST,
		REQUEST_ADD_ALLY,
		EGG_POOL
	}
	
	/// <summary>
	/// Grows by 5 for each rank. For example, rank 2 gives 20 + 2 * 5 = 30. In this file it only
	/// feeds the allyCount label.
	/// </summary>
	public static int MAX_ALLY
	{
		get
		{
			return 20 + Inventory.mainInstance.rank * 5;
		}
	}

	/// <summary>
	/// Must run before enterState, because changeMode uses every component looked up here. It also
	/// sends the requests for shop, egg pool and box group data.
	/// </summary>
	public override void init()
	{
		_allyList = new List<ListItemData>();
		_requestAllyList = new List<ListItemData>();
		_searchResultList = new List<ListItemData>();
		_itemmallSlotList = new List<GUIShangChengStateHandler.ItemmallSlot>();
		_selectedMode = Mode.ALLY_LIST;
		
		_allyAGroup = GUIMain.Instance.getGUIComponentGroup("allyA");
		_allyScrollListGroup = GUIMain.Instance.getGUIComponentGroup("allyScrollList");
		
		_inputBg = GUIMain.Instance.getGUIComponent(_allyAGroup, "inputBg");
		_inputTips = GUIMain.Instance.getGUIComponent(_allyAGroup, "inputTips");
		_tips = GUIMain.Instance.getGUIComponent(_allyAGroup, "tips");
		_scrollListBg = GUIMain.Instance.getGUIComponent(_allyAGroup, "scrollListBg");
		
		_btnSearch = GUIMain.Instance.getGUIComponent(_allyAGroup, "btnSearch");
		_btnRemove = GUIMain.Instance.getGUIComponent(_allyScrollListGroup, "btnRemove");
		_btnRequest = GUIMain.Instance.getGUIComponent(_allyScrollListGroup, "btnRequest");
		_btnAccept = GUIMain.Instance.getGUIComponent(_allyScrollListGroup, "btnAccept");
		_btnReject = GUIMain.Instance.getGUIComponent(_allyScrollListGroup, "btnReject");
		
		// The layout starts in the taller form without the search row, which matches the starting
		// mode ALLY_LIST. changeMode moves the list back down when the search row is shown.
		_allyScrollListGroup._groupRect.y -= _deltaY;
		_allyScrollListGroup._groupRect.height += _deltaY;
		
		_scrollListBg._rect.y -= _deltaY;
		_scrollListBg._rect.height += _deltaY;

		// Eggpool.
		_shopScrollGroup = GUIMain.Instance.getGUIComponentGroup("allyShopScrollList");
		_iconList = GUIMain.Instance.getGUIComponent(_shopScrollGroup, "icon")._texture2DList;
		// These requests are sent only in online mode, and their replies come back through
		// loadItemmallResult and loadItemmallEggPoolResult.
		loadItemmall();
		loadItemmallEggPool();
		loadItemmallBoxGroup();
	}

	public override string getName()
	{
		return "Ally";
	}

	/// <summary>
	/// Passing true adds every reply handler and passing false removes them, so enterState and
	/// leaveState must be called in pairs or handlers will run twice or go on running. In offline
	/// mode it does nothing. The purchase handler is attached only when
	/// GameConnectionEvent.Instance exists.
	/// </summary>
	void setGameConnectionEventHandler(bool flag)
	{
		if (!GameConfig.OnlineMode)
			return;
		
		if (flag)
		{
			GameConnection.getAllyListEvent += getAllyListResult;
			GameConnection.getRequestAllyListEvent += getRequestAllyListResult;
			GameConnection.searchAllyEvent += searchAllyResult;
			GameConnection.addAllyEvent += addAllyResult;
			GameConnection.answerAddAllyEvent += answerAddAllyResult;
			GameConnection.removeAllyEvent += removeAllyResult;
			GameConnection.loadAllyInfoEvent += loadAllyInfoResult;
			GameConnection.loadItemmallEvent += loadItemmallResult;
			GameConnection.loadItemmallEggPoolEvent += loadItemmallEggPoolResult;
			
			if (GameConnectionEvent.Instance != null)
			{
				GameConnectionEvent.Instance.buyItemmallEvent += buyItemmallResult;
			}
		}
		else
		{
			GameConnection.getAllyListEvent -= getAllyListResult;
			GameConnection.getRequestAllyListEvent -= getRequestAllyListResult;
			GameConnection.searchAllyEvent -= searchAllyResult;
			GameConnection.addAllyEvent -= addAllyResult;
			GameConnection.answerAddAllyEvent -= answerAddAllyResult;
			GameConnection.removeAllyEvent -= removeAllyResult;
			GameConnection.loadAllyInfoEvent -= loadAllyInfoResult;
			GameConnection.loadItemmallEvent -= loadItemmallResult;
			GameConnection.loadItemmallEggPoolEvent -= loadItemmallEggPoolResult;

			if (GameConnectionEvent.Instance != null)
			{
				GameConnectionEvent.Instance.buyItemmallEvent -= buyItemmallResult;
			}
		}
	}

	/// <summary>
	/// The handlers are subscribed before getAllyList sends its command, so the reply reaches
	/// getAllyListResult. changeMode then restores the mode that was active when the screen was
	/// last left.
	/// </summary>
	public override void enterState(EnterStateParam param)
	{
		setGameConnectionEventHandler(true);

		if (GUIMain.Instance != null)
		{
			GUIMain.Instance.EnableGUILayout = true;
		}

		getAllyList();
		changeMode(_selectedMode);
	}
	
	/// <summary>
	/// Unsubscribes so that server replies after leaving no longer change this screen's lists.
	/// </summary>
	public override void leaveState()
	{
		setGameConnectionEventHandler(false);

		if (GUIMain.Instance != null)
		{
			GUIMain.Instance.EnableGUILayout = false;
		}
	}

	/// <summary>
	/// Claims only popups with the id "buyItemmall" and returns true for any button on them. Only
	/// OK with a pending command opens the egg list popup and sends the purchase. The egg list
	/// popup is opened before the command is sent, so buyItemmallResult can pass the outcome to it.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		if (popupId == "buyItemmall")
		{
			if (buttonType == PopupButtonType.OK && _buyItemmallCmd != null)
			{
				startEggPoolPopup(_buyItemmallCmd._itemmallId);
				GameConnectionEvent.Instance.excuteCmd(_buyItemmallCmd);
			}
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Routes a click by group name and component name. It returns true when the click was handled
	/// here and false so that other handlers can take it.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		if (groupName == "allyA")
		{
			if (componentName == "btnSearch")
			{
				// An empty nickname sends nothing, but the click still counts as handled.
				if (!string.IsNullOrEmpty(_targetNickname))
				{
					searchAlly(_targetNickname);
				}
				
				return true;
			}
		}
		else if (groupName == "allyScrollList")
		{
			// listItemIndex is the row in the current _displayList. The row's player id is the
			// only value the commands need.
			ListItemData listItemData = _displayList[listItemIndex];
			if (componentName == "btnRemove")
			{
				removeAlly(listItemData._playerId);
				return true;
			}
			else if (componentName == "btnRequest")
			{
				addAlly(listItemData._playerId);
				return true;
			}
			else if (componentName == "btnAccept")
			{
				answerAddAlly(listItemData._playerId, true);
				return true;
			}
			else if (componentName == "btnReject")
			{
				answerAddAlly(listItemData._playerId, false);
				return true;
			}
		}
		else if (groupName == "allyOptionBtn")
		{
			if (componentName == "radAllyList")
			{
				// 同盟列表.
				if (_allyList.Count == 0)
				{
					// The list is fetched only when it is empty. Otherwise the cached list is
					// shown, and it changes later only through the result handlers.
					getAllyList();
				}
				changeMode(Mode.ALLY_LIST);
				return true;
			}
			else if (componentName == "radRequestList")
			{
				// 同盟申請リスト.
				if (_requestAllyList.Count == 0)
				{
					getRequestAllyList();
				}
				changeMode(Mode.ALLY_REQUEST_LIST);
				return true;
			}
			else if (componentName == "radRequestAlly")
			{
				// 同盟申請.
				changeMode(Mode.REQUEST_ADD_ALLY);
				return true;
			}
			else if (componentName == "radEgg")
			{
				// 蛋池.
				changeMode(Mode.EGG_POOL);
				return true;
			}
		}
		else if (groupName == "allyShopScrollList")
		{
			if (componentName == "btnBuy")
			{
				// _btnBuyListIndex was set by the drawing code in the same frame. For example, a
				// click on the right slot of row 1 stores 1 * 2 + 1 = 3.
				if (_btnBuyListIndex != -1)
				{
					GUIShangChengStateHandler.ItemmallSlot itemmallSlot = _itemmallSlotList[_btnBuyListIndex];
					buyItemmall(itemmallSlot);
					
					// restore.
					_btnBuyListIndex = -1;
				}

				return true;
			}
			else if (componentName == "btnContent")
			{
				if (_btnBuyListIndex != -1)
				{
					GUIShangChengStateHandler.ItemmallSlot itemmallSlot = _itemmallSlotList[_btnBuyListIndex];
					
					// egg pool action.
					if (itemmallSlot._itemmallData._eggPoolGroupId > 0)
					{
						// Only slots with an egg pool group open the pool list. In both branches
						// the pending index is cleared afterwards.
						popupEggPoolData(itemmallSlot);
					}
					
					// restore.
					_btnBuyListIndex = -1;
				}

				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Called for each component every frame. It returns true when the component was drawn here, so
	/// the default drawing is skipped.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		
		if (groupName == "allyA")
		{
			if (componentName == "tips")
			{
				Color c = GUI.color;
				GUI.color = Color.black;
				// GUI.TextField returns the edited text, so saving its result is what keeps typed
				// characters from frame to frame. The colour is set back afterwards so later
				// controls are not drawn black.
				_targetNickname = GUI.TextField(rect, _targetNickname);
				GUI.color = c;
				
				return true;
			}
		}
		else if (groupName == "allyOptionBtn")
		{
			if (componentName == "allyPoint")
			{
				GUI.Label(rect, Inventory.mainInstance.allyPoint.ToString(), GUIMain._middleCenterLabel);
			
				return true;
			}
			else if (componentName == "allyCount")
			{
				// Shows current allies out of the rank limit. For example, 3 allies at rank 2
				// reads "3/30".
				GUI.Label(rect, _allyList.Count.ToString() + "/" + MAX_ALLY.ToString(), GUIMain._middleCenterLabel);
				
				return true;
			}
		}
		else if (groupName == "allyScrollList")
		{
			// A component's rect describes the first row, and each later row is offset by the step
			// size times its index. For example, row 2 with a 90-pixel vertical step is drawn 180
			// pixels lower.
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			
			ListItemData data = _displayList[listItemIndex];
			CharAttrib attrib = data._itemCharSupporterInfo.CharAttrib;
			
			if (componentName == "kingdom")
			{
				// The texture list is indexed by kingdom id, so the id must fall within the list's
				// range.
				GUI.DrawTexture(rect, component._texture2DList[attrib.kingdomNameId]);
				return true;
			}
			if (componentName == "atk")
			{
				GUI.Label(rect, data._atk.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "def")
			{
				GUI.Label(rect, data._def.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "level")
			{
				GUI.Label(rect, attrib.level.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "icon")
			{
				// Texture 0 is the frame. The character icon is drawn 3 pixels inside it at 62 by
				// 62.
				GUI.DrawTexture(rect, component._texture2DList[0]);
				rect.x += 3;
				rect.y += 3;
				rect.width = 62;
				rect.height = 62;
				GUI.DrawTexture(rect, data._itemCharSupporterInfo.getDisplayIcon());
				return true;
			}
			if (componentName == "playerName")
			{
				GUI.Label(rect, data._nickname, GUIMain._middleCenterLabel);
				return true;
			}
			if (componentName == "rank")
			{
				GUI.Label(rect, data._rank, GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "zhanLi")
			{
				GUI.Label(rect, data._totalZhanLi.ToString(), GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "charName")
			{
				GUI.Label(rect, data._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
				return true;
			}
		    if (componentName == "star")
		    {
				ItemCharSupporterInfo itemCharInfo = data._itemCharSupporterInfo;
				// Texture 1 is drawn for steps 0 to quality inclusive, and texture 0 for the steps
				// above that up to maxQuality. For example, quality 2 with max 4 gives three of
				// texture 1 and then two of texture 0.
				if (itemCharInfo != null && itemCharInfo.canDisplayQuality())
		        {
		            int quality = itemCharInfo.getQuality();
		            int maxQuality = itemCharInfo.getMaxQuality();
		            int j;
		            for (j = 0; j <= quality; j++)
		            {
		                GUI.DrawTexture(rect, component._texture2DList[1]);
		                rect.x += component._texture2DList[1].width;
		            }
		            for (j = quality + 1; j <= maxQuality; j++)
		            {
		                GUI.DrawTexture(rect, component._texture2DList[0]);
		                rect.x += component._texture2DList[0].width;
		            }
		        }
		        
		        // Returns true even when no stars are drawn, so the component's default drawing
		        // stays hidden.
		        return true;         
		    }
			
		}
		else if (groupName == "allyShopScrollList")
		{
			// Each shop row holds two slots. The row offset is applied once here and the column
			// offset is applied for each slot below.
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			
			Rect rebackRect = rect;
			// Slot index is row * 2 + column. With 5 slots there are 3 rows, and row 2 column 1
			// would be index 5, which is skipped, so the last row shows one slot.
			for (uint i = 0; i < 2; i ++)
			{
				if (listItemIndex * 2 + i >= _itemmallSlotList.Count)
				{
					continue;
				}
				
				GUIShangChengStateHandler.ItemmallSlot data = _itemmallSlotList[(int)(listItemIndex * 2 + i)];
				// The branches below change rect, so each slot starts again from the row's rect.
				rect = rebackRect;
				rect.x += i * _item2DeltaX;
				
				if (componentName == "bg")
				{
					GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
				}
				else if (componentName == "btnBuy")
				{
					GUIStyle style = GUIMain.Instance.getGUIStyle();
					style.normal.background = component._texture2DList[0];		// btn_gray.png.
					style.active.background = component._texture2DList[1];		// btn_blue.png.
					// GUI.Button returns true only in the frame of the click. The slot index is
					// saved before the click is forwarded, because the forwarded call carries only
					// the row index.
					if (GUI.Button (rect, string.Empty, style))
					{
						// buy button.
						_btnBuyListIndex = (int)(listItemIndex * 2 + i);
						GUIMain.Instance.onButtonPressed(componentGroup, (int)listItemIndex, component);
					}
				}				
				else if (componentName == "icon")
				{
					GUI.DrawTexture(rect, component._texture2DList[0]);
					rect.x += 3;
					rect.y += 3;
					rect.width = 62;
					rect.height = 62;
					
					ItemCharSupporterInfo itemCharSupporterInfo = data._itemCharSupporter;
					if (itemCharSupporterInfo != null)
					{
						GUI.DrawTexture(rect, itemCharSupporterInfo.getDisplayIcon());
					}
					else if (data._icon != null)
					{
						GUI.DrawTexture(rect, data._icon);
					}
					
					// Slots whose promotion window is active get the badge, texture 20, drawn 45
					// pixels right of and 3 pixels above the icon at 34 by 34.
					if (data._promotePrice)
					{
						rect.x += 45;
						rect.y -= 3;
						rect.width = 34;
						rect.height = 34;
						GUI.DrawTexture(rect, component._texture2DList[20]);
					}
				}
				else if (componentName == "btnIcon")
				{
					//大小同Icon，在原先有顯示物品tooltip的部份讀蛋池，先確認再跳出popup
					if (data._itemmallData._type == "allyEgg")
					{
						// An invisible button over the icon. Clicking it opens the egg pool list
						// at once, without going through _btnBuyListIndex.
						if (GUIMain.Instance.drawDummyButton(rect))
						{
							if (data._itemmallData._type == "allyEgg")
							{
								popupEggPoolData(data);
							}
						}
					}
				}
				else if (componentName == "btnContent")
				{
					//只有蛋池會觸發此按鈕，含按下去就讀蛋池，先確認再跳出popup
					if (data._itemmallData._type == "allyEgg")
					{
						// Drawn with the same grey and blue styling as the buy button. A click
						// records the slot index in the same way, and onButtonPressed then opens
						// the pool list.
						GUIStyle style = GUIMain.Instance.getGUIStyle();
						style.normal.background = component._texture2DList[0];		// btn_gray.png.
						style.active.background = component._texture2DList[1];		// btn_blue.png.
						if (GUI.Button(rect, string.Empty, style))
						{
							_btnBuyListIndex = (int)(listItemIndex * 2 + i);
							GUIMain.Instance.onButtonPressed(componentGroup, (int)listItemIndex, component);
						}
					}
				}
				else if (componentName == "name")
				{
					// The shop entry's own name is used first. The item or character name is used
					// only when the entry has no name.
					if (data._itemmallData._name != null) // 商品名稱.
					{
						GUI.Label(rect, data._itemmallData._name, GUIMain._middleLeftLabel);
					}
					else // 物品名稱.
					{
						ItemCharSupporterInfo itemCharSupporterInfo = data._itemCharSupporter;
						if (itemCharSupporterInfo != null)
						{
							GUI.Label(rect, itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
						}
					}
				}
				else if (componentName == "star")
				{
					//所有物品都要顯示星星數，同GUIShangChengStateHandler中的onScrollListDrawComponent
					ItemCharSupporterInfo itemCharSupporterInfo = data._itemCharSupporter;
					if (itemCharSupporterInfo != null && itemCharSupporterInfo.canDisplayQuality())
					{
						int quality = itemCharSupporterInfo.getQuality();
						int maxQuality = itemCharSupporterInfo.getMaxQuality();
						int j;
						for (j = 0; j <= quality; j ++)
						{
							GUI.DrawTexture(rect, component._texture2DList[1]);
							rect.x += component._texture2DList[1].width;
						}
						for (j = quality + 1; j <= maxQuality; j ++)
						{
							GUI.DrawTexture(rect, component._texture2DList[0]);
							rect.x += component._texture2DList[0].width;
						}
					}
				}
				else if (componentName == "level")
				{
					//同GUIShangChengStateHandler中的onScrollListDrawComponent
					ItemCharSupporterInfo itemCharSupporterInfo = data._itemCharSupporter;
					if (itemCharSupporterInfo != null)
					{
						string levelString;
						int lvOrQty;
						// Draws the level or quantity text only when the item or character info
						// supplies one.
						if (itemCharSupporterInfo.getLevelOrQuantity(TextResLang.textResInstance, out levelString, out lvOrQty))
						{
							GUI.Label(rect, levelString + lvOrQty.ToString(), GUIMain._middleLeftLabel);
						}

						// 數量不為1時需顯示.
						if (!itemCharSupporterInfo.isQtyItem())
						{
							// The shop quantity is shown 30 pixels lower only for entries that are
							// not quantity items and have a quantity above 1, so a quantity of 1
							// adds no line.
							int qty = data._itemmallData._qty;
							if (qty > 1)
							{
								rect.y += 30;
								GUI.Label(rect, string.Format("{0}: {1}", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 9), qty), GUIMain._middleLeftLabel);
							}
						}
					}
				}
				else if (componentName == "costDisplay")
				{
					//同GUIShangChengStateHandler中的onScrollListDrawComponent
					Color originColor = GUIMain._middleLeftLabel.normal.textColor;
					GUIMain._middleLeftLabel.normal.textColor = Color.red;
					if (data._itemmallData._costDisplay != null)
					{
						GUI.Label(rect, data._itemmallData._costDisplay, GUIMain._middleLeftLabel);
					}
					GUIMain._middleLeftLabel.normal.textColor = originColor;
				}
				else if (componentName == "attr")
				{
					//同GUIShangChengStateHandler中的onScrollListDrawComponent
					//位置整個往右邊160下方30移一點
					int[] deltaX = new int[4] {0, 160, 0, 160};
					// Places up to four attributes in a 2 by 2 grid: index 0 top left, 1 at 160
					// pixels to the right, 2 at 30 pixels down, and 3 both right and down.
					int[] deltaY = new int[4] {0, 0, 30, 30};
					string propertyType;
					string propertyDescription;
					int propertyValue;
					int displayType;
					
					ItemCharSupporterInfo itemCharSupporterInfo = data._itemCharSupporter;
					if (itemCharSupporterInfo != null)
					{
						Rect rect2 = rect;
						for (int j = 0; j < 4; j ++)
						{
							rect2.x = rect.x + deltaX[j];
							rect2.y = rect.y + deltaY[j];
							if (itemCharSupporterInfo.getAttr(TextResLang.textResInstance, j, out propertyType, out propertyDescription, out propertyValue, out displayType))
							{
								// displayType 1 adds a percent sign, so a value of 5 shows as the
								// description followed by "5%". Type 2 shows the description
								// alone, and any other type adds the plain value.
								if (displayType == 1)
								{
									GUI.Label(rect2, propertyDescription + propertyValue.ToString() + "%", GUIMain._upperLeftLabel);
								}
								else if (displayType == 2)
								{
									GUI.Label(rect2, propertyDescription, GUIMain._upperLeftLabel);
								}
								else
								{
									GUI.Label(rect2, propertyDescription + propertyValue.ToString(), GUIMain._upperLeftLabel);
								}
							}
						}
					}
					else if (data._itemmallData._desc != null)
					{
						// Entries with no item or character info fall back to the shop description
						// as one label.
						GUI.Label(rect, data._itemmallData._desc, GUIMain._middleLeftLabel);
					}
				}
			}
			
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// The single refresh point for the screen. It sets which controls are visible, moves the list
	/// for the search row, points _displayList at the right list, rebuilds the shop slots and sets
	/// both groups' row counts.
	/// </summary>
	void changeMode(Mode mode, bool resetScrollPos = true)
	{
		_itemmallSlotList.Clear();

		// Must be read before _selectedMode is updated at the end of the method, because the list
		// is moved only when this differs from the new mode.
		bool oldShowRequestAddAlly = (_selectedMode == Mode.REQUEST_ADD_ALLY);
		bool showRequestAddAlly = (mode == Mode.REQUEST_ADD_ALLY);
		_shopScrollGroup._visible = mode == Mode.EGG_POOL;
		_inputBg._visible = showRequestAddAlly;
		_inputTips._visible = showRequestAddAlly;
		_tips._visible = showRequestAddAlly;
		_btnSearch._visible = showRequestAddAlly;
		_btnRemove._visible = mode == Mode.ALLY_LIST;
		_btnRequest._visible = showRequestAddAlly;
		_btnAccept._visible = mode == Mode.ALLY_REQUEST_LIST;
		_btnReject._visible = mode == Mode.ALLY_REQUEST_LIST;
		_allyScrollListGroup._visible = mode != Mode.EGG_POOL;

		// 由同盟列表、同盟申請列表首次切換是顯示同盟申請才有的物件，需先將列表向下移_deltaY並修改大小，好讓同盟申請所需物件不會刻在列表上層。
		if (showRequestAddAlly != oldShowRequestAddAlly)
		{
			// Moving the list only on a change keeps repeated calls with the same mode from moving
			// it more than once. Entering the search mode moves the list down 40 and makes it 40
			// shorter, and leaving it does the reverse.
			if (showRequestAddAlly)
			{
				_allyScrollListGroup._groupRect.y += _deltaY;
				_allyScrollListGroup._groupRect.height -= _deltaY;
				
				_scrollListBg._rect.y += _deltaY;
				_scrollListBg._rect.height -= _deltaY;
			}
			else
			{
				_allyScrollListGroup._groupRect.y -= _deltaY;
				_allyScrollListGroup._groupRect.height += _deltaY;
				
				_scrollListBg._rect.y -= _deltaY;
				_scrollListBg._rect.height += _deltaY;
			}
		}

		switch (mode)
		{
		case Mode.ALLY_LIST:
			_displayList = _allyList;
			break;
		case Mode.ALLY_REQUEST_LIST:
			_displayList = _requestAllyList;
			break;
		case Mode.REQUEST_ADD_ALLY:
			_displayList = _searchResultList;
			break;
		case Mode.EGG_POOL:
			// With no display list the ally list's row count becomes 0. Only the shop group shows
			// content in this mode.
			_displayList = null;

			// make _itemmallSlotList.
			if (_itemmallDataList != null)
			{
				foreach (GameItemmallData.Data itemmallData in _itemmallDataList)
				{
					if (itemmallData._type != "allyEgg")
					{
						continue;
					}
									
					// A promotion is active when the local time falls within the begin and end
					// times, with both ends included.
					bool promotePrice = (itemmallData._promoteDateBegin <= DateTime.Now && DateTime.Now <= itemmallData._promoteDateEnd);

					// hide when is not sell on promote.
					if (itemmallData._sellOnlyPromote > 0 && !promotePrice)
					{
						// Entries sold only during a promotion are left out of the shop outside
						// their window.
						continue;
					}
					
					GUIShangChengStateHandler.ItemmallSlot itemmallSlot = new GUIShangChengStateHandler.ItemmallSlot();
					itemmallSlot._itemmallData = itemmallData;
					itemmallSlot._itemCharSupporter = null;
					// The icon found by name is used for drawing only when the slot has no item or
					// character info.
					itemmallSlot._icon = findIconByName(itemmallData._iconName);
					itemmallSlot._promotePrice = promotePrice;

					// data.
					if (itemmallData._itemOrCharInfoId > 0)
					{
						if (itemmallData._type == "item")
						{
							InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(itemmallData._itemOrCharInfoId);
							InvItemData itemData = InvItemData.createItemData(itemInfo, itemmallData._qty, itemmallData._quality);
							itemmallSlot._itemCharSupporter = new ItemCharSupporterInfo();
							itemmallSlot._itemCharSupporter.ItemData = itemData;
						}
						else if (itemmallData._type == "char")
						{
							// attrib.
							CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(itemmallData._itemOrCharInfoId);
							// Builds a plain display-only character: starting level, the shop
							// quality, empty added attributes and five empty equipment slots.
							CharAttrib charAttrib = new CharAttrib();
							charAttrib.charInfo = charInfo;
							charAttrib.kingdomNameId = charInfo.kingdomNameId;
							charAttrib.quality = itemmallData._quality;
							charAttrib.level = charInfo.initLevel;
							charAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
							charAttrib.addUnitAttrib = new UnitAttrib();
							charAttrib.equipment = new InvItemData[5];

							itemmallSlot._itemCharSupporter = new ItemCharSupporterInfo();
							itemmallSlot._itemCharSupporter.CharAttrib = charAttrib;
						}
						else if (itemmallData._type == "supporter")
						{
							// attrib.
							SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(itemmallData._itemOrCharInfoId);
							SupporterAttrib supporterAttrib = new SupporterAttrib();
							supporterAttrib.supporterInfo = supporterInfo;
							supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
							supporterAttrib.quality = itemmallData._quality;
							supporterAttrib.equipment = new InvItemData[2];
							
							itemmallSlot._itemCharSupporter = new ItemCharSupporterInfo();
							itemmallSlot._itemCharSupporter.SupporterAttrib = supporterAttrib;
						}
					}

					_itemmallSlotList.Add(itemmallSlot);
				}
			}
			break;
		}
		// Stored last so that the next call compares its mode against this one.
		_selectedMode = mode;

		// The row count must match the backing list, or row drawing would index past the end of
		// _displayList.
		_allyScrollListGroup._listItemDetail._curItemCount = _displayList != null ? _displayList.Count : 0;
		GUIMain.Instance.fixScrollPos(_allyScrollListGroup, resetScrollPos);
		
		// Eggpool.
		_shopScrollGroup._listItemDetail._curItemCount = 0;
		if (_itemmallSlotList.Count > 0)
		{
			// Two slots per row, rounded up. For example, 5 slots give Mathf.Ceil(2.5) = 3 rows.
			_shopScrollGroup._listItemDetail._curItemCount = (int)Mathf.Ceil(_itemmallSlotList.Count / 2f);
		}
	}
	
	/// <summary>
	/// Does nothing in offline mode. The reply arrives at getAllyListResult.
	/// </summary>
	void getAllyList()
	{
		if (GameConfig.OnlineMode)
		{
			GameGetAllyListCmd cmd = new GameGetAllyListCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	void getRequestAllyList()
	{
		if (GameConfig.OnlineMode)
		{
			GameGetRequestAllyListCmd cmd = new GameGetRequestAllyListCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	void searchAlly(string nickname)
	{
		if (GameConfig.OnlineMode)
		{
			GameSearchAllyCmd cmd = new GameSearchAllyCmd();
			// The target id is set to "0", and the search is carried by the nickname.
			cmd._targetPlayerId = "0";
			cmd._targetNickname = nickname;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}

	void getAllyEggPoolList()
	{
		if (GameConfig.OnlineMode)
		{
		}
	}
	
	void addAlly(string targetPlayerId)
	{
		if (GameConfig.OnlineMode)
		{
			GameAddAllyCmd cmd = new GameAddAllyCmd();
			cmd._targetPlayerId = targetPlayerId;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	void answerAddAlly(string requestPlayerId, bool answer)
	{
		if (GameConfig.OnlineMode)
		{
			GameAnswerAddAllyCmd cmd = new GameAnswerAddAllyCmd();
			cmd._requestPlayerId = requestPlayerId;
			// The answer is sent as 1 or 0. answerAddAllyResult receives it back and treats only 1
			// as accepted.
			cmd._answer = answer ? 1 : 0;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	void removeAlly(string targetPlayerId)
	{
		if (GameConfig.OnlineMode)
		{
			GameRemoveAllyCmd cmd = new GameRemoveAllyCmd();
			cmd._targetPlayerId = targetPlayerId;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	/// <summary>
	/// Joins three server tables to make rows and appends them to list, so callers clear it first.
	/// A row is made for each battle character whose player id matches a player. A player with no
	/// battle character gets no row, and one with two gets two. Equipment is matched by player id,
	/// so all equipment listed for a player goes onto each of that player's rows.
	/// </summary>
	public static void getListItemData(List<ListItemData> list, Dictionary<string, GameConnectionData> allyDataList)
	{
		// Each key must be present and of the cast type. The Dictionary indexer throws when a key
		// is missing, and the cast throws on a wrong type.
		GameAllyPlayerListData allyPlayerListData = (GameAllyPlayerListData)allyDataList["allyPlayerListData"];
		GameAllyBattleCharListData allyBattleCharListData = (GameAllyBattleCharListData)allyDataList["allyBattleCharListData"];
		GameAllyBattleCharEquipListData allyBattleCharEquipListData = (GameAllyBattleCharEquipListData)allyDataList["allyBattleCharEquipListData"];
		foreach (GameAllyPlayerListData.Data allyPlayerData in allyPlayerListData._dataList)
		{
			foreach (GameAllyBattleCharListData.Data allyBattleCharData in allyBattleCharListData._dataList)
			{
				if (allyBattleCharData._playerId == allyPlayerData._id)
				{
					ListItemData data = new ListItemData();
					data._playerId = allyPlayerData._id;											// 玩家編號
					data._nickname = allyPlayerData._nickname;										// 玩家暱稱
					data._rank = TextResLang.get(GameConfig.TextResGroupEnum.Rank, allyPlayerData._rank);		// 玩家階級
					data._totalZhanLi = allyPlayerData._totalZhanLi;								// 總戰力
					data._isAlly = allyPlayerData._isAlly;											// 是否為盟友
					data._kingLevel = allyPlayerData._kingLevel;									// 堡壘等級
					
					// 角色
					CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(allyBattleCharData._charInfoId);
					ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
					itemCharSupporterInfo.CharAttrib = CharAttrib.createCharAttrib(charInfo, allyBattleCharData._quality);
					itemCharSupporterInfo.CharAttrib.level = allyBattleCharData._level;
					itemCharSupporterInfo.CharAttrib.charUniqueId = allyBattleCharData._id;
					
					// 角色裝備
					foreach (GameAllyBattleCharEquipListData.Data allyBattleCharEquipData in allyBattleCharEquipListData._dataList)
					{
						if (allyBattleCharEquipData._playerId == allyBattleCharData._playerId)
						{
							InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(allyBattleCharEquipData._itemInfoId);
							// Equipment whose item id is not in the item table is skipped, and the
							// character keeps its other gear.
							if (itemInfo == null)
							{
								continue;
							}
							InvItemData itemData = InvItemData.createItemData(itemInfo, 1, allyBattleCharEquipData._quality);
							itemData.modLevel = allyBattleCharEquipData._modLevel;
							itemData.itemUniqueId = allyBattleCharEquipData._id;
							
							// slotCount sets how many of the three embed ids are looked up. For
							// example, 2 fills slots 0 and 1 from the first two ids.
							int[] arrayEmbedItemId = new int[3] {allyBattleCharEquipData._embedItemId1, allyBattleCharEquipData._embedItemId2, allyBattleCharEquipData._embedItemId3};
							itemData.slotItemInfos = new InvItemInfo[allyBattleCharEquipData._slotCount];
							for (int i = 0; i < allyBattleCharEquipData._slotCount; i++)
							{
								itemData.slotItemInfos[i] = Inventory.mainInstance.invItemInfoRes.getItemInfo(arrayEmbedItemId[i]);
							}
							
							// 穿裝
							InvItemData outOldItemData;
							// The item that is replaced comes back through outOldItemData and is
							// not kept.
							itemCharSupporterInfo.CharAttrib.equipItem(itemData, - 1, out outOldItemData, true);
						}
					}
					
					// 攻擊力、防禦力
					UnitAttrib unitAttrib = new UnitAttrib();
					// Attack and defence are read only after all equipment is on, so the
					// equipment's bonuses are part of the shown values.
					itemCharSupporterInfo.CharAttrib.calcCurAttrib(unitAttrib, null, null, null);
					data._atk = unitAttrib.phyAtk;
					data._def = unitAttrib.phyDef;

					// item char info.
					data._itemCharSupporterInfo = itemCharSupporterInfo;
					
					list.Add(data);
				}
			}
		}
	}
	
	/// <summary>
	/// The list is cleared before the result is checked, so a failed request leaves an empty list.
	/// changeMode then sets the row count to match.
	/// </summary>
	private void getAllyListResult(bool result, Dictionary<string, GameConnectionData> allyDataList)
	{
		_allyList.Clear();
		
		if (result)
		{
			getListItemData(_allyList, allyDataList);
		}
		changeMode(_selectedMode);
	}
	
	private void getRequestAllyListResult(bool result, Dictionary<string, GameConnectionData> allyRequestDataList)
	{
		_requestAllyList.Clear();
		
		if (result)
		{
			getListItemData(_requestAllyList, allyRequestDataList);
		}
		changeMode(_selectedMode);
	}
	
	/// <summary>
	/// On failure the error popup uses text 137 when the status is "-3" and text 132 otherwise, and
	/// the search results stay empty.
	/// </summary>
	private void searchAllyResult(bool result, string statusCode, Dictionary<string, GameConnectionData> searchAllyDataList)
	{
		_searchResultList.Clear();
		
		if (result)
		{
			getListItemData(_searchResultList, searchAllyDataList);
		}
		else
		{
			int popupTextId = 132;
			PopupInfo popupInfo;
			
			if (statusCode == "-3")
			{
				popupTextId = 137;
			}
			
			popupInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextId),
			                             PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		changeMode(_selectedMode);
	}
	
	/// <summary>
	/// On success the target is removed from the search results, and _allyList is not changed.
	/// Failure maps status "-4" and "-5" to text 137, "-6" to 139, "-7" to 141, and any other
	/// status to 132.
	/// </summary>
	private void addAllyResult(bool result, string statusCode, string targetPlayerId)
	{
		if (result)
		{
			ListItemData listItemData = null;
			foreach (ListItemData data in _searchResultList)
			{
				if (data._playerId == targetPlayerId)
				{
					listItemData = data;
					_searchResultList.Remove(data);
					break;
				}
			}
	
			PopupInfo popupInfo = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 142), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			
			changeMode(_selectedMode);
		}
		else
		{
			int popupTextId = 132;
			PopupInfo popupInfo;

			if (statusCode == "-4" || statusCode == "-5")
			{
				popupTextId = 137;
			}
			else if (statusCode == "-6")
			{
				popupTextId = 139;
			}
			else if (statusCode == "-7")
			{
				popupTextId = 141;
			}
			
			popupInfo = PopupInfo.Create(null, "fail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextId),
			                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	/// <summary>
	/// On success the player is removed from the request list and, when answer is 1, added to the
	/// ally list. Each case then shows its own popup, text 140 or 145. On failure, status "-5" uses
	/// text 138 and any other status uses 132.
	/// </summary>
	private void answerAddAllyResult(bool result, string statusCode, string targetPlayerId, int answer)
	{
		if (result)
		{
			ListItemData listItemData = null;
			foreach (ListItemData data in _requestAllyList)
			{
				if (data._playerId == targetPlayerId)
				{
					listItemData = data;
					_requestAllyList.Remove(data);
					break;
				}
			}

			if (answer == 1)
			{
				_allyList.Add(listItemData);

				PopupInfo popupInfo = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 140), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
			else
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 145), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}

			changeMode(_selectedMode);
		}
		else
		{
			int popupTextId = 132;
			PopupInfo popupInfo;
			
			if (statusCode == "-5")
			{
				popupTextId = 138;
			}
	
			popupInfo = PopupInfo.Create(null, "fail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextId), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}
	
	/// <summary>
	/// On success the ally is removed from _allyList, and the row disappears through _displayList.
	/// On failure, status "-3" uses text 143 and any other status uses 132.
	/// </summary>
	private void removeAllyResult(bool result, string statusCode, string targetPlayerId)
	{
		if (result)
		{
			ListItemData listItemData = null;
			foreach (ListItemData data in _allyList)
			{
				if (data._playerId == targetPlayerId)
				{
					listItemData = data;
					_allyList.Remove(data);
					break;
				}
			}
		
			PopupInfo popupInfo = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 144), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			
			changeMode(_selectedMode);
		}
		else
		{
			int popupTextId = 132;
			PopupInfo popupInfo;
			
			if (statusCode == "-3")
			{
				popupTextId = 143;
			}
	
			popupInfo = PopupInfo.Create(null, "fail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextId), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	void loadAllyInfo()
	{
		if (GameConfig.OnlineMode)
		{
			GameLoadAllyInfoCmd cmd = new GameLoadAllyInfoCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	// Ally information.
	public void loadAllyInfoResult(bool result, GameConnectionData allyInfoData)
	{
	}
	
	/// <summary>
	/// Sets _allyEggFlag to 1. The reply is handled by loadItemmallResult.
	/// </summary>
	void loadItemmall()
	{
		if (GameConfig.OnlineMode)
		{
			GameLoadItemmallCmd cmd = new GameLoadItemmallCmd();
			cmd._allyEggFlag = 1;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	void loadItemmallEggPool()
	{
		if (GameConfig.OnlineMode)
		{
			GameLoadItemmallEggPoolCmd cmd = new GameLoadItemmallEggPoolCmd();
			cmd._allyEggFlag = 1;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	void loadItemmallBoxGroup()
	{
		if (GameConfig.OnlineMode)
		{
			GameLoadItemmallBoxGroupCmd cmd = new GameLoadItemmallBoxGroupCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	/// <summary>
	/// Rebuilds through changeMode so an egg shop that is already on screen shows the new entries.
	/// A failed load keeps the previous list.
	/// </summary>
	public void loadItemmallResult(bool result, GameConnectionData loadItemmallData)
	{
		if (result)
		{
			_itemmallDataList = ((GameItemmallData)loadItemmallData)._dataList;
			
			changeMode(_selectedMode);
		}
	}
	
	/// <summary>
	/// Only stored. It is read when an egg pool list is opened, so nothing needs to be redrawn
	/// here.
	/// </summary>
	void loadItemmallEggPoolResult(bool result, GameConnectionData loadItemmallEggPoolData)
	{
		if (result)
		{
			_itemmallEggPoolDataList = ((GameItemmallEggPoolData)loadItemmallEggPoolData)._dataList;
		}
	}

	/// <summary>
	/// A linear search by texture name that returns the first match. It returns null for a null
	/// name, a missing icon list or no match.
	/// </summary>
	private Texture2D findIconByName(string iconName)
	{
		if (iconName == null || _iconList == null)
		{
			return null;
		}
		
		foreach (Texture2D texture2d in _iconList)
		{
			if (texture2d.name == iconName)
			{
				return texture2d;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null when pool data has not loaded yet, and an empty list when the group has no
	/// usable entries. Each entry has quantity 1. Entries whose item, character or supporter id is
	/// unknown, or whose type is not one of the three, are left out.
	/// </summary>
	private List<ItemCharSupporterInfo> getItemCharSupporterListFromItemmallSlot(GameItemmallData.Data itemmallData)
	{
		if (_itemmallEggPoolDataList == null)
		{
			return null;
		}

		int groupId = itemmallData._eggPoolGroupId;
		List<ItemCharSupporterInfo> itemCharSupporterList = new List<ItemCharSupporterInfo>();

		foreach (GameItemmallEggPoolData.Data data in _itemmallEggPoolDataList)
		{
			if (data._groupId != groupId)
			{
				continue;
			}

			QtyItemCharSupporterInfo qtyItemCharSupporterInfo = new QtyItemCharSupporterInfo();
			qtyItemCharSupporterInfo._qty = 1;
			if (data._type == "item")
			{
				InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(data._itemOrCharInfoId);
				if (itemInfo != null)
				{
					InvItemData itemData = InvItemData.createItemData(itemInfo, 1, data._quality);
					qtyItemCharSupporterInfo.ItemData = itemData;
					itemCharSupporterList.Add(qtyItemCharSupporterInfo);
				}
			}
			else if (data._type == "char")
			{
				// attrib.
				CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(data._itemOrCharInfoId);
				if (charInfo != null)
				{
					CharAttrib charAttrib = new CharAttrib();
					charAttrib.charInfo = charInfo;
					charAttrib.kingdomNameId = charInfo.kingdomNameId;
					charAttrib.quality = data._quality;
					charAttrib.level = charInfo.initLevel;
					charAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
					charAttrib.addUnitAttrib = new UnitAttrib();
					charAttrib.equipment = new InvItemData[5];
					qtyItemCharSupporterInfo.CharAttrib = charAttrib;
					itemCharSupporterList.Add(qtyItemCharSupporterInfo);
				}
			}
			else if (data._type == "supporter")
			{
				// attrib.
				SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(data._itemOrCharInfoId);
				if (supporterInfo != null)
				{
					SupporterAttrib supporterAttrib = new SupporterAttrib();
					supporterAttrib.supporterInfo = supporterInfo;
					supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
					supporterAttrib.quality = data._quality;
					supporterAttrib.equipment = new InvItemData[2];
					qtyItemCharSupporterInfo.SupporterAttrib = supporterAttrib;
					itemCharSupporterList.Add(qtyItemCharSupporterInfo);
				}
			}
		}

		return itemCharSupporterList;
	}
	
	/// <summary>
	/// Switches to the egg pool screen with everything it needs to return to "Ally" and to buy
	/// through this handler. Nothing happens when the pool data is missing or the group is empty.
	/// </summary>
	private void popupEggPoolData(GUIShangChengStateHandler.ItemmallSlot itemmallSlot)
	{
		List<ItemCharSupporterInfo> itemCharSupporterList = getItemCharSupporterListFromItemmallSlot(itemmallSlot._itemmallData);
		if (itemCharSupporterList == null)
		{
			return;
		}
		
		if (itemCharSupporterList.Count > 0)
		{
			// The next state is added as a component on the same game object as this handler.
			GUIStateHandler nextState = GUIStateHandler.attachComponentTo<GUIEggPoolStateHandler>(gameObject);
			EnterStateEggPoolListParam param = new EnterStateEggPoolListParam();
			param._backToStateHandler = "Ally";
			param._eggPoolList = itemCharSupporterList;
			param._itemmallSlot = itemmallSlot;
			param._buyItemmallResultCallBack = buyItemmallResult;
			param._buyItemmallDegate = buyItemmall;
			GUIMainEventHandler.Instance.updateState(nextState, param);
		}
	}
	
	/// <summary>
	/// Ally points are checked before anything else, and a shortage shows text 149 and stops.
	/// ignorePopupStep skips the confirmation and goes straight to the OK handling, as when the egg
	/// pool screen calls back through its delegate. The shared command always uses promote price 0.
	/// </summary>
	public void buyItemmall(GUIShangChengStateHandler.ItemmallSlot itemmallSlot, bool ignorePopupStep = false)
	{
		PopupInfo popupInfo;
		if (Inventory.mainInstance.allyPoint < itemmallSlot._itemmallData._costAllyPoint)
		{
			popupInfo = (PopupInfo.Create(null, "buyItemmall", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 149),
			                              PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f));
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}
		
		string itemmallId = itemmallSlot._itemmallData._id;
		if (_buyItemmallCmd == null)
		{
			_buyItemmallCmd = new GameBuyItemmallCmd();
		}
		_buyItemmallCmd._itemmallId = itemmallId;
		_buyItemmallCmd._promotePrice = 0;
		
		if (!ignorePopupStep)
		{
			popupInfo = (PopupInfo.Create(this, "buyItemmall", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 54),
			                              PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f));
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else
		{
			onPopupButtonPressed("buyItemmall", PopupButtonType.OK);
		}
	}
	
	/// <summary>
	/// On success it builds the reward text from the new objects and the matching shop entry's
	/// bonuses. Egg pool purchases are passed to the egg list popup instead of getting a popup of
	/// their own. On failure the egg list popup is closed first and the status is mapped to an
	/// error text.
	/// </summary>
	public void buyItemmallResult(bool result, string statusCode, GameBuyItemmallData buyItemmallData)
	{
		string giftText = string.Empty;
		
		if (result)
		{
			GameBuyItemmallData.Data data = buyItemmallData._data;
			string id = data._id;
			int orderLine = 0;
			Inventory inventory = Inventory.mainInstance;
			
			// gift text.
			if (data._newItemUID != "0")
			{
				// A UID of "0" is treated as no new object, so that part adds no line.
				InvItemData itemData = inventory.getItemData(data._newItemUID);
				if (itemData != null)
				{
					giftText += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Item, itemData.itemInfo.itemNameId), data._newQty);
					giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
				}
			}

			if (data._newCharUID != "0")
			{
				CharAttrib charAttrib = inventory.getCharAttrib(data._newCharUID);
				if (charAttrib != null)
				{
					giftText += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Char, charAttrib.charInfo.charUniqueNameId), data._newQty);
					giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
				}
			}

			if (data._newSupporterUID != "0")
			{
				SupporterAttrib supporterAttrib = inventory.getSupporterAttrib(data._newSupporterUID);
				if (supporterAttrib != null)
				{
					giftText += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Char, supporterAttrib.supporterInfo.charUniqueNameId), data._newQty);
					giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
				}
			}
			
			bool eggPoolFlag = false;
			bool boxFlag = false;
			GameItemmallData.Data itemmallData = null;
			// gift text.
			foreach (GameItemmallData.Data itemmall in _itemmallDataList)
			{
				// Only the shop entry with the bought id gives the egg pool and box flags and the
				// currency and energy lines.
				if (itemmall._id == id)
				{
					itemmallData = itemmall;

					if (itemmall._eggPoolGroupId > 0)
					{
						eggPoolFlag = true;
					}
					if (itemmall._boxGroupId > 0)
					{
						boxFlag = true;
					}

					if (itemmall._addBattleEnergy > 0)
					{
						giftText += TextResLang.get(GameConfig.TextResGroupEnum.Popup, 52);
						giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
					}
					if (itemmall._addVersusEnergy > 0)
					{
						giftText += TextResLang.get(GameConfig.TextResGroupEnum.Popup, 53);
						giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
					}
					if (itemmall._addCash > 0)
					{
						giftText += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8), itemmall._addCash);
						giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
					}
					if (itemmall._addGoldcoin > 0)
					{
						giftText += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9), itemmall._addGoldcoin);
						giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
					}
					if (itemmall._addInvSize > 0)
					{
						giftText += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 12), itemmall._addInvSize);
						giftText += ((orderLine++ > 0) ? "\n" : string.Empty);
					}
					break;
				}
			}

			// The reward popup appears only when the entry is neither an egg pool nor a box. Egg
			// pool results go to setEggPoolPopupResult.
			if (!eggPoolFlag && !boxFlag)
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "buyItemmall", giftText, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
			else if (eggPoolFlag)
			{
				setEggPoolPopupResult(id, data._newItemUID, data._newCharUID, data._newSupporterUID, data._newQty);
			}
			else if (boxFlag)
			{
			}
		}
		else
		{
			// If fail, need to close eggPool popup.
			GUIPopupEggListStateHandler.Instance.buyItemmallResult(null, 1);
				
			// Status "-7" uses text 61, "-8" uses 147, "-9" uses 149, and any other status uses
			// 131.
			int popupTextId = 131;
			
			if (statusCode == "-7")
			{
				popupTextId = 61;
			}
			else if (statusCode == "-8")
			{
				popupTextId = 147;
			}
			else if (statusCode == "-9")
			{
				popupTextId = 149;
			}
			giftText = TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextId);

			PopupInfo popupInfo = PopupInfo.Create(null, "buyItemmall", giftText, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	/// <summary>
	/// Runs only for slots in the current shop list that have an egg pool group. The pool list
	/// passed on is null when pool data has not loaded.
	/// </summary>
	private void startEggPoolPopup(string itemmallId)
	{
		GUIShangChengStateHandler.ItemmallSlot itemmallSlot = getItemmallSlotFormItemmallId(itemmallId);
		if (itemmallSlot == null || itemmallSlot._itemmallData._eggPoolGroupId == 0)
		{
			return;
		}

		List<ItemCharSupporterInfo> itemCharSupporterList = getItemCharSupporterListFromItemmallSlot(itemmallSlot._itemmallData);
		GUIPopupEggListStateHandler.Instance.display(itemmallSlot, itemCharSupporterList, buyItemmall);
	}
	
	/// <summary>
	/// The gift is the first new object whose UID is not "0", checked in the order item, character,
	/// supporter. It is null when all three are "0".
	/// </summary>
	private void setEggPoolPopupResult(string itemmallId, string newItemUID, string newCharUID, string newSupporterUID, int newQty)
	{
		GUIShangChengStateHandler.ItemmallSlot itemmallSlot = getItemmallSlotFormItemmallId(itemmallId);
		if (itemmallSlot == null || itemmallSlot._itemmallData._eggPoolGroupId == 0)
		{
			return;
		}

		ItemCharSupporterInfo gift = new ItemCharSupporterInfo();
		if (newItemUID != "0")
		{
			gift.ItemData = Inventory.mainInstance.getItemData(newItemUID);
		}
		else if (newCharUID != "0")
		{
			gift.CharAttrib = Inventory.mainInstance.getCharAttrib(newCharUID);
		}
		else if (newSupporterUID != "0")
		{
			gift.SupporterAttrib = Inventory.mainInstance.getSupporterAttrib(newSupporterUID);
		}
		else
		{
			gift = null;
		}

		GUIPopupEggListStateHandler.Instance.buyItemmallResult(gift, newQty);
	}

	/// <summary>
	/// Searches only the current slot list. That list is filled only in EGG_POOL mode, so in other
	/// modes this returns null, as it also does for an id without an egg pool group.
	/// </summary>
	private GUIShangChengStateHandler.ItemmallSlot getItemmallSlotFormItemmallId(string itemmallId)
	{
		GUIShangChengStateHandler.ItemmallSlot itemmallSlot = null;
		foreach(GUIShangChengStateHandler.ItemmallSlot slot in _itemmallSlotList)
		{
			if (slot._itemmallData._id == itemmallId && slot._itemmallData._eggPoolGroupId > 0)
			{
				itemmallSlot = slot;
				break;
			}
		}
		
		return itemmallSlot;
	}
}
