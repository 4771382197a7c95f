/*
 * Shows a screen offering to make one player an ally, namely the player whose id is in
 * Inventory.mainInstance.battleGuestPlayerId. Entering attaches three server callbacks, requests
 * ally info and searches for that player; search results fill _searchResultList, of which only
 * element 0 is shown or added. Group "addAllyA" draws the ally point, the ally count and four head
 * icons, and group "addAllyB" draws the found player's details with yes and cancel buttons. Both
 * Cancel and the OK of the success popup go to GUIZhengTaoStateHandler with "PreStage".
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIAddAllyStateHandler : GUIStateHandler, PopupHandler
{
  /// <summary>
  /// -1 means no head icon is selected; reset on each entry.
  /// </summary>
  private int _selectedCardIndex = -1;
  private GUICharIconHandler _charIconHandler;
  private GameAllyInfoData.Data _allyInfoData;
  /// <summary>
  /// Filled by searchAllyResult through GUIAllyStateHandler.getListItemData; only index 0 is read.
  /// </summary>
  private List<GUIAllyStateHandler.ListItemData> _searchResultList;

  public override void init()
  {
    this._charIconHandler = GUIStateHandler.attachComponentTo<GUICharIconHandler>(this.gameObject);
    this._searchResultList = new List<GUIAllyStateHandler.ListItemData>();
  }

  public override string getName()
  {
    return "AddAlly";
  }

  private void setGameConnectionEventHandler(bool flag)
  {
    // The same check gates attach and detach, so both stay paired as long as the online flag and
    // instance do not change while the state is active.
    if (!GameConfig.OnlineMode || GameConnectionEvent.Instance == null)
      return;
    if (flag)
    {
      GameConnection.addAllyEvent += new GameConnection.OnAddAllyDelegate(this.addAllyResult);
      GameConnection.searchAllyEvent += new GameConnection.OnSearchAllyDelegate(this.searchAllyResult);
      GameConnection.loadAllyInfoEvent += new GameConnection.OnLoadAllyInfoDelegate(this.loadAllyInfoResult);
    }
    else
    {
      GameConnection.addAllyEvent -= new GameConnection.OnAddAllyDelegate(this.addAllyResult);
      GameConnection.searchAllyEvent -= new GameConnection.OnSearchAllyDelegate(this.searchAllyResult);
      GameConnection.loadAllyInfoEvent -= new GameConnection.OnLoadAllyInfoDelegate(this.loadAllyInfoResult);
    }
  }

  public override void enterState(EnterStateParam param)
  {
    // Attached before the requests below so their replies reach this handler.
    this.setGameConnectionEventHandler(true);
    this._charIconHandler.enterState(param);
    this._selectedCardIndex = -1;
    this.loadAllyInfo();
    // Searches by id only; the nickname field of the command is left empty.
    this.searchAlly(Inventory.mainInstance.battleGuestPlayerId);
  }

  public override void leaveState()
  {
    this.setGameConnectionEventHandler(false);
  }

  public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
  {
    // Only the success popup navigates; any other popup id is ignored, and true is returned either
    // way.
    if (popupId == "addAllyOk")
    {
      EnterStateStringParam stateParam = new EnterStateStringParam();
      stateParam._stringParam = "PreStage";
      GUIMainEventHandler.Instance.updateState((GUIStateHandler) GUIStateHandler.attachComponentTo<GUIZhengTaoStateHandler>(this.gameObject), (EnterStateParam) stateParam);
    }
    return true;
  }

  public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
  {
    if (componentGroup._groupName == "addAllyB")
    {
      if (component._name == "btnCancel")
      {
        EnterStateStringParam stateParam = new EnterStateStringParam();
        stateParam._stringParam = "PreStage";
        GUIMainEventHandler.Instance.updateState((GUIStateHandler) GUIStateHandler.attachComponentTo<GUIZhengTaoStateHandler>(this.gameObject), (EnterStateParam) stateParam);
        return true;
      }
      if (component._name == "btnYes")
      {
        // Does nothing until a search result exists, e.g. before the reply or after a failed
        // search.
        if (this._searchResultList.Count > 0)
          this.addAlly(this._searchResultList[0]._playerId);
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
    if (groupName == "addAllyA")
    {
      if (name == "tips")
      {
        GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Popup, 146), GUIMain._middleCenterLabel);
        return true;
      }
      if (name == "allyPoint")
      {
        // Shows "0" until loadAllyInfoResult has stored data.
        GUI.Label(rect, this._allyInfoData != null ? this._allyInfoData._allyPoint.ToString() : "0", GUIMain._middleCenterLabel);
        return true;
      }
      if (name == "allyCount")
      {
        // Drawn as count over the cap, e.g. 3 with the cap gives "3/" plus
        // GUIAllyStateHandler.MAX_ALLY.
        GUI.Label(rect, (this._allyInfoData != null ? this._allyInfoData._allyCount.ToString() : "0") + "/" + GUIAllyStateHandler.MAX_ALLY, GUIMain._middleCenterLabel);
        return true;
      }
      // The frame texture is always drawn; the selection overlay and the click only apply when
      // drawHeadIcon returns true. A click records the index and opens the card popup for that
      // entry. The four head icon blocks differ only in index 0 to 3.
      if (name == "headIcon1")
      {
        int charCardInfoIndex = 0;
        GUI.DrawTexture(rect, (Texture) component._texture2DList[0]);
        if (this._charIconHandler.drawHeadIcon(component, charCardInfoIndex))
        {
          if (this._selectedCardIndex == charCardInfoIndex)
            GUI.DrawTexture(rect, (Texture) component._texture2DList[1]);
          if (GUIMain.Instance.drawDummyButton(rect))
          {
            this._selectedCardIndex = charCardInfoIndex;
            GUIPopupCardStateHandler.Instance.display(this._charIconHandler.getCharCardInfoList(charCardInfoIndex), false);
          }
        }
        return true;
      }
      if (name == "headIcon2")
      {
        int charCardInfoIndex = 1;
        GUI.DrawTexture(rect, (Texture) component._texture2DList[0]);
        if (this._charIconHandler.drawHeadIcon(component, charCardInfoIndex))
        {
          if (this._selectedCardIndex == charCardInfoIndex)
            GUI.DrawTexture(rect, (Texture) component._texture2DList[1]);
          if (GUIMain.Instance.drawDummyButton(rect))
          {
            this._selectedCardIndex = charCardInfoIndex;
            GUIPopupCardStateHandler.Instance.display(this._charIconHandler.getCharCardInfoList(charCardInfoIndex), false);
          }
        }
        return true;
      }
      if (name == "headIcon3")
      {
        int charCardInfoIndex = 2;
        GUI.DrawTexture(rect, (Texture) component._texture2DList[0]);
        if (this._charIconHandler.drawHeadIcon(component, charCardInfoIndex))
        {
          if (this._selectedCardIndex == charCardInfoIndex)
            GUI.DrawTexture(rect, (Texture) component._texture2DList[1]);
          if (GUIMain.Instance.drawDummyButton(rect))
          {
            this._selectedCardIndex = charCardInfoIndex;
            GUIPopupCardStateHandler.Instance.display(this._charIconHandler.getCharCardInfoList(charCardInfoIndex), false);
          }
        }
        return true;
      }
      if (name == "headIcon4")
      {
        int charCardInfoIndex = 3;
        GUI.DrawTexture(rect, (Texture) component._texture2DList[0]);
        if (this._charIconHandler.drawHeadIcon(component, charCardInfoIndex))
        {
          if (this._selectedCardIndex == charCardInfoIndex)
            GUI.DrawTexture(rect, (Texture) component._texture2DList[1]);
          if (GUIMain.Instance.drawDummyButton(rect))
          {
            this._selectedCardIndex = charCardInfoIndex;
            GUIPopupCardStateHandler.Instance.display(this._charIconHandler.getCharCardInfoList(charCardInfoIndex), false);
          }
        }
        return true;
      }
    }
    else if (groupName == "addAllyB")
    {
      // Until the search succeeds every component of this group is claimed with true and nothing
      // is drawn.
      GUIAllyStateHandler.ListItemData data = this._searchResultList.Count > 0 ? this._searchResultList[0] : null;
      if (data == null)
        return true;
      CharAttrib charAttrib = data._itemCharSupporterInfo.CharAttrib;
      if (name == "kingdom")
      {
        // kingdomNameId is used directly as an index, so the texture list needs one entry per id
        // the data can hold.
        GUI.DrawTexture(rect, (Texture) component._texture2DList[charAttrib.kingdomNameId]);
        return true;
      }
      if (name == "atk")
      {
        GUI.Label(rect, data._atk.ToString(), GUIMain._middleLeftLabel);
        return true;
      }
      if (name == "def")
      {
        GUI.Label(rect, data._def.ToString(), GUIMain._middleLeftLabel);
        return true;
      }
      if (name == "level")
      {
        GUI.Label(rect, charAttrib.level.ToString(), GUIMain._middleLeftLabel);
        return true;
      }
      if (name == "icon")
      {
        GUI.DrawTexture(rect, (Texture) component._texture2DList[0]);
        // The portrait sits 3 pixels inside the frame at a fixed 62 by 62 size.
        rect.x += 3f;
        rect.y += 3f;
        rect.width = 62f;
        rect.height = 62f;
        GUI.DrawTexture(rect, (Texture) data._itemCharSupporterInfo.getDisplayIcon());
        return true;
      }
      if (name == "playerName")
      {
        GUI.Label(rect, data._nickname, GUIMain._middleCenterLabel);
        return true;
      }
      if (name == "rank")
      {
        GUI.Label(rect, data._rank, GUIMain._middleLeftLabel);
        return true;
      }
      if (name == "zhanLi")
      {
        GUI.Label(rect, data._totalZhanLi.ToString(), GUIMain._middleLeftLabel);
        return true;
      }
      if (name == "kingLevel")
      {
        GUI.Label(rect, data._kingLevel.ToString(), GUIMain._middleLeftLabel);
        return true;
      }
      if (name == "charName")
      {
        GUI.Label(rect, data._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
        return true;
      }
      // Draws quality+1 filled stars (texture 1), then empty stars (texture 0) up to maxQuality,
      // each shifted right by its texture width. Example: quality 2 and max 4 give 3 filled and 2
      // empty, 5 in all.
      if (name == "star")
      {
        ItemCharSupporterInfo supporterInfo = data._itemCharSupporterInfo;
        if (supporterInfo != null && supporterInfo.canDisplayQuality())
        {
          int quality = supporterInfo.getQuality();
          int maxQuality = supporterInfo.getMaxQuality();
          for (int index = 0; index <= quality; ++index)
          {
            GUI.DrawTexture(rect, (Texture) component._texture2DList[1]);
            rect.x += component._texture2DList[1].width;
          }
          for (int index = quality + 1; index <= maxQuality; ++index)
          {
            GUI.DrawTexture(rect, (Texture) component._texture2DList[0]);
            rect.x += component._texture2DList[0].width;
          }
        }
        return true;
      }
    }
    return false;
  }

  private void searchAlly(string playerId)
  {
    if (!GameConfig.OnlineMode)
      return;
    GameSearchAllyCmd cmd = new GameSearchAllyCmd();
    cmd._targetPlayerId = playerId;
    cmd._targetNickname = string.Empty;
    GameConnectionEvent.Instance.excuteCmd((GameConnectionEventBase.CombatEvent) cmd);
  }

  /// <summary>
  /// The list is cleared first, so a failed search leaves nothing to show or add. Status "-3"
  /// selects text 137, any other failure text 132, in a popup that closes itself.
  /// </summary>
  private void searchAllyResult(bool result, string statusCode, Dictionary<string, GameConnectionData> searchAllyDataList)
  {
    this._searchResultList.Clear();
    if (result)
    {
      GUIAllyStateHandler.getListItemData(this._searchResultList, searchAllyDataList);
    }
    else
    {
      int textId = 132;
      if (statusCode == "-3")
        textId = 137;
      PopupInfo popup = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
      GUIPopupStateHandler.Instance.addPopup(popup);
    }
  }

  private void addAlly(string targetPlayerId)
  {
    if (!GameConfig.OnlineMode)
      return;
    GameAddAllyCmd cmd = new GameAddAllyCmd();
    cmd._targetPlayerId = targetPlayerId;
    GameConnectionEvent.Instance.excuteCmd((GameConnectionEventBase.CombatEvent) cmd);
  }

  /// <summary>
  /// Success passes this as popup handler so its OK reaches onPopupButtonPressed. Failures map
  /// status "-4" or "-5" to text 137, "-6" to 139, "-7" to 141, and anything else to 132.
  /// </summary>
  private void addAllyResult(bool result, string statusCode, string targetPlayerId)
  {
    if (result)
    {
      PopupInfo popup = PopupInfo.Create(this, "addAllyOk", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 142), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
      GUIPopupStateHandler.Instance.addPopup(popup);
    }
    else
    {
      int textId = 132;
      if (statusCode == "-4" || statusCode == "-5")
        textId = 137;
      else if (statusCode == "-6")
        textId = 139;
      else if (statusCode == "-7")
        textId = 141;
      PopupInfo popup = PopupInfo.Create(null, "fail", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textId), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
      GUIPopupStateHandler.Instance.addPopup(popup);
    }
  }

  private void loadAllyInfo()
  {
    if (!GameConfig.OnlineMode)
      return;
    GameLoadAllyInfoCmd cmd = new GameLoadAllyInfoCmd();
    GameConnectionEvent.Instance.excuteCmd((GameConnectionEventBase.CombatEvent) cmd);
  }

  /// <summary>
  /// A failed load keeps the previous data; on success the reply is cast to GameAllyInfoData and
  /// its inner data is stored.
  /// </summary>
  public void loadAllyInfoResult(bool result, GameConnectionData allyInfoData)
  {
    if (!result)
      return;
    this._allyInfoData = ((GameAllyInfoData) allyInfoData)._data;
  }
}
