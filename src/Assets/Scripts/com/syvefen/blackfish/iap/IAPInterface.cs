/*
 * Wraps the Prime31 IAP plugin as a lazily created singleton. Construction initialises the plugin,
 * builds the product id lists from the store catalogue counts and subscribes a Google
 * consume-success handler. LoadProducts requests product data for those lists, at most once every
 * six seconds, until a reply arrives; after that, getPriceText can look up prices by id and
 * BuyItem can start a purchase. BuyItem records the item id and blocks further purchases until the
 * plugin answers or BuyTimeout clears the flag. The consume handler sends the receipt to
 * SocialServerInterface with that recorded id and reports the purchase to analytics. UI code
 * follows progress through SetTextCallback and UpdateLoadingOverlayTime.
 */
using Prime31;
using Assets.Scripts.com.syvefen.blackfish.config;
using System.Collections.Generic;
using Assets.Scripts.com.syvefen.blackfish.network.entrypoint;
using Assets.Scripts.com.syvefen.blackfish.analytics;
using System;

namespace Assets.Scripts.com.syvefen.blackfish.iap
{
	public class IAPInterface
	{
		private static IAPInterface singletonInstance;

		private List<string> androidSkusList;
		private List<string> iosProductIdsList;

		/// <summary>
		/// Every SKU is this prefix followed by the numeric item id; for example, item 1003 becomes
		/// com.syvefen.blackfish.1003.
		/// </summary>
		private string _baseSKU = "com.syvefen.blackfish.";
		private List<IAPProduct> _itemsForSale;
		private bool _isLoaded;
		/// <summary>
		/// Set by BuyItem and read later by the consume handler and GetPriceOfItem, so it holds the
		/// last item a purchase was started for.
		/// </summary>
		private int _tryingToBuyItemId;
		private bool _tryingToBuyItem;
		public Action<string> SetTextCallback;
		public Action<DateTime, bool> UpdateLoadingOverlayTime;
		private DateTime _lastLoadTime = DateTime.MinValue;

		private IAPInterface()
		{
			IAPLogger("Start IAP interface");

			_isLoaded = false;

			string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

			IAP.init(publicKey);

			androidSkusList = new List<string>();
			iosProductIdsList = new List<string>();

			// StoreConfig.Singleton() loads the store catalogue here if it has not been loaded
			// yet.
			createSKUListBoats(StoreConfig.Singleton().GetNumberOfShips());
			createSKUListHats(StoreConfig.Singleton().GetNumberOfHats());
			AddPurchaseListeners();
		}

		private void IAPLogger(string text)
		{
			if (ApplicationConfig.Singleton().LogIAP)
			{
				UnityEngine.Debug.Log("IAP: " + text);
			}
		}

		public static IAPInterface Singleton()
		{
			if (singletonInstance == null) {
				IAPInterface.singletonInstance = new IAPInterface();
			}
			return IAPInterface.singletonInstance;
		}

		/// <summary>
		/// Maps the tier of the pending item to a price; for example, tier 3 gives 3.99. Tiers
		/// outside 1 to 5 give 0, and an unknown id gets tier 1 from GetShipTier and so 1.99.
		/// </summary>
		private decimal GetPriceOfItem()
		{
			int stiperTier = StoreConfig.Singleton().GetShipTier(_tryingToBuyItemId);
			if (stiperTier == 1)
			{
				return 1.99m;
			} else if (stiperTier == 2)
			{
				return 2.99m;
			} else if (stiperTier == 3)
			{
				return 3.99m;
			} else if (stiperTier == 4)
			{
				return 4.99m;
			} else if (stiperTier == 5)
			{
				return 5.99m;
			}else
			{
				return 0;
			}

		}

		private void UpdateLoaderText(string newText)
		{
			if (SetTextCallback != null)
			{
				SetTextCallback(newText);
			}
		}

		private void UpdateLoaderTimer(DateTime newTime, bool showTimeoutWarning)
		{
			
			if (UpdateLoadingOverlayTime != null)
			{
				UpdateLoadingOverlayTime(newTime, showTimeoutWarning);
			}
		}

		private void AddPurchaseListeners()
		{
			UpdateLoaderTimer(DateTime.UtcNow, true);
			UpdateLoaderText("Validating purchase");

			// The handler stays subscribed for the life of the singleton and base64-encodes the
			// UTF-8 bytes of the signature before sending it with the pending item id.
			GoogleIABManager.consumePurchaseSucceededEvent += (purchase) =>
			{

				UpdateLoaderText("Validating purchase");

				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(purchase.signature);
				var receiptBase64 = System.Convert.ToBase64String(bytes);

				SocialServerInterface.Singleton().SendIAPPurchaseAndroid(purchase.originalJson, receiptBase64, _tryingToBuyItemId);
				BlackfishAnalytics.TrackPurchase(purchase.productId, GetPriceOfItem(), "USD", purchase.originalJson, purchase.signature);

			};

		}

		private void RestorePurchases()
		{
			IAP.restoreCompletedTransactions(productId =>
			{
				IAPLogger("restored purchased product: " + productId);
			});
		}

		private void createSKUListBoats (int numberOfItems){

			IAPLogger("createSKUListBoats");
			for (int i = 0; i < numberOfItems; i++) {
				
				// i = 0 gives "com.syvefen.blackfish.1001".
				int itemInt = 1000 + i+1;
				androidSkusList.Add(_baseSKU+itemInt);
				iosProductIdsList.Add(_baseSKU+itemInt);

				IAPLogger("add item " + _baseSKU+itemInt);
			}
		}
        private void createSKUListHats(int numberOfItems)
        {
            IAPLogger("createSKUListHats");
            for (int i = 0; i < numberOfItems; i++)
            {

                // Hat SKUs are numbered from 2001 upward in the same way; for example, three hats
                // give 2001, 2002 and 2003.
                int itemInt = 2000 + i + 1;
                androidSkusList.Add(_baseSKU + itemInt);
                iosProductIdsList.Add(_baseSKU + itemInt);

                IAPLogger("add item " + _baseSKU + itemInt);
            }
        }

		public void LoadProducts()
		{
			if (_isLoaded)
			{
				return;
			}
			// Throttles requests so that a call within 6 seconds of the last request does nothing;
			// a null product list leaves _isLoaded false, so a later call retries.
			if ((DateTime.UtcNow - _lastLoadTime).TotalSeconds < 6)
			{
				return;
			}

			IAPLogger("Load products");
			_lastLoadTime = DateTime.UtcNow;

			IAP.requestProductData(iosProductIdsList.ToArray(), androidSkusList.ToArray(), productList =>
				{
					if (productList == null)
					{
						return;
					}
					IAPLogger("Product list received " + productList.Count);

					_itemsForSale = productList;

					// Log the product information
					Utils.logObject(productList);

					_isLoaded = true;
				}
			);

		}
		//Get textual info with the price for the item we want to pay for 
		public string getPriceText(int itemId){
			// Starts loading if needed and shows a placeholder until the product list arrives; an
			// item whose SKU is not in the list returns "Error".
			if (!_isLoaded)
			{
				LoadProducts();
				return "PLEASE WAIT";
			}
			if (_itemsForSale == null)
			{
				return "PLEASE WAIT";
			}

			string itemSKU = _baseSKU + itemId;

			foreach(IAPProduct item in _itemsForSale){

				// If we want to buy an item with this sku
				if(item.productId.Equals(itemSKU)){
					IAPLogger("item info "+ item.ToString());
					return item.price;
				}

			}

			IAPLogger("Could not find price for item " + itemSKU);
			return "Error";
		}

		public void BuyTimeout()
		{
			_tryingToBuyItem = false;
		}

		public bool BuyItem (int itemId) {

			// Only one purchase may be pending at a time; the flag is cleared in the plugin
			// callback or by BuyTimeout.
			if (_tryingToBuyItem)
			{
				UnityEngine.Debug.Log("WARNING: tried to buy IAP while wating for response");
				return false;
			}
			if (!_isLoaded)
			{
				UnityEngine.Debug.Log("WARNING: tried to buy IAP while loading IAP prices");
				return false;
			}

			// Set the SKU
			string itemSKU = _baseSKU + itemId;
			_tryingToBuyItemId = itemId;
			_tryingToBuyItem = true;

			IAPLogger("Buy item "+itemSKU);
			// On failure, the error text and a timer without a timeout warning go to the overlay;
			// on success, this callback only clears the pending flag.
			IAP.purchaseConsumableProduct(itemSKU, (didSucceed, error) =>
				{
					IAPLogger("purchasing product " + itemSKU + " result: "+ didSucceed);
					if (didSucceed)
					{

					} else
					{
						UnityEngine.Debug.Log("purchase error: " + error);
						// fail logic!
						UpdateLoaderText(error);
						UpdateLoaderTimer(DateTime.UtcNow, false);
					}

					_tryingToBuyItem = false;

				}
			);
			// True means the purchase request was sent, not that it succeeded.
			return true;
		}
	}
}
