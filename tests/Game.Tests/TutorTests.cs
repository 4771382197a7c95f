/*
 * Drives the game through GameHost text commands (press, click, wait, frames, screen, level) and
 * checks that camp tutor lessons run and finish offline, and that QiangFa upgrades reach and
 * persist on a test server online. Camp builds an offline host with a fresh data folder and marks
 * every lesson done except the listed ones. It then runs an optional setup, saves, and steps
 * through the sound and start pages into the camp. PressRow turns a list group's component
 * rectangle into a screen click for a row and column. ChooseTarget and ChooseJiSi build on it to
 * pick the upgrade target and the cards it consumes. The tests read shared singletons such as
 * Inventory.mainInstance and GUIMainEventHandler.Instance, so asserts see whatever the last
 * command left there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The camp's lessons after Main and King (GUITutorStateHandler's chain), offline, and QiangFa online.
public class TutorTests
{
    static Inventory Inv { get { return Inventory.mainInstance; } }
    static GUIStateHandler Current { get { return GUIMainEventHandler.Instance.CurStateHandler; } }
    /// <summary>
    /// the tip text is wrapped in double quotes so the screen assertions look for it as a quoted
    /// string.
    /// </summary>
    static string Tip(int id) { return "\"" + TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, id) + "\""; }

    // the saved player in the camp with the given lessons still to take; `before` sets him up first
    internal static GameHost Camp(System.Action before, params Inventory.TutorLesson[] lessonsLeft)
    {
        // GUIMainEventHandler is a shared instance, so its state goes back to default before the
        // new host is built.
        GUIMainEventHandler.DefaultState(null);
        var host = new GameHost(new[] { "--offline", "--data", HostTests.NewDataFolder() });
        Inv.playerName = "Tester";
        // flag i is true (lesson taken) unless lesson i is listed; with only GUI_BU_ZHENG listed,
        // that one flag stays false.
        for (int i = 0; i < Inv.tutorFlags.Length; i++) Inv.tutorFlags[i] = !lessonsLeft.Contains((Inventory.TutorLesson)i);
        // the setup runs after the flags are set and before saveGame, so its changes to equipment
        // or cash are in the save the start page loads.
        before?.Invoke();
        Inv.saveGame();
        host.Execute("press soundPage btnOpen");
        host.Execute("press startPage btnPressToStart");
        host.Execute("wait");
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
        return host;
    }

    // a click on a component of row `row`, column `col` of a list group, as a lesson draws it (not scrolled)
    static void PressRow(GameHost host, string group, string component, int row, int col = 0)
    {
        GUIMain.GUIComponentGroup g = GUIMain.Instance.getGUIComponentGroup(group);
        Rect r = GUIMain.Instance.getGUIComponent(g, component)._rect;
        // the click lands at the centre of the component, moved down one item step per row and
        // right 457 pixels per column; the callers turn a list index 3 into row 1, column 1.
        host.Execute("click " + (g._groupRect.x + r.x + r.width / 2 + col * 457) + " " + (g._groupRect.y + r.y + r.height / 2 + row * g._listItemDetail._nextItemDeltaY));
    }

    static void Run(GameHost host, params string[] commands)
    {
        // commands run in order and their output is dropped, so callers read state or the screen
        // afterwards.
        foreach (string c in commands) host.Execute(c);
    }

    [Fact]
    public void BuZheng_lesson_brings_the_1032_card_into_the_team_equips_him_and_sets_the_second_battle_item()
    {
        // only the BuZheng lesson is left, and its first tip (10) must already be showing in the
        // camp.
        var host = Camp(null, Inventory.TutorLesson.GUI_BU_ZHENG);
        Assert.Contains(Tip(10), host.Execute("screen"));
        CharAttrib archer = Inv.charAttribArray.Single(c => c.charInfo.charInfoId == 1032);

        Run(host, "press menu btnBuZheng", "press buZhengHeadIcon btnHeadIcon1", "click 480 320",
            "press buZhengHeadIcon btnHeadIcon2", "press buZhengRadB btnChangeChar", "press zhuangBeiScrollList btnEquip",
            "press zhuangBeiA btnBack", "click 480 320", "press buZhengRadEquip radWuQi", "press zhuangBeiScrollList btnEquip");
        // the 1032 card now sits in the second team place, index 1.
        Assert.Equal(archer.charUniqueId, Inv.battleCharUniqueIds[1]);
        Assert.Equal(4001, archer.equipment[CharAttrib.WEAPON_SLOT].itemInfo.itemId);

        // each armour tab is opened in turn and its first listed piece is equipped; only the leg
        // armour result is checked afterwards.
        foreach (string armour in new[] { "radTouKui", "radKuiJia", "radTuiJia" })
            Run(host, "press zhuangBeiEquipType " + armour, "press zhuangBeiScrollList btnEquip");
        Assert.Equal(4004, archer.equipment[CharAttrib.LEG_ARMOR_SLOT].itemInfo.itemId);
        Run(host, "press menu btnBuZheng", "click 480 320", "press buZhengRadB btnItem2");
        Assert.Contains(Tip(14), host.Execute("screen"));
        // row 1 of the list is the item that becomes the second battle item, 4011.
        PressRow(host, "zhuangBeiScrollList", "btnEquip", 1);
        Assert.Equal(4011, Inv.battleItemIds[1]);
        // equipping the item doesn't end the lesson; it ends only on the next press of btnBuZheng,
        // which then leaves the BuZheng screen current.
        Assert.True(GUITutorStateHandler.Instance.inTutorMode());

        host.Execute("press menu btnBuZheng");
        Assert.False(GUITutorStateHandler.Instance.inTutorMode());
        Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_BU_ZHENG]);
        Assert.IsType<GUIBuZhengStateHandler>(Current);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void UpLevel_lesson_follows_the_shop_lesson_and_feeds_the_bought_sword_to_the_equipped_one()
    {
        // the setup equips the one 4001 sword on the team's first general and sets the cash to
        // 3500, enough for the shop lesson to start.
        var host = Camp(() =>
        {
            InvItemData worn = Inv.invItemDataArray.Single(d => d.itemInfo.itemId == 4001);
            Inv.getCharAttrib(Inv.battleCharUniqueIds[0]).equipItem(worn, -1, out InvItemData none);
            Inv.cash = 3500;
        }, Inventory.TutorLesson.GUI_BUY_ITEMMALL, Inventory.TutorLesson.GUI_UP_LEVEL);
        // the worn sword is taken before buying, so the later checks can tell it from the bought
        // one.
        InvItemData sword = Inv.invItemDataArray.Single(d => d.itemInfo.itemId == 4001);
        Run(host, "press menu btnShangCheng", "press shangChengRad radItem");
        PressRow(host, "shangChengScroll", "btnBuy", 0);
        Assert.Equal(2, Inv.invItemDataArray.Count(d => d.itemInfo.itemId == 4001));
        // the purchase costs 1500 (3500 to 2000) and adds a second 4001.
        Assert.Equal(2000, Inv.cash);

        // closing the purchase popup and waiting two frames moves the chain on to the UpLevel
        // lesson (tip 22).
        Run(host, "press popupTips btn2", "frames 2");
        Assert.Contains(Tip(22), host.Execute("screen"));
        Run(host, "press menu btnQiangFa", "press qiangFaLeftPanelMenu btnWuQi", "frames 1");
        var cangKu = GUIMainEventHandler.Instance.GetComponent<GUICangKuStateHandler>();
        int index = cangKu.findItemEquipedIndex(4001);
        // warehouse cards are laid out two to a row, so index / 2 gives the row and index % 2 the
        // column.
        PressRow(host, "cangKuScrollList", "btnQiangHua", index / 2, index % 2);
        Assert.Contains(Tip(25), host.Execute("screen"));
        Run(host, "press qiangFaShengJi radNormalCuiLian", "press qiangFaShengJi btnChooseCard", "press jiSiScrollList chkBox",
            "click 480 600", "press jiSiA btnConfirm", "press qiangFaShengJi btnUpLevel");

        Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_UP_LEVEL]);
        Assert.False(GUITutorStateHandler.Instance.inTutorMode());
        // the bought sword was consumed, so only the worn one is left, and it is still equipped.
        Assert.Equal(new[] { sword }, Inv.invItemDataArray.Where(d => d.itemInfo.itemId == 4001));
        Assert.True(Inv.isItemEquiped(sword));
        // the exp the level-up gives is UP_LEVEL_CARD_EXP times (rare + 1); the sword keeps it as
        // modExp plus the first modLevel entries of modExpTable, so at modLevel 0 modExp alone
        // holds it.
        Assert.Equal(GUIQiangFaStateHandler.UP_LEVEL_CARD_EXP * (sword.itemInfo.rare + 1), sword.modExp + InvItemInfo.modExpTable.Take(sword.modLevel).Sum());
        // feeding the card cost 152 of the 2000 left after the purchase.
        Assert.Equal(2000 - 152, Inv.cash);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TaoFa_lesson_leads_through_the_campaign_to_the_first_stage()
    {
        var host = Camp(null, Inventory.TutorLesson.GUI_TAO_FA);
        Run(host, "press menu btnMain", "press mainB btnZhengTao", "wait", "press zhengTaoB btnStageType");
        Assert.Contains(Tip(42), host.Execute("screen"));
        // btnStageType is pressed a second time once tip 42 shows, then three frames pass before a
        // stage is picked.
        Run(host, "press zhengTaoB btnStageType", "frames 3", "press zhengTaoVScroll btnSelectStage");
        Assert.Contains(Tip(44), host.Execute("screen"));
        // the lesson is not yet marked done while tip 44 shows; the flag is set only once the
        // battle level loads with stage 401.
        Assert.False(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_TAO_FA]);

        host.Execute("press zhengTaoA btnZhengTao");
        Assert.Equal("Rfo_chi_battle01", host.Execute("level"));
        Assert.Equal(401, Inv.battleStageInfo.stageId);
        Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_TAO_FA]);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void Shop_lesson_waits_for_its_cash_and_leaves_the_camp_free()
    {
        // 3499 is one below the 3500 the UpLevel test gives, so the shop lesson must not start,
        // and the menu stays usable.
        var host = Camp(() => Inv.cash = 3499, Inventory.TutorLesson.GUI_BUY_ITEMMALL, Inventory.TutorLesson.GUI_UP_LEVEL);
        host.Execute("frames 5");
        Assert.False(GUITutorStateHandler.Instance.inTutorMode());
        Assert.DoesNotContain(Tip(21), host.Execute("screen"));
        host.Execute("press menu btnCangKu");
        Assert.IsType<GUICangKuStateHandler>(Current);
        Assert.False(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_BUY_ITEMMALL]);

        // the King's salary brings the cash in the same visit: the lesson starts on the next screen
        Run(host, "press menu btnMain", "press charInfo bg", "press kingDetail btnGainSalary", "press popupTips btn2", "frames 2");
        // the salary raises the cash, but no lesson starts while the King screen stays open.
        Assert.False(GUITutorStateHandler.Instance.inTutorMode());
        Run(host, "press kingA btnBack", "frames 2");
        // leaving with btnBack and two frames brings the shop tip up.
        Assert.Contains(Tip(21), host.Execute("screen"));
    }

    // QiangFa: the first kind of card on the left, the card of the warehouse that `find` points at
    static void ChooseTarget(GameHost host, string mode, string kind, System.Func<GUICangKuStateHandler, int> find)
    {
        // mode picks the QiangFa tab and kind the left panel's card type; `find` then gives the
        // index of the target in the warehouse list.
        Run(host, "press menu btnQiangFa", "press qiangFaOptionBtn " + mode, "press qiangFaLeftPanelMenu " + kind);
        int index = find(GUIMainEventHandler.Instance.GetComponent<GUICangKuStateHandler>());
        PressRow(host, "cangKuScrollList", "btnQiangHua", index / 2, index % 2);
        Assert.IsType<GUIQiangFaStateHandler>(Current);
    }

    static void ChooseJiSi(GameHost host, string group, int count)
    {
        host.Execute("press " + group + " btnChooseCard");
        // the first `count` rows of the card list are ticked, top down.
        for (int i = 0; i < count; i++) PressRow(host, "jiSiScrollList", "chkBox", i);
        host.Execute("press jiSiA btnConfirm");
    }

    [Fact]
    public void QiangFa_online_levels_a_general_with_the_spare_card_and_raises_a_helmets_quality_and_level_on_the_server()
    {
        var server = HostTests.StartServer();
        try
        {
            // this host has no --offline flag and points at the test server; the server is stopped
            // in finally even when an assert fails.
            var host = new GameHost(new[] { "--data", HostTests.NewDataFolder(), "--server", server.Url });
            GameConfig.OnlineMode = true;
            host.Execute("frames 3");
            VersusTests.GameLogin(host, server.Url, "zhangfei");
            // every lesson is marked taken so no tutor step gets in the way of the QiangFa
            // screens.
            for (int i = 0; i < Inv.tutorFlags.Length; i++) Inv.tutorFlags[i] = true;
            Application.LoadLevel("Rfo_chi_camp");
            host.Execute("frames 3");

            // level up: the first general of the team takes the 1032 card, the one outside the team
            CharAttrib liuBei = Inv.getCharAttrib(Inv.battleCharUniqueIds[0]);
            ChooseTarget(host, "radShengJi", "btnWuJiang", c => c.findBattleCharIndex(liuBei.charInfo.charInfoId));
            ChooseJiSi(host, "qiangFaShengJi", 1);
            Run(host, "press qiangFaShengJi btnUpLevel", "wait");
            // feeding the one card cost two unit prices.
            Assert.Equal(2000 - 2 * GUIQiangFaStateHandler.UP_LEVEL_UNIT_PRICE, Inv.cash);
            Assert.DoesNotContain(Inv.charAttribArray, c => c.charInfo.charInfoId == 1032);
            int exp = GUIQiangFaStateHandler.UP_LEVEL_CARD_EXP * 2;      // a card of rare 1 and level 1
            // the general stays at level 1 and keeps the whole exp, twice UP_LEVEL_CARD_EXP.
            Assert.Equal((1, exp), (liuBei.level, liuBei.exp));
            host.Execute("press popupTips btn2");

            // quality up: two helmets taken off (the server's charEquipItem) feed the one still worn
            for (int slot = 1; slot <= 2; slot++)
                Run(host, "press menu btnBuZheng", "press buZhengHeadIcon btnHeadIcon" + slot, "press buZhengRadEquip radTouKui",
                    "press zhuangBeiEquiped btnUnequip", "wait");
            ChooseTarget(host, "radShengXin", "btnTouKui", c => c.findItemEquipedIndex(4002));
            // the helmet still worn by the third team place is read before the upgrade, so the
            // later asserts follow that same object.
            InvItemData helmet = Inv.getCharAttrib(Inv.battleCharUniqueIds[2]).equipment[CharAttrib.HELMET_SLOT];
            ChooseJiSi(host, "qiangFaShengXin", 2);
            Run(host, "press qiangFaShengXin btnUpStar", "wait");
            Assert.Equal(1, helmet.quality);
            Assert.Equal(2000 - 2 * GUIQiangFaStateHandler.UP_LEVEL_UNIT_PRICE - GUIQiangFaStateHandler.UP_QUALITY_UNIT_PRICE, Inv.cash);

            // level up of an equipment: the server counts its levels from 1 as the game shows them
            host.Execute("press popupTips btn2");
            ChooseTarget(host, "radShengJi", "btnTouKui", c => c.findItemEquipedIndex(4002));
            ChooseJiSi(host, "qiangFaShengJi", 1);
            Run(host, "press qiangFaShengJi btnUpLevel", "wait", "frames 2");
            // on the client the first level is still modLevel 0 while modExp has grown.
            Assert.Equal(0, helmet.modLevel);
            Assert.True(helmet.modExp > 0);
            // modExp is kept to compare it with what the server sends on the next sign-in.
            int modExp = helmet.modExp;
            host.Execute("press popupTips btn2");

            // what the server keeps: a new sign-in loads the same
            VersusTests.GameLogin(host, server.Url, "zhangfei");
            Assert.Equal(modExp, Inv.invItemDataArray.Single(d => d.itemInfo.itemId == 4002 && d.quality == 1).modExp);
            // the helmet level-up cost two more unit prices, four in all, besides the one quality
            // price.
            Assert.Equal(2000 - 4 * GUIQiangFaStateHandler.UP_LEVEL_UNIT_PRICE - GUIQiangFaStateHandler.UP_QUALITY_UNIT_PRICE, Inv.cash);
            // three generals are left because the 1032 card was consumed.
            Assert.Equal(3, Inv.charAttribArray.Count);
            Assert.Equal(exp, Inv.getCharAttrib(liuBei.charUniqueId).exp);
            Assert.Single(Inv.invItemDataArray, d => d.itemInfo.itemId == 4002);		// the other helmet fed the level-up
            Assert.Empty(Engine.Errors);
        }
        finally { server.Stop(); }
    }
}
