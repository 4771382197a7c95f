// Game-server stand-in: The item mall (ShangCheng and the allies' egg machine), egg pools and box groups, buying with the player's cash, gold
// coins or ally points; the day and paid-day login gifts; the achievements and their rewards. The goods are those of
// stubs/GameServer/data, the same files the offline mode reads signed (Assets/Resources/offline).
// Goods (itemmall ids 4001...; 4001 is the one the shop tutorial buys) by type: "item", "char", "supporter" (one thing),
// "egg" (a random draw from an egg pool), "box" (every thing of a box group), "energy", "cash", "bag" (counters),
// "goldcoin" (real money: product identifiers, bought only in the stores) and "allyEgg" (the allies' machine, ally points).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameLogic
    {
        // itemmall columns (GameItemmallData)
        const int MType = 1, MCostCash = 2, MCostGoldcoin = 3, MEggPool = 5, MInfoId = 6, MQuality = 7, MQty = 8, MAddCash = 9, MAddGoldcoin = 10,
            MAddBattleEnergy = 11, MAddVersusEnergy = 12, MSellOnlyPromote = 13, MPromoteBegin = 14, MPromoteEnd = 15, MPromoteCash = 16,
            MPromoteGoldcoin = 17, MProductIdentifier = 21, MDoubleGain = 24, MBoxGroup = 25, MAddInvSize = 26, MCostAllyPoint = 27;

        static int C(string[] row, int column) { return row[column] != null && int.TryParse(row[column], out int v) ? v : 0; }

        static List<string[]> MallGoods(int allyEggFlag)
        {
            return Tables.Rows("itemmall", "itemmallData").Where(r => (r[MType] == "allyEgg") == (allyEggFlag == 1)).ToList();
        }

        Dictionary<string, object> LoadItemmall(Player p, Dictionary<string, string> f)
        {
            var rows = new List<string[]>();
            foreach (string[] good in MallGoods(N(f, "allyEggFlag")))
            {
                string[] row = (string[])good.Clone();
                if (p.Purchased.Contains(C(row, 0))) row[MDoubleGain] = "0";   // the double gain is for the first purchase only
                rows.Add(row);
            }
            Dictionary<string, object> reply = Ok();
            reply["itemmallData"] = Table(Tables.Header("itemmall", "itemmallData"), rows);
            return reply;
        }

        Dictionary<string, object> LoadItemmallEggPool(Player p, Dictionary<string, string> f)
        {
            var groups = new HashSet<int>(MallGoods(N(f, "allyEggFlag")).Select(r => C(r, MEggPool)));
            Dictionary<string, object> reply = Ok();
            reply["itemmallEggPoolData"] = Table(Tables.Header("itemmalleggpool", "itemmallEggPoolData"),
                Tables.Rows("itemmalleggpool", "itemmallEggPoolData").Where(r => groups.Contains(C(r, 0))).ToList());
            return reply;
        }

        Dictionary<string, object> LoadItemmallBoxGroup(Player p, Dictionary<string, string> f)
        {
            Dictionary<string, object> reply = Ok();
            reply["itemmallBoxGroupData"] = Table(Tables.Header("itemmallboxgroup", "itemmallBoxGroupData"), Tables.Rows("itemmallboxgroup", "itemmallBoxGroupData"));
            return reply;
        }

        // the new things of a purchase or a gift, gathered for the NEW tables
        class Gains
        {
            public Dictionary<string, List<string[]>> Rows = new Dictionary<string, List<string[]>> { ["item"] = new List<string[]>(), ["char"] = new List<string[]>(), ["supporter"] = new List<string[]>() };
            public bool Any;

            public bool Give(Player p, string type, int infoId, int quality, int qty)
            {
                List<string[]> rows = GameLogic.Give(p, type, infoId, quality, qty);
                if (rows == null) return false;
                foreach (string[] r in rows) if (!Rows[type].Contains(r)) Rows[type].Add(r);
                Any = true;
                return true;
            }

            public void Put(Dictionary<string, object> reply, Player p)
            {
                PutNew(reply, p, "item", null);
                foreach (string type in new[] { "item", "char", "supporter" })
                {
                    if (Rows[type].Count == 0) continue;
                    var part = new Dictionary<string, object>();
                    PutNew(part, p, type, Rows[type]);
                    foreach (var kv in part) if (kv.Value as string != "0") reply[kv.Key] = kv.Value;
                }
            }
        }

        // a good bought with cash, gold coins or ally points (at the promote price while the promotion runs);
        // real-money goods (product identifiers) are bought only through the stores. statusCode on failure (as the
        // ally screen reads them): -3 no such good or not on sale, -5 real money, -7 not enough cash or gold coins,
        // -8 the bag is full, -9 not enough ally points
        Dictionary<string, object> BuyItemmall(Player p, Dictionary<string, string> f)
        {
            string[] good = Tables.Rows("itemmall", "itemmallData").FirstOrDefault(r => r[0] == f["itemmallId"]);
            if (good == null) return Failed("-3");
            long now = 0;
            bool promote = C(good, MPromoteBegin) <= now && now <= C(good, MPromoteEnd) && C(good, MPromoteEnd) > C(good, MPromoteBegin);
            if (C(good, MSellOnlyPromote) > 0 && !promote) return Failed("-3");
            int cash = promote ? C(good, MPromoteCash) : C(good, MCostCash), goldcoin = promote ? C(good, MPromoteGoldcoin) : C(good, MCostGoldcoin);
            int allyPoint = C(good, MCostAllyPoint);
            if (cash == 0 && goldcoin == 0 && allyPoint == 0 && good[MProductIdentifier] != null) return Failed("-5");
            if (Get(p, "cash") < cash || Get(p, "goldCoin") < goldcoin) return Failed("-7");
            if (Get(p, "allyPoint") < allyPoint) return Failed("-9");
            bool things = C(good, MInfoId) > 0 || C(good, MEggPool) > 0 || C(good, MBoxGroup) > 0;
            if (things && Count(p) >= Get(p, "invSize")) return Failed("-8");
            Pay(p, cash, goldcoin);
            Add(p, "allyPoint", -allyPoint);
            var gains = new Gains();
            if (C(good, MEggPool) > 0)
            {
                List<string[]> pool = Tables.Rows("itemmalleggpool", "itemmallEggPoolData").Where(r => C(r, 0) == C(good, MEggPool)).ToList();
                if (pool.Count > 0)
                {
                    string[] e = pool[Rng.Next(pool.Count)];
                    gains.Give(p, e[1], C(e, 2), C(e, 3), e.Length > 4 ? C(e, 4) : 1);
                }
            }
            else if (C(good, MBoxGroup) > 0)
            {
                foreach (string[] b in Tables.Rows("itemmallboxgroup", "itemmallBoxGroupData").Where(r => C(r, 0) == C(good, MBoxGroup)))
                    gains.Give(p, b[1], C(b, 2), C(b, 3), b.Length > 4 ? C(b, 4) : 1);
            }
            else
            {
                if (C(good, MAddBattleEnergy) > 0) Set(p, "battleEnergy", Math.Max(Get(p, "battleEnergy"), MaxBattleEnergy(p)));
                if (C(good, MAddVersusEnergy) > 0) Set(p, "versusEnergy", Math.Max(Get(p, "versusEnergy"), MaxVersusEnergy(p)));
                Add(p, "cash", C(good, MAddCash));
                Add(p, "goldCoin", C(good, MAddGoldcoin));
                Add(p, "invSize", C(good, MAddInvSize));
                if (C(good, MInfoId) > 0) gains.Give(p, good[MType], C(good, MInfoId), C(good, MQuality), C(good, MQty));
            }
            UpdateZhanLi(p);
            Dictionary<string, object> reply = OkWith(p);
            reply["itemmallId"] = good[0];
            reply["newQty"] = good[MQty] ?? "1";
            gains.Put(reply, p);
            return reply;
        }

        // ---- day and paid-day login gifts: a 14-day cycle, one gift a day of each kind ----

        static void ResetDayLoginCycle(Player p)
        {
            if (!DateTime.TryParse(p.Info["dayLoginStartDate"] as string, out DateTime start)) start = DateTime.Today;
            if (DateTime.Today <= start.AddDays(13)) return;
            int cycles = (DateTime.Today - start).Days / 14;
            p.Info["dayLoginStartDate"] = start.AddDays(cycles * 14).ToString("yyyy-MM-dd");
            Set(p, "gotDayLoginGiftCount", 0);
            Set(p, "gotPayDayLoginGiftCount", 0);
        }

        Dictionary<string, object> GiftList(string goods)
        {
            Dictionary<string, object> reply = Ok();
            reply["dayLoginGiftList"] = Table(Tables.Header(goods, "dayLoginGiftList"), Tables.Rows(goods, "dayLoginGiftList"));
            return reply;
        }

        Dictionary<string, object> GetDayLoginGiftList(Player p, Dictionary<string, string> f) { return GiftList("daylogin"); }
        Dictionary<string, object> GetPayDayLoginGiftList(Player p, Dictionary<string, string> f) { return GiftList("paydaylogin"); }

        // the gift of the next day of the cycle (the day asked must be it); -5: already taken today, -6: not enough gold coins
        Dictionary<string, object> DayGift(Player p, int day, string goods, bool paid)
        {
            string countKey = paid ? "gotPayDayLoginGiftCount" : "gotDayLoginGiftCount";
            if ((paid ? p.LastPayDayGift : p.LastDayGift) == Today() || Get(p, countKey) >= 14) return Failed("-5");
            if (day != Get(p, countKey) + 1) return Failed("-3");
            string[] gift = Tables.Rows(goods, "dayLoginGiftList").FirstOrDefault(r => C(r, 0) == day);
            if (gift == null) return Failed("-3");
            if (paid && !Pay(p, 0, 15)) return Failed("-6");
            if (paid) p.LastPayDayGift = Today(); else p.LastDayGift = Today();
            Add(p, countKey, 1);
            var gains = new Gains();
            GiveResource(p, gains, gift[1], C(gift, 2), C(gift, 3), C(gift, 4));
            Dictionary<string, object> reply = OkWith(p);
            reply["day"] = day.ToString();
            gains.Put(reply, p);
            return reply;
        }

        static void GiveResource(Player p, Gains gains, string type, int infoId, int qty, int quality)
        {
            switch (type)
            {
                case "cash": Add(p, "cash", qty); break;
                case "goldcoin": Add(p, "goldCoin", qty); break;
                case "fame": GainFame(p, qty); break;
                case "exp": GainExp(p, qty); break;
                default: gains.Give(p, type, infoId, quality, qty); break;
            }
        }

        Dictionary<string, object> GetDayLoginGift(Player p, Dictionary<string, string> f) { return DayGift(p, N(f, "day"), "daylogin", false); }
        Dictionary<string, object> GetPayDayLoginGift(Player p, Dictionary<string, string> f) { return DayGift(p, N(f, "day"), "paydaylogin", true); }

        // ---- achievements ----

        Dictionary<string, object> LoadAchievement(Player p, Dictionary<string, string> f)
        {
            var quests = new List<string[]>();
            foreach (string[] q in Tables.Rows("achievement", "achievementQuest"))
            {
                string[] row = (string[])q.Clone();
                int id = C(q, 0);
                row[16] = (p.QuestCounter.TryGetValue(id, out int c) ? c : 0).ToString();
                row[17] = p.QuestRewarded.Contains(id) ? "1" : "0";
                quests.Add(row);
            }
            Dictionary<string, object> reply = Ok();
            reply["ownCharSupporter"] = Table(Tables.Header("achievement", "ownCharSupporter"), p.Owned);
            reply["achievementQuest"] = Table(Tables.Header("achievement", "achievementQuest"), quests);
            return reply;
        }

        // the reward of a reached achievement, once: points, fame, cash, gold coins, exp, bag size and a thing
        Dictionary<string, object> GetAchievementQuestReward(Player p, Dictionary<string, string> f)
        {
            int id = N(f, "achievementId");
            string[] q = Tables.Rows("achievement", "achievementQuest").FirstOrDefault(r => C(r, 0) == id);
            if (q == null) return Failed("-3");
            if (p.QuestRewarded.Contains(id)) return Failed("-4");
            if ((p.QuestCounter.TryGetValue(id, out int c) ? c : 0) < C(q, 4)) return Failed("-5");
            p.QuestRewarded.Add(id);
            Add(p, "totalAchievementPoint", C(q, 5));
            GainFame(p, C(q, 6));
            Add(p, "cash", C(q, 7));
            Add(p, "goldCoin", C(q, 8));
            GainExp(p, C(q, 9));
            Add(p, "invSize", C(q, 10));
            var gains = new Gains();
            if (C(q, 12) > 0) gains.Give(p, q[11], C(q, 12), C(q, 13), C(q, 14));
            Dictionary<string, object> reply = OkWith(p);
            reply["achievementId"] = id.ToString();
            reply["addedInvSize"] = C(q, 10).ToString();
            gains.Put(reply, p);
            return reply;
        }
    }
}
