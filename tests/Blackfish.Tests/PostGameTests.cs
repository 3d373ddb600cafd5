/*
 * Plays short quick matches against the game server's bots and checks the post-game screen that
 * follows: the trophy counter and league bar, the offers the controller picks, the claim of a
 * daily challenge and a purchase that is not paid. Each test first shapes a fresh account.
 * PlayMatch then boots into the menu, cuts the match to 2 s and waits for the post-game panel.
 * Private members of PostGameController are reached by reflection to test the offer rules and a
 * scoring case directly, and server-side records are read through TestGame.Locked.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Servers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    /// <summary>The post-game screen of scene 2, fed the game server's result list and the social server's pushes.</summary>
    public class PostGameTests
    {
        /// <summary>
        /// The trailing slash lets child names be appended to it.
        /// </summary>
        private const string UI = "Canvas UI/Postgame UI/";

        [Fact]
        public void ResultsCountTheTrophiesFillTheBarPromoteAndTheCompletedChallengeIsClaimed()
        {
            // Wood (bar 0..100) at 95 trophies; one challenge completed, no videos left, not a LandCrab.
            PlayerRecord me = Account(95, 40, 0);
            // Account(trophies, coins, games): 95 trophies, 40 coins and no earlier games.
            int key;
            lock (TestGame.Social.Store.Lock)
            {
                // The first daily challenge is set completed but not awarded, which makes it
                // claimable.
                key = me.Daily.Keys.First();
                me.Daily[key].Completed = 1;
            }
            PostGameController post = PlayMatch(me);
            // Read after the match, once the server has added this match's trophies.
            int total = TestGame.Locked(() => me.Trophies);

            // The counter starts at the rating before the match, 95 on the Wood bar (0..100).
            Assert.True(TestGame.RunUntil(() => Text(UI + "Top Panel/Text") == "95", 10));
            // 95 on the 0..100 bar fills 0.95, compared to three decimals.
            Assert.Equal(0.95f, Bar().fillAmount, 3);
            // The gain shown is the server's new total minus the 95 held before.
            Assert.Equal("+" + (total - 95), Text(UI + "StatsBackground/ThropyText"));
            Assert.Equal(me.Username, Text(UI + "StatsBackground/Name Plate/Player Name Text"));
            // Past 100 the badge turns Bronze, the server's push 80 shows as a promotion, and the bar follows Bronze (100..300).
            Assert.True(TestGame.RunUntil(() => Text(UI + "Top Panel/Text") == "" + total && OverlayTitle() == "YOU'VE BEEN PROMOTED TO BRONZE LEAGUE", 10));
            // The badge sprite is that of Bronze.
            Assert.Equal("icn_league_emblem_4", GameObject.Find(UI + "Top Panel/League Badge").GetComponent<Image>().sprite.name);
            // On the Bronze bar (100..300), 130 trophies would fill (130 - 100) / 200 = 0.15.
            Assert.Equal((total - 100) / 200f, Bar().fillAmount, 3);

            // Only the claim is ready; it is sent, the reply's coins reach the label and the slot empties.
            post.PressForwardButton();
            // Forward moves on to the offers, and 0.4 s lets them show.
            TestGame.Run(0.4);
            int reward = AwardsConfig.Singleton().GetAwardSoftCurrencyPrize(key);
            Assert.Equal("CLAIM '" + AwardsConfig.Singleton().GetAwardTitle(key).ToUpper() + "' CHALLENGE - EARN " + reward + " COINS",
                Text(UI + "Offer Panel 1/Description Text"));
            // The second panel stays hidden because only one offer is ready.
            Assert.Equal(0f, GameObject.Find(UI + "Offer Panel 2").GetComponent<CanvasGroup>().alpha);
            int coins = Data().GetSoftCurrency();
            Click(UI + "Offer Panel 1/Offer Button");
            // Coins rise by exactly the reward once the server's reply has arrived.
            Assert.True(TestGame.RunUntil(() => Data().GetSoftCurrency() == coins + reward, 5));
            Assert.Equal("" + Data().GetSoftCurrency(), Text(UI + "Top Panel/CoinText"));
            Assert.Equal(1, TestGame.Locked(() => me.Daily[key].Awarded));
            // -1 means no challenge is left to offer.
            Assert.Equal(-1, Data().GetDailyChallengeOfferKey());
        }

        [Fact]
        public void OffersAreReadyOnlyWhenTheirRulesHoldAndAnUnpaidBoatGrantsNothing()
        {
            // 5 games before, one this session: no placement, session, prestige, video or rename offer.
            PlayerRecord me = Account(0, 300, 5);
            PostGameController post = PlayMatch(me);
            TestGame.Run(0.3);
            // The private IsOfferReady is called 100 times per offer, because the SpendCoins count
            // below varies between runs; each offer in the list must be refused in all 100 calls.
            Func<OfferType, int> readyOf100 = offer => Enumerable.Range(0, 100).Count(i => (bool)Private(post, "IsOfferReady", offer));
            foreach (OfferType never in new[] { OfferType.FakeOnboardingDaily, OfferType.RewardedAd, OfferType.ClaimDaily, OfferType.NameChange, OfferType.Prestige,
                OfferType.PrestigeIAP, OfferType.RateApp, OfferType.LikeUsOnFacebook, OfferType.FollowUsOnTwitter, OfferType.PiggyBank, OfferType.DirectIAP })
            {
                Assert.True(readyOf100(never) == 0, never + " was ready");
            }
            // SpendCoins is ready in most calls but not all of them: between 60 and 97 of 100.
            Assert.InRange(readyOf100(OfferType.SpendCoins), 60, 97);

            // The big boat offer (as after a third game this session): billing answers unpaid, nothing is granted or sent.
            typeof(PostGameController).GetField("_primaryOffer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(post, OfferType.DirectIAP);
            // _primaryOffer has been forced to DirectIAP, so ShowOffer shows the big boat offer
            // without three games being played.
            Private(post, "ShowOffer");
            // _offerReward holds the boat chosen for the offer, which must be one that can be
            // bought and is not owned.
            int boat = (int)typeof(PostGameController).GetField("_offerReward", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(post);
            Assert.Equal(1f, GameObject.Find(UI + "Big Offer Panel").GetComponent<CanvasGroup>().alpha);
            Assert.Contains(boat, Data().PurchasableShipsNotOwned());
            Click(UI + "Big Offer Panel/Offer Button");
            // Billing refuses: the overlay shows the store's message, then fades out within 4 s.
            Assert.True(TestGame.RunUntil(() => Text("Canvas UI/Loading Overlay") == "BILLING UNAVAILABLE: NO PAYMENT WAS MADE", 3));
            Assert.True(TestGame.RunUntil(() => GameObject.Find("Canvas UI/Loading Overlay").GetComponent<CanvasGroup>().alpha == 0, 4));
            Assert.False(Data().OwnsProduct(boat));
            Assert.False(TestGame.Locked(() => me.OwnedPrestige.ContainsKey(boat)));
            // The client's coins still equal the server's, so nothing was charged or granted.
            Assert.Equal(TestGame.Locked(() => me.Coins), Data().GetSoftCurrency());
        }

        [Fact]
        public void NinthPlaceIsPastThePrizeTableAndEarnsOnlyItsSkulls()
        {
            PlayerRecord me = Account(0, 40, 0);
            PostGameController post = PlayMatch(me);
            // Nine results, last first as the list is stored reversed: the own ship is ninth with 2 skulls.
            post.SetPlayerScores(Enumerable.Range(0, 9).Select(i => new PlayerScore
                { PlayerId = i == 0 ? me.PlayerId : "bot" + i, Username = "Ship" + i, boatId = 1000, Skulls = 2, TotalTrophies = 50 }).ToList());
            // Index 8 in the reversed list is the own ship in ninth place, past the prize table:
            // the gain is only its 2 skulls, and the counter starts at 50 - 2 = 48, the rating
            // before the match.
            Private(post, "OnCompletedMoveToMyShip", 8);
            Assert.Equal("+2", Text(UI + "StatsBackground/ThropyText"));
            Assert.Equal("48", Text(UI + "Top Panel/Text"));
        }

        private static PlayerRecord Account(int trophies, int coins, int games)
        {
            // Placed is true and no videos are left, so placement and video offers cannot apply;
            // games sets GamesPlayed.
            return TestGame.Account(p =>
            {
                p.Trophies = trophies;
                p.Placed = true;
                p.Coins = coins;
                p.GamesPlayed = games;
                p.VideosLeft = 0;
            });
        }

        /// <summary>A returning device plays a short quick match (the game server's bots) up to its post-game screen.</summary>
        private static PostGameController PlayMatch(PlayerRecord me)
        {
            TestGame.BootInMenu(me);
            float length = TestGame.Servers.MatchSeconds;
            // The server's match length is set to 2 s and restored in finally, so other tests keep
            // the usual length.
            TestGame.Servers.MatchSeconds = 2;
            try
            {
                GameObject.FindGameObjectWithTag("Main Menu Controller").GetComponent<MainMenuController>().PressPlayButton();
                // 40 s covers matchmaking, the match and the showing of the screen.
                Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2 && GameObject.Find("Canvas UI/Postgame UI").GetComponent<CanvasGroup>().alpha == 1, 40));
            }
            finally
            {
                TestGame.Servers.MatchSeconds = length;
            }
            return GameObject.Find("Canvas UI/Postgame UI").GetComponent<PostGameController>();
        }

        private static object Private(PostGameController post, string method, params object[] args)
        {
            // Only non-public instance methods are found, and args must fit the method's
            // parameters.
            return typeof(PostGameController).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(post, args);
        }

        private static void Click(string path)
        {
            // Invokes every entry of the button's EventTrigger with an empty event, as a press
            // would.
            foreach (EventTrigger.Entry entry in GameObject.Find(path).GetComponent<EventTrigger>().triggers.ToList())
                entry.callback.Invoke(new BaseEventData());
        }

        private static Image Bar()
        {
            return GameObject.Find(UI + "Top Panel/Bar Background/Bar Fill").GetComponent<Image>();
        }

        private static string OverlayTitle()
        {
            // _activeOverlay is CustomOverlay's static current overlay; while none is shown it is
            // null, and so is the title returned here.
            GameObject overlay = (GameObject)typeof(CustomOverlay).GetField("_activeOverlay", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Transform title = overlay == null ? null : overlay.transform.Find("Background/Header/Title");
            return title == null ? null : title.GetComponent<Text>().text;
        }

        private static SocialServerData Data()
        {
            return SocialServerInterface.Singleton().Data();
        }

        private static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }
    }
}
