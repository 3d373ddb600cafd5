/*
 * Plays a brand-new device through the whole in-game tutorial and the post-game onboarding,
 * following progress through the analytics lines the game prints. The first test sends Console
 * output into a synchronized StringWriter, so Seen, Stage and PostStage can poll that text while
 * the engine runs; the previous writer is put back in finally. Input is given through EngineHost
 * touches and button presses. Stages that would need long steering or waiting are shortened by
 * moving the player or by setting the tutorial's private clocks. The second test forces the
 * lottery during the tutorial and expects the post-game screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.player;
using Assets.Scripts.com.syvefen.blackfish.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class OnboardingTests
    {
        /// <summary>
        /// Static so the helper methods can read them; they are only set while the first test has
        /// redirected the console.
        /// </summary>
        private static StringWriter _output;
        private static TextWriter _writer;

        [Fact]
        public void NewPlayerGoesThroughEveryTutorialStageSends103AndEndsInAMatch()
        {
            TextWriter console = Console.Out;
            _output = new StringWriter();
            // The synchronized wrapper locks on itself for each write, which lets Text read
            // without racing the game's output.
            _writer = TextWriter.Synchronized(_output);
            Console.SetOut(_writer);
            try
            {
                // Boot with no prefs is a new device, which goes straight into the tutorial scene,
                // level 2.
                TestGame.Boot();
                Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2));
                // Kept so the trophies the server awards at the end can be read from its store.
                string playerId = SocialServerInterface.Singleton().GetPlayerId();
                Stage(1);
                Click("Canvas UI/CustomOverlay(Clone)/Background/Confirm Button");
                Stage(2);
                Tap(100, 50);            // turn left
                Stage(4);
                Tap(1200, 50);           // turn right, twice
                TestGame.Run(0.5);
                Tap(1200, 50);
                Stage(7);
                Tap(100, 400);           // barrel roll
                Stage(10);
                // The target bot has two hearts and a hit blinks it for a second: aim at it twice,
                // dragging back from it (the drag is turned by the ship's heading of 45 degrees).
                for (int i = 0; i < 3 && !Seen(11); i++)
                {
                    // Up to three tries, and the loop stops once stage 11 is seen: each try drags
                    // from the screen centre, holds for 0.7 s, releases, then waits up to 1.5 s
                    // for the sinking.
                    EngineHost.Touch("down", 640, 400); EngineHost.Frame();
                    EngineHost.Touch("move", 540, 324); EngineHost.Frame();
                    EngineHost.Touch("move", 450, 255); TestGame.Run(0.7);
                    EngineHost.Touch("up", 450, 255); TestGame.RunUntil(() => Seen(11), 1.5);
                }
                Stage(11);
                TestGame.Run(2.5);       // the popup comes 2 s after the sinking
                Click("Canvas UI/OnboardingOverlay(Clone)/Background/Confirm Button");
                Stage(12);
                // Sailing there stands in for the steering the host run does by taps.
                GameObject player = GameObject.Find("Player(Clone)");
                // Placed at the spot the tutorial waits for before it reports stage 13.
                player.transform.position = new Vector3(19.8f, 0, 5.68f);
                Stage(13);
                Click("Canvas UI/CustomOverlay(Clone)/Background/Confirm Button");
                Stage(14);
                // The two moving bots are sunk as the tutorial's own 25 s timeout sinks them.
                foreach (Ship bot in UnityEngine.Object.FindObjectsOfType<Ship>().Where(s => s.ShipClient.Id == 3 || s.ShipClient.Id == 4))
                    bot.Damage(bot.Hearts, -1, Vector3.forward, 0, 0);
                Stage(15);
                Click("Canvas UI/CustomOverlay(Clone)/Background/Confirm Button");
                Stage(16);
                player.transform.position = new Vector3(-11, 0, -5);
                Stage(17);
                // The 35 s final battle: its clock is brought forward.
                Onboarding onboarding = GameObject.Find("Onboarding(Clone)").GetComponent<Onboarding>();
                // Both fields are private, so they are set by reflection: _toEndGame set to now
                // ends the battle at its next check, and _leaveScene leaves the scene a second
                // later.
                SetField(onboarding, "_toEndGame", DateTime.UtcNow);
                SetField(onboarding, "_leaveScene", DateTime.UtcNow.AddSeconds(1));
                Stage(18);
                // The trophies: skulls plus the position prize (first place takes the last entry), kept below Wood's promotion.
                Client[] clients = UnityEngine.Object.FindObjectsOfType<Ship>().Select(s => s.ShipClient).OrderBy(c => c.Id)
                    .OrderByDescending(c => c.SessionsSkulls + c.LifeSkulls).ToArray();
                // OrderBy on Id followed by the stable OrderByDescending on total skulls keeps
                // tied ships in id order, so place 0 is the top scorer and own ship 1 is found by
                // its index.
                int place = Array.FindIndex(clients, c => c.Id == 1);
                int[] prizes = ApplicationConfig.Singleton().TrophyPrizes;
                // With 5 prizes and place 0, the prize is prizes[4], the last entry; for example
                // 10 skulls plus a prize of 30 gives 40, unless that reaches the next league's
                // rating, when it is capped at one below.
                int expected = Math.Min(clients[place].SessionsSkulls + clients[place].LifeSkulls + prizes[prizes.Length - 1 - place],
                    AwardsConfig.Singleton().GetNextLeagueRatingRequired(League.Wood) - 1);
                Stage(19);
                // Stages 1 to 19 must each be logged once and in order, so a skipped or repeated
                // stage changes the sequence.
                Assert.Equal(Enumerable.Range(1, 19), Regex.Matches(Text(), @"OnboardingProgressIngame \{stage=(\d+)\}").Select(m => int.Parse(m.Groups[1].Value)));
                // The server applies the trophies on its own schedule, hence the wait before
                // comparing.
                Assert.True(TestGame.RunUntil(() => Trophies(playerId) > 0, 5));
                Assert.Equal(expected, Trophies(playerId));
                // The tutorial flag is off once the tutorial match is over.
                Assert.False(ApplicationConfig.Singleton().StartGameOnboarding);

                // The post-lobby stages: trophies, league, rewards, the fake claim, gifts, lottery, play.
                PostStage(2, 20);
                // Confirming the trophies popup leads on to the league stage.
                Click("Canvas UI/CustomOverlay(Clone)/Background/Confirm Button");
                PostStage(4, 20);
                // Forward moves to the offers; the first offer panel is pressed after half a
                // second.
                GameObject.Find("Canvas UI/Postgame UI").GetComponent<PostGameController>().PressForwardButton();
                PostStage(5);
                TestGame.Run(0.5);
                Click("Canvas UI/Postgame UI/Offer Panel 1/Offer Button");
                PostStage(6);
                Assert.Equal("OPEN MYSTERY GIFTS, WIN BOATS AND HATS", GameObject.Find("Canvas UI/Postgame UI/Offer Panel 1/Description Text").GetComponent<Text>().text);
                TestGame.Run(0.5);
                Click("Canvas UI/Postgame UI/Offer Panel 1/Offer Button");
                PostStage(8);
                LotteryController lottery = GameObject.Find("Canvas UI/Lottery UI").GetComponent<LotteryController>();
                lottery.PressBuyLotteryButton();
                PostStage(9, 20);
                lottery.UseNewShipAndPlay();
                PostStage(10);
                // The same check for post-game stages 1 to 10.
                Assert.Equal(Enumerable.Range(1, 10), Regex.Matches(Text(), @"OnboardingProgressPostGame \{stage=(\d+)\}").Select(m => int.Parse(m.Groups[1].Value)));
                // Play: the menu loads and joins a quick game at once.
                Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 1));
                // Play loads the menu and then a match in scene 2, and the game server connection
                // line shows that a real game was joined.
                Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2 && Text().Contains("Game Server TCP connected"), 20));
                // Still off after the first real game, so later starts skip the tutorial.
                Assert.False(ApplicationConfig.Singleton().StartGameOnboarding);
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void AForcedLotteryStartLeavesTheTutorialForThePostGameScreen()
        {
            // A new device's tutorial scene starts with the lottery forced.
            TestGame.Boot();
            // The lottery is forced only after the tutorial scene has loaded, and the post-game
            // panel must then be fully shown within 5 s.
            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2));
            ApplicationConfig.Singleton().ForceLottery = true;
            Assert.True(TestGame.RunUntil(() => GameObject.FindGameObjectWithTag("PostGameUI").GetComponent<CanvasGroup>().alpha == 1, 5));
        }

        private static string Text()
        {
            // The synchronized writer locks on itself for every write.
            lock (_writer) return _output.ToString();
        }

        private static bool Seen(int stage)
        {
            // The closing brace makes the match exact, so stage 1 does not match "stage=11}".
            return Text().Contains("OnboardingProgressIngame {stage=" + stage + "}");
        }

        private static void Stage(int stage)
        {
            // Each stage gets 10 s, and the stage number appears in the failure message.
            Assert.True(TestGame.RunUntil(() => Seen(stage), 10), "stage " + stage);
        }

        private static void PostStage(int stage, double seconds = 5)
        {
            Assert.True(TestGame.RunUntil(() => Text().Contains("OnboardingProgressPostGame {stage=" + stage + "}"), seconds), "post-game stage " + stage);
        }

        private static void Tap(float x, float y)
        {
            // Down and up get one frame each, giving a tap with no hold.
            EngineHost.Touch("down", x, y); EngineHost.Frame();
            EngineHost.Touch("up", x, y); EngineHost.Frame();
        }

        private static void Click(string path)
        {
            GameObject target = GameObject.Find(path);
            // Fails with the path if the button is missing or inactive, instead of pressing an
            // object the player could not see.
            Assert.True(target != null && target.activeInHierarchy, path);
            global::Program.Press(target);
        }

        private static void SetField(object target, string name, object value)
        {
            // Looks only at non-public instance fields; a wrong name makes GetField return null
            // and SetValue throw.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static int Trophies(string playerId)
        {
            // Read under the store's lock, as every access to a server-side record is.
            lock (TestGame.Social.Store.Lock) return TestGame.Social.Store.Find(playerId).Trophies;
        }
    }
}
