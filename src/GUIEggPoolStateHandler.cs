/*
 * Lists the contents of one shop slot, either an egg pool or a box group handed in by the state
 * that opens it, and lets the player buy that slot or go back. enterState copies the slot, the
 * list, the buy delegate, the result callback and the return state name from its parameter. While
 * this state is active, the result callback is hooked to the connection's buy event, and
 * leaveState unhooks it. The buy button calls the handed-in delegate with the slot, and the back
 * button switches to the handler on the same GameObject whose name is _backToStateHandler.
 */
using UnityEngine;
using System.Collections.Generic;


// What an egg pool may give (or all a box group gives), with the button to buy it; back to the shop it came from.
public class GUIEggPoolStateHandler : GUIStateHandler
{
	private GUIMain.GUIComponentGroup _eggPoolScrollListGroup;

	/// <summary>
	/// Compared with getName() of the handlers on this GameObject by backToState.
	/// </summary>
	private string _backToStateHandler;
	private GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
	private List<ItemCharSupporterInfo> _displayList;
	private GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
	private GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;

	public override void init()
	{
		_displayList = new List<ItemCharSupporterInfo>();
		_eggPoolScrollListGroup = GUIMain.Instance.getGUIComponentGroup("eggPoolScrollList");
	}

	public override string getName()
	{
		return "EggPool";
	}

	public override void enterState(EnterStateParam param)
	{
		// Both parameter types carry the same fields; a parameter of any other type leaves the
		// values from the previous entry in place.
		if (param is EnterStateEggPoolListParam)
		{
			EnterStateEggPoolListParam eggPoolParam = (EnterStateEggPoolListParam)param;
			_backToStateHandler = eggPoolParam._backToStateHandler;
			_itemmallSlot = eggPoolParam._itemmallSlot;
			_displayList = eggPoolParam._eggPoolList;
			_buyItemmallResultCallBack = eggPoolParam._buyItemmallResultCallBack;
			_buyItemmallDegate = eggPoolParam._buyItemmallDegate;
		}
		else if (param is EnterStateBoxGroupListParam)
		{
			EnterStateBoxGroupListParam boxGroupParam = (EnterStateBoxGroupListParam)param;
			_backToStateHandler = boxGroupParam._backToStateHandler;
			_itemmallSlot = boxGroupParam._itemmallSlot;
			_displayList = boxGroupParam._boxGroupList;
			_buyItemmallResultCallBack = boxGroupParam._buyItemmallResultCallBack;
			_buyItemmallDegate = boxGroupParam._buyItemmallDegate;
		}

		// the shop that sells it left its state: its buy result comes here.
		if (GameConfig.OnlineMode && GameConnectionEvent.Instance != null && _buyItemmallResultCallBack != null)
		{
			GameConnectionEvent.Instance.buyItemmallEvent += _buyItemmallResultCallBack;
		}

		// A null list gives zero rows.
		_eggPoolScrollListGroup._listItemDetail._curItemCount = _displayList != null ? _displayList.Count : 0;
		GUIMain.Instance.fixScrollPos(_eggPoolScrollListGroup, true);
	}

	public override void leaveState()
	{
		if (GameConfig.OnlineMode && GameConnectionEvent.Instance != null && _buyItemmallResultCallBack != null)
		{
			GameConnectionEvent.Instance.buyItemmallEvent -= _buyItemmallResultCallBack;
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;

		if (groupName == "eggPoolA")
		{
			if (componentName == "btnBack")
			{
				backToState();
				return true;
			}
			else if (componentName == "btnBuy")
			{
				// Buying is done by the delegate of the state that opened this one; without both a
				// delegate and a slot, the press does nothing.
				if (_buyItemmallDegate != null && _itemmallSlot != null)
				{
					_buyItemmallDegate(_itemmallSlot, false);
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

		if (groupName == "eggPoolA")
		{
			// Without a slot, every header part returns false.
			if (_itemmallSlot == null)
			{
				return false;
			}
			if (componentName == "name")
			{
				GUI.Label(rect, _itemmallSlot._itemmallData._name ?? string.Empty, GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "costDisplay")
			{
				GUI.Label(rect, GUIShangChengStateHandler.getCostDisplay(_itemmallSlot), GUIMain._middleLeftLabel);
				return true;
			}
		}
		else if (groupName == "eggPoolScrollList")
		{
			if (_displayList == null || listItemIndex >= _displayList.Count)
			{
				return true;
			}
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

			ItemCharSupporterInfo data = _displayList[listItemIndex];
			if (componentName == "icon")
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				rect.x += 3;
				rect.y += 3;
				rect.width = 62;
				rect.height = 62;
				GUI.DrawTexture(rect, data.getDisplayIcon());
				return true;
			}
			if (componentName == "name")
			{
				GUI.Label(rect, data.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
				return true;
			}
			if (componentName == "star")
			{
				if (data.canDisplayQuality())
				{
					int quality = data.getQuality();
					int maxQuality = data.getMaxQuality();
					int j;
					// Quality counts from 0, so quality q draws q+1 filled stars (texture 1) and
					// then empty ones (texture 0) up to maxQuality; quality 2 of a maximum of 4
					// gives 3 filled and 2 empty stars.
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
				return true;
			}
			if (componentName == "level")
			{
				string levelString;
				int lvOrQty;
				// Drawn only when the info reports a level or quantity; the label is the returned
				// prefix followed by the number.
				if (data.getLevelOrQuantity(TextResLang.textResInstance, out levelString, out lvOrQty))
				{
					GUI.Label(rect, levelString + lvOrQty.ToString(), GUIMain._middleLeftLabel);
				}
				return true;
			}
		}

		return false;
	}

	private void backToState()
	{
		// Switches to the first other handler with the matching name; when none matches, nothing
		// happens and this state stays.
		foreach (GUIStateHandler handler in gameObject.GetComponents<GUIStateHandler>())
		{
			if (handler != this && handler.getName() == _backToStateHandler)
			{
				GUIMainEventHandler.Instance.updateState(handler);
				return;
			}
		}
	}
}
