// Stand-in for the Prime31 Google in-app billing plug-in's GoogleSkuInfo, so the game's code runs here.

namespace Prime31
{
    /// <summary>A product's store details: id, title, shown price, and the amount in micros with its currency code.</summary>
    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
        public string price;
        public long priceAmountMicros;
        public string priceCurrencyCode;
    }
}
