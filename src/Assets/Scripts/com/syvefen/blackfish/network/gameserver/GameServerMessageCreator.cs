/*
 * Builds the outgoing strings a game client sends to the game server. Every method except the
 * handshake starts a MessageBuilder with a message id, appends values in a fixed order and returns
 * builder.Create(). The values carry no names, so the append order is the message format. The
 * handshake instead builds a Newtonsoft JObject with short keys. All members are static, and the
 * only state is the heartbeat string cached when the type is first used.
 */
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.gameserver {
    class GameServerMessageCreator {

        /// <summary>
        /// Built once when the type is first used; CreateIsConnectionAliveMessage returns this same
        /// string on every call instead of building a new one per heartbeat.
        /// </summary>
        private static readonly string IsStillConnectedMessage = new MessageBuilder((int)GameServerMessageId.Heartbeat).Create();

        /// <summary>
        /// Produces a message that carries only its id, for message kinds with no payload.
        /// </summary>
        public static string CreateBaseMessage(int id)
        {
            return new MessageBuilder(id).Create();
        }

        /// <summary>
        /// Serialises to compact JSON with no whitespace. For example, playerId "p1", gameType 2
        /// and sessionId -1 give {"m":5,"t":2,"p":"p1"}. Any negative sessionId leaves out the "g"
        /// key entirely, while 0 or more is written under "g".
        /// </summary>
        public static string CreateHandshakeMessage(string playerId, int gameType, long sessionId) {
            Newtonsoft.Json.Linq.JObject handshakeJson = new Newtonsoft.Json.Linq.JObject();
            handshakeJson["m"] = 5;
            handshakeJson["t"] = gameType;
            handshakeJson["p"] = playerId;
            if (sessionId >= 0) {
                handshakeJson["g"] = sessionId;
            }
            return handshakeJson.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Carries just the timestamp passed in, appended after the literal id 4 rather than a
        /// GameServerMessageId member.
        /// </summary>
        public static string CreatePongMessage(long timestamp) {
            MessageBuilder builder = new MessageBuilder(4);
            builder.Append(timestamp);
            return builder.Create();
        }

        /// <summary>
        /// The appended order PlayerIdentity, x, y, z, rotY, turnCounter, time is the same as the
        /// declared field order of UpdatePlayerMessage, which the parser fills by position.
        /// Reordering one side without the other shifts every value into the wrong field.
        /// </summary>
        public static string CreateUpdateMessage(int playerIdentity, Vector3 position, float rotationY, int turnCounter, float time)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.UpdateObjects);
            builder.Append(playerIdentity);
            builder.Append(position.x);
            builder.Append(position.y);
            builder.Append(position.z);
            builder.Append(rotationY);
            builder.Append(turnCounter);
            builder.Append(time);
            return builder.Create();
        }

        /// <summary>
        /// The order identity, x, y, z, landTurnState, time is the same as the field order of
        /// BouncePlayerMessage.
        /// </summary>
        public static string CreateBounceMessage(int playerIdentity, Vector3 bounceTargetPosition, int landTurnState, float time)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.BouncePlayer);
            builder.Append(playerIdentity);
            builder.Append(bounceTargetPosition.x);
            builder.Append(bounceTargetPosition.y);
            builder.Append(bounceTargetPosition.z);
            builder.Append(landTurnState);
            builder.Append(time);
            return builder.Create();
        }

        /// <summary>
        /// StartedAiming and StoppedAiming send the same four values, identity then x, y, z, and
        /// differ only in their id. They line up with PlayerStartedAimingMessage and
        /// PlayerStoppedAimingMessage.
        /// </summary>
        public static string CreateStartedAimingMessage(int playerIdentity, Vector3 position)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.StartedAiming);
            builder.Append(playerIdentity);
            builder.Append(position.x);
            builder.Append(position.y);
            builder.Append(position.z);
            return builder.Create();
        }

        public static string CreateStoppedAimingMessage(int playerIdentity, Vector3 position)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.StoppedAiming);
            builder.Append(playerIdentity);
            builder.Append(position.x);
            builder.Append(position.y);
            builder.Append(position.z);
            return builder.Create();
        }

        public static string CreateUpdateSkullCountMessage(int skullCount)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.UpdateSkullCount);
            builder.Append(skullCount);
            return builder.Create();
        }

        /// <summary>
        /// Only the horizontal parts of position and direction are sent, because y of both vectors
        /// is dropped. That leaves eight values after the id, matching the x, z, dx, dz layout of
        /// PlayerShootMessage, with seed and lifeId passed through unchanged.
        /// </summary>
        public static string CreateShootMessage(int playerIdentity, Vector3 position, 
            Vector3 direction, int numberOfCannons, int seed, float time, int lifeId)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.PlayerUsedPowerup);
            builder.Append(playerIdentity);
            builder.Append(position.x);
            builder.Append(position.z);
            builder.Append(direction.x);
            builder.Append(direction.z);
            builder.Append(numberOfCannons);
            builder.Append(seed);
            builder.Append(time);
            builder.Append(lifeId);
            return builder.Create();
        }

        /// <summary>
        /// The order matches DamagePlayerMessage: identity, heartsLeft, x, y, z, damagerId,
        /// damagerLife, killerProjectileId. The position lands in that class's targetBounce fields.
        /// </summary>
        public static string CreateDamageMessage(int playerIdentity, int heartsLeft, Vector3 position, int damagerId, int damagerLife, int killerProjectileId)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.SetPlayerHealth);
            builder.Append(playerIdentity);
            builder.Append(heartsLeft);
            builder.Append(position.x);
            builder.Append(position.y);
            builder.Append(position.z);
            builder.Append(damagerId);
            builder.Append(damagerLife);
            builder.Append(killerProjectileId);
            return builder.Create();
        }

        /// <summary>
        /// The order matches PlayerKilledMessage field by field, with skullReward before
        /// killerLifeId and killerProjectileId.
        /// </summary>
        public static string CreateDeathMessage(int playerIdentity, int killerIdentity, Vector3 dyingPosition, int skullReward, int killerLifeId, int killerProjectileId)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.SetPlayerDead);
            builder.Append(playerIdentity);
            builder.Append(killerIdentity);
            builder.Append(dyingPosition.x);
            builder.Append(dyingPosition.y);
            builder.Append(dyingPosition.z);
            builder.Append(skullReward);
            builder.Append(killerLifeId);
            builder.Append(killerProjectileId);
            return builder.Create();
        }

        /// <summary>
        /// Heart and coin pickups share one layout, identity then pickup id, and differ only in
        /// their message id. HeartPickupMessage and CoinPickupMessage on the parsing side have the
        /// same two fields.
        /// </summary>
        public static string CreateHeartPickupMessage(int playerIdentity, int pickupId)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.HeartPickup);
            builder.Append(playerIdentity);
            builder.Append(pickupId);
            return builder.Create();
        }

        public static string CreateCoinPickupMessage(int playerIdentity, int pickupId) {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.CoinPickup);
            builder.Append(playerIdentity);
            builder.Append(pickupId);
            return builder.Create();
        }

        /// <summary>
        /// Matches PlayerRespawnedMessage: identity, x, y, z, rotY.
        /// </summary>
        public static string CreateRespawnMessage(int playerIdentity, Vector3 respawnPosition, float rotationY)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.PlayerRespawned);
            builder.Append(playerIdentity);
            builder.Append(respawnPosition.x);
            builder.Append(respawnPosition.y);
            builder.Append(respawnPosition.z);
            builder.Append(rotationY);
            return builder.Create();
        }

        /// <summary>
        /// overtime is the only value appended after the id.
        /// </summary>
        public static string CreateFinishedNotifyServerMessage(int overtime)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.FinishedServerResponse);
            builder.Append(overtime);
            return builder.Create();
        }

        public static string CreateBarrelRollMessage(int playerIdentity, int toTheRight, Vector3 targetPosition, float time)
        {
            // The appended order matches BarrelRollMessage: identity, ToTheRight, x, y, z, time.
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.BarrelRoll);
            builder.Append(playerIdentity);
            builder.Append(toTheRight);
            builder.Append(targetPosition.x);
            builder.Append(targetPosition.y);
            builder.Append(targetPosition.z);
            builder.Append(time);
            return builder.Create();
        }

        /// <summary>
        /// Sends the event type plus only an x and a z coordinate, with no y.
        /// </summary>
        public static string CreateAcceptOfferMessage(int eventType, float closeToX, float closeToZ)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.AcceptOffer);
            builder.Append(eventType);
            builder.Append(closeToX);
            builder.Append(closeToZ);
            return builder.Create();
        }

        public static string CreateChatMessage(string message)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.Chat);
            builder.Append(message);
            return builder.Create();
        }

        /// <summary>
        /// Carries the identity of the player to kick. The Kicked id is one of the ids the parser
        /// still handles after the server has closed the connection.
        /// </summary>
        public static string CreateKickMessage(int playerToKick)
        {
            MessageBuilder builder = new MessageBuilder((int)GameServerMessageId.Kicked);
            builder.Append(playerToKick);
            return builder.Create();
        }

        /// <summary>
        /// Returns the cached heartbeat string, so repeated calls build nothing new.
        /// </summary>
        public static string CreateIsConnectionAliveMessage()
        {
            return IsStillConnectedMessage;
        }

    }
}
