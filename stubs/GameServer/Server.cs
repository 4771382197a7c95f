// The HTTP side of the stand-in: 127.0.0.1 only, form POSTs in, replies with HTTP 200 always (as the game expects).
// Routes are the last two path segments, compared without case: account/<action>.php and gamelogic/<action>.php.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class Server
    {
        public bool Maintain;                 // every answer is "maintain"
        public int MinVersionCode;            // older clients are told to download the new version (-2)
        public int TokenLifeTime = 3600;      // seconds
        public string Url { get; private set; }

        readonly object _lock = new object();
        readonly Accounts _accounts;
        readonly GameLogic _game;
        HttpListener _listener;
        Thread _thread;

        public Server()
        {
            _accounts = new Accounts(this);
            _game = new GameLogic(this, _accounts);
        }

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
        }

        public void ExpireSessions()
        {
            lock (_lock) _accounts.ExpireSessions();
        }

        public bool GiveGoldCoin(string username, int qty)
        {
            lock (_lock) return _game.GiveGoldCoin(username, qty);
        }

        public void Stop()
        {
            try { _listener?.Stop(); _listener?.Close(); } catch (ObjectDisposedException) { }
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                string body;
                try
                {
                    Dictionary<string, string> form = ReadForm(ctx.Request);
                    lock (_lock) body = Answer(ctx.Request.Url.AbsolutePath, form);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + e);
                    body = "error";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found");
                ctx.Response.StatusCode = body == null ? 404 : 200;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        // the reply body for a path and its form fields, or null for an unknown route
        public string Answer(string path, Dictionary<string, string> form)
        {
            string[] parts = path.Trim('/').Split('/');
            if (parts.Length < 2) return null;
            string service = parts[parts.Length - 2].ToLowerInvariant();
            string action = parts[parts.Length - 1].ToLowerInvariant();
            if (!action.EndsWith(".php")) return null;
            action = action.Substring(0, action.Length - 4);
            Console.Error.WriteLine("GameServer: " + service + "/" + action + ".php");
            if (service == "account") return Maintain ? "maintain" : _accounts.Answer(action, form);
            if (service == "gamelogic") return Maintain ? "maintain" : _game.Answer(action, form);
            if (parts.Length >= 3 && parts[parts.Length - 3].ToLowerInvariant() == "payment") return Maintain ? "maintain" : _game.PaymentNotify(form);
            return null;
        }

        static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            string text;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) text = reader.ReadToEnd();
            string query = request.Url.Query.TrimStart('?');
            foreach (string source in new[] { query, text })
                foreach (string pair in source.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                    form[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            return form;
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
