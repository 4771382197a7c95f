// Joins the tests when Unit, BattleMain and Inventory are in the build (rename to BattleTests.cs): they need the whole battle.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// A stage played from its levels to the result, and the rules the battle rests on.
public class BattleTests
{
    const float ATTACK_X = 860, ATTACK_Y = 540;		// the attack button's centre (battle levels' HUD)

    // Offline start (or a sign-in to the server at `server`), then what ZhengTao does for a stage: the stage is the
    // inventory's battle stage, its levels load. A player past the battle lessons unless told otherwise, with the battle
    // items set in BuZheng if given.
    static GameHost StartStage(int stageId, out Inventory inv, int teamSize = 3, bool lessonsTaken = true, string server = null, int[] battleItemIds = null)
    {
        // Seeding Unity's random generator before anything loads makes spawns, critical hits and
        // drops repeat from run to run, so the counts and item ids asserted later hold.
        Random.seed = 1;
        // Each start gets its own data folder from HostTests.NewDataFolder, so no save from an
        // earlier test leaks in; given a server URL the host is started against it instead of
        // offline.
        var host = new GameHost(server == null ? new[] { "--offline", "--data", HostTests.NewDataFolder() } : new[] { "--server", server, "--data", HostTests.NewDataFolder() });
        // Signing in comes before the inventory is read, so Inventory.mainInstance below is the
        // signed-in player's.
        if (server != null) VersusTests.GameLogin(host, server, "huanggai");
        inv = Inventory.mainInstance;
        // Every lesson flag gets the same value: true skips all battle lessons, false leaves
        // TutorBattle to run them from the first.
        for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = lessonsTaken;
        if (battleItemIds != null) inv.battleItemIds = battleItemIds.ToList();
        // Keeps the first teamSize members: with 3 ids and teamSize 2, RemoveRange(2, 1) drops the
        // third. A teamSize above the team's size gives a negative count, which List.RemoveRange
        // rejects, so it must not exceed the team.
        inv.battleCharUniqueIds.RemoveRange(teamSize, inv.battleCharUniqueIds.Count - teamSize);
        // The stage is chosen before its levels load, and battleEndLevelName set next is the level
        // FinishReport later expects the game to leave for.
        inv.battleStageInfo = inv.stageInfoRes.getStage(stageId);
        inv.battleEndLevelName = "Rfo_chi_camp";
        // The stage's level replaces the current one and its wave level is added on top; the two
        // frames let them come up before callers look for BattleMain.findInstance.
        Application.LoadLevel(inv.battleStageInfo.levelName);
        Application.LoadLevelAdditive(inv.battleStageInfo.battleWaveName);
        host.Execute("frames 2");
        return host;
    }

    // Runs frames until the battle reaches the state; the player taps attack meanwhile when told to.
    static void RunUntil(GameHost host, BattleMain.InterfaceState state, bool attack, int maxFrames = 6000)
    {
        // i counts frames and grows by the frames each pass runs (8 when attacking, 30 otherwise),
        // so maxFrames bounds the run in frames: 6000 frames is 750 attacking passes. The test
        // State < state relies on the InterfaceState order, so a state already past the target
        // also stops the loop and then fails the check below.
        for (int i = 0; i < maxFrames && BattleMain.findInstance.State < state; i += attack ? 8 : 30)
        {
            // A tap is queued only when the input queue is empty, so taps never pile up across
            // passes.
            if (attack && Input.QueuedActions == 0)
                host.Execute("click " + ATTACK_X + " " + ATTACK_Y);
            host.Execute(attack ? "frames 8" : "frames 30");
        }
        Assert.Equal(state, BattleMain.findInstance.State);
    }

    // Taps through the report until the battle ends and the game leaves for the camp: the roulette's OK, the paid box
    // (its button, then yes) when asked for, then back.
    static void FinishReport(GameHost host, bool openPaidBox)
    {
        // i counts single frames; the loop ends as soon as the battle object is gone, i.e. once
        // the battle levels have been left.
        for (int i = 0; i < 3000 && BattleMain.findInstance != null; i++)
        {
            // The screen is read only every eighth frame and only with no input pending, which
            // leaves each menu time to react to the last tap.
            if (i % 8 == 0 && Input.QueuedActions == 0)
            {
                // Each match holds a button's rectangle as x, y, width and height in groups 1 to
                // 4.
                MatchCollection buttons = Regex.Matches(host.Execute("screen"), @"button \[(\d+),(\d+),(\d+),(\d+)\]");
                // Unless the paid box is wanted, the last button listed is the one tapped.
                int pick = buttons.Count - 1;
                // Three buttons is the paid-box offer, whose second button pays; more than three
                // is its confirmation, where the next to last is yes. openPaidBox is cleared after
                // yes so the later screens fall back to the last button.
                if (openPaidBox && buttons.Count == 3)
                    pick = 1;		// pay, back
                else if (openPaidBox && buttons.Count > 3)
                {
                    pick = buttons.Count - 2;		// the paid box's items, yes, no
                    openPaidBox = false;
                }
                if (buttons.Count > 0)
                {
                    GroupCollection g = buttons[pick].Groups;
                    // Taps the rectangle's centre: a button at [100,200,80,40] gives "click 140
                    // 220".
                    host.Execute("click " + (int.Parse(g[1].Value) + int.Parse(g[3].Value) / 2) + " " + (int.Parse(g[2].Value) + int.Parse(g[4].Value) / 2));
                }
                else host.Execute("click 480 320");
            }
            host.Execute("frames 1");
        }
        // After leaving, the battle object is gone, the level is either the loading level or the
        // stage's end level, and the time scale is back to 1 after any pause.
        Assert.Null(BattleMain.findInstance);
        Assert.Contains(Application.loadedLevelName, new[] { "Rfo_chi_loading", Inventory.mainInstance.battleEndLevelName });
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>
    /// Plays a whole stage with attack taps and the paid box bought, then checks the clear, both
    /// reward boxes, the cash and the first general's exp.
    /// </summary>
    [Fact]
    public void A_stage_is_won_by_fighting_and_its_rewards_reach_the_inventory()
    {
        // The finally block puts back online mode and the time scale, which an offline start and
        // battle pauses change, so the next test starts from them.
        try
        {
            GameHost host = StartStage(401, out Inventory inv);
            StageInfo stage = inv.battleStageInfo;
            // Cash and the first general's exp are taken before the battle to compare with
            // afterwards.
            int cash = inv.cash, exp = inv.charAttribArray[0].exp;
            RunUntil(host, BattleMain.InterfaceState.WINNING, true);
            // Side 1 is the enemies' side here: winning needs none of them alive.
            Assert.DoesNotContain(Unit.livingUnits, u => u.sideId == 1);
            BattleMain battle = BattleMain.findInstance;
            Assert.True(battle.PlayerUnit.unitAttribComponent.CurHp > 0);
            // The report menu is kept in a local because FinishReport runs until the battle object
            // is gone.
            EndStageMenu report = battle.reportMenu;
            FinishReport(host, true);

            Assert.True(inv.isStageCleared(stage.stageId));
            Assert.True(report.baseBox.hasRewardItem);
            Assert.True(report.paidBox.hasRewardItem);
            // the stage's cash, five soldiers' cash and the roulette's, less the paid box
            Assert.True(inv.cash >= cash + stage.rewardCash + 5 * 5 - stage.paidBoxCash);
            Assert.True(inv.charAttribArray[0].exp > exp);
            // Engine.Errors is the run's error log; any entry with "Exception" in it fails the
            // test.
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }

    /// <summary>
    /// Lets a two-member team on stage 405 stand without attacking until every member is dead.
    /// </summary>
    [Fact]
    public void A_stage_is_lost_when_the_whole_team_falls()
    {
        try
        {
            GameHost host = StartStage(405, out Inventory inv, 2);
            RunUntil(host, BattleMain.InterfaceState.RUNNING, false);
            BattleMain battle = BattleMain.findInstance;
            Unit first = battle.PlayerUnit;
            // A larger budget of 20000 frames, since the team is only worn down by the enemies.
            RunUntil(host, BattleMain.InterfaceState.LOSING, false, 20000);
            // More than one member shows that the loss came only after a second member had fought
            // too.
            Assert.True(battle.TeamUnits.Count > 1);
            Assert.All(battle.TeamUnits, u => Assert.True(u.unitAttribComponent.IsDead));
            Assert.NotSame(first, battle.PlayerUnit);		// the next member took over before the team fell
            FinishReport(host, false);
            Assert.False(inv.isStageCleared(405));
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }

    /// <summary>
    /// Switches the hero with a team button, then pauses and retires, which ends the stage as a
    /// loss without a clear.
    /// </summary>
    [Fact]
    public void A_team_members_button_switches_the_hero_and_retiring_from_the_pause_loses_the_stage()
    {
        try
        {
            GameHost host = StartStage(401, out Inventory inv);
            RunUntil(host, BattleMain.InterfaceState.RUNNING, false);
            BattleMain battle = BattleMain.findInstance;
            Unit first = battle.PlayerUnit;
            host.Execute("click 52 232");		// the second member's button
            host.Execute("frames 2");
            // The second member's button makes TeamUnits[1] the controlled unit.
            Assert.Same(battle.TeamUnits[1], battle.PlayerUnit);
            Assert.NotSame(first, battle.PlayerUnit);

            host.Execute("click 910 50");		// pause
            host.Execute("frames 2");
            Assert.Equal(BattleMain.InterfaceState.PAUSED, battle.State);
            // Pausing stops time by setting the time scale to zero.
            Assert.Equal(0, Time.timeScale);
            host.Execute("click 480 310");		// retire, then yes
            host.Execute("frames 2");
            // Retire asks first: the battle waits in CONFIRMING until yes.
            Assert.Equal(BattleMain.InterfaceState.CONFIRMING, battle.State);
            host.Execute("click 375 420");
            host.Execute("frames 2");
            // Yes goes straight to LOSING, the same end as a fallen team.
            Assert.Equal(BattleMain.InterfaceState.LOSING, battle.State);
            FinishReport(host, false);
            Assert.False(inv.isStageCleared(401));
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }

    /// <summary>
    /// The ids given go into inv.battleItemIds in order, so 4011 sits in the second slot and its
    /// HUD button spends one of it.
    /// </summary>
    [Fact]
    public void An_item_set_in_the_second_slot_is_offered_in_battle_and_used_from_its_button()
    {
        try
        {
            GameHost host = StartStage(401, out Inventory inv, battleItemIds: new[] { 4010, 4011, 0 });
            RunUntil(host, BattleMain.InterfaceState.RUNNING, false);
            // The count is read before the tap; the assertion right after the click expects the
            // tap alone to spend the item, with no frame run.
            int tea = inv.getItemQtyX(4011);
            host.Execute("click 270 320");		// the second item
            Assert.Equal(tea - 1, inv.getItemQtyX(4011));
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }

    // ---- the rules

    static Unit Spawn(string prefab, Vector3 pos, System.Action<Transform> setup)
    {
        // setup runs on the new instance before any engine step, so a unit's attributes are in
        // place before it first updates.
        Transform t = Object.Instantiate(Resources.Load<GameObject>(prefab).transform, pos, Quaternion.identity) as Transform;
        setup(t);
        return t.GetComponent<Unit>();
    }

    static Unit Hero(Vector3 pos)
    {
        // Character 1029 at level 1, with unique id "1".
        CharInfo info = Resources.Load<CharInfoRes>("info/charInfoRes").getCharInfo(1029);
        return Spawn("battle/units/guest", pos, t => t.GetComponent<CharAttribCPN>().charAttrib = new CharAttrib { charInfo = info, charUniqueId = "1", level = 1 });
    }

    static Unit Soldier(Vector3 pos)
    {
        return Spawn("battle/units/npc", pos, t => t.GetComponent<NPCAttribCPN>().npcInfo = Resources.Load<NPCInfo>("battle/npc/soldier"));
    }

    /// <summary>
    /// Hits one soldier with a fixed attack until it dies, checking each blow's amount and flags,
    /// then checks a skill blow and the cases that take no damage.
    /// </summary>
    [Fact]
    public void Damage_is_twice_the_attack_less_the_defence_doubled_on_a_critical_hit_and_kills_at_zero_hp()
    {
        // A fresh engine state and seed 7 make the soldier's defence, hp and the critical rolls
        // the same each run.
        Engine.Reset(HostTests.NewDataFolder());
        Random.seed = 7;
        // The soldier stands one unit ahead of the hero on z.
        Unit hero = Hero(Vector3.zero), soldier = Soldier(new Vector3(0, 0, 1));
        // One step before the target's attributes are read.
        Engine.Step();
        UnitAttribCPN target = soldier.unitAttribComponent;
        int def = target.CurAttrib.phyDef, hp = target.CurHp;
        var attack = new UnitBattleAttrib { phyAtk = 20, critical = 0 };

        int criticals = 0;
        while (!target.IsDead)
        {
            int before = target.CurHp;
            // 100 is the percent applied to the attack and the two zeros add nothing, as the skill
            // blow below with 150 and 5 shows.
            DamageResult result = target.sufferAttackDamage(hero, DamageType.PHY_MELEE, attack, 100, 0, 0);
            // The low 24 bits carry the damage amount; the bits above carry flags such as HIT,
            // CRITICAL and KILL.
            int amount = (int)result & 0xFFFFFF;
            bool critical = (result & DamageResult.CRITICAL) != 0;
            Assert.NotEqual(DamageResult.NOEFFECT, result & DamageResult.HIT);
            // Twice the attack less the defence: with a defence of 8 a blow is 40 - 8 = 32, or 64
            // on a critical.
            Assert.Equal((20 * 2 - def) * (critical ? 2 : 1), amount);
            Assert.Equal(target.IsDead, (result & DamageResult.KILL) != 0);
            // A killing blow leaves hp at 0, not below; any other blow takes exactly the amount
            // off.
            Assert.Equal(target.IsDead ? 0 : before - amount, target.CurHp);
            if (critical) criticals++;
        }
        Assert.True(criticals <= 1);		// a critical chance of 1% at least
        // A dead target takes nothing more.
        Assert.Equal(DamageResult.NOEFFECT, target.sufferAttackDamage(hero, DamageType.PHY_MELEE, attack, 100, 0, 0));
        Assert.Equal(10, hero.unitAttribComponent.GainedExp);		// the soldier's exp goes to its killer

        // a skill's percent and added attack; the same side and a protected unit take no damage
        Unit other = Soldier(new Vector3(3, 0, 0));
        Engine.Step();
        // Integer maths: 20 * 150 / 100 = 30, plus 5 is 35, doubled 70, less the defence; a
        // defence of 8 gives 62.
        int skillHit = (20 * 150 / 100 + 5) * 2 - other.unitAttribComponent.CurAttrib.phyDef;
        DamageResult skillResult = other.unitAttribComponent.sufferAttackDamage(hero, DamageType.PHY_MELEE, new UnitBattleAttrib { phyAtk = 20 }, 150, 5, 0);
        Assert.Equal(skillHit * ((skillResult & DamageResult.CRITICAL) != 0 ? 2 : 1), (int)skillResult & 0xFFFFFF);
        // A soldier attacking a soldier is the same side, so no damage; the hero's side can hurt
        // it until it is protected below.
        Assert.False(other.canSufferDamage(soldier, soldier.sideId));
        Assert.True(other.canSufferDamage(hero, hero.sideId));
        other.addProtectFurtherDamage(1f);
        Assert.False(other.canSufferDamage(hero, hero.sideId));
    }

    /// <summary>
    /// Checks that a skill is refused without 100 mp, takes its cost and starts its cooldown when
    /// paid, is refused while cooling, then comes back; and that a dash step spends dash points and
    /// moves the hero.
    /// </summary>
    [Fact]
    public void A_skill_needs_its_mp_and_waits_out_its_cooldown()
    {
        Engine.Reset(HostTests.NewDataFolder());
        Unit hero = Hero(Vector3.zero);
        // With the AI off the hero acts only on the actions set here.
        hero.GetComponent<UnitAI>().enabled = false;
        Engine.Step();
        SkillInfo skill = hero.unitAttribComponent.getCharInfo().skillAttacks[0];
        Assert.Equal(100, skill.mpCost);

        // The hero starts below the skill's 100 mp.
        Assert.False(hero.canPaySkillCost(ActionEnum.SKILL_ATTACK, skill, 0));
        hero.setPendingAction(ActionEnum.SKILL_ATTACK, skill, 0f, 0);
        Engine.Step();
        Assert.Equal(ActionEnum.IDLE, hero.LatestActionEnum);		// not enough mp: nothing happens

        // 150 mp is enough; the skill leaves 150 - 100 = 50.
        hero.unitAttribComponent.CurMp = 150;
        Assert.True(hero.canPaySkillCost(ActionEnum.SKILL_ATTACK, skill, 0));
        hero.setPendingAction(ActionEnum.SKILL_ATTACK, skill, 0f, 0);
        Engine.Step();
        Assert.Equal(ActionEnum.SKILL_ATTACK, hero.LatestActionEnum);
        Assert.Equal(50, hero.unitAttribComponent.CurMp);
        // Right after use the remaining time is the full cooldown, compared to one decimal place.
        Assert.Equal(skill.skillCoolDown, hero.unitAttribComponent.getRemainUseSkillTime(0, skill), 1);

        hero.unitAttribComponent.CurMp = 150;
        Assert.False(hero.canPaySkillCost(ActionEnum.SKILL_ATTACK, skill, 0));		// cooling down
        // Steps enough for the cooldown plus one: a 3 s cooldown at a 0.02 s step is 150 steps,
        // run as 151.
        Engine.Run(Mathf.CeilToInt(skill.skillCoolDown / Time.fixedDeltaTime) + 1);
        Assert.Equal(0f, hero.unitAttribComponent.getRemainUseSkillTime(0, skill));
        Assert.True(hero.canPaySkillCost(ActionEnum.SKILL_ATTACK, skill, 0));

        // the dash step costs a dash point; they come back one a second
        SkillInfo step = hero.unitControllerComponent.stepSkillInfo;
        int sp = hero.unitAttribComponent.CurSp;
        // A heading of 90 degrees sends the step towards +x, which the position check below relies
        // on.
        hero.setPendingAction(ActionEnum.DASH_STEP, step, 90f, 0);
        Engine.Step();
        Assert.Equal(ActionEnum.DASH_STEP, hero.LatestActionEnum);
        Assert.Equal(sp - step.dashPtCost, hero.unitAttribComponent.CurSp);
        Engine.Run(20);
        Assert.True(hero.transform.position.x > 3f);		// the step's locomotion carried the hero sideways
    }

    /// <summary>
    /// Builds a spawner with one spawn point under its root and a two-wave programme, kills each
    /// wave by hand and counts the last-enemy events.
    /// </summary>
    [Fact]
    public void The_spawner_reports_the_last_enemy_only_once_its_programme_spawned_everything_and_all_died()
    {
        Engine.Reset(HostTests.NewDataFolder());
        var root = new GameObject("EnemySpawnRoot");
        var point = new GameObject("SpawnPoint");
        point.transform.parent = root.transform;
        point.transform.position = new Vector3(0, 0, 10);
        // The spawn point is a child of the root object that carries the spawner.
        point.AddComponent<EnemySpawnPoint>();
        EnemySpawner spawner = root.AddComponent<EnemySpawner>();
        spawner.spawnProgramme = Resources.Load<EnemySpawnProgramme>("battle/programmes/stage401");	// 2 soldiers at 0 s, 3 at 5 s
        spawner.npcUnitPrefab = Resources.Load<GameObject>("battle/units/npc").transform;
        int reported = 0;
        // Counts the event firings, so one event is one increment.
        spawner.lastUnitDieEvent += () => reported++;

        // 30 steps bring in the first wave only.
        Engine.Run(30);
        Assert.Equal(2, spawner.AliveHeadCount);
        // The loop runs over a copy, so it stays valid even if dying units leave livingUnits;
        // setDead(null) kills with no killer.
        foreach (Unit u in Unit.livingUnits.ToList()) u.unitAttribComponent.setDead(null);
        Engine.Run(30);
        Assert.Equal(0, reported);		// the second wave is still to come
        // 150 more steps reach the second wave's time.
        Engine.Run(150);
        Assert.Equal(3, spawner.AliveHeadCount);
        foreach (Unit u in Unit.livingUnits.ToList()) u.unitAttribComponent.setDead(null);
        // A few steps after the last death are enough for the event.
        Engine.Run(5);
        Assert.Equal(1, reported);
        // The event fires once: 100 more steps leave the count at 1.
        Engine.Run(100);
        Assert.Equal(1, reported);
        Assert.DoesNotContain(Object.FindObjectsOfType(typeof(Unit)).Cast<Unit>(), u => u.sideId == 1);	// the bodies went away
    }

    /// <summary>
    /// Marks the stage as cleared first, so the win is a replay and the report holds the replay
    /// rewards.
    /// </summary>
    [Fact]
    public void A_replayed_stage_reports_its_replay_rewards()
    {
        try
        {
            GameHost host = StartStage(401, out Inventory inv);
            StageInfo stage = inv.battleStageInfo;
            inv.updateStageProgress(stage.stageId, true, true, 60, 5, 3);
            Assert.True(inv.isStageCleared(stage.stageId));
            // Stops at the report screen, before FinishReport, so the amounts can be read.
            RunUntil(host, BattleMain.InterfaceState.WIN_REPORT, true);
            EndStageMenu report = BattleMain.findInstance.reportMenu;
            // Five soldiers at 5 cash each plus the stage's replay cash.
            Assert.Equal(5 * 5 + stage.replayRewardCash, report.cashToAdd);
            // Five soldiers at 1 fame each plus the stage's replay fame.
            Assert.Equal(5 * 1 + stage.replayRewardFame, report.fameToAdd);
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }

    // ---- the battle lessons (TutorBattle of the battle HUD), the floor's chests, the off-screen enemy marks

    static string Lesson(int textId) { return "\"" + BattleMain.textResInstance.defLang[17][textId] + "\""; }

    // The screen with the lesson dialog's wrapped lines joined again.
    static string LessonScreen(GameHost host) { return host.Execute("screen").Replace("\\n", " "); }

    // Runs (tapping attack if told to) until a lesson stops the time; a lesson takes taps after half a second.
    static void RunUntilLesson(GameHost host, bool attack)
    {
        // Up to 300 passes of 8 frames; a lesson is found by the time scale dropping to zero.
        for (int i = 0; i < 300 && Time.timeScale > 0; i++)
        {
            if (attack) host.Execute("click " + ATTACK_X + " " + ATTACK_Y);
            host.Execute("frames 8");
        }
        Assert.Equal(0f, Time.timeScale);
        // The 15 frames wait out the half second before the lesson accepts taps.
        host.Execute("frames 15");
    }

    /// <summary>
    /// A new player's first stage: each lesson in turn, what it allows, the flag it sets, and the
    /// flags surviving a restart.
    /// </summary>
    [Fact]
    public void A_new_players_first_stage_runs_the_battle_lessons_and_keeps_their_flags()
    {
        try
        {
            // lessonsTaken false clears every lesson flag so TutorBattle starts from the first
            // lesson.
            GameHost host = StartStage(401, out Inventory inv, 3, false);
            RunUntil(host, BattleMain.InterfaceState.RUNNING, false);
            BattleMain battle = BattleMain.findInstance;
            // The same array the inventory holds, so flags set during the battle show through it.
            bool[] flags = inv.tutorFlags;

            // moving: only the joystick (and pause) work, the enemies wait; held 3 s it leads to attacking, then dashing
            Assert.Contains(Lesson(4), LessonScreen(host));
            // The flag is set as soon as the lesson shows, not when it ends.
            Assert.True(flags[(int)Inventory.TutorLesson.BASIC_CONTROL]);
            // Only pause and the joystick are enabled during the first lesson.
            Assert.Equal(BattleMain.InputControls.PAUSE | BattleMain.InputControls.JOYSTICK, battle.EnabledInputControls);
            Assert.False(battle.enemySpawnerRoot.enabled);
            // The joystick held at (180, 520) for 100 frames, then let go.
            Input.Queue(new Input.Action { kind = Input.ActionKind.PointerDown, point = new Vector2(180, 520) });
            host.Execute("frames 100");
            Input.Queue(new Input.Action { kind = Input.ActionKind.PointerUp, point = new Vector2(180, 520) });
            host.Execute("frames 20");
            Assert.Contains(Lesson(5), LessonScreen(host));
            host.Execute("click " + ATTACK_X + " " + ATTACK_Y);
            host.Execute("frames 30");
            Assert.Contains(Lesson(11), LessonScreen(host));
            host.Execute("click 870 410");		// dash
            host.Execute("frames 30");

            // the supporter's skill next (the team has one): the time stops until a tap
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains(Lesson(7), LessonScreen(host));
            Assert.True(flags[(int)Inventory.TutorLesson.SUPPORTER_SKILL]);
            // The tap dismisses the lesson, and time and the enemy spawner start again.
            host.Execute("click 480 400");
            Assert.Equal(1f, Time.timeScale);
            Assert.True(battle.enemySpawnerRoot.enabled);
            Assert.DoesNotContain(Lesson(7), LessonScreen(host));

            // the hero's skill once the mp pays for it, the battle item once hurt
            RunUntilLesson(host, true);
            Assert.Contains(Lesson(6), LessonScreen(host));
            Assert.True(flags[(int)Inventory.TutorLesson.CHAR_SKILL]);
            host.Execute("click 480 400");
            // No attack taps this time, so the enemies hurt the team and the item lesson comes up.
            RunUntilLesson(host, false);
            Assert.Contains(Lesson(10), LessonScreen(host));
            Assert.True(flags[(int)Inventory.TutorLesson.USE_BATTLE_ITEM]);
            host.Execute("click 480 400");
            // Dismissing lesson 10 brings up lesson 9, which the item's own button answers.
            Assert.Contains(Lesson(9), LessonScreen(host));
            int food = inv.getItemQtyX(4010);
            host.Execute("click 200 320");		// the item
            Assert.Equal(food - 1, inv.getItemQtyX(4010));
            Assert.Equal(1f, Time.timeScale);
            // Once the item is used the time runs again and every control is enabled.
            Assert.Equal(BattleMain.InputControls.ALL, battle.EnabledInputControls);
            host.Execute("frames 2");
            // The lesson script turns itself off when none is left.
            Assert.False(((TutorBattle)Object.FindObjectOfType(typeof(TutorBattle))).enabled);		// no lesson left

            // the flags were saved: the next start of the game has them
            new GameHost(new[] { "--offline", "--data", Application.persistentDataPath });
            // The new host started on the same data path reads the saved game, so these flags come
            // from disk.
            flags = Inventory.mainInstance.tutorFlags;
            Assert.True(flags[(int)Inventory.TutorLesson.BASIC_CONTROL] && flags[(int)Inventory.TutorLesson.CHAR_SKILL]
                && flags[(int)Inventory.TutorLesson.SUPPORTER_SKILL] && flags[(int)Inventory.TutorLesson.USE_BATTLE_ITEM]);
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }

    /// <summary>
    /// Uses the food item signed in to a server and checks the count in the inventory, on the HUD
    /// and after a new sign-in.
    /// </summary>
    [Fact]
    public void A_battle_item_used_online_is_one_fewer_on_screen_and_on_the_server()
    {
        // The server starts before the try so the finally block can always stop it.
        var server = HostTests.StartServer();
        try
        {
            GameHost host = StartStage(401, out Inventory inv, server: server.Url);
            RunUntil(host, BattleMain.InterfaceState.RUNNING, false);
            BattleMain battle = BattleMain.findInstance;
            // Up to 300 passes of 10 frames until some team member is below full hp, so the food
            // has something to heal.
            for (int i = 0; i < 300 && battle.TeamUnits.All(u => u.unitAttribComponent.CurHp == u.unitAttribComponent.CurAttrib.hpMax); i++)
                host.Execute("frames 10");		// till someone is hurt: the food heals
            int food = inv.getItemQtyX(4010);
            host.Execute("click 200 320");		// the item
            // "wait" lets the item use reach the server before the counts are read.
            host.Execute("wait");
            Assert.Equal(food - 1, inv.getItemQtyX(4010));
            Assert.Contains("guitext [210,330,8,18] \"" + (food - 1) + "\"", host.Execute("screen"));		// the item's count on the HUD

            // Signing in again reloads the inventory from the server, so the count checked next is
            // the server's.
            VersusTests.GameLogin(host, server.Url, "huanggai");
            Assert.Equal(food - 1, Inventory.mainInstance.getItemQtyX(4010));
        }
        finally { server.Stop(); Time.timeScale = 1; }
    }

    /// <summary>
    /// Waits for the chest the second wave drops, steers the hero onto it with the joystick and
    /// checks it is gone and the food count rose.
    /// </summary>
    [Fact]
    public void The_chest_a_stage_drops_is_picked_up_by_walking_onto_it_and_its_item_reaches_the_inventory()
    {
        try
        {
            GameHost host = StartStage(401, out Inventory inv);
            RunUntil(host, BattleMain.InterfaceState.RUNNING, false);
            ItemOnFloor chest = null;
            for (int i = 0; i < 300 && chest == null; i++)		// the second wave brings it
            {
                host.Execute("frames 1");
                chest = (ItemOnFloor)Object.FindObjectOfType(typeof(ItemOnFloor));
            }
            Assert.NotNull(chest);
            Assert.Equal(4010, chest.prizeItemInfo.itemId);
            int food = inv.getItemQtyX(4010);

            // the joystick held towards the chest until the hero stands on it
            Unit hero = BattleMain.findInstance.PlayerUnit;
            // The joystick's rest point is (120, 520); the moves below are offsets from it.
            Input.Queue(new Input.Action { kind = Input.ActionKind.PointerDown, point = new Vector2(120, 520) });
            for (int i = 0; i < 200 && chest != null; i++)
            {
                // The direction is flattened to the ground and normalised, then scaled to 60
                // pixels: screen y grows downwards, so +z subtracts. A chest straight ahead on +z
                // gives the point (120, 460).
                Vector3 to = chest.transform.position - hero.transform.position;
                to = new Vector3(to.x, 0, to.z).normalized;
                Input.Queue(new Input.Action { kind = Input.ActionKind.PointerMove, point = new Vector2(120 + to.x * 60, 520 - to.z * 60) });
                host.Execute("frames 5");
            }
            Input.Queue(new Input.Action { kind = Input.ActionKind.PointerUp, point = new Vector2(120, 520) });
            // Unity's == makes a destroyed chest equal null, which is how the loop above also
            // ends.
            Assert.True(chest == null);		// taken off the floor
            // Picking up this chest adds two of item 4010.
            Assert.Equal(food + 2, inv.getItemQtyX(4010));
            Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }

    /// <summary>
    /// A point is off screen when its viewport x or y falls outside 0 to 1.
    /// </summary>
    static bool OffScreen(Unit u)
    {
        Vector3 vp = Camera.main.WorldToViewportPoint(u.transform.position);
        return vp.x < 0 || vp.x > 1 || vp.y < 0 || vp.y > 1;
    }

    /// <summary>
    /// Checks that the one off-screen soldier has a mark on a screen edge in its direction, and
    /// that the mark goes once the soldier is in view.
    /// </summary>
    [Fact]
    public void An_enemy_off_screen_is_marked_at_the_screen_edge_towards_it_until_it_comes_into_view()
    {
        try
        {
            GameHost host = StartStage(401, out _);
            RunUntil(host, BattleMain.InterfaceState.RUNNING, false);
            host.Execute("frames 5");
            // Single requires exactly one of the first soldiers to be off screen.
            Unit enemy = Unit.livingUnits.Single(u => u.sideId == 1 && OffScreen(u));		// of the first two soldiers
            Vector3 vp = Camera.main.WorldToViewportPoint(enemy.transform.position);
            // Captures each radar mark's rectangle; x and y may be negative or fractional.
            MatchCollection marks = Regex.Matches(host.Execute("screen"), @"guitexture \[([-\d.]+),([-\d.]+),([\d.]+),([\d.]+)\] <radar_");
            Assert.Single(marks);
            // Invariant culture so the decimal point parses the same on any machine.
            float[] r = Enumerable.Range(1, 4).Select(i => float.Parse(marks[0].Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // The mark touches an edge to within half a pixel.
            Assert.True(r[0] <= 0.5f || r[0] + r[2] >= Screen.width - 0.5f || r[1] <= 0.5f || r[1] + r[3] >= Screen.height - 0.5f);		// on an edge
            // The mark's centre measured from the screen's centre, in GUI pixels where y grows
            // downwards.
            Vector2 toMark = new Vector2(r[0] + r[2] / 2 - Screen.width / 2, r[1] + r[3] / 2 - Screen.height / 2);
            // The enemy's viewport point turned into the same pixel offset; viewport y grows
            // upwards, hence 0.5 - vp.y.
            Vector2 toEnemy = new Vector2((vp.x - 0.5f) * Screen.width, (0.5f - vp.y) * Screen.height);
            // Atan2 of the cross and dot products is the signed angle between the two directions;
            // under 0.05 rad is about 3 degrees.
            float angle = Mathf.Atan2(toMark.x * toEnemy.y - toMark.y * toEnemy.x, Vector2.Dot(toMark, toEnemy));
            Assert.True(Mathf.Abs(angle) < 0.05f);		// the way to the enemy from the screen's middle

            // Up to 100 passes of 5 frames for the soldier to come into view.
            for (int i = 0; i < 100 && OffScreen(enemy); i++) host.Execute("frames 5");
            Assert.False(OffScreen(enemy));
            Assert.DoesNotContain("<radar_", host.Execute("screen"));
        }
        finally { GameConfig.OnlineMode = true; Time.timeScale = 1; }
    }
}
