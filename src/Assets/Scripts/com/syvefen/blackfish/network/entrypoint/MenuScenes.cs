namespace Assets.Scripts.com.syvefen.blackfish.network.entrypoint
{
    /// <summary>
    /// Scene indices (0 loading, 1 menu, 2 game) and the names and tags of the scene objects the
    /// module looks up. The first-time setup, the stock lobby and the onboarding game run inside
    /// the menu and game scenes.
    /// </summary>
    public static class MenuScenes
    {
        public const int LOADING_SCREEN = 0;
        public const int MAIN_MENU = 1;
        public const int FIRST_TIME_SCENE = 1;
        public const int STOCK_SCENE = 1;
        public const int GAME_SCENE = 2;
        public const int ONBOARDING_GAME = 2;

        public const string BASE_CANVAS_NAME = "Canvas UI";
        public const string STOCK_CANVAS = "Canvas";
        public const string STOREUI_TAG = "StoreUI";
        public const string POSTGAMEUI_TAG = "PostGameUI";
    }
}
