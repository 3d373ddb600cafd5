namespace Assets.Scripts.com.syvefen.blackfish.config
{
    /// <summary>
    /// Stored as an int under the "graphics" PlayerPrefs key; ApplicationConfig reads it into its
    /// GraphicSettings field, which the effect spawners check.
    /// </summary>
    public enum GraphicsSetting
    {
        Low = 1,
        Medium = 2,
        High = 3
    }
}
