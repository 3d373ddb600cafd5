namespace Assets.Scripts.com.syvefen.blackfish.frontend.main
{
    /// <summary>
    /// Build indices of the three scenes, compared with Application.loadedLevel.
    /// </summary>
    public enum LOADED_SCENE
    {
        SCENE_LOADING = 0,
        SCENE_MENU = 1,
        SCENE_GAMEPLAY = 2
    }
}
