/*
 * Shows a selectable list of "bypass" entries loaded asynchronously through `LoginDialog`.
 * `enterState` subscribes to the result event before requesting the list, and `leaveState`
 * unsubscribes. The result handler parses the JSON into `_bypassListInfoList` and preselects the
 * entry whose id matches the one saved in `PlayerPrefs`. The draw code then renders one scroll row
 * per entry, where clicking a row selects it. "Yes" saves the chosen id and starts a login by one
 * of several routes picked from `GameConfig`, while "Cancel" returns to the start page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIBypassListStateHandler : GUIStateHandler
{
	public class BypassListInfo
	{
		public int _bypassId;

		public string _bypassName;

		public string _bypassStatus;
	}

	/// <summary>
	/// -1 means nothing is selected, and `loginBypass` ignores the button in that state.
	/// </summary>
	private int _selectedComponentIndex = -1;

	public List<GUIBypassListStateHandler.BypassListInfo> _bypassListInfoList;

	public GUIMain.GUIComponentGroup _scrollGroup;

	public override string getName()
	{
		return "BypassList";
	}

	public override void init()
	{
		this._bypassListInfoList = new List<GUIBypassListStateHandler.BypassListInfo>();
		this._scrollGroup = GUIMain.Instance.getGUIComponentGroup("bypassListScroll");
	}

	public override void enterState(EnterStateParam param)
	{
		// The handler is added before the request, so a reply raised during `loadBypassList` is
		// still received. Each entry adds one subscription, and `leaveState` removes one.
		LoginDialogMsgHandler.loadBypassListEvent += new LoginDialogMsgHandler.OnLoadBypassListDelegate(this.loadBypassListResult);
		this.loadBypassList();
	}

	public override void leaveState()
	{
		LoginDialogMsgHandler.loadBypassListEvent -= new LoginDialogMsgHandler.OnLoadBypassListDelegate(this.loadBypassListResult);
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		if (groupName == "bypassListA")
		{
			if (name == "btnCancel")
			{
				GUIStateHandler startPageState = GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(base.gameObject);
				GUIStartPageEventHandler.Instance.updateState(startPageState, null);
				return true;
			}
			if (name == "btnYes")
			{
				this.loginBypass();
				return true;
			}
		}
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		Rect rect = component._rect;
		if (groupName == "bypassListA")
		{
			if (name == "title")
			{
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 85));
				return true;
			}
		}
		else if (groupName == "bypassListScroll")
		{
			// Offsets each row by its index. For example, row 2 with `_nextItemDeltaY` 60 moves
			// down 120.
			rect.x += (float)listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += (float)listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			// Rows past the loaded list are reported as handled but draw nothing.
			if (listItemIndex >= this._bypassListInfoList.Count)
			{
				return true;
			}
			GUIBypassListStateHandler.BypassListInfo bypassListInfo = this._bypassListInfoList[listItemIndex];
			if (name == "listBg")
			{
				GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
				// Clicking a row's background makes it the selection used by `btnYes`.
				if (GUIMain.Instance.drawDummyButton(rect))
				{
					this._selectedComponentIndex = listItemIndex;
				}
				return true;
			}
			if (name == "index")
			{
				// Shown numbering is 1-based.
				GUI.Label(rect, (listItemIndex + 1).ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "name")
			{
				GUI.Label(rect, bypassListInfo._bypassName, GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "status")
			{
				GUI.Label(rect, bypassListInfo._bypassStatus, GUIMain._middleCenterLabel);
				return true;
			}
			if (name == "selected")
			{
				if (this._selectedComponentIndex == listItemIndex)
				{
					GUI.Label(rect, component._texture2DList[0]);
				}
				return true;
			}
		}
		return false;
	}

	private void loadBypassList()
	{
		LoginDialog.instance().loadBypassList();
	}

	private void loadBypassListResult(string json)
	{
		// Stays -1 unless the reply parses and its status is `"ok"`, so a failed or null reply
		// leaves an empty list with nothing selected.
		int selectedComponentIndex = -1;
		this._bypassListInfoList.Clear();
		JSONObject jSONObject = (json != null) ? new JSONObject(json) : null;
		JSONObject statusField = (jSONObject != null) ? jSONObject.GetField("status") : null;
		if (statusField != null && statusField.str == "ok")
		{
			// The saved id defaults to 0. When no entry matches, the first row is preselected.
			// With a count of zero, index 0 is set on an empty list, and the bounds check in
			// `loginBypass` rejects it.
			int savedBypassId = PlayerPrefs.GetInt("ByPassId", 0);
			// The count, ids and status codes arrive as strings and go through `int.Parse`, which
			// throws on non-numeric text. The name, id and status arrays are read in parallel by
			// the same index.
			int bypassCount = int.Parse(jSONObject.GetField("bypassCount").str);
			JSONObject nameField = jSONObject.GetField("bypassName");
			JSONObject idField = jSONObject.GetField("bypassId");
			JSONObject bypassStatusField = jSONObject.GetField("bypassStatus");
			selectedComponentIndex = 0;
			int i = 0;
			while (i < bypassCount)
			{
				GUIBypassListStateHandler.BypassListInfo bypassListInfo = new GUIBypassListStateHandler.BypassListInfo();
				bypassListInfo._bypassName = GameLangTranslator.translate(Util.DecodeEncodedNonAsciiCharacters(nameField[i].str));
				bypassListInfo._bypassId = int.Parse(idField[i].str);
				bypassListInfo._bypassStatus = this.statusStringFromCode(int.Parse(bypassStatusField[i].str));
				this._bypassListInfoList.Add(bypassListInfo);
				if (savedBypassId == bypassListInfo._bypassId)
				{
					selectedComponentIndex = i;
				}
				i++;
			}
		}
		// Tells the scroll group how many rows to lay out.
		this._scrollGroup._listItemDetail._curItemCount = this._bypassListInfoList.Count;
		this._selectedComponentIndex = selectedComponentIndex;
	}

	private string statusStringFromCode(int statusCode)
	{
		// The status code offsets the text id from 86. For example, code 2 reads text 88.
		int statusTextBase = 86;
		return TextResLang.get(GameConfig.TextResGroupEnum.Extra, statusTextBase + statusCode);
	}

	private void loginBypass()
	{
		// `index + 1 > Count` is the same as `index >= Count`, so this rejects any index outside
		// the list.
		if (this._selectedComponentIndex < 0 || this._selectedComponentIndex + 1 > this._bypassListInfoList.Count)
		{
			return;
		}
		// Saving first means the next list load preselects this entry.
		PlayerPrefs.SetInt("ByPassId", this._bypassListInfoList[this._selectedComponentIndex]._bypassId);
		PlayerPrefs.Save();
		// The flags are checked in order, and only the first match runs. The wait popup is shown
		// only when the `LoginDialog` login call returns true.
		if (GameConfig.PLAY168_LOGIN_DOOR)
		{
			Play168UI play168UI = GameObject.Find("Play168Object").GetComponent<Play168UI>();
			play168UI.loginMGameBypass(this._bypassListInfoList[this._selectedComponentIndex]._bypassId);
		}
		else if (GameConfig.MGAME_LOGIN_DOOR)
		{
			MFaceUI mFaceUI = GameObject.Find("MGameObject").GetComponent<MFaceUI>();
			mFaceUI.loginMGameBypass(this._bypassListInfoList[this._selectedComponentIndex]._bypassId);
		}
		else if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK || GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
		{
			if (LoginDialog.instance().loginZalrovikBypass(this._bypassListInfoList[this._selectedComponentIndex]._bypassId, "-", 0))
			{
				PopupInfo popupInfo = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.Wait, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
				GUIPopupStateHandler.Instance.addPopup(popupInfo);
			}
		}
		else if (LoginDialog.instance().loginBypass(this._bypassListInfoList[this._selectedComponentIndex]._bypassId, "-", 0))
		{
			PopupInfo waitPopupInfo = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.Wait, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(waitPopupInfo);
		}
	}
}
