/*
 * Checks the developer tools by attaching each one to a title-level host, and checks
 * TestPhpSerializer's serializer directly. TestPhpSerializer writes to Console.Error, so the first
 * test swaps in a StringWriter for the attach and puts the old writer back in finally. The
 * attached tests then work each tool through clicks and the screen dump: guiTest's queue of game
 * service commands, AnimationViewer's play and pause, SpeedMeter's speed reading and
 * captureScreenshot's removal. UnitPreviewerTests reaches the 3D preview from the camp with every
 * tutor flag set and drags across it.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DevToolsTests
{
    [Fact]
    public void TestPhpSerializer_attached_prints_its_list_in_php_form_and_reads_it_back()
    {
        var host = new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        TextWriter old = Console.Error;
        var log = new StringWriter();
        // Errors is cleared before the attach, so the Empty check below counts only what happens
        // during it.
        Engine.Errors.Clear();
        Console.SetError(log);
        try { Assert.Equal("ok", host.Execute("attach TestPhpSerializer")); }
        finally { Console.SetError(old); }
        string text = log.ToString();
        // The expected text is the three-item list in PHP serialize form, with the A object
        // embedded as a C: entry holding its own Serialize output.
        Assert.Contains("a:3:{i:0;C:19:\"TestPhpSerializer_A\":54:{a:5:{i:0;i:1;i:1;d:2;i:2;b:1;i:3;s:1:\"d\";i:4;S:1:\"e\";}}i:1;s:1:\"b\";i:2;s:1:\"c\";}", text);
        // TestPhpSerializer+A is the runtime name of the nested type, and it shows up when the
        // list is read back.
        Assert.Contains("TestPhpSerializer+A", text);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void A_serializable_object_comes_back_with_its_values()
    {
        // Every field gets a value other than its default, including non-ASCII text and a char, so
        // a field lost on the way would show in the tuple below.
        var a = new TestPhpSerializer.A { a = 7, b = 1.5f, c = false, d = "三國", e = 'y' };
        var back = new TestPhpSerializer.A();
        back.UnSerialize(a.Serialize());
        Assert.Equal((7, 1.5f, false, "三國", 'y'), (back.a, back.b, back.c, back.d, back.e));
    }
}

public class DevToolsAttachedTests
{
    /// <summary>
    /// Returns a host past the sound page with nothing attached yet.
    /// </summary>
    static GameHost Title()
    {
        var host = new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        host.Execute("wait");
        if (host.Execute("press soundPage btnOpen") == "ok") host.Execute("wait");
        return host;
    }

    [Fact]
    public void guiTest_queues_game_service_commands_and_shows_their_answers_while_the_login_dialog_is_hidden()
    {
        GameHost host = Title();
        Assert.Equal("ok", host.Execute("attach guiTest"));
        Assert.Contains("button [0,50,200,50] \"report ach\"", host.Execute("screen"));

        host.Execute("click 100 75");                             // report ach: waits while the login dialog shows
        host.Execute("frames 120");
        Assert.DoesNotContain("reportAchievement", host.Execute("screen"));

        host.Execute("click 100 25");                             // show, then hide the login dialog
        host.Execute("click 100 25");
        host.Execute("frames 120");
        // Once the dialog is hidden, the queued command runs and its answer line appears on
        // screen.
        Assert.Contains("\"Unity: reportAchievement {True} {0 }\"", host.Execute("screen"));
        host.Execute("click 310 75");                             // ach list
        host.Execute("frames 120");
        Assert.Contains("\"com.albelix.test.ach1\"", host.Execute("screen"));
        host.Execute("click 520 75");                             // report play pt, then get game pt
        host.Execute("click 100 125");
        // Two commands are queued back to back, and 240 frames give both time to answer before the
        // screen is read.
        host.Execute("frames 240");
        Assert.Contains("\"Unity: getGamePoint {True} {0, 1 }\"", host.Execute("screen"));
    }

    [Fact]
    public void AnimationViewer_plays_pauses_and_shows_the_clip_time()
    {
        GameHost host = Title();
        Assert.Equal("ok", host.Execute("attach AnimationViewer"));
        // The label shows current time over clip length, 0.000/4.000 before Play.
        Assert.Contains("\"0.000/4.000\"", host.Execute("screen"));
        host.Execute("click 40 125");                             // Play
        host.Execute("frames 30");
        host.Execute("click 120 125");                            // Pause
        string time = host.Execute("screen");
        host.Execute("frames 30");
        // Pausing freezes the time: the screen after 30 more frames is the same as the one taken
        // at the pause.
        Assert.Equal(time, host.Execute("screen"));
        Assert.DoesNotContain("\"0.000/4.000\"", time);
        // 30 frames of play leave the time between 1 and 2 seconds.
        Assert.Matches("\"1\\.[0-9]{3}/4\\.000\"", time);
    }

    [Fact]
    public void SpeedMeter_measures_the_speed_of_its_object_and_captureScreenshot_leaves_at_once()
    {
        Title().Execute("attach SpeedMeter");
        GameObject go = GameObject.Find("SpeedMeter");
        // The object moves 5 units in one frame (a 3-4-5 triangle), so speed1 should read 5 /
        // deltaTime, e.g. 300 at 1/60 s.
        go.transform.localPosition = new Vector3(3, 4, 0);
        Engine.Run(1);
        var meter = go.GetComponent<SpeedMeter>();
        Assert.Equal(5f / Time.deltaTime, meter.speed1, 2);

        // A separate host is built just for this tool, and its object is already gone right after
        // the attach.
        new GameHost(new[] { "--data", HostTests.NewDataFolder() }).Execute("attach captureScreenshot");
        Assert.Null(GameObject.Find("captureScreenshot"));
    }
}

public class UnitPreviewerTests
{
    [Fact]
    public void Dragging_over_the_3D_general_turns_the_view_round_him()
    {
        var host = new GameHost(new[] { "--offline", "--data", HostTests.NewDataFolder() });
        Inventory.mainInstance.playerName = "Tester";
        // Every tutor flag is set and saved before the start press, so the camp starts with all
        // lessons done.
        for (int i = 0; i < Inventory.mainInstance.tutorFlags.Length; i++) Inventory.mainInstance.tutorFlags[i] = true;
        Inventory.mainInstance.saveGame();
        host.Execute("press soundPage btnOpen");
        host.Execute("press startPage btnPressToStart");
        host.Execute("wait");
        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengRadB btnCg3D");
        host.Execute("frames 10");
        GUIMain.GUIComponentGroup g = GUIMain.Instance.getGUIComponentGroup("buZhengA");
        Rect r = GUIMain.Instance.getGUIComponent(g, "unitPreview")._rect;
        // The component rect is relative to its group, so the group's origin is added to get the
        // preview's centre on screen.
        float x = g._groupRect.x + r.center.x, y = g._groupRect.y + r.center.y;
        Transform view = UnityEngine.Object.FindObjectOfType<UnitPreviewer>().transform;
        Vector3 before = view.eulerAngles;

        // InvariantCulture keeps a decimal point in the coordinates whatever the machine's culture
        // is.
        host.Execute(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", x, y, x + 50, y + 25));
        // A drag of 50 across turns the yaw by 20, 0.4 degree per pixel, and Mathf.Repeat wraps
        // the expected value into 0 to 360; the pitch ends at 10.
        Assert.Equal(Mathf.Repeat(before.y + 20, 360), view.eulerAngles.y, 2);
        Assert.Equal(10f, view.eulerAngles.x, 2);
    }
}
