namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Ids of messages the client builds with SocialServerMessageCreator.CreateBaseMessage.
    /// </summary>
    public static class SocialServerMessages
    {
        public const int HEARTBEAT_REQUEST = (int)SocialServerMessageId.Heartbeat;
    }
}
