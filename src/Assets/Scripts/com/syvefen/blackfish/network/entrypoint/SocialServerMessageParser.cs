/*
 * Routes JSON messages from the social server to handler callbacks registered per numeric message
 * id. Secure messages are deserialized once into SocialServerResponse to read MessageId, then
 * again into the type mapped for that id, and passed to the secure handler table. Plain messages
 * have their "m" (id) and "r" (error code) fields read with JObject; the message is then
 * deserialized into a type chosen from the error map or the id map, and passed to the plain
 * handler table. Both handler tables are static and start empty, so a handler must be registered
 * before its message arrives, or the message is only logged and dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Newtonsoft.Json.Linq;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.secure;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response.league;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.error;

namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Every member is static, so the type tables and handler tables are shared by every caller in
    /// the process.
    /// </summary>
    class SocialServerMessageParser
    {
        //Map of id - types/classes
        private static readonly Dictionary<SocialServerMessageId, System.Type> MessageFormat = new Dictionary<SocialServerMessageId, Type> {
            { SocialServerMessageId.Autentication, typeof(AuthenticationResponse) },
            { SocialServerMessageId.RequestGame, typeof(GetGameServerResponse) },
            { SocialServerMessageId.Challenge, typeof(ChallengeResponse) },
            { SocialServerMessageId.SeenVideo, typeof(SeenVideoResponse) },
            { SocialServerMessageId.BuyLottery, typeof(BuyLotteryResponse) },
            { SocialServerMessageId.BuyPrestige, typeof(BuyLotteryResponse) },
            { SocialServerMessageId.SetActiveShip, typeof(SetActiveShipResponse) },
            { SocialServerMessageId.Heartbeat, typeof(SocialServerResponse) },
            { SocialServerMessageId.GotAchievement, typeof(AchievementUpdateResponse) },
            { SocialServerMessageId.ClaimDailyChallenge, typeof(ClaimDailyChallengeResponse) },
            { SocialServerMessageId.PlayerSearch, typeof(PlayerSearchResponse) },
            { SocialServerMessageId.AcceptFriendRequest, typeof(PlayerMinResponse) },
            { SocialServerMessageId.ReceiveFriendRequest, typeof(FriendResponse) },
            { SocialServerMessageId.FriendRequest, typeof(FriendResponse) },
            { SocialServerMessageId.ReceiveAcceptedFriend, typeof(FriendResponse) },
            { SocialServerMessageId.ReceiveDeletedFriend, typeof(PlayerMinResponse) },
            { SocialServerMessageId.RemoveFriend, typeof(PlayerMinResponse) },
            { SocialServerMessageId.ReceiveGameInvite, typeof(ReceiveGameInviteResponse) },
            { SocialServerMessageId.RemoveFriendRequest, typeof(SocialServerMessage) },
            { SocialServerMessageId.GetOnlineFriends, typeof(GetOnlineFriends) },
            { SocialServerMessageId.SetPlayerState, typeof(FriendChangeOnlineState) },
            { SocialServerMessageId.InviteFriend, typeof(SocialServerResponse) },
            { SocialServerMessageId.NewLeagueState, typeof(NewLeagueStateMessage) },
            { SocialServerMessageId.GetMyLeague, typeof(LeagueResponse) },
            { SocialServerMessageId.GetLeagueDetails, typeof(LeagueDetailsResponse) },
            { SocialServerMessageId.GetEliteLeague, typeof(LeagueResponse) },
            { SocialServerMessageId.GetFriendLeague, typeof(LeagueResponse) },
            { SocialServerMessageId.GetFriendLeagueDetails, typeof(LeagueDetailsResponse) },
            { SocialServerMessageId.GetHallOfFame, typeof(LeagueResponse) },
            { SocialServerMessageId.GetHallOfFameDetails, typeof(LeagueDetailsResponse) },
            { SocialServerMessageId.GotLeaguePrizes, typeof(LeagueRewardMessage) },
            { SocialServerMessageId.SeenLeaguePrizes, typeof(SocialServerResponse) },
            { SocialServerMessageId.RequestCustomGame, typeof(GetGameServerResponse) },
            { SocialServerMessageId.SetRatedAppState, typeof(SocialServerResponse) },
            { SocialServerMessageId.ClaimEarnCoins, typeof(EarnCoinsResponse) },
            { SocialServerMessageId.UpdatePushSettings, typeof(SocialServerResponse) },
            { SocialServerMessageId.SetHat, typeof(SocialServerResponse) },
            { SocialServerMessageId.GetTopPlayer, typeof(LeagueDetailsResponse) },
            { SocialServerMessageId.CompletedOnboarding, typeof(SocialServerResponse) },
        };

        /// <summary>
        /// Maps a nonzero "r" error code to the type used in place of the id's normal type; only
        /// one code is listed here.
        /// </summary>
        private static readonly Dictionary<int, System.Type> MessageErrors = new Dictionary<int, Type> {
            { (int)SocialServerErrorId.AUTHENTICATION_USER_BANNED, typeof(AuthenticationBannedResponse) }
        };

        /// <summary>
        /// Holds at most one handler per message id, keyed by the numeric value of the id enum, so
        /// callers pass the cast int.
        /// </summary>
        private static readonly Dictionary<int, Action<SocialServerMessage>> MessageEventMap = new Dictionary<int, Action<SocialServerMessage>>();

        /// <summary>
        /// LogInId and LogInDeviceId both deserialize to LogInCredentialsResponse, so one handler
        /// type serves both login paths.
        /// </summary>
        private static readonly Dictionary<SecureSocialServerMessageType, System.Type> SecureMessageFormat = new Dictionary<SecureSocialServerMessageType, Type> {
            { SecureSocialServerMessageType.RegisterId, typeof(RegisterResponse) },
            { SecureSocialServerMessageType.LogInId, typeof(LogInCredentialsResponse) },
            { SecureSocialServerMessageType.LogInDeviceId, typeof(LogInCredentialsResponse) },
            { SecureSocialServerMessageType.ChangeUsernameId, typeof(ChangeUsernameResponse) },
            { SecureSocialServerMessageType.ChangeEmailAndPasswordId, typeof(SocialServerResponse) },
            { SecureSocialServerMessageType.IAPItemIOS, typeof(IAPPurchaseIOSResponse) },
            { SecureSocialServerMessageType.IAPItemAndroid, typeof(IAPPurchaseAndroidResponse) },
            { SecureSocialServerMessageType.CheckForRegisteredDeviceId, typeof(CheckForRegisteredDeviceIdResponse) },
        };

        /// <summary>
        /// Kept apart from MessageEventMap, so the same number can have one plain and one secure
        /// handler without clashing.
        /// </summary>
        private static readonly Dictionary<int, Action<SocialServerResponse>> SecureMessageEventMap = new Dictionary<int, Action<SocialServerResponse>>();

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the id already has a handler, so deregister
        /// first to replace one.
        /// </summary>
        public static void RegisterMessageEvent(int messageId, Action<SocialServerMessage> functionToCall) {
            MessageEventMap.Add(messageId, functionToCall);
        }

        /// <summary>
        /// Removing an id that has no handler does nothing.
        /// </summary>
        public static void DeregisterMessageEvent(int messageId) {
            MessageEventMap.Remove(messageId);
        }

        /// <summary>
        /// Returns null rather than throwing when no handler is registered; CallEvent turns that
        /// null into a warning.
        /// </summary>
        public static Action<SocialServerMessage> GetMessageEvent(int id) {
            if (MessageEventMap.ContainsKey(id))
            {
                return MessageEventMap[id];
            }

            return null;
        }
        
        public static void RegisterSecureMessageEvent(int messageId, Action<SocialServerResponse> functionToCall)
        {
            // Like the plain table, this throws on a second registration for the same id.
            SecureMessageEventMap.Add(messageId, functionToCall);
        }

        public static void DeregisterSecureMessageEvent(int messageId)
        {
            // Removing an id that is not registered has no effect.
            SecureMessageEventMap.Remove(messageId);
        }

        public static Action<SocialServerResponse> GetSecureMessageEvent(int id)
        {
            // A missing handler yields null, which the secure parser logs as a warning.
            if (SecureMessageEventMap.ContainsKey(id))
            {
                return SecureMessageEventMap[id];
            }

            return null;
        }

        /// <summary>
        /// Unlike the plain path, nothing here catches exceptions, so malformed JSON thrown by
        /// JsonConvert reaches the caller.
        /// </summary>
        public static void ParseSecureMessageAndCallAction(string json)
        {
            // First we need to parse the messageId
            SocialServerResponse msg = JsonConvert.DeserializeObject<SocialServerResponse>(json);

            // Casting an int to an enum never fails; an undefined value simply misses the lookup
            // below and is logged.
            SecureSocialServerMessageType messageType = (SecureSocialServerMessageType)msg.MessageId;

            // Parse json to serializable message object
            Type type;
            if (SecureMessageFormat.ContainsKey(messageType))
            {
                type = SecureMessageFormat[messageType];
                // The full JSON is read a second time, into the concrete type; the cast relies on
                // each mapped type being a SocialServerResponse.
                SocialServerResponse deserializedMessage = (SocialServerResponse)JsonConvert.DeserializeObject(json, type);

                // Get Action from messageId
                Action<SocialServerResponse> action = GetSecureMessageEvent(msg.MessageId);
                if (action != null)
                {
                    // Parse response to specific message
                    action(deserializedMessage);
                }
                else
                {
                    Debug.LogWarning("No registered secure event for message type: " + msg.MessageId);
                }
            }
            else
            {
                Debug.LogWarning("No registered secure Message Class for " + messageType);
            }
        }

        /// <summary>
        /// The id is read through JObject instead of a full deserialization, so unreadable JSON
        /// comes back as id 0 and is rejected below instead of throwing.
        /// </summary>
        public static void ParseJsonMessageAndCallAction(string json)
        {
            // First we need to parse the messageId
            int messageId = 0;
            int errorCode = 0;
            // For example, {"m":5,"r":0} gives messageId 5 and errorCode 0, while JSON with no "m"
            // key leaves messageId at 0.
            ExtractMessageIdAndErrorCode(json, out messageId, out errorCode);

            SocialServerMessageId messageType = (SocialServerMessageId)messageId;

            // Parse json to serializable message object
            Type type;
            // The message is dropped with an error log if the id is unmapped or is zero or
            // negative; zero also covers input that failed to parse.
            if (!MessageFormat.ContainsKey(messageType) || messageId <= 0)
            {
                Debug.LogError("Could not parse message: "+ messageType+ " from raw id: "+ messageId);
                return;
            }

            // The error type is used only if the code is nonzero and listed in MessageErrors; any
            // other nonzero code falls through and is deserialized as the id's normal type.
            if (errorCode != 0 && MessageErrors.ContainsKey(errorCode))
            {
                Debug.LogWarning("Received message error " + errorCode + " for message " + messageType);
                if (MessageFormat.ContainsKey(messageType))
                {
                    // The error type replaces the normal type, but dispatch still uses messageId,
                    // so that id's handler receives, for example, an AuthenticationBannedResponse
                    // and must check the runtime type.
                    type = MessageErrors[errorCode];
                    SocialServerMessage deserializedMessage = (SocialServerMessage)JsonConvert.DeserializeObject(json, type);

                    // Call event for message to notify who's waiting for request
                    CallEvent(messageId, deserializedMessage);
                }
            } else if (MessageFormat.ContainsKey(messageType))
            {
                // Several ids share one type, such as the four that map to LeagueResponse, so a
                // handler cannot tell them apart by type alone.
                type = MessageFormat[messageType];
                SocialServerMessage deserializedMessage = (SocialServerMessage)JsonConvert.DeserializeObject(json, type);

                // Call event for message to notify who's waiting for request
                CallEvent(messageId, deserializedMessage);

            } else {
                Debug.LogWarning("No registered Message Class for " + messageType + ": " + json);
            }
        }

        /// <summary>
        /// Both outputs start at 0, which callers read as "absent"; a missing key leaves its output
        /// at 0.
        /// </summary>
        private static void ExtractMessageIdAndErrorCode(string jsonString, out int messageId, out int errorCode) {
            messageId = 0;
            errorCode = 0; //Zero = none
            try {
                // A parse or conversion failure is caught below, and the fields assigned before it
                // keep their values: if "m" converts but "r" does not, messageId holds the id and
                // errorCode stays 0.
                JObject jsonObject = JObject.Parse(jsonString);
                if (jsonObject["m"] != null)
                {
                    // The explicit int conversion throws for values that cannot become an int; the
                    // catch below absorbs that and leaves messageId at 0.
                    messageId = (int)jsonObject["m"];
                }
                if (jsonObject["r"] != null)
                {
                    errorCode = (int)jsonObject["r"];
                }
            } catch(Exception e) {
                Debug.LogWarning("Could not parse message " + jsonString +" cause: "+ e);
            }
        }

        /// <summary>
        /// Both the error branch and the normal branch dispatch through this method; with no
        /// handler, the deserialized message is logged as unhandled and discarded.
        /// </summary>
        private static void CallEvent(int messageId, SocialServerMessage deserializedMessage)
        {
            // Get Action from messageId
            Action<SocialServerMessage> action = GetMessageEvent(messageId);
            if (action != null)
            {
                // Call event for message
                action(deserializedMessage);
            } else {
                Debug.LogWarning("No registered event for message type: " + messageId);
            }
        }
    }
}
