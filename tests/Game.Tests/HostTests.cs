/*
 * Drives the game through GameHost, which takes text commands and answers each with a string, and
 * supplies helpers that the other test classes share. StartServer gives a GameServer.Server on a
 * free loopback port, and NewDataFolder gives each host its own empty save folder. The tests check
 * the title level, check that Main keeps reading standard input after a bad command, check a
 * button remap kept in PlayerPrefs, and check that an offline login is saved so a second host on
 * the same folder starts in the camp.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HostTests
{
    // the server stand-in started on a free port of 127.0.0.1
    internal static GameServer.Server StartServer()
    {
        // Port 0 lets the OS pick a free port, and the listener is stopped at once so the server
        // can bind that same number.
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        var server = new GameServer.Server();
        server.Start(port);
        return server;
    }

    internal static string NewDataFolder()
    {
        // A GUID in N form (32 hex digits) makes the folder name unique, so no host reads saves
        // left by another test.
        string d = Path.Combine(Path.GetTempPath(), "tk-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    [Fact]
    public void Host_starts_on_the_title_level_and_answers_its_commands()
    {
        // Execute returns each command's answer as a string: level gives the level name, and the
        // screen dump starts with it.
        var host = new GameHost(new[] { "--data", NewDataFolder() });
        Assert.Equal("Rfo_chi_begin", host.Execute("level"));
        Assert.StartsWith("level Rfo_chi_begin", host.Execute("screen"));
        Assert.Equal("bye", host.Execute("quit"));
    }

    [Fact]
    public void A_command_with_a_bad_argument_is_answered_and_the_host_reads_on()
    {
        TextReader stdin = System.Console.In;
        TextWriter stdout = System.Console.Out;
        var answers = new StringWriter();
        // Each input line is one command, and Main must go on after the bad argument to frames and
        // answer the two commands after it.
        System.Console.SetIn(new StringReader("frames many\nlevel\nquit\n"));
        System.Console.SetOut(answers);
        // Console is process-wide, so the real streams are put back even if Main throws.
        try { GameHost.Main(new[] { "--data", NewDataFolder() }); }
        finally { System.Console.SetIn(stdin); System.Console.SetOut(stdout); }
        Assert.StartsWith("bad argument", answers.ToString());
        // Carriage returns are dropped so the check holds whichever line ending the writer uses.
        Assert.EndsWith("Rfo_chi_begin\nbye\n", answers.ToString().Replace("\r", ""));
    }

    [Fact]
    public void A_remapped_button_is_kept_in_player_prefs_and_read_through_its_new_key()
    {
        new GameHost(new[] { "--data", NewDataFolder() });
        InputMapper.setTranslateButton("Fire1", "Fire2");
        // The remap is stored as text under the InputMapper_button key in the form Fire1=(Fire2);.
        Assert.Contains("Fire1=(Fire2);", PlayerPrefs.GetString("InputMapper_button"));
        // A queued LeftAlt, read on the next Engine.Step, must count as Fire2 for
        // GetButton("Fire1") to be true through the remap.
        Input.QueueKey(KeyCode.LeftAlt);
        Engine.Step();
        Assert.True(InputMapper.GetButton("Fire1"));
        // Mapping Fire1 back to itself undoes the change in shared input state, so later tests see
        // the default.
        InputMapper.setTranslateButton("Fire1", "Fire1");
    }
}

public class OfflineStartTests
{
    [Fact]
    public void Offline_the_login_names_the_new_player_and_the_next_start_goes_straight_to_the_camp()
    {
        string data = HostTests.NewDataFolder();
        try
        {
            // After these offline runs, the finally sets the shared GameConfig.OnlineMode back to
            // true.
            var host = new GameHost(new[] { "--offline", "--data", data });
            host.Execute("press soundPage btnOpen");
            host.Execute("press startPage btnPressToStart");
            // A click at each point comes before each type: the name goes into the field at 272
            // and the password into the field at 342.
            host.Execute("click 480 272");
            host.Execute("type Zhaoyun");
            host.Execute("click 480 342");
            host.Execute("type secret");
            host.Execute("press login btnLogin");
            host.Wait();
            Assert.Equal("Rfo_chi_camp", host.Execute("level"));

            // A second host on the same folder finds the saved player and skips the login form.
            host = new GameHost(new[] { "--offline", "--data", data });
            host.Execute("press soundPage btnOpen");
            host.Execute("press startPage btnPressToStart");
            host.Wait();
            Assert.Equal("Rfo_chi_camp", host.Execute("level"));
            Assert.Contains("\"Zhaoyun\"", host.Screen());
        }
        finally { GameConfig.OnlineMode = true; }
    }
}
