/*
 * Drives a tutorial for the up-level flow on the qiangFa screens. It is a state machine held in
 * _tutorState and _tutorSubStep: pressing the highlighted control advances it, and each frame
 * redraws only that control with a blinking texture and a tip text. The press handlers compare
 * group and component names against the current state and sub-step. init must run first because it
 * caches every reference the handlers use. The final btnUpLevel press finishes the tutorial at
 * once when offline. When online it waits for qiangFaUpLevelEvent, which enterState subscribes to
 * and leaveState removes.
 */
using UnityEngine;

public class GUITutorUpLevelStateHandler : GUITutorBaseHandler
{
    /// <summary>
    /// Stored as an int in _tutorState. Within this class, the only call that can move it to JI_SI
    /// is the nextTutorState made on a btnQiangHua press.
    /// </summary>
    public enum TutorState
    {
        SELECT_QIANG_FA_CARD,
        JI_SI,
    }

    /// <summary>
    /// Filled once by init and read by the draw and press handlers. A group reference is needed
    /// both to open its _groupRect and to draw its members inside it.
    /// </summary>
    private GUIMain.GUIComponentGroup _menu;
    private GUIMain.GUIComponent _btnQiangFa;

    private GUIMain.GUIComponentGroup _qiangFaLeftPanelMenu;
    private GUIMain.GUIComponent _btnWuQi;

    private GUIMain.GUIComponentGroup _cangKuScrollList;
    private GUIMain.GUIComponent _btnQiangHua;

    /// <summary>
    /// Holds the controls of JI_SI sub-steps 0, 1 and 5. _radHighCuiLian is only disabled and is
    /// never highlighted.
    /// </summary>
    private GUIMain.GUIComponentGroup _qiangFaShengJi;
    private GUIMain.GUIComponent _btnChooseCard;
    private GUIMain.GUIComponent _radNormalCuiLian;
    private GUIMain.GUIComponent _radHighCuiLian;
    private GUIMain.GUIComponent _btnUpLevel;

    /// <summary>
    /// _desc is shown in JI_SI sub-step 3 and _btnConfirm in sub-step 4.
    /// </summary>
    private GUIMain.GUIComponentGroup _jiSiA;
    private GUIMain.GUIComponent _btnConfirm;
    private GUIMain.GUIComponent _desc;

    /// <summary>
    /// _jiSiScrollListBg is the blink target of JI_SI sub-step 2, drawn on list row 0.
    /// </summary>
    private GUIMain.GUIComponentGroup _jiSiScrollList;
    private GUIMain.GUIComponent _jiSiScrollListBg;

    /// <summary>
    /// Set by the first online btnUpLevel press at sub-step 5 and cleared by upLevelResult. While
    /// it is set, further btnUpLevel presses fall through to return true.
    /// </summary>
    private bool _waitServerResult = false;

    public GUITutorUpLevelStateHandler() { }

    public override string getName() { return "TutorUpLevelState"; }

    /// <summary>
    /// Resolves each group and component by name. The handlers dereference these fields without
    /// null checks, so this must run before any drawing or press handling.
    /// </summary>
    public override void init()
    {
        _menu = GUIMain.Instance.getGUIComponentGroup ("menu");
        _btnQiangFa = GUIMain.Instance.getGUIComponent (_menu, "btnQiangFa");

        _qiangFaLeftPanelMenu = GUIMain.Instance.getGUIComponentGroup ("qiangFaLeftPanelMenu");
        _btnWuQi = GUIMain.Instance.getGUIComponent (_qiangFaLeftPanelMenu, "btnWuQi");

        _cangKuScrollList = GUIMain.Instance.getGUIComponentGroup ("cangKuScrollList");
        _btnQiangHua = GUIMain.Instance.getGUIComponent (_cangKuScrollList, "btnQiangHua");

        _qiangFaShengJi = GUIMain.Instance.getGUIComponentGroup ("qiangFaShengJi");
        _btnChooseCard = GUIMain.Instance.getGUIComponent (_qiangFaShengJi, "btnChooseCard");
        _radNormalCuiLian = GUIMain.Instance.getGUIComponent (_qiangFaShengJi, "radNormalCuiLian");
        _radHighCuiLian = GUIMain.Instance.getGUIComponent (_qiangFaShengJi, "radHighCuiLian");
        _btnUpLevel = GUIMain.Instance.getGUIComponent (_qiangFaShengJi, "btnUpLevel");

        _jiSiA = GUIMain.Instance.getGUIComponentGroup ("jiSiA");
        _btnConfirm = GUIMain.Instance.getGUIComponent (_jiSiA, "btnConfirm");
        _desc = GUIMain.Instance.getGUIComponent (_jiSiA, "desc");

        _jiSiScrollList = GUIMain.Instance.getGUIComponentGroup ("jiSiScrollList");
        _jiSiScrollListBg = GUIMain.Instance.getGUIComponent (_jiSiScrollList, "bg");

        // Nothing in this class clears this flag again, not even leaveState.
        _radHighCuiLian._disabled = true;
    }

    /// <summary>
    /// Resets to SELECT_QIANG_FA_CARD and adds upLevelResult to the event. Because leaveState is
    /// the only place that removes it, enter and leave must alternate or the handler is added
    /// twice.
    /// </summary>
    public override void enterState(EnterStateParam param)
    {
        setTutorState ((int)TutorState.SELECT_QIANG_FA_CARD);

        GameConnectionEvent.Instance.qiangFaUpLevelEvent += upLevelResult;
    }

    /// <summary>
    /// Removes the handler added by enterState. When GameConnectionEvent.Instance is null there is
    /// nothing to remove it from.
    /// </summary>
    public override void leaveState()
    {
        if (GameConnectionEvent.Instance != null)
        {
            GameConnectionEvent.Instance.qiangFaUpLevelEvent -= upLevelResult;
        }
    }

    /// <summary>
    /// Only a chkBox press in jiSiScrollList at JI_SI sub-step 2 advances, to the desc step, and
    /// returns false. Every other list press returns true.
    /// </summary>
    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;

        if (groupName == "jiSiScrollList" && componentName == "chkBox")
        {
            if (_tutorState == (int)TutorState.JI_SI
                && _tutorSubStep == 2)
            {
                nextTutorSubStep();
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Matches the group name, then the component name, then the state and sub-step. A match
    /// advances and returns false; anything else returns true. In SELECT_QIANG_FA_CARD the sub-step
    /// is not checked, so btnQiangFa, btnWuQi and btnQiangHua advance whenever they are pressed in
    /// that state.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        var groupName = componentGroup._groupName;
        var componentName = component._name;

        if (groupName == "menu")
        {
            if (componentName == "btnQiangFa"
                && _tutorState == (int)TutorState.SELECT_QIANG_FA_CARD)
            {
                nextTutorSubStep();
                return false;
            }
        }
        else if (groupName == "qiangFaLeftPanelMenu")
        {
            if (componentName == "btnWuQi"
                && _tutorState == (int)TutorState.SELECT_QIANG_FA_CARD)
            {
                nextTutorSubStep();
                return false;
            }
        }
        else if (groupName == "cangKuScrollList")
        {
            if (componentName == "btnQiangHua"
                && _tutorState == (int)TutorState.SELECT_QIANG_FA_CARD)
            {
                // This ends the first phase through nextTutorState instead of advancing a
                // sub-step.
                nextTutorState();
                return false;
            }
        }
        else if (groupName == "qiangFaShengJi")
        {
            if (componentName == "radNormalCuiLian")
            {
                // 选择普通“粹莲”
                if (_tutorState == (int)TutorState.JI_SI
                    && _tutorSubStep == 0)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
            else if (componentName == "btnChooseCard")
            {
                if (_tutorState == (int)TutorState.JI_SI
                    && _tutorSubStep == 1)
                {
                    nextTutorSubStep();
                    return false;
                }
            }
            else if (componentName == "btnUpLevel")
            {
                // Sub-step 5 is the last step. Offline, the tutorial finishes immediately. Online,
                // the first press only raises _waitServerResult, and completion is left to
                // upLevelResult.
                if (_tutorState == (int)TutorState.JI_SI
                    && _tutorSubStep == 5)
                {
                    if (!GameConfig.OnlineMode)
                    {
                        GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.UP_LEVEL, true);
                        return false;
                    }
                    else if (!_waitServerResult)
                    {
                        _waitServerResult = true;
                        return false;
                    }
                }
            }
        }
        else if (groupName == "jiSiA")
        {
            // This branch checks neither state nor sub-step, so any btnConfirm press in jiSiA
            // advances. The drawn flow offers it at JI_SI sub-step 4.
            if (componentName == "btnConfirm")
            {
                nextTutorSubStep();
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Runs each frame for the tutorial overlay. It redraws the current step's control inside its
    /// group rect, blinks the highlight over it and draws a GuiTutor tip. component._texture2DList
    /// must hold at least two textures: index 0 is the blink texture and index 1 is the finger
    /// image passed to drawTips.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        Texture2D texture = component._texture2DList[0];
        Texture2D touchingFinger = component._texture2DList[1];

        if (_tutorState == (int)TutorState.SELECT_QIANG_FA_CARD)
        {
            // 点击左侧按钮展开强法卡牌列表
            if (_tutorSubStep == 0)
            {
                // draw cursor
                GUI.BeginGroup(_menu._groupRect);
                // Between BeginGroup and EndGroup, coordinates are relative to _menu._groupRect,
                // so the component's own _rect can be used unchanged.
                GUIMain.Instance.drawGUIComponent(_menu, 0, _btnQiangFa, 0);
                drawBlinkTexture(_btnQiangFa._rect, texture);
                GUI.EndGroup();

                // The tip rect lies outside any group, so it is in screen coordinates. Sub-step 1
                // moves it to x 200.
                Rect tipRect = new Rect(100, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 22), touchingFinger);
            }
            // 点击武器按钮展开武器卡牌列表
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_qiangFaLeftPanelMenu._groupRect);
                GUIMain.Instance.drawGUIComponent(_qiangFaLeftPanelMenu, 0, _btnWuQi, 0);
                drawBlinkTexture(_btnWuQi._rect, texture);
                GUI.EndGroup();

                Rect tipRect = new Rect(200, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 23), touchingFinger);
            }
            // 选择强法按钮
            else if (_tutorSubStep == 2 || _tutorSubStep == 3)
            {
                // Sub-steps 2 and 3 share this branch. If the handler is null or the index is -1,
                // nothing is drawn for this step and the sub-step is left as it was.
                var cangKuHandler = (GUICangKuStateHandler)GUIStateHandler.attachComponentTo<GUICangKuStateHandler>(gameObject);
                if (cangKuHandler != null)
                {
                    // 4001 is passed as is to findItemEquipedIndex. A result of -1 skips drawing.
                    int itemIndex = cangKuHandler.findItemEquipedIndex(4001);
                    if (itemIndex != -1)
                    {
                        // The list holds two items per row. For example, itemIndex 5 gives column
                        // 1, row 2, and itemIndex 4 gives column 0, row 2.
                        int xIndex = itemIndex % 2;
                        int yIndex = itemIndex / 2;

                        // The list scrolls only on the first frame the item is found. The sub-step
                        // is then forced to 3, so later frames no longer call scrollPos.
                        if (_tutorSubStep == 2)
                        {
                            cangKuHandler.scrollPos(yIndex);
                        }
                        _tutorSubStep = 3;

                        GUI.BeginGroup(_cangKuScrollList._groupRect);
                        // The calls with itemIndex and with -1 bracket the drawing of row yIndex.
                        // Every component of the list group is drawn for that single row.
                        cangKuHandler.tutorDrawComponent(itemIndex);
                        for (int i = 0; i < _cangKuScrollList._guiComponentList.Length; ++i)
                        {
                            GUIMain.Instance.drawGUIComponent(_cangKuScrollList, (int)yIndex, _cangKuScrollList._guiComponentList[i], i);
                        }
                        cangKuHandler.tutorDrawComponent(-1);

                        // Moves the template button rect onto the item's cell. For itemIndex 5, x
                        // grows by 1 * _item2DeltaX and y by 2 * _nextItemDeltaY.
                        Rect rect = _btnQiangHua._rect;
                        rect.x += xIndex * cangKuHandler._item2DeltaX;
                        rect.y += yIndex * _cangKuScrollList._listItemDetail._nextItemDeltaY;
                        drawBlinkTexture(rect, texture);
                        GUI.EndGroup();

                        Rect tipRect = new Rect(100, 200, 400, 120);
                        drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 24), touchingFinger);
                    }
                }
            }
        }
        else if (_tutorState == (int)TutorState.JI_SI)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_qiangFaShengJi._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
                // Uses the radio's position but a fixed 150 by 60 size in place of its own width
                // and height.
                Rect rect = new Rect(_radNormalCuiLian._rect.x, _radNormalCuiLian._rect.y, 150, 60);
                drawBlinkTexture(rect, texture);
                GUI.EndGroup();

                Rect tipRect = new Rect(100, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 25), touchingFinger);
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_qiangFaShengJi._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
                drawBlinkTexture(_btnChooseCard._rect, texture);
                GUI.EndGroup();

                Rect tipRect = new Rect(100, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 26), touchingFinger);
            }
            else if (_tutorSubStep == 2)
            {
                // Only row 0 is drawn and highlighted. The chkBox press on it is handled in
                // onListItemPressed.
                GUI.BeginGroup(_jiSiScrollList._groupRect);
                for (int i = 0; i < _jiSiScrollList._guiComponentList.Length; ++i)
                {
                    GUIMain.Instance.drawGUIComponent(_jiSiScrollList, 0, _jiSiScrollList._guiComponentList[i], i);
                }
                drawBlinkTexture(_jiSiScrollListBg._rect, texture);
                GUI.EndGroup();

                Rect tipRect = new Rect(100, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 27), touchingFinger);
            }
            else if (_tutorSubStep == 3)
            {
                GUI.BeginGroup(_jiSiA._groupRect);
                GUIMain.Instance.drawGUIComponent(_jiSiA, 0, _desc, 0);
                drawBlinkTexture(_desc._rect, texture);
                GUI.EndGroup();

                Rect tipRect = new Rect(100, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 28), touchingFinger);

                // No press handler checks sub-step 3. waitTimeNextSubStep is called on every frame
                // while this step shows.
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 4)
            {
                GUI.BeginGroup(_jiSiA._groupRect);
                GUIMain.Instance.drawGUIComponent(_jiSiA, 0, _btnConfirm, 0);
                drawBlinkTexture(_btnConfirm._rect, texture);
                GUI.EndGroup();

                Rect tipRect = new Rect(100, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 29), touchingFinger);
            }
            else if (_tutorSubStep == 5)
            {
                // The btnUpLevel press for this step is handled in onButtonPressed, with its
                // offline and online paths.
                GUI.BeginGroup(_qiangFaShengJi._groupRect);
                GUIMain.Instance.drawGUIComponentGroup(_qiangFaShengJi);
                drawBlinkTexture(_btnUpLevel._rect, texture);
                GUI.EndGroup();

                Rect tipRect = new Rect(100, 200, 400, 120);
                drawTips(tipRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 30), touchingFinger);
            }
        }

        // Covers the whole screen rect with an unlabelled dummy button when either base-class flag
        // is set.
        if (_enableDummyButtonNextState || _enableDummyButtonNextSubStep)
        {
            drawDummyButton(_screenRect, string.Empty);
        }

        // Runs after drawing on every frame, whatever the state or sub-step.
        updatePending();

        return true;
    }

    /// <summary>
    /// Clears the wait flag for any result, so after a failed request btnUpLevel can be pressed
    /// again. Only a successful result at JI_SI sub-step 5 finishes the UP_LEVEL tutorial.
    /// </summary>
    private void upLevelResult(bool result, int expAdded, int newLevel)
    {
        _waitServerResult = false;

        if (result && _tutorState == (int)TutorState.JI_SI && _tutorSubStep == 5)
        {
            GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.UP_LEVEL, true);
        }
    }
}
