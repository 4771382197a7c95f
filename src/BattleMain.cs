/*
 * Runs one battle scene as a state machine stepped from Update. The states run from INIT through
 * STARTING, RUNNING, PAUSED and CONFIRMING, then WINNING or LOSING, then WIN_REPORT or
 * LOSE_REPORT, and finally REPORT_END. Start subscribes to server events, fills the bag slots and
 * builds the createTeamMembers enumerator, which Update steps by hand during STARTING.
 * setInterfaceState resets stateStep and stateStartTime and shows or hides every HUD widget for
 * the new state. Kill, damage and hit events from spawned units feed counters and the expToAdd,
 * cashToAdd and fameToAdd totals. The report phase sends those totals to the server in online mode
 * or applies them to Inventory itself in offline mode. Server callbacks either advance stateStep
 * or queue a dialog enumerator in delayedPopupDialog, which Update also steps every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("battle field/BattleMain")]
public class BattleMain : MonoBehaviour {
	/// <summary>
	/// One bag slot's widgets and runtime state. An itemId of 0 marks an empty slot, and every loop
	/// over bagItemGroups skips it. availTime is the Time.time at which the cooldown ends.
	/// waitingReply blocks reuse until useBattleItemResult clears it. lastItemQty and
	/// lastCooldownSec cache the values on screen so the text is only rewritten when they change.
	/// </summary>
	[System.Serializable]
	public class ItemGroup
	{
	  public GUITexture buttonBg;
	  public GuiButton useButton;
	  public GUIText qtyText;
	  public GUIText cooldownText;
	  internal int itemId;
	  internal float availTime;
	  internal int usedCount;
		internal bool waitingReply;
		internal int lastItemQty;
	  internal int lastCooldownSec = 0;
	};

	/// <summary>
	/// These are bit flags: they are combined with | and tested with &amp; against
	/// enabledInputControls and highlightInputControls. BAG_ITEM is 0x20|0x40 = 0x60, and ALL
	/// (0xFFFF) covers every defined bit.
	/// </summary>
	[System.Flags]
	public enum InputControls {
		PAUSE = 1,
		JOYSTICK = 2,
		ATTACK = 4,
		SKILL = 8,
		SUPPORTER = 0x10,
		BAG = 0x20,
		ITEM = 0x40,
	    BAG_ITEM = BAG | ITEM,
	    TEAM_MEMBER = 0x80,
	    HP_BAR = 0x0100,
	    MP_BAR = 0x0200,
	    STEPARROW = 0x0400,
	    DASH = 0x0800,
		NONE = 0x00,
		ALL = 0x0FFFF
	};

	/// <summary>
	/// The numeric order of these values matters. setInterfaceState treats STARTING..RUNNING_LAST
	/// as "in game" and RUNNING..RUNNING_LAST as "pause button active" by comparing values.
	/// Inserting a value between them changes which widgets show.
	/// </summary>
	public enum InterfaceState
	{
		INIT = 0,
		STARTING,
		RUNNING,
		PAUSED,
		CONFIRMING,
		MENU_1,
		PAUSED_LAST,
		RUNNING_LAST,
		WINNING,
		WIN_REPORT,
		LOSING,
		LOSE_REPORT,
		REPORT_END
	};
	public Transform playerUnitPrefab;
	public Transform guestUnitPrefab;
	public LanguageString textRes; 
	public Texture2D[] weaponTypeIcons;
	public GuiTextureFont itemQtyFont;
	public Texture2D defaultSkillButtonTex;
	public Texture2D defaultSupporterSkillButtonTex;
	public Texture2D mpEmptyTex;
	public Texture2D mpIconTex;
	public Texture2D mpLockedTex;
	public AudioClip winningAudioClip;
	public AudioClip losingAudioClip;
	public AudioClip winReportAudioClip;
	public AudioClip loseReportAudioClip;
	public AudioClip buttonSound;
	public AudioClip cashSound;
	public string teamMemberPrevButtonName;
	public string teamMemberNextButtonName;
	public EnemySpawner enemySpawnerRoot;
	protected Transform cameraPivot;
	protected Transform mainCamera;
	public Joystick moveJoystick;
	public GuiButton attackButton;
	public GUITexture attackButtonFg;
	public GuiButton skillButton;
	public GUIText skillCooldownText;
	public GuiButton supporterButton;
	public GUIText supporterCooldownText;
	public GuiButton bagButton;
	public GuiButton dashButton;
	public ItemGroup[] bagItemGroups;
	public GuiButton stepLeftButton;
	public GuiButton stepRightButton;
	public GuiButton stepUpButton;
	public GuiButton stepDownButton;
	public GuiButton pauseButton;
	public Transform playerStatusRoot;
	public GUITexture playerIcon;
	public GuiProgressBar playerHpBar;
	public GUITexture[] playerMpIcons;
	public GuiProgressBar playerExpBar;
	public GUIText playerLvText;
	public GUIText timerText;
	public GUITexture waveLabel;
	public GUIText waveText;
	public GUITexture moneySymbol;
	public GUIText moneyText;
	public Transform koCounterParent;
	public GUIText killCounter;
	public Transform chainCounterParent;
	public GUIText chainCounter;
	private const string killCounterFormatText = "{0} K.O.";
	private const string chainCounterFormatText = "{0} Combos!";
	public Transform[] teamMemberButtonRoot;
	public GuiButton[] teamMemberButtons;
	public GUITexture[] teamMemberIcon;
	public GuiProgressBar[] teamMemberHpbars;
	public GUITexture startBattleLabel;
	public GUITexture winBattleLabel;
	public GUITexture loseBattleLabel;
	public GUITexture menuDark;
	public Animation redAlertLayer;
	public GuiButton continueButton;
	public GuiButton retireButton;
	public GuiButton zoomLevelButton;
	public GUITexture confirmBackground;
	public GuiButton confirmYesButton;
	public GuiButton confirmNoButton;
	public GUIText confirmDialogText;
	/// <summary>
	/// CHAIN_DURATION is the number of seconds without dealing damage after which Update resets
	/// chainCount. DISPLAY_CHAIN_DURATION is how long the combo counter stays up after its last
	/// refresh.
	/// </summary>
	private const float CHAIN_DURATION = 99999f;
	private const float DISPLAY_CHAIN_DURATION = 99999f;
	/// <summary>
	/// createTeamMembers stops taking ids from battleCharUniqueIds once playerTeam reaches this
	/// size. Controllable guests are added afterwards and can still push the count higher.
	/// </summary>
	private const int PLAYER_TEAM_MAX_SIZE = 3;
	/// <summary>
	/// Each MP icon stands for this much MP, and the exp-gain formula in onPlayerKill also uses it
	/// as the 100% base. For example, mpMax 350 gives 3 unlocked icons, and CurMp 250 fills 2 of
	/// them.
	/// </summary>
	public const int MP_PER_ICON = 100;
	/// <summary>
	/// This is the damage protection given to team members when control passes away from a unit
	/// that finished dying. PRE_WIN_BATTLE_TIME serves both as the STARTING banner delay and as the
	/// delay before WINNING after the last enemy dies.
	/// </summary>
	private const float DIE_TEAMMATE_PROTECT_TIME = 3.0f;
	private const float PRE_WIN_BATTLE_TIME = 3.0f;
	public EndStageMenu reportMenu;
	/// <summary>
	/// PlayerPrefs key that keeps curZoomLevel between sessions.
	/// </summary>
	private static readonly string ZOOM_LEVEL_KEY = "BattleZoomLevel";
	/// <summary>
	/// These three arrays are parallel and indexed by zoom level. setZoomLevel only checks the
	/// index against cameraPivotEulerX.Length, so all three must keep the same length.
	/// </summary>
	private static float[] cameraPivotEulerX = new float[] { 36f, 30f };
	private static Vector3[] cameraLocalPosition = new Vector3[] {
    new Vector3	(0f, 0.4045029f, -40.29391f),
    new Vector3	(0f, 0.5f, -45f) };
	private static float[] cameraFov = new float[] { 20f, 12.5f };
	/// <summary>
	/// Mask of controls the player may use. It is changed through setEnabledInputControls, and
	/// Update and the button handlers AND it with each control's bit.
	/// </summary>
	private InputControls enabledInputControls = InputControls.ALL;
	private Unit playerUnit;
	public Unit PlayerUnit { get { return playerUnit; } }
	private CharAttrib playerUnitCharAttrib;
	/// <summary>
	/// Level last written to playerLvText. Starting at -1 guarantees the first comparison in Update
	/// differs.
	/// </summary>
	private int lastPlayerLvDigits = -1;
	/// <summary>
	/// Units the player can switch between. Their indices line up with teamMemberButtons;
	/// non-controllable guests live in guestUnits and use the button slots after playerTeam.Count.
	/// </summary>
	private UnitTeam playerTeam;
	/// <summary>
	/// CharAttribs of every spawned team member and guest. They are handed to the report menu, and
	/// in offline mode each one receives the battle exp.
	/// </summary>
	private List<CharAttrib> reportCharAttribs;
	/// <summary>
	/// Returns the UnitTeam directly as a List&lt;Unit&gt;, so callers see the live team rather
	/// than a copy.
	/// </summary>
	public List<Unit> TeamUnits { get { return playerTeam; } }
	private List<Unit> guestUnits;
	private SupporterAttrib teamSupporter;
	/// <summary>
	/// Yields null unless a supporter was found and its supporterInfo is set, so the report menu
	/// never gets a half-filled supporter.
	/// </summary>
	public SupporterAttrib TeamSupporter 
  { get { return teamSupporter != null && teamSupporter.supporterInfo != null ? teamSupporter : null; } }
	private InterfaceState state;
  public InterfaceState State
	{ get { return state; } }
	/// <summary>
	/// Set from Time.realtimeSinceStartup rather than Time.time because timeScale is 0 in most
	/// states that wait on it.
	/// </summary>
	private float stateStartTime;
	/// <summary>
	/// The meaning depends on the state. In STARTING, 0 means loading and 1 means banner delay. In
	/// WINNING/LOSING, 0 sends the result, 1 waits for the server and 2 waits for a tap. In the
	/// report states it runs 0..5. In CONFIRMING it holds a CONFIRMING_* code.
	/// </summary>
	private int stateStep;
	/// <summary>
	/// Update calls MoveNext on this enumerator once per frame instead of handing it to
	/// StartCoroutine. The WaitForEndOfFrame and AsyncOperation values it yields therefore do not
	/// pause anything; each step simply costs one frame.
	/// </summary>
	private System.Collections.IEnumerator createTeamMemberFinish;
  /// <summary>
  /// CharAttribs whose resources were loaded or ref-counted by createTeamMembers. destroyTeamMember
  /// calls freeRes on each so loads and frees stay balanced.
  /// </summary>
  private List<CharAttrib> charAttribToFree;
	/// <summary>
	/// battleDuration counts whole seconds spent in RUNNING, and battleDurationSubSec holds the
	/// fraction. After the last enemy dies, battleDurationSubSec is reset and reused as the pre-win
	/// timer.
	/// </summary>
	private int battleDuration;
	private float battleDurationSubSec;
	private bool pauseBattleDuration;
	public bool PauseBattleDuration { get { return pauseBattleDuration; } set { pauseBattleDuration = value; } }
	/// <summary>
	/// 0 while fighting. onLastEnemyDie sets it to 1, the RUNNING case raises it to 2 after one
	/// more second, and WINNING follows at PRE_WIN_BATTLE_TIME. Any non-zero value stops the clock
	/// display.
	/// </summary>
	private int preWinBattle;
	private int killCount;
	private int chainCount;
	private int maxChainCount;
	/// <summary>
	/// lostChainTime is the number of seconds since the player last dealt damage.
	/// lastDisplayChainTime is the Time.time at which the combo counter was last refreshed.
	/// </summary>
	private float lostChainTime;
	private float lastDisplayChainTime;
	/// <summary>
	/// Rewards earned from kills in this battle. The report adds the stage's own rewards on top and
	/// either sends them to the server or applies them in onChestBoxDialogOk.
	/// </summary>
	private int expToAdd;
	private int cashToAdd;
	private int fameToAdd;
	/// <summary>
	/// Result of the base roulette and of the paid box. In online mode they are filled by
	/// endStageResult and endStagePaidBoxResult; in offline mode they are drawn locally.
	/// </summary>
	private RewardItemReceived rewardRandomItem;
  private RewardItemReceived paidBoxRandomItem;
	/// <summary>
	/// State that No/Escape or a reconnect returns to when the confirm dialog closes.
	/// </summary>
	private InterfaceState escapeDialogBackState;
	/// <summary>
	/// Time.time at which Update next refreshes the bag slots. This is normally one second ahead,
	/// but it is pulled earlier so cooldown digits change on time.
	/// </summary>
	private float checkBagItemTime;
	/// <summary>
	/// Kept so that setWaveNumber can update one of the two numbers and leave the other unchanged.
	/// </summary>
	private int lastWaveNum;
	private int lastTotalWaveNum;
	private int lastMoneyValue = 0;
	/// <summary>
	/// Seconds currently shown on the skill and supporter cooldown texts, or -1 when the skill is
	/// ready. They exist so the text is only rewritten when it changes.
	/// </summary>
	private int lastSkillCooldownTime;
	private int lastSupporterCooldownTime;
	/// <summary>
	/// Starts at NULL so the first real weapon type always triggers an icon change in Update.
	/// </summary>
	private WeaponType attackButtonWeaponType = WeaponType.NULL;
	/// <summary>
	/// Start saves the spawner's enabled flag and turns the spawner off. The STARTING case restores
	/// the flag once the banner delay ends.
	/// </summary>
	private bool enemySpawnerRootInitEnabled;
	/// <summary>
	/// Non-null while a supporter skill is playing out. FixedUpdate times its events from
	/// supporterSkillStartTime, and nextUseSupporterSkillTime is when the cooldown ends.
	/// </summary>
	private SkillInfo supporterSkillInfo;
	private float supporterSkillStartTime;
	private float nextUseSupporterSkillTime;
	private float nextSkillEventTime;
	/// <summary>
	/// Controls to pulse. setHighlightInputControls dims all the others, and Update pulses these
	/// through updateHighlightInputControls.
	/// </summary>
	private InputControls highlightInputControls;
	
	/// <summary>
	/// The original text of confirmDialogText, captured in Awake. Every call to
	/// DialogMenu.setDialogText receives it together with the message.
	/// </summary>
	private string confirmDialogTestStr;
	
	/// <summary>
	/// At most one pending dialog enumerator. New ones are only created while this is null, and
	/// Update steps it until the dialog has been shown.
	/// </summary>
	private IEnumerator delayedPopupDialog;
	
	private int curZoomLevel;
  public int CurZoomLevel
  { get { return curZoomLevel; } }
	/// <summary>
	/// zoomStartDragInRect latches once a two-finger drag is seen with both fingers inside
	/// zoomDragRect, the central half of the viewport. zoomDragAccumlated sums the signed pinch
	/// length as a fraction of the shorter screen side until it passes zoomDragThreshold.
	/// </summary>
	private bool zoomStartDragInRect;
	private float zoomDragAccumlated;
	private Rect zoomDragRect = new Rect(0.25f, 0.25f, 0.5f, 0.5f);
	private const float zoomDragThreshold = 0.06f;
	private const float zoomDragCosAngle = 0.707f;
	/// <summary>
	/// Layout of the first and last team buttons as placed in the scene. Awake captures them before
	/// createTeamMembers respaces the buttons between these two ends.
	/// </summary>
	private Vector3 firstTeamMemberButtonPos;
	private Vector3 lastTeamMemberButtonPos;
	private Rect firstTeamMemberButtonRect;
	private Rect lastTeamMemberButtonRect;
	
	/// <summary>
	/// POPUP_NAME_GROUP_ID is the group index into textResInstance.defLang for dialog texts. The
	/// CONFIRMING_* codes are stored in stateStep while CONFIRMING to decide what Yes and No do.
	/// </summary>
	private const int POPUP_NAME_GROUP_ID = 16;
	private const int CONFIRMING_RETIRE = 1;
	private const int CONFIRMING_APP_QUIT = 2;
	private const int CONFIRMING_SERVER_LOGOUT = 3;
	private const int CONFIRMING_SERVER_RECONNECT = 4;
	private const int CONFIRMING_RESULT_FAIL = 5;
  
  /// <summary>
  /// _isFinish is set when the whole team dies or the last enemy dies. It is reported to the server
  /// on a loss and passed to updateStageProgress. _waitServerResult is true while an end-stage or
  /// paid-box reply is pending.
  /// </summary>
  private bool _isFinish;
  private bool _waitServerResult;
	/// <summary>
	/// Shared across instances; Awake resolves it only while it is still null.
	/// </summary>
	public static LanguageString textResInstance;

	/// <summary>
	/// Looks up a root GameObject named BattleMain on every access. It returns null when that
	/// object does not exist, and otherwise returns that object's BattleMain component.
	/// </summary>
	public static BattleMain findInstance {
		get {
			GameObject battleMainObj = GameObject.Find("/BattleMain");
			if (battleMainObj == null) {
				return null;
			}
			return battleMainObj.GetComponent<BattleMain>();
		}
	}

  /// <summary>
  /// Passing true subscribes all server callbacks and false removes them; Start and OnDestroy form
  /// the pair. Without a GameConnectionEvent.Instance it returns before touching anything,
  /// including the static extendTokenEvent.
  /// </summary>
  private void setGameConnectionEventHandler(bool flag)
  {
    if(GameConnectionEvent.Instance == null)
      return;
    
    if(flag)
    {
      LoginDialogMsgHandler.extendTokenEvent += extendToken;
      GameConnectionEvent.Instance.endStageEvent += endStageResult;
      GameConnectionEvent.Instance.endStagePaidBoxEvent += endStagePaidBoxResult;
      GameConnectionEvent.Instance.useBattleItemEvent += useBattleItemResult;
      GameConnectionEvent.Instance.checkGameStatusEvent += onCheckGameStatus;
      GameConnectionEvent.Instance.resultStateEvent += onGameConnectionResultState;
    }
    else
    {
      LoginDialogMsgHandler.extendTokenEvent -= extendToken;
      GameConnectionEvent.Instance.endStageEvent -= endStageResult;
      GameConnectionEvent.Instance.endStagePaidBoxEvent -= endStagePaidBoxResult;
      GameConnectionEvent.Instance.useBattleItemEvent -= useBattleItemResult;
      GameConnectionEvent.Instance.checkGameStatusEvent -= onCheckGameStatus;
      GameConnectionEvent.Instance.resultStateEvent -= onGameConnectionResultState;
    }
  }
	/// <summary>
	/// Wires the button callbacks and hides the optional widgets. Each bag and team button gets its
	/// slot index as buttonCustomId so the shared callbacks can find their slot.
	/// teamMemberButtonRoot must not be empty and must match teamMemberButtons in length.
	/// </summary>
	void Awake()
	{
		state = InterfaceState.INIT;
		bagButton.SetEnable(false);
		bagButton.onButtonEvent += onBagButton;
		// Slots stay hidden until Start finds an inventory item for them.
		for (int i = 0; i < bagItemGroups.Length; i++) {
			bagItemGroups[i].buttonBg.gameObject.SetActiveRecursively(false);
			bagItemGroups[i].useButton.buttonCustomId = i;
			bagItemGroups[i].useButton.onButtonEvent += onItemButton;
		}
		chainCounterParent.gameObject.SetActiveRecursively(false);
		koCounterParent.gameObject.SetActiveRecursively(false);
		skillCooldownText.enabled = false;
		// Team buttons stay hidden until setInterfaceState shows the ones that have a unit.
		for (int i = 0; i < teamMemberButtonRoot.Length; i++) {
			teamMemberButtonRoot[i].gameObject.SetActiveRecursively(false);
			teamMemberButtons[i].buttonCustomId = i;
			teamMemberButtons[i].onButtonEvent += onTeamMemberButton;
		}
		// Captured before createTeamMembers moves the buttons, since that layout is computed from
		// these original ends.
		firstTeamMemberButtonPos = teamMemberButtonRoot[0].transform.localPosition;
		lastTeamMemberButtonPos = teamMemberButtonRoot[teamMemberButtonRoot.Length - 1].transform.localPosition;
		firstTeamMemberButtonRect = teamMemberButtons[0].buttonRect;
		lastTeamMemberButtonRect = teamMemberButtons[teamMemberButtonRoot.Length-1].buttonRect;
		supporterButton.SetEnable(false);
		supporterButton.onButtonEvent += onSupporterButton;
		supporterCooldownText.enabled = false;
		pauseButton.onButtonEvent += onPauseButton;
		// The template is kept and the visible text is cleared until a dialog is opened.
		confirmDialogTestStr = confirmDialogText.text;
		confirmDialogText.text = string.Empty;
		zoomLevelButton.gameObject.active = false;
		// Only the first BattleMain to wake resolves the shared text resource; later instances
		// reuse it.
		if (textResInstance == null) {
			textResInstance = TextResLang.findTextResInstance(textRes);
		}
    charAttribToFree = new List<CharAttrib>();
	}
	
	/// <summary>
	/// A failed token extension triggers a GameCheckMessageFlagCmd. A successful one needs no
	/// action.
	/// </summary>
	private void extendToken(bool result)
	{
		if(result == false)
		{
			GameCheckMessageFlagCmd cmd = new GameCheckMessageFlagCmd();
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
	}
	
	/// <summary>
	/// Order matters here. Server callbacks are subscribed first, then the spawner and camera are
	/// found, then the saved zoom is applied, then the bag slots and team containers are built.
	/// Only after that does the scene enter STARTING with the spawner held off.
	/// </summary>
	void Start()
	{
    setGameConnectionEventHandler(true);
    
		Bullet.CacheEnable();
		if (enemySpawnerRoot == null) {
			GameObject enemySpawnerRootObj = GameObject.Find("EnemySpawnRoot");
			if (enemySpawnerRootObj != null) {
				enemySpawnerRoot = enemySpawnerRootObj.GetComponent<EnemySpawner>();
			}
		}
		// cameraPivot is the root of the main camera's hierarchy. The setZoomLevel call below uses
		// both cameraPivot and mainCamera without a null check.
		if (cameraPivot == null) {
			GameObject cameraObj = GameObject.FindWithTag("MainCamera");
			if (cameraObj != null) {
				mainCamera = cameraObj.transform;
				cameraPivot = cameraObj.transform.root;
			}
		}
		// Applies the saved zoom level without writing it back. An out-of-range saved value is
		// ignored and leaves the camera as placed.
		setZoomLevel(PlayerPrefs.GetInt(ZOOM_LEVEL_KEY, 0), false);
		playerHpBar.BarValue = 1f;
		playerExpBar.BarValue = 0f;
		foreach (ItemGroup itemGroup in bagItemGroups) {
			itemGroup.itemId = 0;
			itemGroup.usedCount = 0;
			itemGroup.useButton.SetEnable(false);
		}
		if (Inventory.mainInstance != null) {
			// Slot i2 takes battleItemIds[i2]. Ids beyond the slot count are ignored, and a slot
			// stays empty when no inventory entry matches its id.
			for (int i2 = 0; i2 < Inventory.mainInstance.battleItemIds.Count && i2<bagItemGroups.Length; i2++) {
				int itemId = Inventory.mainInstance.battleItemIds[i2];
				foreach (InvItemData invItemData in Inventory.mainInstance.invItemDataArray) {
					if (invItemData.itemInfo.itemId == itemId) {
						bagItemGroups[i2].itemId = itemId;
            // An availTime of now means the item starts off cooldown.
            bagItemGroups[i2].availTime = Time.time;
						bagItemGroups[i2].buttonBg.texture = invItemData.itemInfo.iconTexture;
            bagItemGroups[i2].waitingReply = false;
            bagItemGroups[i2].useButton.SetEnable(true);
              // -1 never matches a real quantity, so Update writes the quantity text on its first
              // pass.
              bagItemGroups[i2].lastItemQty = -1;
              bagItemGroups[i2].lastCooldownSec = 0;
            // The bag opens automatically as soon as any slot is filled.
            bagButton.SetEnable(true);
				  	bagButton.ToggleButtonDown = true;
						bagItemGroups[i2].buttonBg.gameObject.SetActiveRecursively(bagButton.ToggleButtonDown);
						break;
					}
				}
			}
		}
    checkBagItemTime = Time.time;
    nextUseSupporterSkillTime = Time.time;
		if (enemySpawnerRoot != null) {
			enemySpawnerRoot.lastUnitDieEvent += onLastEnemyDie;
		}
		
    // These containers must exist before setInterfaceState below, which loops over playerTeam and
    // guestUnits.
    playerTeam = new UnitTeam();
		guestUnits = new List<Unit>();
		reportCharAttribs = new List<CharAttrib>();
    // createTeamMembers reads Inventory.mainInstance without checks, so it is only created when an
    // inventory exists. Without one, STARTING advances with an empty team.
    if (Inventory.mainInstance != null) {
        createTeamMemberFinish = createTeamMembers();
    }
		setInterfaceState(InterfaceState.STARTING);
		// The spawner is disabled only after its original enabled flag has been saved for the
		// STARTING case to restore.
		if (enemySpawnerRoot != null) {
			enemySpawnerRootInitEnabled = enemySpawnerRoot.enabled;
			enemySpawnerRoot.enabled = false;
		}
		playStageBgMusic();
	}
	
	void OnDestroy()
	{
    setGameConnectionEventHandler(false);
    
		destroyTeamMember();
		Bullet.CacheDisable();
	}
  

  /// <summary>
  /// Every frame, Update first handles the combo timer, pinch zoom, battle clock and HUD values. It
  /// then steps the pending dialog and finally runs the branch for the current state.
  /// </summary>
  void Update() {
    // Only damage dealt by the player resets lostChainTime, so the combo drops after
    // CHAIN_DURATION seconds without a hit.
    if (playerUnit != null && chainCount > 0) {
			lostChainTime += Time.deltaTime;
			if (lostChainTime >= CHAIN_DURATION) {
				chainCount = 0;
			}
		}
    if (chainCounterParent.gameObject.active && Time.time - lastDisplayChainTime > DISPLAY_CHAIN_DURATION) {
      chainCounterParent.gameObject.SetActiveRecursively(false);
    }
		
		// Zoom tracking is cleared whenever there are not exactly two touches, or the state is not
		// STARTING, RUNNING or PAUSED.
		bool multiTouchOff = true;
		if((state == InterfaceState.STARTING || state == InterfaceState.RUNNING || state == InterfaceState.PAUSED)
		&& Input.touchCount==2)
		{
			multiTouchOff = false;
			
			Touch touch0 = Input.GetTouch(0);
			Touch touch1 = Input.GetTouch(1);
			// touchVec points from finger 0 to finger 1. Each finger's movement is dotted with it
			// to tell spreading from pinching.
			Vector2 touchVec = touch1.position - touch0.position;
			if ( (touch0.phase == TouchPhase.Moved) && (touch1.phase == TouchPhase.Moved) ) {
				if ( zoomStartDragInRect 
				|| (zoomDragRect.Contains(Camera.main.ScreenToViewportPoint(new Vector3(touch0.position.x, touch0.position.y, 1))) 
					&& zoomDragRect.Contains(Camera.main.ScreenToViewportPoint(new Vector3(touch1.position.x, touch1.position.y, 1)))) ) {
					zoomStartDragInRect = true;
          float dragCos0 = 0;
					float dragCos1 = 0;
          // Near-zero movement (squared length at most 0.0001) is not normalized and leaves the
          // cosine at 0. A still finger therefore makes the product 0, and the moving finger alone
          // must pass the angle test.
          if (touch0.deltaPosition.sqrMagnitude > 0.0001f) {
            dragCos0 = Vector2.Dot(touch0.deltaPosition.normalized, touchVec.normalized);
          }
          if (touch1.deltaPosition.sqrMagnitude > 0.0001f) {
            dragCos1 = Vector2.Dot(touch1.deltaPosition.normalized, touchVec.normalized);
          }
					// The fingers must move in opposite directions along the axis (product at most
					// 0), and at least one must be within about 45 degrees of it (|cos| ≥ 0.707).
					if ( (dragCos0 * dragCos1 <= 0)
            && (Mathf.Abs(dragCos0) >= zoomDragCosAngle || Mathf.Abs(dragCos1) >= zoomDragCosAngle)) {
						// A spread gives dragCos0 = -1 and dragCos1 = +1, so the sign is -sign(-2)
						// = +1 and zoom level 1 is chosen. A pinch gives the opposite sign and
						// level 0.
						float fingerDragSign = -Mathf.Sign(dragCos0 - dragCos1);
						// Movement is normalized by the shorter screen side. With two fingers
						// moving 20 px each on a 1080 px side, a frame adds 40/1080 ≈ 0.037, so
						// two such frames (≈0.074) pass the 0.06 threshold.
						float fingerDragLength = (touch0.deltaPosition.magnitude + touch1.deltaPosition.magnitude) / Mathf.Min(Screen.width, Screen.height);
            // Reversing the pinch direction throws away the amount built up the other way.
            if (Mathf.Sign(zoomDragAccumlated) != fingerDragSign) {
              zoomDragAccumlated = 0;
            }
						zoomDragAccumlated += fingerDragSign * fingerDragLength;
						// Crossing the threshold switches level and saves it. The threshold is
						// subtracted rather than zeroed so the remainder carries into the next
						// switch.
						if (zoomDragAccumlated > zoomDragThreshold) {
							setZoomLevel(1, true);
							zoomDragAccumlated -= zoomDragThreshold;
						} else if (zoomDragAccumlated < -zoomDragThreshold) {
							setZoomLevel(0, true);
							zoomDragAccumlated += zoomDragThreshold;
						}
					}
				}
			}
		}
		if (multiTouchOff) {
			zoomDragAccumlated = 0;
			zoomStartDragInRect = false;
		}

		// The sub-second accumulator only grows in RUNNING, and it stops while PauseBattleDuration
		// is set.
		if (state == InterfaceState.RUNNING) {
			if (!pauseBattleDuration) {
				battleDurationSubSec += Time.deltaTime;
			}
			// At most one second is converted per frame. Once preWinBattle is non-zero the clock
			// freezes, and the accumulator serves as the pre-win timer.
			if (preWinBattle == 0 && battleDurationSubSec >= 1f) {
				battleDurationSubSec -= 1f;
				battleDuration += 1;
				int sec = battleDuration % 60;
				int min = (battleDuration/60) % 60;
				int hr = battleDuration / 3600;
				// Argument order gives hours:minutes:seconds. For example, 3725 s gives sec 5, min
				// 2, hr 1, shown as "01:02:05".
				string timeStr = string.Format("{2:00}:{1:00}:{0:00}", sec, min, hr);
				if (!timeStr.Equals(timerText.text)) {
					timerText.text = timeStr;
				}
			}
		}
		
		if (playerUnit != null) {
			if (playerUnit.meleeWeapon != null) {
				// weaponTypeIcons is indexed by the enum's integer value, so it needs an entry for
				// every WeaponType the melee weapon can report.
				WeaponType newWeaponType = playerUnit.meleeWeapon.weaponType;
				if (newWeaponType != attackButtonWeaponType) {
					attackButtonWeaponType = newWeaponType;
					attackButtonFg.texture = weaponTypeIcons[(int)attackButtonWeaponType];
				}
			}
			if (playerUnit.OnStartDone) {
				// The HP bar and MP icons are only read once the unit's own start-up has finished
				// (OnStartDone).
				float badgeValue = GuiProgressBar.safeDiv(playerUnit.unitAttribComponent.CurHp, playerUnit.unitAttribComponent.CurAttrib.hpMax);
				if (playerHpBar.BarValue != badgeValue) {
					playerHpBar.BarValue = badgeValue;
				}
				// Icons below the remaining full count use mpIconTex, those up to the maximum use
				// mpEmptyTex, and the rest use mpLockedTex. For example, mpMax 350 and CurMp 250
				// on 5 icons gives 2 full, 1 empty and 2 locked.
				int curMpIcons = playerUnit.unitAttribComponent.CurAttrib.mpMax / MP_PER_ICON;
				int remainMpIcons = playerUnit.unitAttribComponent.CurMp / MP_PER_ICON;
				
				for (int i = 0; i < playerMpIcons.Length; i++) {
					playerMpIcons[i].enabled = true;
					playerMpIcons[i].texture = i < remainMpIcons ? mpIconTex : i < curMpIcons ? mpEmptyTex : mpLockedTex;
				}
			}
			// In online mode the bar shows (exp + expToAdd) against expTable[level]. Levels past
			// the end of the table divide by 999999 instead.
			if (GameConfig.OnlineMode) {
				float expBadgeValue = GuiProgressBar.safeDiv(playerUnitCharAttrib.exp + expToAdd, playerUnitCharAttrib.level < CharAttrib.expTable.Length ? CharAttrib.expTable[playerUnitCharAttrib.level] : 999999);
				if (playerExpBar.BarValue != expBadgeValue) {
					playerExpBar.BarValue = expBadgeValue;
				}
			} else {
				// In offline mode the same bar shows the partial MP of the next icon. For example,
				// CurMp 250 gives 50/100 = 0.5.
				float exMpBarValue = GuiProgressBar.safeDiv(playerUnit.unitAttribComponent.CurMp % MP_PER_ICON, MP_PER_ICON);
				if (playerExpBar.BarValue != exMpBarValue) {
					playerExpBar.BarValue = exMpBarValue;
				}
			}
			// Also catches level changes caused by switching to another team member.
			if (lastPlayerLvDigits != playerUnitCharAttrib.level) {
				playerLvText.text = playerUnitCharAttrib.level.ToString();
				lastPlayerLvDigits = playerUnitCharAttrib.level;
			}
			// The skill button needs both a payable cost for skill slot 0 and the SKILL bit.
			// SetEnable is only called when the result differs from the current state.
			bool useSkillEnable = canUsePlayerSkill() && (enabledInputControls & InputControls.SKILL) != 0;
			if (useSkillEnable != skillButton.enabled) {
				skillButton.SetEnable(useSkillEnable);
			}
			// The remaining cooldown is floored to whole seconds, or -1 when ready. For example,
			// 2.7 s shows "2", and the text is hidden once the time reaches 0.
			float useSkillRamainTime = playerUnitCharAttrib.charInfo.skillAttacks.Length > 0 ? playerUnit.unitAttribComponent.getRemainUseSkillTime(0, playerUnitCharAttrib.charInfo.skillAttacks[0]) : 0f;
			int useSkillRamainSec = useSkillRamainTime>0? Mathf.FloorToInt(useSkillRamainTime) : -1;
			if (lastSkillCooldownTime != useSkillRamainSec) {
				lastSkillCooldownTime = useSkillRamainSec;
				skillCooldownText.text = useSkillRamainSec.ToString();
				skillCooldownText.enabled = (useSkillRamainTime>0 );
			}
			bool supporterSkillEnable = canUseSupporterSkill() && (enabledInputControls & InputControls.SUPPORTER) != 0;
			if (supporterSkillEnable != supporterButton.enabled) {
				supporterButton.SetEnable(supporterSkillEnable);
			}
			// The supporter cooldown is measured against nextUseSupporterSkillTime, which
			// onSupporterButton sets.
			int useSupporterSkillRamainTime = Time.time<nextUseSupporterSkillTime? Mathf.FloorToInt(nextUseSupporterSkillTime-Time.time) : -1;
			if (lastSupporterCooldownTime != useSupporterSkillRamainTime) {
				lastSupporterCooldownTime = useSupporterSkillRamainTime;
				supporterCooldownText.text = useSupporterSkillRamainTime.ToString();
				supporterCooldownText.enabled = (Time.time<nextUseSupporterSkillTime);
			}
      bool dashEnable = canPlayerDash() && (enabledInputControls & InputControls.DASH) != 0;
      if (dashEnable != dashButton.enabled) {
        dashButton.SetEnable(dashEnable);
      }
		}
		// The bag is only refreshed while it is open, and then only when checkBagItemTime is
		// reached (normally once a second).
		if (bagButton.ToggleButtonDown && Time.time>=checkBagItemTime) {
			checkBagItemTime = Time.time + 1f;
			foreach(ItemGroup itemGroup in bagItemGroups) {
				if (itemGroup.itemId == 0) {
					continue;
				}
				bool coolDown = Time.time < itemGroup.availTime;
				// A slot is usable only when it is off cooldown, not awaiting a server reply,
				// still in the inventory and allowed by the ITEM bit.
				bool userEnable = !coolDown && !itemGroup.waitingReply && Inventory.mainInstance.isItemExist(itemGroup.itemId) && (enabledInputControls & InputControls.ITEM)!=0;
				if (itemGroup.useButton.enabled != userEnable) {
					itemGroup.useButton.SetEnable(userEnable);
				}
				// The quantity shown is capped at 99, so 150 items display as 99.
				int itemQty = Mathf.Min(Inventory.mainInstance.getItemQtyX(itemGroup.itemId), 99);
				if (itemQty != itemGroup.lastItemQty) {
					itemGroup.lastItemQty = itemQty;
          itemGroup.qtyText.text = itemQty.ToString();
				}
        if (coolDown) {
          float remainTime = itemGroup.availTime - Time.time;
          int remainSec = Mathf.FloorToInt(remainTime);
          if (remainSec != itemGroup.lastCooldownSec) {
            itemGroup.lastCooldownSec = remainSec;
            itemGroup.cooldownText.text = remainSec.ToString();
            itemGroup.cooldownText.enabled = true;
          }
          // The next refresh is pulled forward to when the floored remainder reaches its next
          // boundary. For example, with availTime 20.0 at time 17.3 the remainder is 2.7, so the
          // next check is at 18.0 instead of 18.3.
          if (itemGroup.availTime-Mathf.Floor(remainTime) < checkBagItemTime) {
            checkBagItemTime = itemGroup.availTime-Mathf.Floor(remainTime);
          }
        } else {
          // -1 makes the next cooldown's first second always differ, so its text is written.
          itemGroup.lastCooldownSec = -1;
          itemGroup.cooldownText.enabled = false;
        }
			}
		}
		if (Inventory.mainInstance != null && lastMoneyValue != Inventory.mainInstance.cash) {
			moneyText.text = Inventory.mainInstance.cash.ToString();
		}
		
		// Team HP bars only update with more than one member, matching the buttons that
		// setInterfaceState shows.
		int teamMemberIndex = 0;
		if (playerTeam.Count > 1) {
			for(int i = 0; i < playerTeam.Count && teamMemberIndex < teamMemberButtonRoot.Length; i++, teamMemberIndex++) {
				Unit unit = playerTeam[i];
				teamMemberHpbars[teamMemberIndex].BarValue = GuiProgressBar.safeDiv(unit.unitAttribComponent.CurHp, unit.unitAttribComponent.CurAttrib.hpMax);
			}
		}
    // Guest bars follow the team's bars, starting at slot playerTeam.Count. The loop guard stops
    // at the number of buttons.
    teamMemberIndex = playerTeam.Count;
		for(int i = 0; i < guestUnits.Count && teamMemberIndex < teamMemberButtonRoot.Length; i++, teamMemberIndex++) {
			Unit unit = guestUnits[i];
			teamMemberHpbars[teamMemberIndex].BarValue = GuiProgressBar.safeDiv(unit.unitAttribComponent.CurHp, unit.unitAttribComponent.CurAttrib.hpMax);
		}
		
		// Only runs while some control is marked for highlighting; NONE skips the pulse entirely.
		if (highlightInputControls != InputControls.NONE) {
			updateHighlightInputControls();
		}
		// The dialog enumerator yields each frame until it finds a state in which it can show
		// itself, then finishes and is dropped.
		if (delayedPopupDialog != null) {
			if (!delayedPopupDialog.MoveNext()) {
				delayedPopupDialog = null;
			}
		}
		switch (state)
		{
		// Step 0 advances team creation by one MoveNext per frame. Step 1 holds the start banner
		// until PRE_WIN_BATTLE_TIME real seconds after entering STARTING, so loading time counts
		// toward that delay.
		case InterfaceState.STARTING:
			{
				if (stateStep == 0) {
					bool createTeamMemberDone = true;
					if (createTeamMemberFinish != null) {
						if (createTeamMemberFinish.MoveNext()) {
							createTeamMemberDone = false;
						} else {
							createTeamMemberFinish = null;
						}
					}
					if (createTeamMemberDone) {
						stateStep = 1;
					}
				} else if (stateStep == 1 && Time.realtimeSinceStartup - stateStartTime > PRE_WIN_BATTLE_TIME) {
					// Entering RUNNING restores the spawner's saved flag and enables the leader's
					// UnitPlayer, which createTeamMembers turned off at spawn.
					setInterfaceState(InterfaceState.RUNNING);
					if (enemySpawnerRoot != null) {
						enemySpawnerRoot.enabled = enemySpawnerRootInitEnabled;
					}
					if (playerUnit != null) {
            playerUnit.GetComponent<UnitPlayer>().enabled = true;
					}
				}
			}
			break;
		// Checks whether the active unit has finished dying, handles pre-win timing, team
		// switching keys, and Escape.
		case InterfaceState.RUNNING:
		{
			//Team member all die?
			if (playerUnit != null && playerUnit.unitAttribComponent.IsDead && playerUnit.isDyingFinish()) {
				// Control passes to the first living member that switchPlayer accepts. Because
				// doneSwitch stays true, that member and every later living member get
				// DIE_TEAMMATE_PROTECT_TIME of protection. If no switch succeeds, the check
				// repeats next frame.
				bool allDie = true;
				bool doneSwitch = false;
				for(int i = 0; i < playerTeam.Count; i++) {
					if (!playerTeam[i].unitAttribComponent.IsDead) {
						allDie = false;
						if (!doneSwitch && switchPlayer(i)) {
							doneSwitch = true;
						}
						if(doneSwitch) {
							playerTeam[i].addProtectFurtherDamage(DIE_TEAMMATE_PROTECT_TIME);
						}
					}
				}
				// With every team member dead the battle is lost. The break skips the rest of the
				// RUNNING branch for this frame.
				if (allDie) {
		      _isFinish = true;
					setInterfaceState(InterfaceState.LOSING);
            playMusic(losingAudioClip, false);
					Time.timeScale = 0;
					break;
				}
			}
			// onLastEnemyDie zeroed the accumulator, so stage 2 comes one second after the last
			// kill and WINNING three seconds after it. Pausing stops this timer.
			if (preWinBattle == 1 && battleDurationSubSec > 1f) {
				preWinBattle = 2;
			}
			if (preWinBattle == 2 && battleDurationSubSec >= PRE_WIN_BATTLE_TIME) {
				setInterfaceState(InterfaceState.WINNING);
          playMusic(winningAudioClip, false);
				Time.timeScale = 0;
			}
			// The next and previous buttons cycle through living members via switchPlayerNext.
			if (InputMapper.GetButtonDown(teamMemberNextButtonName)) {
				switchPlayerNext(1);
			} else if (InputMapper.GetButtonDown(teamMemberPrevButtonName)) {
				switchPlayerNext(-1);
			}
				// On the PAY_CM path, a true result from UnityCMPlugin.exitGameUI ends this Update
				// early and no quit dialog opens.
				if(Input.GetKeyDown(KeyCode.Escape)){
          if (!GameConfig.OnlineMode && GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM)
          {
            if (UnityCMPlugin.exitGameUI())
            {
              return;
            }
          }

          // The dialog text id depends on the game server. escapeDialogBackState remembers RUNNING
          // so that No can resume play.
          int dialogID = 50;
		      if(GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
		      {
		        dialogID = 115;
		      }	
					// setInterfaceState zeroes stateStep, so the CONFIRMING_* code must be
					// assigned after it, as below.
					escapeDialogBackState = this.state;
					setInterfaceState(InterfaceState.CONFIRMING);
          DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, textResInstance.defLang[POPUP_NAME_GROUP_ID][dialogID]);
					confirmNoButton.SetEnable(true);
					Time.timeScale = 0;
          stateStep = CONFIRMING_APP_QUIT;
				}
			break;
			}
		// Continue resumes, Retire asks for confirmation, the zoom button cycles levels, and
		// Escape asks to quit. The game stays at timeScale 0 throughout.
		case InterfaceState.PAUSED:
			{
				// The pause button's texture is resynced to its toggle, which
				// setInterfaceState(RUNNING) just cleared.
				if(continueButton.GetButtonPress()){
					setInterfaceState(InterfaceState.RUNNING);
					pauseButton.SwapUpDownTexture = pauseButton.ToggleButtonDown;
					Time.timeScale = 1;
					if (GameConfig.EnableSoundEffect) {
						audio.PlayOneShot(buttonSound);
					}
				}
				// timeScale is already 0 here, so No on the retire dialog simply returns to
				// PAUSED.
				if(retireButton.GetButtonPress()){
					setInterfaceState(InterfaceState.CONFIRMING);
          DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, textResInstance.defLang[POPUP_NAME_GROUP_ID][66]);
					confirmNoButton.SetEnable(true);
					stateStep = CONFIRMING_RETIRE;
					if (GameConfig.EnableSoundEffect) {
						audio.PlayOneShot(buttonSound);
					}
				}
				// Cycles through the zoom levels. With two levels, 0 goes to 1 and 1 goes back to
				// 0.
				if (zoomLevelButton.GetButtonPress()) {
					setZoomLevel((curZoomLevel + 1) % cameraPivotEulerX.Length, true);
					
					if (GameConfig.EnableSoundEffect) {
						audio.PlayOneShot(buttonSound);
					}
				}
				// Same as the RUNNING Escape handling, except the back state is PAUSED, so No
				// keeps timeScale at 0.
				if (Input.GetKeyDown(KeyCode.Escape)) {
          if (!GameConfig.OnlineMode && GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_CM)
          {
            if (UnityCMPlugin.exitGameUI())
            {
              return;
            }
          }

					escapeDialogBackState = this.state;
					setInterfaceState(InterfaceState.CONFIRMING);
					int textId = 50;
					
          if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
          {
            textId = 115;
          }		
					DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, textResInstance.defLang[POPUP_NAME_GROUP_ID][textId]);
					confirmNoButton.SetEnable(true);
					stateStep = CONFIRMING_APP_QUIT;
					Time.timeScale = 0;
					if (GameConfig.EnableSoundEffect) {
						audio.PlayOneShot(buttonSound);
					}
				}
			}
			break;
		// Yes and No act according to the CONFIRMING_* code kept in stateStep.
		case InterfaceState.CONFIRMING:
			{
				if(confirmYesButton.GetButtonPress()){
					// Retiring counts as a win if the last enemy already died, and otherwise as a
					// loss. A loss before either finish condition keeps _isFinish false.
					if (stateStep == CONFIRMING_RETIRE) {
            if (preWinBattle > 0) {
						  setInterfaceState(InterfaceState.WINNING);
						  playMusic(winningAudioClip, false);
            } else {
						  setInterfaceState(InterfaceState.LOSING);
						  playMusic(losingAudioClip, false);
            }
						Time.timeScale = 0;
					} else if (stateStep == CONFIRMING_APP_QUIT) {
						Application.Quit();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
					} else if (stateStep == CONFIRMING_SERVER_LOGOUT) {
            // The logout and result-fail dialogs both lead to the relogin scene.
            goReloginScene();
          } else if (stateStep == CONFIRMING_SERVER_RECONNECT) {
            resumeGameConnection();
          } else if (stateStep == CONFIRMING_RESULT_FAIL) {
            goReloginScene();
          }
				} else if (confirmNoButton.GetButtonPress() || Input.GetKeyDown(KeyCode.Escape)) {
					// Declining a retire returns to the pause menu.
					if (stateStep == CONFIRMING_RETIRE) {
						setInterfaceState(InterfaceState.PAUSED);
					}
          else if (stateStep == CONFIRMING_APP_QUIT) {
            // escapeDialogBackState was recorded when the Escape dialog opened.
            setInterfaceState(escapeDialogBackState);
            Time.timeScale = (escapeDialogBackState == InterfaceState.RUNNING) ? 1 : 0;
					}
          else if (stateStep == CONFIRMING_SERVER_LOGOUT) {
 					}
          else if (stateStep == CONFIRMING_SERVER_RECONNECT) {
            goReloginScene();
					}
          else if (stateStep == CONFIRMING_RESULT_FAIL) {
          }
				}
			}
			break;
		// Step 0 prepares the report and sends the result. Step 1 waits for endStageResult, and
		// step 2 waits for a tap before WIN_REPORT.
		case InterfaceState.WINNING:
			{
				// Report totals are kill rewards plus the stage's first-clear rewards, or its
				// replay rewards once the stage is already cleared.
				if (stateStep == 0) {
					rewardRandomItem = null;
          paidBoxRandomItem = null;
					reportMenu.battleMain = this;
					if (Inventory.mainInstance != null 
					&& Inventory.mainInstance.battleStageInfo != null) {
						if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId)) {
							reportMenu.init(true, getTeamCharAttribArray(), TeamSupporter,
								fameToAdd + Inventory.mainInstance.battleStageInfo.rewardFame,
								expToAdd + Inventory.mainInstance.battleStageInfo.rewardExp,
								cashToAdd + Inventory.mainInstance.battleStageInfo.rewardCash,
			                  false,
								onReportMenuEnd);
						} else {
							reportMenu.init(true, getTeamCharAttribArray(), TeamSupporter,
								fameToAdd + Inventory.mainInstance.battleStageInfo.replayRewardFame,
								expToAdd + Inventory.mainInstance.battleStageInfo.replayRewardExp,
								cashToAdd + Inventory.mainInstance.battleStageInfo.replayRewardCash,
			                  false,
			                  onReportMenuEnd);

						}
					} else {
						reportMenu.init(true, getTeamCharAttribArray(), TeamSupporter, fameToAdd, expToAdd, cashToAdd, false, onReportMenuEnd);
					}
          
          // In online mode the result goes to the server, and step 1 holds until endStageResult
          // moves it to 2. In offline mode the wait is skipped.
          if (GameConfig.OnlineMode && Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null)
          {
            GameEndStageCmd cmd = new GameEndStageCmd();
            cmd.reset();
            cmd._stageRecordId = Inventory.mainInstance.battleStageRecordId;
            cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
            cmd._killMobExpAdd = expToAdd;
            cmd._killMobCashAdd = cashToAdd;
            cmd._killMobFameAdd = fameToAdd;
            cmd._isFinish = 1;
            cmd._isWin = 1;
            // clearTime is the whole seconds counted by the battle clock.
            cmd._clearTime = battleDuration;
            cmd._killCount = killCount;
            cmd._maxChainCount = maxChainCount;
            GameConnectionEvent.Instance.excuteCmd(cmd);

            _waitServerResult = true;
						stateStep = 1;
          } else {
            stateStep = 2;
          }
				} else if (stateStep == 2) {
					// A tap advances only after 0.5 real seconds, so a tap still held from the
					// fight doesn't skip the banner. Ten seconds advance it anyway.
					if (Time.realtimeSinceStartup - stateStartTime >= 0.5f && (
						Input.GetMouseButtonDown(0) || (Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began))
					|| Time.realtimeSinceStartup - stateStartTime >= 10f) {
						setInterfaceState(InterfaceState.WIN_REPORT);
            playMusic(winReportAudioClip, true);
					  reportMenu.enabled = true;
					}
				}

      }
			break;
		// A loss follows the same steps as WINNING, but without stage rewards and with _isWin 0
		// and clearTime 0.
		case InterfaceState.LOSING:
      {
				if (stateStep == 0) {
					reportMenu.battleMain = this;
          reportMenu.init(false, getTeamCharAttribArray(), TeamSupporter, fameToAdd, expToAdd, cashToAdd, false, onReportMenuEnd);
          
          if (GameConfig.OnlineMode && Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null)
          {
            GameEndStageCmd cmd = new GameEndStageCmd();
            cmd.reset();
            cmd._stageRecordId = Inventory.mainInstance.battleStageRecordId;
            cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
            cmd._killMobExpAdd = expToAdd;
            cmd._killMobCashAdd = cashToAdd;
            cmd._killMobFameAdd = fameToAdd;
            // _isFinish is 1 when the whole team died and 0 when the player retired before any
            // finish condition.
            cmd._isFinish = this._isFinish? 1 : 0;
            cmd._isWin = 0; 
            cmd._clearTime = 0;
            cmd._killCount = killCount;
            cmd._maxChainCount = maxChainCount;
            GameConnectionEvent.Instance.excuteCmd(cmd);

            _waitServerResult = true;
						stateStep = 1;
          } else {
            stateStep = 2;
          }
				} else if (stateStep == 2) {
					if (Time.realtimeSinceStartup - stateStartTime >= 0.5f && (
						Input.GetMouseButtonDown(0) || (Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began))
					|| Time.realtimeSinceStartup - stateStartTime >= 10f) {
						setInterfaceState(InterfaceState.LOSE_REPORT);
            playMusic(loseReportAudioClip, true);
						// LOSE_REPORT starts directly at step 2, skipping the roulette. Its next
						// tap calls onChestBoxDialogOk.
						stateStep = 2;
						rewardRandomItem = null;
            paidBoxRandomItem = null;
						reportMenu.enabled = true;
					}
				}
				} break;
		// A tap (after 0.5 s) or a 5 s timeout moves through the steps. stateStartTime is reset
		// after each step so the next tap needs another 0.5 s.
		case InterfaceState.WIN_REPORT:
		case InterfaceState.LOSE_REPORT:
			{
				if ( (Time.realtimeSinceStartup - stateStartTime >= 0.5f && (
						Input.GetMouseButtonDown(0) || (Input.touchCount >= 1 && Input.GetTouch(0).phase == TouchPhase.Began)))
				|| Time.realtimeSinceStartup - stateStartTime >= 5f) {
					bool isWinReport = state == InterfaceState.WIN_REPORT;
					// Only a win with stage info runs the base roulette (step 1). Everything else
					// goes straight to step 2.
					if (stateStep == 0) {
						if (Inventory.mainInstance != null
						&& Inventory.mainInstance.battleStageInfo != null
						&& isWinReport) {
							// When the roulette finishes it calls onChestBoxDialogOk, which moves
							// from step 2 to 3 or 5.
							stateStep = 1;
              reportMenu.baseBox.enabled = true;
	            if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId)) {
									reportMenu.BaseRouletteItemList = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
								} else {
									reportMenu.BaseRouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
								}
								reportMenu.startBaseRoulette(onChestBoxDialogOk);
						} else {
							stateStep = 2;
						}
						// Restarts the 0.5 s tap guard and the 5 s timeout for the next step.
						stateStartTime = Time.realtimeSinceStartup;
					} else if (stateStep ==2) {
						if (!isWinReport) {
							onChestBoxDialogOk();
						}
					}
				}
				// Checked every frame rather than on tap, so the roulette stops as soon as it
				// times out.
				if(stateStep == 1) {
					// && binds tighter than ||. The roulette ends on timeout, or immediately in
					// offline mode when there is at most one candidate.
					if (!GameConfig.OnlineMode && reportMenu.BaseRouletteItemList.Length <= 1
          || reportMenu.isBaseRouletteTimeup()) {
						stateStep = 2;
						stateStartTime = Time.realtimeSinceStartup;
						reportMenu.stopBaseRoulette();
						if (GameConfig.OnlineMode) {
						} else {
							// Offline rewards are drawn here from the same list the roulette
							// showed. Online ones come from endStageResult.
							RewardItemRec rewardItemRec;
							if (!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId)) {
								rewardItemRec = RewardItemRec.randomRewardItem(Inventory.mainInstance.battleStageInfo.rewardRandomItems);
							} else {
								rewardItemRec = RewardItemRec.randomRewardItem(Inventory.mainInstance.battleStageInfo.replayRewardRandomItems);
							}
							if (rewardItemRec != null) {
								rewardRandomItem = new RewardItemReceived();
								rewardRandomItem.sourceRec = rewardItemRec;
								rewardRandomItem.rewardItemQty = rewardItemRec.qtyRandom();
							}
						}
						// The drawn item is shown in the menu here; onChestBoxDialogOk grants it
						// in offline mode.
						if (rewardRandomItem != null) {
							reportMenu.setRewardItem(rewardRandomItem.sourceRec, rewardRandomItem.rewardItemQty);
						}
					}
				}
				
        // Step 4 comes from onPaidBoxPressed. It ends once no server reply is pending and the
        // paid-box roulette has timed out.
        if(stateStep == 4 && !_waitServerResult && reportMenu.isPaidBoxRouletteTimeup())
        {
          stateStep = 5;
					stateStartTime = Time.realtimeSinceStartup;
					reportMenu.stopPaidBoxRoulette();
          // In online mode endStagePaidBoxResult has already filled paidBoxRandomItem; a failed or
          // empty reply shows nothing.
          if(GameConfig.OnlineMode)
          {
            if(paidBoxRandomItem != null)
            {              
              reportMenu.setPaidBoxRewardItemReceived(paidBoxRandomItem);
            }
          }
          else
          {
            // In offline mode an item is drawn and granted locally, and exp-type rewards are also
            // given to every reported character.
            RewardItemRec rewardItemRec = RewardItemRec.randomRewardItem(Inventory.mainInstance.battleStageInfo.paidBoxRandomItems);
            if(rewardItemRec != null)
            {
              paidBoxRandomItem = Inventory.mainInstance.gainStageReward(null, rewardItemRec, rewardItemRec.qtyRandom());
              reportMenu.setPaidBoxRewardItemReceived(paidBoxRandomItem);

              if(paidBoxRandomItem != null && paidBoxRandomItem.sourceRec.resourceType == Inventory.QuantityResourceEnum.EXP)
              {
                foreach(CharAttrib charAttrib in reportCharAttribs)
                {
                  charAttrib.gainExp(paidBoxRandomItem.rewardItemQty);
                }
              }
            }
            // Saved even when nothing was drawn, since onPaidBoxPressed already deducted the cost.
            Inventory.mainInstance.saveGame();
          }
          reportMenu.updateInventoryState();
          
          reportMenu.showBackButton = true;
        }
			} break;
		// stateStep counts frames here. onReportMenuEnd's 6 is overwritten by setInterfaceState's
		// reset to 0.
		case InterfaceState.REPORT_END:
			// Loading waits until the second frame in this state, so the loading dialog opened by
			// onReportMenuEnd is drawn before the load.
			stateStep ++;
			// The team is destroyed before the level change so loaded character resources are
			// freed.
			if (stateStep == 2) {
        destroyTeamMember();
				if (!string.IsNullOrEmpty(Inventory.mainInstance.battleEndLevelName)) {
          if (!GameConfig.EnableLoadingScene) {
					  Application.LoadLevel(Inventory.mainInstance.battleEndLevelName);
          } else {
            GUILoadindPageEventHandler.helpLoadLevel(Inventory.mainInstance.battleEndLevelName);
          }
				} else {
					Application.Quit();
          System.Diagnostics.Process.GetCurrentProcess().Kill();
				}
				// timeScale has stayed 0 since WINNING or LOSING and must be restored for the next
				// scene.
				Time.timeScale = 1;
			}
			break;
		}
	}
	/// <summary>
	/// Steps the supporter skill's event timeline and updates the attributes of benched team
	/// members.
	/// </summary>
	void FixedUpdate() {
    
    // Events fire against elapsed game time since the skill started. nextSkillEventTime is the
    // elapsed time of the next event.
    if(supporterSkillInfo != null) {
      float supporterSkillTime = Time.time - supporterSkillStartTime;
      if (supporterSkillTime >= nextSkillEventTime ) {
        if(playerUnit != null)
        {
          // executeSkillEvent returns the time of the next event.
          nextSkillEventTime = playerUnit.executeSkillEvent(supporterSkillInfo, nextSkillEventTime, supporterSkillTime);
        }
        else
        {
          // Without an active unit the time is set to the elapsed time, so the check runs again on
          // the next fixed step.
          nextSkillEventTime = supporterSkillTime;
        }
        
        // float.MaxValue marks the end of the timeline, which frees the supporter button for its
        // next use.
        if(nextSkillEventTime >= float.MaxValue) {
          supporterSkillInfo = null;
        }
      }
    }
    
		// Benched members have inactive GameObjects, which Unity does not update, so their
		// attribute component is ticked here instead.
		if(playerTeam != null) {
      foreach(Unit unit in playerTeam) {
        if(!unit.gameObject.active) {
          unit.unitAttribComponent.onUpdate();
        }
      }
		}		
	}
  /// <summary>
  /// Spawns the team and guests, loads their resources, lays out their buttons and waits for their
  /// start-up. Update steps it one MoveNext per frame during STARTING.
  /// </summary>
  private IEnumerator createTeamMembers() {

    // The start position comes from the stage info's transform, then the camera pivot, then this
    // object. The facing always comes from the camera pivot when one exists.
    Transform startPosTransform = null;
    Transform startDirTransform = null;
    if(Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
      startPosTransform = Inventory.mainInstance.battleStageInfo.transform;
    }
    // The camera pivot is moved onto the stage's start point so the view begins on the team.
    if(cameraPivot != null) {
      if (startPosTransform != null) {
        cameraPivot.position = startPosTransform.position;
      } else {
        startPosTransform = cameraPivot;
      }
      startDirTransform = cameraPivot;
    }
    // Falls back to this object when there is no stage info and no camera.
    if (startPosTransform == null) {
      startPosTransform = transform;
    }
    if (startDirTransform == null) {
      startDirTransform = transform;
    }
    // The supporter is matched by unique id. Its first skill's texture, or the default, is used
    // for both button states, so the disabled look comes from color alone.
    if(!string.IsNullOrEmpty(Inventory.mainInstance.battleSupporterUniqueId)) {
      foreach(SupporterAttrib supporterAttrib in Inventory.mainInstance.supporterAttribArray) {
        if (supporterAttrib.charUniqueId.Equals(Inventory.mainInstance.battleSupporterUniqueId)) {
          teamSupporter = supporterAttrib;
          if (teamSupporter.supporterSkills.Length > 0) {
            // A null buttonTex falls back to defaultSupporterSkillButtonTex.
            supporterButton.upTexture = (teamSupporter.supporterSkills[0].buttonTex != null) ? teamSupporter.supporterSkills[0].buttonTex : defaultSupporterSkillButtonTex;
            supporterButton.disableTexture = supporterButton.upTexture;
            supporterButton.SetEnable(true);
          }
          break;
        }
      }
    }
    // The rank-based modifiers apply to team members. Non-controllable guests get their own
    // modifiers set further down.
    UnitAttribModifierInfo[] kingAttribModifierArray = null;
    if(Inventory.mainInstance != null) {
      kingAttribModifierArray = Inventory.kingAttribModifierAtRank(Inventory.mainInstance.rank);
    }
    // team unit
    int index = 0; 
    // Each id spawns at most one character, because of the break below. Ids with no matching
    // CharAttrib are skipped.
    foreach(string charUniqueId in Inventory.mainInstance.battleCharUniqueIds) {
      foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray) {
        if(!charAttrib.charUniqueId.Equals(charUniqueId)) {
          continue;
        }
        // Runs again for the next id while the team is still empty, so the HUD ends up showing the
        // first character that actually spawns.
        if (playerTeam.Count == 0) {
					playerUnitCharAttrib = charAttrib;
          playerIcon.texture = playerUnitCharAttrib.charInfo.headIcon;
          playerLvText.text = playerUnitCharAttrib.level.ToString();
					lastPlayerLvDigits = playerUnitCharAttrib.level;
          if(GameConfig.OnlineMode) {
            playerExpBar.BarValue = GuiProgressBar.safeDiv(playerUnitCharAttrib.exp + expToAdd, playerUnitCharAttrib.level < CharAttrib.expTable.Length ? CharAttrib.expTable[playerUnitCharAttrib.level] : 999999);
          } else {
            playerExpBar.BarValue = 0f;
          }
          skillButton.SetEnable(false);
					if (playerUnitCharAttrib.charInfo.skillAttacks.Length > 0) {
            skillButton.upTexture = (playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex != null) ? playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex : defaultSkillButtonTex;
            skillButton.disableTexture = skillButton.upTexture;
					}
          dashButton.SetEnable(false);
        }
        
				// A character whose resources are already loading elsewhere is logged and skipped.
				if(charAttrib.isLoadResInProgress())
				{
					Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but in progress", charAttrib.charInfo.name));
					continue;
				}
				
				//try load resource
				if(!charAttrib.isLoadResFinish())
				{
					// The load enumerator's yields are forwarded. Because this enumerator is
					// stepped by hand, each one costs a single frame.
					IEnumerator charAttribEnumtor = charAttrib.loadRes();
					while(charAttribEnumtor.MoveNext())
					{
						yield return charAttribEnumtor.Current;
					}
				}
				else if(charAttrib.isLoadResSuccess())
				{
					// Already loaded successfully, so only a reference is taken. The matching
					// freeRes comes from charAttribToFree.
					charAttrib.addLoadResRefCount();
				}
				
				//fail to load resource
				if(!charAttrib.isLoadResSuccess())
				{
					Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but failed", charAttrib.charInfo.name));
					continue;
				}
        // Added only after a successful load or reference, so destroyTeamMember frees exactly what
        // was taken.
        charAttribToFree.Add(charAttrib);
				// Every team member spawns at the start point facing the start direction's yaw
				// plus 180 degrees.
				Transform unitTransform = Instantiate (playerUnitPrefab, startPosTransform.position, Vector3B.EulerYQuaternion(startDirTransform.eulerAngles.y+180f)) as Transform;
        Unit spawnPlayerUnit = unitTransform.gameObject.GetComponent<Unit>();
        CharAttribCPN charAttribCPN = unitTransform.gameObject.GetComponent<CharAttribCPN>();
        charAttribCPN.charAttrib = charAttrib;
				charAttribCPN.Supporter = teamSupporter;
				charAttribCPN.KingAttribModifiers = kingAttribModifierArray;
        spawnPlayerUnit.killEvent += onPlayerKill;
				spawnPlayerUnit.damageHitEvent += onPlayerMakeDamage;
				spawnPlayerUnit.beingHitEvent += onPlayerBeingHit;
        spawnPlayerUnit.Team = playerTeam;
        playerTeam.Add(spawnPlayerUnit);
				reportCharAttribs.Add(charAttrib);
				// The first spawned member becomes the active unit with player input off until
				// STARTING ends. The others are flagged to go inactive once their start-up
				// completes.
				if (playerTeam.Count == 1) {
					playerUnit = spawnPlayerUnit;
					playerUnitCharAttrib = charAttrib;
          playerUnit.GetComponent<UnitPlayer>().enabled = false;
				} else {
          spawnPlayerUnit.setInactiveOnStartDone();
				}
                // All units stay inactive until the button layout is done and the final loop
                // activates them together.
                spawnPlayerUnit.gameObject.SetActiveRecursively(false);
				// Button 0 shows the active member, pressed and disabled in white. The others are
				// selectable, with gray as their disabled color.
				if (index < teamMemberButtonRoot.Length) {
					teamMemberButtons[index].DisableColor = (index==0)? Color.white : Color.gray;
					teamMemberButtons[index].DisableTexture = (index==0)? teamMemberButtons[index].DownTexture : teamMemberButtons[index].UpTexture;
					teamMemberButtons[index].SetEnable(index!=0);
					teamMemberIcon[index].texture = charAttrib.charInfo.headIcon;
				}
				index ++;
				// Stops at the first CharAttrib matching this id.
				break;
      }
      // The team size cap is checked after each id.
      if (playerTeam.Count >= PLAYER_TEAM_MAX_SIZE) {
        break;
      }
    }
    // guest npc
    if (Inventory.mainInstance.battleGuestCharArray != null) {
      // Guests load like team members. A failed or in-progress load skips the guest without using
      // a button slot.
      foreach (CharAttrib charAttrib in Inventory.mainInstance.battleGuestCharArray) {
				if(charAttrib.isLoadResInProgress())
				{
					Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but in progress", charAttrib.charInfo.name));
					continue;
				}
				//try load resource
				if(!charAttrib.isLoadResFinish())
				{
					IEnumerator charAttribEnumtor = charAttrib.loadRes();
					while(charAttribEnumtor.MoveNext())
					{
						yield return charAttribEnumtor.Current;
					}
				}
				else if(charAttrib.isLoadResSuccess())
				{
					charAttrib.addLoadResRefCount();
				}
				
				//fail to load resource
				if(!charAttrib.isLoadResSuccess())
				{
					Debug.LogError(string.Format("dynload charAttrib of charInfo {0} but failed", charAttrib.charInfo.name));
					continue;
				}
        charAttribToFree.Add(charAttrib);
        Transform unitTransform;
        // A non-controllable guest is placed bodyRadius*2 along the start yaw's direction. It is
        // snapped to the ground by a downward ray of 2*distApart cast from distApart above, then
        // lifted 0.05.
        if (!GameConfig.GuestCharControlable) {
          float distApart = charAttrib.charInfo.bodyRadius * 2;
          Vector3 unitPos = startPosTransform.position + Vector3B.EulerYVector(startDirTransform.eulerAngles.y) * charAttrib.charInfo.bodyRadius * 2;
          int obstacleMask = PathwayRoot.sceneInstance != null ? PathwayRoot.sceneInstance.obstacleLayerMask.value : -5;
          RaycastHit hitInfo;
          if (Physics.Raycast(unitPos + Vector3.up * distApart, -Vector3.up, out hitInfo, distApart*2, obstacleMask)) {
            unitPos = hitInfo.point;
          }
          unitPos.y += 0.05f;
				  unitTransform = Instantiate (guestUnitPrefab, unitPos, Vector3B.EulerYQuaternion(startDirTransform.eulerAngles.y+180f)) as Transform;
        } else {
				  unitTransform = Instantiate (playerUnitPrefab, startPosTransform.position, Vector3B.EulerYQuaternion(startDirTransform.eulerAngles.y+180f)) as Transform;
        }
        Unit spawnPlayerUnit = unitTransform.gameObject.GetComponent<Unit>();
        CharAttribCPN charAttribCPN = unitTransform.gameObject.GetComponent<CharAttribCPN>();
        charAttribCPN.charAttrib = charAttrib;
        charAttribCPN.Supporter = teamSupporter;
        spawnPlayerUnit.killEvent += onPlayerKill;
        if (!GameConfig.GuestCharControlable) {
          if(Inventory.mainInstance.battleStageInfo != null) {
            // Only set when stage info exists. Otherwise the guest keeps no modifiers.
            UnitAttribModifierInfo[] guestAttribModifiers = new UnitAttribModifierInfo[3];
            guestAttribModifiers[0] = new UnitAttribModifierInfo();
            guestAttribModifiers[0].modifierType = UnitAttribModifierEnum.HP_MAX_ADD;
            // Extra HP is 20 per level the guest is under the stage's required level, capped at 20
            // levels. For example, required 15 with guest level 10 gives 5*20 = 100, and the
            // maximum is 400.
            guestAttribModifiers[0].modifierValue = Mathf.Clamp(Inventory.mainInstance.battleStageInfo.reqKingLevel - charAttrib.level, 0, 20) * 20;
            guestAttribModifiers[1] = new UnitAttribModifierInfo();
            guestAttribModifiers[1].modifierType = UnitAttribModifierEnum.HP_MAX_GAIN;
            guestAttribModifiers[1].modifierValue = 400;
            guestAttribModifiers[2] = new UnitAttribModifierInfo();
            guestAttribModifiers[2].modifierType = UnitAttribModifierEnum.SUFFER_HEAL_GAIN;
            guestAttribModifiers[2].modifierValue = 400;
            charAttribCPN.KingAttribModifiers = guestAttribModifiers;
          }
          // Guests follow the active unit; switchPlayer re-points them after every switch.
          spawnPlayerUnit.unitControllerComponent.setFollowUnit(playerUnit);
          guestUnits.Add(spawnPlayerUnit);
                  spawnPlayerUnit.gameObject.SetActiveRecursively(false);
          // Guest buttons only display the guest. They are never enabled, and setInterfaceState
          // keeps their input off.
          if(index < teamMemberButtonRoot.Length) {
            teamMemberButtons[index].DisableColor = Color.white;
            teamMemberButtons[index].DisableTexture = teamMemberButtons[index].UpTexture;
            teamMemberButtons[index].SetEnable(false);
            teamMemberIcon[index].texture = charAttrib.charInfo.headIcon;
          }
          index ++;
        } else {
          spawnPlayerUnit.damageHitEvent += onPlayerMakeDamage;
          spawnPlayerUnit.beingHitEvent += onPlayerBeingHit;
          spawnPlayerUnit.Team = playerTeam;
          playerTeam.Add(spawnPlayerUnit);
          spawnPlayerUnit.setInactiveOnStartDone();
          spawnPlayerUnit.gameObject.SetActiveRecursively(false);
				  if (index < teamMemberButtonRoot.Length) {
					  teamMemberButtons[index].DisableColor = (index==0)? Color.white : Color.gray;
					  teamMemberButtons[index].DisableTexture = (index==0)? teamMemberButtons[index].DownTexture : teamMemberButtons[index].UpTexture;
					  teamMemberButtons[index].SetEnable(index!=0);
					  teamMemberIcon[index].texture = charAttrib.charInfo.headIcon;
				  }
				  index ++;
        }
      }
    }
		// Spreads the used buttons evenly across the original span. With N buttons and u used,
		// each gap grows by pitch*(N-u)/(u+1). For example, N=4 and u=2 put the buttons at 0.67
		// and 2.33 pitches.
		if (teamMemberButtonRoot.Length > 1) {
			int buttonUsed = Mathf.Min(index, teamMemberButtonRoot.Length);
			// The pitch is the spacing between neighbouring buttons in the scene layout.
			Vector3 buttonPitch = (lastTeamMemberButtonPos - firstTeamMemberButtonPos)/(teamMemberButtonRoot.Length - 1);
			// With every button used this is zero and the original layout is restored.
			Vector3 spaceVec = buttonPitch * ((float)(teamMemberButtonRoot.Length - buttonUsed) / (buttonUsed + 1));

			float buttonXPitch = (lastTeamMemberButtonRect.x - firstTeamMemberButtonRect.x)/(teamMemberButtonRoot.Length - 1);
			float spaceRectX = buttonXPitch * ((float)(teamMemberButtonRoot.Length - buttonUsed) / (buttonUsed + 1));
			float buttonYPitch = (lastTeamMemberButtonRect.y - firstTeamMemberButtonRect.y)/(teamMemberButtonRoot.Length - 1);
			float spaceRectY = buttonYPitch * ((float)(teamMemberButtonRoot.Length - buttonUsed) / (buttonUsed + 1));
			for(int i = 0; i < teamMemberButtonRoot.Length; i++) {
				// Screen positions and touch rects are moved by the same rule so taps keep
				// matching the drawn buttons.
				teamMemberButtonRoot[i].localPosition = firstTeamMemberButtonPos + spaceVec * (1 + i) + buttonPitch * i;
				teamMemberButtons[i].buttonRect.x = firstTeamMemberButtonRect.x + spaceRectX * (1 + i) + buttonXPitch * i;
				teamMemberButtons[i].buttonRect.y = firstTeamMemberButtonRect.y + spaceRectY * (1 + i) + buttonYPitch * i;
			}
		}
    // Modifiers are marked stale so CharAttribCPN's supporter and modifier assignments take
    // effect. Activating the unit then runs its start-up.
    foreach(Unit teamMember in playerTeam) {
      teamMember.unitAttribComponent.setModifierVectorOutdate();
      teamMember.gameObject.SetActiveRecursively(true);
    }
    foreach(Unit teamMember in guestUnits) {
      teamMember.gameObject.SetActiveRecursively(true);
    }
    // The leader (index 0) is excluded from this wait; other members and guests are waited on
    // frame by frame until OnStartDone.
    for (int i = 1; i < playerTeam.Count; i++) {
      while (!playerTeam[i].OnStartDone) {
        yield return new WaitForEndOfFrame();
      }
    }
    foreach(Unit teamMember in guestUnits) {
      while (!teamMember.OnStartDone) {
        yield return new WaitForEndOfFrame(); 
      }
    }
		// Unloads assets left unreferenced after the loads. STARTING does not advance until this
		// finishes.
		AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
		while(!unloadOperation.isDone) {
			yield return unloadOperation;
		}
  }
  
  /// <summary>
  /// Destroys every spawned unit, clears all lists and releases loaded resources. A repeat call
  /// finds empty lists and frees nothing twice.
  /// </summary>
  private void destroyTeamMember() {
    foreach(Unit guestUnit in guestUnits) {
      if(guestUnit != null) {
        Destroy(guestUnit.gameObject);
      }
    }
    guestUnits.Clear();
		reportCharAttribs.Clear();
    // playerUnit is cleared so Update stops reading the destroyed unit.
    if(playerTeam != null) {
      playerUnit = null;
      foreach(Unit teamMember in playerTeam) {
        if (teamMember != null) {
          Destroy(teamMember.gameObject);
        }
      }
      playerTeam.Clear();
    }
    
    // Releases the references taken in createTeamMembers.
    foreach(CharAttrib charAttrib in charAttribToFree) {
      charAttrib.freeRes();
    }
    charAttribToFree.Clear();
  }
  
  /// <summary>
  /// Makes another team member the active unit. It copies position, rotation and MP over and
  /// redirects whoever targeted the old unit. Returns false without changing anything when the
  /// switch is refused.
  /// </summary>
  public bool switchPlayer(int teamMemberIndex) {
    // An index beyond playerTeam, such as a guest's button slot, is refused.
    if (teamMemberIndex < 0 || teamMemberIndex >= playerTeam.Count) {
      return false;
    }
    Unit oldPlayerUnit = playerUnit;
    // The current unit must be idle or walking. A dying unit is only accepted once its death has
    // fully finished.
    if (oldPlayerUnit != null && oldPlayerUnit.LatestActionEnum != ActionEnum.IDLE && oldPlayerUnit.LatestActionEnum != ActionEnum.WALK) {
      if (oldPlayerUnit.LatestActionEnum != ActionEnum.DIE || !oldPlayerUnit.isDyingFinish()) {
        return false;
      }
    }
    Unit newPlayerUnit = playerTeam[teamMemberIndex];
    // Switching to the same unit, a dead one or a missing one is refused.
    if (newPlayerUnit == null || oldPlayerUnit == newPlayerUnit || newPlayerUnit.unitAttribComponent.IsDead) {
      return false;
    }
    // The incoming unit starts idle so no leftover action plays when it appears.
    newPlayerUnit.setPendingAction(ActionEnum.IDLE);


    if (oldPlayerUnit != null) {
      // The targeting list is copied into an array first, so the loop runs over a fixed snapshot
      // while targets are replaced.
      UnitControllerBase[] followings = oldPlayerUnit.TargetByList.ToArray();
      newPlayerUnit.transform.position  = oldPlayerUnit.transform.position;
      newPlayerUnit.transform.rotation  = oldPlayerUnit.transform.rotation;
      // MP carries over, so the team effectively shares one MP pool across switches.
      newPlayerUnit.unitAttribComponent.CurMp = oldPlayerUnit.unitAttribComponent.CurMp;
      foreach (UnitControllerBase following in followings) {
        following.replaceTarget(newPlayerUnit);
      }
    }
    // The new unit is activated before the old one is deactivated.
    newPlayerUnit.gameObject.SetActiveRecursively(true);
    playerUnit = newPlayerUnit;
		playerUnitCharAttrib = playerUnit.GetComponent<CharAttribCPN>().charAttrib;
    if (oldPlayerUnit != null) {
      oldPlayerUnit.gameObject.SetActiveRecursively(false);
    }
    // Guests now follow the new active unit.
    foreach (Unit member in guestUnits) {
      member.unitControllerComponent.setFollowUnit(playerUnit);
    }
    playerIcon.texture = playerUnitCharAttrib.charInfo.headIcon;
    if (playerUnitCharAttrib.charInfo.skillAttacks.Length > 0) {
      skillButton.upTexture = (playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex != null) ? playerUnitCharAttrib.charInfo.skillAttacks[0].buttonTex : defaultSkillButtonTex;
      skillButton.disableTexture = skillButton.upTexture;
      skillButton.SetEnable(canUsePlayerSkill() && (enabledInputControls & InputControls.SKILL)!=0);
    } else {
      skillButton.upTexture = defaultSkillButtonTex;
      skillButton.disableTexture = skillButton.upTexture;
      skillButton.SetEnable(false);
    }
		// Only the new active member's button appears pressed. The others are enabled only if
		// alive and allowed by TEAM_MEMBER.
		for(int i = 0; i < playerTeam.Count && i < teamMemberButtons.Length; i++) {
			teamMemberButtons[i].DisableColor = (i==teamMemberIndex)? Color.white : Color.gray;
			teamMemberButtons[i].DisableTexture = (i==teamMemberIndex)? teamMemberButtons[i].DownTexture : teamMemberButtons[i].UpTexture;
			teamMemberButtons[i].SetEnable(i!=teamMemberIndex && !playerTeam[i].unitAttribComponent.IsDead && (enabledInputControls & InputControls.TEAM_MEMBER)!=0);
			teamMemberIcon[i].color = teamMemberButtons[i].guiTextureComponent.color;
		}
    return true;
  }
  
  /// <summary>
  /// Tries up to count-1 other members in the given direction, wrapping around. For example, with
  /// count 3 on member 2, increment 1 tries 0 and then 1, returning true at the first that
  /// switchPlayer accepts.
  /// </summary>
  public bool switchPlayerNext(int increment) { // 1, -1
    int index = playerTeam.IndexOf(playerUnit);
    int count = playerTeam.Count;
    for(int i = count - 1; i > 0;i--) {
      // Adding count keeps the index non-negative when stepping back from 0.
      index = (index + increment + count) % count;
      if (switchPlayer(index)) {
        return true;
      }
    }
    return false;
  }
  
  /// <summary>
  /// Resolves an item id to inventory data and uses it. When findItemData yields several entries,
  /// the last one is used.
  /// </summary>
  public bool useItem(int itemId, int bagSlot) {
    if (Inventory.mainInstance == null) {
      return false;
    }
    InvItemData useItemData = null;
    // Keeps overwriting, so the final yielded entry wins.
    foreach (InvItemData tempInvItemData in Inventory.mainInstance.findItemData(itemId)) {
      useItemData = tempInvItemData;
    }
    if (useItemData == null) {
      return false;
    }
    return useItem(useItemData, bagSlot);
  }
  /// <summary>
  /// Applies a food item to every team member and guest, then plays its effect, starts the slot
  /// cooldown and consumes one unit. Returns false when nothing was affected.
  /// </summary>
  public bool useItem(InvItemData itemData, int bagSlot) {
    if (Inventory.mainInstance == null || playerTeam.Count <= 0) {
      return false;
    }
    // Only FOOD items can be used from the bag.
    if (itemData.itemInfo.itemClass != InvItemClass.FOOD) {
      return false;
    }
    bool buffedSuccess = false;
    // The second argument is true for members other than the active unit, and false for the active
    // unit and for guests.
    foreach (Unit unit in playerTeam) {
        buffedSuccess |= unit.unitAttribComponent.applyItemEffect(itemData, unit != playerUnit, true);
    }
    foreach (Unit unit in guestUnits) {
      buffedSuccess |= unit.unitAttribComponent.applyItemEffect(itemData, false, true);
    }
    // When no unit accepted the effect, the item is neither consumed nor put on cooldown.
    if (!buffedSuccess) {
      return false;
    }
		InvItemInfo invItemInfo = itemData.itemInfo;
		if (invItemInfo.useParticleEffect != null) {
      // The effect is parented to the active unit so it moves with it.
      Transform fxPlay = Instantiate(invItemInfo.useParticleEffect, playerUnit.transform.position, playerUnit.transform.rotation) as Transform;
      fxPlay.parent = playerUnit.transform;
    }
    // An out-of-range bagSlot (for example -1) starts no cooldown.
    if (bagSlot >= 0 && bagSlot < bagItemGroups.Length) {
      bagItemGroups[bagSlot].availTime = Time.time + invItemInfo.itemCoolDown;
    }
		// In online mode the slot is blocked until useBattleItemResult confirms the use with the
		// server.
		if (itemData.isQtyItem) {
			Inventory.mainInstance.removeInvItemQtyAtSlot(itemData, 1, false);
	    if (GameConfig.OnlineMode) {
	      bagItemGroups[bagSlot].waitingReply = true;
	      
	      GameSetUseBattleItemCmd cmd = new GameSetUseBattleItemCmd();
	      cmd._itemId = invItemInfo.itemId;
	      GameConnectionEvent.Instance.excuteCmd(cmd);
	
	    }
	  }
    // A revive effect can bring members back, so every team button's enabled state and look is
    // recomputed.
    if (invItemInfo.immediateEffects.Length > 0 && invItemInfo.immediateEffects[0].raiseDead) {
    	int teamMemberIndex = 0;
			for (int i = 0; i < playerTeam.Count && teamMemberIndex < teamMemberButtons.Length; i++, teamMemberIndex++) {
				Unit unit = playerTeam[i];
    		teamMemberButtons[teamMemberIndex].DisableColor = (unit == playerUnit)? Color.white : Color.gray;
    		teamMemberButtons[teamMemberIndex].DisableTexture = (unit == playerUnit)? teamMemberButtons[teamMemberIndex].DownTexture : teamMemberButtons[teamMemberIndex].UpTexture;
    		teamMemberButtons[teamMemberIndex].SetEnable(unit != playerUnit && !unit.unitAttribComponent.IsDead && (enabledInputControls & InputControls.TEAM_MEMBER)!=0);
    		teamMemberIcon[teamMemberIndex].color = teamMemberButtons[teamMemberIndex].guiTextureComponent.color;
    	}
			// Guest buttons stay disabled; only their tint shows whether the guest is alive.
			for (int i = 0; i < guestUnits.Count && teamMemberIndex < teamMemberButtons.Length; i++, teamMemberIndex++) {
				Unit unit = guestUnits[i];
    		teamMemberButtons[teamMemberIndex].DisableColor = unit.unitAttribComponent.IsDead? Color.gray : Color.white;
    		teamMemberButtons[teamMemberIndex].DisableTexture = teamMemberButtons[teamMemberIndex].UpTexture;
    		teamMemberButtons[teamMemberIndex].SetEnable(false);
    		teamMemberIcon[teamMemberIndex].color = teamMemberButtons[teamMemberIndex].guiTextureComponent.color;
    	}
    }
    return true;
  }
  /// <summary>
  /// Updates the wave display. A negative argument keeps the previous value for that part.
  /// </summary>
  public void setWaveNumber(int waveNum, int totalWaveNum) {
		if (waveNum >= 0) {
			lastWaveNum = waveNum;
		}
		if (totalWaveNum >= 0) {
			lastTotalWaveNum = totalWaveNum;
		}
		// Two-digit format; for example, wave 3 of 10 shows "03/10".
		waveText.text = string.Format("{0:00}/{1:00}", lastWaveNum, lastTotalWaveNum);
	}

  /// <summary>
  /// Enters a state and sets every HUD widget for it. stateStep is zeroed here, so callers that
  /// need a specific step assign it afterwards.
  /// </summary>
  private void setInterfaceState(InterfaceState newState) {
    this.state = newState;
    stateStartTime = Time.realtimeSinceStartup;
    // stateStartTime uses real time, so state timers keep running while timeScale is 0.
    stateStep = 0;
    switch(state) {
    case InterfaceState.RUNNING:
      pauseButton.ToggleButtonDown = false;
      break;
    case InterfaceState.PAUSED:
      pauseButton.ToggleButtonDown = true;
      break;
    }
		// Each banner is shown only during its own state.
		startBattleLabel.gameObject.SetActiveRecursively(state == InterfaceState.STARTING);
		winBattleLabel.gameObject.SetActiveRecursively(state == InterfaceState.WINNING);
		loseBattleLabel.gameObject.SetActiveRecursively(state == InterfaceState.LOSING);
		reportMenu.gameObject.SetActiveRecursively(state == InterfaceState.WIN_REPORT || state == InterfaceState.LOSE_REPORT || state == InterfaceState.REPORT_END);
    // Widgets stay visible through PAUSED and CONFIRMING (inside the in-game range), but accept
    // input only in RUNNING.
    bool isInGame = (state >= InterfaceState.STARTING && state <= InterfaceState.RUNNING_LAST);
    bool isJoyGame = (state == InterfaceState.RUNNING);
    moveJoystick.gameObject.SetActiveRecursively(isInGame);
    moveJoystick.SetInputEnable(isJoyGame);
    
    attackButton.gameObject.SetActiveRecursively(isInGame);
    attackButton.SetInputEnable(isJoyGame);
    attackButtonFg.gameObject.active = isInGame;
    skillButton.gameObject.SetActiveRecursively(isInGame);
    skillButton.SetInputEnable(isJoyGame);
		supporterButton.gameObject.SetActiveRecursively(isInGame);
		supporterButton.SetInputEnable(isJoyGame);
		dashButton.gameObject.SetActiveRecursively(isInGame);
		dashButton.SetInputEnable(isJoyGame);
		
		stepUpButton.gameObject.SetActiveRecursively(isInGame);
		stepUpButton.SetInputEnable(isJoyGame);
		stepDownButton.gameObject.SetActiveRecursively(isInGame);
		stepDownButton.SetInputEnable(isJoyGame);
		stepLeftButton.gameObject.SetActiveRecursively(isInGame);
		stepLeftButton.SetInputEnable(isJoyGame);
		stepRightButton.gameObject.SetActiveRecursively(isInGame);
		stepRightButton.SetInputEnable(isJoyGame);
		
		bagButton.gameObject.active = isInGame;
		bagButton.SetInputEnable(isJoyGame);
		// Empty slots are left untouched, and open slots only show while the bag toggle is down.
		foreach( ItemGroup itemGroup in bagItemGroups) {
			if (itemGroup.itemId != 0) {
		    	itemGroup.buttonBg.gameObject.SetActiveRecursively(isInGame && bagButton.ToggleButtonDown);
		    	itemGroup.useButton.SetInputEnable(isJoyGame);
	    	}
		}
		int teamMemberIndex = 0;
		for(int i = 0; i < playerTeam.Count && teamMemberIndex < teamMemberButtonRoot.Length; i++, teamMemberIndex++) {
			// Team buttons appear only when there is more than one member to switch to.
			teamMemberButtonRoot[teamMemberIndex].gameObject.SetActiveRecursively(playerTeam.Count > 1 && isInGame);
			teamMemberButtons[teamMemberIndex].SetInputEnable(isJoyGame);
		}
		// Guest buttons are shown while in game but never take input.
		for(int i = 0; i < guestUnits.Count && teamMemberIndex < teamMemberButtonRoot.Length; i++, teamMemberIndex++) {
			teamMemberButtonRoot[teamMemberIndex].gameObject.SetActiveRecursively(isInGame);
			teamMemberButtons[teamMemberIndex].SetInputEnable(false);
		}
		pauseButton.gameObject.active = isInGame;
		// The pause button takes input from RUNNING through RUNNING_LAST, which lets it unpause
		// from PAUSED.
		pauseButton.SetInputEnable(state >= InterfaceState.RUNNING && state <= InterfaceState.RUNNING_LAST);
    
    playerStatusRoot.gameObject.SetActiveRecursively(isInGame);
    timerText.gameObject.active = isInGame;
		waveLabel.gameObject.active = isInGame;
		waveText.gameObject.active = isInGame;
		moneySymbol.gameObject.active = isInGame;
    moneyText.gameObject.active = isInGame;
    
    // The kill counter appears only in RUNNING and only after the first kill.
    bool showKillCounter = state == InterfaceState.RUNNING && killCount>0;
    koCounterParent.gameObject.SetActiveRecursively(showKillCounter);
    
    bool showChainCounter = state == InterfaceState.RUNNING && chainCount >= 3 && Time.time - lastDisplayChainTime < DISPLAY_CHAIN_DURATION;
    chainCounterParent.gameObject.SetActiveRecursively(showChainCounter);
    
		menuDark.gameObject.active = state == InterfaceState.PAUSED || 
        state == InterfaceState.CONFIRMING;
		continueButton.gameObject.active = state == InterfaceState.PAUSED;
		retireButton.gameObject.active = state == InterfaceState.PAUSED;
		// The zoom button replaces pinch zoom on devices without multi-touch. With multi-touch it
		// stays hidden as set in Awake.
		if(!Input.multiTouchEnabled) {
			zoomLevelButton.gameObject.active = state == InterfaceState.PAUSED;
		} 
    confirmBackground.gameObject.SetActiveRecursively(state == InterfaceState.CONFIRMING);
  }
	public InputControls EnabledInputControls {
  	get { return enabledInputControls; }
  }
	/// <summary>
	/// Stores the control mask and applies it to every control at once. Several controls also
	/// require that they are usable right now.
	/// </summary>
	public void setEnabledInputControls(InputControls newEnabledControls) {
		enabledInputControls = newEnabledControls;
    pauseButton.SetEnable((enabledInputControls & InputControls.PAUSE) != 0);
		moveJoystick.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
    attackButton.SetEnable((enabledInputControls & InputControls.ATTACK) != 0);
		attackButtonFg.color = attackButton.guiTextureComponent.color;
    skillButton.SetEnable(canUsePlayerSkill() && (enabledInputControls & InputControls.SKILL)!=0);
		// The supporter button needs a supporter with at least one skill; its cooldown is checked
		// later by Update.
		supporterButton.SetEnable(teamSupporter != null && teamSupporter.supporterSkills.Length > 0 && (enabledInputControls & InputControls.SUPPORTER)!=0);
		// Dash is enabled by the bit alone here. Update re-applies canPlayerDash on the next
		// frame.
		dashButton.SetEnable((enabledInputControls & InputControls.DASH) != 0);

		stepUpButton.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
		stepDownButton.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
		stepLeftButton.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
		stepRightButton.SetEnable((enabledInputControls & InputControls.JOYSTICK) != 0);
		
		// The bag button is enabled when any slot holds an item, even if every item is on
		// cooldown.
		bool bagItemEnable = false;
		foreach(ItemGroup itemGroup in bagItemGroups) {
			itemGroup.useButton.SetEnable(itemGroup.itemId != 0 && Time.time>=itemGroup.availTime 
			&& Inventory.mainInstance.isItemExist(itemGroup.itemId)
			&& (enabledInputControls & InputControls.ITEM)!=0);
			itemGroup.buttonBg.color = itemGroup.useButton.guiTextureComponent.color;
			bagItemEnable |= itemGroup.itemId != 0;
		}
		bagButton.SetEnable(bagItemEnable && (enabledInputControls & InputControls.BAG)!=0);
		for(int i = 0; i < playerTeam.Count && i < teamMemberButtons.Length; i++) {
			teamMemberButtons[i].SetEnable(playerTeam[i] != playerUnit && !playerTeam[i].unitAttribComponent.IsDead && (enabledInputControls & InputControls.TEAM_MEMBER)!=0);
			teamMemberIcon[i].color = teamMemberButtons[i].guiTextureComponent.color;
		}
	}
	
	/// <summary>
	/// Dims each control not in the mask to half its current color. The controls in the mask are
	/// pulsed each frame by updateHighlightInputControls.
	/// </summary>
	public void setHighlightInputControls(InputControls newHighlightControls) {
		highlightInputControls = newHighlightControls;
		// Colors are only changed here, never restored. Passing NONE dims every control and stops
		// the per-frame pulse.
		if ( (highlightInputControls & InputControls.JOYSTICK) == 0 ) {
			moveJoystick.fgGUITexture.color = (moveJoystick.enabled?moveJoystick.EnableColor:moveJoystick.DisableColor)*0.5f;
		}
		if ( (highlightInputControls & InputControls.ATTACK) == 0 ) {
			attackButton.guiTextureComponent.color = (attackButton.enabled?attackButton.EnableColor:attackButton.DisableColor)*0.5f;
			attackButtonFg.color = attackButton.guiTextureComponent.color;
		}
		if ( (highlightInputControls & InputControls.SKILL) == 0 ) {
			skillButton.guiTextureComponent.color = (skillButton.enabled?skillButton.EnableColor:skillButton.DisableColor)*0.5f;
		}
		if ( (highlightInputControls & InputControls.SUPPORTER) == 0 ) {
			supporterButton.guiTextureComponent.color = (supporterButton.enabled?supporterButton.EnableColor:supporterButton.DisableColor)*0.5f;
		}
		if ( (highlightInputControls & InputControls.DASH) == 0 ) {
			dashButton.guiTextureComponent.color = (dashButton.enabled?dashButton.EnableColor:dashButton.DisableColor)*0.5f;
		}
		if ( (highlightInputControls & InputControls.STEPARROW) == 0 ) {
			stepUpButton.guiTextureComponent.color = (stepUpButton.enabled?stepUpButton.EnableColor:stepUpButton.DisableColor)*0.5f;
			stepDownButton.guiTextureComponent.color = (stepDownButton.enabled?stepDownButton.EnableColor:stepDownButton.DisableColor)*0.5f;
			stepLeftButton.guiTextureComponent.color = (stepLeftButton.enabled?stepLeftButton.EnableColor:stepLeftButton.DisableColor)*0.5f;
			stepRightButton.guiTextureComponent.color = (stepRightButton.enabled?stepRightButton.EnableColor:stepRightButton.DisableColor)*0.5f;
		}
		if ( (highlightInputControls & InputControls.BAG) == 0 ) {
			bagButton.guiTextureComponent.color = (bagButton.enabled?bagButton.EnableColor:bagButton.DisableColor)*0.5f;
		}
		if ( (highlightInputControls & InputControls.ITEM) == 0 ) {
			foreach(ItemGroup itemGroup in bagItemGroups) {
				if (itemGroup.itemId != 0) {
					itemGroup.useButton.guiTextureComponent.color = (itemGroup.useButton.enabled?itemGroup.useButton.EnableColor:itemGroup.useButton.DisableColor)*0.5f;
					itemGroup.buttonBg.color = itemGroup.useButton.guiTextureComponent.color;
				}
			}
		}
		if ( (highlightInputControls & InputControls.TEAM_MEMBER) == 0 ) {
			for(int i = 0; i < playerTeam.Count && i < teamMemberButtons.Length; i++) {
				teamMemberButtons[i].guiTextureComponent.color = (teamMemberButtons[i].enabled?teamMemberButtons[i].EnableColor:teamMemberButtons[i].DisableColor)*0.5f;
				teamMemberIcon[i].color = teamMemberButtons[i].guiTextureComponent.color;
			}
		}
    // The HP bar and MP icons count as controls here so they can be highlighted too.
    if ((highlightInputControls & InputControls.HP_BAR) == 0) {
      playerHpBar.fgPane.color = playerHpBar.fgColor*0.5f;
    }
    if ((highlightInputControls & InputControls.MP_BAR) == 0) {
      foreach(GUITexture mpIcon in playerMpIcons) {
        mpIcon.color = Color.gray;
      }
    }
	}
	
	/// <summary>
	/// Pulses each highlighted control from its enabled color down to half its disabled color once
	/// per real second.
	/// </summary>
	public void updateHighlightInputControls() {
		const float highlightDuration = 1;
		// A falling sawtooth from 1 to 0 over each real second. For example, at 12.25 s the value
		// is 1 - 0.25 = 0.75. Real time keeps it pulsing while paused.
		float lerpValue = (1 - (Time.realtimeSinceStartup % highlightDuration) / highlightDuration);
    
    if((highlightInputControls & InputControls.JOYSTICK) != 0) {
	    moveJoystick.fgGUITexture.color = Color.Lerp(moveJoystick.DisableColor*0.5f,moveJoystick.EnableColor, lerpValue);
    }
    if((highlightInputControls & InputControls.ATTACK) != 0) {
	    attackButton.guiTextureComponent.color = Color.Lerp(attackButton.DisableColor*0.5f,attackButton.EnableColor, lerpValue);
			attackButtonFg.color = attackButton.guiTextureComponent.color;
    }
    if((highlightInputControls & InputControls.SKILL) != 0) {
	    skillButton.guiTextureComponent.color = Color.Lerp(skillButton.DisableColor*0.5f,skillButton.EnableColor, lerpValue);
    }
    if((highlightInputControls & InputControls.SUPPORTER) != 0) {
	    supporterButton.guiTextureComponent.color = Color.Lerp(supporterButton.DisableColor*0.5f,supporterButton.EnableColor, lerpValue);
    }
    if((highlightInputControls & InputControls.DASH) != 0) {
	    dashButton.guiTextureComponent.color = Color.Lerp(dashButton.DisableColor*0.5f,dashButton.EnableColor, lerpValue);
    }
    if((highlightInputControls & InputControls.STEPARROW) != 0) {
	    stepUpButton.guiTextureComponent.color = Color.Lerp(stepUpButton.DisableColor*0.5f,stepUpButton.EnableColor, lerpValue);
	    stepDownButton.guiTextureComponent.color = Color.Lerp(stepDownButton.DisableColor*0.5f,stepDownButton.EnableColor, lerpValue);
	    stepLeftButton.guiTextureComponent.color = Color.Lerp(stepLeftButton.DisableColor*0.5f,stepLeftButton.EnableColor, lerpValue);
	    stepRightButton.guiTextureComponent.color = Color.Lerp(stepRightButton.DisableColor*0.5f,stepRightButton.EnableColor, lerpValue);
    }
    if((highlightInputControls & InputControls.BAG) != 0) {
	    bagButton.guiTextureComponent.color = Color.Lerp(bagButton.DisableColor*0.5f,bagButton.EnableColor, lerpValue);
    }
    if((highlightInputControls & InputControls.ITEM) != 0) {
      foreach(ItemGroup itemGroup in bagItemGroups) {
				if (itemGroup.itemId != 0) {
		      itemGroup.useButton.guiTextureComponent.color = Color.Lerp(itemGroup.useButton.DisableColor*0.5f,itemGroup.useButton.EnableColor, lerpValue);
					itemGroup.buttonBg.color = itemGroup.useButton.guiTextureComponent.color;
				}
      }
    }
    // Disabled team buttons stay dim instead of pulsing.
    if((highlightInputControls & InputControls.TEAM_MEMBER) != 0) {
			for (int i = 0; i < playerTeam.Count && i < teamMemberButtons.Length; i++) {
				// Only buttons that can actually be pressed pulse.
				if (teamMemberButtons[i].enabled) {
			    	teamMemberButtons[i].guiTextureComponent.color = Color.Lerp(teamMemberButtons[i].DisableColor*0.5f,teamMemberButtons[i].EnableColor, lerpValue);
				} else {
			    	teamMemberButtons[i].guiTextureComponent.color = teamMemberButtons[i].DisableColor * 0.5f;
				}
			    teamMemberIcon[i].color = teamMemberButtons[i].guiTextureComponent.color;
			}
    }
    if ((highlightInputControls & InputControls.HP_BAR) != 0) {
      playerHpBar.fgPane.color = playerHpBar.fgColor*lerpValue;
    }
    if ((highlightInputControls & InputControls.MP_BAR) != 0) {
      foreach(GUITexture mpIcon in playerMpIcons) {
        mpIcon.color = Color.gray*lerpValue;
      }
    }
	}
  
  private void setReportStageStartValue() {
		if (Inventory.mainInstance != null) {
    }
  }
  
  private void setReportStageEndValue() {
		if (Inventory.mainInstance != null) {
    }
  }
  /// <summary>
  /// Returns the live list, so later additions or Clear calls are visible to holders.
  /// </summary>
  private IEnumerable<CharAttrib> getTeamCharAttribArray() {
    return reportCharAttribs;
  }
	/// <summary>
	/// Applies zoom level 0 or 1 by setting the pivot pitch, camera offset and field of view. For
	/// example, level 1 gives pitch 30 and FOV 12.5. Other values are ignored.
	/// </summary>
	public void setZoomLevel(int zoomLevel, bool writePlayerPref) {
		if (zoomLevel >= 0 && zoomLevel < cameraPivotEulerX.Length) {
			curZoomLevel = zoomLevel;
			
			// Only the pivot's pitch changes; its yaw and roll are kept.
			Vector3 pivotEuler = cameraPivot.eulerAngles;
			pivotEuler.x = cameraPivotEulerX[curZoomLevel];
			cameraPivot.eulerAngles = pivotEuler;
			
			mainCamera.localPosition = cameraLocalPosition[curZoomLevel];
			mainCamera.camera.fieldOfView = cameraFov[curZoomLevel];
			
			// Start passes false so that loading the saved level does not write it back.
			if (writePlayerPref) {
				PlayerPrefs.SetInt(ZOOM_LEVEL_KEY, curZoomLevel);
			}
		}
	}

  /// <summary>
  /// Plays the spawner's AudioSource clip on loop at the spawner's volume. It does nothing when
  /// music is disabled, and stops the current music even if the spawner has no clip.
  /// </summary>
  private void playStageBgMusic() {
    if(!GameConfig.EnableBackgroundMusic) {
      return;
    }
		// Stopped first so a missing stage clip leaves silence instead of the previous track.
		audio.Stop();
    if(enemySpawnerRoot != null && enemySpawnerRoot.audio.clip != null) {
			audio.clip = enemySpawnerRoot.audio.clip;
			audio.volume = enemySpawnerRoot.audio.volume;
			audio.loop = true;
			audio.Play();
		}
  }

  /// <summary>
  /// Replaces the current music with the given clip at full volume. With music disabled, the
  /// current audio is left alone.
  /// </summary>
  private void playMusic(AudioClip audioClip, bool loop)
  {
    if(!GameConfig.EnableBackgroundMusic) {
      return;
    }
		audio.Stop();
    if(audioClip != null) {
			audio.clip = audioClip;
			audio.volume = 1.0f;
			audio.loop = loop;
			audio.Play();
		}
  }
  
	/// <summary>
	/// Counts kills by any team member or guest and adds each NPC's rewards to the battle totals.
	/// </summary>
	private void onPlayerKill(IAttacked received)
	{
    // Only Unit victims count; other IAttacked targets are ignored.
    if(received is Unit)
    {
			Unit killedUnit = received as Unit;
			killCount += 1;
			if (Inventory.mainInstance != null) {
				Inventory.mainInstance.totalKoCount += 1;
			}
      if(killedUnit.unitAttribComponent is NPCAttribCPN)
      {
        NPCInfo npcInfo = (killedUnit.unitAttribComponent as NPCAttribCPN).npcInfo;
        // Exp is scaled by the active unit's EXP_GAIN modifier as a percentage, with integer
        // division. For example, exp 30 with +50 gives 30*150/100 = 45, and a modifier of -100 or
        // lower gives 0.
        expToAdd += npcInfo.exp * Mathf.Max(MP_PER_ICON + playerUnit.unitAttribComponent.getModifier(UnitAttribModifierEnum.EXP_GAIN), 0) / MP_PER_ICON;
        cashToAdd += npcInfo.cash;
        fameToAdd += npcInfo.fame;
      }
			bool showKillCounter = killCount>0 && state == InterfaceState.RUNNING;
			killCounter.text = killCount.ToString();
			koCounterParent.gameObject.SetActiveRecursively(showKillCounter);
		}
	}
	
	/// <summary>
	/// Each damaging hit by the team extends the combo and updates the stored best combo and
	/// largest hit.
	/// </summary>
	private void onPlayerMakeDamage(int damage) {
		chainCount += 1;
		if (chainCount > maxChainCount) {
			maxChainCount = chainCount;
			if (Inventory.mainInstance != null && maxChainCount > Inventory.mainInstance.maxChainCount) {
				Inventory.mainInstance.maxChainCount = maxChainCount;
			}
		}
		lostChainTime = 0;
		if (Inventory.mainInstance != null && damage > Inventory.mainInstance.maxDamage) {
			Inventory.mainInstance.maxDamage = damage;
		}
		// The combo counter only appears from the third hit on.
		if (chainCount >= 3) {
			lastDisplayChainTime = Time.time;
			// The time check is always true just after setting lastDisplayChainTime, so visibility
			// depends on the count and on RUNNING.
			bool showChainCounter = chainCount >= 3 && Time.time - lastDisplayChainTime < DISPLAY_CHAIN_DURATION && state == InterfaceState.RUNNING;
			chainCounter.text = chainCount.ToString();
			chainCounterParent.gameObject.SetActiveRecursively(showChainCounter);
		}
	}
	
	/// <summary>
	/// Any hit taken ends the combo. Below half HP it also shakes the camera and plays the red
	/// alert.
	/// </summary>
	private void onPlayerBeingHit(IAttacker attacker) {
		chainCount = 0;
		// CurHp*2 < hpMax avoids a fractional half. For example, 49 of 100 triggers the effects
		// and 50 does not.
		if (playerUnit != null && playerUnit.unitAttribComponent.CurHp*2 < playerUnit.unitAttribComponent.CurAttrib.hpMax) {
			if (cameraPivot != null) {
				cameraPivot.animation.Play("CameraEffectShake");
			}
			if (redAlertLayer != null) {
				redAlertLayer.Play();
			}
		}
	}

	/// <summary>
	/// Starts the win countdown when the spawner reports its last unit dead. Only the first call
	/// counts.
	/// </summary>
	private void onLastEnemyDie()
	{
		// Later calls are ignored, so the countdown is never restarted.
		if (preWinBattle == 0) {
			preWinBattle = 1;
      _isFinish = true;
			battleDurationSubSec = 0f;
	    // Stops every spawner under the root, the root included, so no new enemies appear during
	    // the countdown.
	    Component[] spawners = enemySpawnerRoot.gameObject.GetComponentsInChildren<EnemySpawner>();
	    foreach(EnemySpawner spawner in spawners)
	    {
	      spawner.enabled = false;
	    }
	    // Clears the targets of every living AI unit so nothing keeps attacking during the
	    // countdown.
	    foreach(Unit unit in Unit.livingUnits)
	    {
				UnitAI unitAI = unit.GetComponent<UnitAI>();
				if (unitAI == null) {
					continue;
				}
        unitAI.aiClearTarget(false);
      }
		}
	}
  
  /// <summary>
  /// Toggles between RUNNING and PAUSED on press. On release it swaps the button's texture to match
  /// its toggle.
  /// </summary>
  private void onPauseButton(GuiButton pauseButton) {
    if (state == InterfaceState.RUNNING) {
			if (pauseButton.GetButtonDown()) {
      	setInterfaceState(InterfaceState.PAUSED);
			  Time.timeScale = 0;
				if (GameConfig.EnableSoundEffect) {
					audio.PlayOneShot(buttonSound);
				}
    	}
    } else if (state == InterfaceState.PAUSED) {
      if(pauseButton.GetButtonDown()) {
      	setInterfaceState(InterfaceState.RUNNING);
        Time.timeScale = 1;
				if (GameConfig.EnableSoundEffect) {
					audio.PlayOneShot(buttonSound);
				}
      }
    }
    // Keeps the drawn texture in step with the toggle after each press.
    if(pauseButton.GetButtonUp()) {
      pauseButton.SwapUpDownTexture = pauseButton.ToggleButtonDown;
    }
  }
  
	/// <summary>
	/// Switches to the member behind a team button when pressed during RUNNING.
	/// </summary>
	private void onTeamMemberButton(GuiButton memberButton) {
    int index = (int)memberButton.buttonCustomId;
    Unit unit = playerTeam[index];
		if (state == InterfaceState.RUNNING && memberButton.GetButtonPress()) {
			if (!unit.unitAttribComponent.IsDead && unit != playerUnit) {
				switchPlayer(index);
				if (GameConfig.EnableSoundEffect) {
					audio.PlayOneShot(buttonSound);
				}
			}
		}
	}
	
  /// <summary>
  /// Opens or closes the bag during RUNNING. When opened, each filled slot is refreshed immediately
  /// so stale cooldown text is not shown.
  /// </summary>
  private void onBagButton(GuiButton bagButton) {
		if (state == InterfaceState.RUNNING && bagButton.GetButtonDown()) {
			if (GameConfig.EnableSoundEffect) {
				audio.PlayOneShot(buttonSound);
			}
			foreach (ItemGroup itemGroup in bagItemGroups) {
				if (itemGroup.itemId == 0) {
					continue;
				}
				// ToggleButtonDown is read after the press, so true means the bag has just been
				// opened.
				if (bagButton.ToggleButtonDown) {
					bool coolDown = Time.time < itemGroup.availTime;
					bool userEnable = !coolDown && !itemGroup.waitingReply && Inventory.mainInstance.isItemExist(itemGroup.itemId)
					&& (enabledInputControls & InputControls.ITEM)!=0;
					itemGroup.useButton.SetEnable(userEnable);
          if (coolDown) {
            int remainSec = Mathf.FloorToInt(itemGroup.availTime - Time.time);
            itemGroup.lastCooldownSec = remainSec;
            itemGroup.cooldownText.text = remainSec.ToString();
          } else {
            itemGroup.lastCooldownSec = -1;
            itemGroup.cooldownText.text = string.Empty;
          }
        }
				// Filled slots follow the toggle; empty ones stay hidden.
				itemGroup.buttonBg.gameObject.SetActiveRecursively(bagButton.ToggleButtonDown);
			}
    	// Forces Update to refresh the slots again on the next frame.
    	checkBagItemTime = Time.time;
    }
		if(bagButton.GetButtonUp()) {
      bagButton.SwapUpDownTexture = bagButton.ToggleButtonDown;
    }
  }
  
	/// <summary>
	/// Uses the item in the pressed slot during RUNNING while the active unit is alive, then
	/// refreshes that slot's quantity and enabled state.
	/// </summary>
	private void onItemButton(GuiButton itemButton) {
    int bagSlot = (int)itemButton.buttonCustomId;
    ItemGroup itemGroup = bagItemGroups[bagSlot];
		if (state == InterfaceState.RUNNING
		&& itemGroup.itemId != 0 && itemButton.GetButtonPress()
    && playerUnit != null && !playerUnit.unitAttribComponent.IsDead) {
      if(useItem(itemGroup.itemId, bagSlot)) {
        itemGroup.usedCount++;
				int itemQty = Mathf.Min(Inventory.mainInstance.getItemQtyX(itemGroup.itemId), 99);
				itemGroup.qtyText.text = itemQty.ToString();
			}
			// The enabled state is recomputed even when the use failed, because a failed use
			// leaves cooldown and quantity unchanged.
			itemButton.SetEnable(Time.time >= itemGroup.availTime && !itemGroup.waitingReply
			&& Inventory.mainInstance.isItemExist(itemGroup.itemId));
      checkBagItemTime = Time.time;
			if (GameConfig.EnableSoundEffect) {
				audio.PlayOneShot(buttonSound);
			}
		}
  }
  
	/// <summary>
	/// Starts the supporter's first skill on the active unit. FixedUpdate then plays it out.
	/// </summary>
	private void onSupporterButton(GuiButton supporterButton) {
		if (state == InterfaceState.RUNNING && supporterButton.GetButtonPress()
  	&& canUseSupporterSkill()) {
			// While this is set, canUseSupporterSkill returns false, blocking overlapping uses.
			supporterSkillInfo = teamSupporter.supporterSkills[0];
			// Slot -1 is the index used for supporter and dash costs, as opposed to character
			// skill slot 0.
			playerUnit.unitAttribComponent.paySkillCost(-1, supporterSkillInfo);
      supporterSkillStartTime = Time.time;
      nextUseSupporterSkillTime = Time.time + supporterSkillInfo.skillCoolDown;
      // Event times start from 0 so FixedUpdate fires the first event on its next step.
      nextSkillEventTime = 0f;
		}
  }
  
	/// <summary>
	/// Report menu callback: enters REPORT_END and opens the loading dialog before the level
	/// change.
	/// </summary>
	private void onReportMenuEnd() {
		// Immediately overwritten by setInterfaceState's reset to 0; REPORT_END counts up from
		// there.
		stateStep = 6;
		setInterfaceState(InterfaceState.REPORT_END);
		if (GameConfig.EnableSoundEffect) {
			audio.PlayOneShot(buttonSound);
		}
		// Opened now so it is shown during the frame before REPORT_END loads the next level.
		reportMenu.openDialog(null, EndStageMenu.DIALOG_TYPE.LOADING_DIALOG,textResInstance.defLang[POPUP_NAME_GROUP_ID][11],
 	null,null);
	}
	
  /// <summary>
  /// Buys the paid box when both cash and gold coin cover its prices, deducting them locally. In
  /// WIN_REPORT step 3 it also starts the paid-box roulette.
  /// </summary>
  private void onPaidBoxPressed()
  {
    if (Inventory.mainInstance != null 
					&& Inventory.mainInstance.battleStageInfo != null
       && Inventory.mainInstance.cash >= Inventory.mainInstance.battleStageInfo.paidBoxCash
          && Inventory.mainInstance.goldcoin >= Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin)
    {
      // In online mode the server grants the reward. _waitServerResult holds step 4 until
      // endStagePaidBoxResult clears it.
      if(GameConfig.OnlineMode)
      {
        Inventory.mainInstance.cash = Inventory.mainInstance.cash - Inventory.mainInstance.battleStageInfo.paidBoxCash;
        Inventory.mainInstance.goldcoin = Inventory.mainInstance.goldcoin - Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin;
        reportMenu.updateInventoryState();
        
        GameEndStagePaidBoxCmd cmd = new GameEndStagePaidBoxCmd();
        cmd._stageRecordId = Inventory.mainInstance.battleStageRecordId;
        cmd._stageInfoId = Inventory.mainInstance.battleStageInfo.stageId;
        GameConnectionEvent.Instance.excuteCmd(cmd);
        
        _waitServerResult = true;
      }
      else
      {
          Inventory.mainInstance.cash = Inventory.mainInstance.cash - Inventory.mainInstance.battleStageInfo.paidBoxCash;
          Inventory.mainInstance.goldcoin = Inventory.mainInstance.goldcoin - Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin;
          reportMenu.updateInventoryState();
      }

      // Step 3 means the paid box is on offer; step 4 runs its roulette until Update stops it.
      if(state == InterfaceState.WIN_REPORT
         && stateStep == 3)
      {
        stateStep = 4;
				stateStartTime = Time.realtimeSinceStartup;
        
        reportMenu.ShowPaidBox = false;
        reportMenu.startPaidBoxRoulette(onChestBoxDialogOk);
        reportMenu.showBackButton = false;
      }
    }
  }
	
	/// <summary>
	/// Roulette/report callback for step 2. It grants the rewards, then either offers the paid box
	/// (step 3) or ends at step 5 with the advice dialog.
	/// </summary>
	private void onChestBoxDialogOk() {
		if (state == InterfaceState.WIN_REPORT || state == InterfaceState.LOSE_REPORT) {
			bool isWinReport = state == InterfaceState.WIN_REPORT;
			if (stateStep == 2) {
				reportMenu.closeBaseRouletteDialog();
				// The cash sound plays on a win, or on a loss that earned cash.
				if (isWinReport || cashToAdd > 0) {
					if (GameConfig.EnableSoundEffect) {
						audio.PlayOneShot(cashSound);
					}
				}
        
        // In online mode the server has already applied the rewards; only the drawn item is shown.
        if (GameConfig.OnlineMode) {
				  if (isWinReport && rewardRandomItem!=null) {
						reportMenu.setRewardItemReceived(rewardRandomItem);
				  }
        } else {
				  if (Inventory.mainInstance != null) {
				    Inventory.mainInstance.gainExp(expToAdd);
					  Inventory.mainInstance.cash += cashToAdd;
					  Inventory.mainInstance.fame += fameToAdd;
				  }
          // Character exp is kill exp plus stage exp plus any exp-type random reward. For example,
          // 120 + 300 + 50 gives 470 for each character.
          int playerExpToAdd = expToAdd;
					if (Inventory.mainInstance != null 
						&& Inventory.mainInstance.battleStageInfo != null) {
						if(isWinReport)
						{
							if(!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId))
							{
								playerExpToAdd += Inventory.mainInstance.battleStageInfo.rewardExp;
							}
							else
							{
								playerExpToAdd += Inventory.mainInstance.battleStageInfo.replayRewardExp;
							}
							// An exp-type random reward goes to the characters instead of being
							// held as an item quantity.
							if (rewardRandomItem != null
							&& rewardRandomItem.sourceRec.resourceType == Inventory.QuantityResourceEnum.EXP) {
								playerExpToAdd += rewardRandomItem.rewardItemQty;
							}
							// Called even without a random item so the stage's fixed rewards are
							// still granted.
							if (rewardRandomItem == null) {
								Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo, null, 0);
							} else {
								rewardRandomItem = Inventory.mainInstance.gainStageReward(Inventory.mainInstance.battleStageInfo, rewardRandomItem.sourceRec, rewardRandomItem.rewardItemQty);
								reportMenu.setRewardItemReceived(rewardRandomItem);
							}
						}
				    // Recorded for wins and losses alike, using _isFinish and the battle
				    // statistics.
				    Inventory.mainInstance.updateStageProgress(Inventory.mainInstance.battleStageInfo.stageId, _isFinish, isWinReport, battleDuration, killCount, maxChainCount, false);
				    }
				    // Each reported character, guests included, gets the full amount.
				    foreach(CharAttrib charAttrib in reportCharAttribs)
				    {
				      charAttrib.gainExp(playerExpToAdd);
				    }
          Inventory.mainInstance.saveGame();
        }

				reportMenu.updateInventoryState();
        
        // The paid box is offered only after a win whose stage defines paid-box items.
        if(isWinReport 
        && Inventory.mainInstance != null 
        && Inventory.mainInstance.battleStageInfo != null 
        && Inventory.mainInstance.battleStageInfo.paidBoxRandomItems.Length > 0)
        {
          stateStep = 3;
					stateStartTime = Time.realtimeSinceStartup;
          reportMenu.paidBox.enabled = true;
          
          reportMenu.setPaidBoxCost(Inventory.mainInstance.battleStageInfo.paidBoxCash,
                                    Inventory.mainInstance.battleStageInfo.paidBoxGoldCoin);
          reportMenu.PaidBoxRouletteItemList = Inventory.mainInstance.battleStageInfo.paidBoxRandomItems;
          reportMenu.paidBoxButtonCallback = onPaidBoxPressed;
			    reportMenu.ShowPaidBox = true;
        }
        else
        {
          // Step 5 is the final step; the back button then ends the report through
          // onReportMenuEnd.
          stateStep = 5;
			    stateStartTime = Time.realtimeSinceStartup;
          reportMenu.showLoseAdviceDialog();
        }

				reportMenu.showBackButton = true;
			}
		}
	}
  
  /// <summary>
  /// Server reply to GameEndStageCmd. It releases the wait in WINNING/LOSING and, on success,
  /// stores the drawn reward.
  /// </summary>
  private void endStageResult(bool result, long stageRecordId, int stageInfoId, GameEndStageRewardData endStageReward)
  {
		// Only step 1 advances, so a reply arriving in another step doesn't skip the tap wait.
		if (state == InterfaceState.WINNING || state == InterfaceState.LOSING) {
    	if (stateStep == 1) {
    		_waitServerResult = false;
    		stateStep = 2;
    	}
    }
    
    // Cleared first so a failed or mismatched reply leaves no item from a previous draw.
    rewardRandomItem = null;
    
    if(result)
    {
      StageInfo stageInfo = Inventory.mainInstance.battleStageInfo;
      if(stageInfo != null && stageInfo.stageId == stageInfoId && endStageReward != null)
      {
        GameEndStageRewardData.Data endStageRew = endStageReward._data;
        // A reward index of 0 means no item was drawn.
        if(endStageRew._rewardIndex > 0)
        {
          rewardRandomItem = Inventory.mainInstance.convertToRewardItemReceived(endStageRew, null);
        }
      }
    }
    else
    {
  		// On failure a Yes-only dialog opens whose Yes leads to relogin.
  		escapeDialogBackState = this.state;
      DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, textResInstance.defLang[POPUP_NAME_GROUP_ID][5]);
			setInterfaceState(InterfaceState.CONFIRMING);
			confirmNoButton.SetEnable(false);
			// The literal 5 equals CONFIRMING_RESULT_FAIL, which the dialog enumerators also check
			// for.
			stateStep = 5;
			Time.timeScale = 0;
		}
  }
  
  /// <summary>
  /// Requires an active unit with at least one skill and a payable cost for skill slot 0.
  /// </summary>
  private bool canUsePlayerSkill() {
    return playerUnit != null && playerUnitCharAttrib.charInfo.skillAttacks.Length > 0 && playerUnit.unitAttribComponent.canPaySkillCost(0, playerUnitCharAttrib.charInfo.skillAttacks[0]);
  }

  /// <summary>
  /// The supporter skill needs no skill already playing, a supporter with a skill, a living active
  /// unit, an elapsed cooldown and a payable cost.
  /// </summary>
  private bool canUseSupporterSkill() {
    return supporterSkillInfo == null && teamSupporter != null && teamSupporter.supporterSkills.Length > 0
    && playerUnit != null && !playerUnit.unitAttribComponent.IsDead
    && Time.time >= nextUseSupporterSkillTime
    && playerUnit.unitAttribComponent.canPaySkillCost(-1, teamSupporter.supporterSkills[0]);
  }
  
  /// <summary>
  /// Dash cost is the controller's stepSkillInfo, charged at slot -1.
  /// </summary>
  private bool canPlayerDash() {
    return playerUnit != null && playerUnit.unitAttribComponent.canPaySkillCost(-1, playerUnit.unitControllerComponent.stepSkillInfo);
  }
  /// <summary>
  /// Server reply to the paid-box purchase. It always releases the wait, even on failure.
  /// </summary>
  private void endStagePaidBoxResult(bool result, long stageRecordId, int stageInfoId, GameEndStageRewardData endStageReward)
  {
    // Without this, step 4 in the report never ends.
    _waitServerResult = false;
    
    paidBoxRandomItem = null;
    
    if(result)
    {
      StageInfo stageInfo = Inventory.mainInstance.battleStageInfo;
      if(stageInfo != null && stageInfo.stageId == stageInfoId && endStageReward != null)
      {
        GameEndStageRewardData.Data endStageRew = endStageReward._data;
        if(endStageRew._rewardIndex > 0)
        {
          paidBoxRandomItem = Inventory.mainInstance.convertToRewardItemReceived(endStageRew, null);
        }
      }
    }
  }
  
  /// <summary>
  /// A confirmed use unblocks every slot holding that item. A failed reply leaves them blocked.
  /// </summary>
  private void useBattleItemResult(bool result, string itemUniqueI, int itemId)
  {
    if(result)
    {
      foreach(ItemGroup itemGroup in bagItemGroups)
      {
        if(itemGroup.itemId == itemId)
        {
          itemGroup.waitingReply = false;
        }
      }
    }
  }
	/// <summary>
	/// Shows a status dialog, but only when no other dialog is pending; later reports are dropped
	/// meanwhile. The first step runs at once, so the dialog appears this frame when possible.
	/// </summary>
	private void onCheckGameStatus(bool result, string statusCode)
	{
		if (delayedPopupDialog == null) {
				delayedPopupDialog = checkGameStatusDialog(result, statusCode);
			if (!delayedPopupDialog.MoveNext()) {
				delayedPopupDialog = null;
			}
		}
	}
	
	/// <summary>
	/// Turns a status code into a message, then waits frame by frame for a state in which it can
	/// show a Yes-only dialog leading to relogin.
	/// </summary>
	private IEnumerator checkGameStatusDialog(bool result, string statusCode)
	{
    string statusCodeText = string.Empty;
    if(statusCode == "-1") {
			statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][5];
    } else if(statusCode == "-2") {
			statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][4];
    } else if(statusCode == "-3") {
			statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][56];
    } else if(statusCode == "-4") { 
			statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][57];
    } else if(statusCode == "-99") { 
			statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][60];
    } else
    {
	    statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][3];
    }
    // Loops once per Update while in states such as STARTING, PAUSED or CONFIRMING with another
    // code.
    while(true)
    {
      // Once the report menu is up, the message goes into its own dialog.
      if(reportMenu.enabled) {
        reportMenu.connectionDialog = reportMenu.openDialog(reportMenu.connectionDialog, EndStageMenu.DIALOG_TYPE.CONFIGM_BACK_DIALOG, statusCodeText, goReloginScene, null);
        break;
      } else if(state == InterfaceState.RUNNING
				|| ( (state == InterfaceState.WINNING || state == InterfaceState.LOSING) && stateStep >= 1 ) ) {
		  	// During play, or in WINNING/LOSING once the result was sent, the battle is frozen
		  	// behind a logout dialog.
		  	setInterfaceState(InterfaceState.CONFIRMING);
		  	DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
		  	confirmNoButton.SetEnable(false);
		  	stateStep = CONFIRMING_SERVER_LOGOUT;
		  	Time.timeScale = 0;
        break;
      } else if(state == InterfaceState.CONFIRMING && stateStep == CONFIRMING_RESULT_FAIL) {
		  	// A result-fail dialog already on screen is replaced by the logout message; timeScale
		  	// is already 0.
		  	setInterfaceState(InterfaceState.CONFIRMING);
		  	DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
      	confirmNoButton.SetEnable(false);
      	stateStep = CONFIRMING_SERVER_LOGOUT;
        break;
      } else {
        // Nowhere to show it yet; retried on the next Update.
        yield return null;
      }
    }
	}
  
  /// <summary>
  /// Returns to the login scene with the team freed. timeScale is restored first because dialogs
  /// set it to 0.
  /// </summary>
  private void goReloginScene()
  {
    // Without this reset the next scene would start frozen.
    Time.timeScale = 1f;
    
    GameConnectionEvent.Instance.relogin();

    destroyTeamMember();
    Application.LoadLevel("Rfo_chi_begin");

  }
  
	/// <summary>
	/// Shows a connection error dialog unless the result is BUSY or FINISHED. Only one dialog can
	/// be pending.
	/// </summary>
	private void onGameConnectionResultState(GameConnection.ResultState resultState)
	{
		if (resultState == GameConnection.ResultState.STATE_BUSY || resultState == GameConnection.ResultState.STATE_FINISHED) {
			return;
		}
		// While a dialog is pending, further errors are dropped.
		if (delayedPopupDialog == null) {
			delayedPopupDialog = gameConnectionResultStateDialog(resultState);
			if (!delayedPopupDialog.MoveNext()) {
				delayedPopupDialog = null;
			}
		}
	}
	/// <summary>
	/// A network error offers retry (reconnect) or relogin. Other errors offer relogin only. It
	/// waits like checkGameStatusDialog for a state in which it can show.
	/// </summary>
	private IEnumerator gameConnectionResultStateDialog(GameConnection.ResultState resultState)
	{
    // Only STATE_NETWORK_ERROR sets this.
    bool retryDialog = false;
		string statusCodeText = null;
    switch (resultState)
    {
      case GameConnection.ResultState.STATE_LOGIN_REQUIRE:
        statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][5];
        break;
      case GameConnection.ResultState.STATE_BUSY:
      case GameConnection.ResultState.STATE_FINISHED:
        yield break;
      case GameConnection.ResultState.STATE_NETWORK_ERROR:
        statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][6];
        retryDialog = true;
        break;
      default:
        statusCodeText = textResInstance.defLang[POPUP_NAME_GROUP_ID][3];
        break;
    }
    while(true)
    {
      if(reportMenu.enabled) {
        if (retryDialog) {
          reportMenu.connectionDialog = reportMenu.openDialog(reportMenu.connectionDialog, EndStageMenu.DIALOG_TYPE.DIALOG_2BUTTON, statusCodeText, resumeGameConnection, goReloginScene);
          break;
        } else {
          reportMenu.connectionDialog = reportMenu.openDialog(reportMenu.connectionDialog, EndStageMenu.DIALOG_TYPE.CONFIGM_BACK_DIALOG, statusCodeText, goReloginScene, null);
          break;
        }
      } else if(state == InterfaceState.RUNNING
				|| ( (state == InterfaceState.WINNING || state == InterfaceState.LOSING) && stateStep >= 1 ) ) {
        // Saved before setInterfaceState so that a retry can return to it.
        InterfaceState beforeState = state;
        setInterfaceState(InterfaceState.CONFIRMING);
        DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
        if (retryDialog) {
          escapeDialogBackState = beforeState;
          confirmNoButton.SetEnable(true);
          stateStep = CONFIRMING_SERVER_RECONNECT;
        } else {
          confirmNoButton.SetEnable(false);
          stateStep = CONFIRMING_SERVER_LOGOUT;
        }
		  	Time.timeScale = 0;
        break;
      } else if(state == InterfaceState.CONFIRMING && stateStep == CONFIRMING_RESULT_FAIL) {
        setInterfaceState(InterfaceState.CONFIRMING);
        DialogMenu.setDialogText(confirmDialogText, confirmDialogTestStr, statusCodeText);
        if (retryDialog) {
          confirmNoButton.SetEnable(true);
          stateStep = CONFIRMING_SERVER_RECONNECT;
        } else {
          confirmNoButton.SetEnable(false);
          stateStep = CONFIRMING_SERVER_LOGOUT;
        }
        break;
      } else {
        yield return null;
      }
    }
	}
  
	/// <summary>
	/// Reconnects. When the report menu is not up, it returns to the state saved by the retry
	/// dialog.
	/// </summary>
	private void resumeGameConnection() {
		GameConnectionEvent.Instance.reconnect();
		// In the report menu the state is left as it is; only the connection is resumed.
		if (reportMenu.enabled) {
		} else {
			InterfaceState beforeState = this.escapeDialogBackState;
			setInterfaceState(escapeDialogBackState);
			// RUNNING resumes at full speed. Other states, such as WINNING or LOSING, restart at
			// step 1 to await the end-stage reply again.
			if (beforeState == InterfaceState.RUNNING) {
				Time.timeScale = 1;
			} else {
				stateStep = 1;
			}
		}
	}
  /// <summary>
  /// Editor context-menu action: re-runs screen-size adjustment on every active
  /// adjustGUIElementSize under this object.
  /// </summary>
  [ContextMenu("recalcScreenSize")]
  public void recalcScreenSize() {
    foreach (adjustGUIElementSize sizeAdjustor in gameObject.GetComponentsInChildren<adjustGUIElementSize>()) {
      sizeAdjustor.recalcScreenSize();
    }
  }

  /// <summary>
  /// For the SERVER_CM server ID, opens the link stored in the Extra text group when the app quits.
  /// </summary>
  public void OnApplicationQuit()
  {
    if (GameConfig.GameServerID == GameConfig.ServerID.SERVER_CM)
    {
      Application.OpenURL (TextResLang.get(GameConfig.TextResGroupEnum.Extra, 73));
    } 
  }
}
