/*
 * Draws the end-of-battle results screen with Unity's immediate-mode GUI, scaling a fixed 960x640
 * layout to the screen with black bars. The header shows an InventoryState snapshot taken by
 * updateInventoryState, so it changes only when that method runs again. Below it come the reward
 * deltas, up to three character cards that flash on level-up, and two reward boxes (base and
 * paid). The boxes cycle through candidate items from a reseeded Random until a caller stops them
 * and supplies the real reward. Modal dialogs sit in dialogStack, which OnGUI dims behind and
 * drawDialogs draws last, calling each dialog's callback after it is removed. A caller sets state
 * with init (or lets OnEnable read BattleMain), then drives each box with its start, stop,
 * set-reward and close methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

[AddComponentMenu("battle field/EndStageMenu")]
public class EndStageMenu : MonoBehaviour {
	/// <summary>
	/// Virtual canvas size. Every Rect below is in these coordinates, and OnGUI scales them
	/// uniformly to fit the real screen.
	/// </summary>
	protected const int BASE_GUI_WIDTH = 960;
	protected const int BASE_GUI_HEIGHT = 640;
	
	/// <summary>
	/// Dialog type codes handled by this class's own branches in drawDialog; any other type code
	/// falls through to dialogMenu.drawGUI.
	/// </summary>
	protected const int DIALOGTYPE_MIN = 100;
	protected const int DIALOGTYPE_BASE_ROULETTE = 100;
	protected const int DIALOGTYPE_PAID_ROULETTE = 101;
	protected const int DIALOGTYPE_LOSE_ADVICE = 102;
	protected const int DIALOGTYPE_CARD_VIEW = 103;
	protected const int DIALOGTYPE_CONFIRM_PAID_BOX = 104;
	protected const int DIALOGTYPE_MAX = 110;
	public static class DIALOG_TYPE {	// DialogMenu's own dialog types (below DIALOGTYPE_MIN)
		public const int LOADING_DIALOG = DialogMenu.DIALOG_NO_BUTTON;
		public const int CONFIGM_BACK_DIALOG = DialogMenu.DIALOG_1BUTTON;
		public const int DIALOG_2BUTTON = DialogMenu.DIALOG_2BUTTON;
	}

	/// <summary>
	/// Signature for dialog confirm/deny callbacks and the back-button callback.
	/// </summary>
	public delegate void OnButtonDelegate();

	/// <summary>
	/// One entry of dialogStack. A handle can be reused: passing it back to openDialog moves it to
	/// the top instead of allocating a new one. dialogClosed is cleared by openDialog and set by
	/// closeDialog, so the holder can poll it.
	/// </summary>
	public class DialogHandle{
		public bool dialogClosed;
		internal int dialogType;
		internal string contentText;
		internal OnButtonDelegate confirmCallback;
		internal OnButtonDelegate denyCallback;
	}
	
	/// <summary>
	/// Copy of the player's inventory taken by updateInventoryState; the character and supporter
	/// entries are clones, so live changes do not show until the next snapshot.
	/// </summary>
	protected class InventoryState {
		public string playerName;
		public int fame;
		public int rank;
		public int kingLevel;
		public int exp;
		public int cash;
		public int goldcoin;
		public int battleEnergy;
		public int versusEnergy;
		
		public IEnumerable<CharAttrib> charAttribArray;
		public SupporterAttrib supporterAttrib;
	}
	
	/// <summary>
	/// Number of character card slots; extra characters are not drawn, and empty slots get
	/// vacantCardTex.
	/// </summary>
	protected const int charCardMax = 3;
	/// <summary>
	/// A levelled-up card's badge alternates colours for 5 seconds at 8 steps per second, then
	/// stays on charLevelupColors[0].
	/// </summary>
	protected const float LEVEL_UP_FLASH_DURATION = 5.0f;
	protected const float LEVEL_UP_FLASH_FREQ = 8.0f;
	/// <summary>
	/// Group indices into textResInstance.defLang for the message strings used below.
	/// </summary>
	protected const int EXTRA_NAME_GROUP_ID = 15;
	protected const int POPUP_NAME_GROUP_ID = 16;
	/// <summary>
	/// The roulette image fades in over ROULETTE_TIME seconds and swaps to another candidate
	/// ROULETTE_FLASH_FREQ times per second. The time-up checks use a literal 3.0f, the same value.
	/// </summary>
	protected const float ROULETTE_TIME = 3.0f;
	protected const float ROULETTE_FLASH_FREQ = 10.0f;
	
	/// <summary>
	/// Full-canvas background and top strip, in 960x640 canvas coordinates.
	/// </summary>
	protected Rect bgRect = new Rect(0, 0, 960, 640);
	protected Rect upLineRect = new Rect(0, 0, 960, 23);
	
	protected Rect rankBgRect = new Rect(223, 50, 154, 39);
	protected Rect rankValueRect = new Rect(233, 57, 109, 30);
	protected Rect userNameBgRect = new Rect(32, 63, 206, 21);
	protected Rect userNameRect = new Rect(43, 59, 175, 28);
	
	protected Rect fameBarBgRect = new Rect(30, 28, 360, 29);
	protected Rect fameBarFgRect = new Rect(33, 34, 351, 14);
	protected Rect fameLabelRect = new Rect(24, 14, 52, 30);
	protected Rect fameValueRect = new Rect(82, 21, 120, 18);
	
	protected Rect expBarBgRect = new Rect(30, 90, 326, 23);
	protected Rect expBarFgRect = new Rect(39, 94, 313, 13);
	protected Rect expValueRect = new Rect(78, 104, 120, 25);
	protected Rect levelLabelRect = new Rect(24, 100, 49, 29);
	protected Rect levelBgRect = new Rect(375, 25, 90, 112);
	protected Rect levelValueRect = new Rect(394, 60, 52, 43);
	
	protected Rect cashIconRect = new Rect(604, 0, 24, 24);
	protected Rect cashValueRect = new Rect(648, 0, 120, 28);
	
	protected Rect goldCoinIconRect = new Rect(787, 0, 31, 22);
	protected Rect goldCoinValueRect = new Rect(836, 0, 90, 28);
	
	protected Rect bonusBgRect = new Rect(40, 130, 353, 80);
	protected Rect fameToAddRect = new Rect(200, 138, 120, 18);
	protected Rect expToAddRect = new Rect(200, 163, 120, 18);
	protected Rect cashToAddRect = new Rect(200, 188, 120, 18);
	
	protected Rect itemReceivedRect = new Rect(400, 140, 72, 70);

	private Rect itemGroupBgRect = new Rect(480, 80, 446, 130);
	private Rect itemGroupLabel1Rect = new Rect(512, 88, 200, 37);
	private Rect itemGroupLabel2Rect = new Rect(512, 130, 260, 54);
	private Rect payItemButtonRect = new Rect(760, 90, 135, 118);
	private Rect paidBoxItemReceivedRect = new Rect(790, 112, 72, 70);
	private Rect paidBoxCostGroupRect = new Rect(578, 168, 108, 30);
	/// <summary>
	/// These four rects are relative to each cost group that OnGUI opens with GUI.BeginGroup, not
	/// to the canvas.
	/// </summary>
	private Rect paidBoxCashIconRect = new Rect(0, 2, 24, 24);
	private Rect paidBoxCashValueRect = new Rect(31, 0, 80, 28);
	private Rect paidBoxGoldCoinIconRect = new Rect(0, 2, 31, 24);
	private Rect paidBoxGoldCoinValueRect = new Rect(39, 0, 80, 28);
	/// <summary>
	/// Confirm-purchase dialog layout. The rects after the first are relative to
	/// confirmPaidBoxDialogRect, and items are laid out on a 76x74 grid inside
	/// confirmPaidBoxItemsRect.
	/// </summary>
	private Rect confirmPaidBoxDialogRect = new Rect(80, 30, 800, 580);
	private Rect confirmPaidBoxDialogInnerFrameRect = new Rect(30, 30, 740, 460);
	private Rect confirmPaidBoxItemsRect = new Rect(55, 107, 378, 368);
	private Vector2 confirmPaidBoxItemsPitch = new Vector2(76, 74);
	private Vector2 confirmPaidBoxCardPos = new Vector2(447, 54);
	private Rect confirmPaidBoxYesButtonRect = new Rect(210, 500, 131, 60);
	private Rect confirmPaidBoxNoButtonRect = new Rect(459, 500, 131, 60);
	private Rect confirmPaidBoxSlideRect = new Rect(431, 107, 16, 368);
	private Rect selectItemFrameRect = new Rect(0, 0, 71, 70);
	/// <summary>
	/// Scroll offset (zero or negative y) and selected index of the confirm dialog's item grid; -1
	/// means nothing is selected. openDialog resets all three for that dialog type.
	/// </summary>
	protected Vector2 confirmPaidBoxItemsScroll;
	protected int confirmPaidBoxActiveIndex = -1;
	/// <summary>
	/// Card shown beside the grid for the selected item; confirmPaidBoxCardBack selects its back
	/// face.
	/// </summary>
	private RewardItemReceived confirmPaidBoxCardViewTarget;
	private bool confirmPaidBoxCardBack;
	protected Rect backButtonRect = new Rect(820, 25, 105, 53);
	
	protected Rect loseAdviceBgRect = new Rect(280, 207, 400, 226);
	protected Rect toEquipButtonRect = new Rect(40, 105, 93, 105);
	protected Rect toEnhanceButtonRect = new Rect(153, 105, 93, 105);
	protected Rect toShopButtonRect = new Rect(266, 105, 93, 105);

	protected Vector2 charCardFirstPos = new Vector2(30, 225);
	protected int charCardSpacingX = 10;
	/// <summary>
	/// Level-up badge colours, indexed by the flash step in drawCharCards.
	/// </summary>
	protected Color[] charLevelupColors = new Color[]{Color.red, Color.white};
	protected Rect charLevelupRect = new Rect(62, 303, 208, 57);
	
	/// <summary>
	/// Quantity text position, relative to the reward cell group opened in drawRewardItem.
	/// </summary>
	private Rect rewardQtyRect = new Rect(5, 42, 65, 18);
	
	private Rect rewardCharIconRect = new Rect(2, 2, 62, 62);

	/// <summary>
	/// Quality pips start at cardQualityRect and step right by cardQualityPitchX (11 px) per pip.
	/// </summary>
	private Rect cardQualityRect = new Rect(0, 47, 27, 24);
	private int cardQualityPitchX = 11;
	private Rect cardRareRect = new Rect(25, 0, 48, 28);
	
	/// <summary>
	/// Chest box dialog frame in canvas coordinates; the other chestBoxDialog rects are relative to
	/// it.
	/// </summary>
	protected Rect chestBoxDialogRect = new Rect(237, 147, 495, 346);
	protected Rect chestBoxDialogBoxRect = new Rect(20, 100, 455, 140);
	protected Rect chestBoxDialogItemReceivedRect = new Rect(40, 120, 72, 70);
	protected Rect chestBoxDialogStatusRect = new Rect(20, 30, 455, 50);
	protected Rect chestBoxDialogCharIconRect = new Rect(42, 122, 62, 62);
	protected Rect chestBoxDialogItemNameRect = new Rect(128, 124, 158, 28);
	protected Rect chestBoxDialogQualityRect = new Rect(280, 126, 27, 24);
	protected int chestBoxDialogQualityPitch = 27;
	protected Rect chestBoxDialogQtyRect = new Rect(280, 124, 135, 28);
	protected Rect chestBoxDialogRareRect = new Rect(415, 123, 48, 28);
	protected Rect chestBoxDialogOkRect = new Rect(158, 256, 170, 78);
	
	/// <summary>
	/// Front and back positions of the card view dialog.
	/// </summary>
	protected Vector2 cardFrontPos = new Vector2(192, 117);
	protected Vector2 cardBackPos = new Vector2(480, 117);
	
	/// <summary>
	/// Two-section format: zero and positives take the first section, so 25 gives "+25", 0 gives
	/// "+0" and -3 gives "-3".
	/// </summary>
	protected static string toAddNumFormat = "+#0;-#";
	/// <summary>
	/// Leaving this null lets startBaseRoulette fill it from the current stage info.
	/// </summary>
	public RewardItemRec[] BaseRouletteItemList {
		get {
			return baseBox.rouletteItemList;
		}
		set {
			baseBox.rouletteItemList = value;
		}
	}
	public RewardItemRec[] PaidBoxRouletteItemList {
		get {
			return paidBox.rouletteItemList;
		}
		set {
			paidBox.rouletteItemList = value;
		}
	}
	/// <summary>
	/// When true and the paid list is non-empty, OnGUI shows the purchase button instead of a
	/// roulette or reward.
	/// </summary>
	public bool ShowPaidBox {
		get {
			return paidBox.showOpenButton;
		}
		set {
			paidBox.showOpenButton = value;
		}
	}
	/// <summary>
	/// Last entry of dialogStack, the only one drawDialogs draws; null when no dialog is open.
	/// </summary>
	public DialogHandle TopDialog {
		get {
			return dialogStack.Count > 0 ? dialogStack[dialogStack.Count - 1] : null;
		}
	}
	
	public Texture2D fillBlackTex;
	
	public Texture2D bgTex;
	public Texture2D upLineTex;
	public GUIStyle nameStyle;
	public GUIStyle rankStyle;
	public Texture2D rankBgTex;
	public Texture2D userNameBgTex;
	public Texture2D fameBarBgTex;
	public Texture2D fameBarFgTex;
	public Texture2D fameLabelTex;
	public GuiTextureFont fontSmallNum;
	public Texture2D expBarBgTex;
	public Texture2D expBarFgTex;
	public Texture2D levelLabelTex;
	public Texture2D levelBgTex;
	public GuiTextureFont fontLevel;
	public GUIStyle moneyStyle;
	public Texture2D cashIconTex;
	public Texture2D goldCoinIconTex;
	
	public Texture2D bonusBgTex;
	public Texture2D itemReceivedTex;
	
	public GUIStyle itemGroupBgFrame;
	public Texture2D itemGroupLabel1Tex;
	public Texture2D itemGroupLabel2Tex;
	public GUIStyle payItemButtonStyle;
	public GUIStyle confirmPaidBoxDialogInnerFrameStyle;
	public GUIStyle confirmPaidBoxSlideStyle;
	public GUIStyle confirmPaidBoxThumbStyle;
	public Texture2D selectItemFrame;
	public GUIStyle backButtonStyle;
	
	public GUIStyle loseAdviceStyle;
	public GUIStyle toEquipButtonStyle;
	public GUIStyle toEnhanceButtonStyle;
	public GUIStyle toShopButtonStyle;
	
	public CardMenu cardMenu;
	public Texture2D vacantCardTex;
	public Texture2D charLevelupTex;
	public AudioClip levelupSound;

	public DialogMenu dialogMenu;
	
	public GUIStyle rewardQtyStyle;
	
	public Texture2D cardQualityOffTex;
	public Texture2D cardQualityOnTex;
	public Texture2D[] cardRareTex;
	public Texture2D expIconTex;
	public BattleMain battleMain;
	
	public GUIStyle chestBoxDialogBgStyle;
	public GUIStyle chestBoxDialogBoxStyle;
	public GUIStyle chestBoxDialogStatusStyle;
	public GUIStyle chestBoxDialogNameStyle;
	public GUIStyle chestBoxDialogOkButtonStyle;
	
	public GUIStyle transparentStyle;
	
	public AudioClip rouletteStartSound;
	public AudioClip rouletteStopSound;
	
	/// <summary>
	/// Set by init. While false, OnEnable builds the character data from BattleMain and OnDisable
	/// discards it again.
	/// </summary>
	public bool isInited = false;
	protected IEnumerable<CharAttrib> charAttribArray;
	/// <summary>
	/// Character levels recorded when the data was set, kept in the same order as charAttribArray.
	/// drawCharCards compares snapshot levels against them by position.
	/// </summary>
	protected int[] charAttribBeforeLevels;
	/// <summary>
	/// Per-card time the level-up flash started; 0 means it has not started yet.
	/// </summary>
	protected float[] charLvUpStartTime;
	protected SupporterAttrib supporterAttrib;
	/// <summary>
	/// Set after the level-up sound first plays so later frames do not replay it.
	/// </summary>
	protected bool levelupSoundPlayed;
	public int fameToAdd;
	public int expToAdd;
	public int cashToAdd;
	protected LanguageString textResInstance;
	
	/// <summary>
	/// State for the drag-delta patch. beginEventType keeps the event type from the start of OnGUI,
	/// because Event.current.Use() in drawDialogs changes the type before endFixMouseDrag runs.
	/// </summary>
	private EventType beginEventType;
	/// <summary>
	/// Bit 0 is set while the left mouse button is held, as tracked by endFixMouseDrag.
	/// </summary>
	protected int lastMouseDownButtonFlag = 0;
	/// <summary>
	/// Stored in screen coordinates so the point stays valid when GUI.matrix changes between
	/// frames.
	/// </summary>
	private Vector2 lastMouseDownScreenPos;
	protected Vector2 startMouseDownScreenPos;
	
	/// <summary>
	/// Yields the supporter alone when one is set, and nothing otherwise.
	/// </summary>
	private IEnumerable<SupporterAttrib> enumTeamSupporter() {
		if(supporterAttrib != null) {
			yield return supporterAttrib;
		}
	}
	
	/// <summary>
	/// Turns off the layout pass for OnGUI, since every control here uses a fixed Rect.
	/// </summary>
	void Start()
	{
		useGUILayout = false;
	}

	/// <summary>
	/// Records the rewards, the live character list and the levels it has now, resets both boxes,
	/// takes a fresh inventory snapshot and drops all open dialogs. Because the snapshot clones the
	/// characters, a level-up is shown only after updateInventoryState is called again once the
	/// live levels have risen. When charAttribs is null, charLvUpStartTime keeps its previous
	/// array.
	/// </summary>
	public void init(bool isWin, IEnumerable<CharAttrib> charAttribs, SupporterAttrib teamSupporter, int fame, int exp, int cash, bool backButtonOn, OnButtonDelegate funcBackButton) {
		isInited = true;
		isWinReport = isWin;
		fameToAdd = fame;
		expToAdd = exp;
		cashToAdd = cash;
		charAttribArray = charAttribs;
		// The levels are read from the live attributes before any cloning, giving the baseline for
		// level-up detection.
		if(charAttribs != null) {
			List<int> levelReord=new List<int>();
			foreach(CharAttrib atCharAttrib in charAttribArray){
				levelReord.Add(atCharAttrib.level);
			}			
			charAttribBeforeLevels=levelReord.ToArray();
			charLvUpStartTime=new float[charAttribBeforeLevels.Length];
		}
		else
			charAttribBeforeLevels=null;
		
		supporterAttrib = teamSupporter;
		baseBox.rouletteOn = false;
		baseBox.hasRewardItem = false;
		showBackButton = backButtonOn;
		backButtonCallback = funcBackButton;
		paidBox.showOpenButton = false;
		paidBox.rouletteOn = false;
		paidBox.hasRewardItem = false;
		// Must run after charAttribArray and supporterAttrib are assigned, because it clones them.
		updateInventoryState();
		dialogStack.Clear();
	}
	
	/// <summary>
	/// Without init, the team is read from BattleMain. Each team unit is expected to carry a
	/// CharAttribCPN component, and its current level becomes the baseline.
	/// </summary>
	void OnEnable(){
		if(!isInited)
		{
			BattleMain mainBattle=BattleMain.findInstance; 
			if(mainBattle!=null)
			{
				CharAttrib[] attribArray=new CharAttrib[mainBattle.TeamUnits.Count];
				charAttribBeforeLevels=new int[mainBattle.TeamUnits.Count];
				int hIndex=0;
				foreach(Unit theUnit in mainBattle.TeamUnits){
					attribArray[hIndex]= theUnit.GetComponent<CharAttribCPN>().charAttrib;
					charAttribBeforeLevels[hIndex]=attribArray[hIndex].level;
					hIndex++;
				}
				charAttribArray=attribArray;
				charLvUpStartTime=new float[charAttribBeforeLevels.Length];
				
				supporterAttrib=mainBattle.TeamSupporter;
			}
			// Runs even if no BattleMain was found; the snapshot then uses whatever character data
			// is already stored.
			updateInventoryState();
		}
		if(textResInstance == null) {
			textResInstance=BattleMain.textResInstance;
		}
		// Clears the held-button flag so a press from before the menu was disabled does not count
		// as a drag.
		lastMouseDownButtonFlag = 0;
	}
	
	/// <summary>
	/// Drops only the data that OnEnable built, so the next enable reads BattleMain again; data
	/// from init is kept.
	/// </summary>
	void OnDisable(){
		if(!isInited)
		{
			charAttribArray=null;
			charAttribBeforeLevels=null;
			charLvUpStartTime=null;
		}
	}

	[ContextMenu("startBaseRoulette")]
	public void startBaseRoulette() {
		startBaseRoulette(null);
	}
	
	/// <summary>
	/// Picks the first-clear reward list or the replay list when no list was supplied, then opens
	/// the roulette dialog (reusing its handle). It records the start time and the current
	/// Random.seed, which OnGUI and drawChestBoxDialog combine with the elapsed tick to choose the
	/// item shown.
	/// </summary>
	public void startBaseRoulette(OnButtonDelegate closeDialogCallback) {
		if(baseBox.rouletteItemList == null && Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
			if(!Inventory.mainInstance.isStageCleared(Inventory.mainInstance.battleStageInfo.stageId)) {
				baseBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.rewardRandomItems;
			} else {
				baseBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.replayRewardRandomItems;
			}
		}
		baseBox.rouletteOn = true;
		baseBox.dialogHandle = openDialog(baseBox.dialogHandle, DIALOGTYPE_BASE_ROULETTE, null, baseBox.onRouletteDialogOk);
		baseBox.closeDialogCallback = closeDialogCallback;
		baseBox.rouletteStartTime = Time.realtimeSinceStartup;
		baseBox.rouletteRandomSeed = Random.seed;
		// Start sound goes through this object's AudioSource and is played only when sound effects
		// are enabled.
		audio.clip = rouletteStartSound;
		if(GameConfig.EnableSoundEffect){
			audio.Play();
		}
	}
	
	/// <summary>
	/// Stops the spin and its sound only. The final reward must be supplied with setRewardItem or
	/// setRewardItemReceived, and the dialog is closed with closeBaseRouletteDialog.
	/// </summary>
	public void stopBaseRoulette() {
		baseBox.rouletteOn = false;
		audio.Stop();
		if(GameConfig.EnableSoundEffect){
			audio.PlayOneShot(rouletteStopSound);
		}
	}
	
	/// <summary>
	/// True once at least 3 seconds have passed since startBaseRoulette while the spin is still on.
	/// For example, started at 10.0 it returns true from 13.0 on; it is false after
	/// stopBaseRoulette.
	/// </summary>
	public bool isBaseRouletteTimeup() {
		return (baseBox.rouletteOn && (Time.realtimeSinceStartup - baseBox.rouletteStartTime >= 3.0f));
	}
	
	/// <summary>
	/// Reuses the existing received object if there is one, overwriting its source record and
	/// quantity.
	/// </summary>
	public void setRewardItem(RewardItemRec rewardItem, int itemQty) {
		if(baseBox.itemReceived == null) {
			baseBox.itemReceived = new RewardItemReceived();
		}
		baseBox.itemReceived.sourceRec = rewardItem;
		baseBox.itemReceived.rewardItemQty = itemQty;
		baseBox.hasRewardItem = true;
	}
	
	public void setRewardItemReceived(RewardItemReceived rewardItem) {
		baseBox.itemReceived = rewardItem;
		baseBox.hasRewardItem = true;
	}
	
	/// <summary>
	/// Forgetting the handle makes the next start create a new one.
	/// </summary>
	public void closeBaseRouletteDialog() {
		closeDialog(baseBox.dialogHandle);
		baseBox.dialogHandle = null;
	}
	
	[ContextMenu("startPaidBoxRoulette")]
	public void startPaidBoxRoulette() {
		startPaidBoxRoulette(null);
	}
	
	/// <summary>
	/// Unlike the base box, the paid list is the same whether or not the stage was cleared.
	/// </summary>
	public void startPaidBoxRoulette(OnButtonDelegate closeDialogCallback) {
		if(paidBox.rouletteItemList == null && Inventory.mainInstance != null && Inventory.mainInstance.battleStageInfo != null) {
			paidBox.rouletteItemList = Inventory.mainInstance.battleStageInfo.paidBoxRandomItems;
		}
		paidBox.rouletteOn = true;
		paidBox.dialogHandle = openDialog(paidBox.dialogHandle, DIALOGTYPE_PAID_ROULETTE, null, paidBox.onRouletteDialogOk);
		paidBox.closeDialogCallback = closeDialogCallback;
		paidBox.rouletteStartTime = Time.realtimeSinceStartup;
		paidBox.rouletteRandomSeed = Random.seed;
		audio.clip = rouletteStartSound;
		if(GameConfig.EnableSoundEffect){
			audio.Play();
		}
	}
	
	public void stopPaidBoxRoulette() {
		paidBox.rouletteOn = false;
		audio.Stop();
		if(GameConfig.EnableSoundEffect){
			audio.PlayOneShot(rouletteStopSound);
		}
	}
	
	public bool isPaidBoxRouletteTimeup() {
		return (paidBox.rouletteOn && (Time.realtimeSinceStartup - paidBox.rouletteStartTime >= 3.0f));
	}
	
	public void setPaidBoxRewardItemReceived(RewardItemReceived rewardItem) {
		paidBox.itemReceived = rewardItem;
		paidBox.hasRewardItem = true;
	}
	
	/// <summary>
	/// A cost of 0 hides that currency in the cost display and skips its affordability check when
	/// the button is pressed.
	/// </summary>
	public void setPaidBoxCost(int paidBoxCash, int paidBoxGoldCoin) {
		paidBox.costCash = paidBoxCash;
		paidBox.costGoldCoin = paidBoxGoldCoin;
	}
	
	public void closePaidRouletteDialog() {
		closeDialog(paidBox.dialogHandle);
		paidBox.dialogHandle = null;
	}
	
	/// <summary>
	/// Letterboxing: when Screen.height*960 &gt;= Screen.width*640, the screen is relatively taller
	/// than 3:2 and is scaled by width. For 1024x768, scale is 1.0667, the layout is 682.67 high,
	/// and 42.67-pixel bars go above and below. Otherwise it is scaled by height; for 1920x1080,
	/// scale is 1.6875 and 150-pixel bars go left and right. The bars are drawn before the matrix
	/// is set, so they use screen pixels.
	/// </summary>
	void OnGUI()
	{
		beginFixMouseDrag();
		Matrix4x4 oldMatGUI = GUI.matrix;

		Vector3 vecScale = Vector3.one;
		Vector3 vecPos = Vector3.zero;
		if(Screen.height * BASE_GUI_WIDTH >= Screen.width * BASE_GUI_HEIGHT) {
			vecScale.x = vecScale.y = 1.0f * Screen.width / BASE_GUI_WIDTH;
			vecPos.y = (Screen.height - BASE_GUI_HEIGHT * vecScale.y) / 2;
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Mathf.CeilToInt(vecPos.y)), fillBlackTex);
			GUI.DrawTexture(new Rect(0, Screen.height - vecPos.y, Screen.width, vecPos.y), fillBlackTex);
		} else {
			vecScale.x = vecScale.y = 1.0f * Screen.height / BASE_GUI_HEIGHT;
			vecPos.x = (Screen.width - BASE_GUI_WIDTH * vecScale.x) / 2;
			GUI.DrawTexture(new Rect(0, 0, Mathf.CeilToInt(vecPos.x), Screen.height), fillBlackTex);
			GUI.DrawTexture(new Rect(Screen.width - vecPos.x, 0, vecPos.x, Screen.height), fillBlackTex);
		}
		// From here on, every rect is in 960x640 canvas space.
		GUI.matrix= Matrix4x4.TRS(vecPos, Quaternion.identity, vecScale);
		
		Color oldGUIColor = GUI.color;
		// Everything behind an open dialog is drawn at half brightness; the original colour is
		// restored before the dialogs are drawn.
		if(isDialogOpen()){
			GUI.color = oldGUIColor * Color.gray;
		}
		Color bgGUIColor = GUI.color;

		// Background
		GUI.DrawTexture(bgRect, bgTex);
		GUI.DrawTexture(upLineRect, upLineTex);
		
		drawInventoryMain(inventoryState);
		
		GUI.DrawTexture(bonusBgRect, bonusBgTex);
		fontSmallNum.drawString(fameToAddRect,   fameToAdd.ToString(toAddNumFormat), 1,1, TextAnchor.MiddleRight);
		fontSmallNum.drawString(expToAddRect,    expToAdd.ToString(toAddNumFormat),  1,1, TextAnchor.MiddleRight);
		fontSmallNum.drawString(cashToAddRect,   cashToAdd.ToString(toAddNumFormat), 1,1, TextAnchor.MiddleRight);

		drawCharCards();
		
		// The cell is hidden while the box's own dialog shows the roulette. Requires
		// rouletteItemList to be non-null whenever rouletteOn is set, since its Length is read.
		if(baseBox.enabled && !baseBox.dialogOn) {
			GUI.DrawTexture(itemReceivedRect, itemReceivedTex);
			if(baseBox.rouletteOn && baseBox.rouletteItemList.Length > 0) {
				int saveSeed=Random.seed;
				// The tick counts tenths of a second since the start, e.g. 1.25 s gives 12. With 5
				// items that shows index 12 % 5 = 2. Seeding with the base seed plus the tick
				// keeps qtyRandom stable for the whole tick, and the old seed is restored
				// afterwards so other Random users are not affected.
				int bufferInt= Mathf.FloorToInt((Time.realtimeSinceStartup - baseBox.rouletteStartTime) * ROULETTE_FLASH_FREQ);
				Random.seed = baseBox.rouletteRandomSeed + bufferInt;
				Random.Range(0, 10);
				Random.Range(0, 10);
				// Brightness rises linearly over 3 seconds; at 1.5 s the item is drawn at half
				// brightness.
				float rouletteFadeoutVar=Mathf.Clamp((Time.realtimeSinceStartup - baseBox.rouletteStartTime)/ROULETTE_TIME,0.0f,1.0f);
				
				GUI.color = bgGUIColor * new Color(rouletteFadeoutVar,rouletteFadeoutVar,rouletteFadeoutVar,1.0f);
				
				drawRewardItem(itemReceivedRect, baseBox.rouletteItemList[bufferInt % baseBox.rouletteItemList.Length], baseBox.rouletteItemList[bufferInt % baseBox.rouletteItemList.Length].qtyRandom());
				
				GUI.color = bgGUIColor;
				Random.seed = saveSeed;
			}
			else if(baseBox.hasRewardItem) {
				drawRewardItem(itemReceivedRect, baseBox.rewardItem, baseBox.rewardItemQty);
				
				// The transparent button over the revealed reward opens the card view, but only
				// when no other dialog is open.
				if(!isDialogOpen() && GUI.Button(itemReceivedRect, string.Empty, transparentStyle)) {
					startCardViewDialog(baseBox.itemReceived);
				}
			}
		}
		
		// The paid box has three exclusive states in priority order: offering a purchase,
		// spinning, and showing the received reward.
		if(paidBox.enabled) {
			if(paidBox.showOpenButton && paidBox.rouletteItemList.Length > 0) {
				GUI.Label(itemGroupBgRect, string.Empty, itemGroupBgFrame);
				GUI.DrawTexture(itemGroupLabel1Rect, itemGroupLabel1Tex);
				GUI.DrawTexture(itemGroupLabel2Rect, itemGroupLabel2Tex);
				
				// Show cost
				Rect tempRect = paidBoxCostGroupRect;
				if(paidBox.costCash > 0) {
					GUI.BeginGroup(tempRect);
					GUI.DrawTexture(paidBoxCashIconRect,  cashIconTex);
					GUI.Box(paidBoxCashValueRect,  paidBox.costCash.ToString(), moneyStyle);
					tempRect.x += tempRect.width;
					GUI.EndGroup();
				}
				if(paidBox.costGoldCoin > 0) {
					GUI.BeginGroup(tempRect);
					GUI.DrawTexture(paidBoxGoldCoinIconRect,  goldCoinIconTex);
					GUI.Box(paidBoxGoldCoinValueRect,  paidBox.costGoldCoin.ToString(), moneyStyle);
					tempRect.x += tempRect.width;
					GUI.EndGroup();
				}
				
				// On press, a missing inventory or a full bag is checked before funds. Only when
				// both pass does the confirm dialog open, and its confirm runs
				// paidBoxButtonCallback.
				if(GUI.Button(payItemButtonRect, string.Empty, payItemButtonStyle) && !isDialogOpen()) {
					if(Inventory.mainInstance == null || Inventory.mainInstance.isInvBagSizeFull()) {
						openDialog(null, 1, textResInstance.defLang[POPUP_NAME_GROUP_ID][64], null);
					} else if((paidBox.costCash > 0 && Inventory.mainInstance.cash < paidBox.costCash) || (paidBox.costGoldCoin > 0 && Inventory.mainInstance.goldcoin < paidBox.costGoldCoin)) {
						openDialog(null, 1, textResInstance.defLang[EXTRA_NAME_GROUP_ID][8], null);
					} else {
						openDialog(null, DIALOGTYPE_CONFIRM_PAID_BOX, textResInstance.defLang[EXTRA_NAME_GROUP_ID][7], paidBoxButtonCallback, null);
					}
				}
				// While a dialog is open, the button is repainted in its plain state so it does
				// not look hovered under the dim overlay.
				if(isDialogOpen() && Event.current.type == EventType.Repaint) {
					payItemButtonStyle.Draw(payItemButtonRect, string.Empty,  false, false, false, false);
				}				
			} else if(paidBox.rouletteOn) {
				GUI.Label(itemGroupBgRect, string.Empty, itemGroupBgFrame);
				GUI.DrawTexture(itemGroupLabel1Rect, itemGroupLabel1Tex);
				GUI.DrawTexture(itemGroupLabel2Rect, itemGroupLabel2Tex);
				
				// During the spin the purchase button is drawn hovered and pressed as a static
				// image with no click handling.
				if(Event.current.type == EventType.Repaint) {
					payItemButtonStyle.Draw(payItemButtonRect, string.Empty,  true, true, false, false);
				}
				
				if(!paidBox.dialogOn) {
					GUI.DrawTexture(paidBoxItemReceivedRect, itemReceivedTex);
					int saveSeed=Random.seed;
					int bufferInt= Mathf.FloorToInt((Time.realtimeSinceStartup - paidBox.rouletteStartTime) * ROULETTE_FLASH_FREQ);
					Random.seed = paidBox.rouletteRandomSeed + bufferInt;
					Random.Range(0, 10);
					Random.Range(0, 10);
					float rouletteFadeoutVar=Mathf.Clamp((Time.realtimeSinceStartup - paidBox.rouletteStartTime)/ROULETTE_TIME,0.0f,1.0f);
					
					GUI.color = bgGUIColor * new Color(rouletteFadeoutVar,rouletteFadeoutVar,rouletteFadeoutVar,1.0f);
					
					drawRewardItem(paidBoxItemReceivedRect, paidBox.rouletteItemList[bufferInt % paidBox.rouletteItemList.Length], paidBox.rouletteItemList[bufferInt % paidBox.rouletteItemList.Length].qtyRandom());
					
					GUI.color = bgGUIColor;
					Random.seed = saveSeed;
				}
			} else if(paidBox.hasRewardItem) {
				GUI.Label(itemGroupBgRect, string.Empty, itemGroupBgFrame);
				GUI.DrawTexture(itemGroupLabel1Rect, itemGroupLabel1Tex);
				GUI.DrawTexture(itemGroupLabel2Rect, itemGroupLabel2Tex);

				if(Event.current.type == EventType.Repaint) {
					payItemButtonStyle.Draw(payItemButtonRect, string.Empty,  true, true, false, false);
				}
				
				if(!paidBox.dialogOn) {
					GUI.DrawTexture(paidBoxItemReceivedRect, itemReceivedTex);
					
					drawRewardItem(paidBoxItemReceivedRect, paidBox.rewardItem, paidBox.rewardItemQty);
					if(!isDialogOpen() && GUI.Button(paidBoxItemReceivedRect, string.Empty, transparentStyle)) {
						startCardViewDialog(paidBox.itemReceived);
					}
				}
			}
		}
		
		// Back Button
		if(showBackButton) {
			if(!isDialogOpen()) {
				if(GUI.Button(backButtonRect, string.Empty, backButtonStyle)) {
					if(backButtonCallback != null) {
						backButtonCallback();
					}
				}
			} else if(Event.current.type == EventType.Repaint) {
				backButtonStyle.Draw(backButtonRect, false,  false, false, false);
			}
		}

		// Dialogs are drawn after the colour is restored, so they are not dimmed and appear on
		// top.
		GUI.color = oldGUIColor;
		if(isDialogOpen()) {
			drawDialogs();
		}
		
		// Restores the caller's matrix, then records mouse state for the next event.
		GUI.matrix = oldMatGUI;	
		endFixMouseDrag();
	}
	
	/// <summary>
	/// Some platforms deliver MouseDrag with a zero delta. When that happens with the left button
	/// held, the delta is rebuilt from the last stored press/drag position converted to GUI space,
	/// so scrolling in drawDialog still moves.
	/// </summary>
	protected void beginFixMouseDrag(){
		beginEventType = Event.current.type;
		if(Event.current.type == EventType.MouseDrag) {
			if((Event.current.delta.x == 0 && Event.current.delta.y == 0) && Event.current.button == 0 && lastMouseDownButtonFlag != 0) {
				Event.current.delta = Event.current.mousePosition - GUIUtility.ScreenToGUIPoint(lastMouseDownScreenPos);
			}
		}
	}
	
	/// <summary>
	/// On left press or drag it stores the pointer in screen coordinates; the first press of a hold
	/// also becomes startMouseDownScreenPos, which drawDialog uses to check where a drag began.
	/// Left release clears the held bit.
	/// </summary>
	protected void endFixMouseDrag(){
		if(beginEventType == EventType.MouseDown || beginEventType == EventType.MouseDrag){
			if(Event.current.button == 0){
				lastMouseDownScreenPos = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
				if((lastMouseDownButtonFlag & 1) == 0){
					startMouseDownScreenPos = lastMouseDownScreenPos;
				}
				lastMouseDownButtonFlag |= 1;
			}
		} else if(beginEventType == EventType.MouseUp) {
			if(Event.current.button == 0) {
				lastMouseDownButtonFlag &= ~1;
			}
		}
	}
	
	/// <summary>
	/// Same fallback as beginFixMouseDrag, for callers that read the drag amount after the event
	/// may have been changed.
	/// </summary>
	protected Vector2 getFixMouseDrag(){
		if(beginEventType == EventType.MouseDrag && lastMouseDownButtonFlag != 0){
			if(Event.current.delta.x == 0 && Event.current.delta.y == 0){
				return Event.current.mousePosition - GUIUtility.ScreenToGUIPoint(lastMouseDownScreenPos);
			}
		}
		return Event.current.delta;
	}
	
	[ContextMenu("updateInventoryState")]
	public void updateInventoryState() {
		if(inventoryState == null) {
			inventoryState = new InventoryState();
		}
		if(Inventory.mainInstance != null) {
			inventoryState.playerName = Inventory.mainInstance.playerName;
			inventoryState.fame = Inventory.mainInstance.fame;
			inventoryState.rank = Inventory.mainInstance.rank;
			inventoryState.kingLevel = Inventory.mainInstance.kingLevel;
			inventoryState.exp = Inventory.mainInstance.exp;
			inventoryState.cash = Inventory.mainInstance.cash;
			inventoryState.goldcoin = Inventory.mainInstance.goldcoin;
			inventoryState.battleEnergy = Inventory.mainInstance.battleEnergy;
			inventoryState.versusEnergy = Inventory.mainInstance.versusEnergy;
			if(charAttribArray != null) {
				List<CharAttrib> newAttribArray=new List<CharAttrib>();
				foreach(CharAttrib theCharAttrib in charAttribArray){
					newAttribArray.Add(theCharAttrib.Clone());
				}
				inventoryState.charAttribArray = newAttribArray;
			}else{
				inventoryState.charAttribArray = null;
			}
			if(supporterAttrib != null){
				inventoryState.supporterAttrib = supporterAttrib.Clone();
			}else{
				inventoryState.supporterAttrib = null;
			}
		}
	}
	
	/// <summary>
	/// Fame fills against the threshold for the current rank, or the last table entry when rank is
	/// past the end. For fame 150 against 200, progress is 0.75, the group clips the bar to
	/// 351*0.75 = 263.25 px so the texture is cropped rather than stretched, and the label reads
	/// "75%". At or beyond the last expTable level, no exp fill or percentage is drawn.
	/// </summary>
	protected void drawInventoryMain(InventoryState inventory) {
		GUI.DrawTexture(rankBgRect,   rankBgTex);
		GUI.Box(rankValueRect, textResInstance.defLang[13][inventory.rank], rankStyle);
		
		GUI.DrawTexture(userNameBgRect, userNameBgTex);
		GUI.Label(userNameRect, inventory.playerName, nameStyle);
		
		GUI.DrawTexture(fameBarBgRect, fameBarBgTex);
		float fameProgress =  GuiProgressBar.safeDiv(inventory.fame, (inventory.rank < Inventory.fameTable.Length) ? Inventory.fameTable[inventory.rank] : Inventory.fameTable[Inventory.fameTable.Length-1]);
		GUI.BeginGroup(new Rect(fameBarFgRect.x, fameBarFgRect.y, fameBarFgRect.width * fameProgress,   fameBarFgRect.height));
		GUI.DrawTexture(new Rect(0,0,fameBarFgRect.width, fameBarFgRect.height), fameBarFgTex);
		GUI.EndGroup();
		fontSmallNum.drawString(fameValueRect, Mathf.FloorToInt(fameProgress * 100.0f).ToString() + "%", 1, 1, TextAnchor.MiddleCenter);

		GUI.DrawTexture(expBarBgRect, expBarBgTex);
		if(inventory.kingLevel < CharAttrib.expTable.Length) {
			float expProgress = GuiProgressBar.safeDiv((float)inventory.exp,  (float)CharAttrib.expTable[inventory.kingLevel]);
			GUI.BeginGroup(new Rect(expBarFgRect.x, expBarFgRect.y, expBarFgRect.width * expProgress,   expBarFgRect.height));
			GUI.DrawTexture(new Rect(0,0,expBarFgRect.width, expBarFgRect.height), expBarFgTex);
			GUI.EndGroup();
			fontSmallNum.drawString(expValueRect, Mathf.FloorToInt(expProgress * 100.0f).ToString() + "%", 1, 1, TextAnchor.MiddleCenter);
		}
		GUI.DrawTexture(levelBgRect, levelBgTex);
		fontLevel.drawString(levelValueRect, inventory.kingLevel.ToString(), 1,1, TextAnchor.MiddleCenter);
		
		// Labels
		GUI.DrawTexture(levelLabelRect, levelLabelTex);
		GUI.DrawTexture(fameLabelRect, fameLabelTex);
		
		GUI.DrawTexture(cashIconRect, cashIconTex);
		GUI.Box(cashValueRect, inventory.cash.ToString(), moneyStyle);
		
		GUI.DrawTexture(goldCoinIconRect, goldCoinIconTex);
		GUI.Box(goldCoinValueRect, inventory.goldcoin.ToString(), moneyStyle);
	}
	
	/// <summary>
	/// Draws only on Repaint. Up to three cards are placed left to right, each cardSize.x + 10 px
	/// apart. A card whose snapshot level exceeds the recorded baseline gets the flashing badge.
	/// For example, with two characters the third slot shows vacantCardTex.
	/// </summary>
	protected void drawCharCards() {
		Color oldGUIColor = GUI.color;
		
		Vector2 charCardPos = charCardFirstPos;
		if(inventoryState.charAttribArray != null && Event.current.type == EventType.Repaint) {
			int charCardCount = 0;
			foreach(CharAttrib charAttrib in inventoryState.charAttribArray) {
				if(charCardCount >= charCardMax) {
					break;
				}
				cardMenu.drawCharCard(charCardPos, charAttrib, true);
				if(charAttrib.level > charAttribBeforeLevels[charCardCount]) {
					// Records the flash start the first time the level-up is seen.
					if(charLvUpStartTime[charCardCount]==0)
					{
						charLvUpStartTime[charCardCount] = Time.realtimeSinceStartup;
					}
					float levelupFlashTimer=(Time.realtimeSinceStartup-charLvUpStartTime[charCardCount]);
					if(levelupFlashTimer<=LEVEL_UP_FLASH_DURATION){
						// The colour step is (int)(time*8) % 2; at 10.3 s that is 82 % 2 = 0, red.
						GUI.color = oldGUIColor * charLevelupColors[(int)(Time.realtimeSinceStartup * LEVEL_UP_FLASH_FREQ) % charLevelupColors.Length];
					}else{
						GUI.color = oldGUIColor * charLevelupColors[0];
					}
					
					GUI.DrawTexture(new Rect(charCardPos.x + charLevelupRect.x, charCardPos.y + charLevelupRect.y, charLevelupRect.width, charLevelupRect.height), charLevelupTex);
					GUI.color = oldGUIColor;
					
					if(!levelupSoundPlayed) {
						if(GameConfig.EnableSoundEffect){
							audio.PlayOneShot(levelupSound);
						}
						levelupSoundPlayed = true;
					}
				}
				charCardCount++;
				charCardPos.x += cardMenu.cardSize.x + charCardSpacingX;
			}
			while(charCardCount < charCardMax) {
				GUI.DrawTexture(new Rect(charCardPos.x, charCardPos.y, cardMenu.cardSize.x, cardMenu.cardSize.y), vacantCardTex);
				charCardCount++;
				charCardPos.x += cardMenu.cardSize.x + charCardSpacingX;
			}
		}
	}
	
	/// <summary>
	/// Draws one reward cell inside a group at baseRect. Checks are in order: a resource type shows
	/// its icon (none for the two energy types) plus the number; an item shows its icon, then
	/// maxQuality+1 pips for slot items, the number for quantity items, or qty+1 pips otherwise; a
	/// character shows its head icon, qty+1 pips and a rarity badge. Pips use i&lt;=n, so qty 2
	/// draws three pips at x 0, 11 and 22.
	/// </summary>
	protected virtual void drawRewardItem(Rect baseRect, RewardItemRec randomItem, int qty) {
		GUI.BeginGroup(baseRect);
		
		if(randomItem.resourceType != Inventory.QuantityResourceEnum.NONE) {
			switch(randomItem.resourceType) {
			case Inventory.QuantityResourceEnum.CASH:
				GUI.Box(rewardCharIconRect, cashIconTex, rewardQtyStyle);
				break;
			case Inventory.QuantityResourceEnum.GOLDCOIN:
				GUI.Box(rewardCharIconRect, goldCoinIconTex, rewardQtyStyle);
				break;
			case Inventory.QuantityResourceEnum.FAME:
				GUI.Box(rewardCharIconRect, fameLabelTex, rewardQtyStyle);
				break;
			case Inventory.QuantityResourceEnum.BATTLE_ENERGY:
				break;
			case Inventory.QuantityResourceEnum.VERSUS_ENERGY:
				break;
			case Inventory.QuantityResourceEnum.EXP:
				GUI.Box(rewardCharIconRect, expIconTex, rewardQtyStyle);
				break;
			}
			fontSmallNum.drawString(rewardQtyRect, qty.ToString(), 1, 1, TextAnchor.MiddleCenter);
		}else if(randomItem.itemInfo != null) {
			GUI.DrawTexture(rewardCharIconRect, randomItem.itemInfo.iconTexture);
			
			if(randomItem.itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
				Rect tempRect = cardQualityRect;
				for(int i=0; i<=randomItem.itemInfo.maxQuality; i++) {
					GUI.DrawTexture(tempRect, cardQualityOnTex);
					tempRect.x += cardQualityPitchX;
				}
			} else if(InvItemInfo.isQtyItem(randomItem.itemInfo.itemClass)) {
				fontSmallNum.drawString(rewardQtyRect, qty.ToString(), 1, 1, TextAnchor.MiddleCenter);
			} else {
				Rect tempRect = cardQualityRect;
				for(int i=0; i<=qty; i++) {
					GUI.DrawTexture(tempRect, cardQualityOnTex);
					tempRect.x += cardQualityPitchX;
				}
			}
		} else if(randomItem.charBaseInfo != null){
			GUI.DrawTexture(rewardCharIconRect, randomItem.charBaseInfo.headIcon);
			
			Rect tempRect = cardQualityRect;
			for(int i=0; i<=qty; i++) {
				GUI.DrawTexture(tempRect, cardQualityOnTex);
				tempRect.x += cardQualityPitchX;
			}

			// Rarity stays 0 when the info is neither CharInfo nor SupporterInfo.
			int charRare = 0;
			if(randomItem.charBaseInfo is CharInfo) {
				charRare = (randomItem.charBaseInfo as CharInfo).rare;
			} else if(randomItem.charBaseInfo is SupporterInfo) {
				charRare = (randomItem.charBaseInfo as SupporterInfo).rare;
			}
			GUI.DrawTexture(cardRareRect, cardRareTex[charRare]);
		}
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Returns true only in the frame the OK button is clicked on a revealed reward. While
	/// spinning, the index is (uint)(seed + tick) % Length; the unsigned cast keeps it
	/// non-negative, e.g. seed -7 and tick 3 give -4, which becomes 4294967292, and % 5 gives 2.
	/// </summary>
	protected bool drawChestBoxDialog(ChestBoxState boxState) {
		bool confirm = false;
		
		GUI.Box(chestBoxDialogRect, string.Empty, chestBoxDialogBgStyle);
		GUI.BeginGroup(chestBoxDialogRect);
		
		GUI.Box(chestBoxDialogBoxRect, string.Empty, chestBoxDialogBoxStyle);
		GUI.Box(chestBoxDialogStatusRect, string.Empty, chestBoxDialogStatusStyle);
		GUI.DrawTexture(chestBoxDialogItemReceivedRect, itemReceivedTex);
		if(boxState.rouletteOn && boxState.rouletteItemList.Length > 0) {
			int saveSeed=Random.seed;
			int bufferInt=Mathf.FloorToInt((Time.realtimeSinceStartup - boxState.rouletteStartTime) * ROULETTE_FLASH_FREQ);
			Random.seed = boxState.rouletteRandomSeed + bufferInt;
			Random.Range(0, 10);
			Random.Range(0, 10);

			RewardItemRec rouletteCurrentItem= boxState.rouletteItemList[(uint)(boxState.rouletteRandomSeed + bufferInt) % boxState.rouletteItemList.Length];
			
			drawChestBoxDialogItem(rouletteCurrentItem, rouletteCurrentItem.qtyRandom(), false);
			
			Random.seed = saveSeed;
		} else if(boxState.hasRewardItem) {
			drawChestBoxDialogItem(boxState.rewardItem, boxState.rewardItemQty, true);
			confirm = GUI.Button(chestBoxDialogOkRect, string.Empty, chestBoxDialogOkButtonStyle);
		} else {
			GUI.Box(chestBoxDialogStatusRect, string.Empty, chestBoxDialogStatusStyle);
		}
		
		GUI.EndGroup();
		return confirm;
	}
	
	/// <summary>
	/// The status line ("received" text from message 52 with the name) is drawn only when
	/// drawStatusLine is set, which happens only for the revealed reward. For ordinary items, pips
	/// are lit up to qty and unlit up to maxQuality: qty 1 with maxQuality 4 draws 2 lit and 3
	/// unlit.
	/// </summary>
	protected virtual void drawChestBoxDialogItem(RewardItemRec randomItem, int qty, bool drawStatusLine) {
		if(randomItem.resourceType != Inventory.QuantityResourceEnum.NONE) {
			string resString = string.Empty;
			switch(randomItem.resourceType) {
			case Inventory.QuantityResourceEnum.CASH:
				GUI.Box(chestBoxDialogCharIconRect, cashIconTex, rewardQtyStyle);
				resString = textResInstance.defLang[0][8];
				break;
			case Inventory.QuantityResourceEnum.GOLDCOIN:
				GUI.Box(chestBoxDialogCharIconRect, goldCoinIconTex, rewardQtyStyle);
				resString = textResInstance.defLang[0][9];
				break;
			case Inventory.QuantityResourceEnum.FAME:
				GUI.Box(chestBoxDialogCharIconRect, fameLabelTex, rewardQtyStyle);
				resString = textResInstance.defLang[0][4];
				break;
			case Inventory.QuantityResourceEnum.BATTLE_ENERGY:
				resString = textResInstance.defLang[0][10];
				break;
			case Inventory.QuantityResourceEnum.VERSUS_ENERGY:
				resString = textResInstance.defLang[0][11];
				break;
			case Inventory.QuantityResourceEnum.EXP:
				GUI.Box(chestBoxDialogCharIconRect, expIconTex, rewardQtyStyle);
				resString = textResInstance.defLang[0][7];
				break;
			}
			if(drawStatusLine) {
				GUI.Box(chestBoxDialogStatusRect, string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52], resString), chestBoxDialogStatusStyle);
			}
			GUI.Label(chestBoxDialogItemNameRect, resString, chestBoxDialogNameStyle);
			
			GUI.Label(chestBoxDialogQtyRect, qty.ToString(), chestBoxDialogNameStyle);
		}else if(randomItem.itemInfo != null) {
			if(drawStatusLine) {
				GUI.Box(chestBoxDialogStatusRect, string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52], textResInstance.defLang[11][randomItem.itemInfo.itemNameId]), chestBoxDialogStatusStyle);
			}
			GUI.DrawTexture(chestBoxDialogCharIconRect, randomItem.itemInfo.iconTexture);
			GUI.Label(chestBoxDialogItemNameRect, textResInstance.defLang[11][randomItem.itemInfo.itemNameId], chestBoxDialogNameStyle);
			if(randomItem.itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
				Rect tempRect = chestBoxDialogQualityRect;
				for(int i=0; i<=randomItem.itemInfo.maxQuality; i++) {
					GUI.DrawTexture(tempRect, cardQualityOnTex);
					tempRect.x += chestBoxDialogQualityPitch;
				}
			} else if(InvItemInfo.isQtyItem(randomItem.itemInfo.itemClass)) {
				GUI.Label(chestBoxDialogQtyRect, "X " + qty.ToString(), chestBoxDialogNameStyle);
			} else {
				Rect tempRect = chestBoxDialogQualityRect;
				int maxQuality = randomItem.itemInfo.maxQuality;
				for(int i=0; i<=qty; i++) {
					GUI.DrawTexture(tempRect, cardQualityOnTex);
					tempRect.x += chestBoxDialogQualityPitch;
				}
				for(int i=qty+1; i<=maxQuality; i++) {
					GUI.DrawTexture(tempRect, cardQualityOffTex);
					tempRect.x += chestBoxDialogQualityPitch;
				}
			}
			GUI.DrawTexture(chestBoxDialogRareRect, cardRareTex[randomItem.itemInfo.rare]);
		} else if(randomItem.charBaseInfo != null) {
			if(drawStatusLine) {
				GUI.Box(chestBoxDialogStatusRect, string.Format(textResInstance.defLang[EXTRA_NAME_GROUP_ID][52], textResInstance.defLang[7][randomItem.charBaseInfo.charUniqueNameId]), chestBoxDialogStatusStyle);
			}
			GUI.DrawTexture(chestBoxDialogCharIconRect, randomItem.charBaseInfo.headIcon);
			GUI.Label(chestBoxDialogItemNameRect, textResInstance.defLang[7][randomItem.charBaseInfo.charUniqueNameId], chestBoxDialogNameStyle);
			
			// Defaults to qty so no unlit pips are drawn when the type is neither CharInfo nor
			// SupporterInfo.
			int charMaxQuality = qty;
			int charRare = 0;
			if(randomItem.charBaseInfo is CharInfo) {
				charMaxQuality = (randomItem.charBaseInfo as CharInfo).MaxQuality;
				charRare = (randomItem.charBaseInfo as CharInfo).rare;
			} else if(randomItem.charBaseInfo is SupporterInfo) {
				charMaxQuality = (randomItem.charBaseInfo as SupporterInfo).MaxQuality;
				charRare = (randomItem.charBaseInfo as SupporterInfo).rare;
			}
			Rect tempRect = chestBoxDialogQualityRect;
			for(int i=0; i<=qty; i++) {
				GUI.DrawTexture(tempRect, cardQualityOnTex);
				tempRect.x += chestBoxDialogQualityPitch;
			}
			for(int i=qty+1; i<=charMaxQuality; i++) {
				GUI.DrawTexture(tempRect, cardQualityOffTex);
				tempRect.x += chestBoxDialogQualityPitch;
			}
			GUI.DrawTexture(chestBoxDialogRareRect, cardRareTex[charRare]);
		}
	}
	
	public bool startCardViewDialog(RewardItemReceived itemReceived) {
		if(itemReceived == null || itemReceived.sourceRec.resourceType != Inventory.QuantityResourceEnum.NONE) {
			return false;
		}
		bool ret = false;
		if(itemReceived.itemData != null || (itemReceived.charData != null && itemReceived.charData.charInfo != null) ||(itemReceived.supporterData != null && itemReceived.supporterData.supporterInfo != null)) {
			ret = true;
			cardViewTarget = itemReceived.Clone() as RewardItemReceived;
			if(itemReceived.itemData != null && itemReceived.itemData.isQtyItem) {
				cardViewTarget.itemData.qty = itemReceived.rewardItemQty;
			}
		} else if(itemReceived.sourceRec.itemInfo != null) {
			ret = true;
			cardViewTarget = itemReceived.Clone() as RewardItemReceived;
			if(InvItemInfo.isQtyItem(itemReceived.sourceRec.itemInfo.itemClass)) {
				// Quantity items pass the reward quantity as the second argument and 0 as the
				// third; other items pass 1 and the reward quantity.
				cardViewTarget.itemData = InvItemData.createItemData(itemReceived.sourceRec.itemInfo, itemReceived.rewardItemQty, 0);
			} else {
				cardViewTarget.itemData = InvItemData.createItemData(itemReceived.sourceRec.itemInfo, 1, itemReceived.rewardItemQty);
			}
		} else if(itemReceived.sourceRec.charBaseInfo != null) {
			if(itemReceived.sourceRec.charBaseInfo is CharInfo) {
				CharInfo charInfo = (itemReceived.sourceRec.charBaseInfo as CharInfo);
				CharAttrib simulatedCharAttrib = new CharAttrib();
				simulatedCharAttrib.charInfo = charInfo;
				simulatedCharAttrib.kingdomNameId = charInfo.kingdomNameId;
				simulatedCharAttrib.quality = itemReceived.rewardItemQty;
				simulatedCharAttrib.level =  charInfo.initLevel;
				simulatedCharAttrib.exp = 0;
				simulatedCharAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
				simulatedCharAttrib.addUnitAttrib = new UnitAttrib();
				simulatedCharAttrib.equipment = new InvItemData[5];
				ret = true;
				cardViewTarget = itemReceived.Clone() as RewardItemReceived;
				cardViewTarget.charData = simulatedCharAttrib;
			} else if(itemReceived.sourceRec.charBaseInfo is SupporterInfo) {
				SupporterInfo supporterInfo = (itemReceived.sourceRec.charBaseInfo as SupporterInfo);
				SupporterAttrib simulatedSupporterAttrib = new SupporterAttrib();
				simulatedSupporterAttrib.supporterInfo = supporterInfo;
				simulatedSupporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
				simulatedSupporterAttrib.quality = itemReceived.rewardItemQty;
				simulatedSupporterAttrib.equipment = new InvItemData[2];
				ret = true;
				cardViewTarget = itemReceived.Clone() as RewardItemReceived;
				cardViewTarget.supporterData = simulatedSupporterAttrib;
			}
		}
		if(!ret) {
			return false;
		}
		cardViewDialog = openDialog(cardViewDialog, DIALOGTYPE_CARD_VIEW, null, onCardViewDialogOk);
		return ret;
	}
	
	/// <summary>
	/// Same as the other overload but always builds a new received object from the record, with no
	/// real data to prefer.
	/// </summary>
	public bool startCardViewDialog(RewardItemRec itemRec, int itemQty) {
		if(itemRec == null || itemRec.resourceType != Inventory.QuantityResourceEnum.NONE) {
			return false;
		}
		bool ret = false;
		if(itemRec.itemInfo != null) {
			ret = true;
			cardViewTarget = new RewardItemReceived();
			cardViewTarget.sourceRec = itemRec;
			cardViewTarget.rewardItemQty = itemQty;
			if(InvItemInfo.isQtyItem(itemRec.itemInfo.itemClass)) {
				cardViewTarget.itemData = InvItemData.createItemData(itemRec.itemInfo, itemQty, 0);
			} else {
				cardViewTarget.itemData = InvItemData.createItemData(itemRec.itemInfo, 1, itemQty);
			}
		} else if(itemRec.charBaseInfo != null) {
			if(itemRec.charBaseInfo is CharInfo) {
				CharInfo charInfo = (itemRec.charBaseInfo as CharInfo);
				CharAttrib simulatedCharAttrib = new CharAttrib();
				simulatedCharAttrib.charInfo = charInfo;
				simulatedCharAttrib.kingdomNameId = charInfo.kingdomNameId;
				simulatedCharAttrib.quality = itemQty;
				simulatedCharAttrib.level =  charInfo.initLevel;
				simulatedCharAttrib.exp = 0;
				simulatedCharAttrib.addCharPrimaryAttrib = new CharPrimaryAttrib();
				simulatedCharAttrib.addUnitAttrib = new UnitAttrib();
				simulatedCharAttrib.equipment = new InvItemData[5];
				ret = true;
				cardViewTarget = new RewardItemReceived();
				cardViewTarget.sourceRec = itemRec;
				cardViewTarget.rewardItemQty = itemQty;
				cardViewTarget.charData = simulatedCharAttrib;
			} else if(itemRec.charBaseInfo is SupporterInfo) {
				SupporterInfo supporterInfo = (itemRec.charBaseInfo as SupporterInfo);
				SupporterAttrib simulatedSupporterAttrib = new SupporterAttrib();
				simulatedSupporterAttrib.supporterInfo = supporterInfo;
				simulatedSupporterAttrib.kingdomNameId = supporterInfo.kingdomNameId;
				simulatedSupporterAttrib.quality = itemQty;
				simulatedSupporterAttrib.equipment = new InvItemData[2];
				ret = true;
				cardViewTarget = new RewardItemReceived();
				cardViewTarget.sourceRec = itemRec;
				cardViewTarget.rewardItemQty = itemQty;
				cardViewTarget.supporterData = simulatedSupporterAttrib;
			}
		}
		if(!ret) {
			return false;
		}
		cardViewDialog = openDialog(cardViewDialog, DIALOGTYPE_CARD_VIEW, null, onCardViewDialogOk);
		return ret;
	}
	
	/// <summary>
	/// Returns true (close) when nothing could be drawn or on any mouse press, so a click anywhere
	/// dismisses the card. Items other than EQUIP and SLOT_ITEM show only their back face.
	/// </summary>
	protected bool drawCardViewDialog() {
		bool ret = false;
		if(cardViewTarget.sourceRec.itemInfo != null) {
			if(cardViewTarget.itemData != null) {
				if(cardViewTarget.itemData.itemInfo.itemClass == InvItemClass.EQUIP || cardViewTarget.itemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM) {
					cardMenu.drawItemCard(cardFrontPos, cardViewTarget.itemData, textResInstance);
				}
				cardMenu.drawItemBackCard(cardBackPos, cardViewTarget.itemData, textResInstance);
				ret = true;
			}
		} else if(cardViewTarget.sourceRec.charBaseInfo != null && cardViewTarget.sourceRec.charBaseInfo is CharInfo) {
			if(cardViewTarget.charData != null) {
				cardMenu.drawCharCard(cardFrontPos, cardViewTarget.charData, textResInstance);
				cardMenu.drawCharCardBack(cardBackPos, cardViewTarget.charData, textResInstance, null, null);
				ret = true;
			}
		} else if(cardViewTarget.sourceRec.charBaseInfo != null && cardViewTarget.sourceRec.charBaseInfo is SupporterInfo) {
			if(cardViewTarget.supporterData != null) {
				cardMenu.drawSupporterCard(cardFrontPos, cardViewTarget.supporterData, textResInstance);
				cardMenu.drawSupporterCardBack(cardBackPos, cardViewTarget.supporterData, textResInstance);
				ret = true;
			}
		}
		return !ret || Event.current.type == EventType.MouseDown;
	}
	
	/// <summary>
	/// Runs after drawDialogs has already removed the dialog from the stack.
	/// </summary>
	protected void onCardViewDialogOk() {
		cardViewDialog = null;
		cardViewTarget = null;
	}
	
	/// <summary>
	/// Draws the selected grid item's card in the confirm dialog, front or back according to
	/// confirmPaidBoxCardBack; with no selection, or no data to draw, it shows vacantCardTex.
	/// </summary>
	protected bool drawConfirmPaidDialogCard() {
		bool ret = false;
		bool isVacant = true;
		RewardItemReceived showCardRewardReceived = confirmPaidBoxCardViewTarget;
		if(showCardRewardReceived != null) {
			if(showCardRewardReceived.sourceRec.itemInfo != null) {
				if(showCardRewardReceived.itemData != null) {
					if(!confirmPaidBoxCardBack && (showCardRewardReceived.itemData.itemInfo.itemClass == InvItemClass.EQUIP || showCardRewardReceived.itemData.itemInfo.itemClass == InvItemClass.SLOT_ITEM)) {
						cardMenu.drawItemCard(confirmPaidBoxCardPos, showCardRewardReceived.itemData, textResInstance);
						isVacant = false;
					} else {
						cardMenu.drawItemBackCard(confirmPaidBoxCardPos, showCardRewardReceived.itemData, textResInstance);
						isVacant = false;
					}
				}
			} else if(showCardRewardReceived.sourceRec.charBaseInfo != null && showCardRewardReceived.sourceRec.charBaseInfo is CharInfo) {
				if(showCardRewardReceived.charData != null) {
					if(!confirmPaidBoxCardBack) {
						cardMenu.drawCharCard(confirmPaidBoxCardPos, showCardRewardReceived.charData, textResInstance);
						isVacant = false;
					} else {
						cardMenu.drawCharCardBack(confirmPaidBoxCardPos, showCardRewardReceived.charData, textResInstance, null, null);
						isVacant = false;
					}
				}
			} else if(showCardRewardReceived.sourceRec.charBaseInfo != null && showCardRewardReceived.sourceRec.charBaseInfo is SupporterInfo) {
				if(showCardRewardReceived.supporterData != null) {
					if(!confirmPaidBoxCardBack) {
						cardMenu.drawSupporterCard(confirmPaidBoxCardPos, showCardRewardReceived.supporterData, textResInstance);
						isVacant = false;
					} else {
						cardMenu.drawSupporterCardBack(confirmPaidBoxCardPos, showCardRewardReceived.supporterData, textResInstance);
						isVacant = false;
					}
				}
			}
		}
		if(isVacant) {
			GUI.DrawTexture(new Rect(confirmPaidBoxCardPos.x, confirmPaidBoxCardPos.y, cardMenu.cardSize.x, cardMenu.cardSize.y), vacantCardTex);
		}
		return ret;
	}
	
	/// <summary>
	/// Opens the defeat tips dialog; its confirm runs onLoseAdviceAction.
	/// </summary>
	public void showLoseAdviceDialog() {
		loseAdviceDialogHandle = openDialog(loseAdviceDialogHandle, DIALOGTYPE_LOSE_ADVICE, textResInstance.defLang[EXTRA_NAME_GROUP_ID][55], onLoseAdviceAction);
	}
	
	/// <summary>
	/// Clears the handle and then runs the back-button callback, so every way of closing the tips
	/// dialog leaves the screen.
	/// </summary>
	public void onLoseAdviceAction() {
		Debug.Log("onLoseAdviceAction");
		loseAdviceDialogHandle = null;
		if(backButtonCallback != null) {
			backButtonCallback();
		}
	}
	
	/// <summary>
	/// Each of the three navigation buttons switches GUIMainEventHandler to its named state and
	/// confirms. The back button, drawn in canvas coordinates outside the group, also confirms.
	/// </summary>
	public bool drawLoseAdviceDialog(){
		bool confirm = false;
		
		GUI.Box(loseAdviceBgRect, textResInstance.defLang[EXTRA_NAME_GROUP_ID][55], loseAdviceStyle);
		GUI.BeginGroup(loseAdviceBgRect);
		if(GUI.Button(toEquipButtonRect, string.Empty, toEquipButtonStyle)) {
			GUIMainEventHandler.DefaultState("BuZheng");
			confirm = true;
		}
		if(GUI.Button(toEnhanceButtonRect, string.Empty, toEnhanceButtonStyle)) {
			GUIMainEventHandler.DefaultState("QiangFa");
			confirm = true;
		}
		if(GUI.Button(toShopButtonRect, string.Empty, toShopButtonStyle)) {
			GUIMainEventHandler.DefaultState("ShangCheng");
			confirm = true;
		}
		GUI.EndGroup();
		if(GUI.Button(backButtonRect, string.Empty, backButtonStyle)){
			confirm = true;
		}
		return confirm;
	}
	
	/// <summary>
	/// A handle found on the stack is moved to the top. A null handle, or one no longer on the
	/// stack, is replaced by a new handle, and the caller must keep the returned one. Setting
	/// dialogStackBreakTraverse stops the loop in drawDialogs for this frame.
	/// </summary>
	public DialogHandle openDialog(DialogHandle existingHandle, int diaType, string diaText, OnButtonDelegate confirmCallback, OnButtonDelegate denyCallback = null) {
		if(existingHandle == null || !dialogStack.Remove(existingHandle)) {
			existingHandle = new DialogHandle();
			// may reach here if handle was not open
		}
		existingHandle.dialogType = diaType;
		existingHandle.contentText = diaText;
		existingHandle.confirmCallback = confirmCallback;
		existingHandle.denyCallback = denyCallback;
		
		dialogStack.Add(existingHandle);
		existingHandle.dialogClosed = false;
		
		dialogStackBreakTraverse = true;
		
		if(diaType == DIALOGTYPE_CONFIRM_PAID_BOX) {
			confirmPaidBoxItemsScroll = Vector2.zero;
			confirmPaidBoxActiveIndex = -1;
			confirmPaidBoxCardBack = true;
		}
		
		return existingHandle;
	}
	
	/// <summary>
	/// Does nothing for null or for a handle no longer on the stack.
	/// </summary>
	public void closeDialog(DialogHandle existingHandle){
		if(existingHandle != null && dialogStack.Remove(existingHandle)) {
			existingHandle.dialogClosed = true;
			dialogStackBreakTraverse = true;
		}
	}
	
	public bool isDialogOpen() {
		return dialogStack.Count > 0;
	}
	
	/// <summary>
	/// The last entry is the top dialog; it is the only one drawn and the only one that receives
	/// input.
	/// </summary>
	protected List<DialogHandle> dialogStack = new List<DialogHandle>();
	/// <summary>
	/// Set by openDialog and closeDialog so drawDialogs stops after the stack changes mid-loop.
	/// </summary>
	private bool dialogStackBreakTraverse = false;
	public DialogHandle connectionDialog;
	public ChestBoxState baseBox;
	
	/// <summary>
	/// The loop starts at the last index, so it handles only the top dialog; callers must ensure
	/// the stack is non-empty, as OnGUI does. The callback is read before closing and run after
	/// removal, so it can open another dialog safely. A mouse press that did not close the dialog
	/// is marked used.
	/// </summary>
	public void drawDialogs() {
		dialogStackBreakTraverse = false;
		for(int i = dialogStack.Count-1; i < dialogStack.Count && !dialogStackBreakTraverse; i++) {
			DialogHandle dialog = dialogStack[i];
			int ret = drawDialog(dialogStack[i]);
			if(ret == 1){
				OnButtonDelegate buttonDelegate=dialog.confirmCallback;
				closeDialog(dialog);
				if(buttonDelegate!=null){
					buttonDelegate();
				}
				break;
			} else if(ret == 2) {
				OnButtonDelegate buttonDelegate=dialog.denyCallback;
				closeDialog(dialog);
				if(buttonDelegate!=null){
					buttonDelegate();
				}
				break;
			} else if(Event.current.type == EventType.MouseDown) {
				Event.current.Use();
			}
		}
	}
	
	public OnButtonDelegate backButtonCallback;
	public bool showBackButton = true;
	
	public DialogHandle loseAdviceDialogHandle;
	
	public OnButtonDelegate paidBoxButtonCallback;
	public ChestBoxState paidBox;
	protected RewardItemReceived cardViewTarget;
	protected DialogHandle cardViewDialog;
	protected InventoryState inventoryState;
	
	public bool isWinReport = true;
	
	/// <summary>
	/// Returns 0 to stay open, 1 for confirm and 2 for deny. In the confirm-purchase branch, items
	/// per row = floor((378-72)/76)+1 = 5, and maxScrollY = 368 - (rows-1)*74 - 70. For 20 items (4
	/// rows) that is 76, so there is no scrolling; for 30 items (6 rows) it is -72, so scroll y is
	/// clamped to [-72, 0].
	/// </summary>
	protected virtual int drawDialog(DialogHandle dialog) {
		int ret = 0;
		switch(dialog.dialogType) {
		case DIALOGTYPE_BASE_ROULETTE:
			ret = drawChestBoxDialog(baseBox)? 1 : 0;
			break;
		case DIALOGTYPE_PAID_ROULETTE:
			ret = drawChestBoxDialog(paidBox)? 1 : 0;
			break;
		case DIALOGTYPE_LOSE_ADVICE:
			ret = drawLoseAdviceDialog()? 1 : 0;
			break;
		case DIALOGTYPE_CARD_VIEW:
			ret = drawCardViewDialog()? 1 : 0;
			break;
		case DIALOGTYPE_CONFIRM_PAID_BOX:
			int paidBoxItemsPerRow = Mathf.FloorToInt((confirmPaidBoxItemsRect.width - itemReceivedRect.width) / confirmPaidBoxItemsPitch.x) + 1;
			int paidBoxRows = (paidBox.rouletteItemList.Length + paidBoxItemsPerRow - 1) / paidBoxItemsPerRow;
			float paidBoxMaxScrollY = confirmPaidBoxItemsRect.height - (paidBoxRows - 1) * confirmPaidBoxItemsPitch.y - itemReceivedRect.height;
			if(paidBoxMaxScrollY < 0.0f) {
				// A drag scrolls only if the press that began it was inside the item grid.
				if(GUI.enabled && Event.current.type == EventType.MouseDrag && confirmPaidBoxItemsRect.Contains(GUIUtility.ScreenToGUIPoint(startMouseDownScreenPos))) {
					confirmPaidBoxItemsScroll.y = Mathf.Clamp(confirmPaidBoxItemsScroll.y + getFixMouseDrag().y,  paidBoxMaxScrollY, 0);
				}
			} else {
				confirmPaidBoxItemsScroll.y = 0;
			}
			
			GUI.Box(confirmPaidBoxDialogRect, string.Empty, dialogMenu.dialogStyle);
			GUI.BeginGroup(confirmPaidBoxDialogRect);
			GUI.Box(confirmPaidBoxDialogInnerFrameRect, dialog.contentText, confirmPaidBoxDialogInnerFrameStyle);
			GUI.BeginGroup(confirmPaidBoxItemsRect);
			// Rows above the view are skipped; a scroll of -72 gives floor(0.97) = 0, so drawing
			// starts at row 0. The loop stops once a new row would start at or below the grid's
			// height.
			int paidBoxFirstVisibleRow = Mathf.FloorToInt(-confirmPaidBoxItemsScroll.y / confirmPaidBoxItemsPitch.y);
			int paidBoxRowPos = 0;
			Rect paidBoxItemsPos = new Rect(confirmPaidBoxItemsScroll.x,  confirmPaidBoxItemsScroll.y + confirmPaidBoxItemsPitch.y * paidBoxFirstVisibleRow,  itemReceivedRect.width, itemReceivedRect.height);
			for(int i=paidBoxFirstVisibleRow * paidBoxItemsPerRow; i<paidBox.rouletteItemList.Length; i++) {
				RewardItemRec lastBoxReward = paidBox.rouletteItemList[i];
				GUI.DrawTexture(paidBoxItemsPos, itemReceivedTex);
				drawRewardItem(paidBoxItemsPos, lastBoxReward, lastBoxReward.qtyMin);
				
				if(confirmPaidBoxActiveIndex == i) {
					Rect tempRect = new Rect(paidBoxItemsPos.x + selectItemFrameRect.x,  paidBoxItemsPos.y + selectItemFrameRect.y,  selectItemFrameRect.width, selectItemFrameRect.height);
					GUI.DrawTexture(tempRect, selectItemFrame);
				} else if(GUI.Button(paidBoxItemsPos, string.Empty, transparentStyle)) {
					confirmPaidBoxActiveIndex = i;
					// Reuses the card view builder on a clone of the record, then closes that
					// dialog at once and keeps its target for the side card, so no separate card
					// view appears.
					if(startCardViewDialog(lastBoxReward.Clone() as RewardItemRec, lastBoxReward.qtyMin)) {
						closeDialog(cardViewDialog);
						confirmPaidBoxCardViewTarget = cardViewTarget;
						onCardViewDialogOk();
					} else {
						confirmPaidBoxCardViewTarget = null;
					}
				}
				paidBoxItemsPos.x += confirmPaidBoxItemsPitch.x;
				paidBoxRowPos++;
				if(paidBoxRowPos >= paidBoxItemsPerRow) {
					paidBoxItemsPos.x = confirmPaidBoxItemsScroll.x;
					paidBoxItemsPos.y += confirmPaidBoxItemsPitch.y;
					paidBoxRowPos = 0;
					if(paidBoxItemsPos.y >= confirmPaidBoxItemsRect.height) {
						break;
					}
				}
			}
			GUI.EndGroup();
			if(paidBoxMaxScrollY < 0) {
				// The slider only shows the scroll position; its return value is ignored.
				GUI.VerticalSlider(confirmPaidBoxSlideRect, -confirmPaidBoxItemsScroll.y, 0, -paidBoxMaxScrollY, confirmPaidBoxSlideStyle, confirmPaidBoxThumbStyle);
			}
			drawConfirmPaidDialogCard();
			// Both buttons clear the selection so the next opening starts empty.
			if(GUI.Button(confirmPaidBoxYesButtonRect, string.Empty, dialogMenu.dialogYesButtonStyle)) {
				ret = 1;
				confirmPaidBoxActiveIndex = -1;
				confirmPaidBoxCardViewTarget = null;
			}
			if(GUI.Button(confirmPaidBoxNoButtonRect, string.Empty, dialogMenu.dialogNoButtonStyle)) {
				ret = 2;
				confirmPaidBoxActiveIndex = -1;
				confirmPaidBoxCardViewTarget = null;
			}
			GUI.EndGroup();
			break;
		default:
			// Other types use DialogMenu's standard dialog, whose result is passed through as-is.
			ret = dialogMenu.drawGUI(DialogMenu.defaultPos, dialog.contentText, dialog.dialogType);
			break;
		}
		return ret;
	}
}
