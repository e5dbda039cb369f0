/*
 * Shows the shop as a set of category tabs, one visible at a time, with a horizontally slideable
 * content strip. ShowWindow unpacks ShopPpopupParams and calls ShowWindowInternal. That runs
 * InitPopup, which calls SwitchTab and fills the resource labels, and then subscribes to the slide
 * gesture and resource-change events. SwitchTab stores currentTab, sets the title, shows the
 * chosen tab and computes the slide bounds fMinSlidePosition and fMaxSlidePosition. On the main
 * tab it also refreshes badges and the builder-pack promo. Slide gestures move the current tab
 * within those bounds. HideInternal drops the slide handler, and OnDestroy drops both handlers.
 */
using UnityEngine;
using Gestures.Slide;
using static DataManager.CastleDataManager;
using static DataManager;

public class ShopPopup : BasePopup
{       
    /// <summary>
    /// The numeric values are matched against ShopCategoryExtension.shopCategory on tab objects and
    /// on tab buttons, so every tab and button must carry that component.
    /// </summary>
    public enum EShopCategory
    {
        SHOP_MAIN             = 0, 
        SHOP_TREASURES        = 1, 
        SHOP_RESOURCES        = 2, 
        SHOP_DEFENCE          = 3, 
        SHOP_ATACK            = 4, 
        SHOP_FORTIFICATIONS   = 5,        
    }
    

    /// <summary>
    /// Every entry needs ShopCategoryExtension and BaseControl; GetCategoryTab searches this array
    /// and SwitchTab hides all of its entries before showing one.
    /// </summary>
    public GameObject[]     shopTabs;
    public GameObject[]     tabButtons;
    /// <summary>
    /// Each entry needs ShopInAppBundleButton; its inAppID decides which one is shown on the main
    /// tab.
    /// </summary>
    public GameObject[]	    promoButtons;
    public GameObject       backButton;
    public GameObject       goldContainer;
    public GameObject       gemsContainer;
    public GameObject       manaContainer;
    public GameObject       slideArea;

    /// <summary>
    /// Read by Slide to know which tab to move; written only by SwitchTab.
    /// </summary>
    private EShopCategory	currentTab;
    /// <summary>
    /// Local-x bounds for the current tab, set by SwitchTab; both are 0 when the tab has no
    /// EndSlideNode child.
    /// </summary>
    private float   		fMinSlidePosition;
    private float   		fMaxSlidePosition;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDestroy()
    {
        if (Singleton.IsValid)
        {
            Singleton.InputHandler.SlideGesture.OnGestureSlide  -= OnGestureSlide;            
            Singleton.ResourceManager.OnResourceCountChanged    -= OnResourceCountChanged;
        }

        base.OnDestroy();
    }

    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // Any params object that is not a ShopPpopupParams throws InvalidCastException here.
        ShowWindowInternal(((ShopPpopupParams)showParams).InitTab, 
                           ((ShopPpopupParams)showParams).iInitSlideOffet, 
                           ((ShopPpopupParams)showParams).bCanChangeCategory,
                           ((ShopPpopupParams)showParams).fFadingTime);
    }

    protected void ShowWindowInternal(EShopCategory initTab, int iSlideOffset, bool bCanChangeCategory, float fFadeTime)
    {
        base.ShowWindowInternal(fFadeTime);
        
        InitPopup(initTab, iSlideOffset, bCanChangeCategory);

        // Subscribing after InitPopup means the first layout and label fill happen directly, not
        // through these handlers.
        Singleton.InputHandler.SlideGesture.OnGestureSlide      += OnGestureSlide;
        Singleton.ResourceManager.OnResourceCountChanged        += OnResourceCountChanged;
    }

    private void InitPopup(EShopCategory initTab = EShopCategory.SHOP_MAIN, int iSlideOffset = 0, bool bCanChangeCategory = true)
    {
        SwitchTab(initTab, iSlideOffset);
        RefreshResourceLabels();

        // This must follow SwitchTab, which turns the back button on for every tab other than
        // main; here it is forced off again.
        if (bCanChangeCategory == false)
            backButton.GetComponent<BaseControl>().Activate(false);
    }

    private void RefreshResourceLabels()
    {
        // If any of the three containers is unassigned, the labels are left unchanged.
        if (goldContainer != null && manaContainer != null && gemsContainer != null)
        {
            goldContainer.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.GOLD), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.GOLD), false);
            manaContainer.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.MANA), Singleton.ResourceManager.GetStorageCapacityOfResourceOfType(ResourceManager.ResourceType.MANA), false);            
            // Rubies are passed a capacity of 0, unlike gold and mana, which pass their storage
            // capacity.
            gemsContainer.GetComponent<ResourceControl>().SetResourceButton(Singleton.ResourceManager.GetQuantityOfResourceOfType(ResourceManager.ResourceType.RUBY), 0, false);

            // Re-lays out the parent container of the gold control once all three labels have
            // their new values.
            goldContainer.transform.parent.GetComponent<BaseControlContainer>().AlignControls(false);
        }
    }

    private void SwitchTab(EShopCategory categoryTab, int iSlideOffset = 0)
    {
        currentTab = categoryTab;

        // A category with no case below keeps this empty key as the title.
        string sTextKey = string.Empty;

        switch (currentTab)
        {
            case EShopCategory.SHOP_MAIN:
                sTextKey = "MAINBTNSHOP"; break;
            case EShopCategory.SHOP_TREASURES:
                sTextKey = "SHOPPOPUPCATEGORIES_1"; break;
            case EShopCategory.SHOP_RESOURCES:
                sTextKey = "SHOPPOPUPCATEGORIES_5"; break;
            case EShopCategory.SHOP_DEFENCE:
                sTextKey = "SHOPPOPUPCATEGORIES_3"; break;
            case EShopCategory.SHOP_ATACK:
                sTextKey = "SHOPPOPUPCATEGORIES_2"; break;
            case EShopCategory.SHOP_FORTIFICATIONS:
                sTextKey = "SHOPPOPUPCATEGORIES_4"; break;
            default:
                break;
        }

        popupBaseControls.GetComponent<PopupBaseControl>().popupLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(sTextKey, true, false, false, false);

        // Hides every tab first so that only the requested one stays active after the next lines.
        for (int i = 0; i < shopTabs.Length; i++)
            shopTabs[i].GetComponent<BaseControl>().Activate(false);

        backButton.GetComponent<BaseControl>().Activate(categoryTab == EShopCategory.SHOP_MAIN ? false : true);
        // If no tab carries this category, GetCategoryTab returns null and this line throws.
        GetCategoryTab(categoryTab).GetComponent<BaseControl>().Activate(true);

        if (currentTab == EShopCategory.SHOP_MAIN)
        {
            CalculateCategoriesBadgeNotificationValue();

            // The builder count picks the promo product: 1 gives builderpack1, 2 gives
            // builderpack2 and 3 gives builderpack3. Other counts leave sProduct empty.
            int iPromoBought = Singleton.DataManager.CastleManager.Viewer.GetBuildersCount();
            string sProduct = string.Empty;
            switch (iPromoBought)
            {
                case 1: sProduct = "builderpack1"; break;
                case 2: sProduct = "builderpack2"; break;
                case 3: sProduct = "builderpack3"; break;
                default: break;
            }

            bool bHasActiveOffer = false;
            // Shows each button whose inAppID equals sProduct and hides the rest; bHasActiveOffer
            // records whether any matched.
            for (int i = 0; i < promoButtons.Length; i++)
            {
                if (promoButtons[i].GetComponent<ShopInAppBundleButton>().inAppID == sProduct)
                {
                    promoButtons[i].GetComponent<BaseControl>().Activate(true);
                    bHasActiveOffer = true;
                }
                else
                    promoButtons[i].GetComponent<BaseControl>().Activate(false);
            }
            
            // The child named column_1 is shown only when a promo button matched. For example, 2
            // builders shows the builderpack2 button and column_1.
            GetCategoryTab(categoryTab).GetComponent<BaseControlContainer>().GetChildByName("column_1").GetComponent<BaseControl>().Activate(bHasActiveOffer);

            GameObject endSlideNode = GetCategoryTab(categoryTab).GetComponent<BaseControlContainer>().GetChildByName("EndSlideNode");

            if (endSlideNode != null)
            {
                // AlignControls returns the laid-out size; the end marker is placed 200 units past
                // it, which widens the slide range used below.
                float fSlideSize = GetCategoryTab(categoryTab).GetComponent<BaseControlContainer>().AlignControls(false);
                Usefull.SetLocalPosition(endSlideNode, fSlideSize + 200, endSlideNode.transform.localPosition.y);
            }
                
        }

        // Slide bounds are computed only for tabs with an EndSlideNode child.
        if (GetCategoryTab(categoryTab).GetComponent<BaseControlContainer>().GetChildByName("EndSlideNode") != null)
        {
            GetCategoryTab(categoryTab).GetComponent<ControlLayoutExtension>().ResetLayout();
            fMaxSlidePosition = GetCategoryTab(categoryTab).transform.localPosition.x;
            // fMin = fMax - (endX + 2 * fMax). For example, fMax 100 and end node x 1000 give fMin
            // 100 - 1200 = -1100, so the strip can slide left by 1200 units.
            fMinSlidePosition = fMaxSlidePosition - (GetCategoryTab(categoryTab).GetComponent<BaseControlContainer>().GetChildByName("EndSlideNode").transform.localPosition.x + 2 * fMaxSlidePosition);
    
            // The requested offset is applied first; Slide(0) then clamps the result into [fMin,
            // fMax].
            Usefull.MoveLocalPosition(GetCategoryTab(categoryTab), iSlideOffset, 0);
            Slide(0.0f);
        }
        else
        {
            // With both bounds 0, Slide still runs and clamps the current tab's x to 0.
            fMinSlidePosition = 0;
            fMaxSlidePosition = 0;
        }
    }

    protected override void HideInternal(float fadingTime)
    {
        // Only the slide handler is removed on hide; the resource handler stays subscribed until
        // OnDestroy.
        Singleton.InputHandler.SlideGesture.OnGestureSlide  -= OnGestureSlide;
        base.HideInternal(fadingTime);
    }

    private void OnGestureSlide(ref GestureSlideDesc slideDescription)
    {  
        // Ignores slides that did not start on slideArea, and acts only in the SLIDE_MOVED phase.
        if (slideDescription.selectedObject != slideArea)
            return;
 
        if (slideDescription.slidePhase == SlidePhase.SLIDE_MOVED)
        {
            Slide(slideDescription.screenPositionDelta.x);
        }
    }

    private void OnResourceCountChanged()
    {
        RefreshResourceLabels();
    }
    
    private void Slide(float fSlideX)
    {
        // Skips sliding when the range is inverted; equal bounds still pass and pin the position.
        if (fMaxSlidePosition < fMinSlidePosition)
            return;
        
        // Converts screen pixels to scene units. For example, a 100 px delta with scene width
        // 2048, Screen.width 1024 and a scale multiplier of 1 gives 200 units.
        float fDelta = fSlideX * Usefull.Sprite.GetSceneSize().x / Screen.width / GetCurrentDeviceGlobalScaleMultiplier();

        float fPositionX = GetCategoryTab(currentTab).transform.localPosition.x + fDelta;
        fPositionX = Mathf.Clamp(fPositionX, fMinSlidePosition, fMaxSlidePosition);

        Usefull.SetLocalPosition(GetCategoryTab(currentTab), new Vector3(fPositionX, GetCategoryTab(currentTab).transform.localPosition.y, 0));
    }

    /// <summary>
    /// Linear search over shopTabs that returns the first tab whose category matches, or null if
    /// none does.
    /// </summary>
    private GameObject GetCategoryTab(EShopCategory category)
    {
        for (int i = 0; i < shopTabs.Length; i++)
        {
            if (shopTabs[i].GetComponent<ShopCategoryExtension>().shopCategory == category)
                return shopTabs[i];
        }

        return null;
    }

    /// <summary>
    /// For each tab button except treasures, sums AvailableRoomsCount over the direct children of
    /// the matching tab that have a ShopRoomButton, skipping BUILDER rooms. The sum becomes that
    /// button's badge value.
    /// </summary>
    private void CalculateCategoriesBadgeNotificationValue()
    {
        for (int i = 0; i < tabButtons.Length; i++)
        {
            EShopCategory eShopCategory = tabButtons[i].GetComponent<ShopCategoryExtension>().shopCategory;
            if(eShopCategory == EShopCategory.SHOP_TREASURES)
                continue;

            GameObject gShopCategory = GetCategoryTab(eShopCategory);
            int iSumOfAvailable = 0;

            // Iterating a Transform visits only direct children, so room buttons nested deeper are
            // not counted.
            foreach (Transform child in gShopCategory.transform)
            {
                ShopRoomButton shopButton = child.GetComponent<ShopRoomButton>();
                if (shopButton != null && shopButton.roomType != CastleDataManager.CastleData.RoomType.BUILDER)
                    iSumOfAvailable += shopButton.AvailableRoomsCount;
            }

            tabButtons[i].GetComponent<ShopCategoryButton>().SetBadgeControl(iSumOfAvailable);
        }
    }
    
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);

        // Buttons carrying a category are handled before the name switch, so they switch tab even
        // if their name matches a case below.
        if (button.GetComponent<ShopCategoryExtension>() != null)
        {
            SwitchTab(button.GetComponent<ShopCategoryExtension>().shopCategory);
            return;
        }
        
        switch (button.name)
        {
            case "_backButton":
                SwitchTab(EShopCategory.SHOP_MAIN); break;
            
            // Clicks on this button do nothing here beyond what the base class handler does.
            case "InAppBundleButton":
                break;

            default: break;
        }
    }


    /// <summary>
    /// Carries the startup tab, the initial slide offset in local units and whether the back button
    /// may be used; the defaults open the main tab with no offset and category changes allowed.
    /// </summary>
    public class ShopPpopupParams : PopupParams
    {
        public EShopCategory InitTab;
        public int iInitSlideOffet;
        public bool bCanChangeCategory = true;

        public ShopPpopupParams(EShopCategory initTab = EShopCategory.SHOP_MAIN, int iSlideOffset = 0, bool canChangeCategory = true, float fadeTime = 0.2f) : base(fadeTime)
        {
            InitTab = initTab;
            iInitSlideOffet = iSlideOffset;
            bCanChangeCategory = canChangeCategory;
        }
    }
}
