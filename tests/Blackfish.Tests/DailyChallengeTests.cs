/*
 * Drives daily challenges and rewarded videos from end to end. TestGame boots the client with a
 * prepared PlayerRecord, raw messages are queued through SocialServerInterface, and frames run
 * until the UI or SocialServerData shows the result. The matching server-side record is read
 * through TestGame.Locked. The last test feeds SocialServerData an authentication JSON directly,
 * with no server, to check how it picks the most-progressed challenge and the offered one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.com.syvefen.blackfish.ads;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Newtonsoft.Json;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class DailyChallengeTests
    {
        /// <summary>
        /// Root path of the in-game daily challenge panel; Text() and the bar and alpha lookups
        /// append child paths to it.
        /// </summary>
        private const string Panel = "Canvas UI/Ingame UI/DailyChallengeContainer/";

        [Fact]
        public void AMatchCompletesAChallengeOnScreenAndTheThirdClaimAddsItsCoinsAndCongratulates()
        {
            // Today: "Sink 5 boats" and "Win a game" claimed, "Play 5 games" one game short.
            PlayerRecord me = TestGame.Account(p =>
            {
                p.GamesPlayed = 3;
                p.Daily = new Dictionary<int, DailyChallenge>
                {
                    [1] = new DailyChallenge { Progress = 5, Completed = 1, Awarded = 1 },
                    [5] = new DailyChallenge { Progress = 4 },
                    [6] = new DailyChallenge { Progress = 1, Completed = 1, Awarded = 1 }
                };
            });
            TestGame.BootInMenu(me);
            // Challenges 1 and 6 are completed, so they are not candidates; 5 at 4 of 5 is the one
            // with most progress.
            DailyChallengeUIInfo most = Data().GetDailyChallengeWithMostProgress();
            Assert.Equal((4, 5, "Play 5 games"), (most.Progression, most.Max, most.Description));

            // A claim of the uncompleted challenge is refused (45): nothing credited, nothing marked.
            int coins = Data().GetSoftCurrency();
            // Queues message 48 with key "5" as a claim of challenge 5, which is not yet
            // completed.
            SocialServerInterface.Singleton().QueueStringToEntryPoint("{\"m\":48,\"a\":\"5\"}");
            TestGame.Run(1);
            Assert.Equal(coins, Data().GetSoftCurrency());
            // Server-side fields of the record are read through TestGame.Locked so the read does
            // not race the servers.
            Assert.Equal(0, TestGame.Locked(() => me.Daily[5].Awarded));
            // An offer key of -1 means no challenge is offered for claiming.
            Assert.Equal(-1, Data().GetDailyChallengeOfferKey());

            // The match is shortened to 6 seconds for this test only and restored in finally, so a
            // failure during the match cannot leave short matches behind for later tests.
            float before = TestGame.Servers.MatchSeconds;
            TestGame.Servers.MatchSeconds = 6;
            try
            {
                UnityEngine.Object.FindObjectsOfType<MainMenuController>().First().PressPlayButton();
                // The end of the match plays the fifth game: [61,5,5], [63,5] and the push 46.
                Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2 && Text("Descrition Text Container/Text") == "COMPLETED: PLAY 5 GAMES", 30));
            }
            finally { TestGame.Servers.MatchSeconds = before; }
            // Once the panel reads COMPLETED, the bar shows 5/5 with a full fill and the panel is
            // fully visible; challenge 5 becomes the offer because it is completed but unclaimed.
            Assert.Equal("5/5", Text("BarContainer/Text"));
            Assert.Equal(1f, GameObject.Find(Panel + "BarContainer/BarProgress").GetComponent<Image>().fillAmount);
            Assert.Equal(1f, GameObject.Find(Panel).GetComponent<CanvasGroup>().alpha);
            Assert.Equal(5, Data().GetDailyChallengeOfferKey());
            Assert.Equal(1, TestGame.Locked(() => me.Daily[5].Completed));

            // The claim is sent only after the post-game stats are fully visible.
            Assert.True(TestGame.RunUntil(() => GameObject.Find("Canvas UI/Postgame UI/StatsBackground").GetComponent<CanvasGroup>().alpha == 1f, 15));
            coins = Data().GetSoftCurrency();
            SocialServerInterface.Singleton().SendClaimDailyChallengeMessage();
            // This is the third claim of the day, after 1 and 6. Challenge 5 pays 100 coins: the
            // client balance, the record's Coins and Awarded all move, and the offer returns to
            // -1.
            Assert.True(TestGame.RunUntil(() => Data().GetSoftCurrency() == coins + 100, 5));
            Assert.Equal(-1, Data().GetDailyChallengeOfferKey());
            Assert.Equal((1, coins + 100), TestGame.Locked(() => (me.Daily[5].Awarded, me.Coins)));
            Assert.Contains(GameObject.Find("Canvas UI").GetComponentsInChildren<Text>(), t => t.text == "CONGRATULATIONS!");
        }

        [Fact]
        public void AWatchedVideoAddsCoinsUntilNoneAreLeftTodayAndEarnCoinsPaysOnce()
        {
            // VideosLeft 1 allows exactly one paid video today.
            PlayerRecord me = TestGame.Account(p => p.VideosLeft = 1);
            TestGame.BootInMenu(me);
            Assert.Equal(1, Data().GetNumberOfAdsLeftToday());
            int coins = Data().GetSoftCurrency();

            // The Heyzap stand-in plays the fetched video and reports it complete: 12 goes out.
            Watch();
            // A completed video adds 40 coins. The second Watch finds no paid view left, so the
            // balance stays the same and the record shows 0 left and 1 seen.
            Assert.True(TestGame.RunUntil(() => Data().GetSoftCurrency() == coins + 40, 5));
            Watch();
            TestGame.Run(1);
            Assert.Equal(coins + 40, Data().GetSoftCurrency());
            Assert.Equal((0, 1, coins + 40), TestGame.Locked(() => (me.VideosLeft, me.VideosSeen, me.Coins)));

            // Earn coins 65 {a: 2} pays once; asked again it is refused (75).
            SocialServerInterface.Singleton().QueueStringToEntryPoint(new EarnCoinsRequest(2).Serialize());
            // Earn coins type 2 adds 25 on top of the 40 already earned, hence coins + 65. The
            // second identical request leaves the balance unchanged.
            Assert.True(TestGame.RunUntil(() => Data().GetSoftCurrency() == coins + 65, 5));
            SocialServerInterface.Singleton().QueueStringToEntryPoint(new EarnCoinsRequest(2).Serialize());
            TestGame.Run(1);
            Assert.Equal(coins + 65, Data().GetSoftCurrency());

            // The next login says none are left, which keeps the video offer away.
            TestGame.BootInMenu(me);
            Assert.Equal(0, Data().GetNumberOfAdsLeftToday());
        }

        [Fact]
        public void MostProgressSkipsCompletedChallengesAndTheOfferIsTheFirstCompletedUnclaimed()
        {
            SocialServerData data = new SocialServerData();
            // Key 4 is left out of most-progress despite its progress of 9 and is the offered key,
            // while 2 at 7 of 20 beats 3 at 2.
            data.OnAuthentication(JsonConvert.DeserializeObject<AuthenticationResponse>(
                "{\"m\":1,\"fd\":{\"4\":{\"p\":9,\"a\":1,\"c\":0},\"2\":{\"p\":7,\"a\":0,\"c\":0},\"3\":{\"p\":2,\"a\":0,\"c\":0}}}"));
            DailyChallengeUIInfo most = data.GetDailyChallengeWithMostProgress();
            Assert.Equal((7, 20, "Pick up 20 coins"), (most.Progression, most.Max, most.Description));
            Assert.Equal(4, data.GetDailyChallengeOfferKey());

            // Claimed: no longer offered. Once all three are done there is no challenge in progress.
            data.SetDailyChallengeClaimed(4);
            Assert.Equal(-1, data.GetDailyChallengeOfferKey());
            data.SetDailyChallengeCompleted(2);
            data.SetDailyChallengeCompleted(3);
            // With 4 claimed and 2 and 3 completed, the first completed unclaimed key, 2, is
            // offered.
            Assert.Equal(2, data.GetDailyChallengeOfferKey());
            // Progression -1 marks that no challenge is in progress.
            Assert.Equal(-1, data.GetDailyChallengeWithMostProgress().Progression);
        }

        /// <summary>
        /// Waits up to 2 for a video to be ready, then shows it; the reward arrives in later
        /// frames, which the callers wait for.
        /// </summary>
        private static void Watch()
        {
            Assert.True(TestGame.RunUntil(() => AdInterface.GetInstance().IsRewardedVideoReady(), 2));
            AdInterface.GetInstance().ShowRewardedVideo();
        }

        private static SocialServerData Data()
        {
            return SocialServerInterface.Singleton().Data();
        }

        private static string Text(string path)
        {
            return GameObject.Find(Panel + path).GetComponent<Text>().text;
        }
    }
}
