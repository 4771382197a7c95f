/*
 * A Unity component for one side's unit in a versus battle: a general plus up to eight soldiers in
 * a three-column grid. Combat attributes are computed lazily from a summed modifier vector, with
 * dirty flags that cache both the vector and the result. damageTarget and sufferDamage settle the
 * numbers, while the playback methods replay an exchange step by step. For each step, a caller
 * invokes playbackAttackStartStep once and then playbackAttackUpdate until it returns true. SP
 * decides how many soldiers stay visible, and after losses startRefillVacancy plus fixedUpdate
 * walk survivors forward to close gaps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("versus/SoldierGroup")]
public class SoldierGroup : MonoBehaviour
{
	/// <summary>
	/// When true, a defender whose weapon damage type matches the attacker's also attacks back
	/// during playback.
	/// </summary>
	private static bool fightBack = false;

	private const int SP_PER_SOLDIER = 200;

	private const int SOLDIER_MAX = 9;

	private const int SOLDIER_PER_ROW = 3;

	/// <summary>
	/// Units per second; the same value appears as the literal 10f in the movement code below.
	/// </summary>
	private const float SOLDIER_MOVE_SPEED = 10f;

	private const float EMPTY_SPACE_DIST = 0.01f;

	public const float EFFECT_STEP_TIME = 0.3f;

	public const float EFFECT_LIFE_TIME = 0.5f;

	private const float MELEE_INC_DIST = 20f;

	public const float ARROW_SPEED = 600f;

	private const float BACK_RATIO_1 = 1f;

	private const float BACK_RATIO_2C = 0.8f;

	private const float BACK_RATIO_2A = 0.2f;

	private const float HITTED_BACK_DIST = 10f;

	/// <summary>
	/// Step indices for the playback methods, which switch on the same literal values.
	/// </summary>
	private const int MOVE_STEP = 0;

	private const int ATTACK_STEP = 1;

	private const int EFFECT_STEP = 2;

	private const int HITTED_STEP = 3;

	public const int DYING_STEP = 4;

	private const int HOME_STEP = 5;

	private const int REFILL_VACANCY_STEP = 6;

	public const int LAST_STEP = 6;

	public VersusMain versusMain;

	public CharAttrib charAttrib;

	public SoldierGroupTeam team;

	public SupporterAttrib supporterAttrib;

	public SupporterAttrib opponentSupporterAttrib;

	public UnitAttribModifierInfo[] kingAttribModifiers;

	public bool soldierOnRight;

	public int teammateIndex;

	/// <summary>
	/// One additive slot per UnitAttribModifierEnum value (44 slots), summed from every modifier
	/// source; valid only while modifierVectorUpToDate is true.
	/// </summary>
	private int[] modifierVector;

	private bool modifierVectorUpToDate;

	private SoldierAttrib curAttrib;

	private bool curAttribUpToDate;

	/// <summary>
	/// Set by restart; until then, attribute recalculation does not clamp curSp to spMax.
	/// </summary>
	private bool spInitialized;

	private bool isDead;

	private int curSp;

	public Soldier generalUnitPrefab;

	public Soldier soldierUnitPrefab;

	private Color charNameGraphColor;

	[NonSerialized]
	public CharInfo soldierCharInfo;

	[NonSerialized]
	public SoldierFrameset leftSoldierFrameSet;

	[NonSerialized]
	public SoldierFrameset rightSoldierFrameSet;

	[NonSerialized]
	public VersusWeaponEffectInfo weaponInfo;

	public int orderId;

	public Transform effectLeft;

	public Transform effectRight;

	public Transform statDisplayRoot;

	public GUITexture kingdomIcon;

	public GuiProgressBar spBar;

	public GUITexture[] spDigits;

	public GUITexture[] levelDigits;

	public GUIText charNameText;

	public GUITexture charNameGraph;

	public GUITexture cardPhyAtkLabel;

	public GUITexture headIcon;

	private static Vector3 arrowOffset = new Vector3(0f, 1f, 0f);

	/// <summary>
	/// Order in which soldier slots are kept as SP falls: the first TargetSoldierCount living
	/// entries survive, starting with slot 0, the general.
	/// </summary>
	private static int[] soldierSurviveOrder = new int[] { 0, 6, 4, 2, 7, 5, 8, 3, 1 };

	/// <summary>
	/// X offset per column: centre, left, right.
	/// </summary>
	private static float[] soldierColumnX = new float[] { 0f, -3.5f, 3.5f };

	private List<Soldier> soldierArray;

	/// <summary>
	/// Last group-wide animation; GROUP_REFILL makes fixedUpdate keep moving soldiers into their
	/// new rows.
	/// </summary>
	private Soldier.AnimEnum groupAction;

	public SoldierGroup opponentGroup;

	public static Vector3 NEGX = new Vector3(-1f, 1f, 1f);

	/// <summary>
	/// Group position at step 0, used as the melee attacker's start and return point.
	/// </summary>
	private Vector3 moveOrigin;

	/// <summary>
	/// Defender position saved in step 3 and restored in step 4.
	/// </summary>
	private Vector3 stepOrigin;

	private bool effectStepEnable;

	private float effectStepStartTime;

	public Vector3 position
	{
		get
		{
			return base.transform.position;
		}
		set
		{
			base.transform.position = value;
		}
	}

	public SupporterAttrib TeamSupporterAttrib
	{
		get
		{
			// A supporter with no supporterInfo counts as absent, so every caller sees null.
			return (supporterAttrib == null || !(supporterAttrib.supporterInfo != null)) ? null : supporterAttrib;
		}
		set
		{
			supporterAttrib = value;
		}
	}

	public SupporterAttrib OpponentSupporterAttrib
	{
		get
		{
			return (opponentSupporterAttrib == null || !(opponentSupporterAttrib.supporterInfo != null)) ? null : opponentSupporterAttrib;
		}
	}

	public UnitAttribModifierInfo[] KingAttribModifiers
	{
		get
		{
			return kingAttribModifiers;
		}
		set
		{
			kingAttribModifiers = value;
		}
	}

	/// <summary>
	/// Yields zero or one supporter, in the shape isTeammateAttribModifierActive takes.
	/// </summary>
	private IEnumerable<SupporterAttrib> enumTeamSupporter()
	{
		if (TeamSupporterAttrib != null)
		{
			yield return TeamSupporterAttrib;
		}
	}

	public SoldierAttrib CurAttrib
	{
		get
		{
			// Lazy rebuild, so reading attributes after any invalidation always gives fresh
			// values.
			if (!curAttribUpToDate)
			{
				recalcCurAttrib();
			}
			return curAttrib;
		}
	}

	public int CurOrderSpeed
	{
		get
		{
			return CurAttrib.orderSpeed;
		}
	}

	public int CurSp
	{
		get
		{
			return curSp;
		}
		set
		{
			curSp = value;
		}
	}

	public bool IsDead
	{
		get
		{
			return isDead;
		}
		set
		{
			isDead = value;
		}
	}

	public int TargetSoldierCount
	{
		get
		{
			// Integer twentieths of full SP. Example: spMax 1000, curSp 700 gives 14, so 6
			// soldiers; curSp 1 gives 0 but is still positive, so 4 soldiers; only curSp 0 or
			// below gives 0.
			int spTwentieths = curSp * 20 / CurAttrib.spMax;
			if (spTwentieths >= 16)
			{
				return 9;
			}
			if (spTwentieths >= 10)
			{
				return 6;
			}
			if (spTwentieths >= 5)
			{
				return 5;
			}
			return (curSp <= 0) ? 0 : 4;
		}
	}

	public bool EffectStepEnable
	{
		get
		{
			return effectStepEnable;
		}
	}

	public float EffectStepStartTime
	{
		get
		{
			return effectStepStartTime;
		}
	}

	public static SoldierGroup CreateInstance(SoldierGroup soldierGroupPrefab)
	{
		return UnityEngine.Object.Instantiate(soldierGroupPrefab) as SoldierGroup;
	}

	public static void DestroyInstance(SoldierGroup sg)
	{
		UnityEngine.Object.Destroy(sg.gameObject);
	}

	private void Awake()
	{
		// Starting curSp at 1 keeps TargetSoldierCount above zero until restart sets full SP.
		Array.Resize(ref modifierVector, 44);
		Array.Clear(this.modifierVector, 0, this.modifierVector.Length);
		curAttrib = new SoldierAttrib();
		isDead = false;
		curSp = 1;
		soldierArray = new List<Soldier>(9);
		// Saves the tint set in the scene so restart can restore it after the death graying.
		charNameGraphColor = charNameGraph.color;
	}

	public void update()
	{
		foreach (Soldier soldier in soldierArray)
		{
			soldier.update();
		}
	}

	public void fixedUpdate()
	{
		if (groupAction == Soldier.AnimEnum.GROUP_REFILL)
		{
			updateRefillVacancy();
		}
	}

	public void setModifierVectorOutdate()
	{
		// The attribute depends on the vector, so both caches become stale together.
		modifierVectorUpToDate = false;
		curAttribUpToDate = false;
	}

	/// <summary>
	/// Adds into the vector without clearing it, so callers zero it first. Order: character, own
	/// supporter, opposing supporter, king modifiers, then active teammate modifiers.
	/// </summary>
	private void postToModifierVector()
	{
		charAttrib.postToModifierVector(modifierVector);
		if (TeamSupporterAttrib != null)
		{
			TeamSupporterAttrib.postToSoldierModifierVector(modifierVector);
		}
		if (OpponentSupporterAttrib != null)
		{
			OpponentSupporterAttrib.postToOpponentModifierVector(modifierVector);
		}
		if (kingAttribModifiers != null)
		{
			foreach (UnitAttribModifierInfo unitAttribModifierInfo in kingAttribModifiers)
			{
				modifierVector[(int)unitAttribModifierInfo.modifierType] += unitAttribModifierInfo.modifierValue;
			}
		}
		if (charAttrib.charInfo != null && charAttrib.charInfo.teammateAttribModifiers.Length > 0)
		{
			foreach (TeammateAttribModifier teammateAttribModifier in charAttrib.charInfo.teammateAttribModifiers)
			{
				// A teammate modifier counts only when its condition holds for the team's
				// characters and this group's supporter.
				if (!charAttrib.isTeammateAttribModifierActive(teammateAttribModifier, team.enumCharAttrib(), enumTeamSupporter()))
				{
					continue;
				}
				UnitAttribModifierInfo[] attributeModifiers = teammateAttribModifier.attributeModifiers;
				foreach (UnitAttribModifierInfo unitAttribModifierInfo2 in attributeModifiers)
				{
					modifierVector[(int)unitAttribModifierInfo2.modifierType] += unitAttribModifierInfo2.modifierValue;
				}
			}
		}
		modifierVectorUpToDate = true;
	}

	public void overrideModifierVector(int[] srcModifierVector)
	{
		// Null or empty input is ignored. Otherwise the copied vector is marked valid, so it is
		// not rebuilt until setModifierVectorOutdate, and the attribute is forced to recompute.
		if (srcModifierVector != null && srcModifierVector.Length != 0)
		{
			srcModifierVector.CopyTo(modifierVector, 0);
			modifierVectorUpToDate = true;
			curAttribUpToDate = false;
		}
	}

	public int getModifier(UnitAttribModifierEnum modifierEnum)
	{
		if (!modifierVectorUpToDate)
		{
			Array.Clear(modifierVector, 0, modifierVector.Length);
			postToModifierVector();
		}
		return modifierVector[(int)modifierEnum];
	}

	public void setCurAttribOutdate()
	{
		curAttribUpToDate = false;
	}

	/// <summary>
	/// The base comes from the character, scaled by the supporter's primary gain, or from safe
	/// defaults when no character info exists. Modifiers are then applied into curAttrib. After
	/// restart, SP is cut to a lower max (900 with a new max of 800 becomes 800) but is never
	/// raised.
	/// </summary>
	public void recalcCurAttrib()
	{
		SoldierAttrib newCurAttrib = new SoldierAttrib();
		if (charAttrib == null || charAttrib.charInfo == null)
		{
			newCurAttrib.resetSafeValue();
		}
		else
		{
			charAttrib.calcBaseSoldierAttrib(newCurAttrib, (!(TeamSupporterAttrib != null)) ? null : TeamSupporterAttrib.soldierCharPrimaryAttribGain);
		}
		if (!modifierVectorUpToDate)
		{
			Array.Clear(modifierVector, 0, modifierVector.Length);
			postToModifierVector();
		}
		curAttrib.applyModifier(newCurAttrib, modifierVector);
		curAttribUpToDate = true;
		if (spInitialized)
		{
			curSp = Mathf.Min(curSp, curAttrib.spMax);
		}
	}

	public WeaponType getCurWeaponType()
	{
		return charAttrib.getCurWeaponType();
	}

	public void overrideCurAttrib(SoldierAttrib srcUnitAttrib)
	{
		// Leaves the modifier vector alone; damageTarget still reads percentage modifiers from it.
		curAttrib.copyValues(srcUnitAttrib);
		curAttribUpToDate = true;
		if (spInitialized)
		{
			curSp = Mathf.Min(curSp, curAttrib.spMax);
		}
	}

	public void clearBuff(bool keepAtDeadEnable)
	{
		// keepAtDeadEnable is not read; this only forces the next attribute recalculation.
		curAttribUpToDate = false;
	}

	/// <summary>
	/// Refills SP to the current max, clears per-battle state and rebuilds soldiers for the count
	/// at full SP. HUD elements are refreshed only when versusMain is assigned, but spBar is always
	/// updated.
	/// </summary>
	public void restart()
	{
		isDead = false;
		if (!curAttribUpToDate)
		{
			recalcCurAttrib();
		}
		curSp = curAttrib.spMax;
		spInitialized = true;
		groupAction = Soldier.AnimEnum.IDLE;
		opponentGroup = null;
		effectStepEnable = false;
		initSoldiers();
		if (versusMain != null)
		{
			kingdomIcon.texture = versusMain.cardMenu.kingdomCard[charAttrib.kingdomNameId].cardKingdomFgTex[0];
			versusMain.levelNumFont.setString(levelDigits, toMonoSpaced: true, charAttrib.level.ToString(), toInverseOrder: true);
			charNameGraph.enabled = false;
			charNameText.enabled = false;
			if (charAttrib.charInfo.nameHGraph != null)
			{
				charNameGraph.texture = charAttrib.charInfo.nameHGraph;
				Vector3 localScale = charNameGraph.transform.localScale;
				// Keeps the texture's aspect ratio at the current height; for example, a 256x64
				// texture with y scale 0.1 gets x scale 0.4.
				localScale.x = localScale.y * (float)(int)charNameGraph.texture.width / (float)(int)charNameGraph.texture.height;
				charNameGraph.transform.localScale = localScale;
				charNameGraph.enabled = true;
			}
			else
			{
				// When no name graphic exists, the name text comes from table 7 of the default
				// language resources.
				charNameText.text = VersusMain.textResInstance.defLang[7][charAttrib.charInfo.charUniqueNameId];
				charNameText.enabled = true;
			}
			cardPhyAtkLabel.texture = versusMain.cardMenu.cardPhyAtkLabelTex[(int)getCurWeaponType()];
			if (charAttrib.charInfo.headIcon != null)
			{
				headIcon.texture = charAttrib.charInfo.headIcon;
			}
			GUITexture[] componentsInChildren = statDisplayRoot.GetComponentsInChildren<GUITexture>();
			foreach (GUITexture gUITexture in componentsInChildren)
			{
				// Restores the normal stat tint that sufferDamagePlayback grays on death.
				gUITexture.color = Color.white * 0.5f;
			}
			charNameGraph.color = charNameGraphColor;
			if (orderId < versusMain.orderBoxHeadIcons.Length)
			{
				versusMain.orderBoxHeadIcons[orderId].color = Color.white * 0.5f;
			}
			versusMain.spNumFont.setString(spDigits, toMonoSpaced: true, curSp.ToString(), toInverseOrder: true);
		}
		spBar.BarValue = GuiProgressBar.safeDiv(curSp, curAttrib.spMax);
	}

	private void initSoldiers()
	{
		// Existing Soldier objects are reused first, then new ones are created, and any beyond the
		// target count are deactivated. Slots fill row-major, three per row, so index 4 is row 1,
		// column 1.
		int targetSoldierCount = TargetSoldierCount;
		int row = 0;
		int soldierInRow = 0;
		int i;
		for (i = 0; i < soldierArray.Count && i < targetSoldierCount; i++)
		{
			soldierArray[i].active = true;
			soldierArray[i].localPosition = groupMemberRelPos(row, soldierInRow);
			soldierArray[i].Row = row;
			soldierArray[i].SoldierInRow = soldierInRow;
			soldierArray[i].FaceReverse = false;
			soldierArray[i].restart();
			soldierArray[i].startAnim(Soldier.AnimEnum.IDLE);
			if (++soldierInRow >= 3)
			{
				soldierInRow = 0;
				row++;
			}
		}
		if (i < targetSoldierCount)
		{
			for (; i < targetSoldierCount; i++)
			{
				// Index 0 is the general: its own prefab, no framesets, and the group's
				// CharAttrib. Every other index gets a fresh CharAttrib with soldierCharInfo and
				// the same kingdom.
				Soldier soldier = Soldier.CreateInstance((i != 0) ? soldierUnitPrefab : generalUnitPrefab);
				soldier.init(this, (i != 0) ? leftSoldierFrameSet : null, (i != 0) ? rightSoldierFrameSet : null, soldierOnRight, i);
				soldier.Row = row;
				soldier.SoldierInRow = soldierInRow;
				soldier.localPosition = groupMemberRelPos(row, soldierInRow);
				soldier.transform.localRotation = Quaternion.identity;
				if (i == 0)
				{
					soldier.charAttrib = charAttrib;
				}
				else
				{
					soldier.charAttrib = new CharAttrib();
					soldier.charAttrib.charInfo = soldierCharInfo;
					soldier.charAttrib.kingdomNameId = charAttrib.kingdomNameId;
				}
				soldierArray.Add(soldier);
				// New soldiers get no startAnim here; onLoadResStateFinish starts IDLE for all of
				// them once resources load.
				soldier.restart();
				if (++soldierInRow >= 3)
				{
					soldierInRow = 0;
					row++;
				}
			}
		}
		else
		{
			for (; i < soldierArray.Count; i++)
			{
				soldierArray[i].active = false;
			}
		}
	}

	public IEnumerator loadRes()
	{
		// Runs each soldier's loader in turn and forwards every value it yields, so the caller
		// sees one combined sequence.
		foreach (Soldier soldier in soldierArray)
		{
			IEnumerator soldierEnumerator = soldier.loadRes();
			while (soldierEnumerator.MoveNext())
			{
				yield return soldierEnumerator.Current;
			}
		}
	}

	public void onLoadResStateFinish()
	{
		foreach (Soldier soldier in soldierArray)
		{
			soldier.onLoadResStateFinish();
		}
		groupStartAnim(Soldier.AnimEnum.IDLE);
	}

	public IEnumerable<IStoreAssetPath> gatherFreeRes()
	{
		foreach (Soldier soldier in soldierArray)
		{
			foreach (IStoreAssetPath resToFree2 in soldier.gatherFreeRes())
			{
				yield return resToFree2;
			}
		}
	}

	private static Vector3 groupMemberRelPos(int r, int c)
	{
		// Each row sits 2 units further along negative z; for example, (1, 2) gives (3.5, 0, -2).
		return new Vector3(soldierColumnX[c], 0f, r * -2f);
	}

	/// <summary>
	/// Suitable for List.Sort: higher orderSpeed first, then left-side groups (false sorts before
	/// true), then the lower teammateIndex.
	/// </summary>
	public static int compareOrderSpeed(SoldierGroup a, SoldierGroup b)
	{
		int order = a.CurAttrib.orderSpeed.CompareTo(b.CurAttrib.orderSpeed);
		if (order != 0)
		{
			return -order;
		}
		order = a.soldierOnRight.CompareTo(b.soldierOnRight);
		if (order != 0)
		{
			return order;
		}
		order = a.teammateIndex.CompareTo(b.teammateIndex);
		return order;
	}

	public int CompareTarget(SoldierGroup candidate, SoldierGroup curBest)
	{
		// Positive means the candidate is the better target: nearest teammateIndex first, then
		// lower SP. Example: with self at 1, a candidate at 0 beats a curBest at 3 (distance 1
		// versus 2).
		int order = Mathf.Abs(candidate.teammateIndex - teammateIndex).CompareTo(Mathf.Abs(curBest.teammateIndex - teammateIndex));
		if (order != 0)
		{
			return -order;
		}
		order = candidate.CurSp.CompareTo(curBest.CurSp);
		return -order;
	}

	public DamageResult damageTarget(SoldierGroup targetGroup, out DamageResult sourceDamageResult)
	{
		// This method never changes sourceDamageResult from NOEFFECT.
		sourceDamageResult = DamageResult.NOEFFECT;
		if (isDead || targetGroup.isDead)
		{
			return DamageResult.NOEFFECT;
		}
		DamageResult damageResult = DamageResult.NOEFFECT;
		if (!curAttribUpToDate)
		{
			recalcCurAttrib();
		}
		if (!targetGroup.curAttribUpToDate)
		{
			targetGroup.recalcCurAttrib();
		}
		int atkLow = curAttrib.phyAtkLow;
		int atkHigh = curAttrib.phyAtkHigh;
		int phyDef = targetGroup.curAttrib.phyDef;
		// Reads the vector directly; it was rebuilt just above if this group's attribute was
		// stale.
		int atkModifier = modifierVector[(int)UnitAttribModifierEnum.PHY_ATK_PERCENT_MODIFIER];
		int defModifier = targetGroup.modifierVector[(int)UnitAttribModifierEnum.PHY_DEF_PERCENT_MODIFIER];
		int critical = curAttrib.critical;
		if (atkLow > atkHigh)
		{
			atkHigh = atkLow;
		}
		float atk = Mathf.Max(UnityEngine.Random.Range((float)atkLow, (float)atkHigh), 0f);
		// The SP factor runs from 0.7 at empty to 1.3 at full. If defence exceeds twice the
		// attack, baseDamage goes negative, and the clamp below raises it to 1.
		float baseDamage = (atk * 2f - phyDef) * (CurSp * 0.6f / curAttrib.spMax + 0.7f);
		// Example: atk 100, def 50 and full SP give 195; modifiers +20 and 10 give factor
		// 120*90*0.0001=1.08, so the damage is 210.6, rounded to 211.
		float factor = (float)Mathf.Max(100 + atkModifier, 0) * (float)Mathf.Max(100 - defModifier, 0) * 0.0001f;
		// Range(0,100) returns 0 to 99, so a critical value c gives a c% chance, limited to
		// between 1% and 80%; a critical doubles the factor.
		if (Mathf.Clamp(critical, 1, 80) > UnityEngine.Random.Range(0, 100))
		{
			factor *= 2f;
			damageResult |= DamageResult.CRITICAL;
		}
		int damage = Mathf.RoundToInt(Mathf.Clamp(baseDamage * factor, 1f, 999999f));
		// The damage amount is ORed into the result together with the CRITICAL and KILL flags.
		damageResult |= (DamageResult)damage;
		targetGroup.sufferDamage(this, damage);
		if (targetGroup.isDead)
		{
			damageResult |= DamageResult.KILL;
		}
		return damageResult;
	}

	/// <summary>
	/// Numbers only, with no visuals; the negative SP is reset to 0 by setDead.
	/// </summary>
	public void sufferDamage(SoldierGroup srcSoldierGroup, int idamage)
	{
		if (!isDead)
		{
			curSp -= idamage;
			if (curSp <= 0)
			{
				setDead(srcSoldierGroup);
			}
		}
	}

	public void setDead(SoldierGroup srcSoldierGroup)
	{
		// Repeated calls have no further effect once the group is dead.
		if (!isDead)
		{
			isDead = true;
			curSp = 0;
			clearBuff(keepAtDeadEnable: true);
		}
	}

	public void groupStartAnim(Soldier.AnimEnum actionEnum)
	{
		foreach (Soldier soldier in soldierArray)
		{
			if (soldier.active && soldier.CurAnim != Soldier.AnimEnum.DIE)
			{
				soldier.startAnim(actionEnum);
			}
		}
		// Recorded even when no soldier was able to start the animation.
		groupAction = actionEnum;
	}

	public void groupFaceReverse(bool faceReverse)
	{
		foreach (Soldier soldier in soldierArray)
		{
			if (soldier.active)
			{
				soldier.FaceReverse = faceReverse;
			}
		}
	}

	/// <summary>
	/// Called once when each step begins, for both groups. opponentGroup must be set, because it is
	/// read before the switch. The non-attacker acts in attack steps only under fightBack with
	/// matching damage types.
	/// </summary>
	public void playbackAttackStartStep(bool isAttacker, int step)
	{
		DamageType weaponDamageType = CharInfo.getWeaponDamageType(getCurWeaponType());
		DamageType weaponDamageType2 = CharInfo.getWeaponDamageType(opponentGroup.getCurWeaponType());
		switch (step)
		{
		case 0:
			moveOrigin = position;
			break;
		case 1:
			if (isAttacker || (fightBack && weaponDamageType == weaponDamageType2))
			{
				groupStartAnim(Soldier.AnimEnum.ATTACK);
				// Every active soldier turns to face the opponent group, and step 5 resets them.
				Quaternion rotation = Quaternion.Euler(0f, Vector3B.EulerY(position, opponentGroup.position), 0f);
				foreach (Soldier soldier in soldierArray)
				{
					if (soldier.active)
					{
						soldier.transform.rotation = rotation;
					}
				}
			}
			break;
		case 2:
			if (isAttacker || (fightBack && weaponDamageType == weaponDamageType2))
			{
				if (opponentGroup != null && weaponInfo.arrowModelPrefab != null)
				{
					bool firstArrow = true;
					// The arrow is fast enough to cross the gap within the 0.3 s effect step; for
					// example, a distance of 120 needs 400.
					float arrowSpeed = Mathf.Max(weaponInfo.arrowModelPrefab.initLocalVelocity.z, Vector3.Distance(opponentGroup.transform.position, base.transform.position) / 0.3f);
					foreach (Soldier soldier2 in soldierArray)
					{
						if (soldier2.active)
						{
							// Random yaw spread of plus or minus 5 degrees per arrow.
							Quaternion quaternion = Quaternion.AngleAxis(UnityEngine.Random.Range(-5f, 5f), Vector3.up);
							Bullet bullet = Bullet.InstantiateFromCache(weaponInfo.arrowModelPrefab, soldier2.transform.TransformPoint(arrowOffset + weaponInfo.arrowModelPrefab.transform.localPosition), soldier2.transform.rotation * quaternion * weaponInfo.arrowModelPrefab.transform.localRotation);
							bullet.rigidbody.AddRelativeForce(new Vector3(0f, 0f, arrowSpeed), ForceMode.VelocityChange);
							// Only the first arrow plays its sound, so a volley is heard once.
							if (firstArrow && (versusMain == null || (versusMain.SoundEffectEnable && GameConfig.EnableSoundEffect)))
							{
								bullet.audio.Play();
							}
							bullet.enabled = weaponInfo.arrowModelPrefab.enabled;
							bullet.Invoke("onLifeEnd", 0.5f);
							VersusMain.DestroyOnRestart(bullet.gameObject);
							firstArrow = false;
						}
					}
				}
				if (opponentGroup != null && weaponInfo.attackEffectOnTargetPrefab != null)
				{
					bool isParticleEffect = weaponInfo.attackEffectOnTargetPrefab.GetComponent<ParticleEmitter>() != null;
					Transform transform = UnityEngine.Object.Instantiate(weaponInfo.attackEffectOnTargetPrefab) as Transform;
					// Particle effects attach to the target group's root; other effects attach to
					// the anchor on the target's side.
					transform.parent = ((!isParticleEffect) ? ((!opponentGroup.soldierOnRight) ? opponentGroup.effectLeft : opponentGroup.effectRight) : opponentGroup.transform);
					transform.localPosition = weaponInfo.attackEffectOnTargetPrefab.localPosition;
					transform.localRotation = weaponInfo.attackEffectOnTargetPrefab.localRotation;
					transform.localScale = weaponInfo.attackEffectOnTargetPrefab.localScale;
					if ((bool)transform.audio && (versusMain == null || (versusMain.SoundEffectEnable && GameConfig.EnableSoundEffect)))
					{
						transform.audio.Play();
					}
					// The effect lives for at least 0.5 s, or longer if a child animation clip is
					// longer.
					float effectLifeTime = 0.5f;
					foreach (Animation animation in transform.GetComponentsInChildren<Animation>())
					{
						if (animation.clip != null && animation.clip.length > effectLifeTime)
						{
							effectLifeTime = animation.clip.length;
						}
					}
					UnityEngine.Object.Destroy(transform.gameObject, effectLifeTime);
					VersusMain.DestroyOnRestart(transform.gameObject);
					// Makes step 2 of playbackAttackUpdate wait 0.3 s.
					effectStepEnable = true;
					effectStepStartTime = versusMain.time;
				}
			}
			break;
		case 3:
			if (isAttacker || (fightBack && weaponDamageType2 == weaponDamageType))
			{
				effectStepEnable = false;
			}
			if (!isAttacker || (fightBack && weaponDamageType2 == weaponDamageType))
			{
				stepOrigin = position;
			}
			break;
		case 4:
			if (!isAttacker || (fightBack && weaponDamageType2 == weaponDamageType))
			{
				position = stepOrigin;
				groupStartAnim(Soldier.AnimEnum.HITTED);
			}
			break;
		case 5:
			if (isAttacker || (fightBack && weaponDamageType == weaponDamageType2))
			{
				foreach (Soldier soldier3 in soldierArray)
				{
					if (soldier3.active)
					{
						soldier3.transform.localRotation = Quaternion.identity;
					}
				}
			}
			groupStartAnim(Soldier.AnimEnum.IDLE);
			break;
		case 6:
			clearDeadSoldier();
			break;
		}
	}

	public bool playbackAttackUpdate(bool isAttacker, int step, float stepTime)
	{
		DamageType weaponDamageType = CharInfo.getWeaponDamageType(getCurWeaponType());
		DamageType weaponDamageType2 = CharInfo.getWeaponDamageType(opponentGroup.getCurWeaponType());
		// Step limit for this frame, at 10 units per second.
		float maxStep = 10f * versusMain.deltaTime;
		switch (step)
		{
		case 0:
			if (isAttacker && weaponDamageType == DamageType.PHY_MELEE)
			{
				// The melee attacker's goal is its own start x nudged 0.01 toward the opponent. It
				// moves up to maxStep a frame and reports done once it snaps there.
				float x = moveOrigin.x + Mathf.Sign(opponentGroup.position.x - this.position.x) * 0.01f;
				Vector3 position = this.position;
				if (!(Mathf.Abs(this.position.x - x) > maxStep))
				{
					position.x = x;
					this.position = position;
					return true;
				}
				position.x = Mathf.MoveTowards(this.position.x, x, maxStep);
				this.position = position;
				return false;
			}
			break;
		case 1:
			if (isAttacker || (fightBack && weaponDamageType == weaponDamageType2))
			{
				// The attack animation holds for 0.5 s.
				return stepTime > 0.5f;
			}
			break;
		case 2:
			if (effectStepEnable)
			{
				// Without a spawned effect this step finishes at once.
				return stepTime >= 0.3f;
			}
			break;
		case 3:
			return true;
		case 4:
			return stepTime > 0.5f;
		case 6:
			return true;
		case 5:
			// The melee attacker walks back to its step-0 x, then idles.
			if (isAttacker && weaponDamageType == DamageType.PHY_MELEE)
			{
				Vector3 position2 = this.position;
				float x2 = moveOrigin.x;
				if (!(Mathf.Abs(this.position.x - x2) > maxStep))
				{
					position2.x = x2;
					this.position = position2;
					groupStartAnim(Soldier.AnimEnum.IDLE);
					return true;
				}
				position2.x = Mathf.MoveTowards(this.position.x, x2, maxStep);
				this.position = position2;
				return false;
			}
			break;
		}
		// Any step that has nothing to wait for is finished.
		return true;
	}

	/// <summary>
	/// Visual side of a hit. SP is floored at 0, and soldiers beyond the new target count start DIE
	/// in survive order. soldierArray must hold at least 9 entries. Example: a target of 5 with all
	/// alive keeps slots 0, 6, 4, 2 and 7, and kills 5, 8, 3 and 1.
	/// </summary>
	public void sufferDamagePlayback(SoldierGroup srcSoldierGroup, DamageResult damageResult, int idamage)
	{
		if (!isDead)
		{
			curSp = Mathf.Max(curSp - idamage, 0);
			int targetSoldierCount = TargetSoldierCount;
			int survivorCount = 0;
			for (int i = 0; i < soldierSurviveOrder.Length; i++)
			{
				int soldierIndex = soldierSurviveOrder[i];
				Soldier soldier = soldierArray[soldierIndex];
				if (!soldier.active || soldier.CurAnim == Soldier.AnimEnum.DIE)
				{
					continue;
				}
				if (survivorCount < targetSoldierCount)
				{
					survivorCount++;
					continue;
				}
				soldier.startAnim(Soldier.AnimEnum.DIE);
			}
			if (versusMain.damageTextPrefab != null && idamage != 0)
			{
				// The critical prefab is used only when the hit is critical and that prefab
				// exists.
				TextMesh textMesh = ((damageResult & DamageResult.CRITICAL) == 0 || !(versusMain.damageCriticalTextPrefab != null)) ? versusMain.damageTextPrefab : versusMain.damageCriticalTextPrefab;
				TextMesh textMesh2 = UnityEngine.Object.Instantiate(textMesh, base.transform.TransformPoint(textMesh.transform.localPosition), textMesh.transform.rotation) as TextMesh;
				textMesh2.transform.parent = base.transform;
				textMesh2.text = idamage.ToString();
				AnimationState animationState;
				// A critical hit shown with the normal prefab plays its critical clip if one is
				// present; otherwise the text is destroyed when its default clip ends.
				if ((damageResult & DamageResult.CRITICAL) != 0 && textMesh == versusMain.damageTextPrefab && (animationState = textMesh2.animation["DamageText-versus-critical"]) != null)
				{
					textMesh2.animation.Play("DamageText-versus-critical");
					UnityEngine.Object.Destroy(textMesh2.gameObject, animationState.length);
				}
				else
				{
					UnityEngine.Object.Destroy(textMesh2.gameObject, textMesh2.animation.clip.length);
				}
				VersusMain.DestroyOnRestart(textMesh2.gameObject);
			}
			if (versusMain != null)
			{
				versusMain.updateTotalSp();
				versusMain.spNumFont.setString(spDigits, toMonoSpaced: true, curSp.ToString(), toInverseOrder: true);
			}
			spBar.BarValue = GuiProgressBar.safeDiv(curSp, curAttrib.spMax);
			// On death, the HUD is grayed and the third entry of the character's sound effects is
			// played.
			if (curSp <= 0)
			{
				setDead(srcSoldierGroup);
				groupAction = Soldier.AnimEnum.DIE;
				if (versusMain != null)
				{
					GUITexture[] componentsInChildren = statDisplayRoot.GetComponentsInChildren<GUITexture>();
					foreach (GUITexture gUITexture in componentsInChildren)
					{
						gUITexture.color = Color.gray * 0.5f;
					}
					charNameGraph.color = charNameGraphColor * Color.gray;
					if (orderId < versusMain.orderBoxHeadIcons.Length)
					{
						versusMain.orderBoxHeadIcons[orderId].color = Color.gray * 0.5f;
					}
				}
				if (versusMain == null || (versusMain.SoundEffectEnable && GameConfig.EnableSoundEffect))
				{
					audio.PlayOneShot(charAttrib.charInfo.soundEffects[2]);
				}
			}
			else
			{
				groupAction = Soldier.AnimEnum.HITTED;
			}
		}
	}

	/// <summary>
	/// Run in step 6, after the death animations, to deactivate dying soldiers.
	/// </summary>
	public void clearDeadSoldier()
	{
		foreach (Soldier soldier in soldierArray)
		{
			if (soldier.active && soldier.CurAnim == Soldier.AnimEnum.DIE)
			{
				soldier.active = false;
			}
		}
	}

	/// <summary>
	/// Within each column, active soldiers in list order take rows 0, 1, 2 and so on. Because the
	/// list is row-major, the order is kept. Example: if row 0 of column 1 is empty, the soldier
	/// from row 1 moves to row 0. The refill state is set only if some soldier moved, so otherwise
	/// isRefillVacancyFinish is already true.
	/// </summary>
	public void startRefillVacancy()
	{
		int[] nextRowInColumn = new int[3];
		bool anyMoved = false;
		foreach (Soldier soldier in soldierArray)
		{
			if (!soldier.active)
			{
				continue;
			}
			int row = nextRowInColumn[soldier.SoldierInRow]++;
			if (soldier.Row != row)
			{
				anyMoved = true;
				soldier.Row = row;
				soldier.startAnim(Soldier.AnimEnum.WALK);
			}
		}
		if (anyMoved)
		{
			groupAction = Soldier.AnimEnum.GROUP_REFILL;
		}
	}

	public void updateRefillVacancy()
	{
		bool allInPlace = true;
		foreach (Soldier soldier in soldierArray)
		{
			if (soldier.active && soldier.CurAnim == Soldier.AnimEnum.WALK)
			{
				Vector3 place = groupMemberRelPos(soldier.Row, soldier.SoldierInRow);
				// A soldier within one step snaps to its place and idles. The group returns to
				// IDLE once no walking soldier remains.
				float maxStep = 10f * Time.deltaTime;
				if (Vector3.Distance(soldier.localPosition, place) <= maxStep)
				{
					soldier.localPosition = place;
					soldier.startAnim(Soldier.AnimEnum.IDLE);
				}
				else
				{
					soldier.localPosition = Vector3.MoveTowards(soldier.localPosition, place, maxStep);
					allInPlace = false;
				}
			}
		}
		if (allInPlace)
		{
			groupAction = Soldier.AnimEnum.IDLE;
		}
	}

	public bool isRefillVacancyFinish()
	{
		return groupAction != Soldier.AnimEnum.GROUP_REFILL;
	}
}
