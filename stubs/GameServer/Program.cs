// Stand-in for the account server and the game-logic server: one console program on 127.0.0.1 that keeps its players in memory.
//   GameServer --port PORT [--maintain] [--min-version CODE] [--token-life SECONDS]
//       serves account/<action>.php and gamelogic/<action>.php; on stdin it takes "maintain", "open",
//       "min-version CODE" and "token-life SECONDS" to change those settings while it runs, "expire" to end every session;
//       it runs until "quit" or the end of its standard input.
//   GameServer --sign FILE [--out FILE]
//       prints (or writes) the signed "|signature|json" form of a JSON file, as the offline data files hold it.
using System;
using System.IO;

namespace GameServer
{
    public static class GameServerProgram
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string sign = null, output = null;
            var server = new Server();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--sign": sign = args[++i]; break;
                    case "--out": output = args[++i]; break;
                    case "--maintain": server.Maintain = true; break;
                    case "--min-version": server.MinVersionCode = int.Parse(args[++i]); break;
                    case "--token-life": server.TokenLifeTime = int.Parse(args[++i]); break;
                    default: Console.Error.WriteLine("unknown argument: " + args[i]); return 2;
                }
            }
            if (sign != null)
            {
                string signed = Signer.SignedReply(File.ReadAllText(sign).Trim());
                if (output != null) File.WriteAllText(output, signed);
                else Console.WriteLine(signed);
                return 0;
            }
            if (port == 0)
            {
                Console.Error.WriteLine("usage: GameServer --port PORT | --sign FILE [--out FILE]");
                return 2;
            }
            server.Start(port);
            Console.WriteLine("GameServer listening on " + server.Url);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                if (w[0] == "maintain") server.Maintain = true;
                else if (w[0] == "open") server.Maintain = false;
                else if (w[0] == "min-version" && w.Length > 1) server.MinVersionCode = int.Parse(w[1]);
                else if (w[0] == "token-life" && w.Length > 1) server.TokenLifeTime = int.Parse(w[1]);
                else if (w[0] == "expire") server.ExpireSessions();
                else if (w[0] == "quit") break;
                else { Console.WriteLine("unknown command: " + w[0]); continue; }
                Console.WriteLine("ok");
            }
            server.Stop();
            return 0;
        }
    }
}
