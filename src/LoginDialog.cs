/*
 * Drives an account login and registration dialog drawn with Unity's immediate-mode GUI, and talks
 * to a login web server through WWW form posts, reporting each outcome by SendMessage to a
 * receiver object. A single persistent instance, set up in Awake, builds every request URL from
 * one prefix and stamps every request with an incrementing transaction id. Only one request runs
 * at a time, because the shared www field marks the slot as busy until a response has been read.
 * Password login takes two steps: requestNonce stores a nonce, then Update notices it and starts
 * requestLogin. Successful logins copy the account and token into LoginAccount and may persist
 * them.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Inherits LanguageUI and overrides its Awake, Start, OnDestroy, changeLang and useLanguageString
/// hooks, so every visible label comes from loaded language data rather than literals in this
/// class.
/// </summary>
public class LoginDialog : LanguageUI
{
    // RecvMessage
    public GameObject loginMsgReceiver;

    #region Language
    // language string UI text
    [System.Serializable]
    public class UIText
    {
        // LangStringGroup name
        public string langStringGroupName;
        /// <summary>
        /// Each index selects one string from the group named by langStringGroupName, and
        /// useLanguageString copies all eleven into the matching lbl fields.
        /// </summary>
        public int accountIndex;
        public int passwordIndex;
        public int saveAccountIndex;
        public int loginIndex;
        public int registerIndex;
        public int emailIndex;
        public int backIndex;
        public int regFailIndex;
        public int regSuccessIndex;
        public int accountExistIndex;
        public int registerTipsIndex;
    }
    public UIText uiText;
    #endregion

    [System.Serializable]
    public class UrlLink
    {
        /// <summary>
        /// Awake overwrites any inspector value. Every request URL is this prefix with one of the
        /// path fields below appended, for example prefix plus nonceUrl for the first login step.
        /// </summary>
        public string prefix;
        public string loginUrl;
        public string registerUrl;
        public string registerKeycodeUrl;
        public string extendTokenUrl;
        public string nonceUrl;
        public string login91Url;
        public string loginDeviceIdUrl;
        public string login360;
        public string registerZalrovikAccount;
        public string loginZalrovikMember;
        public string loadBypassList;
        public string loginZalrovikBypass;
        public string loginBypass;
        public string registerQuick;
    }
    public UrlLink urlLink;

    // get nonce login step 1
    private WWW www;
    /// <summary>
    /// Holds the nonce from requestNonce until the next Update consumes it. Null means no second
    /// login step is pending.
    /// </summary>
    private string nonce;

    // register
    public string username = string.Empty;
    /// <summary>
    /// drawGUI overwrites this with username on every call, so registration posts the same value
    /// for both fields.
    /// </summary>
    public string nickname = string.Empty;
    public string password = string.Empty;
    public string email = string.Empty;
    /// <summary>
    /// Sent with every registration form. The dialog never edits it, so it carries whatever another
    /// caller assigned and is empty by default.
    /// </summary>
    public string keycode = string.Empty;

    // do not login transaction
    private long transactionId;

    /// <summary>
    /// These rects are relative to the group that drawGUI opens at its rect argument. The box is
    /// 280 by 200, and the input rows sit at y 40, 80 and 120.
    /// </summary>
    private Rect boxRect = new Rect(0, 0, 280, 200);
    private Rect btnCancelRect = new Rect(250, 5, 25, 20);
    private Rect lblAccountRect = new Rect(10, 40, 70, 45);
    private Rect lblPasswordRect = new Rect(10, 80, 70, 45);
    private Rect lblSaveAccountRect = new Rect(10, 120, 200, 45);
    private Rect txtUserNameRect = new Rect(80, 40, 190, 30);
    private Rect txtUserPasswordRect = new Rect(80, 80, 190, 30);
    private Rect chkSaveAccountRect = new Rect(80, 120, 25, 25);
    private Rect btnLoginRect = new Rect(20, 160, 100, 20);		// In register mode, this button is back to login button
    private Rect btnRegisterRect = new Rect(160, 160, 100, 20);
    /// <summary>
    /// Shares y 120 with the save-account row because the two rows are only drawn in different
    /// modes.
    /// </summary>
    private Rect lblEmailRect = new Rect(10, 120, 70, 45);
    private Rect txtEmailRect = new Rect(80, 120, 190, 30);
    /// <summary>
    /// Centred within the 280-wide box (70 + 140 + 70 = 280) and drawn over the password row.
    /// </summary>
    private Rect boxNoticeRect = new Rect(70, 80, 140, 40);
    private Rect txtNoticeRect = new Rect(80, 90, 120, 40);

    /// <summary>
    /// Seconds, on the real-time clock, that a notice stays up. With 3.5 and a start at 100.0, the
    /// box is drawn until 103.5.
    /// </summary>
    public float noticeShowTime = 3.5f;
    /// <summary>
    /// Absolute realtimeSinceStartup deadline for the notice. The value -1 means no deadline, and
    /// drawGUI sets one on the first call that sees _displayNotice without a deadline.
    /// </summary>
    private float _displayNoticeTime = -1;

    // used by LanguageString
    private LanguageString.LangStringContent _langContent;

    /// <summary>
    /// Covers the whole screen at the size read in Awake. drawGUI lays an empty button over it to
    /// swallow mouse clicks outside the dialog.
    /// </summary>
    private Rect screenRect;

    // done with LanguageString + Edit->ProjectSettings->Script Execution Order to ensure this script is load first
    private string lblAccount;
    private string lblPassword;
    private string lblSaveAccount;
    private	string lblLogin;
    private string lblRegister;
    private string lblEmail;
    private string lblBack;
    private string lblRegFail;
    private string lblRegSuccess;
    private string lblAccountExist;
    /// <summary>
    /// Text of the notice box, pointed at lblRegSuccess, lblAccountExist or lblRegFail after a
    /// registration reply.
    /// </summary>
    private string lblNotice;
    private string lblRegisterTips;

    /// <summary>
    /// Decides whether LoginAccount.Password receives the typed password or an empty string when an
    /// account is saved. restoreAccount sets it true when a stored password exists, and the
    /// login-mode checkbox edits it.
    /// </summary>
    public bool savePassword;

    private bool registerMode = false;

    #region Singleton
    // singletone like GameEvent
    private static LoginDialog _instance;

	/// <summary>
	/// A second copy destroys its own GameObject and skips base.Awake, so only the first instance
	/// loads language data and survives scene loads.
	/// </summary>
	protected override void Awake()
	{
		if( _instance != null )
		{
			Destroy( gameObject );
		}
		else
		{
			_instance = this;
			// Keeps the instance alive across scene loads, which keeps the coroutines it runs
			// alive as well.
			DontDestroyOnLoad( this );

			base.Awake(); // call only when we are sure this object is login way prototype

            // create SendMessage object if not exist
            if (loginMsgReceiver != null) {
                // Searching by the prefab's name reuses a receiver that is already in the scene;
                // otherwise a copy is instantiated. Either way, the field ends up pointing at a
                // scene object rather than the prefab.
                GameObject go = GameObject.Find(loginMsgReceiver.name);
                if (!go) 
                {
                    loginMsgReceiver = Instantiate(loginMsgReceiver) as GameObject;
                } 
                else 
                {
                    loginMsgReceiver = go;
                }
            }

            // setup transactionId
            transactionId = (long)GameConfig.GameServerID << 32;

			// Every request URL depends on this prefix, so the debug switch redirects all calls at
			// once. The release link is indexed by the numeric server ID.
			if( GameConfig.DebugMode ) 
            {
				// debug, use local web server
				urlLink.prefix = GameConfig.DEBUG_LOCAL_LOGIN;
			} 
			else 
			{
				urlLink.prefix = GameConfig.LoginLink[ (int)GameConfig.GameServerID ];
			}

			_mode = Mode.LOGIN_MODE;
			
			// the screen rect for stop control area
			screenRect = new Rect( 0, 0, Screen.width, Screen.height );

			// Pre-fills the text fields with the account that LoginAccount restored, so a
			// returning user can log in without typing.
			restoreAccount();
		}
	}
	
	/// <summary>
	/// Returns null before the first Awake and after that instance is destroyed.
	/// </summary>
	public static LoginDialog instance()
	{
		return _instance;
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		// Only the registered instance clears the static field, so a duplicate destroyed in Awake
		// leaves the live singleton in place.
		if( _instance == this ) 
		{
			_instance = null;
		}
	}
	#endregion

	#region language
	protected override bool changeLang( Language.LangType langType )
	{
		// The language object is found by name, built from the manager's prefix plus
		// "LanguageString". If it is missing, or has no content for langType, the failure is
		// logged and false is returned.
		string targetName = LanguageMgr.instance().getLanguagePrefix() + "LanguageString";
		GameObject langObj = GameObject.Find( targetName );
		if( langObj != null ) 
		{
			LanguageString langString = langObj.GetComponent<LanguageString>();
			
			if( useLanguageString( langString, langType ) )
			{
				return true;
			}
		}
		
		EditorLog( "changeLang: {" + langType + "} failed " + this.gameObject );
		return false;
	}

	protected override bool useLanguageString( LanguageString langString, Language.LangType langType )
	{
		if( langString != null )
		{
			// Content is looked up by the string form of langType. When the named group is
			// missing, the labels keep their previous text but true is still returned, because
			// only _langContent decides success.
			_langContent = langString.getContent( Language.LangTypeToString( langType ) );
			if( _langContent != null )
			{
				LanguageString.LangStringGroupContent group = _langContent.getGroupContent( uiText.langStringGroupName );
				if( group != null ) 
				{
					lblAccount = group[ uiText.accountIndex ];
					lblPassword = group[ uiText.passwordIndex ];
					lblSaveAccount = group[ uiText.saveAccountIndex ];
					lblLogin = group[ uiText.loginIndex ];
					lblRegister = group[ uiText.registerIndex ];
					lblEmail = group[ uiText.emailIndex ];
					lblBack = group[ uiText.backIndex ];
                    lblRegFail = group[uiText.regFailIndex];
                    lblRegSuccess = group[uiText.regSuccessIndex];
                    lblAccountExist = group[uiText.accountExistIndex]; 
                    lblRegisterTips = group[uiText.registerTipsIndex];
				}
				
				return true;
			}
		}
		return false;
	}
	#endregion
	
	// Update is called once per frame
	void Update ()
	{
		// Bridges the two login steps: requestNonce stores the nonce, and the next frame starts
		// requestLogin with it and clears the field so it runs once. Update runs only while the
		// component is enabled, which is why btnLogin calls show before asking for the nonce.
		if( nonce != null ) 
		{
			StartCoroutine( requestLogin( nonce ) );
			nonce = null;
		}
	}
			
	// GUI Function
	public GUISkin guiSkin;	// GUI Skin
	/// <summary>
	/// Holds the skin that was active before drawGUI switched to guiSkin, so it can be put back at
	/// the end of the call.
	/// </summary>
	private GUISkin oldGuiSkin;

    public Rect drawRect;
	private void drawGUI( Rect rect )
	{
        // Nothing is drawn until useLanguageString has set _langContent, because both the labels
        // and the font come from it.
        if( _langContent == null ) 
        {
            return;
        }
        
		// switch prefab GUI skin
		if( guiSkin != null )
		{
			oldGuiSkin = GUI.skin;
			// The language font is pushed into guiSkin on every call, so the text always matches
			// the currently loaded language.
			guiSkin.font = _langContent._font;
			GUI.skin = guiSkin;
		}

		GUI.depth = 0;
		GUI.BeginGroup( rect );

		GUI.Box( boxRect, string.Empty );
		// The X button cancels in either mode: it hides the dialog and notifies the receiver.
		if( GUI.Button( btnCancelRect, "X" ) ) 
		{
			btnCancelLogin();
		}
		GUI.Label( lblAccountRect, lblAccount );
		GUI.Label( lblPasswordRect, lblPassword );
		
		// default focus on username input box
		// in LOGIN_MODE, this input is username
		// in REGISTER_MODE, this input is nickname
		GUI.SetNextControlName( "UserName" );
		{
			// The value 25 caps the text length. The control name set just before lets register
			// mode test focus when it draws its placeholder tips.
			username = GUI.TextField( txtUserNameRect, username, 25 );
		}

		// force update nickname
		nickname = username;
		
		GUI.SetNextControlName( "Password" );
		{
			password = GUI.PasswordField( txtUserPasswordRect, password, '*', 25 );
		}
		
		if( _mode == Mode.LOGIN_MODE ) 
		{
			GUI.Label( lblSaveAccountRect, lblSaveAccount );
			
			savePassword = GUI.Toggle( chkSaveAccountRect, savePassword, string.Empty );
			// In register mode, the Back and Register buttons reuse these two positions. Here
			// Register only switches mode and sends nothing.
			if( GUI.Button( btnLoginRect, lblLogin ) ) 
			{
				btnLogin();
			}
			if( GUI.Button( btnRegisterRect, lblRegister ) ) 
			{
				changeMode( Mode.REGISTER_MODE );
			}
		} 
		else if( _mode == Mode.REGISTER_MODE ) 
		{
            // In register mode, an empty field without focus shows lblRegisterTips over itself as
            // a placeholder. Focusing the field hides the tip so that typing is not obscured.
            if (username == string.Empty && GUI.GetNameOfFocusedControl() != "UserName")
            {
                GUI.Label(txtUserNameRect, lblRegisterTips);
            }
            if (password == string.Empty && GUI.GetNameOfFocusedControl() != "Password")
            {
                GUI.Label(txtUserPasswordRect, lblRegisterTips);
            }
			GUI.Label( lblEmailRect, lblEmail );
			
			email = GUI.TextField( txtEmailRect, email, 25 );
			if( GUI.Button( btnLoginRect, lblBack ) ) 
			{
				changeMode( Mode.LOGIN_MODE );
			}
			// Register posts the form through btnRegister. Username, the mirrored nickname,
			// password and email are sent as the fields hold them, and they are not checked for
			// emptiness here.
			if( GUI.Button( btnRegisterRect, lblRegister ) ) 
			{
				btnRegister();
			}
		}
		
		// Notice lifetime works in three steps. A deadline is set on first display if none exists,
		// the box is drawn while the clock is before it, and both values reset once it passes, so
		// a later notice starts clean.
		if( _displayNotice ) 
		{
			if( _displayNoticeTime < 0 ) 
			{
				_displayNoticeTime = Time.realtimeSinceStartup + noticeShowTime;
			}
			if( _displayNoticeTime > Time.realtimeSinceStartup ) 
			{
				GUI.Box( boxNoticeRect, string.Empty );
				GUI.Label( txtNoticeRect, lblNotice );
			} 
			else 
			{
				_displayNoticeTime = -1;
				_displayNotice = false;
			}
		}
        
		GUI.EndGroup();

		// right now only stop mouse, keyboard control is still OK..., need some time to research how to stop it
		// {"", "", "TextField", "TextArea", "Button", "Label", "Toggle", "Slider", "SliderThumb", "HorizontalSlider", "HorizontalSliderThumb", "HorizontalScrollbar", "HorizontalScrollbarLeftButton", "HorizontalScrollbarRightButton", "HorizontalScrollbarThumb", "VerticalSlider", "VerticalSliderThumb", "VerticalScrollbar", "VerticalScrollbarUpButton", "VerticalScrollbarDownButton", "VerticalScrollbarThumb", "Scrollview"  }
		if( GUI.Button( screenRect, string.Empty, GUI.skin.customStyles[0] ) ) {
			
			// Drawn after the dialog's own controls, the full-screen empty button catches mouse
			// clicks those controls did not take. Using the event keeps it from reaching anything
			// drawn later.
			Event.current.Use();
		}
		
		// only restore when prefab GUI skin is setup
		if( guiSkin != null )
		{
			// The skin is restored only when a swap happened; otherwise oldGuiSkin could hold a
			// skin from an earlier call.
			GUI.skin = oldGuiSkin;
		}
    }
	
	#region login process
	/// <summary>
	/// Selects which set of controls drawGUI shows. It is set by changeMode, show and
	/// btnCancelLogin.
	/// </summary>
	private enum Mode
	{
		LOGIN_MODE,
		REGISTER_MODE,
		NOTICE_MODE,
	}
	
	private bool _displayNotice;
	
	private Mode _mode;
	
	/// <summary>
	/// Entering register mode blanks username, password and email so a new account starts empty.
	/// Returning to login reloads the saved name and password from LoginAccount and discards
	/// anything typed in register mode.
	/// </summary>
	private void changeMode( Mode mode )
	{
		_mode = mode;
        
		if( _mode == Mode.REGISTER_MODE ) 
		{
			username = string.Empty;
			password = string.Empty;
			email = string.Empty;
		}
		else if( _mode == Mode.LOGIN_MODE ) 
		{
			username = LoginAccount.UserName;
			password = LoginAccount.Password;
		}
	}
	
	/// <summary>
	/// www is assigned when a request is sent and cleared once its response is read, so a non-null
	/// value means a request is in flight. Nothing queues requests, so a caller that gets false has
	/// to try again later.
	/// </summary>
	private bool canMakeRequest()
	{
		if( www != null ) 
		{
			// occupied
			return false;
		}
		return true;
	}
	
    /// <summary>
    /// Resets to login mode, hides the dialog and sends OnLoginCancel. A request that is already in
    /// flight is not stopped and can still report later.
    /// </summary>
    public void btnCancelLogin()
	{
		_mode = Mode.LOGIN_MODE;
		
		hide();
		if( loginMsgReceiver != null ) 
		{
			loginMsgReceiver.SendMessage( "OnLoginCancel" );
		}
	}
	
	// login after request nonce 
	public bool btnLogin()
	{
		// Returns false for empty fields without any message, so the receiver gets no OnLoginFail
		// in that case. It returns true only when the nonce request was actually started.
		if( string.IsNullOrEmpty( username ) || string.IsNullOrEmpty( password ) ) 
		{
			// nothing will happen, otherwise will fire login fail
			return false;
		}
		if( canMakeRequest() ) 
		{
			// show keeps the component enabled, which Update needs in order to start the second
			// step once the nonce arrives.
			show();
			StartCoroutine( requestNonce() );
            return true;
		}
        return false;
	}

    /// <summary>
    /// Login with a 91 platform account.
    /// </summary>
    /// <returns><c>true</c>, if the request was started, <c>false</c> otherwise.</returns>
    /// <param name="uin">Uin, the platform user id.</param>
    /// <param name="nickname">Nickname.</param>
    /// <param name="sessionId">Session identifier.</param>
    public bool login91( string uin, string nickname, string sessionId )
    {
        // Like the other entry points below, it returns false without queueing when a request is
        // already in flight. The outcome arrives later by SendMessage.
        if (canMakeRequest())
        {
            StartCoroutine(requestLogin91( uin, nickname, sessionId ));
            return true;
        }
        return false;
    }

    // login by device id
    public bool loginDeviceId( string deviceId, string nickname, int autoCreateAccount )
    {
        // The device id is RSA-encrypted inside requestLoginDeviceId, and autoCreateAccount is
        // passed through as an int field.
        if (canMakeRequest())
        {
            StartCoroutine(requestLoginDeviceId(deviceId, nickname, autoCreateAccount ));
            return true;
        }
        return false;
    }

    public bool login360( string authorCode, string token360, string nickname, int autoCreateAccount, string registerKeycode )
    {
        // Returns true once requestLogin360 is started. On success, that coroutine also copies the
        // saved user name into the username field.
        if( canMakeRequest() ) 
        {
            StartCoroutine( requestLogin360( authorCode, token360, nickname, autoCreateAccount, registerKeycode ) );
            return true;
        }
        return false;
    }
    
    public bool loginZalrovikMember( string username, string password, string nickname, int autoCreateAccount )
    {
        // The credentials are used only for this request. On success they are saved through
        // saveUsernamePassword, and the receiver is asked to pick a bypass, which is then used by
        // loginZalrovikBypass.
        if (canMakeRequest())
        {
            StartCoroutine(requestLoginZalrovikMember(username, password, nickname, autoCreateAccount ));
            return true;
        }
        return false;
    }
    
    public bool loadBypassList()
    {
        // The raw response text is handed to OnLoadBypassList without parsing.
        if( canMakeRequest() ) 
        {
            StartCoroutine( requestLoadBypassList() );
            return true;
        }
        return false;
    }
    
    public bool loginZalrovikBypass( int bypassId, string nickname, int autoCreateAccount )
    {
        // Posts zalrovikUid and zalrovikToken as they stand, so it expects an earlier successful
        // loginZalrovikMember to have filled them.
        if (canMakeRequest())
        {
            StartCoroutine(requestLoginZalrovikBypass(bypassId, nickname, autoCreateAccount ));
            return true;
        }
        return false;
    }
    
    public bool loginBypass( int bypassId, string nickname, int autoCreateAccount )
    {
        // Posts the dialog's username field and LoginAccount.Token, so it expects an earlier login
        // to have filled both.
        if (canMakeRequest())
        {
            StartCoroutine(requestLoginBypass(bypassId, nickname, autoCreateAccount ));
            return true;
        }
        return false;
    }

    public bool registerQuick( string nickname )
    {
        // Success is reported as OnLoginFail with "REGISTER_OK", after the credentials the server
        // generated have been stored.
        if (canMakeRequest())
        {
            StartCoroutine(requestRegisterQuick( nickname ));
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// First login step, which posts only the username. A JSON reply with status "ok" stores the
	/// nonce for Update. A network error, any other status or a missing status gives OnLoginFail
	/// "CONNECTION_ERROR", and the literal reply "maintain" gives "MAINTAIN".
	/// </summary>
	private IEnumerator requestNonce()
	{
		WWWForm form = new WWWForm();
		form.AddField( "username", username );
		
		// Each request bumps the counter that Awake seeded with the server ID in its upper 32
		// bits. With server ID 2 the base is 2 << 32 = 8589934592, so the first request sends
		// 8589934593.
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );
			
		www = new WWW( urlLink.prefix + urlLink.nonceUrl, form );
		yield return www;
		
		if( www.error != null ) {
			
			EditorLog( www.error );
			
			// Clearing www before reporting frees the slot, so a receiver that reacts to the
			// failure can start a new request at once.
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string jsonString = www.text;
			www = null;
			
			EditorLog( jsonString );
			
            // A bare "maintain" body is checked before JSON parsing and reported as "MAINTAIN".
            // Most request methods here apply the same check.
            if( jsonString == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            
            else 
			{
		        // json parser
                JSONObject jsonObj = new JSONObject( jsonString );
                JSONObject statusObj = jsonObj.GetField( "status" );
                
                bool fromNonce = false;
                if( statusObj != null )
                {
                    if( statusObj.str == "ok" ) 
                    {
                        JSONObject nonceObj = jsonObj.GetField( "nonce" );
                        // Setting the field hands the work to Update. fromNonce records that the
                        // hand-off happened, so every other reply is reported as a failure.
                        nonce = nonceObj.str;
                        fromNonce = true;
                    }
                }
                
                if( fromNonce == false ) 
                {
			        if( loginMsgReceiver != null ) {
				        loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			        }
                    yield break;
			    }
            }
		}
	}
	
	/// <summary>
	/// Second login step. The password is not sent as typed: it is hashed with the username, that
	/// hash is hashed again with the nonce, and the two hashes joined by ";" are RSA-encrypted with
	/// the generated public key. The reply is parsed as a query string, not JSON.
	/// </summary>
	private IEnumerator requestLogin( string nonce )
	{		
		WWWForm form = new WWWForm();
		form.AddField( "username", username );
				
		// Appending the username means the same password yields different hashes for different
		// accounts, and the nonce then makes the second hash differ on every login.
		string sha1Password = Hash.sha1( password + username );
		string encryptedNonce = Hash.sha1( sha1Password + nonce );

		string encryptedData = Hash.rsaEncrypt( sha1Password + ";" + encryptedNonce, PublicKeyGenerator.GetPublicKey() );
		form.AddField( "password", encryptedData ); // hashed password + hashed { hashed password + nonce }
		
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );
			
		www = new WWW( urlLink.prefix + urlLink.loginUrl, form );
		yield return www;
		
		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
				// Only the "success" and "error" statuses act. Any other value, or a null table,
				// sends nothing and leaves the dialog shown.
				Hashtable ht = Url.getQueryString( strQuery );
				
				if( ht != null ) 
				{
					if( ht[ "status"] as string == "success" ) 
					{
						// OK
						// save login account
						saveAccount( ht, true );

						hide();

                        if( loginMsgReceiver != null ) 
                        {
                            // check flag, let language dialog detect whether we need open it(require first select bypass)
                            // implicitly make undetectable bug, open language dialog -> press cancel -> return this message -> felt need select bypass -> error
                            if( GameConfig.EnableLoginBypass )
                            {
                                // With EnableLoginBypass set, a good login is still sent as
                                // OnLoginFail "REQUIRE_SELECT_BYPASS", so the receiver chooses a
                                // bypass before continuing. Otherwise OnLoginOK carries "0" where
                                // the bypass logins send their bypassId.
                                loginMsgReceiver.SendMessage( "OnLoginFail", "REQUIRE_SELECT_BYPASS" );
                            }
                            else 
                            {
						        loginMsgReceiver.SendMessage( "OnLoginOK", "0" );
                            }
					    }
					} 
					else if( ht[ "status"] as string == "error" ) 
					{
						// On error the dialog is hidden before the receiver hears of it, so the
						// receiver decides whether to show it again.
						hide();

                        if( loginMsgReceiver != null ) 
						{
							// The reply's desc value is passed through as the failure reason.
							loginMsgReceiver.SendMessage( "OnLoginFail", ht[ "desc"] );
						}
					}
				}
			}
		}
	}
    
    /// <summary>
    /// Posts uin, nickname and sessionId as plain form fields and handles the query-string reply
    /// like requestLogin. The difference is that success sends OnLoginOK whatever EnableLoginBypass
    /// holds.
    /// </summary>
    private IEnumerator requestLogin91( string uin, string nickname, string sessionId )
    {
		WWWForm form = new WWWForm();
		form.AddField( "uin", uin );
		form.AddField( "nickname", nickname );
		form.AddField( "sessionId", sessionId );

		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );

        www = new WWW( urlLink.prefix + urlLink.login91Url, form );
        yield return www;
         
        if( www.error != null ) 
        {
            EditorLog( www.error );
            
            www = null;
            
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
        }
        else 
        {
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
            {
                Hashtable ht = Url.getQueryString( strQuery );
                
                if( ht != null ) 
                {
                    if( ht[ "status"] as string == "success" ) 
                    {
                        // OK
                        // save login account
                        saveAccount( ht, true );
                        
                        hide();
                        
                        if( loginMsgReceiver != null ) 
                        {
                            loginMsgReceiver.SendMessage( "OnLoginOK", "0" );
                        }
                    } 
                    else if( ht[ "status"] as string == "error" ) 
                    {
                        hide();

                        if( loginMsgReceiver != null ) 
                        {
                            loginMsgReceiver.SendMessage( "OnLoginFail", ht[ "desc"] );
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Handles the reply like requestLogin91, but the device id is RSA-encrypted and the account is
    /// saved with saveFlag false. As a result, LoginAccount is updated without its saveAccount
    /// being called.
    /// </summary>
    private IEnumerator requestLoginDeviceId( string deviceId, string nickname, int autoCreateAccount )
    {
        WWWForm form = new WWWForm();
        form.AddField( "deviceId", Hash.rsaEncrypt( deviceId, PublicKeyGenerator.GetPublicKey() ) );
		form.AddField( "nickname", nickname );
        form.AddField( "autoCreateAccount", autoCreateAccount );

		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );

        www = new WWW( urlLink.prefix + urlLink.loginDeviceIdUrl, form );
        yield return www;
        
		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
				Hashtable ht = Url.getQueryString( strQuery );
				
				if( ht != null ) 
				{
					if( ht[ "status"] as string == "success" ) 
					{
						// OK
						// save login account
						saveAccount( ht, false ); // save without save to file

						hide();
						
						if( loginMsgReceiver != null ) 
						{
							loginMsgReceiver.SendMessage( "OnLoginOK", "0" );
						}
					} 
					else if( ht[ "status"] as string == "error" ) 
					{
						hide();

                        if( loginMsgReceiver != null ) 
						{
							loginMsgReceiver.SendMessage( "OnLoginFail", ht[ "desc"] );
						}
					}
				}
			}
        }
    }
    
    /// <summary>
    /// Does nothing, silently, while another request is running.
    /// </summary>
    public void btnRegister()
    {
		if( canMakeRequest() ) 
		{
			StartCoroutine( requestRegister() );
		}
	}
    
    /// <summary>
    /// The password is RSA-encrypted without the hashing used at login. The endpoint is chosen by
    /// priority: the keycode URL when ENABLE_KEYCODE_REGISTER is on, then registerZalrovikAccount
    /// for either of the two listed server IDs, then registerUrl. The reply is plain text.
    /// </summary>
    private IEnumerator requestRegister()
    {
        WWWForm form = new WWWForm();
        form.AddField( "username", username );
        form.AddField( "nickname", nickname );

		string encryptedData = Hash.rsaEncrypt( password, PublicKeyGenerator.GetPublicKey() );
		form.AddField( "password", encryptedData );
		form.AddField( "email", email );
        form.AddField( "keycode", keycode );

        transactionId++;
        form.AddField( "transactionId", transactionId.ToString() );

		if( GameConfig.ENABLE_KEYCODE_REGISTER ) 
		{
			www = new WWW( urlLink.prefix + urlLink.registerKeycodeUrl, form );
		} 
		else if( GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK ||
                GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE )
		{
			www = new WWW( urlLink.prefix + urlLink.registerZalrovikAccount, form );
		}
		else 
		{
			www = new WWW( urlLink.prefix + urlLink.registerUrl, form );
		}
        yield return www;

		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				// Connection errors report through OnRegisterFail and show no notice; only a
				// server reply starts one.
				loginMsgReceiver.SendMessage( "OnRegisterFail", "CONNECTION_ERROR" );
			}
		} 
		else 
        {
  			string strRet = www.text;
			www = null;
			
			// Any server reply starts a notice with a fresh deadline measured from now, which
			// drawGUI then honours.
			_displayNotice = true;
			_displayNoticeTime = Time.realtimeSinceStartup + noticeShowTime;
			
            if( strRet == "OK" ) 
            {
                EditorLog( "Register OK" );
                
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnRegisterOK", null );
                }
                
                lblNotice = lblRegSuccess;
            }
            else if( strRet == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnRegisterFail", "MAINTAIN" );
                }
            }
            else 
			{
				EditorLog( "Register Fail {" + strRet + "}" );
				
				if( loginMsgReceiver != null ) 
				{
					loginMsgReceiver.SendMessage( "OnRegisterFail", strRet );
				}
				
				// "ACCOUNT_EXIST" selects its own text. Every other reply string is passed as it
				// stands to OnRegisterFail and shown with the generic failure text.
				if( strRet == "ACCOUNT_EXIST" ) 
				{
					lblNotice = lblAccountExist;
				}
				else
				{
					lblNotice = lblRegFail;
				}
			}
		}
    }
    #endregion

    #region token
    public void extendToken()
    {
        // Runs only when the request slot is free and LoginAccount reports a valid token;
        // otherwise nothing is sent and no OnExtendToken arrives.
        if( canMakeRequest() && LoginAccount.isTokenValid() )
        {
            StartCoroutine( requestExtendToken() );
        }
    }
    
    /// <summary>
    /// Posts the stored name and token. OnExtendToken carries "1" only when the status is "ok" and
    /// all four fields are present; an error, another status or a missing field gives "0".
    /// </summary>
    private IEnumerator requestExtendToken()
    {
        WWWForm form = new WWWForm();
        form.AddField( "username", LoginAccount.UserName );
        form.AddField( "token", LoginAccount.Token );
        
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );
			
        www = new WWW( urlLink.prefix + urlLink.extendTokenUrl, form );
        yield return www;
        
		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnExtendToken", "0" );
			}
		} 
		else 
		{
			string jsonString = www.text;
			www = null;
			
			EditorLog( jsonString );

	        // json parser
	        JSONObject jsonObj = new JSONObject( jsonString );
	        JSONObject statusObj = jsonObj.GetField( "status" );
	        
	        bool success = false;
            
            if( statusObj != null ) 
            {
	            if( statusObj.str == "ok" ) 
	            {
	                JSONObject usernameObj = jsonObj.GetField( "username" );
	                JSONObject tokenObj = jsonObj.GetField( "token" );
	                JSONObject tokenExpireTimeObj = jsonObj.GetField( "tokenExpireTime" );
	                JSONObject tokenLifeTimeObj = jsonObj.GetField( "tokenLifeTime" );
	                
	                if( usernameObj != null && tokenObj != null && tokenExpireTimeObj != null && tokenLifeTimeObj != null ) 
	                {
	                    LoginAccount.UserName = usernameObj.str;
	                    LoginAccount.Token = tokenObj.str;
	                    LoginAccount.TokenLifeTime = int.Parse( tokenLifeTimeObj.str );
	                    // The server's tokenExpireTime is required but not read. Expiry is local
	                    // Unix time plus the lifetime, for example 1000000 + 3600 = 1003600.
	                    LoginAccount.TokenExpireTime = Util.getUnixTimeStamp() + LoginAccount.TokenLifeTime;
	                    
	                    if( loginMsgReceiver != null ) 
	                    {
	                        loginMsgReceiver.SendMessage( "OnExtendToken", "1" );
	                    }
	                    
	                    success = true;
	                }
	            }
			}
			// One flag covers both a non-ok status and missing fields, so each reply produces
			// exactly one OnExtendToken.
			if( success == false )
			{
				if( loginMsgReceiver != null ) 
				{
					loginMsgReceiver.SendMessage( "OnExtendToken", "0" );
				}
			}
        }
    }
    #endregion

    /// <summary>
    /// Handles the reply like requestLogin, including the EnableLoginBypass switch. After saving,
    /// it copies LoginAccount.UserName into the username field so that a later requestLoginBypass
    /// posts the server's name.
    /// </summary>
    private IEnumerator requestLogin360( string authorCode, string token360, string nickname, int autoCreateAccount, string registerKeycode )
    {
        WWWForm form = new WWWForm();
        form.AddField( "authorCode", authorCode );
        form.AddField( "token360", token360 );
		form.AddField( "nickname", nickname );
        form.AddField( "autoCreateAccount", autoCreateAccount.ToString() );
        form.AddField( "registerKeycode",registerKeycode );
		
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );

		www = new WWW( urlLink.prefix + urlLink.login360, form );
        yield return www;

		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
				Hashtable ht = Url.getQueryString( strQuery );
				
				if( ht != null ) 
				{
					if( ht[ "status"] as string == "success" ) 
					{
						// OK
						// save login account
						saveAccount( ht, true );

						hide();

                        username = LoginAccount.UserName;

                        if( loginMsgReceiver != null ) 
                        {
                            // check flag, let language dialog detect whether we need open it(require first select bypass)
                            // implicitly make undetectable bug, open language dialog -> press cancel -> return this message -> felt need select bypass -> error
                            if( GameConfig.EnableLoginBypass )
                            {
                                loginMsgReceiver.SendMessage( "OnLoginFail", "REQUIRE_SELECT_BYPASS" );
                            }
                            else 
                            {
						        loginMsgReceiver.SendMessage( "OnLoginOK", "0" );
                            }
					    }
					} 
					else if( ht[ "status"] as string == "error" ) 
					{
						hide();

                        if( loginMsgReceiver != null ) 
						{
							loginMsgReceiver.SendMessage( "OnLoginFail", ht[ "desc"] );
						}
					}
				}
			}
		}
	}
	
	// zalrovik member info
	public string zalrovikUid;
	/// <summary>
	/// zalrovikUid, zalrovikUsername and zalrovikToken are filled by requestLoginZalrovikMember,
	/// and the uid and token are posted again by requestLoginZalrovikBypass. zalrovikServerID is
	/// set to bypassId plus one after a bypass login.
	/// </summary>
	public string zalrovikUsername;
    public string zalrovikToken;
    public int zalrovikServerID;

	// funimax member info
	public string funimaxUid;

    /// <summary>
    /// The username and password parameters hide the dialog fields of the same names, so the form
    /// uses the caller's values. A JSON "ok" stores the member fields and asks for bypass
    /// selection; any other reply forwards the status string, or an empty string when the status is
    /// absent.
    /// </summary>
    private IEnumerator requestLoginZalrovikMember( string username, string password, string nickname, int autoCreateAccount )
    {
        WWWForm form = new WWWForm();
        form.AddField( "username", username );
		form.AddField( "password", Hash.rsaEncrypt( password, PublicKeyGenerator.GetPublicKey() ) );
		form.AddField( "nickname", nickname );
        form.AddField( "autoCreateAccount", autoCreateAccount.ToString() );
		
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );

		www = new WWW( urlLink.prefix + urlLink.loginZalrovikMember, form );
        yield return www;

		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
		        // json parser
                JSONObject jsonObj = new JSONObject( strQuery );
                JSONObject statusObj = jsonObj.GetField( "status" );
                
                if( statusObj != null && statusObj.str == "ok" )
                {
                    zalrovikUid = jsonObj.GetField( "zalrovikUid" ).str;
                    zalrovikUsername = jsonObj.GetField( "zalrovikUsername" ).str;
                    zalrovikToken = jsonObj.GetField( "zalrovikToken" ).str;
                    
                    // save username and password
                    saveUsernamePassword( username, password );
   
                    if( loginMsgReceiver != null ) 
					{
						loginMsgReceiver.SendMessage( "OnLoginFail", "REQUIRE_SELECT_BYPASS" );
					}
                }
                else
                {
                    if( loginMsgReceiver != null ) 
					{
						loginMsgReceiver.SendMessage( "OnLoginFail", statusObj != null ? statusObj.str : string.Empty );
					}
                }
            }
        }
    }
    
    /// <summary>
    /// Posts only the transaction id. Apart from errors and "maintain", the reply text is forwarded
    /// without any checks.
    /// </summary>
    private IEnumerator requestLoadBypassList()
    {
        WWWForm form = new WWWForm();
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );

        www = new WWW( urlLink.prefix + urlLink.loadBypassList, form );
        yield return www;

		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoadBypassList", strQuery );
                }
            }
        }
    }

    /// <summary>
    /// Exchanges the member uid and token for a game token. On "ok" with all four fields, it fills
    /// LoginAccount without calling LoginAccount.saveAccount and reports OnLoginOK with bypassId as
    /// text.
    /// </summary>
    private IEnumerator requestLoginZalrovikBypass( int bypassId, string nickname, int autoCreateAccount )
    {
        WWWForm form = new WWWForm();
        form.AddField( "bypassId", bypassId.ToString() );
        form.AddField( "zalrovikUid", zalrovikUid );
        form.AddField( "zalrovikToken", zalrovikToken );
        form.AddField( "nickname", nickname );
        form.AddField( "autoCreateAccount", autoCreateAccount.ToString() );
        
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );

        www = new WWW( urlLink.prefix + urlLink.loginZalrovikBypass, form );
        yield return www;

		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
		        // json parser
                JSONObject jsonObj = new JSONObject( strQuery );
                JSONObject statusObj = jsonObj.GetField( "status" );
                
                if( statusObj != null && statusObj.str == "ok" )
                {
                    JSONObject usernameObj = jsonObj.GetField( "username" );
        	        JSONObject tokenObj = jsonObj.GetField( "token" );
        	        JSONObject tokenExpireTimeObj = jsonObj.GetField( "tokenExpireTime" );
        	        JSONObject tokenLifeTimeObj = jsonObj.GetField( "tokenLifeTime" );
        	        
        	        if( usernameObj != null && tokenObj != null && tokenExpireTimeObj != null && tokenLifeTimeObj != null ) 
        	        {
                        LoginAccount.UserName = usernameObj.str;
        	            LoginAccount.Token = tokenObj.str;
        	            LoginAccount.TokenLifeTime = int.Parse( tokenLifeTimeObj.str );
        	            LoginAccount.TokenExpireTime = Util.getUnixTimeStamp() + LoginAccount.TokenLifeTime;
                        // Stored one higher than bypassId, so bypassId 0 gives zalrovikServerID 1.
                        zalrovikServerID = bypassId + 1;
                        
                        if( loginMsgReceiver != null ) 
					    {
						    loginMsgReceiver.SendMessage( "OnLoginOK", bypassId.ToString() );
					    }
                    }
                }
                else
                {
                    if( loginMsgReceiver != null ) 
					{
						loginMsgReceiver.SendMessage( "OnLoginFail", statusObj != null ? statusObj.str : string.Empty );
					}
                }
            }
        }
    }

    /// <summary>
    /// Same JSON handling as requestLoginZalrovikBypass, but the player is identified by the
    /// username field and the current LoginAccount.Token, and zalrovikServerID is left untouched.
    /// </summary>
    private IEnumerator requestLoginBypass( int bypassId, string nickname, int autoCreateAccount )
    {
        WWWForm form = new WWWForm();
        form.AddField( "username", username );
        form.AddField( "token", LoginAccount.Token );
        form.AddField( "bypassId", bypassId.ToString() );
        form.AddField( "nickname", nickname );
        form.AddField( "autoCreateAccount", autoCreateAccount.ToString() );
        
		transactionId++;
		form.AddField( "transactionId", transactionId.ToString() );

        www = new WWW( urlLink.prefix + urlLink.loginBypass, form );
        yield return www;

		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
		{
			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );
			
            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
		        // json parser
                JSONObject jsonObj = new JSONObject( strQuery );
                JSONObject statusObj = jsonObj.GetField( "status" );
                
                if( statusObj != null && statusObj.str == "ok" )
                {
                    JSONObject usernameObj = jsonObj.GetField( "username" );
        	        JSONObject tokenObj = jsonObj.GetField( "token" );
        	        JSONObject tokenExpireTimeObj = jsonObj.GetField( "tokenExpireTime" );
        	        JSONObject tokenLifeTimeObj = jsonObj.GetField( "tokenLifeTime" );
        	        
        	        if( usernameObj != null && tokenObj != null && tokenExpireTimeObj != null && tokenLifeTimeObj != null ) 
        	        {
                        LoginAccount.UserName = usernameObj.str;
        	            LoginAccount.Token = tokenObj.str;
        	            LoginAccount.TokenLifeTime = int.Parse( tokenLifeTimeObj.str );
        	            LoginAccount.TokenExpireTime = Util.getUnixTimeStamp() + LoginAccount.TokenLifeTime;
                        
                        if( loginMsgReceiver != null ) 
					    {
						    loginMsgReceiver.SendMessage( "OnLoginOK", bypassId.ToString() );
					    }
                    }
                }
                else
                {
                    if( loginMsgReceiver != null ) 
					{
						loginMsgReceiver.SendMessage( "OnLoginFail", statusObj != null ? statusObj.str : string.Empty );
					}
                }
            }
        }
    }

    /// <summary>
    /// Posts only a nickname, and the server replies with generated credentials. These are stored
    /// and persisted, including the password whatever savePassword holds, and then reported through
    /// OnLoginFail so that the receiver can follow up with a login.
    /// </summary>
    private IEnumerator requestRegisterQuick( string nickname )
    {
        WWWForm form = new WWWForm();
        form.AddField( "nickname", nickname );

        transactionId++;
        form.AddField( "transactionId", transactionId.ToString() );

        www = new WWW( urlLink.prefix + urlLink.registerQuick, form );
        yield return www;

		if( www.error != null ) {
			
			EditorLog( www.error );
			
			www = null;
			
			if( loginMsgReceiver != null ) 
			{
				loginMsgReceiver.SendMessage( "OnLoginFail", "CONNECTION_ERROR" );
			}
		} 
		else 
        {
  			string strQuery = www.text;
			www = null;
			
			EditorLog( strQuery );

            if( strQuery == "maintain" ) 
            {
                if( loginMsgReceiver != null ) 
                {
                    loginMsgReceiver.SendMessage( "OnLoginFail", "MAINTAIN" );
                }
                yield break;
            }
            else 
			{
		        // json parser
                JSONObject jsonObj = new JSONObject( strQuery );
                JSONObject statusObj = jsonObj.GetField( "status" );
                
                if( statusObj != null && statusObj.str == "ok" )
                {
                    // return username and password back
                    JSONObject usernameObj = jsonObj.GetField( "username" );
					JSONObject passwordObj = jsonObj.GetField( "password" );

                    if( usernameObj != null && passwordObj != null )
                    {
                        LoginAccount.UserName = usernameObj.str;
                        LoginAccount.Password = passwordObj.str;

                        // save user name
                        LoginAccount.saveAccount();
                        
                        if( loginMsgReceiver != null ) 
					    {
						    loginMsgReceiver.SendMessage( "OnLoginFail", "REGISTER_OK" );
					    }
                    }
                }
                else
                {
                    if( loginMsgReceiver != null ) 
					{
						loginMsgReceiver.SendMessage( "OnLoginFail", statusObj != null ? statusObj.str : string.Empty );
					}
                }
            }
        }
    }
    
    // from PlayerPrefs
    public void login()
    {
        // Reuses a stored session. With a valid token it reports OnLoginOK "0" at once and then
        // starts a token refresh; otherwise it opens the dialog.
        if( LoginAccount.isTokenValid() ) {
            // we are logined !
            if( loginMsgReceiver != null ) 
            {
                loginMsgReceiver.SendMessage( "OnLoginOK", "0" );
            }
            // Skipped silently if a request is already in flight, in which case no OnExtendToken
            // follows.
            extendToken();
        } else {
            // always goto login mode
            show();
        }
    }
    #region misc function
    public void show()
    {
        // Resets to login mode only when going from disabled to enabled, so calling show while the
        // dialog is visible keeps register mode and any typed text.
        if( enabled == false ) {
            _mode = Mode.LOGIN_MODE;
            enabled = true;
        }
    }
    
    public void hide()
    {
        // Disabling stops Update, so a stored nonce waits until the next show. Coroutines that are
        // already running keep going, because disabling a MonoBehaviour does not stop them.
        _displayNotice = false;
        enabled = false;
    }
    
    public bool isShow()
    {
        return enabled;
    }
    
    public void saveUsernamePassword( string username, string password )
    {
        LoginAccount.UserName = username;
        // Stores an empty password when savePassword is off, so the checkbox decides whether the
        // password is kept.
        LoginAccount.Password = savePassword ? password : string.Empty;
        LoginAccount.saveAccount();
    }

    // save other detail to PlayerPrefs
    public void saveAccount( Hashtable hashtable, bool saveFlag = true )
    {
        if( hashtable == null ) 
        {
            return;
        }
        
        // All five keys must be present; otherwise LoginAccount is left untouched. tokenExpireTime
        // is checked here, but the stored expiry is recomputed from the local clock and
        // tokenLifeTime.
        if( !hashtable.ContainsKey( "userId" ) ||
            !hashtable.ContainsKey( "username" ) ||
            !hashtable.ContainsKey( "token" ) ||
            !hashtable.ContainsKey( "tokenExpireTime" ) ||
            !hashtable.ContainsKey( "tokenLifeTime" ) ) 
        {
            return;
        }

        // get return value
        
        string userID = hashtable[ "userId" ] as string;
        string userName = hashtable[ "username" ] as string;
        string token = hashtable[ "token"] as string;
        // int.Parse throws when the value is not an integer. For example, "7200" with a local
        // timestamp of 5000 stores an expiry of 12200.
        int tokenLifeTime = int.Parse( hashtable[ "tokenLifeTime"] as string );
        
        LoginAccount.UserID = userID;
        LoginAccount.UserName = userName;
        // The password comes from the dialog's field, not from the reply, so it is what was typed
        // for this login.
        LoginAccount.Password = savePassword ? password : string.Empty;
        LoginAccount.Token = token;
        LoginAccount.TokenLifeTime = tokenLifeTime;
        LoginAccount.TokenExpireTime = Util.getUnixTimeStamp() + tokenLifeTime;
        
        // With saveFlag false, only the static LoginAccount values change; with true,
        // LoginAccount.saveAccount is also called.
        if( saveFlag ) 
        {
            LoginAccount.saveAccount();
        }
    }
    
    // retrieve from PlayerPrefs
    public void restoreAccount()
    {
        LoginAccount.restoreAccount();
        
        username = LoginAccount.UserName;
        password = LoginAccount.Password;
        // savePassword turns on when a non-empty password was stored, so the checkbox reflects the
        // choice made at the last save.
        savePassword = LoginAccount.Password.Length > 0 ;
    }
    #endregion
    
    #region debug
    // This function will cause java script log error on ajax, sad..., don't use this in release mode
    private void EditorLog( string msg )
    {
        // Writes to the Unity log only in debug mode, so builds without it drop every message,
        // including raw server replies.
        if( GameConfig.DebugMode )
        {
            Debug.Log( msg );
        }
    }
    #endregion
}
