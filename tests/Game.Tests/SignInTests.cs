/*
 * Drives the game host through the title, register and login screens against an in-process server,
 * and checks where each sign-in path ends: the camp with the server's inventory, the begin level
 * with a popup, or the login form again. Title builds each host, and Register, RegisterAndEnter
 * and LoginAndEnter chain text commands onto it. A "wait" follows every request so its reply is
 * handled before the next press or screen read. xUnit builds the class once per test, so each test
 * gets its own server, and tests that change MinVersionCode, Maintain or sessions affect only that
 * server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// Sign-in through the host against the server stand-in (started here, in this process, on a free 127.0.0.1 port).
public class SignInTests : IDisposable
{
    /// <summary>
    /// Built by the field initializer for each test instance and stopped in Dispose.
    /// </summary>
    readonly GameServer.Server _server = HostTests.StartServer();
    /// <summary>
    /// Set only by TamperingProxy and null in every other test, hence the null-conditional Close.
    /// </summary>
    HttpListener _proxy;

    public void Dispose()
    {
        _server.Stop();
        _proxy?.Close();
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free loopback port, which is read back and released so the
        // proxy can bind to it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // the title level up to the login screen
    static GameHost Title(string url)
    {
        var host = new GameHost(new[] { "--server", url, "--data", HostTests.NewDataFolder() });
        host.Execute("wait");
        // The press answers "ok" only when the sound page's button is on screen, so that page is
        // dismissed when shown and skipped otherwise, with a wait only in the first case.
        if (host.Execute("press soundPage btnOpen") == "ok") host.Execute("wait");
        Assert.Equal("ok", host.Execute("press startPage btnPressToStart"));
        return host;
    }

    static void Fill(GameHost host, string group, string field, string text)
    {
        Assert.Equal("ok", host.Execute("press " + group + " " + field));
        host.Execute("type " + text);
    }

    static void Register(GameHost host, string username, string nickname)
    {
        Assert.Equal("ok", host.Execute("press login btnRegister"));
        host.Execute("press register btnReset");
        Fill(host, "register", "nickname", nickname);
        Fill(host, "register", "username", username);
        // Every account uses this password, which the unknown-user login also types.
        Fill(host, "register", "password", "secret77");
        Fill(host, "register", "confirmPassword", "secret77");
        Fill(host, "register", "email", nickname + "@mail.example");
        host.Execute("press register btnRegister");
        // Lets the register reply arrive and its popup open before callers read the screen or
        // press popupTips.
        host.Execute("wait");
    }

    // register, take the popup's OK (the login screen gets the new account), log in and enter the first realm
    static void RegisterAndEnter(GameHost host, string username)
    {
        // The nickname is the first five characters of the username, e.g. "liubei01" gives
        // "liube", the playerName the first test expects; a username shorter than five characters
        // would throw here.
        Register(host, username, username.Substring(0, 5));
        Assert.Equal("ok", host.Execute("press popupTips btn2"));
        LoginAndEnter(host);
    }

    // log in with the account the login screen holds and enter the first realm
    static void LoginAndEnter(GameHost host)
    {
        host.Execute("press login btnLogin");
        host.Execute("wait");
        // The account login reaches this bypass list even when the later game login is refused, as
        // in the maintenance and tampering tests, so the assertion holds there too.
        Assert.Equal("ok", host.Execute("press bypassListA btnYes"));
        host.Execute("wait");
    }

    static string Text(int popupIndex)
    {
        // TextKey constants and raw indices such as 4 and 5 go through the same Popup lookup the
        // game uses, so a change in the text resource does not break the comparisons.
        return TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupIndex);
    }

    [Fact]
    public void A_registered_player_logs_in_chooses_a_realm_and_enters_the_camp_with_the_servers_state()
    {
        GameHost host = Title(_server.Url);
        RegisterAndEnter(host, "liubei01");

        // The server's starting state, as read by the client: four generals, one supporter, 2000
        // cash, and the first battle slot holding the first general.
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
        Inventory inv = Inventory.mainInstance;
        Assert.Equal("liube", inv.playerName);
        Assert.Equal(4, inv.charAttribArray.Count);
        Assert.Single(inv.supporterAttribArray);
        Assert.NotEmpty(inv.invItemDataArray);
        Assert.NotEmpty(inv.stageProgressArray);
        Assert.Equal(2000, inv.cash);
        Assert.Equal(inv.charAttribArray[0].charUniqueId, inv.battleCharUniqueIds[0]);
    }

    [Fact]
    public void A_taken_user_name_is_refused_and_an_unknown_one_cannot_log_in()
    {
        GameHost host = Title(_server.Url);
        Register(host, "caocao01", "caoca");
        host.Execute("press popupTips btn2");
        // Same username with a different nickname, so the refusal can only come from the taken
        // username.
        Register(host, "caocao01", "mengd");
        Assert.Contains(Text(GameConfig.TextKey.REGISTER_ERROR_ACTOR), host.Execute("screen"));

        // A fresh host starts at an empty login form, where the never-registered name is typed.
        host = Title(_server.Url);
        Fill(host, "login", "username", "nobody99");
        Fill(host, "login", "password", "secret77");
        host.Execute("press login btnLogin");
        host.Execute("wait");
        Assert.Contains(Text(GameConfig.TextKey.LOGIN_ERROR), host.Execute("screen"));
        // A refused login leaves the player on the begin level.
        Assert.Equal("Rfo_chi_begin", host.Execute("level"));
    }

    [Fact]
    public void A_register_refusal_closes_on_a_tap_and_the_corrected_form_registers()
    {
        GameHost host = Title(_server.Url);
        Register(host, "zhang", "zhang");
        Assert.Contains(Text(GameConfig.TextKey.REGISTER_USERNAME_WRONG_FORMAT), host.Execute("screen"));

        // the refusal has no button: the player's tap on it closes it, and the form answers again
        Assert.Equal("ok", host.Execute("press popupTips tips"));
        // Only the username is typed again; the other fields stay as Register filled them, so the
        // second press sends the corrected form.
        Fill(host, "register", "username", "fei1");
        host.Execute("press register btnRegister");
        host.Execute("wait");
        Assert.Contains(Text(GameConfig.TextKey.REGISTER_OK), host.Execute("screen"));
    }

    [Fact]
    public void Maintenance_and_a_new_version_stop_the_game_login_with_their_popups()
    {
        // With this minimum version the game login after the bypass list is refused: the player
        // stays on the begin level under popup 4.
        _server.MinVersionCode = 1000;
        GameHost host = Title(_server.Url);
        RegisterAndEnter(host, "zhaoyun1");
        Assert.Equal("Rfo_chi_begin", host.Execute("level"));
        Assert.Contains(Text(4), host.Execute("screen"));

        // Version check reset, so the second attempt can only fail because of maintenance.
        _server.MinVersionCode = 0;
        _server.Maintain = true;
        // OK on the version popup, back to the start page, and a login with the account the form
        // still holds.
        host.Execute("press popupTips btn2");
        host.Execute("wait");
        host.Execute("press startPage btnPressToStart");
        host.Execute("press login btnLogin");
        host.Execute("wait");
        Assert.Contains(Text(GameConfig.TextKey.CONNECT_MAINTAIN), host.Execute("screen"));
    }

    // a proxy that passes everything to the server stand-in but changes the game server's data after its signature
    string TamperingProxy()
    {
        string url = "http://127.0.0.1:" + FreePort() + "/";
        // HttpListener prefixes must end in "/", which the url above does.
        _proxy = new HttpListener();
        _proxy.Prefixes.Add(url);
        _proxy.Start();
        new Thread(() =>
        {
            var client = new System.Net.Http.HttpClient();
            // Closing the listener in Dispose makes GetContext throw, which ends this background
            // thread.
            while (_proxy.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _proxy.GetContext(); } catch (Exception) { return; }
                byte[] body = new byte[0];
                // The whole request body is copied and forwarded to the server under the same
                // path.
                using (var ms = new System.IO.MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
                var content = new System.Net.Http.ByteArrayContent(body);
                content.Headers.TryAddWithoutValidation("Content-Type", ctx.Request.ContentType ?? "application/x-www-form-urlencoded");
                string reply = client.PostAsync(_server.Url.TrimEnd('/') + ctx.Request.Url.AbsolutePath, content).Result.Content.ReadAsStringAsync().Result;
                // Only game-logic replies start with "|" (the account replies are "&"-separated
                // fields), so only they are altered, after the server has signed them; 2000 is the
                // starting cash the first test expects.
                if (reply.StartsWith("|")) reply = reply.Replace("\"cash\":\"2000\"", "\"cash\":\"999999\"");
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // No status code is set, so the client gets a 200 carrying the altered body.
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return url;
    }

    [Fact]
    public void A_game_reply_whose_signature_does_not_match_is_refused()
    {
        GameHost host = Title(TamperingProxy());
        RegisterAndEnter(host, "sunquan1");

        Assert.Equal("Rfo_chi_begin", host.Execute("level"));
        Assert.Contains(Text(GameConfig.TextKey.CONNECT_ERROR), host.Execute("screen"));
        // The tampered cash must not reach the inventory.
        Assert.NotEqual(999999, Inventory.mainInstance.cash);
    }

    [Fact]
    public void An_expired_token_sends_the_player_back_to_log_in()
    {
        GameHost host = Title(_server.Url);
        RegisterAndEnter(host, "guanyu01");
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));

        // the server forgets the session: the next request is answered "log in again" (-1)
        _server.ExpireSessions();
        // Sends the status check directly, so the first request after the expiry comes from the
        // game without any screen press.
        GameConnectionEvent.Instance.excuteCmd(new GameCheckGameStatusCmd());
        host.Execute("wait");
        Assert.Contains(Text(5), host.Execute("screen"));

        Assert.Equal("ok", host.Execute("press popupTips btn2"));
        host.Execute("wait");
        Assert.Equal("Rfo_chi_begin", host.Execute("level"));
        // Accepting the popup clears the token along with returning to the begin level.
        Assert.False(LoginAccount.isTokenValid());

        // the login form keeps the account: logging in again in the same run reaches the camp
        Assert.Equal("ok", host.Execute("press startPage btnPressToStart"));
        LoginAndEnter(host);
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
    }
}
