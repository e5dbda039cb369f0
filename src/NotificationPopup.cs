/*
 * Shows fight notifications in two tabs, attack and defence, each with its own slide container
 * sized from FightNotificationLogic.GetList. ShowWindow opens the requested tab, then records the
 * current real UTC time as the last notification view and pushes the profile immediately.
 * SwitchTab is the central path: it stores the tab, swaps tab objects, sizes the list, toggles the
 * empty label and restyles the tab buttons. The popup can also register to reopen itself, on the
 * last tab shown, once the main or map scene finishes loading.
 */
using UnityEngine;

public class NotificationPopup : BasePopup
{
	public enum ENotificationCategory
	{
		NOTIFICATION_DEFENCE,     
        NOTIFICATION_ATTACK,     
	}	
	
	public enum EResult
	{
		WIN,
        LOSS,  
	}

	public class NotificationPopupParams : BasePopup.PopupParams
	{
		/// <summary>
		/// The tab selected on open; defaults to attack.
		/// </summary>
		public ENotificationCategory InitTab;
		
		public NotificationPopupParams(	
										ENotificationCategory 	initTab	= ENotificationCategory.NOTIFICATION_ATTACK,
										float 					fadeTime	= 0.2f) : base(fadeTime)
		{
			InitTab	= initTab;
		}
	}

    public GameObject[] notificationTabs;

	public GameObject SlideContainerDefence;
	public GameObject SlideContainerAtack;
	public GameObject nothingToShowLabel;
	
    public GameObject AttackTabButtonContainer;
    public GameObject DefenceTabButtonContainer;

    /// <summary>
    /// Read by RefreshActiveTab, GetCurrentTab and SetProperTabButtonsLayout.
    /// </summary>
    private ENotificationCategory currentTab;

	/// <summary>
	/// Set together with currentTab in SwitchTab and used as the opening tab when the popup
	/// reappears after a scene load.
	/// </summary>
	private ENotificationCategory _tabToShowOnSceneStart;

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
		base.OnDestroy();
	}
	
	public override void ShowWindow(PopupParams showParams)
	{
		base.ShowWindow(showParams);
		
		ShowWindowInternal(
		                   	((NotificationPopupParams)showParams).InitTab,
		                   	((NotificationPopupParams)showParams).fFadingTime);

        // Runs after the tab is built, stamping the moment the player saw notifications and saving
        // the profile right away.
        Singleton.DataManager.ProfileManager.Writer.SetLastNotificationVisible(Singleton.TimeMachine.GetRealUtcTime());
        Singleton.DataManager.ProfileManager.PushImmediatelyProfileData();
	}
	
	protected void ShowWindowInternal(
	                                  ENotificationCategory 	initTab,
	                                  float 					fFadeTime)
	{
		base.ShowWindowInternal(fFadeTime);

		InitPopup(initTab);
	}

	private void InitPopup(ENotificationCategory initTab)
	{
// init tabs
        SwitchTab(initTab);
	}

	private void SwitchTab(ENotificationCategory categoryTab)
	{
        currentTab = categoryTab;
        _tabToShowOnSceneStart = categoryTab;

		// Every tab object needs NotificationCategoryHelper and BaseControl components. Each one
		// whose category differs from the chosen tab is deactivated.
		for (int i = 0; i < notificationTabs.Length; i++)
		{
			if (notificationTabs[i].GetComponent<NotificationCategoryHelper>().NotificationCategory != categoryTab)
			{
				notificationTabs[i].GetComponent<BaseControl>().Activate(false);
			}	
		}
        
        // GetCategoryTab returns null when no tab object carries this category, so
        // notificationTabs must include one for every category that can be chosen.
        GetCategoryTab(categoryTab).GetComponent<BaseControl>().Activate(true);
		// Only the chosen category's container is resized; the other keeps the count from its last
		// visit.
		switch (categoryTab)
		{
			case ENotificationCategory.NOTIFICATION_ATTACK:
			{
				SlideContainerAtack.GetComponent<SlideControlsContainer>().SetSlideControlsListCount(
					FightNotificationLogic.GetList(ENotificationCategory.NOTIFICATION_ATTACK).Count);
				}
				break;
				
			case ENotificationCategory.NOTIFICATION_DEFENCE:
			{
				SlideContainerDefence.GetComponent<SlideControlsContainer>().SetSlideControlsListCount(
					FightNotificationLogic.GetList(ENotificationCategory.NOTIFICATION_DEFENCE).Count);
				}
				break;
		}
		
		// An empty list for the chosen category shows the "nothing to show" label instead of an
		// empty list.
		if (FightNotificationLogic.GetList(categoryTab).Count == 0) {
			nothingToShowLabel.GetComponent<BaseControl>().Activate(true);
		} else {
			nothingToShowLabel.GetComponent<BaseControl>().Activate(false);
		}

		SetProperTabButtonsLayout();
	}

    protected override void HideInternal(float fadingTime)
    {
        base.HideInternal(fadingTime);
    }

	protected override void OnHideCompleted()
	
    {
        base.OnHideCompleted();
    }

	/// <summary>
	/// The handler unsubscribes itself after it has shown the popup once.
	/// </summary>
	public void RegisterOnSceneChangeToShowNotification()
	{
		Singleton.ScenesManager.OnSceneLoad += OnSceneLoadShowNotification;
	}

	private void OnSceneLoadShowNotification(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
	{
		// Only the END phase of a main or map scene load triggers the popup; other loads are
		// ignored and the subscription stays in place.
		if (sceneType == ScenesManager.ESceneType.SCENE_MAIN || sceneType == ScenesManager.ESceneType.SCENE_MAP)
		{
			if (phase == ScenesManager.LevelStatePhase.END)
			{
				Usefull.ShortCalls.ShowPopup(
				                      PopupManager.EPopupType.NOTIFICATION_POPUP, 
				                      new NotificationPopup.NotificationPopupParams(_tabToShowOnSceneStart, 0.2f), false );
				
				// Removing the handler here makes the reopen one-shot per registration.
				Singleton.ScenesManager.OnSceneLoad -= OnSceneLoadShowNotification;
			}
		}
	}
	
	/// <summary>
	/// Returns the first tab object whose helper reports the category, or null if none matches.
	/// </summary>
	private GameObject GetCategoryTab(ENotificationCategory category)
	{
		for (int i = 0; i < notificationTabs.Length; i++)
		{
			if (notificationTabs[i].GetComponent<NotificationCategoryHelper>().NotificationCategory == category)
			{
				return notificationTabs[i];
			}	
		}
		return null;
	}
    

    /// <summary>
    /// Runs SwitchTab again on the same tab so the list count and empty label reflect the current
    /// notification lists.
    /// </summary>
    public void RefreshActiveTab()
    {
        SwitchTab(currentTab);
    }

    public ENotificationCategory GetCurrentTab()
    {
        return currentTab;
    }

    /// <summary>
    /// Each tab button container must have children named "tabActivatedLayout" and
    /// "tabDisactivatedLayout". The current tab shows its activated layout and the other tab shows
    /// its deactivated one; any tab other than attack is styled as defence.
    /// </summary>
    private void SetProperTabButtonsLayout()
    {
        if (currentTab == ENotificationCategory.NOTIFICATION_ATTACK)
		{
            AttackTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabActivatedLayout").GetComponent<BaseControl>().Activate(true);
	        AttackTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabDisactivatedLayout").GetComponent<BaseControl>().Activate(false);

            DefenceTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabActivatedLayout").GetComponent<BaseControl>().Activate(false);
            DefenceTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabDisactivatedLayout").GetComponent<BaseControl>().Activate(true);
        }
        else
        {
            AttackTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabActivatedLayout").GetComponent<BaseControl>().Activate(false);
	        AttackTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabDisactivatedLayout").GetComponent<BaseControl>().Activate(true);

            DefenceTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabActivatedLayout").GetComponent<BaseControl>().Activate(true);
            DefenceTabButtonContainer.GetComponent<BaseControlContainer>().GetChildByName("tabDisactivatedLayout").GetComponent<BaseControl>().Activate(false);
        }
    }
	
	protected override void OnWindowButtonClick(GameObject button)
	{
		base.OnWindowButtonClick(button);

		// Matched by GameObject name; each button switches tabs through the same SwitchTab path
		// used on open.
		switch(button.name)
		{
			case "buttonAttack":
			{
                SwitchTab(ENotificationCategory.NOTIFICATION_ATTACK);
			}break;
			
            case "buttonDefence":
			{
                SwitchTab(ENotificationCategory.NOTIFICATION_DEFENCE);
			}break;

        }
	}
}
