/*
 * Runs purchases paid in in-game currencies (ruby, gold, mana) and purchases made through the app
 * store, and reports each outcome through OnBuyOperationComplete with the item's UID. A store
 * purchase goes from IDecideToBuyThisPreciousInApp through BuyInAppInternal, which admits one
 * request at a time, to TryToBuyInApp. TryToBuyInApp shows a blocking curtain, subscribes a
 * one-shot handler to the InAppManager purchase event, and starts the store request once a server
 * health check passes. HandleStoreKitResponse grants the goods on success, or shows messages and
 * retry questions on failure, and reports through CallOnBuyOperationComplete. During a game
 * restart that report is held back, and Update delivers it once a suitable scene has fully loaded.
 * A currency purchase checks funds, spends, grants, raises the event and logs it in one
 * synchronous call.
 */
using static DataManager.CastleDataManager.CastleData;
 
public class ShoppingMall : BaseSingletonObject
{
    /// <summary>
    /// Receives whether the purchase succeeded and the UID of the PriceBonusData involved; in-app
    /// and currency purchases both report through it.
    /// </summary>
    public delegate void BuyOperationCompleteDelegate(bool success, string inAppUID);

    /// <summary>
    /// Starts with an empty handler, so the code can invoke it directly with no null check even
    /// when nothing has subscribed.
    /// </summary>
    public event BuyOperationCompleteDelegate OnBuyOperationComplete = (a, b) => { };

    /// <summary>
    /// Set by BuyInAppInternal and cleared by CallOnBuyOperationComplete, at the end of
    /// HandleStoreKitResponse and in DeinitInternal; while it is true, further in-app requests are
    /// dropped.
    /// </summary>
    private bool _isBuyOperationInProgress = false;
    public bool DidYouBuySomethingFromInnAppTab;

    /// <summary>
    /// A non-null value means a completion arrived while the game was restarting, and Update still
    /// has to raise OnBuyOperationComplete for it.
    /// </summary>
    private InAppParameter _delayInAppParameter = null;
    /// <summary>
    /// The success flag that goes with _delayInAppParameter; only one pending pair is kept, so a
    /// second deferred result overwrites the first.
    /// </summary>
    private bool _delayInAppResult = false;

    //-------------------------------------------------------------
    private class InAppParameter
    {
        /// <summary>
        /// The type decides which items RedeemThisItemBecauseWeChargedUser grants and which scene
        /// Update waits for before it delivers a deferred result.
        /// </summary>
        public enum InAppType
        {
            GEMS,
            BUNDLE
        }

        public PriceBonusData priceBonusData;
        public InAppType type;
    }


    //-------------------------------------------------------------
    // User wants to buy this item by real money
    //-------------------------------------------------------------
    public void IDecideToBuyThisPreciousInApp(PriceBonusData inAppPBD)
    {
        // For any PBDType other than gems or bundle, neither switch case runs, so the fields keep
        // their defaults (null data, and GEMS as the first enum value), and the object is still
        // passed on.
        var parameter = new InAppParameter();
        switch (inAppPBD.PriceBonusDataType)
        {
            case PriceBonusData.PBDType.PBD_GEMS:
                parameter.priceBonusData = inAppPBD;
                parameter.type = InAppParameter.InAppType.GEMS;
                break;
            case PriceBonusData.PBDType.PBD_BUNDLE:
                parameter.priceBonusData = inAppPBD;
                parameter.type = InAppParameter.InAppType.BUNDLE;
                break;
            default:
                break;
        }

        // Goes through the singleton instance, so the in-progress guard checked is that instance's
        // flag.
        Singleton.ShoppingMall.BuyInAppInternal(parameter);
    }

    //-------------------------------------------------------------
    // for the gems purchase
    //-------------------------------------------------------------
    private void IDecideToBuyThisPreciousGemsInternal(PriceBonusData inAppPBD)
    {
        // With no store product id there is nothing to buy, so the method returns before it
        // contacts the server.
        if (string.IsNullOrEmpty(inAppPBD.InAppID))
            return;

        // Checks payment availability again at the moment of purchase, after TryToBuyInApp has
        // already checked it once.
        if (!Singleton.InAppManager.PurchaseInterface.canMakePayments())
            return;

        //----//
        ServerRequestComplete serverRequestComplete = delegate (ServerRequest srequest) {
            // The store request for one unit starts only after the health check succeeds. Its
            // result arrives later through InAppManager.OnInAppPurchase, which TryToBuyInApp
            // subscribed to before calling here.
            Singleton.InAppManager.PurchaseInterface.purchaseProduct(inAppPBD.InAppID, 1);
        };

        //----//
        ServerRequestError serverRequestError = delegate (ErrorDataJSON errorData)
        {
            // On a health-check error only a warning is logged; this method raises no purchase
            // event itself.
            DebugUtils.LogWarning("InApp Purchase: server health check error");
        };

        //----//
        Usefull.Request.GetServerHealthCheck(serverRequestComplete, serverRequestError);

    }


    //-------------------------------------------------------------
    private void CallOnBuyOperationComplete(bool result, InAppParameter parameter)
    {
        // The guard is cleared first, so a new purchase can start even when the report below is
        // deferred.
        _isBuyOperationInProgress = false;

        // An invalid singleton, or a start, none or other scene, is treated as a restart in
        // progress, when listeners may already be gone.
        if (!Singleton.IsValid ||
            Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_APPLICATION_START ||
            Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_NONE ||
            Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_OTHER)
        {
            // !! while restarting part of the game all local references are destroyed so we need to back up the IAP parameters
            // !! after the 'Lets Go!' button is pressed OnBuyOperationComplete is called from update cycle
            UnityEngine.Debug.LogWarning("Buy InApp, while game is restarting, saving InApp parameters");
            // The parameter object is kept, not just its UID, because Update needs its type to
            // choose the scene it waits for.
            _delayInAppParameter = parameter;
            _delayInAppResult = result;
            return;
        }
        

        // Listeners get only the success flag and the UID; parameter.priceBonusData must be
        // non-null here.
        OnBuyOperationComplete(result, parameter.priceBonusData.UID);
    }


    //-------------------------------------------------------------
    public void Update()
    {
        // Polled every frame; it does nothing until a deferred result exists and the singletons
        // are valid again.
        if (_delayInAppParameter != null && Singleton.IsValid)
        {
            // restarting part of the game can clean pending IAP operation
            // as a workaround we call OnBuyOperationComplete callback a little bit later than game part restarting is complete
            if (_delayInAppParameter.type == InAppParameter.InAppType.BUNDLE)
            {
                // A bundle result waits for the main scene to finish loading, while a gems result,
                // below, accepts any game scene that is fully loaded.
                if (Singleton.ScenesManager.GetSceneType() == ScenesManager.ESceneType.SCENE_MAIN &&
                    Singleton.ScenesManager.IsCurrentSceneFullyLoaded())
                {
                    UnityEngine.Debug.LogWarning("Buy InApp after soft reset");
                    OnBuyOperationComplete(_delayInAppResult, _delayInAppParameter.priceBonusData.UID);
                    // Cleared right after delivery, so each deferred result is raised once.
                    _delayInAppParameter = null;
                }
            }
            else if (_delayInAppParameter.type == InAppParameter.InAppType.GEMS)
            {
                if (Singleton.ScenesManager.IsCurrentSceneFullyLoaded() && Singleton.ScenesManager.IsAnyGameScene())
                {
                    UnityEngine.Debug.LogWarning("Buy InApp after soft reset");
                    OnBuyOperationComplete(_delayInAppResult, _delayInAppParameter.priceBonusData.UID);
                    _delayInAppParameter = null;
                }
            }
        }
    }

    
    //-------------------------------------------------------------
    // for in APP
    private void BuyInAppInternal(InAppParameter parameter)
    {
        // A request made while another is in progress returns silently, and no
        // OnBuyOperationComplete is raised for it.
        if (_isBuyOperationInProgress)
        {
            return;
        }

        _isBuyOperationInProgress = true;

        TryToBuyInApp(parameter);
    }

    //-------------------------------------------------------------
    // for in App
    private void TryToBuyInApp(InAppParameter parameter)
    {
        // The curtain blocks input until the purchase handler below hides it.
        Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.SHOPPING_MALL_TRY_TO_BUY_IN_APP);

        if (Singleton.InAppManager.PurchaseInterface.canMakePayments())
        {
            // subscribe to the event OnInAppPurchase
            // to see what did happen with out purchase
            InAppPurchaseInterface.InAppPurchaseHandler OnInAppPurchaseEnd = null;
            // The handler is declared first and assigned afterwards, so the lambda can refer to
            // itself when it unsubscribes.
            OnInAppPurchaseEnd = (inAppPurchaseDesc) =>
            {
                // unsubscribe is must be one time event
                Singleton.InAppManager.OnInAppPurchase -= OnInAppPurchaseEnd;

                Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.SHOPPING_MALL_TRY_TO_BUY_IN_APP);

                HandleStoreKitResponse(parameter, inAppPurchaseDesc);
            };

            // The handler is subscribed before the purchase begins, so a response that comes back
            // quickly is not missed.
            Singleton.InAppManager.OnInAppPurchase += OnInAppPurchaseEnd;

            switch (parameter.type)
            {
                case InAppParameter.InAppType.BUNDLE:
                case InAppParameter.InAppType.GEMS:
                    // Bundles and gems take the same store path; they differ only in what
                    // RedeemThisItemBecauseWeChargedUser grants afterwards.
                    IDecideToBuyThisPreciousGemsInternal(parameter.priceBonusData);
                    break;
                default:
                    break;
            }

        }
        else
        {
            // Payments are unavailable, so no store request is made and no purchase handler is
            // subscribed.
            HandleDisabledPayments(parameter);
        }
    }

    //-------------------------------------------------------------
    // 
    private void HandleDisabledPayments(InAppParameter parameter)
    {
        // The failure is reported before the scene changes; the scene check in
        // CallOnBuyOperationComplete decides whether it is delivered now or deferred.
        CallOnBuyOperationComplete(false, parameter);

        if (!Singleton.InAppManager.PurchaseInterface.IsIAPModuleInstalled())
        {
            // go to RESTART scene because of SKPayment object is only accessible from AppControllerDelegate object which is a main app object instantiate when the app starts
            Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_RESTART);
        }
        else
        {
            // The purchase module is present, so the store is initialized again here and the game
            // returns to the main scene instead of restarting.
            Singleton.InAppManager.PurchaseInterface.InitializeStore();

            // return to MAIN scene because of the restart wasn't executed
            Singleton.ScenesManager.ChangeScene(ScenesManager.ESceneType.SCENE_MAIN);
        }
    }

    //-------------------------------------------------------------
    // This function handles the response received from in-app store kit in case of Gems
    private void HandleStoreKitResponse(InAppParameter parameter, InAppPurchaseInterface.InAppPurchaseDesc inAppPurchaseDesc)
    {
        // Each store state has its own branch; a state not listed here runs no branch and only
        // clears the guard at the end.
        if (inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.SUCCESFULL)
        {
            // buy some in app and redeem item
            RedeemThisItemBecauseWeChargedUser(parameter);

            // find product in library
            Prime31.IAPProduct iapProduct = Singleton.InAppManager.PurchaseInterface.Products.Find(x => x.productId == parameter.priceBonusData.InAppID);
            // If the product is not in the loaded product list, Desc keeps its old value.
            if (iapProduct != null)
            {
                // Desc becomes the price followed by the currency code, for example "0.99" and
                // "USD" give "0.99USD"; LogPurchase sends this as PRICE for gems and bundles.
                parameter.priceBonusData.Desc = iapProduct.unformattedPrice + iapProduct.currencyCode;
            }

            // bi log this purchase
            LogPurchase(parameter.priceBonusData);

            CallOnBuyOperationComplete(true, parameter);
        
        }
        else if (inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.FAILED)
        {
            // ask the user, try again?
            if (Singleton.GuiManager.Popups != null)
            {
                // The same self-referencing pattern as the purchase handler, so the answer
                // callback can unsubscribe itself.
                MessagePopup.YesNoChoosen TryAgainQuestionResult = null; 
                TryAgainQuestionResult = (bResult) =>
                {
                    if (bResult)
                    {
                        // A retry re-enters TryToBuyInApp directly, skipping BuyInAppInternal's
                        // guard, and shows a new curtain and subscribes a new purchase handler.
                        TryToBuyInApp(parameter);
                    }
                    else
                    {
                        CallOnBuyOperationComplete(false, parameter);
                    }

                    if (Singleton.GuiManager.Popups != null)
                    {
                        // Unsubscribed after every answer, so a later yes/no popup does not
                        // trigger this purchase.
                        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= TryAgainQuestionResult;
                    }

                };

                // Subscribed before the popup is shown, so the answer cannot arrive before a
                // listener is attached.
                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += TryAgainQuestionResult;

                // show message
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
                    new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_IN_APP_PURCHASE_FAILED,
                    MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT, string.Empty, string.Empty, true, 0.2f));
            }
            else
            {
                // With no popup manager the question cannot be asked, so the failure is reported
                // at once.
                CallOnBuyOperationComplete(false, parameter);
            }
        }
        else if(inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.NOT_AUTHORIZED_SERWER)
        {
			// Each authorization failure state shows its own store error message and then reports
			// failure; none of them offers a retry.
			Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
				new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_STORE_AUTORIZE_ERROR,
				                               MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT, 
				                               string.Empty, 
				                               string.Empty, 
				                               true, 
				                               0.2f));
            CallOnBuyOperationComplete(false, parameter);
        }
        else if(inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.NOT_AUTHORIZED_LOCAL)
        {
			Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
				new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_STORE_AUTORIZE_ERROR_LOCAL,
				                               MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT, 
				                               string.Empty, 
				                               string.Empty, 
				                               true, 
				                               0.2f));
            CallOnBuyOperationComplete(false, parameter);
        }
        else if (inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.NOT_AUTHORIZED_TRANSACTION)
        {
			Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
				new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_STORE_AUTORIZE_ERROR_TRANSACTION,
				                               MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT, 
				                               string.Empty, 
				                               string.Empty, 
				                               true, 
				                               0.2f));
            CallOnBuyOperationComplete(false, parameter);
        }
        //------------ RECEIPT -----------//
        else if (inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.NOT_AUTHORIZED_RECEIPT)
        {
			Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
				new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_STORE_AUTORIZE_ERROR_RECEIPT,
				                               MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT, 
				                               string.Empty, 
				                               string.Empty, 
				                               true, 
				                               0.2f));
            CallOnBuyOperationComplete(false, parameter);
        }
        else if (inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.CANCELED)
        {
            // A cancelled purchase reports failure and shows no message.
            CallOnBuyOperationComplete(false, parameter);
        }
        else if (inAppPurchaseDesc.InAppPurchaseState == InAppPurchaseInterface.InAppPurchaseStateEnum.NOT_AUTHORIZED_SERVER_VALIDATION_ERROR)
        {
            // ask the user, try again?
            if (Singleton.GuiManager.Popups != null)
            {
                MessagePopup.YesNoChoosen TryValidateInAppQustionResult = null; 
                TryValidateInAppQustionResult = (bResult) =>
                {
                    if (bResult)
                    {
                        TryToBuyInApp(parameter);
                    }
                    else
                    {
                        // When the user declines a retry after a validation error, the unfinished
                        // store transaction for this product is cancelled before failure is
                        // reported.
                        Singleton.InAppManager.PurchaseInterface.CancelUnfinishedTransactionForProduct(parameter.priceBonusData.InAppID);
                        CallOnBuyOperationComplete(false, parameter);
                    }

                    if (Singleton.GuiManager.Popups != null)
                    {
                        Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen -= TryValidateInAppQustionResult;
                    }

                };

                Singleton.GuiManager.Popups.MessagePopup.OnYesNoChoosen += TryValidateInAppQustionResult;

                // show message
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
                    new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_RETRY_INAPP_PURCHASE_QUESTION,
                    MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT, string.Empty, string.Empty, true, 0.2f));
            }
            else
            {
                // With no popup manager the retry question cannot be asked, so the failure is
                // reported at once.
                CallOnBuyOperationComplete(false, parameter);
            }
        }

        // Runs after every state, including those still waiting for a popup answer, so while a
        // retry question is on screen the guard is already released.
        _isBuyOperationInProgress = false;
    }


    //-------------------------------------------------------------
    // Real Cash Was Given
    //-------------------------------------------------------------
    private void RedeemThisItemBecauseWeChargedUser(InAppParameter param)
    {
        // Store purchases grant only after a successful charge; this switch decides what is
        // granted.
        switch (param.type)
        {
            case InAppParameter.InAppType.GEMS:
                RedeemThisPreciousStuff(param.priceBonusData);
                break;
            case InAppParameter.InAppType.BUNDLE:
                // Before granting, the main scene layout object is looked up by name and told to
                // ignore the next resource change. A bundle then gets both its Value resource and
                // its bundle-specific extras.
                UnityEngine.GameObject.Find("MainSceneLayout").GetComponent<MainSceneLayout>().IgnoreNextResourceChange();
                RedeemThisPreciousStuff(param.priceBonusData);
                RedeemThisPreciousBandleStuff(param.priceBonusData);
                break;
            default:
                break;
        }
    }

    //-------------------------------------------------------------
    ~ShoppingMall()
    {

    }


    //-------------------------------------------------------------
    protected override void InitInternal()
    {
        // Adds nothing to the base initialization.
        base.InitInternal();
    }

    //-------------------------------------------------------------
    protected override void DeinitInternal()
    {
        // Clears the guard on deinit, so a purchase cut short by teardown does not block later
        // requests.
        _isBuyOperationInProgress = false;

        base.DeinitInternal();
    }

    //-------------------------------------------------------------
    // Check with your wallet
    //-------------------------------------------------------------
    public bool DoIHaveEnoughMoneyToBuyThisPreciousStuff(PriceBonusData purchaseWhichIWant, bool showCantor = true)
    {
        // A null item counts as unaffordable, and no message is shown.
        if (purchaseWhichIWant == null)
            return false;

        switch (purchaseWhichIWant.ResourceTypeOfPrice)
        {
            case (PriceBonusData.ResourceType.RUBY):
                // Ruby is checked against the profile's hard currency, while gold and mana are
                // checked against ResourceManager. A ruby shortfall only shows a text and never
                // opens the exchange popup.
                if (Singleton.DataManager.ProfileManager.Viewer.GetHard() < purchaseWhichIWant.Price)
                {
                    if (showCantor)
                        Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_22"), UnityEngine.Color.red, true);

                    return false;
                }
                else
                {
                    return true;
                }
            case (PriceBonusData.ResourceType.GOLD):
                if (Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD) < purchaseWhichIWant.Price)
                {
                    if (showCantor)
                    {
                        // The exchange popup is offered only when storage can hold the full price;
                        // otherwise a message is shown. Neither appears when showCantor is false.
                        if (Singleton.ShoppingMall.AreStoragesCapableOfHold(purchaseWhichIWant))
                        {
                            // For example, a price of 500 gold with 320 in stock gives a shortfall
                            // of 180, truncated to int, and the exchange offer is built for those
                            // 180 at their gem cost.
                            int howMuchMoreDoINeed = (int)Singleton.ShoppingMall.HowMuchMoreResourcesINeed(purchaseWhichIWant);

                            PriceBonusData cantorParams = new PriceBonusData(
                                                                Singleton.DataViewer.EconomyData.GetExchangeRescourcesGemsCost(howMuchMoreDoINeed),
                                                                "Buy Rersources",
                                                                howMuchMoreDoINeed,
                                                                PriceBonusData.ResourceType.GOLD);

                            Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CANTOR_POPUP,
                                new CantorPopup.CantorPopupParams(CantorPopup.CantorPopupMode.EXCHANGE, cantorParams));
                        }
                        else
                        {
                            Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_5"), UnityEngine.Color.red, true);
                        }
                    }
                    // Returns false even after opening the exchange popup; this method does not
                    // retry the purchase after an exchange.
                    return false;
                }
                else
                {
                    return true;
                }
            case (PriceBonusData.ResourceType.MANA):
                if (Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA) < purchaseWhichIWant.Price)
                {
                    if (showCantor)
                    {
                        if (Singleton.ShoppingMall.AreStoragesCapableOfHold(purchaseWhichIWant))
                        {
                            int howMuchMoreDoINeed = (int)Singleton.ShoppingMall.HowMuchMoreResourcesINeed(purchaseWhichIWant);

                            PriceBonusData cantorParams = new PriceBonusData(
                                                                Singleton.DataViewer.EconomyData.GetExchangeRescourcesGemsCost(howMuchMoreDoINeed),
                                                                "Buy Rersources",
                                                                howMuchMoreDoINeed,
                                                                PriceBonusData.ResourceType.MANA);

                            Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.CANTOR_POPUP,
                                new CantorPopup.CantorPopupParams(CantorPopup.CantorPopupMode.EXCHANGE, cantorParams));
                        }
                        else
                        {
                            Usefull.ShortCalls.ShowSimpleMessageText(Singleton.TextManager.GetText("SIMPLE_MESSAGE_TEXT_5"), UnityEngine.Color.red, true);
                        }
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            default:
                // Other price types are never affordable, so
                // IDecideToBuyThisPreciousPriceBonusData refuses them.
                return false;
        }
    }

    //-------------------------------------------------------------
    public float HowMuchMoreResourcesINeed(PriceBonusData purchaseWhichIWant)
    {
        // Returns the missing amount of gold or mana; it is 0 for null, for enough stock, and for
        // any other price type, ruby included.
        if (purchaseWhichIWant == null)
            return 0f;

        switch (purchaseWhichIWant.ResourceTypeOfPrice)
        {
            case (PriceBonusData.ResourceType.GOLD):
                if (Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD) < purchaseWhichIWant.Price)
                {
                    // For example, a price of 500 with 320 in stock returns 180.
                    return (purchaseWhichIWant.Price - Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD));
                }
                else
                {
                    return 0f;
                }
            case (PriceBonusData.ResourceType.MANA):
                if (Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA) < purchaseWhichIWant.Price)
                {
                    return (purchaseWhichIWant.Price - Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA));
                }
                else
                {
                    return 0f;
                }
            default:
                return 0f;
        }

    }


    //-------------------------------------------------------------
    public bool AreStoragesCapableOfHold(PriceBonusData purchaseWhichIWant)
    {
        // Compares storage capacity with the full price, not with the shortfall; ruby is always
        // accepted and any other type is rejected.
        if (purchaseWhichIWant == null)
            return false;

        switch (purchaseWhichIWant.ResourceTypeOfPrice)
        {
            case (PriceBonusData.ResourceType.GOLD):
                if (Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.GOLD) >= purchaseWhichIWant.Price)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case (PriceBonusData.ResourceType.MANA):
                if (Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA) >= purchaseWhichIWant.Price)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case (PriceBonusData.ResourceType.RUBY):
                return true;
            default:
                return false;
        }

    }


    //-------------------------------------------------------------
    public bool IDecideToBuyThisPreciousPriceBonusData(PriceBonusData purchaseWhichIWant)
    {
        if (purchaseWhichIWant == null)
            return false;

        // An item with a store id always goes to the store. The true result means the request was
        // handed on, not that it succeeded; the outcome comes later through
        // OnBuyOperationComplete.
        if (!string.IsNullOrEmpty(purchaseWhichIWant.InAppID))
        {
            IDecideToBuyThisPreciousInApp(purchaseWhichIWant);
            return true;
        }

        // With a showCantor default of true, an unaffordable item may open the exchange popup or
        // show a message, and this method then returns false.
        if (DoIHaveEnoughMoneyToBuyThisPreciousStuff(purchaseWhichIWant))
        {
            // The order is: take the price, grant the value, raise the event, then track and log.
            // The event fires synchronously here, unlike the store path.
            BuyThisPreciousStuff(purchaseWhichIWant);
            RedeemThisPreciousStuff(purchaseWhichIWant);

            OnBuyOperationComplete(true, purchaseWhichIWant.UID);

            // bi log: transaction is tracked in this func
            Singleton.BIManager.TransactionTracker.ShoppingMallTraceTransaction(purchaseWhichIWant, 0f);
            LogPurchase(purchaseWhichIWant);

            return true;
        }

        return false;

    }

    //-------------------------------------------------------------
    public void IDecideToReturnThisPreciousPriceBonusData(PriceBonusData purchaseWhichIReturn, float returnedPricePercentage = 1f)
    {
        if (purchaseWhichIReturn == null)
            return;

        // InApp purchase can NOT be returned!
        if (!string.IsNullOrEmpty(purchaseWhichIReturn.InAppID))
        {
            return;
        }

        ReturnThisPreciousStuff(purchaseWhichIReturn, returnedPricePercentage);
    }

    //-------------------------------------------------------------
    private void BuyThisPreciousStuff(PriceBonusData purchaseWhichIWant)
    {
        // A price type other than ruby, gold or mana takes nothing.
        switch (purchaseWhichIWant.ResourceTypeOfPrice)
        {
            case (PriceBonusData.ResourceType.RUBY):
                // Ruby is spent by adding a negative amount of hard currency.
                Singleton.ResourceManager.AddHardCurrency(-purchaseWhichIWant.Price);
                break;
            case (PriceBonusData.ResourceType.GOLD):
                Singleton.ResourceManager.RemoveResourceQuantity(ResourceManager.ResourceType.GOLD, purchaseWhichIWant.Price);
                break;
            case (PriceBonusData.ResourceType.MANA):
                Singleton.ResourceManager.RemoveResourceQuantity(ResourceManager.ResourceType.MANA, purchaseWhichIWant.Price);
                break;
        }
    }

    //-------------------------------------------------------------
    private void RedeemThisPreciousStuff(PriceBonusData purchaseWhichIBought)
    {
        // The grant follows ResourceTypeOfValue, which can differ from the price type; OTHER and
        // any unlisted type grant nothing here.
        switch (purchaseWhichIBought.ResourceTypeOfValue)
        {
            case (PriceBonusData.ResourceType.RUBY):
                Singleton.ResourceManager.AddHardCurrency(purchaseWhichIBought.Value);
                break;
            case (PriceBonusData.ResourceType.GOLD):
                Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.GOLD, purchaseWhichIBought.Value);
                break;
            case (PriceBonusData.ResourceType.MANA):
                Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.MANA, purchaseWhichIBought.Value);
                break;
            case (PriceBonusData.ResourceType.OTHER):
                // nothing
                break;
        }
    }

    private void RedeemThisPreciousBandleStuff(PriceBonusData purchaseWhichIBought)
    {
        // The bundle ids are matched literally; any other id gets no extra reward beyond what
        // RedeemThisPreciousStuff gave.
        switch (purchaseWhichIBought.InAppID)
        {
            case ("builderpack1"):
            case ("builderpack2"):
            case ("builderpack3"):
                // Each listed builder pack adds one premium builder room.
                Singleton.CastleManager.InstantiateNewPremiumRoom(RoomType.BUILDER, 1);
                break;
        }
    }

    //-------------------------------------------------------------
    private void ReturnThisPreciousStuff(PriceBonusData purchaseWhichIReturn, float priceReturnedPercentage)
    {
        // The refund is the price times the percentage, rounded with Mathf.RoundToInt. For
        // example, 150 at 0.5 gives 75, and 25 at 0.5 gives 12.5, which rounds to 12.
        int amount = UnityEngine.Mathf.RoundToInt(purchaseWhichIReturn.Price * priceReturnedPercentage);
        // The refund goes back in the price's resource type; any other type refunds nothing.
        switch (purchaseWhichIReturn.ResourceTypeOfPrice)
        {
            case (PriceBonusData.ResourceType.RUBY):
                Singleton.ResourceManager.AddHardCurrency(amount);
                break;
            case (PriceBonusData.ResourceType.GOLD):
                Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.GOLD, amount);
                break;
            case (PriceBonusData.ResourceType.MANA):
                Singleton.ResourceManager.AddResourceToStorage(ResourceManager.ResourceType.MANA, amount);
                break;
        }
    }


    //-------------------------------------------------------------
    // LOG WHEN SOME EVENTS ARE HAPPENING
    //-------------------------------------------------------------
    private void LogPurchase(PriceBonusData pbd)
    {
        // Each purchase type maps to its own analytics event and key; the UID, Value, Price or
        // Desc fields fill in the values.
        switch (pbd.PriceBonusDataType)
        {
            case (PriceBonusData.PBDType.PBD_BOOST):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.PRODUCTION_BOOST,
                    "ROOM_TYPE_BOOSTED",
                    pbd.UID);
                break;
            case (PriceBonusData.PBDType.PBD_CLOUD):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.CLOUD_REVEAL,
                    "CLOUD_ID",
                    pbd.UID);
                break;
            case (PriceBonusData.PBDType.PBD_SEARCH_PLAYER):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.SEARCH_PLAYER,
                    "SLOT_ID",
                    pbd.UID);
                break;
            case (PriceBonusData.PBDType.PBD_EXCHANGE_GEMS_TO_GOLD):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.SHOP_ITEM_EXCHANGE,
                    "EXCHANGE_TYPE",
                    "GEMS_TO_GOLD");
                break;
            case (PriceBonusData.PBDType.PBD_EXCHANGE_GEMS_TO_MANA):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.SHOP_ITEM_EXCHANGE,
                    "EXCHANGE_TYPE",
                    "GEMS_TO_MANA");
                break;
            case (PriceBonusData.PBDType.PBD_GEMS):
                // PRICE here is the Desc that HandleStoreKitResponse set from the store product,
                // or the item's old Desc if the product was not found.
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.SHOP_ITEM_INAPP,
                    "GEMS_AMOUNT",
                    pbd.Value.ToString(),
                    "PRICE",
                    pbd.Desc);
                break;
            case (PriceBonusData.PBDType.PBD_IMMEDIATE_FINISH_PRODUCTION):
                // Instant finishes made while the tutorial is running are not logged.
                if (!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
                {
                    Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.INSTANT_FINISH_PRODUCTION,
                    "GEMS_COST",
                    pbd.Price.ToString());
                }
                break;
            case (PriceBonusData.PBDType.PBD_IMMEDIATE_FINISH_UPGRADE):
                if (!Singleton.DataManager.ProfileManager.Viewer.IsTutorialInProgress())
                {
                    Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.INSTANT_FINISH_UPGRADE,
                    "ROOM_TYPE",
                    pbd.UID,
                    "GEMS_COST",
                    pbd.Price.ToString());
                }
                break;
            case (PriceBonusData.PBDType.PBD_IMMEDIATE_FINISH_RESEARCH):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.INSTANT_FINISH_RESEARCH,
                    "AMMO_TYPE",
                    pbd.UID,
                    "GEMS_COST",
                    pbd.Price.ToString());
                break;
            case (PriceBonusData.PBDType.PBD_PROJECTILE):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.AMMO_PRODUCTION,
                    "AMMO_TYPE",
                    pbd.UID);
                break;
            case (PriceBonusData.PBDType.PBD_RESEARCH):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.AMMO_RESEARCH,
                    "AMMO_TYPE",
                    pbd.UID);
                break;
            case (PriceBonusData.PBDType.PBD_ROOM):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.SHOP_ITEM_ROOM,
                    "ROOM_TYPE",
                    pbd.UID);
                break;
            case (PriceBonusData.PBDType.PBD_ROOM_UPGRADE):
                // ROOM_LEVEL is sent from Desc, so for room upgrades that field must hold the
                // level.
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.ROOM_UPGRADE,
                    "ROOM_TYPE",
                    pbd.UID,
                    "ROOM_LEVEL",
                    pbd.Desc);
                break;
            case (PriceBonusData.PBDType.PBD_BUNDLE):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.SHOP_ITEM_INAPP_BUNDLE,
                    "GEMS_AMOUNT",
                    pbd.Value.ToString(),
                    "PRICE",
                    pbd.Desc);
                break;
            case (PriceBonusData.PBDType.PBD_ATTACK_RANDOM_PLAYER):
                Singleton.BIManager.LogEvent(BIManager.TRANSACTION_BAEVENT.RANDOM_PLAYER_ATTACK);
                break;
            default:
                // A type with no case here gets no analytics event, only an error log.
                DebugUtils.LogError("Undefined purchase type to log!");
                break;
        }
    }
}
