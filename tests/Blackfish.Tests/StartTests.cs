/*
 * Boots a new device with a fresh PlayerPrefs file and waits until it is synced with the server.
 * It then checks the generated name and that play starts in the tutorial scene. Booting again from
 * the same file must go to the main menu with the same player id and shown name.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewDeviceRegistersAuthenticatesAndIsRememberedOnTheNextStart()
        {
            string prefs = TestGame.Boot();
            Assert.True(TestGame.RunUntil(() => SocialServerInterface.Singleton().IsSyncedWithServer()));
            string playerId = SocialServerInterface.Singleton().GetPlayerId();
            string name = SocialServerInterface.Singleton().Data().GetPlayerNameWithCode();
            Assert.StartsWith("LandCrab", name);
            // A new account is sent to the tutorial game.
            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 2));

            // Reusing the returned prefs file makes this the same device starting again; level 1
            // is the main menu.
            TestGame.Boot(prefs);
            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 1));
            TestGame.Run(0.5);
            Assert.Equal(playerId, SocialServerInterface.Singleton().GetPlayerId());
            Assert.Equal(name, GameObject.Find("Canvas UI/Main Menu UI/PlayerName").GetComponent<Text>().text);
        }
    }
}
