/*
 * Exercises three small game services through xUnit facts: the username, email and password checks
 * of TextInputValidator, the explosion pool of PoolObject, and the dispatch of a JSON message by
 * SocialServerMessageParser to a registered handler. The pool fact resets the engine host before
 * and after, so no scene objects reach other facts. The parser fact deregisters its handler in a
 * finally block, so a failing assertion still leaves the static registry as it found it.
 */
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using Xunit;

namespace Blackfish.Tests
{
    public class GameGapsTests
    {
        [Fact]
        public void TextInputValidatorAcceptsAndRejects()
        {
            // Usernames: an 11-character name of letters and digits passes, two characters is
            // short, seventeen is long, and a '#' is an invalid character.
            Assert.Equal(TextInputResult.VALID, TextInputValidator.IsUsernameValid("LandCrab998"));
            Assert.Equal(TextInputResult.SHORT, TextInputValidator.IsUsernameValid("ab"));
            Assert.Equal(TextInputResult.LONG, TextInputValidator.IsUsernameValid("ABCDEFGHIJKLMNOPQ"));
            Assert.Equal(TextInputResult.INVALIDCHAR, TextInputValidator.IsUsernameValid("Crab#12"));

            // Emails: the three-character "a@b" is reported SHORT, while a missing '@', nothing
            // after the final dot and a space each give INVALIDCHAR.
            Assert.Equal(TextInputResult.VALID, TextInputValidator.IsEmailValid("crab@sea.se"));
            Assert.Equal(TextInputResult.SHORT, TextInputValidator.IsEmailValid("a@b"));
            Assert.Equal(TextInputResult.INVALIDCHAR, TextInputValidator.IsEmailValid("crab.sea.se"));
            Assert.Equal(TextInputResult.INVALIDCHAR, TextInputValidator.IsEmailValid("crab@sea."));
            Assert.Equal(TextInputResult.INVALIDCHAR, TextInputValidator.IsEmailValid("cr ab@sea.se"));

            // Passwords: punctuation such as '!' is accepted, 33 characters is LONG and a space is
            // an invalid character.
            Assert.Equal(TextInputResult.VALID, TextInputValidator.IsPasswordValid("s3cret!"));
            Assert.Equal(TextInputResult.SHORT, TextInputValidator.IsPasswordValid("abc"));
            Assert.Equal(TextInputResult.LONG, TextInputValidator.IsPasswordValid(new string('x', 33)));
            Assert.Equal(TextInputResult.INVALIDCHAR, TextInputValidator.IsPasswordValid("pass word"));
        }

        [Fact]
        public void PoolObjectReusesAReleasedInstance()
        {
            EngineHost.Reset();
            GameObject root = new GameObject("PooledObjects");
            // The root holds one child named Explosion and no splash child, which is why the
            // splash request below returns null.
            new GameObject("Explosion").transform.SetParent(root.transform);
            PoolObject pool = PoolObject.Singleton();
            pool.Init(root);

            GameObject first = pool.GetExplosionPrefabAndActivate();
            Assert.True(first.activeSelf);
            // While the first instance is still active, a second request yields a different
            // object, parented under the same root.
            GameObject second = pool.GetExplosionPrefabAndActivate();
            Assert.NotSame(first, second);
            Assert.Same(root.transform, second.transform.parent);

            // Deactivating the first instance frees it, so the next request hands back that same
            // object instead of adding another.
            first.SetActive(false);
            Assert.Same(first, pool.GetExplosionPrefabAndActivate());
            Assert.Null(pool.GetSplashPrefabAndActivate());
            EngineHost.Reset();
        }

        [Fact]
        public void SocialParserDispatchesToTheOutgoingMessageHandler()
        {
            SocialServerMessage received = null;
            // Deregistering first clears any handler another fact left under this id on the static
            // registry.
            int id = OutgoingMessage.MSG_CST_DELETED_FRIEND;
            SocialServerMessageParser.DeregisterMessageEvent(id);
            SocialServerMessageParser.RegisterMessageEvent(id, m => received = m);
            try
            {
                // The id travels under "m" and a bare player id string under "p"; the handler has
                // already run when the call returns, so received can be checked at once.
                SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":" + id + ",\"p\":\"friend-7\"}");
                Assert.Equal("friend-7", Assert.IsType<PlayerMinResponse>(received).PlayerId);
            }
            finally
            {
                SocialServerMessageParser.DeregisterMessageEvent(id);
            }
        }
    }
}
