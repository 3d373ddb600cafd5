/*
 * Runs the level path extraction tool by name through global::Program.Call and checks the JSON it
 * writes against the level prefabs. It checks the level count, and for each level the numbers of
 * event nodes, heart pickups and coin pickups, each compared with the child count of the matching
 * prefab node. The output folder is created up front and deleted in finally.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Blackfish.Tests
{
    public class LevelPathTests
    {
        [Fact]
        public void TheLevelPathToolWritesBothLevelsNodesAndPickupCounts()
        {
            // The code's path "D:/levelNodes.txt" is relative here: the folder D: in the working directory.
            Directory.CreateDirectory("D:");
            EngineHost.Reset(); // no earlier test's scene: CreateLevel finds the "Kill Camera" by name, null when it is inactive
            try
            {
                // Levels in the output are keyed from "1", in the order Caribbean then Arctic.
                global::Program.Call("EventPathExtractor.ExtractEventNodesToFile");
                JObject written = JObject.Parse(File.ReadAllText("D:/levelNodes.txt"));
                Assert.Equal(2, (int)written["numberOfLevels"]);
                string[] levels = { "Caribbean", "Arctic" };
                for (int i = 0; i < levels.Length; i++)
                {
                    JArray children = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(EngineHost.ResourcesRoot, "Prefabs/Ingame/Levels", levels[i] + ".json")))["children"];
                    // Counts the children of the named top-level prefab node; First throws if that
                    // node is absent.
                    int Count(string name) => ((JArray)children.First(c => (string)c["name"] == name)["children"]).Count;
                    JToken level = written["levelInfo"][(i + 1).ToString()];
                    Assert.Equal(Count("PredefinedPath"), ((JArray)level["eventNodes"]).Count);
                    Assert.Equal(Count("Heart Pickups"), (int)level["numberOfHearts"]);
                    Assert.Equal(Count("Coin Pickups"), (int)level["numberOfCoins"]);
                }
            }
            finally
            {
                Directory.Delete("D:", true);
            }
        }
    }
}
