// Stand-in for Unity's runtime statics: Application, Time, Input, KeyCode, Screen, SleepTimeout,
// RuntimePlatform, SystemLanguage, Debug, SystemInfo and the script attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only None and Escape are defined, so key queries can report nothing but the back key;
        /// Unity's KeyCode covers the whole keyboard and the mouse buttons.
        /// </summary>
        None = 0, Escape = 27
    }

    public static class Application
    {
        public static int loadedLevel { get { return Engine.LoadedLevel; } }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadLevel(int index)
        {
            Engine.PendingLevel = index;
        }

        /// <summary>
        /// Fixed at Android on every host, while Unity reports the platform the player actually
        /// runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static bool isEditor { get { return false; } }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                while (!c.IsNeutralCulture && !c.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
                SystemLanguage lang;
                return Enum.TryParse(c.EnglishName, out lang) ? lang : SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url)
        {
            // Only prints the URL, whereas Unity hands it to the system browser or handler.
            Console.WriteLine("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            // Only prints and raises a flag for the host to act on, whereas Unity's player shuts
            // down.
            EngineHost.QuitRequested = true;
        }
    }

    public static class Time
    {
        private static float _timeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get { return Engine.FrameCount; } }
        public static float realtimeSinceStartup { get { return (float)Engine.Clock.Elapsed.TotalSeconds; } }

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = Math.Max(0f, value); }
        }

        internal static void Advance(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * _timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledDeltaTime = timeSinceLevelLoad = 0f;
            _timeScale = 1f;
        }
    }

    /// <summary>Touch/mouse and back-key input, fed by the host one event per frame.</summary>
    public static class Input
    {
        private static readonly Queue<KeyValuePair<string, Vector3>> Events = new Queue<KeyValuePair<string, Vector3>>();
        private static bool _held, _down, _up, _back;
        internal static bool BackPending;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// The back key is a one-frame pulse copied from BackPending, so GetKey is true on the same
        /// single frame as GetKeyDown, whereas Unity keeps GetKey true for as long as the key is
        /// held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return key == KeyCode.Escape && _back; }

        public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Escape && _back; }

        public static bool GetMouseButton(int button) { return button == 0 && _held; }

        public static bool GetMouseButtonDown(int button) { return button == 0 && _down; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && _up; }

        internal static void Queue(string kind, float x, float y)
        {
            lock (Events) Events.Enqueue(new KeyValuePair<string, Vector3>(kind, new Vector3(x, y, 0f)));
        }

        internal static void NextFrame()
        {
            _down = _up = false;
            _back = BackPending;
            BackPending = false;
            KeyValuePair<string, Vector3> e;
            lock (Events)
            {
                if (Events.Count == 0) return;
                e = Events.Dequeue();
            }
            mousePosition = e.Value;
            if (e.Key == "down") { _down = !_held; _held = true; }
            else if (e.Key == "up") { _up = _held; _held = false; }
        }

        internal static void Reset()
        {
            lock (Events) Events.Clear();
            _held = _down = _up = _back = BackPending = false;
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 here, whereas Unity reports the current screen or window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static int sleepTimeout { get; set; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>Unity's console: one line each on standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) { Write("", message); }

        public static void LogWarning(object message) { Write("Warning: ", message); }

        public static void LogError(object message) { Write("Error: ", message); }

        public static void LogException(Exception exception) { Write("Exception: ", exception); }

        // Lines drawn in the editor's scene view: nothing is rendered here.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }

        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            List<string> lines = new List<string>();
            // Blank lines are dropped and the rest are trimmed and joined with " | " onto one
            // output line, so a multi-line message or stack trace loses its layout, unlike Unity's
            // console, which keeps the line breaks.
            foreach (string line in text.Split('\n')) if (line.Trim().Length > 0) lines.Add(line.Trim());
            Console.WriteLine(prefix + string.Join(" | ", lines));
        }
    }

    /// <summary>This machine's details; the device id is stable per machine and PlayerPrefs file, so
    /// two hosts with different PlayerPrefs files are two devices.</summary>
    public sealed class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = Environment.MachineName + "|" + Path.GetFullPath(EngineHost.PlayerPrefsPath);
                byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(seed));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel { get { return Environment.MachineName; } }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static string processorType
        {
            get { return RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    /// <summary>AddComponent adds the required component first when it is missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
