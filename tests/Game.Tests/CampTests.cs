/*
 * Drives the camp menus through a GameHost: each test makes a fresh offline save, goes from the
 * title pages to the camp level, then presses named GUI components and checks the inventory and
 * the screen dump. Camp decides which tutor lessons are still due, PressRow turns a list row into
 * a click, and ChooseTarget followed by ChooseJiSi takes the enhancement menu through its target
 * and its card pick, in that order. Current and Inv read the live state handler and inventory,
 * which change as the presses run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The camp (Rfo_chi_camp), offline, reached from the title with a saved player.
public class CampTests
{
    static GameHost Camp(params Inventory.TutorLesson[] lessonsLeft)
    {
        var host = new GameHost(new[] { "--offline", "--data", HostTests.NewDataFolder() });
        Inventory inv = Inventory.mainInstance;
        inv.playerName = "Tester";
        // Only the lessons passed in stay false: Camp(GUI_MAIN, GUI_KING) leaves those two to run
        // and marks every other lesson done.
        for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = !lessonsLeft.Contains((Inventory.TutorLesson)i);
        // Saving before the title presses makes the camp start from this player.
        inv.saveGame();
        host.Execute("press soundPage btnOpen");
        host.Execute("press startPage btnPressToStart");
        // "wait" lets the camp level finish loading before the level is checked.
        host.Execute("wait");
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
        return host;
    }

    /// <summary>
    /// Read on each use, since every press can change the state handler.
    /// </summary>
    static GUIStateHandler Current { get { return GUIMainEventHandler.Instance.CurStateHandler; } }
    static Inventory Inv { get { return Inventory.mainInstance; } }

    // A click on the centre of a component in row `row` (and column `col` of a two-column list) of a list group.
    static void PressRow(GameHost host, string group, string component, int row, float colDeltaX = 0, int col = 0)
    {
        GUIMain.GUIComponentGroup g = GUIMain.Instance.getGUIComponentGroup(group);
        Rect r = GUIMain.Instance.getGUIComponent(g, component)._rect;
        // Group origin plus the component's centre, shifted by column and scroll: group x 100,
        // component x 20 and width 40, column 1 with a delta of 200 gives 340.
        float x = g._groupRect.x + r.x + r.width / 2 + col * colDeltaX + g._listItemDetail._scrolledX;
        // Each row lies _nextItemDeltaY below the last, plus the list's scroll.
        float y = g._groupRect.y + r.y + r.height / 2 + row * g._listItemDetail._nextItemDeltaY + g._listItemDetail._scrolledY;
        host.Execute("click " + x + " " + y);
    }

    static InvItemData AddItem(int itemId)
    {
        InvItemData item = InvItemData.createItemData(Inv.invItemInfoRes.getItemInfo(itemId), 1, 0);
        // The new item goes straight into the live inventory.
        Inv.addInvItem(item, true);
        return item;
    }

    static string Label(string text) { return "\"" + text + "\""; }

    [Fact]
    public void Camp_home_shows_the_players_resources_team_and_energy()
    {
        var host = Camp();
        string screen = host.Execute("screen");
        // The camp opens on its main screen.
        Assert.IsType<GUIMainStateHandler>(Current);
        Assert.Contains(Label("Tester"), screen);
        Assert.Contains(Label("2000"), screen);
        Assert.Contains(Label("Zhou Tai"), screen);
        Assert.Contains(Label("50/50"), screen);
        Assert.Contains(Label("3/3"), screen);

        // Another head icon puts that general's name on screen.
        host.Execute("press mainA headIcon3");
        Assert.Contains(Label("Taishi Ci"), host.Execute("screen"));
        host.Execute("press mainCard card");
        // Pressing the card shows the kingdom back of the card.
        Assert.Contains("<kingdomBackBg", host.Execute("screen"));
    }

    [Fact]
    public void King_pays_the_salary_and_raises_the_rank_only_with_enough_fame()
    {
        var host = Camp();
        host.Execute("press charInfo bg");
        Assert.IsType<GUIKingStateHandler>(Current);

        // The salary adds SalaryCash to the starting 2000 and counts one taking.
        host.Execute("press kingDetail btnGainSalary");
        Assert.Equal(2000 + Inv.SalaryCash, Inv.cash);
        Assert.Equal(1, Inv.SalaryTaken);
        host.Execute("press popupTips btn2");

        // Without enough fame the rank stays 0 and popup text 41 shows.
        host.Execute("press kingDetail btnUpRank");
        Assert.Equal(0, Inv.rank);
        Assert.Contains(Label(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 41)), host.Execute("screen"));
        // The popup closes by itself within 60 frames.
        host.Execute("frames 60");
        Assert.False(GUIPopupStateHandler.Instance.hasPopup());

        // Full fame lets the same press raise the rank to 1.
        Inv.fame = Inv.MaxFame;
        host.Execute("press kingDetail btnUpRank");
        Assert.Equal(1, Inv.rank);
        host.Execute("press popupTips btn2");

        host.Execute("press kingA btnBack");
        Assert.IsType<GUIMainStateHandler>(Current);
    }

    [Fact]
    public void BuZheng_selects_a_team_member_and_shows_him_in_3D()
    {
        var host = Camp();
        host.Execute("press menu btnBuZheng");
        Assert.IsType<GUIBuZhengStateHandler>(Current);
        // The second head icon selects the second team member.
        host.Execute("press buZhengHeadIcon btnHeadIcon2");
        Assert.Contains(Label("Gan Ning"), host.Execute("screen"));

        host.Execute("press buZhengRadB btnCg3D");
        host.Execute("frames 10");
        // The 3D preview is the only unit in the scene, and it is the second member's.
        Unit preview = Object.FindObjectsOfType<Unit>().Single();
        Assert.Equal(Inv.battleCharUniqueIds[1], preview.GetComponent<CharAttribCPN>().charAttrib.charUniqueId);
    }

    [Fact]
    public void ZhuangBei_equips_and_unequips_an_item_and_lists_no_item_above_the_generals_level()
    {
        var host = Camp();
        CharAttrib first = Inv.getCharAttrib(Inv.battleCharUniqueIds[0]);
        // The starting inventory holds sword 4001, the first item the weapon list offers.
        InvItemData sword = Inv.invItemDataArray.First(d => d.itemInfo.itemId == 4001);
        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengRadEquip radWuQi");
        Assert.IsType<GUIZhuangBeiStateHandler>(Current);
        host.Execute("press zhuangBeiScrollList btnEquip");
        Assert.Same(sword, first.equipment[CharAttrib.WEAPON_SLOT]);
        // Unequipping empties the weapon slot again.
        host.Execute("press zhuangBeiEquiped btnUnequip");
        Assert.Null(first.equipment[CharAttrib.WEAPON_SLOT]);

        // a blade of level 5 is not offered to a general of level 1
        CharAttrib second = Inv.getCharAttrib(Inv.battleCharUniqueIds[1]);
        // An extra blade, 4006, so the second general has a weapon to be refused.
        InvItemData blade = AddItem(4006);
        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengHeadIcon btnHeadIcon2");
        host.Execute("press buZhengRadEquip radWuQi");
        host.Execute("press zhuangBeiScrollList btnEquip");
        // The blade is not listed for a level 1 general, so the equip press sets nothing.
        Assert.Null(second.equipment[CharAttrib.WEAPON_SLOT]);

        // At level 5 the blade is listed and the same presses equip it.
        second.level = 5;
        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengRadEquip radWuQi");
        host.Execute("press zhuangBeiScrollList btnEquip");
        Assert.Same(blade, second.equipment[CharAttrib.WEAPON_SLOT]);

        // the strategist's weapon tab offers his weapon, not his accessory
        AddItem(4009);
        // The accessory 4009 added above is not offered on the weapon tab, so the fan is what gets
        // equipped.
        InvItemData fan = AddItem(4008);
        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengHeadIcon btnHeadIcon4");
        host.Execute("press buZhengRadEquipSupporter radSupporterWuQi");
        host.Execute("press zhuangBeiScrollList btnEquip");
        Assert.Same(fan, Inv.getSupporterAttrib(Inv.battleSupporterUniqueId).equipment[SupporterAttrib.WEAPON_SLOT]);
    }

    [Fact]
    public void ZhuangBei_swaps_a_team_member_and_the_supporter_and_sets_a_battle_item()
    {
        var host = Camp();
        // The one general with info id 1032, expected first in the change list.
        CharAttrib archer = Inv.charAttribArray.Single(c => c.charInfo.charInfoId == 1032);
        // A second supporter, 3002, so there is one to swap in.
        SupporterAttrib other = Inv.addSupporterAttrib(Inv.supporterInfoRes.getSupporterInfo(3002), 0, true);
        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengRadB btnChangeChar");
        host.Execute("press zhuangBeiScrollList btnEquip");
        // The change list's first entry takes the first team slot.
        Assert.Equal(archer.charUniqueId, Inv.battleCharUniqueIds[0]);

        host.Execute("press zhuangBeiA btnBack");
        host.Execute("press buZhengHeadIcon btnHeadIcon4");
        host.Execute("press buZhengRadB btnChangeChar");
        host.Execute("press zhuangBeiScrollList btnEquip");
        Assert.Equal(other.charUniqueId, Inv.battleSupporterUniqueId);

        host.Execute("press menu btnBuZheng");
        host.Execute("press buZhengRadB btnItem1");
        host.Execute("press zhuangBeiScrollList btnEquip");
        // The first item slot takes item 4010.
        Assert.Equal(4010, Inv.battleItemIds[0]);
    }

    [Fact]
    public void CangKu_sorts_shows_a_card_and_discards_an_item()
    {
        var host = Camp();
        host.Execute("press menu btnCangKu");
        Assert.IsType<GUICangKuStateHandler>(Current);
        host.Execute("press cangKuOptionBtn radBinQi");
        Assert.Contains(Label("Iron Sword"), host.Execute("screen"));

        host.Execute("press cangKuOptionBtn btnSort");
        // Sort opens a popup, found by its OK button's name in the dump.
        Assert.Contains("<sortContent_btnOk0>", host.Execute("screen"));
        host.Execute("press sortContent btnOk");
        Assert.DoesNotContain("<sortContent_btnOk0>", host.Execute("screen"));

        host.Execute("press cangKuScrollList btnIcon");
        Assert.Contains("<cardBg_bg0>", host.Execute("screen"));
        host.Execute("press cardBg bg");
        Assert.DoesNotContain("<cardBg_bg0>", host.Execute("screen"));

        // The count before discarding; one entry goes.
        int count = Inv.invItemDataArray.Count;
        host.Execute("press cangKuScrollList btnSheQi");
        host.Execute("press popupTips btn1");
        Assert.Equal(count - 1, Inv.invItemDataArray.Count);
        // The discarded row was the only 4001 sword.
        Assert.DoesNotContain(Inv.invItemDataArray, d => d.itemInfo.itemId == 4001);
    }

    // menu QiangFa, a kind of card on the left, the first card of the filtered warehouse
    internal static void ChooseTarget(GameHost host, string mode, string kind)
    {
        // The mode radio picks the operation, the left panel the kind of card, and the first
        // warehouse card becomes the target.
        host.Execute("press menu btnQiangFa");
        Assert.IsType<GUIQiangFaStateHandler>(Current);
        host.Execute("press qiangFaOptionBtn " + mode);
        host.Execute("press qiangFaLeftPanelMenu " + kind);
        host.Execute("press cangKuScrollList btnQiangHua");
        Assert.IsType<GUIQiangFaStateHandler>(Current);
    }

    internal static void ChooseJiSi(GameHost host, string group, int count)
    {
        // Opens the card pick and ticks rows 0 to count - 1 with PressRow, then confirms back to
        // QiangFa.
        host.Execute("press " + group + " btnChooseCard");
        Assert.IsType<GUIJiSiStateHandler>(Current);
        for (int i = 0; i < count; i++) PressRow(host, "jiSiScrollList", "chkBox", i);
        host.Execute("press jiSiA btnConfirm");
        Assert.IsType<GUIQiangFaStateHandler>(Current);
    }

    [Fact]
    public void QiangFa_raises_an_items_level_with_a_sacrificed_card_and_refuses_without_cash()
    {
        var host = Camp();
        // A second 4001 sword, the card to sacrifice.
        AddItem(4001);
        ChooseTarget(host, "radShengJi", "btnWuQi");
        ChooseJiSi(host, "qiangFaShengJi", 1);

        // 100 cash is below the price of 152, so the level-up is refused.
        Inv.cash = 100;
        host.Execute("press qiangFaShengJi btnUpLevel");
        Assert.Contains(Label(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 184), 152)), host.Execute("screen"));
        Assert.Equal(100, Inv.cash);
        // A refusal keeps both swords and the cash.
        Assert.Equal(2, Inv.invItemDataArray.Count(d => d.itemInfo.itemId == 4001));
        host.Execute("press popupTips btn2");

        Inv.cash = 2000;
        host.Execute("press qiangFaShengJi btnUpLevel");
        Assert.Equal(2000 - 152, Inv.cash);
        Assert.Contains("\"Level up: ", host.Execute("screen"));
        // Single: the sacrificed sword was used up.
        InvItemData sword = Inv.invItemDataArray.Single(d => d.itemInfo.itemId == 4001);
        // The card's exp, UP_LEVEL_CARD_EXP times rare + 1, equals the sword's leftover modExp
        // plus the table's first modLevel entries: at modLevel 2 the first two entries are added.
        Assert.Equal(GUIQiangFaStateHandler.UP_LEVEL_CARD_EXP * (sword.itemInfo.rare + 1), sword.modExp + InvItemInfo.modExpTable.Take(sword.modLevel).Sum());
    }

    [Fact]
    public void QiangFa_raises_a_generals_quality_with_two_cards_like_him()
    {
        var host = Camp();
        // Three each of generals 1030 and 1031, so two cards like the target are there to pick.
        for (int i = 0; i < 3; i++)
        {
            Inv.addCharAttrib(Inv.charInfoRes.getCharInfo(1030), 0, 1, true);
            Inv.addCharAttrib(Inv.charInfoRes.getCharInfo(1031), 0, 1, true);
        }
        int count = Inv.charAttribArray.Count;
        ChooseTarget(host, "radShengXin", "btnWuJiang");
        ChooseJiSi(host, "qiangFaShengXin", 2);
        host.Execute("press qiangFaShengXin btnUpStar");
        Assert.Equal(2000 - GUIQiangFaStateHandler.UP_QUALITY_UNIT_PRICE, Inv.cash);
        // Both sacrificed generals leave the list, the price is paid, and one general is now
        // quality 1.
        Assert.Equal(count - 2, Inv.charAttribArray.Count);
        Assert.Single(Inv.charAttribArray, c => c.quality == 1);
    }

    [Fact]
    public void QiangFa_embeds_a_gem_in_a_weapons_slot()
    {
        var host = Camp();
        InvItemData sword = Inv.invItemDataArray.First(d => d.itemInfo.itemId == 4001);
        InvItemData gem = Inv.invItemDataArray.First(d => d.itemInfo.itemId == 4013);
        // The gem stack's size before embedding; one is used.
        int gems = gem.qty;
        ChooseTarget(host, "radXiangQian", "btnWuQi");
        ChooseJiSi(host, "qiangFaXiangQian", 1);
        host.Execute("press qiangFaXiangQian btnXiangQian");
        // The first slot of the first sword now holds the gem's item info.
        Assert.Same(gem.itemInfo, sword.slotItemInfos[0]);
        Assert.Equal(gems - 1, gem.qty);
        Assert.Equal(2000 - GUIQiangFaStateHandler.XIANG_QIAN_UNIT_PRICE, Inv.cash);
    }

    [Fact]
    public void Settings_popup_turns_the_music_off_and_on_and_asks_before_leaving()
    {
        var host = Camp();
        // The finally block turns the music flag back on for later tests.
        try
        {
            host.Execute("press menu btnSetting");
            Assert.Contains("<popupSettingNormal_btnBack0>", host.Execute("screen"));
            host.Execute("press popupSettingNormal btnCloseBGMusic");
            Assert.False(GameConfig.EnableBackgroundMusic);
            // Turning music off also stops the camp's audio source.
            Assert.False(GUIMainEventHandler.Instance.GetComponent<AudioSource>().isPlaying);
            host.Execute("press popupSettingNormal btnOpenBGMusic");
            Assert.True(GameConfig.EnableBackgroundMusic);

            host.Execute("press popupSettingNormal btnLeaveGame");
            // Leaving asks first with popup text 50.
            Assert.Contains(Label(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 50)), host.Execute("screen"));
            host.Execute("press popupTips btn3");
            host.Execute("press popupSettingNormal btnBack");
            Assert.DoesNotContain("<popupSettingNormal_btnBack0>", host.Execute("screen"));
        }
        finally { GameConfig.EnableBackgroundMusic = true; }
    }

    [Fact]
    public void Energy_info_bars_follow_the_energy_left()
    {
        var host = Camp();
        // Half of the maximum energy, in integer division.
        Inv.battleEnergy = Inv.BattleEnergyMax / 2;
        // One frame for the labels and the bar to show the new value.
        host.Execute("frames 1");
        string screen = host.Execute("screen");
        Assert.Contains(Label(Inv.BattleEnergyMax / 2 + "/" + Inv.BattleEnergyMax), screen);
        // The energy bar's rectangle at half energy.
        Assert.Contains("[600,4,75,12] <charEnergyInfo_battleEnergyBar0>", screen);
    }

    [Fact]
    public void Main_and_King_tutorials_run_as_the_tutor_flags_ask_and_are_saved()
    {
        // Only the main and king lessons are left, so the camp starts in tutor mode.
        var host = Camp(Inventory.TutorLesson.GUI_MAIN, Inventory.TutorLesson.GUI_KING);
        Assert.True(GUITutorStateHandler.Instance.inTutorMode());
        // The 200 frames give the lesson time to come up before its taps.
        host.Execute("frames 200");
        host.Execute("press mainA headIcon1");
        host.Execute("press mainCard card");
        host.Execute("frames 30");
        host.Execute("press mainCard card");
        host.Execute("frames 30");
        host.Execute("press charInfo bg");
        // Reaching the king screen finishes the main lesson and sets its flag.
        Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_MAIN]);
        Assert.IsType<GUIKingStateHandler>(Current);

        host.Execute("frames 5");
        // The king lesson opens with its salary hint.
        Assert.Contains(Label("Tap here to take your salary."), host.Execute("screen"));
        host.Execute("press kingDetail btnGainSalary");
        host.Execute("press popupTips btn2");
        host.Execute("frames 200");
        host.Execute("press kingA btnBack");
        // Going back from the king screen finishes the king lesson and sets its flag.
        Assert.True(Inv.tutorFlags[(int)Inventory.TutorLesson.GUI_KING]);
        Assert.IsType<GUIMainStateHandler>(Current);
    }
}
