/*
 * Drives the shop and the lottery panel in the menu scene against the test social server, checking
 * both what the client shows and what the server's account record holds. Each test creates an
 * account with TestGame.Account and boots into the menu. It then acts through the controllers'
 * public methods or through screen taps that step lists left and right. Press and Tap surround
 * every action with frames, because the UI throttles quick clicks and animates its panels. The
 * lottery panel belongs to the post-game scene, so ShowLottery builds it inside the menu's canvas
 * before use.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class ShopTests
    {
        /// <summary>
        /// The trailing slash lets child names be appended.
        /// </summary>
        private const string StoreUI = "Canvas UI/Store UI/";
        private const string LotteryUI = "Canvas UI/Lottery UI/BottomGroup/";

        [Fact]
        public void ShopActivatesAnOwnedShipAndHatAndTheNextLoginKeepsThem()
        {
            // A new account owns the starter 1000, the active 1001 and the hat 2001.
            PlayerRecord me = TestGame.Account(p => { });
            // The returned prefs are kept for the second login at the end.
            string prefs = TestGame.BootInMenu(me);
            Press(() => Menu().PressShopButton());
            // The shop opens on the active ship, 1001.
            Assert.True(TestGame.RunUntil(() => Text(StoreUI + "Arrow/NanePlate/Ship Name") == "SMALL SLOOP", 5));
            // Two left taps step from the active ship back to the starter.
            Tap(100);
            Tap(100);
            Assert.Equal("STARTER ROWBOAT", Text(StoreUI + "Arrow/NanePlate/Ship Name"));
            // Activating returns to the main menu, where the preview shows the starter's mesh.
            Press(() => Shop().SetShipActiveButton());
            Assert.True(TestGame.RunUntil(() => TestGame.Locked(() => me.ActiveShip) == 1000, 5));
            Assert.Equal(1f, GameObject.FindGameObjectWithTag("MainMenuUI").GetComponent<CanvasGroup>().alpha);
            Assert.Equal("shp_starter", GameObject.Find("ShipPreview").GetComponent<MeshFilter>().mesh.name);

            Press(() => Menu().PressShopButton());
            // Switches the list to hats; one right tap then lands on the straw hat.
            Press(() => Shop().ToggleHatsAndShips());
            Tap(1100);
            Assert.Equal("STRAW HAT", Text(StoreUI + "Arrow/NanePlate/Ship Name"));
            Press(() => Shop().SetShipActiveButton());
            Assert.True(TestGame.RunUntil(() => TestGame.Locked(() => me.ActiveHat) == 2001, 5));

            // A second boot with the saved prefs is a new login, and the choices saved on the
            // server come back.
            TestGame.BootInMenu(me, prefs);
            Assert.Equal(1000, Data().GetActiveShipId());
            Assert.Equal(2001, Data().GetActiveHatId());
            Assert.Equal("hat_straw", GameObject.Find("ShipPreview/Mesh/Hat").GetComponent<MeshFilter>().mesh.name);
        }

        [Fact]
        public void ShopButtonsFollowTheProfileAndAnUnpaidPurchaseGrantsNothing()
        {
            PlayerRecord me = TestGame.Account(p => { p.ActiveShip = 1007; p.OwnedPrestige[1007] = 4; });
            TestGame.BootInMenu(me);
            Press(() => Menu().PressShopButton());
            // The first opening shows the owned active ship's buttons and its prestige.
            Assert.True(TestGame.RunUntil(() => Text(StoreUI + "Arrow/NanePlate/Ship Name") == "LIGHT FRIGATE", 5));
            Assert.Equal(1f, Group(StoreUI + "Activate Button").alpha);
            Assert.Equal(0f, Group(StoreUI + "Buy Button").alpha);
            Assert.Equal("5", Text(StoreUI + "Arrow/NanePlate/Prestige Group/Ship Stage Text"));
            // Not owned: buy with the store's price; its hats are locked.
            Tap(1100);
            // One right tap moves to the next ship, which this account does not own, so Buy
            // replaces Activate.
            Assert.Equal("TREASURE GALLEON", Text(StoreUI + "Arrow/NanePlate/Ship Name"));
            Assert.Equal(0f, Group(StoreUI + "Activate Button").alpha);
            Assert.Equal(1f, Group(StoreUI + "Buy Button").alpha);
            Assert.Equal("$0.99", Text(StoreUI + "Buy Button/Price Text"));
            // In the hats view of an unowned ship both buttons hide; the view is then switched
            // back to ships, so BuyShip acts on the galleon.
            Press(() => Shop().ToggleHatsAndShips());
            Assert.Equal(0f, Group(StoreUI + "Activate Button").alpha);
            Assert.Equal(0f, Group(StoreUI + "Buy Button").alpha);
            Press(() => Shop().ToggleHatsAndShips());

            // Billing answers unpaid: the store's error shows, then the overlay closes; nothing is granted.
            Shop().BuyShip();
            // Polls the loading overlay's text until the store's refusal appears.
            Assert.True(TestGame.RunUntil(() => Text("Canvas UI/Loading Overlay") == "BILLING UNAVAILABLE: NO PAYMENT WAS MADE", 3));
            Assert.True(TestGame.RunUntil(() => Group("Canvas UI/Loading Overlay").alpha == 0, 4));
            Assert.False(Data().OwnsProduct(1008));
            Assert.False(TestGame.Locked(() => me.OwnedPrestige.ContainsKey(1008)));
        }

        [Fact]
        public void LotteryDrawsTheOnlyItemNotOwnedTakesTheTierPriceAndUsingItActivatesIt()
        {
            // Everything but the tier 1 Fishing Cutter owned; a tier 3 box for it adds two levels.
            PlayerRecord me = TestGame.Account(p =>
            {
                // Every ship and hat except 1002 is given, so the lottery has exactly one item
                // left to draw.
                foreach (int id in TestGame.Social.Store.Ships.Keys.Concat(TestGame.Social.Store.Hats.Keys).Where(id => id != 1002))
                    if (!p.OwnedPrestige.ContainsKey(id)) TestGame.Social.Store.Give(p, id);
                // 300 coins pay exactly for the tier, leaving 0 on both sides.
                p.Coins = 300;
            });
            TestGame.BootInMenu(me);
            LotteryController lottery = ShowLottery();
            // The buy button shows the price of the tier on display.
            Assert.Equal("300", Text(LotteryUI + "Base Lottery Button"));
            lottery.PressBuyLotteryButton();
            Assert.True(TestGame.RunUntil(() => Text(LotteryUI + "Prize Container/Prize Display/Prize Name Text") == "FISHING CUTTER", 10));
            Assert.Equal(0, Data().GetSoftCurrency());
            Assert.Equal(0, TestGame.Locked(() => me.Coins));
            // The client has prestige 3 as soon as the prize is shown, while the star's label is
            // animated and therefore polled.
            Assert.Equal(3, Data().GetShipPrestige(1002));
            Assert.True(TestGame.RunUntil(() => Text(LotteryUI + "Prize Container/Prize Star/Prize Prestige Text") == "3", 5));

            // Using the prize makes 1002 active on the server and on the client.
            lottery.UseNewShipAndPlay();
            Assert.True(TestGame.RunUntil(() => TestGame.Locked(() => me.ActiveShip) == 1002, 5));
            Assert.Equal(1002, Data().GetActiveShipId());
        }

        [Fact]
        public void ATierAboveTheCoinsCannotBeBoughtAndTheServerRefusesIt()
        {
            PlayerRecord me = TestGame.Account(p => p.Coins = 150);
            TestGame.BootInMenu(me);
            LotteryController lottery = ShowLottery();
            // With 150 coins, the 100 tier can be bought.
            Assert.Equal("100", Text(LotteryUI + "Base Lottery Button"));
            Assert.True(GameObject.Find(LotteryUI + "Base Lottery Button").GetComponentInChildren<Button>().interactable);
            // One right tap moves to the 200 tier, which is above the coins: its button stops
            // being interactable and the retry button hides.
            Tap(1100);
            Assert.Equal("200", Text(LotteryUI + "Base Lottery Button"));
            Assert.False(GameObject.Find(LotteryUI + "Base Lottery Button").GetComponentInChildren<Button>().interactable);
            Assert.False(GameObject.Find(LotteryUI + "Retry Buttons/Retry Button").activeSelf);
            int owned = TestGame.Locked(() => me.OwnedPrestige.Count);
            // Sent anyway: refused, the gift screen is rebuilt and nothing changes.
            lottery.PressBuyLotteryButton();
            // The controller is called directly, past the disabled button; after the server
            // refuses, the rebuilt screen's buy button shows again, which marks the end of the
            // handling.
            Assert.True(TestGame.RunUntil(() => Group(LotteryUI + "Base Lottery Button").alpha == 1, 5));
            Assert.Equal(150, Data().GetSoftCurrency());
            Assert.Equal(150, TestGame.Locked(() => me.Coins));
            Assert.Equal(owned, TestGame.Locked(() => me.OwnedPrestige.Count));
            // Back on the affordable tier 1, the retry button is shown again.
            Assert.True(GameObject.Find(LotteryUI + "Retry Buttons/Retry Button").activeSelf);
        }

        [Fact]
        public void PrestigeRaisesTheActiveShipForItsPriceAndThePlateFollows()
        {
            PlayerRecord me = TestGame.Account(p => p.Coins = 200);
            TestGame.BootInMenu(me);
            LotteryController lottery = ShowLottery();
            // Opens the prestige purchase for the active ship 1001, priced at 150.
            lottery.OnShowBuyPrestige();
            Assert.Equal("150", Text("Canvas UI/Lottery UI/BottomGroup/Prestige Button/Text"));
            Assert.Equal(1, Data().GetShipPrestige(1001));
            // 200 - 150 leaves 50 on the client and on the server.
            lottery.PressBuyPrestigeButton();
            Assert.True(TestGame.RunUntil(() => Data().GetShipPrestige(1001) == 2, 5));
            Assert.Equal(50, Data().GetSoftCurrency());
            Assert.Equal(50, TestGame.Locked(() => me.Coins));
            Assert.Equal("SMALL SLOOP", Text(LotteryUI + "Prize Container/Prize Display/Prize Name Text"));
            // The plate sprite switches to its prestige variant.
            Assert.Equal("wdw_nameplate_tier_1_prestige", GameObject.Find(LotteryUI + "Prize Container/Prize Display").GetComponent<Image>().sprite.name);
            Assert.True(TestGame.RunUntil(() => Text(LotteryUI + "Prize Container/Prize Star/Prize Prestige Text") == "2", 5));
        }

        /// <summary>The post-game's gift screen (scene 2's lottery panel, built here in the menu) as the SpendCoins offer opens it.</summary>
        private static LotteryController ShowLottery()
        {
            // Builds the panel under the menu's canvas; the 0.2 s run comes before the panel is
            // looked up by path and shown.
            StorePanels.BuildLottery(GameObject.Find("Canvas UI"));
            TestGame.Run(0.2);
            LotteryController lottery = GameObject.Find("Canvas UI/Lottery UI").GetComponent<LotteryController>();
            lottery.OnShowLottery();
            TestGame.Run(0.6);
            return lottery;
        }

        /// <summary>A tap above the bottom of the screen: left steps a list back, right forward.</summary>
        private static void Tap(float x)
        {
            EngineHost.Touch("down", x, 400);
            // Held for 0.1 s, then 0.7 s so the list step finishes before the next tap or read.
            TestGame.Run(0.1);
            EngineHost.Touch("up", x, 400);
            TestGame.Run(0.7);
        }

        private static void Press(Action press)
        {
            // 0.4 s before the action clears the click throttle, and 0.6 s after it lets the
            // panels finish fading.
            TestGame.Run(0.4);
            press();
            TestGame.Run(0.6);
        }

        private static SocialServerData Data()
        {
            return SocialServerInterface.Singleton().Data();
        }

        private static MainMenuController Menu()
        {
            return GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>();
        }

        private static ShopController Shop()
        {
            return GameObject.FindGameObjectWithTag("StoreUI").GetComponent<ShopController>();
        }

        private static string Text(string path)
        {
            // GetComponentInChildren also finds a label on a child object, such as a button's
            // text.
            return GameObject.Find(path).GetComponentInChildren<Text>().text;
        }

        private static CanvasGroup Group(string path)
        {
            return GameObject.Find(path).GetComponent<CanvasGroup>();
        }
    }
}
