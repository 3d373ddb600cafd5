namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Onboarding analytics stages before the first game; the create-user screen tracks 1 to 3,
    /// and loading the onboarding game is the next stage.
    /// </summary>
    public static class OnboardingStagesPreGame
    {
        public const int Game_URL = 4;
    }
}
