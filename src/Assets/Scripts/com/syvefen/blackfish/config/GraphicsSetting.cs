namespace Assets.Scripts.com.syvefen.blackfish.config
{
    /// <summary>
    /// Stored as an int under the "graphics" PlayerPrefs key. Starts at 1: ApplicationConfig sets
    /// its GraphicSettings field only when it first writes that key, so on later runs the field
    /// holds 0, which names no member, and the effect spawners (which cut back only on Low and
    /// Medium) run in full.
    /// </summary>
    public enum GraphicsSetting
    {
        Low = 1,
        Medium = 2,
        High = 3
    }
}
