/*
 * Plays the camp's screens through GameHost commands, then checks the shared
 * Inventory.mainInstance and the current GUI state handler. ShopTests runs offline. Its Camp()
 * saves a named player with every lesson taken, so the start goes straight to the camp, and the
 * tests work against a starting stock of 2000 cash and no gold coins. ShopOnlineTests starts a
 * GameServer.Server for each test and logs players in with a fresh data folder every time, so
 * anything read back after a second login was kept by the server. PressRow turns a list row and
 * column into a click point taken from the group's layout.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The camp's shop, egg pools, achievements and the other camp screens, offline (the game's own offline mode).
public class ShopTests
{
    /// <summary>
    /// Returns a host already in the camp. The player is named and saved before the start page is
    /// pressed, because the start reads that save.
    /// </summary>
    static GameHost Camp()
    {
        GUIMainEventHandler.DefaultState(null);		// a new run of the game: no screen asked for by an earlier battle
        var host = new GameHost(new[] { "--offline", "--data", HostTests.NewDataFolder() });
        Inventory inv = Inventory.mainInstance;
        inv.playerName = "Tester";
        // Setting every tutorFlags entry keeps lesson screens from covering the buttons the tests
        // press.
        for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = true;
        // saveGame must come before the start presses. A named save is what sends the offline
        // start to the camp instead of to the login.
        inv.saveGame();
        host.Execute("press soundPage btnOpen");
        host.Execute("press startPage btnPressToStart");
        host.Execute("wait");
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
        return host;
    }

    static GUIStateHandler Current { get { return GUIMainEventHandler.Instance.CurStateHandler; } }
    static Inventory Inv { get { return Inventory.mainInstance; } }
    /// <summary>
    /// The screen dump shows label text in double quotes, so checks match the quoted form.
    /// </summary>
    static string Label(string text) { return "\"" + text + "\""; }
    /// <summary>
    /// Gives the quoted text of popup id in the current language.
    /// </summary>
    static string Popup(int id) { return Label(TextResLang.get(GameConfig.TextResGroupEnum.Popup, id)); }

    // a click on a component of a list row (and of the second column of the shop's two-column rows)
    static void PressRow(GameHost host, string group, string component, int row, int col = 0)
    {
        GUIMain.GUIComponentGroup g = GUIMain.Instance.getGUIComponentGroup(group);
        Rect r = GUIMain.Instance.getGUIComponent(g, component)._rect;
        // The click lands at the centre of the component in the given row: the group's origin,
        // plus the component's offset, plus half its size, shifted by scroll. Column 1 moves 458
        // to the right.
        float x = g._groupRect.x + r.x + r.width / 2 + col * 458 + g._listItemDetail._scrolledX;
        // Rows are _nextItemDeltaY apart, so with a delta of 40 and no scroll, row 1 is clicked 40
        // below row 0.
        float y = g._groupRect.y + r.y + r.height / 2 + row * g._listItemDetail._nextItemDeltaY + g._listItemDetail._scrolledY;
        host.Execute("click " + x + " " + y);
    }

    static int Qty(int itemId)
    {
        // Quantities are summed over every inventory entry for the item, so an item split across
        // entries counts in full.
        return Inv.findItemData(Inv.invItemInfoRes.getItemInfo(itemId)).Sum(d => d.qty);
    }

    [Fact]
    public void ShangCheng_lists_the_goods_and_buys_with_cash()
    {
        var host = Camp();
        host.Execute("press menu btnShangCheng");
        Assert.IsType<GUIShangChengStateHandler>(Current);
        string screen = host.Execute("screen");
        // The first goods row is checked by its name label and by its 1500 price labelled with
        // attribute text 8.
        Assert.Contains(Label("\u5251"), screen);
        Assert.Contains(Label("1500 " + TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8)), screen);

        int qty = Qty(4001);
        // Row 0, column 0 is item 4001 at 1500 cash. Popup 54 asks to confirm and btn1 buys it, so
        // the starting 2000 cash leaves 500.
        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        Assert.Contains(Popup(54), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.Equal(500, Inv.cash);
        Assert.Equal(qty + 1, Qty(4001));
    }

    [Fact]
    public void ShangCheng_refuses_without_gold_coins_and_the_store_refuses_an_unpaid_charge()
    {
        var host = Camp();
        host.Execute("press menu btnShangCheng");
        // Column 1 of row 0 costs gold coins, which the new player lacks, so popup 44 appears. Its
        // btn1 switches the shop to the gold-coin list, priced in US$0.99.
        PressRow(host, "shangChengScroll", "btnBuy", 0, 1);
        Assert.Contains(Popup(44), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.Contains(Label("US$0.99"), host.Execute("screen"));

        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        // 300 frames give the store time to answer. With nothing paid, the shop returns to IDLE
        // and no gold coins are added.
        host.Execute("frames 300");
        Assert.Equal(0, Inv.goldcoin);
        Assert.Equal(ItemMallManager.ShopStepEnum.IDLE, ItemMallManager.Instance.shopStep);
    }

    [Fact]
    public void Egg_pool_shows_what_it_holds_and_draws_one_with_the_roulette()
    {
        var host = Camp();
        Inv.goldcoin = 100;
        // A draw can give a character or a supporter, so both arrays are counted.
        int chars = Inv.charAttribArray.Count + Inv.supporterAttribArray.Count;
        host.Execute("press menu btnShangCheng");
        host.Execute("press shangChengRad radEgg");
        // On the egg tab, btnContent in row 0 opens the pool's content list, which holds six
        // entries.
        PressRow(host, "shangChengScroll", "btnContent", 0, 0);
        Assert.IsType<GUIEggPoolStateHandler>(Current);
        Assert.Equal(6, GUIMain.Instance.getGUIComponentGroup("eggPoolScrollList")._listItemDetail._curItemCount);

        host.Execute("press eggPoolA btnBuy");
        host.Execute("press popupTips btn1");
        // 200 frames let the roulette finish before the result is read. 100 gold coins less the 25
        // the draw costs leaves 75.
        host.Execute("frames 200");
        Assert.Equal(75, Inv.goldcoin);
        Assert.Equal(chars + 1, Inv.charAttribArray.Count + Inv.supporterAttribArray.Count);
        // Backing out of the content list and then the pool returns to the shop, not to the camp.
        host.Execute("press eggListContent btnBack");
        host.Execute("press eggPoolA btnBack");
        Assert.IsType<GUIShangChengStateHandler>(Current);
    }

    [Fact]
    public void ChengJiu_gives_a_reached_achievements_reward_once()
    {
        var host = Camp();
        // Setting achievement 1's counter to 5 makes it reached, shown as 5/5, without playing.
        Inv.getAchievementQuest(1)._counter = 5;
        host.Execute("press mainB btnChengJiu");
        host.Execute("wait");
        Assert.IsType<GUIChengJiuStateHandler>(Current);
        Assert.Contains(Label("5/5"), host.Execute("screen"));

        // Claiming adds 2000 cash to the starting 2000 and sets _gotReward to 1.
        PressRow(host, "chengJiuScroll", "btnGetReward", 0);
        Assert.Equal(4000, Inv.cash);
        Assert.Equal(1, Inv.getAchievementQuest(1)._gotReward);
        host.Execute("press popupTips btn2");
        // Pressing row 0 again, and row 1, must give nothing: cash stays at 4000 and gold coins
        // stay at 0.
        PressRow(host, "chengJiuScroll", "btnGetReward", 0);
        PressRow(host, "chengJiuScroll", "btnGetReward", 1);
        Assert.Equal(4000, Inv.cash);
        Assert.Equal(0, Inv.goldcoin);
    }

    [Fact]
    public void Gift_gives_the_days_login_gifts_once_and_sends_to_the_shop_for_the_paid_one()
    {
        var host = Camp();
        host.Execute("press mainB btnGift");
        Assert.IsType<GUIGiftStateHandler>(Current);
        host.Execute("press giftLogin btnGetGift");
        Assert.Equal(1, Inv.gotDayLoginGiftCount);
        Assert.Equal(3000, Inv.cash);		// the first day's gift is 1000 cash
        Assert.Contains("<giftLogin_tick1>", host.Execute("screen"));
        host.Execute("press popupTips btn1");
        // A second claim on the same day leaves the count at 1.
        host.Execute("press giftLogin btnGetGift");
        Assert.Equal(1, Inv.gotDayLoginGiftCount);

        host.Execute("press giftOptionBtn radCharge");
        // The paid gift needs gold coins. With none, it is refused with popup 44, whose btn1 leads
        // to the shop's gold-coin list.
        host.Execute("press giftLogin btnPayGift");
        Assert.Equal(0, Inv.gotPayDayLoginGiftCount);
        Assert.Contains(Popup(44), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.IsType<GUIShangChengStateHandler>(Current);
        Assert.Contains(Label("US$0.99"), host.Execute("screen"));

        // Given exactly the price, the player goes back through the camp menu so the gift screen
        // opens afresh.
        Inv.goldcoin = GUIGiftStateHandler.PAY_GOLDCOIN;
        host.Execute("press menu btnMain");
        host.Execute("press mainB btnGift");
        host.Execute("press giftOptionBtn radCharge");
        host.Execute("press giftLogin btnPayGift");
        Assert.Equal(1, Inv.gotPayDayLoginGiftCount);
        Assert.Equal(20, Inv.goldcoin);		// paid 15, the first day's gift is 20
    }

    [Fact]
    public void ZhengTao_without_energy_sends_to_the_shops_energy_which_refills_it()
    {
        var host = Camp();
        host.Execute("press mainB btnZhengTao");
        Assert.IsType<GUIZhengTaoStateHandler>(Current);
        // Energy and gold coins are set after the screen opens. Zero energy makes btnZhengTao
        // raise popup 46, whose btn1 opens the shop.
        Inv.battleEnergy = 0;
        Inv.goldcoin = 10;
        host.Execute("press zhengTaoA btnZhengTao");
        Assert.Contains(Popup(46), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.IsType<GUIShangChengStateHandler>(Current);

        // Row 0 of the shop reached this way refills energy to BattleEnergyMax and spends all 10
        // gold coins.
        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        host.Execute("press popupTips btn1");
        Assert.Equal(0, Inv.goldcoin);
        Assert.Equal(Inv.BattleEnergyMax, Inv.battleEnergy);
    }
    [Fact]
    public void Shop_lesson_leads_to_the_shop_and_buys_its_goods_without_asking()
    {
        // Camp() cannot be used here because it takes every lesson before saving. This start
        // leaves only the shop lesson open and gives 4000 cash.
        GUIMainEventHandler.DefaultState(null);		// a new run of the game: no screen asked for by an earlier battle
        var host = new GameHost(new[] { "--offline", "--data", HostTests.NewDataFolder() });
        Inventory inv = Inventory.mainInstance;
        inv.playerName = "Tester";
        for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = true;
        inv.tutorFlags[(int)Inventory.TutorLesson.GUI_BUY_ITEMMALL] = false;
        inv.cash = 4000;
        inv.saveGame();
        host.Execute("press soundPage btnOpen");
        host.Execute("press startPage btnPressToStart");
        host.Execute("wait");
        // Tutor text 21 on screen shows that the shop lesson is running.
        Assert.Contains(Label(TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, 21)), host.Execute("screen"));

        host.Execute("press menu btnShangCheng");
        Assert.IsType<GUIShangChengStateHandler>(Current);
        host.Execute("press shangChengRad radItem");
        // During the lesson, the first item is bought with no popup 54: 4000 less 1500 is 2500,
        // and the lesson flag is set.
        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        Assert.Equal(2500, Inv.cash);
        Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_BUY_ITEMMALL]);
        Assert.DoesNotContain(Popup(54), host.Execute("screen"));
    }

    [Fact]
    public void RenWu_plays_a_stage_quickly_up_to_its_limit_and_resets_the_count()
    {
        var host = Camp();
        host.Execute("press mainB btnRenWu");
        Assert.IsType<GUIRenWuStateHandler>(Current);
        // Stage 0 is the first row of the quick-play list, and its limit, cost and reward drive
        // the expected numbers.
        StageInfo stage = Inv.stageInfoRes.stageInfoArray[0];
        int energy = Inv.battleEnergy, cash = Inv.cash;
        // Each quick play costs payBattleEnergy and pays quickPlayRewardCash, and btn2 closes the
        // result popup before the next press. With a limit of 3, energy falls by three times the
        // cost.
        for (int i = 0; i < stage.reqQuickPlayLimit; i++)
        {
            PressRow(host, "renWuExpVScroll", "btnTaoFa", 0);
            host.Execute("press popupTips btn2");
        }
        Assert.Equal(energy - stage.reqQuickPlayLimit * stage.payBattleEnergy, Inv.battleEnergy);
        Assert.Equal(cash + stage.reqQuickPlayLimit * stage.quickPlayRewardCash, Inv.cash);
        // One press past the limit is refused with popup 17.
        PressRow(host, "renWuExpVScroll", "btnTaoFa", 0);
        Assert.Contains(Popup(17), host.Execute("screen"));
        host.Execute("press popupTips btn2");

        // btnRestart, confirmed with btn1, sets the stage's quickPlayCount back to 0.
        host.Execute("press renWuExpA btnRestart");
        host.Execute("press popupTips btn1");
        Assert.Equal(0, Inv.getStageProcess(stage.stageId).quickPlayCount);
    }

    [Fact]
    public void Box_group_shows_and_gives_everything_it_holds()
    {
        var host = Camp();
        Inv.goldcoin = 50;
        // The counts of items 4001 to 4004 are taken first, so each can be checked to rise by one.
        int[] items = { 4001, 4002, 4003, 4004 };
        int[] before = items.Select(Qty).ToArray();
        host.Execute("press menu btnShangCheng");
        host.Execute("press shangChengRad radEgg");
        // Row 1 of the egg tab opens a list of four entries.
        PressRow(host, "shangChengScroll", "btnContent", 1, 0);
        Assert.IsType<GUIEggPoolStateHandler>(Current);
        Assert.Equal(4, GUIMain.Instance.getGUIComponentGroup("eggPoolScrollList")._listItemDetail._curItemCount);

        host.Execute("press eggPoolA btnBuy");
        host.Execute("press popupTips btn1");
        // The purchase takes all 50 gold coins and adds one of each item, with no frames run in
        // between.
        Assert.Equal(0, Inv.goldcoin);
        for (int i = 0; i < items.Length; i++) Assert.Equal(before[i] + 1, Qty(items[i]));
    }
}

// The same screens online, through the server stand-in (started here on a free 127.0.0.1 port).
public class ShopOnlineTests : System.IDisposable
{
    /// <summary>
    /// A new instance, and so a new server, is made for each test and stopped in Dispose.
    /// </summary>
    readonly GameServer.Server _server = HostTests.StartServer();


    public void Dispose() { _server.Stop(); }

    static void Fill(GameHost host, string group, string field, string text)
    {
        host.Execute("press " + group + " " + field);
        host.Execute("type " + text);
    }

    // a player (registered first when new) logged in, in the camp with the lessons taken
    GameHost Camp(string username, bool register = true)
    {
        GUIMainEventHandler.DefaultState(null);		// a new run of the game: no screen asked for by an earlier battle
        // Each login uses a new data folder, so what the client holds after logging in comes from
        // the server.
        var host = new GameHost(new[] { "--server", _server.Url, "--data", HostTests.NewDataFolder() });
        host.Execute("wait");
        // The extra wait follows only when the sound page accepted the press.
        if (host.Execute("press soundPage btnOpen") == "ok") host.Execute("wait");
        host.Execute("press startPage btnPressToStart");
        // With register false, the player logs in with the same fixed password, secret77, used at
        // registration.
        if (register) Register(host, username);
        else
        {
            Fill(host, "login", "username", username);
            Fill(host, "login", "password", "secret77");
        }
        host.Execute("press login btnLogin");
        host.Execute("wait");
        // btnYes on bypassListA leads on to the camp, which is checked by its level name.
        host.Execute("press bypassListA btnYes");
        host.Execute("wait");
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
        NoLessonLeft(host);
        return host;
    }

    static void Register(GameHost host, string username)
    {
        host.Execute("press login btnRegister");
        // btnReset clears the form before the fields are filled.
        host.Execute("press register btnReset");
        // The nickname is the username's first five characters, so later checks look for those
        // five.
        Fill(host, "register", "nickname", username.Substring(0, 5));
        Fill(host, "register", "username", username);
        Fill(host, "register", "password", "secret77");
        Fill(host, "register", "confirmPassword", "secret77");
        Fill(host, "register", "email", username + "@mail.example");
        host.Execute("press register btnRegister");
        host.Execute("wait");
        // btn2 closes the answer to the registration.
        host.Execute("press popupTips btn2");
    }

    static Inventory Inv { get { return Inventory.mainInstance; } }
    static GUIStateHandler Current { get { return GUIMainEventHandler.Instance.CurStateHandler; } }

    // the lessons taken: the camp's screens are free
    static void NoLessonLeft(GameHost host)
    {
        for (int i = 0; i < Inv.tutorFlags.Length; i++) Inv.tutorFlags[i] = true;
        // Besides setting the flags, the MAIN lesson is ended, and a wait lets the screen settle
        // before buttons are pressed.
        GUITutorStateHandler.Instance.finishedTutorMode(GUITutorStateHandler.TutorFlag.MAIN);
        host.Execute("wait");
    }

    /// <summary>
    /// Uses the same click point as the offline PressRow: the component's centre, plus the row and
    /// column offsets, plus scroll.
    /// </summary>
    static void PressRow(GameHost host, string group, string component, int row, int col = 0)
    {
        GUIMain.GUIComponentGroup g = GUIMain.Instance.getGUIComponentGroup(group);
        Rect r = GUIMain.Instance.getGUIComponent(g, component)._rect;
        float x = g._groupRect.x + r.x + r.width / 2 + col * 458 + g._listItemDetail._scrolledX;
        float y = g._groupRect.y + r.y + r.height / 2 + row * g._listItemDetail._nextItemDeltaY + g._listItemDetail._scrolledY;
        host.Execute("click " + x + " " + y);
    }

    static string Popup(int id) { return "\"" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, id) + "\""; }

    [Fact]
    public void ShangCheng_buys_on_the_server_and_shows_its_refusal()
    {
        var host = Camp("liubei01");
        host.Execute("press menu btnShangCheng");
        host.Execute("wait");
        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        // btn1 confirms, the wait lets the server's answer set cash to 500, and btn2 closes the
        // result.
        host.Execute("press popupTips btn1");
        host.Execute("wait");
        Assert.Equal(500, Inv.cash);
        host.Execute("press popupTips btn2");

        // the client believes in gold coins the server does not have
        Inv.goldcoin = 100;
        // The egg draw goes to the server, which refuses it with popup 61, so cash stays at 500.
        host.Execute("press shangChengRad radEgg");
        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        host.Execute("press popupTips btn1");
        host.Execute("wait");
        host.Execute("frames 200");
        Assert.Contains(Popup(61), host.Execute("screen"));
        Assert.Equal(500, Inv.cash);
    }

    [Fact]
    public void Charging_gold_coins_is_ordered_from_the_server_and_refused_by_the_unpaid_store()
    {
        var host = Camp("yuanshao");
        host.Execute("press menu btnShangCheng");
        host.Execute("wait");
        host.Execute("press shangChengRad radGoldcoin");
        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        // 300 frames and a wait let both the store and the server answer before the shop step is
        // read.
        host.Execute("frames 300");
        host.Execute("wait");
        // the store was reached and its answer taken: the shop is idle again, with no gold coins
        Assert.Equal(ItemMallManager.ShopStepEnum.IDLE, ItemMallManager.Instance.shopStep);
        Assert.Equal(0, Inv.goldcoin);
    }

    [Fact]
    public void ChengJiu_lists_the_servers_achievements_with_no_reward_before_they_are_reached()
    {
        var host = Camp("yuanshu1");
        host.Execute("press mainB btnChengJiu");
        host.Execute("wait");
        string screen = host.Execute("screen");
        Assert.Contains("\"\u541b\u4e3b\u7b49\u7ea7\u8fbe\u5230 5\"", screen);
        Assert.Contains("\"1/5\"", screen);
        // Component names appear in the dump as group_component, so a missing
        // chengJiuScroll_btnGetReward means no reward button is shown.
        Assert.DoesNotContain("chengJiuScroll_btnGetReward", screen);
    }

    [Fact]
    public void Ally_request_is_answered_and_the_ally_removed()
    {
        // The first player must exist on the server before the second searches for it, and its
        // five-character nickname is the search text.
        Camp("guanyu01");
        var host = Camp("zhangfei");
        host.Execute("press mainB btnAlly");
        host.Execute("wait");
        host.Execute("press allyOptionBtn radRequestAlly");
        host.Execute("press allyA tips");
        host.Execute("type guany");
        host.Execute("press allyA btnSearch");
        host.Execute("wait");
        Assert.Contains("\"guany\"", host.Execute("screen"));
        PressRow(host, "allyScrollList", "btnRequest", 0);
        host.Execute("wait");
        Assert.Contains(Popup(142), host.Execute("screen"));

        // The first player logs in again on a new folder, so the pending request it sees came from
        // the server.
        host = Camp("guanyu01", false);
        host.Execute("press mainB btnAlly");
        host.Execute("wait");
        host.Execute("press allyOptionBtn radRequestList");
        host.Execute("wait");
        Assert.Contains("\"zhang\"", host.Execute("screen"));
        // Accepting is answered with popup 140.
        PressRow(host, "allyScrollList", "btnAccept", 0);
        host.Execute("wait");
        Assert.Contains(Popup(140), host.Execute("screen"));

        // the list as the server sends it: the ally is one row, and gone once removed
        host = Camp("guanyu01", false);
        host.Execute("press mainB btnAlly");
        host.Execute("wait");
        // 1/20 counts the one ally after the accept.
        Assert.Contains("\"1/20\"", host.Execute("screen"));
        Assert.Contains("\"zhang\"", host.Execute("screen"));
        PressRow(host, "allyScrollList", "btnRemove", 0);
        host.Execute("wait");
        Assert.Contains(Popup(144), host.Execute("screen"));
        host.Execute("press popupTips btn2");
        // Once btn2 closes popup 144, the removed ally is no longer on the list.
        Assert.DoesNotContain("\"zhang\"", host.Execute("screen"));
    }

    [Fact]
    public void PaiHang_boards_list_every_player_with_the_players_own_place_on_top()
    {
        // Two players exist, so every board has two rows.
        Camp("caocao01");
        var host = Camp("sunquan1");
        host.Execute("press mainB btnPaiHang");
        foreach (string board in new[] { "radTaoFa", "radLevel", "radZhanLi" })
        {
            host.Execute("press paiHang " + board);
            host.Execute("wait");
            string screen = host.Execute("screen");
            // Each board shows the player's own place, 2, in the label at [193,100,90,40]. Below
            // it, the rows at y 195 and 235 hold the first-registered player and then this one.
            Assert.Contains("label [193,100,90,40] \"2\"", screen);
            Assert.Matches("label \\[\\d+,195,90,30\\] \"caoca\"", screen);
            Assert.Matches("label \\[\\d+,235,90,30\\] \"sunqu\"", screen);
        }
        // The player's own totalZhanLi appears on the last board shown.
        Assert.Contains("\"" + Inv.totalZhanLi + "\"", host.Execute("screen"));
    }

    [Fact]
    public void TaoFa_lists_targets_and_one_is_chosen()
    {
        Camp("machao01");
        var host = Camp("huangzh1");
        host.Execute("press mainB btnTaoFa");
        host.Execute("wait");
        GUIMain.GUIComponentGroup list = GUIMain.Instance.getGUIComponentGroup("taoFaScrollList");
        // The list must have a row before select1 in row 0 is pressed.
        Assert.True(list._listItemDetail._curItemCount > 0);
        PressRow(host, "taoFaScrollList", "select1", 0);
        // After a target is chosen, the reward label no longer shows all zeros.
        Assert.DoesNotContain("\"Fame0 Cash0\\nExp0\"", host.Execute("screen"));
    }

    [Fact]
    public void RenWu_quick_play_is_paid_and_rewarded_by_the_server()
    {
        var host = Camp("zhugeli1");
        host.Execute("press mainB btnRenWu");
        host.Execute("wait");
        StageInfo stage = Inv.stageInfoRes.stageInfoArray[0];
        PressRow(host, "renWuExpVScroll", "btnTaoFa", 0);
        host.Execute("wait");
        // A new account starts with 50 energy and 2000 cash, so the server's answer is checked
        // against those.
        Assert.Equal(50 - stage.payBattleEnergy, Inv.battleEnergy);
        Assert.Equal(2000 + stage.quickPlayRewardCash, Inv.cash);
        Assert.Equal(1, Inv.getStageProcess(stage.stageId).quickPlayCount);
    }

    [Fact]
    public void ZhengTao_starts_a_stage_with_a_helper_who_is_then_offered_as_an_ally()
    {
        try
        {
            // The player registered first is the one offered as helper on the backing list.
            Camp("xuchu001");
            var host = Camp("dianwei1");
            host.Execute("press mainB btnZhengTao");
            host.Execute("wait");
            host.Execute("press zhengTaoA btnZhengTao");
            host.Execute("wait");
            Assert.IsType<GUIBackingStateHandler>(Current);
            Assert.Contains("\"xuchu\"", host.Execute("screen"));
            PressRow(host, "backingScrollList", "btnList", 0);
            host.Execute("press backingA btnConfirm");
            host.Execute("wait");
            // Confirming loads the battle stage's level and takes its energy cost from the 50 a
            // new player starts with.
            Assert.Equal(Inv.battleStageInfo.levelName, host.Execute("level"));
            Assert.Equal(50 - Inv.battleStageInfo.payBattleEnergy, Inv.battleEnergy);
            Assert.NotNull(Inv.battleGuestCharArray);

            // the battle fought and won, the camp opens on the offer to add the helper
            for (int i = 0; i < 6000 && BattleMain.findInstance != null && BattleMain.findInstance.State < BattleMain.InterfaceState.WINNING; i += 8)
            {
                // For up to 6000 frames, in steps of 8, the screen is clicked at 860,540 whenever
                // no input is queued. This stops once the battle reaches WINNING or no BattleMain
                // is left.
                if (Input.QueuedActions == 0) host.Execute("click 860 540");
                host.Execute("frames 8");
            }
            for (int i = 0; i < 3000 && BattleMain.findInstance != null; i++)
            {
                if (i % 8 == 0 && Input.QueuedActions == 0)
                {
                    // On every eighth frame with no queued input, the last button in the dump is
                    // clicked at its centre, so [100,200,80,40] gives 140 220. With no button on
                    // screen, 480,320 is clicked.
                    var buttons = System.Text.RegularExpressions.Regex.Matches(host.Execute("screen"), @"button \[(\d+),(\d+),(\d+),(\d+)\]");
                    if (buttons.Count > 0)
                    {
                        var g = buttons[buttons.Count - 1].Groups;
                        host.Execute("click " + (int.Parse(g[1].Value) + int.Parse(g[3].Value) / 2) + " " + (int.Parse(g[2].Value) + int.Parse(g[4].Value) / 2));
                    }
                    else host.Execute("click 480 320");
                }
                // Frames run one at a time, up to 3000, until no BattleMain is left.
                host.Execute("frames 1");
            }
            host.Execute("wait");
            // Back in the camp the helper is offered as an ally. btnYes sends the request, which
            // is answered with popup 142.
            Assert.IsType<GUIAddAllyStateHandler>(Current);
            Assert.Contains("\"xuchu\"", host.Execute("screen"));
            host.Execute("press addAllyB btnYes");
            host.Execute("wait");
            Assert.Contains(Popup(142), host.Execute("screen"));
            host.Execute("press popupTips btn2");
            host.Execute("wait");
            // Closing that popup returns to the ZhengTao screen.
            Assert.IsType<GUIZhengTaoStateHandler>(Current);
        }
        // the camp's next start (the game's next run) opens on its home screen
        finally { GUIMainEventHandler.DefaultState(null); }
    }

    [Fact]
    public void Ally_shop_shows_its_egg_pool_and_wants_ally_points()
    {
        var host = Camp("simayi01");
        host.Execute("press mainB btnAlly");
        host.Execute("wait");
        host.Execute("press allyOptionBtn radEgg");
        // The ally tab's row 0 opens a pool of four entries.
        PressRow(host, "allyShopScrollList", "btnContent", 0, 0);
        Assert.IsType<GUIEggPoolStateHandler>(Current);
        Assert.Equal(4, GUIMain.Instance.getGUIComponentGroup("eggPoolScrollList")._listItemDetail._curItemCount);

        host.Execute("press eggPoolA btnBuy");
        // A new player has no ally points, so buying raises popup 149.
        Assert.Contains(Popup(149), host.Execute("screen"));
        host.Execute("press popupTips btn2");
        host.Execute("press eggPoolA btnBack");
        Assert.IsType<GUIAllyStateHandler>(Current);
    }

    [Fact]
    public void Gift_online_ticks_the_claimed_days_and_offers_no_second_claim()
    {
        var host = Camp("sunjian1");
        // Gold coins are given on the server and read back by logging in again, so the client
        // starts with PAY_GOLDCOIN.
        Assert.True(_server.GiveGoldCoin("sunjian1", GUIGiftStateHandler.PAY_GOLDCOIN));
        host = Camp("sunjian1", false);
        host.Execute("press mainB btnGift");
        host.Execute("wait");
        host.Execute("press giftLogin btnGetGift");
        host.Execute("wait");
        // The claim popup's label starts with popup text 109 followed by a line break.
        Assert.Contains("\"" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 109) + "\\n", host.Execute("screen"));
        host.Execute("press popupTips btn2");
        // Day 0 now shows its claimed mark and no claim button.
        Assert.Contains("<giftLogin_gotGift0>", host.Execute("screen"));
        Assert.DoesNotContain("<giftLogin_btnGetGift0>", host.Execute("screen"));

        host.Execute("press giftOptionBtn radCharge");
        host.Execute("press giftLogin btnPayGift");
        host.Execute("wait");
        host.Execute("press popupTips btn2");
        Assert.Contains("<giftLogin_gotGift0>", host.Execute("screen"));
        Assert.DoesNotContain("<giftLogin_btnPayGift0>", host.Execute("screen"));
        // Each gift is claimed once, and neither can be claimed again.
        Assert.Equal((1, 0, 1, 0), (Inv.gotDayLoginGiftCount, Inv.canGotDayLoginGiftFlag, Inv.gotPayDayLoginGiftCount, Inv.canGotPayDayLoginGiftFlag));
    }

    [Fact]
    public void ZhuangBei_online_changes_the_team_twice_after_taking_a_member_out()
    {
        var host = Camp("sunce001");
        // Single fails unless exactly one owned character has info id 1032. Its unique id is
        // checked for after the changes.
        string archer = Inv.charAttribArray.Single(c => c.charInfo.charInfoId == 1032).charUniqueId;
        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengHeadIcon btnHeadIcon3");
        host.Execute("press buZhengRadB btnChangeChar");
        // Taking the member out leaves two in the team.
        host.Execute("press zhuangBeiEquiped btnUnequip");
        host.Execute("wait");
        Assert.Equal(2, Inv.battleCharUniqueIds.Count);

        // The first btnEquip fills the empty place, making three. The second changes the team
        // without growing it, and the character with id 1032 stays in it.
        host.Execute("press zhuangBeiScrollList btnEquip");
        host.Execute("wait");
        Assert.Equal(3, Inv.battleCharUniqueIds.Count);
        host.Execute("press zhuangBeiScrollList btnEquip");
        host.Execute("wait");
        Assert.Equal(3, Inv.battleCharUniqueIds.Count);
        Assert.Contains(archer, Inv.battleCharUniqueIds);
        // No logged error may mention an exception during the changes.
        Assert.DoesNotContain(Engine.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void QiangFa_online_embeds_a_ruby_which_leaves_the_bag_once()
    {
        var host = Camp("sunquan2");
        // The count of item 4013 is taken before embedding.
        int rubies = Inv.getItemQtyX(4013);
        CampTests.ChooseTarget(host, "radXiangQian", "btnWuQi");
        CampTests.ChooseJiSi(host, "qiangFaXiangQian", 1);
        host.Execute("press qiangFaXiangQian btnXiangQian");
        host.Execute("wait");
        Assert.Contains(Popup(189), host.Execute("screen"));
        Assert.Equal(rubies - 1, Inv.getItemQtyX(4013));

        // Logging in again reloads from the server: the count is still one lower, and some item's
        // slot holds 4013.
        Camp("sunquan2", false);
        Assert.Equal(rubies - 1, Inv.getItemQtyX(4013));
        Assert.Contains(Inv.invItemDataArray, d => d.slotItemInfos.Any(i => i != null && i.itemId == 4013));
    }

    [Fact]
    public void BingFu_gives_energy_in_its_hours_and_otherwise_offers_the_shops_energy()
    {
        var host = Camp("xunyu001");
        host.Execute("press mainB btnBingFu");
        host.Execute("wait");
        Inv.battleEnergy = 10;
        // The hour is read before the press so the expected branch can be chosen.
        int hour = System.DateTime.Now.Hour;
        host.Execute("press bingfuA btnBingFu");
        host.Execute("wait");
        // From 12 to 14 and from 18 to 20, the screen gives energy with popup 154, and 10 plus 20
        // makes 30. From 20 on, only the unchanged energy is checked.
        if ((hour >= 12 && hour < 14) || (hour >= 18 && hour < 20))
        {
            Assert.Contains(Popup(154), host.Execute("screen"));
            Assert.Equal(30, Inv.battleEnergy);
        }
        else if (hour < 18)
        {
            // Outside those hours and before 18, popup 155 offers the shop, and btn1 opens it with
            // energy unchanged.
            Assert.Contains(Popup(155), host.Execute("screen"));
            host.Execute("press popupTips btn1");
            Assert.IsType<GUIShangChengStateHandler>(Current);
            Assert.Equal(10, Inv.battleEnergy);
        }
        else Assert.Equal(10, Inv.battleEnergy);
    }
}
