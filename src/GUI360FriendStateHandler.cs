/*
 * Shows a friends screen with four tabs whose rows come from asynchronous callbacks of
 * Unity360GameCenterPlugin. Entering the state attaches the callbacks, shows the current tab, then
 * calls the plugin's init and login. An authorization code from the plugin is sent to the game
 * server; the token it returns is stored statically and used to request pending invitations and
 * reload the current tab. Each list callback parses JSON into that tab's backing list and calls
 * changeMode again so the scroll group's item count matches the shown list, and tapping a contact
 * row opens a confirm popup whose OK sends an invite.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUI360FriendStateHandler : GUIStateHandler, PopupHandler
{
  /// <summary>
  /// Static, so it is shared by all instances and kept across state changes. It stays empty until
  /// on360AuthorCodeToTokenResult succeeds, and every plugin request here except getContactList
  /// passes it.
  /// </summary>
  private static string _token360 = string.Empty;
  private GUI360FriendStateHandler.Mode _selectedMode;
  /// <summary>
  /// After enterState this refers to one of the four lists below rather than a copy, so parsing
  /// into the active backing list changes the visible rows directly.
  /// </summary>
  private List<GUI360FriendStateHandler.ListInfo> _displayList;
  private List<GUI360FriendStateHandler.ListInfo> _notInGameList;
  private List<GUI360FriendStateHandler.ListInfo> _inGameList;
  private List<GUI360FriendStateHandler.ListInfo> _gameFriendList;
  private List<GUI360FriendStateHandler.ListInfo> _contactList;
  private GUIMain.GUIComponentGroup _scrollListGroup;
  /// <summary>
  /// Row picked for the pending invite popup; cleared once the invite is sent.
  /// </summary>
  private GUI360FriendStateHandler.ListInfo _selectedListInfo;

  public override string getName()
  {
    return "360Friend";
  }

  /// <summary>
  /// Must run before enterState, because changeMode reads these lists and the scroll group.
  /// </summary>
  public override void init()
  {
    this._selectedMode = GUI360FriendStateHandler.Mode.NOT_IN_GAME;
    this._displayList = new List<GUI360FriendStateHandler.ListInfo>();
    this._notInGameList = new List<GUI360FriendStateHandler.ListInfo>();
    this._inGameList = new List<GUI360FriendStateHandler.ListInfo>();
    this._gameFriendList = new List<GUI360FriendStateHandler.ListInfo>();
    this._contactList = new List<GUI360FriendStateHandler.ListInfo>();
    this._scrollListGroup = GUIMain.Instance.getGUIComponentGroup("360FriendScroll");
  }

  public override void enterState(EnterStateParam param)
  {
    // Handlers are attached before the plugin is started so that callbacks triggered by init,
    // login or the list request find them.
    this.setGameConnectionEventHandler(true);
    this.changeMode(this._selectedMode);
    Unity360GameCenterPlugin.init();
    Unity360GameCenterPlugin.login();
  }

  /// <summary>
  /// Offline, nothing is attached, so no callback arrives and every list stays empty. Removal works
  /// because delegates built from the same instance method compare equal, so -= drops the handler
  /// added by +=. enterState and leaveState must stay paired, or handlers pile up and each callback
  /// runs more than once.
  /// </summary>
  private void setGameConnectionEventHandler(bool flag)
  {
    if (!GameConfig.OnlineMode)
      return;
    if (flag)
    {
      GameConnection.on360AuthorCodeToTokenEvent += new GameConnection.On360AuthorCodeToTokenDelegate(this.on360AuthorCodeToTokenResult);
      Unity360GameCenterPluginMsgManager.onAuthorizationCodeEvent += new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onAuthorizationCode);
      Unity360GameCenterPluginMsgManager.onGetGameFriendListEvent += new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onGetInGameList);
      Unity360GameCenterPluginMsgManager.onGetFriendListEvent += new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onGetNotInGameList);
      Unity360GameCenterPluginMsgManager.onGetContactListEvent += new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onGetContactList);
      Unity360GameCenterPluginMsgManager.onInviteFriendEvent += new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onInviteFriend);
      Unity360GameCenterPluginMsgManager.onAcceptAddFriendEvent += new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onAcceptAddFriend);
    }
    else
    {
      GameConnection.on360AuthorCodeToTokenEvent -= new GameConnection.On360AuthorCodeToTokenDelegate(this.on360AuthorCodeToTokenResult);
      Unity360GameCenterPluginMsgManager.onAuthorizationCodeEvent -= new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onAuthorizationCode);
      Unity360GameCenterPluginMsgManager.onGetGameFriendListEvent -= new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onGetInGameList);
      Unity360GameCenterPluginMsgManager.onGetFriendListEvent -= new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onGetNotInGameList);
      Unity360GameCenterPluginMsgManager.onGetContactListEvent -= new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onGetContactList);
      Unity360GameCenterPluginMsgManager.onInviteFriendEvent -= new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onInviteFriend);
      Unity360GameCenterPluginMsgManager.onAcceptAddFriendEvent -= new Unity360GameCenterPluginMsgManager.OnCallBackDelegate(this.onAcceptAddFriend);
    }
  }

  public override void leaveState()
  {
    this.setGameConnectionEventHandler(false);
  }

  /// <summary>
  /// Only OK on the "InviteFriend" popup sends an invite. CANCEL leaves _selectedListInfo set until
  /// the next row tap replaces it. Returns true in every case.
  /// </summary>
  public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
  {
    if (popupId == "InviteFriend" && buttonType == PopupButtonType.OK && this._selectedListInfo != null)
    {
      this.inviteFriend(this._selectedListInfo);
      this._selectedListInfo = null;
    }
    return true;
  }

  public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
  {
    string groupName = componentGroup._groupName;
    string name = component._name;
    // Each tab switches the display at once and, except the game-friend tab, also asks the plugin
    // for fresh data, so old rows show until the reply replaces them.
    if (groupName == "360FriendRad")
    {
      if (name == "radNotInGame")
      {
        this.getFriendNotInGame();
        return true;
      }
      if (name == "radInGame")
      {
        this.getFriendInGame();
        return true;
      }
      if (name == "radGameFriend")
      {
        this.getGameFriend();
        return true;
      }
      if (name == "radContact")
      {
        this.getContactList();
        return true;
      }
    }
    else if (groupName == "360FriendScroll" && this._selectedMode == GUI360FriendStateHandler.Mode.CONTACT_LIST && this._displayList.Count > listItemIndex)
    {
      this._selectedListInfo = this._displayList[listItemIndex];
      PopupInfo popup = PopupInfo.Create(this, "InviteFriend", "是否邀请朋友: " + this._displayList[listItemIndex]._name, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1f);
      GUIPopupStateHandler.Instance.addPopup(popup);
      return true;
    }
    return false;
  }

  public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
  {
    string groupName = componentGroup._groupName;
    string name = component._name;
    Rect rect = component._rect;
    if (groupName == "360FriendRad")
    {
      // The shared label style is changed to white and restored afterwards, otherwise the white
      // colour would stay on the style for every later use.
      Color textColor = GUIMain._middleCenterLabel.normal.textColor;
      GUIMain._middleCenterLabel.normal.textColor = Color.white;
      if (name == "txtNotInGame")
        GUI.Label(rect, "未曾玩", GUIMain._middleCenterLabel);
      else if (name == "txtInGame")
        GUI.Label(rect, "正在玩", GUIMain._middleCenterLabel);
      else if (name == "txtGameFriend")
        GUI.Label(rect, "已加好友", GUIMain._middleCenterLabel);
      else if (name == "txtContact")
        GUI.Label(rect, "通讯录", GUIMain._middleCenterLabel);
      GUIMain._middleCenterLabel.normal.textColor = textColor;
      return true;
    }
    if (groupName == "360FriendScroll")
    {
      // All rows share one component rect, shifted by index times the per-item delta; index 2 with
      // a Y delta of 80 draws 160 lower.
      rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
      rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
      // Slots past the current list are claimed with true but left blank.
      if (listItemIndex >= this._displayList.Count)
        return true;
      GUI360FriendStateHandler.ListInfo listInfo = this._displayList[listItemIndex];
      if (name == "listItem")
      {
        GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[0]);
        // A click on the row is passed to GUIMain.Instance.onButtonPressed with this group and
        // index.
        if (GUIMain.Instance.drawDummyButton(rect))
          GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
        return true;
      }
      if (name == "name")
      {
        GUI.Label(rect, listInfo._name, GUIMain._middleCenterLabel);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Points _displayList at the chosen backing list, resets the scroll and copies its Count into
  /// the scroll group. The count is a snapshot, so each parse callback calls this again to show the
  /// new rows.
  /// </summary>
  private void changeMode(GUI360FriendStateHandler.Mode mode)
  {
    switch (mode)
    {
      case GUI360FriendStateHandler.Mode.NOT_IN_GAME:
        this._displayList = this._notInGameList;
        break;
      case GUI360FriendStateHandler.Mode.IN_GAME:
        this._displayList = this._inGameList;
        break;
      case GUI360FriendStateHandler.Mode.CONTACT_LIST:
        this._displayList = this._contactList;
        break;
      case GUI360FriendStateHandler.Mode.GAME_FRIEND:
        this._displayList = this._gameFriendList;
        break;
    }
    this._selectedMode = mode;
    GUIMain.Instance.resetScrollPos(this._scrollListGroup);
    this._scrollListGroup._listItemDetail._curItemCount = this._displayList.Count;
  }

  private void onAuthorizationCode(string authorCode)
  {
    // Logs only whether a code arrived, not the code itself; null or empty codes stop here.
    Debug.Log("onAuthorizationCode: " + (authorCode != null && authorCode.Length > 0 ? "received" : "empty"));
    if (authorCode == null || authorCode.Length <= 0)
      return;
    Game360AuthorCodeToTokenCmd cmd = new Game360AuthorCodeToTokenCmd();
    cmd._authorCode = authorCode;
    // The reply comes back through on360AuthorCodeToTokenResult.
    GameConnectionEvent.Instance.excuteCmd((GameConnectionEventBase.CombatEvent) cmd);
  }

  /// <summary>
  /// On failure the old token stays and nothing is requested. On success, invitations are requested
  /// first, then the current tab is reloaded with the new token.
  /// </summary>
  private void on360AuthorCodeToTokenResult(bool result, string token)
  {
    Debug.Log("on360AuthorCodeToTokenResult: " + result);
    if (!result)
      return;
    GUI360FriendStateHandler._token360 = token;
    this.acceptAddFriend();
    switch (this._selectedMode)
    {
      case GUI360FriendStateHandler.Mode.NOT_IN_GAME:
        this.getFriendNotInGame();
        break;
      case GUI360FriendStateHandler.Mode.IN_GAME:
        this.getFriendInGame();
        break;
      case GUI360FriendStateHandler.Mode.CONTACT_LIST:
        this.getContactList();
        break;
      case GUI360FriendStateHandler.Mode.GAME_FRIEND:
        this.getGameFriend();
        break;
    }
  }

  private void getFriendNotInGame()
  {
    Unity360GameCenterPlugin.getFriendList(GUI360FriendStateHandler._token360);
    // The mode changes before the reply arrives; onGetNotInGameList fills the list later.
    this.changeMode(GUI360FriendStateHandler.Mode.NOT_IN_GAME);
  }

  private void getFriendInGame()
  {
    Unity360GameCenterPlugin.getGameFriendList(1, 999, GUI360FriendStateHandler._token360);
    this.changeMode(GUI360FriendStateHandler.Mode.IN_GAME);
  }

  private void getGameFriend()
  {
    this.changeMode(GUI360FriendStateHandler.Mode.GAME_FRIEND);
  }

  private void getContactList()
  {
    Unity360GameCenterPlugin.getContactList();
    this.changeMode(GUI360FriendStateHandler.Mode.CONTACT_LIST);
  }

  private void inviteFriend(GUI360FriendStateHandler.ListInfo listInfo)
  {
    Unity360GameCenterPlugin.inviteFriend(listInfo._phone, listInfo._id, "邀请你玩游戏：三国格斗 - 蜀", GUI360FriendStateHandler._token360);
  }

  private void acceptAddFriend()
  {
    Unity360GameCenterPlugin.acceptAddFriend(GUI360FriendStateHandler._token360);
  }

  /// <summary>
  /// Expects a root with errno "0", errmsg "ok" and a data array of objects with id, nick and
  /// phone. A bad status returns before Clear, so the old rows stay; once the status is ok the list
  /// is cleared first, so a missing or non-array data leaves the tab empty. Items without id are
  /// skipped, and a missing nick or phone is stored as null.
  /// </summary>
  private void parseFriendListJson(List<GUI360FriendStateHandler.ListInfo> storeList, string json)
  {
    JSONObject root = json != null ? new JSONObject(json) : null;
    if (root == null)
      Debug.Log("fail onGetGameFriendList json: " + json);
    else if (root.GetField("errno") == null || root.GetField("errmsg") == null)
    {
      Debug.Log("fail onGetGameFriendList json: " + json);
    }
    else
    {
      bool errnoOk = root.GetField("errno").str == "0";
      bool errmsgOk = root.GetField("errmsg").str == "ok";
      if (!errnoOk || !errmsgOk)
        return;
      storeList.Clear();
      JSONObject data = root.GetField("data");
      if (data == null || data.type != JSONObject.Type.ARRAY)
      {
        Debug.Log("fail onGetGameFriendList json: " + json);
      }
      else
      {
        for (int index = 0; index < data.list.Count; ++index)
        {
          JSONObject item = data[index];
          string id = item.GetField("id") != null ? item.GetField("id").str : null;
          string name = item.GetField("nick") != null ? item.GetField("nick").str : null;
          string phone = item.GetField("phone") != null ? item.GetField("phone").str : null;
          if (id != null)
            storeList.Add(new GUI360FriendStateHandler.ListInfo(id, name, phone));
        }
      }
    }
  }

  private void onGetInGameList(string json)
  {
    this.parseFriendListJson(this._inGameList, json);
    // Reapplies the current mode, not IN_GAME, so a late reply only refreshes the count of
    // whichever tab is shown.
    this.changeMode(this._selectedMode);
  }

  private void onGetNotInGameList(string json)
  {
    this.parseFriendListJson(this._notInGameList, json);
    this.changeMode(this._selectedMode);
  }

  /// <summary>
  /// Expects count and a content array whose entries have a name and a phone array. One row is
  /// added per non-null number, so a contact with two numbers gives two rows with the same name. A
  /// missing count or count "0" returns before Clear and keeps the previous rows.
  /// </summary>
  private void parseContactListJson(List<GUI360FriendStateHandler.ListInfo> storeList, string json)
  {
    JSONObject root = json != null ? new JSONObject(json) : null;
    if (root == null)
    {
      Debug.Log("fail parseContactListJson json: " + json);
    }
    else
    {
      JSONObject count = root.GetField("count");
      if (count == null || count.str == "0")
      {
        Debug.Log("no contact list found");
      }
      else
      {
        storeList.Clear();
        JSONObject content = root.GetField("content");
        if (content == null || content.type != JSONObject.Type.ARRAY)
        {
          Debug.Log("fail parseContactListJson json: " + json);
        }
        else
        {
          for (int contactIndex = 0; contactIndex < content.list.Count; ++contactIndex)
          {
            JSONObject contact = content[contactIndex];
            // Contacts carry no id, so rows get an empty id.
            string id = string.Empty;
            string name = contact.GetField("name") != null ? contact.GetField("name").str : null;
            string phone = string.Empty;
            JSONObject phones = contact.GetField("phone");
            if (phones != null && phones.type == JSONObject.Type.ARRAY)
            {
              for (int phoneIndex = 0; phoneIndex < phones.list.Count; ++phoneIndex)
              {
                phone = phones[phoneIndex].str;
                if (phone != null)
                  storeList.Add(new GUI360FriendStateHandler.ListInfo(id, name, phone));
              }
            }
          }
        }
      }
    }
  }

  private void onGetContactList(string json)
  {
    this.parseContactListJson(this._contactList, json);
    this.changeMode(this._selectedMode);
  }

  /// <summary>
  /// True only when errno is "0", errmsg is "ok", data exists and data.status is "1"; every other
  /// shape gives false.
  /// </summary>
  private bool parseInviteFriendJson(string json)
  {
    JSONObject root = json != null ? new JSONObject(json) : null;
    if (root == null)
    {
      Debug.Log("fail parseInviteFriendJson json: " + json);
      return false;
    }
    if (root.GetField("errno") == null || root.GetField("errmsg") == null)
    {
      Debug.Log("fail parseInviteFriendJson json: " + json);
      return false;
    }
    bool errnoOk = root.GetField("errno").str == "0";
    bool errmsgOk = root.GetField("errmsg").str == "ok";
    if (errnoOk && errmsgOk)
    {
      JSONObject data = root.GetField("data");
      if (data == null)
      {
        Debug.Log("fail parseInviteFriendJson json: " + json);
        return false;
      }
      JSONObject status = data.GetField("status");
      if (status != null && status.str == "1")
        return true;
    }
    return false;
  }

  private void onInviteFriend(string json)
  {
    // A null handler means this class does not respond to the result popup's button.
    PopupInfo popup = PopupInfo.Create(null, "InviteFriendResult", "邀请朋友: " + (this.parseInviteFriendJson(json) ? "成功" : "失败"), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
    GUIPopupStateHandler.Instance.addPopup(popup);
  }

  /// <summary>
  /// Returns inviters plus app_inviters from data, with any parse or status failure giving 0.
  /// Example: inviters "2" and app_inviters "0" give 2. Values are read as strings and converted
  /// with int.Parse.
  /// </summary>
  private int parseAcceptAddFriendJson(string json)
  {
    JSONObject root = json != null ? new JSONObject(json) : null;
    if (root == null)
    {
      Debug.Log("fail parseInviteFriendJson json: " + json);
      return 0;
    }
    if (root.GetField("errno") == null || root.GetField("errmsg") == null)
    {
      Debug.Log("fail parseInviteFriendJson json: " + json);
      return 0;
    }
    bool errnoOk = root.GetField("errno").str == "0";
    bool errmsgOk = root.GetField("errmsg").str == "ok";
    if (errnoOk && errmsgOk)
    {
      JSONObject data = root.GetField("data");
      if (data == null)
      {
        Debug.Log("fail parseInviteFriendJson json: " + json);
        return 0;
      }
      int inviters = 0;
      int appInviters = 0;
      JSONObject invitersField = data.GetField("inviters");
      if (invitersField != null && invitersField.str != "0")
        inviters = int.Parse(invitersField.str);
      JSONObject appInvitersField = data.GetField("app_inviters");
      if (appInvitersField != null && appInvitersField.str != "0")
        appInviters = int.Parse(appInvitersField.str);
      return inviters + appInviters;
    }
    return 0;
  }

  private void onAcceptAddFriend(string json)
  {
    int inviteCount = this.parseAcceptAddFriendJson(json);
    // The popup appears only when at least one invitation is counted.
    if (inviteCount <= 0)
      return;
    PopupInfo popup = PopupInfo.Create(null, "acceptAddFriendResult", string.Format("收到了{0}份朋友邀请!", inviteCount), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
    GUIPopupStateHandler.Instance.addPopup(popup);
  }

  /// <summary>
  /// Row model shared by all tabs. Friend lists fill it from id, nick and phone; contact rows have
  /// an empty id and one phone each, and inviteFriend sends both phone and id.
  /// </summary>
  public class ListInfo
  {
    public string _id;
    public string _name;
    public string _phone;

    public ListInfo(string name)
    {
      this._name = name;
    }

    public ListInfo(string id, string name, string phone)
    {
      this._id = id;
      this._name = name;
      this._phone = phone;
    }
  }

  /// <summary>
  /// Chooses which backing list changeMode shows and which reload on360AuthorCodeToTokenResult
  /// runs.
  /// </summary>
  public enum Mode
  {
    NOT_IN_GAME,
    IN_GAME,
    CONTACT_LIST,
    GAME_FRIEND,
  }
}
