/*
 * Turns the online game connection's events into GUI reactions. init subscribes
 * gameConnectionResultState and checkGameStatus to the connection event singleton, and OnDestroy
 * unsubscribes them; both steps do nothing outside online mode. Each frame, when no popup is
 * showing and no tutorial is running, Update mirrors whether a command is executing into a
 * wait-for-server display or a GUI freeze, and uses _flagFreezeGUI so it undoes only what it
 * started. The two event callbacks build popups whose ids onPopupButtonPressed later matches to
 * relog in, reconnect or reload the start scene, depending on the id and the button pressed.
 */
using UnityEngine;

/// <summary>
/// G UI game connection event handler.
/// </summary>
public class GUIGameConnectionEventHandler : GUIStateHandler, PopupHandler
{
    /// <summary>
    /// The _flag freeze GUI.
    /// </summary>
    private bool _flagFreezeGUI = false;

    public GUIGameConnectionEventHandler()
    {
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    public override void init()
    {
        // Pairs with the removal in OnDestroy, so the singleton's events call this object only
        // while it is alive.
        setGameConnectionEventHandler(true);
    }

    /// <summary>
    /// A true flag adds both callbacks and false removes them, so the two calls must use the same
    /// delegates.
    /// </summary>
    private void setGameConnectionEventHandler(bool flag)
    {
        // Offline there is no connection to listen to, so neither subscribing nor unsubscribing
        // happens.
        if (!GameConfig.OnlineMode)
            return;

        // With no event singleton yet, nothing is subscribed, and init will not retry later.
        if (GameConnectionEvent.Instance == null)
            return;

        if (flag)
        {
            GameConnectionEvent.Instance.resultStateEvent += gameConnectionResultState;
            GameConnectionEvent.Instance.checkGameStatusEvent += checkGameStatus;
        }
        else
        {
            GameConnectionEvent.Instance.resultStateEvent -= gameConnectionResultState;
            GameConnectionEvent.Instance.checkGameStatusEvent -= checkGameStatus;
        }
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    private void OnDestroy()
    {
        // Without this removal the events would keep calling into a destroyed component.
        setGameConnectionEventHandler(false);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        // share the state of GameConnectionEvent.Instance.isExcutingCmd() to other component
        if (GUIPopupStateHandler.Instance != null &&
            GUITutorStateHandler.Instance != null &&
            !GUIPopupStateHandler.Instance.hasPopup() && 
            !GUITutorStateHandler.Instance.inTutorMode())
        {
            // Sampled every frame, so the wait display follows the command state with at most a
            // frame's delay.
            bool flag = GameConnectionEvent.Instance.isExcutingCmd();
            if (flag)
            {
                // A freeze that is already in place is left alone, so only a freeze started here
                // sets the flag below.
                if (!GUIMain.Instance._freezeGUI)
                {
                    if (GUIPopupWaitServerStateHandler.Instance != null)
                        GUIPopupWaitServerStateHandler.Instance.display();
                    else
                    {
                        // With no wait-server popup handler, the GUI is frozen directly, passing
                        // "waitServer" as the non-freezable group.
                        GUIMain.Instance.setNonFreezableComponentGroup("waitServer");
                        GUIMain.Instance.setFreezeGUI(flag);
                    }
                    // Records that this component started the freeze, so the idle branch knows it
                    // may release it.
                    _flagFreezeGUI = true;
                }
            }
            else
            {
                // Example: a busy frame sets the flag; the next idle frame hides the wait display
                // and clears the flag; later idle frames do nothing here.
                if (_flagFreezeGUI)
                {
                    if (GUIPopupWaitServerStateHandler.Instance != null)
                        GUIPopupWaitServerStateHandler.Instance.hide();
                    else
                    {
                        // Mirrors the fallback above: the group name is reset to empty before the
                        // GUI is unfrozen.
                        GUIMain.Instance.setNonFreezableComponentGroup(string.Empty);
                        GUIMain.Instance.setFreezeGUI(false);
                    }

                    _flagFreezeGUI = false;
                }
            }
        }
    }

    /// <summary>
    /// Raises the popup button pressed event.
    /// </summary>
    /// <returns>
    /// The popup button pressed.
    /// </returns>
    /// <param name='popupId'>
    /// Popup identifier.
    /// </param>
    /// <param name='buttonType'>
    /// Button type.
    /// </param>
    public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
    {
        // callback handling
        if (popupId == "requireLogin")  // relogin popup
        {
            // Only OK is offered on this popup; any other button just closes it without relogging
            // in.
            if (buttonType == PopupButtonType.OK)
            {
                GameConnectionEvent.Instance.relogin();
                Application.LoadLevel("Rfo_chi_begin");
            }

            // True is returned for "requireLogin", "checkGameStatus" and "networkError" whatever
            // the button; other ids reach the final false.
            return true;
        }
        else if (popupId == "checkGameStatus")
        {
            // Every "checkGameStatus" popup, whichever status code produced it, ends here: OK
            // relogs in and returns to the start scene.
            if (buttonType == PopupButtonType.OK)
            {
                GameConnectionEvent.Instance.relogin();
                Application.LoadLevel("Rfo_chi_begin");
            }

            return true;
        }
        else if (popupId == "networkError")
        {
            // OK retries on the current connection and stays in the scene; CANCEL relogs in and
            // goes back to the start scene.
            if (buttonType == PopupButtonType.OK)
                GameConnectionEvent.Instance.reconnect();
            else
            {
                GameConnectionEvent.Instance.relogin();
                Application.LoadLevel("Rfo_chi_begin");
            }

            return true;
        }
        else if (popupId == "downloadNewVersion")
        {
            if (buttonType == PopupButtonType.OK)
            {
                // The link is chosen by the current server id, and the game then relogs in and
                // goes back to the start scene.
                Application.OpenURL(GameConfig.DownloadLink[(int)GameConfig.GameServerID]);
                GameConnectionEvent.Instance.relogin();
                Application.LoadLevel("Rfo_chi_begin");
            }
        }

        // Reached for "downloadNewVersion" and for any id not matched above.
        return false;
    }

    /// <summary>
    /// Games the connection result state.
    /// </summary>
    /// <param name='state'>
    /// State.
    /// </param>
    private void gameConnectionResultState(GameConnection.ResultState state)
    {
        PopupInfo info = null;

        switch (state)
        {
        // Passing this as the handler routes the popup's button back to onPopupButtonPressed under
        // "requireLogin".
        case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
            // to require user re-login
            info = PopupInfo.Create(
                this,
                "requireLogin",
                TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.NONE,
                1.0f);

            GUIPopupStateHandler.Instance.addPopup(info);
            break;

        // The null handler means the OK press reaches no callback here, so the popup only informs.
        case GameConnection.ResultState.STATE_BUSY:
            // to tell user server are busy
            info = PopupInfo.Create(
                null,
                "stateBusy",
                TextResLang.get(GameConfig.TextResGroupEnum.Popup, 19),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.NONE,
                1.0f);

            GUIPopupStateHandler.Instance.addPopup(info);
            break;

        // Offers both OK and CANCEL, matching the two branches for "networkError" in
        // onPopupButtonPressed.
        case GameConnection.ResultState.STATE_NETWORK_ERROR:
        {
            // to require user re-transmit
            info = PopupInfo.Create(
                this,
                "networkError",
                TextResLang.get(GameConfig.TextResGroupEnum.Popup, 6),
                PopupType.MANUAL_CANCEL,
                PopupButtonType.OK,
                PopupButtonType.CANCEL,
                1.0f);
            GUIPopupStateHandler.Instance.addPopup(info);
            break;
        }

        // A finished command needs no popup.
        case GameConnection.ResultState.STATE_FINISHED:
            break;

        default:
            // States with no case are logged only, and no popup is shown.
            Debug.Log("uncatched state: " + state);
            break;
        }
    }

    /// <summary>
    /// 確認是否要重新下載
    /// </summary>
    /// <param name='result'>
    /// Result.
    /// </param>
    private void checkGameStatus(bool result, string statusCode)
    {
        // Only a failed check produces a popup; a passing check changes nothing here.
        if (!result)
        {
            // Removes the "login" popup first, so the status popup is not shown on top of it.
            GUIPopupStateHandler.Instance.removePopup("login");

            PopupInfo info = null;

            // The status code picks the text entry; most branches reuse the "checkGameStatus" id,
            // so OK relogs in.
            if (statusCode == "-99")
            {
                info = PopupInfo.Create(
                    this,
                    "checkGameStatus",
                    TextResLang.get(GameConfig.TextResGroupEnum.Popup, 60),
                    PopupType.MANUAL_CANCEL,
                    PopupButtonType.OK,
                    PopupButtonType.NONE,
                    1.0f);
            }
            else if (statusCode == "-1")
            {
                info = PopupInfo.Create(
                    this,
                    "checkGameStatus",
                    TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5),
                    PopupType.MANUAL_CANCEL,
                    PopupButtonType.OK,
                    PopupButtonType.NONE,
                    1.0f);
            }
            else if (statusCode == "-2")
            {
                // Example: code "-2" with a link for this server gives "downloadNewVersion", and
                // OK opens the link; without a link, the same text is shown under
                // "checkGameStatus".
                if (GameConfig.DownloadLink[(int)GameConfig.GameServerID] != null)
                {
                    info = PopupInfo.Create(
                        this,
                        "downloadNewVersion",
                        TextResLang.get(GameConfig.TextResGroupEnum.Popup, 4),
                        PopupType.MANUAL_CANCEL,
                        PopupButtonType.OK,
                        PopupButtonType.NONE,
                        1.0f);
                }
                else
                {
                    info = PopupInfo.Create(
                        this,
                        "checkGameStatus",
                        TextResLang.get(GameConfig.TextResGroupEnum.Popup, 4),
                        PopupType.MANUAL_CANCEL,
                        PopupButtonType.OK,
                        PopupButtonType.NONE,
                        1.0f);
                }
            }
            else if (statusCode == "-3")
            {
                info = PopupInfo.Create(
                    this,
                    "checkGameStatus",
                    TextResLang.get(GameConfig.TextResGroupEnum.Popup, 56),
                    PopupType.MANUAL_CANCEL,
                    PopupButtonType.OK,
                    PopupButtonType.NONE,
                    1.0f);
            }
            else if (statusCode == "-4")
            {
                info = PopupInfo.Create(
                    this,
                    "checkGameStatus",
                    TextResLang.get(GameConfig.TextResGroupEnum.Popup, 57),
                    PopupType.MANUAL_CANCEL,
                    PopupButtonType.OK,
                    PopupButtonType.NONE,
                    1.0f);
            }
            else
            {
                // Any other code, null included, gets this text entry.
                info = PopupInfo.Create(
                    this,
                    "checkGameStatus",
                    TextResLang.get(GameConfig.TextResGroupEnum.Popup, 3),
                    PopupType.MANUAL_CANCEL,
                    PopupButtonType.OK,
                    PopupButtonType.NONE,
                    1.0f);
            }

            // The popup is added only when the popup handler exists; otherwise the built info is
            // discarded.
            if (GUIPopupStateHandler.Instance != null)
                GUIPopupStateHandler.Instance.addPopup(info);
        }
    }
}
