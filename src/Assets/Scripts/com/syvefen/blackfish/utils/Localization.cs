/*
 * A lazily built singleton that maps text keys to fixed English display strings for the settings
 * and friends screens. The constructor fills the table once. GetTextOnKey does not throw for
 * unknown keys; it returns an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    public class Localization
    {
        //singeleton variables

        private static Localization singletonInstance;

        /// <summary>
        /// Created on the first call to Singleton and kept for the rest of the run.
        /// </summary>
        private Dictionary<string, string> localizationDictionary;

        private Localization()
        {
            localizationDictionary = new Dictionary<string, string>();
            // Dictionary.Add throws on a repeated key, so every key below must be unique or
            // construction fails.
            SetTextValues();
        }

        public static Localization Singleton()
        {
            if (singletonInstance == null)
            {
                singletonInstance = new Localization();
            }
            return singletonInstance;
        }

        public string GetTextOnKey(string key)
        {
            string text;
            // Missing keys and null values both give string.Empty, so a key with no entry shows
            // blank text.
            if (localizationDictionary.TryGetValue(key, out text) && text != null)
            {
                return text;
            }

            return string.Empty;
        }

        private void SetTextValues()
        {

            //Settings
            localizationDictionary.Add("ON", "ON");
            localizationDictionary.Add("OFF", "OFF");
            localizationDictionary.Add("LOW", "LOW");
            localizationDictionary.Add("MEDIUM", "MEDIUM");
            localizationDictionary.Add("HIGH", "HIGH");
            localizationDictionary.Add("INVALIDEMAIL", "INVALID EMAIL");
            localizationDictionary.Add("ENTEREMAIL", "PLEASE ENTER A EMAIL");
            localizationDictionary.Add("INVALIDPASSWORD", "INVALID PASSWORD");
            localizationDictionary.Add("ENTERPASSWORD", "PLEASE ENTER A PASSWORD");
            localizationDictionary.Add("UPDATINGACCOUNT", "UPDATING ACCOUNT INFO");
            localizationDictionary.Add("EMAILINUSE", "EMAIL ALREADY IN USE");
            localizationDictionary.Add("SOMETHINGWENTWRONG", "SOMETHING WENT WRONG");
            localizationDictionary.Add("ACCOUNTUPDATED", "ACCOUNT INFO UPDATED");
            localizationDictionary.Add("UPDATINGUSERNAME", "UPDATING USERNAME");
            localizationDictionary.Add("USERNAMEUPDATED", "USERNAME UPDATED");
            localizationDictionary.Add("SHORTUSERNAME", "TO SHORT USERNAME");
            localizationDictionary.Add("LONGUSERNAME", "TO LONG USERNAME");
            localizationDictionary.Add("INVALIDCHARACTERS", "INVALID CHARACTERS IN NAME");
            localizationDictionary.Add("ENTERUSERNAME", "PLEASE ENTER A USERNAME");
            // The coin cost is fixed in this text and is not read from any price value here.
            localizationDictionary.Add("CANTAFFORDNAME", "YOU CAN'T AFFORD THE NAME CHANGE (1000 COINS)");
            localizationDictionary.Add("NOTANEWNAME", "NEW NAME IS THE SAME AS THE OLD NAME");
            localizationDictionary.Add("NEWNAMEBANNED", "NEW NAME IS BANNED, CHOOSE ANOTHER");
            localizationDictionary.Add("SERVERTIMEOUT", "SERVER TIMEOUT - TRY AGAIN...");

            //Friends
            localizationDictionary.Add("FRIENDS", "FRIENDS");
            localizationDictionary.Add("SEARCH", "SEARCH");
            // The trailing space lets a name be appended directly.
            localizationDictionary.Add("PLAYWITH", "PLAY WITH ");
            localizationDictionary.Add("NOPLAYERFOUND", "NO PLAYER FOUND");
            localizationDictionary.Add("TOMANYHASH", "TO MANY #");
            localizationDictionary.Add("NOFRIENDSYET", "ADDED FRIENDS WILL BE SHOWN HERE. YOU CAN PLAY TOGETHER WITH UP TO 3 FRIENDS AT THE SAME TIME.");
        }
    }
}
