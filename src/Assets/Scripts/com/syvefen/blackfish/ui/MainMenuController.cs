/*
 * Drives the main menu scene: it finds every menu panel once in Awake, keeps exactly the panel the
 * player picked visible, and shows or hides the preview ship that sits behind the panels. The
 * visibility of each panel is judged by its CanvasGroup alpha. Start picks between the new-user
 * login panel and the full menu, then reads one-shot flags on ApplicationConfig to show a message
 * or jump into a friend lobby, the friends list or a game. Button handlers call
 * DisableAllCanvasGroups before showing their own panel, and most of them first check that the
 * social server is connected. Update moves the camera toward its menu pose and handles the Escape
 * key.
 */
using System.Collections.Generic;

using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.ui;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{
	/// <summary>
	/// Must sit in the menu scene next to the tagged and named panel objects that Awake looks up,
	/// because every lookup result is used later without a null check.
	/// </summary>
	public class MainMenuController : MonoBehaviour
	{
        /// <summary>
        /// The camera eases toward this position whenever the full main menu is shown and the
        /// camera is not already there.
        /// </summary>
        private static readonly Vector3 MainCameraPosition       = new Vector3(0.0f, 0.8f, 1.3f);
        /// <summary>
        /// The target pitch is 15 degrees down, with no yaw or roll.
        /// </summary>
        private static readonly Quaternion MainCameraTargetRotation = Quaternion.Euler(15.0f, 0.0f, 0.0f);

        private CanvasGroup _mainMenuCanvasGroup;
        private CanvasGroup _storeCanvasGroup;
        private CanvasGroup _loginCanvasGroup;
        private CanvasGroup _friendsCanvasGroup;
        private CanvasGroup _leagueCanvasGroup;
        /// <summary>
        /// Hint on the Friends button. It is not in _allCanvasGroups, so ShowFriendGamesInfo and
        /// HideFriendGamesInfo drive its alpha directly.
        /// </summary>
        private CanvasGroup _friendsButtonInfo;
        private LeagueController _leagueController;
        private CanvasGroup _loadingGameCanvasGroup;
        private CanvasGroup _settingsCanvasGroup;
        private CanvasGroup _chatCanvasGroup;
        private CanvasGroup _friendLobbyCanvasGroup;
        private CanvasGroup _chooseGameTypeCanvasGroup;
        private FriendLobbyController _friendLobbyController;

        /// <summary>
        /// Holds every switchable panel so that DisableAllCanvasGroups can hide them all before one
        /// is shown.
        /// </summary>
        private List<CanvasGroup> _allCanvasGroups;

        private GameObject _previewShip;

        /// <summary>
        /// True for a returning player and false while a new user is being created. It decides
        /// between the full menu and the login panel, and whether the active-ship event is
        /// subscribed.
        /// </summary>
        private bool _loadFullMainMenu;

        /// <summary>
        /// Length of the camera ease in seconds, used by RotateCamera as the divisor that turns
        /// elapsed time into a 0 to 1 fraction.
        /// </summary>
        private int                 _cameraLerpTime     = 2;
        /// <summary>
        /// MinValue makes the elapsed time huge, so RotateCamera does nothing until LoadMainMenu
        /// stamps the current time.
        /// </summary>
        private System.DateTime     _cameraStartTime    = System.DateTime.MinValue;
        private Transform           _mainCamera;

        private MainMenuLoadingOverlay  _loadingOverlay;

        private Text _tipText;
        private Text _playerName;

        private IdleWaveSpawner _idleWaveSpawner;

        /// <summary>
        /// Title and text shared by every overlay shown when a button needs the social server and
        /// it is not connected.
        /// </summary>
        private string _noNetworkTitle = "No Connection";
        private string _noNetworkText = "Please try again";

        /// <summary>
        /// Awake must finish before Start, because Start and the panel-switching methods read the
        /// list and references gathered here. The ten groups added to the list are every panel that
        /// DisableAllCanvasGroups hides.
        /// </summary>
        public void Awake()
        {
            // Read once per scene load, so a change to CreateNewUser only takes effect the next
            // time this scene is loaded.
            _loadFullMainMenu                       = !ApplicationConfig.Singleton().CreateNewUser;

            _allCanvasGroups                        = new List<CanvasGroup>();
            _previewShip                            = GameObject.Find("ShipPreview");
            _mainCamera                             = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Transform>();
            _mainMenuCanvasGroup                    = GameObject.FindGameObjectWithTag("MainMenuUI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_mainMenuCanvasGroup);
            _storeCanvasGroup                       = GameObject.FindGameObjectWithTag("StoreUI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_storeCanvasGroup);
            _loginCanvasGroup                       = GameObject.FindGameObjectWithTag("CreateNewUserUI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_loginCanvasGroup);
            _friendsCanvasGroup                     = GameObject.Find("Canvas UI/Friends UI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_friendsCanvasGroup);
            _chooseGameTypeCanvasGroup              = GameObject.Find("Canvas UI/ChooseGameType UI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_chooseGameTypeCanvasGroup);
            _leagueCanvasGroup                      = GameObject.Find("Canvas UI/League UI").GetComponent<CanvasGroup>();
            // The league controller is taken from the same object as the league panel, so
            // PressRankingButton can call OnShow after showing it.
            _leagueController                       = _leagueCanvasGroup.GetComponent<LeagueController>();
            _allCanvasGroups.Add(_leagueCanvasGroup);
            _loadingGameCanvasGroup                 = GameObject.Find("Canvas UI/Loading UI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_loadingGameCanvasGroup);
            _settingsCanvasGroup                    = GameObject.Find("Canvas UI/Settings UI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_settingsCanvasGroup);
            _chatCanvasGroup                        = GameObject.Find("Canvas UI/Chat UI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_chatCanvasGroup);
            _friendLobbyController                  = GameObject.Find("Canvas UI/FriendLobby UI").GetComponent<FriendLobbyController>();
            _friendLobbyCanvasGroup                 = GameObject.Find("Canvas UI/FriendLobby UI").GetComponent<CanvasGroup>();
            _allCanvasGroups.Add(_friendLobbyCanvasGroup);
            _friendsButtonInfo                      = GameObject.Find("Canvas UI/Main Menu UI/Top Buttons Panel/Friends Button/Info").GetComponent<CanvasGroup>();

            _tipText                                = GameObject.Find("Canvas UI/Main Menu UI/TipBackground/Tip").GetComponent<Text>();
            _playerName                             = GameObject.Find("Canvas UI/Main Menu UI/PlayerName").GetComponent<Text>();

            // The overlay is a plain object, not a component, and it only backs ShowLoadingScreen
            // and HideLoadingScreen.
            _loadingOverlay                         = new MainMenuLoadingOverlay();

            GameObject updateGameObject = GameObject.Find("Canvas UI/Main Menu UI/Top Buttons Panel/Update Button");
            // The Update button is optional in the scene, so it is only toggled when it exists. It
            // is shown exactly when ApplicationConfig reports an update.
            if (updateGameObject)
            {
                updateGameObject.SetActive(ApplicationConfig.Singleton().updateAvailable);
            }

            // Subscribes only for the full menu with live social data. OnDestroy unsubscribes
            // under the same condition, so the handler is not left attached to the social data
            // after this object is gone.
            if (_loadFullMainMenu && SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
            {
                SocialServerInterface.Singleton().Data().OnChangeActiveShip += UpdateActiveShipMesh;
            }
        }

		/// <summary>
		/// Order matters here: the spawner must be found before the idle-wave step, and the
		/// starting panel must be shown before the message logic runs, because that logic may
		/// replace the panel with the friends list or a friend lobby.
		/// </summary>
		public void Start ()
        {
            GameObject idleWaveSpawner = GameObject.Find("Idle Wave Spawner");

            if(idleWaveSpawner)
            {
                _idleWaveSpawner = idleWaveSpawner.GetComponent<IdleWaveSpawner>();

            }
            CheckIfFirstTimeUserAndShowCorrectScene();

            HandleMessagesAndAutoChangeSceneLogic();

            ApplicationConfig appConfig = ApplicationConfig.Singleton();

            // The friends-online dropdown appears at most once per run. The flag is set before the
            // online count is checked, so a first visit with 0 friends online still uses up the
            // chance.
            if(_loadFullMainMenu && appConfig.ShownFriendsOnlineDropdown == false)
            {
                if(SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
                {
                    appConfig.ShownFriendsOnlineDropdown = true;

                    int numberOfFriendsOnline = SocialServerInterface.Singleton().Data().NumberOfFriendsOnline();
                    if (Application.loadedLevel == MenuScenes.MAIN_MENU && numberOfFriendsOnline > 0)
                    {
                        DropdownHelper.Singleton().ShowFriendsOnline(numberOfFriendsOnline, GameObject.Find("Canvas UI").transform);
                    }
                }
            }

            // The preview boat joins the idle wave on every load of the full menu.
            if (_loadFullMainMenu)
            {
                SetPreviewShipAsIdleWaveBoat();
            }
        }


        public void ShowLoadingScreen()
        {
            _loadingOverlay.ShowLoadingScreen();
        }

        public void HideLoadingScreen()
        {
            _loadingOverlay.HideLoadingScreen();
        }

        /// <summary>
        /// Mirrors the subscription in Awake and uses the same _loadFullMainMenu test, so an
        /// unsubscribe is only tried for a handler that could have been added.
        /// </summary>
        public void OnDestroy()
        {
            if (_loadFullMainMenu)
            {
                SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
                if (socialServerInterface != null && socialServerInterface.Data() != null)
                {
                    socialServerInterface.Data().OnChangeActiveShip -= UpdateActiveShipMesh;
                }
            }
        }

        /// <summary>
        /// Clears every pending auto-start and onboarding flag, and stops keeping the social
        /// connection alive. The message branches call it so that a shown error does not also start
        /// a game or open a lobby on a later menu load.
        /// </summary>
        private void ResetAutoStartGameVariables()
        {
            ApplicationConfig config = ApplicationConfig.Singleton();

            SocialServerModule.keepSocialConnectionAlive        = false;

            config.autoFriendPlayMenuAsGuestAtMainMenuLoad      = false;
            config.showFriendPlayHostMenuAtMainMenuLoad         = false;
            config.autoJoinGameServerAtMainMenuLoad             = false;
            config.displayDisconnectedMessage                   = false;
            config.StartGameOnboarding                          = false;
            config.StartPostLobbyOnboarding                     = false;
            config.ForceStartGameOnboarding                     = false;
        }

        /// <summary>
        /// Every panel is hidden first. Then only one of two paths runs: returning players get the
        /// full menu with the open sound, and new users get the create-user and login panel over
        /// the visible preview ship.
        /// </summary>
        private void CheckIfFirstTimeUserAndShowCorrectScene()
        {          
            DisableAllCanvasGroups();

            if (_loadFullMainMenu)
            {
                SoundPlayer.Play("UI/OpenGame");

                LoadMainMenu();
            }
            else
            {
                CanvasGroupUtils.ShowCanvasGroup(_loginCanvasGroup);

                GameObject createUserLoginGameObject = GameObject.Find("Canvas UI/CreateUser&Login UI");
                CreateUserLoginController createUserLoginController = createUserLoginGameObject.GetComponent<CreateUserLoginController>();
                createUserLoginController.OnShowCreateUserLoginScene();

                SetPreviewShipRendering(true);
            }
        }

        /// <summary>
        /// Returns right away for new users. Otherwise the else-if chain handles only the first set
        /// flag on each call, and any other set flags wait for a later call, such as the one in
        /// ShowMainMenu. The Force block at the end is independent of the chain and can run on the
        /// same call. Every branch of the chain also requires the loaded level to be the main menu.
        /// </summary>
        public void HandleMessagesAndAutoChangeSceneLogic()
        {
            if (!_loadFullMainMenu)
            {
                return;
            }

            ApplicationConfig config = ApplicationConfig.Singleton();

            if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.showWasKickedFromFriendGameAtMainMenuLoad)
            {
                config.showWasKickedFromFriendGameAtMainMenuLoad = false;

                ResetAutoStartGameVariables();

                CustomOverlay.ShowWithText("KICKED", "You were kicked from this game", GameObject.Find("Canvas UI").transform);
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.displayDisconnectedMessage)
            {
                config.displayDisconnectedMessage = false;

                ResetAutoStartGameVariables();

                CustomOverlay.ShowWithText("DISCONNECTED", "Lost connection with Server", GameObject.Find("Canvas UI").transform);
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.autoOpenFriendsMenuAtMainMenuLoad)
            {
                config.autoOpenFriendsMenuAtMainMenuLoad = false;

                ShowFriendsMenu();
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.showHostLeftAtMainMenuLoad)
            {
                config.showHostLeftAtMainMenuLoad = false;

                ResetAutoStartGameVariables();

                CustomOverlay.ShowWithText("HOST LEFT", "Party Host left the game", GameObject.Find("Canvas UI").transform);
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.suspendDisconnectedMessage)
            {
                config.suspendDisconnectedMessage = false;

                ResetAutoStartGameVariables();

                CustomOverlay.ShowWithText(
                                            "Disconnected",
                                            "App was suspended and became disconnected. Returning to main menu",
                                            GameObject.Find("Canvas UI").transform
                                            );
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.showGameIsFullAtMainMenuLoad)
            {
                config.showGameIsFullAtMainMenuLoad = false;

                ResetAutoStartGameVariables();

                CustomOverlay.ShowWithText("PARTY FULL", "Party is full, max 4 players per party", GameObject.Find("Canvas UI").transform);
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.showGameAlreadyStartedAtMainMenuLoad)
            {
                config.showGameAlreadyStartedAtMainMenuLoad = false;

                ResetAutoStartGameVariables();

                CustomOverlay.ShowWithText("GAME STARTED", "The Party has already started the game", GameObject.Find("Canvas UI").transform);
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.showGameUnavailableAtMainMenuLoad)
            {
                config.showGameUnavailableAtMainMenuLoad = false;

                ResetAutoStartGameVariables();

                CustomOverlay.ShowWithText("UNAVAILABLE", "The Party was unavailable, please try again", GameObject.Find("Canvas UI").transform);
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.autoFriendPlayMenuAsGuestAtMainMenuLoad)
            {
                // When the invite must be ignored because the inviter is offline or unknown, both
                // flags are cleared and the method returns early, which also skips the Force block
                // below.
                if (config.IgnoreFriendInviteIfInviterNotOnline)
                {
                    FriendData friendData = null;
                    if (SocialServerInterface.Singleton().Data() != null)
                    {
                        friendData = SocialServerInterface.Singleton().Data().GetFriendDataWithId(config.FriendGameInviterId);
                    }
                    if (friendData == null || friendData.OnlineState == PlayerState.Offline)
                    {
                        config.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
                        config.IgnoreFriendInviteIfInviterNotOnline = false;
                        return;
                    }
                }

                ShowFriendLobbyAsGuest();
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.showFriendPlayHostMenuAtMainMenuLoad)
            {
                // The host branch opens the lobby without clearing
                // showFriendPlayHostMenuAtMainMenuLoad.
                ShowFriendLobbyAsHost();

                // For custom games with a live game-server connection, the current session's
                // client lists are cleared and an administrator-rejoin message is sent.
                if (SocialServerInterface.Singleton().TargetGameType == GameTypes.CUSTOM)
                {
                    GameObject gameServerModuleGameObject = GameObject.Find("Shared Modules/Game Server Module");
                    if (gameServerModuleGameObject != null)
                    {
                        GameServerModule gameServerModule = gameServerModuleGameObject.GetComponent<GameServerModule>();
                        if (gameServerModule.IsConnected())
                        {
                            GameSession gameSession = gameServerModule.GetCurrentGameSession();
                            if (gameSession != null)
                            {
                                gameSession.ResetClientLists();
                            }
                            gameServerModule.SendStringToGameServer(GameServerMessageCreator.CreateBaseMessage((int)GameServerMessageId.AdministratorRejoin));
                        }
                    }
                }
            }
            else if (Application.loadedLevel == MenuScenes.MAIN_MENU && config.autoJoinGameServerAtMainMenuLoad)
            {
                config.autoJoinGameServerAtMainMenuLoad = false;

                // Not a tap: the Play press that loaded this scene may be under 300 ms old, and
                // PressPlayButton's double-tap guard would swallow this one.
                if (SocialServerInterface.Singleton().IsConnected())
                {
                    SocialServerInterface.Singleton().SendRequestGameMessage();
                    MoveToLoadingGame();
                }
                else
                {
                    PressPlayButton();
                }
            }

            // At most one of the three forced paths runs, checked in this order: onboarding, then
            // play, then the game scene for post-lobby or lottery.
            if (ApplicationConfig.Singleton().ForceStartGameOnboarding)
            {
                ApplicationConfig.Singleton().StartGameOnboarding = true;
                Application.LoadLevel(MenuScenes.ONBOARDING_GAME);
            }
            else if (ApplicationConfig.Singleton().ForceStartGame)
            {
                this.PressPlayButton();
            }
            else if (ApplicationConfig.Singleton().ForceStartPostLobby || ApplicationConfig.Singleton().ForceLottery)
            {
                Application.LoadLevel(MenuScenes.GAME_SCENE);
            }

        }

        public void ShowLotteryAfterGottenLeaguePrize()
        {
            Debug.Log("Move to lottery scene");
        }

        /// <summary>
        /// Shows the chat badge for any nonzero count and hides it at 0. Counts above 99 read
        /// "99+", so 150 shows "99+" and 42 shows "42".
        /// </summary>
        public void UpdateChatNotifications(int number)
        {
            if (number == 0)  // No notifications
            {
                CanvasGroupUtils.HideCanvasGroup(GameObject.Find("Canvas UI/FriendLobby UI/Chat Button/Notification").GetComponent<CanvasGroup>());
            }
            else
            {
                CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/FriendLobby UI/Chat Button/Notification").GetComponent<CanvasGroup>());

                if (number > 99)  // Do not show more than 99 notifications
                {
                    GameObject.Find("Canvas UI/FriendLobby UI/Chat Button/Notification/Text").GetComponent<Text>().text = "99+";
                }
                else
                {
                    GameObject.Find("Canvas UI/FriendLobby UI/Chat Button/Notification/Text").GetComponent<Text>().text = "" + number;
                }
            }
        }

        /// <summary>
        /// Same badge rule as UpdateChatNotifications but on the Friends button: 0 hides it, 100 or
        /// more shows "99+", and anything else shows the number.
        /// </summary>
        public void UpdateFriendNotifications(int number)
        {
            if (number == 0)  // No notifications
            {
                CanvasGroupUtils.HideCanvasGroup(GameObject.Find("Canvas UI/Main Menu UI/Top Buttons Panel/Friends Button/Notification").GetComponent<CanvasGroup>());
            }
            else
            {
                CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Main Menu UI/Top Buttons Panel/Friends Button/Notification").GetComponent<CanvasGroup>());

                if (number > 99)  // Do not show more than 99 notifications
                {
                    GameObject.Find("Canvas UI/Main Menu UI/Top Buttons Panel/Friends Button/Notification/Text").GetComponent<Text>().text = "99+";
                }
                else
                {
                    GameObject.Find("Canvas UI/Main Menu UI/Top Buttons Panel/Friends Button/Notification/Text").GetComponent<Text>().text = "" + number;
                }
            }
        }

        /// <summary>
        /// The hint shows only after more than 10 games, with an empty friends list and the
        /// "showedFriendNotification" pref unset or 0 (GetInt returns 0 for a missing key). So 11
        /// games and 0 friends shows it, while 10 games does not.
        /// </summary>
        private void ShowFriendGamesInfo()
        {
            SocialServerData socialServerData = SocialServerInterface.Singleton().Data();

            if (socialServerData.GetNumberOfGamesPlayed() > 10 &&
                PlayerPrefs.GetInt("showedFriendNotification") == 0 &&
                socialServerData.GetFriends().Count == 0)
            {
                _friendsButtonInfo.alpha = 1.0f;
            }
        }

        private void HideFriendGamesInfo()
        {
            if (Mathf.Approximately(_friendsButtonInfo.alpha, 1.0f))
            {
                _friendsButtonInfo.alpha = 0.0f;
            }
        }

		/// <summary>
		/// Runs every frame. The camera step runs on all platforms, and Escape is only read on
		/// Android and in the editor.
		/// </summary>
		public void Update ()
        {
            RotateCamera();

            if (Application.platform == RuntimePlatform.Android || Application.isEditor)
            {
                // GetKey is true on every frame the key is held. The AndroidButtonClickIsToFast
                // checks below decide whether this frame's press is acted on.
                if (Input.GetKey(KeyCode.Escape))
                {
                    bool isLeagueUIOpen = Mathf.Approximately(_leagueCanvasGroup.alpha, 1.0f);
                    bool isStoreUIOpen = Mathf.Approximately(_storeCanvasGroup.alpha, 1.0f);
                    bool isFriendsUIOpen = Mathf.Approximately(_friendsCanvasGroup.alpha, 1.0f);
                    bool isChatUIOpen = Mathf.Approximately(_chatCanvasGroup.alpha, 1.0f);
                    bool isChooseGameTypeUIOpen = Mathf.Approximately(_chooseGameTypeCanvasGroup.alpha, 1.0f);
                    bool isMainMenuOpen = Mathf.Approximately(_mainMenuCanvasGroup.alpha, 1.0f);

                    // Escape on a sub-panel goes back to the main menu. Escape on the main menu
                    // itself quits. On any other screen, such as the friend lobby or loading, it
                    // does nothing.
                    if (isLeagueUIOpen || isStoreUIOpen || isFriendsUIOpen || isChatUIOpen || isChooseGameTypeUIOpen)
                    {
                        if (ApplicationConfig.Singleton().AndroidButtonClickIsToFast())
                            return;

                        ShowMainMenu();
                    }
                    else if (isMainMenuOpen)
                    {
                        if (ApplicationConfig.Singleton().AndroidButtonClickIsToFast())
                            return;

                        Debug.Log("exit app");
                        
                        Application.Quit();
                    }
                }
            }
		}

        /// <summary>
        /// Bound to OnChangeActiveShip and also called directly when panels open. It copies the
        /// active ship mesh onto the preview ship. It sets the hat mesh and places the hat at the
        /// ship-specific spot when the hat id is above 0, and clears the hat mesh for 0 or less.
        /// </summary>
        private void UpdateActiveShipMesh()
        {
            int shipId = SocialServerInterface.Singleton().Data().GetActiveShipId();
            MeshFilter ownShipMeshFilter = _previewShip.GetComponentInChildren<MeshFilter>();

            if (ownShipMeshFilter != null)
            {
                ownShipMeshFilter.mesh = StoreConfig.Singleton().GetMeshForShipId(shipId);
            }
            else
            {
                Debug.LogWarning("Failed to find own ship in mainMenu");
            }

            int hatId = SocialServerInterface.Singleton().Data().GetActiveHatId();
            if (hatId > 0)
            {
                MeshFilter hatMeshFilter = _previewShip.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
                if (hatMeshFilter != null)
                {
                    hatMeshFilter.mesh = StoreConfig.Singleton().GetMeshForHatId(hatId);
                    hatMeshFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(shipId);
                }
                else
                {
                    Debug.LogWarning("Failed to find own hat in mainMenu");
                }
            }
            else
            {
                MeshFilter hatMeshFilter = _previewShip.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
                if (hatMeshFilter != null)
                {
                    hatMeshFilter.mesh = null;
                }
            }
        }

        /// <summary>
        /// Hides every listed panel, the preview ship renderers and the friends hint. Callers then
        /// show exactly one panel, which keeps one screen visible at a time.
        /// </summary>
        private void DisableAllCanvasGroups()
        {
            for (int i = 0; i < _allCanvasGroups.Count; i++)
            {
                CanvasGroupUtils.HideCanvasGroup(_allCanvasGroups[i]);
            }

            SetPreviewShipRendering(false);

            HideFriendGamesInfo();
        }

        /// <summary>
        /// Entry point of the Play button. It is throttled by ClickIsToFast, and when connected it
        /// requests a game before switching to the loading panel. When offline it only shows the
        /// no-connection overlay.
        /// </summary>
        public void PressPlayButton()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;

            SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
            if (socialServerInterface.IsConnected())
            {
                socialServerInterface.SendRequestGameMessage();
                MoveToLoadingGame();
            }
            else
            {
                CustomOverlay.ShowWithText(_noNetworkTitle, _noNetworkText, GameObject.Find("Canvas UI").transform);
            }
        }

        /// <summary>
        /// Shows the loading panel with the ship visible, then asks its LoadingGameController to
        /// change scene.
        /// </summary>
        public void MoveToLoadingGame()
        {
            DisableAllCanvasGroups();

            SetPreviewShipRendering(true);

            CanvasGroupUtils.ShowCanvasGroup(_loadingGameCanvasGroup);

            GameObject.Find("Canvas UI/Loading UI").GetComponent<LoadingGameController>().GoToScene();

            SoundPlayer.Play("UI/Button");
        }

        /// <summary>
        /// Sends a lottery request with an argument of 1 over the social connection, without a
        /// connection check.
        /// </summary>
        public void SendBuyLottery()
        {
            SocialServerInterface s = SocialServerInterface.Singleton();
            s.SendLotteryMessage(1);
        }

        /// <summary>
        /// Runs only within _cameraLerpTime seconds of _cameraStartTime and while the main menu is
        /// fully shown. Each frame it interpolates from the camera's current pose, not its pose at
        /// the start, by the elapsed fraction. With 2 seconds, at 1 second it covers half of the
        /// remaining distance, and at 2 seconds the fraction reaches 1 and the camera lands on the
        /// target.
        /// </summary>
        private void RotateCamera()
        {
            double cameraTotalSeconds = (System.DateTime.UtcNow - _cameraStartTime).TotalSeconds;
            if (cameraTotalSeconds <= _cameraLerpTime && Mathf.Approximately(_mainMenuCanvasGroup.alpha, 1.0f))
            {
                float lerpTime = (float) (cameraTotalSeconds / _cameraLerpTime);

                Vector3 cameraStartPosition = _mainCamera.transform.position;
                _mainCamera.transform.position = Vector3.Lerp(cameraStartPosition, MainCameraPosition, lerpTime);

                // The rotation is written through Camera.main, while the source rotation is read
                // from _mainCamera, the object tagged MainCamera.
                Camera.main.transform.rotation = Quaternion.Lerp(_mainCamera.transform.rotation, MainCameraTargetRotation, lerpTime);
            }
        }

        private void SetNewTip()
        {
            _tipText.text = ApplicationConfig.Singleton().GetRandomTipText();
        }

        private void UpdatePlayerName()
        {                                                     
            _playerName.text = SocialServerInterface.Singleton().Data().GetPlayerNameWithCode();
        }

        public void PlayBackSound()
        {
            SoundPlayer.Play("UI/Back");
        }

        /// <summary>
        /// Builds the full main menu. It leaves friend-lobby state, shows the menu panel, picks a
        /// new tip, refreshes the friend badge, ship, hat and player name, and may show the friends
        /// hint.
        /// </summary>
        public void LoadMainMenu()
        {
            if (SocialServerModule.keepSocialConnectionAlive)
            {
                SocialServerModule.keepSocialConnectionAlive = false;
            }

            _friendLobbyController.SetIsInFriendLobby(false);

            DisableAllCanvasGroups();

            CanvasGroupUtils.ShowCanvasGroup(_mainMenuCanvasGroup);

            ApplicationConfig config = ApplicationConfig.Singleton();

            SetNewTip();

            UpdateFriendNotifications(ApplicationConfig.Singleton().unreadFriendNotificaions);

            UpdateActiveShipMesh();


            SetPreviewShipRendering(true);

            // Vector3.Equals compares components exactly. The camera ease starts only when the
            // camera is off target and no friend lobby is about to open, so a pending lobby jump
            // does not start a camera move.
            if (!_mainCamera.transform.position.Equals(MainMenuController.MainCameraPosition) &&
                config.autoFriendPlayMenuAsGuestAtMainMenuLoad == false &&
                config.showFriendPlayHostMenuAtMainMenuLoad == false)
            {
                _cameraStartTime = System.DateTime.UtcNow;
            }

            UpdatePlayerName();

            ShowFriendGamesInfo();
        }

        /// <summary>
        /// The throttled return path from sub-panels. After rebuilding the menu it runs the message
        /// logic again, so flags left over from an earlier call are handled now, and it puts the
        /// preview ship back into the idle wave.
        /// </summary>
        public void ShowMainMenu()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;

            LoadMainMenu();

            HandleMessagesAndAutoChangeSceneLogic();

            SetPreviewShipAsIdleWaveBoat();
        }

        /// <summary>
        /// Hands a one-item list holding only the preview ship to the spawner. It is skipped when
        /// the scene has no spawner.
        /// </summary>
        private void SetPreviewShipAsIdleWaveBoat()
        {
            if(_idleWaveSpawner)
            {
                List<GameObject> idleWaveBoats = new List<GameObject>();

                idleWaveBoats.Add(_previewShip);

                _idleWaveSpawner.SetBoatsToIdleWave(idleWaveBoats);
            }

        }

        /// <summary>
        /// Differs from ShowFriendLobbyAsHost only in the status text and the false passed to
        /// SetUpGUI. The chat badge is reset to hidden on entry.
        /// </summary>
        public void ShowFriendLobbyAsGuest()
        {
            DisableAllCanvasGroups();

            this.UpdateChatNotifications(0);

            CanvasGroupUtils.ShowCanvasGroup(_friendLobbyCanvasGroup);

            _friendLobbyController.UpdateInfoText("WAITING FOR HOST TO START");

            UpdateActiveShipMesh();

            SetPreviewShipRendering(true);

            _friendLobbyController.SetUpGUI(false);

            _friendLobbyController.SetIsInFriendLobby(true);
        }

        public void ShowFriendLobbyAsHost()
        {
            DisableAllCanvasGroups();

            this.UpdateChatNotifications(0);

            CanvasGroupUtils.ShowCanvasGroup(_friendLobbyCanvasGroup);

            _friendLobbyController.UpdateInfoText("HOSTING GAME");

            UpdateActiveShipMesh();

            SetPreviewShipRendering(true);

            _friendLobbyController.SetUpGUI(true);

            _friendLobbyController.SetIsInFriendLobby(true);
        }

        /// <summary>
        /// Toggles every MeshRenderer under the preview ship, hat included. It does nothing when no
        /// ShipPreview object was found.
        /// </summary>
        private void SetPreviewShipRendering(bool isEnabled)
        {
            if(_previewShip)
            {
                MeshRenderer[] meshRenderers = _previewShip.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].enabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Opening chat marks all chat messages as read, both in ApplicationConfig and on the
        /// badge.
        /// </summary>
        public void PressChatButton()
        {
            DisableAllCanvasGroups();

            ApplicationConfig.Singleton().unreadChatMessagesNotificaions = 0;

            UpdateChatNotifications(0);

            CanvasGroupUtils.ShowCanvasGroup(_chatCanvasGroup);

            SoundPlayer.Play("UI/Button");
        }

        /// <summary>
        /// Closes chat back into the friend lobby, not the main menu, and redraws the lobby's
        /// player ships.
        /// </summary>
        public void HideChatButton()
        {
            DisableAllCanvasGroups();

            ApplicationConfig.Singleton().unreadChatMessagesNotificaions = 0;

            UpdateChatNotifications(0);

            CanvasGroupUtils.HideCanvasGroup(_chatCanvasGroup);

            CanvasGroupUtils.ShowCanvasGroup(_friendLobbyCanvasGroup);

            _friendLobbyController.ShowPlayerShips();

            SetPreviewShipRendering(true);

            SoundPlayer.Play("UI/Button");
        }

        public void PressShopButton()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;

            if (SocialServerInterface.Singleton().IsConnected())
            {
                DisableAllCanvasGroups();

                CanvasGroupUtils.ShowCanvasGroup(_storeCanvasGroup);

                SoundPlayer.Play("UI/Button");
            }
            else
            {
                CustomOverlay.ShowWithText(_noNetworkTitle, _noNetworkText, GameObject.Find("Canvas UI").transform);
            }
        }

        public void PressChooseGameType()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;

            if (SocialServerInterface.Singleton().IsConnected())
            {
                DisableAllCanvasGroups();

                CanvasGroupUtils.ShowCanvasGroup(_chooseGameTypeCanvasGroup);

                SoundPlayer.Play("UI/Button");
            }
            else
            {
                CustomOverlay.ShowWithText(_noNetworkTitle, _noNetworkText, GameObject.Find("Canvas UI").transform);
            }
        }

        /// <summary>
        /// Opens the platform's store page for the app on Android or iOS. On other platforms it
        /// only plays the click sound.
        /// </summary>
        public void PressUpdateButton()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;

            SoundPlayer.Play("UI/Button");

            if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL("market://details?id=com.syvefen.blackfish");
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Application.OpenURL("https://itunes.apple.com/us/app/ship-rekt-multiplayer-game/id1050904480?l=nb&ls=1&mt=8");
            }
        }

        public void PressSettingsButton()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;
            // Also ignores presses in the first half second after the scene loads, in addition to
            // the shared click throttle.
            if (Time.timeSinceLevelLoad < 0.5f)
                return;
            if (SocialServerInterface.Singleton().IsConnected())
            {
                DisableAllCanvasGroups();

                SoundPlayer.Play("UI/Button");

                CanvasGroupUtils.ShowCanvasGroup(_settingsCanvasGroup);
            }
            else
            {
                CustomOverlay.ShowWithText(_noNetworkTitle, _noNetworkText, GameObject.Find("Canvas UI").transform);
            }
        }

        public void PressFriendsButton()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;

            ShowFriendsMenu();
        }

        /// <summary>
        /// Has no click throttle, so that HandleMessagesAndAutoChangeSceneLogic can open the
        /// friends list without the call being swallowed. PressFriendsButton adds the throttle for
        /// taps.
        /// </summary>
        public void ShowFriendsMenu()
        {
            if (SocialServerInterface.Singleton().IsConnected())
            {
                DisableAllCanvasGroups();

                CanvasGroupUtils.ShowCanvasGroup(_friendsCanvasGroup);

                SoundPlayer.Play("UI/Button");

                FriendsController friendsController = _friendsCanvasGroup.GetComponent<FriendsController>();
                if (friendsController)
                {
                    friendsController.ShowFriendsList();
                }
                else
                {
                    Debug.Log("Could not find friends controller");
                }
            }
            else
            {
                CustomOverlay.ShowWithText(_noNetworkTitle, _noNetworkText, GameObject.Find("Canvas UI").transform);
            }
        }

        /// <summary>
        /// Returns to the friend lobby when the player is in one, otherwise to the main menu. The
        /// main-menu path refreshes the badge and the ship, but unlike LoadMainMenu it does not
        /// restart the camera ease or change the tip.
        /// </summary>
        public void HideFriendsMenu()
        {
            DisableAllCanvasGroups();

            SetPreviewShipRendering(true);

            if(_friendLobbyController.isInFriendLobby())
            {
                CanvasGroupUtils.ShowCanvasGroup(_friendLobbyCanvasGroup);

                _friendLobbyController.ShowPlayerShips();
            }
            else
            {
                CanvasGroupUtils.ShowCanvasGroup(_mainMenuCanvasGroup);

                UpdateFriendNotifications(ApplicationConfig.Singleton().unreadFriendNotificaions);

                UpdateActiveShipMesh();
            }


        }

        /// <summary>
        /// Shows the league panel, then calls OnShow on its controller once the panel is visible.
        /// </summary>
        public void PressRankingButton()
        {
            if (ApplicationConfig.Singleton().ClickIsToFast())
                return;

            if (SocialServerInterface.Singleton().IsConnected())
            {
                SoundPlayer.Play("UI/Button");

                DisableAllCanvasGroups();

                CanvasGroupUtils.ShowCanvasGroup(_leagueCanvasGroup);
                _leagueController.OnShow();
            }
            else
            {
                CustomOverlay.ShowWithText(_noNetworkTitle, _noNetworkText, GameObject.Find("Canvas UI").transform);
            }
        }
	}
}
