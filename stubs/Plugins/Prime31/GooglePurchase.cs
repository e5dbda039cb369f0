// Stand-in for the Prime31 Google in-app billing plug-in's GooglePurchase, so the game's code runs here.

namespace Prime31
{
    /// <summary>A product bought: the order, the product, when, its state, and the purchase's own JSON and signature.</summary>
    public class GooglePurchase
    {
        public string orderId;
        public string productId;
        public string developerPayload;
        public long purchaseTime;
        public GooglePurchaseState purchaseState;
        public string purchaseToken;
        public string originalJson;
        public string signature;

        public enum GooglePurchaseState
        {
            Purchased,
            Canceled,
            Refunded,
        }
    }
}
