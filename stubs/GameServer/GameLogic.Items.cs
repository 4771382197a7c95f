// Game-server stand-in: The collection: dropping cards and items, equipping items and setting the battle team, supporter and battle items,
// using battle items, the tutorial flags, and enhancing (level up, quality up, embedding: QiangFa).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameLogic
    {
        static readonly string[] CharSlots = { "WEAPON", "HELMET", "BODY_ARMOR", "LEG_ARMOR", "ACCESSORY" };
        static readonly string[] SupporterSlots = { "SUPPORTER_WEAPON", "SUPPORTER_ACCESSORY" };

        Dictionary<string, object> DropItem(Player p, Dictionary<string, string> f)
        {
            string[] row = Find(p.Items, f["itemUID"]);
            if (row == null || row[1] != f["itemId"]) return Failed("-3");
            Remove(p, row[0], int.MaxValue);
            return Ok();
        }

        Dictionary<string, object> DropChar(Player p, Dictionary<string, string> f)
        {
            string[] row = Find(p.Chars, f["charUID"]);
            if (row == null || row[1] != f["charInfoId"]) return Failed("-3");
            Remove(p, row[0]);
            UpdateZhanLi(p);
            return Ok();
        }

        Dictionary<string, object> DropSupporter(Player p, Dictionary<string, string> f)
        {
            string[] row = Find(p.Supporters, f["supporterUID"]);
            if (row == null || row[1] != f["charInfoId"]) return Failed("-3");
            Remove(p, row[0]);
            return Ok();
        }

        // equipFlag 1: the item goes to the slot of its subclass (off whoever wore it); 0: it comes off
        Dictionary<string, object> EquipItem(Player p, string[] wearer, int firstSlot, string[] slots, Dictionary<string, string> f)
        {
            string[] item = Find(p.Items, f["itemUID"]);
            if (wearer == null || item == null || item[1] != f["itemId"]) return Failed("-3");
            if (f["equipFlag"] == "1")
            {
                Tables.Items.TryGetValue(int.Parse(item[1]), out ItemInfo info);
                int slot = info != null ? Array.IndexOf(slots, info.SubClass) : -1;
                if (slot < 0 || info.Class != "EQUIP") return Failed("-4");
                if (slots == CharSlots && int.Parse(wearer[4]) < info.MinLevel) return Failed("-5");
                if (slots == CharSlots && info.SubClass == "WEAPON" && Tables.Chars.TryGetValue(int.Parse(wearer[1]), out CharInfo charInfo)
                    && !charInfo.Weapons.Contains(info.WeaponType ?? "NULL")) return Failed("-4");
                foreach (string[] c in p.Chars) for (int k = 19; k < 24; k++) if (c[k] == item[0]) c[k] = "0";
                foreach (string[] s in p.Supporters) for (int k = 4; k < 6; k++) if (s[k] == item[0]) s[k] = "0";
                wearer[firstSlot + slot] = item[0];
            }
            else
                for (int k = firstSlot; k < firstSlot + slots.Length; k++) if (wearer[k] == item[0]) wearer[k] = "0";
            UpdateZhanLi(p);
            return OkWith(p);
        }

        Dictionary<string, object> CharEquipItem(Player p, Dictionary<string, string> f)
        {
            return EquipItem(p, Find(p.Chars, f["charUID"]), 19, CharSlots, f);
        }

        Dictionary<string, object> SupporterEquipItem(Player p, Dictionary<string, string> f)
        {
            return EquipItem(p, Find(p.Supporters, f["supporterUID"]), 4, SupporterSlots, f);
        }

        // the battle team: three cards ("0" for an empty place)
        Dictionary<string, object> EquipChar(Player p, Dictionary<string, string> f)
        {
            for (int i = 1; i <= 3; i++)
            {
                string uid = f.GetValueOrDefault("charUID" + i, "0");
                if (uid == "" || uid == "0") continue;
                string[] row = Find(p.Chars, uid);
                if (row == null || row[1] != f.GetValueOrDefault("charInfoId" + i)) return Failed("-3");
            }
            for (int i = 1; i <= 3; i++)
            {
                string uid = f.GetValueOrDefault("charUID" + i, "0");
                p.Info["battleCharUID" + i] = uid == "" ? "0" : uid;
            }
            UpdateZhanLi(p);
            return OkWith(p);
        }

        Dictionary<string, object> EquipSupporter(Player p, Dictionary<string, string> f)
        {
            string uid = f["supporterUID"];
            if (uid != "0" && uid != "")
            {
                string[] row = Find(p.Supporters, uid);
                if (row == null || row[1] != f["charInfoId"]) return Failed("-3");
            }
            p.Info["battleSupportCharUID1"] = uid == "" ? "0" : uid;
            UpdateZhanLi(p);
            return OkWith(p);
        }

        // the three food items taken into battle (item info ids, 0 for none)
        Dictionary<string, object> SetBattleItem(Player p, Dictionary<string, string> f)
        {
            for (int i = 1; i <= 3; i++)
            {
                int id = N(f, "itemId" + i);
                if (id != 0 && (!Tables.Items.TryGetValue(id, out ItemInfo info) || info.Class != "FOOD")) return Failed("-3");
            }
            for (int i = 1; i <= 3; i++) Set(p, "battleItemID" + i, N(f, "itemId" + i));
            return Ok();
        }

        // one of a food item is used up in battle
        Dictionary<string, object> UseBattleItem(Player p, Dictionary<string, string> f)
        {
            string[] row = p.Items.FirstOrDefault(r => r[1] == f["itemId"] && int.Parse(r[2]) > 0);
            if (row == null) return Failed("-3");
            Remove(p, row[0]);
            Dictionary<string, object> reply = Ok();
            reply["useItemUID"] = row[0];
            return reply;
        }

        Dictionary<string, object> SetTutorFlag(Player p, Dictionary<string, string> f)
        {
            int lesson = N(f, "tutorLesson");
            if (lesson < 0 || lesson >= 32) return Failed("-3");
            uint flags = (uint)Get(p, "tutorFlag");
            p.Info["tutorFlag"] = (flags | (1u << lesson)).ToString();
            return Ok();
        }

        // the sacrifices of an enhancement (jisiList1..n): each must be the player's, not the target, and is used up
        static bool Sacrifice(Player p, Dictionary<string, string> f, int count, string target)
        {
            var uids = new List<string>();
            for (int i = 1; i <= count; i++)
            {
                string uid = f.GetValueOrDefault("jisiList" + i, "0");
                if (uid == "0" || uid == "") continue;
                if (uid == target || uids.Contains(uid) || (Find(p.Chars, uid) ?? Find(p.Supporters, uid) ?? Find(p.Items, uid)) == null) return false;
                uids.Add(uid);
            }
            foreach (string uid in uids) Remove(p, uid);
            return true;
        }

        // level up a card (its exp and level) or an equipment (its mod exp and mod level) by expAdd, for the cost asked
        Dictionary<string, object> QiangFaUpLevel(Player p, Dictionary<string, string> f)
        {
            string uid = f["uniqueId"];
            string[] card = Find(p.Chars, uid), item = Find(p.Items, uid);
            if (card == null && item == null) return Failed("-3");
            int cash = N(f, "reqMoney"), goldcoin = N(f, "reqGoldcoin"), expAdd = N(f, "expAdd");
            if (expAdd < 0 || Get(p, "cash") < cash || Get(p, "goldCoin") < goldcoin) return Failed("-4");
            if (!Sacrifice(p, f, 5, uid)) return Failed("-5");
            Pay(p, cash, goldcoin);
            int level, exp;
            if (card != null)
            {
                GainCharExp(card, expAdd);
                level = int.Parse(card[4]);
                exp = int.Parse(card[5]);
                Set(p, "maxCharLevel", Math.Max(Get(p, "maxCharLevel"), level));
            }
            else
            {
                level = int.Parse(item[7]);
                exp = int.Parse(item[6]) + expAdd;
                // The level loop works like this, with ModExpTable = {100, 200, …}, level 0 and
                // exp 50 + expAdd 260 = 310. Paying 100 gives level 1 with exp 210. Paying 200
                // gives level 2 with exp 10. The loop stops one short of the table's end.
                while (level + 1 < ModExpTable.Length && exp >= ModExpTable[level]) { exp -= ModExpTable[level]; level++; }
                item[6] = exp.ToString();
                item[7] = level.ToString();
                level++;        // the reply counts an equipment's levels from 1, as the game shows them (its modLevel + 1)
            }
            UpdateZhanLi(p);
            Dictionary<string, object> reply = OkWith(p);
            reply["level"] = level.ToString();
            reply["exp"] = exp.ToString();
            return reply;
        }

        // quality up with the chance asked (percentage): on success the card, supporter or item gets the new quality;
        // an item whose result is another item (resInfoId) is replaced by a new item of that id (newItemUID)
        Dictionary<string, object> QiangFaUpQuality(Player p, Dictionary<string, string> f)
        {
            string uid = f["uniqueId"];
            string[] row = Find(p.Chars, uid) ?? Find(p.Supporters, uid) ?? Find(p.Items, uid);
            if (row == null) return Failed("-3");
            int cash = N(f, "reqMoney"), goldcoin = N(f, "reqGoldcoin"), quality = N(f, "quality"), resInfoId = N(f, "resInfoId");
            if (Get(p, "cash") < cash || Get(p, "goldCoin") < goldcoin) return Failed("-4");
            if (!Sacrifice(p, f, 3, uid)) return Failed("-5");
            Pay(p, cash, goldcoin);
            // The chance, the costs (reqMoney, reqGoldcoin) and expAdd are taken as the request
            // sends them, since no table here sets them. The percentage is only compared with a
            // roll from 0 to 99.
            bool success = Rng.Next(100) < N(f, "percentage");
            int newQuality = int.Parse(row[3]);
            string newItemUID = "0";
            List<string[]> newRows = null;
            if (success)
            {
                newQuality = quality;
                bool isItem = p.Items.Contains(row);
                if (isItem && resInfoId > 0 && resInfoId.ToString() != row[1])
                {
                    Remove(p, row[0]);
                    newRows = Give(p, "item", resInfoId, quality, 1);
                    if (newRows != null) newItemUID = newRows[0][0];
                }
                else
                {
                    row[3] = quality.ToString();
                    if (isItem) newRows = new List<string[]> { row };
                    else if (p.Chars.Contains(row)) Own(p, int.Parse(row[1]), quality, 1);
                    else Own(p, int.Parse(row[1]), quality, 2);
                }
            }
            UpdateZhanLi(p);
            Dictionary<string, object> reply = OkWith(p);
            reply["quality"] = newQuality.ToString();
            reply["upQualityResult"] = success ? "1" : "0";
            reply["newItemUID"] = newItemUID;
            if (newRows != null) reply["playerItem"] = Table(StartingState.ItemColumns, newRows);
            return reply;
        }

        // a slot item (embedItemUID, one of its stack) goes into slot slotIndex of the equipment itemUID, paid with
        // reqMoney cash and reqGoldcoin gold coins (the game's mode: GUIQiangFaStateHandler's cost mode, CUI_LIAN_NORMAL)
        Dictionary<string, object> QiangFaXiangQian(Player p, Dictionary<string, string> f)
        {
            string[] item = Find(p.Items, f["itemUID"]);
            int slot = N(f, "slotIndex"), cash = N(f, "reqMoney"), goldcoin = N(f, "reqGoldcoin");
            if (item == null || slot < 0 || slot >= Math.Min(3, int.Parse(item[8]))) return Failed("-3");
            if (Get(p, "cash") < cash || Get(p, "goldCoin") < goldcoin) return Failed("-4");
            var changed = new List<string[]> { item };
            string[] gem = Find(p.Items, f["embedItemUID"]);
            if (gem == null || !Tables.Items.TryGetValue(int.Parse(gem[1]), out ItemInfo gemInfo) || gemInfo.Class != "SLOT_ITEM"
                || (Tables.Items.TryGetValue(int.Parse(item[1]), out ItemInfo itemInfo) && !Tables.Fits(gemInfo, itemInfo))) return Failed("-5");
            if (item[9 + slot] != "0") return Failed("-6");
            Pay(p, cash, goldcoin);
            item[9 + slot] = gem[1];
            Remove(p, gem[0]);
            if (p.Items.Contains(gem)) changed.Add(gem);
            UpdateZhanLi(p);
            Dictionary<string, object> reply = OkWith(p);
            reply["xiangQianResult"] = "1";
            reply["newItemUID"] = item[0];
            reply["playerItem"] = Table(StartingState.ItemColumns, changed);
            return reply;
        }

        // ---- a card's fighting values, as the versus battle uses them, and the power of the battle team ----

        // spMax, phyAtk, phyDef, critical, orderSpeed of a card: its info's values, its own added values and its level
        static int[] Fighting(string[] card)
        {
            int level = int.Parse(card[4]);
            // A card whose info id is not in Tables.Chars falls back to the fixed base {300, 20,
            // 5, 5, 10}.
            int[] b = Tables.Chars.TryGetValue(int.Parse(card[1]), out CharInfo info) ? info.Base : new[] { 300, 20, 5, 5, 10 };
            int sp = int.Parse(card[10]) + b[0] + 20 * (level - 1), atk = int.Parse(card[13]) + b[1] + 2 * (level - 1);
            int def = int.Parse(card[14]) + b[2] + (level - 1), crit = int.Parse(card[15]) + b[3], order = int.Parse(card[18]) + b[4];
            int quality = int.Parse(card[3]);
            return new[] { sp * (10 + quality) / 10, atk * (10 + quality) / 10, def, crit, order };
        }

        /// <summary>
        /// QualityMulti holds percents by quality, clamped to 0..5. For example, quality 3 gives
        /// 135.
        /// </summary>
        static readonly int[] QualityMulti = { 100, 110, 120, 135, 150, 170 };    // UnitAttrib.qualityMultiTable

        // an equipment's modifiers by its quality and level, with its slot items' (InvItemData.postToModifierVector)
        static void EquipMods(Player p, string uid, Dictionary<string, int> mods)
        {
            string[] item = Find(p.Items, uid);
            if (item == null || !Tables.Items.TryGetValue(int.Parse(item[1]), out ItemInfo info)) return;
            // Worked example: an EQUIP of quality 2 at mod level 4 gives 120 * (100 + 20) / 100 =
            // 144 percent, so a mod of 10 becomes 14. Other classes keep 100 percent. Slot items
            // add their mods unscaled, and at most three slots count.
            int percent = info.Class == "EQUIP" ? QualityMulti[Math.Clamp(int.Parse(item[3]), 0, 5)] * (100 + int.Parse(item[7]) * 5) / 100 : 100;
            foreach (var m in info.Mods) mods[m.Type] = mods.GetValueOrDefault(m.Type) + m.Value * percent / 100;
            for (int s = 0; s < Math.Min(3, int.Parse(item[8])); s++)
                if (Tables.Items.TryGetValue(int.Parse(item[9 + s]), out ItemInfo gem)) foreach (var m in gem.Mods) mods[m.Type] = mods.GetValueOrDefault(m.Type) + m.Value;
        }

        // the power of the battle team as the game counts it (Inventory.calcTeamTotalPower over CharAttrib.calcCurAttrib with the
        // battle supporter and the king's rank modifiers for cards of his kingdom; the info tables give no teammate modifiers)
        static void UpdateZhanLi(Player p)
        {
            int power = 0, rank = Get(p, "rank");
            string[] sup = Find(p.Supporters, p.Info["battleSupportCharUID1"] as string);
            Tables.Supporters.TryGetValue(sup == null ? 0 : int.Parse(sup[1]), out CharInfo supInfo);
            // The supporter's second ability is used once its quality reaches min(DefaultQuality +
            // 2, max(3, DefaultQuality)). For example, default 1 needs quality 3, and default 4
            // needs quality 4.
            var ability = supInfo?.Abilities[int.Parse(sup[3]) >= Math.Min(supInfo.DefaultQuality + 2, Math.Max(3, supInfo.DefaultQuality)) ? 1 : 0];
            foreach (string[] card in VersusTeam(p))
            {
                if (!Tables.Chars.TryGetValue(int.Parse(card[1]), out CharInfo info)) continue;
                int ups = Math.Max(0, int.Parse(card[4]) - 1), q = QualityMulti[Math.Clamp(int.Parse(card[3]), 0, 5)];
                int[] a = new int[4], u = new int[9];   // str vit dex lead; hpMax mpMax spMax phyAtk phyDef critical atkSpeed moveSpeed orderSpeed
                for (int k = 0; k < 4; k++) a[k] = (info.Primary[k] + info.LevelUp[k] * ups) * q / 100 + int.Parse(card[6 + k]) + (ability?.Gain[k] ?? 0);
                for (int k = 0; k < 9; k++) u[k] = info.Unit[k] + int.Parse(card[10 + k]);
                u[0] += a[1] * 10 + a[0] * 2; u[3] += a[0] * 2; u[4] += a[1]; u[2] += a[3] * 2;
                var mods = new Dictionary<string, int>();
                for (int k = 19; k < 24; k++) EquipMods(p, card[k], mods);
                if (ability != null) { foreach (var m in ability.Value.Mods) mods[m.Type] = mods.GetValueOrDefault(m.Type) + m.Value; EquipMods(p, sup[4], mods); EquipMods(p, sup[5], mods); }
                if (rank > 0 && card[2] != "0" && card[2] == Get(p, "kingdomNameId").ToString())
                {
                    // The rank bonus applies only to cards of the player's kingdom. For example,
                    // rank 3 adds 40 to PHY_ATK_ADD and 20 to PHY_DEF_ADD.
                    mods["PHY_ATK_ADD"] = mods.GetValueOrDefault("PHY_ATK_ADD") + 10 + (rank - 1) * 15;
                    mods["PHY_DEF_ADD"] = mods.GetValueOrDefault("PHY_DEF_ADD") + (rank - 1) * 10;
                }
                int M(string type) => mods.GetValueOrDefault(type);   // UnitAttrib.applyModifier
                int atk = u[3] + M("PHY_ATK_ADD") + (M("PHY_ATK_MIN") + M("PHY_ATK_MAX")) / 2 + (M("PHY_ATK_ADD_LOW") + M("PHY_ATK_ADD_HIGH")) / 2;
                int hpMax = Math.Max(1, (u[0] + M("HP_MAX_ADD")) * (100 + M("HP_MAX_GAIN")) / 100), spMax = Math.Max(1, u[2] + M("SP_MAX_ADD"));
                int phyAtk = Math.Max(1, atk * (100 + M("PHY_ATK_PERCENT_MODIFIER")) / 100), phyDef = Math.Max(0, (u[4] + M("PHY_DEF_ADD")) * (100 + M("PHY_DEF_PERCENT_MODIFIER")) / 100);
                int atkSpeed = Math.Max(1, u[6] * (100 + M("ATK_SPEED_GAIN")) / 100), moveSpeed = Math.Max(1, u[7] * (100 + M("MOVE_SPEED_GAIN")) / 100);
                // Each card's power is added up as a float sum that is truncated per card. Attack
                // is divided by atkSpeed, which is kept at 1 or more so it is never zero.
                power = power + (int)(0.15f * hpMax + 1.25f * phyAtk * (1.0f / atkSpeed) + 1.25f * phyDef + 0.2f * spMax + 0.87f * moveSpeed);
            }
            Set(p, "totalZhanLi", power);
        }
    }
}
