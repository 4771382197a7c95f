/*
 * Runs the in-battle tutorial as one lesson at a time, each a numbered step machine driven by
 * player input. Update starts the first unfinished lesson whose trigger holds while the battle is
 * RUNNING. startLesson marks it done, through a server command online or a local save offline,
 * wires four per-lesson callbacks and enters step 1. Each frame the update callback watches input
 * and calls setLessonStep, which runs the old step's end handler before the new step's start
 * handler. endLesson closes the last step with nextStep -1 and clears all callbacks. The component
 * disables itself once all four lessons are flagged.
 */
using UnityEngine;

[AddComponentMenu("battle field/TutorBattle")]
public class TutorBattle : MonoBehaviour
{
	/// <summary>
	/// Values 0 to 3 map onto Inventory.TutorLesson in getLessonFlag and setLessonFlag. COUNT
	/// bounds the completion loop in Update, and NONE means no lesson is active.
	/// </summary>
	public enum Lesson : int
	{
		BASIC_CONTROL = 0 ,
		SKILL ,
		SUPPORTER ,
		USE_BATTLE_ITEM ,
		
		COUNT ,
		NONE = -1
	}
	
	private const int LESSON_COUNT = 4;
	/// <summary>
	/// First index into defLang for every tutorial dialog line; each step picks its line with the
	/// second index.
	/// </summary>
	private const int CUTSCENE_NAME_GROUP_ID = 17;
	
	public Transform tutorDialogRoot;
	public GUIText tutorDialogText;
	/// <summary>
	/// Text the dialog GUIText held at Awake, passed to setDialogText on every dialogOn call.
	/// </summary>
	private string tutorDialogTestStr;
	
	public bool [] lessonFlag = new bool [LESSON_COUNT];
	
	public BattleMain battleMain;
	
	private Lesson curLesson = Lesson.NONE;
	private int lessonStep = 0;
	/// <summary>
	/// Real-time stamp taken in setLessonStep, so half-second waits still elapse while
	/// Time.timeScale is 0.
	/// </summary>
	private float lessonStepStartTime = 0f;
	
	/// <summary>
	/// Spawner state and MP saved by the basic control lesson and restored or reapplied from these
	/// while it runs.
	/// </summary>
	private bool lvSpawnerBackup = false;
	
	private int lvCurMpBackup = 0;
	
	/// <summary>
	/// Scratch state shared by all lessons, reset by whichever step uses it. In basic control
	/// lessonVarsF1 is a stick timer; the other lessons store the saved Time.timeScale in it.
	/// </summary>
	private bool lessonVarsB1 = false;
	private int lessonVarsI1 = 0;
	private float lessonVarsF1 = 0f;
	
	private delegate void StartLessonDelegate ();
	private delegate void StartLessonStepDelegate (int step , int prevStep);
	private delegate void EndLessonStepDelegate (int step , int nextStep);
	private delegate void EndLessonDelegate ();
	private delegate void UpdateLessonDelegate (int step);
	
	/// <summary>
	/// Assigned together in startLesson and cleared together in endLesson, so either all are set or
	/// none are.
	/// </summary>
	private StartLessonStepDelegate startLessonStepCallback = null;
	private UpdateLessonDelegate updateLessonCallback = null;
	private EndLessonStepDelegate endLessonStepCallback = null;
	private EndLessonDelegate endLessonCallback = null;
	
	// Use this for initialization
	void Awake ()
	{
		// The dialog stays hidden until a step calls dialogOn.
		tutorDialogRoot.gameObject.SetActiveRecursively (false);
		tutorDialogTestStr = tutorDialogText.text;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (battleMain == null)
		{
			enabled = false;
			return;
		}
		
		if (curLesson != Lesson.NONE)
		{
			// Any state ordered after RUNNING_LAST ends the lesson, so its end handlers restore
			// time scale, inputs and spawner.
			if (battleMain.State > BattleMain.InterfaceState.RUNNING_LAST)
			{
				endLesson ();
			}
			else if (updateLessonCallback != null)
			{
				updateLessonCallback (lessonStep);
			}
		}
		else
		{
			// The checks run in priority order. Once one starts a lesson, curLesson is no longer
			// NONE and the later checks skip that frame.
			if ((curLesson == Lesson.NONE) && 
				(!getLessonFlag (Lesson.BASIC_CONTROL)) && 
				(battleMain.State == BattleMain.InterfaceState.RUNNING))
			{
				startLesson (Lesson.BASIC_CONTROL , true);
			}
			
			if ((curLesson == Lesson.NONE) && 
				(!getLessonFlag (Lesson.SKILL)) && 
				(battleMain.State == BattleMain.InterfaceState.RUNNING) && 
				(battleMain.PlayerUnit != null))
			{
				CharInfo playerCharInfo = battleMain.PlayerUnit.unitAttribComponent.getCharInfo ();
				// Only the first skill slot is checked. The lesson starts once the player can pay
				// that skill's cost.
				int skillIndex = 0;
				if ((playerCharInfo != null) && 
					(playerCharInfo.skillAttacks.Length > skillIndex))
				{
					SkillInfo skillInfo = playerCharInfo.skillAttacks [skillIndex];
					SkillInfo skill = skillInfo;
					if ((skillInfo != null) &&
						(battleMain.PlayerUnit.canPaySkillCost (ActionEnum.SKILL_ATTACK , skill , skillIndex)))
					{
						startLesson (Lesson.SKILL , true);
					}
				}
			}
			
			if ((curLesson == Lesson.NONE) &&
				(!getLessonFlag (Lesson.SUPPORTER)) && 
				(battleMain.State == BattleMain.InterfaceState.RUNNING) && 
				(battleMain.TeamSupporter != null) &&
				(battleMain.TeamSupporter.supporterSkills.Length > 0))
			{
				startLesson (Lesson.SUPPORTER , true);
			}
			
			if ((curLesson == Lesson.NONE) &&
				(!getLessonFlag (Lesson.USE_BATTLE_ITEM)) && 
				(battleMain.State == BattleMain.InterfaceState.RUNNING) && 
				(battleMain.PlayerUnit != null))
			{
				UnitAttribCPN attrib = battleMain.PlayerUnit.unitAttribComponent;
				// Triggers only when the player is hurt and both the bag button and the first bag
				// group's use button are enabled.
				if ((attrib.CurHp < attrib.CurAttrib.hpMax) && 
					(battleMain.bagButton.enabled) && 
					(battleMain.bagItemGroups [0].useButton.enabled))
				{
					startLesson (Lesson.USE_BATTLE_ITEM , true);
				}
			}
			
			if (curLesson == Lesson.NONE)
			{
				// All lesson flags set means nothing is left to teach, so Update stops running.
				bool complete = true;
				
				for (Lesson i = Lesson.BASIC_CONTROL; i < Lesson.COUNT; ++i)
				{
					if (!getLessonFlag (i))
					{
						complete = false;
						break;
					}
				}
				
				if (complete)
				{
					enabled = false;
				}
			}
		}
	}
	
	public bool getLessonFlag (Lesson lesson)
	{
		// With no inventory every lesson counts as done, so none starts and Update later disables
		// the component.
		if (Inventory.mainInstance == null)
		{
			return true;
		}
		
		switch (lesson)
		{
		case Lesson.BASIC_CONTROL :
			return Inventory.mainInstance.tutorFlags [(int)Inventory.TutorLesson.BASIC_CONTROL];
			
		case Lesson.SKILL :
			return Inventory.mainInstance.tutorFlags [(int)Inventory.TutorLesson.CHAR_SKILL];
			
		case Lesson.SUPPORTER :
			return Inventory.mainInstance.tutorFlags [(int)Inventory.TutorLesson.SUPPORTER_SKILL];
			
		case Lesson.USE_BATTLE_ITEM :
			return Inventory.mainInstance.tutorFlags [(int)Inventory.TutorLesson.USE_BATTLE_ITEM];
			
		default :
			break;
		}
		
		// NONE and COUNT report done, which keeps the completion loop from stalling on them.
		return true;
	}
	
	public void setLessonFlag (Lesson lesson)
	{
		if (Inventory.mainInstance == null)
		{
			return;
		}
		
		Inventory.TutorLesson lessonId;
		
		switch (lesson)
		{
		case Lesson.BASIC_CONTROL :
			lessonId = Inventory.TutorLesson.BASIC_CONTROL;
			break;
			
		case Lesson.SKILL :
			lessonId = Inventory.TutorLesson.CHAR_SKILL;
			break;
			
		case Lesson.SUPPORTER :
			lessonId = Inventory.TutorLesson.SUPPORTER_SKILL;
			break;
			
		case Lesson.USE_BATTLE_ITEM :
			lessonId = Inventory.TutorLesson.USE_BATTLE_ITEM;
			break;
			
		default :
			return;
		}
		
		// The flag is set in memory first. It is then stored by a server command in online mode or
		// by a local save offline.
		Inventory.mainInstance.tutorFlags [(int)lessonId] = true;
		
		if (GameConfig.OnlineMode)
		{
			GameSetTutorFlagCmd cmdItem = new GameSetTutorFlagCmd ();
			cmdItem._tutorLesson = lessonId;
			GameConnectionEvent.Instance.excuteCmd (cmdItem);
		}
		else
		{
			Inventory.mainInstance.saveGame ();
		}
	}
	
	public void startLesson (Lesson lesson , bool setFlag)
	{
		// The flag is set on start, so a lesson cut short by a battle state change is not shown
		// again.
		if (setFlag)
		{
			setLessonFlag (lesson);
		}
		
		curLesson = lesson;
		lessonStep = 0;
		
		switch (curLesson)
		{
		case Lesson.BASIC_CONTROL :
			startLessonStepCallback = startLessonStepBasicControl;
			updateLessonCallback = updateLessonBasicControl;
			endLessonStepCallback = endLessonStepBasicControl;
			endLessonCallback = endLessonBasicControl;
			
			startLessonBasicControl ();
			break;
			
		case Lesson.SKILL :
			startLessonStepCallback = startLessonStepSkill;
			updateLessonCallback = updateLessonSkill;
			endLessonStepCallback = endLessonStepSkill;
			endLessonCallback = endLessonSkill;
			
			startLessonSkill ();
			break;
			
		case Lesson.SUPPORTER :
			startLessonStepCallback = startLessonStepSupporter;
			updateLessonCallback = updateLessonSupporter;
			endLessonStepCallback = endLessonStepSupporter;
			endLessonCallback = endLessonSupporter;
			
			startLessonSupporter ();
			break;
			
		case Lesson.USE_BATTLE_ITEM :
			startLessonStepCallback = startLessonStepUseBattleItem;
			updateLessonCallback = updateLessonUseBattleItem;
			endLessonStepCallback = endLessonStepUseBattleItem;
			endLessonCallback = endLessonUseBattleItem;
			
			startLessonUseBattleItem ();
			break;
			
		default :
			startLessonStepCallback = null;
			updateLessonCallback = null;
			endLessonStepCallback = null;
			endLessonCallback = null;
			break;
		}
		
		// lessonStep is 0 here, so setLessonStep calls the end-step handler with step 0, which no
		// handler acts on.
		setLessonStep (1);
	}
	
	public void endLesson ()
	{
		if (endLessonStepCallback != null)
		{
			// nextStep -1 tells the handler that no step follows.
			endLessonStepCallback (lessonStep , -1);
		}
		
		if (endLessonCallback != null)
		{
			endLessonCallback ();
		}
		
		curLesson = Lesson.NONE;
		lessonStep = 0;
		
		startLessonStepCallback = null;
		updateLessonCallback = null;
		endLessonStepCallback = null;
		endLessonCallback = null;
	}
	
	public void setLessonStep (int step)
	{
		if (endLessonStepCallback != null)
		{
			endLessonStepCallback (lessonStep , step);
		}
		
		// Order matters: the old step's handler sees the outgoing step, then the new step's
		// handler receives prevStep.
		int prevStep = lessonStep;
		lessonStep = step;
		lessonStepStartTime = Time.realtimeSinceStartup;
		
		if (startLessonStepCallback != null)
		{
			startLessonStepCallback (lessonStep , prevStep);
		}
	}
	
	public void dialogOn (string dialogText)
	{
		DialogMenu.setDialogText (tutorDialogText , tutorDialogTestStr , dialogText);
		tutorDialogRoot.gameObject.SetActiveRecursively (true);
	}
	
	public void dialogOff ()
	{
		tutorDialogRoot.gameObject.SetActiveRecursively (false);
	}
	
	// lesson : basic control
	
	private void startLessonBasicControl ()
	{
		if (battleMain.enemySpawnerRoot != null)
		{
			// Saves the spawner's enabled state and switches it off, so no enemies arrive during
			// the drill; endLessonBasicControl restores it.
			lvSpawnerBackup = battleMain.enemySpawnerRoot.enabled;
			battleMain.enemySpawnerRoot.enabled = false;
		}
		
		battleMain.PauseBattleDuration = true;
		
		if (battleMain.PlayerUnit != null)
		{
			// MP at lesson start. updateLessonBasicControl writes it back every frame, so attacks
			// and dashes during the drill cost no MP.
			lvCurMpBackup = battleMain.PlayerUnit.unitAttribComponent.CurMp;
		}
	}
	
	private void endLessonBasicControl ()
	{
		if (battleMain.enemySpawnerRoot != null)
		{
			battleMain.enemySpawnerRoot.enabled = lvSpawnerBackup;
		}
		
		battleMain.PauseBattleDuration = false;
	}
	
	private void startLessonStepBasicControl (int step , int prevStep)
	{
		if (step == 1)
		{
			lessonVarsF1 = 0f;
			
			// Even steps (2, 4) disable all input for a half-second pause. Odd steps enable only
			// the controls taught so far and highlight the new one.
			battleMain.setEnabledInputControls (BattleMain.InputControls.PAUSE | 
				BattleMain.InputControls.JOYSTICK);
			battleMain.setHighlightInputControls (BattleMain.InputControls.JOYSTICK);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][4]);
		}
		else if(step == 2)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.NONE);
		}
		else if (step == 3)
		{
			lessonVarsB1 = false;
			lessonVarsI1 = 0;
			
			battleMain.setEnabledInputControls (BattleMain.InputControls.PAUSE | 
				BattleMain.InputControls.JOYSTICK | 
				BattleMain.InputControls.ATTACK);
			battleMain.setHighlightInputControls (BattleMain.InputControls.ATTACK);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][5]);
		}
		else if (step == 4)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.NONE);
		}
		else if (step == 5)
		{
			lessonVarsB1 = false;
			
			battleMain.setEnabledInputControls (BattleMain.InputControls.PAUSE | 
				BattleMain.InputControls.JOYSTICK | 
				BattleMain.InputControls.ATTACK | 
				BattleMain.InputControls.DASH);
			battleMain.setHighlightInputControls (BattleMain.InputControls.DASH);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][11]);
		}
	}
	
	private void endLessonStepBasicControl (int step , int nextStep)
	{
		// Every step's end restores full input, and odd steps also clear the highlight and hide
		// the dialog, so the next step starts from a clean state.
		if ((step == 1) ||
			(step == 3) ||
			(step == 5))
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
			battleMain.setHighlightInputControls (BattleMain.InputControls.NONE);
			dialogOff ();
		}
		else if ((step == 2) ||
			(step == 4))
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
		}
	}
	
	private void updateLessonBasicControl (int step)
	{
		if (step == 1)
		{
			// lessonVarsF1 accumulates time while the stick is moved. Three seconds of movement
			// passes, and so does releasing early. For example, holding for 1.2 s then letting go
			// leaves 1.2 > 0 and moves to step 2.
			if ((battleMain.moveJoystick.GetXAxis () != 0f) || 
				(battleMain.moveJoystick.GetYAxis () != 0f))
			{
				lessonVarsF1 += Time.deltaTime;
				if (lessonVarsF1 >= 3f) // correct after 3 secs
				{
					setLessonStep (2);
				}
			}
			else if (lessonVarsF1 > 0f) // incorrect
			{
				setLessonStep (2);
			}
		}
		else if ((step == 2) ||
				(step == 4))
		{
			if (Time.realtimeSinceStartup - lessonStepStartTime > 0.5f)
			{
				setLessonStep (step + 1);
			}
		}
		else if (step == 3)
		{
			// lessonVarsB1 marks that a melee attack is in progress, and lessonVarsI1 counts
			// attacks started. The step advances once the first attack's action ends.
			if (!lessonVarsB1 && 
				(battleMain.PlayerUnit.LatestActionEnum == ActionEnum.MELEE_ATTACK))
			{
				lessonVarsB1 = true;
				lessonVarsI1 ++;
			}
			else if (lessonVarsB1 && 
					(battleMain.PlayerUnit.LatestActionEnum != ActionEnum.MELEE_ATTACK))
			{
				lessonVarsB1 = false;
				
				if (lessonVarsI1 > 0) // correct
				{
					setLessonStep (4);
				}
			}
		}
		else if (step == 5)
		{
			// Waits for a dash to begin, then ends the lesson when the player's latest action is
			// no longer DASH_STEP.
			if (!lessonVarsB1)
			{
				if (battleMain.PlayerUnit.LatestActionEnum == ActionEnum.DASH_STEP)
				{
					lessonVarsB1 = true;
				}
			}
			else
			{
				if (battleMain.PlayerUnit.LatestActionEnum != ActionEnum.DASH_STEP)
				{
					endLesson ();
				}
			}
		}
		
		if (battleMain.PlayerUnit != null)
		{
			// Runs after any step change or endLesson in this frame too, keeping MP at the saved
			// value.
			battleMain.PlayerUnit.unitAttribComponent.CurMp = lvCurMpBackup;
		}
	}
	
	// lesson : skill
	
	private void startLessonSkill ()
	{
		// Saves the current time scale and freezes gameplay. Input is limited to the skill control
		// until endLessonSkill restores both.
		lessonVarsF1 = Time.timeScale;
		Time.timeScale = 0f;
		
		battleMain.setEnabledInputControls (BattleMain.InputControls.SKILL);
	}
	
	private void startLessonStepSkill (int step , int prevStep)
	{
		if (step == 1)
		{
			battleMain.setHighlightInputControls (BattleMain.InputControls.SKILL | 
				BattleMain.InputControls.MP_BAR);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][6]);
		}
	}
	
	private void endLessonStepSkill (int step , int nextStep)
	{
		if (step == 1)
		{
			battleMain.setHighlightInputControls (BattleMain.InputControls.NONE);
			battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
			dialogOff ();
		}
	}
	
	private void updateLessonSkill (int step)
	{
		// Uses real time because gameplay time is frozen. Any click after half a second dismisses
		// the lesson.
		if ((step == 1) &&
			(Time.realtimeSinceStartup - lessonStepStartTime > 0.5f) && 
			(Input.GetMouseButtonDown (0)))
		{
			endLesson ();
		}
	}
	
	/// <summary>
	/// Runs after the step-1 end handler in endLesson, so full input is enabled twice; the order is
	/// harmless.
	/// </summary>
	private void endLessonSkill ()
	{
		Time.timeScale = lessonVarsF1;
		
		battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
	}
	
	// lesson : supporter
	
	private void startLessonSupporter ()
	{
		// Same freeze-and-restore pattern as the skill lesson, but all input stays off until step
		// 1 enables the supporter control.
		lessonVarsF1 = Time.timeScale;
		Time.timeScale = 0f;
		
		battleMain.setEnabledInputControls (BattleMain.InputControls.NONE);
	}
	
	private void startLessonStepSupporter (int step , int prevStep)
	{
		if (step == 1)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.SUPPORTER);
			battleMain.setHighlightInputControls (BattleMain.InputControls.SUPPORTER);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][7]);
		}
	}
	
	private void endLessonStepSupporter (int step , int nextStep)
	{
		if (step == 1)
		{
			battleMain.setHighlightInputControls (BattleMain.InputControls.NONE);
			battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
			dialogOff ();
		}
	}
	
	private void updateLessonSupporter (int step)
	{
		if ((step == 1) &&
			(Time.realtimeSinceStartup - lessonStepStartTime > 0.5f) && 
			(Input.GetMouseButtonDown (0)))
		{
			endLesson ();
		}
	}
	
	private void endLessonSupporter ()
	{
		Time.timeScale = lessonVarsF1;
		
		battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
	}
	
	// lesson : use battle item
	
	private void startLessonUseBattleItem ()
	{
		// Freezes gameplay without changing input controls; each step sets its own.
		lessonVarsF1 = Time.timeScale;
		Time.timeScale = 0f;
	}
	
	private void endLessonUseBattleItem ()
	{
		Time.timeScale = lessonVarsF1;
	}
	
	private void startLessonStepUseBattleItem (int step , int prevStep)
	{
		if (step == 1)
		{
			// Step 1 has no end handler, so its dialog and HP highlight stay until step 4 replaces
			// them.
			battleMain.setHighlightInputControls (BattleMain.InputControls.HP_BAR);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][10]);
		}
		else if (step == 2)
		{
			// Records whether the bag was already open when the step began, so that state is not
			// taken as the player's action.
			lessonVarsB1 = battleMain.bagButton.ToggleButtonDown;
			
			battleMain.setEnabledInputControls (BattleMain.InputControls.BAG);
			battleMain.setHighlightInputControls (BattleMain.InputControls.BAG);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][8]);
		}
		else if (step == 3)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.NONE);
		}
		else if (step == 4)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.BAG_ITEM);
			battleMain.setHighlightInputControls (BattleMain.InputControls.ITEM);
			dialogOn (BattleMain.textResInstance.defLang [CUTSCENE_NAME_GROUP_ID][9]);
		}
	}
	
	private void endLessonStepUseBattleItem (int step , int nextStep)
	{
		if (step == 2)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
			battleMain.setHighlightInputControls (BattleMain.InputControls.NONE);
			dialogOff ();
		}
		else if (step == 3)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
		}
		else if (step == 4)
		{
			battleMain.setEnabledInputControls (BattleMain.InputControls.ALL);
			battleMain.setHighlightInputControls (BattleMain.InputControls.NONE);
			dialogOff ();
		}
	}
	
	private void updateLessonUseBattleItem (int step)
	{
		if (step == 1)
		{
			if (Input.GetMouseButtonDown (0))
			{
				// A click during step 1 goes straight to step 4.
				setLessonStep (4);
			}
		}
		else if (step == 2)
		{
			// If the bag started open, a click first clears the flag. After that, an open bag
			// counts as the player's action.
			if (lessonVarsB1 && Input.GetMouseButtonDown (0))
			{
				lessonVarsB1 = false;
			}
			if (!lessonVarsB1 && battleMain.bagButton.ToggleButtonDown)
			{
				setLessonStep (3);
			}
		}
		else if (step == 3)
		{
			if (Time.realtimeSinceStartup - lessonStepStartTime > 0.5f)
			{
				setLessonStep (4);
			}
		}
		else if (step == 4)
		{
			if (Input.GetMouseButtonDown (0))
			{
				setLessonStep (5);
			}
		}
		else if (step == 5)
		{
			// Step 5 exists so that step 4's end handler runs, restoring input and closing the
			// dialog, on the frame after the click.
			endLesson ();
		}
	}
}
