/*
 * Runs a registration form screen. Each frame, Update rechecks the five inputs into _validFormat
 * and rewrites some of them in place: it filters nickname characters, lowercases the username on
 * two server IDs, and swaps dot-like characters in the email. onDummyDrawComponent draws the text
 * fields, stores what the user types back into the string fields, and picks each state icon from
 * _validFormat. The register button reads those flags and either shows an error popup or hands the
 * values to LoginDialog.btnRegister. The server's answer arrives through the static events
 * subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;

public class GUIRegisterStateHandler : GUIStateHandler, PopupHandler
{
	private string _msg = null;
	public string _nickname = string.Empty;
	public string _username = string.Empty;
	public string _password = string.Empty;
	public string _password2 = string.Empty;
	public string _email = string.Empty;
	public string _keycode = string.Empty;

	/// <summary>
	/// Update recomputes these flags every frame, and register and the state icons read them. Slot
	/// 4 holds the keycode result when GameConfig.ENABLE_KEYCODE_REGISTER is set and the email
	/// result otherwise.
	/// </summary>
	private bool[] _validFormat = new bool[5]; // nickname, username, password, confirm password, email or keycode

	private System.Text.UTF8Encoding _unicodeEncoding = new System.Text.UTF8Encoding();
	private System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex("^([a-zA-Z0-9])+([a-zA-Z0-9\\._-])*@([a-zA-Z0-9])+([a-zA-Z0-9\\._-])*\\.([a-zA-Z])+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

	/// <summary>
	/// Holds the nickname as it was after the last character filtering. While the field still
	/// equals it, Update skips the filter, so the filter runs once per edit rather than every
	/// frame.
	/// </summary>
	private string _nickNameCheckedAvailable = null;
	/// <summary>
	/// Holds the email as it was after the last dot replacement. This keeps Update from repeating
	/// the replacement on an unchanged invalid email.
	/// </summary>
	private string _emailCheckAvailable = null;

	// Use this for initialization
	void Start ()
	{
		// In debug mode the form starts filled with values that pass every check in Update. The
		// username is 7 characters and starts with a letter, the password is 6 digits, and the
		// email matches _regex.
		if (GameConfig.DebugMode)
		{
			_nickname = "test000";
			_username = "test000";
			_password = "123456";
			_password2 = "123456";
			_email = "a@a.com";
			_keycode = "123456789012";
		}

		// The subscriptions are static, so OnDestroy must remove them. Removing with a new
		// delegate works because delegates compare equal when they share a target and a method.
		LoginDialogMsgHandler.registerOkEvent += new LoginDialogMsgHandler.OnRegisterOKDelegate(registerOk);
		LoginDialogMsgHandler.registerFailEvent += new LoginDialogMsgHandler.OnRegisterFailDelegate(registerFail);
	}

	void OnDestroy ()
	{
		LoginDialogMsgHandler.registerOkEvent -= new LoginDialogMsgHandler.OnRegisterOKDelegate(registerOk);
		LoginDialogMsgHandler.registerFailEvent -= new LoginDialogMsgHandler.OnRegisterFailDelegate(registerFail);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// check valid format
		for (int i = 0; i < 5; ++i)
		{
			// All flags start true each frame, so each check below only has to clear its own flag.
			_validFormat[i] = true;
		}

		// nichname (Not allow empty)
		if (string.IsNullOrEmpty(_nickname))
			_validFormat[0] = false;

		// text length
		if (_validFormat[0])
		{
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			byte[] bytes = encoding.GetBytes(_nickname);
			// A nickname fails only when both limits are exceeded. Ten ASCII characters give 10
			// bytes and pass. Six three-byte characters give 18 bytes and 6 chars and fail. Five
			// such characters give 15 bytes but only 5 chars and pass.
			if (bytes.Length > 10 && _nickname.Length > 5)
			{
				_validFormat[0] = false;
			}
		}

		// font available
		if (_validFormat[0] && _nickNameCheckedAvailable != _nickname)
		{
			string nickname = string.Empty;
			// Keeps ASCII letters, digits and any character GameLangTranslator.available accepts.
			// Every other character is swapped for GameLangTranslator.translate's result, or
			// dropped when that result is '\0'.
			for (int i = 0; i < _nickname.Length; ++i)
			{
				if ((_nickname[i] >= 'A' && _nickname[i] <= 'Z')
					|| (_nickname[i] >= 'a' && _nickname[i] <= 'z')
					|| (_nickname[i] >= '0' && _nickname[i] <= '9')
					|| GameLangTranslator.available(_nickname[i], true))
				{
					nickname += _nickname[i];
				}
				else
				{
					char c = GameLangTranslator.translate(_nickname[i]);
					if (c != '\0')
						nickname += c;
				}
			}
			EditorLog(_nickname + " =>> " + nickname);
			// The filtered text replaces what the user typed. If the filter leaves it empty, the
			// emptiness check clears flag 0 on the next frame.
			_nickname = nickname;
			_nickNameCheckedAvailable = nickname;
		}

		// username (a~z, A~Z, 0~9)
		if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK
			|| GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE)
		{
			// string.Replace changes every copy of the character, so "AbA" becomes "aba" at i = 0.
			// The length never changes, so the index loop stays in range.
			if (!string.IsNullOrEmpty(_username))
			{
				for (int i = 0; i < _username.Length; ++i)
				{
					if (_username[i] >= 'A' && _username[i] <= 'Z')
						_username = _username.Replace(_username[i], (char)((int)_username[i] - 'A' + 'a'));
				}
			}
		}
		// Fails unless the username has at least 6 characters and starts with an ASCII letter. Its
		// UTF-8 byte count must also equal its character count, which holds only when every
		// character is ASCII. The draw field limits it to 16 characters.
		if (string.IsNullOrEmpty(_username)
			|| _username.Length < 6
			|| ((_username[0] < 'A' || _username[0] > 'Z')
			    && (_username[0] < 'a' || _username[0] > 'z'))
			|| _username.Length != _unicodeEncoding.GetBytes(_username).Length)
		{
			_validFormat[1] = false;
		}
		else
		{
			// The first character was already checked above. The rest may be only ASCII letters or
			// digits.
			for (int i = 1; i < _username.Length; ++i)
			{
				if ((_username[i] < 'A' || _username[i] > 'Z')
					&& (_username[i] < 'a' || _username[i] > 'z')
					&& (_username[i] < '0' || _username[i] > '9'))
				{
					_validFormat[1] = false;
					break;
				}
			}
		}

		// password (a~z, A~Z, 0~9)
		if (string.IsNullOrEmpty(_password)
			|| _password.Length < 6)
		{
			_validFormat[2] = false;
		}
		else
		{
			// The password needs at least 6 characters, all ASCII letters or digits. The
			// PasswordField limits it to 16.
			for (int i = 0; i < _password.Length; ++i)
			{
				if ((_password[i] < 'A' || _password[i] > 'Z')
					&& (_password[i] < 'a' || _password[i] > 'z')
					&& (_password[i] < '0' || _password[i] > '9'))
				{
					_validFormat[2] = false;
					break;
				}
			}
		}

		// confirm password (a~z, A~Z, 0~9)
		if (string.IsNullOrEmpty(_password2)
			|| _password2.Length < 6
			|| _password != _password2)
		{
			// The confirmation is not checked for allowed characters. For example, "abc!ef" typed
			// twice leaves flag 3 true and flag 2 false, and register reports the password error
			// first.
			_validFormat[3] = false;
		}

		// email / key code
		if (GameConfig.ENABLE_KEYCODE_REGISTER)
		{
			// keycode
			if (string.IsNullOrEmpty(_keycode))
			{
				// In keycode mode any non-empty keycode passes here. register upper-cases it
				// before sending.
				_validFormat[4] = false;
			}
		}
		else
		{
			// email
			if (string.IsNullOrEmpty(_email)
				|| !_email.Contains("@")
				|| !_email.Contains(".")
				|| !_regex.IsMatch(_email))
			{
				_validFormat[4] = false;

				// Two non-ASCII dot-like characters are turned into '.'. The changed email is
				// checked again on the next frame, so a fixed address turns valid one frame later.
				if (!string.IsNullOrEmpty(_email) && _email != _emailCheckAvailable)
				{
					_email = _email.Replace("‧", ".");
					_email = _email.Replace("。", ".");
					_emailCheckAvailable = _email;
				}
			}
		}
	}
	
	///////////////////////////////////////////////////////////////////////////////
	// Interface Functions
	///////////////////////////////////////////////////////////////////////////////
	public override string getName()
	{
		return "Register";
	}

	public override void init()
	{
		GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("register");
		// Hides the five components of whichever input is not in use. Update and register branch
		// on the same flag, so the shown field and the checked field always match.
		if (GameConfig.ENABLE_KEYCODE_REGISTER)
		{
			// remove email
			GUIMain.GUIComponent componentEmailTitle = GUIMain.Instance.getGUIComponent(componentGroup, "emailTitle");
			GUIMain.GUIComponent componentEmailField = GUIMain.Instance.getGUIComponent(componentGroup, "emailField");
			GUIMain.GUIComponent componentEmail = GUIMain.Instance.getGUIComponent(componentGroup, "email");
			GUIMain.GUIComponent componentEmailState = GUIMain.Instance.getGUIComponent(componentGroup, "emailState");
			GUIMain.GUIComponent componentEmailTips = GUIMain.Instance.getGUIComponent(componentGroup, "emailTips");
			componentEmailTitle._visible = false;
			componentEmailField._visible = false;
			componentEmail._visible = false;
			componentEmailState._visible = false;
			componentEmailTips._visible = false;
		}
		else
		{
			// remove keycode
			GUIMain.GUIComponent componentKeycodeTitle = GUIMain.Instance.getGUIComponent(componentGroup, "keycodeTitle");
			GUIMain.GUIComponent componentKeycodeField = GUIMain.Instance.getGUIComponent(componentGroup, "keycodeField");
			GUIMain.GUIComponent componentKeycode = GUIMain.Instance.getGUIComponent(componentGroup, "keycode");
			GUIMain.GUIComponent componentKeycodeState = GUIMain.Instance.getGUIComponent(componentGroup, "keycodeState");
			GUIMain.GUIComponent componentKeycodeTips = GUIMain.Instance.getGUIComponent(componentGroup, "keycodeTips");
			componentKeycodeTitle._visible = false;
			componentKeycodeField._visible = false;
			componentKeycode._visible = false;
			componentKeycodeState._visible = false;
			componentKeycodeTips._visible = false;
		}
	}

	// event

	private void registerOk()
	{
		_msg = "register ok";

		// This is the only popup that passes this object as its handler. Its id "RegisterOk" is
		// what onPopupButtonPressed looks for.
		PopupInfo popupInfo = PopupInfo.Create(this,
		    "RegisterOk",
		    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_OK),
		    PopupType.MANUAL_CANCEL,
		    PopupButtonType.OK,
		    PopupButtonType.NONE,
		    1.0f);
		GUIPopupStateHandler.Instance.addPopup(popupInfo);

		EditorLog(_msg);
	}
	
	private void registerFail(string param)
	{
		_msg = "register fail: " + param;

		PopupInfo popupInfo = null;
		// Maps a code from the server event or from register to a popup. The three *_EXIST codes
		// fill REGISTER_ERROR's format slot with a field-specific text. MAINTAIN and
		// CONNECTION_ERROR use the longer Create overload with a single OK button. All of these
		// popups pass a null handler.
		if (param == "USERNAME_EXIST")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR), TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR_ACTOR))
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if(param == "NICKNAME_EXIST")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR), TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR_NICKNAME))
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if(param == "EMAIL_EXIST")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR), TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR_EMAIL))
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if(param == "WRONG_EMAIL")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_EMAIL_WRONG_FORMAT)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "MAINTAIN")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.CONNECT_MAINTAIN),
			    PopupType.MANUAL_CANCEL,
			    PopupButtonType.OK,
			    PopupButtonType.NONE,
			    1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "CONNECTION_ERROR")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.CONNECT_ERROR),
			    PopupType.MANUAL_CANCEL,
			    PopupButtonType.OK,
			    PopupButtonType.NONE,
			    1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "WRONG_NICKNAME")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_NICKNAME_WRONG_FORMAT2)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "WRONG_USERNAME")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_USERNAME_WRONG_FORMAT)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "WRONG_PASSWORD")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_PASSWORD_WRONG_FORMAT)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "WRONG_CONFIRM_PASSWORD")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_CONFIRM_PASSWORD_WRONG_FORMAT)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if(param == "WRONG_KEYCODE")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_KEYCODE_WRONG_FORMAT)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "REQUIRE_KEYCODE")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_REQUIRE_KEYCODE)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "NOT_REQUIRE_KEYCODE")
		{
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_NOT_REQUIRE_KEYCODE)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "KEYCODE_NOT_EXIST")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_KEYCODE_NOT_EXIST)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "KEYCODE_USED")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_KEYCODE_USED)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "KEYCODE_DELETED")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_KEYCODE_DELETED)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if (param == "ACCOUNT_BAND")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.ACCOUNT_BAND)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if(param == "WRONG_TIME")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR_WRONG_TIME)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if(param == "GAME_NOT_OPEN")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR_GAME_NOT_OPEN)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else if(param == "ERROR_ACCOUNT_API")
		{
			popupInfo = PopupInfo.Create(null,
			                             "RegisterError",
			                             TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR_ACCOUNT_API)
			                             );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
		else
		{
			// Any code not listed above, including null, shows the generic unknown-error text.
			popupInfo = PopupInfo.Create(null,
			    "RegisterError",
			    TextResLang.get(GameConfig.TextResGroupEnum.Popup, GameConfig.TextKey.REGISTER_ERROR_UNKNOWN)
			    );
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}

		EditorLog(_msg);
	}
	
	/// <summary>
	/// The body is empty, so its calls log nothing.
	/// </summary>
	private void EditorLog(string msg)
	{
	}

	///////////////////////////////////////////////////////////////////////////////
	private void cancel()
	{
		// The state changes only when a GUIStartPageEventHandler sits on the same GameObject.
		// Otherwise the button does nothing.
		GUIStartPageEventHandler handler = gameObject.GetComponent<GUIStartPageEventHandler>();
		if (handler != null)
		{
			GUILoginStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject);
			handler.updateState(stateHandler, null);
		}
	}
	
	/// <summary>
	/// Checks the flags in field order and reports only the first failure. The flags come from the
	/// last Update, which ran on the text stored by the previous frame's draw.
	/// </summary>
	private void register()
	{
		// check nickname
		if (!_validFormat[0])
		{
			registerFail("WRONG_NICKNAME");
			return;
		}
		// check username
		if (!_validFormat[1])
		{
			registerFail("WRONG_USERNAME");
			return;
		}
		// check password
		if (!_validFormat[2])
		{
			registerFail("WRONG_PASSWORD");
			return;
		}
		// check confirm password
		if (!_validFormat[3])
		{
			registerFail("WRONG_CONFIRM_PASSWORD");
			return;
		}
		if (GameConfig.ENABLE_KEYCODE_REGISTER)
		{
			// check keycode
			if (!_validFormat[4])
			{
				registerFail("WRONG_KEYCODE");
				return;
			}
		}
		else
		{
			// check email
			if (!_validFormat[4])
			{
				registerFail("WRONG_EMAIL");
				return;
			}
		}
		
		// Both email and keycode are sent in either mode, and the keycode is upper-cased. The
		// result comes back later through registerOk or registerFail.
		LoginDialog.instance().nickname = _nickname;
		LoginDialog.instance().username = _username;
		LoginDialog.instance().password = _password;
		LoginDialog.instance().email = _email;
		LoginDialog.instance().keycode = _keycode.ToUpper();
		LoginDialog.instance().btnRegister();
	}
	
	private void reset()
	{
		// Only the text is cleared. The flags go false on the next Update, and the two
		// checked-value caches keep their old contents.
		_nickname = string.Empty;
		_username = string.Empty;
		_password = string.Empty;
		_password2 = string.Empty;
		_email = string.Empty;
		_keycode = string.Empty;
	}
	
	///////////////////////////////////////////////////////////////////////////////
	// Popup Interface
	///////////////////////////////////////////////////////////////////////////////
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		// Only the success popup leads anywhere: it switches to the login state and then fills in
		// its username and password. The method returns true for every popup id.
		if (popupId == "RegisterOk")
		{
			GUIStartPageEventHandler handler = GetComponent<GUIStartPageEventHandler>();
			if (handler != null)
			{
				GUILoginStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUILoginStateHandler>(gameObject);
				handler.updateState(stateHandler, null);
				stateHandler._username = _username;
				stateHandler._password = _password;
			}
		}
		return true;
	}
	
	///////////////////////////////////////////////////////////////////////////////
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		// Returns false for any component this screen does not handle.
		string componentName = component._name;
		if (componentName == "btnCancel")
		{
			cancel();
			return true;
		}
		else if (componentName == "btnRegister")
		{
			register();
			return true;
		}
		else if (componentName == "btnReset")
		{
			reset();
			return true;
		}

		return false;
	}
	
	
	
	
	// Drawing
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string componentName = component._name;
		Rect componentRect = component._rect;

		if (componentName == "nickname")
		{
			// Each text field passes the previous text in and stores the edited text, with these
			// character limits. Update validates the stored values on the next frame.
			_nickname = GUI.TextField(componentRect, _nickname, 10);
			return true;
		}

		else if (componentName == "username")
		{
			_username = GUI.TextField(componentRect, _username, 16);
			return true;
		}
		else if (componentName == "password")
		{
			_password = GUI.PasswordField(componentRect, _password, '*', 16);
			return true;
		}
		else if (componentName == "confirmPassword")
		{
			_password2 = GUI.PasswordField(componentRect, _password2, '*', 16);
			return true;
		}
		else if (componentName == "email")
		{
			_email = GUI.TextField(componentRect, _email, 128);
			return true;
		}
		else if (componentName == "keycode")
		{
			_keycode = GUI.TextField(componentRect, _keycode, 16);
			return true;
		}
		else if (componentName == "nicknameState")
		{
			// The component's texture list must hold at least two entries: index 1 is drawn when
			// the flag is true and index 0 when it is false.
			GUI.DrawTexture(componentRect, _validFormat[0] ? component._texture2DList[1] : component._texture2DList[0]);
			return true;
		}
		else if (componentName == "usernameState")
		{
			GUI.DrawTexture(componentRect, _validFormat[1] ? component._texture2DList[1] : component._texture2DList[0]);
			return true;
		}
		else if (componentName == "passwordState")
		{
			GUI.DrawTexture(componentRect, _validFormat[2] ? component._texture2DList[1] : component._texture2DList[0]);
			return true;
		}
		else if (componentName == "confirmPasswordState")
		{
			GUI.DrawTexture(componentRect, _validFormat[3] ? component._texture2DList[1] : component._texture2DList[0]);
			return true;
		}
		else if (componentName == "emailState" || componentName == "keycodeState")
		{
			// Both names read flag 4, because init hides the pair that is not in use.
			GUI.DrawTexture(componentRect, _validFormat[4] ? component._texture2DList[1] : component._texture2DList[0]);
			return true;
		}

		return false;
	}
}
