namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Secure reply ids the create-user and login screen registers for.
    /// </summary>
    public static class SocialServerResponseType
    {
        public const int REGISTER_RESPONSE = (int)SecureSocialServerMessageType.RegisterId;
        public const int LOGIN_DEVICE_ID_RESPONSE = (int)SecureSocialServerMessageType.LogInDeviceId;
        public const int LOGIN_CREDENTIALS_RESPONSE = (int)SecureSocialServerMessageType.LogInId;
        public const int CHECK_FOR_REGISTERED_DEVICE_ID_RESPONSE = (int)SecureSocialServerMessageType.CheckForRegisteredDeviceId;
    }
}
