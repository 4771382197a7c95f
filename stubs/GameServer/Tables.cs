// The tables the game-logic stand-in plays by: the info tables the game itself loads (Assets/Resources/info/*.prefab:
// items, characters, supporters, stages) and the server's own goods (stubs/GameServer/data/*.json: item mall, egg pools,
// box groups, achievements, day and paid-day login gifts), which are also the offline files' sources, and its notices
// (systemmessage.json, read online only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
    public class ItemInfo { public int Id, Rare, MinLevel, MaxQuality, MaxSlot; public string Class = "EQUIP", SubClass = "NONE", WeaponType, ApplyMin, ApplyMax; public List<(string Type, int Value)> Mods; }
    public class CharInfo { public int Id, KingdomNameId, DefaultQuality, InitLevel = 1; public bool Supporter; public int[] Base = { 300, 20, 5, 5, 10 }; public List<string> Weapons = new List<string>();
        public int[] Primary, LevelUp, Unit; public (int[] Gain, List<(string Type, int Value)> Mods)[] Abilities; }   // as the game counts power: str vit dex lead, UnitAttrib's nine

    // one random reward of a stage: a quantity resource (Inventory.QuantityResourceEnum: 1 cash ... 6 exp) or a thing
    public class RewardRec { public int ResourceType, InfoId, QtyMin, QtyMax, Probability; public string Kind; }

    public class StageInfo
    {
        public int Id, ChapterNameId;
        public Dictionary<string, int> Values = new Dictionary<string, int>();
        public List<RewardRec> Rewards = new List<RewardRec>(), ReplayRewards = new List<RewardRec>(), PaidBox = new List<RewardRec>();
        public int this[string name] => Values.TryGetValue(name, out int v) ? v : 0;
    }

    public static class Tables
    {
        public static readonly Dictionary<int, ItemInfo> Items = new Dictionary<int, ItemInfo>();
        public static readonly Dictionary<int, CharInfo> Chars = new Dictionary<int, CharInfo>();
        public static readonly Dictionary<int, CharInfo> Supporters = new Dictionary<int, CharInfo>();
        public static readonly SortedDictionary<int, StageInfo> Stages = new SortedDictionary<int, StageInfo>();
        // the goods: each a reply object of the server ({"status":"ok", "<key>": [[header], [row], ...]})
        public static readonly Dictionary<string, JsonElement> Goods = new Dictionary<string, JsonElement>();
        public static readonly string[] GoodsNames = { "itemmall", "itemmalleggpool", "itemmallboxgroup", "achievement", "daylogin", "paydaylogin", "systemmessage" };

        static readonly JsonDocumentOptions Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        static Tables()
        {
            string resources = FindFolder("Assets/Resources");
            if (resources != null)
            {
                ForEachInfo(Path.Combine(resources, "info", "invItemInfoRes.prefab"), f => {
                    var i = new ItemInfo { Id = Int(f, "itemId"), Rare = Int(f, "rare"), MinLevel = Int(f, "minLevel"),
                        MaxQuality = Int(f, "maxQuality"), MaxSlot = Int(f, "maxSlot"), Class = Str(f, "itemClass") ?? "EQUIP", SubClass = Str(f, "itemSubClass") ?? "NONE",
                        WeaponType = Str(f, "weaponType"), ApplyMin = Str(f, "applyItemSubClassMin"), ApplyMax = Str(f, "applyItemSubClassMax"), Mods = Mods(f, "unitAttribModifiers") };
                    Items[i.Id] = i;
                });
                ForEachInfo(Path.Combine(resources, "info", "charInfoRes.prefab"), f => {
                    var c = new CharInfo { Id = Int(f, "charInfoId"), KingdomNameId = Int(f, "kingdomNameId"), DefaultQuality = Int(f, "defaultQuality"), InitLevel = Math.Max(1, Int(f, "initLevel")) };
                    c.Primary = Ints(f, "initCharPrimaryAttrib", PrimaryNames);
                    c.LevelUp = Ints(f, "levelUpCharPrimaryAttrib", PrimaryNames);
                    c.Unit = Ints(f, "initUnitAttrib", "hpMax", "mpMax", "spMax", "phyAtk", "phyDef", "critical", "atkSpeed", "moveSpeed", "orderSpeed");
                    if (f.TryGetProperty("initUnitAttrib", out _))   // hpMax, phyAtk, phyDef, critical, orderSpeed
                        c.Base = new[] { c.Unit[0], c.Unit[3], c.Unit[4], c.Unit[5], c.Unit[8] };
                    if (f.TryGetProperty("weaponCategories", out JsonElement weapons) && weapons.ValueKind == JsonValueKind.Array)
                        foreach (JsonElement w in weapons.EnumerateArray()) if (Str(w, "weaponType") != null) c.Weapons.Add(Str(w, "weaponType"));
                    Chars[c.Id] = c;
                });
                ForEachInfo(Path.Combine(resources, "info", "supporterInfoRes.prefab"), f => {
                    var c = new CharInfo { Id = Int(f, "charInfoId"), KingdomNameId = Int(f, "kingdomNameId"), DefaultQuality = Int(f, "defaultQuality"), Supporter = true };
                    c.Abilities = new[] { "normalAbility", "maxQualityAbility" }.Select(a => f.TryGetProperty(a, out JsonElement e)
                        ? (Ints(e, "unitCharPrimaryAttribGain", PrimaryNames), Mods(e, "unitAttribModifiers")) : (new int[4], new List<(string, int)>())).ToArray();
                    Supporters[c.Id] = c;
                });
                ForEachInfo(Path.Combine(resources, "info", "stageInfoRes.prefab"), f => {
                    var s = new StageInfo { Id = Int(f, "stageId"), ChapterNameId = Int(f, "chapterNameId") };
                    foreach (JsonProperty prop in f.EnumerateObject())
                        if (prop.Value.ValueKind == JsonValueKind.Number) s.Values[prop.Name] = (int)prop.Value.GetDouble();
                        else if (prop.Value.ValueKind == JsonValueKind.True) s.Values[prop.Name] = 1;
                    ReadRewards(f, "rewardRandomItems", s.Rewards);
                    ReadRewards(f, "replayRewardRandomItems", s.ReplayRewards);
                    ReadRewards(f, "paidBoxRandomItems", s.PaidBox);
                    Stages[s.Id] = s;
                });
            }
            string data = FindFolder("stubs/GameServer/data");
            foreach (string name in GoodsNames)
            {
                string file = data != null ? Path.Combine(data, name + ".json") : null;
                if (file != null && File.Exists(file))
                    Goods[name] = JsonDocument.Parse(File.ReadAllText(file), Options).RootElement.Clone();
            }
        }

        // the folder at this relative path above the working directory or the program's own directory
        public static string FindFolder(string relative)
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, relative);
                    if (Directory.Exists(candidate)) return candidate;
                }
            return null;
        }

        // the "fields" of each child's first component in a JSON prefab
        static void ForEachInfo(string file, Action<JsonElement> read)
        {
            if (!File.Exists(file)) return;
            JsonElement root = JsonDocument.Parse(File.ReadAllText(file), Options).RootElement;
            if (!root.TryGetProperty("children", out JsonElement children)) return;
            foreach (JsonElement child in children.EnumerateArray())
                if (child.TryGetProperty("components", out JsonElement comps))
                    foreach (JsonElement comp in comps.EnumerateArray())
                        if (comp.TryGetProperty("fields", out JsonElement fields)) { read(fields); break; }
        }

        static readonly string[] ResourceTypes = { "NONE", "CASH", "GOLDCOIN", "FAME", "BATTLE_ENERGY", "VERSUS_ENERGY", "EXP" };

        static void ReadRewards(JsonElement f, string name, List<RewardRec> list)
        {
            if (!f.TryGetProperty(name, out JsonElement arr) || arr.ValueKind != JsonValueKind.Array) return;
            foreach (JsonElement r in arr.EnumerateArray())
            {
                var rec = new RewardRec { QtyMin = Int(r, "qtyMin"), QtyMax = Int(r, "qtyMax"), Probability = Int(r, "probability") };
                string type = Str(r, "resourceType");
                if (type != null) rec.ResourceType = Math.Max(0, Array.IndexOf(ResourceTypes, type));
                string thing = Str(r, "itemInfo") ?? Str(r, "charBaseInfo");
                if (rec.ResourceType == 0 && thing != null)
                {
                    int hash = thing.LastIndexOf('#');
                    rec.InfoId = hash >= 0 && int.TryParse(thing.Substring(hash + 1), out int id) ? id : 0;
                    rec.Kind = thing.Contains("invItemInfoRes") ? "item" : thing.Contains("supporterInfoRes") ? "supporter" : "char";
                }
                if (rec.ResourceType > 0 || rec.InfoId > 0) list.Add(rec);
            }
        }

        static readonly string[] PrimaryNames = { "str", "vit", "dex", "lead" };

        // these fields of the object of that name (0 where missing)
        static int[] Ints(JsonElement e, string name, params string[] fields)
        {
            return fields.Select(n => e.TryGetProperty(name, out JsonElement o) && o.ValueKind == JsonValueKind.Object ? Int(o, n) : 0).ToArray();
        }

        // a list of UnitAttribModifierInfo: modifierType, modifierValue
        static List<(string, int)> Mods(JsonElement e, string name)
        {
            var mods = new List<(string, int)>();
            if (e.TryGetProperty(name, out JsonElement arr) && arr.ValueKind == JsonValueKind.Array)
                foreach (JsonElement m in arr.EnumerateArray()) mods.Add((Str(m, "modifierType"), Int(m, "modifierValue")));
            return mods;
        }

        public static int Int(JsonElement e, string name)
        {
            if (!e.TryGetProperty(name, out JsonElement v)) return 0;
            if (v.ValueKind == JsonValueKind.Number) return (int)v.GetDouble();
            if (v.ValueKind == JsonValueKind.True) return 1;
            return v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), out int i) ? i : 0;
        }

        public static string Str(JsonElement e, string name)
        {
            return e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        // the rows of a goods table (the header row left out), each a list of strings (null where the JSON has null)
        public static List<string[]> Rows(string goods, string key)
        {
            var rows = new List<string[]>();
            if (!Goods.TryGetValue(goods, out JsonElement reply) || !reply.TryGetProperty(key, out JsonElement table)) return rows;
            bool header = true;
            foreach (JsonElement row in table.EnumerateArray())
            {
                if (header) { header = false; continue; }
                var cells = new List<string>();
                foreach (JsonElement cell in row.EnumerateArray())
                    cells.Add(cell.ValueKind == JsonValueKind.Null ? null : cell.ValueKind == JsonValueKind.String ? cell.GetString() : cell.GetRawText());
                rows.Add(cells.ToArray());
            }
            return rows;
        }

        public static string[] Header(string goods, string key)
        {
            var cells = new List<string>();
            if (Goods.TryGetValue(goods, out JsonElement reply) && reply.TryGetProperty(key, out JsonElement table))
                foreach (JsonElement row in table.EnumerateArray())
                {
                    foreach (JsonElement cell in row.EnumerateArray()) cells.Add(cell.GetString());
                    break;
                }
            return cells.ToArray();
        }

        // InvItemSubClass in its order: a slot item fits the equipment whose subclass lies in its [applyItemSubClassMin, applyItemSubClassMax]
        public static readonly string[] SubClasses = { "NONE", "WEAPON", "HELMET", "BODY_ARMOR", "LEG_ARMOR", "ACCESSORY", "SHIELD",
            "SUPPORTER_WEAPON", "SUPPORTER_ACCESSORY", "FOOD_HP", "FOOD_MP", "FOOD_REVIVE", "SLOT_ITEM" };

        public static bool Fits(ItemInfo slotItem, ItemInfo equipment)
        {
            int sub = Array.IndexOf(SubClasses, equipment.SubClass);
            return sub >= Array.IndexOf(SubClasses, slotItem.ApplyMin ?? "NONE") && sub <= Array.IndexOf(SubClasses, slotItem.ApplyMax ?? "NONE");
        }

        public static bool IsQtyItem(int itemInfoId)
        {
            return Items.TryGetValue(itemInfoId, out ItemInfo i) && (i.Class == "FOOD" || i.Class == "SLOT_ITEM" || i.Class == "MATERIAL" || i.Class == "QUEST");
        }
    }
}
