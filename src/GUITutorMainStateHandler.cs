/*
 * Runs the main-screen tutorial in three states: the head icons, the card area and the character
 * info panel. onButtonPressed advances _tutorState or _tutorSubStep only on the expected press for
 * the current state. onDummyDrawComponent redraws the matching controls with a highlight and tip
 * text on each draw. Any press in charInfo, or on btnZhengTao in mainB, finishes the MAIN tutorial
 * regardless of state.
 */
using UnityEngine;

public class GUITutorMainStateHandler : GUITutorBaseHandler
{
    GUIMain.GUIComponentGroup _mainA;
    GUIMain.GUIComponentGroup _mainB;
    GUIMain.GUIComponentGroup _charInfo;
    GUIMain.GUIComponentGroup _mainCard;

    GUIMain.GUIComponent      _btnZhengTao;
    GUIMain.GUIComponent      _headIcon1;
    GUIMain.GUIComponent      _headIcon2;
    GUIMain.GUIComponent      _headIcon3;
    GUIMain.GUIComponent _headIcon4;

    public enum TutorState
    {
        HEAD_ICON,
        CARD,
        CHAR_INFO,
    }

    public GUITutorMainStateHandler() : base()
    {
    }

    public override string getName()
    {
        return "TutorMainState";
    }

    public override void init()
    {
        _mainB       = GUIMain.Instance.getGUIComponentGroup("mainB");
        _btnZhengTao = GUIMain.Instance.getGUIComponent(_mainB, "btnZhengTao");

        _charInfo    = GUIMain.Instance.getGUIComponentGroup("charInfo");

        _mainA       = GUIMain.Instance.getGUIComponentGroup("mainA");
        _headIcon1   = GUIMain.Instance.getGUIComponent(_mainA, "headIcon1");
        _headIcon2   = GUIMain.Instance.getGUIComponent(_mainA, "headIcon2");
        _headIcon3   = GUIMain.Instance.getGUIComponent(_mainA, "headIcon3");
        _headIcon4   = GUIMain.Instance.getGUIComponent(_mainA, "headIcon4");

        _mainCard    = GUIMain.Instance.getGUIComponentGroup("mainCard");
    }

    public override void enterState(EnterStateParam param)
    {
        setTutorState((int)TutorState.HEAD_ICON);
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName  = component._name;

        if (groupName == "charInfo")
        {
            GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.MAIN, true);
            return false;
        }
        else if (groupName == "mainA")
        {
            // Only headIcon1 advances. It moves straight to CARD from either HEAD_ICON sub-step,
            // so a press at sub-step 0 skips the single-icon prompt.
            if (_tutorState == (int)TutorState.HEAD_ICON && compName == "headIcon1")
            {
                // next state
                nextTutorState();
                return false;
            }
        }
        else if (groupName == "mainCard")
        {
            // Any component in mainCard counts: the first press moves sub-step 0 to 1 and the
            // second moves on to CHAR_INFO. Presses there in other states return true.
            if (_tutorState == (int)TutorState.CARD)
            {
                if (_tutorSubStep == 0)
                {
                    nextTutorSubStep();
                    return false;
                }
                else if (_tutorSubStep == 1)
                {
                    nextTutorState();
                    return false;
                }
            }
        }
        else if (groupName == "mainB")
        {
            if (compName == "btnZhengTao")
            {
                GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.MAIN, true);
                return false;
            }
        }

        return true;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // As in the other tutorial handlers, index 0 is the highlight and index 1 the tips
        // background.
        Texture2D bgLight = component._texture2DList[0];
        Texture2D bg      = component._texture2DList[1];

        if (_tutorState == (int)TutorState.HEAD_ICON)
        {
            // Sub-step 0 highlights all four head icons with a steady scaled texture and calls
            // waitTimeNextSubStep. Sub-step 1 narrows the highlight to headIcon1 with a blink.
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_mainA._groupRect);

                GUIMain.Instance.drawGUIComponent(_mainA, 0, _headIcon1, 0);
                GUIMain.Instance.drawScaleTexture(_headIcon1._rect, bgLight);
                GUIMain.Instance.drawGUIComponent(_mainA, 0, _headIcon2, 0);
                GUIMain.Instance.drawScaleTexture(_headIcon2._rect, bgLight);
                GUIMain.Instance.drawGUIComponent(_mainA, 0, _headIcon3, 0);
                GUIMain.Instance.drawScaleTexture(_headIcon3._rect, bgLight);
                GUIMain.Instance.drawGUIComponent(_mainA, 0, _headIcon4, 0);
                GUIMain.Instance.drawScaleTexture(_headIcon4._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 0), bg);
                waitTimeNextSubStep();
            }
            else if (_tutorSubStep == 1)
            {
                GUI.BeginGroup(_mainA._groupRect);

                GUIMain.Instance.drawGUIComponent(_mainA, 0, _headIcon1, 0);
                drawBlinkTexture(_headIcon1._rect, bgLight);

                GUI.EndGroup();

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 1), bg);
            }
        }
        else if (_tutorState == (int)TutorState.CARD)
        {
            // Both CARD sub-steps draw the same view, so the first card press changes no visible
            // prompt; headIcon1 is redrawn without a highlight.
            if (_tutorSubStep == 0 || _tutorSubStep == 1)
            {
                GUI.BeginGroup(_mainA._groupRect);

                GUIMain.Instance.drawGUIComponent(_mainA, 0, _headIcon1, 0);

                GUI.EndGroup();

                GUI.BeginGroup(_mainCard._groupRect);

                GUIMain.Instance.drawGUIComponentGroup(_mainCard);
                
                GUI.EndGroup();

                // Drawn after EndGroup because _groupRect is in the outer coordinate space, while
                // the component rects used inside the groups are relative to their group.
                drawBlinkTexture(_mainCard._groupRect, bgLight);

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 2), bg);
            }
        }
        else if (_tutorState == (int)TutorState.CHAR_INFO)
        {
            if (_tutorSubStep == 0)
            {
                GUI.BeginGroup(_charInfo._groupRect);

                GUIMain.Instance.drawGUIComponentGroup(_charInfo);

                GUI.EndGroup();

                // The whole panel is highlighted because a press anywhere in charInfo finishes the
                // tutorial.
                drawBlinkTexture(_charInfo._groupRect, bgLight);

                Rect tipsRect = new Rect(100.0f, 200.0f, 400.0f, 120.0f);
                drawTips(tipsRect, TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 3), bg);
            }
        }

        if ((_enableDummyButtonNextState) || (_enableDummyButtonNextSubStep))
        {
            drawDummyButton(_screenRect, string.Empty);
        }

        // Called on every draw after the drawing, whatever the state.
        updatePending();

        return true;
    }
}
