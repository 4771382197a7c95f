/*
 * Walks the player through one item-mall purchase in three presses: the shop button in the menu,
 * the item tab, then the buy button on one item's row. onButtonPressed advances _tutorSubStep on
 * each expected press. onDummyDrawComponent reads the same state on every draw and redraws and
 * highlights only the control the player should press next. In online mode the purchase finishes
 * the tutorial only when the buyItemmall event reports success. For that reason enterState and
 * leaveState must stay paired, so the handler is added and removed exactly once.
 */
using UnityEngine;

public class GUITutorBuyItemmallStateHandler : GUITutorBaseHandler
{
    GUIMain.GUIComponentGroup _menu;
    GUIMain.GUIComponent      _btnShangCheng;

    GUIMain.GUIComponentGroup _shangChengRad;
    GUIMain.GUIComponent      _radItem;

    GUIMain.GUIComponentGroup _shangChengScroll;
    GUIMain.GUIComponent      _btnBuy;

    /// <summary>
    /// Set on the first online buy press and cleared by buyItemmallResult; while it is set, further
    /// buy presses fall through to the final return true.
    /// </summary>
    bool _waitServerResult = false;

    public enum TutorState
    {
        BUY_ITEM,
    }

    public GUITutorBuyItemmallStateHandler() : base()
    {
    }

    public override string getName()
    {
        return "TutorBuyItemmallState";
    }

    public override void init()
    {
        _menu             = GUIMain.Instance.getGUIComponentGroup("menu");
        _btnShangCheng    = GUIMain.Instance.getGUIComponent(_menu, "btnShangCheng");

        _shangChengRad    = GUIMain.Instance.getGUIComponentGroup("shangChengRad");
        _radItem          = GUIMain.Instance.getGUIComponent(_shangChengRad, "radItem");

        _shangChengScroll = GUIMain.Instance.getGUIComponentGroup("shangChengScroll");
        _btnBuy           = GUIMain.Instance.getGUIComponent(_shangChengScroll, "btnBuy");
    }

    public override void enterState(EnterStateParam param)
    {
        setTutorState((int)TutorState.BUY_ITEM);

        GameConnectionEvent.Instance.buyItemmallEvent += buyItemmallResult;
    }

    public override void leaveState()
    {
        // Removes the handler added in enterState; without it the handler would stay on the event
        // after the tutorial ends, and entering again would add it a second time.
        GameConnectionEvent.Instance.buyItemmallEvent -= buyItemmallResult;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName  = component._name;

        if (groupName == "menu")
        {
            if (compName == "btnShangCheng")
            {
                // Only sub-step 0 accepts this press; at any other sub-step it returns true like
                // an untutored press.
                if (_tutorState == (int)TutorState.BUY_ITEM && _tutorSubStep == 0)
                {
                    // next state
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "shangChengRad")
        {
            if (compName == "radItem")
            {
                if (_tutorState == (int)TutorState.BUY_ITEM && _tutorSubStep == 1)
                {
                    // next state
                    nextTutorSubStep();
                    return false;
                }
            }
        }
        else if (groupName == "shangChengScroll")
        {
            // The buy button is not gated by state or sub-step, so it reacts whenever a press in
            // this group reaches here.
            if (compName == "btnBuy")
            {
                // singleplayer
                if (!GameConfig.OnlineMode)
                {
                    GUIShangChengStateHandler._tutorForceIgnoreBuyConfirm = true;

                    GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.BUY_ITEMMALL, true);
                    nextTutorSubStep();
                    return false;
                }
                // online mode
                else
                {
                    // Online, only the flags are set here and the sub-step is not advanced;
                    // completion waits for buyItemmallResult.
                    if (!_waitServerResult)
                    {
                        GUIShangChengStateHandler._tutorForceIgnoreBuyConfirm = true;

                        _waitServerResult = true;
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // By their use below, the first texture is the highlight and the second the tips
        // background, so the component needs at least two textures.
        Texture2D bgLight = component._texture2DList[0];
        Texture2D bg      = component._texture2DList[1];

        if (_tutorState == (int)TutorState.BUY_ITEM)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_menu._groupRect);

                GUIMain.Instance.drawGUIComponent(_menu, 0, _btnShangCheng, 0);
                drawBlinkTexture(_btnShangCheng._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 21), bg);
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_shangChengRad._groupRect);

                GUIMain.Instance.drawGUIComponent(_shangChengRad, 0, _radItem, 0);
                drawBlinkTexture(_radItem._rect, bgLight);

                GUI.EndGroup();
            }
            else if ((_tutorSubStep == 2) || (_tutorSubStep == 3) || (_tutorSubStep == 4))
            {
                var shangChengState = (GUIShangChengStateHandler)GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(gameObject);
                if (shangChengState != null)
                {
                    // While the item is not found (-1), nothing is drawn for this step and the
                    // sub-step is left unchanged, so sub-step 2 retries the scroll on the next
                    // draw.
                    int slotIndex = shangChengState.findItemmallSlotIndex(4001);
                    if (slotIndex != -1)
                    {
                        // Items sit two per row. Slot 5 gives column 1, row 2, so the highlight
                        // below moves right by one _item2DeltaX and down by two _nextItemDeltaY.
                        int colIndex = slotIndex % 2;
                        int rowIndex = slotIndex / 2;

                        if (_tutorSubStep == 2)
                        {
                            shangChengState.scrollPos(rowIndex);
                        }

                        // Forcing 3 makes scrollPos run only on the first draw that finds the
                        // item; a sub-step of 4 is also set back to 3 here.
                        _tutorSubStep = 3;

                        GUI.BeginGroup(_shangChengRad._groupRect);
                        GUIMain.Instance.drawGUIComponent(_shangChengRad, 0, _radItem, 0);
                        GUI.EndGroup();

                        GUI.BeginGroup(_shangChengScroll._groupRect);
                        // tutorDrawComponent is called with the slot before the row's components
                        // are drawn and with -1 after them, so the two calls stay paired.
                        shangChengState.tutorDrawComponent(slotIndex);
                        for (int i = 0; i < _shangChengScroll._guiComponentList.Length; ++i)
                        {
                            GUIMain.Instance.drawGUIComponent(_shangChengScroll, rowIndex, _shangChengScroll._guiComponentList[i], i);
                        }
                        shangChengState.tutorDrawComponent(-1);

                        Rect rect = _btnBuy._rect;
                        rect.x += colIndex * shangChengState._item2DeltaX;
                        rect.y += rowIndex * _shangChengScroll._listItemDetail._nextItemDeltaY;

                        drawBlinkTexture(rect, bgLight);

                        GUI.EndGroup();
                    }
                }
            }
        }

        if ((_enableDummyButtonNextState) || (_enableDummyButtonNextSubStep))
        {
            drawDummyButton(_screenRect, string.Empty);
        }

        updatePending();

        return true;
    }

    /// <summary>
    /// Always clears the wait flag, so after a failed purchase the player can press buy again. It
    /// finishes the tutorial only on success while still in BUY_ITEM.
    /// </summary>
    public void buyItemmallResult(bool result, string statusCode, GameBuyItemmallData buyItemmallData)
    {
        _waitServerResult = false;

        if (result && _tutorState == (int)TutorState.BUY_ITEM)
        {
            GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.BUY_ITEMMALL, true);
        }
    }
}
