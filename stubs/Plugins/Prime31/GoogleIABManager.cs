// Stand-in for the Prime31 Google in-app billing plug-in's GoogleIABManager, so the game's code runs here.
using System;
using System.Collections.Generic;

namespace Prime31
{
    /// <summary>The results of GoogleIAB calls, raised before the call returns.</summary>
    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        /// <summary>
        /// Nothing in this stub raises this event, and init always reports billingSupportedEvent.
        /// The real plug-in raises it when the device's billing service is unavailable.
        /// </summary>
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        /// <summary>The error text and the billing response code (1: cancelled by the user, 7: already owned, 6: error).</summary>
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported()
        {
            if (billingSupportedEvent != null) billingSupportedEvent();
        }

        internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
        {
            if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
        }

        internal static void QueryInventoryFailed(string error)
        {
            if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error);
        }

        internal static void PurchaseSucceeded(GooglePurchase purchase)
        {
            if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
        }

        internal static void PurchaseFailed(string error, int response)
        {
            if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
        }

        internal static void ConsumePurchaseSucceeded(GooglePurchase purchase)
        {
            if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
        }

        internal static void ConsumePurchaseFailed(string error)
        {
            if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
        }
    }
}
