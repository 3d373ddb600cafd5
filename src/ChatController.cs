/*
 * Builds a chat log in a scroll view, where each message becomes an instantiated text entry
 * coloured by its type, and a run of messages from one player is headed by a single name entry
 * coloured from the name's hash. Start must run before any message arrives, because it loads the
 * prefabs and finds the scroll content, input field and scroll controller by scene path, then
 * posts a warning line. HandleNewChatMessage turns system events into fixed text and counts unread
 * messages that carry a player id while the panel is hidden. SendChatMessage strips the input,
 * forwards it through a lazily found game server module and forces the view to the bottom.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.ui;

public class ChatController : MonoBehaviour
{
    public enum ChatMessageType
    {
        Warning,
        PlayerMessage,
        JoinGame,
        LeaveGame,
        Kicked,
        StartGame,
        ServerMessage,
        ChangeMap
    }

    private enum ChatNameColor
    {
        DarkGreen,
        Green,
        Blue,
        Purple,
        Orange,
        DarkBlue,
        DarkPurple
    }

    private GameObject _chatNamePrefab;
    private GameObject _chatMessagePrefab;
    private Transform _chatTransform;
    private InputField _inputField;
    private ChatScrollRectController _scrollRectController;
    private GameServerModule _gameServerModule;

    /// <summary>
    /// Id of the player whose name entry last headed the log; an empty string means the next player
    /// message gets a new name entry.
    /// </summary>
    private string _previousMessagePlayerId = string.Empty;

    private string _warningColor = "#da3232";
    private string _systemMessageColor = "#a2896a";
    private string _messageColor = "#5a4d3c";

    /// <summary>
    /// Maps each name colour to a rich-text hex code; the default branch returns the same code as
    /// DarkBlue.
    /// </summary>
    private string GetColor(ChatNameColor color)
    {
        switch (color)
        {
            case ChatNameColor.DarkGreen:
                return "#304824";
            case ChatNameColor.Green:
                return "#488d26";
            case ChatNameColor.Blue:
                return "#3b5bd4";
            case ChatNameColor.Purple:
                return "#9c42c1";
            case ChatNameColor.Orange:
                return "#f27200";
            case ChatNameColor.DarkBlue:
                return "#3a4778";
            case ChatNameColor.DarkPurple:
                return "#47274a";
            default:
                return "#3a4778";
        }
    }

    private void Start()
    {
        _chatNamePrefab = (GameObject)Resources.Load("Prefabs/UI/Chat/ChatNameEntry");
        _chatMessagePrefab = (GameObject)Resources.Load("Prefabs/UI/Chat/ChatMessageEntry");
        _chatTransform = GameObject.Find("BackgroundSettings/ChatScrollRect/ScrollObject").transform;
        _inputField = GameObject.Find("BackgroundSettings/ChatInput/Chat Inputfield").GetComponent<InputField>();
        _scrollRectController = GameObject.Find("BackgroundSettings/ChatScrollRect").GetComponent<ChatScrollRectController>();
        AddNewMessageEntry("Never share your account information!", ChatMessageType.Warning);
    }

    public void HideSelf()
    {
        CanvasGroupUtils.HideCanvasGroup(gameObject.GetComponent<CanvasGroup>());
    }

    /// <summary>
    /// SetParent keeps the world transform by default, which can alter local scale, so the scale is
    /// reset to keep entries at prefab size.
    /// </summary>
    private void AddEntryToChat(GameObject entry)
    {
        entry.transform.SetParent(_chatTransform);
        entry.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Wraps the existing text in a rich-text colour tag: warnings get the warning colour, join,
    /// leave, start and map-change lines the system colour, and all others, kicks included, the
    /// message colour.
    /// </summary>
    private void SetTextComponentColor(Text textComponent, ChatMessageType type)
    {
        string color;

        switch (type)
        {
            case ChatMessageType.Warning:
                color = _warningColor;
                break;
            case ChatMessageType.JoinGame:
            case ChatMessageType.LeaveGame:
            case ChatMessageType.StartGame:
            case ChatMessageType.ChangeMap:
                color = _systemMessageColor;
                break;
            default:
                color = _messageColor;
                break;
        }

        textComponent.text = "<color=" + color + ">" + textComponent.text + "</color>";
    }

    private void AddNewMessageEntry(string message, ChatMessageType type)
    {
        GameObject messageEntryObject = Instantiate(_chatMessagePrefab);
        Text messageEntryTextComponent = messageEntryObject.GetComponent<Text>();
        messageEntryTextComponent.text = message;
        SetTextComponentColor(messageEntryTextComponent, type);

        AddEntryToChat(messageEntryObject);
    }

    private void AddNewNameEntry(string playerName)
    {
        GameObject nameEntryObject = Instantiate(_chatNamePrefab);
        nameEntryObject.GetComponent<Text>().text = playerName;
        SetNameEntryColor(nameEntryObject.GetComponent<Text>());

        AddEntryToChat(nameEntryObject);
    }

    private void SetNameEntryColor(Text textObject)
    {
        // The colour index is the name's hash modulo the seven enum members, so a given name keeps
        // the same colour.
        int typesLenght = System.Enum.GetNames(typeof(ChatNameColor)).Length;
        string nameText = textObject.text;
        int hashcode = nameText.GetHashCode();
        // A negative hash gives a negative remainder, for example -10 % 7 = -3, which is no enum
        // member, so GetColor falls to its default colour.
        int colorIndex = hashcode % typesLenght;
        ChatNameColor color = (ChatNameColor)colorIndex;

        string colorText = GetColor(color);
        textObject.text = "<color=" + colorText + ">" + textObject.text + "</color>";
    }

    /// <summary>
    /// The name entry, when one is added, goes in before the message entry so that it sits above
    /// the message.
    /// </summary>
    public void HandleNewChatMessage(string message, ChatMessageType messageType, string playerId, string playerName)
    {
        bool playSound = false;

        switch (messageType)
        {
            // For join, leave and kick, the name is written into the text and both name and id are
            // cleared, so no name entry appears and no unread count is added.
            case ChatMessageType.JoinGame:
                message = playerName + " has joined the game";
                playerName = null;
                playerId = null;
                break;
            case ChatMessageType.LeaveGame:
                message = playerName + " has left the game";
                playerName = null;
                playerId = null;
                break;
            // Map change and game start clear only the id; the name is left in place but unused,
            // since name entries need an id.
            case ChatMessageType.ChangeMap:
                message = "Map was changed";
                playerId = null;
                break;
            case ChatMessageType.StartGame:
                message = "Game is starting!";
                playerId = null;
                break;
            case ChatMessageType.Kicked:
                message = playerName + " was kicked from the game!";
                playerName = null;
                playerId = null;
                break;
            // A sound plays only for player messages from someone other than the local player.
            case ChatMessageType.PlayerMessage:
                if (playerId != null)
                {
                    if (!playerId.Equals(SocialServerInterface.Singleton().GetPlayerId()))
                    {
                        playSound = true;
                    }
                }
                break;
        }
        if (playerId != null)
        {
            // A name entry is added only when the speaker changes, so consecutive messages by one
            // player share a single heading.
            if (!_previousMessagePlayerId.Equals(playerId))
            {
                AddNewNameEntry(playerName);
                _previousMessagePlayerId = playerId;
            }

            // While the panel is hidden (alpha 0), each message with an id raises the shared
            // unread count and pushes the new value to the main menu.
            if (gameObject.GetComponent<CanvasGroup>().alpha == 0f)
            {
                ApplicationConfig.Singleton().unreadChatMessagesNotificaions++;
                GameObject.Find("Main Menu Controller").GetComponent<MainMenuController>().UpdateChatNotifications(ApplicationConfig.Singleton().unreadChatMessagesNotificaions);
            }

        }
        else
        {
            // A system line ends the group, so the next player message gets its name again.
            _previousMessagePlayerId = string.Empty;
        }

        if (playSound) SoundPlayer.Play("UI/Toggle");

        AddNewMessageEntry(message, messageType);
    }

    private void ReloadGameServerModule()
    {
        GameObject gameServerModuleGameObject = GameObject.Find("Shared Modules/Game Server Module");
        if (gameServerModuleGameObject != null)
        {
            _gameServerModule = gameServerModuleGameObject.GetComponent<GameServerModule>();
        }
    }

    /// <summary>
    /// Trims both ends, then removes every character that is not a word character, whitespace or
    /// one of ! ? . $ # &amp; ( ) : ; so commas, slashes and angle brackets are dropped; "  hi,
    /// &lt;b&gt;you&lt;/b&gt;! " becomes "hi byoub!".
    /// </summary>
    public string SanitizeChatMessage(string message)
    {
        message = message.TrimStart();
        message = message.TrimEnd();
        message = Regex.Replace(message, @"[^\w\s!?\.\$#\&\(\):;]", string.Empty);
        return message;
    }

    public void SendChatMessage()
    {
        string message = _inputField.text;
        message = SanitizeChatMessage(message);
        if (message.Length > 0)
        {
            // The module is looked up only when none is cached; if it is still missing, the
            // message is not sent but the input is cleared anyway.
            if (_gameServerModule == null)
            {
                ReloadGameServerModule();
            }

            if (_gameServerModule != null)
            {
                _gameServerModule.SendStringToGameServer(GameServerMessageCreator.CreateChatMessage(message));
            }

            _inputField.text = string.Empty;
        }

        // Runs even when the cleaned text is empty, so pressing send always jumps the view to the
        // bottom and plays the button sound.
        _scrollRectController.ForceScrollToBottom();

        SoundPlayer.Play("UI/Button");
    }
}
