/*
 * Wraps in-app billing behind a base class whose store-specific subclasses report purchase and
 * restore results as events. InAppManager creates one implementation, wires its restore and
 * product-data events at construction and its purchase event during init, and forwards the results
 * to its own listeners. Each purchase result pushes the profile through DataManager before
 * listeners hear of it. A restore raises the Restoring flag until the implementation reports the
 * outcome. Product identifiers are requested again whenever the balconomy data changes, and
 * InAppPurchase_Debug answers purchases and restores itself after a random frame delay with
 * randomly chosen outcomes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

#region Billing

public class InAppPurchaseInterface
{
    /// <summary>
    /// Outcomes carried in InAppPurchaseDesc; within this base class only SUCCESFULL comes with a
    /// product id, and every other state is raised with a null id.
    /// </summary>
    public enum InAppPurchaseStateEnum
    {
        FAILED, CANCELED, SUCCESFULL,
        NOT_AUTHORIZED_SERWER,
        NOT_AUTHORIZED_LOCAL,
        NOT_AUTHORIZED_RECEIPT,
        NOT_AUTHORIZED_TRANSACTION,
        NOT_AUTHORIZED_SERVER_VALIDATION_ERROR,
    }

    public class InAppPurchaseDesc
    {
        /// <summary>
        /// The receipt defaults to null; only purchaseSuccessful passes one, and the debug class
        /// passes an empty string there.
        /// </summary>
        public InAppPurchaseDesc(string UID, InAppPurchaseStateEnum state, string receipt = null)
        {
            InAppPurchaseID = UID;
            InAppPurchaseState = state;
            Base64EncodedTransactionReceipt = receipt;
        }

        public string InAppPurchaseID { get; private set; }
        public string Base64EncodedTransactionReceipt { get; private set; }
        public InAppPurchaseStateEnum InAppPurchaseState { get; private set; }
    }

    public delegate void InAppPurchaseHandler(InAppPurchaseDesc inAppPurchaseDesc);
    /// <summary>
    /// Events start with an empty delegate, so raising them needs no null check even before anyone
    /// subscribes.
    /// </summary>
    public event InAppPurchaseHandler OnInAppPurchase = delegate { };

    public delegate void InAppRestoreHandler(bool result);
    public event InAppRestoreHandler OnInAppRestore = delegate { };

    public delegate void RequestProductDataFailedHandler(string result);
    public event RequestProductDataFailedHandler OnRequestProductDataFailed = delegate { };

    public List<IAPProduct> Products { get; protected set; }

    public virtual void Initialize() { }
    public virtual bool canMakePayments() { return true; }
    public virtual void requestProductData(string[] productIdentifiers) { }
    protected virtual void requestProductDataFailedEvent(string result) { OnRequestProductDataFailed(result); }

    #region Virtual API

    public virtual void InitializeStore() { }

    public virtual void purchaseProduct(string productIdentifier, int quantity) { }
    public virtual void restoreCompletedTransactions() { }

    public virtual void RegisterToCallbacks() { }
    public virtual void UnregisterToCallbacks() { }

    #endregion

    /// <summary>
    /// Replaces the list rather than merging into it, so products from an earlier request are
    /// dropped.
    /// </summary>
    protected virtual void SetProductList(List<IAPProduct> productList)
    {
        Products = productList;
    }

    protected virtual void purchaseFailed(string error)
    {
        OnInAppPurchase(new InAppPurchaseDesc(null, InAppPurchaseStateEnum.FAILED));
    }
    protected virtual void purchaseCancelled(string error)
    {
        OnInAppPurchase(new InAppPurchaseDesc(null, InAppPurchaseStateEnum.CANCELED));
    }
    protected virtual void purchaseSuccessful(string productID, string transactionReceipt)
    {
        OnInAppPurchase(new InAppPurchaseDesc(productID, InAppPurchaseStateEnum.SUCCESFULL, transactionReceipt));
    }

    /// <summary>
    /// Maps a validation error string to a state by comparing it with enum names turned into text.
    /// Any string matching none of the four, including null, becomes NOT_AUTHORIZED_RECEIPT. For
    /// example, the name of RECEIPT_NOT_VALID gives NOT_AUTHORIZED_SERWER.
    /// </summary>
    protected virtual void purchaseNotAuthorized(string error)
    {
        if (error == BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_NOT_VALID_LOCAL.ToString())
        {
            OnInAppPurchase(new InAppPurchaseDesc(null, InAppPurchaseStateEnum.NOT_AUTHORIZED_LOCAL));
        }
        else if (error == BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_NOT_VALID.ToString())
        {
            OnInAppPurchase(new InAppPurchaseDesc(null, InAppPurchaseStateEnum.NOT_AUTHORIZED_SERWER));
        }
        else if (error == BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_TRANSCATION_ERROR.ToString())
        {
            OnInAppPurchase(new InAppPurchaseDesc(null, InAppPurchaseStateEnum.NOT_AUTHORIZED_TRANSACTION));
        }
        else if (error == BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_VALIDATION_ERROR.ToString())
        {
            OnInAppPurchase(new InAppPurchaseDesc(null, InAppPurchaseStateEnum.NOT_AUTHORIZED_SERVER_VALIDATION_ERROR));
        }
        else
        {
            OnInAppPurchase(new InAppPurchaseDesc(null, InAppPurchaseStateEnum.NOT_AUTHORIZED_RECEIPT));
        }
    }

    /// <summary>
    /// Restore results collapse to a bool, and the error text is not passed on.
    /// </summary>
    protected virtual void restoreTransactionsFailed(string error)
    {
        OnInAppRestore(false);
    }

    protected virtual void restoreTransactionsFinished()
    {
        OnInAppRestore(true);
    }

    /// <summary>
    /// The defaults report no pending transaction and no installed module; subclasses override
    /// them.
    /// </summary>
    public virtual bool HasAnUnfinishedTransactionForProduct(string productIdentifier) { return false; }
    public virtual void CancelUnfinishedTransactionForProduct(string productIdentifier) { }

    public virtual bool IsIAPModuleInstalled() { return false; }
    public virtual void TryToInstallIAPModule() { }
}

public class InAppManager : BaseSingletonObject
{
    public delegate void InAppRestoreHandler(bool status);
    public event InAppRestoreHandler OnInAppRestore = delegate { };
    public event InAppPurchaseInterface.InAppPurchaseHandler OnInAppPurchase = delegate { };

    /// <summary>
    /// Created once in the constructor and cleared only in the finalizer.
    /// </summary>
    private InAppPurchaseInterface _purchaseImplementation;

    /// <summary>
    /// The restore and product-data-failed handlers are attached here, but the purchase handler
    /// waits for InitInternal, so purchases reported before init do not reach
    /// OnImplementationInAppPurchase.
    /// </summary>
    public InAppManager()
    {
        _purchaseImplementation = new InAppPurchase_GoogleIAB();

        _purchaseImplementation.RegisterToCallbacks();

        _purchaseImplementation.OnInAppRestore += OnInAppRestoreEvent;
        _purchaseImplementation.OnRequestProductDataFailed += OnRequestProductDataFailed;
    }

    public InAppPurchaseInterface PurchaseInterface { get { return _purchaseImplementation; } }

    /// <summary>
    /// True from RestorePurchases until the implementation reports the restore outcome; purchase
    /// results raised in between are seen with it set.
    /// </summary>
    public bool Restoring { get; private set; }

    /// <summary>
    /// Detaches what the constructor attached; the purchase handler is detached in DeinitInternal
    /// instead.
    /// </summary>
    ~InAppManager()
    {
        _purchaseImplementation.OnInAppRestore -= OnInAppRestoreEvent;
        _purchaseImplementation.OnRequestProductDataFailed -= OnRequestProductDataFailed;

        _purchaseImplementation.UnregisterToCallbacks();
        _purchaseImplementation = null;
    }

    protected override void InitInternal()
    {
        base.InitInternal();

        Restoring = false;

        _purchaseImplementation.Initialize();

        // Each data change triggers RequestProductData, so the store list is refreshed with the
        // current identifiers.
        Singleton.DataManager.BalconomyManager.OnBalconomyDataChange += RequestProductData;

        _purchaseImplementation.OnInAppPurchase += OnImplementationInAppPurchase;
    }

    protected override void DeinitInternal()
    {
        if (Singleton.IsValid)
        {
            Singleton.DataManager.BalconomyManager.OnBalconomyDataChange -= RequestProductData;
        }

        _purchaseImplementation.OnInAppPurchase -= OnImplementationInAppPurchase;

        base.DeinitInternal();
    }

    private void OnRequestProductDataFailed(string result)
    {
    }

    /// <summary>
    /// Collects the InAppID of every in-app price entry from the viewer and sends them to the
    /// implementation as one array; with no entries an empty array is still sent.
    /// </summary>
    public void RequestProductData(DataManager.BalconomyDataManager.BalconomyData balconomy)
    {
        List<string> inAppIDs = new List<string>();
        foreach (var priceData in Singleton.DataManager.BalconomyManager.Viewer.GetAllInAppsFromBalconomy())
        {
            inAppIDs.Add(priceData.InAppID);
        }

        _purchaseImplementation.requestProductData(inAppIDs.ToArray());
    }

    /// <summary>
    /// The flag is set before the call, so results reported during or after it see Restoring as
    /// true.
    /// </summary>
    public void RestorePurchases()
    {
        Restoring = true;
        PurchaseInterface.restoreCompletedTransactions();
    }

    /// <summary>
    /// Listeners are notified before the flag clears, so they still see Restoring as true.
    /// </summary>
    void OnInAppRestoreEvent(bool result)
    {
        OnInAppRestore(result);
        Restoring = false;
    }

    /// <summary>
    /// Every state, not just success, pushes the profile before listeners are told; a success first
    /// runs the BI and permanent-purchase steps on the product id.
    /// </summary>
    private void OnImplementationInAppPurchase(InAppPurchaseInterface.InAppPurchaseDesc inAppPurchaseDesc)
    {
        if (inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.SUCCESFULL)
        {
            InAppBILogic(inAppPurchaseDesc.InAppPurchaseID);
            PernamentInAppLogic(inAppPurchaseDesc.InAppPurchaseID);
        }

        Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();

        OnInAppPurchase(inAppPurchaseDesc);
    }

    /// <summary>
    /// Returns at once while a restore is running.
    /// </summary>
    private void InAppBILogic(string uid)
    {
        if (Restoring)
        {
            return;
        }
    }

    /// <returns>Store price for product. Empty if no product list is loaded, constant otherwise if not found.</returns>
    public string GetInAppFormattedPrice(PriceBonusData pbd)
    {
        // For example, an in-app entry whose InAppID matches a loaded product returns that
        // product's store price text, while the same entry with no match, or an entry that is not
        // an in-app price, gets the PRICEBTN1 text.
        if (Singleton.DataViewer.EconomyData.IsThisInAppPriceData(pbd))
        {
            if (_purchaseImplementation.Products == null)
            {
                return string.Empty;
            }

            foreach (IAPProduct product in _purchaseImplementation.Products)
            {
                if (product.productId == pbd.InAppID)
                {
                    return product.price;
                }
            }
        }

        return Singleton.TextManager.GetText("PRICEBTN1");
    }
    /// <summary>
    /// A null entry is ignored; otherwise the entry's Name, not its InAppID, is passed on.
    /// </summary>
    public void PernamentInAppLogic(PriceBonusData pbd)
    {
        if (pbd == null)
        {
            return;
        }

        PernamentInAppLogic(pbd.Name);
    }

    public void PernamentInAppLogic(string inAppUID)
    {
    }

    /// <summary>
    /// Null entries and empty InAppIDs answer false without asking the implementation.
    /// </summary>
    public bool HasAnUnfinishedTransactionForProduct(PriceBonusData pbd)
    {
        if (pbd == null)
        {
            return false;
        }

        if (String.IsNullOrEmpty(pbd.InAppID))
        {
            return false;
        }

        return _purchaseImplementation.HasAnUnfinishedTransactionForProduct(pbd.InAppID);
    }

}

/// <summary>
/// Answers without a store: prices are fixed text, and purchases and restores resolve on coroutines
/// started on Singleton.Instance.
/// </summary>
public class InAppPurchase_Debug : InAppPurchaseInterface
{
    public InAppPurchase_Debug()
    {
    }

    /// <summary>
    /// Starts with an empty list, so price lookups find no product, and give the PRICEBTN1 text,
    /// until requestProductData runs.
    /// </summary>
    public override void Initialize()
    {
        Products = new List<IAPProduct>();
    }

    public override bool canMakePayments()
    {
        return true;
    }

    public override void purchaseProduct(string productIdentifier, int quantity)
    {
        Singleton.Instance.StartCoroutine(PurchaseResponseDelayCoroutine(productIdentifier));
    }

    /// <summary>
    /// Waits a drawn number of frames, one WaitForEndOfFrame per count, and then draws another
    /// number to pick the outcome.
    /// </summary>
    public IEnumerator PurchaseResponseDelayCoroutine(string productIdentifier)
    {
        int framesDelay = MathUtils.Random.Range(3, 90);

        while (framesDelay > 0)
        {
            framesDelay--;

            yield return new WaitForEndOfFrame();
        }

        // response Purchase
        StoreKitTransaction transaction = new StoreKitTransaction();
        transaction.productIdentifier = productIdentifier;

        // Bands on the drawn number: below 70 is success and 70 to 74 is cancelled. Then come
        // five-wide bands for the server, local and transaction codes, 90 to 94 for RECEIPT_ERROR,
        // and the rest fail. For example, 87 falls in the transaction band and yields
        // NOT_AUTHORIZED_TRANSACTION.
        int random = MathUtils.Random.Range(0, 100);

        if (random < 70)
        {
            // post purchase validation
            Usefull.Request.PostDebugInAppPurchase(transaction.productIdentifier, null, null);

            purchaseSuccessful(transaction.productIdentifier, string.Empty);
        }
        else if (random < 75)
        {
            purchaseCancelled("Random generated error - cancelled");
        }
        else if (random < 80)
        {
            purchaseNotAuthorized(BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_NOT_VALID.ToString());
        }
        else if (random < 85)
        {
            purchaseNotAuthorized(BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_NOT_VALID_LOCAL.ToString());
        }
        else if (random < 90)
        {
            purchaseNotAuthorized(BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_TRANSCATION_ERROR.ToString());
        }
        else if (random < 95)
        {
            // RECEIPT_ERROR is not one of the four names purchaseNotAuthorized compares, so unless
            // it shares a value with one of them this ends as NOT_AUTHORIZED_RECEIPT.
            purchaseNotAuthorized(BIManager.RECEIPT_VALIDATION_BAEVENT.RECEIPT_ERROR.ToString());
        }
        else
        {
            purchaseFailed("Random generated error - failed");
        }
    }

    /// <summary>
    /// Builds one product per identifier with the same fixed price and replaces the stored list.
    /// </summary>
    public override void requestProductData(string[] productIdentifiers)
    {
        List<IAPProduct> products = new List<IAPProduct>();

        foreach (string pId in productIdentifiers)
        {
            products.Add(new IAPProduct(pId, GetProductPrice(pId)));
        }

        SetProductList(products);
    }

    public override void restoreCompletedTransactions()
    {
        Singleton.Instance.StartCoroutine(RestoreResponseDelayCoroutine());
    }

    public IEnumerator RestoreResponseDelayCoroutine()
    {
        int framesDelay = MathUtils.Random.Range(3, 90);

        while (framesDelay > 0)
        {
            framesDelay--;

            yield return new WaitForEndOfFrame();
        }

        // Below 80, five fixed ids are each raised as a successful purchase before the finished
        // event, so InAppManager sees them while Restoring is still true; otherwise the restore
        // fails.
        int random = MathUtils.Random.Range(0, 100);
        if (random < 80)
        {
            string[] idsToRestore = {"ReviveInstant", "XPUltimate", "removeAds_A", "removeAds_B", "removeAds_C" };

            for (int i = 0; i < idsToRestore.Length; i++)
                purchaseSuccessful(idsToRestore[i], string.Empty);

            restoreTransactionsFinished();
        }
        else
        {
            restoreTransactionsFailed("Magic Error");
        }
    }

    /// <summary>
    /// Ignores the id, so every product gets the same price string.
    /// </summary>
    private string GetProductPrice(string productUID)
    {
        return "1.99 PLN";
    }

    public override bool IsIAPModuleInstalled()
    {
        return true;
    }
}

#endregion // Billing
