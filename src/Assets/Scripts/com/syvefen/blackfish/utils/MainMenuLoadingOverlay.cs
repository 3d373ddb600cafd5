/*
 * Controls the main menu's loading overlay canvas group. Showing and hiding toggle the overlay and
 * a loading flag together. SetLoaderText upper-cases new captions unless the static TextOverload
 * is set, and a scene load clears that value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    public class MainMenuLoadingOverlay
    {
        private CanvasGroup _loadingScreen;
        private Text _loadingText;
        private bool _loading;
        public static string TextOverload = null;
        
        public MainMenuLoadingOverlay()
        {
            // The menu canvas must be present when this is constructed; the overlay starts hidden.
            _loadingScreen = GameObject.Find("Canvas UI/Loading Overlay").GetComponent<CanvasGroup>();
            _loadingText = _loadingScreen.GetComponentInChildren<Text>();
            HideLoadingScreen();
        }
        
        /// <summary>
        /// This class is not a MonoBehaviour, so Unity never calls this method; it runs only when
        /// the owner passes the event on.
        /// </summary>
        public void OnLevelWasLoaded(int level)
        {
            TextOverload = null;
        }

        public bool IsLoading()
        {
            return _loading;
        }

        public void ShowLoadingScreen()
        {
            _loading = true;
            CanvasGroupUtils.ShowCanvasGroup(_loadingScreen);
        }

        public void HideLoadingScreen()
        {
            _loading = false;
            CanvasGroupUtils.HideCanvasGroup(_loadingScreen);
        }

        public void SetLoaderText(string newText)
        {
            // Any non-null TextOverload, even an empty one, freezes the caption.
            if (TextOverload == null)
            {
                _loadingText.text = newText.ToUpper();
            }
        }
    }
}
