// The host: does the Unity player's part for a device. It builds each scene's root objects (the
// scenes themselves are not shipped), runs frames and takes one command a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Assets.Scripts.com.syvefen.blackfish;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static string Server = "127.0.0.1";
    public static int PostPort = 6690;

    public static int Main(string[] args)
    {
        // Arguments are read as flag/value pairs, and an unknown flag also skips the token after
        // it. A trailing flag without a value is ignored because the loop needs i + 1 < Length. A
        // non-numeric port makes int.Parse throw before any scene is built.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server") Server = args[i + 1];
            else if (args[i] == "--prefs") EngineHost.PlayerPrefsPath = args[i + 1];
            else if (args[i] == "--post-port") PostPort = int.Parse(args[i + 1]);
        }
        EngineHost.SceneBuilder = BuildScene;
        EngineHost.LoadFirstScene(0);

        // Standard input is read on a background thread so a blocking ReadLine never stalls
        // frames. CompleteAdding at end of input lets the loop see IsCompleted and stop.
        // IsBackground keeps the reader from holding the process open.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        // waitUntil is a time in seconds on the clock. Until it passes, no command is taken and
        // end of input is not acted on, but frames keep running.
        double waitUntil = 0;
        while (true)
        {
            double frameStart = clock.Elapsed.TotalSeconds;
            // At most one command is taken per frame, so two queued commands run on consecutive
            // frames.
            if (frameStart >= waitUntil && lines.TryTake(out string command))
            {
                if (!Run(command.Trim(), clock, ref waitUntil)) break;
            }
            else if (frameStart >= waitUntil && lines.IsCompleted)
            {
                // TryTake failed and adding is complete, so the queue is drained and no more input
                // can come.
                break;
            }
            EngineHost.Frame();
            if (EngineHost.QuitRequested) break;
            // Frames are paced to about 33 ms. A frame that took 10 ms sleeps 23 ms, while one
            // that took 40 ms gives a negative rest and does not sleep.
            int rest = 33 - (int)((clock.Elapsed.TotalSeconds - frameStart) * 1000);
            if (rest > 0) Thread.Sleep(rest);
        }
        EngineHost.Quit();
        return 0;
    }

    /// <summary>Makes scene n's root objects; Inspector settings are set while they are inactive.</summary>
    public static void BuildScene(int scene)
    {
        // The modules' private fields are set by reflection while "Shared Modules" is inactive.
        // Their Awake therefore runs only at SetActive(true), after the override values are in
        // place.
        if (scene == 0)
        {
            var shared = new GameObject("Shared Modules");
            shared.SetActive(false);
            shared.AddComponent<OnLoadGame>();
            var social = new GameObject("Social Server Module");
            social.transform.SetParent(shared.transform);
            var socialModule = social.AddComponent<SocialServerModule>();
            Set(socialModule, "_overrideEntryPointAddress", true);
            Set(socialModule, "_overriddenAddress", Server);
            Set(socialModule, "_overriddenPOSTAddress", "http://" + Server + ":" + PostPort + "/");
            var game = new GameObject("Game Server Module");
            game.transform.SetParent(shared.transform);
            var gameModule = game.AddComponent<GameServerModule>();
            Set(gameModule, "_overrideGameServerAddress", true);
            Set(gameModule, "_overriddenAddress", Server);
            shared.SetActive(true);
        }
        else if (scene == 1)
        {
            LobbyPanels.Build();
            AccountPanels.Build();
            StorePanels.BuildShop();
            // The menu object is created active, so MainMenuController's Awake runs at
            // AddComponent, after every panel above has been built.
            var menu = new GameObject("Main Menu Controller");
            menu.tag = "Main Menu Controller";
            menu.AddComponent<MainMenuController>();
        }
        else if (scene == 2)
        {
            GameScene.Build();
        }
    }

    private static void Set(object target, string field, object value)
    {
        // GetField returns null for a name the type does not declare, and SetValue then throws.
        // The non-public flag is what reaches private serialized fields.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    private static bool Run(string command, Stopwatch clock, ref double waitUntil)
    {
        // Blank lines and "#" lines are skipped without echo but still use up this frame's one
        // command.
        if (command.Length == 0 || command.StartsWith("#")) return true;
        Console.WriteLine("> " + command);
        string verb = command.Split(' ')[0];
        // The verb is the text before the first space and rest is everything after it, trimmed.
        // For "wait 1.5", verb is "wait" and rest is "1.5", which sets waitUntil 1.5 s past now. A
        // lone verb gives an empty rest.
        string rest = command.Length > verb.Length ? command.Substring(verb.Length + 1).Trim() : "";
        try
        {
            switch (verb)
            {
                case "quit": return false;
                case "wait": waitUntil = clock.Elapsed.TotalSeconds + double.Parse(rest, CultureInfo.InvariantCulture); break;
                case "call": Call(rest); break;
                case "click": Click(rest); break;
                case "type": Type(rest); break;
                case "show": Show(rest); break;
                case "tree": Tree(rest); break;
                case "down": case "move": case "up":
                    string[] xy = rest.Split(' ');
                    // A missing coordinate throws IndexOutOfRangeException, which is reported
                    // below like any other failure.
                    EngineHost.Touch(verb, float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                    break;
                case "back": EngineHost.Back(); break;
                case "notify": Notify(rest); break;
                case "pause": EngineHost.Pause(true); break;
                case "resume": EngineHost.Pause(false); break;
                default: Console.WriteLine("unknown command: " + verb); break;
            }
        }
        catch (Exception e)
        {
            // Reflection wraps exceptions in TargetInvocationException, so the inner message is
            // printed. Any failure is reported and the loop goes on.
            Console.WriteLine("command failed: " + (e.InnerException ?? e).Message);
        }
        return true;
    }

    /// <summary>call Type.Method [args]: what a button wired in the scene does, or a game class's public static method when no live object has that type.</summary>
    public static void Call(string rest)
    {
        // For "call MainMenuController.Open 1 true", the last dot splits the type
        // "MainMenuController" from the method "Open", with args "1" and "true". Type names are
        // compared with Type.Name, so a namespace-qualified name never matches. Without a dot,
        // Substring throws.
        string[] parts = rest.Split(' ', 2);
        int dot = parts[0].LastIndexOf('.');
        string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
        string[] args = parts.Length > 1 ? parts[1].Split(' ') : new string[0];
        // A live component whose type name matches is used first, with its public instance
        // methods. Otherwise the public static methods of the first type of that name in the game
        // assembly are searched. The first method with a matching parameter count is chosen,
        // regardless of parameter types.
        MonoBehaviour target = Live().FirstOrDefault(c => c.GetType().Name == typeName);
        System.Type type = target != null ? target.GetType() : typeof(MainMenuController).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
        MethodInfo method = type?.GetMethods((target != null ? BindingFlags.Instance : BindingFlags.Static) | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
        if (method == null) { Console.WriteLine("no live " + typeName); return; }
        // Enums are parsed by member name. Other types go through ChangeType with the invariant
        // culture, so "true" becomes a bool and "1.5" a double.
        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        method.Invoke(target, values);
    }

    private static object Convert(string text, System.Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, text);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static System.Collections.Generic.IEnumerable<MonoBehaviour> Live()
    {
        // Only active roots are searched. GetComponentsInChildren without includeInactive also
        // skips components under inactive children.
        return EngineHost.Roots.Where(r => r.activeSelf).SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>());
    }

    private static void Click(string path)
    {
        GameObject target = GameObject.Find(path);
        // GameObject.Find returns active objects only, so a null result covers both absent and
        // inactive objects.
        if (target == null || !target.activeInHierarchy) { Console.WriteLine("not active: " + path); return; }
        Press(target);
    }

    /// <summary>What a tap on the object does: its Button's onClick and its PointerClick EventTrigger entries.</summary>
    public static void Press(GameObject target)
    {
        Button button = target.GetComponent<Button>();
        if (button != null) button.onClick.Invoke();
        EventTrigger trigger = target.GetComponent<EventTrigger>();
        // The trigger list is copied first, so a callback that edits it does not break the
        // enumeration.
        if (trigger != null)
            foreach (EventTrigger.Entry entry in trigger.triggers.ToList())
                if (entry.eventID == EventTriggerType.PointerClick) entry.callback.Invoke(new BaseEventData());
    }

    /// <summary>notify JSON: a push notification reaches the device with the JSON as its "custom" data.</summary>
    private static void Notify(string custom)
    {
        var data = new System.Collections.Generic.Dictionary<string, string> { { "custom", custom } };
        UTNotifications.Manager.Instance.Receive(new[] { new UTNotifications.ReceivedNotification { title = "Shiprekt", userData = data } });
    }

    private static void Type(string rest)
    {
        // type PATH "TEXT" when the path or the text holds spaces
        int quote = rest.IndexOf('"');
        // With a quote, the path is the trimmed text before it and the text is everything after
        // it, with trailing quotes removed. Without one, the first space splits them, so "type
        // Panel/Field hello world" types "hello world" and the path cannot hold spaces.
        string[] parts = quote < 0 ? rest.Split(' ', 2) : new[] { rest.Substring(0, quote).Trim(), rest.Substring(quote + 1).TrimEnd('"') };
        GameObject target = GameObject.Find(parts[0]);
        if (target == null || !target.activeInHierarchy) { Console.WriteLine("not active: " + parts[0]); return; }
        // With no text, the field is cleared. An object without an InputField throws, and the
        // exception is caught in Run.
        target.GetComponent<InputField>().text = parts.Length > 1 ? parts[1] : "";
    }

    private static void Show(string path)
    {
        GameObject target = GameObject.Find(path);
        if (target == null) { Console.WriteLine(path + ": inactive or absent"); return; }
        Console.WriteLine(path + ": " + Describe(target) + " at " + target.transform.position);
    }

    private static string Describe(GameObject go)
    {
        var text = new StringBuilder();
        // Only the first component of each kind is described. The fill is shown only below 1, with
        // up to three decimals, so 0.25 prints "fill=0.25".
        Text label = go.GetComponents<Text>().FirstOrDefault();
        if (label != null) text.Append("\"" + label.text + "\" " + (label.enabled ? "" : "(hidden) "));
        CanvasGroup group = go.GetComponents<CanvasGroup>().FirstOrDefault();
        if (group != null) text.Append("alpha=" + group.alpha.ToString(CultureInfo.InvariantCulture) + " ");
        Image image = go.GetComponents<Image>().FirstOrDefault();
        if (image != null && image.sprite != null) text.Append("sprite=" + image.sprite.name + " ");
        if (image != null && image.fillAmount < 1f) text.Append("fill=" + image.fillAmount.ToString("0.###", CultureInfo.InvariantCulture) + " ");
        if (image != null && !image.enabled) text.Append("(hidden) ");
        Button button = go.GetComponents<Button>().FirstOrDefault();
        if (button != null && !button.interactable) text.Append("(not interactable) ");
        MeshFilter meshFilter = go.GetComponents<MeshFilter>().FirstOrDefault();
        if (meshFilter != null) text.Append("mesh=" + (meshFilter.mesh != null ? meshFilter.mesh.name : "none") + " ");
        if (!go.activeSelf) text.Append("(inactive) ");
        return text.ToString().TrimEnd();
    }

    private static void Tree(string path)
    {
        if (path.Length > 0)
        {
            GameObject root = GameObject.Find(path);
            if (root == null) { Console.WriteLine(path + ": inactive or absent"); return; }
            Print(root.transform, 0);
        }
        else
        {
            // With no path, every root is printed, inactive ones included, because Roots is not
            // filtered. Print indents two spaces per level and enumerates inactive children too.
            foreach (GameObject root in EngineHost.Roots.ToList()) Print(root.transform, 0);
        }
    }

    private static void Print(Transform t, int depth)
    {
        Console.WriteLine(new string(' ', depth * 2) + t.gameObject.name + " " + Describe(t.gameObject));
        foreach (Transform child in t) Print(child, depth + 1);
    }
}
