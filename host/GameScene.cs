// Scene 2 (the match scene): the root objects it starts with. Everything else the game looks up
// there by path or tag is a placeholder made on demand; these are only the objects that must carry
// their components from the start, be found by FindGameObjectsWithTag, or be absent (inactive, or
// EngineHost.Absent where the game looks them up by path).
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameScene
{
    public static void Build()
    {
        // Camera.main: followed by PlayerCamera once the own ship exists.
        GameObject mainCamera = Make("Main Camera", "MainCamera", null);
        mainCamera.transform.position = new Vector3(0f, 10f, -7.5f);
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<PlayerCamera>();
        mainCamera.SetActive(true);

        // Found by name (CreateLevel) and by tag (Initiate, which hides it until a death).
        GameObject killCamera = Make("Kill Camera", "KillCamera", null);
        killCamera.AddComponent<Camera>();
        killCamera.SetActive(true);

        GameObject canvas = Make("Canvas UI", null, null);

        // Menu panels are not in this scene: inactive, so GameSession.LoadControllers finds none
        // (a placeholder Loading UI would run its 8 s loading timeout here).
        Make("Loading UI", null, canvas);
        Make("Friends UI", null, canvas);
        Make("FriendLobby UI", null, canvas);
        EngineHost.Absent(canvas, "Chat UI"); // lobby chat only: a player leaving mid-match ([35,3]) is dropped

        GameObject ingame = Active("Ingame UI", "IngameUI", canvas);
        ingame.AddComponent<CanvasGroup>();
        Active("Timer Text", "TimerContainer", ingame).AddComponent<Text>();
        GameObject skullText = Active("Skull Text", "SkullsContainer", Active("Skull Container Image", null, ingame));
        skullText.AddComponent<Text>();
        skullText.AddComponent<Animation>();
        GameObject hearts = Active("Heart Container Image", "HeartContainer", ingame);
        for (int i = 1; i <= 3; i++)
        {
            Active("Heart " + i, null, hearts).AddComponent<Image>();
        }
        Active("Kill Text", "KillTextUI", ingame).AddComponent<Animator>();
        Hidden(Active("DailyChallengeContainer", null, ingame)); // shown by [61]/[63] only

        Hidden(Active("Kill Screen UI", "KillScreenUI", canvas));

        GameObject postgame = Active("Postgame UI", "PostGameUI", canvas);
        Hidden(postgame);
        Offer(postgame, "Offer Panel 1");
        Offer(postgame, "Offer Panel 2");

        canvas.SetActive(true);
        StorePanels.BuildLottery(canvas);
        // Added once the canvas is active: its Awake collects the "Offer" panels, and
        // FindGameObjectsWithTag returns active objects only.
        postgame.AddComponent<PostGameController>();

        GameObject controller = Make("Ingame Controller", "InGameController", null);
        controller.AddComponent<IngameController>();
        controller.SetActive(true);
    }

    /// <summary>An offer panel as PostGameController fills it.</summary>
    private static void Offer(GameObject postgame, string name)
    {
        GameObject panel = Active(name, "Offer", postgame);
        panel.AddComponent<CanvasGroup>();
        panel.AddComponent<Animator>();
        Active("Description Text", null, panel).AddComponent<Text>();
        Active("Background Image", null, panel).AddComponent<Image>();
        GameObject button = Active("Offer Button", null, panel);
        button.AddComponent<Button>();
        button.AddComponent<EventTrigger>();
        Active("Offer Icon", null, button).AddComponent<Image>();
        Active("Price Text", null, button).AddComponent<Text>();
    }

    private static void Hidden(GameObject panel)
    {
        CanvasGroupUtils.HideCanvasGroup(panel.AddComponent<CanvasGroup>());
    }

    /// <summary>A new object, inactive until its root is activated.</summary>
    private static GameObject Make(string name, string tag, GameObject parent)
    {
        GameObject made = new GameObject(name);
        made.SetActive(false);
        if (tag != null)
        {
            made.tag = tag;
        }
        if (parent != null)
        {
            made.transform.SetParent(parent.transform, false);
        }
        return made;
    }

    /// <summary>A child that shows once its (inactive) root is activated.</summary>
    private static GameObject Active(string name, string tag, GameObject parent)
    {
        GameObject made = Make(name, tag, parent);
        made.SetActive(true);
        return made;
    }
}
