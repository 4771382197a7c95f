/*
 * Runs a screen listing the timed entries in Inventory.mainInstance.gameBingFuArray, which the
 * player can request from the server. Each entry's status comes from isBingFuFreeWith. A WAITING
 * entry sends GameGetBingFuCmd with its id through getBingFu, while any other status raises a
 * failure popup locally by calling getBingFuResult with a negative code. The server reply reaches
 * getBingFuResult through getBingFuEvent; it merges the returned record into playerBingFuArray,
 * stores the energy value and shows the outcome. _clickAutoBtn records whether the top button or a
 * list row started the action, which decides whether a failure offers a way to the
 * GUIShangChengStateHandler screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class GUIBingFuHandler : GUIStateHandler, PopupHandler
{
    List<GameBingFuListData.Data> _bingFuDataList;
    GUIMain.GUIComponentGroup _bingFuScrollGroup;

    /// <summary>
    /// Id of the entry the next getBingFu call requests; both buttons set it before the call.
    /// </summary>
    int _bingFuFlag = -1;
    /// <summary>
    /// True when the top btnBingFu started the action and false when a list row did, since the row
    /// button clears it before dispatching. It is only read when choosing the failure popup.
    /// </summary>
    bool _clickAutoBtn = false;

    public GUIBingFuHandler()
    {

    }

    [ContextMenu("Test_GameBingFuList")]
    public void Test_GameBingFuList()
    {
    }

    /// <summary>
    /// Unity inspector context-menu helper that logs the _lastTime of every player record.
    /// </summary>
    [ContextMenu("Test_PlayerBingFuList")]
    public void Test_PlayerBingFuList()
    {
        foreach (PlayerBingFuListData.Data data in Inventory.mainInstance.playerBingFuArray)
            Debug.Log(data._lastTime);
    }

    public override string getName()
    {
        return "BingFu";
    }

    public override void init()
    {
        _bingFuScrollGroup = GUIMain.Instance.getGUIComponentGroup("bingfuScroll");
    }

    public override void enterState(EnterStateParam param)
    {
        setGameConnectionEventHandler(true);
    }

    public override void leaveState()
    {
        setGameConnectionEventHandler(false);
    }

    /// <summary>
    /// When subscribing, this also takes the scroll list's row count from gameBingFuArray, so the
    /// rows match the entries present on entry.
    /// </summary>
    void setGameConnectionEventHandler(bool flag)
    {
        if (flag)
        {
            GameConnection.getBingFuEvent += getBingFuResult;
            _bingFuScrollGroup._listItemDetail._curItemCount = Inventory.mainInstance.gameBingFuArray.Count;
        }
        else
        {
            GameConnection.getBingFuEvent -= getBingFuResult;
        }
    }

    /// <summary>
    /// Handles both the server reply and locally raised failures. Local callers pass null for
    /// loadBingFuData together with result false, and only the success branch reads it.
    /// </summary>
    public void getBingFuResult(bool result, int addValue, PlayerBingFuListData loadBingFuData)
    {
        if (result)
        {
            // Only a reply with exactly one record is merged. A record whose _bingFuId already
            // exists has its times copied over (every match is updated); otherwise it is appended.
            // Other counts leave playerBingFuArray unchanged.
            if (loadBingFuData._dataList.Count == 1)
            {
                bool exits = false;
                foreach (PlayerBingFuListData.Data item in Inventory.mainInstance.playerBingFuArray)
                {
                    PlayerBingFuListData.Data newData = loadBingFuData._dataList[0];
                    if(item._bingFuId == newData._bingFuId)
                    {
                        exits = true;
                        item._lastTime = newData._lastTime;
                        item._lastTimeInt = newData._lastTimeInt;
                    }
                }
                if(exits == false)
                {
                    Inventory.mainInstance.playerBingFuArray.Add(loadBingFuData._dataList[0]);
                }
            }

            // On success, addValue is assigned to battleEnergy, not added to it.
            Inventory.mainInstance.battleEnergy = addValue;

            // Popups with id "ok" have no handler and only show text.
            PopupInfo popupInfo3 = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 154), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo3);
        }
        else
        {
            // Picks the message from the failure code. -2 gives 151, and -3 gives 155 from the top
            // button (with a charge option) or 152 from a row. -4 gives 156 or 153 the same way.
            // Any other code keeps 121, such as the -1 from the top button when no next entry is
            // found.
            int popupTextResIndex = 121;
            bool showChargeBtn = false;
            if (addValue == -2)
            {
                popupTextResIndex = 151;
            }
            else if (addValue == -3)
            {
                if (_clickAutoBtn)
                {
                    showChargeBtn = true;
                    popupTextResIndex = 155;
                }
                else
                {
                    popupTextResIndex = 152;
                }
            }
            else if (addValue == -4)
            {
                if (_clickAutoBtn)
                {
                    showChargeBtn = true;
                    popupTextResIndex = 156;
                }
                else
                {
                    popupTextResIndex = 153;
                }
            }


            PopupInfo popupInfo3;
            if (showChargeBtn == false)
            {
                popupInfo3 = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextResIndex), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
            }
            else
            {
                // This popup names this handler, so its OK reaches onPopupButtonPressed.
                popupInfo3 = PopupInfo.Create(this, "getBingFu", TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupTextResIndex), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL);
            }

            GUIPopupStateHandler.Instance.addPopup(popupInfo3);
        }
    }

    /// <summary>
    /// Offline this does nothing, so a WAITING entry gets no reply and no popup.
    /// </summary>
    void getBingFu()
    {
        if (GameConfig.OnlineMode)
        {
            GameGetBingFuCmd cmd = new GameGetBingFuCmd();
            cmd._bingFuFlag = _bingFuFlag;
            GameConnectionEvent.Instance.excuteCmd(cmd);
        }
    }

    #region PopupHandler

    /// <summary>
    /// OK on the charge popup opens GUIShangChengStateHandler with the "chargeEnergy" parameter,
    /// and CANCEL just closes it. Other popup ids are reported as not handled.
    /// </summary>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        if (popupId == "getBingFu")
        {
            if (buttonType == PopupButtonType.OK)
            {
                GUIStateHandler nextState = attachComponentTo<GUIShangChengStateHandler>(gameObject);
                if (nextState != null)
                {
                    EnterStateStringParam param = new EnterStateStringParam();
                    param._stringParam = "chargeEnergy";
                    GUIMainEventHandler.Instance.updateState(nextState, param);
                }
            }

            return true;
        }

        return false;
    }

    #endregion

    #region

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string componentName = component._name;

        if (groupName == "bingfuA")
        {
            // Requests the first WAITING entry in list order. If there is none, the status of the
            // entry from getNextAvailableBingFu becomes the failure code: GETED -2, NEXT -3,
            // MISSING -4. The code is -1 when there is no such entry or its status is none of
            // those.
            if (componentName == "btnBingFu")
            {
                _clickAutoBtn = true;
                bool haveBingFu = false;
                Inventory myinven = Inventory.mainInstance;
                for ( int i=0; i < myinven.gameBingFuArray.Count; i++)
                {
                    Inventory.BingFuFlag flag = myinven.isBingFuFreeWith(i);
                    if (flag == Inventory.BingFuFlag.WAITING)
                    {
                        haveBingFu = true;
                        _bingFuFlag = myinven.gameBingFuArray[i]._id;
                        getBingFu();
                        break;
                    }
                }
                if (haveBingFu == false)
                {
                    int valueA = -1;
                    int nextIndex = myinven.getNextAvailableBingFu();
                    if (nextIndex != -1)
                    {
                        Inventory.BingFuFlag flag = myinven.isBingFuFreeWith(nextIndex);
                        if (flag == Inventory.BingFuFlag.GETED)
                        {
                            valueA = -2;
                        }
                        else if (flag == Inventory.BingFuFlag.NEXT)
                        {
                            valueA = -3;
                        }
                        else if (flag == Inventory.BingFuFlag.MISSING)
                        {
                            valueA = -4;
                        }
                    }
                    getBingFuResult(false, valueA, null);
                }

                return true;
            }
        }
        else if (groupName == "bingfuScroll")
        {
            // A row requests its own entry only when it is WAITING; valueA stays 0 then, so no
            // local popup is raised. Any other status shows its failure message right away. The
            // entry is indexed directly, so listItemIndex must be below gameBingFuArray.Count.
            if (componentName == "btn")
            {
                Inventory myinven = Inventory.mainInstance;
                Inventory.BingFuFlag flag = myinven.isBingFuFreeWith(listItemIndex);
                _bingFuFlag = myinven.gameBingFuArray[listItemIndex]._id;
                int valueA = 0;
                if (flag == Inventory.BingFuFlag.WAITING)
                {
                    getBingFu();
                }
                else if (flag == Inventory.BingFuFlag.GETED)
                {
                    valueA = -2;
                }
                else if (flag == Inventory.BingFuFlag.NEXT)
                {
                    valueA = -3;
                }
                else if (flag == Inventory.BingFuFlag.MISSING)
                {
                    valueA = -4;
                }
                
                if(valueA != 0)
                {
                    getBingFuResult(false, valueA, null);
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

        if (groupName == "bingfuA")
        {
            // Shows the time left until the next entry, from nextAvailableBingFuTime, as hours,
            // minutes and seconds in red. The shared label style is recoloured and then restored,
            // so other labels keep their colour. Days are not part of the format, so 25 hours
            // shows as 01:00:00.
            if (componentName == "labelTime")
            {
                Color textColor = GUIMain._middleCenterLabel.normal.textColor;
                GUIMain._middleCenterLabel.normal.textColor = Color.red;
                TimeSpan ts = Inventory.mainInstance.nextAvailableBingFuTime();
                GUI.Label(rect, string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds), GUIMain._middleCenterLabel);
                GUIMain._middleCenterLabel.normal.textColor = textColor;
            }

            return true;
        }
        else if (groupName == "bingfuScroll")
        {
            // Moves the template rect to this row by the per-row deltas. For example, row 3 with
            // _nextItemDeltaX 0 and _nextItemDeltaY 50 sits 150 pixels lower.
            rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
            rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;

            if (componentName == "bg")
            {
                GUI.DrawTexture(rect, component._texture2DList[0]);
            }
            else if (componentName == "btn")
            {
                GUIStyle style = GUIMain.Instance.getGUIStyle();

                Inventory myinven = Inventory.mainInstance;
                // Rows beyond the entry list draw no button.
                if (myinven.gameBingFuArray.Count > listItemIndex)
                {
                    Inventory.BingFuFlag flag = myinven.isBingFuFreeWith(listItemIndex);
                    // Texture per status: GETED 0, WAITING 1, NEXT 2, and MISSING or anything else
                    // 3. Normal and active use the same image, so a press doesn't change the look.
                    int imgIndex = 3;
                    switch (flag)
                    {
                        case Inventory.BingFuFlag.GETED:
                            imgIndex = 0;
                            break;
                        case Inventory.BingFuFlag.WAITING:
                            imgIndex = 1;
                            break;
                        case Inventory.BingFuFlag.NEXT:
                            imgIndex = 2;
                            break;
                        case Inventory.BingFuFlag.MISSING:
                            imgIndex = 3;
                            break;
                        default:
                            break;
                    }
                    style.normal.background = component._texture2DList[imgIndex];
                    style.active.background = component._texture2DList[imgIndex];
                    // A row click clears _clickAutoBtn before forwarding to
                    // GUIMain.Instance.onButtonPressed, so failures started from rows never offer
                    // the charge popup.
                    if (GUI.Button(rect, string.Empty, style))
                    {
                        _clickAutoBtn = false;
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                }
            }
            else if (componentName == "text")
            {
                Inventory myinven = Inventory.mainInstance;
                if (myinven.gameBingFuArray.Count > listItemIndex)
                {
                    Inventory.BingFuFlag flag = myinven.isBingFuFreeWith(listItemIndex);
                    // Saves the shared style and draws white bold text, with the next available
                    // entry in red. It then restores the colour and font style.
                    Color textColor = GUIMain._middleLeftLabel.normal.textColor;
                    FontStyle fontStyle = GUIMain._middleLeftLabel.fontStyle;

                    GUIMain._middleLeftLabel.normal.textColor = Color.white;
                    GUIMain._middleLeftLabel.fontStyle = FontStyle.Bold;

                    if (myinven.getNextAvailableBingFu() == listItemIndex)
                    {
                        GUIMain._middleLeftLabel.normal.textColor = Color.red;
                    }

                    // The entry's _detail text is a format string, filled with the two-digit hour
                    // of its start ({0}) and end ({1}).
                    GUI.Label(rect,
                        string.Format(myinven.gameBingFuArray[listItemIndex]._detail,
                        myinven.gameBingFuArray[listItemIndex]._startTime.ToString("hh"),
                        myinven.gameBingFuArray[listItemIndex]._endTime.ToString("hh")),
                        GUIMain._middleLeftLabel);

                    GUIMain._middleLeftLabel.normal.textColor = textColor;
                    GUIMain._middleLeftLabel.fontStyle = fontStyle;
                }
            }

            return true;
        }

        return false;
    }

    #endregion
}
