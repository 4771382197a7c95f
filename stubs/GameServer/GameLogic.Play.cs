// The game-logic stand-in after sign-in: every action of GameConnection past gameLogin, with its checksum fields in the
// client's order, answered from the request and the player's stored state (the areas in GameLogic.<Area>.cs).
// Shared here: the player's session, energy and salary clocks, the quantityResource object, adding and removing
// cards and items, and the achievement counters they move.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Player
    {
        // each player's unique ids follow those given before, so cards and items are unique over the whole server
        public Player() { NextUid = (int)GameLogic.LastUid + 1; }

        public long BattleEnergyAt, VersusEnergyAt, SalaryAt;                 // Unix seconds
        public Dictionary<int, long> ResetStageAt = new Dictionary<int, long>();
        public Dictionary<long, StageRecord> StageRecords = new Dictionary<long, StageRecord>();
        public Dictionary<int, int> QuestCounter = new Dictionary<int, int>();
        public HashSet<int> QuestRewarded = new HashSet<int>();
        public List<string[]> Owned = new List<string[]>();                   // ownCharSupporter rows: charInfoId, quality, type
        public string LastDayGift = "", LastPayDayGift = "";                 // yyyy-MM-dd
        public HashSet<int> Purchased = new HashSet<int>();
        public HashSet<string> Allies = new HashSet<string>(), AllyRequests = new HashSet<string>();
        public List<string[]> VersusMessages = new List<string[]>();
        public List<string[]> BackingMessages = new List<string[]>();      // a stage won with this player's general, newest last
        public Dictionary<long, VersusRecord> VersusRecords = new Dictionary<long, VersusRecord>();
        public Dictionary<int, long> BingFuTaken = new Dictionary<int, long>();
        public bool PendingResource;
    }

    public class StageRecord { public int StageId; public string BackingPlayerId = "0"; public bool Ended, Won, PaidBox; }
    public class VersusRecord { public bool Won, RewardBox, PaidBox; public int Cash, Fame, Exp; }   // Cash, Fame, Exp: what the fight won

    public partial class GameLogic
    {
        delegate Dictionary<string, object> Play(Player p, Dictionary<string, string> form);

        readonly Dictionary<string, Player> _current = new Dictionary<string, Player>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, (string[] fields, Play play)> _actions;
        static readonly Random Rng = new Random();
        long _nextRecordId = 1;

        // the realm a user last entered with gameLogin is the one their next requests play in
        void Enter(string username, Player p)
        {
            _lastUid = Math.Max(_lastUid, p.NextUid);
            _current[username] = p;
            UpdateZhanLi(p);
            Refresh(p);
        }

        string AnswerPlay(string action, Dictionary<string, string> form, string username)
        {
            _actions ??= Actions();
            if (!_actions.TryGetValue(action, out var a)) return null;
            if (!Checksum(form, a.fields)) return Fail("-9");
            if (!_current.TryGetValue(username, out Player p)) return Fail("-1");
            Refresh(p);
            Dictionary<string, object> reply;
            try { reply = a.play(p, form); }
            catch (KeyNotFoundException) { reply = Failed("-3"); }   // a field the action needs is missing
            catch (FormatException) { reply = Failed("-3"); }
            Refresh(p);
            return Signed(reply);
        }

        Dictionary<string, (string[], Play)> Actions()
        {
            var a = new Dictionary<string, (string[], Play)>();
            void Add(string name, Play play, params string[] fields) { a[name.ToLowerInvariant()] = (fields, play); }
            // GameConnection.LoginAndInventory.cs
            Add("loadRanking", LoadRanking, "rankingType");
            Add("dropItem", DropItem, "itemUID", "itemId");
            Add("dropChar", DropChar, "charUID", "charInfoId");
            Add("dropSupporter", DropSupporter, "supporterUID", "charInfoId");
            Add("charEquipItem", CharEquipItem, "charUID", "equipFlag", "itemUID", "itemId");
            Add("supporterEquipItem", SupporterEquipItem, "supporterUID", "equipFlag", "itemUID", "itemId");
            Add("equipChar", EquipChar, "charUID1", "charInfoId1", "charUID2", "charInfoId2", "charUID3", "charInfoId3");
            Add("equipSupporter", EquipSupporter, "supporterUID", "charInfoId");
            // GameConnection.StagesAndQiangFa.cs
            Add("setBattleItem", SetBattleItem, "itemId1", "itemId2", "itemId3");
            Add("upRank", UpRank);
            Add("takeSalary", TakeSalary);
            Add("resetQuickPlay", ResetQuickPlay, "chapterNameId");
            Add("startStageQuickPlay", StartStageQuickPlay, "stageInfoId");
            Add("startStage", StartStage, "stageInfoId");
            Add("endStage", EndStage, "stageRecordId", "stageInfoId", "killMobExpAdd", "killMobCashAdd", "killMobFameAdd", "isFinish", "isWin",
                "clearTime", "killCount", "maxChainCount", "usedItem1", "usedItem2", "usedItem3");
            Add("endStagePaidBox", EndStagePaidBox, "stageRecordId", "stageInfoId");
            Add("qiangFaUpLevel", QiangFaUpLevel, "type", "uniqueId", "mode", "jisiListLength", "jisiList1", "jisiList2", "jisiList3", "jisiList4", "jisiList5",
                "jisiListType1", "jisiListType2", "jisiListType3", "jisiListType4", "jisiListType5", "reqMoney", "reqGoldcoin", "expAdd");
            Add("qiangFaUpQuality", QiangFaUpQuality, "type", "uniqueId", "mode", "jisiListLength", "jisiList1", "jisiList2", "jisiList3",
                "reqMoney", "reqGoldcoin", "percentage", "quality", "resInfoId");
            // GameConnection.ItemmallAndOrders.cs
            Add("qiangFaXiangQian", QiangFaXiangQian, "mode", "slotIndex", "reqMoney", "reqGoldcoin", "itemUID", "embedItemUID");
            Add("loadItemmall", LoadItemmall, "allyEggFlag");
            Add("loadItemmallEggPool", LoadItemmallEggPool, "allyEggFlag");
            Add("loadItemmallBoxGroup", LoadItemmallBoxGroup);
            Add("buyItemmall", BuyItemmall, "itemmallId", "promotePrice");
            Add("validateItemmall", ValidateItemmall, "productIdentifier", "receipt", "sandbox");
            Add("setTutorFlag", SetTutorFlag, "tutorLesson");
            Add("useBattleItem", UseBattleItem, "itemId");
            Add("orderProduct", OrderProduct, "payMethod", "productIdentifier");
            Add("validateOrderProduct", ValidateOrderProduct, "orderGuid");
            Add("loadVersusTarget", LoadVersusTarget, "mode", "startIndex", "limitCount");
            Add("loadVersusCharStatus", LoadVersusCharStatus);
            // GameConnection.VersusAndMessages.cs
            Add("startVersusPVP", StartVersusPVP, "targetPlayerId", "mode");
            Add("endVersusPVPRewardBox", EndVersusPVPRewardBox, "versusPVPRecordId", "versusBoxId");
            Add("endVersusPVPPaidBox", EndVersusPVPPaidBox, "versusPVPRecordId");
            Add("processMessageFlag", ProcessMessageFlag, "loadDefault");
            Add("checkMessageFlag", CheckMessageFlag);
            Add("loadAchievement", LoadAchievement);
            Add("order360Product", Order360Product, "payMethod", "productIdentifier");
            Add("360AuthorCodeToToken", AuthorCodeToToken360, "authorCode");
            // GameConnection.GiftsAndKeycodes.cs
            Add("useKeycodeProduct", UseKeycodeProduct, "keycode");
            Add("getDayLoginGiftList", GetDayLoginGiftList);
            Add("getDayLoginGift", GetDayLoginGift, "day");
            Add("getPayDayLoginGiftList", GetPayDayLoginGiftList);
            Add("getPayDayLoginGift", GetPayDayLoginGift, "day");
            Add("order360PayDayLoginGift", Order360Product, "payMethod", "productIdentifier", "day");
            Add("validateOrder360PayDayLoginGift", ValidateOrderProduct, "orderGuid");
            Add("getAchievementQuestReward", GetAchievementQuestReward, "achievementId");
            // GameConnection.Allies.cs
            Add("validateOrderGoogleProduct", ValidateOrderGoogleProduct, "purchaseInfo", "signature");
            Add("getAllyList", GetAllyList);
            Add("getRequestAllyList", GetRequestAllyList);
            Add("addAlly", AddAlly, "targetPlayerId");
            Add("answerAddAlly", AnswerAddAlly, "requestPlayerId", "answer");
            Add("searchAlly", SearchAlly, "targetPlayerId", "targetNickname");
            Add("removeAlly", RemoveAlly, "targetPlayerId");
            Add("loadAllyBackingList", LoadAllyBackingList);
            Add("loadAllyInfo", LoadAllyInfo);
            // GameConnection.PartnerOrders.cs: the partner platforms' orders (checksum payMethod + productIdentifier)
            Add("order168Product", OrderProduct, "payMethod", "productIdentifier");
            Add("orderGVMOLProduct", OrderProduct, "payMethod", "productIdentifier");
            Add("validate168OrderProduct", ValidateOrderGoogleProduct, "purchaseInfo");
            Add("validateGVMOLOrderProduct", ValidateOrderGoogleProduct, "purchaseInfo");
            return a;
        }

        // ---- form and state helpers ----

        static int N(Dictionary<string, string> form, string key)
        {
            return form.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : 0;
        }

        static long L(Dictionary<string, string> form, string key)
        {
            return form.TryGetValue(key, out string v) && long.TryParse(v, out long i) ? i : 0;
        }

        static int Get(Player p, string key)
        {
            return p.Info.TryGetValue(key, out object v) && long.TryParse(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), out long i) ? (int)i : 0;
        }

        static void Set(Player p, string key, long value)
        {
            p.Info[key] = value.ToString();
        }

        static void Add(Player p, string key, int value)
        {
            Set(p, key, Get(p, key) + value);
        }

        static Dictionary<string, object> Failed(string statusCode)
        {
            return new Dictionary<string, object> { ["status"] = "fail", ["statusCode"] = statusCode };
        }

        static readonly int[] FameTable = { 150, 700, 1700, 3400, 5850, 9300, 13800, 19600, 26750, 35500, 45900, 58200, 72450, 88900, 107600, 128800, 152550, 179100, 208500, 241000, 276650, 315700, 358200, 404400, 454350 };
        static readonly int[] SalaryTable = { 1150, 1225, 1300, 1375, 1450, 1525, 1600, 1675, 1750, 1825, 2415, 2510, 2600, 2700, 2850, 3000, 3300, 3750, 4750, 5260, 5780, 6310, 6850, 8500, 10000, 12000 };
        const int MaxRank = 12, SalaryTakenMax = 3, MaxCharLevel = 35;
        // exp needed to go from level i to i+1 (kings and cards; CharAttrib.expTable, cut at MAX_CHAR_LEVEL as Inventory does)
        static readonly int[] ExpTable = { 0, 100, 320, 650, 1060, 1540, 2100, 2730, 3430, 4190, 5010, 5890, 6830, 7830, 8880, 9990, 11140, 12350, 13610, 14920,
            16280, 17690, 19150, 20650, 22200, 23800, 25440, 27120, 28850, 30630, 32440, 34300, 36200, 38150, 40130, 42160 };
        static readonly int[] ModExpTable = { 100, 150, 210, 280, 360, 450, 550, 660, 780, 910, 1050, 1200, 1360, 1530, 1710, 1900, 2100, 2310, 2530, 2760,
            3000, 3250, 3510, 3780, 4060, 4350, 4650, 4960, 5280, 5610, 5950, 6300, 6660, 7030, 7410 };

        static int MaxBattleEnergy(Player p) { return 48 + Get(p, "kingLevel") * 2; }
        static int MaxVersusEnergy(Player p) { return 3 + Get(p, "kingLevel") / 5; }
        static int MaxFame(Player p) { int r = Get(p, "rank"); return r < FameTable.Length ? FameTable[r] : FameTable[FameTable.Length - 1]; }

        // energy grows by the hour (5 battle, 1 versus) up to the king level's maximum; salary opens again; times go out relative to now
        static void Refresh(Player p)
        {
            long now = Server.Now();
            if (p.BattleEnergyAt == 0) p.BattleEnergyAt = now;
            if (p.VersusEnergyAt == 0) p.VersusEnergyAt = now;
            if (p.SalaryAt == 0) p.SalaryAt = now;
            Set(p, "maxBattleEnergy", MaxBattleEnergy(p));
            Set(p, "maxVersusEnergy", MaxVersusEnergy(p));
            p.BattleEnergyAt = Regenerate(p, "battleEnergy", MaxBattleEnergy(p), 3600 / 5, p.BattleEnergyAt, now);
            p.VersusEnergyAt = Regenerate(p, "versusEnergy", MaxVersusEnergy(p), 3600, p.VersusEnergyAt, now);
            if (Get(p, "salaryTaken") >= SalaryTakenMax && now >= p.SalaryAt) Set(p, "salaryTaken", 0);
            Set(p, "lastGenBattleEnergyTime", p.BattleEnergyAt - now);
            Set(p, "lastGenVersusEnergyTime", p.VersusEnergyAt - now);
            Set(p, "takeSalaryAvailableTime", Math.Max(0, p.SalaryAt - now));
            foreach (string[] row in p.StageProgress)
            {
                int stageId = int.Parse(row[1]);
                row[8] = p.ResetStageAt.TryGetValue(stageId, out long at) ? (at - now).ToString() : null;
            }
            QuestCounterTo(p, "KING_LEVEL_GE", Get(p, "kingLevel"));
            QuestCounterTo(p, "RANK_GE", Get(p, "rank"));
            string today = Today();
            Set(p, "canGotDayLoginGiftFlag", p.LastDayGift != today && Get(p, "gotDayLoginGiftCount") < 14 ? 1 : 0);
            Set(p, "canGotPayDayLoginGiftFlag", p.LastPayDayGift != today && Get(p, "gotPayDayLoginGiftCount") < 14 ? 1 : 0);
            ResetDayLoginCycle(p);
        }

        static long Regenerate(Player p, string key, int max, int secondsEach, long since, long now)
        {
            long gen = Math.Max(0, (now - since) / secondsEach);
            if (gen < 1) return since;
            int energy = Get(p, key);
            if (energy + gen >= max)
            {
                if (energy < max) Set(p, key, max);
                return now;
            }
            Set(p, key, energy + gen);
            return since + gen * secondsEach;
        }

        static string Today() { return DateTime.Now.ToString("yyyy-MM-dd"); }

        // the quantityResource object: the player's counters after the request
        static Dictionary<string, object> QuantityResource(Player p)
        {
            var qr = new Dictionary<string, object>();
            foreach (string key in new[] { "kingLevel", "exp", "cash", "goldcoin", "fame", "battleEnergy", "versusEnergy", "lastGenBattleEnergyTime",
                "lastGenVersusEnergyTime", "totalZhanLi", "msgFlag", "invSize", "allyPoint" })
                qr[key] = Get(p, key == "goldcoin" ? "goldCoin" : key).ToString();
            return qr;
        }

        static Dictionary<string, object> OkWith(Player p)
        {
            Refresh(p);
            Dictionary<string, object> reply = Ok();
            reply["quantityResource"] = QuantityResource(p);
            return reply;
        }

        static bool Pay(Player p, int cash, int goldcoin)
        {
            if (cash < 0 || goldcoin < 0 || Get(p, "cash") < cash || Get(p, "goldCoin") < goldcoin) return false;
            Add(p, "cash", -cash);
            Add(p, "goldCoin", -goldcoin);
            return true;
        }

        // king exp: levels go up through the exp table
        static void GainExp(Player p, int add)
        {
            int level = Math.Max(1, Get(p, "kingLevel")), exp = Get(p, "exp") + add;
            while (true)
            {
                if (level + 1 >= ExpTable.Length) { exp = Math.Min(exp, 999999); break; }
                if (exp < ExpTable[level]) break;
                exp -= ExpTable[level];
                level++;
            }
            Set(p, "kingLevel", level);
            Set(p, "exp", exp);
            QuestCounterTo(p, "KING_LEVEL_GE", level);
        }

        static void GainFame(Player p, int add)
        {
            Set(p, "fame", Math.Min(Get(p, "fame") + add, MaxFame(p)));
        }

        // a card's exp: returns its row's level and exp after the gain
        static void GainCharExp(string[] row, int add)
        {
            int level = int.Parse(row[4]), exp = int.Parse(row[5]) + add;
            while (level < MaxCharLevel && exp >= ExpTable[level]) { exp -= ExpTable[level]; level++; }
            if (level >= MaxCharLevel) exp = Math.Min(exp, ExpTable[MaxCharLevel - 1]);
            row[4] = level.ToString();
            row[5] = exp.ToString();
        }

        // ---- cards and items ----

        static string[] Find(List<string[]> rows, string uid)
        {
            return uid == null || uid == "0" ? null : rows.FirstOrDefault(r => r[0] == uid);
        }

        // unique ids of cards and items are unique over the whole server, as the versus log and ally lists mix players' cards
        static long _lastUid = 1000;
        public static long LastUid => _lastUid;

        static string NewUid(Player p)
        {
            _lastUid = Math.Max(_lastUid, p.NextUid) + 1;
            p.NextUid = (int)_lastUid + 1;
            return _lastUid.ToString();
        }

        static int Count(Player p) { return p.Chars.Count + p.Supporters.Count + p.Items.Count; }

        // adds qty of an item, a card or a supporter; returns the rows that are new or changed (null when the info id is unknown)
        static List<string[]> Give(Player p, string type, int infoId, int quality, int qty)
        {
            var changed = new List<string[]>();
            qty = Math.Max(1, qty);
            if (type == "item")
            {
                Tables.Items.TryGetValue(infoId, out ItemInfo info);
                if (info == null && Tables.Items.Count > 0) return null;
                if (Tables.IsQtyItem(infoId))
                {
                    string[] stack = p.Items.FirstOrDefault(r => r[1] == infoId.ToString());
                    if (stack != null) stack[2] = (int.Parse(stack[2]) + qty).ToString();
                    else p.Items.Add(stack = new[] { NewUid(p), infoId.ToString(), qty.ToString(), quality.ToString(),
                        (info?.MinLevel ?? 0).ToString(), (info?.Rare ?? 0).ToString(), "0", "0", (info?.MaxSlot ?? 0).ToString(), "0", "0", "0" });
                    changed.Add(stack);
                }
                else
                    for (int i = 0; i < qty; i++)
                    {
                        string[] row = { NewUid(p), infoId.ToString(), "1", quality.ToString(), (info?.MinLevel ?? 0).ToString(),
                            (info?.Rare ?? 0).ToString(), "0", "0", (info?.MaxSlot ?? 0).ToString(), "0", "0", "0" };
                        p.Items.Add(row);
                        changed.Add(row);
                    }
                return changed;
            }
            bool supporter = type == "supporter";
            if (!supporter && type != "char") return null;
            Dictionary<int, CharInfo> table = supporter ? Tables.Supporters : Tables.Chars;
            table.TryGetValue(infoId, out CharInfo c);
            if (c == null && table.Count > 0) return null;
            for (int i = 0; i < qty; i++)
            {
                string uid = NewUid(p);
                string[] row;
                if (supporter)
                {
                    row = new[] { uid, infoId.ToString(), (c?.KingdomNameId ?? 0).ToString(), quality.ToString(), "0", "0" };
                    p.Supporters.Add(row);
                }
                else
                {
                    row = new string[StartingState.CharColumns.Length];
                    for (int k = 0; k < row.Length; k++) row[k] = "0";
                    row[0] = uid; row[1] = infoId.ToString(); row[2] = (c?.KingdomNameId ?? 0).ToString(); row[3] = quality.ToString();
                    row[4] = (c?.InitLevel ?? 1).ToString();
                    p.Chars.Add(row);
                    Add(p, "charGetCount", 1);
                    Set(p, "maxCharLevel", Math.Max(Get(p, "maxCharLevel"), int.Parse(row[4])));
                }
                changed.Add(row);
                Own(p, infoId, quality, supporter ? 2 : 1);
            }
            return changed;
        }

        // the NEW tables of a reply: newItemUID/newCharUID/newSupporterUID and the playerItem/playerChar/playerCharSupport rows
        static void PutNew(Dictionary<string, object> reply, Player p, string type, List<string[]> rows)
        {
            reply["newItemUID"] = "0";
            reply["newCharUID"] = "0";
            reply["newSupporterUID"] = "0";
            if (rows == null || rows.Count == 0) return;
            string key = type == "item" ? "newItemUID" : type == "char" ? "newCharUID" : "newSupporterUID";
            reply[key] = rows[rows.Count - 1][0];
            if (type == "item") reply["playerItem"] = Table(StartingState.ItemColumns, rows);
            else if (type == "char") reply["playerChar"] = Table(StartingState.CharColumns, rows);
            else reply["playerCharSupport"] = Table(StartingState.SupporterColumns, rows);
        }

        // takes a card, supporter or item away (unequipping it first); false when the player has no such uid
        static bool Remove(Player p, string uid, int qty = 1)
        {
            string[] row;
            if ((row = Find(p.Items, uid)) != null)
            {
                int left = int.Parse(row[2]) - qty;
                if (left > 0 && Tables.IsQtyItem(int.Parse(row[1]))) { row[2] = left.ToString(); return true; }
                p.Items.Remove(row);
                foreach (string[] c in p.Chars) for (int k = 19; k < 24; k++) if (c[k] == uid) c[k] = "0";
                foreach (string[] s in p.Supporters) for (int k = 4; k < 6; k++) if (s[k] == uid) s[k] = "0";
                return true;
            }
            if ((row = Find(p.Chars, uid)) != null)
            {
                p.Chars.Remove(row);
                foreach (string key in new[] { "battleCharUID1", "battleCharUID2", "battleCharUID3", "versusCharUID1", "versusCharUID2", "versusCharUID3" })
                    if (p.Info[key] as string == uid) p.Info[key] = "0";
                return true;
            }
            if ((row = Find(p.Supporters, uid)) != null)
            {
                p.Supporters.Remove(row);
                foreach (string key in new[] { "battleSupportCharUID1", "versusSupportCharUID1" })
                    if (p.Info[key] as string == uid) p.Info[key] = "0";
                return true;
            }
            return false;
        }

        // ---- achievements: the counters that cards, ranks, levels and stages move ----

        static void Own(Player p, int infoId, int quality, int type)
        {
            string[] row = p.Owned.FirstOrDefault(r => r[0] == infoId.ToString() && r[2] == type.ToString());
            if (row == null) p.Owned.Add(new[] { infoId.ToString(), quality.ToString(), type.ToString() });
            else if (int.Parse(row[1]) < quality) row[1] = quality.ToString();
            if (type == 1) QuestCounterAdd(p, "QUALITY_CHAR_GE", quality, 1);
        }

        static IEnumerable<string[]> Quests(string type)
        {
            return Tables.Rows("achievement", "achievementQuest").Where(q => q[1] == type);
        }

        // KING_LEVEL_GE, RANK_GE: the counter is the value reached
        static void QuestCounterTo(Player p, string type, int value)
        {
            foreach (string[] q in Quests(type))
                p.QuestCounter[int.Parse(q[0])] = Math.Min(value, int.Parse(q[4]));
        }

        // QUALITY_CHAR_GE (a card of at least reqValue's quality), FINISH_STAGE (the stage reqValue won): the counter grows
        static void QuestCounterAdd(Player p, string type, int value, int add)
        {
            foreach (string[] q in Quests(type))
            {
                int reqValue = int.Parse(q[3]);
                if (type == "QUALITY_CHAR_GE" ? value < reqValue : value != reqValue) continue;
                int id = int.Parse(q[0]);
                p.QuestCounter[id] = Math.Min((p.QuestCounter.TryGetValue(id, out int c) ? c : 0) + add, int.Parse(q[4]));
            }
        }
    }
}
