using UnityEngine;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    public class ChooseGameController : MonoBehaviour
    {
        public void PressQuickPlay()
        {
            GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().PressPlayButton();
        }

        public void PressBack()
        {
            GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowMainMenu();
        }

        /// <summary>
        /// Flags the friend-host menu for the next main menu load, requests a custom game, then
        /// returns to the main menu and opens the friends overlay.
        /// </summary>
        public void PressFriendGame()
        {
            ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad = true;
            SocialServerInterface.Singleton().QueueStringToEntryPoint(new GetQuickGameRequest((int)SocialServerMessageId.RequestCustomGame).Serialize());
            GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().ShowMainMenu();
            GameObject.Find("Canvas UI/FriendLobby UI").GetComponent<FriendLobbyController>().ShowFriendsOverlayAfterEntry();
        }
    }
}
