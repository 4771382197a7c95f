using System.Linq;
using UnityEngine;
using Xunit;

// The camp's shop, egg pools, achievements and the other camp screens, offline (the game's own offline mode).
public class ShopTests
{
    static GameHost Camp()
    {
        var host = new GameHost(new[] { "--offline", "--data", HostTests.NewDataFolder() });
        Inventory inv = Inventory.mainInstance;
        inv.playerName = "Tester";
        for (int i = 0; i < inv.tutorFlags.Length; i++) inv.tutorFlags[i] = true;
        inv.saveGame();
        host.Execute("press soundPage btnOpen");
        host.Execute("press startPage btnPressToStart");
        host.Execute("wait");
        Assert.Equal("Rfo_chi_camp", host.Execute("level"));
        return host;
    }

    static GUIStateHandler Current { get { return GUIMainEventHandler.Instance.CurStateHandler; } }
    static Inventory Inv { get { return Inventory.mainInstance; } }
    static string Label(string text) { return "\"" + text + "\""; }
    static string Popup(int id) { return Label(TextResLang.get(GameConfig.TextResGroupEnum.Popup, id)); }

    // a click on a component of a list row (and of the second column of the shop's two-column rows)
    static void PressRow(GameHost host, string group, string component, int row, int col = 0)
    {
        GUIMain.GUIComponentGroup g = GUIMain.Instance.getGUIComponentGroup(group);
        Rect r = GUIMain.Instance.getGUIComponent(g, component)._rect;
        float x = g._groupRect.x + r.x + r.width / 2 + col * 458 + g._listItemDetail._scrolledX;
        float y = g._groupRect.y + r.y + r.height / 2 + row * g._listItemDetail._nextItemDeltaY + g._listItemDetail._scrolledY;
        host.Execute("click " + x + " " + y);
    }

    static int Qty(int itemId)
    {
        return Inv.findItemData(Inv.invItemInfoRes.getItemInfo(itemId)).Sum(d => d.qty);
    }

    [Fact]
    public void ShangCheng_lists_the_goods_and_buys_with_cash()
    {
        var host = Camp();
        host.Execute("press menu btnShangCheng");
        Assert.IsType<GUIShangChengStateHandler>(Current);
        string screen = host.Execute("screen");
        Assert.Contains(Label("\u91d1\u521b\u836f"), screen);
        Assert.Contains(Label("500 " + TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 7)), screen);

        int qty = Qty(5010);
        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        Assert.Contains(Popup(54), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.Equal(1500, Inv.cash);
        Assert.Equal(qty + 5, Qty(5010));
    }

    [Fact]
    public void ShangCheng_refuses_without_gold_coins_and_the_store_refuses_an_unpaid_charge()
    {
        var host = Camp();
        host.Execute("press menu btnShangCheng");
        PressRow(host, "shangChengScroll", "btnBuy", 0, 1);
        Assert.Contains(Popup(44), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.Contains(Label("US$0.99"), host.Execute("screen"));

        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        host.Execute("frames 600");
        Assert.Equal(0, Inv.goldcoin);
        Assert.False(ItemMallManager.Instance.IsWaitingPurchase());
    }

    [Fact]
    public void Egg_pool_shows_what_it_holds_and_draws_one_with_the_roulette()
    {
        var host = Camp();
        Inv.goldcoin = 100;
        int chars = Inv.charAttribArray.Count + Inv.supporterAttribArray.Count;
        host.Execute("press menu btnShangCheng");
        host.Execute("press shangChengRad radEgg");
        PressRow(host, "shangChengScroll", "btnContent", 0, 0);
        Assert.IsType<GUIEggPoolStateHandler>(Current);
        Assert.Equal(6, GUIMain.Instance.getGUIComponentGroup("eggPoolScrollList")._listItemDetail._curItemCount);

        host.Execute("press eggPoolA btnBuy");
        host.Execute("press popupTips btn1");
        host.Execute("frames 200");
        Assert.Equal(75, Inv.goldcoin);
        Assert.Equal(chars + 1, Inv.charAttribArray.Count + Inv.supporterAttribArray.Count);
        host.Execute("press eggListContent btnBack");
        host.Execute("press eggPoolA btnBack");
        Assert.IsType<GUIShangChengStateHandler>(Current);
    }

    [Fact]
    public void ChengJiu_gives_a_reached_achievements_reward_once()
    {
        var host = Camp();
        Inv.getAchievementQuest(1)._counter = 5;
        host.Execute("press mainB btnChengJiu");
        host.Execute("wait");
        Assert.IsType<GUIChengJiuStateHandler>(Current);
        Assert.Contains(Label("5/5"), host.Execute("screen"));

        PressRow(host, "chengJiuScroll", "btnGetReward", 0);
        Assert.Equal(4000, Inv.cash);
        Assert.Equal(1, Inv.getAchievementQuest(1)._gotReward);
        host.Execute("press popupTips btn2");
        PressRow(host, "chengJiuScroll", "btnGetReward", 0);
        PressRow(host, "chengJiuScroll", "btnGetReward", 1);
        Assert.Equal(4000, Inv.cash);
        Assert.Equal(0, Inv.goldcoin);
    }

    [Fact]
    public void Gift_gives_the_days_login_gift_once_and_sends_to_the_shop_for_the_paid_one()
    {
        var host = Camp();
        host.Execute("press mainB btnGift");
        Assert.IsType<GUIGiftStateHandler>(Current);
        host.Execute("press giftLogin btnGetGift");
        Assert.Equal(1, Inv.gotDayLoginGiftCount);
        host.Execute("press giftLogin btnGetGift");
        Assert.Equal(1, Inv.gotDayLoginGiftCount);

        host.Execute("press giftOptionBtn radCharge");
        host.Execute("press giftLogin btnPayGift");
        Assert.Equal(0, Inv.gotPayDayLoginGiftCount);
        Assert.Contains(Popup(44), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.IsType<GUIShangChengStateHandler>(Current);
        Assert.Contains(Label("US$0.99"), host.Execute("screen"));
    }

    [Fact]
    public void ZhengTao_without_energy_sends_to_the_shops_energy_which_refills_it()
    {
        var host = Camp();
        host.Execute("press mainB btnZhengTao");
        Assert.IsType<GUIZhengTaoStateHandler>(Current);
        Inv.battleEnergy = 0;
        Inv.goldcoin = 10;
        host.Execute("press zhengTaoA btnZhengTao");
        Assert.Contains(Popup(46), host.Execute("screen"));
        host.Execute("press popupTips btn1");
        Assert.IsType<GUIShangChengStateHandler>(Current);

        PressRow(host, "shangChengScroll", "btnBuy", 0, 0);
        host.Execute("press popupTips btn1");
        Assert.Equal(0, Inv.goldcoin);
        Assert.Equal(Inv.BattleEnergyMax, Inv.battleEnergy);
    }
}
