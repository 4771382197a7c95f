/*
 * Provides a test screen that drives the login dialog and queues GameCenter commands from
 * on-screen buttons, showing the latest result in a label. Start subscribes to the login and
 * GameCenter events and runs an init command. The OnGUI buttons append commands to
 * _gameCenterCmdList, and Update starts only the head command, one at a time and at most every
 * _excuteCmdInterval seconds, while the login dialog is hidden and GameCenter is not busy.
 * resultStateEvent clears _excutingCmd and, on STATE_FINISHED, drops the head so the next command
 * can start.
 */
using UnityEngine;
using System.Collections.Generic;

public class guiTest : LanguageUI {

	private LanguageString.LangStringContent _langContent;
	private Font oldFont;
	
	bool flag = false;

    public float achievementPercent = 0.0f;

	string _msg;

	/// <summary>
	/// A first-in, first-out queue of pending commands. Index 0 is the command that is running or
	/// will run next, and it stays in place until STATE_FINISHED removes it.
	/// </summary>
	List<GameCenterCmd> _gameCenterCmdList = null;

	/// <summary>
	/// Set from the moment Update starts a command until resultStateEvent reports its outcome;
	/// while set, Update starts nothing else.
	/// </summary>
	bool _excutingCmd;
	/// <summary>
	/// Starts at 0, so the first queued command can start once Time.time reaches 3 seconds.
	/// </summary>
	float _lastExcuteCmdTime;
	float _excuteCmdInterval = 3.0f;

	// Use this for initialization
	protected override void Start () {

		base.Start();
        
		_gameCenterCmdList = new List<GameCenterCmd>();

		LoginDialogMsgHandler.loginOkEvent += loginOk;
		LoginDialogMsgHandler.loginFailEvent += loginFail;
		LoginDialogMsgHandler.loginCancelEvent += loginCancel;
		LoginDialogMsgHandler.extendTokenEvent += extendToken;

		GameCenterInitCmd gameCenterInitCmd = new GameCenterInitCmd();
		// This init command runs directly, outside the queue, so _excutingCmd does not track it.
		gameCenterInitCmd._gameIdentifier = "com.albelix.test";		
		gameCenterInitCmd.excute();

		GameCenter.resultStateEvent += resultStateEvent;
		GameCenter.reportAchievementEvent += reportAchievement;
		GameCenter.reportPlayPointEvent += reportPlayPoint;
		GameCenter.loadAchievementListEvent += loadAchievementList;
		
		GameCenter.reportLeaderboardEvent += reportLeaderboard;
		GameCenter.loadPlayerAchievementListEvent += loadPlayerAchievementList;
		GameCenter.loadLeaderboardListEvent += loadLeaderboardList;
		GameCenter.loadPlayerLeaderboardListEvent += loadPlayerLeaderboardList;

		GameCenter.getGamePointEvent += getGamePoint;
	}

	protected override bool changeLang(Language.LangType langType){

		// Looks up a scene object whose name is the current language prefix plus "LanguageString".
		// If that object is missing or has no content for langType, the failure is logged and
		// false is returned.
		string langStringName = LanguageMgr.instance().getLanguagePrefix() + "LanguageString";
		
		GameObject obj = GameObject.Find(langStringName);
		if(obj != null){
			
			LanguageString langString = obj.GetComponent<LanguageString>();
			if(useLanguageString(langString, langType)){
				return true;				
			}
		}
		
		Debug.Log("changeLang: {" + langType + "} failed " + this.gameObject);
		return false;
	}


	protected override bool useLanguageString(LanguageString langString, Language.LangType langType){
		
		if(null != langString)
		{	
			// Stores the lookup result even when it is null, so a failed lookup makes OnGUI fall
			// back to the skin's existing font.
			_langContent = langString.getContent(Language.LangTypeToString(langType));
			
			if(null != _langContent){
				return true;
			}	
		}
		
		return false;		
	}


	// Update is called once per frame
	void Update () {
	
		// Starts nothing while the login dialog is shown; this is how STATE_LOGIN_REQUIRE pauses
		// the queue until the dialog is hidden.
		if(!LoginDialog.instance().isShow() && !_excutingCmd)
		{
			// Example: a command started at 10 s that reports STATE_BUSY stays at the head and can
			// start again once Time.time reaches 13 s.
			if(_gameCenterCmdList.Count > 0 && !GameCenter.instance().isBusy() && Time.time - _lastExcuteCmdTime >= _excuteCmdInterval)
			{
				
				_lastExcuteCmdTime = Time.time;

				_excutingCmd = true;
				
				_gameCenterCmdList[0].excute();

			}
		}
		
	}
	
	void OnGUI()
	{

		if(null != _langContent){
			// The skin font is shared by all immediate-mode GUI drawing, so it is saved here and
			// restored at the end of OnGUI.
			oldFont = GUI.skin.font;
			GUI.skin.font = _langContent._font;
		}
		
		
		if(GUI.Button(new Rect(210, 0, 200, 50), "login"))
		{
			LoginDialog.instance().login();
		}

		// flag tracks only this button's toggles. Showing the dialog from resultStateEvent does
		// not change it, so the caption can differ from the dialog's real state.
		if(GUI.Button(new Rect(0, 0, 200, 50), flag ? "hide" : "show"))
		{
			flag = !flag;
			if(flag)
			{
				LoginDialog.instance().show();
			}
			else
			{
				LoginDialog.instance().hide();
			}
		}


        if (GUI.Button(new Rect(0, 50, 200, 50), "report ach"))
        {
            GameCenterReportAchievementCmd cmd = new GameCenterReportAchievementCmd();
            cmd._achievementIdentifier = "com.albelix.test.ach1";
            cmd._percentage = achievementPercent;

            // Each click appends a new command, so repeated clicks queue repeats that run in
            // order.
            _gameCenterCmdList.Add(cmd);
        }

        if (GUI.Button(new Rect(210, 50, 200, 50), "ach list"))
        {
			GameCenterLoadAchievementListCmd cmd = new GameCenterLoadAchievementListCmd();
			
			_gameCenterCmdList.Add(cmd);
		}
		
		if(GUI.Button(new Rect(420, 0, 200, 50), "player ach list"))
		{
			GameCenterLoadPlayerAchievementListCmd cmd = new GameCenterLoadPlayerAchievementListCmd();
			
			_gameCenterCmdList.Add(cmd);
		}
		
		if(GUI.Button(new Rect(420, 50, 200, 50), "report play pt"))
		{
			GameCenterReportPlayPointCmd cmd = new GameCenterReportPlayPointCmd();
			cmd._playPointType = "pt1";
			cmd._point = 1;
			
			_gameCenterCmdList.Add(cmd);
		}
		
		
		if(GUI.Button(new Rect(0, 100, 200, 50), "get game pt"))
		{
			GameCenterGetGamePointCmd cmd = new GameCenterGetGamePointCmd();
			
			_gameCenterCmdList.Add(cmd);
		}
		
		if(GUI.Button(new Rect(210, 100, 200, 50), "leaderboardList"))
		{
			GameCenterLoadLeaderboardListCmd cmd = new GameCenterLoadLeaderboardListCmd();
			
			_gameCenterCmdList.Add(cmd);
		}
		
		if(GUI.Button(new Rect(420, 100, 200, 50), "P leaderboardList"))
		{
			GameCenterLoadPlayerLeaderboardListCmd cmd = new GameCenterLoadPlayerLeaderboardListCmd();
			cmd._leaderboardIdentifier = "com.albelix.test.leaderboard1";
			
			_gameCenterCmdList.Add(cmd);
		}
		
		if(GUI.Button(new Rect(0, 150, 200, 50), "report leaderboard"))
		{
			GameCenterReportLeaderboardCmd cmd = new GameCenterReportLeaderboardCmd();
			cmd._leaderboardIdentifier = "com.albelix.test.leaderboard1";
			cmd._value = 1;
			
			_gameCenterCmdList.Add(cmd);
		}
		

		if(_msg != null)	GUI.Label(new Rect(60, 200, 400, 50), _msg);

		if(null != _langContent){
			GUI.skin.font = oldFont;
		}
	}	

	void loginOk(int bypassId)
	{
		_msg = "Login OK";
		Debug.Log("Unity: login ok");
		
		// Passes the bypass id from OnLoginOK, which is 0 when none was sent, to GameConnection
		// for the game-server login.
		GameConnection.instance().gameLogin(bypassId);
	}
	
	void loginFail(string param)
	{
		_msg = param;
		Debug.Log("Unity: login fail {" + param + "}");
	}
	
	void loginCancel()
	{
		_msg = "login cancel";
		Debug.Log("Unity: login cancel");
	}
	
	void extendToken(bool result)
	{
		_msg = (result ? "extend ok" : "extend fail");
		Debug.Log("Unity: " + _msg);
	}

	#region gameCenter

	void resultStateEvent(GameCenter.ResultState state)
	{
		switch(state)
		{
		case GameCenter.ResultState.STATE_LOGIN_REQUIRE:
		
			_msg = "GameCenter requestLogin";
			LoginDialog.instance().show();
			
			Debug.Log(_msg);
			
			// The command stays at the head, so it runs again once the dialog is hidden and the
			// interval has passed.
			_excutingCmd = false;

			break;
		
		case GameCenter.ResultState.STATE_BUSY:
		
			_msg = "GameCenter Busy";
			Debug.Log(_msg);

			//retry later
			_excutingCmd = false;

			break;
		
		case GameCenter.ResultState.STATE_NETWORK_ERROR:
		
			_msg = "GameCenter request network error";
			Debug.Log(_msg);

			//retry later
			_excutingCmd = false;

			break;
		
		case GameCenter.ResultState.STATE_FINISHED:
		
			Debug.Log("GameCenter request finished");
			
			_excutingCmd = false;

			//run next command immediately after finished
			_lastExcuteCmdTime = Time.time - _excuteCmdInterval;

			// Removes the head, which is the command Update started. Update only ever starts index
			// 0 and starts nothing else until _excutingCmd clears.
			_gameCenterCmdList.RemoveAt(0);
			
			break;	
			
		default :
			
			// Other states leave _excutingCmd set, so Update starts no further command after them.
			Debug.Log("uncatched state: " + state);
			break;
		}	
	}
	
	void reportAchievement(bool result, float percentage)
	{
		_msg = "Unity: reportAchievement {" + result + "} {" + percentage + " }";
		Debug.Log(_msg);
	}
    
	void reportLeaderboard(string leaderboardIdentifier, bool result, int value)
	{
		_msg = "Unity: reportLeaderboard {" + result + "} {" + leaderboardIdentifier + " " + value + " }";
		Debug.Log(_msg);
	}
	
	void reportPlayPoint(bool result, int point)
	{
		_msg = "Unity: reportPlayPoint {" + result + "} {" + point + " }";
		Debug.Log(_msg);
	}

	void loadAchievementList(bool result)
	{
		Debug.Log("Unity: loadAchievementList {" + result + "}");
		
		if(result)
		{
			foreach(KeyValuePair<string, GameCenter.AchievementInfo> pair in GameCenter.instance()._achievementList)
			{
				string str = pair.Value._name;

				// _msg is overwritten for each entry, so the label ends up showing the last
				// achievement name while every name is logged.
				_msg = str;
				Debug.Log(_msg);
			}
		}
	}

	
	void loadPlayerAchievementList(bool result)
	{
		// This header is replaced by the first entry when the list is non-empty, and it is never
		// logged.
		_msg = "Unity: loadPlayerAchievementList {" + result + "}";
		
		if(result)
		{
			foreach(KeyValuePair<string, float> pair in GameCenter.instance()._playerAchievementList)
			{
				string str = pair.Key + " " + pair.Value;
				
				_msg = str;			
				Debug.Log(_msg);
			}
		}
	}
	
	void loadLeaderboardList(bool result)
	{
		Debug.Log("Unity: loadLeaderboardList {" + result + "}");
		
		if(result)
		{
			foreach(KeyValuePair<string, GameCenter.LeaderboardInfo> pair in GameCenter.instance()._leaderboardList)
			{
				string str = pair.Key + " " + pair.Value._name;
				
				_msg = str;
				Debug.Log(_msg);
			}
		}
	}
	

	void loadPlayerLeaderboardList(string leaderboardIdentifier, bool result)
	{
		_msg = "Unity: loadPlayerLeaderboardList {" + result + "}";		
		
		if(result)
		{
			foreach(KeyValuePair<string, long> pair in GameCenter.instance()._playerLeaderboardList)
			{
				// As in the other list handlers, the label keeps only the last entry while each
				// entry is logged.
				string str = leaderboardIdentifier + " " + pair.Key + " " + pair.Value;
				
				_msg = str;			
				Debug.Log(_msg);
			}
		}
	}
	
	void getGamePoint(bool result, int purchasePoint, int playPoint)
	{
		_msg = "Unity: getGamePoint {" + result + "} {" + purchasePoint + ", " + playPoint + " }";
		Debug.Log(_msg);
	}
	
	#endregion
}
