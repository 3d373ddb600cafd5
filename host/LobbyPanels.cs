// Scene 1's friend-game panels as the scene holds them: the choose-game panel carrying
// ChooseGameController, the friends panel carrying FriendsController (so game invites that arrive
// before it is first opened get their entries), the chat panel carrying ChatController (its scroll
// rect's content set, as in the Inspector), the lobby's four name plates, the three preview-ship
// slots under "PlayerShips" (saved inactive; the lobby and the loading screen fill them) and the
// loading panel's LoadingGameController, whose Start hides those slots at scene load. Everything
// under them is placeholder scene content.
using Assets.Scripts.com.syvefen.blackfish;
using Assets.Scripts.com.syvefen.blackfish.ui;
using Assets.Scripts.com.syvefen.blackfish.utils;
using UnityEngine;
using UnityEngine.UI;

public static class LobbyPanels
{
    /// <summary>Runs before the other panels, so the chat's "BackgroundSettings/..." look-ups find
    /// the chat panel's own BackgroundSettings first (the settings panel has one too).</summary>
    public static void Build()
    {
        GameObject chat = GameObject.Find("Canvas UI/Chat UI");
        GameObject scroll = GameObject.Find("Canvas UI/Chat UI/BackgroundSettings/ChatScrollRect");
        scroll.AddComponent<ScrollRect>().content = scroll.transform.Find("ScrollObject").gameObject.GetComponent<RectTransform>();
        scroll.AddComponent<ChatScrollRectController>();
        GameObject.Find("Canvas UI/Chat UI/BackgroundSettings/ChatInput/Chat Inputfield").GetComponent<InputField>();
        chat.AddComponent<ChatController>();

        GameObject.Find("Canvas UI/ChooseGameType UI").AddComponent<ChooseGameController>();
        GameObject.Find("Canvas UI/Friends UI").AddComponent<FriendsController>();

        for (int i = 0; i < 4; i++)
            GameObject.Find("Canvas UI/FriendLobby UI/NamePlates/Plate " + i).GetComponent<CanvasGroup>().alpha = 0f;
        for (int i = 1; i <= 3; i++)
            GameObject.Find("PlayerShips/PlayerShip " + i).SetActive(false);
        GameObject loading = GameObject.Find("Canvas UI/Loading UI");
        CanvasGroupUtils.HideCanvasGroup(loading.GetComponent<CanvasGroup>());
        loading.AddComponent<LoadingGameController>();
    }
}
