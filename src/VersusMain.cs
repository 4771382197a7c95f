/*
 * Plays a versus between two teams of soldier groups. The teams are built from the Inventory's
 * versus fields and their resources are loaded. A log of strikes is then replayed row by row,
 * followed by the win or lose report with its reward boxes, an optional paid box, and a level load
 * back out. Update drives the InterfaceState machine, and stateStep tracks sub-steps inside the
 * report. The log comes from GameConnectionDataPool when present, else from simulateVersus. Box
 * replies arrive through GameConnectionEvent handlers, hooked in Start and unhooked in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 討伐 (PvP) の対戦シーン: the two teams' soldier groups fight out the versus the server fought (its log), then the report
/// with the winner's reward boxes and paid box, and back to the camp.
/// </summary>
[AddComponentMenu("versus/VersusMain")]
public class VersusMain : MonoBehaviour
{
	/// <summary>
	/// The flow is INIT, LOADING, STARTING, RUNNING, then WINNING or LOSING, then WIN_REPORT or
	/// LOSE_REPORT, then REPORT_END; each change goes through setInterfaceState.
	/// </summary>
	public enum InterfaceState
	{
		INIT = 0,
		LOADING,
		STARTING,
		RUNNING,
		WINNING,
		LOSING,
		WIN_REPORT,
		LOSE_REPORT,
		REPORT_END
	};

	public LanguageString textRes;
	public CardMenu cardMenu;
	public GuiTextureFont levelNumFont;
	public GuiTextureFont spNumFont;
	public GUITexture[] orderBoxHeadIcons;
	public TextMesh damageTextPrefab;
	public TextMesh damageCriticalTextPrefab;

	public SoldierGroup soldierGroupPrefab;
	public Transform[] leftGroupSlots;
	public Transform[] rightGroupSlots;
	public Transform[] leftStatSlots;
	public Transform[] rightStatSlots;

	//by WeaponType
	public SoldierFrameset[] leftSoldierFramesets;
	public SoldierFrameset[] rightSoldierFramesets;
	/// <summary>
	/// findWeaponEffectInfo searches this array by weapon type; a type missing here gets a default
	/// info.
	/// </summary>
	public VersusWeaponEffectInfo[] weaponEffectInfos;

	public GUIText leftPlayerNameText;
	public GUIText rightPlayerNameText;
	public GuiProgressBar leftTotalSpBar;
	public GuiProgressBar rightTotalSpBar;
	public GUITexture[] leftTotalSpDigits;
	public GUITexture[] rightTotalSpDigits;
	public GUITexture startBattleLabel;
	public GUITexture winBattleLabel;
	public GUITexture loseBattleLabel;

	public EndVersusMenu reportMenu;
	public RewardItemRec[] versusBoxRandomItems;
	public RewardItemRec[] paidBoxRandomItems;
	public int paidBoxCash;
	public int paidBoxGoldCoin = 10;

	public AudioClip winningAudioClip;
	public AudioClip losingAudioClip;
	public AudioClip buttonSound;

	public bool soundEffectEnable = true;

	/// <summary>
	/// The scene clock: Update advances it by Time.deltaTime and restartFight resets it to 0;
	/// playback step timing reads it.
	/// </summary>
	[System.NonSerialized]
	public float time;
	[System.NonSerialized]
	public float deltaTime;

	private const float START_LABEL_TIME = 1.5f;
	private const float END_LABEL_TIME = 2f;
	private const float AUTO_NEXT_STEP_TIME = 5f;
	private const int POPUP_NAME_GROUP_ID = 16;
	/// <summary>
	/// The cap is checked only between rounds, so the last round can still add up to one row per
	/// living group beyond it.
	/// </summary>
	private const int SIMULATE_STRIKE_MAX = 1000;

	public static LanguageString textResInstance;
	/// <summary>
	/// Static, so objects can be registered from anywhere; Awake clears the list, dropping entries
	/// from an earlier load without destroying them.
	/// </summary>
	private static List<GameObject> destroyOnRestartObjects = new List<GameObject>();

	private InterfaceState state;
	private float stateStartTime;
	/// <summary>
	/// Sub-step within a state. In the report it goes 0 shown, 1 boxes offered (or the back button
	/// for a loser), 2 box picked, 3 paid box offered, 4 paid box bought, 5 paid result shown; in
	/// REPORT_END it counts frames.
	/// </summary>
	private int stateStep;
	/// <summary>
	/// The enumerator from loadRes; Update advances it by one MoveNext per frame while LOADING.
	/// </summary>
	private IEnumerator loading;

	private SoldierGroupTeam leftTeam;
	private SoldierGroupTeam rightTeam;
	private int mySide;
	private List<SoldierGroup> allGroups = new List<SoldierGroup>();
	private List<CharAttrib> charAttribToFree = new List<CharAttrib>();

	private List<GameVersusLogRecData.Data> versusLog;
	private int logIndex;
	private SoldierGroup attackerGroup;
	private SoldierGroup targetGroup;
	/// <summary>
	/// The stage within the current row, from 0 up to SoldierGroup.LAST_STEP; stepStartTime marks
	/// its start on the time clock.
	/// </summary>
	private int playbackStep;
	private float stepStartTime;
	/// <summary>
	/// Set after the last step while both groups refill their ranks; updatePlayback waits on it
	/// before starting the next row.
	/// </summary>
	private bool waitRefill;

	private bool isWin;
	private int cashToAdd;
	private int expToAdd;
	private int fameToAdd;
	/// <summary>
	/// -1 until the winner picks a reward box; after that, further picks are refused.
	/// </summary>
	private int chosenVersusBox = -1;
	/// <summary>
	/// True from sending a box command until its reply arrives; the roulette timeups do nothing
	/// while it is set.
	/// </summary>
	private bool waitServerResult;
	private RewardItemReceived versusBoxItem;
	private RewardItemReceived paidBoxItem;

	public static VersusMain findInstance
	{
		get
		{
			// Looks for a root-level object by that name, and returns null when there is none.
			GameObject versusMainObj = GameObject.Find("/VersusMain");
			if (versusMainObj == null)
			{
				return null;
			}
			return versusMainObj.GetComponent<VersusMain>();
		}
	}

	public InterfaceState State
	{
		get { return state; }
	}

	public SoldierGroupTeam MyTeam
	{
		// mySide 0 puts the player on the left; any other value puts the player on the right.
		get { return mySide == 0 ? leftTeam : rightTeam; }
	}

	public SoldierGroupTeam OpponentTeam
	{
		get { return mySide == 0 ? rightTeam : leftTeam; }
	}

	public SoldierGroupTeam LeftTeam
	{
		get { return leftTeam; }
	}

	public SoldierGroupTeam RightTeam
	{
		get { return rightTeam; }
	}

	public bool IsWin
	{
		get { return isWin; }
	}

	public bool SoundEffectEnable
	{
		get { return soundEffectEnable; }
		set { soundEffectEnable = value; }
	}

	//effects, arrows and damage texts of the fight: gone when the fight starts again
	public static void DestroyOnRestart(GameObject obj)
	{
		destroyOnRestartObjects.Add(obj);
	}

	private static void destroyRestartObjects()
	{
		foreach (GameObject obj in destroyOnRestartObjects)
		{
			if (obj != null)
			{
				// Objects already destroyed elsewhere compare equal to null in Unity and are
				// skipped.
				Destroy(obj);
			}
		}
		destroyOnRestartObjects.Clear();
	}

	/// <summary>
	/// Start passes true and OnDestroy passes false, so the box result handlers stay attached for
	/// this component's lifetime.
	/// </summary>
	private void setGameConnectionEventHandler(bool flag)
	{
		if (GameConnectionEvent.Instance == null)
		{
			return;
		}
		if (flag)
		{
			GameConnectionEvent.Instance.endVersusPVPRewardBoxEvent += endVersusPVPRewardBoxResult;
			GameConnectionEvent.Instance.endVersusPVPPaidBoxEvent += endVersusPVPPaidBoxResult;
		}
		else
		{
			GameConnectionEvent.Instance.endVersusPVPRewardBoxEvent -= endVersusPVPRewardBoxResult;
			GameConnectionEvent.Instance.endVersusPVPPaidBoxEvent -= endVersusPVPPaidBoxResult;
		}
	}

	void Awake()
	{
		state = InterfaceState.INIT;
		if (textResInstance == null)
		{
			// Looked up only while the static is still null, so later loads reuse the first
			// result.
			textResInstance = TextResLang.findTextResInstance(textRes);
		}
		destroyOnRestartObjects.Clear();
		startBattleLabel.enabled = false;
		winBattleLabel.enabled = false;
		loseBattleLabel.enabled = false;
		reportMenu.enabled = false;
	}

	void Start()
	{
		setGameConnectionEventHandler(true);
		Bullet.CacheEnable();
		// allGroups must be filled before loadRes runs. As an iterator, loadRes executes nothing
		// until Update's first MoveNext.
		createTeams();
		loading = loadRes();
		setInterfaceState(InterfaceState.LOADING);
	}

	void OnDestroy()
	{
		setGameConnectionEventHandler(false);
	}

	private void setInterfaceState(InterfaceState newState)
	{
		state = newState;
		// State timers use real time, which Time.timeScale does not affect.
		stateStartTime = Time.realtimeSinceStartup;
		stateStep = 0;
	}

	//both teams from what the server sent for this versus (Inventory's versus fields), the player on its side
	private void createTeams()
	{
		Inventory inv = Inventory.mainInstance;
		// Without an Inventory, both teams are empty and the player is on the left.
		mySide = inv != null ? inv.versusMySide : 0;
		leftTeam = createTeam(inv != null ? inv.versusLeftChars : null, inv != null ? inv.versusLeftAttribs : null,
			inv != null ? inv.versusLeftModifiers : null, inv != null ? inv.versusLeftSupporter : null, false);
		rightTeam = createTeam(inv != null ? inv.versusRightChars : null, inv != null ? inv.versusRightAttribs : null,
			inv != null ? inv.versusRightModifiers : null, inv != null ? inv.versusRightSupporter : null, true);
		foreach (SoldierGroup sg in leftTeam)
		{
			// Each group gets the other team's supporter, which is why this is read only after
			// both teams exist.
			sg.opponentSupporterAttrib = rightTeam.teamSupporter;
		}
		foreach (SoldierGroup sg in rightTeam)
		{
			sg.opponentSupporterAttrib = leftTeam.teamSupporter;
		}
		allGroups.Clear();
		allGroups.AddRange(leftTeam);
		allGroups.AddRange(rightTeam);
		// Sorted by compareOrderSpeed; each group's orderId is its index in that order, the first
		// icons show their heads, and any leftover icons are hidden.
		allGroups.Sort(SoldierGroup.compareOrderSpeed);
		for (int i = 0; i < allGroups.Count; i++)
		{
			allGroups[i].orderId = i;
			if (i < orderBoxHeadIcons.Length)
			{
				orderBoxHeadIcons[i].texture = allGroups[i].charAttrib.charInfo.headIcon;
				orderBoxHeadIcons[i].enabled = true;
			}
		}
		for (int i = allGroups.Count; i < orderBoxHeadIcons.Length; i++)
		{
			orderBoxHeadIcons[i].enabled = false;
		}
		if (leftPlayerNameText != null)
		{
			leftPlayerNameText.text = inv != null && inv.versusLeftPlayerName != null ? inv.versusLeftPlayerName : string.Empty;
		}
		if (rightPlayerNameText != null)
		{
			rightPlayerNameText.text = inv != null && inv.versusRightPlayerName != null ? inv.versusRightPlayerName : string.Empty;
		}
	}

	private SoldierGroupTeam createTeam(CharAttrib[] chars, SoldierAttrib[] attribs, int[][] modifiers, SupporterAttrib supporter, bool onRight)
	{
		SoldierGroupTeam team = new SoldierGroupTeam();
		team.teamSupporter = supporter;
		if (chars == null)
		{
			return team;
		}
		Transform[] groupSlots = onRight ? rightGroupSlots : leftGroupSlots;
		Transform[] statSlots = onRight ? rightStatSlots : leftStatSlots;
		// Only as many chars as there are group slots are placed. A null char, or one without
		// info, is skipped but still uses up its index, so teammateIndex i always matches slot i.
		for (int i = 0; i < chars.Length && i < groupSlots.Length; i++)
		{
			CharAttrib charAttrib = chars[i];
			if (charAttrib == null || charAttrib.charInfo == null)
			{
				continue;
			}
			SoldierGroup sg = SoldierGroup.CreateInstance(soldierGroupPrefab);
			sg.name = (onRight ? "RightGroup" : "LeftGroup") + i;
			sg.versusMain = this;
			sg.charAttrib = charAttrib;
			sg.team = team;
			sg.TeamSupporterAttrib = supporter;
			sg.soldierOnRight = onRight;
			sg.teammateIndex = i;
			sg.position = groupSlots[i].position;
			sg.transform.rotation = groupSlots[i].rotation;
			if (i < statSlots.Length)
			{
				// The stat display moves under the matching stat slot, and only when such a slot
				// exists.
				sg.statDisplayRoot.parent = statSlots[i];
				sg.statDisplayRoot.localPosition = Vector3.zero;
				sg.statDisplayRoot.localRotation = Quaternion.identity;
			}
			int weaponType = (int)sg.getCurWeaponType();
			sg.soldierCharInfo = charAttrib.charInfo;
			// Framesets are indexed by the weapon type's integer value; an index out of range
			// gives null.
			sg.leftSoldierFrameSet = weaponType < leftSoldierFramesets.Length ? leftSoldierFramesets[weaponType] : null;
			sg.rightSoldierFrameSet = weaponType < rightSoldierFramesets.Length ? rightSoldierFramesets[weaponType] : null;
			sg.weaponInfo = findWeaponEffectInfo(sg.getCurWeaponType());
			// When the server sent them, the modifier vector and then the attributes replace the
			// group's own values.
			if (modifiers != null && i < modifiers.Length)
			{
				sg.overrideModifierVector(modifiers[i]);
			}
			if (attribs != null && i < attribs.Length && attribs[i] != null)
			{
				sg.overrideCurAttrib(attribs[i]);
			}
			team.Add(sg);
		}
		return team;
	}

	private VersusWeaponEffectInfo findWeaponEffectInfo(WeaponType weaponType)
	{
		foreach (VersusWeaponEffectInfo info in weaponEffectInfos)
		{
			if (info.weaponType == weaponType)
			{
				return info;
			}
		}
		// No match returns a new default info rather than null.
		return new VersusWeaponEffectInfo();
	}

	private IEnumerator loadRes()
	{
		// Runs on the first MoveNext. Groups are reset, then each group's load steps are yielded
		// through in turn. onLoadResStateFinish runs for every group only after all loads have
		// finished.
		restartFight();
		foreach (SoldierGroup sg in allGroups)
		{
			IEnumerator enumerator = sg.loadRes();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}
		foreach (SoldierGroup sg in allGroups)
		{
			sg.onLoadResStateFinish();
		}
	}

	private void freeRes()
	{
		foreach (SoldierGroup sg in allGroups)
		{
			foreach (IStoreAssetPath res in sg.gatherFreeRes())
			{
				res.freeRes();
			}
		}
	}

	//every group full and home again, the log from its start
	private void restartFight()
	{
		destroyRestartObjects();
		time = 0f;
		deltaTime = 0f;
		foreach (SoldierGroup sg in allGroups)
		{
			// Each group returns to the slot at its teammateIndex on its own side.
			sg.position = (sg.soldierOnRight ? rightGroupSlots : leftGroupSlots)[sg.teammateIndex].position;
			sg.restart();
		}
		logIndex = 0;
		attackerGroup = null;
		targetGroup = null;
		waitRefill = false;
		updateTotalSp();
	}

	//the log of the versus: the server's, else the fight fought here by the groups' own rules
	private List<GameVersusLogRecData.Data> getVersusLog()
	{
		GameConnectionDataPool dataPool = GameConnectionDataPool.Instance;
		// The pool's list wins whenever it exists, even when empty. An empty list ends playback at
		// once, leaving the result to calcIsWin on full groups.
		if (dataPool != null && dataPool._versusLogRecData != null && dataPool._versusLogRecData._dataList != null)
		{
			return dataPool._versusLogRecData._dataList;
		}
		return simulateVersus();
	}

	//each turn the groups strike by order speed, each the opponent CompareTarget likes best, until a side has fallen
	public List<GameVersusLogRecData.Data> simulateVersus()
	{
		List<GameVersusLogRecData.Data> log = new List<GameVersusLogRecData.Data>();
		foreach (SoldierGroup sg in allGroups)
		{
			// The simulation strikes the real groups, so it starts them fresh, and the LOADING
			// branch calls restartFight again after getVersusLog.
			sg.restart();
		}
		List<SoldierGroup> order = new List<SoldierGroup>(allGroups);
		// A copy sorted the same way as allGroups, used as the strike order of each round.
		order.Sort(SoldierGroup.compareOrderSpeed);
		while (log.Count < SIMULATE_STRIKE_MAX && !isTeamDead(leftTeam) && !isTeamDead(rightTeam))
		{
			foreach (SoldierGroup attacker in order)
			{
				if (attacker.IsDead)
				{
					continue;
				}
				SoldierGroup target = null;
				// Picks the living opponent that CompareTarget ranks highest; on a tie the
				// candidate found first stays, because the comparison is strict.
				foreach (SoldierGroup candidate in (attacker.soldierOnRight ? leftTeam : rightTeam))
				{
					if (!candidate.IsDead && (target == null || attacker.CompareTarget(candidate, target) > 0))
					{
						target = candidate;
					}
				}
				if (target == null)
				{
					// No opponent is alive, so the round stops and the while condition then ends
					// the loop.
					break;
				}
				// Sp is sampled before and after damageTarget, so each row stores both the change
				// and the resulting value for attacker and target.
				int targetSpBefore = target.CurSp;
				int sourceSpBefore = attacker.CurSp;
				DamageResult sourceResult;
				DamageResult targetResult = attacker.damageTarget(target, out sourceResult);
				GameVersusLogRecData.Data rec = new GameVersusLogRecData.Data();
				rec._action = 1;
				rec._sourceCharUID = attacker.charAttrib.charUniqueId;
				rec._targetCharUID = target.charAttrib.charUniqueId;
				rec._sourceDmgResult = (uint)sourceResult;
				rec._targetDmgResult = (uint)targetResult;
				rec._sourceSpChange = attacker.CurSp - sourceSpBefore;
				rec._targetSpChange = target.CurSp - targetSpBefore;
				rec._sourceSpResult = attacker.CurSp;
				rec._targetSpResult = target.CurSp;
				log.Add(rec);
			}
		}
		return log;
	}

	private static bool isTeamDead(SoldierGroupTeam team)
	{
		foreach (SoldierGroup sg in team)
		{
			if (!sg.IsDead)
			{
				return false;
			}
		}
		// An empty team counts as dead.
		return true;
	}

	private static int teamSp(SoldierGroupTeam team, bool max)
	{
		int sp = 0;
		foreach (SoldierGroup sg in team)
		{
			sp += max ? sg.CurAttrib.spMax : sg.CurSp;
		}
		return sp;
	}

	//the player wins when the other side fell, or when both stand and it kept the larger share of its troops
	private bool calcIsWin()
	{
		SoldierGroupTeam myTeam = MyTeam;
		SoldierGroupTeam opponentTeam = OpponentTeam;
		if (isTeamDead(opponentTeam))
		{
			return true;
		}
		if (isTeamDead(myTeam))
		{
			return false;
		}
		// Compares each side's current sp against its max through safeDiv; with the strict >,
		// equal values count as a loss for the player.
		return GuiProgressBar.safeDiv(teamSp(myTeam, false), teamSp(myTeam, true)) > GuiProgressBar.safeDiv(teamSp(opponentTeam, false), teamSp(opponentTeam, true));
	}

	public void updateTotalSp()
	{
		updateTotalSp(leftTeam, leftTotalSpBar, leftTotalSpDigits);
		updateTotalSp(rightTeam, rightTotalSpBar, rightTotalSpDigits);
	}

	private void updateTotalSp(SoldierGroupTeam team, GuiProgressBar bar, GUITexture[] digits)
	{
		if (team == null)
		{
			return;
		}
		int sp = teamSp(team, false);
		if (bar != null)
		{
			bar.BarValue = GuiProgressBar.safeDiv(sp, teamSp(team, true));
		}
		if (digits != null && digits.Length > 0)
		{
			// The team's current sp total is drawn as digits with spNumFont.
			spNumFont.setString(digits, true, sp.ToString(), true);
		}
	}

	private SoldierGroup findGroup(string charUniqueId)
	{
		foreach (SoldierGroup sg in allGroups)
		{
			// Returns the first group whose char unique id matches, or null when none does.
			if (sg.charAttrib.charUniqueId == charUniqueId)
			{
				return sg;
			}
		}
		return null;
	}

	private static int damageOf(uint damageResult)
	{
		// Keeps the low 24 bits, where the damage amount is stored; sufferAttackDamage caps damage
		// at 999999, which fits in them.
		return (int)(damageResult & 0xFFFFFF);
	}

	void Update()
	{
		// Every group updates each frame before the state is handled, whatever the state.
		deltaTime = Time.deltaTime;
		time += deltaTime;
		foreach (SoldierGroup sg in allGroups)
		{
			sg.update();
		}
		switch (state)
		{
		case InterfaceState.LOADING:
			// When loading ends, or was never set, the log is fetched and the fight reset before
			// the start label shows.
			if (loading == null || !loading.MoveNext())
			{
				loading = null;
				versusLog = getVersusLog();
				restartFight();
				startBattleLabel.enabled = true;
				setInterfaceState(InterfaceState.STARTING);
			}
			break;
		case InterfaceState.STARTING:
			if (Time.realtimeSinceStartup - stateStartTime >= START_LABEL_TIME)
			{
				startBattleLabel.enabled = false;
				setInterfaceState(InterfaceState.RUNNING);
			}
			break;
		case InterfaceState.RUNNING:
			updatePlayback();
			break;
		case InterfaceState.WINNING:
		case InterfaceState.LOSING:
			// The label stays END_LABEL_TIME seconds, but a click after the first half second
			// skips the rest.
			if (Time.realtimeSinceStartup - stateStartTime >= END_LABEL_TIME
				|| (Time.realtimeSinceStartup - stateStartTime >= 0.5f && Input.GetMouseButtonDown(0)))
			{
				winBattleLabel.enabled = false;
				loseBattleLabel.enabled = false;
				openReport();
			}
			break;
		case InterfaceState.REPORT_END:
			// The level load happens on the second Update after REPORT_END is entered; the count
			// then runs past 2, so it happens once.
			stateStep++;
			if (stateStep == 2)
			{
				freeRes();
				destroyRestartObjects();
				string endLevelName = Inventory.mainInstance != null ? Inventory.mainInstance.battleEndLevelName : null;
				if (string.IsNullOrEmpty(endLevelName))
				{
					// A fallback level name, used when the Inventory names none.
					endLevelName = "Rfo_chi_camp";
				}
				if (!GameConfig.EnableLoadingScene)
				{
					Application.LoadLevel(endLevelName);
				}
				else
				{
					GUILoadindPageEventHandler.helpLoadLevel(endLevelName);
				}
			}
			break;
		}
	}

	void FixedUpdate()
	{
		foreach (SoldierGroup sg in allGroups)
		{
			sg.fixedUpdate();
		}
	}

	//one log row after another: the attacker moves, strikes, the target takes the damage, both go home and refill their ranks
	private void updatePlayback()
	{
		if (waitRefill)
		{
			// Nothing else plays until both groups finish refilling; then both are released for
			// the next row.
			if (!attackerGroup.isRefillVacancyFinish() || !targetGroup.isRefillVacancyFinish())
			{
				return;
			}
			waitRefill = false;
			attackerGroup = null;
			targetGroup = null;
		}
		if (attackerGroup == null)
		{
			// The fight ends when the log runs out or a side has no living group, even if rows
			// remain.
			if (logIndex >= versusLog.Count || isTeamDead(leftTeam) || isTeamDead(rightTeam))
			{
				endFight();
				return;
			}
			GameVersusLogRecData.Data rec = versusLog[logIndex];
			attackerGroup = findGroup(rec._sourceCharUID);
			targetGroup = findGroup(rec._targetCharUID);
			// A row naming an unknown or already dead group is skipped without playback.
			if (attackerGroup == null || targetGroup == null || attackerGroup.IsDead || targetGroup.IsDead)
			{
				attackerGroup = null;
				targetGroup = null;
				logIndex++;
				return;
			}
			attackerGroup.opponentGroup = targetGroup;
			targetGroup.opponentGroup = attackerGroup;
			startPlaybackStep(0);
		}
		float stepTime = time - stepStartTime;
		// Both groups update every frame, and a step advances only when both report done; after
		// LAST_STEP the row is counted and refilling starts.
		bool attackerDone = attackerGroup.playbackAttackUpdate(true, playbackStep, stepTime);
		bool targetDone = targetGroup.playbackAttackUpdate(false, playbackStep, stepTime);
		if (attackerDone && targetDone)
		{
			if (playbackStep >= SoldierGroup.LAST_STEP)
			{
				logIndex++;
				attackerGroup.startRefillVacancy();
				targetGroup.startRefillVacancy();
				waitRefill = true;
			}
			else
			{
				startPlaybackStep(playbackStep + 1);
			}
		}
	}

	private void startPlaybackStep(int step)
	{
		playbackStep = step;
		stepStartTime = time;
		// Damage lands when DYING_STEP begins. The target always takes the row's target result;
		// the attacker takes the source result only when its amount is above 0.
		if (step == SoldierGroup.DYING_STEP)
		{
			GameVersusLogRecData.Data rec = versusLog[logIndex];
			targetGroup.sufferDamagePlayback(attackerGroup, (DamageResult)rec._targetDmgResult, damageOf(rec._targetDmgResult));
			if (damageOf(rec._sourceDmgResult) > 0)
			{
				attackerGroup.sufferDamagePlayback(targetGroup, (DamageResult)rec._sourceDmgResult, damageOf(rec._sourceDmgResult));
			}
		}
		// The step begins for both groups after any damage has been applied.
		attackerGroup.playbackAttackStartStep(true, step);
		targetGroup.playbackAttackStartStep(false, step);
	}

	private void endFight()
	{
		// Decided from the groups' state after playback, not from any flag in the log.
		isWin = calcIsWin();
		if (isWin)
		{
			winBattleLabel.enabled = true;
			setInterfaceState(InterfaceState.WINNING);
			playSound(winningAudioClip);
		}
		else
		{
			loseBattleLabel.enabled = true;
			setInterfaceState(InterfaceState.LOSING);
			playSound(losingAudioClip);
		}
	}

	private void playSound(AudioClip clip)
	{
		// The clip plays only when both this scene's flag and the global sound setting allow it.
		if (clip != null && SoundEffectEnable && GameConfig.EnableSoundEffect)
		{
			audio.PlayOneShot(clip);
		}
	}

	//the report: what the player's side gains or loses (the server has it already; the Inventory is told here)
	private void openReport()
	{
		Inventory inv = Inventory.mainInstance;
		if (inv != null)
		{
			// Side 0 reads the left amounts and any other side the right. The amounts are added to
			// the Inventory's cash, fame and exp here, once per report.
			cashToAdd = mySide == 0 ? inv.versusLeftCashToAdd : inv.versusRightCashToAdd;
			expToAdd = mySide == 0 ? inv.versusLeftExpToAdd : inv.versusRightExpToAdd;
			fameToAdd = mySide == 0 ? inv.versusLeftFameToAdd : inv.versusRightFameToAdd;
			inv.cash += cashToAdd;
			inv.fame += fameToAdd;
			inv.gainExp(expToAdd);
		}
		versusBoxItem = null;
		paidBoxItem = null;
		chosenVersusBox = -1;
		reportMenu.versusMain = this;
		reportMenu.init(isWin, MyTeam.enumCharAttrib(), MyTeam.teamSupporter, fameToAdd, expToAdd, cashToAdd, false, onReportMenuEnd);
		// Every reward box starts hidden and closed, with the same roulette list; the base and
		// paid boxes are hidden as well.
		foreach (ChestBoxState box in reportMenu.versusBoxes)
		{
			box.enabled = false;
			box.showOpenButton = false;
			box.rouletteOn = false;
			box.hasRewardItem = false;
			box.rouletteItemList = versusBoxRandomItems;
		}
		reportMenu.baseBox.enabled = false;
		reportMenu.paidBox.enabled = false;
		// The report advances by itself AUTO_NEXT_STEP_TIME seconds of real time from now.
		reportMenu.setAutoNextStep(Time.realtimeSinceStartup + AUTO_NEXT_STEP_TIME);
		setInterfaceState(isWin ? InterfaceState.WIN_REPORT : InterfaceState.LOSE_REPORT);
		reportMenu.enabled = true;
	}

	//a click on the report (or its time is up): the winner's reward boxes, or the loser's way back
	public void onReportMenuClick()
	{
		// Acts once per report: only from stateStep 0 in a report state, which it moves to 1.
		if ((state != InterfaceState.WIN_REPORT && state != InterfaceState.LOSE_REPORT) || stateStep != 0)
		{
			return;
		}
		stateStep = 1;
		if (isWin)
		{
			foreach (ChestBoxState box in reportMenu.versusBoxes)
			{
				box.enabled = true;
				box.showOpenButton = true;
			}
		}
		else
		{
			reportMenu.showBackButton = true;
		}
	}

	//the winner opens one of the reward boxes: the server draws what is in it
	public void onVersusBoxButton(int versusBoxId)
	{
		// Only the winner can pick, and only one box.
		if (state != InterfaceState.WIN_REPORT || chosenVersusBox >= 0)
		{
			return;
		}
		chosenVersusBox = versusBoxId;
		foreach (ChestBoxState box in reportMenu.versusBoxes)
		{
			box.showOpenButton = false;
		}
		if (GameConfig.EnableSoundEffect && buttonSound != null)
		{
			audio.PlayOneShot(buttonSound);
		}
		// Without a connection or an Inventory no command is sent, waitServerResult stays false,
		// and the roulette stops on its first timeup with no item.
		if (GameConnectionEvent.Instance != null && Inventory.mainInstance != null)
		{
			GameEndVersusPVPRewardBoxCmd cmd = new GameEndVersusPVPRewardBoxCmd();
			cmd._versusPVPRecordId = Inventory.mainInstance.versusPVPRecordId;
			cmd._versusBoxId = versusBoxId;
			GameConnectionEvent.Instance.excuteCmd(cmd);
			waitServerResult = true;
		}
		// onVersusBoxDialogOk is passed as the callback for when the box's dialog closes.
		reportMenu.startVersusBoxRoulette(versusBoxId, onVersusBoxDialogOk);
		stateStep = 2;
	}

	public void onVersusBoxRouletteTimeup(int versusBoxId)
	{
		// Proceeds only when no reply is pending and this box's roulette is still running.
		if (waitServerResult || !reportMenu.versusBoxes[versusBoxId].rouletteOn)
		{
			return;
		}
		reportMenu.stopVersusBoxRoulette(versusBoxId);
		if (versusBoxItem != null)
		{
			reportMenu.setVersusBoxRewardItem(versusBoxId, versusBoxItem);
		}
		else
		{
			// With no item, the dialog is closed and the flow goes on as if it had been confirmed.
			reportMenu.closeDialog(reportMenu.versusBoxes[versusBoxId].dialogHandle);
			onVersusBoxDialogOk();
		}
		reportMenu.updateInventoryState();
	}

	//the reward box's dialog closed: the paid box may be bought, or the player goes back
	private void onVersusBoxDialogOk()
	{
		// Reached once, from stateStep 2 only, whether through the dialog callback or the timeup.
		if (stateStep != 2)
		{
			return;
		}
		stateStep = 3;
		// The paid box is offered only when it has items to draw; the back button shows either
		// way.
		if (paidBoxRandomItems != null && paidBoxRandomItems.Length > 0)
		{
			reportMenu.paidBox.enabled = true;
			reportMenu.setPaidBoxCost(paidBoxCash, paidBoxGoldCoin);
			reportMenu.PaidBoxRouletteItemList = paidBoxRandomItems;
			reportMenu.paidBoxButtonCallback = onPaidBoxPressed;
			reportMenu.ShowPaidBox = true;
		}
		reportMenu.showBackButton = true;
	}

	private void onPaidBoxPressed()
	{
		Inventory inv = Inventory.mainInstance;
		// Both the cash and the gold coins are required. They are taken before the command goes
		// out, and endVersusPVPPaidBoxResult returns them when the server reports failure.
		if (stateStep != 3 || inv == null || inv.cash < paidBoxCash || inv.goldcoin < paidBoxGoldCoin)
		{
			return;
		}
		inv.cash -= paidBoxCash;
		inv.goldcoin -= paidBoxGoldCoin;
		reportMenu.updateInventoryState();
		if (GameConnectionEvent.Instance != null)
		{
			GameEndVersusPVPPaidBoxCmd cmd = new GameEndVersusPVPPaidBoxCmd();
			cmd._versusPVPRecordId = inv.versusPVPRecordId;
			GameConnectionEvent.Instance.excuteCmd(cmd);
			waitServerResult = true;
		}
		stateStep = 4;
		reportMenu.ShowPaidBox = false;
		reportMenu.showBackButton = false;
		// The buy and back buttons are hidden while the paid roulette spins;
		// onPaidBoxRouletteTimeup shows the back button again.
		reportMenu.startPaidBoxRoulette(null);
	}

	public void onPaidBoxRouletteTimeup()
	{
		if (waitServerResult || !reportMenu.paidBox.rouletteOn)
		{
			return;
		}
		stateStep = 5;
		reportMenu.stopPaidBoxRoulette();
		if (paidBoxItem != null)
		{
			reportMenu.setPaidBoxRewardItemReceived(paidBoxItem);
		}
		else
		{
			reportMenu.closePaidRouletteDialog();
		}
		reportMenu.updateInventoryState();
		reportMenu.showBackButton = true;
	}

	private void endVersusPVPRewardBoxResult(bool result, int statusCode, int versusBoxId, GameEndStageRewardData reward)
	{
		// Any reply clears the wait; a failed reply, or a reward index of 0 or less, leaves no
		// item.
		waitServerResult = false;
		versusBoxItem = null;
		if (result && reward != null && reward._data._rewardIndex > 0 && Inventory.mainInstance != null)
		{
			versusBoxItem = Inventory.mainInstance.convertToRewardItemReceived(reward._data, null);
		}
	}

	private void endVersusPVPPaidBoxResult(bool result, int statusCode, int versusBoxId, GameEndStageRewardData reward)
	{
		waitServerResult = false;
		paidBoxItem = null;
		if (result && reward != null && reward._data._rewardIndex > 0 && Inventory.mainInstance != null)
		{
			paidBoxItem = Inventory.mainInstance.convertToRewardItemReceived(reward._data, null);
		}
		else if (!result && Inventory.mainInstance != null)
		{
			// Gives back the cost taken in onPaidBoxPressed when the server reports failure.
			Inventory.mainInstance.cash += paidBoxCash;
			Inventory.mainInstance.goldcoin += paidBoxGoldCoin;
		}
	}

	private void onReportMenuEnd()
	{
		// Guards against a second call once REPORT_END is entered.
		if (state == InterfaceState.REPORT_END)
		{
			return;
		}
		setInterfaceState(InterfaceState.REPORT_END);
		if (GameConfig.EnableSoundEffect && buttonSound != null)
		{
			audio.PlayOneShot(buttonSound);
		}
		if (GameConnectionDataPool.Instance != null)
		{
			// Otherwise getVersusLog would return this same log for the next versus.
			GameConnectionDataPool.Instance._versusLogRecData = null;
		}
		reportMenu.openDialog(null, EndStageMenu.DIALOG_TYPE.LOADING_DIALOG, textResInstance.defLang[POPUP_NAME_GROUP_ID][11], null, null);
	}
}
