/*
 * Guides the player through the king screen: press the salary button, then the rank-up button,
 * then leave with the back button. onButtonPressed moves _tutorState from SALARY to RANK to BACK
 * on the expected presses. onDummyDrawComponent draws only the control for the current state, with
 * a highlight and tip text. The back button finishes the KING tutorial in any state.
 */
using UnityEngine;

public class GUITutorKingStateHandler : GUITutorBaseHandler
{
    GUIMain.GUIComponentGroup _kingA;
    GUIMain.GUIComponentGroup _kingDetail;

    GUIMain.GUIComponent      _btnBack;
    GUIMain.GUIComponent      _btnGainSalary;
    GUIMain.GUIComponent      _btnUpRank;

    public enum TutorState
    {
        SALARY,
        RANK,
        BACK,
    }

    public GUITutorKingStateHandler() : base()
    {
    }

    public override string getName()
    {
        return "TutorMainState";
    }

    public override void init()
    {
        _kingA         = GUIMain.Instance.getGUIComponentGroup("kingA");
        _btnBack       = GUIMain.Instance.getGUIComponent(_kingA, "btnBack");

        _kingDetail    = GUIMain.Instance.getGUIComponentGroup("kingDetail");
        _btnGainSalary = GUIMain.Instance.getGUIComponent(_kingDetail, "btnGainSalary");
        _btnUpRank     = GUIMain.Instance.getGUIComponent(_kingDetail, "btnUpRank");
    }

    public override void enterState(EnterStateParam param)
    {
        setTutorState((int)TutorState.SALARY);
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName  = component._name;

        if (groupName == "kingDetail")
        {
            if (compName == "btnGainSalary")
            {
                // Salary is accepted at any sub-step of SALARY, while rank-up below also needs
                // sub-step 0.
                if (_tutorState == (int)TutorState.SALARY)
                {
                    // next state
                    nextTutorState();
                    return false;
                }
            }
            else if (compName == "btnUpRank")
            {
                if (_tutorState == (int)TutorState.RANK && _tutorSubStep == 0)
                {
                    // next state
                    nextTutorState();
                    return false;
                }
            }
        }
        else if (groupName == "kingA")
        {
            if (compName == "btnBack")
            {
                GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.KING, true);
                return false;
            }
        }

        return true;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // The first texture is the highlight and the second the tips background, so the component
        // needs at least two textures.
        Texture2D bgLight = component._texture2DList[0];
        Texture2D bg      = component._texture2DList[1];

        if (_tutorState == (int)TutorState.SALARY)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_kingDetail._groupRect);

                GUIMain.Instance.drawGUIComponent(_kingDetail, 0, _btnGainSalary, 0);
                drawBlinkTexture(_btnGainSalary._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect (100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 4), bg);
            }
        }
        else if (_tutorState == (int)TutorState.RANK)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_kingDetail._groupRect);

                GUIMain.Instance.drawGUIComponent(_kingDetail, 0, _btnUpRank, 0);
                // RANK uses a steady scaled highlight instead of a blink, and also calls
                // waitTimeNextState on every draw while it is shown.
                GUIMain.Instance.drawScaleTexture(_btnUpRank._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 5), bg);

                waitTimeNextState();
            }
        }
        else if (_tutorState == (int)TutorState.BACK)
        {
            if (_tutorSubStep == 0)
            {
                // BACK draws only the back button from kingA and shows no tip text.
                GUI.BeginGroup(_kingA._groupRect);

                // 返回按钮

                GUIMain.Instance.drawGUIComponent(_kingA, 0, _btnBack, 0);
                drawBlinkTexture(_btnBack._rect, bgLight);

                GUI.EndGroup();
            }
        }

        // Drawn in every state whenever either dummy-button flag from the base class is set; it
        // spans _screenRect and has no label.
        if ((_enableDummyButtonNextState) || (_enableDummyButtonNextSubStep))
        {
            drawDummyButton(_screenRect, string.Empty);
        }

        // Runs once per draw call, after all drawing, whatever the state.
        updatePending();

        return true;
    }
}
