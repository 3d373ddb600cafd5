/*
 * Drives the league screens end to end against in-process servers. Players are seeded in the
 * social server's Store under its lock, the game is booted into the main menu, and buttons are
 * pressed. The rows rendered in the League UI scroll lists and the text of the active
 * CustomOverlay are then read back and compared. Each fact pumps the game with TestGame.RunUntil
 * until a condition holds within a time limit. Trophies are changed before MatchEnded or WeekEnded
 * is called, which triggers the pushes for placement, promotion, demotion and weekly prizes.
 * Helpers at the end find the controllers, read text by scene path and flatten a list into strings
 * of the form "N. NAME" or "[HEADER]".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class LeagueTests
    {
        /// <summary>
        /// Scene path prefix of the league panel; every league text and list lookup starts from it.
        /// </summary>
        private const string LeagueUI = "Canvas UI/League UI/";

        [Fact]
        public void LeagueTabsListPlayersInOrderOpenDetailsAndAPromotionShowsItsPrizes()
        {
            Store store = StartedStore();
            PlayerRecord me, rival, friend;
            // All seeding happens inside store.Lock: three placed players at 150, 250 and 50
            // trophies, with a friendship added in both directions.
            lock (store.Lock)
            {
                me = Placed(store, 150);
                rival = Placed(store, 250);
                friend = Placed(store, 50);
                me.Friends.Add(friend.PlayerId);
                friend.Friends.Add(me.PlayerId);
            }
            TestGame.BootInMenu(me);
            // Press waits out the click guard first; the ranking button opens the panel on My
            // League.
            Press(() => Menu().PressRankingButton());
            // My League (Bronze): the next league header, tier I with the rival, tier II with me, marked.
            Assert.True(TestGame.RunUntil(() => Rows("MyLeagueScrollRect").Count(r => r.StartsWith("1.") || r.StartsWith("2.")) == 2, 10));
            List<string> mine = Rows("MyLeagueScrollRect");
            Assert.Equal("[SILVER LEAGUE\nREACH 300 TROPHIES TO ADVANCE]", mine[0]);
            // After the next-league header, tier headers and players alternate: the rival at 250
            // trophies ranks first in tier I, and me at 150 ranks second in tier II, with names
            // upper-cased.
            Assert.Equal(new[] { "[I]", "1. " + rival.Username.ToUpper(), "[II]", "2. " + me.Username.ToUpper() }, mine.Skip(1).Take(4));
            // Position 2 is my own row, whose name text is coloured BlackfishOrange to mark it.
            Assert.Equal(ApplicationConfig.BlackfishOrange, Entry("MyLeagueScrollRect", 2).Find("Player Name Text").GetComponent<Text>().color);
            Assert.Equal("BRONZE LEAGUE", Text(LeagueUI + "Header/Text"));
            Assert.Equal(me.Username.ToUpper(), Text(LeagueUI + "Details Panel/Name Plate/Player Name Text"));
            // A row opens that player's details (85).
            Entry("MyLeagueScrollRect", 1).Find("Get League Details Button").GetComponent<Button>().onClick.Invoke();
            Assert.True(TestGame.RunUntil(() => Text(LeagueUI + "Details Panel/Name Plate/Player Name Text") == rival.Username.ToUpper(), 10));

            Panel().ShowFriendLeague();
            Assert.True(TestGame.RunUntil(() => Rows("FriendLeagueScrollRect").Count > 0, 10));
            // The friend list holds only me and my one friend, each under a header whose text is
            // empty, which Rows renders as "[]".
            Assert.Equal(new[] { "[]", "1. " + me.Username.ToUpper(), "[]", "2. " + friend.Username.ToUpper() }, Rows("FriendLeagueScrollRect"));
            Panel().ShowEliteLeague();
            Assert.True(TestGame.RunUntil(() => Rows("EliteLeagueScrollRect").Count > 0, 10));
            // Strips the "N. " prefix and checks only relative positions, so other players in the
            // Elite list do not affect the result.
            List<string> top = Rows("EliteLeagueScrollRect").Select(r => r.Substring(r.IndexOf(' ') + 1)).ToList();
            Assert.True(top.IndexOf(rival.Username.ToUpper()) < top.IndexOf(me.Username.ToUpper()));
            Assert.True(top.IndexOf(me.Username.ToUpper()) < top.IndexOf(friend.Username.ToUpper()));

            // A match takes me over Silver's threshold: the 80 push carries Silver's entry prize.
            int coins = SocialServerInterface.Singleton().Data().GetSoftCurrency();
            // 320 passes Silver's 300 threshold shown in the header above; the second argument to
            // MatchEnded is the trophy count before the change.
            lock (store.Lock) me.Trophies = 320;
            TestGame.Social.MatchEnded(me, 150);
            Assert.True(TestGame.RunUntil(() => OverlayText("Background/Header/Title") == "YOU'VE BEEN PROMOTED TO SILVER LEAGUE", 10));
            Assert.Equal(League.Silver, SocialServerInterface.Singleton().Data().GetMyLeagueState().League);
            // Confirming the promotion overlay opens the prize overlay in its place, read through
            // the same reflected field.
            Overlay().transform.Find("Background/Confirm Button").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("PROMOTION PRIZE", OverlayText("Background/Header/Title"));
            // The 75-coin prize is added both to the client's soft currency and to the server
            // record.
            Assert.Equal("75", OverlayText("Background/Prize Plate/Prize Text"));
            Assert.Equal(coins + 75, SocialServerInterface.Singleton().Data().GetSoftCurrency());
            Assert.Equal(coins + 75, me.Coins);
        }

        [Fact]
        public void UnplacedPlacedRefreshedFriendSortAndDemotionFollowTheLeagueRules()
        {
            Store store = StartedStore();
            PlayerRecord me;
            // Registered but never placed, so the server has no league list for this player.
            lock (store.Lock) me = store.Register("League" + store.Players.Count, null);
            TestGame.BootInMenu(me);
            // Not placed yet: 81 carries no list, the "play one game" cover shows.
            Press(() => Menu().PressRankingButton());
            // The "Hide My League" cover's CanvasGroup reaches full alpha, and the header falls
            // back to "MY LEAGUE" instead of a league name.
            Assert.True(TestGame.RunUntil(() => GameObject.Find(LeagueUI + "Hide My League").GetComponent<CanvasGroup>().alpha == 1, 10));
            Assert.Equal("MY LEAGUE", Text(LeagueUI + "Header/Text"));

            // A first match ending at 1000 trophies (from 0) places the player straight into Gold,
            // under the placement title rather than a promotion.
            lock (store.Lock) me.Trophies = 1000;
            TestGame.Social.MatchEnded(me, 0);
            Assert.True(TestGame.RunUntil(() => OverlayText("Background/Header/Title") == "YOU'VE BEEN PLACED IN GOLD LEAGUE", 10));
            // Alone in Gold: every refresh of My League opens with its tier header.
            for (int refresh = 0; refresh < 2; refresh++)
            {
                Press(() => Menu().PressRankingButton());
                Assert.True(TestGame.RunUntil(() => Rows("MyLeagueScrollRect").Contains("1. " + me.Username.ToUpper()), 10));
                Assert.Equal(new[] { "[DIAMOND LEAGUE\nREACH 1500 TROPHIES TO ADVANCE]", "[I]" }, Rows("MyLeagueScrollRect").Take(2));
            }
            // Friends sort by league (best first), then rating; an entry without "fh" counts as Wood.
            Panel().ShowFriendLeague();
            // Lets the panel switch settle before a friend-league reply is fed straight into the
            // parser, bypassing the server.
            TestGame.Run(0.5);
            // Four friends with ratings under "r" and a league under "fh.l"; x1 carries no "fh".
            SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":83,\"r\":0,\"p\":{\"i\":\"x1\",\"u\":\"x\"},\"l\":["
                + "{\"_id\":\"x1\",\"u\":\"nofh\",\"r\":900},{\"_id\":\"x2\",\"u\":\"gold\",\"r\":10,\"fh\":{\"l\":2}},"
                + "{\"_id\":\"x3\",\"u\":\"woodlow\",\"r\":5,\"fh\":{\"l\":5}},{\"_id\":\"x4\",\"u\":\"goldhigh\",\"r\":20,\"fh\":{\"l\":2}}]}");
            // Expected groups: the two entries with l of 2 come first, higher rating ahead (20
            // then 10). Next, the entry without "fh" and the one with l of 5 share the second
            // group, 900 ahead of 5.
            Assert.Equal(new[] { "[]", "1. GOLDHIGH", "2. GOLD", "[]", "3. NOFH", "4. WOODLOW" }, Rows("FriendLeagueScrollRect"));

            // Falling under Gold's floor demotes; falling into Wood is taken silently.
            lock (store.Lock) me.Trophies = 500;
            // Dropping from 1000 to 500 falls below Gold's floor; the title reads DEMOTION and the
            // info text names the target league.
            TestGame.Social.MatchEnded(me, 1000);
            Assert.True(TestGame.RunUntil(() => OverlayText("Background/Header/Title") == "DEMOTION", 10));
            Assert.Equal("YOU'VE BEEN DEMOTED TO SILVER LEAGUE", OverlayText("Background/InfoText"));
            lock (store.Lock) me.Trophies = 20;
            TestGame.Social.MatchEnded(me, 500);
            // Dropping from 500 to 20 reaches Wood: the league state changes, yet the Silver
            // demotion text is still the one showing.
            Assert.True(TestGame.RunUntil(() => SocialServerInterface.Singleton().Data().GetMyLeagueState().League == League.Wood, 10));
            Assert.Equal("YOU'VE BEEN DEMOTED TO SILVER LEAGUE", OverlayText("Background/InfoText"));
        }

        [Fact]
        public void WeeklyPrizeOfAnOwnedShipKeepsItsPrestigeAndIsMarkedSeen()
        {
            Store store = StartedStore();
            PlayerRecord me;
            lock (store.Lock)
            {
                // League is overwritten with 0 after Placed, and ship 1013 is already owned at
                // stored prestige 2.
                me = Placed(store, 4000);
                me.League = 0;
                me.OwnedPrestige[1013] = 2;
            }
            TestGame.BootInMenu(me);
            int coins = SocialServerInterface.Singleton().Data().GetSoftCurrency();
            // Coins are read beforehand so the prize can be shown to add none.
            TestGame.Social.WeekEnded();
            // First of Elite: the League Ghost Ship (1013), already owned; the 90 push is shown in the menu and 91 clears it.
            Assert.True(TestGame.RunUntil(() => OverlayText("Background/Prize Plate/Prize Text") == "League Ghost Ship", 10));
            // Polling the server record waits until the client's acknowledgement has been
            // processed.
            Assert.True(TestGame.RunUntil(() => me.LeagueRewards == null, 10));
            // Owning the prize ship already leaves its stored prestige unchanged.
            Assert.Equal(2, me.OwnedPrestige[1013]);
            Assert.Equal(3, SocialServerInterface.Singleton().Data().GetShipPrestige(1013)); // shown 1-based
            // No coins are given in place of the ship.
            Assert.Equal(coins, SocialServerInterface.Singleton().Data().GetSoftCurrency());
        }

        /// <summary>
        /// Starts the servers through TestGame and returns the social server's Store, where the
        /// facts seed players.
        /// </summary>
        private static Store StartedStore()
        {
            TestGame.StartServers();
            return TestGame.Social.Store;
        }

        /// <summary>
        /// Names the player after the current player count and marks it placed in the league
        /// LeagueFor derives from the trophies; every caller here holds store.Lock.
        /// </summary>
        private static PlayerRecord Placed(Store store, int trophies)
        {
            PlayerRecord p = store.Register("League" + store.Players.Count, null);
            p.Trophies = trophies;
            p.League = store.LeagueFor(trophies);
            p.Placed = true;
            return p;
        }

        private static MainMenuController Menu()
        {
            return GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>();
        }

        private static LeagueController Panel()
        {
            return GameObject.Find("Canvas UI/League UI").GetComponent<LeagueController>();
        }

        /// <summary>A button press, after the game's too-fast-click guard has passed.</summary>
        private static void Press(Action press)
        {
            TestGame.Run(0.6);
            press();
        }

        private static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        private static GameObject Overlay()
        {
            // Reads CustomOverlay's private static _activeOverlay by reflection; OverlayText
            // treats a null result as no overlay.
            return (GameObject)typeof(CustomOverlay).GetField("_activeOverlay", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }

        private static string OverlayText(string path)
        {
            // Yields null when there is no overlay or no child at the path, so RunUntil polls can
            // compare before the overlay appears without throwing.
            Transform t = Overlay() == null ? null : Overlay().transform.Find(path);
            return t == null ? null : t.GetComponent<Text>().text;
        }

        private static Transform Entry(string list, int position)
        {
            // Finds the row whose name starts with the rank and a dot, e.g. 2 matches "2. NAME"
            // but not "12. NAME"; First throws if no row matches.
            Transform layout = GameObject.Find(LeagueUI + "Background/" + list + "/LayoutRect").transform;
            return Enumerable.Range(0, layout.childCount).Select(layout.GetChild)
                .First(row => Named(row, "Player Name Text") is Text t && t.text.StartsWith(position + ". "));
        }

        /// <summary>The rows shown in a list: "N. NAME" for players, "[TEXT]" for headers. Reads only what exists.</summary>
        private static List<string> Rows(string list)
        {
            Transform layout = GameObject.Find(LeagueUI + "Background/" + list + "/LayoutRect").transform;
            // A row with a Player Name Text yields that text; otherwise its League Name Text in
            // brackets, or "[]" when that is absent too.
            return Enumerable.Range(0, layout.childCount).Select(layout.GetChild).Select(row =>
                Named(row, "Player Name Text") is Text name ? name.text : "[" + ((Named(row, "League Name Text") as Text)?.text ?? "") + "]").ToList();
        }

        /// <summary>
        /// Depth-first search below row, which is itself never checked: the first child with the
        /// given name ends the search and returns its Text component.
        /// </summary>
        private static Component Named(Transform row, string name)
        {
            for (int i = 0; i < row.childCount; i++)
            {
                Transform c = row.GetChild(i);
                if (c.name == name) return c.GetComponent<Text>();
                Component below = Named(c, name);
                if (below != null) return below;
            }
            return null;
        }
    }
}
