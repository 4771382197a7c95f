// Game-server stand-in: Allies (list, requests, search, answer, remove, the backers one may take into a stage, ally info), the rankings of
// the realm, and the free "bing fu" energy of the day's windows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class GameLogic
    {
        const int MaxAllies = 20, AllyBackingPoint = 10, NonAllyBackingPoint = 5;

        // playerList, charList (each one's leader: the first card of his battle team) and itemList (what it wears), as the ally screens read them
        Dictionary<string, object> AllyTables(Player p, IEnumerable<Player> players)
        {
            var list = new List<string[]>();
            var chars = new List<string[]>();
            var items = new List<string[]>();
            foreach (Player o in players)
            {
                list.Add(new[] { o.Id, Get(o, "rank").ToString(), Get(o, "kingLevel").ToString(), o.Info["nickname"] as string, Get(o, "totalZhanLi").ToString(),
                    p.Allies.Contains(o.Id) ? "1" : "0" });
                foreach (string[] card in VersusTeam(o).Take(1))
                {
                    chars.Add(new[] { card[0], o.Id, card[1], card[3], card[4] });
                    for (int k = 19; k < 24; k++)
                    {
                        string[] item = Find(o.Items, card[k]);
                        if (item != null) items.Add(new[] { item[0], o.Id, item[1], item[7], item[8], item[9], item[10], item[11], item[3] });
                    }
                }
            }
            Dictionary<string, object> reply = Ok();
            reply["playerList"] = Table(new[] { "id", "rank", "kingLevel", "nickname", "totalZhanLi", "isAlly" }, list);
            reply["charList"] = Table(new[] { "id", "playerId", "charInfoId", "quality", "level" }, chars);
            reply["itemList"] = Table(new[] { "id", "playerId", "itemInfoId", "modLevel", "slotCount", "embedItemId1", "embedItemId2", "embedItemId3", "quality" }, items);
            return reply;
        }

        IEnumerable<Player> Ids(IEnumerable<string> ids) { return ids.Select(PlayerById).Where(o => o != null); }

        Dictionary<string, object> GetAllyList(Player p, Dictionary<string, string> f) { return AllyTables(p, Ids(p.Allies)); }
        Dictionary<string, object> GetRequestAllyList(Player p, Dictionary<string, string> f) { return AllyTables(p, Ids(p.AllyRequests)); }

        // by player id, else by nickname (part of it); -3: nobody found
        Dictionary<string, object> SearchAlly(Player p, Dictionary<string, string> f)
        {
            string id = f.GetValueOrDefault("targetPlayerId", ""), name = f.GetValueOrDefault("targetNickname", "");
            List<Player> found = Realm(p).Where(o => o != p && ((id != "" && id != "0" && o.Id == id)
                || (name != "" && ((o.Info["nickname"] as string) ?? "").Contains(name, StringComparison.OrdinalIgnoreCase)))).Take(20).ToList();
            return found.Count == 0 ? Failed("-3") : AllyTables(p, found);
        }

        // -3 nobody, -4 already allies, -5 already asked, -6 one's own list is full, -7 theirs is
        Dictionary<string, object> AddAlly(Player p, Dictionary<string, string> f)
        {
            Player t = PlayerById(f["targetPlayerId"]);
            if (t == null || t == p || t.BypassId != p.BypassId) return Failed("-3");
            if (p.Allies.Contains(t.Id)) return Failed("-4");
            if (t.AllyRequests.Contains(p.Id)) return Failed("-5");
            if (p.Allies.Count >= MaxAllies) return Failed("-6");
            if (t.Allies.Count >= MaxAllies) return Failed("-7");
            if (p.AllyRequests.Remove(t.Id)) { p.Allies.Add(t.Id); t.Allies.Add(p.Id); }   // both asked: allies at once
            else t.AllyRequests.Add(p.Id);
            return Ok();
        }

        // answer 1 takes the request, anything else turns it down; -3 no such request, -5 an ally list is full
        Dictionary<string, object> AnswerAddAlly(Player p, Dictionary<string, string> f)
        {
            Player r = PlayerById(f["requestPlayerId"]);
            if (r == null || !p.AllyRequests.Contains(r.Id)) return Failed("-3");
            if (f.GetValueOrDefault("answer") == "1")
            {
                if (p.Allies.Count >= MaxAllies || r.Allies.Count >= MaxAllies) return Failed("-5");
                p.Allies.Add(r.Id);
                r.Allies.Add(p.Id);
            }
            p.AllyRequests.Remove(r.Id);
            return Ok();
        }

        Dictionary<string, object> RemoveAlly(Player p, Dictionary<string, string> f)
        {
            Player t = PlayerById(f["targetPlayerId"]);
            if (t == null || !p.Allies.Remove(t.Id)) return Failed("-3");
            t.Allies.Remove(p.Id);
            return Ok();
        }

        // who may back the next stage: the allies, then other players of the realm near one's power
        Dictionary<string, object> LoadAllyBackingList(Player p, Dictionary<string, string> f)
        {
            int power = Get(p, "totalZhanLi");
            IEnumerable<Player> others = Realm(p).Where(o => o != p && !p.Allies.Contains(o.Id) && VersusTeam(o).Count > 0)
                .OrderBy(o => Math.Abs(Get(o, "totalZhanLi") - power)).Take(5);
            return AllyTables(p, Ids(p.Allies).Concat(others));
        }

        // a won stage pays its backer ally points (more from an ally), and tells them so among their backing messages
        static void BackedBy(Player backer, Player p, bool isAlly)
        {
            int points = isAlly ? AllyBackingPoint : NonAllyBackingPoint;
            Add(backer, "allyPoint", points);
            List<string[]> messages = backer.BackingMessages;
            messages.Add(new[] { p.Id, p.Info["nickname"] as string, backer.Id, backer.Info["nickname"] as string, points.ToString(),
                Server.Now().ToString() });   // the last: when (backingTimeDelta is its age)
            if (messages.Count > 20) messages.RemoveAt(0);
            Add(backer, isAlly ? "lastBackingAllyCount" : "lastBackingNonAllyCount", 1);
            if (isAlly) Add(backer, "lastBackingAllyPoint", AllyBackingPoint);
            backer.PendingResource = true;
            Set(backer, "msgFlag", (uint)Get(backer, "msgFlag") | MsgResource);
        }

        Dictionary<string, object> LoadAllyInfo(Player p, Dictionary<string, string> f)
        {
            Dictionary<string, object> reply = Ok();
            reply["allyPoint"] = Get(p, "allyPoint").ToString();
            reply["allyCount"] = p.Allies.Count.ToString();
            return reply;
        }

        // level, junJie (rank), zhanLi (power), chengJiu (achievement points): rankingInfo; taoFa (PvP wins): rankingTaoFaInfo
        Dictionary<string, object> LoadRanking(Player p, Dictionary<string, string> f)
        {
            string type = f["rankingType"];
            List<Player> all = Realm(p).ToList();
            Dictionary<string, object> reply = Ok();
            // row 0: the viewer, its id his place on the board (0 when not on it); the board from row 1
            List<string[]> Board(IOrderedEnumerable<Player> order, Func<Player, string[]> row)
            {
                List<Player> board = order.ThenBy(o => o.Id).Take(50).ToList();
                List<string[]> rows = board.Prepend(p).Select(row).ToList();
                rows[0][0] = (board.IndexOf(p) + 1).ToString();
                return rows;
            }
            if (type == "taoFa")
            {
                reply["rankingTaoFaInfo"] = Table(new[] { "id", "nickname", "totalVersusWinCount", "totalVersusByWinCount", "sumVersusCount", "totalZhanLi" },
                    Board(all.OrderByDescending(o => Get(o, "totalVersusWinCount") + Get(o, "totalVersusByWinCount")),
                    o => new[] { o.Id, o.Info["nickname"] as string, Get(o, "totalVersusWinCount").ToString(), Get(o, "totalVersusByWinCount").ToString(),
                        (Get(o, "totalVersusCount") + Get(o, "totalVersusByCount")).ToString(), Get(o, "totalZhanLi").ToString() }));
                return reply;
            }
            Func<Player, long> key = type switch
            {
                "level" => o => Get(o, "kingLevel") * 10000000L + Get(o, "exp"),
                "junJie" => o => Get(o, "rank") * 10000000L + Get(o, "fame"),
                "zhanLi" => o => Get(o, "totalZhanLi"),
                "chengJiu" => o => Get(o, "totalAchievementPoint"),
                _ => null,
            };
            if (key == null) return Failed("-3");
            reply["rankingInfo"] = Table(new[] { "id", "nickname", "kingLevel", "rank", "totalAchievementPoint", "totalZhanLi" },
                Board(all.OrderByDescending(key), o => new[] { o.Id, o.Info["nickname"] as string, Get(o, "kingLevel").ToString(),
                    Get(o, "rank").ToString(), Get(o, "totalAchievementPoint").ToString(), Get(o, "totalZhanLi").ToString() }));
            return reply;
        }

        // ---- bing fu: free battle energy in two windows of each day, once each ----

        static readonly (int id, int startHour, int endHour, int add)[] BingFuWindows = { (1, 12, 14, 20), (2, 18, 20, 20) };

        static (DateTime start, DateTime end) Window((int id, int startHour, int endHour, int add) w)
        {
            return (DateTime.Today.AddHours(w.startHour), DateTime.Today.AddHours(w.endHour));
        }

        // the BingFuData table of gameLogin: id, start and end (seconds from now), detail, addValue, delete
        static List<object> BingFuData()
        {
            DateTime now = DateTime.Now;
            return Table(new[] { "id", "startTime", "endTime", "detail", "addValue", "delete" }, BingFuWindows.Select(w => {
                var (start, end) = Window(w);
                return new[] { w.id.ToString(), ((long)(start - now).TotalSeconds).ToString(), ((long)(end - now).TotalSeconds).ToString(),
                    w.startHour + ":00-" + w.endHour + ":00", w.add.ToString(), "0" };
            }).ToList());
        }

        // the BingFuLogData table: id, bingFuId, lastTime (seconds from now) of each window taken
        static List<object> BingFuLog(Player p, IEnumerable<int> ids = null)
        {
            long now = Server.Now();
            return Table(new[] { "id", "bingFuId", "lastTime" }, p.BingFuTaken.Where(kv => ids == null || ids.Contains(kv.Key))
                .Select(kv => new[] { kv.Key.ToString(), kv.Key.ToString(), (kv.Value - now).ToString() }).ToList());
        }

        // sent with neither token nor checksum; statusCode: the battle energy after it, or -2 taken today, -3 not yet open, -4 closed
        string GetBingFu(Dictionary<string, string> form)
        {
            if (!_current.TryGetValue(Field(form, "username"), out Player p)) return Fail("-1");
            Refresh(p);
            int id = int.TryParse(Field(form, "bingfuId"), out int b) ? b : 0;
            var w = BingFuWindows.FirstOrDefault(x => x.id == id);
            if (w.id == 0) return Fail("-4");
            var (start, end) = Window(w);
            DateTime now = DateTime.Now;
            if (p.BingFuTaken.TryGetValue(id, out long at) && DateTimeOffset.FromUnixTimeSeconds(at).LocalDateTime.Date == now.Date) return Fail("-2");
            if (now < start) return Fail("-3");
            if (now > end) return Fail("-4");
            p.BingFuTaken[id] = Server.Now();
            Add(p, "battleEnergy", w.add);
            Dictionary<string, object> reply = Ok();
            reply["statusCode"] = Get(p, "battleEnergy").ToString();
            reply["BingFuLogData"] = BingFuLog(p, new[] { id });
            return Signed(reply);
        }
    }
}
