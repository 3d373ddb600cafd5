/*
 * Runs a post-game screen that sells gift boxes in three tiers and single prestige upgrades for
 * the active ship. Awake caches scene objects by path and registers handlers for server messages
 * 98 and 100. Start fills a horizontal scroller with one box per tier and follows soft-currency
 * changes. A purchase sends a request, starts an 8-second timeout coroutine and waits for the
 * matching response handler, which stops the timeout, stores the prize, updates currency and
 * starts the reveal animation. The shared fields latestPrizeShipId, latestPrizePrestige and
 * prestigeToCompareNewAmmoWith carry the last result from the handlers to the animation
 * coroutines, and _lotteryMode picks which screen is rebuilt after a timeout or error.
 */
using Assets.Scripts.com.syvefen.blackfish.analytics;
using Assets.Scripts.com.syvefen.blackfish.config;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint.message.response;
using Assets.Scripts.com.syvefen.blackfish.network.gameserver;
using Assets.Scripts.com.syvefen.blackfish.utils;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.com.syvefen.blackfish.ui
{

	public class LotteryController : MonoBehaviour
	{
		private RectTransform bottomGroup;

		private Button backButton;

		private Text coinText;

		/// <summary>
		/// Wraps the lottery buy button and its price label; Awake finds both through this group's
		/// children.
		/// </summary>
		private CanvasGroup baseButton;
		private Text baseButtonText;

		/// <summary>
		/// Holds the won item's name plate and prestige star; hidden until a result arrives.
		/// </summary>
		private CanvasGroup prizeGroup;
		/// <summary>
		/// Holds the play button that UseNewShipAndPlay is wired to; UpdateSoftCurrencyTextLabel
		/// hides that button when the selected tier is unaffordable.
		/// </summary>
		private CanvasGroup retryGroup;

		private Button buyButton;
		private Button retryButton;

		private Text shipNameText;
		private Text shipPrestigeText;

		private GameObject prize;
		/// <summary>
		/// Ship mesh of the preview; its transform has a child named "Hat" whose MeshFilter shows
		/// the hat.
		/// </summary>
		private MeshFilter prizeMeshFilter;

		private CanvasGroup shipPrestigeCanvasGroup;
		private Image shipStarBackgroundImage;
		private Animator _shipStarAnimation;

		private Image shipNameBackgroundImage;

		private ParticleSystem prizeSmokeSystem;

		private GameObject _prizeBoxPrefab;
		private GameObject _prizeBoxDisplay;

		private HorizontalListScrollController _listScroller;

		/// <summary>
		/// The three tier boxes in tier order, so a list position equals the zero-based tier.
		/// </summary>
		private System.Collections.Generic.List<GameObject> _prizeBoxList;
		/// <summary>
		/// Zero-based tier the scroller last stopped on, written only by OnScrollEnd and read by
		/// pricing, purchase and the reveal.
		/// </summary>
		private int _prizeBoxIndex;
		/// <summary>
		/// Spacing of the boxes along x; the same value is given to the scroller so its stop
		/// positions line up with the boxes.
		/// </summary>
		private float _prizeDistance = 2.0f;

		/// <summary>
		/// Id of the last won ship or hat, used by the reveal and by UseNewShipAndPlay.
		/// </summary>
		private int latestPrizeShipId;
		/// <summary>
		/// Server prestige plus one for ships, 0 for hats; the star animation counts up to this
		/// value.
		/// </summary>
		private int latestPrizePrestige;
		/// <summary>
		/// The ship's prestige before the purchase, or -1 when no ammunition check should run.
		/// </summary>
		private int prestigeToCompareNewAmmoWith;
		/// <summary>
		/// Only shown on the prestige button label; the request itself carries no price.
		/// </summary>
		private int _prestigePrice = 150;

		private Sprite _friendPlayIcon;
		/// <summary>
		/// True on the gift-box screen, false on the prestige screen; decides what
		/// OnCloseServerFeedback rebuilds.
		/// </summary>
		private bool _lotteryMode = false;

		/// <summary>
		/// Kept as the enumerator so the same object can be passed to StopCoroutine when a response
		/// arrives or on destroy.
		/// </summary>
		IEnumerator _serverTimeoutRoutine;

		private Coroutine _giftAnimationRoutine;

		// Prestige
		private GameObject _buyPrestigeButton;
		private Text _buyPrestigeButtonText;

		/// <summary>
		/// Every lookup uses an absolute scene path, so these objects must exist when Awake runs or
		/// the GetComponent calls fail on a missing object.
		/// </summary>
		public void Awake()
		{
			_prizeBoxDisplay = GameObject.Find("Lottery/PrizeBoxList");
			_prizeBoxList = new System.Collections.Generic.List<GameObject>();

			prize = GameObject.Find("Lottery/Prize/ShipPreview");
			prizeMeshFilter = prize.GetComponentInChildren<MeshFilter>();
			// The preview stays hidden until a prize or the prestige screen is shown.
			prize.SetActive(false);

			backButton = GameObject.Find("Canvas UI/Lottery UI/Back Button").GetComponent<Button>();
			coinText = GameObject.Find("Canvas UI/Lottery UI/Coin Container/Coin Text").GetComponent<Text>();

			bottomGroup = GameObject.Find("Canvas UI/Lottery UI/BottomGroup").GetComponent<RectTransform>();
			baseButton = GameObject.Find("Canvas UI/Lottery UI/BottomGroup/Base Lottery Button").GetComponent<CanvasGroup>();
			buyButton = baseButton.GetComponentInChildren<Button>();
			baseButtonText = baseButton.GetComponentInChildren<Text>();

			prizeGroup = bottomGroup.transform.Find("Prize Container").GetComponent<CanvasGroup>();
			shipNameText = prizeGroup.transform.Find("Prize Display/Prize Name Text").GetComponent<Text>();
			shipPrestigeText = prizeGroup.transform.Find("Prize Star/Prize Prestige Text").GetComponent<Text>();

			retryGroup = bottomGroup.transform.Find("Retry Buttons").GetComponent<CanvasGroup>();
			retryButton = retryGroup.GetComponentInChildren<Button>();

			_buyPrestigeButton = GameObject.Find ("Canvas UI/Lottery UI/BottomGroup/Prestige Button");
			_buyPrestigeButtonText = GameObject.Find ("Canvas UI/Lottery UI/BottomGroup/Prestige Button/Text").GetComponent<Text> ();

			shipPrestigeCanvasGroup = GameObject.Find("Canvas UI/Lottery UI/BottomGroup/Prize Container/Prize Star").GetComponent<CanvasGroup>
				();
			shipStarBackgroundImage = GameObject.Find("Canvas UI/Lottery UI/BottomGroup/Prize Container/Prize Star").GetComponent<Image>
				();
			_shipStarAnimation = GameObject.Find("Canvas UI/Lottery UI/BottomGroup/Prize Container/Prize Star").GetComponent<Animator>
				();
			shipNameBackgroundImage = GameObject.Find("Canvas UI/Lottery UI/BottomGroup/Prize Container/Prize Display").GetComponent<Image>
				();

			prizeSmokeSystem = GameObject.Find("Lottery/Prize/Smoke").GetComponent<ParticleSystem>();

			// Swapped in for the play arrow when a friend-play flow is configured.
			_friendPlayIcon = Resources.Load<Sprite>("Images/UI/Common/icn_play_friends");

			// setup purchase callbacks
			SocialServerMessageParser.RegisterMessageEvent(98, OnReceiveBuyLotteryResponse);
			// These message ids must match the ones OnDestroy deregisters.
			SocialServerMessageParser.RegisterMessageEvent(100, OnReceivePrestigePurchaseResponse);
		}

		/// <summary>
		/// Runs after all Awake calls, so the cached objects are ready; the prefab must load before
		/// InitiatePrizeList instantiates it.
		/// </summary>
		public void Start()
		{
			SocialServerInterface.Singleton().Data().OnChangeSoftCurrency
				+= UpdateSoftCurrencyTextLabel;

			// Sets the labels now, since the event only fires on later changes.
			UpdateSoftCurrencyTextLabel();

			_prizeBoxPrefab = Resources.Load<GameObject>("Prefabs/Ingame/Lottery/PrizeBox");

			_listScroller = _prizeBoxDisplay.GetComponent<HorizontalListScrollController>();
			_listScroller.SetListElementDistance(_prizeDistance);
			// The scroller calls OnScrollEnd with the index it stops at, which keeps
			// _prizeBoxIndex current.
			_listScroller.OnSetStopAtPositionState = OnScrollEnd;

			_listScroller.SetCanvas(transform.parent.gameObject);

			InitiatePrizeList();

			if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
			{
				// During post-lobby onboarding the back button stays hidden until ShowRetryButtons
				// or OnCloseServerFeedback shows it again.
				CanvasGroupUtils.HideCanvasGroup(GameObject.Find("Canvas UI/Lottery UI/Back Button").GetComponent<CanvasGroup>());
			}

			if (ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad ||
				ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad)
			{
				// Same flag pair that UseNewShipAndPlay checks to decide whether to auto-join a
				// game.
				GameObject.Find("Canvas UI/Lottery UI/BottomGroup/Retry Buttons/Play Button/Play Arrow").GetComponent<Image>().
					sprite = _friendPlayIcon;
			}
		}

		public void Update()
		{
			if ((Application.platform == RuntimePlatform.Android) || Application.isEditor)
			{
				// Only reacts while this screen is fully visible (alpha exactly 1); GetKey stays
				// true while held, and the config check returns early when it reports the press as
				// too fast.
				if (gameObject.GetComponent<CanvasGroup>().alpha == 1.0f && Input.GetKey(KeyCode.Escape))
				{
					if (ApplicationConfig.Singleton().AndroidButtonClickIsToFast())
					{
						return;
					}
					GameObject.Find("Canvas UI/Postgame UI").GetComponent<PostGameController>().HideLottery();
				}
			}
		}

		public void OnShowLottery()
		{
			_lotteryMode = true;
			// ResetLottery rebuilds the boxes and scrolls to a tier; the label update follows so
			// price and play button match that tier.
			ResetLottery();
			UpdateSoftCurrencyTextLabel();

			if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
			{
				string body = "Here can get boats and hats. There are 3 tiers of awesomeness";
				CustomOverlay.ShowWithText("Gifts", body, GameObject.Find("Canvas UI").transform);

				BlackfishAnalytics.TrackOnboardingStagesPostGame(8);
			}
		}

		/// <summary>
		/// Replaces the box list with a preview of the player's active ship wearing its active hat,
		/// leaving only the prestige button visible.
		/// </summary>
		public void OnShowBuyPrestige()
		{
			_lotteryMode = false;
			prize.SetActive(true);

			ShowAllBoxes(false);
			_listScroller.IsInteractable = false;
			_prizeBoxDisplay.SetActive(false);

			GameSession.SetCanvasGroupVisible(baseButton, false);
			GameSession.SetCanvasGroupVisible(retryGroup, false);
			GameSession.SetCanvasGroupVisible(prizeGroup, false);
			GameSession.SetCanvasGroupVisible(_buyPrestigeButton.GetComponent<CanvasGroup>(), true);

			CustomOverlay.DeleteActiveOverlay();

			_buyPrestigeButtonText.text = _prestigePrice + string.Empty;

			StoreConfig storeConfig = StoreConfig.Singleton();
			int shipId = SocialServerInterface.Singleton ().Data ().GetActiveShipId ();
			prizeMeshFilter.mesh = storeConfig.GetMeshForShipId (shipId);
			MeshFilter hatFilter = prizeMeshFilter.transform.Find ("Hat").GetComponent<MeshFilter>();
			if (hatFilter) {
				int hatId = SocialServerInterface.Singleton ().Data ().GetActiveHatId ();
				hatFilter.mesh = storeConfig.GetMeshForHatId (hatId);

				hatFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition(shipId);
			}
		}

		private void ResetLottery()
		{
			// Re-enters gift-box mode, so a later timeout or error rebuilds this screen.
			_lotteryMode = true;
			prize.SetActive(false);
			ShowAllBoxes(true);
			_prizeBoxDisplay.SetActive(true);
			// Resets the list to its origin before the scroller is told which tier to stop at.
			_prizeBoxDisplay.transform.localPosition = Vector3.zero;
			_listScroller.IsInteractable = true;
			GoToHighestAffordableTier();

			GameSession.SetCanvasGroupVisible(baseButton, true);
			GameSession.SetCanvasGroupVisible(retryGroup, false);
			GameSession.SetCanvasGroupVisible(prizeGroup, false);
			GameSession.SetCanvasGroupVisible(_buyPrestigeButton.GetComponent<CanvasGroup>(), false);

			CustomOverlay.DeleteActiveOverlay();
		}

		/// <summary>
		/// GetHighestAffordableTier is treated as 1-based; values below 1 are raised to 1, then
		/// converted to the scroller's zero-based index, so 0 gives index 0 and 3 gives index 2.
		/// </summary>
		private void GoToHighestAffordableTier()
		{
			SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();

			int tierIndex = socialServerInterface.Data().GetHighestAffordableTier();

			const int tierMinIndex = 1;
			if (tierIndex < tierMinIndex)
			{
				tierIndex = tierMinIndex;
			}

			_listScroller.SetStopAtShipIndexState(tierIndex - 1);
		}

		private void UpdateSoftCurrencyTextLabel()
		{
			SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();

			// Refreshes the coin total; the buy price below is also recomputed here because this
			// runs on every currency change and scroll stop.
			coinText.text = (string.Empty + socialServerInterface.Data().GetSoftCurrency());

			int tierIndex = socialServerInterface.Data().GetHighestAffordableTier();

			const int tierIndexOffset = 100;

			// Price is 100 per tier: index 0 shows 100, index 2 shows 300.
			string buyValue = string.Empty + ((_prizeBoxIndex + 1) * tierIndexOffset);
			baseButtonText.text = buyValue;

			// GetHighestAffordableTier is 1-based here. A value below the selected tier disables
			// buying and hides the play button; an affordable one shows it again.
			if (tierIndex < (_prizeBoxIndex + 1))
			{
				buyButton.interactable = false;

				retryButton.gameObject.SetActive(false);
			}
			else
			{
				buyButton.interactable = true;

				retryButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Creates one box per tier with meshes prp_gift_tier1 to prp_gift_tier3, placed at x = 0,
		/// 2 and 4 with the default spacing and z = 2.5.
		/// </summary>
		private void InitiatePrizeList()
		{
			const int numberOfTiers = 3;

			for (int i = 0; i < numberOfTiers; i++)
			{
				GameObject prizeBox = Instantiate(_prizeBoxPrefab) as GameObject;

				string tierName = "Mesh/Ships/prp_gift_tier" + (i + 1);
				prizeBox.GetComponentInChildren<MeshFilter>().mesh = Resources.Load<Mesh>(tierName);

				prizeBox.transform.SetParent(_prizeBoxDisplay.transform);
				prizeBox.transform.localPosition = new Vector3((i * _prizeDistance), 0.0f, 2.5f);
				_prizeBoxList.Add(prizeBox);
			}
			// The scroller needs the count to bound its stop index.
			_listScroller.SetTotalNumberOfElements(_prizeBoxList.Count);
			_listScroller.IsInteractable = true;
		}

		private void OnScrollEnd(int prizeIndex)
		{
			// Storing the index before the label update lets the price and affordability use the
			// new tier.
			_prizeBoxIndex = prizeIndex;

			UpdateSoftCurrencyTextLabel();
		}

		public void OnDestroy()
		{
			SocialServerMessageParser.DeregisterMessageEvent(98);
			SocialServerMessageParser.DeregisterMessageEvent(100);

			// Checks the singleton and its data first, since teardown order can leave them gone.
			if ((SocialServerInterface.Singleton() != null) &&
				(SocialServerInterface.Singleton().Data() != null))
			{
				SocialServerInterface.Singleton().Data().OnChangeSoftCurrency
					-= UpdateSoftCurrencyTextLabel;
			}

			if (_serverTimeoutRoutine != null)
			{
				StopCoroutine(_serverTimeoutRoutine);
			}

			if (_giftAnimationRoutine != null)
			{
				StopCoroutine(_giftAnimationRoutine);
			}
		}

		/// <summary>
		/// Turns the zero-based box index into tier 1 to 3; the range check admits exactly those
		/// values.
		/// </summary>
		public void PressBuyLotteryButton()
		{
			SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();

			const int tierMinIndex = 1;

			const int tierMaxIndex = 3;

			const int tierIndexOffset = 1;

			int tierIndex = _prizeBoxIndex + tierIndexOffset;

			if ((tierIndex > tierMinIndex - tierIndexOffset) && (tierIndex < tierMaxIndex + tierIndexOffset))
			{
				if (tierIndex == 1)
				{
					// The local purchase counter and analytics are updated when the request is
					// sent, before the server answers.
					socialServerInterface.Data().IncrementLotteryTier1Purchased();

					BlackfishAnalytics.BoughtLotteryTier1(socialServerInterface.Data().GetNumberOfLotteryTier1Purchased());
				}
				else if (tierIndex == 2)
				{
					socialServerInterface.Data().IncrementLotteryTier2Purchased();

					BlackfishAnalytics.BoughtLotteryTier2(socialServerInterface.Data().GetNumberOfLotteryTier2Purchased());
				}
				else if (tierIndex == 3)
				{
					socialServerInterface.Data().IncrementLotteryTier3Purchased();

					BlackfishAnalytics.BoughtLotteryTier3(socialServerInterface.Data().GetNumberOfLotteryTier3Purchased());
				}

				GameSession.SetCanvasGroupVisible(baseButton, false);
				GameSession.SetCanvasGroupVisible(retryGroup, false);

				_listScroller.IsInteractable = false;
				// Scrolling and the back button stay locked until a response or timeout restores
				// them.
				backButton.enabled = false;

				socialServerInterface.SendLotteryMessage(tierIndex);

				_serverTimeoutRoutine = WaitForServerTimeout();
				StartCoroutine(_serverTimeoutRoutine);

				// Leaves only the chosen box so PlayUnravelAnimation can open it in place.
				HideNonSelectedBoxes();

				_prizeBoxDisplay.SetActive(true);

				prize.SetActive(false);
			}
		}

		/// <summary>
		/// Sends the active ship id; the prestige counter and analytics update before the reply,
		/// and the timeout covers a missing reply.
		/// </summary>
		public void PressBuyPrestigeButton()
		{
			SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();

			GameSession.SetCanvasGroupVisible(baseButton, false);
			backButton.enabled = false;

			GameSession.SetCanvasGroupVisible(_buyPrestigeButton.GetComponent<CanvasGroup>(), false);

			socialServerInterface.Data ().IncrementPrestigePurchased ();
			BlackfishAnalytics.BoughtPrestige(socialServerInterface.Data().GetNumberOfPrestigePurchased());

			socialServerInterface.SendBuyPrestige (SocialServerInterface.Singleton().Data().GetActiveShipId());
			_serverTimeoutRoutine = WaitForServerTimeout();
			StartCoroutine(_serverTimeoutRoutine);
		}

		/// <summary>
		/// Both purchase paths start this; each response handler stops it before the 8 seconds
		/// pass, otherwise the overlay's close action rebuilds the screen.
		/// </summary>
		private IEnumerator WaitForServerTimeout()
		{
			yield return new WaitForSeconds(8.0f);
			CustomOverlay.ShowWithTextAndAction("Timeout", "SERVER TIMED OUT. TRY AGAIN.", GameObject.Find("Canvas UI").transform, OnCloseServerFeedback);
		}

		/// <summary>
		/// Shared by the timeout overlay and by error responses: it rebuilds the screen named by
		/// _lotteryMode, then shows and enables the back button that the purchase disabled.
		/// </summary>
		private void OnCloseServerFeedback()
		{
			if (_lotteryMode)
			{
				OnShowLottery();
			} else {
				OnShowBuyPrestige ();
			}
			CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Lottery UI/Back Button").GetComponent<CanvasGroup>());
			backButton.enabled = true;
		}

		/// <summary>
		/// Hides the star when prestige is below 1, which is the case for hats since their
		/// latestPrizePrestige is 0.
		/// </summary>
		private void UpdateNamePlate(int prestige, int tier)
		{
			shipPrestigeCanvasGroup.alpha = 1f;
			if (prestige < 1)
			{
				shipPrestigeCanvasGroup.alpha = 0f;
			}
			else
			{
				shipPrestigeCanvasGroup.alpha = 1f;
			}

			shipNameBackgroundImage.sprite = ShipPlateHelper.Singleton().GetPlateSpriteBasedOnTierAndPrestige(tier, prestige);
			shipStarBackgroundImage.sprite = ShipPlateHelper.Singleton().GetStarSpriteBasedOnTierAndPrestige(tier, prestige);
		}

		/// <summary>
		/// Shows the prestige before the gain, waits, then counts up one star per step; with new
		/// level 4 and difference 2 it shows 2, then 3, then 4.
		/// </summary>
		private IEnumerator UpdatePrestigeText(int newPrestigeLevel, int prestigeDiff, float timeToWait)
		{
			int previousPrestige = newPrestigeLevel - prestigeDiff;

			shipPrestigeText.text = previousPrestige.ToString() + string.Empty;

			yield return new WaitForSeconds(timeToWait);

			SoundPlayer.Play("UI/SunkenTreasureFanfare");

			for (int i = 0; i < prestigeDiff; i++)
			{
				_shipStarAnimation.Play("UpgradePrestige", 0, 0.0f);
				// Each step waits half the star clip length less 0.18 s before changing the
				// number, then 0.3 s more.
				float waitForAnimationTime = (_shipStarAnimation.GetCurrentAnimatorStateInfo(0).length * 0.5f) - 0.18f;
				yield return new WaitForSeconds(waitForAnimationTime);
				shipPrestigeText.text = ((previousPrestige + i + 1).ToString() + string.Empty);

				yield return new WaitForSeconds(0.3f);
			}

			// Runs the ammunition check after the count-up; prestigeToCompareNewAmmoWith is reset
			// to -1 there, so the lottery path's later call does nothing.
			CheckIfWeGotNewAmmunition (prestigeDiff);
		}

		private IEnumerator PlayUnravelAnimation()
		{
			// box is in gift position
			if (_prizeBoxList == null || prizeSmokeSystem == null)
			{
				// silently ignored, gift box is missing
			}
			else
			{
				SoundPlayer.Play("UI/ShipLotteryFanfare");
				// Length of the fanfare; the smoke keeps playing until this much time has passed
				// in total.
				float soundPlayTime = 3.45f;
				float soundTimePlayed = 0f;
				if (_prizeBoxIndex >= 0 && _prizeBoxIndex < _prizeBoxList.Count)
				{
					Animator boxAnimator = _prizeBoxList[_prizeBoxIndex].GetComponentInChildren<Animator>();
					if (boxAnimator != null)
					{
						boxAnimator.Play("OpenBox", 0, 0.0f);		// 0 means lottery box layer index
						float boxAnimationLength = boxAnimator.GetCurrentAnimatorStateInfo(0).length;
						const float timeSmokeFactor = 0.2f;
						const float timeHideBoxFactor = 0.5f;

						// With a 2 s box clip, smoke starts at 0.4 s, the box hides at 1.4 s, and
						// the smoke stops after 2.05 s more, ending at 3.45 s.
						yield return new WaitForSeconds(boxAnimationLength * timeSmokeFactor);
						soundTimePlayed += boxAnimationLength * timeSmokeFactor;
						prizeSmokeSystem.Play(true);	// true to play children system too

						yield return new WaitForSeconds(boxAnimationLength * timeHideBoxFactor);
						soundTimePlayed += boxAnimationLength * timeHideBoxFactor;
						_prizeBoxList[_prizeBoxIndex].SetActive(false);

						float timeToPlaySmoke = soundPlayTime-soundTimePlayed;
						yield return new WaitForSeconds(timeToPlaySmoke);

						prizeSmokeSystem.Stop();

						// Reveals the prize and starts the star count-up; the returned step count
						// is passed to the ammunition check.
						int prestigeWon = OnReceivedLotteryResult();
						yield return new WaitForSeconds(2f);

						CheckIfWeGotNewAmmunition(prestigeWon);
					}
				}
			}

			// Reached on every branch, so the play button appears even when the box could not be
			// animated.
			ShowRetryButtons();

			if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
			{
				BlackfishAnalytics.TrackOnboardingStagesPostGame(9);

				string body = "You are ready to take on the world.";

				// try to add a dynamic reward threshold to that message...
				SocialServerData data = SocialServerInterface.Singleton().Data();
				if (data != null)
				{
					League leagueStatus = data.GetMyLeagueState().League;
					if (leagueStatus == League.Wood)
					{
						int myRating = data.GetLastCachedRating();
						int nextTarget = AwardsConfig.Singleton().GetNextLeagueRatingRequired(League.Wood);
						// For a Wood league player, adds how many trophies remain to the next
						// league, e.g. target 400 and rating 350 gives 50.
						int delta = nextTarget - myRating;
						if (delta > 0)
						{
							body += " Get " + delta + " more trophies and you will get a prize";
						}
					}
				}

				CustomOverlay.ShowWithText("Looking good!", body, GameObject.Find("Canvas UI").transform);
			}
		}

		/// <summary>
		/// Shows the won item: a ship wears the player's active hat, and a hat is put on the
		/// player's active ship.
		/// </summary>
		public int OnReceivedLotteryResult()
		{
			backButton.enabled = true;
			GameSession.SetCanvasGroupVisible(prizeGroup, true);

			StoreConfig storeConfig = StoreConfig.Singleton();
			int shipTier = storeConfig.GetShipTier(latestPrizeShipId);

			// Stars to animate is the box tier minus the ship tier below it, e.g. a tier-3 box
			// with a tier-1 ship gives 3 - 0 = 3.
			int showablePrestige = (_prizeBoxIndex+1) - (shipTier-1);
			// When that count would reach down to prestige 0, one step is dropped; a tier-1 box
			// giving a new tier-1 ship (prestige 1) animates 0 steps.
			if (latestPrizePrestige - showablePrestige < 1)
			{
				(showablePrestige)--;
			}

			_giftAnimationRoutine = StartCoroutine(UpdatePrestigeText(latestPrizePrestige, showablePrestige, 1.0f));

			UpdateNamePlate(latestPrizePrestige, shipTier);

			// hide boxes
			_prizeBoxDisplay.SetActive(false);

			prize.SetActive(true);

			bool shipIsAShip = storeConfig.ProductIsAShip(latestPrizeShipId);

			if (shipIsAShip)
			{
				shipNameText.text = storeConfig.GetShipTitle(latestPrizeShipId).ToUpper();

				prizeMeshFilter.mesh = storeConfig.GetMeshForShipId(latestPrizeShipId);
				MeshFilter
					hatFilter = prizeMeshFilter.transform.Find ("Hat").GetComponent<MeshFilter>();
				if (hatFilter) {
					int hatId = SocialServerInterface.Singleton ().Data ().GetActiveHatId ();
					hatFilter.mesh = storeConfig.GetMeshForHatId (hatId);
					hatFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition (latestPrizeShipId);
				}
			}
			else
			{
				shipNameText.text = storeConfig.GetHatTitle(latestPrizeShipId).ToUpper();

				prizeMeshFilter.mesh = storeConfig.GetMeshForShipId(SocialServerInterface.Singleton().Data().GetActiveShipId());
				MeshFilter hatFilter = prizeMeshFilter.transform.Find ("Hat").GetComponent<MeshFilter>();
				if (hatFilter) {
					hatFilter.mesh = storeConfig.GetMeshForHatId (latestPrizeShipId);
					hatFilter.transform.localPosition = StoreConfig.Singleton().GetShipHatPosition (SocialServerInterface.Singleton().Data().GetActiveShipId());
				}
			}
			return showablePrestige;
		}

		/// <summary>
		/// Compares ammunition before and after the win, e.g. prestige 2 with 1 won compares 2 and
		/// 3.
		/// </summary>
		private void CheckIfWeGotNewAmmunition(int prestigeWon)
		{
			// Only runs when a ship already had prestige above zero. -1 marks a first copy, a hat,
			// or a prize already checked, so a second call for the same prize does nothing.
			if (prestigeToCompareNewAmmoWith > 0)
			{
				bool gotNewAmmo = SocialServerInterface.Singleton().Data().GotNewAmmunitionFromShipPrestige(prestigeToCompareNewAmmoWith, prestigeToCompareNewAmmoWith + prestigeWon);
				prestigeToCompareNewAmmoWith = -1;

				if (gotNewAmmo)
				{
					CustomOverlay.ShowWithText("Congratulations!", "Your Prestige level has given your projectiles a new color", GameObject.Find("Canvas UI").transform);
				}
			}
		}

		/// <summary>
		/// Shows the back button too, which onboarding may have hidden in Start.
		/// </summary>
		public void ShowRetryButtons()
		{
			CanvasGroupUtils.ShowCanvasGroup(GameObject.Find("Canvas UI/Lottery UI/Back Button").GetComponent<CanvasGroup>());
			GameSession.SetCanvasGroupVisible(retryGroup, true);
		}

		private void HideNonSelectedBoxes()
		{
			for (int i = 0; i < _prizeBoxList.Count; i++)
			{
				if (i == _prizeBoxIndex)
				{
					continue;
				}
				_prizeBoxList[i].SetActive(false);
			}
		}

		private void ShowAllBoxes(bool isVisible)
		{
			for (int i = 0; i < _prizeBoxList.Count; i++)
			{
				_prizeBoxList[i].SetActive(isVisible);
			}
		}

		/// <summary>
		/// Both handlers cast the message to BuyLotteryResponse and stop the timeout coroutine
		/// first.
		/// </summary>
		private void OnReceiveBuyLotteryResponse(network.entrypoint.message.response.SocialServerMessage socialServerMessage)
		{
			StopCoroutine(_serverTimeoutRoutine);
			BuyLotteryResponse buyLotteryResponse = (BuyLotteryResponse) socialServerMessage;

			// 0 is OK
			if (buyLotteryResponse.ErrorCode == 0)
			{
				SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();
				bool shipIsAShip = StoreConfig.Singleton().ProductIsAShip(buyLotteryResponse.shipId);
				// Hats leave this at 0, so the name plate hides the star, and leave
				// prestigeToCompareNewAmmoWith at -1, so no ammunition check runs for them.
				latestPrizePrestige = 0;
				prestigeToCompareNewAmmoWith = -1;
				if (shipIsAShip)
				{
					// Read before SetShipOwnedStatus below overwrites the ship's prestige, so the
					// ammunition check compares against the value before this win.
					prestigeToCompareNewAmmoWith = socialServerInterface.Data().GetShipPrestige(buyLotteryResponse.shipId);
					if (prestigeToCompareNewAmmoWith <= 0)
					{
						prestigeToCompareNewAmmoWith = -1;
					}
					latestPrizePrestige = buyLotteryResponse.prestige + 1; // add +1 to show difference when animating
				}

				socialServerInterface.Data().SetShipOwnedStatus(buyLotteryResponse.shipId, buyLotteryResponse.prestige);
				latestPrizeShipId = buyLotteryResponse.shipId;
				// The server's currency total replaces the local one, and the label refresh also
				// rechecks affordability.
				socialServerInterface.Data().SetSoftCurrency(buyLotteryResponse.softCurrency);

				UpdateSoftCurrencyTextLabel();

				_giftAnimationRoutine = StartCoroutine(PlayUnravelAnimation());
			}
			else
			{
				// on error responses, go back
				OnCloseServerFeedback();
			}
		}

		/// <summary>
		/// Reveals exactly one prestige step for the active ship without a box animation; the ship
		/// tier for the name plate comes from StoreConfig's ships by id.
		/// </summary>
		private void OnReceivePrestigePurchaseResponse(network.entrypoint.message.response.SocialServerMessage socialServerMessage)
		{
			StopCoroutine(_serverTimeoutRoutine);
			BuyLotteryResponse buyLotteryResponse = (BuyLotteryResponse) socialServerMessage;

			// 0 is OK
			if (buyLotteryResponse.ErrorCode == 0)
			{
				SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();

				// Same order as the lottery handler: old prestige is read before the owned status
				// is updated.
				prestigeToCompareNewAmmoWith = socialServerInterface.Data().GetShipPrestige(buyLotteryResponse.shipId);
				if (prestigeToCompareNewAmmoWith <= 0)
				{
					prestigeToCompareNewAmmoWith = -1;
				}

				socialServerInterface.Data().SetShipOwnedStatus(buyLotteryResponse.shipId, buyLotteryResponse.prestige);
				latestPrizeShipId = buyLotteryResponse.shipId;
				latestPrizePrestige = buyLotteryResponse.prestige + 1; // add +1 to show difference when animating

				socialServerInterface.Data().SetSoftCurrency(buyLotteryResponse.softCurrency);

				UpdateSoftCurrencyTextLabel();

				GameSession.SetCanvasGroupVisible(prizeGroup, true);
				shipNameText.text = StoreConfig.Singleton().GetShipTitle(latestPrizeShipId).ToUpper();
				_giftAnimationRoutine = StartCoroutine(UpdatePrestigeText(latestPrizePrestige, 1, 1.0f));
				UpdateNamePlate(latestPrizePrestige, StoreConfig.Singleton().ships[latestPrizeShipId].tier);
				// The back button comes back here, but the play group stays hidden on this screen.
				backButton.enabled = true;
			}
			else
			{
				// on error responses, go back
				OnCloseServerFeedback();
			}
		}

		/// <summary>
		/// Sets the won ship or hat as active both on the server and locally, then leaves for the
		/// main menu.
		/// </summary>
		public void UseNewShipAndPlay()
		{
			if (ApplicationConfig.Singleton().StartPostLobbyOnboarding)
			{
				BlackfishAnalytics.TrackOnboardingStagesPostGame(10);
			}

			GameSession.SetCanvasGroupVisible(baseButton, false);
			GameSession.SetCanvasGroupVisible(prizeGroup, false);
			GameSession.SetCanvasGroupVisible(retryGroup, false);
			backButton.enabled = false;

			SocialServerInterface socialServerInterface = SocialServerInterface.Singleton();

			bool shipIsAShip = StoreConfig.Singleton().ProductIsAShip(latestPrizeShipId);
			if (shipIsAShip)
			{
				socialServerInterface.SendStringToEntryPoint(SocialServerMessageCreator.CreateSetActiveShipMessage(latestPrizeShipId));
				socialServerInterface.Data().SetActiveShipId(latestPrizeShipId);
			}
			else
			{
				socialServerInterface.SendStringToEntryPoint(SocialServerMessageCreator.CreateSetActiveHatMessage(latestPrizeShipId));
				socialServerInterface.Data().SetActiveHatId(latestPrizeShipId);
			}

			// do not autostart if the auto friend flow is active
			if (ApplicationConfig.Singleton().autoFriendPlayMenuAsGuestAtMainMenuLoad ||
				ApplicationConfig.Singleton().showFriendPlayHostMenuAtMainMenuLoad)
			{
				ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = false;
			}
			else
			{
				ApplicationConfig.Singleton().autoJoinGameServerAtMainMenuLoad = true;
			}
			// Ends post-lobby onboarding before the scene change so the main menu does not restart
			// it.
			ApplicationConfig.Singleton().StartPostLobbyOnboarding = false;
			Application.LoadLevel(MenuScenes.MAIN_MENU);
		}
	}
}
