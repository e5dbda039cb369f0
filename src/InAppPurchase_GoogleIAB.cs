using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Prime31;

/// <summary>
/// Google Play store behind InAppManager, over the Prime31 GoogleIAB plug-in. Payments are possible
/// once the store reports billing as supported. Product data comes from an inventory query for the
/// balconomy's in-app ids. Gems are consumables: a bought product is consumed and only then reported
/// as a successful purchase; a refused purchase ends as a cancel (the player backed out) or a
/// failure. A restore reports what the inventory still holds unconsumed.
/// </summary>
public class InAppPurchase_GoogleIAB : InAppPurchaseInterface
{
    /// <summary>
    /// The store's licence key of the game's listing, given to the plug-in at start.
    /// </summary>
    private const string STORE_PUBLIC_KEY = "";

    /// <summary>
    /// Store answers meaning the player cancelled: the billing result USER_CANCELED and the
    /// helper's own "user cancelled" code.
    /// </summary>
    private const int RESPONSE_USER_CANCELED = 1;
    private const int RESPONSE_HELPER_USER_CANCELLED = -1005;
    /// <summary>
    /// Store answer meaning the product is already bought and not yet consumed.
    /// </summary>
    private const int RESPONSE_ITEM_ALREADY_OWNED = 7;

    private bool _bBillingSupported = false;
    private bool _bRestoring = false;
    private string[] _productIds = new string[0];
    private string _purchasingProductId;

    /// <summary>
    /// Products bought and not yet consumed, by product id.
    /// </summary>
    private Dictionary<string, GooglePurchase> _unconsumedPurchases = new Dictionary<string, GooglePurchase>();

    /// <summary>
    /// Products a restore has already reported, whose consumption is not reported again.
    /// </summary>
    private HashSet<string> _restoredProductIds = new HashSet<string>();

    public override void Initialize()
    {
        InitializeStore();
    }

    public override void InitializeStore()
    {
        GoogleIAB.init(STORE_PUBLIC_KEY);
    }

    public override bool canMakePayments()
    {
        return _bBillingSupported;
    }

    /// <summary>
    /// Google billing is part of the platform, so the store needs nothing installed; when payments
    /// are off, starting the store again is the remedy.
    /// </summary>
    public override bool IsIAPModuleInstalled()
    {
        return true;
    }

    public override void requestProductData(string[] productIdentifiers)
    {
        _productIds = productIdentifiers;
        GoogleIAB.queryInventory(productIdentifiers);
    }

    public override void purchaseProduct(string productIdentifier, int quantity)
    {
        if (!_bBillingSupported)
        {
            purchaseFailed("Billing is not supported");
            return;
        }

        // A product still held from an earlier purchase is consumed first; its consumption
        // reports the purchase.
        GooglePurchase heldPurchase;
        if (_unconsumedPurchases.TryGetValue(productIdentifier, out heldPurchase))
        {
            GoogleIAB.consumeProduct(productIdentifier);
            return;
        }

        _purchasingProductId = productIdentifier;
        GoogleIAB.purchaseProduct(productIdentifier);
    }

    public override void restoreCompletedTransactions()
    {
        _bRestoring = true;
        GoogleIAB.queryInventory(_productIds);
    }

    public override bool HasAnUnfinishedTransactionForProduct(string productIdentifier)
    {
        return _unconsumedPurchases.ContainsKey(productIdentifier);
    }

    public override void RegisterToCallbacks()
    {
        GoogleIABManager.billingSupportedEvent += OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
        GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
    }

    public override void UnregisterToCallbacks()
    {
        GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
        GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;
    }

    private void OnBillingSupported()
    {
        _bBillingSupported = true;
    }

    private void OnBillingNotSupported(string error)
    {
        _bBillingSupported = false;
    }

    private void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        List<IAPProduct> products = new List<IAPProduct>();
        foreach (GoogleSkuInfo sku in skus)
        {
            IAPProduct product = new IAPProduct(sku.productId, sku.price);
            product.unformattedPrice = (sku.priceAmountMicros / 1000000.0).ToString(CultureInfo.InvariantCulture);
            product.currencyCode = sku.priceCurrencyCode;
            products.Add(product);
        }
        SetProductList(products);

        _unconsumedPurchases.Clear();
        foreach (GooglePurchase purchase in purchases)
        {
            if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
            {
                _unconsumedPurchases[purchase.productId] = purchase;
            }
        }

        if (_bRestoring)
        {
            _bRestoring = false;
            // Restored products are reported while InAppManager still counts them as restored,
            // then consumed.
            foreach (GooglePurchase purchase in new List<GooglePurchase>(_unconsumedPurchases.Values))
            {
                purchaseSuccessful(purchase.productId, GetReceipt(purchase));
                _restoredProductIds.Add(purchase.productId);
                GoogleIAB.consumeProduct(purchase.productId);
            }
            restoreTransactionsFinished();
        }
    }

    private void OnQueryInventoryFailed(string error)
    {
        if (_bRestoring)
        {
            _bRestoring = false;
            restoreTransactionsFailed(error);
            return;
        }

        requestProductDataFailedEvent(error);
    }

    /// <summary>
    /// A bought product is consumed before it counts; a purchase the store has not settled as
    /// bought (cancelled, refunded) is no purchase.
    /// </summary>
    private void OnPurchaseSucceeded(GooglePurchase purchase)
    {
        if (purchase.purchaseState != GooglePurchase.GooglePurchaseState.Purchased)
        {
            purchaseCancelled("Purchase not settled: " + purchase.purchaseState);
            return;
        }

        _unconsumedPurchases[purchase.productId] = purchase;
        GoogleIAB.consumeProduct(purchase.productId);
    }

    /// <summary>
    /// A product the player already owns unconsumed was paid for: consuming it completes the
    /// purchase.
    /// </summary>
    private void OnPurchaseFailed(string error, int response)
    {
        if (response == RESPONSE_ITEM_ALREADY_OWNED && !string.IsNullOrEmpty(_purchasingProductId))
        {
            GoogleIAB.consumeProduct(_purchasingProductId);
        }
        else if (response == RESPONSE_USER_CANCELED || response == RESPONSE_HELPER_USER_CANCELLED)
        {
            purchaseCancelled(error);
        }
        else
        {
            purchaseFailed(error);
        }
    }

    private void OnConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        _unconsumedPurchases.Remove(purchase.productId);
        if (_restoredProductIds.Remove(purchase.productId))
        {
            return;
        }
        purchaseSuccessful(purchase.productId, GetReceipt(purchase));
    }

    private void OnConsumePurchaseFailed(string error)
    {
        // A restored product was reported already; otherwise the purchase has not gone through.
        if (_restoredProductIds.Count > 0)
        {
            _restoredProductIds.Clear();
            return;
        }
        purchaseFailed(error);
    }

    /// <summary>
    /// The purchase's signed data, base64-encoded, as the transaction receipt.
    /// </summary>
    private static string GetReceipt(GooglePurchase purchase)
    {
        if (string.IsNullOrEmpty(purchase.originalJson))
        {
            return string.Empty;
        }
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(purchase.originalJson));
    }
}
