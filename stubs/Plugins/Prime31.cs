// Stands in for the Prime31 IAP combo plug-in (Google Play / App Store billing). Billing stays
// unpaid: product data is listed with a placeholder price, every purchase is declined and nothing
// is restored. Only a test may set TestOnlyNextPurchaseSucceeds to let the next purchase through.
// As on a device, the purchase result arrives on a later frame, not inside the purchase call.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class IAPProduct
    {
        public string productId;
        public string title;
        public string price;

        public override string ToString()
        {
            return "<IAPProduct> productId: " + productId + ", title: " + title + ", price: " + price;
        }
    }

    public class GooglePurchase
    {
        public string productId;
        public string orderId;
        public string purchaseToken;
        public string originalJson;
        public string signature;
    }

    public class GoogleIABManager
    {
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;

        internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
        {
            if (consumePurchaseSucceededEvent != null)
            {
                consumePurchaseSucceededEvent(purchase);
            }
        }
    }

    public class IAP
    {
        public const string PlaceholderPrice = "$0.99";

        // Test-only: the next purchase succeeds (and is "consumed") instead of being declined.
        public static bool TestOnlyNextPurchaseSucceeds;

        private static bool _initialised;

        public static void init(string androidPublicKey)
        {
            _initialised = true;
            Console.WriteLine("Prime31 IAP: init (billing unavailable, nothing is charged)");
        }

        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            List<IAPProduct> products = null;
            if (_initialised && androidSkus != null)
            {
                products = new List<IAPProduct>();
                foreach (string sku in androidSkus)
                {
                    products.Add(new IAPProduct { productId = sku, title = sku, price = PlaceholderPrice });
                }
            }
            if (completionHandler != null)
            {
                completionHandler(products);
            }
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            bool paid = TestOnlyNextPurchaseSucceeds;
            TestOnlyNextPurchaseSucceeds = false;
            new GameObject("Prime31 Purchase").AddComponent<PurchaseResult>().Report = () => Complete(productId, paid, completionHandler);
        }

        private static void Complete(string productId, bool paid, Action<bool, string> completionHandler)
        {
            if (!paid)
            {
                Console.WriteLine("Prime31 IAP: purchase of " + productId + " declined (unpaid)");
                if (completionHandler != null)
                {
                    completionHandler(false, "Billing unavailable: no payment was made");
                }
                return;
            }
            string orderId = "test." + Guid.NewGuid().ToString("N");
            string token = Guid.NewGuid().ToString("N");
            GooglePurchase purchase = new GooglePurchase
            {
                productId = productId,
                orderId = orderId,
                purchaseToken = token,
                originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + productId
                    + "\",\"purchaseState\":0,\"purchaseToken\":\"" + token + "\"}",
                signature = ""
            };
            GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
            if (completionHandler != null)
            {
                completionHandler(true, null);
            }
        }

        public static void restoreCompletedTransactions(Action<string> completionHandler)
        {
            // Nothing was ever bought, so no product id is reported.
            Console.WriteLine("Prime31 IAP: restore found no purchases");
        }
    }

    /// <summary>Runs a purchase result on the frame after the purchase call, then goes.</summary>
    public class PurchaseResult : MonoBehaviour
    {
        public Action Report;

        private void Update()
        {
            Action report = Report;
            Report = null;
            Destroy(gameObject);
            if (report != null)
            {
                report();
            }
        }
    }

    public static class Utils
    {
        public static void logObject(object obj)
        {
            IEnumerable items = obj as IEnumerable;
            if (items == null || obj is string)
            {
                Console.WriteLine(obj);
                return;
            }
            foreach (object item in items)
            {
                Console.WriteLine(item);
            }
        }
    }
}
