// The game-logic server stand-in: the player's state kept in memory per user name and realm, every reply signed
// ("|signature|json"), every request's token and checksum checked as the real server does.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public partial class Player
    {
        public string Id;
        public int BypassId;
        public bool NewCreate = true;
        public Dictionary<string, object> Info;             // the playerInfo object, every value a string
        public List<string[]> Chars = new List<string[]>();  // playerChar rows
        public List<string[]> Supporters = new List<string[]>();
        public List<string[]> Items = new List<string[]>();
        public List<string[]> StageProgress = new List<string[]>();
        public int NextUid = 1;
    }

    public partial class GameLogic
    {
        public const string GameIdentifier = "com.albelix.threekingdom.chs";

        readonly Server _server;
        readonly Accounts _accounts;
        readonly Dictionary<string, Player> _players = new Dictionary<string, Player>(StringComparer.OrdinalIgnoreCase);
        int _nextPlayerId = 1;

        public GameLogic(Server server, Accounts accounts)
        {
            _server = server;
            _accounts = accounts;
        }

        static string Field(Dictionary<string, string> form, string key)
        {
            return form.TryGetValue(key, out string v) ? v : "";
        }

        public string Answer(string action, Dictionary<string, string> form)
        {
            string username = Field(form, "username");
            if (action == "getbingfu") return GetBingFu(form);   // sent with neither token nor checksum
            string owner = _accounts.TokenOwner(Field(form, "token"));
            if (owner == null || !string.Equals(owner, username, StringComparison.OrdinalIgnoreCase))
                return Fail("-1");
            switch (action)
            {
                case "gamelogin":
                    if (!Checksum(form, "gameIdentifier", "gameVersionCode")) return Fail("-9");
                    return GameLogin(username, Field(form, "gameIdentifier"), Field(form, "gameVersionCode"), Field(form, "bypassId"));
                case "checkgamestatus":
                    if (!Checksum(form, "gameIdentifier", "gameVersionCode")) return Fail("-9");
                    string status = GameStatus(Field(form, "gameIdentifier"), Field(form, "gameVersionCode"));
                    return status != null ? Fail(status) : Signed(Ok());
                default:
                    return AnswerPlay(action, form, username);
            }
        }

        // checksum = rsaEncrypt(md5(transactionId + username + the fields in order))
        static bool Checksum(Dictionary<string, string> form, params string[] fields)
        {
            string text = Field(form, "transactionId") + Field(form, "username");
            foreach (string f in fields) text += Field(form, f);
            return Signer.ChecksumMatches(Field(form, "checksum"), text);
        }

        // null when this client may play, else the status code that stops it (-2: a newer version must be downloaded)
        string GameStatus(string gameIdentifier, string gameVersionCode)
        {
            if (gameIdentifier != GameIdentifier) return "-2";
            if (!int.TryParse(gameVersionCode, out int code) || code < _server.MinVersionCode) return "-2";
            return null;
        }

        static Dictionary<string, object> Ok()
        {
            return new Dictionary<string, object> { ["status"] = "ok", ["statusCode"] = "1" };
        }

        static string Fail(string statusCode)
        {
            return Signed(new Dictionary<string, object> { ["status"] = "fail", ["statusCode"] = statusCode });
        }

        static string Signed(Dictionary<string, object> reply)
        {
            return Signer.SignedReply(Json.Write(reply));
        }

        string GameLogin(string username, string gameIdentifier, string gameVersionCode, string bypassId)
        {
            string status = GameStatus(gameIdentifier, gameVersionCode);
            if (status != null) return Fail(status);
            int realm = int.TryParse(bypassId, out int b) ? b : 0;
            string key = username + "/" + realm;
            if (!_players.TryGetValue(key, out Player p))
            {
                Account a = _accounts.Find(username);
                p = StartingState.NewPlayer((_nextPlayerId++).ToString(), a.Username, a.Nickname, realm);
                _players[key] = p;
            }
            Enter(username, p);
            Dictionary<string, object> reply = Ok();
            p.Info["newCreatePlayer"] = p.NewCreate ? "1" : "0";
            p.NewCreate = false;
            reply["playerInfo"] = p.Info;
            reply["playerChar"] = Table(StartingState.CharColumns, p.Chars);
            reply["playerCharSupport"] = Table(StartingState.SupporterColumns, p.Supporters);
            reply["playerItem"] = Table(StartingState.ItemColumns, p.Items);
            reply["playerStageProgress"] = Table(StartingState.StageProgressColumns, p.StageProgress);
            reply["systemMessage"] = Table(Tables.Header("systemmessage", "systemMessage"), Tables.Rows("systemmessage", "systemMessage"));
            reply["config"] = Table(new[] { "key", "strValue", "intValue", "floatValue" }, new List<string[]>());
            reply["BingFuData"] = BingFuData();
            reply["BingFuLogData"] = BingFuLog(p);
            return Signed(reply);
        }

        // a table: a header row (skipped by the client), then one array of strings per row
        static List<object> Table(string[] columns, List<string[]> rows)
        {
            var table = new List<object> { columns };
            foreach (string[] r in rows) table.Add(r);
            return table;
        }
    }
}
