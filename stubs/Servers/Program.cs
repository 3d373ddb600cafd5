// Stands in for the game's server side: starts the social server stand-in (TCP + HTTP POST) and the
// game server stand-in on this machine, sharing one in-memory Store.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Servers
{
    public class Options
    {
        public string Host = "127.0.0.1";
        public int SocialPort = 6689;
        public int PostPort = 6690;
        public int GamePort = 6789;
        public float MatchSeconds = 60;
        /// <summary>Usernames or player ids answered r 72 at login (and refused as new names).</summary>
        public List<string> Banned = new List<string>();
        /// <summary>Lowest supported build sent in the challenge ("s"); 0 = none (23).</summary>
        public int ForceUpdateVersion;
        /// <summary>Coins a new account starts with.</summary>
        public int StartCoins = 200;
        /// <summary>Length of a league week in seconds (weekly prizes, push 90); 0 = calendar weeks ending Monday 00:00 UTC.</summary>
        public int WeekSeconds;

        /// <summary>--host, --social-port, --post-port, --game-port, --match-seconds, --ban NAME, --force-update N, --week-seconds S, --start-coins N.</summary>
        public static Options Parse(string[] args)
        {
            Options o = new Options();
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 == args.Length) throw new ArgumentException("missing value for " + args[i]);
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--host": o.Host = value; break;
                    case "--social-port": o.SocialPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--post-port": o.PostPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--game-port": o.GamePort = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--match-seconds": o.MatchSeconds = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--ban": o.Banned.Add(value); break;
                    case "--force-update": o.ForceUpdateVersion = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--start-coins": o.StartCoins = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--week-seconds": o.WeekSeconds = int.Parse(value, CultureInfo.InvariantCulture); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Options options;
            try { options = Options.Parse(args); }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: Servers [--host H] [--social-port N] [--post-port N] [--game-port N] [--match-seconds S] [--ban NAME]... [--force-update N] [--week-seconds S] [--start-coins N]");
                return 2;
            }
            StartAll(options);
            Console.WriteLine("social server listening on " + options.Host + ":" + options.SocialPort);
            Console.WriteLine("social POST listening on http://" + options.Host + ":" + options.PostPort + "/");
            Console.WriteLine("game server listening on " + options.Host + ":" + options.GamePort);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }

        /// <summary>Starts both servers on one Store; port 0 = any free port, the chosen ports are written back into the options.</summary>
        public static (SocialServer, GameServer) StartAll(Options o)
        {
            Store store = new Store { StartCoins = o.StartCoins };
            SocialServer social = new SocialServer(store, o);
            GameServer game = new GameServer(store, social, o);
            game.Start();
            social.Start();
            return (social, game);
        }
    }
}
