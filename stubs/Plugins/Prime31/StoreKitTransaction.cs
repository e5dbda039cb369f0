// Stand-in for the Prime31 StoreKit plug-in's StoreKitTransaction, so the game's code runs here.

namespace Prime31
{
    /// <summary>A store transaction: the product bought.</summary>
    public class StoreKitTransaction
    {
        public string productIdentifier;
    }
}
