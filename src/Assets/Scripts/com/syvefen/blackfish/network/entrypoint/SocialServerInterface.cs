/*
 * Runs the client side of the social server connection over two transports: a TCP entry-point
 * socket for queued game messages, and an HTTP component for POSTed account and purchase requests.
 * Outgoing TCP messages go into a locked backlog that Update flushes oldest first, but only while
 * the socket is connected and the synced flag is set, so anything queued before sync waits. Update
 * also hands each received message to SocialServerMessageParser. Socket failure events clear the
 * synced flag, and only SetSyncedWithServer sets it again. Connect must run before queuing, and
 * SetHTTPComponentReference must run before any POST.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.request.secure;
using Assets.Scripts.com.syvefen.blackfish.network.socket;
using Assets.Scripts.com.syvefen.blackfish.ui;
using UnityEngine;
using Assets.Scripts.com.syvefen.blackfish.config;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// One shared instance, reached through Singleton. The public target fields are read by Connect
    /// and the POST methods, so they have to be set before those calls.
    /// </summary>
    class SocialServerInterface
    {
        private static SocialServerInterface singletonInstance;

        /// <summary>
        /// Host and port for the TCP socket built in Connect; changing them afterwards has no
        /// effect until Connect runs again.
        /// </summary>
        public string TargetAddress;
        public int TargetPort;

        /// <summary>
        /// Every POST request in this class goes to this address.
        /// </summary>
        public string TargetPOSTAddress;
        public string TargetGameServerAddress;

        public int TargetGameType;

        /// <summary>
        /// Replaced by each Connect call and null until the first one; the null checks below guard
        /// that case.
        /// </summary>
        private EntryPointSocket _socialServerSocket;
        /// <summary>
        /// Set from outside through SetHTTPComponentReference; every POST dereferences it.
        /// </summary>
        private DirtyHTTPSocket _socialServerSecureSocket;

        private SocialServerData _socialServerData;

        /// <summary>
        /// Gate for flushing the backlog. It becomes false after a failed connect, a server close
        /// or a disconnect, and becomes true only through SetSyncedWithServer.
        /// </summary>
        private bool _syncedDataWithServer;
        private bool _hasHadAValidSession;

        /// <summary>
        /// Serialized messages waiting for the TCP socket. QueueStringToEntryPoint adds to it and
        /// Update flushes it, both under backlogLock.
        /// </summary>
        private List<string> backlog;
        private object backlogLock;

        private SocialServerInterface() {
            backlog = new List<string>();
            backlogLock = new object();
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same one after that. The new
        /// instance starts with an empty backlog, no socket and no data object.
        /// </summary>
        public static SocialServerInterface Singleton()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new SocialServerInterface();
            }

            return singletonInstance;
        }

        public void SetHTTPComponentReference(DirtyHTTPSocket secureSocket)
        {
            _socialServerSecureSocket = secureSocket;
        }

        /// <summary>
        /// Each call first lets the socket run its own update, then flushes the backlog, then
        /// handles every received message, and finally queues a heartbeat if the socket asks for
        /// one. Because the heartbeat is queued rather than sent, it goes out during the flush of
        /// the next call, and only if the connection is still synced at that point.
        /// </summary>
        public void Update()
        {
            if (_socialServerSocket != null)
            {
                _socialServerSocket.Update();

                // Nothing is sent or read while disconnected; queued messages stay in the backlog.
                if (_socialServerSocket.IsConnected())
                {
                    if (_syncedDataWithServer)
                    {
                        lock (backlogLock)
                        {
                            // Entries go out oldest first, in the order they were queued; for
                            // example, queuing A then B sends A then B.
                            while (backlog.Count > 0)
                            {
                                SendStringToEntryPoint(backlog[0]);
                                backlog.RemoveAt(0);
                            }
                        }
                    }

                    while (_socialServerSocket.HasMessageInQueue())
                    {
                        // A null entry is skipped. Any other entry is decoded to a string and
                        // trimmed before the JSON parser sees it.
                        byte[] message = _socialServerSocket.RemoveNextMessageInQueue();

                        if (message != null)
                        {
                            string asString = Serialize.ParseString(message).Trim();

                            SocialServerMessageParser.ParseJsonMessageAndCallAction(asString);
                        }
                    }

                    if (_socialServerSocket.ShouldSendKeepAlivePing())
                    {
                        QueueStringToEntryPoint(SocialServerMessageCreator.CreateBaseMessage(SocialServerMessages.HEARTBEAT_REQUEST));
                    }
                }
            }
        }

		/// <summary>
		/// Only in the main menu scene: finds the league and friends UI objects by hierarchy path
		/// and has their controllers bind their actions. In any other scene it does nothing.
		/// </summary>
		public void AttachListenersToData()
        {
            if (Application.loadedLevel == MenuScenes.MAIN_MENU)
            {
                LeagueController league = GameObject.Find("Canvas UI/League UI").GetComponent<LeagueController>();
                league.BindActions();

                FriendsController friends = GameObject.Find("Canvas UI/Friends UI").GetComponent<FriendsController>();
                friends.BindActions();
            }
        }

        private void DetachListenersFromData()
        {
            if (Application.loadedLevel == MenuScenes.MAIN_MENU)
            {
                LeagueController league = GameObject.Find("Canvas UI/League UI").GetComponent<LeagueController>();
                league.UnbindActions();

                FriendsController friends = GameObject.Find("Canvas UI/Friends UI").GetComponent<FriendsController>();
                friends.UnbindActions();
            }
        }

        /// <summary>
        /// Unbinds the UI controllers and strips subscribers from the old data object before
        /// replacing it. It does not rebind, so AttachListenersToData has to be called again for
        /// the new object.
        /// </summary>
        public void ResetData()
        {
            DetachListenersFromData();

            if (_socialServerData != null) {
                _socialServerData.RemoveAllActionSubscribers();
            }

            _socialServerData = new SocialServerData();
        }

        /// <summary>
        /// Force-closes the current socket if there is one. The socket object is kept, so
        /// IsConnected and later sends still go to it.
        /// </summary>
        public void Disconnect()
        {
            if (_socialServerSocket != null)
            {
                _socialServerSocket.ForceCloseConnection();
            }
        }

        /// <summary>
        /// Builds a new TCP socket on every call from TargetAddress and TargetPort. Incoming
        /// messages are split on JSON brackets, keep-alive pings and reconnection are switched on,
        /// and the three failure events are wired to clear the synced flag.
        /// </summary>
        public void Connect()
        {
            _socialServerSocket = new EntryPointSocket(SocketType.Stream, ProtocolType.Tcp, MessageSeparator.JsonBrackets, TargetAddress, TargetPort);
            _socialServerSocket.Name = "Social Server TCP";
            _socialServerSocket.SetShouldSendKeepAlivePing(true);
            _socialServerSocket.SetShouldReconnect(true);
            _socialServerSocket.OnDisconnected += DisconnectCleanup;
            _socialServerSocket.OnConnectFailed += ConnectionFailed;
            _socialServerSocket.OnServerClosedConnection += ServerClosedConnection;

            _socialServerSocket.Connect();
        }

        public bool IsConnected()
        {
            if (_socialServerSocket == null)
            {
                return false;
            }

            return _socialServerSocket.IsConnected();
        }

        public void SetShouldAutomaticallyReconnect(bool shouldReconnect)
        {
            if (_socialServerSocket != null)
            {
                _socialServerSocket.SetShouldReconnect(shouldReconnect);
            }
        }

        private void ConnectionFailed()
        {
            NotSyncedWithServer();
        }

        private void ServerClosedConnection()
        {
            NotSyncedWithServer();
        }

        /// <summary>
        /// Called by the socket handlers below and open to other callers. Once false, Update stops
        /// flushing the backlog until SetSyncedWithServer is called.
        /// </summary>
        public void NotSyncedWithServer()
        {
            _syncedDataWithServer = false;
        }

        /// <summary>
        /// Unsubscribes all three handlers from the current socket, so that socket's events stop
        /// reaching this object; Connect subscribes them again on the next socket.
        /// </summary>
        private void DisconnectCleanup()
        {
            _socialServerSocket.OnDisconnected -= DisconnectCleanup;
            _socialServerSocket.OnConnectFailed -= ConnectionFailed;
            _socialServerSocket.OnServerClosedConnection -= ServerClosedConnection;

            NotSyncedWithServer();
        }

        /// <summary>
        /// Serializes the request and POSTs it; the reply text is passed to
        /// ParseSecureMessageAndCallAction.
        /// </summary>
        public void PostSocialServerMessage(SocialServerRequest request)
        {
            string messagePayload = request.Serialize();

            POSTSocialServerData(TargetPOSTAddress, messagePayload, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        public void SendRegisterMessage(string username, string deviceId, string language, string architecture, string model, string platform, string version)
        {
            string messagePayload = SocialServerMessageCreator.CreateRegisterJSONString(username, deviceId, language, architecture, model, platform, version);

            POSTSocialServerData(TargetPOSTAddress, messagePayload, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        public void SendLoginCredentialsMessage(string email, string password)
        {
            string messagePayload = SocialServerMessageCreator.CreateLoginCredentialsJSONString(email, password);

            POSTSocialServerData(TargetPOSTAddress, messagePayload, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        public void SendCheckForRegisteredDeviceIdMessage(string messageString)
        {
            POSTSocialServerData(TargetPOSTAddress, messageString, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        /// <summary>
        /// Player id and token are read from stored preferences at call time. If
        /// StoreAuthenticationCredentials has not run, GetPlayerId gives null and the token is the
        /// fixed fallback.
        /// </summary>
        public void SendChangeUsernameMessage(string newUsername)
        {
            string messagePayload = SocialServerMessageCreator.CreateChangeUsernameJSONString(GetPlayerId(), GetAuthenticationToken(), newUsername);

            POSTSocialServerData(TargetPOSTAddress, messagePayload, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        public void SendChangeEmailPasswordMessage(string newEmail, string newPassword)
        {
            string messagePayload = SocialServerMessageCreator.CreateChangeEmailPasswordJSONString(GetPlayerId(), GetAuthenticationToken(), newEmail, newPassword);

            POSTSocialServerData(TargetPOSTAddress, messagePayload, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        public void SendIAPPurchaseIOS(string receipt, int itemId)
        {
            string messagePayload = SocialServerMessageCreator.CreateIAPPurchaseIOSJSONString(GetPlayerId(), GetAuthenticationToken(), receipt, itemId);

            POSTSocialServerData(TargetPOSTAddress, messagePayload, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        /// <summary>
        /// The creator takes the signature before the receipt, the reverse of this method's
        /// parameter order.
        /// </summary>
        public void SendIAPPurchaseAndroid(string receipt, string signature, int itemId)
        {
            string messagePayload = SocialServerMessageCreator.CreateIAPPurchaseAndroidJSONString(GetPlayerId(), GetAuthenticationToken(), signature, receipt, itemId);

            POSTSocialServerData(TargetPOSTAddress, messagePayload, SocialServerMessageParser.ParseSecureMessageAndCallAction);
        }

        private void POSTSocialServerData(string address, string messagePayload, Action<string> onSuccess)
        {
            _socialServerSecureSocket.POST(address, messagePayload, onSuccess);
        }

        /// <summary>
        /// Adds the message to the backlog for the next connected and synced Update. With no socket
        /// yet, the message is logged and dropped, not kept for later.
        /// </summary>
        public void QueueStringToEntryPoint(string message)
        {
            if (_socialServerSocket != null)
            {
                lock (backlogLock)
                {
                    backlog.Add(message);
                }
            }
            else
            {
                Debug.LogWarning("Trying to send message to entrypoint while social socket is null, msg:" + message);
            }
        }

        /// <summary>
        /// Writes straight to the socket, bypassing both the backlog and the synced check, and
        /// appends a newline after each message.
        /// </summary>
        public void SendStringToEntryPoint(string message)
        {
            if (_socialServerSocket != null)
            {
                _socialServerSocket.SendData(message + "\n");
            }
            else
            {
                Debug.LogWarning("Trying to send message to entrypoint while social socket is null, msg:" + message);
            }
        }

        public void SendRequestGameMessage()
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetGameServerMessage());

            GameObject mainMenuGameObject = GameObject.FindGameObjectWithTag("Main Menu Controller");

            if (mainMenuGameObject != null)
            {
                MainMenuController mmController = mainMenuGameObject.GetComponent<MainMenuController>();

                if (mmController != null)
                {
                }
            }
        }

        public void SendSeenVideoMessage() {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateSeenVideoMessage());
        }

        public void SendSeenLeaguePrizesMessage() {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateBaseMessage((int)SocialServerMessageId.SeenLeaguePrizes));
        }

        /// <summary>
        /// Only tiers 1 to 3 are accepted: a tier of 2 is queued, while 0 or 4 logs an error and
        /// sends nothing.
        /// </summary>
        public void SendLotteryMessage(int tier) {
            if (tier < 1 || tier > 3) {
                Debug.LogError("Trying to buy invalid tier: " + tier);
                return;
            }

            QueueStringToEntryPoint(SocialServerMessageCreator.CreateBuyLotteryMessage(tier));
        }

        public void SendBuyPrestige(int ShipId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateBuyPrestigeMessage(ShipId));
        }

        public void SendSetActiveShipMessage(int activeShipId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateSetActiveShipMessage(activeShipId));
        }

        public void SendSetActiveHatMessage(int activeHatId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateSetActiveHatMessage(activeHatId));
        }

        /// <summary>
        /// Needs Data() to be set, which only ResetData does. A key of 0 or below means nothing is
        /// queued.
        /// </summary>
        public void SendClaimDailyChallengeMessage()
        {
            int dailyChallengeId = Data().GetDailyChallengeOfferKey();

            if (dailyChallengeId > 0)
                QueueStringToEntryPoint(SocialServerMessageCreator.CreateClaimDailyChallengeMessage(dailyChallengeId));
        }

        public void SendPlayerSearchMessage(string username, int usernameCode)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreatePlayerSearchMessage(username, usernameCode));
        }

        public void SendFriendRequestMessage(string playerId, bool manuallyAdded)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateFriendRequestMessage(playerId, manuallyAdded));
        }

        public void SendRemoveFriendMessage(string playerId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateRemoveFriendMessage(playerId));
        }

        public void SendAcceptFriendRequestMessage(string playerId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateAcceptFriendRequestMessage(playerId));
        }

        public void SendRemoveFriendRequestMessage(string playerId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateRemoveFriendRequestMessage(playerId));
        }

        public void SendNewOnlineStateMessage(PlayerState newState)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateSetPlayerStateMessage(newState));
        }

        public void SendGameInviteMessage(string friendId, string serverAddress, long sessionId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateInviteToGameMessage(friendId, serverAddress, sessionId));
        }

        public void SendGetMyLeagueMessage()
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetMyLeagueMessage());
        }

        public void SendGetPlayerLeagueDetailsMessage(string playerId) {
            // League, friend league and hall of fame details share one request builder; only the
            // message id passed in decides which one the server gets.
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetPlayerRankingDetailsMessage((int)SocialServerMessageId.GetLeagueDetails, playerId));
        }

        public void SendGetEliteLeagueMessage() {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetEliteLeagueMessage());
        }

        public void SendGetFriendLeagueMessage() {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetFriendLeagueMessage());
        }

        public void SendGetFriendLeagueDetailsMessage(string playerId) {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetPlayerRankingDetailsMessage((int)SocialServerMessageId.GetFriendLeagueDetails, playerId));
        }

        public void SendGetHallOfFame()
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetHallOfFameLeagueMessage());
        }

        public void SendGetHallOfFameDetails(string playerId)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetPlayerRankingDetailsMessage((int)SocialServerMessageId.GetHallOfFameDetails, playerId));
        }

        public void SendGetTopPlayerMessage()
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateGetTopPlayerMessage());
        }

        public void SendCompletedOnboardingMessage(int trophiesWon)
        {
            QueueStringToEntryPoint(SocialServerMessageCreator.CreateCompletedOnboardingMessage(trophiesWon));
        }

        /// <summary>
        /// Set and read only through these two methods; no logic in this class depends on the flag.
        /// </summary>
        public bool HasHadAValidSession()
        {
            return _hasHadAValidSession;
        }

        public void SetValidSessionStatus(bool newStatus)
        {
            _hasHadAValidSession = newStatus;
        }

        public bool IsSyncedWithServer()
        {
            return _syncedDataWithServer;
        }

        /// <summary>
        /// Re-enables the backlog flush in Update. Nothing in this class sets the flag again on its
        /// own after a reconnect.
        /// </summary>
        public void SetSyncedWithServer()
        {
            _syncedDataWithServer = true;
        }

        /// <summary>
        /// Returns the stored id, or logs a warning and returns null when the stored value is null.
        /// </summary>
        public string GetPlayerId()
        {
            string playerId = GetStoredPlayerId();

            if (playerId != null)
            {
                return playerId;
            }
            else
            {
                Debug.LogWarning("Using test playerid");
                return null;
            }
        }

        /// <summary>
        /// Falls back to a fixed literal token with a warning when none is stored, so secure
        /// requests are still built with a token field.
        /// </summary>
        public string GetAuthenticationToken()
        {
            string authToken = GetStoredAuthenticationToken();

            if (authToken != null)
            {
                return authToken;
            }
            else
            {
                Debug.LogWarning("Using test authtoken");
                return "TEST_AUTH_TOKEN_PLACEHOLDER";
            }
        }

        /// <summary>
        /// These keys must match the ones read by GetStoredPlayerId and
        /// GetStoredAuthenticationToken.
        /// </summary>
        public void StoreAuthenticationCredentials(string playerId, string authToken)
        {
            PlayerPrefs.SetString("playerId", playerId);
            PlayerPrefs.SetString("authToken", authToken);
        }

        public string GetStoredPlayerId()
        {
            return PlayerPrefs.GetString("playerId");
        }

        public string GetStoredAuthenticationToken()
        {
            return PlayerPrefs.GetString("authToken");
        }

        /// <summary>
        /// Null until ResetData has run once.
        /// </summary>
        public SocialServerData Data()
        {
            return _socialServerData;
        }
    }
}
