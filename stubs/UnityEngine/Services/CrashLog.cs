// Stand-in for UnityEngine.CrashLog (Unity Crash Reporting): nothing is reported; Init is printed.
using System;

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string appID, string version = "", string userMetadata = "")
        {
            Console.WriteLine("CrashReporting: Init " + appID + " version " + version + " user " + userMetadata);
        }
    }
}
