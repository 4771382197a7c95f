/*
 * Checks the camp's XiaoXi messages and the online achievement reward against an in-process
 * server. Raw HTTP calls play a second player while the game host plays the first. SignIn and Play
 * post forms straight to the account and gamelogic endpoints, Play adding the checksum, and
 * WinFirstStage chains gameLogin, startStage and endStage through Play. Start must come first: it
 * resets the GUI state, builds the host and sets online mode. Camp then logs the host's player in
 * with a token from SignIn and loads the camp. Each test owns its server, stopped in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using Xunit;

// The camp's messages (XiaoXi: the server's notices, the backing message and the ally points) and the achievements'
// reward online, through the server stand-in (started here on a free 127.0.0.1 port).
public class SocialTests : System.IDisposable
{
    /// <summary>
    /// One client shared by every test; Post blocks on Result, so the helper calls run strictly in
    /// order.
    /// </summary>
    static readonly HttpClient Http = new HttpClient();
    readonly GameServer.Server _server = HostTests.StartServer();


    public void Dispose() { _server.Stop(); }

    static Inventory Inv { get { return Inventory.mainInstance; } }

    static string Post(string url, Dictionary<string, string> form)
    {
        return Http.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    // an account registered and signed in as the login screen does it: its token
    string SignIn(string name)
    {
        Post(_server.Url + "account/register.php", new Dictionary<string, string> { ["username"] = name, ["nickname"] = name, ["password"] = "pw", ["email"] = "" });
        // Register, nonce, then login, as the login screen does them; the login reply is
        // "&"-separated key=value pairs, and First throws when no token pair is present.
        Post(_server.Url + "account/nonce.php", new Dictionary<string, string> { ["username"] = name });
        string reply = Post(_server.Url + "account/login.php", new Dictionary<string, string> { ["username"] = name });
        return reply.Split('&').Select(p => p.Split('=')).First(p => p[0] == "token")[1];
    }

    // a game-logic request of another player's game, signed as GameConnection signs it: the reply's JSON
    JsonElement Play(string name, string token, string action, params (string key, string value)[] fields)
    {
        // The transaction id is fixed at "1", which is also the first part of the checksum input.
        var form = new Dictionary<string, string> { ["username"] = name, ["token"] = token, ["transactionId"] = "1" };
        foreach (var f in fields) form[f.key] = f.value;
        // Checksum input is the transaction id, the username, then the field values in argument
        // order, leaving out bypassId and backingPlayerId; e.g. startStage for "machao02" gives
        // "1machao02401". Reordering the fields in a call changes the checksum.
        string sum = "1" + name + string.Concat(fields.Where(f => f.key != "bypassId" && f.key != "backingPlayerId").Select(f => f.value));
        form["checksum"] = Hash.rsaEncrypt(Hash.md5(sum), GamePublicKeyGannerator.GetPublicKey());
        string reply = Post(_server.Url + "gamelogic/" + action + ".php", form);
        // The JSON starts after the second "|": IndexOf from position 1 skips the leading one.
        return JsonDocument.Parse(reply.Substring(reply.IndexOf('|', 1) + 1)).RootElement;
    }

    // a player's stage 401 won, with a backer's help when given
    void WinFirstStage(string name, string token, string backingPlayerId = "0")
    {
        Play(name, token, "gameLogin", ("gameIdentifier", GameConfig.GameIdentifier), ("gameVersionCode", GameConfig.GameVersionCode.ToString()), ("bypassId", "1"));
        // A backingPlayerId of "0" means no backer; the XiaoXi tests pass the host player's unique
        // id instead.
        string record = Play(name, token, "startStage", ("stageInfoId", "401"), ("backingPlayerId", backingPlayerId)).GetProperty("stageRecordId").GetString();
        Assert.Equal("ok", Play(name, token, "endStage", ("stageRecordId", record), ("stageInfoId", "401"), ("killMobExpAdd", "0"), ("killMobCashAdd", "0"),
            ("killMobFameAdd", "0"), ("isFinish", "1"), ("isWin", "1"), ("clearTime", "60"), ("killCount", "10"), ("maxChainCount", "3"),
            ("usedItem1", "0"), ("usedItem2", "0"), ("usedItem3", "0")).GetProperty("status").GetString());
    }

    // the player in the camp, logged in to the first realm with the lessons taken
    void Camp(GameHost host, string name, string token)
    {
        LoginAccount.UserName = name;
        LoginAccount.Token = token;
        // Sets the account as a login would, with the token valid for an hour by the server's
        // clock.
        LoginAccount.TokenExpireTime = GameServer.Server.Now() + 3600;
        GameConnectionEvent.Instance.excuteCmd(new GameConnectionInitCmd { _gameIdentifier = GameConfig.GameIdentifier, _gameVersionCode = GameConfig.GameVersionCode });
        GameConnectionEvent.Instance.excuteCmd(new GameConnectionLoginCmd { _bypassId = 1 });
        host.Execute("wait");
        // Every lesson is marked taken so no tutorial takes over the camp.
        for (int i = 0; i < Inv.tutorFlags.Length; i++) Inv.tutorFlags[i] = true;
        Application.LoadLevel("Rfo_chi_camp");
        host.Execute("frames 3");
    }

    GameHost Start()
    {
        // Clears the main GUI state an earlier test left, before the new host starts.
        GUIMainEventHandler.DefaultState(null);
        var host = new GameHost(new[] { "--server", _server.Url, "--data", HostTests.NewDataFolder() });
        // Set after the host is built because the flag is static and an offline test may have left
        // it false.
        GameConfig.OnlineMode = true;
        host.Execute("frames 3");
        return host;
    }

    /// <summary>
    /// The screen dump quotes label text, so wrapping in quotes matches a whole label rather than
    /// part of one.
    /// </summary>
    static string Label(string text) { return "\"" + text + "\""; }

    [Fact]
    public void XiaoXi_brings_the_backers_ally_points_and_the_backing_message_in_the_backing_tab()
    {
        var host = Start();
        string backer = SignIn("zhaoyun1"), backed = SignIn("machao02");
        Camp(host, "zhaoyun1", backer);
        Assert.Equal(0, Inv.allyPoint);

        // another player wins a stage with this one's general: the ally points and the message come with XiaoXi's request
        WinFirstStage("machao02", backed, Inv.playerUniqueId);
        host.Execute("press mainB btnXiaoXi");
        host.Execute("wait");
        Assert.IsType<GUIXiaoXiStateHandler>(GUIMainEventHandler.Instance.CurStateHandler);
        // The ally points arrive only with XiaoXi's request: five for one backed win.
        Assert.Equal(5, Inv.allyPoint);
        string screen = host.Execute("screen");
        Assert.Contains(Label("\u793c\u7269"), screen);      // the server's notice, its coloured part drawn apart
        // The age text belongs to the backing tab only.
        Assert.DoesNotContain("minutes ago", screen);
        host.Execute("press xiaoXiA radBacking");
        Assert.Contains(Label(@"1 minutes ago\n\n"), host.Execute("screen"));      // the backing message: its age
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void XiaoXi_refused_for_an_ended_session_asks_to_log_in_again_and_brings_no_ally_points()
    {
        var host = Start();
        string backer = SignIn("zhaoyun2"), backed = SignIn("machao03");
        Camp(host, "zhaoyun2", backer);
        WinFirstStage("machao03", backed, Inv.playerUniqueId);
        // The backing is already recorded; expiring the sessions afterwards makes the XiaoXi
        // request itself the one refused.
        _server.ExpireSessions();
        host.Execute("press mainB btnXiaoXi");
        host.Execute("wait");
        Assert.Contains(Label(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 5)), host.Execute("screen"));
        // The refused request brings none of the points the backing earned.
        Assert.Equal(0, Inv.allyPoint);
    }

    [Fact]
    public void ChengJiu_online_asks_the_server_for_a_reached_achievements_reward_which_reaches_the_inventory()
    {
        var host = Start();
        string token = SignIn("zhouyu01");
        // The stage is won before Camp, so the game login already sees the achievement reached.
        WinFirstStage("zhouyu01", token);
        Camp(host, "zhouyu01", token);
        int cash = Inv.cash;
        host.Execute("press mainB btnChengJiu");
        host.Execute("wait");
        host.Execute("drag 480 500 480 260");       // three rows on: "stage 1 cleared", 1/1, cash 500 and exp 100
        Assert.Contains("button [820,355,110,45] <chengJiuScroll_btnGetReward0>", host.Execute("screen"));
        // The centre of the button just asserted: 820 + 110/2 = 875 and 355 + 45/2 = 377.5, taken
        // as 377.
        host.Execute("click 875 377");
        host.Execute("wait");
        Assert.Contains(Label(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 150)), host.Execute("screen"));
        Assert.Equal(cash + 500, Inv.cash);
        host.Execute("press popupTips btn2");
        // Once taken, the reward's button is gone from the scroll.
        Assert.DoesNotContain("chengJiuScroll_btnGetReward", host.Execute("screen"));
        Assert.Empty(Engine.Errors);
    }
}
