using UnityEngine;
using System;
using System.Collections.Generic;


public class GUIShangChengStateHandler : GUIStateHandler, PopupHandler
{
	public static bool _tutorForceIgnoreBuyConfirm = false;

	public int _item2DeltaX = 458;

	private GUIMain.GUIComponentGroup _radGroup;
	private GUIMain.GUIComponentGroup _scrollGroup;
	private Texture2D[] _iconList;
	private ItemMallManager _itemmallManager;

	private List<GameItemmallData.Data> _itemmallDataList;
	private List<GameItemmallEggPoolData.Data> _itemmallEggPoolDataList;
	private List<GameItemmallEggPoolData.Data> _itemmallBoxGroupDataList;
	private List<ItemmallSlot> _itemmallSlotList;

	private Mode _selectedMode;
	private int _btnBuyListIndex = -1;
	private int _tutorDrawSlotIndex = -1;
	private GameBuyItemmallCmd _buyItemmallCmd;
	private ItemmallSlot _buyItemmallSlot;
	private bool _purchasing;

	public class ItemmallSlot
	{
		public GameItemmallData.Data _itemmallData;
		public ItemCharSupporterInfo _itemCharSupporter;
		public Texture2D _icon;
		public bool _promotePrice;
	}

	public enum Mode
	{
		ITEM,
		EGG,
		ENERGY,
		GOLDCOIN
	}

	// the rad of each mode in "shangChengRad" and the goods it lists.
	static readonly string[] MODE_RAD = new string[] {"radItem", "radEgg", "radEnergy", "radGoldcoin"};
	static readonly string[][] MODE_TYPES = new string[][] {
		new string[] {"item", "char", "supporter", "cash", "bag"},
		new string[] {"egg", "box"},
		new string[] {"energy"},
		new string[] {"goldcoin"}
	};

	public override void init()
	{
		_itemmallManager = ItemMallManager.Instance;
		_itemmallSlotList = new List<ItemmallSlot>();
		_selectedMode = Mode.ITEM;

		_radGroup = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup("shangChengScroll");
		_iconList = GUIMain.Instance.getGUIComponent(_scrollGroup, "icon")._texture2DList;

		loadItemmall();
	}

	public override string getName()
	{
		return "ShangCheng";
	}

	void setGameConnectionEventHandler(bool flag)
	{
		if (flag)
		{
			ItemMallManager.purchasedEvent += productPurchased;
			ItemMallManager.requestOrderProductEvent += requestOrderProduct;
			ItemMallManager.requestValidateOrderProductEvent += requestValidateOrderProduct;
			ItemMallManager.requestValidateGoogleOrderProductEvent += requestValidateGoogleOrderProduct;
		}
		else
		{
			ItemMallManager.purchasedEvent -= productPurchased;
			ItemMallManager.requestOrderProductEvent -= requestOrderProduct;
			ItemMallManager.requestValidateOrderProductEvent -= requestValidateOrderProduct;
			ItemMallManager.requestValidateGoogleOrderProductEvent -= requestValidateGoogleOrderProduct;
		}

		if (!GameConfig.OnlineMode)
			return;

		if (flag)
		{
			GameConnection.loadItemmallEvent += loadItemmallResult;
			GameConnection.loadItemmallEggPoolEvent += loadItemmallEggPoolResult;
			GameConnection.loadItemmallBoxGroupEvent += loadItemmallBoxGroupResult;
			GameConnection.validateItemmallEvent += validateItemmallResult;
			GameConnection.orderProductEvent += orderProductResult;
			GameConnection.order360ProductEvent += order360ProductResult;
			GameConnection.validateOrderProductEvent += validateOrderProductResult;
			GameConnection.validateOrderGoogleProductEvent += validateOrderGoogleProductResult;

			if (GameConnectionEvent.Instance != null)
			{
				GameConnectionEvent.Instance.buyItemmallEvent += buyItemmallResult;
			}
		}
		else
		{
			GameConnection.loadItemmallEvent -= loadItemmallResult;
			GameConnection.loadItemmallEggPoolEvent -= loadItemmallEggPoolResult;
			GameConnection.loadItemmallBoxGroupEvent -= loadItemmallBoxGroupResult;
			GameConnection.validateItemmallEvent -= validateItemmallResult;
			GameConnection.orderProductEvent -= orderProductResult;
			GameConnection.order360ProductEvent -= order360ProductResult;
			GameConnection.validateOrderProductEvent -= validateOrderProductResult;
			GameConnection.validateOrderGoogleProductEvent -= validateOrderGoogleProductResult;

			if (GameConnectionEvent.Instance != null)
			{
				GameConnectionEvent.Instance.buyItemmallEvent -= buyItemmallResult;
			}
		}
	}

	public override void enterState(EnterStateParam param)
	{
		setGameConnectionEventHandler(true);

		Mode mode = _selectedMode;
		EnterStateStringParam stringParam = param as EnterStateStringParam;
		if (stringParam != null)
		{
			if (stringParam._stringParam == "chargeEnergy")
			{
				mode = Mode.ENERGY;
			}
			else if (stringParam._stringParam == "chargeGoldcoin")
			{
				mode = Mode.GOLDCOIN;
			}
		}
		changeMode(mode);
	}

	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
	}

	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		if (popupId == "buyItemmall")
		{
			if (buttonType == PopupButtonType.OK && _buyItemmallCmd != null)
			{
				startEggPoolPopup(_buyItemmallSlot);
				if (GameConfig.OnlineMode)
				{
					GameConnectionEvent.Instance.excuteCmd(_buyItemmallCmd);
				}
				else
				{
					OfflineManager.Instance.buyItemmall(_buyItemmallCmd._itemmallId, _itemmallDataList, _itemmallEggPoolDataList, _itemmallBoxGroupDataList, buyItemmallResult);
				}
			}
			return true;
		}
		else if (popupId == "chargeGoldcoin")
		{
			if (buttonType == PopupButtonType.OK)
			{
				changeMode(Mode.GOLDCOIN);
			}
			return true;
		}

		return false;
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		if (groupName == "shangChengRad")
		{
			int index = Array.IndexOf(MODE_RAD, componentName);
			if (index >= 0)
			{
				changeMode((Mode)index);
				return true;
			}
		}
		else if (groupName == "shangChengScroll")
		{
			if (componentName == "btnBuy")
			{
				if (_btnBuyListIndex != -1)
				{
					ItemmallSlot itemmallSlot = _itemmallSlotList[_btnBuyListIndex];
					buyItemmall(itemmallSlot, _tutorForceIgnoreBuyConfirm);
					_tutorForceIgnoreBuyConfirm = false;

					// restore.
					_btnBuyListIndex = -1;
				}
				return true;
			}
			else if (componentName == "btnContent")
			{
				if (_btnBuyListIndex != -1)
				{
					popupContentData(_itemmallSlotList[_btnBuyListIndex]);

					// restore.
					_btnBuyListIndex = -1;
				}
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

		if (groupName == "shangChengLogMsg")
		{
			if (componentName == "bg")
			{
				if (_itemmallManager != null)
				{
					_itemmallManager.DrawGUI(rect, component._texture2DList[1]);
				}
			}
			return true;
		}
		else if (groupName == "shangChengScroll")
		{
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

			Rect rebackRect = rect;
			for (int i = 0; i < 2; i ++)
			{
				int slotIndex = listItemIndex * 2 + i;
				if (slotIndex >= _itemmallSlotList.Count || (_tutorDrawSlotIndex != -1 && slotIndex != _tutorDrawSlotIndex))
				{
					continue;
				}

				ItemmallSlot data = _itemmallSlotList[slotIndex];
				rect = rebackRect;
				rect.x += i * _item2DeltaX;
				drawSlotComponent(componentGroup, listItemIndex, component, rect, slotIndex, data);
			}

			return true;
		}

		return false;
	}

	private void drawSlotComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component, Rect rect, int slotIndex, ItemmallSlot data)
	{
		string componentName = component._name;
		GameItemmallData.Data itemmallData = data._itemmallData;
		ItemCharSupporterInfo itemCharSupporterInfo = data._itemCharSupporter;

		if (componentName == "bg")
		{
			GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
		}
		else if (componentName == "btnBuy" || componentName == "btnContent")
		{
			// only egg pools and box groups have a content to look at.
			if (componentName == "btnContent" && itemmallData._eggPoolGroupId == 0 && itemmallData._boxGroupId == 0)
			{
				return;
			}
			GUIStyle style = GUIMain.Instance.getGUIStyle();
			style.normal.background = component._texture2DList[0];		// btn_gray.png.
			style.active.background = component._texture2DList[1];		// btn_blue.png.
			if (GUI.Button(rect, string.Empty, style))
			{
				_btnBuyListIndex = slotIndex;
				GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
			}
		}
		else if (componentName == "icon")
		{
			GUI.DrawTexture(rect, component._texture2DList[0]);
			rect.x += 3;
			rect.y += 3;
			rect.width = 62;
			rect.height = 62;

			if (itemCharSupporterInfo != null)
			{
				GUI.DrawTexture(rect, itemCharSupporterInfo.getDisplayIcon());
			}
			else if (data._icon != null)
			{
				GUI.DrawTexture(rect, data._icon);
			}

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
			// the goods' tooltip: an egg pool or a box group shows what it holds.
			if (itemmallData._eggPoolGroupId > 0 || itemmallData._boxGroupId > 0)
			{
				if (GUIMain.Instance.drawDummyButton(rect))
				{
					popupContentData(data);
				}
			}
		}
		else if (componentName == "name")
		{
			if (itemmallData._name != null) // 商品名稱.
			{
				GUI.Label(rect, itemmallData._name, GUIMain._middleLeftLabel);
			}
			else if (itemCharSupporterInfo != null) // 物品名稱.
			{
				GUI.Label(rect, itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
			}
		}
		else if (componentName == "star")
		{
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
			if (itemCharSupporterInfo != null)
			{
				string levelString;
				int lvOrQty;
				if (itemCharSupporterInfo.getLevelOrQuantity(TextResLang.textResInstance, out levelString, out lvOrQty))
				{
					GUI.Label(rect, levelString + lvOrQty.ToString(), GUIMain._middleLeftLabel);
				}

				// 數量不為1時需顯示.
				if (!itemCharSupporterInfo.isQtyItem())
				{
					int qty = itemmallData._qty;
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
			Color originColor = GUIMain._middleLeftLabel.normal.textColor;
			GUIMain._middleLeftLabel.normal.textColor = Color.red;
			GUI.Label(rect, getCostDisplay(data), GUIMain._middleLeftLabel);
			GUIMain._middleLeftLabel.normal.textColor = originColor;
		}
		else if (componentName == "attr")
		{
			//位置整個往右邊160下方30移一點
			int[] deltaX = new int[4] {0, 160, 0, 160};
			int[] deltaY = new int[4] {0, 0, 30, 30};
			string propertyType;
			string propertyDescription;
			int propertyValue;
			int displayType;

			if (itemCharSupporterInfo != null)
			{
				Rect rect2 = rect;
				for (int j = 0; j < 4; j ++)
				{
					rect2.x = rect.x + deltaX[j];
					rect2.y = rect.y + deltaY[j];
					if (itemCharSupporterInfo.getAttr(TextResLang.textResInstance, j, out propertyType, out propertyDescription, out propertyValue, out displayType))
					{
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
			else if (itemmallData._desc != null)
			{
				GUI.Label(rect, itemmallData._desc, GUIMain._middleLeftLabel);
			}
		}
	}

	// the price shown: the store's price of a real-money good, else cash and gold coins (the promote price while it runs).
	public static string getCostDisplay(ItemmallSlot data)
	{
		GameItemmallData.Data itemmallData = data._itemmallData;
		if (itemmallData._costDisplay != null)
		{
			return itemmallData._costDisplay;
		}

		int costCash = data._promotePrice ? itemmallData._promoteCostCash : itemmallData._costCash;
		int costGoldcoin = data._promotePrice ? itemmallData._promoteCostGoldcoin : itemmallData._costGoldcoin;
		string cost = string.Empty;
		if (costCash > 0)
		{
			cost += string.Format("{0} {1}", costCash, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8));
		}
		if (costGoldcoin > 0)
		{
			cost += (cost.Length > 0 ? " " : string.Empty) + string.Format("{0} {1}", costGoldcoin, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9));
		}
		return cost;
	}

	public int findItemmallSlotIndex(int itemId)
	{
		for (int i = 0; i < _itemmallSlotList.Count; i ++)
		{
			if (_itemmallSlotList[i]._itemmallData._id == itemId.ToString())
			{
				return i;
			}
		}
		return -1;
	}

	public void scrollPos(int row)
	{
		GUIMain.Instance.resetScrollPos(_scrollGroup);
		GUIMain.Instance.onScroll(_scrollGroup, 0, -row * Mathf.Abs(_scrollGroup._listItemDetail._nextItemDeltaY));
	}

	// while the tutorial draws a row of the list, only the slot it points at is drawn (-1: every slot again).
	public void tutorDrawComponent(int slotIndex)
	{
		_tutorDrawSlotIndex = slotIndex;
	}

	void changeMode(Mode mode, bool resetScrollPos = true)
	{
		_selectedMode = mode;
		_radGroup._selectedComponentIndex = -1;
		for (int i = 0; i < _radGroup._guiComponentList.Length; i ++)
		{
			if (_radGroup._guiComponentList[i]._name == MODE_RAD[(int)mode])
			{
				_radGroup._selectedComponentIndex = i;
			}
		}

		_itemmallSlotList.Clear();
		if (_itemmallDataList != null)
		{
			foreach (GameItemmallData.Data itemmallData in _itemmallDataList)
			{
				if (Array.IndexOf(MODE_TYPES[(int)mode], itemmallData._type) < 0)
				{
					continue;
				}

				bool promotePrice = (itemmallData._promoteDateBegin <= DateTime.Now && DateTime.Now <= itemmallData._promoteDateEnd);

				// hide when is not sell on promote.
				if (itemmallData._sellOnlyPromote > 0 && !promotePrice)
				{
					continue;
				}

				ItemmallSlot itemmallSlot = new ItemmallSlot();
				itemmallSlot._itemmallData = itemmallData;
				itemmallSlot._itemCharSupporter = null;
				itemmallSlot._icon = findIconByName(itemmallData._iconName);
				itemmallSlot._promotePrice = promotePrice;
				if (itemmallData._itemOrCharInfoId > 0)
				{
					itemmallSlot._itemCharSupporter = createItemCharSupporter(itemmallData._type, itemmallData._itemOrCharInfoId, itemmallData._quality, itemmallData._qty);
				}

				_itemmallSlotList.Add(itemmallSlot);
			}
		}

		_scrollGroup._listItemDetail._curItemCount = (int)Mathf.Ceil(_itemmallSlotList.Count / 2f);
		GUIMain.Instance.fixScrollPos(_scrollGroup, resetScrollPos);
	}

	public static ItemCharSupporterInfo createItemCharSupporter(string type, int itemOrCharInfoId, int quality, int qty)
	{
		Inventory inventory = Inventory.mainInstance;
		QtyItemCharSupporterInfo info = new QtyItemCharSupporterInfo();
		info._qty = qty;
		if (type == "item")
		{
			InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(itemOrCharInfoId);
			if (itemInfo == null)
			{
				return null;
			}
			info.ItemData = InvItemData.createItemData(itemInfo, qty, quality);
		}
		else if (type == "char")
		{
			CharInfo charInfo = inventory.charInfoRes.getCharInfo(itemOrCharInfoId);
			if (charInfo == null)
			{
				return null;
			}
			CharAttrib charAttrib = new CharAttrib();
			charAttrib.charInfo = charInfo;
			charAttrib.kingdomNameId = charInfo.kingdomNameId;
			charAttrib.quality = quality;
			charAttrib.level = charInfo.initLevel;
			charAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
			charAttrib.addUnitAttrib = new UnitAttrib();
			charAttrib.equipment = new InvItemData[5];
			info.CharAttrib = charAttrib;
		}
		else if (type == "supporter")
		{
			SupporterInfo supporterInfo = inventory.supporterInfoRes.getSupporterInfo(itemOrCharInfoId);
			if (supporterInfo == null)
			{
				return null;
			}
			SupporterAttrib supporterAttrib = new SupporterAttrib();
			supporterAttrib.supporterInfo = supporterInfo;
			supporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
			supporterAttrib.quality = quality;
			supporterAttrib.equipment = new InvItemData[2];
			info.SupporterAttrib = supporterAttrib;
		}
		else
		{
			return null;
		}
		return info;
	}

	private Texture2D findIconByName(string iconName)
	{
		if (iconName == null || _iconList == null)
		{
			return null;
		}

		foreach (Texture2D texture2d in _iconList)
		{
			if (texture2d != null && texture2d.name == iconName)
			{
				return texture2d;
			}
		}

		return null;
	}

	void loadItemmall()
	{
		if (GameConfig.OnlineMode)
		{
			GameLoadItemmallCmd cmd = new GameLoadItemmallCmd();
			cmd._allyEggFlag = 0;
			GameConnectionEvent.Instance.excuteCmd(cmd);

			GameLoadItemmallEggPoolCmd eggPoolCmd = new GameLoadItemmallEggPoolCmd();
			eggPoolCmd._allyEggFlag = 0;
			GameConnectionEvent.Instance.excuteCmd(eggPoolCmd);

			GameConnectionEvent.Instance.excuteCmd(new GameLoadItemmallBoxGroupCmd());
		}
		else
		{
			OfflineResourceLoader loader = OfflineManager.Instance.ResourceLoader;
			loader.loadItemmall(loadItemmallResult);
			loader.loadItemmallEggPool(loadItemmallEggPoolResult);
			loader.loadItemmallBoxGroup(loadItemmallBoxGroupResult);
		}
	}

	public void loadItemmallResult(bool result, GameConnectionData loadItemmallData)
	{
		if (result)
		{
			_itemmallDataList = ((GameItemmallData)loadItemmallData)._dataList;

			// the store has to know the real-money goods before one is bought.
			foreach (GameItemmallData.Data itemmallData in _itemmallDataList)
			{
				if (itemmallData._productIdentifier != null && !ItemMallManager.requestProductIdentifiers.Contains(itemmallData._productIdentifier))
				{
					ItemMallManager.requestProductTitle.Add(itemmallData._name);
					ItemMallManager.requestProductIdentifiers.Add(itemmallData._productIdentifier);
					ItemMallManager.requestProductIsConsumable.Add(itemmallData._consumable > 0);
				}
			}

			changeMode(_selectedMode, false);
		}
	}

	void loadItemmallResult(bool result, GameItemmallData itemmallData)
	{
		loadItemmallResult(result, (GameConnectionData)itemmallData);
	}

	void loadItemmallEggPoolResult(bool result, GameConnectionData loadItemmallEggPoolData)
	{
		if (result)
		{
			_itemmallEggPoolDataList = ((GameItemmallEggPoolData)loadItemmallEggPoolData)._dataList;
		}
	}

	void loadItemmallEggPoolResult(bool result, GameItemmallEggPoolData itemmallEggPoolData)
	{
		loadItemmallEggPoolResult(result, (GameConnectionData)itemmallEggPoolData);
	}

	void loadItemmallBoxGroupResult(bool result, GameConnectionData loadItemmallBoxGroupData)
	{
		if (result)
		{
			_itemmallBoxGroupDataList = ((GameItemmallEggPoolData)loadItemmallBoxGroupData)._dataList;
		}
	}

	void loadItemmallBoxGroupResult(bool result, GameItemmallBoxGroupData itemmallBoxGroupData)
	{
		loadItemmallBoxGroupResult(result, (GameConnectionData)itemmallBoxGroupData);
	}

	// what an egg pool may give, or all a box group gives.
	public static List<ItemCharSupporterInfo> getItemCharSupporterList(List<GameItemmallEggPoolData.Data> poolDataList, int groupId)
	{
		if (poolDataList == null)
		{
			return null;
		}

		List<ItemCharSupporterInfo> itemCharSupporterList = new List<ItemCharSupporterInfo>();
		foreach (GameItemmallEggPoolData.Data data in poolDataList)
		{
			if (data._groupId != groupId)
			{
				continue;
			}
			ItemCharSupporterInfo info = createItemCharSupporter(data._type, data._itemOrCharInfoId, data._quality, 1);
			if (info != null)
			{
				itemCharSupporterList.Add(info);
			}
		}
		return itemCharSupporterList;
	}

	private void popupContentData(ItemmallSlot itemmallSlot)
	{
		GameItemmallData.Data itemmallData = itemmallSlot._itemmallData;
		if (itemmallData._eggPoolGroupId > 0)
		{
			List<ItemCharSupporterInfo> list = getItemCharSupporterList(_itemmallEggPoolDataList, itemmallData._eggPoolGroupId);
			if (list != null && list.Count > 0)
			{
				GUIStateHandler nextState = GUIStateHandler.attachComponentTo<GUIEggPoolStateHandler>(gameObject);
				EnterStateEggPoolListParam param = new EnterStateEggPoolListParam();
				param._backToStateHandler = "ShangCheng";
				param._eggPoolList = list;
				param._itemmallSlot = itemmallSlot;
				param._buyItemmallResultCallBack = buyItemmallResult;
				param._buyItemmallDegate = buyItemmall;
				GUIMainEventHandler.Instance.updateState(nextState, param);
			}
		}
		else if (itemmallData._boxGroupId > 0)
		{
			List<ItemCharSupporterInfo> list = getItemCharSupporterList(_itemmallBoxGroupDataList, itemmallData._boxGroupId);
			if (list != null && list.Count > 0)
			{
				GUIStateHandler nextState = GUIStateHandler.attachComponentTo<GUIEggPoolStateHandler>(gameObject);
				EnterStateBoxGroupListParam param = new EnterStateBoxGroupListParam();
				param._backToStateHandler = "ShangCheng";
				param._boxGroupList = list;
				param._itemmallSlot = itemmallSlot;
				param._buyItemmallResultCallBack = buyItemmallResult;
				param._buyItemmallDegate = buyItemmall;
				GUIMainEventHandler.Instance.updateState(nextState, param);
			}
		}
	}

	public void buyItemmall(ItemmallSlot itemmallSlot, bool ignorePopupStep = false)
	{
		GameItemmallData.Data itemmallData = itemmallSlot._itemmallData;
		PopupInfo popupInfo;

		// real money: through the store.
		if (itemmallData._productIdentifier != null)
		{
			if (_itemmallManager != null)
			{
				_itemmallManager.MsgRequestPurchase(itemmallData._productIdentifier);
			}
			return;
		}

		Inventory inventory = Inventory.mainInstance;
		int costCash = itemmallSlot._promotePrice ? itemmallData._promoteCostCash : itemmallData._costCash;
		int costGoldcoin = itemmallSlot._promotePrice ? itemmallData._promoteCostGoldcoin : itemmallData._costGoldcoin;
		if (inventory.getQuantityResource(Inventory.QuantityResourceEnum.CASH) < costCash)
		{
			popupInfo = PopupInfo.Create(null, "buyItemmall", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 61),
			                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}
		if (inventory.getQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN) < costGoldcoin)
		{
			popupInfo = PopupInfo.Create(this, "chargeGoldcoin", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 44),
			                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}

		if (_buyItemmallCmd == null)
		{
			_buyItemmallCmd = new GameBuyItemmallCmd();
		}
		_buyItemmallCmd._itemmallId = itemmallData._id;
		_buyItemmallCmd._promotePrice = itemmallSlot._promotePrice ? 1 : 0;
		_buyItemmallSlot = itemmallSlot;

		if (!ignorePopupStep)
		{
			popupInfo = PopupInfo.Create(this, "buyItemmall", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 54),
			                             PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else
		{
			onPopupButtonPressed("buyItemmall", PopupButtonType.OK);
		}
	}

	public void buyItemmallResult(bool result, string statusCode, GameBuyItemmallData buyItemmallData)
	{
		string giftText = string.Empty;

		if (result)
		{
			GameBuyItemmallData.Data data = buyItemmallData._data;
			Inventory inventory = Inventory.mainInstance;
			GameItemmallData.Data itemmallData = null;
			foreach (GameItemmallData.Data itemmall in _itemmallDataList)
			{
				if (itemmall._id == data._id)
				{
					itemmallData = itemmall;
					break;
				}
			}

			// gift text.
			List<string> lines = new List<string>();
			if (data._newItemUID != "0")
			{
				InvItemData itemData = inventory.getItemData(data._newItemUID);
				if (itemData != null)
				{
					lines.Add(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Item, itemData.itemInfo.itemNameId), data._newQty));
				}
			}
			if (data._newCharUID != "0")
			{
				CharAttrib charAttrib = inventory.getCharAttrib(data._newCharUID);
				if (charAttrib != null)
				{
					lines.Add(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Char, charAttrib.charInfo.charUniqueNameId), data._newQty));
				}
			}
			if (data._newSupporterUID != "0")
			{
				SupporterAttrib supporterAttrib = inventory.getSupporterAttrib(data._newSupporterUID);
				if (supporterAttrib != null)
				{
					lines.Add(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Char, supporterAttrib.supporterInfo.charUniqueNameId), data._newQty));
				}
			}
			if (itemmallData != null)
			{
				if (itemmallData._addBattleEnergy > 0)
				{
					lines.Add(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 52));
				}
				if (itemmallData._addVersusEnergy > 0)
				{
					lines.Add(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 53));
				}
				if (itemmallData._addCash > 0)
				{
					lines.Add(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8), itemmallData._addCash));
				}
				if (itemmallData._addGoldcoin > 0)
				{
					lines.Add(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9), itemmallData._addGoldcoin));
				}
				if (itemmallData._addInvSize > 0)
				{
					lines.Add(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 12), itemmallData._addInvSize));
				}
			}
			giftText = string.Join("\n", lines.ToArray());

			if (itemmallData != null && itemmallData._eggPoolGroupId > 0 && GUIPopupEggListStateHandler.Instance != null)
			{
				// the roulette stops on what was drawn.
				ItemCharSupporterInfo gift = new ItemCharSupporterInfo();
				if (data._newItemUID != "0")
				{
					gift.ItemData = inventory.getItemData(data._newItemUID);
				}
				else if (data._newCharUID != "0")
				{
					gift.CharAttrib = inventory.getCharAttrib(data._newCharUID);
				}
				else if (data._newSupporterUID != "0")
				{
					gift.SupporterAttrib = inventory.getSupporterAttrib(data._newSupporterUID);
				}
				else
				{
					gift = null;
				}
				GUIPopupEggListStateHandler.Instance.buyItemmallResult(gift, data._newQty);
			}
			else
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "buyItemmall", giftText, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
		}
		else
		{
			// If fail, need to close eggPool popup.
			if (GUIPopupEggListStateHandler.Instance != null)
			{
				GUIPopupEggListStateHandler.Instance.buyItemmallResult(null, 1);
			}

			int popupTextId = 131;
			if (statusCode == "-7")
			{
				popupTextId = 61;
			}
			else if (statusCode == "-8")
			{
				popupTextId = 147;
			}
			giftText = TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextId);

			PopupInfo popupInfo = PopupInfo.Create(null, "buyItemmall", giftText, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	private void startEggPoolPopup(ItemmallSlot itemmallSlot)
	{
		if (itemmallSlot == null || itemmallSlot._itemmallData._eggPoolGroupId == 0 || GUIPopupEggListStateHandler.Instance == null)
		{
			return;
		}

		List<ItemCharSupporterInfo> itemCharSupporterList = getItemCharSupporterList(_itemmallEggPoolDataList, itemmallSlot._itemmallData._eggPoolGroupId);
		if (itemCharSupporterList != null && itemCharSupporterList.Count > 0)
		{
			GUIPopupEggListStateHandler.Instance.display(itemmallSlot, itemCharSupporterList, buyItemmall);
		}
	}

	// ---- real money: the store's purchase, ordered and validated by the game server ----

	private void productPurchased(string productIdentifier, string receipt, int quantity)
	{
		if (GameConfig.OnlineMode)
		{
			GameValidateItemmallCmd cmd = new GameValidateItemmallCmd();
			cmd._productIdentifier = productIdentifier;
			cmd._receipt = receipt;
			cmd._sandbox = 0;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			OfflineManager.Instance.purchaseResult(productIdentifier, _itemmallDataList, purchaseResult);
		}
	}

	private void purchaseResult(bool result, string productIdentifier, int doubleGain)
	{
		showChargeResult(result);
	}

	private void requestOrderProduct(string payMethod, string productIdentifier, string extraFlag)
	{
		// offline there is no game server to order from: the store is asked directly.
		if (!GameConfig.OnlineMode)
		{
			_itemmallManager.orderProductResult(true, payMethod, productIdentifier, null, Guid.NewGuid().ToString(), 0, 0);
		}
		else if (payMethod == "360Pay")
		{
			GameOrder360ProductCmd cmd = new GameOrder360ProductCmd();
			cmd._authorCode = extraFlag;
			cmd._payMethod = payMethod;
			cmd._productIdentifier = productIdentifier;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			GameOrderProductCmd cmd = new GameOrderProductCmd();
			cmd._payMethod = payMethod;
			cmd._productIdentifier = productIdentifier;
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}

	private void requestValidateOrderProduct(string orderGuid)
	{
		GameValidateOrderProductCmd cmd = new GameValidateOrderProductCmd();
		cmd._orderGuid = orderGuid;
		GameConnectionEvent.Instance.excuteCmd(cmd);
	}

	private void requestValidateGoogleOrderProduct(string purchaseInfo, string signature)
	{
		GameValidateOrderGoogleProductCmd cmd = new GameValidateOrderGoogleProductCmd();
		cmd._purchaseInfo = purchaseInfo;
		cmd._signature = signature;
		GameConnectionEvent.Instance.excuteCmd(cmd);
	}

	private void orderProductResult(bool result, string payMethod, string productIdentifier, string productName, string orderGuid, float priceUSD, float priceRMB)
	{
		if (_itemmallManager != null)
		{
			_itemmallManager.orderProductResult(result, payMethod, productIdentifier, productName, orderGuid, priceUSD, priceRMB);
		}
	}

	private void order360ProductResult(bool result, string payMethod, string productIdentifier, GameOrder360Data order360Data)
	{
		if (_itemmallManager != null)
		{
			_itemmallManager.order360ProductResult(result, payMethod, productIdentifier, order360Data);
		}
	}

	private void validateItemmallResult(bool result, string productIdentifier, int goldcoin, int cash, int doubleGain)
	{
		setChargedResource(result, goldcoin, cash);
	}

	private void validateOrderProductResult(bool result, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain)
	{
		if (_itemmallManager != null)
		{
			_itemmallManager.validateOrderProductResult(result, productIdentifier);
		}
		setChargedResource(result, goldcoin, cash);
	}

	private void validateOrderGoogleProductResult(bool result, string statusCode, string orderGuid, string productIdentifier, int goldcoin, int cash, int doubleGain)
	{
		if (_itemmallManager != null)
		{
			_itemmallManager.validateOrderGoogleProductResult(result, productIdentifier);
		}
		setChargedResource(result, goldcoin, cash);
	}

	// the server answers the player's gold coins and cash after a charge.
	private void setChargedResource(bool result, int goldcoin, int cash)
	{
		if (result)
		{
			Inventory.mainInstance.goldcoin = goldcoin;
			Inventory.mainInstance.cash = cash;
		}
		showChargeResult(result);
	}

	private void showChargeResult(bool result)
	{
		PopupInfo popupInfo = PopupInfo.Create(null, "validateOrderProduct", TextResLang.get(GameConfig.TextResGroupEnum.Popup, result ? 73 : 74),
		                                       PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}

	void Update()
	{
		if (_itemmallManager != null)
		{
			if (_itemmallManager.IsWaitingPurchase())
			{
				if (!_purchasing)
				{
					PopupInfo popupInfo = PopupInfo.Create(null, "waitPurchasing", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 58),
					                                       PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popupInfo);
					_purchasing = true;
				}
			}
			else if (_purchasing)
			{
				_purchasing = false;
				GUIPopupStateHandler.Instance.removePopup("waitPurchasing");
			}
		}
	}
}
