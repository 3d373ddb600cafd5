/*
 * End-to-end tests that boot the game through TestGame, drive its UI by filling input fields and
 * calling controller handlers or button listeners, then advance the game with TestGame.RunUntil
 * until a condition holds. They assert on UI text, player prefs and the player record in the store
 * reached through TestGame.Social. Other tests feed raw JSON messages straight to
 * SocialServerMessageParser and check the overlay or config state that results, or call
 * TextInputValidator directly. Lookup walks active root objects by name path, so a missing object
 * gives null; Type and Text write and read InputField and Text components through it.
 */
using System;
using System.IO;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Blackfish.Tests
{
    public class AccountTests
    {
        private const string Settings = "Canvas UI/Settings UI/";
        private const string Login = "Canvas UI/CreateUser&Login UI/Login Panel/Panel/";

        [Fact]
        public void RenameSetCredentialsLogOutAndLogInAgainByEmailAndByDevice()
        {
            // Boot returns the prefs it used; handing them to the second Boot restarts the game as
            // the same player, after the server record has been given 1500 coins.
            string prefs = TestGame.Boot();
            Assert.True(TestGame.RunUntil(() => SocialServerInterface.Singleton().IsSyncedWithServer()));
            Store store = TestGame.Social.Store;
            PlayerRecord me = store.Find(SocialServerInterface.Singleton().GetPlayerId());
            // Writes to the shared store take its Lock; 1500 coins pay for the rename below and
            // leave 500.
            lock (store.Lock) me.Coins = 1500;

            TestGame.Boot(prefs);
            // After the reboot, waits for scene 1 to be loaded and the client to be synced again.
            Assert.True(TestGame.RunUntil(() => Application.loadedLevel == 1 && SocialServerInterface.Singleton().IsSyncedWithServer()));
            SettingsController settings = GameObject.Find("Canvas UI/Settings UI").GetComponent<SettingsController>();
            Type(Settings + "UsernamePanel/Panel/Username/Username Inputfield", "Captain Hook");
            settings.OnEditNameSendInfoButtonClick();
            Assert.True(TestGame.RunUntil(() => Text(Settings + "UsernamePanel/Panel/FeedbackText") == "USERNAME UPDATED", 5));
            // The name typed with a space comes back as "CaptainHook", and the rename takes 1500
            // down to 500 coins on both the client and the server record.
            Assert.Equal("CaptainHook", SocialServerInterface.Singleton().Data().GetPlayerName());
            Assert.Equal(500, SocialServerInterface.Singleton().Data().GetSoftCurrency());
            Assert.Equal(500, me.Coins);

            Type(Settings + "AccountPanel/Panel/Email/Email Inputfield", "hook@sea.example");
            Type(Settings + "AccountPanel/Panel/Password/Password Inputfield", "plank42");
            settings.OnAccountInfoSendInfoButtonClick();
            Assert.True(TestGame.RunUntil(() => Text(Settings + "AccountPanel/Panel/FeedbackText") == "ACCOUNT INFO UPDATED", 5));
            settings.OnNotificationButtonClick();
            // Waits until the notification toggle reaches the server record and its PushA reads 0.
            Assert.True(TestGame.RunUntil(() => me.PushA == 0, 5));

            // Logging out clears the device; it is offered the account it knows, declined here.
            settings.OnLogoutAcceptButtonClick();
            Assert.True(TestGame.RunUntil(() => Text("Canvas UI/CustomOverlay(Clone)/Background/InfoText") == "LOGIN AS CAPTAINHOOK?", 5));
            Assert.Equal("", PlayerPrefs.GetString("playerId"));
            // Invoking onClick runs the button's listeners directly, as no input is simulated;
            // declining leads to the manual login below.
            Lookup("Canvas UI/CustomOverlay(Clone)/Background/MultipleChoice/No Button").GetComponent<Button>().onClick.Invoke();
            Type(Login + "Email/Email Inputfield", "hook@sea.example");
            Type(Login + "Password/Password Inputfield", "plank42");
            GameObject.Find("Canvas UI/CreateUser&Login UI").GetComponent<Assets.Scripts.com.syvefen.blackfish.ui.CreateUserLoginController>().OnConfirmLogin();
            Assert.True(TestGame.RunUntil(() => SocialServerInterface.Singleton().IsSyncedWithServer() && Application.loadedLevel == 1));
            // The email and password set earlier log in as the same player, whose id is saved to
            // prefs again.
            Assert.Equal(me.PlayerId, PlayerPrefs.GetString("playerId"));

            // Restore by device: the device-login reply logs in.
            GameObject.Find("Canvas UI/Settings UI").GetComponent<SettingsController>().OnLogoutAcceptButtonClick();
            Assert.True(TestGame.RunUntil(() => Text("Canvas UI/CustomOverlay(Clone)/Background/InfoText") == "LOGIN AS CAPTAINHOOK?", 5));
            // Accepting the offered account logs in, which is judged by the name set earlier
            // coming back.
            Lookup("Canvas UI/CustomOverlay(Clone)/Background/MultipleChoice/Confirm Button").GetComponent<Button>().onClick.Invoke();
            Assert.True(TestGame.RunUntil(() => SocialServerInterface.Singleton().IsSyncedWithServer() && Application.loadedLevel == 1));
            Assert.Equal("CaptainHook", SocialServerInterface.Singleton().Data().GetPlayerName());
        }

        /// <summary>
        /// The cases pin the limits: names of 2 characters are short and 18 long, passwords of 5
        /// are short, 7 pass and 33 are long, and an email needs a dot after a single @.
        /// </summary>
        [Theory]
        [InlineData("name", "ab", TextInputResult.SHORT)]
        [InlineData("name", "AVeryLongCaptain17", TextInputResult.LONG)]
        [InlineData("name", "Captain_Hook", TextInputResult.INVALIDCHAR)]
        [InlineData("name", "CaptainHook7", TextInputResult.OK)]
        [InlineData("email", "a@b", TextInputResult.SHORT)]
        [InlineData("email", "hook@sea", TextInputResult.INVALIDCHAR)]
        [InlineData("email", "@sea.se", TextInputResult.INVALIDCHAR)]
        [InlineData("email", "a@b@sea.se", TextInputResult.INVALIDCHAR)]
        [InlineData("email", "hook@sea.", TextInputResult.INVALIDCHAR)]
        [InlineData("email", "hök@sea.se", TextInputResult.INVALIDCHAR)]
        [InlineData("email", "hook@sea.example", TextInputResult.OK)]
        [InlineData("password", "plank", TextInputResult.SHORT)]
        [InlineData("password", "plank42plank42plank42plank42plank", TextInputResult.LONG)]
        [InlineData("password", "plank 42", TextInputResult.INVALIDCHAR)]
        [InlineData("password", "plank42", TextInputResult.OK)]
        public void ValidatorChecksLengthThenCharacters(string kind, string text, TextInputResult expected)
        {
            // Any kind other than name or email goes to the password check.
            TextInputResult result = kind == "name" ? TextInputValidator.IsUsernameValid(text)
                : kind == "email" ? TextInputValidator.IsEmailValid(text) : TextInputValidator.IsPasswordValid(text);
            Assert.Equal(expected, result);
        }

        /// <summary>
        /// The cases show hours up to 24, days up to 168 hours (7 days), weeks up to 672 (4 weeks),
        /// months beyond (1500 hours as 2); -5 and 0 both show 1 hour.
        /// </summary>
        [Theory]
        [InlineData(-5, "1 HOUR(S)")]
        [InlineData(0, "1 HOUR(S)")]
        [InlineData(24, "24 HOUR(S)")]
        [InlineData(25, "1 DAY(S)")]
        [InlineData(168, "7 DAY(S)")]
        [InlineData(169, "1 WEEK(S)")]
        [InlineData(672, "4 WEEK(S)")]
        [InlineData(1500, "2 MONTH(S)")]
        public void BanLengthStepsFromHoursToDaysWeeksAndMonths(int hoursLeft, string shown)
        {
            TestGame.Boot();
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            // The extra 1800000 ms keeps the remaining time half an hour past a whole hour, so the
            // milliseconds spent before parsing cannot carry it across an hour boundary; for
            // example, 24 gives 24.5 hours left.
            long end = now + hoursLeft * 3600000L + 1800000L;
            // The message is parsed and acted on at once, so the overlay is checked without
            // RunUntil.
            SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":1,\"r\":72,\"d\":" + end + "}");
            Assert.Equal("BANNED", Text("Canvas/CustomOverlay(Clone)/Background/Header/Title"));
            Assert.Equal("YOU'VE BEEN BANNED FOR " + shown, Text("Canvas/CustomOverlay(Clone)/Background/InfoText"));
        }

        [Fact]
        public void ChallengeAboveTheBuildAsksForAnUpdateInsteadOfAuthenticating()
        {
            // Boots from a prefs file that already holds a player id and token.
            TestGame.Boot(Prefs("{\"playerId\":\"p\",\"authToken\":\"a\"}"));
            // With v and s both 24 the update prompt shows and updateAvailable stays false; the
            // next message, with s 23 below v 24, turns updateAvailable true.
            SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":51,\"v\":24,\"s\":24,\"c\":\"\",\"p\":\"\"}");
            Assert.Equal("Press the button to update the game", Text("Canvas/DailyChallengeContainer/Descrition Text Container/Text"));
            // An alpha of 1 means the update button's group is fully shown.
            Assert.Equal(1f, GameObject.Find("Canvas/DailyChallengeContainer/ForceUptaeButton").GetComponent<CanvasGroup>().alpha);
            Assert.False(ApplicationConfig.Singleton().updateAvailable);

            SocialServerMessageParser.ParseJsonMessageAndCallAction("{\"m\":51,\"v\":24,\"s\":23,\"c\":\"\",\"p\":\"\"}");
            Assert.True(ApplicationConfig.Singleton().updateAvailable);
        }

        [Fact]
        public void StoredGraphicsSettingIsReadAtStart()
        {
            // A stored graphics value of 1 is read back as GraphicsSetting.Low.
            TestGame.Boot(Prefs("{\"graphics\":1}"));
            Assert.Equal(GraphicsSetting.Low, ApplicationConfig.Singleton().GraphicSettings);
        }

        private static string Prefs(string json)
        {
            // A fresh prefs path from TestGame, filled with the raw JSON for Boot to read.
            string file = TestGame.NewPrefsFile();
            File.WriteAllText(file, json);
            return file;
        }

        private static void Type(string path, string text)
        {
            // Sets the text directly, as a player's typing would leave it, before the handler that
            // reads it is called.
            Lookup(path).GetComponent<InputField>().text = text;
        }

        private static string Text(string path)
        {
            GameObject go = Lookup(path);
            // Null when nothing lies at the path, so a RunUntil condition can keep polling until
            // the panel appears.
            return go == null ? null : go.GetComponent<Text>().text;
        }

        /// <summary>The object at that path, or null; unlike GameObject.Find it makes no placeholder.</summary>
        private static GameObject Lookup(string path)
        {
            // names[0] must match a root; each later name picks the first child with that name, so
            // duplicate names resolve to the first.
            string[] names = path.Split('/');
            foreach (GameObject root in EngineHost.Roots)
            {
                // Only inactive roots are skipped; children are walked whether or not they are
                // active.
                if (root.name != names[0] || !root.activeSelf) continue;
                Transform t = root.transform;
                for (int i = 1; i < names.Length && t != null; i++)
                {
                    Transform next = null;
                    foreach (Transform child in t) if (child.name == names[i]) { next = child; break; }
                    t = next;
                }
                // A root whose path breaks off falls through to the next root of the same name.
                if (t != null) return t.gameObject;
            }
            return null;
        }
    }
}
