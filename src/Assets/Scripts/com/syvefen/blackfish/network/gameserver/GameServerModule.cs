/*
 * Keeps the TCP link to the game server and turns the messages it receives into calls on the
 * current GameSession. Awake registers one handler per message id with GameServerMessageParser.
 * Connect builds a new GameSession and GameServerSocket, attaches the socket's timeout, close and
 * disconnect events, and opens the link. Each frame, Update runs under shutdownLock: it checks
 * timeouts, sends queued messages through the parser to the handlers, and ticks the session in the
 * game scene. It then acts on flags the socket callbacks set: a reported server close returns the
 * client to the main menu, and a Connect that was deferred during a Disconnect runs once
 * DisconnectCleanup has cleared the socket.
 */
using UnityEngine;
using Assets.Scripts.com.syvefen.blackfish.network.socket;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using UnityEngine.UI;
using Assets.Scripts.com.syvefen.blackfish.config;
using System.Collections.Generic;
using System;
using Assets.Scripts.com.syvefen.blackfish.ui;
using System.Net.Sockets;
using Assets.Scripts.com.syvefen.blackfish.analytics;

namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver
{
	public class GameServerModule : MonoBehaviour
	{
		/// <summary>
		/// Host that replaces the social server's target address when _overrideGameServerAddress is
		/// ticked in the inspector.
		/// </summary>
		[SerializeField] private string _overriddenAddress = "localhost";
		[SerializeField] private bool _overrideGameServerAddress;

		/// <summary>
		/// When the chosen host equals this constant, Connect swaps in a different fixed host
		/// before opening the socket.
		/// </summary>
		private const string OFFICE_ADDRESS = "203.0.113.10";
		/// <summary>
		/// Port used by every socket Connect creates.
		/// </summary>
		private const int GAMESERVER_PORT = 6789;

		/// <summary>
		/// Null before the first Connect and again after DisconnectCleanup. Connect assigns it and
		/// DisconnectCleanup clears it under shutdownLock, and Update reads it under the same lock.
		/// </summary>
		private GameServerSocket _gameServerSocket;
		/// <summary>
		/// Connect and OnReceivedCustomGameStarts replace it with a new session, and
		/// DisconnectCleanup sets it to null. Update drains the message queue only while it is
		/// non-null.
		/// </summary>
		private GameSession _currentGameSession;
		/// <summary>
		/// OnLevelWasLoaded looks it up in the game scene. TimeoutWarning shows it and TimeoutReset
		/// hides it.
		/// </summary>
		private Image _connectionWarningImage;
		/// <summary>
		/// Makes Update's per-frame work exclusive with socket creation in Connect and with
		/// teardown in DisconnectCleanup.
		/// </summary>
		private object shutdownLock = new object();

		/// <summary>
		/// Set by ServerClosedConnection instead of acting at once. Update clears it and runs
		/// CloseServerConnection, so the teardown and the scene load happen inside the frame loop.
		/// </summary>
		private bool serverClosedConnection;
		/// <summary>
		/// True from Disconnect until DisconnectCleanup. While it is true, Connect only records a
		/// reconnect request.
		/// </summary>
		private bool _closingDown;
		/// <summary>
		/// Set by a Connect that arrives during a close. Update calls Connect again once
		/// _closingDown is false and no server close is pending.
		/// </summary>
		private bool _reconnectWhenDoneClosingDown;
		/// <summary>
		/// Set when a ChangeScene message arrives, so Update stops draining messages while the game
		/// scene loads. OnLevelWasLoaded clears it, so the held messages are handled after the
		/// session has reloaded its controllers.
		/// </summary>
		private bool _waitReadBufferUntilWeAreIngame;


		public void Awake()
		{
			RegisterGameServerMessageEvents();
		}

		public void Start()
		{
		}

		/// <summary>
		/// Unity scene-load callback. For every scene it lets message draining resume and reloads
		/// the session's controllers. In the game scene, except during onboarding or a forced
		/// post-lobby start, it either starts the session or, when there is no session, disconnects
		/// and returns to the main menu with the disconnected message flagged.
		/// </summary>
		public void OnLevelWasLoaded(int level)
		{
			// Clearing this lets the next Update handle the messages that were held back while the
			// load started by ChangeScene was running.
			_waitReadBufferUntilWeAreIngame = false;

			if (_currentGameSession != null)
			{
				_currentGameSession.LoadControllers();
			}

			if (level == MenuScenes.GAME_SCENE && !ApplicationConfig.Singleton().StartGameOnboarding && !ApplicationConfig.Singleton().ForceStartPostLobby)
			{
				// With no session there is nothing to run in the game scene, so the client
				// disconnects and goes back to the main menu.
				bool hasGameSession = _currentGameSession != null;
				if (hasGameSession)
				{
					_currentGameSession.Initiate(this);
				}
				else
				{
					Disconnect();
					ApplicationConfig.Singleton().displayDisconnectedMessage = true;
					Application.LoadLevel(MenuScenes.MAIN_MENU);
				}
				

				// The warning image is looked up again after each game scene load and starts
				// hidden until TimeoutWarning shows it.
				GameObject warning = GameObject.Find("Canvas UI/Ingame UI/ConnectionWarning");
				if (warning != null)
				{
					_connectionWarningImage = warning.GetComponent<Image>();
					_connectionWarningImage.enabled = false;
				}
			}
		}

		public GameSession GetCurrentGameSession()
		{
			return _currentGameSession;
		}

		/// <summary>
		/// OnApplicationQuit and OnDestroy both go through Disconnect, which does nothing when no
		/// socket exists.
		/// </summary>
		private void OnApplicationQuit()
		{
			Disconnect();
		}

		/// <summary>
		/// Acts only on resume, and only when the game connection is gone and the social connection
		/// is not being kept alive. In the main menu it leaves an open friend lobby; in the game
		/// scene it loads the main menu. Both paths set suspendDisconnectedMessage first.
		/// </summary>
		private void OnApplicationPause(bool applicationIsPaused)
		{
			// Going to background, applicationIsPaused is true
			if (applicationIsPaused == false && !IsConnected() && SocialServerModule.keepSocialConnectionAlive == false)
			{
				// We were suspended and lost the connection
				if (Application.loadedLevel == MenuScenes.MAIN_MENU) // The place for friend play lobby
				{
					GameObject friendLobbyUICanvas = GameObject.Find("Canvas UI/FriendLobby UI");
					if (friendLobbyUICanvas != null)
					{
						FriendLobbyController friendLobbyController = friendLobbyUICanvas.GetComponent<FriendLobbyController>();
						if (friendLobbyController != null)
						{
							if (friendLobbyController.isInFriendLobby())
							{
								ApplicationConfig.Singleton().suspendDisconnectedMessage = true;
								friendLobbyController.ExitFriendGame();
							}
						}
					}
				}
				else if (Application.loadedLevel == MenuScenes.GAME_SCENE) // Play scene
				{
					ApplicationConfig.Singleton().suspendDisconnectedMessage = true;
					Application.LoadLevel(MenuScenes.MAIN_MENU);
				}
			}
		}

		private void OnDestroy()
		{
			Disconnect();
		}

		/// <summary>
		/// Returns false when no socket exists; otherwise it returns the socket's own connection
		/// state.
		/// </summary>
		public bool IsConnected()
		{
			if (_gameServerSocket == null)
			{
				return false;
			}
			return _gameServerSocket.IsConnected();
		}

		/// <summary>
		/// Runs in four steps under shutdownLock: the timeout check, the message drain, the session
		/// tick, and then either the deferred close or the deferred reconnect.
		/// </summary>
		public void Update()
		{
			lock (shutdownLock)
			{
				if (_gameServerSocket != null)
				{
					int numberOfOpponents = 0;
					if (_currentGameSession != null)
					{
						numberOfOpponents = _currentGameSession.NumberOfHumanOpponents();
					}

					// Whether the game is a custom game and how many human opponents there are
					// are both passed to the socket's timeout check. With no session, the
					// opponent count is 0.
					bool inCustomGame = SocialServerInterface.Singleton().TargetGameType == GameTypes.CUSTOM;
					_gameServerSocket.CheckTimeout(numberOfOpponents, inCustomGame);
				}

				// Messages are handled only while the socket is connected and a session exists;
				// otherwise they stay in the socket's queue for a later frame.
				if (_gameServerSocket != null && _gameServerSocket.IsConnected())
				{
					if (_currentGameSession != null)
					{
						// The null check is repeated on each pass rather than once before the
						// loop, so the loop stops if the field is cleared while messages are being
						// handled.
						while (_gameServerSocket != null && _gameServerSocket.HasMessageInQueue())
						{
							// Check that the read buffer is still enabled
							if (_waitReadBufferUntilWeAreIngame)
							{
								// Breaking leaves the remaining messages queued. OnLevelWasLoaded
								// clears the flag, and a later Update carries on from the same
								// message.
								break;
							}

							byte[] byteMessage = _gameServerSocket.RemoveNextMessageInQueue();
							if (byteMessage != null)
							{
								// Each queued message is converted from bytes to a string and
								// trimmed. The parser then dispatches it to the handler registered
								// in RegisterGameServerMessageEvents; serverClosedConnection is
								// passed along unchanged.
								String message = Serialize.ParseString(byteMessage).Trim();
								GameServerMessageParser.ParseJsonArrayMessageAndCallAction(message, serverClosedConnection);
							}
						}
					}
				}

				if (_currentGameSession != null)
				{
					if (Application.loadedLevel == MenuScenes.GAME_SCENE) // Only onboarding Level and later
					{
						_currentGameSession.Update();
					}
				}

				// Checked after the drain and the session tick of the same frame. A pending close
				// takes precedence, so a reconnect requested meanwhile waits at least one more
				// frame.
				if (serverClosedConnection)
				{
					// The flag is cleared before CloseServerConnection runs, so each report is
					// handled once.
					serverClosedConnection = false;
					CloseServerConnection();
					BlackfishAnalytics.LostGameConnection();
				}
				else if(!_closingDown && _reconnectWhenDoneClosingDown)
				{
					_reconnectWhenDoneClosingDown = false;
					Connect();
				}
			}
		}

		public void LateUpdate()
		{
			if (_currentGameSession != null)
			{
				if (Application.loadedLevel == MenuScenes.GAME_SCENE) // Only onboarding Level and later
				{
					_currentGameSession.LateUpdate();
				}
			}
		}

		public void Connect()
		{
			_waitReadBufferUntilWeAreIngame = false;

			if (_closingDown)
			{
				_reconnectWhenDoneClosingDown = true;
				return;
			}

			// Each connection gets a new session, so no state from an earlier game carries over.
			_currentGameSession = new GameSession();

			// Host priority is the social server's target address, then the inspector override if
			// enabled, then the OFFICE_ADDRESS substitution. Because the substitution runs last,
			// an override equal to OFFICE_ADDRESS is also replaced.
			string hostAddress = SocialServerInterface.Singleton().TargetGameServerAddress;
			if (_overrideGameServerAddress) 
			{
				hostAddress = _overriddenAddress;
			}
			if (hostAddress == OFFICE_ADDRESS) 
			{
				hostAddress = "203.0.113.20";
			}

			lock (shutdownLock)
			{
				// Only the socket creation is under the lock. The setup after it runs outside the
				// lock, and the socket's Connect is called last, after every handler is attached.
				_gameServerSocket = new GameServerSocket(SocketType.Stream, ProtocolType.Tcp, MessageSeparator.SquareBrackets, hostAddress, GAMESERVER_PORT);
			}
			_gameServerSocket.Name = "Game Server TCP";
			_gameServerSocket.SetShouldSendKeepAlivePing(true);
			// Disconnect leaves only this handler attached, so DisconnectCleanup still runs when
			// the close completes; DisconnectCleanup then removes it itself.
			_gameServerSocket.OnDisconnected += DisconnectCleanup;
			_gameServerSocket.OnTimeoutReset += TimeoutReset;
			_gameServerSocket.OnTimeoutSuspicion += TimeoutWarning;
			_gameServerSocket.OnTimeoutDisconnect += TimeoutDisconnect;
			_gameServerSocket.OnServerClosedConnection += ServerClosedConnection;			
			// A failed connect is treated the same as a server close, so Update runs
			// CloseServerConnection for both.
			_gameServerSocket.OnConnectFailed += ServerClosedConnection;
			_gameServerSocket.Connect();
		}

		/// <summary>
		/// Callers get a new empty list instead of null when there is no session.
		/// </summary>
		public List<Client> GetHumanClients()
		{
			if (_currentGameSession == null)
			{
				return new List<Client>();
			}
			return _currentGameSession.GetHumanClients();
		}

		public void CatchUpClientsConnectedBeforeMe()
		{
			if (_currentGameSession != null)
			{
				_currentGameSession.CatchUpClientsConnectedBeforeMe();
			}
		}

		/// <summary>
		/// Does nothing when no socket exists. It sets _closingDown so that any Connect made before
		/// DisconnectCleanup is deferred. It detaches the timeout and close handlers before the
		/// socket's Disconnect, so the socket's own teardown cannot reach TimeoutDisconnect or
		/// CloseServerConnection. The socket and session fields stay set until DisconnectCleanup
		/// runs.
		/// </summary>
		public void Disconnect()
		{
			if (_gameServerSocket != null)
			{
				_closingDown = true;
				_gameServerSocket.OnTimeoutReset -= TimeoutReset;
				_gameServerSocket.OnTimeoutSuspicion -= TimeoutWarning;
				_gameServerSocket.OnTimeoutDisconnect -= TimeoutDisconnect;
				_gameServerSocket.OnServerClosedConnection -= ServerClosedConnection;
				_gameServerSocket.OnConnectFailed -= ServerClosedConnection;
				_gameServerSocket.Disconnect();
			}
		}

		/// <summary>
		/// Hides the connection warning. OnReceivedCustomGameStarts also calls it directly.
		/// </summary>
		private void TimeoutReset()
		{
			if (_connectionWarningImage != null)
			{
				_connectionWarningImage.enabled = false;
			}
		}

		/// <summary>
		/// Shows the warning only when there is a session with at least one human opponent, the
		/// image has been found, and the scene is not the main menu. It then sends an
		/// is-connection-alive message to the server.
		/// </summary>
		private void TimeoutWarning() 
		{
			// Only show the message in game
			if (_currentGameSession == null || _currentGameSession.NumberOfHumanOpponents() <= 0 || _connectionWarningImage == null)
			{
				return;
			}

			int currentLoadedLevel = Application.loadedLevel;
			if (currentLoadedLevel == MenuScenes.MAIN_MENU) // Main Menu
			{
				return;
			}

			_connectionWarningImage.enabled = true;
			SendStringToGameServer(GameServerMessageCreator.CreateIsConnectionAliveMessage());
		}

		/// <summary>
		/// Only records the event; the real handling runs later in Update under shutdownLock.
		/// </summary>
		private void ServerClosedConnection()
		{
			serverClosedConnection = true;
		}

		/// <summary>
		/// Empties the session, turns off the friend-play main-menu actions, and then does one of
		/// two things. Outside the main menu it loads the main menu with the disconnected message
		/// flagged; in the main menu it leaves an open friend lobby with the same flag. The socket
		/// and session fields are left for DisconnectCleanup to clear.
		/// </summary>
		private void CloseServerConnection()
		{
			if (_currentGameSession != null)
			{
				_currentGameSession.CleanUp();
				_currentGameSession.ResetClientLists();
			}

			_waitReadBufferUntilWeAreIngame = false;

			// The three main-menu-load flags are cleared before the scene load below, so they are
			// already false when the main menu loads.
			ApplicationConfig config = ApplicationConfig.Singleton();
			config.showFriendPlayHostMenuAtMainMenuLoad = false;
			config.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
			config.autoJoinGameServerAtMainMenuLoad = false;

			int currentLoadedLevel = Application.loadedLevel;
			if (currentLoadedLevel != MenuScenes.MAIN_MENU) 
			{
				config.displayDisconnectedMessage = true;
				Application.LoadLevel(MenuScenes.MAIN_MENU);
			}
			else if (currentLoadedLevel == MenuScenes.MAIN_MENU) // Main Menu
			{
				GameObject friendLobbyUICanvas = GameObject.Find("Canvas UI/FriendLobby UI");
				if (friendLobbyUICanvas != null)
				{
					FriendLobbyController friendLobbyController = friendLobbyUICanvas.GetComponent<FriendLobbyController>();
					if (friendLobbyController != null)
					{
						if (friendLobbyController.isInFriendLobby())
						{
							ApplicationConfig.Singleton().displayDisconnectedMessage = true;
							friendLobbyController.ExitFriendGame();
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike CloseServerConnection, it keeps the client lists and the friend-play flags. It
		/// sets the disconnected message even on the main menu, where it loads nothing.
		/// </summary>
		private void TimeoutDisconnect()
		{
			if (_currentGameSession != null)
			{
				_currentGameSession.CleanUp();
			}

			ApplicationConfig.Singleton().displayDisconnectedMessage = true;
			_waitReadBufferUntilWeAreIngame = false;
			int currentLoadedLevel = Application.loadedLevel;
			if (currentLoadedLevel != MenuScenes.MAIN_MENU) 
			{
				Application.LoadLevel(MenuScenes.MAIN_MENU);
			}
		}

		/// <summary>
		/// Runs from the socket's OnDisconnected event. Under shutdownLock it ends the closing
		/// state, so a deferred Connect can run on the next Update, and it drops the socket, the
		/// session and any pending close report.
		/// </summary>
		private void DisconnectCleanup()
		{
			lock(shutdownLock) 
			{
				_closingDown = false;
				_gameServerSocket.OnDisconnected -= DisconnectCleanup;
				_currentGameSession = null;
				_gameServerSocket = null;
				serverClosedConnection = false;
				_waitReadBufferUntilWeAreIngame = false;
			}
		}

		/// <summary>
		/// Appends a newline to each outgoing message and drops the message when no socket exists.
		/// OnReceiveGameServerChallenge and OnReceivePing write to the socket directly, with the
		/// same newline.
		/// </summary>
		public void SendStringToGameServer(string message)
		{
			if (_gameServerSocket != null)
			{
				_gameServerSocket.SendData(message + '\n');
			}
		}

		/// <summary>
		/// Each message type id is mapped to its handler. The mapping is fixed once in Awake,
		/// before any connection is made.
		/// </summary>
		private void RegisterGameServerMessageEvents()
		{
			// Handler names do not always match their ids: PlayerUsedPowerup goes to
			// OnReceivePlayerShoot, SetPlayerHealth to OnReceivePlayerDamage, and CustomGameReady
			// to OnReceivedCustomGameStarts.
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.Handshake, OnReceiveGameServerChallenge);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.Heartbeat, OnReceiveHeartbeat);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.Ping, OnReceivePing);
			
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.PlayerIdentity, OnReceivePlayerIdentity);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.LevelId, OnReceiveGameLevel);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.SetClock, OnReceiveSetClock);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.StartCountdown, OnReceiveStartCountdown);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.ChangeScene, OnReceiveChangeScene);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.StartGame, OnReceiveStartGame);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CreateObject, OnReceiveCreateObject);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.RemoveObject, OnReceiveRemoveObject);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.UpdateObjects, OnReceiveUpdateObject);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.PlayerUsedPowerup, OnReceivePlayerShoot);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.SetPlayerHealth, OnReceivePlayerDamage);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.SetPlayerDead, OnReceivePlayerDead);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.PlayerRespawned, OnReceivePlayerRespawned);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.DelegateBot, OnReceiveDelegateBot);
			
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.HeartPickup, OnReceiveHeartPickup);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.EnableHeartPickup, OnReceiveEnableHeartPickup);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CoinPickup, OnReceiveCoinPickup);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.EnableCoinPickup, OnReceiveEnableCoinPickup);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.NewMostWanted, OnReceiveNewMostWanted);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.DelegatePirateHunter, OnReceiveDelegatePirateHunter);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.StartedAiming, OnReceiveStartedAiming);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.StoppedAiming, OnReceiveStoppedAiming);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.BouncePlayer, OnReceiveBouncePlayer);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.FinishedServerResponse, OnReceiveFinishedServerResponse);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.BarrelRoll, OnReceiveBarrelRoll);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CreateEvent, OnReceiveCreateEvent);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.EventOffer, OnReceiveEventOffer);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CreatePlayerEvent, OnReceiveCreatePlayerEvent);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.GhostShipShoots, OnReceiveGhostShipShoots);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.DailyChallengeHighlight, OnReceiveDailyChallengeHighlight);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.DailyChallengeCompleted, OnReceiveDailyChallengeCompletedMessage);

			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CustomGameSessionId, OnReceivedCustomGameSessionId);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CustomGameReady, OnReceivedCustomGameStarts);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.HostLeftGame, OnReceivedHostLeftGame);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CustomGameFull, OnReceivedCustomGameFull);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CustomGameAlreadyStarted, OnReceivedCustomGameAlreadyStarted);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.CustomGameUnavailable, OnReceivedCustomGameUnavailable);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.Chat, OnReceivedChat);
			GameServerMessageParser.RegisterMessageEvent((int)GameServerMessageId.Kicked, OnReceivedKickedMessage);
		}

		/// <summary>
		/// Answers the server's challenge with the player id, the target game type, and a session
		/// id. The session id stays -1 unless the game type is 4, in which case the friend game
		/// session id stored by OnReceivedCustomGameSessionId is sent.
		/// </summary>
		private void OnReceiveGameServerChallenge(GameServerMessage challengeMessage) 
		{
			SocialServerInterface socialServer = SocialServerInterface.Singleton();
			string playerId = socialServer.GetPlayerId();
			int gameMode = socialServer.TargetGameType;
			long gameSessionId = -1;
			if (gameMode == 4)
			{
				gameSessionId = ApplicationConfig.Singleton().FriendGameSessionId;
			}
			String handshakeMessage = GameServerMessageCreator.CreateHandshakeMessage(playerId, gameMode, gameSessionId);
			this._gameServerSocket.SendData(handshakeMessage + '\n');
		}

		private void OnReceiveHeartbeat(GameServerMessage heartbeatMessage)
		{
			// nothing
		}
		
		/// <summary>
		/// Stores the current target server address and the received session id, so a later
		/// handshake with game type 4 can send that id.
		/// </summary>
		private void OnReceivedCustomGameSessionId(GameServerMessage gameServerMessage) 
		{
			CustomGameSessionIdMessage customGameSessionMessage = (CustomGameSessionIdMessage)gameServerMessage;
			SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
			ApplicationConfig.Singleton().FriendGameServerAdress = socialServerInterface.TargetGameServerAddress;
			ApplicationConfig.Singleton().FriendGameSessionId = customGameSessionMessage.sessionId;
			_currentGameSession.StartFriendLobby();
		}
		
		/// <summary>
		/// Replaces the session with a new one in two cases. With game type 4 and the guest
		/// auto-join flag set, it also leaves the friend lobby UI and moves to the loading screen.
		/// With a custom game it only replaces the session. Any other type keeps the current
		/// session.
		/// </summary>
		private void OnReceivedCustomGameStarts(GameServerMessage message) 
		{
			SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
			int gameMode = socialServerInterface.TargetGameType;
			if (gameMode == 4 && ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad)
			{
				GameObject.Find("Canvas UI/FriendLobby UI").GetComponent<FriendLobbyController>().SetIsInFriendLobby(false);
				GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().MoveToLoadingGame();
				_currentGameSession = new GameSession();
			}
			else if (gameMode == GameTypes.CUSTOM)
			{
				// Reset game session since the game server
				// opens a new session to fetch game level
				_currentGameSession = new GameSession();
			}

			// Starting timeout check here instead of when the message is fired since
			// the time intervall for the initial server message can be great
			TimeoutReset();
		}

		/// <summary>
		/// Flags the main menu to show the host-left notice and clears the auto-join flags, then
		/// lets the session react. The connection is not closed here.
		/// </summary>
		private void OnReceivedHostLeftGame(GameServerMessage message)
		{
			ApplicationConfig config = ApplicationConfig.Singleton();
			config.showHostLeftAtMainMenuLoad = true;
			config.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
			config.autoJoinGameServerAtMainMenuLoad = false;
			_currentGameSession.HostLeftGame();
		}
		
		/// <summary>
		/// The full, already-started and unavailable replies share one flow. Each sets its own
		/// notice flag, clears the auto-join flags and starts Disconnect. It then loads the main
		/// menu or, when already there, shows it directly; only the notice flag differs.
		/// </summary>
		private void OnReceivedCustomGameFull(GameServerMessage message) 
		{
			ApplicationConfig config = ApplicationConfig.Singleton();
			config.showGameIsFullAtMainMenuLoad = true;
			config.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
			config.autoJoinGameServerAtMainMenuLoad = false;
			Disconnect(); 
			if (Application.loadedLevel != MenuScenes.MAIN_MENU)
			{
				Application.LoadLevel(MenuScenes.MAIN_MENU);
			}
			else 
			{
				GameObject mainMenuObject = GameObject.FindGameObjectWithTag("Main Menu Controller");
				if (mainMenuObject != null)
				{
					MainMenuController mainMenuController = mainMenuObject.GetComponent<MainMenuController>();
					if (mainMenuController != null)
					{
						mainMenuController.ShowMainMenu();
					}
				}
			}
		}
		
		private void OnReceivedCustomGameAlreadyStarted(GameServerMessage message) 
		{
			ApplicationConfig config = ApplicationConfig.Singleton();
			config.showGameAlreadyStartedAtMainMenuLoad = true;
			config.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
			config.autoJoinGameServerAtMainMenuLoad = false;
			Disconnect();
			if (Application.loadedLevel != MenuScenes.MAIN_MENU)
			{
				Application.LoadLevel(MenuScenes.MAIN_MENU);
			}
			else 
			{
				GameObject mainMenuObject = GameObject.FindGameObjectWithTag("Main Menu Controller");
				if (mainMenuObject != null)
				{
					MainMenuController mainMenuController = mainMenuObject.GetComponent<MainMenuController>();
					if (mainMenuController != null)
					{
						mainMenuController.ShowMainMenu();
					}
				}
			}
		}

		private void OnReceivedCustomGameUnavailable(GameServerMessage message) 
		{
			ApplicationConfig config = ApplicationConfig.Singleton();
			config.showGameUnavailableAtMainMenuLoad = true;
			config.autoFriendPlayMenuAsGuestAtMainMenuLoad = false;
			config.autoJoinGameServerAtMainMenuLoad = false;
			Disconnect(); 
			if (Application.loadedLevel != MenuScenes.MAIN_MENU)
			{
				Application.LoadLevel(MenuScenes.MAIN_MENU);
			}
			else 
			{
				GameObject mainMenuObject = GameObject.FindGameObjectWithTag("Main Menu Controller");
				if (mainMenuObject != null)
				{
					MainMenuController mainMenuController = mainMenuObject.GetComponent<MainMenuController>();
					if (mainMenuController != null)
					{
						mainMenuController.ShowMainMenu();
					}
				}
			}
		}
		
		/// <summary>
		/// Echoes the ping's timestamp back in a pong, written straight to the socket with the
		/// newline framing.
		/// </summary>
		private void OnReceivePing(GameServerMessage pingMessage)
		{
			String pongMessage = GameServerMessageCreator.CreatePongMessage(((PingMessage)pingMessage).Timestamp);
			_gameServerSocket.SendData(pongMessage + '\n');
		}

		/// <summary>
		/// OnReceiveCreateObject compares against the identity stored here to tell the local player
		/// from others, so it has to arrive before the create messages.
		/// </summary>
		private void OnReceivePlayerIdentity(GameServerMessage gameServerMessage)
		{
			PlayerIdentityMessage playerIdentityMessage = (PlayerIdentityMessage)gameServerMessage;
			_currentGameSession.MyPlayerIdentity = playerIdentityMessage.Identity;
		}

		private void OnReceiveGameLevel(GameServerMessage gameServerMessage)
		{	
			LevelIdMessage levelIdMessage = (LevelIdMessage)gameServerMessage;
			_currentGameSession.OnReceiveLevelSetup(levelIdMessage);
		}

		private void OnReceiveSetClock(GameServerMessage gameServerMessage)
		{
			SetClockMessage clockMessage = (SetClockMessage)gameServerMessage;
			_currentGameSession.OnReceiveClock(clockMessage);
		}
		
		/// <summary>
		/// Holds back the message queue before loading the game scene, so later messages wait until
		/// OnLevelWasLoaded has reloaded the controllers. GC.Collect forces a full collection
		/// before the load starts.
		/// </summary>
		private void OnReceiveChangeScene(GameServerMessage gameServerMessage)
		{
			_waitReadBufferUntilWeAreIngame = true;
			GC.Collect();
			Application.LoadLevel(MenuScenes.GAME_SCENE);
		}

		private void OnReceiveStartGame(GameServerMessage gameServerMessage)
		{
			_currentGameSession.OnStartGame();
		}
		
		private void OnReceiveStartCountdown(GameServerMessage gameServerMessage)
		{
			_currentGameSession.OnStartCountDown();
		}

		/// <summary>
		/// Example: with MyPlayerIdentity 3, a create message for identity 3 becomes the local
		/// client and any other identity becomes a remote client.
		/// </summary>
		private void OnReceiveCreateObject(GameServerMessage gameServerMessage)
		{
			CreatePlayerMessage createPlayerMessage = (CreatePlayerMessage)gameServerMessage;
			if (createPlayerMessage.PlayerIdentity == _currentGameSession.MyPlayerIdentity)
			{
				_currentGameSession.AddMyClient(createPlayerMessage);
			}
			else
			{
				_currentGameSession.AddOtherClient(createPlayerMessage);
			}
		}

		/// <summary>
		/// The same message is passed to both removal paths, so it is applied whether the id
		/// belongs to another player or to a bot.
		/// </summary>
		private void OnReceiveRemoveObject(GameServerMessage gameServerMessage)
		{
			RemovePlayerMessage removePlayerMessage = (RemovePlayerMessage)gameServerMessage;
			_currentGameSession.RemoveOtherPlayer(removePlayerMessage);
			_currentGameSession.RemoveBot(removePlayerMessage);
		}

		private void OnReceiveUpdateObject(GameServerMessage gameServerMessage)
		{
			UpdatePlayerMessage updatePlayerMessage = (UpdatePlayerMessage)gameServerMessage;
			_currentGameSession.UpdateOtherPlayer(updatePlayerMessage);
		}

		private void OnReceivePlayerShoot(GameServerMessage gameServerMessage)
		{
			PlayerShootMessage playerShootMessage = (PlayerShootMessage)gameServerMessage;
			_currentGameSession.OtherPlayerShot(playerShootMessage);
		} 

		private void OnReceivePlayerDamage(GameServerMessage gameServerMessage)
		{
			DamagePlayerMessage playerDamageMessage = (DamagePlayerMessage)gameServerMessage;
			_currentGameSession.OtherPlayerDamaged(playerDamageMessage);
		}

		private void OnReceivePlayerDead(GameServerMessage gameServerMessage)
		{
			PlayerKilledMessage playerDeadMessage = (PlayerKilledMessage)gameServerMessage;
			_currentGameSession.OtherPlayerKilled(playerDeadMessage);
		}

		private void OnReceivePlayerRespawned(GameServerMessage gameServerMessage)
		{
			PlayerRespawnedMessage playerRespawnedMessage = (PlayerRespawnedMessage)gameServerMessage;
			_currentGameSession.OtherPlayerRespawned(playerRespawnedMessage);
		}

		private void OnReceiveDelegateBot(GameServerMessage gameServerMessage)
		{
			DelegateBotMessage delegateBotMessage = (DelegateBotMessage)gameServerMessage;
			_currentGameSession.AddBotClient(delegateBotMessage);
		}

		private void OnReceiveDelegatePirateHunter(GameServerMessage gameServerMessage)
		{
			DelegatePirateHunterMessage delegatePirateHunterMessage = (DelegatePirateHunterMessage)gameServerMessage;
			_currentGameSession.CreateMyPirateHunter(delegatePirateHunterMessage);

		}

		private void OnReceiveEnableHeartPickup(GameServerMessage gameServerMessage)
		{
			EnableHeartPickupMessage enableHeartPickupMessage = (EnableHeartPickupMessage)gameServerMessage;
			_currentGameSession.EnableHeartPickup(enableHeartPickupMessage);
		}
		
		private void OnReceiveEnableCoinPickup(GameServerMessage gameServerMessage)
		{
			EnableCoinPickupMessage enableCoinPickupMessage = (EnableCoinPickupMessage)gameServerMessage;
			_currentGameSession.EnableCoinPickup(enableCoinPickupMessage);
		}

		private void OnReceiveHeartPickup(GameServerMessage gameServerMessage)
		{
			HeartPickupMessage heartPickupMessage = (HeartPickupMessage)gameServerMessage;
			_currentGameSession.OtherPlayerHeartPickup(heartPickupMessage);
		}
		
		private void OnReceiveCoinPickup(GameServerMessage gameServerMessage)
		{
			CoinPickupMessage coinPickupMessage = (CoinPickupMessage)gameServerMessage;
			_currentGameSession.OtherPlayerCoinPickup(coinPickupMessage);
		}

		private void OnReceiveNewMostWanted(GameServerMessage gameServerMessage)
		{
			NewMostWantedMessage newMostWantedMessage = (NewMostWantedMessage)gameServerMessage;
			_currentGameSession.NewMostWantedPlayer(newMostWantedMessage);
		}

		private void OnReceiveStartedAiming(GameServerMessage gameServerMessage)
		{
			PlayerStartedAimingMessage startAimingMessage = (PlayerStartedAimingMessage)gameServerMessage;
			_currentGameSession.OtherPlayerStartedAiming(startAimingMessage);
		}

		private void OnReceiveStoppedAiming(GameServerMessage gameServerMessage)
		{
			PlayerStoppedAimingMessage stoppedAimingMessage = (PlayerStoppedAimingMessage)gameServerMessage;
			_currentGameSession.OtherPlayerStoppedAiming(stoppedAimingMessage);
		}

		private void OnReceiveBouncePlayer(GameServerMessage gameServerMessage)
		{
			BouncePlayerMessage bouncePlayerMessage = (BouncePlayerMessage)gameServerMessage;
			_currentGameSession.OtherPlayerBounced(bouncePlayerMessage);
		}

		/// <summary>
		/// Reads the earned currency from the "c" entry of the score result, casts it to int and
		/// passes it to SetSoftCurrency before the session processes the game over.
		/// </summary>
		private void OnReceiveFinishedServerResponse(GameServerMessage gameServerMessage)
		{
			FinishedServerResponse gameOverMessage = (FinishedServerResponse)gameServerMessage;
			int currencyEarned = (int)gameOverMessage.MyScoreResult["c"];
			SocialServerInterface.Singleton().Data().SetSoftCurrency(currencyEarned);
			_currentGameSession.OnReceiveGameOver(gameOverMessage);
		}

		private void OnReceiveBarrelRoll(GameServerMessage gameServerMessage)
		{
			BarrelRollMessage barrelRollMessage = (BarrelRollMessage)gameServerMessage;
			_currentGameSession.OtherPlayerBarrelRolled(barrelRollMessage);
		}

		private void OnReceiveCreateEvent(GameServerMessage gameServerMessage)
		{
			CreateEventMessage createEventMessage = (CreateEventMessage)gameServerMessage;
			_currentGameSession.OnCreateEvent(createEventMessage);
		}

		private void OnReceiveEventOffer(GameServerMessage gameServerMessage)
		{
			EventOfferMessage eventOfferMessage = (EventOfferMessage)gameServerMessage;
			_currentGameSession.OnEventOffer(eventOfferMessage);
		}

		private void OnReceiveCreatePlayerEvent(GameServerMessage gameServerMessage)
		{
			CreatePlayerEventMessage createPlayerEventMessage = (CreatePlayerEventMessage)gameServerMessage;
			_currentGameSession.OnCreatePlayerEvent(createPlayerEventMessage);
		}

		private void OnReceiveGhostShipShoots(GameServerMessage gameServerMessage)
		{
			GhostShipShootsMessage message = (GhostShipShootsMessage)gameServerMessage;
			_currentGameSession.OnGhostShipShoots(message);
		}

		private void OnReceiveDailyChallengeHighlight(GameServerMessage gameServerMessage)
		{
			DailyChallengeHighlightMessage message = (DailyChallengeHighlightMessage)gameServerMessage;
			_currentGameSession.OnDailyChallengeHighlight(message);
		}

		private void OnReceiveDailyChallengeCompletedMessage(GameServerMessage gameServerMessage)
		{
			DailyChallengeCompletedMessage message = (DailyChallengeCompletedMessage)gameServerMessage;
			_currentGameSession.OnDailyChallengeCompleted(message);
		}

		/// <summary>
		/// The message is dropped when the chat canvas is not in the scene. With both payloads set,
		/// the first is the user name and the second the text. With only the first set, it is the
		/// user name and the text stays null. With neither set, both stay null and no player id is
		/// looked up.
		/// </summary>
		private void OnReceivedChat(GameServerMessage message)
		{
			ChatMessage chatMessage = (ChatMessage)message;
			GameObject chatCanvasObject = GameObject.Find("Canvas UI/Chat UI");
			if (chatCanvasObject != null)
			{
				string userMessage = null;
				string userName = null; 

				if (chatMessage.messagePayload2 != null)
				{
					userName = chatMessage.messagePayload1;
					userMessage = chatMessage.messagePayload2;
				}
				else if (chatMessage.messagePayload1 != null)
				{
					userName = chatMessage.messagePayload1;
				}

				string remotePlayerId = null;
				if (userName != null)
				{
					remotePlayerId = _currentGameSession.GetPlayerIdForUsername(userName);
				}

				ChatController chatController = chatCanvasObject.GetComponent<ChatController>();
				chatController.HandleNewChatMessage(userMessage, (ChatController.ChatMessageType)chatMessage.messageType, remotePlayerId, userName);
			}
		}

		/// <summary>
		/// Ignored unless the friend lobby canvas and its controller are found in the current
		/// scene.
		/// </summary>
		private void OnReceivedKickedMessage(GameServerMessage message)
		{
			GameObject canvasObject = GameObject.Find("Canvas UI/FriendLobby UI");
			if (canvasObject != null)
			{
				FriendLobbyController friendLobbyController = canvasObject.GetComponent<FriendLobbyController>();
				if (friendLobbyController != null)
				{
					friendLobbyController.KickThisPlayerFromTheGame();
				}
			}
		}
	}
}
