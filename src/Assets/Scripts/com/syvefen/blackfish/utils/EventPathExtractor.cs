/*
 * Builds level event node data as compact JSON and writes it to a fixed file path. For each of the
 * first two levels it creates the level, records the world position of every node under its
 * PredefinedPath child and counts its heart and coin pickups, then destroys the level. The result
 * holds numberOfLevels and a levelInfo object keyed by level number as a string.
 */
using System.IO;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    class EventPathExtractor
    {

        public static void ExtractEventNodesToFile()
        {
            string path = "D:/levelNodes.txt";

            int numberOfLevels = 2;

            JObject jsonObj = new JObject();
            jsonObj["numberOfLevels"] = numberOfLevels;
            JObject levelInfo = new JObject();
            jsonObj["levelInfo"] = levelInfo;

            for (int i = 0; i < numberOfLevels; i++)
            {
                int levelNumber = i + 1;
                Debug.Log("Extracting level " + levelNumber);
                GameObject level = GameSession.CreateLevel(levelNumber);
                GameObject predefinedpath = level.transform.Find("PredefinedPath").gameObject;
                // GetComponentsInChildren returns PredefinedPath's own transform first, and the
                // flag below skips it, leaving only the child nodes in hierarchy order.
                Transform[] eventNodes = predefinedpath.GetComponentsInChildren<Transform>();
                JObject thisLevelInfo = new JObject();
                levelInfo["" + levelNumber] = thisLevelInfo;

                JArray eventNodeArray = new JArray();
                thisLevelInfo["eventNodes"] = eventNodeArray;
                thisLevelInfo["numberOfHearts"] = level.transform.Find("Heart Pickups").childCount;
                thisLevelInfo["numberOfCoins"] = level.transform.Find("Coin Pickups").childCount;

                bool first = false;
                foreach (Transform transform in eventNodes)
                {
                    if (!first)
                    {
                        first = true; continue;
                    }

                    JObject jVector = new JObject();
                    jVector["x"] = transform.position.x;
                    jVector["y"] = transform.position.y;
                    jVector["z"] = transform.position.z;

                    eventNodeArray.Add(jVector);
                }



                // Destroy is deferred to the end of the frame, so every level created in this loop
                // exists until then.
                GameObject.Destroy(level);
                Debug.Log("Done extracting level " + levelNumber);
            }
            
            File.WriteAllText(path, jsonObj.ToString(Formatting.None));
        }

    }
}
