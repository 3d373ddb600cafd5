namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// "r" codes that give a reply its own message class in SocialServerMessageParser.
    /// </summary>
    public enum SocialServerErrorId
    {
        AUTHENTICATION_USER_BANNED = SocialServerErrorCodes.AuthenticateBanned
    }
}
