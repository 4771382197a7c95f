/*
 * Shows the message screen with three tabs, SYSTEM, VERSUS and BACKING, each drawn as a scrollable
 * list inside the "msg" component. System messages are read from the connection data pool in init.
 * Versus and backing messages arrive through the connection event's processMessageFlagEvent, which
 * the handler subscribes to in enterState and unsubscribes from in leaveState. System lines may
 * carry [color#hex]...[/color] or [url#target]...[/url] tags; these are split with regular
 * expressions and drawn piece by piece along the line, with the url text clickable. All tabs share
 * one scroll position, which is reset whenever the tab changes.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

public class GUIXiaoXiStateHandler : GUIStateHandler
{
    /// <summary>
    /// Selected tab; picks which message list onDummyDrawComponent draws.
    /// </summary>
    public enum Mode
    {
        SYSTEM,
        VERSUS,
        BACKING,
    }

    /// <summary>
    /// Built from the pool in init; it stays null when the pool has no system data, and the system
    /// tab then draws nothing.
    /// </summary>
    private SystemMessage _systemMessage = null;
    /// <summary>
    /// Replaced only by onProcessMessageFlag; a reply without versus data leaves any earlier value
    /// in place.
    /// </summary>
    private VersusMessage _versusMessage = null;
    private BackingMessage _backingMessage = null;
    private Mode _selectedMode;
    /// <summary>
    /// One scroll offset for every tab, reset on a tab change and rebuilt from the group's
    /// _scrolledY on each draw.
    /// </summary>
    private Vector2 _serverMsgScrollPos = Vector2.zero;

    /// <summary>
    /// True until the first enterState, which asks for the default message load.
    /// </summary>
    private bool _fisrtEnterStateFlag = true;

    #region implements GUIStateHandler
    public override string getName()
    {
        return "XiaoXi";
    }

    /// <summary>
    /// Offline there is no versus tab, so its radio button is hidden. The system tab is selected by
    /// default.
    /// </summary>
    public override void init()
    {
        if(!GameConfig.OnlineMode)
        {
            GUIMain.GUIComponentGroup groupXiaoXiA = GUIMain.Instance.getGUIComponentGroup("xiaoXiA");
            GUIMain.GUIComponent radVersus = GUIMain.Instance.getGUIComponent(groupXiaoXiA, "radVersus");
            radVersus._visible = false;
        }

        GameSystemMessageData systemMessage = GameConnectionDataPool.Instance._systemMessageData;

        if(null != systemMessage)
        {
            _systemMessage = SystemMessage.CreateNew(systemMessage);
        }

        _selectedMode = Mode.SYSTEM;
    }

    /// <summary>
    /// Subscribes before requesting messages so the reply is caught. The request is sent on the
    /// first entry with loadDefault set, and afterward only when
    /// Inventory.mainInstance.MessageFlagXiaoXi is set.
    /// </summary>
    public override void enterState(EnterStateParam param)
    {
        setGameConnectionEventHandler(true);

        if(_fisrtEnterStateFlag || Inventory.mainInstance.MessageFlagXiaoXi)
        {
            processMessageFlag(_fisrtEnterStateFlag);
            _fisrtEnterStateFlag = false;
        }
    }

    /// <summary>
    /// Adds or removes onProcessMessageFlag on the connection event; offline, or without a
    /// connection event, it does nothing. Each enterState adds the handler once and leaveState
    /// removes it, so the two must stay paired or the callback would be registered more than once.
    /// </summary>
    private void setGameConnectionEventHandler(bool flag)
    {
        if(!GameConfig.OnlineMode)
        {
            return;
        }

        if(null == GameConnectionEvent.Instance)
        {
            return;
        }

        if(flag)
        {
            GameConnectionEvent.Instance.processMessageFlagEvent += onProcessMessageFlag;
        }
        else
        {
            GameConnectionEvent.Instance.processMessageFlagEvent -= onProcessMessageFlag;
        }
    }

    public override void leaveState()
    {
        setGameConnectionEventHandler(false);
    }

    /// <summary>
    /// Each radio button switches the tab and resets the shared scroll offset; returns true only
    /// for these three buttons.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;

        if(componentGroupName == "xiaoXiA")
        {
            if(componentName == "radSystem")
            {
                _serverMsgScrollPos = Vector2.zero;
                _selectedMode = Mode.SYSTEM;
                return true;
            }
            else if(componentName == "radVersus")
            {
                _serverMsgScrollPos = Vector2.zero;
                _selectedMode = Mode.VERSUS;
                return true;
            }
            else if(componentName == "radBacking")
            {
                _serverMsgScrollPos = Vector2.zero;
                _selectedMode = Mode.BACKING;
                return true;
            }
        }

        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        Rect componentRect = component._rect;

        if(componentGroupName == "xiaoXiA")
        {
            // The forum button is drawn and clickable only for one Android pay method, and the
            // link opens only when the entry for the current server is not null. The component is
            // reported as handled either way, so nothing else draws it.
            if (componentName == "btn360Forum")
            {
                if (ItemMallManager.AndroidPayMethod.PAY_360 == GameConfig.androidPayMethod)
                {
                    GUI.DrawTexture(componentRect, component._texture2DList[1]);
                    if(GUIMain.Instance.drawDummyButton(componentRect) && null != GameConfig.DiscussLink[(int)GameConfig.GameServerID])
                    {
                        Application.OpenURL(GameConfig.DiscussLink[(int)GameConfig.GameServerID]);
                    }
                }

                return true;
            }
        }
        else if(componentGroupName == "xiaoXiScroll")
        {
            if(componentName == "msg")
            {
                if(Mode.SYSTEM == _selectedMode)
                {
                    if(null != _systemMessage)
                    {
                        // System lines are 29 pixels each. With 10 lines the content is 290 high,
                        // or 335 with the margin, and the scroll area is the larger of that and
                        // the group height.
                        int fontHeight = 29;
                        int scrollHeight = _systemMessage._msg.Count * fontHeight;

                        int scrollHeightIncludeMargin = scrollHeight + 45;
                        float groupHeight = Mathf.Max(componentGroup._groupRect.height, scrollHeightIncludeMargin);

                        Rect scrollRect = new Rect(componentRect.x, componentRect.y, componentRect.width, groupHeight);

                        // The shared _scrolledY is clamped to the scrollable range, here measured
                        // against the component height, and then copied into the position passed
                        // to BeginScrollView.
                        componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0f, groupHeight - componentRect.height);
                        _serverMsgScrollPos.x = 0;
                        _serverMsgScrollPos.y = componentGroup._listItemDetail._scrolledY;

                        _serverMsgScrollPos = GUI.BeginScrollView(componentRect, _serverMsgScrollPos, scrollRect);

                        // The background covers every line plus 40 pixels and is 20 pixels
                        // narrower than the component.
                        Rect msgRect = new Rect(componentRect.x, componentRect.y, componentRect.width - 20, scrollHeight + 40);
                        GUIMain.Instance.drawScaleTexture(msgRect, component._texture2DList[1]);

                        // The label style is reached through GUIMain and used by other code, so
                        // its color is switched to black here and restored after the loop.
                        Color savedTextColor = GUIMain._upperLeftLabel.normal.textColor;
                        GUIMain._upperLeftLabel.normal.textColor = Color.black;

                        GUIContent tempContent = new GUIContent();

                        // Each pattern has four capture groups: the whole opening tag, its value
                        // (hex color or url target), the inner text and the closing tag.
                        // Regex.Split puts captured groups into its result, so each match adds
                        // four entries after the text that precedes it.
                        string colorPattern = @"(\[color#([0-9a-fA-F]+)\])([^\[]*)(\[/color\])";
                        string urlPattern = @"(\[url#([^\]]+)\])([^\[]*)(\[/url\])";

                        Regex colorRegex = new Regex(colorPattern);
                        Regex urlRegex = new Regex(urlPattern);

                        Vector2 tempCalcResult = Vector2.zero;

                        for(int i = 0; i < _systemMessage._msg.Count; i++)
                        {
                            string msg = _systemMessage._msg[i];

                            // Lines start 20 pixels in and 20 down, one font height apart; x
                            // advances as each piece is drawn.
                            Rect msgLineRect = new Rect(componentRect.x + 20, componentRect.y + i * fontHeight + 20, componentRect.width, fontHeight);

                            // Color tags are tested first, so a line with both kinds has only its
                            // color tags parsed, and its url tags are drawn as plain text.
                            if(colorRegex.IsMatch(msg))
                            {
                                // For "a[color#ff0000]b[/color]c" the split is ["a",
                                // "[color#ff0000]", "ff0000", "b", "[/color]", "c"], so stepping
                                // by 5 lands on plain text at j, the color at j+2 and the colored
                                // text at j+3.
                                string[] tempMsgSplit = colorRegex.Split(msg);
                                int len = tempMsgSplit.Length;
                                int step = 5;

                                for(int j = 0; j < len; j += step)
                                {
                                    if(tempMsgSplit[j].Length > 0)
                                    {
                                        tempContent.text = tempMsgSplit[j];
                                        tempCalcResult = GUIMain._upperLeftLabel.CalcSize(tempContent);

                                        GUI.Label(msgLineRect, tempMsgSplit[j], GUIMain._upperLeftLabel);
                                        // Each piece is placed right after the previous one, using
                                        // its measured width.
                                        msgLineRect.x += tempCalcResult.x;
                                    }

                                    if(j + 2 < len && tempMsgSplit[j + 2].Length > 0)
                                    {
                                        GUIMain._upperLeftLabel.normal.textColor = colorFromHex(tempMsgSplit[j + 2]);
                                    }

                                    if(j + 3 < len && tempMsgSplit[j + 3].Length > 0)
                                    {
                                        tempContent.text = tempMsgSplit[j + 3];
                                        tempCalcResult = GUIMain._upperLeftLabel.CalcSize(tempContent);

                                        GUI.Label(msgLineRect, tempMsgSplit[j + 3], GUIMain._upperLeftLabel);
                                        msgLineRect.x += tempCalcResult.x;
                                    }

                                    // The color resets to black after each tagged span so it does
                                    // not carry into the next plain text.
                                    GUIMain._upperLeftLabel.normal.textColor = Color.black;
                                }
                            }
                            else if(urlRegex.IsMatch(msg))
                            {
                                string[] tempMsgSplit = urlRegex.Split(msg);
                                int len = tempMsgSplit.Length;
                                int step = 5;

                                for(int j = 0; j < len; j += step)
                                {
                                    if(tempMsgSplit[j].Length > 0)
                                    {
                                        tempContent.text = tempMsgSplit[j];
                                        tempCalcResult = GUIMain._upperLeftLabel.CalcSize(tempContent);

                                        GUI.Label(msgLineRect, tempMsgSplit[j], GUIMain._upperLeftLabel);
                                        msgLineRect.x += tempCalcResult.x;
                                    }

                                    if(j + 2 < len && tempMsgSplit[j + 2].Length > 0)
                                    {
                                    }

                                    if(j + 3 < len && tempMsgSplit[j + 3].Length > 0)
                                    {
                                        // The underline is a run of underscores about as wide as
                                        // the link text: for text 120 wide and an underscore 8
                                        // wide, (int)(15 + 0.5) gives 15 underscores, capped at
                                        // the length of the long string.
                                        string urlUnderline = "_";
                                        string urlLongUnderline = "_____________________________________________________";
                                        tempContent.text = urlUnderline;
                                        Vector2 unitSize = GUIMain._upperLeftLabel.CalcSize(tempContent);

                                        tempContent.text = tempMsgSplit[j + 3];
                                        tempCalcResult = GUIMain._upperLeftLabel.CalcSize(tempContent);

                                        GUI.Label(msgLineRect, urlLongUnderline.Substring(0, Mathf.Min(urlLongUnderline.Length, (int)(tempCalcResult.x / unitSize.x + 0.5f))), GUIMain._upperLeftLabel);

                                        // The link text is drawn in red over the underline. Only
                                        // its measured box is clickable, and a click opens the
                                        // target captured in group two.
                                        GUIMain._upperLeftLabel.normal.textColor = Color.red;
                                        GUI.Label(msgLineRect, tempMsgSplit[j + 3], GUIMain._upperLeftLabel);

                                        Rect tempHitResult = msgLineRect;
                                        tempHitResult.width = tempCalcResult.x;
                                        tempHitResult.height = tempCalcResult.y;

                                        if(GUIMain.Instance.drawDummyButton(tempHitResult))
                                        {
                                            Application.OpenURL(tempMsgSplit[j + 2]);
                                        }

                                        msgLineRect.x += tempCalcResult.x;
                                    }

                                    GUIMain._upperLeftLabel.normal.textColor = Color.black;
                                }
                            }
                            else
                            {
                                // Untagged lines are drawn whole.
                                GUI.Label(msgLineRect, msg, GUIMain._upperLeftLabel);
                            }
                        }

                        GUIMain._upperLeftLabel.normal.textColor = savedTextColor;

                        GUI.EndScrollView();
                    }
                }
                else if(Mode.VERSUS == _selectedMode)
                {
                    if(null != _versusMessage)
                    {
                        // Versus entries use fixed 130-pixel rows: a 120-high background and a
                        // text box inset 20 pixels.
                        float scrollHeight = _versusMessage._msg.Count * 130;
                        float groupHeight = Mathf.Max(componentGroup._groupRect.height, scrollHeight);

                        Rect scrollRect = new Rect(componentRect.x, componentRect.y, componentRect.width, groupHeight);

                        // Unlike the system tab, the scroll range here is measured against the
                        // group height.
                        componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0f, groupHeight - componentGroup._groupRect.height);
                        _serverMsgScrollPos.x = 0;
                        _serverMsgScrollPos.y = componentGroup._listItemDetail._scrolledY;

                        _serverMsgScrollPos = GUI.BeginScrollView(componentRect, _serverMsgScrollPos, scrollRect, true, true);

                        for(int i = 0; i < _versusMessage._msg.Count; i++)
                        {
                            Rect msgRect = new Rect(componentRect.x, componentRect.y + i * 130, componentRect.width - 20, 120);
                            GUIMain.Instance.drawScaleTexture(msgRect, component._texture2DList[1]);

                            Rect msgTextRect = new Rect(componentRect.x + 20, componentRect.y + i * 130 + 20, componentRect.width - 20, 110);
                            GUI.Label(msgTextRect, _versusMessage._msg[i], GUIMain._middleLeftLabel);
                        }

                        GUI.EndScrollView();
                    }
                }
                else if(Mode.BACKING == _selectedMode)
                {
                    if(null != _backingMessage)
                    {
                        float scrollHeight = _backingMessage._msg.Count * 130;
                        // The backing tab's minimum content height is half the group height minus
                        // 5, not the full group height.
                        float groupHeight = Mathf.Max(componentGroup._groupRect.height / 2f - 5f, scrollHeight);

                        Rect scrollRect = new Rect(componentRect.x, componentRect.y, componentRect.width, groupHeight);

                        componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0f, groupHeight - componentGroup._groupRect.height);
                        _serverMsgScrollPos.x = 0;
                        _serverMsgScrollPos.y = componentGroup._listItemDetail._scrolledY;

                        _serverMsgScrollPos = GUI.BeginScrollView(componentRect, _serverMsgScrollPos, scrollRect, true, true);

                        for(int i = 0; i < _backingMessage._msg.Count; i++)
                        {
                            Rect msgRect = new Rect(componentRect.x, componentRect.y + i * 130, componentRect.width - 20, 120);
                            GUIMain.Instance.drawScaleTexture(msgRect, component._texture2DList[1]);

                            Rect msgTextRect = new Rect(componentRect.x + 20, componentRect.y + i * 130 + 20, componentRect.width - 20, 110);
                            GUI.Label(msgTextRect, _backingMessage._msg[i], GUIMain._middleLeftLabel);
                        }

                        GUI.EndScrollView();
                    }
                }

                return true;
            }
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Handles processMessageFlagEvent. Both pool entries are cleared first, so a failed reply
    /// leaves them null. The local message objects are replaced only when the reply carries data
    /// for them; otherwise the earlier ones keep showing.
    /// </summary>
    private void onProcessMessageFlag(bool result, Dictionary<string, GameConnectionData> processMessageFlagDataList)
    {
        GameConnectionDataPool.Instance._versusMessageData = null;
        GameConnectionDataPool.Instance._backingMessageData = null;

        if(result)
        {
            // A missing key gives null instead of throwing; an entry under this key is cast to the
            // versus data type.
            GameVersusMessageData versusMessage = processMessageFlagDataList.ContainsKey("versusMessage") ? (GameVersusMessageData)processMessageFlagDataList["versusMessage"] : null;
            GameConnectionDataPool.Instance._versusMessageData = versusMessage;

            if(null != versusMessage)
            {
                _versusMessage = VersusMessage.CreateNew(versusMessage);
            }

            GameBackingMessageData backingMessage = processMessageFlagDataList.ContainsKey("backingMessage") ? (GameBackingMessageData)processMessageFlagDataList["backingMessage"] : null;
            GameConnectionDataPool.Instance._backingMessageData = backingMessage;

            if(null != backingMessage)
            {
                _backingMessage = BackingMessage.CreateNew(backingMessage);
            }
        }
    }

    /// <summary>
    /// Online it sends GameProcessMessageFlagCmd with loadDefault as 1 or 0. Offline it does
    /// nothing, so the versus and backing lists stay null.
    /// </summary>
    private void processMessageFlag(bool loadDefault)
    {
        if(GameConfig.OnlineMode)
        {
            GameProcessMessageFlagCmd gameCmd = new GameProcessMessageFlagCmd();
            gameCmd._loadDefault = loadDefault ? 1 : 0;
            GameConnectionEvent.Instance.excuteCmd(gameCmd);
        }
        else
        {
        }
    }

    /// <summary>
    /// Turns each pair of hex digits into one channel from 0 to 1, in red, green, blue, alpha
    /// order; alpha stays 1 when only six digits are given. For example, "ff8000" gives 255/255,
    /// 128/255, 0 and 1.
    /// </summary>
    private Color colorFromHex(string hexString)
    {
        string tempHexString = hexString.ToLower();
        int hex = 0, ccode = 0;
        float[] cvalue = new float[] { 0, 0, 0, 1 };
        for(int i = 0; i < tempHexString.Length; i += 2)
        {
            ccode = System.Convert.ToInt32(tempHexString.Substring(i, 2), 16);
            cvalue[i / 2] = ccode / 255.0f;
        }
        return new Color(cvalue[0], cvalue[1], cvalue[2], cvalue[3]);
    }
}
