// Stands in for the game server's per-connection and per-match state: one TCP client (GamePeer),
// one ship in a match (GameShip: a human or a bot, with the counts the results are built from)
// and one match or friend lobby (GameMatch).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    public class GamePeer
    {
        public readonly TcpClient Tcp;
        public int Identity;
        public int GameType;
        public string PlayerId;
        public GameMatch Match;
        public GameShip Ship;
        public int OfferType, OfferCost;
        private readonly BlockingCollection<string> _outgoing = new BlockingCollection<string>();

        public GamePeer(TcpClient tcp)
        {
            Tcp = tcp;
            Thread writer = new Thread(WriteLoop) { IsBackground = true, Name = "game writer" };
            writer.Start();
        }

        public string Label { get { return Identity > 0 ? "#" + Identity : Tcp.Client.RemoteEndPoint?.ToString(); } }

        /// <summary>Queues one frame "[a,b,...]"; the values must hold no commas or brackets.</summary>
        public void Send(params object[] parts)
        {
            Frame("[" + string.Join(",", parts.Select(Value)) + "]");
        }

        public void Frame(string frame)
        {
            Console.WriteLine("game  -> " + Label + " " + frame);
            if (!_outgoing.IsAddingCompleted) _outgoing.Add(frame + "\n");
        }

        public void Close()
        {
            _outgoing.CompleteAdding();
            try { Tcp.Close(); } catch (Exception) { }
        }

        private static string Value(object v)
        {
            return v is string s ? "\"" + s + "\"" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        private void WriteLoop()
        {
            try
            {
                Stream stream = Tcp.GetStream();
                foreach (string frame in _outgoing.GetConsumingEnumerable())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(frame);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception) { }
        }
    }

    public class GameShip
    {
        public int Identity;
        public string PlayerId, Name;
        public int ShipType, Prestige, Hat, League;
        /// <summary>The human's connection; for a bot, the connection that drives it.</summary>
        public GamePeer Peer;
        public bool Bot;
        public PlayerRecord Record;
        public int Kills, Deaths, Skulls, Coins;

        /// <summary>[3,...] (a ship shown on the receiver) or [46,...] (a bot the receiver drives).</summary>
        public object[] Create(int messageId)
        {
            return new object[] { messageId, Identity, Name, PlayerId, ShipType, Prestige, Hat, League };
        }
    }

    public enum MatchPhase { Lobby, Loading, Countdown, Running, Over }

    public class GameMatch
    {
        public long SessionId;
        /// <summary>1 quick match; 3 friend game (lobby kept by its host between matches).</summary>
        public int GameType;
        public string HostPlayerId;
        public GamePeer Host;
        public MatchPhase Phase = MatchPhase.Lobby;
        public readonly List<GameShip> Ships = new List<GameShip>();
        public int LevelId, Seed;
        public readonly Stopwatch Clock = Stopwatch.StartNew();
        /// <summary>Clock ms when the current phase began.</summary>
        public long PhaseMs;
        public bool EventSent;
        public int MostWanted = -1;
        public long[] HeartRearm, CoinRearm;
        public bool[] HeartArmed, CoinArmed;

        public IEnumerable<GamePeer> Peers { get { return Ships.Where(s => !s.Bot).Select(s => s.Peer); } }

        public GameShip Find(int identity)
        {
            return Ships.FirstOrDefault(s => s.Identity == identity);
        }

        public void SendAll(params object[] parts)
        {
            foreach (GamePeer p in Peers.ToList()) p.Send(parts);
        }

        public void Enter(MatchPhase phase)
        {
            Phase = phase;
            PhaseMs = Clock.ElapsedMilliseconds;
        }

        public double PhaseSeconds { get { return (Clock.ElapsedMilliseconds - PhaseMs) / 1000.0; } }
    }
}
