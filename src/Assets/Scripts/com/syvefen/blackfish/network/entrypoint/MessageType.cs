namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Secure reply ids the settings screen registers for.
    /// </summary>
    public static class MessageType
    {
        public const int CHANGE_USERNAME = (int)SecureSocialServerMessageType.ChangeUsernameId;
        public const int UPDATE_ACCOUNT_INFO = (int)SecureSocialServerMessageType.ChangeEmailAndPasswordId;
    }
}
