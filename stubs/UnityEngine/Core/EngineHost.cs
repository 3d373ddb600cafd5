// Not a Unity type: the stand-in engine's entry points for the program that plays the Unity player's
// part (the host) and for tests: scene building, frames, input, pause and quit.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Set by the host: makes scene n's root objects (called by LoadLevel).</summary>
        public static Action<int> SceneBuilder;
        public static string PlayerPrefsPath = "playerprefs.json";
        public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");

        /// <summary>True once the game has called Application.Quit; the host then quits.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>loadedLevel = n and SceneBuilder(n); no OnLevelWasLoaded for the first scene.</summary>
        public static void LoadFirstScene(int n)
        {
            Engine.LoadedLevel = n;
            Engine.BuildScene(n);
        }

        /// <summary>One frame on the real clock: time, input, Start/Update/coroutines/LateUpdate,
        /// physics, end-of-frame destroys, then a pending LoadLevel.</summary>
        public static void Frame()
        {
            Engine.Frame(-1f);
        }

        /// <summary>One frame that advances time by the given unscaled seconds (for tests).</summary>
        public static void Frame(float deltaSeconds)
        {
            Engine.Frame(Math.Max(0f, deltaSeconds));
        }

        /// <summary>"down" | "move" | "up" at screen position (x, y), applied on a coming frame.</summary>
        public static void Touch(string kind, float x, float y)
        {
            Input.Queue(kind, x, y);
        }

        /// <summary>Input.GetKey(KeyCode.Escape) is true for the next frame only.</summary>
        public static void Back()
        {
            Input.BackPending = true;
        }

        public static void Pause(bool paused)
        {
            Engine.Broadcast(cb => cb.OnApplicationPause, paused);
        }

        public static void Quit()
        {
            Engine.Broadcast(cb => cb.OnApplicationQuit, null);
        }

        /// <summary>For tests: drops every object without callbacks and clears coroutines, time,
        /// pending loads, input and the asset and PlayerPrefs caches.</summary>
        public static void Reset()
        {
            Engine.Reset();
        }

        /// <summary>For scene builders: the scene holds no child of that name under parent, so
        /// GameObject.Find gives null for a path through it instead of making a placeholder.</summary>
        public static void Absent(GameObject parent, string name)
        {
            parent._absent = parent._absent ?? new HashSet<string>();
            parent._absent.Add(name);
        }

        /// <summary>The live root objects, in creation order.</summary>
        public static IEnumerable<GameObject> Roots
        {
            get { return Engine.Roots.FindAll(r => !r._destroyed); }
        }
    }
}
