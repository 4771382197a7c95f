// Game-server stand-in: PvP (TaoFa): targets among the other players of the realm, the versus team's values, an auto-battle fought here turn by
// turn (its log goes to the client to be shown), the winner's reward box and paid box; the messages it leaves
// (versus records, resources changed by others) and the message flag.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Player
    {
        public string VersusDay = "";
        public Dictionary<string, int> VersusCountToday = new Dictionary<string, int>();
        public int VersusByCountToday;
    }

    public partial class GameLogic
    {
        const int MaxVersusPerTarget = 3, MaxVersusBy = 10;
        const uint MsgVersus = 1, MsgResource = 2;    // msgFlag bits: a new versus record, resources changed by others

        // what the versus level's boxes hold (VersusMain.versusBoxRandomItems, paidBoxRandomItems): cash, fame and exp are
        // percents of what the fight won, as the client's EndVersusMenu shows them
        static readonly List<RewardRec> VersusRewardBox = new List<RewardRec> {
            new RewardRec { ResourceType = 1, QtyMin = 50, QtyMax = 100, Probability = 40 },
            new RewardRec { ResourceType = 3, QtyMin = 50, QtyMax = 100, Probability = 30 },
            new RewardRec { ResourceType = 6, QtyMin = 50, QtyMax = 100, Probability = 30 } };
        static readonly List<RewardRec> VersusPaidBox = new List<RewardRec> {
            new RewardRec { ResourceType = 1, QtyMin = 1000, QtyMax = 3000, Probability = 50 },
            new RewardRec { ResourceType = 2, QtyMin = 1, QtyMax = 5, Probability = 50 } };
        const int VersusPaidBoxGoldcoin = 10;

        IEnumerable<Player> Realm(Player p) { return _players.Values.Where(o => o.BypassId == p.BypassId); }

        Player PlayerById(string id) { return id == null || id == "0" ? null : _players.Values.FirstOrDefault(o => o.Id == id); }

        static void NewVersusDay(Player p)
        {
            if (p.VersusDay == Today()) return;
            p.VersusDay = Today();
            p.VersusCountToday.Clear();
            p.VersusByCountToday = 0;
        }

        // the versus team: the battle team, the one the TaoFa screen shows (no screen sets the versus cards)
        static List<string[]> VersusTeam(Player p)
        {
            var team = new List<string[]>();
            for (int i = 1; i <= 3; i++) { string[] c = Find(p.Chars, p.Info["battleCharUID" + i] as string); if (c != null) team.Add(c); }
            return team;
        }

        // spMax, phyAtkLow, phyAtkHigh, phyDef, critical, orderSpeed of a card in versus
        static int[] VersusValues(Player p, string[] card)
        {
            int[] v = Fighting(card);
            for (int k = 19; k < 24; k++)
            {
                string[] item = Find(p.Items, card[k]);
                if (item != null) v[1] += 3 * (1 + int.Parse(item[3])) + int.Parse(item[7]);
            }
            return new[] { v[0], v[1] * 9 / 10, v[1] * 11 / 10, v[2], v[3], v[4] };
        }

        static int[] Winnings(Player target)
        {
            return new[] { Math.Min(2000, Get(target, "cash") / 20), 10 + 5 * Get(target, "rank"), 20 + 5 * Get(target, "kingLevel") };
        }

        Dictionary<string, object> LoadVersusTarget(Player p, Dictionary<string, string> f)
        {
            NewVersusDay(p);
            int power = Get(p, "totalZhanLi"), mode = N(f, "mode");
            var rows = new List<string[]>();
            // mode 0: the players nearest one's power; 1: those who beat the player, 2: those he beat (from his versus records, the latest first)
            IEnumerable<Player> targets = mode == 0 ? Realm(p).Where(o => o != p).OrderBy(o => Math.Abs(Get(o, "totalZhanLi") - power)).ThenBy(o => o.Id)
                : Ids(p.VersusMessages.Where(m => (m[4] == "1") == (m[0] == p.Id) == (mode == 2)).Select(m => m[0] == p.Id ? m[2] : m[0]).Reverse().Distinct());
            foreach (Player t in targets.Where(o => VersusTeam(o).Count > 0)
                .Skip(Math.Max(0, N(f, "startIndex"))).Take(N(f, "limitCount") > 0 ? N(f, "limitCount") : 10))
            {
                NewVersusDay(t);
                int[] win = Winnings(t);
                rows.Add(new[] { t.Id, t.Info["nickname"] as string, Get(t, "kingLevel").ToString(), Get(t, "rank").ToString(), Get(t, "totalZhanLi").ToString(),
                    p.VersusCountToday.GetValueOrDefault(t.Id).ToString(), MaxVersusPerTarget.ToString(), t.VersusByCountToday.ToString(), MaxVersusBy.ToString(),
                    win[0].ToString(), win[1].ToString(), win[2].ToString() });
            }
            Dictionary<string, object> reply = Ok();
            reply["versusTargetInfo"] = Table(new[] { "id", "nickName", "kingLevel", "rank", "totalZhanLi", "curDayVsCount", "curDayMaxVsCount",
                "curDayVsByCount", "curDayMaxVsByCount", "winCash", "winFame", "winExp" }, rows);
            return reply;
        }

        Dictionary<string, object> LoadVersusCharStatus(Player p, Dictionary<string, string> f)
        {
            var rows = new List<string[]>();
            foreach (string[] card in VersusTeam(p))
            {
                int[] v = VersusValues(p, card);
                rows.Add(new[] { card[0] }.Concat(v.Select(x => x.ToString())).ToArray());
            }
            Dictionary<string, object> reply = Ok();
            reply["versusCharStatusInfo"] = Table(new[] { "id", "spMax", "phyAtkLow", "phyAtkHigh", "phyDef", "critical", "orderSpeed" }, rows);
            return reply;
        }

        class Fighter { public Player Owner; public string[] Card; public int[] V; public int Sp; public bool Right; public int Index; }

        const uint DamageKill = 1u << 25, DamageCritical = 1u << 26;   // the client's DamageResult bits over the damage

        // the battle, by the rules of the client's soldier groups (SoldierGroup.damageTarget, compareOrderSpeed, CompareTarget):
        // the groups strike in order of speed (the attacker's side first on a tie, then by place), each the standing
        // opponent nearest its own place (the weaker on a tie); damage (attack drawn between low and high * 2 - defence)
        // * (troops left * 0.6 / troops + 0.7), at least 1, doubled by a critical hit (critical %, 1..80); until a side
        // has fallen (past 1000 strikes: the side that kept the larger share of its troops wins). Log rows: action 1,
        // source/target uid, what the source and the target suffered (the damage with the KILL and CRITICAL bits),
        // the sp changes and the sp left.
        static bool Fight(Player p, Player t, List<string[]> charRows, List<string[]> log)
        {
            var fighters = new List<Fighter>();
            foreach (Player side in new[] { p, t })
            {
                List<string[]> team = VersusTeam(side);
                for (int i = 0; i < team.Count; i++)
                {
                    var fi = new Fighter { Owner = side, Card = team[i], V = VersusValues(side, team[i]), Right = side == t, Index = i };
                    fi.Sp = fi.V[0];
                    fighters.Add(fi);
                    charRows.Add(new[] { side.Id, fi.Card[0], fi.Card[1], fi.Card[2] }.Concat(fi.V.Select(x => x.ToString())).Append(fi.Card[4]).ToArray());
                }
            }
            var order = fighters.OrderByDescending(x => x.V[5]).ThenBy(x => x.Right).ThenBy(x => x.Index).ToList();
            while (log.Count < 1000)
                foreach (Fighter a in order)
                {
                    if (a.Sp <= 0) continue;
                    Fighter d = fighters.Where(x => x.Right != a.Right && x.Sp > 0).OrderBy(x => Math.Abs(x.Index - a.Index)).ThenBy(x => x.Sp).FirstOrDefault();
                    if (d == null) goto done;
                    double atk = a.V[1] + Rng.NextDouble() * Math.Max(0, a.V[2] - a.V[1]);
                    double dmg = (atk * 2 - d.V[3]) * (a.Sp * 0.6 / Math.Max(1, a.V[0]) + 0.7);
                    bool crit = Math.Clamp(a.V[4], 1, 80) > Rng.Next(100);
                    int damage = (int)Math.Round(Math.Clamp(dmg * (crit ? 2 : 1), 1, 999999));
                    int spBefore = d.Sp;
                    d.Sp = Math.Max(0, d.Sp - damage);
                    uint result = (uint)damage | (crit ? DamageCritical : 0) | (d.Sp == 0 ? DamageKill : 0);
                    log.Add(new[] { "1", "0", a.Card[0], d.Card[0], "0", result.ToString(), "0", (d.Sp - spBefore).ToString(), a.Sp.ToString(), d.Sp.ToString() });
                }
            done:
            int mine = fighters.Where(x => x.Owner == p).Sum(x => x.Sp), theirs = fighters.Where(x => x.Owner == t).Sum(x => x.Sp);
            double mineShare = (double)mine / Math.Max(1, fighters.Where(x => x.Owner == p).Sum(x => x.V[0]));
            double theirShare = (double)theirs / Math.Max(1, fighters.Where(x => x.Owner == t).Sum(x => x.V[0]));
            return theirs == 0 || (mine > 0 && mineShare > theirShare);
        }

        // statusCode on failure (as the TaoFa screen reads them): -3 no such target, -4 no versus energy, -42 today's
        // fights with this target are done, -44 the target was fought enough today, -7 no team.
        // What is won or lost is what the TaoFa screen shows for the chosen target (GUITaoFaStateHandler, "win" and "lose"):
        // a win gives the target's winnings (winCash, winFame, winExp of its row) with the two kings' level and rank bonuses,
        // the target losing its winCash; a loss costs the stake min((rank + 1) * 50, fame / 1000) fame,
        // min(kingLevel * 50, cash / 100) cash (paid to the one attacked) and kingLevel * 10 exp (no more than the player has).
        Dictionary<string, object> StartVersusPVP(Player p, Dictionary<string, string> f)
        {
            Player t = PlayerById(f["targetPlayerId"]);
            if (t == null || t == p || t.BypassId != p.BypassId || VersusTeam(t).Count == 0) return Failed("-3");
            if (VersusTeam(p).Count == 0) return Failed("-7");
            NewVersusDay(p);
            NewVersusDay(t);
            if (Get(p, "versusEnergy") < 1) return Failed("-4");
            if (p.VersusCountToday.GetValueOrDefault(t.Id) >= MaxVersusPerTarget) return Failed("-42");
            if (t.VersusByCountToday >= MaxVersusBy) return Failed("-44");
            Add(p, "versusEnergy", -1);
            p.VersusCountToday[t.Id] = p.VersusCountToday.GetValueOrDefault(t.Id) + 1;
            t.VersusByCountToday++;
            var charRows = new List<string[]>();
            var log = new List<string[]>();
            bool won = Fight(p, t, charRows, log);
            int[] win = Winnings(t);
            int level = Get(p, "kingLevel"), rank = Get(p, "rank"), cash, fame, exp, targetCash;
            if (won)
            {
                fame = (rank + 1) * 2 + (Get(t, "rank") + 1) * 3 + win[1];
                cash = level * 10 + Get(t, "kingLevel") * 15 + win[0];
                exp = level * 5 + win[2];
                targetCash = -win[0];
            }
            else
            {
                fame = -(int)Math.Min((rank + 1) * 50, Get(p, "fame") * 0.001f);
                cash = -(int)Math.Min(level * 50, Get(p, "cash") * 0.01f);
                exp = -Math.Min(level * 10, Get(p, "exp"));
                targetCash = -cash;
            }
            Add(p, "cash", cash);
            GainFame(p, fame);
            GainExp(p, exp);
            Add(t, "cash", targetCash);
            Add(p, "totalVersusCount", 1);
            Add(t, "totalVersusByCount", 1);
            if (won) { Add(p, "totalVersusWinCount", 1); Add(p, "totalVersusWinCash", cash); Add(p, "totalVersusWinFame", fame); Add(t, "totalVersusByLoseCash", -targetCash); }
            else Add(t, "totalVersusByWinCount", 1);
            long id = _nextRecordId++;
            p.VersusRecords[id] = new VersusRecord { Won = won, Cash = cash, Fame = fame, Exp = exp };
            string[] message = { p.Id, p.Info["nickname"] as string, t.Id, t.Info["nickname"] as string, won ? "1" : "-1", cash.ToString(), fame.ToString(),
                exp.ToString(), targetCash.ToString(), "0", "0", Server.Now().ToString() };   // the last: when (versusTimeDelta is its age)
            p.VersusMessages.Add(message);
            t.VersusMessages.Add((string[])message.Clone());
            Set(t, "msgFlag", (uint)Get(t, "msgFlag") | MsgVersus | MsgResource);
            t.PendingResource = true;
            Refresh(p);
            Dictionary<string, object> reply = Ok();
            List<string[]> mine = VersusTeam(p), theirs = VersusTeam(t);
            reply["versusPVPRecordId"] = id.ToString();
            reply["playerId"] = p.Id;
            reply["targetPlayerId"] = t.Id;
            reply["targetNickName"] = t.Info["nickname"];
            for (int i = 0; i < 3; i++)
            {
                reply["charUID" + (i + 1)] = i < mine.Count ? mine[i][0] : "0";
                reply["targetCharUID" + (i + 1)] = i < theirs.Count ? theirs[i][0] : "0";
            }
            reply["cashWinLose"] = cash.ToString();
            reply["fameWinLose"] = fame.ToString();
            reply["expWinLose"] = exp.ToString();
            reply["versusEnergy"] = Get(p, "versusEnergy").ToString();
            reply["lastGenVersusEnergyTime"] = Get(p, "lastGenVersusEnergyTime").ToString();
            reply["winStatus"] = won ? "1" : "-1";
            reply["versusPVPCharInfo"] = Table(new[] { "playerId", "id", "charInfoId", "kingdomNameId", "spMax", "phyAtkLow", "phyAtkHigh", "phyDef",
                "critical", "orderSpeed", "level" }, charRows);
            reply["versusLogRec"] = Table(new[] { "action", "actionParam", "sourceCharUID", "targetCharUID", "sourceDmgResult", "targetDmgResult",
                "sourceSpChange", "targetSpChange", "sourceSpResult", "targetSpResult" }, log);
            return reply;
        }

        // the winner opens one reward box (versusBoxId: which of them), once
        Dictionary<string, object> EndVersusPVPRewardBox(Player p, Dictionary<string, string> f)
        {
            if (!p.VersusRecords.TryGetValue(L(f, "versusPVPRecordId"), out VersusRecord rec) || !rec.Won || rec.RewardBox) return Failed("-3");
            rec.RewardBox = true;
            return VersusBox(p, VersusRewardBox, rec);
        }

        // and may buy the paid box, once
        Dictionary<string, object> EndVersusPVPPaidBox(Player p, Dictionary<string, string> f)
        {
            if (!p.VersusRecords.TryGetValue(L(f, "versusPVPRecordId"), out VersusRecord rec) || !rec.Won || rec.PaidBox) return Failed("-3");
            if (!Pay(p, 0, VersusPaidBoxGoldcoin)) return Failed("-4");
            rec.PaidBox = true;
            return VersusBox(p, VersusPaidBox, rec);
        }

        Dictionary<string, object> VersusBox(Player p, List<RewardRec> box, VersusRecord won)
        {
            Dictionary<string, object> reply = Ok();
            RewardRec r = PickReward(box);
            int exp;
            int[] percentOf = won == null ? null : new[] { 0, won.Cash, 0, won.Fame, 0, 0, won.Exp };
            if (r != null && r.Kind == null && percentOf != null && (r.ResourceType == 1 || r.ResourceType == 3 || r.ResourceType == 6))
            {
                int percent = RandomQty(r);
                var pct = new RewardRec { ResourceType = r.ResourceType, QtyMin = percentOf[r.ResourceType] * percent / 100, Probability = 1 };
                pct.QtyMax = pct.QtyMin;
                exp = GiveReward(p, new List<RewardRec> { pct }, reply, false);
                var reward = (Dictionary<string, object>)reply["reward"];
                reward["rewardIndex"] = (box.IndexOf(r) + 1).ToString();
                reward["randQty"] = percent.ToString();
            }
            else
            {
                exp = GiveReward(p, r == null ? new List<RewardRec>() : new List<RewardRec> { r }, reply, false);
                if (r != null) ((Dictionary<string, object>)reply["reward"])["rewardIndex"] = (box.IndexOf(r) + 1).ToString();
            }
            var levels = new List<string[]>();
            foreach (string[] card in VersusTeam(p))
            {
                if (exp > 0) GainCharExp(card, exp);
                levels.Add(new[] { card[0], card[4], card[5] });
            }
            foreach (var kv in OkWith(p)) reply[kv.Key] = kv.Value;
            reply["charLevelExp"] = Table(new[] { "id", "level", "exp" }, levels);
            return reply;
        }

        // the mailbox: the versus records (newest last) with the player's totals, the backing messages, and the resources others changed
        Dictionary<string, object> ProcessMessageFlag(Player p, Dictionary<string, string> f)
        {
            uint flag = (uint)Get(p, "msgFlag");
            bool versus = N(f, "loadDefault") == 1 || (flag & MsgVersus) != 0;
            Dictionary<string, object> reply = Ok();
            reply["haveVersusMessage"] = versus ? p.VersusMessages.Count.ToString() : "0";
            if (versus && p.VersusMessages.Count > 0)
            {
                long now = Server.Now();
                var rows = p.VersusMessages.Skip(Math.Max(0, p.VersusMessages.Count - 20))
                    .Select(m => m.Take(11).Append((now - long.Parse(m[11])).ToString()).ToArray()).ToList();
                reply["versusMessage"] = Table(new[] { "playerId", "playerNickName", "targetPlayerId", "targetNickName", "winStatus", "cashWinLose",
                    "fameWinLose", "expWinLose", "targetCashWinLose", "targetFameWinLose", "targetExpWinLose", "versusTimeDelta" }, rows);
                reply["playerVersusDetail"] = Table(new[] { "totalVersusCount", "totalVersusWinCount", "totalVersusWinCash", "totalVersusWinFame",
                    "totalVersusByCount", "totalVersusByWinCount", "totalVersusByLoseCash", "totalVersusByLoseFame" },
                    new List<string[]> { new[] { "totalVersusCount", "totalVersusWinCount", "totalVersusWinCash", "totalVersusWinFame", "totalVersusByCount",
                        "totalVersusByWinCount", "totalVersusByLoseCash", "totalVersusByLoseFame" }.Select(k => Get(p, k).ToString()).ToArray() });
            }
            else reply["haveVersusMessage"] = "0";
            reply["haveBackingMessage"] = p.BackingMessages.Count.ToString();
            reply["backingMessage"] = Table(new[] { "playerId", "playerNickName", "backingPlayerId", "backingNickName", "lastBackingWinAllyPoint", "backingTimeDelta" },
                p.BackingMessages.Select(m => m.Take(5).Append((Server.Now() - long.Parse(m[5])).ToString()).ToArray()).ToList());
            Set(p, "msgFlag", 0);
            reply["updatedPendingResource"] = p.PendingResource ? "1" : "0";
            if (p.PendingResource)
            {
                reply["quantityResource"] = QuantityResource(p);
                reply["playerChar"] = Table(StartingState.CharColumns, p.Chars);
                reply["playerCharSupport"] = Table(StartingState.SupporterColumns, p.Supporters);
                p.PendingResource = false;
            }
            return reply;
        }

        Dictionary<string, object> CheckMessageFlag(Player p, Dictionary<string, string> f)
        {
            Dictionary<string, object> reply = Ok();
            reply["messageFlag"] = ((uint)Get(p, "msgFlag")).ToString();
            return reply;
        }
    }
}
