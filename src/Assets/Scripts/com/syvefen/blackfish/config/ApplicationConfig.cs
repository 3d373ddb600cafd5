/*
 * Process-wide configuration and session state held in one lazily created instance. The private
 * constructor runs test-build overrides, fills the loading-screen tip list and writes missing
 * PlayerPrefs defaults, in that order, before any caller gets the object. Other code mutates its
 * public flags to pass requests between screens, as Notifications does when a push arrives. It
 * also provides click debouncing with a fixed 300 ms window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.config
{

    internal class ApplicationConfig
    {
        /// <summary>
        /// Returned by GetMinBuild, which BlackfishAnalytics uses in its crash-reporting build
        /// label.
        /// </summary>
        const int _minBuild = 23;
        const string _fullAppVersion = "1.1.3";
        public const int LOADING_SCENE = 0;
        public const int MAIN_MENU_SCENE = 1;
        public const int INGAME_SCENE = 2;

        public const float SERVER_TIMEOUT = 8;

        /// <summary>
        /// Created on the first Singleton() call and reused afterwards, so every caller reads and
        /// writes the same flags.
        /// </summary>
        private static ApplicationConfig singletonInstance;

        public bool updateAvailable;

        /// <summary>
        /// Readonly and not assigned in the constructor, so it keeps this value for the object's
        /// life; IsATestBuild and RunTestCode both read it.
        /// </summary>
        private readonly bool _isATestBuild = false;
        public bool CreateNewUser = false;
        public bool FirstTimeUser = true;
        public bool StartGameOnboarding = false;
        public bool StartPostLobbyOnboarding = false;
        public bool ForceStartGameOnboarding = false;
        public bool ForceStartPostLobby = false;
        public bool ForceLottery = false;
        public bool ForceStartGame = false;

        public bool LogIAP = false;

        public bool LogNetwork = false;
        public bool LogGameNetwork = false;

        public bool autoJoinGameServerAtMainMenuLoad = false;
        public bool autoOpenFriendsMenuAtMainMenuLoad = false;
        public bool autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
        public bool showWasKickedFromFriendGameAtMainMenuLoad = false;
        public bool showFriendPlayHostMenuAtMainMenuLoad = false;
        public bool showHostLeftAtMainMenuLoad = false;
        public bool showGameIsFullAtMainMenuLoad = false;
        public bool showGameAlreadyStartedAtMainMenuLoad = false;
        public bool showGameUnavailableAtMainMenuLoad = false;
        public bool displayDisconnectedMessage = false;
        public bool suspendDisconnectedMessage = false;
        public long FriendGameSessionId;
        public bool IgnoreFriendInviteIfInviterNotOnline = false;
        public string FriendGameInviterId = null;
        public string FriendGameServerAdress = null;

        /// <summary>
        /// Eight prize values, indexed from 0 to 7.
        /// </summary>
        public int[] TrophyPrizes = new int[] { 5, 6, 8, 10, 12, 14, 16, 20 };
        public int unreadFriendNotificaions = 0;
        public int unreadChatMessagesNotificaions = 0;

        /// <summary>
        /// Starts at DateTime.MinValue, so the very first ClickIsToFast call is always accepted.
        /// </summary>
        private DateTime _lastClickDateTime;
        private DateTime _lastAndroidBackButtonClickDateTime;
        public string PushToken;
        public bool ShownFriendsOnlineDropdown = false;

        private List<string> _tipList = new List<string>();

        public static UnityEngine.Color BlackfishOrange = new Color(0.584f, 0.322f, 0);
        public static UnityEngine.Color LightGrey = new Color(0.75f, 0.75f, 0.75f);

        public static UnityEngine.Vector3 MainMenuPreviewCameraPosition = new Vector3(1.66f, 1.1f, 2.11f);
        public static UnityEngine.Vector3 IngamePreviewCameraPosition = new Vector3(1.45f, 0.87f, -3.68f);

        public GraphicsSetting GraphicSettings;

        /// <summary>
        /// Field initializers have already run when this body starts, so RunTestCode's assignments
        /// override them. Defaults are written last so GraphicSettings can be read back from
        /// PlayerPrefs.
        /// </summary>
        private ApplicationConfig()
        {
            RunTestCode();
            AddTipsToList();

            SetDefaultSettingValuesIfNotSet();

        }

        public static ApplicationConfig Singleton()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new ApplicationConfig();
            }
            return singletonInstance;
        }

        public int GetMinBuild()
        {
            return _minBuild;
        }

        public string GetFullAppVersion()
        {
            return _fullAppVersion;
        }

        public bool IsATestBuild()
        {
            return _isATestBuild;
        }

        public string GetRandomTipText()
        {
            // Random.Range with int arguments excludes the upper bound, so tipIndex is always between 0
            // and Count - 1. The list always holds 13 tips after construction.
            var tipIndex = UnityEngine.Random.Range(0, _tipList.Count);
            return _tipList[tipIndex].ToUpper();
        }

        private void DidClick()
        {
            _lastClickDateTime = DateTime.Now;
        }

        /// <summary>
        /// Rejected clicks do not move the timestamp, so the window is measured from the last
        /// accepted click. Example: accepted at 0 ms, a click at 200 ms returns true, and a click
        /// at 310 ms returns false and becomes the new reference.
        /// </summary>
        public bool ClickIsToFast()
        {

            if (DateTime.Now < _lastClickDateTime.AddMilliseconds(300))
            {
                return true;
            }

            DidClick();
            return false;
        }

        private void DidAndroidButtonClick()
        {
            _lastAndroidBackButtonClickDateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Same 300 ms rule as ClickIsToFast, with its own timestamp so back-button presses and
        /// ordinary clicks do not block each other.
        /// </summary>
        public bool AndroidButtonClickIsToFast()
        {

            if (DateTime.UtcNow < _lastAndroidBackButtonClickDateTime.AddMilliseconds(300))
            {
                return true;
            }

            DidAndroidButtonClick();
            return false;
        }

        /// <summary>
        /// Only keys that are absent are written, so values the player changed survive restarts.
        /// GraphicSettings is read back from the "graphics" key.
        /// </summary>
        public void SetDefaultSettingValuesIfNotSet()
        {
            if (!PlayerPrefs.HasKey("graphics"))
            {
                PlayerPrefs.SetInt("graphics", (int)GraphicsSetting.Medium);
            }
            // On a first run this reads back the Medium value just written. Any stored int is cast
            // to the enum, even one that is not a named member.
            GraphicSettings = (GraphicsSetting)PlayerPrefs.GetInt("graphics");

            if (!PlayerPrefs.HasKey("chat"))
            {
                PlayerPrefs.SetInt("chat", 1);
            }

            if (!PlayerPrefs.HasKey("sound"))
            {
                PlayerPrefs.SetInt("sound", 1);
            }

            if (!PlayerPrefs.HasKey("notifications"))
            {
                PlayerPrefs.SetInt("notifications", 1);
            }

            if (!PlayerPrefs.HasKey("showedFriendNotification"))
            {
                PlayerPrefs.SetInt("showedFriendNotification", 0);
            }
        }

        private void RunTestCode()
        {
            if (_isATestBuild)
            {
                Debug.LogError("WARNING: TEST BUILD, DO NOT UPLOAD");
                LogIAP = false;
                LogNetwork = true;
                LogGameNetwork = false;
            }
        }


        void AddTipsToList()
        {
            // Rebuilt from scratch, so calling this again does not duplicate entries.
            _tipList = new List<string>();
            _tipList.Add("You get more cannons when you sink other boats");
            _tipList.Add("You can buy new boats after a game if you have 100 coins or more");
            _tipList.Add("You get trophies for hitting and sinking boats");
            _tipList.Add("You can get new colors for your shots, with higher prestige");
            _tipList.Add("Remember to dodge shots");
            _tipList.Add("You can play with up to 3 friends");
            _tipList.Add("You can get unique boats in the Pirate League");
            _tipList.Add("There are 3 daily challenges");
            _tipList.Add("There is no shame in turning back, when you have 1 heart left");
            _tipList.Add("A lot of boats were sunk in the making of this game");
            _tipList.Add("Did you know that whales can catch fire?");
            _tipList.Add("Oil rigs do some mean barrel rolls...");
            _tipList.Add("You can get hats for your boats");
        }
    }
}
