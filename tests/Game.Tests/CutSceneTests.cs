/*
 * Drives the prologue cut scene through a GameHost's text commands and checks the screen dump,
 * Time.timeScale and the scene's end event. Attached builds a title-level host, answers the sound
 * page if it shows, attaches the scene and runs 40 frames so its first line is up; the first two
 * tests start from it. The third test starts from a camp whose tutor lesson is the prologue, then
 * starts a second host on the same data folder to check what was saved. CutSceneConnectionTests
 * sends the game service's init and login commands while the scene is attached and follows the
 * dialog they raise back to the title.
 */
using UnityEngine;
using Xunit;

// The prologue cut scene (CutSceneProgramme1), attached in the title level with its own objects, and in a level of its own
// before a new player's first stage.
public class CutSceneTests
{
    /// <summary>
    /// Returns a host whose scene has had 40 frames to show its first line, so a test can read the
    /// opening screen at once.
    /// </summary>
    static GameHost Attached()
    {
        var host = new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        host.Execute("wait");
        // The press answers "ok" only when the sound page is up, and the wait after it runs only
        // in that case.
        if (host.Execute("press soundPage btnOpen") == "ok") host.Execute("wait");
        Assert.Equal("ok", host.Execute("attach CutSceneProgramme1"));
        host.Execute("frames 40");
        return host;
    }

    [Fact]
    public void The_prologue_plays_its_lines_with_portraits_and_ends_in_the_loading_dialog()
    {
        GameHost host = Attached();
        int ended = 0;
        // cutSceneEndEvent is static, so the handler is added on the class and not on the attached
        // instance; ended counts how often it fired.
        CutSceneProgramme.cutSceneEndEvent += () => ended++;
        string screen = host.Execute("screen");
        Assert.Contains("<protrait_hero>", screen);
        Assert.Contains("\"Bandits ahead! Follow me, men!\"", screen);

        host.Execute("click 480 100");                // tap: the fight plays, a hold runs it five times as fast
        Assert.DoesNotContain("Bandits ahead!", host.Execute("screen"));
        // This second click is the hold, so timeScale reads 5 until the clip's event moves the
        // scene on.
        host.Execute("click 480 100");
        Assert.Equal(5f, Time.timeScale);
        host.Execute("frames 40");                    // the clip's event at 4 s moves on
        screen = host.Execute("screen");
        // Moving on to the next line puts timeScale back to 1, so the fast speed lasts only for
        // the fight.
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains("<protrait_mob>", screen);
        Assert.Contains("\"Who dares to get in our way? Get them!\"", screen);

        host.Execute("click 480 100");
        Assert.Contains("\"Your raids end here!\"", host.Execute("screen"));
        // The end event has not fired while the last line still shows; it fires on the click that
        // clears that line.
        Assert.Equal(0, ended);
        host.Execute("click 480 100");
        screen = host.Execute("screen");
        Assert.DoesNotContain("Your raids end here!", screen);
        // The loading dialog (Popup text 11) takes the last line's place, has no yes button, and
        // by now the end event has fired exactly once.
        Assert.Contains("\"" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 11) + "\"", screen);
        Assert.DoesNotContain("<btn_yes>", screen);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void Escape_asks_to_leave_pausing_the_scene_no_goes_on_and_yes_quits()
    {
        GameHost host = Attached();
        // Escape opens the leave dialog (Popup text 50) and sets timeScale to 0, so the scene
        // stands still behind it.
        host.Execute("key Escape");
        string screen = host.Execute("screen");
        Assert.Contains("\"" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 50) + "\"", screen);
        Assert.Equal(0f, Time.timeScale);

        host.Execute("click 575 410");                // No
        Assert.DoesNotContain("<btn_no>", host.Execute("screen"));
        Assert.Equal(1f, Time.timeScale);
        // No only closes the dialog: timeScale is back to 1 and no quit has been asked for.
        Assert.False(Engine.QuitRequested);

        host.Execute("key Escape");
        // A second Escape opens the dialog again, and Yes at 385,410 sets Engine.QuitRequested.
        host.Execute("click 385 410");                // Yes
        Assert.True(Engine.QuitRequested);
    }

    /// <summary>
    /// Goes from the camp menu to the stage list and starts the first stage; the wait between the
    /// two ZhengTao presses lets the host finish that step first.
    /// </summary>
    static void StartStage(GameHost host)
    {
        foreach (string c in new[] { "press menu btnMain", "press mainB btnZhengTao", "wait", "press zhengTaoA btnZhengTao" }) host.Execute(c);
    }

    [Fact]
    public void A_new_players_first_stage_starts_with_the_prologue_whose_end_loads_it_and_the_next_stage_goes_straight_to_battle()
    {
        // The camp's tutor lesson is PROLOGUE, and that is what sends the first stage through
        // Rfo_chi_prologue.
        GameHost host = TutorTests.Camp(null, Inventory.TutorLesson.PROLOGUE);
        StartStage(host);
        Assert.Equal("Rfo_chi_prologue", host.Execute("level"));
        host.Execute("frames 40");
        Assert.Contains("\"Bandits ahead! Follow me, men!\"", host.Execute("screen"));
        // Clicks through the lines at most 10 times and stops as soon as the level changes, so the
        // loop ends even if the scene never does.
        for (int i = 0; i < 10 && host.Execute("level") == "Rfo_chi_prologue"; i++)
        {
            host.Execute("click 480 100");
            host.Execute("frames 40");
        }
        Assert.Equal("Rfo_chi_battle01", host.Execute("level"));
        // The prologue's end loads the battle level with stage 401 set in battleStageInfo.
        Assert.Equal(401, Inventory.mainInstance.battleStageInfo.stageId);

        // the flag was saved: the game's next start goes from ZhengTao straight to the battle
        host = new GameHost(new[] { "--offline", "--data", Application.persistentDataPath });
        host.Execute("press soundPage btnOpen");
        host.Execute("press startPage btnPressToStart");
        host.Execute("wait");
        StartStage(host);
        Assert.Equal("Rfo_chi_battle01", host.Execute("level"));
        Assert.Empty(Engine.Errors);
    }
}

public class CutSceneConnectionTests
{
    [Fact]
    public void A_command_without_a_login_stops_the_scene_yes_tries_again_and_escape_goes_back_to_the_title()
    {
        var host = new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        host.Execute("wait");
        if (host.Execute("press soundPage btnOpen") == "ok") host.Execute("wait");
        host.Execute("attach CutSceneProgramme1");
        // The scene is attached without Attached's 40 frames, and the commands go straight to
        // GameConnectionEvent: init first, then login after a wait.
        GameConnectionEvent.Instance.excuteCmd(new GameConnectionInitCmd { _gameIdentifier = GameConfig.GameIdentifier, _gameVersionCode = GameConfig.GameVersionCode });
        host.Execute("wait");
        GameConnectionEvent.Instance.excuteCmd(new GameConnectionLoginCmd { _bypassId = 1 });
        host.Execute("frames 2");
        string screen = host.Execute("screen");
        // The dialog text is matched with its exact rect, so a change of layout also fails this
        // check.
        Assert.Contains("guitext [259.2,224,240,26] \"" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5) + "\"", screen);
        Assert.Contains("<btn_yes>", screen);
        Assert.Equal(0f, Time.timeScale);

        host.Execute("click 385 410");                // Yes: the command is sent again, and asks again
        Assert.Contains("<btn_yes>", host.Execute("screen"));
        Assert.Equal(0f, Time.timeScale);

        host.Execute("key Escape");                   // log in again, from the title
        host.Execute("wait");
        Assert.Equal(1f, Time.timeScale);
        // Going back to the title removes the scene object and sets timeScale back to 1.
        Assert.Null(Object.FindObjectOfType<CutSceneProgramme>());
        Assert.Equal("Rfo_chi_begin", host.Execute("level"));
    }
}
