/*
 * Plays real matches against the in-process servers: the game boots into the menu and Play starts
 * a quick match with bots. The facts then drive touch input, ship damage, relayed shots and the
 * auto cannons, and check the post-game screen against the server's player record.
 * WithMatchSeconds shortens the server's match length for each fact and restores it afterwards.
 * StartedShip waits for the match scene and the local ship's GameIsStated flag before any ship
 * call. One fact opens a second raw TCP client on the game port, reads its frames on a background
 * thread and sends frames as another player.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts.com.syvefen.blackfish.ai;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.player;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class MatchTests
    {
        private const string Postgame = "Canvas UI/Postgame UI/";

        [Fact]
        public void PlaySailsAQuickMatchWithBotsAndEndsOnThePostGameScoresAndCoins()
        {
            PlayerRecord me = TestGame.Account();
            TestGame.BootInMenu(me);
            // Eight seconds lets the match end within the 20-second post-game poll below.
            WithMatchSeconds(8, () =>
            {
                One<MainMenuController>().PressPlayButton();
                Ship ship = StartedShip();
                Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Bot>());
                Vector3 bot = One<Bot>().transform.position;

                // A drag aims, the release fires the own volley.
                Assert.True(ship.MillisecondsSinceLastShot() > 5000);
                EngineHost.Touch("down", 640, 360);
                TestGame.Run(0.1);
                EngineHost.Touch("move", 700, 200);
                TestGame.Run(1);
                EngineHost.Touch("up", 700, 200);
                TestGame.Run(0.1);
                Assert.True(ship.MillisecondsSinceLastShot() < 500);
                Assert.True(Vector3.Distance(bot, One<Bot>().transform.position) > 2f);

                // The server's [55]: the post-game shows its scores, and its coin balance replaces the local one.
                Assert.True(TestGame.RunUntil(() => Group(Postgame + "StatsBackground").alpha == 1f, 20));
                // Server record fields are read through TestGame.Locked; one finished match counts
                // as one game played.
                Assert.Equal(1, TestGame.Locked(() => me.GamesPlayed));
                Assert.Equal(me.Username, Text(Postgame + "StatsBackground/Name Plate/Player Name Text"));
                // The trophy text shows the record's trophy total with a leading "+".
                Assert.Equal("+" + TestGame.Locked(() => me.Trophies), Text(Postgame + "StatsBackground/ThropyText"));
                Assert.Equal(TestGame.Locked(() => me.Coins), SocialServerInterface.Singleton().Data().GetSoftCurrency());
                // A second passes before the forward button so the click guard has elapsed; the
                // next panel's coin text then shows the server's balance.
                TestGame.Run(1);
                One<PostGameController>().PressForwardButton();
                Assert.Equal(TestGame.Locked(() => me.Coins).ToString(), Text(Postgame + "Top Panel/CoinText"));
            });
        }

        [Fact]
        public void HitsSinkTheShipThatRespawnsAndARelayedShotIsReplayedFromItsSeed()
        {
            PlayerRecord me = TestGame.Account();
            TestGame.BootInMenu(me);
            // Twelve seconds leaves room for the hits, the respawn and the relayed shot before the
            // match ends.
            WithMatchSeconds(12, () =>
            {
                // Another human in the same quick match: a plain client of the game server.
                using (var other = new TcpClient(TestGame.Host, TestGame.Servers.GamePort))
                {
                    var frames = new BlockingCollection<string>();
                    StreamReader reader = new StreamReader(other.GetStream(), Encoding.UTF8);
                    // Background reader: each line from the server goes into frames until the
                    // stream ends, and an exception on close just stops the loop.
                    new Thread(() => { try { for (string l; (l = reader.ReadLine()) != null;) frames.Add(l); } catch (Exception) { } }) { IsBackground = true }.Start();
                    // It joins once the game is connected: the server starts a quick match 1.5 s after its first join.
                    One<MainMenuController>().PressPlayButton();
                    // The other client joins only after the game's own connection is up.
                    Assert.True(TestGame.RunUntil(() => GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>().IsConnected()));
                    Send(other, "{\"m\":5,\"t\":1,\"p\":\"peer\"}");
                    string identity = null;
                    // Waits up to 5 s per frame for the reply starting "[2,"; e.g. "[2,17]" gives
                    // the identity "17".
                    while (identity == null && frames.TryTake(out string f, 5000))
                        if (f.StartsWith("[2,")) identity = f.Substring(3).TrimEnd(']');
                    Ship ship = StartedShip();
                    int otherId = int.Parse(identity);

                    // A hit takes a heart (hits within 1 s of the last, a bot's too, are ignored);
                    // three sink the ship; it comes back with three.
                    Assert.True(TestGame.RunUntil(() => ship.Hearts == 3 && ship.Damage(1, otherId, Vector3.zero, 0, 0), 5));
                    // Two full heart icons remain after one hit.
                    Assert.Equal(2, GameObject.FindGameObjectWithTag("HeartContainer").GetComponentsInChildren<Image>().Count(h => h.sprite.name == "icn_hp1"));
                    // A 3-heart hit sinks the ship; the retry waits past the window opened by the
                    // first hit.
                    Assert.True(TestGame.RunUntil(() => ship.Damage(3, otherId, Vector3.zero, 0, 0), 5));
                    Assert.True(ship.Respawning());
                    // The kill screen is fully shown while respawning and hidden again once the
                    // ship is back with three hearts.
                    TestGame.Run(0.2);
                    Assert.Equal(1f, GameObject.FindGameObjectWithTag("KillScreenUI").GetComponent<CanvasGroup>().alpha);
                    Assert.True(TestGame.RunUntil(() => !ship.Respawning() && ship.Hearts == 3, 6));
                    TestGame.Run(0.2);
                    Assert.Equal(0f, GameObject.FindGameObjectWithTag("KillScreenUI").GetComponent<CanvasGroup>().alpha);

                    // [11] from the other player: its ship fires the same spread, drawn from the seed.
                    Send(other, "[11," + otherId + ",3,4,1,0,3,4242,0,1]");
                    Func<Projectile[]> shots = () => UnityEngine.Object.FindObjectsOfType<Projectile>().Where(p => p.OwnerIdentity == otherId).ToArray();
                    Assert.True(TestGame.RunUntil(() => shots().Length == 3, 3));
                    // Reseeding with 4242 and drawing three values in -10..10 reproduces the
                    // spread; both lists are sorted so the order in which projectiles are found
                    // does not matter.
                    UnityEngine.Random.seed = 4242;
                    float[] expected = Enumerable.Range(0, 3).Select(i => UnityEngine.Random.Range(-10f, 10f)).OrderBy(a => a).ToArray();
                    // Heading angle in degrees from the x axis with z negated, compared to two
                    // decimal places.
                    float[] angles = shots().Select(p => (float)(Math.Atan2(-p.TargetingDirection.z, p.TargetingDirection.x) * 180 / Math.PI)).OrderBy(a => a).ToArray();
                    for (int i = 0; i < 3; i++) Assert.Equal(expected[i], angles[i], 2);

                    // The deaths shown are those the server counted from the [13]s it relayed.
                    Assert.True(TestGame.RunUntil(() => Group(Postgame + "StatsBackground").alpha == 1f, 25));
                    // Frames are matched on "[13,<id>," with the comma, so an id that merely
                    // starts with the same digits does not count.
                    int deaths = frames.Count(f => f.StartsWith("[13," + ship.ShipClient.Id + ","));
                    Assert.True(deaths >= 1);
                    Assert.Equal(deaths.ToString(), Text(Postgame + "StatsBackground/DeathText"));
                }
            });
        }

        [Fact]
        public void TheCameraEasesAcrossATurnAndAutoCannonsFireAcrossNorth()
        {
            PlayerRecord me = TestGame.Account();
            TestGame.BootInMenu(me);
            WithMatchSeconds(10, () =>
            {
                One<MainMenuController>().PressPlayButton();
                Ship ship = StartedShip();
                Player player = ship.GetComponent<Player>();
                Transform camera = Camera.main.transform;

                // A turn eases the camera from where it stood: half way through, it is still well short of its place.
                Vector3 start = camera.position;
                // Once AlignCameraFactor reaches 0.5, the camera must still be more than 30% of
                // its starting distance from its place: the ship position plus
                // PlayerCamera.offset, turned by the player's camera yaw.
                Assert.True(ship.TurnLeft());
                Assert.True(TestGame.RunUntil(() => ship.AlignCameraFactor() >= 0.5, 1));
                Vector3 place = ship.transform.position + Quaternion.AngleAxis(player.GetCameraYRotation(), Vector3.up) * PlayerCamera.offset;
                Assert.True(Vector3.Distance(camera.position, place) > 0.3f * Vector3.Distance(start, place));

                // Heading 350 and a ship 5 ahead at bearing 25: 35 degrees off the bow, so the auto cannon fires at it.
                Ship target = One<Bot>().GetComponent<Ship>();
                // A projectile counts when it belongs to the local ship and its aim yaw lies
                // between 14 and 36 degrees, around the target's 25-degree bearing.
                Func<bool> firedAcross = () => UnityEngine.Object.FindObjectsOfType<Projectile>().Any(p => p.OwnerIdentity == ship.ShipClient.Id
                    && Quaternion.LookRotation(p.TargetingDirection).eulerAngles.y is > 14f and < 36f);
                Assert.True(TestGame.RunUntil(() =>
                {
                    // The pose is set again on every poll so it holds each time the cannons are
                    // updated, here with just these two ships.
                    ship.transform.rotation = Quaternion.Euler(0, 350, 0);
                    target.transform.position = ship.transform.position + Quaternion.Euler(0, 25, 0) * Vector3.forward * 5f;
                    ship.UpdateAutoCannons(new[] { ship, target });
                    return firedAcross();
                }, 3));
            });
        }

        private static Ship StartedShip()
        {
            // Waits for level index 2 with a Player present, then up to 12 s for GameIsStated.
            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2 && One<Player>() != null, 10));
            Ship ship = One<Player>().GetComponent<Ship>();
            Assert.True(TestGame.RunUntil(() => ship.GameIsStated, 12));
            return ship;
        }

        private static T One<T>() where T : UnityEngine.Object
        {
            // First object of the type, or null when none exists.
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault();
        }

        private static void WithMatchSeconds(float seconds, Action run)
        {
            // Restored in finally, so a failing fact still leaves the shared server with its usual
            // match length.
            float before = TestGame.Servers.MatchSeconds;
            TestGame.Servers.MatchSeconds = seconds;
            try { run(); }
            finally { TestGame.Servers.MatchSeconds = before; }
        }

        private static void Send(TcpClient client, string line)
        {
            // The server reads line-delimited frames, so each one is sent as UTF-8 with a trailing
            // newline.
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        private static CanvasGroup Group(string path)
        {
            return GameObject.Find(path).GetComponent<CanvasGroup>();
        }
    }
}
