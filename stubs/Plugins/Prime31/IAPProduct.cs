// Stand-in for the Prime31 IAP plug-in's IAPProduct, so the game's code runs here.

namespace Prime31
{
    /// <summary>A store product: id, display price, and the price as a number with its currency code.</summary>
    public class IAPProduct
    {
        public string productId;
        public string price;
        public string unformattedPrice;
        public string currencyCode;

        public IAPProduct(string productId, string price)
        {
            this.productId = productId;
            this.price = price;
        }
    }
}
