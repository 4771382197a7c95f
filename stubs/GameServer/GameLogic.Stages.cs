// Game-server stand-in: King progression and the story stages: rank up, salary, starting and ending a stage (with its backer), its rewards
// (first clear, replay, the random reward, the paid box), stage progress, quick play (sweep) and its weekly reset.
// The rules are those the client keeps for offline play (Inventory, BattleMain), on the stage info the client loads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameLogic
    {
        Dictionary<string, object> UpRank(Player p, Dictionary<string, string> f)
        {
            int rank = Get(p, "rank"), fame = Get(p, "fame");
            if (fame < FameTable[Math.Min(rank, FameTable.Length - 1)]) return Failed("-3");
            if (rank + 1 >= FameTable.Length) return Failed("-4");
            Set(p, "fame", fame - FameTable[rank]);
            Set(p, "rank", rank + 1);
            QuestCounterTo(p, "RANK_GE", rank + 1);
            Dictionary<string, object> reply = Ok();
            reply["rank"] = (rank + 1).ToString();
            reply["fame"] = Get(p, "fame").ToString();
            return reply;
        }

        // three salaries a day: the next one 5, then 15 minutes later, then the next day
        Dictionary<string, object> TakeSalary(Player p, Dictionary<string, string> f)
        {
            long now = Server.Now();
            if (now < p.SalaryAt) return Failed(Get(p, "salaryTaken") < SalaryTakenMax ? "-3" : "-4");
            int taken = Get(p, "salaryTaken") + 1;
            if (taken < SalaryTakenMax) p.SalaryAt = now + (2 * taken - 1) * 5 * 60;
            else p.SalaryAt = new DateTimeOffset(DateTime.Today.AddDays(1)).ToUnixTimeSeconds();
            Set(p, "salaryTaken", taken);
            int rank = Get(p, "rank");
            Add(p, "cash", SalaryTable[Math.Min(rank, SalaryTable.Length - 1)]);
            Refresh(p);
            Dictionary<string, object> reply = Ok();
            reply["salaryTaken"] = taken.ToString();
            reply["salaryAvailableTime"] = Get(p, "takeSalaryAvailableTime").ToString();
            reply["cash"] = Get(p, "cash").ToString();
            return reply;
        }

        static StageInfo Stage(int stageId)
        {
            return Tables.Stages.TryGetValue(stageId, out StageInfo s) ? s : null;
        }

        static string[] Progress(Player p, int stageId, bool create)
        {
            string[] row = p.StageProgress.FirstOrDefault(r => r[1] == stageId.ToString());
            if (row == null && create)
            {
                row = new[] { stageId.ToString(), stageId.ToString(), "0", "0", "0", "0", "0", "0", null };
                p.StageProgress.Add(row);
                p.StageProgress.Sort((a, b) => int.Parse(a[1]).CompareTo(int.Parse(b[1])));
            }
            return row;
        }

        static int P(string[] row, int column) { return row == null ? 0 : int.Parse(row[column]); }

        // Inventory.isStageRequirementPass / isStageRequirementPassQuickPlay: 1, or the reason the stage may not be played
        static int Requirement(Player p, StageInfo s, bool quickPlay)
        {
            if (Get(p, "battleEnergy") < s["payBattleEnergy"]) return -1;
            if (Get(p, "kingLevel") < s["reqKingLevel"]) return -2;
            if (Get(p, "fame") < s["reqFame"] || Get(p, "rank") < s["reqRank"] || Get(p, "cash") < s["payCash"]
                || Get(p, "goldCoin") < s["payGoldCoin"] || Get(p, "versusEnergy") < s["payVersusEnergy"]) return -3;
            string[] own = Progress(p, s.Id, false);
            if (quickPlay)
            {
                if (s["oneTimeStage"] > 0) return -6;
                if (s["reqStageId"] != 0)
                {
                    StageInfo req = Stage(s["reqStageId"]);
                    string[] reqRow = Progress(p, s["reqStageId"], false);
                    if (reqRow == null || req == null || P(reqRow, 3) < req["reqQuickPlayLimit"]) return -4;
                }
                if (own != null && P(own, 3) >= s["reqQuickPlayLimit"]) return -5;
                return 1;
            }
            if (s["reqStageId"] != 0 && P(Progress(p, s["reqStageId"], false), 4) <= 0) return -4;
            if (s["oneTimeStage"] > 0 && P(own, 4) > 0) return -5;
            return 1;
        }

        // the reason as a status code; -1 stays the client's "sign in again", so the missing energy is -8
        static string RequirementCode(int req)
        {
            return req == -1 ? "-8" : req.ToString();
        }

        static void PayStage(Player p, StageInfo s)
        {
            Add(p, "cash", -s["payCash"]);
            Add(p, "goldCoin", -s["payGoldCoin"]);
            Add(p, "battleEnergy", -s["payBattleEnergy"]);
            Add(p, "versusEnergy", -s["payVersusEnergy"]);
        }

        static void GainEnergy(Player p, int battle, int versus)
        {
            if (Get(p, "battleEnergy") < MaxBattleEnergy(p)) Set(p, "battleEnergy", Math.Min(Get(p, "battleEnergy") + battle, MaxBattleEnergy(p)));
            if (Get(p, "versusEnergy") < MaxVersusEnergy(p)) Set(p, "versusEnergy", Math.Min(Get(p, "versusEnergy") + versus, MaxVersusEnergy(p)));
        }

        // the battle team's cards gain exp; the charLevelExp table of their levels after it
        static List<object> TeamExp(Player p, int exp)
        {
            var rows = new List<string[]>();
            for (int i = 1; i <= 3; i++)
            {
                string[] card = Find(p.Chars, p.Info["battleCharUID" + i] as string);
                if (card == null) continue;
                if (exp > 0) GainCharExp(card, exp);
                Set(p, "maxCharLevel", Math.Max(Get(p, "maxCharLevel"), int.Parse(card[4])));
                rows.Add(new[] { card[0], card[4], card[5] });
            }
            return Table(new[] { "id", "level", "exp" }, rows);
        }

        Dictionary<string, object> StartStageQuickPlay(Player p, Dictionary<string, string> f)
        {
            StageInfo s = Stage(N(f, "stageInfoId"));
            if (s == null) return Failed("-3");
            int req = Requirement(p, s, true);
            if (req < 0) return Failed(RequirementCode(req));
            PayStage(p, s);
            GainFame(p, s["quickPlayRewardFame"]);
            GainExp(p, s["quickPlayRewardExp"]);
            Add(p, "cash", s["quickPlayRewardCash"]);
            Add(p, "goldCoin", s["quickPlayRewardGoldcoin"]);
            GainEnergy(p, s["quickPlayRewardBattleEnergy"], s["quickPlayRewardVersusEnergy"]);
            string[] row = Progress(p, s.Id, true);
            row[3] = (P(row, 3) + 1).ToString();
            List<object> levels = TeamExp(p, s["quickPlayRewardExp"]);
            UpdateZhanLi(p);
            Dictionary<string, object> reply = OkWith(p);
            reply["charLevelExp"] = levels;
            return reply;
        }

        // every stage of the chapter that was quick-played may be played again, once a week
        Dictionary<string, object> ResetQuickPlay(Player p, Dictionary<string, string> f)
        {
            int chapter = N(f, "chapterNameId");
            long now = Server.Now();
            bool haveQuickPlay = false, offCooldown = true;
            var rows = new List<string[]>();
            foreach (StageInfo s in Tables.Stages.Values.Where(s => s.ChapterNameId == chapter))
            {
                string[] row = Progress(p, s.Id, false);
                if (row == null) continue;
                rows.Add(row);
                offCooldown = offCooldown && (!p.ResetStageAt.TryGetValue(s.Id, out long at) || at <= now);
                haveQuickPlay = haveQuickPlay || P(row, 3) > 0;
            }
            if (!haveQuickPlay) return Reset(Failed("-4"), chapter);
            if (!offCooldown) return Reset(Failed("-3"), chapter);
            foreach (string[] row in rows)
            {
                p.ResetStageAt[int.Parse(row[1])] = now + 7 * 24 * 3600;
                row[3] = "0";
            }
            return Reset(Ok(), chapter);
        }

        static Dictionary<string, object> Reset(Dictionary<string, object> reply, int chapter)
        {
            reply["statusCodeExtra"] = chapter.ToString();
            return reply;
        }

        // a battle begins: the stage's price is paid, a record is kept for its end (and the ally who backs it)
        Dictionary<string, object> StartStage(Player p, Dictionary<string, string> f)
        {
            StageInfo s = Stage(N(f, "stageInfoId"));
            if (s == null) return Failed("-3");
            int req = Requirement(p, s, false);
            if (req < 0) return Failed(RequirementCode(req));
            PayStage(p, s);
            long id = _nextRecordId++;
            string backer = f.GetValueOrDefault("backingPlayerId", "0");
            p.StageRecords[id] = new StageRecord { StageId = s.Id, BackingPlayerId = PlayerById(backer) != null ? backer : "0" };
            Dictionary<string, object> reply = OkWith(p);
            reply["stageRecordId"] = id.ToString();
            return reply;
        }

        static RewardRec PickReward(List<RewardRec> list)
        {
            int total = list.Sum(r => r.Probability);
            if (total <= 0) return null;
            int rand = Rng.Next(total);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                rand -= list[i].Probability;
                if (rand < 0) return list[i];
            }
            return null;
        }

        // RewardItemRec.qtyRandom: a round number between min and max
        static int RandomQty(RewardRec r)
        {
            if (r.QtyMin >= r.QtyMax) return r.QtyMin;
            int step = (r.QtyMax - r.QtyMin) / 15;
            if (step <= 1) return Rng.Next(r.QtyMin, r.QtyMax + 1);
            double log = Math.Log10(step), lower = Math.Floor(log), diff = log - lower;
            step = (int)Math.Round(Math.Pow(10, lower) * (diff <= Math.Log10(1.5) ? 1 : diff <= Math.Log10(3.5) ? 2 : 5));
            return Rng.Next((r.QtyMin + step - 1) / step, r.QtyMax / step + 1) * step;
        }

        // a random reward given: the reward object (rewardIndex = its place in the list, 1 first) and the new rows in the reply
        static int GiveReward(Player p, List<RewardRec> list, Dictionary<string, object> reply, bool isReplay)
        {
            RewardRec r = PickReward(list);
            var reward = new Dictionary<string, object> { ["isReplay"] = isReplay ? "1" : "0", ["rewardIndex"] = "0", ["resourceType"] = "0",
                ["itemOrCharInfoId"] = "0", ["randQty"] = "0", ["newItemUID"] = "0", ["newCharUID"] = "0", ["newSupporterUID"] = "0" };
            reply["reward"] = reward;
            if (r == null) return 0;
            int qty = RandomQty(r), exp = 0;
            reward["rewardIndex"] = (list.IndexOf(r) + 1).ToString();
            reward["resourceType"] = r.ResourceType.ToString();
            reward["itemOrCharInfoId"] = r.InfoId.ToString();
            reward["randQty"] = qty.ToString();
            switch (r.ResourceType)
            {
                case 1: Add(p, "cash", qty); break;
                case 2: Add(p, "goldCoin", qty); break;
                case 3: GainFame(p, qty); break;
                case 4: GainEnergy(p, qty, 0); break;
                case 5: GainEnergy(p, 0, qty); break;
                case 6: GainExp(p, qty); exp = qty; break;
                default:
                    // a quantity item comes qty times; an equipment, card or supporter once, of quality qty
                    bool stack = r.Kind == "item" && Tables.IsQtyItem(r.InfoId);
                    List<string[]> rows = Give(p, r.Kind, r.InfoId, stack ? 0 : qty, stack ? qty : 1);
                    var news = new Dictionary<string, object>();
                    PutNew(news, p, r.Kind, rows);
                    foreach (var kv in news) (kv.Key.StartsWith("new") ? reward : reply)[kv.Key] = kv.Value;
                    break;
            }
            return exp;
        }

        // a battle ends: mob kills count, a win gives the stage's reward (first clear or replay) and a random reward;
        // the stage progress, the team's exp and the backer's ally points follow
        Dictionary<string, object> EndStage(Player p, Dictionary<string, string> f)
        {
            long id = L(f, "stageRecordId");
            if (!p.StageRecords.TryGetValue(id, out StageRecord rec) || rec.Ended || rec.StageId != N(f, "stageInfoId")) return Failed("-3");
            StageInfo s = Stage(rec.StageId);
            rec.Ended = true;
            bool finish = N(f, "isFinish") == 1, win = finish && N(f, "isWin") == 1;
            rec.Won = win;
            int mobExp = Math.Max(0, N(f, "killMobExpAdd"));
            GainExp(p, mobExp);
            Add(p, "cash", Math.Max(0, N(f, "killMobCashAdd")));
            GainFame(p, Math.Max(0, N(f, "killMobFameAdd")));
            int teamExp = mobExp;
            string[] row = Progress(p, rec.StageId, true);
            Dictionary<string, object> reply = Ok();
            if (win && s != null)
            {
                bool replay = P(row, 4) > 0;
                string pre = replay ? "replayReward" : "reward";
                GainFame(p, s[pre + "Fame"]);
                if (!replay) Set(p, "rank", Math.Max(Get(p, "rank"), s["rewardPromoteRank"]));
                GainExp(p, s[pre + "Exp"]);
                Add(p, "cash", s[pre + "Cash"]);
                Add(p, "goldCoin", s[pre + "Goldcoin"]);
                GainEnergy(p, s[pre + "BattleEnergy"], s[pre + "VersusEnergy"]);
                teamExp += s[pre + "Exp"] + GiveReward(p, replay ? s.ReplayRewards : s.Rewards, reply, replay);
            }
            if (finish)
            {
                row[2] = (P(row, 2) + 1).ToString();
                if (win)
                {
                    int clear = N(f, "clearTime");
                    row[5] = (P(row, 4) > 0 ? Math.Min(P(row, 5), clear) : clear).ToString();
                    row[4] = (P(row, 4) + 1).ToString();
                    Add(p, "battleWinCount", 1);
                    QuestCounterAdd(p, "FINISH_STAGE", rec.StageId, 1);
                }
                row[6] = Math.Max(P(row, 6), N(f, "killCount")).ToString();
                row[7] = Math.Max(P(row, 7), N(f, "maxChainCount")).ToString();
            }
            Add(p, "totalKoCount", Math.Max(0, N(f, "killCount")));
            Set(p, "maxChainCount", Math.Max(Get(p, "maxChainCount"), N(f, "maxChainCount")));
            List<object> levels = TeamExp(p, teamExp);
            UpdateZhanLi(p);
            bool isAlly = false;
            Player backer = PlayerById(rec.BackingPlayerId);
            if (win && backer != null)
            {
                isAlly = p.Allies.Contains(backer.Id);
                BackedBy(backer, p, isAlly);
            }
            Refresh(p);
            foreach (var kv in OkWith(p)) reply[kv.Key] = kv.Value;
            reply["backingPlayerId"] = rec.BackingPlayerId;
            reply["isAlly"] = isAlly ? "1" : "0";
            reply["charLevelExp"] = levels;
            reply["playerStageProgress"] = Table(StartingState.StageProgressColumns, new List<string[]> { row });
            return reply;
        }

        // the paid box after a won stage: once, for the stage's box price, a random reward of its paid box list
        Dictionary<string, object> EndStagePaidBox(Player p, Dictionary<string, string> f)
        {
            long id = L(f, "stageRecordId");
            if (!p.StageRecords.TryGetValue(id, out StageRecord rec) || !rec.Won || rec.PaidBox || rec.StageId != N(f, "stageInfoId")) return Failed("-3");
            StageInfo s = Stage(rec.StageId);
            if (s == null || !Pay(p, s["paidBoxCash"], s["paidBoxGoldCoin"])) return Failed("-4");
            rec.PaidBox = true;
            Dictionary<string, object> reply = Ok();
            int exp = GiveReward(p, s.PaidBox, reply, false);
            List<object> levels = TeamExp(p, exp);
            foreach (var kv in OkWith(p)) reply[kv.Key] = kv.Value;
            reply["charLevelExp"] = levels;
            return reply;
        }
    }
}
