// The account server stand-in: register, nonce + login, quick register, device login, token extension, the realm
// ("bypass") list and the realm login. A plain sign-in stand-in: passwords (and device ids) arrive encrypted with
// PublicKeyGenerator's key, whose private key nobody here has, so any registered user name is signed in and
// unknown ones are refused. Replies are not signed: JSON, a query string or plain text, as each request expects.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GameServer
{
    public class Account
    {
        public string UserId, Username, Nickname, Email, Password;
        public string Nonce;
    }

    public class Accounts
    {
        /// <summary>
        /// The realm list is fixed: two realms with ids 1 and 2, and the status of each is kept at
        /// the same index in RealmStatus.
        /// </summary>
        public static readonly string[] RealmNames = { "\u864e\u7262\u5173", "\u8d64\u58c1" };
        public static readonly int[] RealmIds = { 1, 2 };
        public static readonly int[] RealmStatus = { 0, 1 };

        readonly Server _server;
        readonly Dictionary<string, Account> _byName = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, (string username, long expire)> _tokens = new Dictionary<string, (string, long)>();
        int _nextUserId = 10001;

        public Accounts(Server server) { _server = server; }

        public string Answer(string action, Dictionary<string, string> form)
        {
            switch (action)
            {
                case "nonce": return Nonce(Field(form, "username"));
                case "login": return Login(Field(form, "username"));
                case "register": return Register(form);
                case "registerkeycode": return "KEYCODE_NOT_EXIST";   // keycodes are checked by the real server only
                case "registerquick": return RegisterQuick(Field(form, "nickname"));
                case "logindeviceid": return LoginDeviceId(Field(form, "nickname"), Field(form, "autoCreateAccount"));
                case "extendtoken": return ExtendToken(Field(form, "username"), Field(form, "token"));
                case "loadbypasslist": return BypassList();
                case "loginbypass": return LoginBypass(Field(form, "username"), Field(form, "token"), Field(form, "bypassId"));
                default: return null;
            }
        }

        static string Field(Dictionary<string, string> form, string key)
        {
            return form.TryGetValue(key, out string v) ? v : "";
        }

        public Account Find(string username)
        {
            return username != null && _byName.TryGetValue(username, out Account a) ? a : null;
        }

        // the user name a token was given to, or null when the token is unknown or expired
        public string TokenOwner(string token)
        {
            if (token == null || !_tokens.TryGetValue(token, out var t) || Server.Now() >= t.expire) return null;
            return t.username;
        }

        // every session ends: the next request with a token is answered "log in again"
        public void ExpireSessions()
        {
            _tokens.Clear();
        }

        string Nonce(string username)
        {
            Account a = Find(username);
            string nonce = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            if (a != null) a.Nonce = nonce;
            return Json.Write(new Dictionary<string, object> { ["status"] = "ok", ["nonce"] = nonce });
        }

        string Login(string username)
        {
            Account a = Find(username);
            // The form's password is never read here. The only check is that Nonce was asked for
            // this user name first. Clearing the nonce means each nonce allows one login.
            if (a == null || a.Nonce == null) return "status=error&desc=USER_NOT_EXIST";
            a.Nonce = null;
            return "status=success&" + TokenQuery(a);
        }

        string TokenQuery(Account a)
        {
            string token = NewToken(a.Username, out long expire);
            return "userId=" + a.UserId + "&username=" + Uri.EscapeDataString(a.Username) + "&token=" + token +
                   "&tokenExpireTime=" + expire + "&tokenLifeTime=" + _server.TokenLifeTime;
        }

        string NewToken(string username, out long expire)
        {
            string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(20));
            expire = Server.Now() + _server.TokenLifeTime;
            _tokens[token] = (username, expire);
            return token;
        }

        Dictionary<string, object> TokenJson(string username, string token)
        {
            return new Dictionary<string, object>
            {
                ["status"] = "ok", ["username"] = username, ["token"] = token,
                ["tokenExpireTime"] = _tokens[token].expire, ["tokenLifeTime"] = _server.TokenLifeTime,
            };
        }

        string Register(Dictionary<string, string> form)
        {
            string username = Field(form, "username"), nickname = Field(form, "nickname");
            if (username.Length == 0) return "WRONG_USERNAME";
            if (nickname.Length == 0) return "WRONG_NICKNAME";
            if (Find(username) != null) return "USERNAME_EXIST";
            foreach (Account other in _byName.Values)
                if (other.Nickname == nickname) return "NICKNAME_EXIST";
            // The email and password are stored exactly as sent, with the password still
            // encrypted, and this class never reads them back.
            Add(username, nickname, Field(form, "email"), Field(form, "password"));
            return "OK";
        }

        Account Add(string username, string nickname, string email, string password)
        {
            var a = new Account { UserId = (_nextUserId++).ToString(), Username = username, Nickname = nickname, Email = email, Password = password };
            _byName[username] = a;
            return a;
        }

        string RegisterQuick(string nickname)
        {
            string username;
            do username = "guest" + RandomNumberGenerator.GetInt32(100000, 1000000); while (Find(username) != null);
            // The quick account's password is 8 random hex characters, and the reply returns it in
            // plain text.
            string password = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));
            Add(username, nickname.Length > 0 ? nickname : username, "", password);
            return Json.Write(new Dictionary<string, object> { ["status"] = "ok", ["username"] = username, ["password"] = password });
        }

        // the device id arrives encrypted (randomized) and cannot be read here: a new device account when asked to create one
        string LoginDeviceId(string nickname, string autoCreateAccount)
        {
            if (autoCreateAccount != "1") return "status=error&desc=USER_NOT_EXIST";
            string username;
            do username = "device" + RandomNumberGenerator.GetInt32(100000, 1000000); while (Find(username) != null);
            Account a = Add(username, nickname.Length > 0 ? nickname : username, "", "");
            return "status=success&" + TokenQuery(a);
        }

        string ExtendToken(string username, string token)
        {
            string owner = TokenOwner(token);
            if (owner == null || !string.Equals(owner, username, StringComparison.OrdinalIgnoreCase))
                return Json.Write(new Dictionary<string, object> { ["status"] = "fail" });
            _tokens[token] = (owner, Server.Now() + _server.TokenLifeTime);
            return Json.Write(TokenJson(owner, token));
        }

        string BypassList()
        {
            var ids = new List<object>();
            var status = new List<object>();
            foreach (int id in RealmIds) ids.Add(id.ToString());
            foreach (int s in RealmStatus) status.Add(s.ToString());
            return Json.Write(new Dictionary<string, object>
            {
                ["status"] = "ok", ["bypassCount"] = RealmIds.Length.ToString(),
                ["bypassName"] = RealmNames, ["bypassId"] = ids, ["bypassStatus"] = status,
            });
        }

        string LoginBypass(string username, string token, string bypassId)
        {
            string owner = TokenOwner(token);
            if (owner == null || !string.Equals(owner, username, StringComparison.OrdinalIgnoreCase))
                return Json.Write(new Dictionary<string, object> { ["status"] = "TOKEN_INVALID" });
            // The realm id is only looked up in RealmIds and is not stored. The realm login simply
            // gets a fresh token for the same user, with its own expiry.
            if (Array.IndexOf(RealmIds, int.TryParse(bypassId, out int id) ? id : -1) < 0)
                return Json.Write(new Dictionary<string, object> { ["status"] = "BYPASS_NOT_EXIST" });
            string realmToken = NewToken(owner, out _);
            return Json.Write(TokenJson(owner, realmToken));
        }
    }
}
