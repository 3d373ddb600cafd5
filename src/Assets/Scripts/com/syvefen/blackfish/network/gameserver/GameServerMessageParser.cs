/*
 * Turns a raw server message into a typed message object and hands it to a registered handler. The
 * raw message is a bracketed list of comma-separated values whose first value is the message id.
 * ParseJsonArrayMessageAndCallAction splits the text and looks the id up in MessageFormat to pick
 * a GameServerMessage subclass. ParseWithReflectionFromString then creates that class and fills
 * its public fields by position through SetFieldsWithReflection. The handler comes from
 * MessageEventMap, a static dictionary that RegisterMessageEvent must fill before messages arrive;
 * a message with no handler is only logged. Once the server has closed the connection, only ids in
 * AllowParsingWhenServerClosedConnection get through.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver {
    /// <summary>
    /// Maps the JSON key "m", the key CreateHandshakeMessage writes its id under, onto MessageId
    /// when Newtonsoft deserializes into this type.
    /// </summary>
    public class GameServerJson {
        [Newtonsoft.Json.JsonProperty(PropertyName = "m")]
        public int MessageId;
    }

    /// <summary>
    /// Base of every parsed message. A message kind without its own subclass is parsed as this type
    /// and keeps only its id. Subclasses must declare their public fields in the order the values
    /// arrive, because the values after the id are assigned in declaration order.
    /// </summary>
    public class GameServerMessage {
        public int MessageId;

        /// <summary>
        /// Drops the first and last character whenever the text starts with a double quote, without
        /// checking the last one. "\"abc\"" gives abc, while unquoted 42 is returned as is. A lone
        /// quote character gives Substring a length of -1 and throws.
        /// </summary>
        private static string StripQuotesFromString(string input) {
            if (input.StartsWith("\"")) {
                return input.Substring(1,input.Length-2);
            }
            return input;

        }

        /// <summary>
        /// Component 0 is always the message id, and component i+1 goes to field i. The code relies
        /// on GetFields listing the subclass's own fields first and the inherited MessageId last,
        /// so with more than one field the id is written to the final entry.
        /// </summary>
        protected void SetFieldsWithReflection(string[] messageComponents)
        {
            FieldInfo[] classFields = GetType().GetFields();
            // Only MessageId exists, as for a plain GameServerMessage, so only the id component is
            // read and the rest is ignored.
            if (classFields.Length == 1) {
                string firstField = StripQuotesFromString(messageComponents[0]);
                classFields[0].SetValue(this, int.Parse(firstField));
            }
            else  if (classFields.Length > 1) {
                string firstField = StripQuotesFromString(messageComponents[0]);
                int messageIdParsed = int.Parse(firstField);
                classFields[classFields.Length - 1].SetValue(this, messageIdParsed);
                // Surplus components beyond the declared fields are skipped by the guard below,
                // and fields with no matching component keep their initializer value. For example,
                // CreatePlayerMessage with components [id, 7, "bob", "a1", 2, 0, 3] gets
                // PlayerIdentity 7, Username bob, AccountId a1, ShipType 2, ShipPrestige 0 and Hat
                // 3. League stays -1 because there is no seventh value after the id.
                for (int i = 0; i < messageComponents.Length - 1; i++) {
                    if (i < 0 || i >= classFields.Length - 1) continue;
                    Type fieldType = classFields[i].FieldType;
                    // Each supported field type has its own parse. int.Parse and long.Parse throw
                    // on text that is not a number, and the exception leaves this method with the
                    // earlier fields already set.
                    if (fieldType == typeof (int)) {
                        string strippedOfQuotes = StripQuotesFromString(messageComponents[i + 1]);
                        int intParsed = int.Parse(strippedOfQuotes);
                        classFields[i].SetValue(this, intParsed);
                    } else if (fieldType == typeof(string)) {
                        classFields[i].SetValue(this, StripQuotesFromString(messageComponents[i + 1]));
                    } else if (fieldType == typeof (long)) {
                        string strippedOfQuotes = StripQuotesFromString(messageComponents[i + 1]);
                        long longParsed = long.Parse(strippedOfQuotes);
                        classFields[i].SetValue(this, longParsed);
                    } else if (fieldType == typeof (float)) {
                        string strippedOfQuotes = StripQuotesFromString(messageComponents[i + 1]);
                        // InvariantCulture makes 1.5 read as one and a half whatever the device
                        // locale, instead of applying a locale whose decimal separator is a comma.
                        float floatParsed = float.Parse(strippedOfQuotes, System.Globalization.CultureInfo.InvariantCulture);
                        classFields[i].SetValue(this, floatParsed);
                    } else if (fieldType == typeof (Newtonsoft.Json.Linq.JObject)) {
                        // The whole message was split on commas, so an embedded object arrives
                        // with its punctuation swapped out: ' stands for a double quote, | for a
                        // comma, + for [ and * for ]. Restoring them turns {'a':1|'b':+1|2*} into
                        // {"a":1,"b":[1,2]} before JObject.Parse. Any of those four characters
                        // inside the data is converted as well.
                        string strippedOfQuotes = messageComponents[i + 1].Replace("'","\"").Replace("|",",").Replace("+","[").Replace("*","]");
                        // Quote stripping runs after the swap, so outer quotes are removed whether
                        // they were sent as double quotes or as '.
                        strippedOfQuotes = StripQuotesFromString(strippedOfQuotes);
                        Newtonsoft.Json.Linq.JObject jObjectParsed = Newtonsoft.Json.Linq.JObject.Parse(strippedOfQuotes);

                        classFields[i].SetValue(this, jObjectParsed);
                    }
                    else {
                        // A field of any other type is left at its default, and the loop moves on
                        // to the next component.
                        Debug.LogError("Unhandled REFLECTION data type " + fieldType);
                    }
                }
            }

        }

        /// <summary>
        /// type must have a public parameterless constructor and derive from GameServerMessage;
        /// otherwise CreateInstance or the cast throws. The returned instance is fully filled
        /// before any handler sees it.
        /// </summary>
        public static GameServerMessage ParseWithReflectionFromString(Type type, string[] messageComponents)
        {
            var instance = (GameServerMessage)Activator.CreateInstance(type);
            instance.SetFieldsWithReflection(messageComponents);
            return instance;
        }

        public override string ToString()
        {
            return "[GameServer Message Id: " + MessageId + "]";
        }
    }

    /// <summary>
    /// Hash and Stash take the first and second values after the id; ToString leaves Stash out.
    /// </summary>
    public class HandshakeMessage : GameServerMessage {
        public string Hash;
        public string Stash;

        public override string ToString()
        {
            return "[HandshakeMessage Id: " + MessageId + ", hash: " + Hash + "]";
        }
    }

    public class PingMessage : GameServerMessage {
        public long Timestamp;

        public override string ToString()
        {
            return "[PingMessage Id: " + MessageId + ", timestamp: " + Timestamp + "]";
        }
    }

    public class CreatePlayerMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public string Username;
        public string AccountId;
        public int ShipType;
        public int ShipPrestige;
        public int Hat;
        /// <summary>
        /// Stays at -1 when the message is one value short, since missing components leave fields
        /// untouched.
        /// </summary>
        public int League = -1;

        public override string ToString()
        {
            return "[CreatePlayerMessage Id: " + MessageId + ", PlayerIdentity: " + PlayerIdentity
                + ", Username: " + Username + ", AccountId: " + AccountId + "]";
        }
    }

    public class RemovePlayerMessage : GameServerMessage
    {
        public int PlayerIdentity;

        public override string ToString()
        {
            return "[RemovePlayerMessage Id: " + MessageId + ", PlayerIdentity: " + PlayerIdentity + "]";
        }
    }

    /// <summary>
    /// The field order is the same as the append order in CreateUpdateMessage, so the two stay
    /// compatible only if they are changed together.
    /// </summary>
    public class UpdatePlayerMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public float x;
        public float y;
        public float z;
        public float rotY;
        public int turnCounter;
        public float time;
        public override string ToString()
        {
            return "[UpdatePlayerMessage Id: " + MessageId + ", PlayerIdentity: " + PlayerIdentity + ", Position: " + 
                x + "," + y + "," + z + " - " + rotY + ", turnCounter:"+ turnCounter +"]";
        }
    }

    public class PlayerStartedAimingMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public float x;
        public float y;
        public float z;
        public override string ToString()
        {
            return "[PlayerStartedAimingMessage Id: " + MessageId + ", Position: " +
                x + "," + y + "," + z + "]";
        }
    }

    public class PlayerStoppedAimingMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public float x;
        public float y;
        public float z;
        public override string ToString()
        {
            return "[PlayerStoppedAimingMessage Id: " + MessageId + ", Position: " +
                x + "," + y + "," + z + "]";
        }
    }

    /// <summary>
    /// There are no y fields: as in CreateShootMessage, only horizontal position and direction
    /// travel, followed by numberOfCannons, seed, time and lifeId.
    /// </summary>
    public class PlayerShootMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public float x;
        public float z;
        public float dx;
        public float dz;
        public int numberOfCannons;
        public int seed;
        public float time;
        public int lifeId;
        public override string ToString()
        {
            return "[PlayerShootMessage Id: " + MessageId + ", PlayerIdentity: " + PlayerIdentity + ", num: "+ numberOfCannons + ", seed: "+seed+", Position: (" +
                x + "," + z + ") Direction: (" + dx + "," + dz + ")]";
        }
    }

    /// <summary>
    /// Unlike PlayerShootMessage this carries a y position, but still only dx and dz for the
    /// direction.
    /// </summary>
    public class GhostShipShootsMessage : GameServerMessage
    {
        public int ghostShipId;
        public float x;
        public float y;
        public float z;
        public float dx;
        public float dz;

        public override string ToString()
        {
            return "[GhostShipShootsMessage Id: " + MessageId + ", ghostShipId: " + ghostShipId + ", Position: (" +
                x + "," + y + "," + z + ") Direction: (" + dx + "," + dz + ")]";
        }
    }

    /// <summary>
    /// The three targetBounce fields take the position values that CreateDamageMessage appends, in
    /// the same slots.
    /// </summary>
    public class DamagePlayerMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public int remainingHearts;
        public float targetBounceX;
        public float targetBounceY;
        public float targetBounceZ;
        public int damagerId;
        public int damagerLifeId;
        public int projectileId;
        public override string ToString()
        {
            return "[DamagePlayerMessage Id: " + MessageId + ", PlayerIdentity: " + PlayerIdentity + ", remainingHearts: " + remainingHearts + "]";
        }
    }

    /// <summary>
    /// The layout matches the values CreateDeathMessage appends, from identity through
    /// projectileId.
    /// </summary>
    public class PlayerKilledMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public int KillerIdentity;
        public float x;
        public float y;
        public float z;
        public int SkullReward;
        public int killerLifeId;
        public int projectileId;
        public override string ToString()
        {
            return "[PlayerKilledMessage Id: " + MessageId + ", PlayerIdentity: " 
                + PlayerIdentity + ", Position: (" + x + "," + y + "," + z + ")]";
        }
    }

    public class PlayerRespawnedMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public float x;
        public float y;
        public float z;
        public float rotY;

        public override string ToString()
        {
            return "[PlayerRespawnedMessage Id: " + MessageId 
                + ", PlayerIdentity: " + PlayerIdentity + ", Position: (" + x + "," + y + "," + z + ") - " + rotY + "]";
        }
    }

    public class PlayerIdentityMessage : GameServerMessage
    {
        public int Identity;
        public override string ToString()
        {
            return "[PlayerIdentityMessage Id: " + MessageId + ", identity: " + Identity + "]";
        }
    }

    public class LevelIdMessage : GameServerMessage
    {
        public int LevelId;
        public int LevelSeed;

        public override string ToString()
        {
            return "[LevelIdMessage Id: " + MessageId + ", LevelId: " + LevelId + ", LevelSeed: " + LevelSeed + "]";
        }
    }

    public class SetClockMessage : GameServerMessage
    {
        /// <summary>
        /// Declared as long and parsed with long.Parse, so clock values beyond the int range are
        /// kept.
        /// </summary>
        public long Clock;
        public override string ToString()
        {
            return "[SetClockMessage Id: " + MessageId + ", Clock: " + Clock + "]";
        }
    }
    
    public class DelegateBotMessage : GameServerMessage
    {
        public int BotId;
        public string Username;
        public string FakePlayerId;
        public int ShipType;
        public int ShipPrestige;
        public int Hat;
        /// <summary>
        /// Defaults to 5 here rather than -1, and, as in CreatePlayerMessage, keeps that value when
        /// the server leaves it out.
        /// </summary>
        public int League = 5;

        public override string ToString()
        {
            return "[DelegateBotMessage Id: " + MessageId + ", Id: " + BotId + ", Username: " + Username + "]";
        }
    }

    public class DelegatePirateHunterMessage : GameServerMessage
    {
        public int PirateHunterId;

        public override string ToString()
        {
            return "[DelegatePirateHunterMessage Id: " + MessageId + ", Id: " + PirateHunterId + "]";
        }
    }

    public class EnableHeartPickupMessage : GameServerMessage
    {
        public int PickupId;

        public override string ToString()
        {
            return "[EnableHeartPickupMessage Id: " + MessageId + ", PickupId: " + PickupId + "]";
        }
    }

    public class EnableCoinPickupMessage : GameServerMessage
    {
        public int PickupId;

        public override string ToString()
        {
            return "[EnableCoinPickupMessage Id: " + MessageId + ", PickupId: " + PickupId + "]";
        }
    }

    public class HeartPickupMessage : GameServerMessage
    {
        public int PlayerId;
        public int PickupId;

        public override string ToString()
        {
            return "[HeartPickupMessage Id: " + MessageId + ", PlayerId: " + PlayerId + ", PickupId: " + PickupId + "]";
        }
    }

    public class CoinPickupMessage : GameServerMessage
    {
        public int PlayerId;
        public int PickupId;

        public override string ToString() {
            return "[CoinPickupMessage Id: " + MessageId + ", PlayerId: " + PlayerId + ", PickupId: " + PickupId + "]";
        }
    }

    public class UpdateSkullCountMessage : GameServerMessage
    {
        public int SkullCount;

        public override string ToString()
        {
            return "[UpdateSkullCountMessage Id: " + MessageId + ", SkullCount: " + SkullCount + "]";
        }
    }

    public class NewMostWantedMessage : GameServerMessage
    {
        public int PlayerId;

        public override string ToString()
        {
            return "[NewMostWantedMessage Id: " + MessageId + ", PlayerId: " + PlayerId + "]";
        }
    }

    /// <summary>
    /// The field order matches the values CreateBounceMessage appends.
    /// </summary>
    public class BouncePlayerMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public float targetBounceX;
        public float targetBounceY;
        public float targetBounceZ;
        public int landTurnState;
        public float Time;

        public override string ToString()
        {
            return "[BouncePlayerMessage Id: " + MessageId + ", PlayerIdentity: " 
                + PlayerIdentity + ", targetBounceX: " + targetBounceX +
                ", targetBounceY: " + targetBounceY + 
                ", targetBounceZ: " + targetBounceZ +"]";
        }
    }

    /// <summary>
    /// The field order matches CreateBarrelRollMessage, where ToTheRight travels as an int.
    /// </summary>
    public class BarrelRollMessage : GameServerMessage
    {
        public int PlayerIdentity;
        public int ToTheRight;
        public float TargetX;
        public float TargetY;
        public float TargetZ;
        public float Time;

        public override string ToString()
        {
            return "[BouncePlayerMessage Id: " + MessageId + ", PlayerIdentity: "
                + PlayerIdentity + "]";
        }
    }

    public class CreateEventMessage : GameServerMessage
    {
        public int eventType;
        /// <summary>
        /// A long, so the value is read with long.Parse rather than int.Parse.
        /// </summary>
        public long eventToHappenAt;
        public int nodeToSpawnAt;
        public int direction;

        public override string ToString()
        {
            return "[CreateEventMessage Id: " + MessageId + ", eventType: " + eventType +  "]";
        }
    }

    public class EventOfferMessage : GameServerMessage
    {
        public int EventType;
        public int EventCost;

        public override string ToString()
        {
            return "[EventOfferMessage Id: " + MessageId + ", EventType: " + EventType + ", EventCost "+EventCost+"]";
        }
    }

    /// <summary>
    /// The same first four fields as CreateEventMessage, plus playerWhoSummonedEvent as a fifth
    /// value.
    /// </summary>
    public class CreatePlayerEventMessage : GameServerMessage {
        public int eventType;
        public long eventToHappenAt;
        public int nodeToSpawnAt;
        public int direction;
        public int playerWhoSummonedEvent;

        public override string ToString() {
            return "[CreateEventMessage Id: " + MessageId + ", eventType: " + eventType + "]";
        }
    }




    /// <summary>
    /// Both fields are JObjects, so each must arrive as one encoded component with no raw commas;
    /// the JObject branch of SetFieldsWithReflection restores it.
    /// </summary>
    public class FinishedServerResponse : GameServerMessage
    {
        public Newtonsoft.Json.Linq.JObject MyScoreResult;
        public Newtonsoft.Json.Linq.JObject SessionTopResults;

        public override string ToString()
        {
            return "[FinishedNotifyServer Id: " + MessageId + ", SessionResults: " + SessionTopResults + "]";
        }
    }

    public class DailyChallengeCompletedMessage : GameServerMessage
    {
        public int dailyChallengeKey;

        public override string ToString()
        {
            return "[DailyChallengeCompletedMessage key: " + dailyChallengeKey + "]";
        }
    }

    public class DailyChallengeHighlightMessage : GameServerMessage
    {
        public int dailyChallengeKey;
        public int progression;

        public override string ToString()
        {
            return "[DailyChallengeHighlightMessage key: " + dailyChallengeKey + ", progression: " + progression + "]";
        }
    }

    public class CustomGameSessionIdMessage : GameServerMessage
    {
        /// <summary>
        /// A long, the same type CreateHandshakeMessage takes for its sessionId.
        /// </summary>
        public long sessionId;

        public override string ToString()
        {
            return "[CustomGameSessionIdMessage session: " + sessionId + "]";
        }
    }

    /// <summary>
    /// messageType is read as an int, and both payloads are read as strings with any surrounding
    /// double quotes removed.
    /// </summary>
    public class ChatMessage : GameServerMessage
    {
        public int messageType;
        public string messagePayload1;
        public string messagePayload2;

        public override string ToString()
        {
            return "[ChatMessage session: " + messageType + "]";
        }
    }

    public class GameServerMessageParser
    {
        /// <summary>
        /// Selects the class each id is parsed into. An id missing here is logged and dropped
        /// without calling any handler. Ids mapped to plain GameServerMessage keep only the id,
        /// whatever else the server sends.
        /// </summary>
        private static readonly Dictionary<GameServerMessageId, Type> MessageFormat = new Dictionary<GameServerMessageId, Type>() {
            {GameServerMessageId.UpdateObjects,typeof(UpdatePlayerMessage)},
            {GameServerMessageId.PlayerIdentity,typeof(PlayerIdentityMessage)},
            {GameServerMessageId.CreateObject,typeof(CreatePlayerMessage)},
            {GameServerMessageId.RemoveObject,typeof(RemovePlayerMessage)},
            {GameServerMessageId.StartCountdown,typeof(GameServerMessage)},
            {GameServerMessageId.StartGame,typeof(GameServerMessage)},
            {GameServerMessageId.RaceFinished,typeof(GameServerMessage)},
            {GameServerMessageId.LevelId,typeof(LevelIdMessage)},
            {GameServerMessageId.PlayerJumped,typeof(GameServerMessage)},
            {GameServerMessageId.HeartPickup,typeof(HeartPickupMessage)},
            {GameServerMessageId.PlayerUsedPowerup,typeof(PlayerShootMessage)},
            {GameServerMessageId.SetPlayerHealth,typeof(DamagePlayerMessage)},
            {GameServerMessageId.SetPlayerDead,typeof(PlayerKilledMessage)},
            {GameServerMessageId.PlayerRespawned,typeof(PlayerRespawnedMessage)},
            {GameServerMessageId.PlayerFinished,typeof(GameServerMessage)},
            {GameServerMessageId.Ping,typeof(PingMessage)},
            {GameServerMessageId.SetClock,typeof(SetClockMessage)},
            {GameServerMessageId.CorrigatePosition,typeof(GameServerMessage)},
            {GameServerMessageId.SetSpeed,typeof(GameServerMessage)},
            {GameServerMessageId.ConfusePlayer,typeof(GameServerMessage)},
            {GameServerMessageId.SetPosition,typeof(GameServerMessage)},
            {GameServerMessageId.EggHuntEliminate,typeof(GameServerMessage)},
            {GameServerMessageId.EggHuntReward,typeof(GameServerMessage)},
            {GameServerMessageId.PlayPreraceAnimation,typeof(GameServerMessage)},
            {GameServerMessageId.PlayPostraceAnimation,typeof(GameServerMessage)},
            {GameServerMessageId.UdpPort,typeof(GameServerMessage)},
            {GameServerMessageId.CustomGameSessionId,typeof(CustomGameSessionIdMessage)},
            {GameServerMessageId.Kicked,typeof(GameServerMessage)},
            {GameServerMessageId.CustomGameReady,typeof(GameServerMessage)},
            {GameServerMessageId.ToggleRandomPlayers,typeof(GameServerMessage)},
            {GameServerMessageId.HostLeftGame,typeof(GameServerMessage)},
            {GameServerMessageId.CustomGameUnavailable,typeof(GameServerMessage)},
            {GameServerMessageId.PlayerUsedPassive,typeof(GameServerMessage)},
            {GameServerMessageId.UnlockedAward,typeof(GameServerMessage)},
            {GameServerMessageId.Chat,typeof(ChatMessage)},
            {GameServerMessageId.CustomGameFull,typeof(GameServerMessage)},
            {GameServerMessageId.CustomGameAlreadyStarted,typeof(GameServerMessage)},
            {GameServerMessageId.Heartbeat,typeof(GameServerMessage)},
            {GameServerMessageId.Handshake,typeof(HandshakeMessage)},
            {GameServerMessageId.Pong,typeof(GameServerMessage)},
            {GameServerMessageId.ChatStartTyping,typeof(GameServerMessage)},
            {GameServerMessageId.ChatStopTyping,typeof(GameServerMessage)},
            {GameServerMessageId.CrazyMode,typeof(GameServerMessage)},
            {GameServerMessageId.PowerUpUpgradeOffer,typeof(GameServerMessage)},
            {GameServerMessageId.PowerUpUpgradeResult,typeof(GameServerMessage)},
            {GameServerMessageId.DelegateBot,typeof(DelegateBotMessage)},
            {GameServerMessageId.EnableHeartPickup,typeof(EnableHeartPickupMessage)},
            {GameServerMessageId.UpdateSkullCount,typeof(UpdateSkullCountMessage)},            
            {GameServerMessageId.NewMostWanted,typeof(NewMostWantedMessage)},
            {GameServerMessageId.DelegatePirateHunter,typeof(DelegatePirateHunterMessage)},
            {GameServerMessageId.StartedAiming,typeof(PlayerStartedAimingMessage)},
            {GameServerMessageId.StoppedAiming,typeof(PlayerStoppedAimingMessage)},
            {GameServerMessageId.BouncePlayer,typeof(BouncePlayerMessage)},
            {GameServerMessageId.FinishedServerResponse,typeof(FinishedServerResponse)},
            {GameServerMessageId.BarrelRoll,typeof(BarrelRollMessage)},
            {GameServerMessageId.CoinPickup,typeof(CoinPickupMessage)},
            {GameServerMessageId.EnableCoinPickup,typeof(EnableCoinPickupMessage)},
            {GameServerMessageId.CreateEvent,typeof(CreateEventMessage)},
            {GameServerMessageId.GhostShipShoots,typeof(GhostShipShootsMessage)},
            {GameServerMessageId.DailyChallengeHighlight,typeof(DailyChallengeHighlightMessage)},
            {GameServerMessageId.ChangeScene,typeof(GameServerMessage)},
            {GameServerMessageId.DailyChallengeCompleted, typeof(DailyChallengeCompletedMessage) },
            { GameServerMessageId.EventOffer,typeof(EventOfferMessage)},
            { GameServerMessageId.CreatePlayerEvent,typeof(CreatePlayerEventMessage)}
        };

        /// <summary>
        /// After the server has closed the connection, only these ids are still parsed and
        /// dispatched. Every other id is logged and dropped before the type lookup.
        /// </summary>
        private static readonly HashSet<GameServerMessageId> AllowParsingWhenServerClosedConnection = new HashSet<GameServerMessageId>() {
            GameServerMessageId.Kicked,
            GameServerMessageId.HostLeftGame,
            GameServerMessageId.CustomGameUnavailable,
            GameServerMessageId.CustomGameFull,
            GameServerMessageId.CustomGameAlreadyStarted
        };

        /// <summary>
        /// Keyed by the raw int id, so registration and dispatch must use the same numeric values.
        /// </summary>
        private static readonly Dictionary<int, Action<GameServerMessage>> MessageEventMap = new Dictionary<int, Action<GameServerMessage>>();

        /// <summary>
        /// Holds one handler per id. Dictionary.Add throws ArgumentException if the id is already
        /// registered, so a later registration for the same id fails rather than replacing or
        /// adding to the first.
        /// </summary>
        public static void RegisterMessageEvent(int messageId, Action<GameServerMessage> functionToCall) {
            MessageEventMap.Add(messageId, functionToCall);
        }

        /// <summary>
        /// Returns null rather than throwing when no handler is registered; the caller logs a
        /// warning in that case.
        /// </summary>
        public static Action<GameServerMessage> GetMessageEvent(int id) {
            if (MessageEventMap.ContainsKey(id)) {
                return MessageEventMap[id];
            }
            return null;
        }


        public static void ParseJsonArrayMessageAndCallAction(string json, bool serverHasClosedConnection)
        {
            //Strip the surrounding brackets
            string stripped = json.Substring(1,json.Length - 2);
            // The split takes every comma, with no awareness of quotes or nesting, which is why
            // embedded JSON is sent with its punctuation encoded. For example, [12,4,0.5] is
            // stripped to 12,4,0.5 and split into the components 12, 4 and 0.5.
            string[] splitMessage = stripped.Split(',');

            // The id may arrive quoted or bare, and "\"12\"" and "12" both give 12. An empty list
            // such as [] leaves one empty component, and int.Parse throws.
            int rawMessageId;
            if (splitMessage[0].StartsWith("\"")) {
                rawMessageId = int.Parse(splitMessage[0].Substring(1, splitMessage[0].Length - 2));
            }
            else {
                rawMessageId = int.Parse(splitMessage[0]);
            }
            // The cast does not check that the value is a defined enum member; an undefined value
            // misses MessageFormat and is logged below.
            GameServerMessageId messageId = (GameServerMessageId)rawMessageId;
            if (serverHasClosedConnection && !AllowParsingWhenServerClosedConnection.Contains(messageId)) {
                Debug.Log("Skipping message " + messageId + " because we have been disconnected from the server");
                return;
            }

            if (MessageFormat.ContainsKey(messageId)) {
                Type parseType = MessageFormat[messageId];
                // The whole split array is passed on, id included, because SetFieldsWithReflection
                // reads the id from component 0.
                GameServerMessage parsed = GameServerMessage.ParseWithReflectionFromString(parseType, splitMessage);

                // Looked up with the raw int so it matches the keys given to RegisterMessageEvent.
                // The handler is invoked directly, on the thread that called this method.
                Action<GameServerMessage> functionToCall = GetMessageEvent(rawMessageId);
                if (functionToCall != null)
                    functionToCall(parsed);
                else
                    Debug.LogWarning("No registered event for message type: " + rawMessageId + ", msg: " + json);
            }
            else {
                Debug.LogWarning("No registered Message Class for " + messageId + ": " + json);
            }
        }


    }
}
