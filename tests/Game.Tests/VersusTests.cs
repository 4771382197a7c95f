using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

// The versus (TaoFa PvP) level: the fight the server fought played out between the soldier groups, the report with
// the winner's boxes, back to the camp; and the rules the fight rests on.
public class VersusTests
{
    static readonly HttpClient Http = new HttpClient();

    static string Post(string url, Dictionary<string, string> form)
    {
        return Http.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    // an account on the server stand-in, signed in as the login screen does it
    static void SignIn(string url, string name)
    {
        Post(url + "account/register.php", new Dictionary<string, string> { ["username"] = name, ["nickname"] = name, ["password"] = "pw", ["email"] = "" });
        Post(url + "account/nonce.php", new Dictionary<string, string> { ["username"] = name });
        string reply = Post(url + "account/login.php", new Dictionary<string, string> { ["username"] = name });
        var fields = reply.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
        LoginAccount.UserName = name;
        LoginAccount.Token = fields["token"];
        LoginAccount.TokenExpireTime = long.Parse(fields["tokenExpireTime"]);
    }

    // a new player (or a known one) signed in and his state loaded from the server
    internal static void GameLogin(GameHost host, string url, string name)
    {
        SignIn(url, name);
        GameConnectionEvent.Instance.excuteCmd(new GameConnectionInitCmd { _gameIdentifier = GameConfig.GameIdentifier, _gameVersionCode = GameConfig.GameVersionCode });
        GameConnectionEvent.Instance.excuteCmd(new GameConnectionLoginCmd { _bypassId = 1 });
        host.Execute("wait");
        host.Execute("frames 2");
    }

    [Fact]
    public void A_versus_from_the_camp_plays_out_to_the_report_and_its_rewards_reach_the_inventory()
    {
        var server = HostTests.StartServer();
        try
        {
            var host = new GameHost(new[] { "--data", HostTests.NewDataFolder(), "--server", server.Url });
            GameConfig.OnlineMode = true;     // not left offline by an earlier run
            host.Execute("frames 3");
            // The target signs in first so it exists to be listed. The last sign-in is the one the
            // client keeps.
            GameLogin(host, server.Url, "vsTarget");
            GameLogin(host, server.Url, "vsPlayer");
            // a player past its tutorials and first battles (TaoFa asks for some exp at stake)
            Inventory inv = Inventory.mainInstance;
            for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = true;
            inv.exp = 10;
            Application.LoadLevel("Rfo_chi_camp");
            host.Execute("frames 3");
            int cashBefore = inv.cash;

            // TaoFa: the targets of the realm listed, the first chosen, the versus asked for
            host.Execute("press mainB btnTaoFa");
            host.Execute("wait");
            Assert.IsType<GUITaoFaStateHandler>(GUIMainEventHandler.Instance.CurStateHandler);
            Assert.Contains("vsTarget", host.Execute("screen"));
            host.Execute("press taoFaScrollList select1");

            // the fight plays out to the report: the side left standing is the winner the server found
            var versus = Fight(host);
            Assert.Equal(3, versus.LeftTeam.Count);
            Assert.Equal(3, versus.RightTeam.Count);
            // The server's verdict is read from the fame it awards the left side.
            bool serverWin = inv.versusLeftFameToAdd > 0;
            Assert.Equal(serverWin ? VersusMain.InterfaceState.WIN_REPORT : VersusMain.InterfaceState.LOSE_REPORT, versus.State);
            Assert.Equal(serverWin, versus.IsWin);
            Assert.True(serverWin ? versus.RightTeam.All(g => g.IsDead) : versus.LeftTeam.All(g => g.IsDead));
            int cashAfterFight = inv.cash;
            // The cash arrives with the fight, before the report is clicked.
            Assert.Equal(inv.versusLeftCashToAdd, cashAfterFight - cashBefore);

            // a click on the report: the winner picks the first reward box, the server's draw is shown after the roulette
            host.Execute("click 100 300");
            host.Execute("frames 1");
            if (serverWin)
            {
                Assert.True(versus.reportMenu.versusBoxes.All(b => b.enabled && b.showOpenButton));
                host.Execute("click 523 167");
                host.Execute("wait");
                host.Execute("frames 100");
                ChestBoxState box = versus.reportMenu.versusBoxes[0];
                Assert.True(box.hasRewardItem);
                RewardItemReceived got = box.itemReceived;
                // A reward is an item, a card or a quantity; whichever it is must have reached the
                // inventory.
                Assert.True(got.itemData != null ? inv.invItemDataArray.Contains(got.itemData)
                    : got.charData != null ? inv.charAttribArray.Contains(got.charData)
                    : got.rewardItemQty > 0);
                host.Execute("click 480 442");   // the box dialog's OK
                host.Execute("frames 1");
                Assert.True(versus.reportMenu.paidBox.enabled);
            }
            Assert.True(versus.reportMenu.showBackButton);
            Assert.Empty(Engine.Errors);
            host.Execute("click 872 51");        // back
            host.Execute("frames 5");
            Assert.Equal("Rfo_chi_camp", host.Execute("level"));
            // The energy left after this one versus.
            Assert.Equal(2, inv.versusEnergy);
            Assert.IsType<GUITaoFaStateHandler>(GUIMainEventHandler.Instance.CurStateHandler);
            Assert.Empty(Engine.Errors);

            // XiaoXi: the target finds the versus among its messages
            GameLogin(host, server.Url, "vsTarget");
            for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = true;
            Application.LoadLevel("Rfo_chi_camp");
            host.Execute("frames 3");
            // The versus appears only in XiaoXi's versus tab, not on the camp screen.
            Assert.DoesNotContain("vsPlayer", host.Execute("screen"));
            host.Execute("press mainB btnXiaoXi");
            host.Execute("wait");
            host.Execute("press xiaoXiA radVersus");
            Assert.IsType<GUIXiaoXiStateHandler>(GUIMainEventHandler.Instance.CurStateHandler);
            Assert.Contains("vsPlayer", host.Execute("screen"));
        }
        finally
        {
            server.Stop();
            // GUI state persists across tests, so it is reset for the next one.
            GUIMainEventHandler.DefaultState(null);   // the camp's next start is the home screen again
        }
    }

    static SoldierAttrib Attrib(int sp, int atk, int def, int critical, int orderSpeed)
    {
        // Low and high attack are equal, so only the critical changes the damage.
        return new SoldierAttrib { spMax = sp, phyAtkLow = atk, phyAtkHigh = atk, phyDef = def, critical = critical, orderSpeed = orderSpeed };
    }

    // a soldier group of the versus level, full
    static SoldierGroup Group(SoldierAttrib attrib)
    {
        SoldierGroup group = SoldierGroup.CreateInstance(Resources.Load<SoldierGroup>("versus/soldierGroup"));
        group.charAttrib = new CharAttrib();
        group.overrideCurAttrib(attrib);
        // Restarted after the override, so the group starts at its full spMax.
        group.restart();
        return group;
    }

    [Fact]
    public void A_strike_does_twice_the_attack_less_the_defence_scaled_by_the_troops_left_and_a_critical_doubles_it()
    {
        // Built only to set the engine up; the host itself is not used.
        new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        SoldierGroup attacker = Group(Attrib(100, 50, 0, 80, 10));
        bool sawCritical = false, sawNormal = false;
        // Sixty strikes at critical 80 so that both outcomes are seen.
        for (int i = 0; i < 60; i++)
        {
            // A fresh target each time, so every strike starts from 1000 troops.
            SoldierGroup target = Group(Attrib(1000, 10, 20, 0, 10));
            DamageResult sourceResult;
            DamageResult result = attacker.damageTarget(target, out sourceResult);
            // The low 24 bits hold the damage; the flags lie above them.
            int damage = (int)result & 0xFFFFFF;
            bool critical = (result & DamageResult.CRITICAL) != 0;
            // 50 * 2 - 20 = 80; the attacker's troop factor is 0.6 * 100 / 100 + 0.7 = 1.3; 80 *
            // 1.3 = 104, and a critical gives 208.
            Assert.Equal(critical ? 208 : 104, damage);      // (50 * 2 - 20) * (100 * 0.6 / 100 + 0.7), doubled
            Assert.Equal(1000 - damage, target.CurSp);
            Assert.Equal(DamageResult.NOEFFECT, sourceResult);
            sawCritical |= critical;
            sawNormal |= !critical;
        }
        Assert.True(sawCritical && sawNormal);

        // a group at half its troops strikes with (0.3 + 0.7) of the attack; a strike that takes the last troops kills
        SoldierGroup weakened = Group(Attrib(100, 50, 0, 0, 10));
        weakened.CurSp = 50;
        SoldierGroup last = Group(Attrib(1000, 10, 20, 0, 10));
        last.CurSp = 80;
        DamageResult unused;
        // Factor 0.6 * 50 / 100 + 0.7 = 1.0, so 80 damage, exactly the target's 80 troops left;
        // 160 if critical.
        DamageResult kill = weakened.damageTarget(last, out unused);
        Assert.True(((int)kill & 0xFFFFFF) == 80 || ((int)kill & 0xFFFFFF) == 160);
        Assert.True((kill & DamageResult.KILL) != 0 && last.IsDead && last.CurSp == 0);
        // A dead target takes nothing more.
        Assert.Equal(DamageResult.NOEFFECT, weakened.damageTarget(last, out unused));
    }

    // the versus level with these teams and no server log: the groups fight it out by their own rules
    static VersusMain Versus(GameHost host, SoldierAttrib left, SoldierAttrib right)
    {
        Inventory inv = Inventory.mainInstance;
        CharInfo charInfo = inv.charInfoRes.getCharInfo(1029);
        // Every card is the same character 1029; only the attributes tell the sides apart.
        System.Func<string, CharAttrib> card = id => new CharAttrib { charInfo = charInfo, charUniqueId = id, kingdomNameId = 2 };
        // Side 0: the left team is the player's.
        inv.versusMySide = 0;
        inv.versusLeftChars = new[] { card("1"), card("2") };
        inv.versusLeftAttribs = new[] { left, left };
        inv.versusRightChars = new[] { card("3"), card("4") };
        inv.versusRightAttribs = new[] { right, right };
        // No modifiers and no server log, so the outcome comes only from the groups' own rules.
        inv.versusLeftModifiers = inv.versusRightModifiers = null;
        GameConnectionDataPool.Instance._versusLogRecData = null;
        Application.LoadLevel("Rfo_chi_versus");
        host.Execute("frames 2");
        VersusMain versus = VersusMain.findInstance;
        // Stops on either report. The loop relies on both report states being at or past
        // WIN_REPORT in the enum order; 5000 frames at most.
        for (int i = 0; i < 5000 && versus.State < VersusMain.InterfaceState.WIN_REPORT; i++) host.Execute("frames 1");
        return versus;
    }

    [Fact]
    public void The_side_left_standing_wins_and_the_stronger_side_is_the_one_left()
    {
        var host = new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        VersusMain versus = Versus(host, Attrib(300, 60, 10, 5, 20), Attrib(100, 20, 5, 5, 10));
        Assert.Equal(VersusMain.InterfaceState.WIN_REPORT, versus.State);
        Assert.True(versus.IsWin && versus.RightTeam.All(g => g.IsDead) && versus.LeftTeam.Any(g => !g.IsDead));

        versus = Versus(host, Attrib(100, 20, 5, 5, 10), Attrib(300, 60, 10, 5, 20));
        Assert.Equal(VersusMain.InterfaceState.LOSE_REPORT, versus.State);
        Assert.True(!versus.IsWin && versus.LeftTeam.All(g => g.IsDead));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void A_bow_groups_soldiers_each_shoot_an_arrow_that_reaches_the_target_as_the_strike_lands()
    {
        var host = new GameHost(new[] { "--data", HostTests.NewDataFolder() });
        Inventory inv = Inventory.mainInstance;
        inv.versusMySide = 0;
        inv.versusLeftChars = new[] { new CharAttrib { charInfo = inv.charInfoRes.getCharInfo(1032), charUniqueId = "1", kingdomNameId = 2 } };
        inv.versusLeftAttribs = new[] { Attrib(300, 20, 5, 5, 20) };      // the archers strike first
        inv.versusRightChars = new[] { new CharAttrib { charInfo = inv.charInfoRes.getCharInfo(1029), charUniqueId = "2", kingdomNameId = 2 } };
        inv.versusRightAttribs = new[] { Attrib(300, 20, 5, 5, 10) };
        inv.versusLeftModifiers = inv.versusRightModifiers = null;
        GameConnectionDataPool.Instance._versusLogRecData = null;
        Application.LoadLevel("Rfo_chi_versus");
        host.Execute("frames 2");
        VersusMain versus = VersusMain.findInstance;
        SoldierGroup archers = versus.LeftTeam[0], target = versus.RightTeam[0];

        Bullet[] arrows = new Bullet[0];
        for (int i = 0; i < 2000 && arrows.Length == 0; i++)
        {
            host.Execute("frames 1");
            arrows = Object.FindObjectsOfType<Bullet>();
        }
        Assert.True(arrows.Length > 1);
        // One arrow per soldier of the bow group.
        Assert.Equal(archers.GetComponentsInChildren<Soldier>().Length, arrows.Length);
        // Just fired, the arrows are still near the archers.
        Assert.True(arrows.All(a => a.transform.position.x < archers.transform.position.x + 3));
        float shot = versus.time;
        while (versus.time - shot < 0.3f) host.Execute("frames 1");
        Assert.True(arrows.All(a => Mathf.Abs(a.transform.position.x - target.transform.position.x) < 4), string.Join(",", arrows.Select(a => a.transform.position.x)));
        while (versus.time - shot < 0.52f) host.Execute("frames 1");
        Assert.Empty(Object.FindObjectsOfType<Bullet>());
        Assert.Empty(Engine.Errors);
    }

    // the player's versus team cut to its first card: the other cards given up on the server
    static void KeepOneCard(GameHost host)
    {
        Inventory inv = Inventory.mainInstance;
        // Copied to a list first, so the loop does not read the array while the drops go on; the
        // first card held is kept.
        foreach (string uid in inv.versusCharUniqueIds.Where(u => u != null).Skip(1).ToList())
        {
            GameConnectionEvent.Instance.excuteCmd(new GameDropCharCmd { _charUID = uid, _charInfoId = inv.getCharAttrib(uid).charInfo.charInfoId });
            host.Execute("wait");
        }
    }

    // the player in the camp past its lessons, on the TaoFa screen with the target of that name chosen: what the screen shows
    static string TaoFa(GameHost host, string target)
    {
        Inventory inv = Inventory.mainInstance;
        for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = true;
        Application.LoadLevel("Rfo_chi_camp");
        host.Execute("frames 3");
        host.Execute("press mainB btnTaoFa");
        host.Execute("wait");
        var taoFa = (GUITaoFaStateHandler)GUIMainEventHandler.Instance.CurStateHandler;
        // The target must be listed; otherwise FindIndex gives -1 and the click lands a row off.
        int row = taoFa._versusTargetList.FindIndex(t => t._nickName == target);
        GUIMain.GUIComponentGroup list = GUIMain.Instance.getGUIComponentGroup("taoFaScrollList");
        Rect r = GUIMain.Instance.getGUIComponent(list, "select1")._rect;
        // Both item steps are applied, so the click follows the list whether it runs across or
        // down.
        host.Execute("click " + (list._groupRect.x + r.center.x + row * list._listItemDetail._nextItemDeltaX)
            + " " + (list._groupRect.y + r.center.y + row * list._listItemDetail._nextItemDeltaY));
        Assert.Equal(target, taoFa._selectedVersusTarget._nickName);
        return host.Execute("screen");
    }

    // the fight asked for on the TaoFa screen, played out to its report
    static VersusMain Fight(GameHost host)
    {
        host.Execute("press taoFaA btnTaoFa");
        host.Execute("wait");
        host.Execute("frames 3");
        Assert.Equal("Rfo_chi_versus", host.Execute("level"));
        VersusMain versus = VersusMain.findInstance;
        for (int i = 0; i < 5000 && versus.State < VersusMain.InterfaceState.WIN_REPORT; i++) host.Execute("frames 1");
        return versus;
    }

    // the numbers of a TaoFa label ("win" or "lose"): fame, cash, exp (0 where the label leaves one out)
    static int[] Shown(string screen, bool win)
    {
        string[] names = new[] { Attribute.FAME, Attribute.CASH, Attribute.EXP }.Select(a => TextResLang.get(GameConfig.TextResGroupEnum.Attribute, (int)a)).ToArray();
        string[] labels = System.Text.RegularExpressions.Regex.Matches(screen, "label \\[[^\\]]*\\] \"(.*)\"").Select(m => m.Groups[1].Value).ToArray();
        // The win label is the first one that starts with the fame name and holds the cash and exp
        // names. The lose label is taken to be the one right after it.
        int at = System.Array.FindIndex(labels, l => l.StartsWith(names[0]) && l.Contains(names[1]) && l.Contains(names[2]));
        string label = labels[win ? at : at + 1];
        // The digits after each name; a name the label leaves out counts 0.
        return names.Select(n => { var m = System.Text.RegularExpressions.Regex.Match(label, n + "(\\d+)"); return m.Success ? int.Parse(m.Groups[1].Value) : 0; }).ToArray();
    }

    [Fact]
    public void A_versus_the_weaker_side_loses_costs_the_stake_the_TaoFa_screen_showed_and_goes_back_to_the_camp()
    {
        var server = HostTests.StartServer();
        try
        {
            var host = new GameHost(new[] { "--data", HostTests.NewDataFolder(), "--server", server.Url });
            GameConfig.OnlineMode = true;
            host.Execute("frames 3");
            GameLogin(host, server.Url, "loseWeak");
            string weakId = Inventory.mainInstance.playerUniqueId;
            KeepOneCard(host);
            GameLogin(host, server.Url, "loseStrong");
            // the player wins a first versus (three cards against one) for some exp, then gives up all but one card
            GameLogin(host, server.Url, "loser");
            // A direct versus against the weak one-card player, outside the level, for the exp the
            // lose stake needs.
            GameConnectionEvent.Instance.excuteCmd(new GameStartVersusPVPCmd { _targetPlayerId = weakId });
            host.Execute("wait");
            // Signed in again so the client loads what the server recorded for that versus.
            GameLogin(host, server.Url, "loser");
            KeepOneCard(host);
            Inventory inv = Inventory.mainInstance;
            // A stake of 10 exp needs at least that much on hand.
            Assert.True(inv.exp >= 10);
            int[] lose = Shown(TaoFa(host, "loseStrong"), false);
            // With 1234 cash, for example, the stake shown is 12.
            Assert.Equal(new[] { 0, (int)(inv.cash * 0.01f), 10 }, lose);    // fame: a thousandth of none, a hundredth of the cash, kingLevel * 10 exp
            int cash = inv.cash, fame = inv.fame, exp = inv.exp;

            VersusMain versus = Fight(host);
            Assert.Equal(VersusMain.InterfaceState.LOSE_REPORT, versus.State);
            Assert.True(!versus.IsWin && versus.LeftTeam.All(g => g.IsDead) && versus.RightTeam.Any(g => !g.IsDead));
            Assert.Equal(new[] { fame - lose[0], cash - lose[1], exp - lose[2] }, new[] { inv.fame, inv.cash, inv.exp });
            host.Execute("click 100 300");
            host.Execute("frames 1");
            Assert.True(versus.reportMenu.showBackButton);
            // The loser is offered no box at all.
            Assert.True(versus.reportMenu.versusBoxes.All(b => !b.enabled) && !versus.reportMenu.paidBox.enabled);
            host.Execute("click 872 51");        // back
            host.Execute("frames 5");
            Assert.Equal("Rfo_chi_camp", host.Execute("level"));
            Assert.IsType<GUITaoFaStateHandler>(GUIMainEventHandler.Instance.CurStateHandler);
            Assert.Empty(Engine.Errors);

            // the server took the same: signed in again, the player has what the report left
            GameLogin(host, server.Url, "loser");
            // Nothing the report took is restored by the server.
            Assert.Equal(new[] { fame - lose[0], cash - lose[1], exp - lose[2] }, new[] { inv.fame, inv.cash, inv.exp });
        }
        finally
        {
            server.Stop();
            GUIMainEventHandler.DefaultState(null);
        }
    }

    [Fact]
    public void TaoFa_fights_with_the_battle_team_it_shows_and_its_tabs_list_those_beaten_and_those_who_won()
    {
        var server = HostTests.StartServer();
        try
        {
            var host = new GameHost(new[] { "--data", HostTests.NewDataFolder(), "--server", server.Url });
            GameConfig.OnlineMode = true;
            host.Execute("frames 3");
            GameLogin(host, server.Url, "tabWeak");
            KeepOneCard(host);
            GameLogin(host, server.Url, "tabOther");
            GameLogin(host, server.Url, "tabPlayer");
            Inventory inv = Inventory.mainInstance;
            TaoFa(host, "tabWeak");
            // BuZheng: the card outside the team takes the second place
            foreach (string c in new[] { "press menu btnBuZheng", "press buZhengHeadIcon btnHeadIcon2", "press buZhengRadB btnChangeChar",
                "press zhuangBeiScrollList btnEquip", "wait" }) host.Execute(c);
            // Copied after BuZheng's change, so the fight is checked against the team as it was
            // shown.
            string[] team = inv.battleCharUniqueIds.ToArray();
            inv.exp = 10;                   // the exp at stake (the client's own check)
            string shown = TaoFa(host, "tabWeak");

            VersusMain versus = Fight(host);
            Assert.Equal(team, versus.LeftTeam.Select(g => g.charAttrib.charUniqueId));
            // The TaoFa label at this rect shows the player's total troops, the sum of the left
            // spMax values.
            Assert.Contains("label [5,89,100,40] \"" + inv.versusLeftAttribs.Sum(a => a.spMax) + "\"", shown);
            Assert.True(versus.IsWin);

            // the tabs: those the player beat, those who beat him (none yet)
            TaoFa(host, "tabWeak");
            // Tab 3 lists those the player beat; tab 2 lists those who beat him.
            host.Execute("press taoFaA radTaoFaList3");
            host.Execute("wait");
            string beaten = host.Execute("screen");
            host.Execute("press taoFaA radTaoFaList2");
            host.Execute("wait");
            string won = host.Execute("screen");
            Assert.True(beaten.Contains("\"tabWeak\"") && !beaten.Contains("\"tabOther\"") && !won.Contains("\"tabWeak\""));
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            server.Stop();
            GUIMainEventHandler.DefaultState(null);
        }
    }

    // a won versus's report: the first reward box opened and its dialog closed, the paid box offered
    static void OpenRewardBox(GameHost host, VersusMain versus)
    {
        Assert.Equal(VersusMain.InterfaceState.WIN_REPORT, versus.State);
        host.Execute("click 100 300");
        host.Execute("frames 1");
        host.Execute("click 523 167");
        host.Execute("wait");
        host.Execute("frames 100");
        host.Execute("click 480 442");
        host.Execute("frames 1");
        Assert.True(versus.reportMenu.paidBox.enabled && versus.reportMenu.paidBox.showOpenButton);
    }

    // the paid box bought: its button, the confirming dialog's Yes, the server's answer and the roulette
    static void BuyPaidBox(GameHost host)
    {
        host.Execute("click 843 168");
        host.Execute("frames 1");
        host.Execute("click 355 560");
        host.Execute("wait");
        host.Execute("frames 100");
    }

    [Fact]
    public void The_paid_box_costs_ten_gold_coins_the_server_refuses_it_without_them_and_gives_it_when_paid()
    {
        var server = HostTests.StartServer();
        try
        {
            var host = new GameHost(new[] { "--data", HostTests.NewDataFolder(), "--server", server.Url });
            GameConfig.OnlineMode = true;
            host.Execute("frames 3");
            GameLogin(host, server.Url, "boxTarget");
            KeepOneCard(host);
            GameLogin(host, server.Url, "boxBuyer");
            Inventory inv = Inventory.mainInstance;
            inv.exp = 10;                   // the exp at stake (the client's own check)
            int[] win = Shown(TaoFa(host, "boxTarget"), true);
            int fame = inv.fame, cash = inv.cash, exp = inv.exp;

            // the stronger side wins what the TaoFa screen showed
            VersusMain versus = Fight(host);
            Assert.True(versus.IsWin && versus.RightTeam.All(g => g.IsDead));
            Assert.Equal(new[] { fame + win[0], cash + win[1], exp + win[2] }, new[] { inv.fame, inv.cash, inv.exp });
            OpenRewardBox(host, versus);
            ChestBoxState paidBox = versus.reportMenu.paidBox;
            // The paid box costs 0 cash and 10 gold coins.
            Assert.Equal(new[] { 0, 10 }, new[] { paidBox.costCash, paidBox.costGoldCoin });

            // no gold coins: the report says so and sends nothing
            Assert.Equal(0, inv.goldcoin);
            host.Execute("click 843 168");
            host.Execute("frames 1");
            // The report's message for too few gold coins.
            Assert.Contains("\"" + VersusMain.textResInstance.defLang[15][8] + "\"", host.Execute("screen"));
            host.Execute("click 480 418");
            host.Execute("frames 1");
            // gold coins the client believes in and the server does not have: refused, given back, nothing received
            inv.goldcoin = 10;
            BuyPaidBox(host);
            Assert.False(paidBox.hasRewardItem);
            // Refused by the server, the coins go back to the client.
            Assert.Equal(10, inv.goldcoin);
            Assert.True(versus.reportMenu.showBackButton);
            host.Execute("click 872 51");
            host.Execute("frames 5");
            Assert.Equal("Rfo_chi_camp", host.Execute("level"));

            // ten gold coins on the server (what a paid order brings): the next versus's paid box is paid and given
            Assert.True(server.GiveGoldCoin("boxBuyer", 10));
            // Signed in again so the client loads the server's 10 coins.
            GameLogin(host, server.Url, "boxBuyer");
            Assert.Equal(10, inv.goldcoin);
            TaoFa(host, "boxTarget");
            versus = Fight(host);
            OpenRewardBox(host, versus);
            paidBox = versus.reportMenu.paidBox;
            cash = inv.cash;
            BuyPaidBox(host);
            Assert.True(paidBox.hasRewardItem);
            RewardItemReceived got = paidBox.itemReceived;
            bool coins = got.sourceRec.resourceType == Inventory.QuantityResourceEnum.GOLDCOIN;
            Assert.True(coins || got.sourceRec.resourceType == Inventory.QuantityResourceEnum.CASH);
            // The 10 coins are spent, so what is left is the reward: 5 coins won leaves 5.
            Assert.Equal(coins ? got.rewardItemQty : 0, inv.goldcoin);
            // A cash reward reaches the inventory as translateRewardQty gives it.
            Assert.Equal(cash + (coins ? 0 : versus.reportMenu.translateRewardQty(got.sourceRec, got.rewardItemQty)), inv.cash);
            Assert.Empty(Engine.Errors);
            cash = inv.cash;
            // A fresh sign-in shows the server kept the same coins and cash.
            GameLogin(host, server.Url, "boxBuyer");
            Assert.Equal(new[] { coins ? got.rewardItemQty : 0, cash }, new[] { inv.goldcoin, inv.cash });
        }
        finally
        {
            server.Stop();
            GUIMainEventHandler.DefaultState(null);
        }
    }
}
