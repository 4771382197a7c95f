/*
 * Runs the screen where the player picks another player's character to support them before a stage
 * starts, then sends the start-stage command. enterState subscribes to connection events, clears
 * any earlier pick and asks the server for candidates. loadAllyBackingListResult then fills
 * _backingList, and changeMode sizes the scroll list to match. onListItemPressed records the
 * tapped entry, and onDummyDrawComponent draws the rows and four head icons from that shared
 * state. onButtonPressed starts the stage with the pick or, with none, asks through a popup
 * whether to start without one.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIBackingStateHandler : GUIStateHandler, PopupHandler
{
    public GUIMain.GUIComponentGroup _backingAGroup;
    public GUIMain.GUIComponentGroup _backingScrollListGroup;

    /// <summary>
    /// Created in init and attached to the same game object; it supplies the four head icons and
    /// their card lists, and this state's enterState is forwarded to it.
    /// </summary>
    private GUICharIconHandler _charIconHandler = null;

    /// <summary>
    /// Candidate rows. changeMode keeps the scroll list's item count equal to this list's Count, so
    /// the list indexes handed to the draw and press callbacks stay inside it.
    /// </summary>
    private List<GUIAllyStateHandler.ListItemData> _backingList;
    /// <summary>
    /// Entry picked in the scroll list, or null when nothing is picked. The confirm button branches
    /// on it, and the checkBox cell highlights the row it points at.
    /// </summary>
    private GUIAllyStateHandler.ListItemData _selectedListItemData = null;
    
    /// <summary>
    /// Head icon (0 to 3) whose card list was last opened, or -1 for none; it only drives the
    /// highlight texture.
    /// </summary>
    int _selectedCardIndex = -1;
    

    public GUIBackingStateHandler()
    {

    }

    public override void init()
    {
        // Must exist before any result callback or draw, since those index into it directly.
        _backingList = new List<GUIAllyStateHandler.ListItemData>();

        _backingAGroup = GUIMain.Instance.getGUIComponentGroup("backingA");
        _backingScrollListGroup = GUIMain.Instance.getGUIComponentGroup("backingScrollList");

        _charIconHandler = attachComponentTo<GUICharIconHandler>(gameObject);
    }

    public override string getName()
    {
        return "Backing";
    }

    /// <summary>
    /// Subscribes (true) or unsubscribes (false) both server callbacks. It does nothing offline or
    /// without a connection instance, and in those cases neither loadAllyBackingListResult nor
    /// startStageResult runs. enterState and leaveState pair the calls, so repeated entries don't
    /// stack extra handlers.
    /// </summary>
    void setGameConnectionEventHandler(bool flag)
    {
        if (!GameConfig.OnlineMode)
            return;

        if (GameConnectionEvent.Instance == null)
            return;

        if (flag)
        {
            GameConnectionEvent.Instance.startStageEvent += startStageResult;

            GameConnection.loadAllyBackingListEvent += loadAllyBackingListResult;
        }
        else
        {
            GameConnectionEvent.Instance.startStageEvent -= startStageResult;

            GameConnection.loadAllyBackingListEvent -= loadAllyBackingListResult;
        }
    }

    public override void enterState(EnterStateParam param)
    {
        // Subscribed before the load request, so the list reply has a handler attached when it
        // arrives.
        setGameConnectionEventHandler(true);

        _charIconHandler.enterState(param);

        // A fresh entry starts with no head icon highlighted and no row picked.
        _selectedCardIndex = -1;
        _selectedListItemData = null;

        loadAllyBackingList();

        // Until the reply arrives, the list shows whatever _backingList already holds.
        changeMode();
    }

    public override void leaveState()
    {
        setGameConnectionEventHandler(false);
    }

    #region PopupHandler

    /// <summary>
    /// Handles the no-pick question from the confirm button and every other popup this state
    /// creates, including the one from startStageResult; it reports every popup as handled. OK
    /// clears the guest slot and starts the stage with "0" as the backing player id, while CANCEL
    /// leaves the screen as it was.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        if (popupId == "chooseBackingPlayer")
        {
            if (buttonType == PopupButtonType.OK)
            {
                Inventory.mainInstance.battleGuestCharArray = null;
                startStage("0");
            }

            return true;
        }

        return true;
    }

    #endregion


    /// <summary>
    /// Only the btnList cell of a row picks it. Picking again replaces the earlier pick, and there
    /// is no unpick. listItemIndex must be below _backingList.Count, which the row count set in
    /// changeMode keeps.
    /// </summary>
    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "backingScrollList")
        {
            if (componentName == "btnList")
            {
                _selectedListItemData = _backingList[listItemIndex];

                return true;
            }
        }

        return false;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "backingA")
        {
            if (componentName == "btnBack")
            {
                // Resets the default state before switching to the GUIZhengTaoStateHandler screen.
                GUIMainEventHandler.DefaultState(null);

                GUIStateHandler nextState = attachComponentTo<GUIZhengTaoStateHandler>(gameObject);
                GUIMainEventHandler.Instance.updateState(nextState);

                return true;
            }

            // With a pick, the chosen character goes into guest slot 0 and the stage is started
            // with its owner's player id. Without one, a popup asks for confirmation instead of
            // starting.
            if (componentName == "btnConfirm")
            {
                if (_selectedListItemData != null)
                {
                    GUIMainEventHandler.DefaultState("AllyBacking");

                    // Guarantees at least one slot. An existing longer array keeps its other
                    // entries, and only slot 0 is overwritten.
                    if (Inventory.mainInstance.battleGuestCharArray == null || Inventory.mainInstance.battleGuestCharArray.Length < 1)
                        Inventory.mainInstance.battleGuestCharArray = new CharAttrib[1];

                    Inventory.mainInstance.battleGuestCharArray[0] = _selectedListItemData._itemCharSupporterInfo.CharAttrib;

                    startStage(_selectedListItemData._playerId);
                }
                else
                {
                    PopupInfo popupInfo = PopupInfo.Create(this, "chooseBackingPlayer", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 148), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL);
                    GUIPopupStateHandler.Instance.addPopup(popupInfo);
                }
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the start command for the stage stored in Inventory.mainInstance.battleStageInfo, so
    /// that value must be set before this screen is used.
    /// </summary>
    public void startStage(string backingPlayerId)
    {
        GameStartStageCmd cmd = new GameStartStageCmd();
        cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
        cmd._backingPlayerId = backingPlayerId;

        GameConnectionEvent.Instance.excuteCmd(cmd);
    }

    /// <summary>
    /// Draws the custom cells for both groups and returns true for every cell name it handles;
    /// unknown groups or names return false. The cells headIcon1 to headIcon4 map to icon indexes 0
    /// to 3.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;

        if (groupName == "backingA")
        {
            if (componentName == "headIcon1")
            {
                int charIconIndex = 0;
                // Texture 0 is the frame and is drawn even when drawHeadIcon reports no icon. The
                // highlight (texture 1) and the click area exist only when it reports one, and a
                // click marks this index and opens its card list popup.
                GUI.DrawTexture(rect, component._texture2DList[0]);

                if (_charIconHandler.drawHeadIcon(component, charIconIndex))
                {

                    if (_selectedCardIndex == charIconIndex)
                        GUI.DrawTexture(rect, component._texture2DList[1]);


                    if (GUIMain.Instance.drawDummyButton(rect))
                    {
                        _selectedCardIndex = charIconIndex;
                        GUIPopupCardStateHandler.Instance.display(_charIconHandler.getCharCardInfoList(charIconIndex));
                    }
                }

                return true;

            }
            else if (componentName == "headIcon2")
            {
                int charIconIndex = 1;
                GUI.DrawTexture(rect, component._texture2DList[0]);

                if (_charIconHandler.drawHeadIcon(component, charIconIndex))
                {

                    if (_selectedCardIndex == charIconIndex)
                        GUI.DrawTexture(rect, component._texture2DList[1]);

                    if (GUIMain.Instance.drawDummyButton(rect))
                    {
                        _selectedCardIndex = charIconIndex;
                        GUIPopupCardStateHandler.Instance.display(_charIconHandler.getCharCardInfoList(charIconIndex));
                    }
                }

                return true;
            }
            else if (componentName == "headIcon3")
            {
                int charIconIndex = 2;
                GUI.DrawTexture(rect, component._texture2DList[0]);

                if (_charIconHandler.drawHeadIcon(component, charIconIndex))
                {

                    if (_selectedCardIndex == charIconIndex)
                        GUI.DrawTexture(rect, component._texture2DList[1]);

                    if (GUIMain.Instance.drawDummyButton(rect))
                    {
                        _selectedCardIndex = charIconIndex;
                        GUIPopupCardStateHandler.Instance.display(_charIconHandler.getCharCardInfoList(charIconIndex));
                    }
                }

                return true;
            }
            else if (componentName == "headIcon4")
            {
                int charIconIndex = 3;
                GUI.DrawTexture(rect, component._texture2DList[0]);

                if (_charIconHandler.drawHeadIcon(component, charIconIndex))
                {

                    if (_selectedCardIndex == charIconIndex)
                        GUI.DrawTexture(rect, component._texture2DList[1]);

                    if (GUIMain.Instance.drawDummyButton(rect))
                    {
                        _selectedCardIndex = charIconIndex;
                        GUIPopupCardStateHandler.Instance.display(_charIconHandler.getCharCardInfoList(charIconIndex));
                    }
                }

                return true;
            }
        }

        else if (groupName == "backingScrollList")
        {
            // Shifts the template rect to this row: with _nextItemDeltaY of 80, row 2 is drawn 160
            // pixels lower.
            rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

            // Every cell below reads the same row entry, so listItemIndex must be a valid index
            // into _backingList.
            GUIAllyStateHandler.ListItemData listItemData = _backingList[listItemIndex];

            CharAttrib charAttrib = listItemData._itemCharSupporterInfo.CharAttrib;

            if (componentName == "kingdom")
            {
                // The kingdom id is used directly as the texture index, so the component needs a
                // texture for every id value.
                GUI.DrawTexture(rect, component._texture2DList[(int)charAttrib.kingdomNameId]);

                return true;
            }
            else if (componentName == "atk")
            {
                GUI.Label(rect, listItemData._atk.ToString(), GUIMain._middleLeftLabel);

                return true;
            }
            else if (componentName == "def")
            {
                GUI.Label(rect, listItemData._def.ToString(), GUIMain._middleLeftLabel);

                return true;
            }
            else if (componentName == "level")
            {
                GUI.Label(rect, charAttrib.level.ToString(), GUIMain._middleLeftLabel);

                return true; ;
            }

            else if (componentName == "icon")
            {
                // Draws the frame first, then the character icon on top of it, inset by 3 pixels
                // at 62 by 62.
                GUI.DrawTexture(rect, component._texture2DList[0]);

                rect.x += 3;
                rect.y += 3;
                rect.width = 62;
                rect.height = 62;

                GUI.DrawTexture(rect, listItemData._itemCharSupporterInfo.getDisplayIcon());

                return true;
            }
            else if (componentName == "playerName")
            {
                GUI.Label(rect, listItemData._nickname, GUIMain._middleCenterLabel);

                return true;
            }
            else if (componentName == "rank")
            {
                GUI.Label(rect, listItemData._rank, GUIMain._middleLeftLabel);

                return true;
            }
            else if (componentName == "zhanLi")
            {
                GUI.Label(rect, listItemData._totalZhanLi.ToString(), GUIMain._middleLeftLabel);

                return true;
            }
            else if (componentName == "charName")
            {
                GUI.Label(rect, listItemData._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);

                return true;
            }
            else if (componentName == "star")
            {
                // Draws quality + 1 filled stars (texture 1), then empty ones (texture 0) up to
                // maxQuality, side by side. For example, quality 2 and maxQuality 4 give three
                // filled and two empty. Nothing is drawn when there is no supporter info or it
                // can't show quality.
                ItemCharSupporterInfo itemCharSupporterInfo = listItemData._itemCharSupporterInfo;
                if (itemCharSupporterInfo != null && itemCharSupporterInfo.canDisplayQuality())
                {
                    int quality = itemCharSupporterInfo.getQuality();
                    int maxQuality = itemCharSupporterInfo.getMaxQuality();

                    for (int i = 0; i <= quality; ++i)
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);

                        rect.x += component._texture2DList[1].width;
                    }

                    for (int i = quality + 1; i <= maxQuality; ++i)
                    {
                        GUI.DrawTexture(rect, component._texture2DList[0]);

                        rect.x += component._texture2DList[0].width;
                    }
                }

                return true;
            }
            else if (componentName == "backingType")
            {
                // An _isAlly above zero selects the first text and anything else the second. The
                // same test picks the +10 or +5 shown in the allyPoint cell.
                GUI.Label(rect, listItemData._isAlly > 0 ? TextResLang.get(GameConfig.TextResGroupEnum.Extra, 90) : TextResLang.get(GameConfig.TextResGroupEnum.Extra, 91), GUIMain._middleCenterLabel);
                
                return true;
            }
            else if (componentName == "allyPoint")
            {
                GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 92) + (listItemData._isAlly > 0 ? "+10" : "+5"), GUIMain._middleCenterLabel);
                
                return true;
            }
            else if (componentName == "checkBox")
            {
                // Texture 1 is the empty box for every row; texture 2 is overlaid on the row
                // stored in _selectedListItemData.
                GUI.DrawTexture(rect, component._texture2DList[1]);

                if (_selectedListItemData == listItemData)
                    GUI.DrawTexture(rect, component._texture2DList[2]);
                
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Offline, nothing is requested and the list stays as it is.
    /// </summary>
    void loadAllyBackingList()
    {
        if (GameConfig.OnlineMode)
        {
            GameLoadAllyBackingListCmd cmd = new GameLoadAllyBackingListCmd();
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
    }

    /// <summary>
    /// Server reply: the old rows are always dropped, and on failure the list stays empty. Either
    /// way, changeMode resizes the scroll list and resets its scroll position.
    /// </summary>
    void loadAllyBackingListResult(bool result, Dictionary<string, GameConnectionData> allyDataList)
    {
        _backingList.Clear();

        if (result)
            GUIAllyStateHandler.getListItemData(_backingList, allyDataList);

        changeMode();
    }

    /// <summary>
    /// Keeps the scroll list's row count equal to _backingList, using 0 if the list is null.
    /// resetScrollPos defaults to true, and every call in this class uses the default.
    /// </summary>
    void changeMode(bool resetScrollPos = true)
    {
        _backingScrollListGroup._listItemDetail._curItemCount = _backingList == null ? 0 : _backingList.Count;

        GUIMain.Instance.fixScrollPos(_backingScrollListGroup, resetScrollPos);
    }

    /// <summary>
    /// On success, shows a popup without buttons once the stage id is found. A failed start or an
    /// unknown stage id shows nothing.
    /// </summary>
    void startStageResult(bool result, int stageInfoId, long stageRecordId)
    {
        if (result)
        {
            StageInfo stageInfo = Inventory.mainInstance.stageInfoRes.getStage(stageInfoId);
            if (!stageInfo)
                return;

            PopupInfo popupInfo = PopupInfo.Create(this, "zhengTao", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 11), PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
        }
    }
}
