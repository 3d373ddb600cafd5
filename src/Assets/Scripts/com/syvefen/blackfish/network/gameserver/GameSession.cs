/*
 * Runs one match on the client. It builds the level and every ship from the client records
 * gathered before play, keeps a clock synced to the server, and carries traffic in both
 * directions. Local Ship callbacks for moving, shooting, damage, kills, pickups and respawns
 * become server messages through the network module. Incoming messages update pooled networked
 * ships, locally simulated bots and per-client skull tallies. Update drives the pre-start
 * countdown, the match timer, scheduled world events and the end-of-match freeze.
 * OnReceiveLevelSetup and the Add*Client calls must come before Initiate, because it builds the
 * level and the players from them; a start message that arrives earlier is held until Initiate
 * finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HyperLuminalGames;
using Assets.Scripts.com.syvefen.blackfish.ai;
using Assets.Scripts.com.syvefen.blackfish.player;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.analytics;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;

namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver
{
	public class GameSession
    {
        // Game Objects
        // Cache all Ship scripts
        Ship[] _allShipScripts;

        // Level property used to ready clients if having finished prior to server -
        // so client is waiting for processing
        int _levelId;

        // Seed to get entities on same place in level at different peers
        int _levelSeed;

        // Static instance variable for fast lookup
        public static bool CurrentlyInGame;
		/// <summary>
		/// Static, so it outlives any one GameSession; Initiate sets it back to true at the start
		/// of each match.
		/// </summary>
		public static bool NotSeenVideoThisSession = true;

        // Prefabs used to create players
		public static GameObject MyPlayerPrefab = Resources.Load<GameObject> ("Prefabs/Ingame/Actors/Player");
		/// <summary>
		/// Static initializers run once, when the type is first used, so every GameSession shares
		/// these loaded prefabs. DelegateBot instantiates BotPrefab and CreateMyPirateHunter
		/// instantiates PirateHunterPrefab.
		/// </summary>
		public static GameObject BotPrefab = Resources.Load<GameObject> ("Prefabs/Ingame/Actors/Bot");
		public static GameObject PirateHunterPrefab = Resources.Load<GameObject> ("Prefabs/Ingame/Actors/Pirate Hunter");
		public static GameObject MostWantedTrackerPrefab = Resources.Load<GameObject> ("Prefabs/Ingame/Actors/MostWantedTracker");

		/// <summary>
		/// SetActiveHearts swaps these sprites in: the filled one for each remaining heart and the
		/// empty one for the rest.
		/// </summary>
		public static Sprite EmptyHeartSprite = Resources.Load<Sprite>("Images/UI/Ingame/icn_hp0");
		public static Sprite FilledHeartSprite = Resources.Load<Sprite>("Images/UI/Ingame/icn_hp1");
        /// <summary>
        /// Record for the local player. AddMyClient fills this same object in place and adds it to
        /// _allClientsInGame, so skull updates found through GetClientForId(MyPlayerIdentity) land
        /// here and the HUD reads them from here.
        /// </summary>
        private Client _myPlayerSessionInfo = new Client();
        /// <summary>
        /// Humans other than me, in the order their create messages arrived; CreatePlayers builds a
        /// pooled networked ship for each of them.
        /// </summary>
        private List<Client> _connectedPlayers = new List<Client>();
        /// <summary>
        /// Bot records; DelegateBot builds a locally simulated Bot for each of them.
        /// </summary>
        private List<Client> _bots = new List<Client>();
        /// <summary>
        /// Union of my record, the human records and the bot records. Id lookups, name lookups,
        /// placement ranking and score enrichment all walk this list, so every add or remove must
        /// also update _connectedPlayers or _bots.
        /// </summary>
        private List<Client> _allClientsInGame = new List<Client>();
        /// <summary>
        /// Copy of all clients, sorted by Id and then shuffled with the level seed. A client's
        /// index in this list is the index of its starting spawn point.
        /// </summary>
        private List<Client> _shuffledStartingPositions = new List<Client>();

        // Flags if game is loaded
        private bool _doneLoading;

        // Flag flipped when receives game start a bit before loading is done done
        private bool _receivedStartFlagBeforeLoading;

        // Game Hud
        private GameObject _heartContainerGameObject;
        private Text _timerTextObject;
        private Text _skullsTextObject;
        private Text _coinText;
        private Animation _skullTextAnimation;
        private CanvasGroup _ingameUiObject;
        private CanvasGroup _postGameUiObject;
        private CanvasGroup _killScreenObject;
        private Text _killerScreenKillerNameText;
        private Text _killedScreenKillerNameText;
        private Text _positionText;
        private GameObject _mostWantedTrackerObject;
        private Camera _killCamera;
        private IngameController _ingameController;
        private Animator _killTextUiAnimator;
        private Animation _announcementAnimation;
        private Text _announcementText;
        private GameObject _announcementGameObject;

        // Offer UI Items
        private CanvasGroup _offerCanvasGroup;
        private Text _offerText;
        private Text _offerPrice;
        private Image _offerCoinImage;
        private Button _offerAcceptButton;
        /// <summary>
        /// Where my ship last sank, set in SendKilledMessage. An accepted event offer sends its x
        /// and z to the server with the summon request.
        /// </summary>
        private Vector3 _lastKilledPosition;

        // Aiming Helper UI Items
        private CanvasGroup _aimingHelperGroup;
        private Image _aimingHelperDragger;
        List<Image> _cannonChargeMarkers;
        private LineRenderer _aimingHelperLine;

        // Loading game controller
        private LoadingGameController _loadingGameController;
        private FriendsController _friendsController;
        private FriendLobbyController _friendLobbyController;

        // Daily Challenge Achievement UI Item
        private CanvasGroup _dailyChallengeCanvasGroup;
        private Image _dailyChallengeProgressImage;
        private Text _dailyChallengeProgressText;
        private Text _dailyChallengeDescription;
        /// <summary>
        /// How long the daily challenge panel stays up, counted by RemoveDailyChallengeGui from
        /// _dailyChallengeShowTime.
        /// </summary>
        private int _dailyChallengeShowTimeInSec = 4;
        private DateTime _dailyChallengeShowTime = DateTime.MinValue;

        // End game timings
        private int _countDownTicksPlayed = -1;
		/// <summary>
		/// Each flag lets one end-of-match announcement fire once. UpdateGameTimer sets these
		/// flags, and nothing in this class clears them.
		/// </summary>
		private bool _shown30SecLeft;
		private bool _shown10SecLeft;
		private bool _shown3SecLeft;
		private bool _shown2SecLeft;
		private bool _shown1SecLeft;

		/// <summary>
		/// Wall-clock moment when GameOverStopTime froze the game. Update measures its 2.5 and 8
		/// second waits from here with DateTime, because Time.timeScale is zero by then.
		/// </summary>
		private DateTime _onGameOverFreezeTimeStarted = DateTime.MaxValue;

        // Pickups
        private List<MapPickup> _heartPickupables;
        /// <summary>
        /// Coin pickups, numbered the same way as the hearts; server messages address both lists by
        /// index.
        /// </summary>
        private List<MapPickup> _coinPickupables;

        // Game Clocks
        private DateTime _serverClockTimeStamp;
        /// <summary>
        /// Paired with the UTC moment it arrived, so GetCurrentServerClock can add the local time
        /// that has passed since.
        /// </summary>
        private long _serverClock; // in millis

        /*** Synch countdown/start ***/

        // Flag flipped when countdown should start
        private bool _setCountDown;
        // Timestamp on when count down started
        private DateTime _onCountDownStarted;

        // Flag flipped when countdown has finished
        private bool _setStart;
        // Timestamp for on start game, will count x seconds from here
        private DateTime _onStartedTimer;

        /***/

        // Flag flipped when game session is over
        private bool _setEnd;

        // Flag for when the post game lobby has been selected
        private bool _movedToPostLobby;

        // Message with info on the results
        private FinishedServerResponse _gameOverMessage;

        /* Predefined path variables */
        private Transform[] _predefinedPathPoints;
        /// <summary>
        /// Root of the event path nodes. _predefinedPathPoints comes from GetComponentsInChildren,
        /// which includes this root's own transform at index 0 ahead of the nodes.
        /// </summary>
        private GameObject _pathPoints;

        // Spawn Point
        private GameObject[] _spawnPoints;

        // Pirate Ship
        private GameObject _ghostShip;
        /// <summary>
        /// A spawn time of MaxValue keeps the matching CheckIfShouldSpawn test false. The
        /// Set*SpawnTime methods replace it, and CleanUp puts MaxValue back for all four events.
        /// </summary>
        private DateTime _ghostShipSpawnTime = DateTime.MaxValue;
        /// <summary>
        /// Index into _predefinedPathPoints, already shifted by one from the server's node number
        /// so that index 0, the root, is skipped.
        /// </summary>
        private int _ghostShipSpawnNode = 1;
        private int _ghostShipDirection = 1;
        /// <summary>
        /// Allows one spawn for each scheduled time; every new spawn time clears it again.
        /// </summary>
        private bool _haveSpawnedGhostShipOnTime;

        // Kraken
        private GameObject _kraken;
        private DateTime _krakenSpawnTime = DateTime.MaxValue;
        private int _krakenSpawnNode = 1;
        private int _krakenDirection = 1;
        private bool _haveSpawnedKrakenOnTime;

        // Maelstrom
        private GameObject _maelstrom;
        private DateTime _maelstromSpawnTime = DateTime.MaxValue;
        private int _maelstromSpawnNode = 1;
        private bool _haveSpawnedMaelstromOnTime;

        // Cloud Storm
        private GameObject _cloudStorm;
        private DateTime _cloudStormSpawnTime = DateTime.MaxValue;
        private int _cloudStormSpawnNode = 1;
        private bool _haveSpawnedCloudStormOnTime;
        private int _cloudDirection = 1;

        // Player summoned events
        private int _playerSummonedEventId = -1;
        /// <summary>
        /// Filled by OnCreatePlayerEvent. A spawning event shows this name only when
        /// _playerSummonedEventId equals that event's own type.
        /// </summary>
        private string _playerWhoSummonedName = string.Empty;
        /// <summary>
        /// One shared tracker, found by tag in Initiate and re-parented onto whichever ship
        /// NewMostWantedPlayer names.
        /// </summary>
        private Location _previousMostWantedTracker;

		/// <summary>
		/// The id the server assigned to this client. Every "is this me" check compares against it,
		/// and AddMyClient copies it into my record, so it must be set before that call.
		/// </summary>
		public int MyPlayerIdentity;

		public GameObject MyPlayerGameObject;
		/// <summary>
		/// Static copy of my player object; GenerateSpawnPointNearestPlayer measures distances from
		/// it.
		/// </summary>
		private static GameObject _myStaticPlayerGameObject;
		public Player MyPlayerObject;

		/// <summary>
		/// Every outgoing message goes through this module's SendStringToGameServer.
		/// </summary>
		private GameServerModule _networkModule;

        // Object pooler
        private PooledNetworkedObjects _pooledNetworkObjects;
        /// <summary>
        /// Bot components created by DelegateBot. They are searched by BotClient.Id for ships,
        /// objects, cannon rewards and the most-wanted tracker.
        /// </summary>
        private List<Bot> _activeBots;
        /// <summary>
        /// The latest pirate hunter created by CreateMyPirateHunter; RemoveMyPirateHunter and
        /// CleanUp destroy it.
        /// </summary>
        private PirateHunter _myPirateHunter;

		/// <summary>
		/// Looks up the menu controllers in whatever scene is loaded when the session is built.
		/// Missing controllers stay null, and the preview calls then take their logging branches.
		/// </summary>
		public GameSession() {
			LoadControllers ();
		}

		/// <summary>
		/// Builds the match state in a fixed order: the level from _levelId first, then the HUD
		/// references, pickups, path and spawn points, then the players, and only after that is
		/// loading marked done. If OnReceiveLevelSetup has not run, _levelId is still 0 and
		/// CreateLevel takes its error branch.
		/// </summary>
		public void Initiate(GameServerModule networkModule) {
			CreateLevel (_levelId);

		    _networkModule = networkModule;
			_pooledNetworkObjects = new PooledNetworkedObjects ();
			_pooledNetworkObjects.Init ();
			_activeBots = new List<Bot>();

			NotSeenVideoThisSession = true;
			CurrentlyInGame = true;

			// Dropping the menu controller here makes RemoveOtherPlayer skip preview removal
			// during the match.
			_loadingGameController = null;

			_timerTextObject = GameObject.FindGameObjectWithTag ("TimerContainer")
				.GetComponent<Text> ();
			
			_skullsTextObject = GameObject.FindGameObjectWithTag ("SkullsContainer")
				.GetComponent<Text> ();
			
			_announcementAnimation = GameObject.Find ("Canvas UI/Ingame UI/AnnouncementBackground/Text")
				.GetComponent<Animation> ();

			_announcementGameObject = GameObject.Find ("Canvas UI/Ingame UI/AnnouncementBackground");

			_announcementText = GameObject.Find ("Canvas UI/Ingame UI/AnnouncementBackground/Text")
				.GetComponent<Text> ();

			_skullTextAnimation  = GameObject.Find ("Canvas UI/Ingame UI/Skull Container Image/Skull Text")
				.GetComponent<Animation> ();

			_positionText = GameObject.Find ("Canvas UI/Ingame UI/Skull Container Image/Position Text")
				.GetComponent<Text> ();

			_ingameUiObject = GameObject.FindGameObjectWithTag ("IngameUI")
				.GetComponent<CanvasGroup> ();

			_postGameUiObject = GameObject.FindGameObjectWithTag ("PostGameUI")
				.GetComponent<CanvasGroup> ();

			_killScreenObject = GameObject.FindGameObjectWithTag ("KillScreenUI")
				.GetComponent<CanvasGroup> ();

            _killerScreenKillerNameText = GameObject.Find("Canvas UI/Ingame UI/Kill Text/Killer Text").GetComponent<Text>();
			_killedScreenKillerNameText = GameObject.Find ("Canvas UI/Ingame UI/Kill Text/Killed Text")
				.GetComponent<Text> ();
			
			_coinText = GameObject.Find ("Canvas UI/Kill Screen UI/Event Offer/Top Panel/Text")
				.GetComponent<Text> ();

			_killCamera = GameObject.FindGameObjectWithTag ("KillCamera")
				.GetComponent<Camera> ();
			
			// The kill camera stays off until my ship sinks; CheckIfGameSessionOverAfterKilled
			// turns it on and HideKillCam turns it off.
			_killCamera.gameObject.SetActive (false);

			_killTextUiAnimator = GameObject.FindGameObjectWithTag ("KillTextUI")
				.GetComponent<Animator> ();

			_aimingHelperGroup = GameObject.Find ("Canvas UI/Ingame UI/Aim Cone Group").GetComponent<CanvasGroup> ();

			_aimingHelperDragger = GameObject.Find ("Canvas UI/Ingame UI/Aim Cone Group/Dragger")
				.GetComponent<Image>();


			// Always add cannon charge markers, 10 is ususally max extra cannons
			int numberOfMarkers = 10;
			_cannonChargeMarkers = new List<Image>();
			// Markers are found by name, Cannon1 to Cannon10, under the dragger. GameObject.Find
			// returns null for a missing name and the chained GetComponent then throws, so the
			// scene needs all ten.
			for(int j = 0; j < numberOfMarkers; j++) {
				_cannonChargeMarkers.Add(GameObject.Find("Canvas UI/Ingame UI/Aim Cone Group/Dragger/Cannon" + (j + 1)).GetComponent<Image>());
			}

			_ingameController = GameObject.FindGameObjectWithTag ("InGameController")
				.GetComponent<IngameController> ();

			// Daily Challenge
			_dailyChallengeCanvasGroup = GameObject.Find ("Canvas UI/Ingame UI/DailyChallengeContainer").GetComponent<CanvasGroup> ();

			_dailyChallengeProgressImage = GameObject.Find ("Canvas UI/Ingame UI/DailyChallengeContainer/BarContainer/BarProgress").GetComponent<Image> ();

			_dailyChallengeProgressText = GameObject.Find ("Canvas UI/Ingame UI/DailyChallengeContainer/BarContainer/Text").GetComponent<Text> ();

			_dailyChallengeDescription = GameObject.Find ("Canvas UI/Ingame UI/DailyChallengeContainer/Descrition Text Container/Text").GetComponent<Text> ();

			// Offer
			_offerCanvasGroup = GameObject.Find("Canvas UI/Kill Screen UI/Event Offer").GetComponent<CanvasGroup>();

			// These lookups are relative to the offer panel, so they reach its own text, price,
			// coin icon and button children.
			_offerText  = _offerCanvasGroup.transform.Find("Text").GetComponent<Text>();

			_offerPrice = _offerCanvasGroup.transform.Find("Button/Text").GetComponent<Text>();

			_offerCoinImage = _offerCanvasGroup.transform.Find("Button/Coin").GetComponent<Image>();

			_offerAcceptButton = _offerCanvasGroup.transform.Find("Button").GetComponent<Button>();

			// Hide transition
			SetCanvasGroupVisible(_ingameUiObject, true);
			SetCanvasGroupVisible(_offerCanvasGroup, false);

			// Pickups, path and spawn points are found by tag after CreateLevel has instantiated
			// the level, so tagged objects inside the level prefab are included.
			SetupHeartPickups ();
			SetupCoinPickups ();
			SetupPredefinedPath ();

			// The sort key is the hash of each name, so the order does not depend on the order
			// FindGameObjectsWithTag returns. The index into this array is what start slots and
			// spawn choices use.
			_spawnPoints = GameObject.FindGameObjectsWithTag("Respawn").ToList()
				.OrderBy(item => item.name.GetHashCode()).ToArray(); // Order spawn points by name so they are the same on different clients

			_previousMostWantedTracker = GameObject.FindGameObjectWithTag ("MostWantedTracker")
				.GetComponent<Location> ();
			// Hidden until NewMostWantedPlayer names a ship.
			_previousMostWantedTracker.DisplayOnScreen = false;
			_previousMostWantedTracker.DisplayOffScreen = false;

			// Depends on _spawnPoints and _levelSeed being set, because start positions are drawn
			// from both.
			CreatePlayers ();

			SoundPlayer.Play ("Amb/Ocean");
			SoundPlayer.Play ("UI/Start");

			_doneLoading = true;

			// Shortly after CreatePlayers(), on clients, a start message may be received before
			// _doneLoading is true. We postpone the start of the lobby until pressing done loading
			if (_receivedStartFlagBeforeLoading) {
				Debug.Log ("Received start message before all this was done, starting at once!");
				OnStartGame ();
			}

			// Cached once, after the players exist. LateUpdate passes this array to every ship's
			// auto cannons, so ships created later, such as a pirate hunter, are not in it.
			_allShipScripts = UnityEngine.Object.FindObjectsOfType<Ship>();
		}

		/// <summary>
		/// Set by GameOverStopTime. Every Send* and Other* handler checks it and drops traffic once
		/// the match is over.
		/// </summary>
		public bool HasGameSessionEnded() {
			return _setEnd;
		}

		public void LoadControllers(){
			/* Load up the login controller */
			GameObject loadingGameObject = GameObject.Find("Canvas UI/Loading UI");
			if (loadingGameObject != null) {
				_loadingGameController = loadingGameObject.GetComponent<LoadingGameController>();
			}

			GameObject friendsGameObject = GameObject.Find("Canvas UI/Friends UI");
			if (friendsGameObject != null) {
				_friendsController = friendsGameObject.GetComponent<FriendsController>();
			}

			GameObject lobbyGameObject = GameObject.Find("Canvas UI/FriendLobby UI");
			if (lobbyGameObject != null) {
				_friendLobbyController = lobbyGameObject.GetComponent<FriendLobbyController>();
			}
		}

		public void StartFriendLobby(){
			if (_friendsController != null) {
				_friendsController.SetGameConnectionLiveAndSendGameInvteToAllCachedPlayers();
			}

		}

		/// <summary>
		/// Counts me, the humans and the bots; with 3 humans and 2 bots it returns 6. The 1 for me
		/// is counted whether or not AddMyClient has run.
		/// </summary>
		public int NumberOfClientsIngame() {
			int numberOfActiveBots = _bots.Count;
			return 1 + _connectedPlayers.Count + numberOfActiveBots;
		}

		public int NumberOfHumanOpponents() {
			return _connectedPlayers.Count;
		}

		/// <summary>
		/// Returns the live list rather than a copy; ResetClientLists later swaps in a new list
		/// without changing this one.
		/// </summary>
		public List<Client> GetHumanClients (){
			return _connectedPlayers;
		}

		/// <summary>
		/// For custom games, replays AddShipPreviewToMainMenu for every human already in
		/// _connectedPlayers. Other game types are left alone.
		/// </summary>
		public void CatchUpClientsConnectedBeforeMe() {
			SocialServerInterface networkingInterface = SocialServerInterface.Singleton ();
			// When game mode is set to friend lobby
			if (networkingInterface.TargetGameType == GameTypes.CUSTOM) {
				if (_friendLobbyController != null) {
					for (int i = 0; i < _connectedPlayers.Count; i++) {
						Client client = _connectedPlayers[i];
						_friendLobbyController.AddShipPreviewToMainMenu(client.PlayerId, client.ShipType, client.Username, client.ShipPrestige, client.Id, client.HatId, client.League);
					}
				} else {
					Debug.LogError("Could not add ship preview while with loading game controller");
				}
			}
		}

		/// <summary>
		/// Copies the server's create message into the existing record instead of making a new one,
		/// so references to _myPlayerSessionInfo stay valid. The id comes from MyPlayerIdentity,
		/// not from the message.
		/// </summary>
		public void AddMyClient(CreatePlayerMessage createPlayerMessage) {
			// Remove default before havign got info
			_allClientsInGame.Remove(_myPlayerSessionInfo);

			/* Create my player */
			_myPlayerSessionInfo.Id = MyPlayerIdentity;
			_myPlayerSessionInfo.PlayerId = createPlayerMessage.AccountId;
			_myPlayerSessionInfo.Username = createPlayerMessage.Username;
			_myPlayerSessionInfo.ShipType = createPlayerMessage.ShipType;
			// Prestige is stored one above the message value, the same shift applied to other
			// humans and to bots.
			_myPlayerSessionInfo.ShipPrestige = createPlayerMessage.ShipPrestige + 1;
			_myPlayerSessionInfo.HatId = createPlayerMessage.Hat;
			_myPlayerSessionInfo.League = createPlayerMessage.League;

			_allClientsInGame.Add (_myPlayerSessionInfo);
		}

		/// <summary>
		/// Records a human opponent. Only while the main menu scene is loaded does it also show a
		/// ship preview, in the controller that fits the target game type. In the game scene only
		/// the record is kept, for CreatePlayers to build a ship from.
		/// </summary>
		public void AddOtherClient(CreatePlayerMessage createPlayerMessage) {

			Client client = new Client();
			client.Id = createPlayerMessage.PlayerIdentity;
			client.PlayerId = createPlayerMessage.AccountId;
			client.Username = createPlayerMessage.Username;
			client.ShipType = createPlayerMessage.ShipType;
			client.HatId = createPlayerMessage.Hat;
			client.ShipPrestige = createPlayerMessage.ShipPrestige + 1;
			client.League = createPlayerMessage.League;

			_connectedPlayers.Add(client);
			_allClientsInGame.Add (client);

			if (Application.loadedLevel == MenuScenes.MAIN_MENU) {//we are in the main menu
				SocialServerInterface networkingInterface = SocialServerInterface.Singleton ();
				// When game mode is set to server selection
				if (networkingInterface.TargetGameType == GameTypes.RANDOM) {
					if (_loadingGameController != null) {
						_loadingGameController.AddShipPreviewToMainMenu(client.PlayerId, client.ShipType, client.Username, client.ShipPrestige, client.HatId);
					} else {
						Debug.LogError("Could not add ship preview while with loading game controller");
					}
				}

				// When game mode is set to friend lobby
				if (networkingInterface.TargetGameType == GameTypes.CUSTOM || networkingInterface.TargetGameType == 4) {
					if (_friendLobbyController != null) {
						_friendLobbyController.AddShipPreviewToMainMenu(client.PlayerId, client.ShipType, client.Username, client.ShipPrestige, client.Id, client.HatId, client.League);
					} else {
						Debug.LogError("Could not add ship preview while with loading game controller");
					}
				}
			}
		}

		/// <summary>
		/// Same flow as AddOtherClient, but for a bot assigned by the server: its id comes from
		/// BotId and its account id from FakePlayerId.
		/// </summary>
		public void AddBotClient(DelegateBotMessage delegateBotMessage) {
			Client client = new Client();
			client.Id = delegateBotMessage.BotId;
			client.PlayerId = delegateBotMessage.FakePlayerId;
			client.Username = delegateBotMessage.Username;
			client.ShipType = delegateBotMessage.ShipType;
			client.ShipPrestige = delegateBotMessage.ShipPrestige + 1;
			client.HatId = delegateBotMessage.Hat;
			client.League = delegateBotMessage.League;

			_bots.Add(client);
			_allClientsInGame.Add (client);

			if (Application.loadedLevel == MenuScenes.MAIN_MENU) {//we are in the main menu
				SocialServerInterface networkingInterface = SocialServerInterface.Singleton ();
				// When game mode is set to server selection
				if (networkingInterface.TargetGameType == GameTypes.RANDOM) {
					if (_loadingGameController != null) {
						_loadingGameController.AddShipPreviewToMainMenu(client.PlayerId, client.ShipType, client.Username, client.ShipPrestige, client.HatId);
					} else {
						Debug.LogError("Could not add ship preview while with loading game controller");
					}
				}

				// When game mode is set to friend lobby
				if (networkingInterface.TargetGameType == GameTypes.CUSTOM || networkingInterface.TargetGameType == 4) {
					if (_friendLobbyController != null) {
						_friendLobbyController.AddShipPreviewToMainMenu(client.PlayerId, client.ShipType, client.Username, client.ShipPrestige, client.Id, client.HatId, client.League);
					} else {
						Debug.LogError("Could not add ship preview while with loading game controller");
					}
				}
			}
		}

		/// <summary>
		/// Linear search over every client. Ids with no record, such as world events or the pirate
		/// hunter, return null, and each caller handles that null.
		/// </summary>
		private Client GetClientForId(int id) {
			for (int i = 0; i < _allClientsInGame.Count; i++) {
				Client client = _allClientsInGame[i];
				if (client.Id == id) {
					return client;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the account id of the first client whose username matches exactly, or null if
		/// none does.
		/// </summary>
		public string GetPlayerIdForUsername(string username) {
			if (_allClientsInGame == null) {
				return null;
			}

			for (int i = 0; i < _allClientsInGame.Count; i++) {
				Client client = _allClientsInGame[i];
				if (client.Username.Equals(username)) {
					return client.PlayerId;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Skulls earned during a life are held in LifeSkulls and banked into SessionsSkulls when
		/// that life ends. A kill credited to the killer's current life (LifeId equals the required
		/// id) goes to LifeSkulls; a kill from an earlier life goes straight to SessionsSkulls.
		/// Example: killer LifeId 3, required 3, reward 2 takes LifeSkulls from 4 to 6, and a
		/// victim with LifeSkulls 5 and SessionsSkulls 10 ends with 0 and 15, keeping its total.
		/// </summary>
		private void UpdateClientsAfterKill(int victimId, int killerId, int killerLifeIdRequired, int skullReward, int projectileId) {
			Client victim = GetClientForId (victimId);
			Client killer = GetClientForId (killerId);

			if (killer != null) {
				if (killer.LifeId == killerLifeIdRequired) {
					killer.LifeSkulls += skullReward;
				} else {
					killer.SessionsSkulls += skullReward;
				}
			}

			if (victim != null) {
				victim.SessionsSkulls += victim.LifeSkulls;
				victim.LifeSkulls = 0;
			}

			// My HUD shows the sum of both counters; my own death also resets my kill streak.
			if (victimId == MyPlayerIdentity) {
				UpdatePlayerSkulls (_myPlayerSessionInfo.SessionsSkulls + _myPlayerSessionInfo.LifeSkulls);
				MyPlayerObject.ResetKillStreak();
			}

			if (killerId == MyPlayerIdentity) {
				// The salvo check runs for any kill of mine, but the streak counts only kills from
				// my current life. The streak announcement is suppressed when a salvo message was
				// shown.
				bool salvoMessage = MyPlayerObject.AddPlayerSalvoKill (projectileId);
				if (killer != null && killerLifeIdRequired == killer.LifeId) {
					MyPlayerObject.IncrementKillStreakAndShowAnnouncementText (!salvoMessage);
				}

				UpdatePlayerSkulls(_myPlayerSessionInfo.SessionsSkulls + _myPlayerSessionInfo.LifeSkulls);
			}
		}

		/// <summary>
		/// A hit is worth 1 skull to the damager, credited by the same life rule as kills.
		/// </summary>
		private void UpdateClientsAfterDamage(int victimId, int damagerId, int damagerLifeIdRequired) {
			Client damager = GetClientForId (damagerId);

			if (damager != null) {
				if (damager.LifeId == damagerLifeIdRequired) {
					damager.LifeSkulls += 1;
				} else {
					damager.SessionsSkulls += 1;
				}
			}

			// Only my own skull counter is on the HUD, so for other damagers just their records
			// change.
			if (damagerId == MyPlayerIdentity) {
				UpdatePlayerSkulls(_myPlayerSessionInfo.SessionsSkulls + _myPlayerSessionInfo.LifeSkulls);
			}
		}

		/// <summary>
		/// Must arrive before Initiate. The id picks the level prefab, and the seed fixes the
		/// shuffled start slots, so peers given the same seed place ships alike.
		/// </summary>
		public void OnReceiveLevelSetup(LevelIdMessage levelMessage) {
			_levelId = levelMessage.LevelId;
			_levelSeed = levelMessage.LevelSeed;
		}

        /* Shuffle start position to not be ordered by id */
        static void Shuffle<T>(IList<T> list, System.Random rng)
        {
			// Fisher–Yates shuffle from the end. Example with 3 items: the count drops to 2 and a
			// random k from 0 to 2 swaps with index 2, then the count drops to 1 and k from 0 to 1
			// swaps with index 1. A System.Random with a given seed yields the same sequence
			// within one runtime, so equal inputs give equal orders.
			int listCount = list.Count;
			while (listCount > 1)
			{
				listCount--;
				int k = rng.Next(listCount + 1);
				T value = list[k];
				list[k] = list[listCount];
				list[listCount] = value;
			}
        }

        /// <summary>
        /// Static, so it can build a level outside a session. Only ids 1 and 2 have prefabs; any
        /// other id logs an error and returns null without touching the scene. The instance is
        /// renamed ActiveLevel, which ShowPostLobbyScreenAndDisconnect looks up to hide it.
        /// </summary>
        public static GameObject CreateLevel(int levelToCreate)
        {
			GameObject loadedLevel = null;
			Material loadedSkybox = null;
			if (levelToCreate == 1) {
				loadedLevel = Resources.Load<GameObject> ("Prefabs/Ingame/Levels/Caribbean");
				loadedSkybox = Resources.Load<Material> ("Materials/Environment/CaribbeanSkybox");
			} else if (levelToCreate == 2) {
				loadedLevel = Resources.Load<GameObject> ("Prefabs/Ingame/Levels/Arctic");
				loadedSkybox = Resources.Load<Material> ("Materials/Environment/ArcticSkybox");
			} else {
				Debug.LogError ("Cannot load level " + levelToCreate);
			}

			if (loadedLevel) {
				Debug.Log ("Creating level " + levelToCreate);

                var level = UnityEngine.Object.Instantiate(loadedLevel, Vector3.zero, Quaternion.identity) as GameObject;
				if (!level) {
					Debug.LogError("Could not instantiate level " + loadedLevel + " " + levelToCreate);
					return null;
				}
				level.name = "ActiveLevel";

				// GameObject.Find returns only active objects, so the Kill Camera must still be
				// active here; Initiate disables it only after this runs.
				Camera killCam = GameObject.Find ("Kill Camera").GetComponent<Camera> ();

				// Set skyboxes
				Camera[] cameras = new Camera[] { Camera.main, killCam};
				// The main camera and the kill camera both get the level's skybox; a camera
				// without a Skybox component is skipped.
				for (int i = 0, n = cameras.Length; i < n; i++) {
					Camera cam = cameras[i];
					Skybox skybox = cam.GetComponent<Skybox> ();
					if (skybox != null) {
						skybox.material = loadedSkybox;
					}
				}

                return level;
            }

            return null;
        }

		// Server already sent player identity, now we create
		public void CreatePlayers() {
			_shuffledStartingPositions.AddRange (_allClientsInGame); // Add all
			_shuffledStartingPositions = _shuffledStartingPositions.OrderBy (item => item.Id).ToList(); // Order by id, so begins ordered by id

			// Seeded from the server's level seed. Because the list was sorted by id first,
			// clients with ids such as 4, 7 and 9 get the same permutation however they were
			// added, and slot i then maps to _spawnPoints[i].
			var random = new System.Random (_levelSeed);
			Shuffle (_shuffledStartingPositions, random);

			// Create your player first, ugly hack due to how networking module is fetching playeridentity
			// It should be handled better, now it happens that it assigns identity before we get here
			CreateMyPlayer (_myPlayerSessionInfo);

			// Create all others
			for (int j = 0; j < _connectedPlayers.Count; j++) {
				// Humans get pooled networked ships driven by incoming messages; the bots below
				// become locally simulated Bot objects.
				Client client = _connectedPlayers [j];
				CreateOtherPlayer (client);
			}
				
			// Create all bots
			for (int j = 0; j < _bots.Count; j++) {
				Client client = _bots [j];
				DelegateBot (client);
			}
		}

        // Called on client when receiving time from server
		public void OnReceiveClock(SetClockMessage clockMessage)
        {
            // Marks when the server time arrived; GetCurrentServerClock adds the local time since
            // this stamp.
            _serverClockTimeStamp = DateTime.UtcNow;
            _serverClock = clockMessage.Clock;
            Debug.Log("Received clock at " + _serverClockTimeStamp + ", was " + _serverClock);
        }

        // Called on client to start countdown
        public void OnStartCountDown()
        {
            // Update plays one tick sound for each whole second that passes from this stamp while
            // the countdown lasts.
            _setCountDown = true;
            _onCountDownStarted = DateTime.UtcNow;

			_announcementAnimation.Play ("Countdown");
        }

        // Set countdown text
        private void SetAnnouncementText(string newText) {
			// Ignored in the last 3 seconds, so the "END IN" text from SetAnnouncementEndText
			// stays up and is not replaced by a fading announcement.
			int secondsLeft = Ship.ONE_SESSION_PLAY_TIME_SECONDS - (int)(DateTime.UtcNow - _onStartedTimer).TotalSeconds;
			if (secondsLeft <= 3) {
				return;
			}

            _announcementText.text = newText;

			_announcementGameObject.GetComponent<Animation> ().Stop ();
			_announcementGameObject.GetComponent<Animation> ().Play ("FadeInAndOut");

			_announcementAnimation.Play ("FadeInAndOut");
        }

        // Set countdown text
		private void SetAnnouncementEndText(string endText) {
			// Stops the fade and forces the text and its background fully opaque and white, so the
			// end text stays visible instead of fading out.
			_announcementGameObject.GetComponent<Animation> ().Stop ();
			_announcementText.GetComponent<CanvasGroup> ().alpha = 1.0f;
			_announcementText.text = endText;
			_announcementText.color = Color.white;
			_announcementGameObject.GetComponent<CanvasGroup> ().alpha = 1.0f;
        }

		/// <summary>
		/// Marks each client's ship as started. Clients whose ship GetShipForId cannot find are
		/// skipped after it logs a warning.
		/// </summary>
		private void StartShips() {
			for (int i = 0; i < _allClientsInGame.Count; i++) {
				Ship ship = GetShipForId(_allClientsInGame[i].Id);
				if (ship) {
					ship.GameIsStated = true;
					ship.StartRipplesIfStopped();
				}
			}
		}

        // Called on client when receiving OK to start lobby
		public void OnStartGame()
        {
			// If the start arrives while another scene is loaded or before Initiate has finished,
			// it is only remembered; Initiate calls this method again once loading is done.
			if (Application.loadedLevel != MenuScenes.GAME_SCENE || !_doneLoading) {
				_receivedStartFlagBeforeLoading = true;
				return;
			}

			SoundPlayer.Play ("UI/CountdownGo");
			_setStart = true;
            // The match length counts down from this stamp in UpdateGameTimer, OnReceiveGameOver
            // and SetAnnouncementText.
            _onStartedTimer = DateTime.UtcNow;

			CanvasGroup announcementCanvas = _announcementGameObject.GetComponent<CanvasGroup> ();
			if (announcementCanvas) {
				announcementCanvas.alpha = 0f;
			}

            // activate udp ripples
            StartShips();
        }

        // Get passed server time in seconds
		public float GetCurrentServerClock()
        {
            // Server time in seconds is the last server clock in milliseconds divided by 1000,
            // plus the local seconds since it arrived. Example: 120500 ms received 2 seconds ago
            // gives 122.5.
            float timeElapsedOnClient = (float)(DateTime.UtcNow - _serverClockTimeStamp).TotalSeconds;
            float clockSyncedOnClient = _serverClock / 1000f;
            return clockSyncedOnClient + timeElapsedOnClient;
        }

        /// <summary>
        /// Returns how far the sender's stamp lags my server clock, clamped to between -0.175 and 0
        /// seconds. Example: their stamp 10.0 against mine 10.3 gives -0.3, which is clamped to
        /// -0.175; a stamp ahead of mine, such as 10.5, gives 0. Callers treat the negative value
        /// as catch-up time.
        /// </summary>
        public float GetDeltaServerClock(float otherClock)
        {
            float myServerTime = GetCurrentServerClock();
            float delta = otherClock - myServerTime;

			// Test builds log gaps above 0.4 seconds before the clamp is applied.
			if (Mathf.Abs(delta) > 0.4f && ApplicationConfig.Singleton().IsATestBuild()) {
				Debug.LogWarning ("Got large deviation of time: " + delta + " myTime: " + myServerTime + " vs theirs: " + otherClock);
			}

            // Ignore abnormal
            if (delta < -0.175f) {
                delta = -0.175f; // delta too big, server has sent something bad
            } else if (delta > 0f) {
                delta = 0f;
            }

            return delta;
        }

        // Determine position
        public void RefreshPlacement()
        {
            // My placement is 1 plus the number of clients with a higher total, so tied clients
            // share a place; my own record is in the list but can never exceed itself. Example:
            // mine 5 and others 8, 5 and 3 give placement 2, shown as 2nd.
            int currentSkulls = _myPlayerSessionInfo.SessionsSkulls + _myPlayerSessionInfo.LifeSkulls;

            int placement = 1;
            for (int i = 0; i < _allClientsInGame.Count; i++)
            {
                if (_allClientsInGame[i].SessionsSkulls + _allClientsInGame[i].LifeSkulls > currentSkulls)
                {
                    placement += 1;
                }
            }

            // First place with no skulls, as at the start of a match, shows a dash instead of 1st.
            if (placement == 1 && currentSkulls <= 0)
            {
                _positionText.text = "-";
            }
            else
            {
                _positionText.text = placement + getPlacementString(placement);
            }
        }

        /// <summary>
        /// Only 1, 2 and 3 get their own suffix; every other number gets "th".
        /// </summary>
        public static string getPlacementString(int placement)
        {
            if (placement == 1)
            {
                return "st";
            }
            else if (placement == 2)
            {
                return "nd";
            }
            else if (placement == 3)
            {
                return "rd";
            }
            else
            {
                return "th";
            }
        }

		/// <summary>
		/// Hiding also turns off interaction and raycast blocking, so a hidden group cannot catch
		/// clicks meant for what lies beneath it.
		/// </summary>
		public static void SetCanvasGroupVisible(CanvasGroup canvasGroup, bool isVisible)
        {
            canvasGroup.alpha = isVisible ? 1 : 0;
            canvasGroup.interactable = isVisible;
            canvasGroup.blocksRaycasts = isVisible;
        }

		/// <summary>
		/// Caches every transform under the path root, starting with the root itself. In the editor
		/// it also draws each segment between consecutive nodes, lasting 10000 seconds, as a debug
		/// aid.
		/// </summary>
		private void SetupPredefinedPath() {
			_pathPoints = GameObject.FindGameObjectWithTag ("PathPoints");

			int numberOfChildren = _pathPoints.transform.childCount;

			_predefinedPathPoints = _pathPoints.GetComponentsInChildren<Transform> ();

			if (Application.isEditor) {
				// Only for paths in editor
				for (int i = 1; i < numberOfChildren; i++) {
					Transform currentChild = _predefinedPathPoints [i];
					Transform nextChild = _predefinedPathPoints [i + 1];

					Debug.DrawLine (currentChild.position, nextChild.position, Color.magenta, 10000);
				}
			}
		}

        /// <summary>
        /// Hides every heart pickup until the server enables it, then numbers them by ascending
        /// HashId. That index is the PickupId in server messages, so every peer must compute the
        /// same hashes for the same map.
        /// </summary>
        private void SetupHeartPickups() {
			_heartPickupables = new List<MapPickup> ();

			GameObject[] heartPickupGameObjects = GameObject.FindGameObjectsWithTag ("HeartPickup");
			for (int i = 0; i < heartPickupGameObjects.Length; i++) {
				MapPickup currentMapPickup = heartPickupGameObjects [i].GetComponent<MapPickup> ();
				currentMapPickup.CalculateHashId ();
				_heartPickupables.Add(currentMapPickup);
				currentMapPickup.Hide ();
			}

			// Order by hash id, so they are the same order between different clients
			_heartPickupables = _heartPickupables.OrderBy (o => o.HashId).ToList();

			// Set index accourding to order number
			for (int j = 0; j < _heartPickupables.Count; j++) {
				_heartPickupables [j].IndexId = j;
			}
        }

		private void SetupCoinPickups() {
			_coinPickupables = new List<MapPickup> ();

			GameObject[] coinPickupGameObjects = GameObject.FindGameObjectsWithTag ("CoinPickup");
			for (int i = 0; i < coinPickupGameObjects.Length; i++) {
				MapPickup currentMapPickup = coinPickupGameObjects [i].GetComponent<MapPickup> ();
				currentMapPickup.CalculateHashId ();
				_coinPickupables.Add(currentMapPickup);
				currentMapPickup.Hide ();
			}

			// Order by hash id, so they are the same order between different clients
			_coinPickupables = _coinPickupables.OrderBy (o => o.HashId).ToList();

			// Set index accourding to order number
			for (int j = 0; j < _coinPickupables.Count; j++) {
				_coinPickupables [j].IndexId = j;
			}
		}

        /// <summary>
        /// Shows the challenge panel only when social data exists, the player has played at least 3
        /// games, and the challenge has a description other than the completed one and a positive
        /// goal. Example: progression 3 with goal 10 shows 3/10 and a bar 0.3 full; the float cast
        /// keeps the fill from truncating to 0.
        /// </summary>
        private void SetUpDailyChallenge(int dailyChallengeId, int progression)
        {
			if (SocialServerInterface.Singleton () == null || SocialServerInterface.Singleton().Data () == null) {
				return;
			}

			// Do not show to new players
			if (SocialServerInterface.Singleton ().Data ().GetNumberOfGamesPlayed() < 3) {
				return;
			}

            AwardsConfig awardInfo = AwardsConfig.Singleton();
			string description = awardInfo.GetAwardDescription (dailyChallengeId);
			int goal = awardInfo.GetAwardGoal (dailyChallengeId);

            // Do not show if invalid quest
            if (description == null
                || description.Equals(awardInfo.GetAwardDescription(-1000)) // Challenge compleeted
                || goal <= 0) {
                return;
            }

            if (_dailyChallengeCanvasGroup == null || _dailyChallengeDescription == null || _dailyChallengeProgressText == null || _dailyChallengeProgressImage == null) {
                return;
            }

            // Stamps the show time so RemoveDailyChallengeGui hides the panel after
            // _dailyChallengeShowTimeInSec seconds.
            _dailyChallengeShowTime = DateTime.UtcNow;
            _dailyChallengeCanvasGroup.alpha = 1f;
            _dailyChallengeDescription.text = description.ToUpper();
            _dailyChallengeProgressText.text = progression + "/" + goal;
            _dailyChallengeProgressImage.fillAmount = (float)progression / goal;
        }

        private void RemoveDailyChallengeGui()
        {
            if (_dailyChallengeCanvasGroup == null) {
                return;
            }

            // Only a panel at full alpha is timed out; once hidden, it stays idle until another
            // show sets its alpha back to 1.
            if (Mathf.Approximately(_dailyChallengeCanvasGroup.alpha, 1f)) {
                if ((DateTime.UtcNow - _dailyChallengeShowTime).TotalSeconds > _dailyChallengeShowTimeInSec)
                {
                    _dailyChallengeCanvasGroup.alpha = 0f;
                }
            }
        }

		/// <summary>
		/// Before the start it only runs countdown ticks. After the start it handles a forced post
		/// lobby, then the end-of-match waits, then the timer, world events, the daily challenge
		/// panel and the respawn text.
		/// </summary>
		public void Update()
		{
			if (!_setStart) {
				double timeElapsed = (DateTime.UtcNow - _onCountDownStarted).TotalSeconds;
				if (_setCountDown && timeElapsed <= 5) {
					// Truncating gives one tick per whole second. At 0.2 seconds tick 0 plays at
					// once because the counter starts at -1, at 1.1 seconds tick 1 plays, and so
					// on through second 5.
					int countDownTick = (int) timeElapsed;
					if (countDownTick > _countDownTicksPlayed) {
						_countDownTicksPlayed = countDownTick;
						SoundPlayer.Play ("UI/CountdownTick");
					}
				}
                return;
            }

			// A config flag sends the client straight to the post lobby once the game has started;
			// the flag is checked on every frame until it fires.
			if (ApplicationConfig.Singleton().ForceStartPostLobby && !_movedToPostLobby) {
				_movedToPostLobby = true;
				ShowPostLobbyScreenAndDisconnect ();
				return;
			}

			if (_setEnd) {//Just creating delay (while showing "Game Over") while we wait for game over message - if not already received it
				// Time.timeScale is 0 here, so wall-clock DateTime is used. After 2.5 seconds with
				// the game over message stored, the post lobby opens. After 8 seconds without it,
				// time is unfrozen, the session is cleaned up and the main menu loads with a
				// disconnect notice.
				bool enoughTimeHasPassed = (DateTime.UtcNow - _onGameOverFreezeTimeStarted).TotalSeconds > 2.5;
				if (enoughTimeHasPassed && !_movedToPostLobby && _gameOverMessage != null) {
					_movedToPostLobby = true;
					ShowPostLobbyScreenAndDisconnect();
				} else if ((DateTime.UtcNow - _onGameOverFreezeTimeStarted).TotalSeconds > 8 && !_movedToPostLobby) { // Have waited 8 sec without receiving game over, assume drops and go back to main menu
					Time.timeScale = 1f; // Do not keep frozen as we go to main menu
					CleanUp();

					ApplicationConfig.Singleton().displayDisconnectedMessage = true;

					Application.LoadLevel (MenuScenes.MAIN_MENU);
				}
				return;
			}

            UpdateGameTimer(); // Change text in game

            /* Still in game of some sort */
            if (!HasGameSessionEnded()) {
                // Each check spawns its event once its scheduled UTC time has passed.
                CheckIfShouldSpawnGhostShip();
                CheckIfShouldSpawnCloudStorm();
                CheckIfShouldSpawnKraken();
                CheckIfShouldSpawnMaelstrom();
            }

            RemoveDailyChallengeGui();

            // Update hud respwn
            if (MyPlayerObject && MyPlayerObject.Ship.Respawning())
            {
                _ingameController.UpdateRespawnText(MyPlayerObject.Ship.GetTimeUntilAliveAgain());
            }
		}

        // Update cannon balls at the end of frame
        public void LateUpdate()
        {
			// Runs only during play, and only over the ships cached at the end of Initiate; each
			// ship receives the whole array.
			if (_setStart && !_setEnd && _allShipScripts != null) {
				for (int i = 0; i < _allShipScripts.Length; i++) {
					Ship ship = _allShipScripts [i];
					if (ship) {
						ship.UpdateAutoCannons (_allShipScripts);
					}
				}
            }
        }

		/// <summary>
		/// Subscribed only to my own ship's OnKilled, so the victim is normally me. It switches the
		/// HUD to the kill screen and aims the kill camera: it is attached to the killer when the
		/// killer's object exists; otherwise it is placed to look at the death point and the killer
		/// is labelled End of the World.
		/// </summary>
		private void CheckIfGameSessionOverAfterKilled(int[] killedMessageArguments, Vector3 killedPosition)
		{
			int victimId = killedMessageArguments [0];
			int killerId = killedMessageArguments [1];

			Client victim = GetClientForId (victimId);
			Client killer = GetClientForId (killerId);

			// A victim without a record counts as worth 1 skull.
			int skullReward = victim != null ? victim.GetSkullRewardForThisShip () : 1;

			if (victimId == MyPlayerIdentity) { // This was us, game session might be over!
				SetCanvasGroupVisible (_ingameUiObject, false);

				SetCanvasGroupVisible (_killScreenObject, true);
				_killCamera.gameObject.SetActive (true);

				SetCanvasGroupVisible (_offerCanvasGroup, false);

				GameObject toAttachTo = GetGameObjectForId (killerId);
				if (_killCamera != null && toAttachTo != null) {
					// SendKilledMessage was subscribed to OnKilled first, and multicast delegates
					// run in subscription order, so this life's skulls are already banked and
					// SessionsSkulls is my full total here.
					int mySkulls = _myPlayerSessionInfo.SessionsSkulls;

					string killerName = GetGameObjectNameForId (killerId).Replace ("\"", string.Empty);

					int shipTier = 3;
					int shipPrestige = 0;
					// Killer ids above 0 are looked up for tier and prestige; any other id keeps
					// tier 3 and prestige 0.
					if (killerId > 0) {
						shipTier = GetShipTierForId (killerId);
						shipPrestige = GetShipPrestigeForId (killerId);
					}

					int shipLeague = -1;
					if (killer != null) {
						shipLeague = killer.League;
					}

					_ingameController.SetKillScreenText (killerName, skullReward, shipPrestige, shipTier, mySkulls, shipLeague);

					_killCamera.transform.SetParent (toAttachTo.transform);

					_killCamera.transform.localPosition = new Vector3 (1.75f, 1.35f, 1.75f);
					_killCamera.transform.LookAt (toAttachTo.transform.position + new Vector3 (0, 0.5f, 0));
				} else if (_killCamera != null) {
					int mySkulls = _myPlayerSessionInfo.SessionsSkulls;

					string killerName = "End of the World";

					_ingameController.SetKillScreenText (killerName, 0, -1, 0, mySkulls, -1);

					// With no killer object, the camera is detached and set 1 unit above the death
					// point, facing away from the world origin. It is then moved 20 forward and 20
					// left in its own frame and turned back to the death point.
					_killCamera.transform.SetParent (null);
					_killCamera.transform.position = killedPosition + Vector3.up;
					_killCamera.transform.rotation = Quaternion.LookRotation (killedPosition.normalized);

					_killCamera.transform.Translate (Vector3.forward * 20);
					_killCamera.transform.Translate (Vector3.left * 20);

					_killCamera.transform.LookAt (killedPosition);
				}
			} else {
				Debug.LogError ("Attached check if game session over callback to non-local-player ship");
			}
		}

        /// <summary>
        /// Searches my ship first, then pooled networked ships, then bots. When nothing matches it
        /// logs a warning and returns null, so world event ids never resolve here.
        /// </summary>
        private Ship GetShipForId(int id) {
            // My ship
			if (id == MyPlayerIdentity && MyPlayerObject != null) {
				return MyPlayerObject.Ship;
			}

            // Players or Bots
			if (_pooledNetworkObjects != null) {
				NetworkedObject networkedObject = _pooledNetworkObjects.getActiveObject (id, false);
				if (networkedObject != null) {
					return networkedObject.NetworkedShip;
				}
			}

            if (_activeBots != null) {
                for (int j = _activeBots.Count - 1; j >= 0; j--) {
                    Bot bot = _activeBots[j];
                    if (bot.BotClient != null && id == bot.BotClient.Id) {
                        return bot.GetComponent<Ship>();
                    }
                }
            }

			Debug.LogWarning ("Could not find ship for id " + id);
			return null;
		}

        /// <summary>
        /// Checks pooled networked ships, bots and my player, then the reserved world event ids
        /// whose objects exist; any other id returns null.
        /// </summary>
        private GameObject GetGameObjectForId(int id) {
            NetworkedObject networkedObject = _pooledNetworkObjects.getActiveObject(id, false);
            if (networkedObject != null) {
                return networkedObject.gameObject;
            }

			for (int j = _activeBots.Count - 1; j >= 0; j--) {
				Bot bot = _activeBots[j];
                if (id == bot.BotClient.Id) {
                    return bot.gameObject;
                }
            }

			// My ship
			if (MyPlayerIdentity == id) {
				return MyPlayerGameObject;
			}

			if (id == Ship.ID_MAELSTROM && _maelstrom) {
				return _maelstrom;
			}
			if (id == Ship.ID_KRAKEN && _kraken) {
				return _kraken;
			}
			if (id == Ship.ID_STORM_CLOUD && _cloudStorm) {
				return _cloudStorm;
			}
			if (id == Ship.ID_GHOST_SHIP && _ghostShip) {
				return _ghostShip;
			}

			return null;
		}

		/// <summary>
		/// Falls back to tier 1 when no object is found; GetShipPrestigeForId falls back to 0 in
		/// the same case.
		/// </summary>
		private int GetShipTierForId(int id) {
			GameObject shipGameObject = GetGameObjectForId(id);
			if (shipGameObject != null) {
				return shipGameObject.GetComponent<Ship>().ShipTier;
			}

			Debug.LogWarning("Could not find ship for id " + id);
			return 1;
		}
			
		private int GetShipPrestigeForId(int id) {
			GameObject shipGameObject = GetGameObjectForId(id);
			if (shipGameObject != null) {
				return shipGameObject.GetComponent<Ship>().ShipPrestige;
			}

			Debug.LogWarning("Could not find ship for id " + id);
			return 0;
		}

		/// <summary>
		/// Names come from client records first, then from my pirate hunter, then from world
		/// events. An event summoned by a player is named as the summoner's name plus 's Kraken, 's
		/// Maelstrom and so on; with an empty summoner name it gets the plain event name.
		/// </summary>
		private string GetGameObjectNameForId(int id)
        {
			for (int i = 0; i < _allClientsInGame.Count; i++) {
				if (_allClientsInGame[i].Id == id) {
					return _allClientsInGame[i].Username;
				}
			}

			if (_myPirateHunter && _myPirateHunter.PirateHunterId == id) {
				return _myPirateHunter.name;
			}
				
			if (id == Ship.ID_KRAKEN) {
				if (_kraken != null) {
					string summonerName =  _kraken.GetComponent<MoveOnPath>().PlayerWhoSummoned;
					if (summonerName.Length > 0) {
						return summonerName + "'s Kraken";
					}
				}
				return "Kraken";
			}

            if (id == Ship.ID_MAELSTROM)
			{
				if (_maelstrom != null) {
					string summonerName =  _maelstrom.GetComponent<Mealstorm>().PlayerWhoSummoned;
					if (summonerName.Length > 0) {
						return summonerName + "'s Maelstrom";
					}
				}
				return "Maelstrom";
            }

            if (id == Ship.ID_GHOST_SHIP)
			{
				if (_ghostShip != null) {
					string summonerName =  _ghostShip.GetComponent<MoveOnPath>().PlayerWhoSummoned;
					if (summonerName.Length > 0) {
						return summonerName + "'s Ghost ship";
					}
				}
				return "Ghost ship";
            }

			if (id == Ship.ID_STORM_CLOUD)
			{
				if (_cloudStorm != null) {
					string summonerName =  _cloudStorm.GetComponent<MoveOnPath>().PlayerWhoSummoned;
					if (summonerName.Length > 0) {
						return summonerName + "'s Storm cloud";
					}
				}
				return "Storm cloud";
			}

			if (id == Ship.ID_END_OF_THE_WORLD)
			{
				return "End of the World";
			}

			// Any other id falls through to "No Name".
			return "No Name";
		}

		/// <summary>
		/// Tears down the local match. It detaches every handler CreateMyPlayer attached and
		/// destroys my ship, destroys the pirate hunter, tracker and bots, deactivates pooled world
		/// events and stops their sounds, hides the HUD and kill screen, and pushes spawn times
		/// back to MaxValue so no event spawns afterwards. The player's social state returns to
		/// Online.
		/// </summary>
		public void CleanUp()
		{
			/* Clean out player */
			if (MyPlayerGameObject != null) {
				Ship playerShip = MyPlayerGameObject.GetComponent<Ship>();
				if (playerShip != null) {
					// damage hearts
					playerShip.OnTakeDamage -= SetActiveHearts;

					// send callbacks
					playerShip.OnTakeDamage -= SendDamageMessage;
					playerShip.OnRespawn -= SendRespawn;
					playerShip.OnRespawn -= HideKillCam;
					playerShip.OnKilled -= SendKilledMessage;
					playerShip.OnKilled -= CheckIfGameSessionOverAfterKilled;

					playerShip.OnHeartPickup -= SendHeartPickedUpMessage;
					playerShip.OnCoinPickup -= SendCoinPickedUpMessage;
					playerShip.OnBounce -= SendBounce;
					playerShip.OnBarrelRoll -= SendBarrelRoll;

					playerShip.RespawnMe -= ApplyRandomSpawnPoint;
				}

				UnityEngine.Object.Destroy (MyPlayerGameObject);
			}

			if (_myPirateHunter != null) {
				UnityEngine.Object.Destroy (_myPirateHunter.gameObject);
			}

			if (_previousMostWantedTracker != null) {
				// Destroying the Location component removes only that component, not the
				// GameObject it sits on.
				UnityEngine.Object.Destroy (_previousMostWantedTracker);
			}
                
            /* Remove all bots */
            if (_activeBots != null) {
                for (int l = _activeBots.Count - 1; l >= 0; l--) {
                    if (_activeBots[l].gameObject != null) {
                        UnityEngine.Object.Destroy(_activeBots[l].gameObject);
                    }
                }
            }

            /* Remove last task */
            if (_kraken != null) {
                SoundPlayer.Stop("Amb/Kraken");
                // World event objects come from the pool, so they are deactivated rather than
                // destroyed.
                _kraken.SetActive(false);
            }
            if (_maelstrom != null) {
                SoundPlayer.Stop("Amb/Maelstrom");
                _maelstrom.SetActive(false);
            }
            if (_cloudStorm != null) {
                SoundPlayer.Stop("Amb/Thunderstorm");
                _cloudStorm.SetActive(false);
            }
            if (_ghostShip != null) {
                SoundPlayer.Stop("Amb/Ghostship");
                _ghostShip.SetActive(false);
            }

            /* Hide ui */
			if (_killScreenObject != null) {
				SetCanvasGroupVisible (_killScreenObject, false);

				if (_killCamera != null && _killCamera.gameObject != null)
                {
					_killCamera.gameObject.SetActive (false);
				}
			}

			if (_ingameUiObject != null) {
				SetCanvasGroupVisible (_ingameUiObject, false);
			}

			/* Clean out triggers */
			_ghostShipSpawnTime = DateTime.MaxValue;
			_krakenSpawnTime = DateTime.MaxValue;
			_maelstromSpawnTime = DateTime.MaxValue;
			_cloudStormSpawnTime = DateTime.MaxValue;

			CurrentlyInGame = false;

			if (SocialServerInterface.Singleton () != null) {
				SocialServerInterface.Singleton ().SendNewOnlineStateMessage (PlayerState.Online);
			}

            GC.Collect();
        }

		/// <summary>
		/// Swaps in new lists instead of clearing the old ones, so a caller still holding a list
		/// from GetHumanClients keeps its old contents.
		/// </summary>
		public void ResetClientLists() {
			_myPlayerSessionInfo = new Client();
			_connectedPlayers = new List<Client>();
			_bots = new List<Client>();
			_allClientsInGame = new List<Client>();
			_shuffledStartingPositions = new List<Client>();
		}

		/// <summary>
		/// Switches the music to the score screen, then runs CleanUp.
		/// </summary>
		private void GameSessionOver()
		{
			SoundPlayer.Play ("Amb/Ocean", Fabric.EventAction.StopSound);
			SoundPlayer.Play ("Mus/Scorescreen", Fabric.EventAction.PlaySound);

			CleanUp();
		}

        // Game over grater than max game period, set should not dependent on local clock
		public void OnReceiveGameOver(FinishedServerResponse finishedGameMessage)
		{
			// Stored for Update, which opens the post lobby once the freeze has lasted 2.5
			// seconds.
			_gameOverMessage = finishedGameMessage;

			// If the local timer still has time, for example 2 seconds left when the message
			// arrives, the game freezes now; if it has already run out, the freeze is left to
			// UpdateGameTimer.
			int secondsLeft = Ship.ONE_SESSION_PLAY_TIME_SECONDS - (int)(DateTime.UtcNow - _onStartedTimer).TotalSeconds;
			if (secondsLeft > 0) { // Meaning countdown has not ended locally
				GameOverStopTime();
			}
		}

		/// <summary>
		/// Ends the match. It cleans up, unfreezes time, counts one more game played, fills the
		/// score screen from the server results, hides the level and shows the post-game UI.
		/// Outside custom games it disconnects; in a custom game it resets the client lists
		/// instead, so the next match starts from empty lists.
		/// </summary>
		public void ShowPostLobbyScreenAndDisconnect() {
			GameSessionOver ();

			// Make sure time is unfrozen
			Time.timeScale = 1f;

            // Local client tick
            SocialServerInterface networkingInterface = SocialServerInterface.Singleton();
            networkingInterface.Data().IncrementNumberOfGamesPlayed();

            /* Handle Player scores */
            JToken resultsToken;
            // The results list sits under key "r" of the server payload; it is serialized back to
            // text and parsed into PlayerScore objects.
            _gameOverMessage.SessionTopResults.TryGetValue("r", out resultsToken);
            if (resultsToken != null)
            {
                List<PlayerScore> playerScores = JsonConvert.DeserializeObject<List<PlayerScore>>(resultsToken.ToString(Formatting.None));

                // Fetch ship id
                foreach (PlayerScore score in playerScores)
                {
                    string playerId = score.PlayerId;
                    // Each score is matched to a client by account id, which attaches ship type,
                    // prestige and hat; a score with no matching client is left without them.
                    foreach (Client client in _allClientsInGame)
                    {
                        if (client.PlayerId.Equals(playerId))
                        {
                            score.boatId = client.ShipType;
                            score.prestige = client.ShipPrestige;
                            score.HatId = client.HatId;
                            break;
                        }
                    }
                }

                // Set up list after game
                GameObject.Find("Canvas UI/Postgame UI").GetComponent<PostGameController>().SetPlayerScores(playerScores);
            }

			// Remove active level
			GameObject activeLevelGameObject = GameObject.Find ("ActiveLevel");
			if (activeLevelGameObject != null) {
				activeLevelGameObject.SetActive (false);
			}

			// Show scorescreen
            SetCanvasGroupVisible(_postGameUiObject, true);

			// Bail
			if (networkingInterface.TargetGameType != GameTypes.CUSTOM) { // Not friendly game
				_networkModule.Disconnect();
			} else { // We won't get any disconnect messages from this, so clean out now..
				ResetClientLists ();
			}
		}

		/// <summary>
		/// Drives the end announcements from secondsLeft. The branches form an else-if chain, so at
		/// most one fires per frame and the first unfired threshold wins: at 25 seconds left the
		/// 30-second notice plays, and a later frame under 10 seconds plays the 10-second one. At 0
		/// or less it freezes the game unless the match has already ended.
		/// </summary>
		private void UpdateGameTimer()
		{
			if (_timerTextObject == null || MyPlayerObject == null) {
				return;
			}

			if (_setStart) {
				int secondsLeft = Ship.ONE_SESSION_PLAY_TIME_SECONDS - (int)(DateTime.UtcNow - _onStartedTimer).TotalSeconds;

				if (secondsLeft <= 30 && !_shown30SecLeft) {
					_shown30SecLeft = true;
					SoundPlayer.Play ("UI/TimesUp");

					SetAnnouncementText ("30 sec left".ToUpper ());
				} else if (secondsLeft <= 10 && !_shown10SecLeft) {
					_shown10SecLeft = true;
					SoundPlayer.Play ("UI/TimesUp");

					SetAnnouncementText ("10 sec left".ToUpper ());
				} else if (secondsLeft <= 3 && !_shown3SecLeft) {
					_shown3SecLeft = true;
					SoundPlayer.Play ("UI/TimesUp");

					SetAnnouncementEndText ("End in 3".ToUpper ());
				} else if (secondsLeft <= 2 && !_shown2SecLeft) {
					_shown2SecLeft = true;
					SoundPlayer.Play ("UI/TimesUp");

					SetAnnouncementEndText ("End in 2".ToUpper ());
				} else if (secondsLeft <= 1 && !_shown1SecLeft) {
					_shown1SecLeft = true;
					SoundPlayer.Play ("UI/TimesUp");

					SetAnnouncementEndText ("End in 1".ToUpper ());
				} else if (secondsLeft <= 0 && !_setEnd) {
					GameOverStopTime();
				}
			}
		}

		/// <summary>
		/// Freezes game time with timeScale 0 and stamps the real time; Update then waits for the
		/// game over message or times out.
		/// </summary>
		private void GameOverStopTime() {
			SoundPlayer.Play ("Mus/Endgame");

			SetAnnouncementEndText ("GAME OVER");
			_setEnd = true;
			Time.timeScale = 0f;

            _onGameOverFreezeTimeStarted = DateTime.UtcNow;
		}

        private void UpdatePlayerSkulls(int newSkulls) {
			if (_skullsTextObject == null) {
				return;
			}

			_skullsTextObject.text = string.Empty + newSkulls;
			_skullTextAnimation.Play ();
        }

        private void AddShipInfo(Ship script, int tier, int ammoType, int prestige) {
			script.ShipTier = tier;
			script.ShipAmmoType = ammoType;
			script.ShipPrestige = prestige;
        }

		/// <summary>
		/// Instantiates my ship at its start slot and swaps mesh, hat and shoot sounds for its ship
		/// type. It wires every Ship event to the handlers that inform the server and update my
		/// HUD, then points the camera at the new object. CleanUp must remove exactly these
		/// subscriptions.
		/// </summary>
		public void CreateMyPlayer(Client client) {
			MyPlayerGameObject = UnityEngine.Object.Instantiate (MyPlayerPrefab, Vector3.zero, Quaternion.identity) as GameObject;

			if (MyPlayerGameObject == null) {
                return;
            }

			ApplyRandomStartSpawnPointTransform (client.Id, MyPlayerGameObject);

            /* Add player specfic components */
			MyPlayerObject = MyPlayerGameObject.GetComponent<Player> ();
            MyPlayerObject.PlayerClient = client;
			MyPlayerObject.SetUpdateCallback (SendMyPosition);
			MyPlayerObject.SetShootCallback (SendMyShootMessage);
			MyPlayerObject.SetAimingCallbacks (SendMyPlayerStartedAiming, SendMyPlayerStoppedAiming);
            MyPlayerObject.SetAnnouncementText = SetAnnouncementText;

            /* Change mesh */
			MeshFilter filter = MyPlayerGameObject.GetComponentInChildren<MeshFilter>();
			if (filter != null) {
				filter.mesh = StoreConfig.Singleton ().GetMeshForShipId (client.ShipType);

				int shipAmmoType = StoreConfig.Singleton ().GetShipAmmoType (client.ShipType);
				MyPlayerObject.Ship.SetShipShootSounds (shipAmmoType);
			} else {
				Debug.LogWarning("Could not find mesh filter");
			}

            /* Change hat mesh */
			if (client.HatId > 0) {
				// A HatId of 0 or less means no hat; when there is a hat, its position comes from
				// the ship type.
				MeshFilter hatFilter = MyPlayerGameObject.transform.Find ("Mesh/Hat").GetComponentInChildren<MeshFilter> ();
				if (hatFilter != null) {
					hatFilter.mesh = StoreConfig.Singleton().GetMeshForHatId(client.HatId);
					hatFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(client.ShipType);
				} else {
					Debug.LogWarning("Failed to find own hat in mainMenu");
				}
			}

            /* Handle network actions */
			Ship shipScript = MyPlayerObject.GetComponent<Ship> ();

			// Auto-fired shots go through the shared SendShootMessage, while aimed shots go
			// through SendMyShootMessage set above.
			shipScript.OnAutoShoot = SendShootMessage;
			shipScript.ShipClient = client;
			AddShipInfo (shipScript, StoreConfig.Singleton ().GetShipTier (client.ShipType), StoreConfig.Singleton ().GetShipAmmoType (client.ShipType), client.ShipPrestige);

			// damage hearts
			shipScript.OnTakeDamage += SetActiveHearts;

            // Send to opponents
			shipScript.OnTakeDamage += SendDamageMessage;
			shipScript.OnRespawn += SendRespawn;
			shipScript.OnRespawn += HideKillCam;
			// SendKilledMessage is subscribed before CheckIfGameSessionOverAfterKilled, so skulls
			// are banked before the kill screen reads them.
			shipScript.OnKilled += SendKilledMessage;
			shipScript.OnKilled += CheckIfGameSessionOverAfterKilled;

			shipScript.OnHeartPickup += SendHeartPickedUpMessage;
			shipScript.OnCoinPickup += SendCoinPickedUpMessage;
			shipScript.OnBounce += SendBounce;
			shipScript.OnBarrelRoll += SendBarrelRoll;

			shipScript.RespawnMe += ApplyRandomSpawnPoint;

            PlayerCamera playerCamera = Camera.main.GetComponent<PlayerCamera>();
			// Child index 1 is passed to the camera as its second follow target, so the prefab's
			// child order matters.
			playerCamera.SetFollowObject (MyPlayerGameObject, MyPlayerGameObject.transform.GetChild (1).gameObject);

			_myStaticPlayerGameObject = MyPlayerGameObject;

			// Misc UI
			MyPlayerObject.AimHelperGroup = _aimingHelperGroup;
			MyPlayerObject.Dragger = _aimingHelperDragger;
			// A copied material lets this dragger change without altering the shared material
			// asset.
			MyPlayerObject.Dragger.material = new Material(MyPlayerObject.Dragger.material);
			MyPlayerObject.CannonUiMarkers = _cannonChargeMarkers;
		}

		/// <summary>
		/// Converts the server's event time into a local UTC time: seconds left = eventToHappenAt /
		/// 1000 minus the server clock now. Example: 95000 ms with the clock at 90.0 leaves 5
		/// seconds, so the spawn is set 5 seconds from now. Node numbers are shifted by one to skip
		/// the path root at index 0. Types 1, 2, 4 and 5 are handled; any other type is ignored.
		/// </summary>
		public void OnCreateEvent(CreateEventMessage eventMessage) {
			SoundPlayer.Play ("UI/Notification");

			int eventType = eventMessage.eventType;
			int spawnNode = eventMessage.nodeToSpawnAt;
			int direction = eventMessage.direction;
			float timeLeftInSec = ((float)eventMessage.eventToHappenAt) / 1000f - GetCurrentServerClock();

			if (eventType == 1) { // Maelstrom
				SetMaelstromSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1);
			} else if (eventType == 2) { // Kraken
				SetKrakenSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1, direction);
			} else if (eventType == 4) { // CloudStorm
				SetCloudStormSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1, direction);
			} else if (eventType == 5) { // Pirate Ship
				SetGhostSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1, direction);
			}
		}

		/// <summary>
		/// Shows the summon offer only when the player's coins cover its price; a zero price shows
		/// FREE with the coin icon hidden.
		/// </summary>
		public void OnEventOffer(EventOfferMessage message) {
			int currentCoins = SocialServerInterface.Singleton ().Data ().GetSoftCurrency();

			// Do not show event offer since player can't afford it
			if (currentCoins < message.EventCost) {
				SetCanvasGroupVisible (_offerCanvasGroup, false);
				return;
			}

			SetCanvasGroupVisible (_offerCanvasGroup, true);

			_coinText.text = string.Empty + SocialServerInterface.Singleton ().Data ().GetSoftCurrency ();
			_offerText.text = ("Summon " + GetEventName(message.EventType)).ToUpper();

			// In case cost is zero
			if (message.EventCost > 0) {
				_offerPrice.text = string.Empty + message.EventCost;
				_offerCoinImage.enabled = true;
			} else {
				_offerPrice.text = "Free".ToUpper ();
				_offerCoinImage.enabled = false;
			}

			_offerAcceptButton.interactable = true;

			// Add accept button event
			EventTrigger.Entry offerClickedEvent = new EventTrigger.Entry();
			offerClickedEvent.eventID = EventTriggerType.PointerClick;
			offerClickedEvent.callback = new EventTrigger.TriggerEvent();
			// On click it deducts the price locally, asks the server to summon the event at my
			// last death point, then clears the trigger and disables the button so the offer is
			// taken only once.
			offerClickedEvent.callback.AddListener ((eventData) =>{
				int coins = SocialServerInterface.Singleton ().Data ().GetSoftCurrency();
				SocialServerInterface.Singleton ().Data ().SetSoftCurrency(coins - message.EventCost);

				_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateAcceptOfferMessage(message.EventType, _lastKilledPosition.x, _lastKilledPosition.z));

				_offerAcceptButton.GetComponent<EventTrigger> ().triggers.Clear ();
				_offerAcceptButton.interactable = false;

				SetCanvasGroupVisible(_offerCanvasGroup, false);

				BlackfishAnalytics.UsedSink();

				SoundPlayer.Play("UI/Button");
			});

			// Clearing first leaves only this offer's listener on the button, even when several
			// offers arrive in a row.
			_offerAcceptButton.GetComponent<EventTrigger> ().triggers.Clear ();
			_offerAcceptButton.GetComponent<EventTrigger>().triggers.Add(offerClickedEvent);
		}

		/// <summary>
		/// Display names for the same event types OnCreateEvent handles; an unknown type gives an
		/// empty string.
		/// </summary>
		string GetEventName(int eventType) {
			if (eventType == 1) {
				return "Maelstrom";
			} else if (eventType == 2) {
				return "Kraken";
			} else if (eventType == 4) {
				return "Thunderstorm";
			} else if (eventType == 5) {
				return "Ghost Ship";
			}

			return string.Empty;
		}

		/// <summary>
		/// Works like OnCreateEvent, but also records the event type a player summoned and the
		/// summoner's name, which the matching spawn check uses for its label and announcement. An
		/// unknown summoner id leaves the name empty.
		/// </summary>
		public void OnCreatePlayerEvent(CreatePlayerEventMessage eventMessage) {
			SoundPlayer.Play ("UI/Notification");

			int eventType = eventMessage.eventType;
			int spawnNode = eventMessage.nodeToSpawnAt;
			int direction = eventMessage.direction;
			float timeLeftInSec = ((float)eventMessage.eventToHappenAt) / 1000f - GetCurrentServerClock();

			_playerSummonedEventId = eventType;
			_playerWhoSummonedName = string.Empty;
			Client player = GetClientForId(eventMessage.playerWhoSummonedEvent);
			if (player != null) {
				_playerWhoSummonedName = player.Username;
			}

			if (eventType == 1) { // Maelstrom
				SetMaelstromSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1);
			} else if (eventType == 2) { // Kraken
				SetKrakenSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1, direction);
			} else if (eventType == 4) { // CloudStorm
				SetCloudStormSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1, direction);
			} else if (eventType == 5) { // Pirate Ship
				SetGhostSpawnTime(DateTime.UtcNow.AddSeconds(timeLeftInSec), spawnNode + 1, direction);
			}
		}

		// Send time to spawn pirate ship from server
		public void SetGhostSpawnTime(DateTime spawnTime, int spawnNode, int direction)
		{
			// Each Set*SpawnTime call replaces any pending time for its event and re-arms the
			// one-shot spawn check.
			_ghostShipSpawnTime = spawnTime;
			_ghostShipSpawnNode = spawnNode;
			_ghostShipDirection = direction;

			_haveSpawnedGhostShipOnTime = false;
		}
        
		/// <summary>
		/// Applies a ghost ship shot reported by the server; the shot direction is kept flat by
		/// forcing its y to 0.
		/// </summary>
		public void OnGhostShipShoots(GhostShipShootsMessage shootMessage){
            if (_ghostShip != null) {
				MoveOnPath moveOnPath = _ghostShip.GetComponent<MoveOnPath>();
				moveOnPath.Shoot (0, new Vector3 (shootMessage.x, shootMessage.y, shootMessage.z), new Vector3 (shootMessage.dx, 0, shootMessage.dz));
            } else {
                Debug.LogError("Pirate ship does not exist");
            }
		}

		// Send time to spawn kraken from server
		public void SetKrakenSpawnTime(DateTime spawnTime, int spawnNode, int direction)
		{
			_krakenSpawnTime = spawnTime;
			_krakenSpawnNode = spawnNode;

			_haveSpawnedKrakenOnTime = false;

			_krakenDirection = direction;
		}

		// Send time to spawn maelstrom from server
		public void SetMaelstromSpawnTime(DateTime spawnTime, int node)
		{
			_maelstromSpawnTime = spawnTime;
			_maelstromSpawnNode = node;

			_haveSpawnedMaelstromOnTime = false;
		}

		// Send time to spawn CloudStorm from server
		public void SetCloudStormSpawnTime(DateTime spawnTime, int node, int direction)
		{
            _cloudStormSpawnNode = node;
			_cloudStormSpawnTime = spawnTime;

			_haveSpawnedCloudStormOnTime = false;

			_cloudDirection = direction;
		}

		// Pirate ship scripted event
		private void CheckIfShouldSpawnGhostShip()
		{
			// Fires once after the spawn time passes. It takes the ghost ship from the pool,
			// places it on its path node, labels and announces it, and hands MoveOnPath the node,
			// direction, 25000, the scheduled time rather than the current one, and the path.
			if (DateTime.Compare(DateTime.UtcNow, _ghostShipSpawnTime) > 0 && !_haveSpawnedGhostShipOnTime) {
				_haveSpawnedGhostShipOnTime = true;

				_ghostShip = PoolObject.Singleton ().GetGhostShipPrefabAndActivate ();
				_ghostShip.transform.position = _predefinedPathPoints [_ghostShipSpawnNode].position;
				_ghostShip.transform.rotation = Quaternion.identity;

				TextMesh textMesh = _ghostShip.transform.Find ("Name").GetComponent<TextMesh> ();
				MoveOnPath ghostShipMovePath = _ghostShip.GetComponent<MoveOnPath> ();

				if (_playerSummonedEventId == 5) {
					textMesh.text = _playerWhoSummonedName + "'s Ghost ship".ToUpper ();
					SetAnnouncementText (_playerWhoSummonedName + " summoned the Ghost Ship".ToUpper ());
					ghostShipMovePath.PlayerWhoSummoned = _playerWhoSummonedName;
				} else {
					textMesh.text = "Ghost Ship".ToUpper();
					SetAnnouncementText ("Ghost ship has arrived".ToUpper ());
				}

				ghostShipMovePath.Init (_ghostShipSpawnNode, _ghostShipDirection, 25000, _ghostShipSpawnTime, _predefinedPathPoints);

                SoundPlayer.Play("UI/GhostShipFanfare");
                SoundPlayer.Play("Amb/Ghostship", _ghostShip);
			}
		}

		// Key scripted event, called in the update method
		private void CheckIfShouldSpawnKraken()
		{
			// Same flow as the ghost ship, for the kraken and event type 2.
			if (DateTime.Compare(DateTime.UtcNow, _krakenSpawnTime) > 0 && !_haveSpawnedKrakenOnTime) {
				_haveSpawnedKrakenOnTime = true;

				_kraken = PoolObject.Singleton ().GetKrakenPrefabAndActivate ();
				_kraken.transform.position = _predefinedPathPoints [_krakenSpawnNode].position;
				_kraken.transform.rotation = Quaternion.identity;

				TextMesh textMesh = _kraken.transform.Find ("Name").GetComponent<TextMesh> ();
				MoveOnPath krakenMovePath = _kraken.GetComponent<MoveOnPath> ();

				if (_playerSummonedEventId == 2) {
					textMesh.text = _playerWhoSummonedName + "'s Kraken".ToUpper ();
					SetAnnouncementText (_playerWhoSummonedName + " summoned the Kraken".ToUpper ());
					krakenMovePath.PlayerWhoSummoned = _playerWhoSummonedName;
				} else {
					textMesh.text = "Kraken".ToUpper();
					SetAnnouncementText ("Kraken has arrived".ToUpper ());
				}

				krakenMovePath.Init (_krakenSpawnNode, _krakenDirection, 25000, _krakenSpawnTime, _predefinedPathPoints);

                SoundPlayer.Play("UI/KrakenFanfare");
				SoundPlayer.Play("Amb/Kraken", _kraken);
			}
		}

		// Key scripted event, called in the update method
		private void CheckIfShouldSpawnMaelstrom()
		{
			// Unlike the path events, the maelstrom keeps its pooled rotation and is started by
			// Mealstorm.Init with the scheduled time. Its name label is hidden unless a player
			// summoned it.
			if (DateTime.Compare(DateTime.UtcNow, _maelstromSpawnTime) > 0 && !_haveSpawnedMaelstromOnTime) {
				_haveSpawnedMaelstromOnTime = true;

				_maelstrom = PoolObject.Singleton ().GetMaelstromPrefabAndActivate ();
				_maelstrom.transform.position = _predefinedPathPoints [_maelstromSpawnNode].position;

				TextMesh textMesh = _maelstrom.transform.Find ("Name").GetComponent<TextMesh> ();
				if (_playerSummonedEventId == 1) {
					textMesh.text = _playerWhoSummonedName + "'s Maelstrom".ToUpper ();
					SetAnnouncementText (_playerWhoSummonedName + " summoned a Maelstrom".ToUpper ());
					_maelstrom.GetComponent<Mealstorm> ().PlayerWhoSummoned = _playerWhoSummonedName;
				} else {
					textMesh.gameObject.SetActive (false);
				}

				_maelstrom.GetComponent<Mealstorm> ().Init (_maelstromSpawnTime);

                SoundPlayer.Play("UI/MaelstromFanfare");
                SoundPlayer.Play("Amb/Maelstrom", _maelstrom);
			}
		}

		// Cloudstorm scripted event, called in the update method
		private void CheckIfShouldSpawnCloudStorm()
		{
			// Same path flow as the kraken, for event type 4; as with the maelstrom, its label is
			// hidden unless a player summoned it.
			if (DateTime.Compare(DateTime.UtcNow, _cloudStormSpawnTime) > 0 && !_haveSpawnedCloudStormOnTime) {

				_haveSpawnedCloudStormOnTime = true;

				_cloudStorm = PoolObject.Singleton().GetStormPrefabAndActivate();
				_cloudStorm.transform.position = _predefinedPathPoints [_cloudStormSpawnNode].position;
				_cloudStorm.transform.rotation = Quaternion.identity;

				TextMesh textMesh = _cloudStorm.transform.Find ("Name").GetComponent<TextMesh> ();
				MoveOnPath cloudStormMovePath = _cloudStorm.GetComponent<MoveOnPath> ();

				if (_playerSummonedEventId == 4) {
					textMesh.text = _playerWhoSummonedName + "'s Thunderstorm".ToUpper ();
					SetAnnouncementText (_playerWhoSummonedName + " summoned a Thunderstorm".ToUpper ());
					cloudStormMovePath.PlayerWhoSummoned = _playerWhoSummonedName;
				} else {
					textMesh.gameObject.SetActive (false);
				}

				cloudStormMovePath.Init (_cloudStormSpawnNode, _cloudDirection, 25000, _cloudStormSpawnTime, _predefinedPathPoints);
				
                SoundPlayer.Play("UI/ThunderstormFanfare");
				SoundPlayer.Play("Amb/Thunderstorm", _cloudStorm);
			}
		}

		/// <summary>
		/// Creates a bot simulated on this client. Its movement and shots reach the server through
		/// SendPosition and SendShootMessage, and its Ship events are sent like mine, but it gets
		/// no hearts HUD, kill screen or camera. RemoveBot undoes exactly these subscriptions.
		/// </summary>
		public void DelegateBot(Client client) {
			GameObject bot = UnityEngine.Object.Instantiate (BotPrefab, Vector3.zero, Quaternion.identity) as GameObject;

			// A failed instantiate leaves the client record with no bot object and nothing in
			// _activeBots.
			if (!bot) return;

			ApplyRandomStartSpawnPointTransform (client.Id, bot);

			Bot botScript = bot.GetComponent<Bot> ();
			botScript.BotClient = client;

			botScript.SetUpdateCallback (SendPosition);
			botScript.SetShootCallback (SendShootMessage);

			Ship shipScript = botScript.GetComponent<Ship> ();
			shipScript.ShipClient = client;

			MeshFilter filter = botScript.GetComponentInChildren<MeshFilter>();
			if (filter != null) {
				filter.mesh = StoreConfig.Singleton().GetMeshForShipId(client.ShipType);

				int shipAmmoType = StoreConfig.Singleton().GetShipAmmoType(client.ShipType);
				shipScript.SetShipShootSounds(shipAmmoType);
			}

			if (client.HatId > 0) {
				MeshFilter hatFilter = botScript.transform.Find("Mesh/Hat").GetComponentInChildren<MeshFilter>();
				if (hatFilter != null) {
					hatFilter.mesh = StoreConfig.Singleton().GetMeshForHatId(client.HatId);
					hatFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(client.ShipType);
				} else {
					Debug.LogWarning("Failed to find own hat in mainMenu");
				}
			}

            /* Add the bot ship script - server handles real events, client handles loading style */
			AddShipInfo (shipScript, StoreConfig.Singleton().GetShipTier (client.ShipType), StoreConfig.Singleton().GetShipAmmoType (client.ShipType), client.ShipPrestige);
			shipScript.OnTakeDamage += SendDamageMessage;
			shipScript.OnKilled += SendKilledMessage;
            shipScript.OnRespawn += SendRespawn;
			shipScript.OnHeartPickup += SendHeartPickedUpMessage;
			shipScript.OnCoinPickup += SendCoinPickedUpMessage;
			shipScript.OnBounce += SendBounce;
			shipScript.OnBarrelRoll += SendBarrelRoll;
			shipScript.RespawnMe += ApplyRandomSpawnPoint;

			botScript.GetComponent<NameTextLabel> ().SetText (botScript.BotClient.Username.Replace ("\"", string.Empty), 24, Color.white);

			_activeBots.Add(botScript);
		}

		/// <summary>
		/// Detaches the callbacks DelegateBot added, destroys the object, and drops its client from
		/// both lists; removing a client that is already gone does nothing.
		/// </summary>
		private void RemoveBot(Bot botToRemove)
		{
			if (botToRemove == null) {
				return;
			}

			botToRemove.SetUpdateCallback(null);
			botToRemove.SetShootCallback(null);

			Ship ship = botToRemove.GetComponent<Ship> ();
			if (ship != null) {
				ship.OnTakeDamage -= SendDamageMessage;
				ship.OnKilled -= SendKilledMessage;
                ship.OnRespawn -= SendRespawn;
				ship.OnHeartPickup -= SendHeartPickedUpMessage;
				ship.OnCoinPickup -= SendCoinPickedUpMessage;
				ship.OnBounce -= SendBounce;
				ship.OnBarrelRoll -= SendBarrelRoll;
				ship.RespawnMe -= ApplyRandomSpawnPoint;
			}

			UnityEngine.Object.Destroy(botToRemove.gameObject);

			_allClientsInGame.Remove(botToRemove.BotClient);
			_bots.Remove(botToRemove.BotClient);
		}

        /// <summary>
        /// Ship damage handler: only damage to my ship changes the hearts HUD, and index 1 of the
        /// parameters holds the hearts left.
        /// </summary>
        public void SetActiveHearts(int[]damageParameters, Vector3 bouncePosition)
        {
			int damagedId = damageParameters [0];
			int heartsLeft = damageParameters [1];

			if (damagedId != MyPlayerIdentity) {
				return;
			}

			SetActiveHearts (heartsLeft);
        }

		/// <summary>
		/// Three heart images. For hearts = 2, children 0 and 1 are filled and child 2 is empty; 0
		/// or less empties all three and 3 or more fills all three. The container is found by tag
		/// on first use.
		/// </summary>
		private void SetActiveHearts(int hearts)
		{
			if (_heartContainerGameObject == null) {
				_heartContainerGameObject = GameObject.FindGameObjectWithTag ("HeartContainer");
			}

			if (_heartContainerGameObject != null) {
				for (int i = 0; i < 3; i++) {
					if (i + 1 <= hearts) {
						_heartContainerGameObject.transform.GetChild (i).GetComponent<Image> ().sprite = FilledHeartSprite;
					} else {
						_heartContainerGameObject.transform.GetChild (i).GetComponent<Image> ().sprite = EmptyHeartSprite;
					}
				}
			}
		}

		/// <summary>
		/// Handles a leaving bot. The records are removed first; in the main menu no bot objects
		/// exist, so it stops there. Otherwise the matching Bot is torn down and removed from
		/// _activeBots.
		/// </summary>
		public void RemoveBot(RemovePlayerMessage removePlayerMessage) {
			Client botToRemove = GetClientForId (removePlayerMessage.PlayerIdentity);
			if (botToRemove == null) {
				return;
			}

			_allClientsInGame.Remove(botToRemove);
			_bots.Remove(botToRemove);

			if (Application.loadedLevel == MenuScenes.MAIN_MENU) { // Never setup in mainmenu loading game
				return;
			}

			for (int i = _activeBots.Count - 1; i >= 0; i--) {
				Bot currBot = _activeBots [i];
				if (removePlayerMessage.PlayerIdentity == currBot.BotClient.Id) {
					RemoveBot(currBot);
					_activeBots.RemoveAt(i);
					return;
				}
			}
		}

        /// <summary>
        /// Spawns a pirate hunter that targets my ship, at the nearest spawn point at least 8 units
        /// from me. Its movement, shots and ship events go through the same handlers as a bot's,
        /// except barrel rolls and respawn placement.
        /// </summary>
        public void CreateMyPirateHunter(DelegatePirateHunterMessage delegatePirateHunterMessage)
        {
			Vector3 respawnPosition = GenerateSpawnPointNearestPlayer();
			GameObject pirateHunter = UnityEngine.Object.Instantiate(PirateHunterPrefab, respawnPosition, Quaternion.identity) as GameObject;

			if (!pirateHunter) {
				Debug.LogError("Could not create my pirate hunter");
				return;
			}

			PirateHunter pirateHunterScript = pirateHunter.GetComponent<PirateHunter>();
			pirateHunterScript.PirateHunterId = delegatePirateHunterMessage.PirateHunterId;
            pirateHunterScript.TargetTransform = MyPlayerGameObject.transform;

			pirateHunterScript.SetUpdateCallback (SendPosition);
			pirateHunterScript.SetShootCallback (SendShootMessage);

			Ship shipScript = pirateHunterScript.GetComponent<Ship>();

			shipScript.OnTakeDamage += SendDamageMessage;
			shipScript.OnKilled += SendKilledMessage;
            shipScript.OnRespawn += SendRespawn;
			shipScript.OnHeartPickup += SendHeartPickedUpMessage;
			shipScript.OnCoinPickup += SendCoinPickedUpMessage;
			shipScript.OnBounce += SendBounce;

			pirateHunterScript.GetComponent<NameTextLabel> ().SetText ("Pirate Hunter", 24, Color.white);

			_myPirateHunter = pirateHunterScript;

			// cannon sounds
			shipScript.SetShipShootSounds (1);

            SoundPlayer.Play("UI/PiratehunterFanfare");
            SoundPlayer.Play("Amb/Piratehunter", pirateHunter);
        }

        /// <summary>
        /// Removes the hunter only when the id matches, undoing the subscriptions
        /// CreateMyPirateHunter added.
        /// </summary>
        public void RemoveMyPirateHunter(RemovePlayerMessage removePlayerMessage)
        {
			if (_myPirateHunter != null && _myPirateHunter.PirateHunterId == removePlayerMessage.PlayerIdentity) {
				_myPirateHunter.SetUpdateCallback(null);
				_myPirateHunter.SetShootCallback(null);

				Ship ship = _myPirateHunter.GetComponent<Ship>();
                ship.OnTakeDamage -= SendDamageMessage;
                ship.OnKilled -= SendKilledMessage;
                ship.OnRespawn -= SendRespawn;
                ship.OnHeartPickup -= SendHeartPickedUpMessage;
                ship.OnCoinPickup -= SendCoinPickedUpMessage;
                ship.OnBounce -= SendBounce;

				UnityEngine.Object.Destroy (_myPirateHunter.gameObject);
				_myPirateHunter = null;
			}
        }

        /* Creates all bots and clients */
		public void CreateOtherPlayer(Client client) {
			// Takes a pooled networked object for this id. A reused object already has its Ship
			// cached, so that Ship is Reset instead of being looked up again.
			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getReadyObject(client.Id);
			currentNetworkObject.Client = client;

			ApplyRandomStartSpawnPointTransform(client.Id, currentNetworkObject.gameObject);

			if (currentNetworkObject.NetworkedShip == null) {
				currentNetworkObject.NetworkedShip = currentNetworkObject.GetComponent<Ship>();
			} else {
				currentNetworkObject.NetworkedShip.Reset();
			}
			
			currentNetworkObject.NetworkedShip.ShipClient = client;
			AddShipInfo(currentNetworkObject.NetworkedShip, StoreConfig.Singleton().GetShipTier(client.ShipType), StoreConfig.Singleton().GetShipAmmoType(client.ShipType), client.ShipPrestige);

			int textSize = 24;
			Color initialColor = Color.white;

			// Friends' names are drawn larger, 28 instead of 24, and in red.
			bool isFriend = SocialServerInterface.Singleton().Data().IsAlreadyFriendWith(client.PlayerId);
			if (isFriend) {
				textSize = 28;
				initialColor = Color.red;
			}

			currentNetworkObject.GetComponent<NameTextLabel>().SetText(client.Username.Replace("\"", string.Empty), textSize, initialColor);

            /* Change mesh */
			MeshFilter filter = currentNetworkObject.GetComponentInChildren<MeshFilter>();
			if (filter != null) {
				filter.mesh = StoreConfig.Singleton().GetMeshForShipId(client.ShipType);

				int shipAmmoType = StoreConfig.Singleton().GetShipAmmoType(client.ShipType);
				currentNetworkObject.NetworkedShip.SetShipShootSounds(shipAmmoType);
			} else {
				Debug.LogWarning("Could not find mesh filter");
			}

			if (client.HatId > 0) {
				MeshFilter hatFilter = currentNetworkObject.transform.Find ("Mesh/Hat").GetComponentInChildren<MeshFilter> ();
				if (hatFilter != null) {
					hatFilter.mesh = StoreConfig.Singleton().GetMeshForHatId(client.HatId);
					hatFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(client.ShipType);
				} else {
					Debug.LogWarning("Failed to find own hat in mainMenu");
				}
			}
		}

		/// <summary>
		/// Drops the client record, then removes the lobby preview if the main menu is loaded, or
		/// releases the pooled ship during a match.
		/// </summary>
		public void RemoveOtherPlayer(RemovePlayerMessage removeObject) {
			Client otherPlayerClient = GetClientForId (removeObject.PlayerIdentity);

			if (otherPlayerClient == null) {
				return;
			}

			_allClientsInGame.Remove (otherPlayerClient);
			_connectedPlayers.Remove (otherPlayerClient);

			if (Application.loadedLevel == MenuScenes.MAIN_MENU) {//we are in the main menu
				SocialServerInterface networkingInterface = SocialServerInterface.Singleton ();
				// When game mode is set to server selection
				if (networkingInterface.TargetGameType == GameTypes.RANDOM) {
					if (_loadingGameController != null) {
						_loadingGameController.RemoveShipPreviewFromMainMenu(otherPlayerClient.PlayerId);
					} else {
						Debug.LogError("Could not add ship preview while with loading game controller");
					}
				} else if (networkingInterface.TargetGameType == GameTypes.CUSTOM || networkingInterface.TargetGameType == 4) {
					if (_friendLobbyController != null) {
						_friendLobbyController.RemoveShipPreviewFromMainMenu(otherPlayerClient.PlayerId);
					} else {
						Debug.LogError("Could not add ship preview while with loading game controller");
					}
				}
				return;
			}

			NetworkedObject shipToRemove = _pooledNetworkObjects.getActiveObject(removeObject.PlayerIdentity, true);
			if (shipToRemove != null) {
				if (_loadingGameController != null) {
					_loadingGameController.RemoveShipPreviewFromMainMenu(shipToRemove.Client.PlayerId);
				}

				// Remove all potential locaters
				Location[] allLocationComponents = shipToRemove.GetComponentsInChildren<Location>(true);
				if (allLocationComponents != null) {
					for (int k = 0; k < allLocationComponents.Length; k++) {
						Location currentLocation = allLocationComponents [k];
						currentLocation.transform.SetParent (null);
						currentLocation.transform.localPosition = Vector3.zero;
						currentLocation.DisplayOnScreen = false;
						currentLocation.DisplayOffScreen = false;
					}
				}

				// Remove attached cameras
				Camera[] allAttachedCameras = shipToRemove.GetComponentsInChildren<Camera>(true);
				for (int l = 0; l < allAttachedCameras.Length; l++) {
					allAttachedCameras [l].transform.SetParent (null);
				}

				_pooledNetworkObjects.releaseObject(removeObject.PlayerIdentity);
			}
		}

		/// <summary>
		/// Sets a flag for the main menu to report the host leaving. If the main menu is loaded and
		/// the player is in a friend lobby, it clears autoFriendPlayMenuAsGuestAtMainMenuLoad and
		/// exits the lobby.
		/// </summary>
		public void HostLeftGame() {
			ApplicationConfig.Singleton().showHostLeftAtMainMenuLoad = true;
			
			if (Application.loadedLevel == MenuScenes.MAIN_MENU) {
				if (_friendLobbyController != null && _friendLobbyController.isInFriendLobby()) {
					ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
					_friendLobbyController.ExitFriendGame();
				}
			}
		}

		///////////////
		// Message handles
		///////////////

        // Send position, should this also set game includes AI opponents data?
		public void SendMyPosition(Vector3 position, float yRotation, int turnCounter) {
			SendPosition (MyPlayerIdentity, position, yRotation, turnCounter);
		}

		// Let my opponents know my location
		public void SendPosition(int playerIdentity, Vector3 position, float yRotation, int turnCounter) {

			if (HasGameSessionEnded ()) {
				return;
			}

			// Stamped with my current server clock so receivers can compute the lag with
			// GetDeltaServerClock.
			float currentServerClock = GetCurrentServerClock();
			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateUpdateMessage(playerIdentity, position, yRotation, turnCounter, currentServerClock));
		}

		public void SendBounce(int playerIdentity, Vector3 position, int landTurnState) {

			// The local crash sound and camera shake still play after the match ends; only the
			// network send stops.
			if (playerIdentity == MyPlayerIdentity) {
				SoundPlayer.Play("Sfx/Crash", MyPlayerGameObject);

				MyPlayerObject.PlayerCamera.TinyShake ();
			}

			if (HasGameSessionEnded ()) {
				return;
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateBounceMessage(playerIdentity, position, landTurnState, GetCurrentServerClock()));
		}

		public void SendBarrelRoll(int playerIdentity, Vector3 targetPosition, int toTheRight) {
			
			if (playerIdentity == MyPlayerIdentity) {
				MyPlayerObject.PlayerCamera.TinyShake ();
			}

			if (HasGameSessionEnded ()) {
				return;
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateBarrelRollMessage(playerIdentity, toTheRight, targetPosition, GetCurrentServerClock()));
		}

		public void HideKillCam(int playerIdentity, Vector3 position, float yRotation) {
			if (MyPlayerIdentity == playerIdentity) {
                SetCanvasGroupVisible(_ingameUiObject, true);
                SetCanvasGroupVisible(_killScreenObject, false);
				_killCamera.gameObject.SetActive (false);
			}
		}

		public void SendRespawn(int playerIdentity, Vector3 position, float yRotation)
		{
			// My respawn refills the hearts HUD to the starting count.
			if (MyPlayerIdentity == playerIdentity) {
				SetActiveHearts (Ship.SHIP_STARTING_HEARTS);
			}

			if (HasGameSessionEnded ()) {
				return;
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateRespawnMessage(playerIdentity, position, yRotation));
		}

        public void SendMyPlayerStartedAiming(Vector3 position)
        {
			if (HasGameSessionEnded ()) {
				return;
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateStartedAimingMessage(MyPlayerIdentity, position));
        }

        /// <summary>
        /// Stopping aim sends nothing; on remote ships the aiming flag is cleared by shots,
        /// position updates and respawns instead.
        /// </summary>
        public void SendMyPlayerStoppedAiming(Vector3 position)
        {
        }
        
		// When local player is aimed to shoot
		public void SendMyShootMessage(Vector3 position, Vector3 direction, int numberOfCannons, int seed) {
			if (HasGameSessionEnded ()) {
				return;
			}

			// Parameter order is id, cannons, seed and life id, matching the indexes
			// SendShootMessage reads.
			int[] shootingParameters = new int[] { MyPlayerIdentity, numberOfCannons, seed, _myPlayerSessionInfo.LifeId};
            SendShootMessage(shootingParameters, position, direction);
		}

		public void SendShootMessage(int[] shootingParameters, Vector3 position, Vector3 direction) {
			if (HasGameSessionEnded()) {
				return;
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateShootMessage(shootingParameters[0], position, direction, shootingParameters[1], shootingParameters[2], GetCurrentServerClock(), shootingParameters[3]));
		}

		/// <summary>
		/// Reads damaged id, hearts left, damager id, damager life id and projectile id, in that
		/// order. It sends the damage, plays my +1 skull or a camera shake where they apply, then
		/// updates the skull records and placement locally without waiting for the server.
		/// </summary>
		public void SendDamageMessage(int[] damageParameters, Vector3 bounceTargetLocation) {
			

			if (HasGameSessionEnded()) {
				return;
			}

			int damagedId = damageParameters [0];
			int heartsLeft = damageParameters [1];
			int damagerId = damageParameters [2];
			int damagerLifeId = damageParameters [3];
			int projectileId = damageParameters [4];

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateDamageMessage(damagedId, heartsLeft, bounceTargetLocation, damagerId, damagerLifeId, projectileId));

			if (MyPlayerIdentity == damagerId) {
				MyPlayerObject.Ship.PlaySkullAnimation (bounceTargetLocation, 1);
			}

			if (MyPlayerIdentity == damagedId) {
				MyPlayerObject.PlayerCamera.SmallShake ();
			}

			UpdateClientsAfterDamage (damagedId, damagerId, damagerLifeId);

			RefreshPlacement ();
		}

        /// <summary>
        /// Reads victim, killer, killer life id and projectile id. It sends the death with the
        /// victim's skull reward, then applies cannons, skulls and kill text locally, mirroring
        /// OtherPlayerKilled for deaths the server reports.
        /// </summary>
        public void SendKilledMessage(int[] killedMessageArguments, Vector3 killedPosition)
        {

			if (HasGameSessionEnded()) {
				return;
			}

			int victimId = killedMessageArguments [0];
			int killerId = killedMessageArguments [1];

			if (victimId != MyPlayerIdentity && killerId == MyPlayerIdentity) {
				GameObject victimGameObject = GetGameObjectForId (victimId);
				if (victimGameObject != null) {
					SoundPlayer.Play ("Sfx/SinkEnemy", victimGameObject);
				}
			}

			Client victim = GetClientForId (victimId);
			int skullReward = victim != null ? victim.GetSkullRewardForThisShip () : 1;
			int lifeId = killedMessageArguments [2];

			if (victimId.Equals(MyPlayerIdentity)) {
				_lastKilledPosition = killedPosition;

				SoundPlayer.Play ("Sfx/Death", MyPlayerGameObject);
                MyPlayerObject.CheckIfAimingWhileKilled();
                _aimingHelperGroup.alpha = 0f;
			}

			int projectileId = killedMessageArguments [3];
            _networkModule.SendStringToGameServer(GameServerMessageCreator.CreateDeathMessage(victimId, killerId, killedPosition, skullReward, lifeId, projectileId));

			// Get cannons before stats have been updated
			bool showAddExtraCannonText = false;
			if (_myPlayerSessionInfo != null && MyPlayerObject != null && MyPlayerObject.Ship != null) {
				// Example: with ExtraCannons one below the maximum, +1 cannon is still shown,
				// because IncreaseCannonsAfterKill then adds the last one.
				showAddExtraCannonText = killerId == MyPlayerIdentity && lifeId == _myPlayerSessionInfo.LifeId && MyPlayerObject.Ship.ExtraCannons < Ship.SHIP_MAX_EXTRA_CANNONS;
			}

			// Reward with extra cannons
			IncreaseCannonsAfterKill(killerId, lifeId);

			// Update server stats right away but don't wait for response
			UpdateClientsAfterKill (victimId, killerId, lifeId, skullReward, projectileId);

			// Show skull reward
			if (killerId.Equals(MyPlayerIdentity)) {
				MyPlayerObject.Ship.PlaySkullAnimation (killedPosition, skullReward);
			}

			ShowKillText (killerId, victimId, showAddExtraCannonText);

			// Show extra cannon text
			if (showAddExtraCannonText) {
                GameObject plusCannonObject = PoolObject.Singleton().GetPlusCannonPrefabAndActivate();
                if (plusCannonObject) {
                    plusCannonObject.transform.position = killedPosition;
                }
			}

			RefreshPlacement ();
        }

        public void SendHeartPickedUpMessage(int playerId, int pickupId)
        {
			if (HasGameSessionEnded ()) {
				return;
			}

			if (playerId == MyPlayerIdentity) {				
				// My hearts HUD is refreshed from the player's current heart count.
				SetActiveHearts (MyPlayerObject.GetPlayerHearts ());
				SoundPlayer.Play ("Sfx/PickupHeart", MyPlayerGameObject);
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateHeartPickupMessage(playerId, pickupId));

        }

        public void SendCoinPickedUpMessage(int playerId, int pickupId)
        {
			if (HasGameSessionEnded ()) {
				return;
			}

			// A coin pickup adds 1 to my local soft currency right away; the server is told
			// separately below.
			if (playerId == MyPlayerIdentity) {
				SoundPlayer.Play ("Sfx/Pickup", MyPlayerGameObject);

				int currentSoftCurrency = SocialServerInterface.Singleton ().Data ().GetSoftCurrency ();
				SocialServerInterface.Singleton ().Data ().SetSoftCurrency (currentSoftCurrency + 1);
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateCoinPickupMessage(playerId, pickupId));

			
        }

        public void SendMySkullCounterMessage(int skullCount)
        {
			if (HasGameSessionEnded ()) {
				return;
			}

			_networkModule.SendStringToGameServer(GameServerMessageCreator.CreateUpdateSkullCountMessage(skullCount));
        }

        /* Callbacks for runtime */

        public void OtherPlayerStartedAiming(PlayerStartedAimingMessage aimingMessage)
        {
			if (HasGameSessionEnded()) {
				return;
			}

			// A remote aim snaps the ship to the reported x and z on the water plane, with y at 0,
			// and keeps its rotation.
			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(aimingMessage.PlayerIdentity, true);
			if (currentNetworkObject != null) {
				currentNetworkObject.NetworkedShip.setIsAiming(true);
				Ship ship = currentNetworkObject.NetworkedShip;

				Vector3 newPosition = ship.transform.position;
				newPosition.x = aimingMessage.x;
				newPosition.y = 0;
				newPosition.z = aimingMessage.z;

				ship.transform.position = newPosition;
			}
        }

        public void OtherPlayerStoppedAiming(PlayerStoppedAimingMessage aimingMessage)
        {
			if (HasGameSessionEnded()) {
				return;
			}

			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(aimingMessage.PlayerIdentity, true);
			if (currentNetworkObject != null) {
				currentNetworkObject.NetworkedShip.setIsAiming(false);
				Ship ship = currentNetworkObject.NetworkedShip;

				Vector3 newPosition = ship.transform.position;
				newPosition.x = aimingMessage.x;
				newPosition.y = 0;
				newPosition.z = aimingMessage.z;

				ship.transform.position = newPosition;
			}
        }

		public void OtherPlayerBounced(BouncePlayerMessage bounceMessage) {
			if (HasGameSessionEnded() || bounceMessage == null) {
				return;
			}

			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(bounceMessage.PlayerIdentity, true);
			if (currentNetworkObject != null && currentNetworkObject.NetworkedShip != null) { 
				float timeLag = GetDeltaServerClock (bounceMessage.Time);

				currentNetworkObject.NetworkedShip.NetworkBounce (new Vector3(bounceMessage.targetBounceX, bounceMessage.targetBounceY, bounceMessage.targetBounceZ), bounceMessage.landTurnState, timeLag);
			}
		}

		public void OtherPlayerBarrelRolled(BarrelRollMessage barrelRollMessage) {
			if (HasGameSessionEnded() || barrelRollMessage == null) {
				return;
			}

			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(barrelRollMessage.PlayerIdentity, true);
			if (currentNetworkObject != null && currentNetworkObject.NetworkedShip != null) {

				// Barrel rolls use a quarter of the lag, so a clamped -0.175 becomes about -0.044.
				float timeLag = GetDeltaServerClock (barrelRollMessage.Time) * 0.25f;

				Vector3 targetPosition = new Vector3 (barrelRollMessage.TargetX, barrelRollMessage.TargetY, barrelRollMessage.TargetZ);

				currentNetworkObject.NetworkedShip.NetworkStartBarrelRoll (barrelRollMessage.ToTheRight == 1, targetPosition, timeLag);
			}
		}

		public void OtherPlayerShot(PlayerShootMessage shootMessage) {
			if (HasGameSessionEnded() || shootMessage == null) {
				return;
			}

			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(shootMessage.PlayerIdentity, true);
			if (currentNetworkObject != null) {
				Ship ship = currentNetworkObject.NetworkedShip;
                if (ship == null) {
                    return;
                }

				Vector3 newPosition = ship.transform.position;
				newPosition.x = shootMessage.x;
				newPosition.y = 0;
				newPosition.z = shootMessage.z;

				ship.transform.position = newPosition;

				float timeLag = GetDeltaServerClock (shootMessage.time);

				ship.Shoot (shootMessage.numberOfCannons, shootMessage.seed, newPosition, new Vector3 (shootMessage.dx, currentNetworkObject.transform.position.y, shootMessage.dz), timeLag, shootMessage.lifeId, true);
				ship.setIsAiming (false);

                // A negative lag moves the ship forward by that many seconds at base speed to
                // catch up; for example, -0.1 gives 0.1 seconds of travel.
                if (timeLag < 0f) {
                    ship.NetworkMoveForward(-timeLag, Ship.SHIP_BASE_SPEED);
                }
			}
		}

		public void OtherPlayerDamaged(DamagePlayerMessage damageMessage) {
			if (HasGameSessionEnded() || damageMessage == null) {
				return;
			}

			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(damageMessage.PlayerIdentity, true);

			if ((MyPlayerIdentity == damageMessage.damagerId) && currentNetworkObject != null && currentNetworkObject.NetworkedShip != null && MyPlayerObject.Ship != null) {
				MyPlayerObject.Ship.PlaySkullAnimation (currentNetworkObject.NetworkedShip.transform.position, 1);
			}

			if (currentNetworkObject != null && currentNetworkObject.NetworkedShip != null) {
				currentNetworkObject.NetworkedShip.SetTakenDamageNow(new Vector3(damageMessage.targetBounceX, damageMessage.targetBounceY, damageMessage.targetBounceZ), damageMessage.remainingHearts);
			}

			/* Remove projectile */
			Projectile projectile = PoolObject.Singleton().GetProjectileForId(damageMessage.projectileId);
			if (projectile) {
				projectile.DetachTailAndDestroy();
			}

			// Skull records and placement update even when the damaged ship is not in the pool.
			UpdateClientsAfterDamage (damageMessage.PlayerIdentity, damageMessage.damagerId, damageMessage.damagerLifeId);
			RefreshPlacement ();
		}

        /* Got killed from the server, update terrorstrike for everyone */
        public void OtherPlayerKilled(PlayerKilledMessage killedMessage)
        {
			if (HasGameSessionEnded() || killedMessage == null) {
				return;
			}

			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(killedMessage.PlayerIdentity, true);
			bool isKillerLocalShip = killedMessage.KillerIdentity.Equals (MyPlayerIdentity);

			if (currentNetworkObject != null && currentNetworkObject.NetworkedShip != null && currentNetworkObject.Client != null) {
				NetworkedObject killedObject = currentNetworkObject;

				killedObject.NetworkedShip.setIsAiming (false);

				// Advancing the victim's LifeId means later kills or hits credited to its previous
				// life are banked straight into SessionsSkulls.
				killedObject.Client.LifeId++;

				Vector3 positionOfDeath = new Vector3 (killedMessage.x, killedMessage.y, killedMessage.z);

				killedObject.NetworkedShip.PlayDeathAnimation (positionOfDeath, killedMessage.KillerIdentity);

				if (isKillerLocalShip) {
					killedObject.NetworkedShip.PlaySkullAnimation (positionOfDeath, killedMessage.SkullReward);
				}

				if (killedObject.TextMesh != null) {
					// The name label turns invisible while the ship is dead; OtherPlayerRespawned
					// sets it back to white.
					killedObject.TextMesh.color = Color.clear;
				}

				if (killedMessage.KillerIdentity == MyPlayerIdentity) {
					SoundPlayer.Play ("Sfx/SinkEnemy", currentNetworkObject.gameObject);
				}
			}

			Projectile projectile = PoolObject.Singleton ().GetProjectileForId (killedMessage.projectileId);
			if (projectile) {
				projectile.DetachTailAndDestroy ();
			}

			// Get cannons before stats have been updated
			bool showAddExtraCannonText = false;
			if (_myPlayerSessionInfo != null && MyPlayerObject != null && MyPlayerObject.Ship != null) {
				showAddExtraCannonText = killedMessage.KillerIdentity == MyPlayerIdentity && killedMessage.killerLifeId == _myPlayerSessionInfo.LifeId && MyPlayerObject.Ship.ExtraCannons < Ship.SHIP_MAX_EXTRA_CANNONS;
			}

			// Reward with extra cannons
            IncreaseCannonsAfterKill(killedMessage.KillerIdentity, killedMessage.killerLifeId);

			// Update server stats right away but don't wait for response
			UpdateClientsAfterKill (killedMessage.PlayerIdentity, killedMessage.KillerIdentity, killedMessage.killerLifeId, killedMessage.SkullReward, killedMessage.projectileId);

			ShowKillText (killedMessage.KillerIdentity, killedMessage.PlayerIdentity, showAddExtraCannonText);

			// Show extra cannon text
			if (showAddExtraCannonText) {
                GameObject plusCannonObject = PoolObject.Singleton().GetPlusCannonPrefabAndActivate();
				if (plusCannonObject) {
					plusCannonObject.transform.position = new Vector3(killedMessage.x, killedMessage.y, killedMessage.z);
				}
			}

			RefreshPlacement ();
		}

		public void EnableHeartPickup(EnableHeartPickupMessage enablePickupMessage)
		{
			if (HasGameSessionEnded() || enablePickupMessage == null) {
				return;
			}

			int heartId = enablePickupMessage.PickupId;
			// The index points into the HashId-sorted list from SetupHeartPickups; out-of-range
			// ids are logged and ignored.
			if (_heartPickupables != null && heartId >= 0 && heartId < _heartPickupables.Count) {
				_heartPickupables [heartId].SetPickupable ();
			} else {
				Debug.LogError("Server tried to enable invalid heart pickup " + heartId);
			}
		}

		public void EnableCoinPickup(EnableCoinPickupMessage enablePickupMessage)
		{
			if (HasGameSessionEnded() || enablePickupMessage == null) {
				return;
			}

			int coinId = enablePickupMessage.PickupId;
			if (_coinPickupables != null && coinId >= 0 && coinId < _coinPickupables.Count) {
				_coinPickupables [coinId].SetPickupable ();
			} else {
				Debug.LogError("Server tried to enable invalid coin pickup " + coinId);
			}
		}

		public void OtherPlayerHeartPickup(HeartPickupMessage pickupMessage) {
			if (HasGameSessionEnded() || pickupMessage == null) {
				return;
			} 

			int heartId = pickupMessage.PickupId;
			if (heartId >= 0 && heartId < _heartPickupables.Count) {
				_heartPickupables [heartId].Pickup ();

				NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(pickupMessage.PlayerId, true);
				if (currentNetworkObject != null) {
					// The networked ship that picked the heart up gets one heart back.
					currentNetworkObject.NetworkedShip.Heal (1);
				}
			} else {
				Debug.LogError("Player " + pickupMessage.PlayerId + " tried to pickup invalid heart " + heartId);
			}
		}

		public void OtherPlayerCoinPickup(CoinPickupMessage pickupMessage) {
			if (HasGameSessionEnded() || pickupMessage == null) {
				return;
			}
			int coinId = pickupMessage.PickupId;
			if (coinId >= 0 && coinId < _coinPickupables.Count) {
				_coinPickupables [coinId].Pickup ();

				// Nothing to do, for the local actor..
			} else {
				Debug.LogError("Player " + pickupMessage.PlayerId + " tried to pickup invalid coin " + coinId);
			}
		}

        public void ShowKillText(int killerId, int killedId, bool showAddExtraCannonText)
        {
			if (HasGameSessionEnded()) {
				return;
			}

			// Restarts the kill text animation from its first frame, even if it is already
			// playing.
			_killTextUiAnimator.Play("killTextUI",-1,0f);
            _killerScreenKillerNameText.text = GetGameObjectNameForId(killerId);
            _killedScreenKillerNameText.text = GetGameObjectNameForId(killedId);

			if (showAddExtraCannonText) {
				_killedScreenKillerNameText.text += " (+1 cannon)".ToUpper ();
			}
        }

        /* Increase cannons */
		public void IncreaseCannonsAfterKill(int killerIdentity, int killerLifeId) {
			// Only a kill from the killer's current life adds a cannon. Bots are matched by both
			// id and LifeId; networked humans' cannons are not changed here.
			if (killerIdentity == MyPlayerIdentity) {
				
				// Still same life, increment my local counter also
				if (killerLifeId == _myPlayerSessionInfo.LifeId) {
                    MyPlayerObject.Ship.AddOneCannon();
				}
			} else {
				// Have to check for bots separately..
				for (int i = 0; i < _activeBots.Count; i++) {
					Bot currBot = _activeBots [i];
					if (currBot.BotClient.Id == killerIdentity && currBot.BotClient.LifeId == killerLifeId) {
						currBot.GetComponent<Ship> ().AddOneCannon ();
					}
				}
			}
		}

		public void OtherPlayerRespawned(PlayerRespawnedMessage respawnMessage) {
			if (HasGameSessionEnded() || respawnMessage == null) {
				return;
			}

			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(respawnMessage.PlayerIdentity, true);

			// Set invisible, object will update later
			if (currentNetworkObject != null) {
                currentNetworkObject.NetworkedShip.setIsAiming(false);

                Ship ship = currentNetworkObject.NetworkedShip;
                if (ship == null) {
                    return;
                }

                Vector3 newPosition = ship.transform.position;
                newPosition.x = respawnMessage.x;
                newPosition.y = 0;
                newPosition.z = respawnMessage.z;

                ship.transform.position = newPosition;
                // Snaps the ship to the reported position and yaw before NetworkRespawn.
                ship.transform.rotation = Quaternion.Euler(0, respawnMessage.rotY, 0);

				currentNetworkObject.NetworkedShip.NetworkRespawn(newPosition);

				if (currentNetworkObject.TextMesh != null) {
					currentNetworkObject.TextMesh.color = Color.white;
				}
			}
		}

		public void UpdateOtherPlayer(UpdatePlayerMessage updateObject) {
			if (HasGameSessionEnded() || updateObject == null)
			{
				return;
			}

			// Only update visible objects
			NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(updateObject.PlayerIdentity, true);

			if (currentNetworkObject != null) {

                Ship ship = currentNetworkObject.NetworkedShip;
                if (ship == null) {
                    return;
                }

                Vector3 newPosition = ship.transform.position;
                newPosition.x = updateObject.x;
                newPosition.y = 0;
                newPosition.z = updateObject.z;

                ship.transform.position = newPosition;
                ship.transform.rotation = Quaternion.Euler(0, updateObject.rotY, 0);
				ship.setIsAiming (false);

				// Catch-up speed depends on the turn counter: 1 or less uses base speed, anything
				// higher uses top speed.
				float timeLag = GetDeltaServerClock (updateObject.time);

                currentNetworkObject.NetworkedShip.NetworkTurn(updateObject.turnCounter, timeLag);
                if (timeLag < 0f) {
                    ship.NetworkMoveForward(-timeLag, (updateObject.turnCounter <= 1) ? Ship.SHIP_BASE_SPEED : Ship.SHIP_TOP_SPEED);
                }
			}
		}

		/// <summary>
		/// One tracker object follows the most wanted ship. An id of -1 hides it, my id attaches it
		/// to me with an announcement, and other ids are searched among networked ships and then
		/// bots; if nothing matches, it is hidden.
		/// </summary>
		public void NewMostWantedPlayer(NewMostWantedMessage newMostWantedMessage) {
			if (HasGameSessionEnded() || newMostWantedMessage == null) {
				return;
			}

			if (_previousMostWantedTracker == null) {
				Debug.LogWarning ("Most Wanted Tracker is null, deleted?");
				return;
			}

			if (newMostWantedMessage.PlayerId == -1) {
                _previousMostWantedTracker.DisplayOnScreen = false;
                _previousMostWantedTracker.DisplayOffScreen = false;
				return;
			}

			// Update my own
			if (newMostWantedMessage.PlayerId == MyPlayerIdentity) {
                _previousMostWantedTracker.transform.SetParent(MyPlayerGameObject.transform);
                _previousMostWantedTracker.transform.localPosition = Vector3.zero;
                _previousMostWantedTracker.tag = "MostWantedTracker";

				SoundPlayer.Play ("UI/MostSkulls");
				SetAnnouncementText ("You are a badass boat".ToUpper ());

                _previousMostWantedTracker.DisplayOnScreen = true;
                _previousMostWantedTracker.DisplayOffScreen = true;
			} else {
				// Update player
				NetworkedObject currentNetworkObject = _pooledNetworkObjects.getActiveObject(newMostWantedMessage.PlayerId, false);
				if (currentNetworkObject != null) {
                    _previousMostWantedTracker.transform.SetParent(currentNetworkObject.transform);
                    _previousMostWantedTracker.transform.localPosition = Vector3.zero;
                    _previousMostWantedTracker.tag = "MostWantedTracker";

                    _previousMostWantedTracker.DisplayOnScreen = true;
                    _previousMostWantedTracker.DisplayOffScreen = true;
				} else {
                    // Update bot
                    for (int j = 0; j < _activeBots.Count; j++) {
                        Bot bot = _activeBots[j];
                        if (bot.BotClient != null && bot.BotClient.Id == newMostWantedMessage.PlayerId) {
                            _previousMostWantedTracker.transform.SetParent(bot.transform);
                            _previousMostWantedTracker.transform.localPosition = Vector3.zero;
                            _previousMostWantedTracker.tag = "MostWantedTracker";

                            _previousMostWantedTracker.DisplayOnScreen = true;
                            _previousMostWantedTracker.DisplayOffScreen = true;
                            return;
                        }
                    }

                    // Should not happen?
					Debug.LogError("Could not find the player object that is most wanted: " + newMostWantedMessage.PlayerId);

					_previousMostWantedTracker.DisplayOnScreen = false;
					_previousMostWantedTracker.DisplayOffScreen = false;
				}
			}
		}

        public void OnDailyChallengeHighlight(DailyChallengeHighlightMessage message)
        {
            SetUpDailyChallenge(message.dailyChallengeKey, message.progression);
        }

        /// <summary>
        /// Marks the challenge done in the player's data and shows it as full; a goal of 10 shows
        /// 10/10.
        /// </summary>
        public void OnDailyChallengeCompleted(DailyChallengeCompletedMessage message)
        {
            AwardsConfig awardInfo = AwardsConfig.Singleton();
            string description = awardInfo.GetAwardDescription(message.dailyChallengeKey);
            int goal = awardInfo.GetAwardGoal(message.dailyChallengeKey);

            // Mark as done
            SocialServerInterface.Singleton().Data().SetDailyChallengeCompleted(message.dailyChallengeKey);
            _dailyChallengeShowTime = DateTime.UtcNow;
            _dailyChallengeCanvasGroup.alpha = 1f;
            _dailyChallengeDescription.text = ("Completed: " + description).ToUpper();
            _dailyChallengeProgressText.text = goal + "/" + goal;
            _dailyChallengeProgressImage.fillAmount = 1.0f;
        }

        /// <summary>
        /// Picks the spawn point closest to my ship that is still at least 8 units away; distances
        /// of 5, 12 and 30 choose 12. If every point is closer than 8, a random one is used; with
        /// no spawn points or no player, the origin is returned.
        /// </summary>
        private Vector3 GenerateSpawnPointNearestPlayer()
        {
            float minDistanceBetweenPlayersAndSpawnPoint = 8f;
            
			if (_spawnPoints == null || _spawnPoints.Length <= 0 || _myStaticPlayerGameObject == null) {
				return Vector3.zero;
			}

            float shortestDist = float.MaxValue;
			GameObject chosenOne = null;

            for (int i = 0; i < _spawnPoints.Length; i++) {
				GameObject point = _spawnPoints [i];
                float dist = (_myStaticPlayerGameObject.transform.position - point.transform.position).magnitude;
                if (dist < shortestDist && dist >= minDistanceBetweenPlayersAndSpawnPoint) {
                    shortestDist = dist;
                    chosenOne = point;
                }
            }

			if (chosenOne != null) {
				return chosenOne.transform.position;
			}

			GameObject randomSpawnPoint = _spawnPoints[UnityEngine.Random.Range(0, _spawnPoints.Length)];
			return randomSpawnPoint.transform.position;
        }

        /// <summary>
        /// Places a ship at the spawn point whose index is its slot in _shuffledStartingPositions.
        /// A client missing from the list, or a slot past the last spawn point, goes to the origin.
        /// </summary>
        private void ApplyRandomStartSpawnPointTransform(int id, GameObject toApplyTransform)
        {
			if (_spawnPoints == null || _spawnPoints.Length <= 0 || toApplyTransform == null || _shuffledStartingPositions == null || _shuffledStartingPositions.Count <= 0) {
				return;
			}

			int startSlot = -1;

			for (int w = 0; w < _shuffledStartingPositions.Count; w++) {
				Client currClient = _shuffledStartingPositions [w];

				if (currClient.Id == id) {
					startSlot = w;
					break;
				}
			}

			if (startSlot >= 0 && startSlot < _spawnPoints.Length) {
				toApplyTransform.transform.position = _spawnPoints[startSlot].transform.position;
				toApplyTransform.transform.rotation = _spawnPoints[startSlot].transform.rotation;
			} else {
                toApplyTransform.transform.position = Vector3.zero;
                toApplyTransform.transform.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Respawn placement. For each spawn point it finds the distance to the nearest ship, then
        /// chooses the smallest such distance that is still at least 20; nearest-ship distances of
        /// 10, 25 and 40 choose 25. If none reaches 20, the point farthest from every ship is used.
        /// With no ships found, every distance stays at MaxValue, the first pass chooses nothing
        /// and the second picks the first point.
        /// </summary>
        private void ApplyRandomSpawnPoint(GameObject toApplyTransform)
        {
			if (_spawnPoints != null && _spawnPoints.Length > 0) {
				
				Ship[] allShips = UnityEngine.Object.FindObjectsOfType<Ship> ();
				float minDistanceFromShips = 20f;

				float closestAllowedDist = float.MaxValue;
				GameObject chosenOne = null;

				for (int i = 0, igSz = _spawnPoints.Length; i < igSz; i++) {
					
					GameObject spawnPoint = _spawnPoints [i];


					float shortestDist = float.MaxValue;
					for (int j = 0, jgSz = allShips.Length; j < jgSz; j++) {
						Ship currentShip = allShips [j];
						float dist = (currentShip.transform.position - spawnPoint.transform.position).magnitude;
						if (dist < shortestDist) {
							shortestDist = dist;
						}
					}

					// Select closest
					if (shortestDist < closestAllowedDist && shortestDist >= minDistanceFromShips) {
						closestAllowedDist = shortestDist;
						chosenOne = spawnPoint;
					}
				}

				if (chosenOne != null) {
					toApplyTransform.transform.position = chosenOne.transform.position;
					toApplyTransform.transform.rotation = chosenOne.transform.rotation;
				} else {

					float farthestDist = float.MinValue;
					for (int i = 0, igSz = _spawnPoints.Length; i < igSz; i++) {
						GameObject spawnPoint = _spawnPoints [i];

						float shortestDist = float.MaxValue;
						for (int j = 0, jgSz = allShips.Length; j < jgSz; j++) {
							Ship currentShip = allShips [j];
							float dist = (currentShip.transform.position - spawnPoint.transform.position).magnitude;
							if (dist < shortestDist) {
								shortestDist = dist;
							}
						}

						// Select as far away as possible
						if (shortestDist > farthestDist) {
							farthestDist = shortestDist;
							chosenOne = spawnPoint;
						}
					}

					if (chosenOne != null) {
						toApplyTransform.transform.position = chosenOne.transform.position;
						toApplyTransform.transform.rotation = chosenOne.transform.rotation;
					}
				}
			} 
        }
    }
}
