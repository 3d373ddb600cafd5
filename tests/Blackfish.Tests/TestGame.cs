using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Assets.Scripts.com.syvefen.blackfish;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blackfish.Tests
{
    /// <summary>
    /// Starts the server stand-ins once per test run (on the ports the game's code fixes) and the
    /// game as the host does, and runs frames. BLACKFISH_TEST_HOST picks another loopback address.
    /// </summary>
    internal static class TestGame
    {
        public static readonly string Host = Environment.GetEnvironmentVariable("BLACKFISH_TEST_HOST") ?? "127.0.0.1";
        public static Options Servers;
        public static SocialServer Social;
        public static GameServer Game;

        public static void StartServers()
        {
            if (Servers != null) return;
            Servers = new Options { Host = Host, PostPort = 0, MatchSeconds = 20 };
            (Social, Game) = global::Servers.Program.StartAll(Servers);
        }

        /// <summary>A new device (its own PlayerPrefs file) starting the game at scene 0.</summary>
        public static string Boot(string prefsFile = null)
        {
            StartServers();
            Reset();
            prefsFile = prefsFile ?? NewPrefsFile();
            EngineHost.PlayerPrefsPath = prefsFile;
            global::Program.Server = Host;
            global::Program.PostPort = Servers.PostPort;
            EngineHost.SceneBuilder = global::Program.BuildScene;
            EngineHost.LoadFirstScene(0);
            return prefsFile;
        }

        /// <summary>A registered account, changed by seed before it logs in.</summary>
        public static PlayerRecord Account(Action<PlayerRecord> seed = null)
        {
            StartServers();
            lock (Social.Store.Lock)
            {
                PlayerRecord p = Social.Store.Register("Sailor" + Social.Store.Players.Count, null);
                seed?.Invoke(p);
                return p;
            }
        }

        /// <summary>A path for a new device's PlayerPrefs file.</summary>
        public static string NewPrefsFile()
        {
            return Path.Combine(Path.GetTempPath(), "blackfish-test-" + Guid.NewGuid().ToString("N") + ".json");
        }

        /// <summary>A PlayerPrefs file (a new one unless given) holding this login.</summary>
        public static string LoginPrefs(string playerId, string token, string prefs = null)
        {
            prefs = prefs ?? NewPrefsFile();
            File.WriteAllText(prefs, new JObject { ["playerId"] = playerId, ["authToken"] = token }.ToString());
            return prefs;
        }

        /// <summary>A returning device of this account: straight into the main menu.</summary>
        public static string BootInMenu(PlayerRecord p, string prefs = null)
        {
            prefs = LoginPrefs(p.PlayerId, p.Token, prefs);
            BootToMenu(prefs);
            return prefs;
        }

        /// <summary>A device whose PlayerPrefs file holds a login: straight into the main menu.</summary>
        public static void BootToMenu(string prefs)
        {
            Boot(prefs);
            Assert.True(RunUntil(() => Application.loadedLevel == 1 && SocialServerInterface.Singleton().IsSyncedWithServer()));
            Run(0.5);
        }

        /// <summary>Reads the server's store under its lock.</summary>
        public static T Locked<T>(Func<T> read)
        {
            lock (Social.Store.Lock) return read();
        }

        /// <summary>Runs frames until done() holds; false after the time is up.</summary>
        public static bool RunUntil(Func<bool> done, double seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                EngineHost.Frame();
                if (done()) return true;
                Thread.Sleep(5);
            }
            return false;
        }

        public static void Run(double seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>What the game and the servers' threads print while run runs.</summary>
        public static string Output(Action run)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Clears the engine and the game's process-wide singletons and handler maps, as a new process would.</summary>
        public static void Reset()
        {
            EngineHost.Quit();
            EngineHost.Reset();
            foreach (Type type in typeof(OnLoadGame).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (field.IsLiteral || type.IsGenericTypeDefinition) continue;
                    if (field.Name == "singletonInstance" || field.Name == "_instance") field.SetValue(null, null);
                    else if (field.GetValue(null) is System.Collections.IDictionary map && field.Name.EndsWith("EventMap")) map.Clear();
                }
            }
        }
    }
}
