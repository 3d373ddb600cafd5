/*
 * Tests the two message parsers directly, without booting the game. The social parser takes a JSON
 * object, picks the reply type by the id m and, for some non-zero codes r, an error type instead,
 * then calls the handler registered for that id. The game parser takes a comma-split array and
 * fills a message type's fields by position. Handlers sit in static registrations, so each test
 * either removes its own or reuses one already there, keeping the other tests unaffected.
 */
using System.Globalization;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.error;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using UnityEngine;
using Xunit;

namespace Blackfish.Tests
{
    public class ParserTests
    {
        // 99 (SetActiveShip) and 48 (UpdateSkullCount) have a reply type but no handler in the game code.
        private const int SetActiveShipId = (int)SocialServerMessageId.SetActiveShip;
        private const int UpdateSkullCountId = (int)GameServerMessageId.UpdateSkullCount;
        /// <summary>
        /// Static because the handler that sets it stays registered after the test ends.
        /// </summary>
        private static GameServerMessage _lastSkullMessage;

        [Fact]
        public void SocialParserRoutesReplyAndMappedErrorToTheHandler()
        {
            SocialServerMessage received = null;
            // Removed in finally so this lambda does not stay in the parser's static table.
            SocialServerMessageParser.RegisterMessageEvent(SetActiveShipId, m => received = m);
            try
            {
                // r 0 is success, and s carries the new active ship.
                SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":99,\"r\":0,\"s\":1009}");
                SetActiveShipResponse reply = Assert.IsType<SetActiveShipResponse>(received);
                Assert.Equal(1009, reply.newActiveShip);
                Assert.Equal(0, reply.ErrorCode);

                int banned = (int)SocialServerErrorId.AUTHENTICATION_USER_BANNED;
                // The banned code has its own error type, which reads d as the timestamp the ban
                // ends.
                SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":99,\"r\":" + banned + ",\"d\":1234567}");
                AuthenticationBannedResponse error = Assert.IsType<AuthenticationBannedResponse>(received);
                Assert.Equal(banned, error.ErrorCode);
                Assert.Equal(1234567L, error.UntilTimestamp);

                // A code with no error type keeps the message's own type.
                SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":99,\"r\":16}");
                // 16 is not mapped to an error type, so the code is only kept in ErrorCode.
                Assert.Equal(16, Assert.IsType<SetActiveShipResponse>(received).ErrorCode);

                // An id with no reply type reaches no handler.
                received = null;
                SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":24,\"r\":0}");
                Assert.Null(received);
            }
            finally
            {
                SocialServerMessageParser.DeregisterMessageEvent(SetActiveShipId);
            }
        }

        [Fact]
        public void GameParserFillsFieldsByPosition()
        {
            // Seven values fill the first seven fields in declaration order; League gets no value
            // and keeps -1, so the array may be shorter than the type.
            GameServerMessage parsed = GameServerMessage.ParseWithReflectionFromString(typeof(CreatePlayerMessage),
                "3,7,\"Captain\",\"acc-1\",1009,2,2003".Split(','));
            CreatePlayerMessage player = Assert.IsType<CreatePlayerMessage>(parsed);
            Assert.Equal(3, player.MessageId);
            Assert.Equal(7, player.PlayerIdentity);
            Assert.Equal("Captain", player.Username);
            Assert.Equal("acc-1", player.AccountId);
            Assert.Equal(1009, player.ShipType);
            Assert.Equal(2, player.ShipPrestige);
            Assert.Equal(2003, player.Hat);
            Assert.Equal(-1, player.League);

            FinishedServerResponse finished = (FinishedServerResponse)GameServerMessage.ParseWithReflectionFromString(
                typeof(FinishedServerResponse), "55,{'c':120},{'r':+1|2*}".Split(','));
            Assert.Equal(120, (int)finished.MyScoreResult["c"]);
            Assert.Equal(2, (int)finished.SessionTopResults["r"][1]);
        }

        [Fact]
        public void PositionUpdateKeepsItsDecimalsOnACommaDecimalDevice()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // de-DE writes 1.5 as "1,5"; if the creator used the current culture, the extra commas
            // would split the fields and shift every value after x.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string sent = GameServerMessageCreator.CreateUpdateMessage(7, new Vector3(1.5f, 0f, -12.3f), 90.5f, 1, 3.2f);
                UpdatePlayerMessage update = (UpdatePlayerMessage)GameServerMessage.ParseWithReflectionFromString(
                    typeof(UpdatePlayerMessage), sent.Substring(1, sent.Length - 2).Split(','));
                Assert.Equal(new[] { 1.5f, 0f, -12.3f, 90.5f, 3.2f }, new[] { update.x, update.y, update.z, update.rotY, update.time });
                Assert.Equal(1, update.turnCounter);
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void GameParserRoutesArrayToTheHandler()
        {
            // Registered only when no handler is there, so repeated runs in one process do not
            // register twice.
            if (GameServerMessageParser.GetMessageEvent(UpdateSkullCountId) == null)
            {
                GameServerMessageParser.RegisterMessageEvent(UpdateSkullCountId, m => _lastSkullMessage = m);
            }
            // The id arrives as the quoted string "48" and still reaches that id's handler; false
            // means the connection is still open.
            GameServerMessageParser.ParseJsonArrayMessageAndCallAction("[\"48\",12]", false);
            UpdateSkullCountMessage skulls = Assert.IsType<UpdateSkullCountMessage>(_lastSkullMessage);
            Assert.Equal(UpdateSkullCountId, skulls.MessageId);
            Assert.Equal(12, skulls.SkullCount);

            // After the server has closed the connection, only the kick/refusal ids are handled.
            GameServerMessageParser.ParseJsonArrayMessageAndCallAction("[48,13]", true);
            // Still 12, so the second message was dropped.
            Assert.Equal(12, ((UpdateSkullCountMessage)_lastSkullMessage).SkullCount);
        }
    }
}
