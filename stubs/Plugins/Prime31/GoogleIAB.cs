// Stand-in for the Prime31 Google in-app billing plug-in's GoogleIAB, so the game's code runs here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Prime31
{
    /// <summary>
    /// Google Play billing that answers unpaid. The store knows no product: queryInventory finds no
    /// product details and nothing owned, and every purchase fails as cancelled by the user
    /// (response 1). Only a test's own call to TestOnlyMakePurchasable puts a product on sale; buying
    /// it then succeeds and owns it until consumeProduct. Results come back through GoogleIABManager's
    /// events before each call returns.
    /// </summary>
    public static class GoogleIAB
    {
        private const int ResponseUserCanceled = 1;
        private const int ResponseError = 6;
        private const int ResponseItemAlreadyOwned = 7;

        private static bool _initialized;
        private static int _orderCount;
        private static readonly Dictionary<string, GoogleSkuInfo> _onSale = new Dictionary<string, GoogleSkuInfo>();
        private static readonly Dictionary<string, GooglePurchase> _owned = new Dictionary<string, GooglePurchase>();

        /// <summary>Connects to billing; reports billingSupportedEvent.</summary>
        public static void init(string publicKey)
        {
            _initialized = true;
            GoogleIABManager.BillingSupported();
        }

        public static void unbindService()
        {
            _initialized = false;
        }

        /// <summary>Reports the products owned and the details of the requested skus that are on sale.</summary>
        public static void queryInventory(string[] skus)
        {
            if (!_initialized)
            {
                GoogleIABManager.QueryInventoryFailed("billing is not initialized");
                return;
            }
            List<GooglePurchase> purchases = new List<GooglePurchase>(_owned.Values);
            List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
            {
                GoogleSkuInfo info;
                if (_onSale.TryGetValue(sku, out info))
                {
                    skuInfos.Add(info);
                }
            }
            GoogleIABManager.QueryInventorySucceeded(purchases, skuInfos);
        }

        public static void purchaseProduct(string sku)
        {
            purchaseProduct(sku, string.Empty);
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            if (!_initialized)
            {
                GoogleIABManager.PurchaseFailed("billing is not initialized", ResponseError);
                return;
            }
            if (_owned.ContainsKey(sku))
            {
                GoogleIABManager.PurchaseFailed("item already owned: " + sku, ResponseItemAlreadyOwned);
                return;
            }
            if (!_onSale.ContainsKey(sku))
            {
                GoogleIABManager.PurchaseFailed("user canceled: " + sku + " was not paid for", ResponseUserCanceled);
                return;
            }
            _orderCount++;
            GooglePurchase purchase = new GooglePurchase();
            purchase.orderId = "GPA.stand-in-" + _orderCount.ToString(CultureInfo.InvariantCulture);
            purchase.productId = sku;
            purchase.developerPayload = developerPayload;
            purchase.purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            purchase.purchaseState = GooglePurchase.GooglePurchaseState.Purchased;
            purchase.purchaseToken = Guid.NewGuid().ToString("N");
            purchase.signature = string.Empty;
            Dictionary<string, object> json = new Dictionary<string, object>();
            json["orderId"] = purchase.orderId;
            json["productId"] = purchase.productId;
            json["purchaseTime"] = purchase.purchaseTime;
            json["purchaseState"] = 0;
            json["developerPayload"] = purchase.developerPayload;
            json["purchaseToken"] = purchase.purchaseToken;
            purchase.originalJson = JsonSerializer.Serialize(json);
            _owned.Add(sku, purchase);
            GoogleIABManager.PurchaseSucceeded(purchase);
        }

        /// <summary>Uses up an owned product so it can be bought again.</summary>
        public static void consumeProduct(string sku)
        {
            GooglePurchase purchase;
            if (!_initialized || !_owned.TryGetValue(sku, out purchase))
            {
                GoogleIABManager.ConsumePurchaseFailed("item not owned: " + sku);
                return;
            }
            _owned.Remove(sku);
            GoogleIABManager.ConsumePurchaseSucceeded(purchase);
        }

        /// <summary>
        /// For tests only: puts sku on sale at price (as shown, e.g. "1,99 zł"), priceAmountMicros
        /// (the amount times a million) in priceCurrencyCode. The game's code never calls this.
        /// </summary>
        public static void TestOnlyMakePurchasable(string sku, string price, long priceAmountMicros, string priceCurrencyCode)
        {
            GoogleSkuInfo info = new GoogleSkuInfo();
            info.productId = sku;
            info.title = sku;
            info.price = price;
            info.priceAmountMicros = priceAmountMicros;
            info.priceCurrencyCode = priceCurrencyCode;
            _onSale[sku] = info;
        }

        /// <summary>For tests only: back to unpaid, with nothing on sale and nothing owned.</summary>
        public static void TestOnlyReset()
        {
            _onSale.Clear();
            _owned.Clear();
        }
    }
}
