/*
 * Receives login, token and registration results as string messages and forwards each one to a
 * static C# event, converting the payload where needed. A successful login also starts a timer in
 * Update that calls LoginDialog's extendToken every extendTokenTime seconds of real time. Because
 * the events are static, subscribers stay attached no matter which instance relays the message.
 */
using UnityEngine;





public class LoginDialogMsgHandler : MonoBehaviour {
	
    public delegate void OnLoginOKDelegate(int bypassId);
    public static event OnLoginOKDelegate loginOkEvent;
	
    public delegate void OnLoginFailDelegate(string param);
    public static event OnLoginFailDelegate loginFailEvent;
	
    public delegate void OnLoginCancelDelegate();
    public static event OnLoginCancelDelegate loginCancelEvent;
	
    public delegate void OnExtendTokenDelegate(bool result);
    public static event OnExtendTokenDelegate extendTokenEvent;

    public delegate void OnRegisterOKDelegate();
    public static event OnRegisterOKDelegate registerOkEvent;

    public delegate void OnRegisterFailDelegate(string param);
    public static event OnRegisterFailDelegate registerFailEvent;

    public delegate void OnLoadBypassListDelegate(string param);
    public static event OnLoadBypassListDelegate loadBypassListEvent;

	public bool useAndroidPlugin = false;

	public float extendTokenTime = 12;
    /// <summary>
    /// The value -1 keeps token refresh off until the first OnLoginOK.
    /// </summary>
    private float nextExtendTokenTime = -1;
    
    void Awake ()
    {
		// Gives the object its type name as a fixed name. The handler methods take only a string
		// or no argument and are not called in this code, which fits senders that find their
		// target object by name.
		gameObject.name = this.GetType().ToString();
		DontDestroyOnLoad(this);
    }
	
	void OnLoginOK(string bypassId)
	{
		if(loginOkEvent != null)
		{
            // A null id becomes 0; any other string must parse as an int, or int.Parse throws. The
            // refresh timer starts only when a login handler is subscribed.
            loginOkEvent(bypassId == null ? 0 : int.Parse(bypassId));
            nextExtendTokenTime = Time.realtimeSinceStartup + extendTokenTime;
		}		
	}

	void OnLoginFail(string param)
	{
		if(loginFailEvent != null)
		{
			loginFailEvent(param);
		}		
	}
	
	void OnLoginCancel()
	{
		if(loginCancelEvent != null)
		{
			loginCancelEvent();
		}		
	}
	
	void OnExtendToken(string param)
	{	
		if(extendTokenEvent != null)
		{
			// Only the exact string "1" counts as success.
			extendTokenEvent(param == "1");
		}
	}

	void OnRegisterOK()
	{
		if(registerOkEvent != null)
		{
			registerOkEvent();
		}	
	}

	void OnRegisterFail(string param)
	{
		if(registerFailEvent != null)
		{
			registerFailEvent(param);
		}		
	}

	void OnLoadBypassList(string param)
	{
		if(loadBypassListEvent != null)
		{
			loadBypassListEvent(param);
		}		
	}

	void Update()
	{
		// realtimeSinceStartup ignores Time.timeScale. After a login at 100 s, the first refresh
		// runs on the first frame past 112 s and then repeats about every 12 s.
		if(nextExtendTokenTime > 0 && nextExtendTokenTime < Time.realtimeSinceStartup)
		{
			extendToken();
            nextExtendTokenTime = Time.realtimeSinceStartup + extendTokenTime;
		}
	}
	
	void extendToken()
	{
		LoginDialog.instance().extendToken();
	}
	
}
