/*
 * Leads the player from the menu to a stage in a single state, SELECT_TAO_FA, split into sub-steps
 * 0 to 6. Presses on btnMain, on btnZhengTao in mainB and on btnStageType each advance one
 * sub-step. A press on a stage list item advances through onListItemPressed, and btnZhengTao in
 * zhengTaoA finishes the TAO_FA tutorial. onDummyDrawComponent chooses the highlight from the
 * sub-step. At sub-step 4 it selects a stage itself and advances without waiting for input.
 */
using UnityEngine;

public class GUITutorTaoFaStateHandler : GUITutorBaseHandler
{
    GUIMain.GUIComponentGroup _menu;
    GUIMain.GUIComponent      _btnMain;

    GUIMain.GUIComponentGroup _mainB;
    GUIMain.GUIComponent      _btnZhengTao;

    GUIMain.GUIComponentGroup _zhengTaoA;
    GUIMain.GUIComponent      _btnZhengTaoStage;

    GUIMain.GUIComponentGroup _zhengTaoB;
    GUIMain.GUIComponent      _btnStageType;

    GUIMain.GUIComponentGroup _zhengTaoVScroll;
    GUIMain.GUIComponent      _btnSelectStage;

    public enum TutorState
    {
        SELECT_TAO_FA,
    }
    /// <summary>
    /// Row of the stage list drawn at sub-step 5. Sub-step 4 sets it to 1 when the selected stage
    /// id is 402 and to 0 otherwise.
    /// </summary>
    int _stageIndexSelected = 0;

    public GUITutorTaoFaStateHandler() : base()
    {
    }

    public override string getName()
    {
        return "TutorTaoFaState";
    }

    public override void init()
    {
        _menu             = GUIMain.Instance.getGUIComponentGroup("menu");
        _btnMain          = GUIMain.Instance.getGUIComponent(_menu, "btnMain");

        _mainB            = GUIMain.Instance.getGUIComponentGroup("mainB");
        _btnZhengTao      = GUIMain.Instance.getGUIComponent(_mainB, "btnZhengTao");

        _zhengTaoA        = GUIMain.Instance.getGUIComponentGroup("zhengTaoA");
        // Same component name as _btnZhengTao but looked up in zhengTaoA; onButtonPressed tells
        // the two apart only by group name.
        _btnZhengTaoStage = GUIMain.Instance.getGUIComponent(_zhengTaoA, "btnZhengTao");

        _zhengTaoB        = GUIMain.Instance.getGUIComponentGroup("zhengTaoB");
        _btnStageType     = GUIMain.Instance.getGUIComponent(_zhengTaoB, "btnStageType");

        _zhengTaoVScroll  = GUIMain.Instance.getGUIComponentGroup("zhengTaoVScroll");
        _btnSelectStage   = GUIMain.Instance.getGUIComponent(_zhengTaoVScroll, "btnSelectStage");
    }

    public override void enterState(EnterStateParam param)
    {
        setTutorState((int)TutorState.SELECT_TAO_FA);
    }

    public override void leaveState()
    {
    }

    /// <summary>
    /// List presses arrive here instead of through onButtonPressed. btnSelectStage advances the
    /// sub-step with no state or sub-step check.
    /// </summary>
    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;

        if (groupName == "zhengTaoVScroll")
        {
            if (compName == "btnSelectStage")
            {
                nextTutorSubStep();
                return false;
            }
        }

        return true;
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;

        if (groupName == "menu")
        {
            // These presses check the state but not the sub-step, so each press of an expected
            // button adds one, whatever the current sub-step.
            if (compName == "btnMain" && _tutorState == (int)TutorState.SELECT_TAO_FA)
            {
                nextTutorSubStep();
                return false;
            }
        }
        else if (groupName == "mainB")
        {
            if (compName == "btnZhengTao" && _tutorState == (int)TutorState.SELECT_TAO_FA)
            {
                nextTutorSubStep();
                return false;
            }
        }
        else if (groupName == "zhengTaoA")
        {
            // Finishes the tutorial at any state or sub-step.
            if (compName == "btnZhengTao")
            {
                GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.TAO_FA, true);
                return false;
            }
        }
        else if (groupName == "zhengTaoB")
        {
            // btnStageType is pressed twice in the sequence, at sub-step 2 and again at 3, which
            // takes the tutorial to 4.
            if (compName == "btnStageType" && _tutorState == (int)TutorState.SELECT_TAO_FA)
            {
                nextTutorSubStep();
                return false;
            }
        }

        return true;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // Index 0 is the highlight and index 1 the tips background, so at least two textures are
        // needed.
        Texture2D bgLight = component._texture2DList[0];
        Texture2D bg = component._texture2DList[1];

        if (_tutorState == (int)TutorState.SELECT_TAO_FA)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_menu._groupRect);

                GUIMain.Instance.drawGUIComponent(_menu, 0, _btnMain, 0);
                drawBlinkTexture(_btnMain._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 39), bg);
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_mainB._groupRect);

                GUIMain.Instance.drawGUIComponent(_mainB, 0, _btnZhengTao, 0);
                drawBlinkTexture(_btnZhengTao._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 40), bg);
            }
            else if (_tutorSubStep == 2)
            {
                // Sub-steps 2 and 3 highlight the same button and differ only in tip text; both
                // tips sit at x 200 instead of 100.
                GUI.BeginGroup(_zhengTaoB._groupRect);

                GUIMain.Instance.drawGUIComponent(_zhengTaoB, 0, _btnStageType, 0);
                drawBlinkTexture(_btnStageType._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(200.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 41), bg);
            }
            else if (_tutorSubStep == 3)
            {
                GUI.BeginGroup(_zhengTaoB._groupRect);

                GUIMain.Instance.drawGUIComponent(_zhengTaoB, 0, _btnStageType, 0);
                drawBlinkTexture(_btnStageType._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(200.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 42), bg);
            }
            else if (_tutorSubStep == 4)
            {
                // Sub-step 4 draws nothing. It asks the stage handler to select stage 401, records
                // which row ended up selected, and advances to 5 in the same draw, so this block
                // runs once per visit.
                GUIZhengTaoStateHandler zhengTaoState = (GUIZhengTaoStateHandler)GUIStateHandler.attachComponentTo<GUIZhengTaoStateHandler>(gameObject);
                zhengTaoState.autoStageSelect(401, true);

                // If the handler reports 402 as selected, row 1 is drawn at sub-step 5; any other
                // id, including 401, gives row 0.
                _stageIndexSelected = (zhengTaoState.getSelectedStageId() == 402) ? 1 : 0;

                nextTutorSubStep();
            }
            else if (_tutorSubStep == 5)
            {
                GUI.BeginGroup(_zhengTaoVScroll._groupRect);

                // Draws every component of one row, passing _stageIndexSelected as the list item
                // index so the row matches the stage chosen at sub-step 4.
                for (int i = 0; i < _zhengTaoVScroll._guiComponentList.Length; ++i)
                {
                    GUIMain.Instance.drawGUIComponent(_zhengTaoVScroll, _stageIndexSelected, _zhengTaoVScroll._guiComponentList[i], i);
                }

                drawBlinkTexture(_btnSelectStage._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 43), bg);
            }
            else if (_tutorSubStep == 6)
            {
                // Last prompt. The press it highlights finishes the tutorial instead of advancing
                // the sub-step.
                GUI.BeginGroup(_zhengTaoA._groupRect);

                GUIMain.Instance.drawGUIComponent(_zhengTaoA, 0, _btnZhengTaoStage, 0);
                drawBlinkTexture(_btnZhengTaoStage._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 44), bg);
            }
        }

        // As in the other handlers, shown whenever either dummy-button flag is set, across
        // _screenRect and with no label.
        if ((_enableDummyButtonNextState) || (_enableDummyButtonNextSubStep))
        {
            drawDummyButton(_screenRect, string.Empty);
        }

        // Runs on every draw after all sub-step drawing, including the draw at sub-step 4 that
        // only changes state.
        updatePending();

        return true;
    }
}
