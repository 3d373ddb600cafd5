namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Values for SocialServerInterface.TargetGameType: 1 a quick match, 3 a custom game hosted
    /// for friends (a guest joining one uses 4).
    /// </summary>
    public static class GameTypes
    {
        public const int RANDOM = 1;
        public const int CUSTOM = 3;
    }
}
