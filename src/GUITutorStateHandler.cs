using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Singleton screen handler that decides which tutorial lesson to run, checks that the player's
/// inventory fits the lesson, attaches that lesson's state component and freezes every GUI group
/// except "Tutor" while it runs.
/// </summary>
public class GUITutorStateHandler : GUIStateHandler
{
    /// <summary>
    /// Lesson identifiers, numbered from 16; they are turned into inventory lesson indexes only
    /// through tutorFlagToTutorLesson, never by casting.
    /// </summary>
    public enum TutorFlag
    {
        NONE = 0,
        MAIN = 16,
        KING = 17,
        BU_ZHENG = 18,
        BUY_ITEMMALL = 19,
        UP_LEVEL = 20,
        UP_QUALITY = 21,
        TAO_FA = 22,
    }

    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject, so Instance refers to
    /// one handler at a time.
    /// </summary>
    private static GUITutorStateHandler _instance = null;
    /// <summary>
    /// True while a start attempt has been rejected on the screen held in _failState; Update makes
    /// no new attempt until the current screen differs.
    /// </summary>
    private bool _failTutor = false;
    private GUIStateHandler _failState = null;
    /// <summary>
    /// Update does nothing while this is false.
    /// </summary>
    private bool _enableTutor = true;

    /// <summary>
    /// NONE means no lesson is running; any other value keeps the GUI frozen for that lesson.
    /// </summary>
    private TutorFlag _curTutorFlag = TutorFlag.NONE;

    void Awake()
    {
        if(null != _instance)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    void OnDestroy()
    {
        if(this == _instance)
        {
            _instance = null;
        }
    }

    public static GUITutorStateHandler Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Runs every frame: it clears a stale failure, picks the first unfinished lesson the current
    /// screen allows and keeps the GUI frozen while a lesson is active.
    /// </summary>
    void Update()
    {
        // a lesson whose conditions failed is tried again on the next screen
        if(_failTutor && null != GUIMainEventHandler.Instance && _failState != GUIMainEventHandler.Instance.CurStateHandler)
        {
            _failTutor = false;
        }

        // No lesson starts while an attempt has failed on this screen, while there is no current
        // screen, or while a popup is showing.
        if(_failTutor || !_enableTutor || null == GUIMainEventHandler.Instance || null == GUIMainEventHandler.Instance.CurStateHandler || (null != GUIPopupStateHandler.Instance && GUIPopupStateHandler.Instance.hasPopup()))
        {
            return;
        }

        if (!inTutorMode())
        {
            // The chain stops at the first unfinished lesson. MAIN needs the main screen and KING
            // the king screen; the rest start on any screen. If BU_ZHENG is unfinished but its
            // checks fail, the lessons after it are not tried until it is finished. UP_QUALITY is
            // not in this chain and starts only through a direct call.
            GUIStateHandler curState = GUIMainEventHandler.Instance.CurStateHandler;

            if (_curTutorFlag != TutorFlag.MAIN && !isTutorFinished(TutorFlag.MAIN) && curState is GUIMainStateHandler)
            {
                startTutorMode(TutorFlag.MAIN);
            }
            else if (_curTutorFlag != TutorFlag.KING && !isTutorFinished(TutorFlag.KING) && curState is GUIKingStateHandler)
            {
                startTutorMode(TutorFlag.KING);
            }
            else if (_curTutorFlag != TutorFlag.BU_ZHENG && !isTutorFinished(TutorFlag.BU_ZHENG))
            {
                startTutorMode(TutorFlag.BU_ZHENG);
            }
            else if (_curTutorFlag != TutorFlag.BUY_ITEMMALL && !isTutorFinished(TutorFlag.BUY_ITEMMALL))
            {
                startTutorMode(TutorFlag.BUY_ITEMMALL);
            }
            else if (_curTutorFlag != TutorFlag.UP_LEVEL && !isTutorFinished(TutorFlag.UP_LEVEL))
            {
                startTutorMode(TutorFlag.UP_LEVEL);
            }
            else if (_curTutorFlag != TutorFlag.TAO_FA && !isTutorFinished(TutorFlag.TAO_FA))
            {
                startTutorMode(TutorFlag.TAO_FA);
            }
        }

        // Restores the freeze if something cleared it while a lesson is still active.
        if(TutorFlag.NONE != _curTutorFlag && !GUIMain.Instance._freezeGUI)
        {
            GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
            GUIMain.Instance.setFreezeGUI(true);
        }
    }

    /// <summary>
    /// Reads the saved completion flag at the index of the lesson mapped from tutorFlag.
    /// </summary>
    public bool isTutorFinished(TutorFlag tutorFlag)
    {
        return Inventory.mainInstance.tutorFlags[(int)tutorFlagToTutorLesson(tutorFlag)];
    }

    #region implements GUIStateHandler
    public override void init()
    {
    }

    public override string getName()
    {
        return "Tutor";
    }

    /// <summary>
    /// Returns true when this handler drew the component itself. The tutorial background uses the
    /// second texture of its list, and the tips group's "drawTool" goes to the base drawing. Every
    /// other component returns false.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentGroupName = componentGroup._groupName;
        string componentName = component._name;
        Rect componentRect = component._rect;

        if(componentGroupName == "tutorBg")
        {
            if(componentName == "bg")
            {
                GUI.DrawTexture(componentRect, component._texture2DList[1]);
                return true;
            }
        }
        else if(componentGroupName == "tutorTips")
        {
            if(componentName == "drawTool")
            {
                base.onDummyDrawComponent(componentGroup, listItemIndex, component);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Marks the attempt as failed on the current screen before any checks, so each early return
    /// below leaves _failTutor set and Update waits for a screen change. Only a successful case
    /// reaches the reset at the end.
    /// </summary>
    public void startTutorMode(TutorFlag tutorFlag)
    {
        _failTutor = true;
        _failState = GUIMainEventHandler.Instance.CurStateHandler;

        GUIStateHandler nextState = null;

        switch(tutorFlag)
        {
            case TutorFlag.MAIN:
                nextState = GUIStateHandler.attachComponentTo<GUITutorMainStateHandler>(gameObject);
                updateState(nextState, null);
                break;
            case TutorFlag.KING:
                nextState = GUIStateHandler.attachComponentTo<GUITutorKingStateHandler>(gameObject);
                updateState(nextState, null);
                break;
            case TutorFlag.BU_ZHENG:
            {
                List<int> itemIdList = new List<int>();
                itemIdList.Add(4018);
                itemIdList.Add(4003);
                itemIdList.Add(4004);
                itemIdList.Add(4005);

                foreach(InvItemData invItemData in Inventory.mainInstance.invItemDataArray)
                {
                    for(int i = 0; i < itemIdList.Count; ++i)
                    {
                        if(invItemData.itemInfo.itemId == itemIdList[i] && !Inventory.mainInstance.isItemEquiped(invItemData))
                        {
                            itemIdList.RemoveAt(i);
                        }
                    }
                }

                bool suitableFlag = true;

                // BU_ZHENG needs at least one item 4010 in the inventory.
                if(0 == Inventory.mainInstance.getItemQtyX(4010))
                {
                    Debug.Log("Tutor BU_ZHENG cannot found: " + 4010);
                    suitableFlag = false;
                }

                if(suitableFlag)
                {
                    // BU_ZHENG also needs a character with info id 1032 that is not in the battle
                    // lineup.
                    bool hadCandidateCardFlag = false;

                    foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
                    {
                        if(charAttrib.charInfo.charInfoId == 1032 && !Inventory.mainInstance.isBattleCharUniqueId(charAttrib.charUniqueId))
                        {
                            hadCandidateCardFlag = true;
                            break;
                        }
                    }

                    if(!hadCandidateCardFlag)
                    {
                        suitableFlag = false;
                    }
                }

                if(!suitableFlag)
                {
                    return;
                }

                nextState = GUIStateHandler.attachComponentTo<GUITutorBuZhengStateHandler>(gameObject);
                updateState(nextState, null);
                break;
            }
            case TutorFlag.BUY_ITEMMALL:
            {
                // For example, with cash 3499 the lesson is refused and retried on the next
                // screen.
                if(Inventory.mainInstance.cash < 3500)
                {
                    Debug.Log("Tutor BUY_ITEMMALL cash less than: " + 3500);
                    return;
                }

                nextState = GUIStateHandler.attachComponentTo<GUITutorBuyItemmallStateHandler>(gameObject);
                updateState(nextState, null);
                break;
            }
            case TutorFlag.UP_LEVEL:
            {
                // The required cash is two upgrades at 76 each, so 152; with cash 151 the lesson
                // is refused.
                const int upgradeUnitPrice = 76;
                int labelPrice = upgradeUnitPrice * 2;

                if(Inventory.mainInstance.cash < labelPrice)
                {
                    Debug.Log("Tutor UP_LEVEL cash less than: " + labelPrice);
                    return;
                }

                bool isBattleFlag = false;
                bool isBagFlag = false;

                // The lesson needs item 4001 both equipped and unequipped. The loop stops as soon
                // as it has found one of each.
                foreach(InvItemData invItemData in Inventory.mainInstance.invItemDataArray)
                {
                    if(invItemData.itemInfo.itemId == 4001)
                    {
                        if(!Inventory.mainInstance.isItemEquiped(invItemData))
                        {
                            isBagFlag = true;
                        }
                        else
                        {
                            isBattleFlag = true;
                        }

                        if(isBattleFlag && isBagFlag)
                        {
                            break;
                        }
                    }
                }

                if(!isBattleFlag || !isBagFlag)
                {
                    Debug.Log("Tutor UP_LEVEL not found two 4001 equip");
                    return;
                }

                nextState = GUIStateHandler.attachComponentTo<GUITutorUpLevelStateHandler>(gameObject);
                updateState(nextState, null);
                break;
            }
            case TutorFlag.UP_QUALITY:
            {
                // UP_QUALITY needs at least 1500 cash.
                const int labelPrice = 1500;

                if(Inventory.mainInstance.cash < labelPrice)
                {
                    Debug.Log("Tutor UP_QUALITY cash less than: " + labelPrice);
                    return;
                }

                bool isBattleFlag = false;
                int cardNumCount = 0;

                // Counts quality-0 characters with info id 1032. One must be in the battle lineup
                // and at least two outside it. The loop stops once it has one in battle and two
                // outside. For example, one in battle and one outside gives cardNumCount 1, so the
                // lesson is refused.
                foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
                {
                    if(charAttrib.charInfo.charInfoId == 1032 && charAttrib.quality == 0)
                    {
                        if(Inventory.mainInstance.isBattleCharUniqueId(charAttrib.charUniqueId))
                        {
                            isBattleFlag = true;
                        }
                        else
                        {
                            cardNumCount++;
                        }

                        if(isBattleFlag && cardNumCount == 2)
                        {
                            break;
                        }
                    }
                }

                if(!isBattleFlag || cardNumCount < 2)
                {
                    return;
                }

                nextState = GUIStateHandler.attachComponentTo<GUITutorUpQualityStateHandler>(gameObject);
                updateState(nextState, null);
                break;
            }
            case TutorFlag.TAO_FA:
            {
                nextState = GUIStateHandler.attachComponentTo<GUITutorTaoFaStateHandler>(gameObject);
                updateState(nextState, null);
                break;
            }
            // An unknown flag, NONE included, leaves _failTutor set like a failed check.
            default:
                Debug.Log("unhandle tutor flag");
                return;
        }

        // Reached only after a lesson state was attached. Recording the flag makes inTutorMode
        // true and stops Update from picking another lesson.
        _failTutor = false;
        _curTutorFlag = tutorFlag;

        GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
        GUIMain.Instance.setFreezeGUI(true);
    }

    /// <summary>
    /// Unknown flags, NONE included, are logged and fall back to the main lesson, so they read and
    /// write the MAIN completion flag.
    /// </summary>
    public Inventory.TutorLesson tutorFlagToTutorLesson(TutorFlag tutorFlag)
    {
        switch(tutorFlag)
        {
            case TutorFlag.MAIN:
                return Inventory.TutorLesson.GUI_MAIN;
            case TutorFlag.KING:
                return Inventory.TutorLesson.GUI_KING;
            case TutorFlag.BU_ZHENG:
                return Inventory.TutorLesson.GUI_BU_ZHENG;
            case TutorFlag.BUY_ITEMMALL:
                return Inventory.TutorLesson.GUI_BUY_ITEMMALL;
            case TutorFlag.UP_LEVEL:
                return Inventory.TutorLesson.GUI_UP_LEVEL;
            case TutorFlag.UP_QUALITY:
                return Inventory.TutorLesson.GUI_UP_QUALITY;
            case TutorFlag.TAO_FA:
                return Inventory.TutorLesson.GUI_TAO_FA;
            default:
                Debug.Log("unhandle finishedTutorMode: " + tutorFlag);
                return Inventory.TutorLesson.GUI_MAIN;
        }
    }

    /// <summary>
    /// Sets the completion flag locally first so isTutorFinished sees it at once. Online it is sent
    /// as a command to the server; offline the whole game is saved. Passing endTutor false keeps
    /// the current lesson state active.
    /// </summary>
    public void finishedTutorMode(TutorFlag tutorFlag, bool endTutor = true)
    {
        Inventory.TutorLesson tutorLesson = tutorFlagToTutorLesson(tutorFlag);
        Inventory.mainInstance.tutorFlags[(int)tutorLesson] = true;

        if(GameConfig.OnlineMode)
        {
            GameSetTutorFlagCmd gameCmd = new GameSetTutorFlagCmd();
            gameCmd._tutorLesson = tutorLesson;
            GameConnectionEvent.Instance.excuteCmd(gameCmd);
        }
        else
        {
            Inventory.mainInstance.saveGame();
        }

        if(endTutor)
        {
            endTutorMode();
        }
    }

    /// <summary>
    /// Clears the flag before leaving the lesson state. Unfreezing writes the field directly rather
    /// than calling setFreezeGUI. Once _curTutorFlag is NONE, the next Update may start the next
    /// unfinished lesson.
    /// </summary>
    public void endTutorMode()
    {
        _curTutorFlag = TutorFlag.NONE;

        if(null != _curStateHandler)
        {
            _curStateHandler.leaveState();
            _curStateHandler = null;
        }

        GUIMain.Instance._freezeGUI = false;
    }

    /// <summary>
    /// True for any flag other than NONE.
    /// </summary>
    public bool inTutorMode()
    {
        return !(TutorFlag.NONE == _curTutorFlag);
    }
    #endregion
}
