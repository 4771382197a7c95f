/*
 * Draws the camp home screen in each GUI pass and routes its presses. init looks up three
 * component groups once. enterState refreshes the shared head-icon handler, keeps the selected
 * card index valid and computes the team's total power once per entry. onDummyDrawComponent draws
 * the head icons, the selected card, the player labels and the selected character's name, and
 * passes each dummy button's press on to GUIMain. onButtonPressed then changes the selected card
 * or its face, or switches to another state handler through GUIMainEventHandler.
 */
using UnityEngine;

// The camp home: the player's resources, the battle team's head icons and the card of the one selected.
public class GUIMainStateHandler : GUIStateHandler
{
    /// <summary>
    /// Shared handler that draws head icons, cards and names for the team slots; it is refreshed in
    /// enterState before the slot checks and drawing below use it.
    /// </summary>
    private GUICharIconHandler _charIconHandler;

    /// <summary>
    /// Looked up by name once in init.
    /// </summary>
    private GUIMain.GUIComponentGroup _mainA;
    private GUIMain.GUIComponentGroup _mainCard;
    private GUIMain.GUIComponentGroup _charInfo;

    /// <summary>
    /// Team slot 0 to 3 whose card is shown. enterState keeps it pointing at a slot that has card
    /// info, and a head icon press changes it only when that slot has card info.
    /// </summary>
    private int _selectedCardIndex = 0;
    /// <summary>
    /// Which face of the selected card drawCard shows. It is reset to the front whenever the
    /// selection changes or the state is entered.
    /// </summary>
    private bool _cardFront = true;
    /// <summary>
    /// Filled by calcTeamTotalPower on entry and read only by the totalZhanLi label, so it shows
    /// the team as it was when the state was entered.
    /// </summary>
    private int _totalPower;

    public override void init()
    {
        // Run before the state is used; the handler and groups fetched here are held in fields for
        // later calls.
        _charIconHandler = (GUICharIconHandler)attachComponentTo<GUICharIconHandler>(gameObject);

        _mainA = GUIMain.Instance.getGUIComponentGroup("mainA");
        _mainCard = GUIMain.Instance.getGUIComponentGroup("mainCard");
        _charInfo = GUIMain.Instance.getGUIComponentGroup("charInfo");
    }

    public override string getName()
    {
        return "Main";
    }

    public override void enterState(EnterStateParam param)
    {
        // The icon handler is refreshed first because the check below asks it about the remembered
        // slot.
        _charIconHandler.enterState(param);

        // If the remembered slot now gives no card info, the selection falls back to slot 0.
        if (_charIconHandler.getCharCardInfoList(_selectedCardIndex) == null)
        {
            _selectedCardIndex = 0;
        }
        _cardFront = true;

        Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;

        // Head icons are named headIcon1 to headIcon4 and map to indices 0 to 3, so headIcon3
        // selects slot 2.
        if (groupName == "mainA")
        {
            for (int i = 0; i < 4; ++i)
            {
                if (compName == "headIcon" + (i + 1))
                {
                    // A press on a slot without card info is still consumed (returns true) but
                    // leaves the selection and the card face as they were.
                    if (_charIconHandler.getCharCardInfoList(i) != null)
                    {
                        _selectedCardIndex = i;
                        _cardFront = true;
                    }
                    return true;
                }
            }
        }
        else if (groupName == "mainCard")
        {
            // a tap turns the card over
            _cardFront = !_cardFront;
            return true;
        }
        else if (groupName == "charInfo")
        {
            // The king state gets this handler in its parameter, so it is told which state it was
            // entered from.
            EnterFromGUIStateParam param = new EnterFromGUIStateParam();
            param._stateHandler = this;
            GUIMainEventHandler.Instance.updateState((GUIStateHandler)attachComponentTo<GUIKingStateHandler>(gameObject), param);
            return true;
        }
        else if (groupName == "mainB")
        {
            return onMainBPressed(compName);
        }

        return false;
    }

    /// <summary>
    /// Maps a mainB button name to the next state handler. Only btnZhengTao passes a parameter, the
    /// string progressStage; the rest enter with null. An unmatched name returns false, so
    /// onButtonPressed reports the press as not handled.
    /// </summary>
    bool onMainBPressed(string compName)
    {
        GUIStateHandler nextState = null;
        EnterStateParam param = null;

        if (compName == "btnZhengTao")
        {
            EnterStateStringParam stringParam = new EnterStateStringParam();
            stringParam._stringParam = "progressStage";
            param = stringParam;
            nextState = (GUIStateHandler)attachComponentTo<GUIZhengTaoStateHandler>(gameObject);
        }
        else if (compName == "btnTaoFa")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUITaoFaStateHandler>(gameObject);
        }
        else if (compName == "btnRenWu")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIRenWuStateHandler>(gameObject);
        }
        else if (compName == "btnPaiHang")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIPaiHangStateHandler>(gameObject);
        }
        else if (compName == "btnXiaoXi")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIXiaoXiStateHandler>(gameObject);
        }
        else if (compName == "btnGift")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIGiftStateHandler>(gameObject);
        }
        else if (compName == "btnBingFu")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIBingFuHandler>(gameObject);
        }
        else if (compName == "btnAlly")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIAllyStateHandler>(gameObject);
        }
        else if (compName == "btnChengJiu")
        {
            nextState = (GUIStateHandler)attachComponentTo<GUIChengJiuStateHandler>(gameObject);
        }

        if (nextState == null)
        {
            return false;
        }

        GUIMainEventHandler.Instance.updateState(nextState, param);
        return true;
    }

    /// <summary>
    /// Called for each component while drawing; returning true tells the caller the component was
    /// drawn here, false leaves it to default drawing. Buttons are drawn as dummy buttons over the
    /// textures, and a press found while drawing is handed to GUIMain.Instance.onButtonPressed.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;
        Rect rect = component._rect;
        Inventory inventory = Inventory.mainInstance;

        if (groupName == "mainA")
        {
            for (int i = 0; i < 4; ++i)
            {
                if (compName == "headIcon" + (i + 1))
                {
                    // Texture 0 is always drawn; texture 1 is laid over the slot only when
                    // drawHeadIcon returns true and the slot is the selected one.
                    GUI.DrawTexture(rect, component._texture2DList[0]);
                    if (_charIconHandler.drawHeadIcon(component, i) && _selectedCardIndex == i)
                    {
                        GUI.DrawTexture(rect, component._texture2DList[1]);
                    }
                    if (GUIMain.Instance.drawDummyButton(rect))
                    {
                        GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                    }
                    return true;
                }
            }
        }
        else if (groupName == "mainCard")
        {
            if (compName == "card")
            {
                // Draws the card of slot _selectedCardIndex with the face chosen by _cardFront.
                _charIconHandler.drawCard(componentGroup, component, _selectedCardIndex, _cardFront, true);
                if (GUIMain.Instance.drawDummyButton(rect))
                {
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                return true;
            }
        }
        else if (groupName == "charInfo")
        {
            if (compName == "bg")
            {
                GUI.DrawTexture(rect, component._texture2DList[0]);
                if (GUIMain.Instance.drawDummyButton(rect))
                {
                    GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
                }
                return true;
            }
            if (compName == "nickname")
            {
                GUI.Label(rect, inventory.playerName, GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "kingdomName")
            {
                GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Kingdom, inventory.kingdomNameId), GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "level")
            {
                GUI.Label(rect, inventory.kingLevel.ToString(), GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "rank")
            {
                GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Rank, inventory.rank), GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "exp")
            {
                // Guards the table lookup: a king level at or beyond expTable's length shows a max
                // of 0, so exp 120 would read 120/0.
                int expMax = inventory.kingLevel < CharAttrib.expTable.Length ? CharAttrib.expTable[inventory.kingLevel] : 0;
                GUI.Label(rect, inventory.exp.ToString() + "/" + expMax.ToString(), GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "cash")
            {
                GUI.Label(rect, inventory.cash.ToString(), GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "goldcoin")
            {
                GUI.Label(rect, inventory.goldcoin.ToString(), GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "fame")
            {
                GUI.Label(rect, inventory.fame.ToString() + "/" + inventory.MaxFame.ToString(), GUIMain._middleLeftLabel);
                return true;
            }
            if (compName == "totalZhanLi")
            {
                GUI.Label(rect, _totalPower.ToString(), GUIMain._middleLeftLabel);
                return true;
            }
        }
        else if (groupName == "mainB")
        {
            if (compName == "name")
            {
                // The name follows the selected slot, so it changes with the head icon presses.
                _charIconHandler.drawName(rect, _selectedCardIndex);
                return true;
            }
        }

        return false;
    }
}
