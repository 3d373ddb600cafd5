namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Secure reply ids the post-game screen registers for. EditName is the same id as
    /// MessageType.CHANGE_USERNAME, so the two screens must not be registered at once.
    /// </summary>
    public static class SecureMessageResponse
    {
        public const int EditName = (int)SecureSocialServerMessageType.ChangeUsernameId;
    }
}
