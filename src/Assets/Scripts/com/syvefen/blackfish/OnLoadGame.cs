/*
 * Drives game startup and stays alive across scene loads. In the loading scene it runs queued
 * setup steps one per frame while a caption and fill bar show progress. Awake finds the bar and
 * caption, loads the application config at once and queues the other steps in a fixed order, and
 * Update takes the head of that queue each frame. In the menu scene Update polls social server
 * data so league prizes or events are shown. OnLevelWasLoaded resets the time scale and switches
 * menu and gameplay audio each time a scene finishes loading.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.analytics;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.frontend.main;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.utils;
using Assets.Scripts.com.syvefen.blackfish.iap;
using Fabric;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.com.syvefen.blackfish
{
    public class OnLoadGame : MonoBehaviour
    {
        private Text _loadingText;
        private Image _loadingBarFillImage;
        /// <summary>
        /// Pending setup steps, taken from the front by Update one per frame so the caption and bar
        /// can redraw between steps. The list order is the load order and matches the rising fill
        /// amounts 0, 0.1, 0.2, 0.4, 0.6 and 0.8.
        /// </summary>
        private List<Action> _loadingActions = new List<Action>();

        public void Awake()
        {
            Debug.Log("-- LOADING GAME DEPENDENCIES --");
            // Kept across scene changes so Update and OnLevelWasLoaded keep running in the menu
            // and gameplay scenes.
            DontDestroyOnLoad(gameObject);
            _loadingText = GameObject.Find("Canvas/DailyChallengeContainer/BarContainer/Text").GetComponent<Text>();
            _loadingBarFillImage = GameObject.Find("Canvas/DailyChallengeContainer/BarContainer/BarProgress").GetComponent<Image>();
            // Treats a saved player id as the sign of a returning user: returning players see a
            // random tip, and for new ones the tip container is hidden.
            ShowStartupTipIfCreatedUserBefore();
            // The config loads here in Awake rather than through the queue, so the 0.3 bar value
            // it sets is replaced when LoadAnalytics sets 0 on the first frame.
            LoadApplicationConfig();
            new Assets.Scripts.com.syvefen.blackfish.config.Notifications();

            // Stops the device screen from dimming during loading and play.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            _loadingActions.Add(LoadAnalytics);
            _loadingActions.Add(LoadStore);
            _loadingActions.Add(LoadAwards);
            _loadingActions.Add(LoadIAP);
            _loadingActions.Add(LoadPooledObjects);
            _loadingActions.Add(ConnectToSocialServer);
        }

        public void Start()
        {
        }

        private void ShowStartupTipIfCreatedUserBefore()
        {
           GameObject dailyChallengeTextObject =  GameObject.Find("Canvas/DailyChallengeContainer/Descrition Text Container");
            if (PlayerPrefs.HasKey("playerId"))
            {
                var textObject = dailyChallengeTextObject.transform.Find("Text").GetComponent<Text>();
                textObject.text = ApplicationConfig.Singleton().GetRandomTipText();
            }
            else
            {
                dailyChallengeTextObject.SetActive(false);
            }
        }

        private void LoadAnalytics()
        {
            _loadingText.text = "Filling the Ocean";
            _loadingBarFillImage.fillAmount = 0;
             BlackfishAnalytics.StartCrashAnalytics();
            // Passes the config's minimum build to analytics as the version, which relies on the
            // config having been loaded in Awake.
            BlackfishAnalytics.UseVersion(ApplicationConfig.Singleton().GetMinBuild());
        }

        private void LoadStore()
        {
            _loadingText.text = "Waking the Kraken";
            _loadingBarFillImage.fillAmount = 0.1f;
            // Called only so the store config instance gets created; the same holds for the awards
            // and IAP singletons below.
            StoreConfig.Singleton();
        }

        private void LoadAwards()
        {
            _loadingText.text = "Turning on the Sun";
            _loadingBarFillImage.fillAmount = 0.2f;
            AwardsConfig.Singleton();
        }

        private void LoadApplicationConfig()
        {
            _loadingText.text = "Salting the Sea";
            _loadingBarFillImage.fillAmount = 0.3f;
            ApplicationConfig.Singleton();
        }

        private void LoadIAP()
        {
            _loadingText.text = "Building Boats";
            _loadingBarFillImage.fillAmount = 0.4f;
            IAPInterface iap = IAPInterface.Singleton();
        }

        private void LoadPooledObjects()
        {
            _loadingText.text = "Cranking up the Wind";
            _loadingBarFillImage.fillAmount = 0.6f;
            GameObject pooledObjectsPrefab = Resources.Load<GameObject>("Prefabs/Ingame/FX/PooledObjects");
            GameObject pooledObjects = Instantiate(pooledObjectsPrefab); 
            // The pool container is kept across scenes like this loader and is handed to the pool
            // singleton, so pooled objects outlive scene changes.
            DontDestroyOnLoad(pooledObjects);
            PoolObject pool = PoolObject.Singleton();
            pool.Init(pooledObjects);
        }

        private void ConnectToSocialServer()
        {
            _loadingBarFillImage.fillAmount = 0.8f;
            _loadingText.text = "Connecting To Server";
            // Found by scene path; if the object is absent, the GetComponent call on the next line
            // fails with a null reference.
            GameObject socialServerGameObject = GameObject.Find("Shared Modules/Social Server Module");
            SocialServerModule socialServerModule = socialServerGameObject.GetComponent<SocialServerModule>();
            socialServerModule.Initialize();
        }

        public void Update()
        {
            // The current scene index picks the work: the loading scene advances the setup queue,
            // and the menu checks for league notices.
            int currentlyLoadedLevelIndex = Application.loadedLevel;
            if (currentlyLoadedLevelIndex == (int)LOADED_SCENE.SCENE_LOADING)
            {
                if (_loadingActions.Count > 0)
                {
                    // The head runs before it is removed, so an action that throws stays at the
                    // front and runs again next frame.
                    Action actionToLoad = _loadingActions[0];
                    actionToLoad();
                    _loadingActions.RemoveAt(0);
                }
            }
            else if (currentlyLoadedLevelIndex == (int)LOADED_SCENE.SCENE_MENU)
            {
                // Data can be null before the server has answered, so both branches check it.
                SocialServerData socialServerData = SocialServerInterface.Singleton().Data();
                if (socialServerData != null && socialServerData.HasLeagueRewardsToShow())
                {
                    LeagueRewardMessage leagueRewardsToShow = socialServerData.GetLeagueRewardsToShow();
                    CustomOverlay.ShowLeaguePrizeText(leagueRewardsToShow, GameObject.Find("Canvas UI").transform);
                    // Clearing the prizes locally and telling the server they were seen stops the
                    // same overlay from appearing again next frame. League events wait until no
                    // prizes are pending.
                    socialServerData.ClearLeagueRewardsToShow();
                    SocialServerInterface.Singleton().SendSeenLeaguePrizesMessage();
                }
                else if (socialServerData != null && socialServerData.HasLeagueEventToShow())
                {
                    socialServerData.ShowLeagueEvent();
                }
              }
        }

        public void OnLevelWasLoaded(int level)
        {
            // Brings back a time scale that a paused or slowed scene may have left below 1.
            Time.timeScale = 1f;
            // Cleared on every scene load, so a scene that wants the connection kept must set it
            // again after loading.
            SocialServerModule.keepSocialConnectionAlive = false;
           
            if (level == (int)LOADED_SCENE.SCENE_MENU)
            {
                SoundPlayer.Play("Mus/Menu", EventAction.PlaySound);
                SoundPlayer.Stop("Amb/Ocean");
                SoundPlayer.Play("Amb/Menuwater", EventAction.PlaySound);
            }
            else if (level == (int)LOADED_SCENE.SCENE_GAMEPLAY)
            {
                SoundPlayer.Stop("Mus/Menu");
                SoundPlayer.Stop("Amb/Menuwater");
                
            }
            // Score screen music stops after any scene load, whichever branch ran.
            SoundPlayer.Stop("Mus/Scorescreen");
        }
        

        public void OnApplicationPause(bool paused)
        {
            // Both pausing and resuming set the time scale back to 1.
            Time.timeScale = 1f;
        }
    }
}
