/*
 * Registers and logs in fresh accounts against a GameServer.Server started for each test, then
 * reads the screen under each GameConfig.GameLangVersion. The realm names must show in simplified
 * or in traditional characters, and a nickname typed in traditional characters must be stored in
 * simplified form.
 */
using System;
using UnityEngine;
using Xunit;

// The realm names come from the server in simplified Chinese; GameLangTranslator shows them in the game's language.
public class LanguageTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own server, and Dispose
    /// stops it.
    /// </summary>
    readonly GameServer.Server _server = HostTests.StartServer();


    public void Dispose()
    {
        _server.Stop();
        // The language setting is static, so it is reset to simplified for whichever test runs
        // next.
        GameConfig.GameLangVersion = GameConfig.LangVersion.CHS;
    }

    // register and log in: the screen then lists the realms
    string RealmList(string username, string nickname = null)
    {
        return SignIn(username, nickname).Execute("screen");
    }

    GameHost SignIn(string username, string nickname)
    {
        var host = new GameHost(new[] { "--server", _server.Url, "--data", HostTests.NewDataFolder() });
        host.Execute("wait");
        // The extra wait follows only when the sound page accepted the press with ok.
        if (host.Execute("press soundPage btnOpen") == "ok") host.Execute("wait");
        host.Execute("press startPage btnPressToStart");
        host.Execute("press login btnRegister");
        // Each field is pressed and then typed into. The nickname defaults to the username's first
        // five characters, so a username abcdefgh gives abcde; a username shorter than five
        // characters would make Substring throw.
        foreach (var f in new[] { ("nickname", nickname ?? username.Substring(0, 5)), ("username", username), ("password", "secret77"),
                                  ("confirmPassword", "secret77"), ("email", username + "@mail.example") })
        {
            host.Execute("press register " + f.Item1);
            host.Execute("type " + f.Item2);
        }
        host.Execute("press register btnRegister");
        host.Execute("wait");
        // btn2 closes the popup that answers the registration, before the login button is pressed.
        host.Execute("press popupTips btn2");
        host.Execute("press login btnLogin");
        host.Execute("wait");
        return host;
    }

    [Fact]
    public void The_realm_names_show_in_simplified_and_then_in_traditional_chinese()
    {
        GameConfig.GameLangVersion = GameConfig.LangVersion.CHS;
        string chs = RealmList("caocao01");
        Assert.Contains("虎牢关", chs);
        Assert.Contains("赤壁", chs);

        GameConfig.GameLangVersion = GameConfig.LangVersion.CHT;
        // A second username is needed because each call registers a new account.
        string cht = RealmList("sunquan01");
        Assert.Contains("虎牢關", cht);
        Assert.DoesNotContain("虎牢关", cht);
        Assert.Contains("赤壁", cht);
    }

    [Fact]
    public void A_nickname_typed_in_traditional_chinese_is_kept_in_simplified_in_the_simplified_game()
    {
        GameConfig.GameLangVersion = GameConfig.LangVersion.CHS;
        GameHost host = SignIn("liubei01", "劉備曹操");
        host.Execute("press bypassListA btnYes");
        host.Execute("wait");
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
        Assert.Equal("刘备曹操", Inventory.mainInstance.playerName);
    }
}
