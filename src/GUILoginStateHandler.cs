/*
 * Login screen state that collects a name and password. Online, it runs a two-step login: the
 * account login dialog first, then, once that succeeds, the game server's init and login commands,
 * and it loads the camp scene when the game server accepts. Offline, it only stores the name in
 * the local save and loads the camp. It can also be entered with an author code, which starts the
 * account login directly. Its event handlers are hooked in Start and unhooked in OnDestroy rather
 * than on entering or leaving the state. Account login failures, and game login failures without a
 * status, replace the waiting popup with an error popup.
 */
using UnityEngine;

/// <summary>
/// As a PopupHandler it can own its error popups; onPopupButtonPressed answers every button the
/// same way.
/// </summary>
public class GUILoginStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Bound to the text fields and rewritten each frame by onDummyDrawComponent.
	/// </summary>
	public string _username = string.Empty;
	public string _password = string.Empty;

	// the game server stopped this login with a status of its own (maintenance, new version...): its popup tells why
	private bool _gameStatusRefused;

	// Use this for initialization
	void Start ()
	{
		// the realm list and the 360 login answer after this state is left, so the handler listens while it lives
		LoginDialogMsgHandler.loginOkEvent += loginOk;
		LoginDialogMsgHandler.loginFailEvent += loginFail;
		// The game server events are hooked only if the connection object already exists when
		// Start runs.
		if (GameConnectionEvent.Instance != null)
		{
			GameConnectionEvent.Instance.gameLoginEvent += gameLoginResult;
			GameConnectionEvent.Instance.checkGameStatusEvent += checkGameStatusResult;
		}
	}

	void OnDestroy ()
	{
		LoginDialogMsgHandler.loginOkEvent -= loginOk;
		LoginDialogMsgHandler.loginFailEvent -= loginFail;
		if (GameConnectionEvent.Instance != null)
		{
			GameConnectionEvent.Instance.gameLoginEvent -= gameLoginResult;
			GameConnectionEvent.Instance.checkGameStatusEvent -= checkGameStatusResult;
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	// Interface Functions
	///////////////////////////////////////////////////////////////////////////////
	public override string getName()
	{
		return "Login";
	}

	public override void enterState(EnterStateParam param)
	{
		EnterStateStringParam authorCodeParam = param as EnterStateStringParam;
		// A null or empty code falls through to the normal form.
		if (authorCodeParam != null && !string.IsNullOrEmpty(authorCodeParam._stringParam))
		{
			// 360 sdk signed in: its author code logs in to the account server
			if (LoginDialog.instance().login360(authorCodeParam._stringParam, string.Empty, "-", 1, string.Empty))
			{
				// The waiting popup is added only when login360 returns true.
				addWaitPopup();
			}
			// Returns without filling the fields from the saved account.
			return;
		}

		// The fields are filled from the saved account only while the name is empty, so a name
		// typed before leaving survives a return to this state.
		if (string.IsNullOrEmpty(_username))
		{
			_username = LoginAccount.UserName;
			_password = LoginAccount.Password;
		}
	}

	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentName = component._name;
		if (componentName == "btnLogin")
		{
			login();
			return true;
		}
		else if (componentName == "btnRegister")
		{
			GUIStateHandler registerStateHandler = GUIStateHandler.attachComponentTo<GUIRegisterStateHandler>(gameObject) as GUIStateHandler;
			GUIStartPageEventHandler.Instance.updateState(registerStateHandler);
			return true;
		}
		else if (componentName == "btnCancel")
		{
			GUIStateHandler startPageStateHandler = GUIStateHandler.attachComponentTo<GUIStartPageStateHandler>(gameObject) as GUIStateHandler;
			GUIStartPageEventHandler.Instance.updateState(startPageStateHandler);
			return true;
		}

		return false;
	}

	// Drawing
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentName = component._name;
		Rect componentRect = component._rect;

		if (componentName == "username")
		{
			// Both fields accept at most 16 characters.
			_username = GUI.TextField(componentRect, _username, 16);
			return true;
		}
		else if (componentName == "password")
		{
			_password = GUI.PasswordField(componentRect, _password, '*', 16);
			return true;
		}

		return false;
	}

	///////////////////////////////////////////////////////////////////////////////
	private void login()
	{
		// An empty name or password stops here with the generic login error, offline as well.
		if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
		{
			addPopup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.LOGIN_ERROR));
			return;
		}

		// offline: the local save keeps the player's name, and the start page goes to the camp with it
		if (!GameConfig.OnlineMode)
		{
			Inventory.mainInstance.playerName = _username;
			Inventory.mainInstance.saveGame();
			Application.LoadLevel("Rfo_chi_camp");
			return;
		}

		LoginDialog loginDialog = LoginDialog.instance();
		loginDialog.username = _username;
		loginDialog.password = _password;
		// Set for every login from this form.
		loginDialog.savePassword = true;
		// The waiting popup is added only when btnLogin returns true.
		if (loginDialog.btnLogin())
		{
			addWaitPopup();
		}
	}

	// the account is signed in to a realm: the game server loads the player
	private void loginOk(int bypassId)
	{
		// Reset at each account login, so a refusal from an earlier attempt cannot hide an error
		// from this one.
		_gameStatusRefused = false;

		GameConnectionInitCmd initCmd = new GameConnectionInitCmd();
		initCmd._gameIdentifier = GameConfig.GameIdentifier;
		initCmd._gameVersionCode = GameConfig.GameVersionCode;
		// The init command goes out before the login command, which carries the id handed over by
		// loginOkEvent.
		GameConnectionEvent.Instance.excuteCmd(initCmd);

		GameConnectionLoginCmd loginCmd = new GameConnectionLoginCmd();
		loginCmd._bypassId = bypassId;
		GameConnectionEvent.Instance.excuteCmd(loginCmd);
	}

	private void loginFail(string param)
	{
		// The waiting popup is removed first in every case.
		GUIPopupStateHandler.Instance.removePopup("login");

		// This answer sends the player to the list screen instead of showing a popup; any string
		// not named here gets the generic login error.
		if (param == "REQUIRE_SELECT_BYPASS")
		{
			GUIStateHandler bypassListStateHandler = GUIStateHandler.attachComponentTo<GUIBypassListStateHandler>(gameObject) as GUIStateHandler;
			GUIStartPageEventHandler.Instance.updateState(bypassListStateHandler);
		}
		else if (param == "MAINTAIN")
		{
			addPopup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.CONNECT_MAINTAIN));
		}
		else if (param == "CONNECTION_ERROR")
		{
			addPopup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.CONNECT_ERROR));
		}
		else if (param == "ACCOUNT_BAND")
		{
			addPopup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.ACCOUNT_BAND));
		}
		else
		{
			addPopup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.LOGIN_ERROR));
		}
	}

	private void gameLoginResult(bool result, string statusCode)
	{
		if (result)
		{
			// On success the camp scene is loaded.
			Application.LoadLevel("Rfo_chi_camp");
		}
		else if (string.IsNullOrEmpty(statusCode) && !_gameStatusRefused)
		{
			// the answer could not be read (or its signature was wrong)
			GUIPopupStateHandler.Instance.removePopup("login");
			// A failure that carries a status code, or one that follows a refused status check,
			// shows nothing from this handler; only an unexplained failure gets the connection
			// error.
			addPopup(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.CONNECT_ERROR));
		}
	}

	private void checkGameStatusResult(bool result, string statusCode)
	{
		if (!result)
		{
			// Only a failure sets the flag; a success leaves it as it was until the next account
			// login resets it.
			_gameStatusRefused = true;
		}
	}

	private void addWaitPopup()
	{
		// The id "login" is what loginFail and gameLoginResult remove; a Wait popup with no
		// buttons.
		PopupInfo popupInfo = PopupInfo.Create(null, "login", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 0), PopupType.Wait, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}

	private void addPopup(string tips)
	{
		// Every error popup has the id loginError, this handler as owner and a single OK button.
		PopupInfo popupInfo = PopupInfo.Create(this, "loginError", tips, PopupType.MANUAL_CANCEL, PopupButtonType.OK);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);
	}

	///////////////////////////////////////////////////////////////////////////////
	// Popup Interface
	///////////////////////////////////////////////////////////////////////////////
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		// Every button press is answered with true, and no other action is taken.
		return true;
	}
}
