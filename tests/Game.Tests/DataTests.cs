/*
 * Builds offline hosts on a data folder and checks the Inventory they leave in
 * Inventory.mainInstance: a new game's characters and items, the save file and its HMAC check,
 * equipment, experience and bag rules. StartOffline constructs a host only for that side effect,
 * and SaveAndRead calls saveGame and returns the file's lines, so a save can be compared with the
 * one written after reloading it. Each test sets GameConfig.OnlineMode back to true in finally, so
 * an --offline start leaves no switch behind for later tests.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The data model through the title level's Inventory: new game, save and load, and the rules they rest on.
public class DataTests
{
    /// <summary>
    /// The host is not kept: building it loads the title level, whose Inventory becomes
    /// mainInstance and picks up any save in dataFolder.
    /// </summary>
    static Inventory StartOffline(string dataFolder)
    {
        new GameHost(new[] { "--offline", "--data", dataFolder });
        Assert.NotNull(Inventory.mainInstance);
        return Inventory.mainInstance;
    }

    static string SaveFile(string dataFolder) { return Path.Combine(dataFolder, Inventory.saveFilename); }

    static string[] SaveAndRead(Inventory inv, string dataFolder)
    {
        inv.saveGame();
        return File.ReadAllLines(SaveFile(dataFolder));
    }

    [Fact]
    public void A_new_game_is_saved_and_comes_back_unchanged_at_the_next_start()
    {
        string data = HostTests.NewDataFolder();
        try
        {
            Inventory inv = StartOffline(data);
            // A new game holds four characters with unique ids 10000 to 10003; the second starts
            // with items 4002 and 4003 equipped and the bag holds 5 of item 4010.
            Assert.Equal(new[] { "10000", "10001", "10002", "10003" }, inv.charAttribArray.Select(c => c.charUniqueId));
            Assert.Equal(new[] { 4002, 4003 }, inv.charAttribArray[1].equipment.Where(e => e != null).Select(e => e.itemInfo.itemId));
            Assert.Equal(5, inv.getItemQtyX(4010));
            // The first character's helmet slot is filled, and the inventory counts that item as
            // equipped.
            Assert.True(inv.isItemEquiped(inv.charAttribArray[0].equipment[CharAttrib.HELMET_SLOT]));
            inv.playerName = "Cao Cao";
            string[] saved = SaveAndRead(inv, data);
            // The save is four lines, and its first two are fixed values checked word for word.
            Assert.Equal(4, saved.Length);
            Assert.Equal(new[] { "ZenvaLia-Threekingdom-Sok", "1" }, saved.Take(2));

            inv = StartOffline(data);
            Assert.Equal("Cao Cao", inv.playerName);
            // After loading, the slot and the bag hold one object per item: looking the helmet up
            // by its itemUniqueId gives the same instance as the slot.
            Assert.Same(inv.getItemData(inv.charAttribArray[0].equipment[CharAttrib.HELMET_SLOT].itemUniqueId), inv.charAttribArray[0].equipment[CharAttrib.HELMET_SLOT]);
            // Saving the loaded game writes the same lines again, so a load then save loses
            // nothing.
            Assert.Equal(saved, SaveAndRead(inv, data));
            Assert.Empty(Engine.Errors);
        }
        finally { GameConfig.OnlineMode = true; }
    }

    [Fact]
    public void A_save_whose_hmac_does_not_match_is_refused_and_a_new_game_starts()
    {
        string data = HostTests.NewDataFolder();
        try
        {
            Inventory inv = StartOffline(data);
            inv.playerName = "Cao Cao";
            string[] saved = SaveAndRead(inv, data);
            // The third line holds the name in quotes; changing it without touching the stored
            // HMAC leaves that HMAC no longer matching the contents.
            saved[2] = saved[2].Replace("\"Cao Cao\"", "\"Cao Ren\"");
            File.WriteAllLines(SaveFile(data), saved);

            inv = StartOffline(data);
            // The refused save is not used at all: the name is empty and the four starting
            // characters are back, as in a new game.
            Assert.Equal("", inv.playerName);
            Assert.Equal(4, inv.charAttribArray.Count);
        }
        finally { GameConfig.OnlineMode = true; }
    }

    [Fact]
    public void Equipping_adds_the_item_modifiers_and_an_item_is_refused_where_it_does_not_fit()
    {
        try
        {
            Inventory inv = StartOffline(HostTests.NewDataFolder());
            CharAttrib liuBei = inv.charAttribArray[0];
            // Unequipping everything first makes before the bare stats, so the difference after
            // equipping comes from the armor alone.
            liuBei.unequipAllItem();
            var before = new UnitAttrib();
            liuBei.calcCurAttrib(before, null, null, null);

            InvItemData armor = InvItemData.createItemData(inv.invItemInfoRes.getItemInfo(4003), 1, 0);
            InvItemData replaced;
            // Given -1 as the slot, equipItem returns the slot it used, here BODY_ARMOR_SLOT for
            // item 4003.
            Assert.Equal(CharAttrib.BODY_ARMOR_SLOT, liuBei.equipItem(armor, -1, out replaced));
            var after = new UnitAttrib();
            liuBei.calcCurAttrib(after, null, null, null);
            // Item 4003 adds 30 to hpMax and 6 to phyDef, so an hpMax of 100 becomes 130.
            Assert.Equal((before.hpMax + 30, before.phyDef + 6), (after.hpMax, after.phyDef));

            InvItemData blade = InvItemData.createItemData(inv.invItemInfoRes.getItemInfo(4006), 1, 0); // a blade, level 5
            // The first character is refused the blade; the second is refused at its starting
            // level and accepted once its level is 5, so for it the refusal rests on level.
            Assert.False(liuBei.canEquipItem(blade));
            Assert.False(inv.charAttribArray[1].canEquipItem(blade));
            inv.charAttribArray[1].level = 5;
            Assert.True(inv.charAttribArray[1].canEquipItem(blade));
            // canEquipItem only checks the item and leaves the weapon slot empty.
            Assert.Null(inv.charAttribArray[1].equipment[CharAttrib.WEAPON_SLOT]);
        }
        finally { GameConfig.OnlineMode = true; }
    }

    [Fact]
    public void Experience_raises_the_level_through_expTable_up_to_its_last_level()
    {
        try
        {
            Inventory inv = StartOffline(HostTests.NewDataFolder());
            CharAttrib c = inv.charAttribArray[0];
            var primaryAt1 = new CharPrimaryAttrib();
            c.calcPrimaryAttrib(primaryAt1);

            // expTable[1] - 1 is one short of the first level-up, so gainExp returns false and the
            // level stays 1.
            Assert.False(c.gainExp(CharAttrib.expTable[1] - 1));
            // The total is now expTable[1] + expTable[2] + 5: expTable[1] finishes level 1,
            // expTable[2] finishes level 2, and the 5 left over becomes exp at level 3.
            Assert.True(c.gainExp(1 + CharAttrib.expTable[2] + 5));
            Assert.Equal((3, 5), (c.level, c.exp));
            var primaryAt3 = new CharPrimaryAttrib();
            c.calcPrimaryAttrib(primaryAt3);
            // Each level gained adds levelUpCharPrimaryAttrib once, so two levels add its str
            // twice.
            Assert.Equal(primaryAt1.str + 2 * c.charInfo.levelUpCharPrimaryAttrib.str, primaryAt3.str);

            // A huge gain stops at the last level of the table, expTable.Length - 1, with exp
            // capped at 999999.
            c.gainExp(10000000);
            Assert.Equal((CharAttrib.expTable.Length - 1, 999999), (c.level, c.exp));
        }
        finally { GameConfig.OnlineMode = true; }
    }

    [Fact]
    public void Quantity_items_stack_in_one_slot_and_a_full_bag_takes_no_new_slot()
    {
        try
        {
            Inventory inv = StartOffline(HostTests.NewDataFolder());
            InvItemInfo bun = inv.invItemInfoRes.getItemInfo(4010), sword = inv.invItemInfoRes.getItemInfo(4001);
            int slots = inv.invItemDataArray.Count;

            // The four join the existing stack: the slot count stays the same and the quantity
            // goes from 5 to 9.
            Assert.Equal(4, inv.addInvItemQty(bun, 4, 0, false));
            Assert.Equal((slots, 9), (inv.invItemDataArray.Count, inv.getItemQtyX(4010)));
            // Swords don't stack, so 2 swords take 2 new slots.
            Assert.Equal(2, inv.addInvItemQty(sword, 2, 0, false));
            Assert.Equal(slots + 2, inv.invItemDataArray.Count);

            // The bag size counts characters, supporters and item slots together, so setting it to
            // their sum leaves the bag exactly full.
            inv.invBagSize = inv.charAttribArray.Count + inv.supporterAttribArray.Count + inv.invItemDataArray.Count;
            // A full bag refuses a sword that needs a new slot (0 added), but still takes 3 into
            // the existing stack, 9 to 12.
            Assert.Equal(0, inv.addInvItemQty(sword, 1, 0, false));
            Assert.Equal(3, inv.addInvItemQty(bun, 3, 0, false));
            Assert.Equal(12, inv.getItemQtyX(4010));
            // With the last argument true the sword goes in even though the bag is full.
            Assert.Equal(1, inv.addInvItemQty(sword, 1, 0, true));

            // Removing all 12 leaves no such item in the inventory at all.
            Assert.Equal(12, inv.removeInvItemQty(bun, 12, false));
            Assert.False(inv.isItemExist(4010));
        }
        finally { GameConfig.OnlineMode = true; }
    }
}
