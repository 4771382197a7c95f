// Game-server stand-in: A new player's starting state, built from the same data the game has: the new-game fields of the Inventory that the
// title level holds (host/levels/Rfo_chi_begin: its starting cards, items, equipment, resources and stage) and the
// item table it names (Assets/Resources/<invItemInfoRes>.prefab: each item's kind, level and slots).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServer
{
    public static class StartingState
    {
        public static readonly string[] CharColumns = { "id", "charInfoId", "kingdomNameId", "quality", "level", "exp", "str", "vit", "dex", "lead",
            "hpMax", "mpMax", "spMax", "phyAtk", "phyDef", "critical", "atkSpeed", "moveSpeed", "orderSpeed",
            "equipUID1", "equipUID2", "equipUID3", "equipUID4", "equipUID5" };
        public static readonly string[] SupporterColumns = { "id", "charInfoId", "kingdomNameId", "quality", "equipUID1", "equipUID2" };
        public static readonly string[] ItemColumns = { "id", "itemInfoId", "qty", "quality", "minLevel", "rare", "modExp", "modLevel", "slotCount",
            "embedItemId1", "embedItemId2", "embedItemId3" };
        public static readonly string[] StageProgressColumns = { "id", "stageInfoId", "playCount", "quickPlayCount", "winCount", "bestClearTime",
            "bestKoCount", "bestChainCount", "resetStageAvailableTime" };

        // the equipment slot of each item kind, in CharAttrib's order (weapon, helmet, body, leg, accessory)
        static readonly string[] CharSlots = { "WEAPON", "HELMET", "BODY_ARMOR", "LEG_ARMOR", "ACCESSORY" };

        static readonly JsonDocumentOptions Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        public static string DataRoot;   // the checkout (host/levels, Assets/Resources); found from the working folder when not given

        public static Player NewPlayer(string id, string username, string nickname, int bypassId)
        {
            JsonElement inv = InventoryFields();
            var p = new Player { Id = id, BypassId = bypassId };
            int kingLevel = Int(inv, "kingLevel", 1);
            p.Info = new Dictionary<string, object>
            {
                ["id"] = id, ["username"] = username, ["nickname"] = nickname, ["newCreatePlayer"] = "1",
                ["kingdomNameId"] = Int(inv, "kingdomNameId", 0), ["fame"] = Int(inv, "fame", 0), ["rank"] = Int(inv, "rank", 0),
                ["kingLevel"] = kingLevel, ["exp"] = Int(inv, "exp", 0), ["cash"] = Int(inv, "cash", 0), ["goldCoin"] = Int(inv, "goldcoin", 0),
                // Inventory.BattleEnergyMax / VersusEnergyMax
                ["battleEnergy"] = Int(inv, "battleEnergy", 0), ["maxBattleEnergy"] = 48 + kingLevel * 2,
                ["versusEnergy"] = Int(inv, "versusEnergy", 0), ["maxVersusEnergy"] = 3 + kingLevel / 5,
                ["salaryTaken"] = 0, ["takeSalaryAvailableTime"] = 0, ["lastGenBattleEnergyTime"] = 0, ["lastGenVersusEnergyTime"] = 0,
                ["charGetCount"] = 0, ["maxCharLevel"] = 1, ["battleWinCount"] = 0, ["totalKoCount"] = 0, ["maxChainCount"] = 0, ["maxDamage"] = 0,
                ["battleCharUID1"] = "0", ["battleCharUID2"] = "0", ["battleCharUID3"] = "0", ["battleSupportCharUID1"] = "0",
                ["battleItemID1"] = 0, ["battleItemID2"] = 0, ["battleItemID3"] = 0,
                ["versusCharUID1"] = "0", ["versusCharUID2"] = "0", ["versusCharUID3"] = "0", ["versusSupportCharUID1"] = "0",
                ["tutorFlag"] = 0, ["invSize"] = Int(inv, "invBagSize", 0), ["totalZhanLi"] = 0, ["msgFlag"] = 0,
                ["totalVersusCount"] = 0, ["totalVersusWinCount"] = 0, ["totalVersusWinCash"] = 0, ["totalVersusWinFame"] = 0,
                ["totalVersusByCount"] = 0, ["totalVersusByWinCount"] = 0, ["totalVersusByLoseCash"] = 0, ["totalVersusByLoseFame"] = 0,
                ["canGotDayLoginGiftFlag"] = 1, ["dayLoginStartDate"] = DateTime.Now.ToShortDateString(), ["gotDayLoginGiftCount"] = 0,
                ["canGotPayDayLoginGiftFlag"] = 0, ["gotPayDayLoginGiftCount"] = 0, ["totalAchievementPoint"] = 0, ["allyPoint"] = 0,
                ["lastBackingAllyCount"] = 0, ["lastBackingNonAllyCount"] = 0, ["lastBackingAllyPoint"] = 0,
            };
            if (inv.ValueKind != JsonValueKind.Object) return p;

            Dictionary<int, JsonElement> itemTable = ItemTable(Str(inv, "invItemInfoRes"));
            var uidOf = new Dictionary<string, string>();   // the Inventory's own unique ids -> this player's
            foreach (JsonElement c in Array(inv, "charAttribArray"))
            {
                string uid = (p.NextUid++).ToString();
                uidOf[Str(c, "charUniqueId") ?? uid] = uid;
                var row = new List<string> { uid, InfoId(Str(c, "charInfo")).ToString(), Int(c, "kingdomNameId", 0).ToString(),
                    Int(c, "quality", 0).ToString(), Int(c, "level", 1).ToString(), Int(c, "exp", 0).ToString() };
                for (int i = 0; i < 13; i++) row.Add("0");   // no attributes added yet
                for (int i = 0; i < CharSlots.Length; i++) row.Add("0");
                p.Chars.Add(row.ToArray());
            }
            foreach (JsonElement s in Array(inv, "supporterAttribArray"))
            {
                string uid = (p.NextUid++).ToString();
                uidOf[Str(s, "charUniqueId") ?? uid] = uid;
                p.Supporters.Add(new[] { uid, InfoId(Str(s, "supporterInfo")).ToString(), Int(s, "kingdomNameId", 0).ToString(),
                    Int(s, "quality", 0).ToString(), "0", "0" });
            }
            List<JsonElement> newItems = Array(inv, "newgameInvItemInfo");
            List<JsonElement> newQty = Array(inv, "newgameInvItemQty");
            for (int i = 0; i < newItems.Count; i++)
                AddItem(p, itemTable, InfoId(newItems[i].GetString()), i < newQty.Count ? newQty[i].GetInt32() : 1);
            // the new-game equipment: one of each for every card (or the first only), worn in its slot
            bool applyAll = inv.TryGetProperty("newgameEquipmentApplyAll", out JsonElement all) && all.ValueKind == JsonValueKind.True;
            foreach (string[] ch in p.Chars)
            {
                foreach (JsonElement e in Array(inv, "newgameEquipment"))
                {
                    int itemId = InfoId(e.GetString());
                    string uid = AddItem(p, itemTable, itemId, 1);
                    int slot = System.Array.IndexOf(CharSlots, itemTable.TryGetValue(itemId, out JsonElement info) ? Str(info, "itemSubClass") : null);
                    if (slot >= 0 && ch[19 + slot] == "0") ch[19 + slot] = uid;
                }
                if (!applyAll) break;
            }
            foreach (JsonElement sp in Array(inv, "stageProgressArray"))
                p.StageProgress.Add(new[] { (p.NextUid++).ToString(), Int(sp, "stageId", 0).ToString(), "0", "0", "0", "0", "0", "0", null });

            string Team(List<JsonElement> ids, int i) => i < ids.Count && uidOf.TryGetValue(ids[i].GetString() ?? "", out string u) ? u : "0";
            List<JsonElement> battle = Array(inv, "battleCharUniqueIds"), versus = Array(inv, "versusCharUniqueIds"), items = Array(inv, "battleItemIds");
            for (int i = 0; i < 3; i++)
            {
                p.Info["battleCharUID" + (i + 1)] = Team(battle, i);
                p.Info["versusCharUID" + (i + 1)] = Team(versus, i);
                p.Info["battleItemID" + (i + 1)] = i < items.Count ? items[i].GetInt32() : 0;
            }
            p.Info["battleSupportCharUID1"] = uidOf.TryGetValue(Str(inv, "battleSupporterUniqueId") ?? "", out string bs) ? bs : "0";
            p.Info["versusSupportCharUID1"] = uidOf.TryGetValue(Str(inv, "versusSupporterUniqueId") ?? "", out string vs) ? vs : "0";
            p.Info["charGetCount"] = p.Chars.Count;
            return p;
        }

        // a new stack of an item, or more of a stack it has when the item counts by quantity (not equipment)
        static string AddItem(Player p, Dictionary<int, JsonElement> itemTable, int itemId, int qty)
        {
            itemTable.TryGetValue(itemId, out JsonElement info);
            string itemClass = info.ValueKind == JsonValueKind.Object ? Str(info, "itemClass") : null;
            if (itemClass != null && itemClass != "EQUIP")
                foreach (string[] row in p.Items)
                    if (row[1] == itemId.ToString())
                    {
                        row[2] = (int.Parse(row[2]) + qty).ToString();
                        return row[0];
                    }
            string uid = (p.NextUid++).ToString();
            p.Items.Add(new[] { uid, itemId.ToString(), qty.ToString(), "0", Int(info, "minLevel", 0).ToString(), Int(info, "rare", 0).ToString(),
                "0", "0", Int(info, "maxSlot", 0).ToString(), "0", "0", "0" });
            return uid;
        }

        // "info/charInfoRes#1029" -> 1029
        static int InfoId(string reference)
        {
            if (reference == null) return 0;
            int hash = reference.LastIndexOf('#');
            return int.Parse(hash < 0 ? reference : reference.Substring(hash + 1));
        }

        static int Int(JsonElement e, string name, int fallback)
        {
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : fallback;
        }

        static string Str(JsonElement e, string name)
        {
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        static List<JsonElement> Array(JsonElement e, string name)
        {
            var list = new List<JsonElement>();
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.Array)
                foreach (JsonElement x in v.EnumerateArray()) list.Add(x);
            return list;
        }

        static string Root()
        {
            if (DataRoot != null) return DataRoot;
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "host", "levels")))
                        return DataRoot = d.FullName;
            return null;
        }

        // the fields of the Inventory component in the title level's files
        static JsonElement InventoryFields()
        {
            string root = Root();
            string level = root == null ? null : Path.Combine(root, "host", "levels", "Rfo_chi_begin");
            if (level == null || !Directory.Exists(level)) return default;
            foreach (string file in Directory.GetFiles(level, "*.json"))
            {
                JsonElement doc = JsonDocument.Parse(File.ReadAllText(file), Options).RootElement;
                foreach (JsonElement obj in doc.ValueKind == JsonValueKind.Array ? doc.EnumerateArray() : (IEnumerable<JsonElement>)new[] { doc })
                    foreach (JsonElement comp in Array(obj, "components"))
                        if (Str(comp, "type") == "Inventory" && comp.TryGetProperty("fields", out JsonElement fields))
                            return fields;
            }
            return default;
        }

        // itemId -> the InvItemInfo fields of the item table prefab
        static Dictionary<int, JsonElement> ItemTable(string resourcePath)
        {
            var table = new Dictionary<int, JsonElement>();
            string root = Root();
            if (root == null || resourcePath == null) return table;
            string file = Path.Combine(root, "Assets", "Resources", resourcePath + ".prefab");
            if (!File.Exists(file)) return table;
            JsonElement doc = JsonDocument.Parse(File.ReadAllText(file), Options).RootElement;
            foreach (JsonElement child in Array(doc, "children"))
                foreach (JsonElement comp in Array(child, "components"))
                    if (Str(comp, "type") == "InvItemInfo" && comp.TryGetProperty("fields", out JsonElement fields))
                        table[Int(fields, "itemId", 0)] = fields;
            return table;
        }
    }
}
