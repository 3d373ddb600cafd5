namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// The "r" codes SocialServerModule tests; 0 is success, the others are the server's numbers.
    /// </summary>
    public static class ErrorCodes
    {
        public const int SUCCESS = 0;
        public const int AUTHENTICATION_INVALID_ID_OR_AUTHENTICATION_TOKEN = SocialServerErrorCodes.AuthenticateInvalidAuth;
        public const int AUTHENTICATION_IS_BANNED = SocialServerErrorCodes.AuthenticateBanned;
    }
}
