namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// What the daily challenge panel shows: progress towards Max, and the challenge text.
    /// </summary>
    public class DailyChallengeUIInfo
    {
        public int Progression;
        public int Max;
        public string Description;
    }
}
