/*
 * Checks the shipped store and awards configuration through the StoreConfig and AwardsConfig
 * singletons. It asserts concrete values for known ids and the structural rules that other game
 * code leans on: id ranges, league boundaries, and the link between league prizes and store items.
 */
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Xunit;

namespace Blackfish.Tests
{
    // The shipped Config/storeConfig.json and Config/awards.json, read through the game's own loaders.
    public class ConfigTests
    {
        /// <summary>
        /// Ship 1009 and hat 2002 are read through the same StoreConfig: the ship getters and the
        /// hat getters are keyed by product id, and ProductIsAShip tells the two id ranges apart.
        /// </summary>
        [Fact]
        public void StoreConfigAnswersForShipsAndHats()
        {
            StoreConfig store = StoreConfig.Singleton();

            Assert.True(store.ProductIsAShip(1009));
            Assert.Equal("Patrol Boat", store.GetShipTitle(1009));
            Assert.Equal(1, store.GetShipTier(1009));
            Assert.Equal(1, store.GetShipAmmoType(1009));
            Assert.Equal(0.5f, store.GetShipHatPosition(1009).y);
            Assert.True(store.IsPreOwnedProduct(1000));
            Assert.True(store.IsWeeklyPrize(1013));
            Assert.True(store.IsInVersion(1001));
            // An unknown ship borrows ship 1009's mesh.
            Assert.Same(store.GetMeshForShipId(1009), store.GetMeshForShipId(4242));

            Assert.False(store.ProductIsAShip(2002));
            Assert.Equal("Tricorne", store.GetHatTitle(2002));
            Assert.NotNull(store.GetMeshForHatId(2002));
            // Id 0 is accepted by IsPreOwnedProduct and answers true, like ship 1000, while a shop
            // hat such as 2002 is not pre-owned.
            Assert.True(store.IsPreOwnedProduct(0));
            Assert.False(store.IsPreOwnedProduct(2002));
        }

        [Fact]
        public void StoreIdsAreContiguousForTheStoreSkus()
        {
            StoreConfig store = StoreConfig.Singleton();
            // The shop pins 1000 before 1009, so 1000 must come first.
            Assert.Equal(1000, new List<int>(store.ships.Keys)[0]);
            // Ship ids run from 1000 with no gaps, so with say 10 ships the loop checks 1001
            // through 1009 (1000 was checked above).
            for (int i = 1; i <= store.GetNumberOfShips() - 1; i++)
            {
                Assert.True(store.ProductIsAShip(1000 + i));
            }
            // Hats start at 2001 rather than 2000, so with say 5 hats the keys 2001 to 2005 must
            // all be present.
            for (int i = 1; i <= store.GetNumberOfHats(); i++)
            {
                Assert.True(store.Hats.ContainsKey(2000 + i));
            }
        }

        [Fact]
        public void AwardsConfigAnswersForChallengesAndLeagues()
        {
            AwardsConfig awards = AwardsConfig.Singleton();

            Assert.Equal("Sharpshooter", awards.GetAwardTitle(1));
            Assert.Equal("Sink 5 boats", awards.GetAwardDescription(1));
            Assert.Equal(5, awards.GetAwardGoal(1));
            Assert.Equal(50, awards.GetAwardSoftCurrencyPrize(1));
            // An unknown award id yields the literal text "Not found" rather than null or an
            // exception.
            Assert.Equal("Not found", awards.GetAwardDescription(-1000));

            // Wood spans 0 to 100 and Bronze starts at 100, so one league's ceiling is the next
            // league's floor.
            Assert.Equal(100, awards.GetNextLeagueRatingRequired(League.Wood));
            Assert.Equal(0, awards.GetCurrentLeagueRatingRequired(League.Wood));
            Assert.Equal(100, awards.GetCurrentLeagueRatingRequired(League.Bronze));
            // Each league's floor lies below its ceiling, so the post-game bar never divides by zero.
            foreach (League league in new[] { League.Diamond, League.Gold, League.Silver, League.Bronze, League.Wood })
            {
                Assert.True(awards.GetNextLeagueRatingRequired(league) > awards.GetCurrentLeagueRatingRequired(league));
            }

            // The first prize of Elite's first prize group is an ITEM whose ItemId must also be a
            // weekly prize in the store config, which ties the two files together.
            LeaguePrize elitePrize = awards.GetLeaguePrizes(League.Elite)[0][0];
            Assert.Equal("ITEM", elitePrize.Type);
            Assert.True(StoreConfig.Singleton().IsWeeklyPrize(elitePrize.ItemId));
            // Bronze has exactly three prize groups.
            Assert.Equal(3, awards.GetLeaguePrizes(League.Bronze).Count);
        }
    }
}
