namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// The "t" of an achievement update push. Starts at 1, so a push without "t" is no daily
    /// challenge.
    /// </summary>
    public static class AchievementTypes
    {
        public const int DAILY_CHALLENGE = 1;
    }
}
