/*
 * Runs the title screen. On entry it may restore saved sound settings and start music, may jump
 * straight to the login state, and in 360 login mode listens for an authorization code. A press on
 * the start button leads to one of three things: the Unity360Plugin login, loading a level
 * directly in offline mode, or the login state through GUIStartPageEventHandler. The event
 * subscription made in enterState is removed in leaveState, so the two must stay paired.
 */
using UnityEngine;

public class GUIStartPageStateHandler : GUIStateHandler
{
    private bool _checkedUpdate;
    private bool _logining;

    public GUIStartPageStateHandler()
    {
    }

    public override string getName()
    {
        return "StartPage";
    }

    public override void init()
    {
        if (!GameConfig.EnableContactButton)
        {
            GUIMain.GUIComponentGroup loginGroup = GUIMain.Instance.getGUIComponentGroup("login");
            GUIMain.GUIComponent btnContact = GUIMain.Instance.getGUIComponent(loginGroup, "btnContact");
            btnContact._visible = false;
        }
    }

    void OnDestroy()
    {
    }

    public override void enterState(EnterStateParam param)
    {
        if (!GameConfig.DisplaySoundPage)
        {
            // A default of 1 means sound is on when nothing was saved. A saved 0, such as the
            // sound page's close button writes, turns it off.
            int enableBackgroundMusic = PlayerPrefs.GetInt("BGMusic", 1);
            int enableSoundEffect = PlayerPrefs.GetInt("SoundEffect", 1);  //default 1

            GameConfig.EnableBackgroundMusic = (enableBackgroundMusic > 0) ? true : false;
            GameConfig.EnableSoundEffect = (enableSoundEffect > 0) ? true : false;

            if (GameConfig.EnableBackgroundMusic == true)
            {
                GUIStartPageEventHandler.Instance.playMusic(true);

            }
        }

        // The login state is entered at once, from inside this state's own entry. If both flags
        // are set, the same login handler is left and then entered a second time.
        if (GameConfig.DALDARIO_LOGIN_DOOR)
        {
            GUIStateHandler loginStateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject) as GUIStateHandler;
            if (loginStateHandler != null)
            {
                GUIStartPageEventHandler.Instance.updateState(loginStateHandler);
            }
        }
        if (GameConfig.JALBERIX_LOGIN_DOOR)
        {
            GUIStateHandler loginStateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject) as GUIStateHandler;
            if (loginStateHandler != null)
            {
                GUIStartPageEventHandler.Instance.updateState(loginStateHandler);
            }
        }
        if (GameConfig.ENABLE_360_LOGIN)
        {
            // Adding the handler on each entry without the matching removal in leaveState would
            // call login360AuthorCode once per subscription.
            Unity360PluginMsgManager.onAuthorizationCodeEvent += login360AuthorCode;
        }
    }

    public override void leaveState()
    {
        if (GameConfig.ENABLE_360_LOGIN)
        {
            Unity360PluginMsgManager.onAuthorizationCodeEvent -= login360AuthorCode;
        }
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // Any press that reaches this state starts login, whatever its group or component, and the
        // method always returns true.
        bool showLoginPage = true;
        if (GameConfig.ENABLE_360_LOGIN)
        {
            showLoginPage = false;
            // No result comes back here. The authorization code arrives later through
            // onAuthorizationCodeEvent, and the "login" popup stays up until login360AuthorCode
            // handles that code.
            Unity360Plugin.init();
            Unity360Plugin.login();
            PopupInfo popupLogining = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.YELLOW_HINT_BOX);
            GUIPopupStateHandler.Instance.addPopup(popupLogining);
        }

        if (showLoginPage)
        {
            // When offline with a saved player name, the login state is skipped and the
            // Rfo_chi_camp level is loaded directly, showing the same "login" popup.
            if (!GameConfig.OnlineMode && !string.IsNullOrEmpty(Inventory.mainInstance.playerName))
            {
                PopupInfo popupLogining = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.YELLOW_HINT_BOX);
                GUIPopupStateHandler.Instance.addPopup(popupLogining);
                Application.LoadLevel("Rfo_chi_camp");
            }
            else
            {
                GUIStateHandler loginStateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject) as GUIStateHandler;
                if (loginStateHandler != null)
                {
                    GUIStartPageEventHandler.Instance.updateState(loginStateHandler);
                }
            }
        }

        return true;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string componentName = component._name;
        Rect rect = component._rect;

        if (componentName == "buildInfo")
        {
            if (GameConfig.DisplayBuildInfo)
            {
                GUI.Label(rect, GameConfig.BuildInfo);
            }

            return true;
        }
        else if (componentName == "btnPressToStart")
        {
            if (GameConfig.ENABLE_360_LOGIN && GameConfig.GameServerID == GameConfig.ServerID.SERVER_360)
            {
                // In 360 mode, an extra clickable area is drawn before the start button; it opens
                // that server's DiscussLink when one is set. Its texture is drawn after the
                // button, so it appears on top.
                Rect rect2 = new Rect(670, 550, 270, 72);
                if (GUIMain.Instance.drawDummyButton(rect2))
                {
                    if (GameConfig.DiscussLink[(int)GameConfig.ServerID.SERVER_360] != null)
                    {
                        Application.OpenURL(GameConfig.DiscussLink[(int)GameConfig.ServerID.SERVER_360]);
                    }
                }
            }

            GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
            // Texture index 1 serves both the normal and the pressed look. The list therefore
            // needs at least two entries, and three in 360 mode for the overlay.
            guiStyle.normal.background = component._texture2DList[1];
            guiStyle.active.background = component._texture2DList[1];
            if (GUI.Button(rect, "", guiStyle))
            {
                // IMGUI reports the click while drawing, so this state forwards its own press to
                // onButtonPressed.
                onButtonPressed(componentGroup, listItemIndex, component);
            }
            if (GameConfig.ENABLE_360_LOGIN && GameConfig.GameServerID == GameConfig.ServerID.SERVER_360)
            {
                Rect rect2 = new Rect(670, 550, 270, 72);
                GUI.DrawTexture(rect2, component._texture2DList[2]);
            }

            return true;
        }

        return false;
    }

    public void versionUpdateFinishedNotification(string param)
    {
        // Ignores its string argument and only records that the update check finished.
        _checkedUpdate = true;
    }

    private void login360AuthorCode(string authorCode)
    {
        // The handler is looked up on this same GameObject, not through Instance. If that handler
        // is missing, a non-empty code is dropped and the popup stays.
        if (!string.IsNullOrEmpty(authorCode))
        {
            GUIStartPageEventHandler windowControl = GetComponent<GUIStartPageEventHandler>();
            if (windowControl != null)
            {
                GUIStateHandler loginStateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject) as GUIStateHandler;

                EnterStateStringParam enterStateStringParam = new EnterStateStringParam();
                enterStateStringParam._stringParam = authorCode;

                windowControl.updateState(loginStateHandler, enterStateStringParam);
            }
        }
        else
        {
            // A null or empty code ends the attempt by removing the "login" popup shown in
            // onButtonPressed.
            GUIPopupStateHandler.Instance.removePopup("login");
        }
    }
}
