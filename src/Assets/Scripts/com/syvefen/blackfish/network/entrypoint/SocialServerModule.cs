/*
 * Runs the client side of the social entry-point server as a Unity component. Awake picks the
 * target hosts, attaches an HTTP socket component and registers one handler per incoming message
 * id with SocialServerMessageParser, while Update pumps the SocialServerInterface singleton every
 * frame. Initialize starts the flow by connecting when a player id and token are stored. The
 * server's challenge then leads to either a forced-update prompt or an authenticate message, and
 * the authentication reply sends the player to onboarding, the main menu or the first-time scene.
 * The other handlers cast each message to its response type, write results into the interface's
 * data store, refresh whatever UI controller is found in the loaded scene, or forward to optional
 * league callbacks.
 */
using Assets.Scripts.com.syvefen.blackfish.analytics;
using Assets.Scripts.com.syvefen.blackfish.config;
using System;
using System.Collections;
using UnityEngine;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.league;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.error;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.network.socket;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    public class SocialServerModule : MonoBehaviour
    {
        /// <summary>
        /// Host names for the socket connection. Awake picks the production or development pair
        /// based on the test-build flag before any inspector override is applied.
        /// </summary>
        private const String PROD_ENTRYPOINT_ADDRESS = "entrypoint.game.example";
        private const String DEV_ENTRYPOINT_ADDRESS = "entrypoint-dev.game.example";
        /// <summary>
        /// POST endpoints, chosen in the same way as the socket hosts and always assigned together
        /// with them, so both targets point at the same environment unless overridden.
        /// </summary>
        private const String PROD_ENTRYPOINT_POST_ADDRESS = "https://entrypoint.game.example:6389";
        private const String DEV_ENTRYPOINT_POST_ADDRESS = "https://entrypoint-dev.game.example:6389";
        /// <summary>
        /// Socket port. Awake applies it whichever host is chosen, including an overridden one.
        /// </summary>
        private const int ENTRYPOINT_PORT = 6689;

        /// <summary>
        /// Looked up by scene path in Awake. The game-server handlers call Connect on it once a
        /// game server address has been stored on the interface.
        /// </summary>
        private GameServerModule _gameServerModule;

        /// <summary>
        /// Inspector switch. When true, both overridden fields replace the chosen addresses
        /// unconditionally, even if one of them is left empty.
        /// </summary>
        [SerializeField]
        private bool _overrideEntryPointAddress = false;

        [SerializeField]
        private String _overriddenAddress = String.Empty;

        [SerializeField]
        private String _overriddenPOSTAddress = String.Empty;

        /// <summary>
        /// Handle of the pending delayed disconnect started on pause, kept so that resuming can
        /// stop it before it fires.
        /// </summary>
        private Coroutine _disconnectCoroutine;

        /// <summary>
        /// Static and public, so other code can set it. When true, pausing or resuming sends a
        /// heartbeat instead of scheduling a disconnect or reconnecting.
        /// </summary>
        public static bool keepSocialConnectionAlive = false;

        /// <summary>
        /// Starts at MaxValue, meaning no deadline. Initialize sets it 8 seconds ahead, and both
        /// the challenge handler and Update put it back to MaxValue.
        /// </summary>
        private DateTime _firstConnectionTimeout = DateTime.MaxValue;

        public void Awake()
        {
            // The test-build check runs before address selection, so a test build logs a warning
            // and then targets the development hosts.
            if (ApplicationConfig.Singleton().IsATestBuild())
                Debug.Log("WARNING: This is a test build, do not ship with flag on!");

            // Throws if the named object is absent from the scene, because GetComponent is called
            // on the result of Find without a check.
            _gameServerModule = GameObject.Find("Shared Modules/Game Server Module").GetComponent<GameServerModule>();

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();

            if (ApplicationConfig.Singleton().IsATestBuild())
            {
                entrypointConnection.TargetAddress = DEV_ENTRYPOINT_ADDRESS;
                entrypointConnection.TargetPOSTAddress = DEV_ENTRYPOINT_POST_ADDRESS;
            }

            else
            {
                entrypointConnection.TargetAddress = PROD_ENTRYPOINT_ADDRESS; // live
                entrypointConnection.TargetPOSTAddress = PROD_ENTRYPOINT_POST_ADDRESS; // live
            }

            // The override runs after the environment choice, so it wins over both the test and
            // production addresses.
            if (_overrideEntryPointAddress)
            {
                entrypointConnection.TargetAddress = _overriddenAddress;
                entrypointConnection.TargetPOSTAddress = _overriddenPOSTAddress;
            }

            // The socket component is added to this GameObject, so its lifetime follows this
            // module's object.
            entrypointConnection.SetHTTPComponentReference(gameObject.AddComponent<DirtyHTTPSocket>());
            entrypointConnection.TargetPort = ENTRYPOINT_PORT;

            // Both registrations happen in Awake, before Initialize can connect, so handlers are
            // in place before the first reply can arrive.
            RegisterSocialServerMessageEvents();
            RegisterSecureSocialServerMessageEvents();
        }

        /// <summary>
        /// Maps each incoming message id to its handler. Ids bound to IgnoreResponse are accepted
        /// and dropped with no action.
        /// </summary>
        private void RegisterSocialServerMessageEvents()
        {
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_CHALLENGE, OnReceiveServerChallenge);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_AUTHENTICATION, OnReceiveAuthentication);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_GAME_SERVER, OnReceiveGetGameServerResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_CUSTOM_GAME_SERVER, OnReceiveGetCustomGameServerResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_SENDING_AD_SUCCESS, OnReceiveSeenVideoResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_ANNOUNCEMENT, IgnoreResponse);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_ACHIEVEMENT_UPDATE, OnReceiveAchievementUpdateResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_CLAIM_DAILY_CHALLENGE, OnReceiveClaimDailyChallengeResponse);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_SUSPEND, IgnoreResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_FORCE_UPDATE_APP, IgnoreResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_PLAYER_SEARCH, OnReceivePlayerSearch);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_REQUEST_FRIEND, OnReceiveFriendRequest);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_REQUESTIN_FRIEND, OnReceiveAcceptedFriend);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_OTHER_REQUESTED_USER, OnReceiveOtherAcceptedYouAsFriend);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_DELETED_FRIEND, OnReceiveDeletedFriend);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_PLAY_WITH_FRIEND, IgnoreResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_EXIT_FRIENDLOBBY, IgnoreResponse);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_RECEIVE_GAME_INVITE, OnReceiveGameInvite);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_READY_FOR_FRIEND_GAME, IgnoreResponse);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_ONLINE_FRIENDS_STATES, OnReceiveGetOnlineFriends);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_SET_PLAYER_STATE, OnReceiveSetPlayerState);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_HEARTBEAT, IgnoreResponse);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_NEW_LEAGUE_STATE, OnReceiveNewLeagueState);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_MY_LEAGUE, OnReceiveGetMyLeague);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GOT_LEAGUE_PRIZES, OnReceiveGotLeaguePrizes);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_RANKED_PLAYER_DETAILS, OnReceiveRankedPlayerDetails);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_TOP_10, OnReceiveGetEliteLeague);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_FRIEND_LEAGUE, OnReceiveGetFriendLeague);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_FRIEND_LEAGUE_DETAILS, OnReceiveFriendLeagueDetails);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_HALL_OF_FAME, OnReceiveGetHallOfFame);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GET_HALL_OF_FAME_DETAILS, OnReceiveHallOfFameDetails);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_GO_TO_TOP_PLAYER, OnReceiveGetTopPlayer);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_SIP_MILESTONE, IgnoreResponse);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_COM_EARN_COINS, OnReceiveEarnCoinsResponse);

            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_SHOW_APPSTORE_RATE_PAGE, IgnoreResponse);
            SocialServerMessageParser.RegisterMessageEvent(OutgoingMessage.MSG_CST_GO_TO_LEAGUE_MODE, IgnoreResponse);
        }

        /// <summary>
        /// Purchase replies go through a separate registration call on the parser, apart from the
        /// ordinary message table.
        /// </summary>
        private void RegisterSecureSocialServerMessageEvents()
        {
            SocialServerMessageParser.RegisterSecureMessageEvent(OutgoingMessage.MSG_COM_PURCHASE_IOS, OnReceiveIAPItemIOSResponse);
            SocialServerMessageParser.RegisterSecureMessageEvent(OutgoingMessage.MSG_COM_PURCHASE_ANDROID, OnReceiveIAPItemAndroidResponse);
        }

        /// <summary>
        /// Entry point for the session. With stored credentials it connects and waits for the
        /// server challenge; without them it flags a new user and goes to the first-time scene
        /// without opening any connection.
        /// </summary>
        public void Initialize()
        {
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();

            if (HasStoredAuthenticationToken())
            {
                ApplicationConfig.Singleton().FirstTimeUser = false;

                // Eight-second deadline measured from this call. It is cleared when a challenge
                // arrives or when Update sees that it has passed on the loading screen.
                _firstConnectionTimeout = DateTime.UtcNow.AddSeconds(8);
                entrypointConnection.Connect();
            }
            else
            {
                ApplicationConfig.Singleton().CreateNewUser = true;
                Application.LoadLevel(MenuScenes.FIRST_TIME_SCENE);
            }
        }

        /// <summary>
        /// Marks the connection as not synced before disconnecting, the same order the delayed
        /// disconnect uses.
        /// </summary>
        void OnApplicationQuit()
        {
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            entrypointConnection.NotSyncedWithServer();
            entrypointConnection.Disconnect();
        }

        /// <summary>
        /// Unity calls this with true on pause and false on resume. Nothing happens until the
        /// interface reports that a valid session has existed, which OnReceiveAuthentication sets
        /// on success.
        /// </summary>
        private void OnApplicationPause(bool applicationIsPaused)
        {
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();

            if (!entrypointConnection.HasHadAValidSession())
                return;

            if (!keepSocialConnectionAlive)
            {
                if (applicationIsPaused)
                {
                    // The 15-second delay means a short trip out of the app keeps the socket open;
                    // resuming within that window cancels the disconnect.
                    _disconnectCoroutine = StartCoroutine(DisconnectAfterSeconds(15f));
                }
                else
                {
                    // Cancels the pending disconnect before reconnecting. Without this, the
                    // coroutine could fire after resume and close the fresh connection.
                    if (_disconnectCoroutine != null)
                    {
                        StopCoroutine(_disconnectCoroutine);
                        _disconnectCoroutine = null;
                    }
                    // Reconnects only if the socket was dropped, for example because the delayed
                    // disconnect already ran.
                    if (!entrypointConnection.IsConnected())
                    {
                        entrypointConnection.Connect();
                    }
                }
            }
            else
            {
                // With keep-alive on, the same heartbeat is sent on both pause and resume, and no
                // disconnect is scheduled.
                entrypointConnection.SendStringToEntryPoint(SocialServerMessageCreator.CreateBaseMessage(SocialServerMessages.HEARTBEAT_REQUEST));
            }
        }

        /// <summary>
        /// Coroutine started on pause. After the wait it clears the synced state and then
        /// disconnects; stopping it earlier prevents both steps.
        /// </summary>
        private IEnumerator DisconnectAfterSeconds(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            entrypointConnection.NotSyncedWithServer();
            entrypointConnection.Disconnect();
        }

        /// <summary>
        /// Drives the interface's Update once per frame, so the social connection is only serviced
        /// while this component is active.
        /// </summary>
        public void Update()
        {
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            entrypointConnection.Update();

            // Loading-screen logic. Once SetSyncedWithServer has been called by a successful
            // authentication, this moves the player to the main menu.
            if (Application.loadedLevel == MenuScenes.LOADING_SCREEN)
            {
                if (DateTime.UtcNow > _firstConnectionTimeout)
                {
                    _firstConnectionTimeout = DateTime.MaxValue;
                }

                if (entrypointConnection.IsSyncedWithServer())
                {
                    Application.LoadLevel(MenuScenes.MAIN_MENU);
                }
            }
        }

        /// <summary>
        /// True only when both the stored player id and the stored token are non-null and
        /// non-empty. An empty string counts the same as a missing value.
        /// </summary>
        private bool HasStoredAuthenticationToken()
        {
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            String playerId = entrypointConnection.GetStoredPlayerId();
            String authenticationToken = entrypointConnection.GetStoredAuthenticationToken();

            return playerId != null && playerId.Length > 0 && authenticationToken != null && authenticationToken.Length > 0;
        }

        /// <summary>
        /// Logs an analytics event, then opens the store page for the running platform. On any
        /// other platform only the analytics call takes effect.
        /// </summary>
        private void ShowAppStoreForceUpdate()
        {
            BlackfishAnalytics.ClickedForcedUpdated();
            if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL("market://details?id=APP_PACKAGE_ID");
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Application.OpenURL("https://itunes.apple.com/app/idAPP_STORE_ID");
            }
        }

        /// <summary>
        /// First reply after connecting. It decides between blocking the player behind an update
        /// prompt and continuing with authentication.
        /// </summary>
        private void OnReceiveServerChallenge(SocialServerMessage socialServerMessage)
        {
            ApplicationConfig.Singleton();
            ChallengeResponse challengeMessage = (ChallengeResponse)socialServerMessage;

            _firstConnectionTimeout = DateTime.MaxValue;

            // A forced update happens when the server's supportedVersion is greater than the local
            // minimum build. For example, supportedVersion 40 with minimum build 38 forces an
            // update, while 38 against 38 does not. In the forced case the method returns without
            // authenticating, so the session never becomes synced.
            if (challengeMessage.supportedVersion > ApplicationConfig.Singleton().GetMinBuild())
            {
                string text = "Press the button to update the game";


                // On the loading screen the existing UI is reused: the bar is hidden, the
                // description text is replaced and the update button is shown. These objects are
                // found by path, and a missing one throws.
                if (Application.loadedLevel == MenuScenes.LOADING_SCREEN)
                {
                    GameObject.Find("Canvas/DailyChallengeContainer/BarContainer").GetComponent<CanvasGroup>().alpha = 0f;
                    GameObject.Find("Canvas/DailyChallengeContainer/Descrition Text Container/Text").GetComponent<Text>().text = text;
                    GameObject updateButtonObject = GameObject.Find("Canvas/DailyChallengeContainer/ForceUptaeButton");
                    updateButtonObject.GetComponent<CanvasGroup>().alpha = 1f;
                    Button button = updateButtonObject.GetComponent<Button>();
                    // Clears the old listeners first, so a repeated challenge does not stack
                    // several store-opening callbacks on the button.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(ShowAppStoreForceUpdate);

                    return;
                }

                // Outside the loading screen, an overlay on the base canvas carries the same text
                // and store action.
                CustomOverlay.ShowWithTextAndAction("Update", text, GameObject.Find(MenuScenes.BASE_CANVAS_NAME).transform, ShowAppStoreForceUpdate);
                return;
            }

            // This is the optional-update hint, separate from the forced case. For example, with
            // minimum build 38 and a server version of 41, updateAvailable becomes true.
            ApplicationConfig.Singleton().updateAvailable = ApplicationConfig.Singleton().GetMinBuild() < challengeMessage.version;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            // Data is reset before the authenticate message is sent, so the reply repopulates it
            // from a clean state.
            entrypointConnection.ResetData();

            // Sends the player id, the token, two empty strings and the push token. The reply
            // arrives in OnReceiveAuthentication.
            entrypointConnection.SendStringToEntryPoint(SocialServerMessageCreator.CreateAuthenticateMessage(entrypointConnection.GetPlayerId(), entrypointConnection.GetAuthenticationToken(), String.Empty, String.Empty, ApplicationConfig.Singleton().PushToken));
        }

        /// <summary>
        /// Logout path run from the overlay action. It turns off automatic reconnection, drops the
        /// synced and valid-session state and resets data, so pause and resume handling stop acting
        /// on this session.
        /// </summary>
        private void InvalidateLocalUser()
        {
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            entrypointConnection.SetShouldAutomaticallyReconnect(false);
            entrypointConnection.NotSyncedWithServer();
            entrypointConnection.ResetData();
            entrypointConnection.SetValidSessionStatus(false);
            // Wipes every PlayerPrefs key, not just the credentials. Default settings are then
            // re-applied through SetDefaultSettingValuesIfNotSet before the first-time scene loads
            // as a new user.
            PlayerPrefs.DeleteAll();
            ApplicationConfig.Singleton().SetDefaultSettingValuesIfNotSet();
            ApplicationConfig.Singleton().CreateNewUser = true;
            Application.LoadLevel(MenuScenes.FIRST_TIME_SCENE);
        }

        /// <summary>
        /// Error replies handle two cases, invalid credentials and a ban; any other error code
        /// returns silently and leaves the session unsynced. On success the session becomes synced
        /// and valid, and the scene may change.
        /// </summary>
        private void OnReceiveAuthentication(SocialServerMessage socialServerMessage)
        {
            SocialServerResponse authenticationResponse = (SocialServerResponse)socialServerMessage;
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();

            if (authenticationResponse.ErrorCode != ErrorCodes.SUCCESS)
            {
                if (authenticationResponse.ErrorCode == ErrorCodes.AUTHENTICATION_INVALID_ID_OR_AUTHENTICATION_TOKEN)
                {
                    // The overlay parent depends on the scene: the stock canvas on the loading
                    // screen, the base canvas elsewhere. Either way, its action runs
                    // InvalidateLocalUser.
                    if (Application.loadedLevel == MenuScenes.LOADING_SCREEN)
                    {
                        CustomOverlay.ShowWithTextAndAction("Logged out", "You must log in again", GameObject.Find(MenuScenes.STOCK_CANVAS).transform, InvalidateLocalUser);
                    }
                    else
                    {
                        CustomOverlay.ShowWithTextAndAction("Logged out", "You must log in again", GameObject.Find(MenuScenes.BASE_CANVAS_NAME).transform, InvalidateLocalUser);
                    }
                }
                else if (authenticationResponse.ErrorCode == ErrorCodes.AUTHENTICATION_IS_BANNED)
                {
                    // The ban reply is a subtype carrying the end of the ban as Unix epoch
                    // milliseconds, which is compared against the current time in the same unit.
                    AuthenticationBannedResponse banned = (AuthenticationBannedResponse)socialServerMessage;
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    long nowms = (long)(DateTime.UtcNow - dt).TotalMilliseconds;
                    long targetms = banned.UntilTimestamp;
                    // Integer division truncates to whole hours. For example, a ban ending 50.5
                    // hours from now gives 50. A ban already past, or less than an hour away,
                    // gives 0 or a negative value, which the next check raises to 1.
                    long hours = ((targetms - nowms) / (1000 * 60 * 60));
                    Debug.Log("Hours " + hours + " now " + nowms + " vs " + targetms);
                    if (hours <= 0)
                        hours = 1;
                    string toShow;
                    // Picks the largest unit by fixed thresholds, with a month counted as four
                    // weeks. For example, 50 hours falls in the second branch and gives 50/24 = 2
                    // day(s); 200 hours gives 200/168 = 1 week(s); 800 hours is above 672 and
                    // gives 800/672 = 1 month(s).
                    if (hours <= 24)
                    {
                        long hoursLong = (long)hours;
                        toShow = "You've been banned for " + hoursLong + " hour(s)";
                    }
                    else if (hours <= 24 * 7)
                    {
                        long days = hours / 24;
                        if (days <= 0)
                            days = 1;
                        toShow = "You've been banned for " + days + " day(s)";
                    }
                    else if (hours <= 24 * 7 * 4)
                    {
                        long weeks = hours / (24 * 7);
                        if (weeks <= 0)
                            weeks = 1;
                        toShow = "You've been banned for " + weeks + " week(s)";
                    }
                    else
                    {
                        long months = hours / (24 * 7 * 4);
                        if (months <= 0)
                            months = 1;
                        toShow = "You've been banned for " + months + " month(s)";
                    }

                    // The overlay's action quits the application, and the connection is closed
                    // straight away rather than when the player dismisses the overlay.
                    CustomOverlay.ShowWithTextAndAction("Banned", toShow, GameObject.Find(MenuScenes.STOCK_CANVAS).transform, Application.Quit);
                    if (entrypointConnection != null)
                    {
                        entrypointConnection.Disconnect();
                    }
                }

                return;
            }

            AuthenticationResponse authMessage = (AuthenticationResponse)socialServerMessage;

            // Listeners are attached before the data receives the authentication payload, and the
            // session is marked synced first, so Update on the loading screen can move on to the
            // main menu.
            entrypointConnection.AttachListenersToData();
            entrypointConnection.SetSyncedWithServer();
            entrypointConnection.Data().OnAuthentication(authMessage);
            entrypointConnection.SetValidSessionStatus(true);

            // Onboarding takes priority over the main menu. In all other scenes, unless the player
            // is new, no scene change happens here.
            if (ApplicationConfig.Singleton().StartGameOnboarding)
            {
                BlackfishAnalytics.TrackOnboardingStagesPreGame(OnboardingStagesPreGame.Game_URL);
                Application.LoadLevel(MenuScenes.ONBOARDING_GAME);
            }
            else if (Application.loadedLevel == MenuScenes.LOADING_SCREEN || ApplicationConfig.Singleton().CreateNewUser)
            {
                Application.LoadLevel(MenuScenes.MAIN_MENU);
            }
            // Cleared on every successful authentication, whichever branch ran.
            ApplicationConfig.Singleton().CreateNewUser = false;
        }

        /// <summary>
        /// Random-match reply. It only acts in the stock scene while the loading UI reports that it
        /// is loading; otherwise it just logs an error. If the loading UI object is missing, the
        /// lookup throws.
        /// </summary>
        private void OnReceiveGetGameServerResponse(SocialServerMessage socialServerMessage)
        {
            GetGameServerResponse getServerMessage = (GetGameServerResponse)socialServerMessage;

            if (Application.loadedLevel == MenuScenes.STOCK_SCENE) //need to be in no game state
            {
                LoadingGameController loadingController = GameObject.Find("Canvas UI/Loading UI").GetComponent<LoadingGameController>();

                if (loadingController.IsInLoading())
                {
                    SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
                    // The address and game type are stored before the error code is checked, so a
                    // failed reply still overwrites them.
                    entrypointConnection.TargetGameServerAddress = getServerMessage.address;
                    entrypointConnection.TargetGameType = GameTypes.RANDOM;

                    if (getServerMessage.ErrorCode == ErrorCodes.SUCCESS)
                    {
                        // On success the player's state is announced as Playing first, and then
                        // the game server module connects.
                        entrypointConnection.SendNewOnlineStateMessage(PlayerState.Playing);
                        _gameServerModule.Connect();
                    }
                    else
                    {
                        Debug.LogError("No Game Server Available");
                    }
                }
                else
                {
                    Debug.LogError("Got game server address while not in 'loading'");
                }
            }
            else
            {
                Debug.LogError("Got game server address in wrong scene");
            }
        }

        /// <summary>
        /// Friend or custom game reply. Unlike the random-match handler, it has no scene or loading
        /// check on success and connects directly.
        /// </summary>
        private void OnReceiveGetCustomGameServerResponse(SocialServerMessage socialServerMessage)
        {
            GetGameServerResponse getServerMessage = (GetGameServerResponse)socialServerMessage;
            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            entrypointConnection.TargetGameServerAddress = getServerMessage.address;
            entrypointConnection.TargetGameType = GameTypes.CUSTOM;

            if (getServerMessage.ErrorCode == ErrorCodes.SUCCESS)
            {
                entrypointConnection.SendNewOnlineStateMessage(PlayerState.Playing);
                _gameServerModule.Connect();
            }
            else
            {

                Debug.LogError("No Game Server Available");
                //if in Friend scene rest states back and show message.

                if (Application.loadedLevel == MenuScenes.STOCK_SCENE)
                {

                    GameObject friendLobbyObject = GameObject.Find("Canvas UI/FriendLobby UI");
                    if (friendLobbyObject != null)
                    {
                        FriendLobbyController friendLobby = friendLobbyObject.GetComponent<FriendLobbyController>();
                        if (friendLobby != null && friendLobby.isInFriendLobby())
                        {
                            ApplicationConfig.Singleton().displayDisconnectedMessage = true;
                            friendLobby.ExitFriendGame();
                        }
                    }
                }

            }


        }

        /// <summary>
        /// Shared success path for both store platforms. It records ownership and prestige in the
        /// data store, then refreshes whichever shop or post-game UI is present; each of those is
        /// optional and null-checked.
        /// </summary>
        private void IAPSuccsess(int itemId, int prestige)
        {
            SocialServerInterface.Singleton().Data().SetShipOwnedWithIAP(itemId);
            SocialServerInterface.Singleton().Data().SetShipOwnedStatus(itemId, prestige);

            // Only item id 1016 triggers this extra analytics call.
            if (itemId == 1016)
            {
                BlackfishAnalytics.HaveDoubleCoin();
            }

            GameObject shopObject = GameObject.FindGameObjectWithTag(MenuScenes.STOREUI_TAG);
            if (shopObject != null)
            {
                ShopController controller = shopObject.GetComponent<ShopController>();
                if (controller != null)
                {
                    controller.RefreshStoreAfterBuyItem();
                }
            }

            GameObject postGameObject = GameObject.FindGameObjectWithTag(MenuScenes.POSTGAMEUI_TAG);
            if (postGameObject != null)
            {
                PostGameController controller = postGameObject.GetComponent<PostGameController>();
                if (controller != null)
                {
                    controller.RefreshStoreAfterBuyItem();
                }
            }
        }

        /// <summary>
        /// iOS purchase reply. A failed purchase is only logged, with its error code and item id,
        /// and no data changes.
        /// </summary>
        private void OnReceiveIAPItemIOSResponse(SocialServerMessage socialServerMessage)
        {
            IAPPurchaseIOSResponse buyResponse = (IAPPurchaseIOSResponse)socialServerMessage;

            if (buyResponse.ErrorCode == ErrorCodes.SUCCESS)
            {
                int itemId = buyResponse.ItemId;
                int prestige = buyResponse.NewPrestige;

                IAPSuccsess(itemId, prestige);
            }
            else
            {
                Debug.Log("IOS IAP Failed: " + buyResponse.ErrorCode + " itemId " + buyResponse.ItemId);
            }
        }

        /// <summary>
        /// Android counterpart of the iOS handler, with the same success and failure handling.
        /// </summary>
        private void OnReceiveIAPItemAndroidResponse(SocialServerMessage socialServerMessage)
        {
            IAPPurchaseAndroidResponse buyResponse = (IAPPurchaseAndroidResponse)socialServerMessage;

            if (buyResponse.ErrorCode == ErrorCodes.SUCCESS)
            {
                int itemId = buyResponse.ItemId;
                int prestige = buyResponse.NewPrestige;

                IAPSuccsess(itemId, prestige);
            }
            else
            {
                Debug.Log("Android IAP Failed: " + buyResponse.ErrorCode + " itemId " + buyResponse.ItemId);
            }
        }

        /// <summary>
        /// Rewarded-video reply. On success the awarded soft currency is added, and in the game
        /// scene the post-game UI re-checks its offer for the rewarded-ad type.
        /// </summary>
        private void OnReceiveSeenVideoResponse(SocialServerMessage socialServerMessage)
        {
            SeenVideoResponse seenAdResponse = (SeenVideoResponse)socialServerMessage;
            if (seenAdResponse.ErrorCode != ErrorCodes.SUCCESS)
            {
                Debug.LogError("Error after seen video: " + seenAdResponse.ErrorCode);
                return;
            }

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            entrypointConnection.Data().AddSoftCurrency(seenAdResponse.awardedSoftCurrency);

            if (Application.loadedLevel == MenuScenes.GAME_SCENE)
            {
                GameObject postGameObject = GameObject.FindGameObjectWithTag(MenuScenes.POSTGAMEUI_TAG);
                if (postGameObject != null)
                {
                    PostGameController controller = postGameObject.GetComponent<PostGameController>();
                    if (controller != null)
                    {
                        controller.CheckIfShouldShowSoftCurrencyOffer(OfferType.RewardedAd);
                    }
                }
            }
        }
        /// <summary>
        /// No-op handler used for registered message ids that need no client action.
        /// </summary>
        private void IgnoreResponse(SocialServerMessage socialServerMessage) { }

        /// <summary>
        /// Only daily-challenge achievement updates are handled; every other achievement type is
        /// dropped.
        /// </summary>
        private void OnReceiveAchievementUpdateResponse(SocialServerMessage socialServerMessage)
        {
            AchievementUpdateResponse achievementMessage = (AchievementUpdateResponse)socialServerMessage;

            if (achievementMessage.AchievementType == AchievementTypes.DAILY_CHALLENGE)
            {
                SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
                entrypointConnection.Data().SetDailyChallengeCompleted(achievementMessage.AchievementId);
            }
        }

        /// <summary>
        /// On success this marks the challenge claimed, adds the reward and bumps the local claimed
        /// count. The UI follow-ups below run only in the game scene.
        /// </summary>
        private void OnReceiveClaimDailyChallengeResponse(SocialServerMessage socialServerMessage)
        {
            ClaimDailyChallengeResponse claimDailyChallengeResponse = (ClaimDailyChallengeResponse)socialServerMessage;
            if (claimDailyChallengeResponse.ErrorCode != ErrorCodes.SUCCESS)
            {
                Debug.LogError("Error trying to claim daily challenge: " + claimDailyChallengeResponse.ErrorCode);
                return;
            }

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            entrypointConnection.Data().SetDailyChallengeClaimed(claimDailyChallengeResponse.DailyChallengeId);

            entrypointConnection.Data().AddSoftCurrency(claimDailyChallengeResponse.SoftCurrencyReward);

            // update local counts for if has viewed all the daily challenges
            entrypointConnection.Data().ClaimedDailyChallenge();

            if (Application.loadedLevel == MenuScenes.GAME_SCENE)
            {
                GameObject postGameObject = GameObject.FindGameObjectWithTag(MenuScenes.POSTGAMEUI_TAG);
                if (postGameObject != null)
                {
                    PostGameController controller = postGameObject.GetComponent<PostGameController>();
                    if (controller != null)
                    {
                        controller.CheckIfShouldShowSoftCurrencyOffer(OfferType.ClaimDaily);
                    }
                }

                // The counter is reset before the congratulation overlay is shown, so the next
                // claim starts counting from zero. This check runs only in the game scene, so
                // claims made elsewhere do not reset the counter.
                if (entrypointConnection.Data().ClaimedAllDailies())
                {
                    //reset the tracker
                    entrypointConnection.Data().ResetNumberOfDailiesClaimed();

                    //display message
                    String title = "Congratulations!";
                    String content = "You completed todays 3 Daily Challenges. New Challenges will be unlocked tomorrow.";
                    Transform parent = GameObject.Find(MenuScenes.BASE_CANVAS_NAME).transform;
                    CustomOverlay.ShowWithText(title, content, parent);
                }
            }
        }

        private void OnReceivePlayerSearch(SocialServerMessage socialServerMessage)
        {
            PlayerSearchResponse searchMessage = (PlayerSearchResponse)socialServerMessage;
            SocialServerInterface.Singleton().Data().OnReceivePlayerSearchResults(searchMessage.SearchMatches);
        }

        /// <summary>
        /// Failed replies, or replies with no friend attached, are ignored before any data changes.
        /// </summary>
        private void OnReceiveFriendRequest(SocialServerMessage socialServerMessage)
        {
            FriendResponse friendRequestMessage = (FriendResponse)socialServerMessage;

            if (friendRequestMessage.ErrorCode != ErrorCodes.SUCCESS || friendRequestMessage.Friend == null)
            {
                return;
            }

            // On the loading screen the request is stored but no popup is shown. The existing
            // comment explains that the popup appears when the event arrives again in the main
            // menu.
            if (Application.loadedLevel == MenuScenes.LOADING_SCREEN)
            {
                if (SocialServerInterface.Singleton() != null && SocialServerInterface.Singleton().Data() != null)
                    SocialServerInterface.Singleton().Data().AddNewFriendRequest(friendRequestMessage.Friend);

                //If we receive this when in loadingScreen we will add the friendrequest for when we go to main menu,
                //but we can't show a popup now because all the data isn't loaded in. Event will come again in main menu and the popup will be shown.
                return;
            }

            SocialServerInterface.Singleton().Data().AddNewFriendRequest(friendRequestMessage.Friend);

            ApplicationConfig config = ApplicationConfig.Singleton();
            // In the main menu the notification badge is refreshed from the unread count kept in
            // ApplicationConfig. The controller and its component are both null-checked.
            if (Application.loadedLevel == MenuScenes.MAIN_MENU)
            {
                GameObject mainMenuObject = GameObject.Find("Main Menu Controller");
                if (mainMenuObject)
                {
                    MainMenuController controller = mainMenuObject.GetComponent<MainMenuController>();
                    if (controller)
                    {
                        controller.UpdateFriendNotifications(config.unreadFriendNotificaions);
                    }
                }
            }

            // The dropdown is shown in any scene that has the base canvas, including the main menu
            // after its badge update.
            GameObject canvas = GameObject.Find(MenuScenes.BASE_CANVAS_NAME);
            if (canvas)
            {
                DropdownHelper.Singleton().ShowFriendRequest(friendRequestMessage.Friend.Username, canvas.transform);
            }
        }

        private void OnReceiveAcceptedFriend(SocialServerMessage socialServerMessage)
        {
        }

        /// <summary>
        /// Adds the friend and marks them Online straight away, with no error-code check and no
        /// null check on Friend.
        /// </summary>
        private void OnReceiveOtherAcceptedYouAsFriend(SocialServerMessage socialServerMessage)
        {
            FriendResponse otherAcceptedMeMessage = (FriendResponse)socialServerMessage;

            SocialServerInterface.Singleton().Data().AddNewFriend(otherAcceptedMeMessage.Friend);
            SocialServerInterface.Singleton().Data().SetFriendOnlineState(otherAcceptedMeMessage.Friend.PlayerId, PlayerState.Online);
        }

        /// <summary>
        /// Removes the friend by the player id carried in the minimal player reply.
        /// </summary>
        private void OnReceiveDeletedFriend(SocialServerMessage socialServerMessage)
        {
            PlayerMinResponse deletedFriendResponse = (PlayerMinResponse)socialServerMessage;

            SocialServerInterface.Singleton().Data().RemoveFriend(deletedFriendResponse.PlayerId);
        }

        /// <summary>
        /// Drops an invite only when the player is already in the friend lobby for the same session
        /// id. Otherwise the invite is stored, the main-menu badge is updated, and a dropdown is
        /// shown unless on the loading screen.
        /// </summary>
        private void OnReceiveGameInvite(SocialServerMessage socialServerMessage)
        {
            ReceiveGameInviteResponse gameInvite = (ReceiveGameInviteResponse)socialServerMessage;

            if (Application.loadedLevel == MenuScenes.STOCK_SCENE)
            {
                GameObject friendLobbyObject = GameObject.Find("Canvas UI/FriendLobby UI");
                if (friendLobbyObject != null)
                {
                    FriendLobbyController friendLobby = friendLobbyObject.GetComponent<FriendLobbyController>();
                    if (friendLobby != null && friendLobby.isInFriendLobby() && ApplicationConfig.Singleton().FriendGameSessionId == gameInvite.SessionId)
                    {
                        Debug.Log("Already in session, return");
                        return;
                    }
                }
            }

            // The invite is stored before any UI step, so it is kept even when no dropdown is
            // shown.
            SocialServerInterface.Singleton().Data().AddNewGameInvite(gameInvite.PlayerId, gameInvite.ServerAddress, gameInvite.SessionId);

            if (Application.loadedLevel == MenuScenes.MAIN_MENU)
            {
                GameObject mainMenuObject = GameObject.Find("Main Menu Controller");
                MainMenuController mainMenuController = mainMenuObject.GetComponent<MainMenuController>();
                mainMenuController.UpdateFriendNotifications(ApplicationConfig.Singleton().unreadFriendNotificaions);
            }

            if (Application.loadedLevel != MenuScenes.LOADING_SCREEN)
            {
                // The dropdown shows the friend's name looked up from the inviter's id, and it
                // carries the server address and session id needed to join.
                DropdownHelper.Singleton().ShowGameInvite(SocialServerInterface.Singleton().Data().GetFriendNameWithId(gameInvite.PlayerId), GameObject.Find(MenuScenes.BASE_CANVAS_NAME).transform, gameInvite.ServerAddress, gameInvite.SessionId, gameInvite.PlayerId);
            }
        }

        /// <summary>
        /// Passes the whole online-friends message to the data store, which does the processing.
        /// </summary>
        private void OnReceiveGetOnlineFriends(SocialServerMessage socialServerMessage)
        {
            GetOnlineFriends getOnlineFriendsMessage = (GetOnlineFriends)socialServerMessage;
            SocialServerInterface.Singleton().Data().OnReceiveGetOnlineFriends(getOnlineFriendsMessage);
        }

        /// <summary>
        /// Forwards a single friend's online-state change to the data store.
        /// </summary>
        private void OnReceiveSetPlayerState(SocialServerMessage socialServerMessage)
        {
            FriendChangeOnlineState friendStateChangedMessage = (FriendChangeOnlineState)socialServerMessage;
            SocialServerInterface.Singleton().Data().OnReceiveFriendChangeOnlineState(friendStateChangedMessage);
        }

        /// <summary>
        /// Stores the league event so a later screen can show it; nothing is displayed here.
        /// </summary>
        private void OnReceiveNewLeagueState(SocialServerMessage socialServerMessage)
        {
            NewLeagueStateMessage leagueStateMessage = (NewLeagueStateMessage)socialServerMessage;

            SocialServerInterface.Singleton().Data().SetLeagueEventToShow(leagueStateMessage);
        }
        /// <summary>
        /// Stores the league prize to show, passing true as the second argument.
        /// </summary>
        private void OnReceiveGotLeaguePrizes(SocialServerMessage socialServerMessage)
        {
            LeagueRewardMessage leagueRewardMessage = (LeagueRewardMessage)socialServerMessage;

            SocialServerInterface.Singleton().Data().SetLeaguePrizeToShow(leagueRewardMessage, true);
        }

        /// <summary>
        /// This handler and the league handlers after it forward the reply to an optional callback
        /// on the data store. The null check makes a reply with no subscribed screen a no-op.
        /// </summary>
        private void OnReceiveGetMyLeague(SocialServerMessage socialServerMessage)
        {
            LeagueResponse leagueResponse = (LeagueResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveMyLeagueResponse != null)
                entrypointConnection.Data().OnReceiveMyLeagueResponse(leagueResponse);
        }

        /// <summary>
        /// The details handlers pass only RankedPlayerDetails to their callback, not the whole
        /// response.
        /// </summary>
        private void OnReceiveRankedPlayerDetails(SocialServerMessage socialServerMessage)
        {
            LeagueDetailsResponse leagueDetailsResponse = (LeagueDetailsResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveLeagueDetailsResponse != null)
                entrypointConnection.Data().OnReceiveLeagueDetailsResponse(leagueDetailsResponse.RankedPlayerDetails);
        }

        private void OnReceiveGetEliteLeague(SocialServerMessage socialServerMessage)
        {
            LeagueResponse leagueResponse = (LeagueResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveEliteLeagueResponse != null)
                entrypointConnection.Data().OnReceiveEliteLeagueResponse(leagueResponse);
        }
        private void OnReceiveGetFriendLeague(SocialServerMessage socialServerMessage)
        {
            LeagueResponse leagueResponse = (LeagueResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveFriendLeagueResponse != null)
                entrypointConnection.Data().OnReceiveFriendLeagueResponse(leagueResponse);
        }
        private void OnReceiveFriendLeagueDetails(SocialServerMessage socialServerMessage)
        {
            LeagueDetailsResponse leagueDetailsResponse = (LeagueDetailsResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveFriendLeagueDetailsResponse != null)
                entrypointConnection.Data().OnReceiveFriendLeagueDetailsResponse(leagueDetailsResponse.RankedPlayerDetails);
        }
        private void OnReceiveGetHallOfFame(SocialServerMessage socialServerMessage)
        {
            LeagueResponse leagueResponse = (LeagueResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveHallOfFameResponse != null)
                entrypointConnection.Data().OnReceiveHallOfFameResponse(leagueResponse);
        }
        private void OnReceiveHallOfFameDetails(SocialServerMessage socialServerMessage)
        {
            LeagueDetailsResponse leagueDetailsResponse = (LeagueDetailsResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveHallOfFameDetailsResponse != null)
                entrypointConnection.Data().OnReceiveHallOfFameDetailsResponse(leagueDetailsResponse.RankedPlayerDetails);
        }
        private void OnReceiveGetTopPlayer(SocialServerMessage socialServerMessage)
        {
            LeagueDetailsResponse leagueDetailsResponse = (LeagueDetailsResponse)socialServerMessage;

            SocialServerInterface entrypointConnection = SocialServerInterface.Singleton();
            if (entrypointConnection.Data().OnReceiveTopPlayerDetailsResponse != null)
                entrypointConnection.Data().OnReceiveTopPlayerDetailsResponse(leagueDetailsResponse.RankedPlayerDetails);

        }
        /// <summary>
        /// Adds the coin reward only on success; a failed reply is dropped without logging.
        /// </summary>
        private void OnReceiveEarnCoinsResponse(SocialServerMessage socialServerMessage)
        {
            EarnCoinsResponse earnCoinsMessage = (EarnCoinsResponse)socialServerMessage;

            if (earnCoinsMessage.ErrorCode == ErrorCodes.SUCCESS)
                SocialServerInterface.Singleton().Data().AddSoftCurrency(earnCoinsMessage.Reward);
        }
    }
}
