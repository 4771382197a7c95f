/*
 * Shows modal tip popups from a queue of PopupInfo records, each with zero, one or two buttons.
 * addPopup either overwrites the head entry when it is REPLACEABLE or appends to the queue, then
 * setPopup freezes the rest of the GUI and arms an auto-dismiss timer when the head has no
 * buttons. Only the head entry is drawn and acted on. A button press asks its PopupHandler whether
 * to close, and removePopup drops the entry and either shows the next one or unfreezes the GUI.
 * Update counts the timer down each frame and removes the head when it runs out.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Record for one queued popup; Create sets _dismissTime according to the popup type.
/// </summary>
public class PopupInfo
{
    public PopupHandler _handler;
    public string _popupId;
    public string _tips;
    public PopupType _popupType;
    public PopupButtonType _btnType1;
    public PopupButtonType _btnType2;
    public float _dismissTime;

    public PopupInfo()
    {
    }

    /// <summary>
    /// The dismissTime argument is kept only when popupTyle has the AUTO_CANCEL bit set; otherwise
    /// -1 is stored, which setPopup copies as no running timer. Even a kept time is used only when
    /// both buttons are NONE.
    /// </summary>
    public static PopupInfo Create(PopupHandler handler, string popupId, string tips, PopupType popupTyle = PopupType.MANUAL_CANCEL, PopupButtonType btn1 = PopupButtonType.NONE, PopupButtonType btn2 = PopupButtonType.NONE, float dismissTime = 1.0f)
    {
        float dt = ((popupTyle & PopupType.AUTO_CANCEL) > 0) ? dismissTime : -1;
        return new PopupInfo()
        {
            _handler = handler,
            _popupId = popupId,
            _tips = tips,
            _popupType = popupTyle,
            _btnType1 = btn1,
            _btnType2 = btn2,
            _dismissTime = dt,
        };
    }
}

public class GUIPopupStateHandler : GUIStateHandler
{
    private static GUIPopupStateHandler _instance;

    /// <summary>
    /// Normal and pressed textures for the first button, then normal and pressed for the second;
    /// filled by the btnTextureList branch, so the buttons use the textures from its most recent
    /// draw.
    /// </summary>
    private Texture2D[] _btnTextureList;

    /// <summary>
    /// Pending popups; index 0 is the one shown and the one every button, tap and timer acts on.
    /// </summary>
    private List<PopupInfo> _popupInfoList;

    /// <summary>
    /// Seconds left before the head popup auto-dismisses; any value not above 0 means no timer is
    /// running.
    /// </summary>
    private float _dismissTime = -1;

    void Awake()
    {
        if (GUIPopupStateHandler._instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        GUIPopupStateHandler._instance = this;
    }

    void OnDestroy()
    {
        if (GUIPopupStateHandler._instance == this)
        {
            GUIPopupStateHandler._instance = null;
        }
    }

    public static GUIPopupStateHandler Instance
    {
        get
        {
            return GUIPopupStateHandler._instance;
        }
    }

    /// <summary>
    /// Subtracts frame time each frame; removal happens on the frame the value drops below 0, so
    /// 1.0 seconds at 60 fps lasts about 60 frames.
    /// </summary>
    void Update()
    {
        if (this._dismissTime > 0)
        {
            this._dismissTime -= Time.deltaTime;
            if (this._dismissTime < 0)
            {
                this.removePopup();
            }
        }
    }

    /// <summary>
    /// The list is created here rather than in Awake, so every method except hasPopup needs init to
    /// have run before it touches _popupInfoList.
    /// </summary>
    public override void init()
    {
        this._btnTextureList = new Texture2D[4];
        this._popupInfoList = new List<PopupInfo>();
    }

    public bool hasPopup()
    {
        return (this._popupInfoList != null && this._popupInfoList.Count > 0);
    }

    public override string getName()
    {
        return "Popup";
    }

    /// <summary>
    /// Maps the pressed popupTips button to a PopupButtonType of the head popup: btn1 and btn2 both
    /// give _btnType1, since btn1 is drawn only for two-button popups and btn2 only for one-button
    /// ones, and btn3 gives _btnType2. The popup closes when it has no handler or the handler
    /// returns true; returning false keeps it open.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        if (componentGroupName == "popupTips")
        {
            PopupButtonType btnType = PopupButtonType.NONE;
            PopupInfo popupInfo = (this._popupInfoList.Count > 0) ? this._popupInfoList[0] : null;
            if (popupInfo != null)
            {
                if (componentName == "btn1")
                {
                    btnType = popupInfo._btnType1;
                }
                else if (componentName == "btn2")
                {
                    btnType = popupInfo._btnType1;
                }
                else if (componentName == "btn3")
                {
                    btnType = popupInfo._btnType2;
                }
                if (btnType != PopupButtonType.NONE)
                {
                    if (popupInfo._handler == null || popupInfo._handler.onPopupButtonPressed(popupInfo._popupId, btnType))
                    {
                        this.removePopup();
                    }
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Draws the popupBg and popupTips groups from the head entry; when the queue is empty the
    /// popupTips branch unfreezes the GUI and draws nothing.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        Rect rect = component._rect;
        if (componentGroupName == "popupBg")
        {
            if (componentName == "bg")
            {
                GUI.DrawTexture(rect, component._texture2DList[1]);
                return true;
            }
        }
        else if (componentGroupName == "popupTips")
        {
            PopupInfo popupInfo = (this._popupInfoList.Count > 0) ? this._popupInfoList[0] : null;
            if (popupInfo == null)
            {
                setPopup(false);
                return true;
            }
            if (componentName == "scaleBg")
            {
                Texture2D texture = component._texture2DList[1];
                GUIMain.Instance.drawScaleTexture(rect, texture);
                // a MANUAL_CANCEL popup without buttons closes on a tap on it
                if (popupInfo._popupType == PopupType.MANUAL_CANCEL && popupInfo._btnType1 == PopupButtonType.NONE && GUIMain.Instance.drawDummyButton(rect))
                {
                    this.removePopup();
                }
                return true;
            }
            else if (componentName == "tips")
            {
                if (popupInfo._tips != null)
                {
                    GUI.Label(rect, popupInfo._tips);
                }
                return true;
            }
            else if (componentName == "btnTextureList")
            {
                // A PopupButtonType value n picks textures 2(n - 1) and 2(n - 1) + 1 from the
                // component's list, e.g. type 2 uses textures 2 and 3.
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 != PopupButtonType.NONE)
                {
                    int index = ((int)popupInfo._btnType1) - 1;
                    this._btnTextureList[0] = component._texture2DList[index * 2];
                    this._btnTextureList[1] = component._texture2DList[index * 2 + 1];
                    index = ((int)popupInfo._btnType2) - 1;
                    this._btnTextureList[2] = component._texture2DList[index * 2];
                    this._btnTextureList[3] = component._texture2DList[index * 2 + 1];
                }
                else if (popupInfo._btnType1 != PopupButtonType.NONE)
                {
                    int index = ((int)popupInfo._btnType1) - 1;
                    this._btnTextureList[0] = component._texture2DList[index * 2];
                    this._btnTextureList[1] = component._texture2DList[index * 2 + 1];
                    this._btnTextureList[2] = null;
                    this._btnTextureList[3] = null;
                }
                else
                {
                    this._btnTextureList[0] = null;
                    this._btnTextureList[1] = null;
                    this._btnTextureList[2] = null;
                    this._btnTextureList[3] = null;
                }
                return true;
            }
            else if (componentName == "btn1")
            {
                // The two-button layout uses btn1 and btn3, and the one-button layout uses btn2
                // alone, so exactly one layout is drawn per popup.
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 != PopupButtonType.NONE)
                {
                    GUIStyle style = GUIMain.Instance.getGUIStyle();
                    style.normal.background = this._btnTextureList[0];
                    style.active.background = this._btnTextureList[1];
                    if (GUI.Button(rect, "", style))
                    {
                        GUIMain.Instance.playButtonSound();
                        this.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                }
                return true;
            }
            else if (componentName == "btn2")
            {
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 == PopupButtonType.NONE)
                {
                    GUIStyle style = GUIMain.Instance.getGUIStyle();
                    style.normal.background = this._btnTextureList[0];
                    style.active.background = this._btnTextureList[1];
                    if (GUI.Button(rect, "", style))
                    {
                        GUIMain.Instance.playButtonSound();
                        this.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                }
                return true;
            }
            else if (componentName == "btn3")
            {
                if (popupInfo._btnType1 != PopupButtonType.NONE && popupInfo._btnType2 != PopupButtonType.NONE)
                {
                    GUIStyle style = GUIMain.Instance.getGUIStyle();
                    style.normal.background = this._btnTextureList[2];
                    style.active.background = this._btnTextureList[3];
                    if (GUI.Button(rect, "", style))
                    {
                        GUIMain.Instance.playButtonSound();
                        this.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True freezes everything except this group and arms the timer only for a buttonless head
    /// popup, otherwise clearing it; false just unfreezes. With an empty queue, true does nothing.
    /// </summary>
    private void setPopup(bool flag)
    {
        if (flag)
        {
            if (this._popupInfoList.Count > 0)
            {
                GUIMain.Instance.setNonFreezableComponentGroup(this.getName());
                GUIMain.Instance.setFreezeGUI(true);
                if (this._popupInfoList[0]._btnType1 == PopupButtonType.NONE && this._popupInfoList[0]._btnType2 == PopupButtonType.NONE)
                {
                    this._dismissTime = this._popupInfoList[0]._dismissTime;
                }
                else
                {
                    this._dismissTime = -1;
                }
            }
        }
        else
        {
            GUIMain.Instance.setFreezeGUI(false);
        }
    }

    /// <summary>
    /// With no id, removes the head; with an id, removes the first entry whose id matches and
    /// clears the timer if that entry was the head. Afterwards the new head, if any, is shown with
    /// its timer rearmed; otherwise the GUI unfreezes.
    /// </summary>
    public void removePopup(string popupId = null)
    {
        if (popupId == null && this._popupInfoList.Count > 0)
        {
            this._popupInfoList.RemoveAt(0);
        }
        else
        {
            foreach (PopupInfo info in this._popupInfoList)
            {
                if (info._popupId == popupId)
                {
                    if (info == this._popupInfoList[0])
                    {
                        this._dismissTime = -1;
                    }
                    this._popupInfoList.Remove(info);
                    // Leaving the loop right after Remove keeps the foreach from continuing over
                    // the modified list.
                    break;
                }
            }
        }
        if (this._popupInfoList.Count > 0)
        {
            this.setPopup(true);
        }
        else
        {
            this.setPopup(false);
        }
    }

    /// <summary>
    /// True when the queue is empty or its head is REPLACEABLE, the two cases where addPopup shows
    /// the new popup at once instead of queuing it behind another.
    /// </summary>
    public bool canReplacePopup()
    {
        if (this._popupInfoList.Count > 0 && (this._popupInfoList[0]._popupType & PopupType.REPLACEABLE) > 0)
        {
            return true;
        }
        return this._popupInfoList.Count == 0;
    }

    /// <summary>
    /// A REPLACEABLE head is overwritten in place, so it is not shown again and its handler is
    /// never called; otherwise the new popup waits at the tail. setPopup then re-reads the head,
    /// which also restarts the timer of a buttonless head that was already showing.
    /// </summary>
    public void addPopup(PopupInfo popupInfo)
    {
        if (this._popupInfoList.Count > 0 && (this._popupInfoList[0]._popupType & PopupType.REPLACEABLE) > 0)
        {
            this._popupInfoList[0] = popupInfo;
        }
        else
        {
            this._popupInfoList.Add(popupInfo);
        }
        this.setPopup(true);
    }
}
