/*
 * Runs the settings popup: it shows one of four layouts, turns background music and sound effects
 * on or off, and opens help, about, contact and quit actions. display must be called first, since
 * it picks the active layout group, looks up the four toggle buttons and syncs them. After that,
 * onButtonPressed updates the GameConfig flags and calls syncToggleButton, which saves both flags
 * to PlayerPrefs and sets the buttons' selected state. Popups created with this handler report
 * back through onPopupButtonPressed. One instance is kept as a static singleton.
 */
using UnityEngine;

public class GUIPopupSettingStateHandler : GUIStateHandler, PopupHandler
{
	/// <summary>
	/// Holds the first instance that ran Awake; any later copy destroys its own GameObject and
	/// never replaces it.
	/// </summary>
	private static GUIPopupSettingStateHandler _instance;
	
	/// <summary>
	/// Points at whichever of the four groups below display last made visible; the toggle buttons
	/// are looked up in this group.
	/// </summary>
	private GUIMain.GUIComponentGroup _popupSettingGroup;
	private GUIMain.GUIComponentGroup _popupSettingAllGroup;
	private GUIMain.GUIComponentGroup _popupSettingNormalGroup;
	private GUIMain.GUIComponentGroup _popupSettingSoundOnlyGroup;
	private GUIMain.GUIComponentGroup _popupSettingIOSGroup;
	
	private GUIMain.GUIComponent _btnOpenBGMusic;
	private GUIMain.GUIComponent _btnCloseBGMusic;
	private GUIMain.GUIComponent _btnOpenSoundEffect;
	private GUIMain.GUIComponent _btnCloseSoundEffect;
	
	private Mode _mode;
	
	public enum Mode
	{
		ALL,
		NORMAL,
		SOUND_ONLY,
		IOS
	}
	
	public GUIPopupSettingStateHandler()
	{
	}

	/// <summary>
	/// If an instance already exists, the new object destroys itself and returns, so the first
	/// instance stays registered.
	/// </summary>
	void Awake()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			_instance = this;
		}
	}

	/// <summary>
	/// Clears the static reference only when it still points here, so a destroyed duplicate cannot
	/// null out the live instance.
	/// </summary>
	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public static GUIPopupSettingStateHandler Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public override void init()
	{
	}

	public override string getName()
	{
		return "PopupSetting";
	}
	
	/// <summary>
	/// Returns true when the press was handled here and false otherwise; only presses in the four
	/// settings groups are handled.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		if ((groupName == "popupSettingAll") || (groupName == "popupSettingNormal") || (groupName == "popupSettingSoundOnly") || (groupName == "popupSettingIOS"))
		{
			// Closing only unfreezes the GUI, which is the same thing hide does.
			if (componentName == "btnBack")
			{
				GUIMain.Instance.setFreezeGUI(false);
				return true;
			}
			if (componentName == "btnOpenBGMusic")
			{
				// Acts only when music is currently off. It then saves and resyncs the buttons,
				// and tells whichever of the two event handlers exist to start music.
				if (!GameConfig.EnableBackgroundMusic)
				{
					GameConfig.EnableBackgroundMusic = true;
					syncToggleButton();
					if (GUIMainEventHandler.Instance!=null)
					{
						GUIMainEventHandler.Instance.playMusic(true);
					}
					if (GUIStartPageEventHandler.Instance!=null)
					{
						GUIStartPageEventHandler.Instance.playMusic(true);
					}
				}
				else
				{
					// The setting is already on, so nothing changes and only this button's
					// selected flag is inverted.
					component._selected = !component._selected;
				}
				return true;
			}
			if (componentName == "btnCloseBGMusic")
			{
				if (GameConfig.EnableBackgroundMusic)
				{
					GameConfig.EnableBackgroundMusic = false;
					syncToggleButton();
					if (GUIMainEventHandler.Instance!=null)
					{
						GUIMainEventHandler.Instance.playMusic(false);
					}
					if (GUIStartPageEventHandler.Instance!=null)
					{
						GUIStartPageEventHandler.Instance.playMusic(false);
					}
				}
				else
				{
					component._selected = !component._selected;
				}
				return true;
			}
			if (componentName == "btnOpenSoundEffect")
			{
				if (!GameConfig.EnableSoundEffect)
				{
					GameConfig.EnableSoundEffect = true;
					syncToggleButton();
				}
				else
				{
					component._selected = !component._selected;
				}
				return true;
			}
			if (componentName == "btnCloseSoundEffect")
			{
				if (GameConfig.EnableSoundEffect)
				{
					GameConfig.EnableSoundEffect = false;
					syncToggleButton();
				}
				else
				{
					component._selected = !component._selected;
				}
				return true;
			}
			if (componentName == "btnHelp")
			{
				// Checks run in order: pay method, then server ID, then the per-server link table,
				// and a three-line text popup is the fallback.
				if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_360)
				{
					Application.OpenURL("http://bbs.360safe.com/thread-1432001-1-1.html");
				}
				else if ((GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK) || (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE))
				{
					Application.OpenURL("http://ws.zalrovik.com");
				}
				else if (GameConfig.DiscussLink[(int)GameConfig.GameServerID]!=null)
				{
					Application.OpenURL(GameConfig.DiscussLink[(int)GameConfig.GameServerID]);
				}
				else
				{
					PopupInfo popup = PopupInfo.Create(this, "help", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 74) + "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Extra, 75) + "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Extra, 76), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				return true;
			}
			if (componentName == "btnAbout")
			{
				// For any server other than SERVER_CM, the press is still reported as handled but
				// no popup is shown.
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
				{
					PopupInfo popup = PopupInfo.Create(this, "about", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 117) + "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 118), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				return true;
			}
			if (componentName == "btnMoreGame")
			{
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
				{
					Application.OpenURL("http://g.10086.cn");
				}
				else
				{
					PopupInfo popup = PopupInfo.Create(this, "moreGame", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 71), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				return true;
			}
			if (componentName == "btnLeaveGame")
			{
				// Uses Popup text entry 50 by default and entry 115 on SERVER_CM. The OK and
				// CANCEL choice is handled in onPopupButtonPressed.
				int textIndex = 50;
				if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
				{
					textIndex = 115;
				}
				
				PopupInfo popup = PopupInfo.Create(this, "exitGame", TextResLang.get(GameConfig.TextResGroupEnum.Popup, textIndex), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
				GUIPopupStateHandler.Instance.addPopup(popup);
				return true;
			}
			if (componentName == "btnReport")
			{
				if ((GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK) || (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE))
				{
					Application.OpenURL("mailto:cs@zalrovik.com");
				}
				else
				{
					// The popup is created with a null handler, so its button presses are not
					// routed back to this class.
					PopupInfo popup = PopupInfo.Create(null, "contact", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 53), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				return true;
			}
			if (componentName == "btnOfficialSite")
			{
				if ((GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK) || (GameConfig.GameServerID == GameConfig.ServerID.SERVER_ZALROVIK_APPSTORE))
				{
					Application.OpenURL("http://ws.zalrovik.com");
				}
				else
				{
					PopupInfo popup = PopupInfo.Create(null, "officialSite", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 70), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(popup);
				}
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// For "exitGame", only OK quits the application, and CANCEL is still reported as handled. The
	/// "help", "about" and "moreGame" popups need no follow-up action.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType popupButton)
	{
		if (popupId == "exitGame")
		{
			if (popupButton == PopupButtonType.OK)
			{
				Application.Quit();
			}
			return true;
		}
		if ((popupId == "help") || (popupId == "about") || (popupId == "moreGame"))
		{
			return true;
		}
		return false;
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		return false;
	}

	public void hide()
	{
		GUIMain.Instance.setFreezeGUI(false);
	}
	
	/// <summary>
	/// Registers this handler's group as non-freezable before freezing the GUI, so the settings
	/// popup stays interactive while everything else is frozen.
	/// </summary>
	public void display(Mode mode)
	{
		_mode = mode;
		
		GUIMain.Instance.setNonFreezableComponentGroup(getName());
		GUIMain.Instance.setFreezeGUI(true);

		// The group lookup runs only while the "All" group is still unset. All four groups must be
		// present in the group data, because their _visible flags are set on every call.
		if (_popupSettingAllGroup == null)
		{
			GUIMain.NonFreezableGUIComponentGroup nonFreezableGUIComponentGroup = GUIMain.Instance.getNonFreezableGUIComponentGroup(getName());
			GUIComponentGroupData guiComponentGroupData = nonFreezableGUIComponentGroup._guiComponentGroupData;
			GUIMain.GUIComponentGroup[] componentGroupList = guiComponentGroupData._componentGroupdList;
	
			for (int i = 0; i < componentGroupList.Length; ++i)
			{
				if (componentGroupList[i]._groupName == "popupSettingAll")
				{
					_popupSettingAllGroup = componentGroupList[i];
				}
				else if (componentGroupList[i]._groupName == "popupSettingNormal")
				{
					_popupSettingNormalGroup = componentGroupList[i];
				}
				else if (componentGroupList[i]._groupName == "popupSettingSoundOnly")
				{
					_popupSettingSoundOnlyGroup = componentGroupList[i];
				}
				else if (componentGroupList[i]._groupName == "popupSettingIOS")
				{
					_popupSettingIOSGroup = componentGroupList[i];
				}
			}	
		}
		
		// Exactly one layout is made visible. For example, Mode.IOS shows only popupSettingIOS and
		// hides the other three.
		_popupSettingAllGroup._visible = (_mode == Mode.ALL);
		_popupSettingNormalGroup._visible = (_mode == Mode.NORMAL);
		_popupSettingSoundOnlyGroup._visible = (_mode == Mode.SOUND_ONLY);
		_popupSettingIOSGroup._visible = (_mode == Mode.IOS);
		
		if (_mode == Mode.ALL)
		{
			_popupSettingGroup = _popupSettingAllGroup;
		}
		else if (_mode == Mode.NORMAL)
		{
			_popupSettingGroup = _popupSettingNormalGroup;
		}
		else if (_mode == Mode.SOUND_ONLY)
		{
			_popupSettingGroup = _popupSettingSoundOnlyGroup;
		}
		else if (_mode == Mode.IOS)
		{
			_popupSettingGroup = _popupSettingIOSGroup;
		}

		// Button references are taken again on every call, because each layout has its own copies
		// of these buttons.
		_btnOpenBGMusic = GUIMain.Instance.getGUIComponent(_popupSettingGroup, "btnOpenBGMusic");
		_btnCloseBGMusic = GUIMain.Instance.getGUIComponent(_popupSettingGroup, "btnCloseBGMusic");
		_btnOpenSoundEffect = GUIMain.Instance.getGUIComponent(_popupSettingGroup, "btnOpenSoundEffect");
		_btnCloseSoundEffect = GUIMain.Instance.getGUIComponent(_popupSettingGroup, "btnCloseSoundEffect");
		
		syncToggleButton();

	}

	/// <summary>
	/// Needs the four button fields that display sets. It saves each flag as 1 or 0 and flushes
	/// PlayerPrefs.
	/// </summary>
	private void syncToggleButton()
	{
		PlayerPrefs.SetInt("BGMusic", GameConfig.EnableBackgroundMusic ? 1 : 0);
		PlayerPrefs.SetInt("SoundEffect", GameConfig.EnableSoundEffect ? 1 : 0);
		PlayerPrefs.Save();

		// A button is selected when its action is still possible. For example, with music on,
		// btnOpenBGMusic is false and btnCloseBGMusic is true.
		_btnOpenBGMusic._selected = !GameConfig.EnableBackgroundMusic;
		_btnCloseBGMusic._selected = GameConfig.EnableBackgroundMusic;
		
		_btnOpenSoundEffect._selected = !GameConfig.EnableSoundEffect;
		_btnCloseSoundEffect._selected = GameConfig.EnableSoundEffect;
	}
}
