/*
 * Provides the shared lifecycle for popup windows. Awake fetches the descriptor for popupType and
 * records the layer name. Start subscribes to the click events of each BaseButton on myButtons and
 * to the close event of the PopupBaseControl, and OnDestroy removes those subscriptions.
 * Subclasses override ShowWindow to downcast their parameters and call ShowWindowInternal, which
 * shows the control, marks it fully loaded and logs an open event for the popup type. HideInternal
 * notifies the popup manager and fades the background mask, OnHideCompleted reports the finished
 * hide, and Update forwards to UpdateInternal only while the popup is loaded and visible.
 */
using UnityEngine;

///------------------------------------------------------------------------------------------
public class BasePopup : BaseControlContainer
{
    public enum BannerVisiblity { ALWAYS_VISIBLE, BIG_SCREEN_VISIBLE, NOT_VISIBLE }

    /// <summary>
    /// Start attaches the click and greyed-out click handlers to the BaseButton on each entry;
    /// entries without a BaseButton are skipped, and OnDestroy detaches the same handlers.
    /// </summary>
    public GameObject[] myButtons;
    /// <summary>
    /// Holds the PopupBaseControl that raises the user-close event and supplies windowSize.
    /// ShowWindowInternal and the scaling step in Start read it directly, so popups that use those
    /// paths need it assigned.
    /// </summary>
    public GameObject popupBaseControls;
    public PopupManager.EPopupType popupType;
    /// <summary>
    /// Awake overwrites this from popupType, so any value assigned before Awake is replaced.
    /// </summary>
    public PopupManager.PopupDescriprtor descriptor = null;
    /// <summary>
    /// When true, HideInternal asks the popup manager to hide the background mask, and the proxy
    /// loader shows the mask after a successful show.
    /// </summary>
    public bool maskEnable = true;
    /// <summary>
    /// When true, Start scales the popup uniformly so that its window height fills the scene
    /// height.
    /// </summary>
    public bool scaleUpToScreenHeight = false;

    /// <summary>
    /// Layer name captured once in Awake; later changes to the GameObject's layer do not update it.
    /// </summary>
    public string BaseLayer
    {
        get;
        private set;
    }

    /// <summary>
    /// Lets OnFocusGain and OnFocusLost run their internal hooks once per change of focus, ignoring
    /// repeated calls.
    /// </summary>
    protected bool _bHasFocus;
    /// <summary>
    /// Set only by ShowWindowInternal and not cleared by any code here; until it is set, Update
    /// skips UpdateInternal.
    /// </summary>
    protected bool _bFullyLoaded;
    /// <summary>
    /// When false, the user-close event neither hides the window nor sets the user-demand flag.
    /// </summary>
    protected bool _bEnableSelfHiding = true;
    /// <summary>
    /// Cleared in Start and on every ShowWindowInternal, and set true only when a user-close event
    /// triggers the hide.
    /// </summary>
    protected bool _bWindowWasHidedOnUserDemand = true;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    /// 
    protected override void Awake()
    {
        // The lookup runs before base.Awake, using popupType as it stands at that moment.
        descriptor = PopupManager.GetPopupDescriptor(popupType);
        base.Awake();
        BaseLayer = LayerMask.LayerToName(this.gameObject.layer);
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        // Cleared here because the field initialiser starts it as true.
        _bWindowWasHidedOnUserDemand = false;
        foreach (GameObject go in myButtons)
        {
            // A null entry in myButtons would fail here, because only OnDestroy checks entries for
            // null.
            BaseButton baseBut = go.GetComponent<BaseButton>();

            if (baseBut != null)
            {
                baseBut.OnClickAction += OnWindowButtonClick;
                baseBut.OnGreyedOutClickAction += OnWindowGreyedOutButtonClick;
            }
        }

        if (popupBaseControls != null)
        {
            // Base controls are initialised before subscribing, so the close button is set up
            // before any close event can reach OnUserClosePopup.
            popupBaseControls.GetComponent<PopupBaseControl>().InitWindowBaseControls();
            popupBaseControls.GetComponent<PopupBaseControl>().OnUserClosePopupEvent += OnUserClosePopup;
        }
        else if (GetType() != typeof(BasePopupProxy))
        {
            // BasePopupProxy is exempt from this warning.
            DebugUtils.LogWarning("Popup doesn't have base controls | Popup Name = " + this.name);
        }

        if (scaleUpToScreenHeight)
        {
            // Example: with a scene height of 960 and a windowSize height of 640, popupScale is
            // 1.5, so x and y are scaled by 1.5 and z stays 1.
            Vector2 sceneSize = Usefull.Sprite.GetSceneSize();
            Vector2 popupSize = this.popupBaseControls.GetComponent<PopupBaseControl>().windowSize;
            float popupScale = sceneSize.y / (float)popupSize.y;
            this.gameObject.transform.localScale = new Vector3(popupScale, popupScale, 1);
        }
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected override void OnDestroy()
    {
        // Removes the same delegates that Start added, so the base control and the buttons stop
        // calling into a destroyed popup.
        if (popupBaseControls != null)
        {
            popupBaseControls.GetComponent<PopupBaseControl>().OnUserClosePopupEvent -= OnUserClosePopup;
        }

        foreach (GameObject go in myButtons)
        {
            // Skips buttons that have already been destroyed.
            if (go != null)
            {
                BaseButton baseBut = go.GetComponent<BaseButton>();
                if (baseBut != null)
                {
                    baseBut.OnClickAction -= OnWindowButtonClick;
                    baseBut.OnGreyedOutClickAction -= OnWindowGreyedOutButtonClick;
                }
            }
        }

        // The base teardown runs last, after every subscription has been removed.
        base.OnDestroy();
    }

    /// <summary>
    /// Base parameters for ShowWindow. Subclasses derive their own types and downcast in their
    /// ShowWindow overrides, so the runtime type must match the popup being shown.
    /// </summary>
    public class PopupParams
    {
        public float fFadingTime;
        public PopupParams(float fadeTime)
        {
            fFadingTime = fadeTime;
        }
    }

    /// <summary>
    /// Shows the window.
    /// </summary>
    /// <param name="showParams">Show parameters.</param>
    public virtual void ShowWindow(PopupParams showParams)
    {
    }

    /// <summary>
    /// Shows the window internal.
    /// </summary>
    /// <param name="fadingTime">Fading time.</param>
    protected virtual void ShowWindowInternal(float fadingTime)
    {
        // Order matters: the show fade starts first, then the close button is refreshed, the
        // user-demand flag is cleared, UpdateInternal is enabled and the open event is logged.
        Show(fadingTime);
        popupBaseControls.GetComponent<PopupBaseControl>().RefreshCloseButton();

        _bWindowWasHidedOnUserDemand = false;

        _bFullyLoaded = true;

        // Logged on every show, not only the first.
        LogPopupShowBIEvent();
    }

    /// <summary>
    /// Hides the internal.
    /// </summary>
    /// <param name="fadingTime">Fading time.</param>
    protected override void HideInternal(float fadingTime)
    {
        // A hide on an already hidden popup returns here, so the manager is not notified again and
        // the mask is not faded a second time.
        if (GetVisibilityState() == BaseControl.VisibilityState.HIDE)
        {
            return;
        }

        // The manager is told before the base fade starts, while PopupHided in OnHideCompleted
        // reports the end of the fade.
        if (Singleton.GuiManager.Popups != null)
            Singleton.GuiManager.Popups.HidePopup(this);

        base.HideInternal(fadingTime);

        if (Singleton.GuiManager.Popups != null)
        {
            // Only popups with maskEnable fade the mask out, matching the proxy loader, which
            // shows the mask only for such popups.
            if (maskEnable == true)
                Singleton.GuiManager.Popups.ShowBackgroundMask(false,
                                                    fadingTime,
                                                    false);
        }
    }

    /// <summary>
    /// Raises the hide completed event.
    /// </summary>
    protected override void OnHideCompleted()
    {
        base.OnHideCompleted();

        // Runs after the base hide has completed, so the manager learns of the finished hide only
        // once the fade is over.
        if (Singleton.GuiManager.Popups != null)
            Singleton.GuiManager.Popups.PopupHided(this);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // UpdateInternal runs only after ShowWindowInternal has completed once and while the popup
        // is not hidden.
        if (_bFullyLoaded == false)
            return;

        if (IsHided() == true)
            return;

        UpdateInternal();
    }

    /// <summary>
    /// Updates the internal.
    /// </summary>
    protected virtual void UpdateInternal()
    {
    }

    /// <summary>
    /// Raises the user close popup event.
    /// </summary>
    protected virtual void OnUserClosePopup()
    {
        // The flag is set before Hide so that code reacting to the hide can tell a user close from
        // a programmatic one.
        if (_bEnableSelfHiding)
        {
            _bWindowWasHidedOnUserDemand = true;
            Hide();
        }
    }

    /// <summary>
    /// Sets the pop up parameters.
    /// Use this method to send additional parameters to your populat.
    /// </summary>
    /// <param name="paramsList">Parameters list.</param>
    public virtual void SetPopUpParams(params object[] paramsList)
    {
    }

    /// <summary>
    /// Raises the focus gain event.
    /// </summary>
    public void OnFocusGain()
    {
        // Repeated gain calls return early, so OnFocusGainInternal runs once until focus is lost
        // again.
        if (_bHasFocus == true)
            return;

        _bHasFocus = true;
        OnFocusGainInternal();
    }

    /// <summary>
    /// Raises the focus gain internal event.
    /// </summary>
    public virtual void OnFocusGainInternal()
    {
    }

    /// <summary>
    /// Raises the focus lost event.
    /// </summary>
    public void OnFocusLost()
    {
        // Mirrors OnFocusGain: OnFocusLostInternal runs only on a change from focused to
        // unfocused.
        if (_bHasFocus == false)
            return;

        _bHasFocus = false;
        OnFocusLostInternal();
    }

    /// <summary>
    /// Raises the focus lost internal event.
    /// </summary>
    public virtual void OnFocusLostInternal()
    {
    }

    /// <summary>
    /// Raises the window button click event.
    /// </summary>
    /// <param name="button">Button.</param>
    protected virtual void OnWindowButtonClick(GameObject button)
    {
        // Overrides call this first; the early return only leaves this method, so each override
        // checks state on its own.
        if (IsEnabled() == false)
            return;
    }

    /// <summary>
    /// Raises the window greyed out button click event.
    /// </summary>
    /// <param name="button">Button.</param>
    protected virtual void OnWindowGreyedOutButtonClick(GameObject button)
    {
        if (IsEnabled() == false)
            return;
    }

    /// <summary>
    /// Maps popupType to its POPUP_OPENED_BAEVENT value and logs it through the BI manager.
    /// BLOCK_CURTAIN and STORY_CHARACTER_TEXT_POPUP log nothing, and any type without a case
    /// reaches the default error, so each new popup type needs a case here.
    /// </summary>
    private void LogPopupShowBIEvent()
    {
        switch (this.popupType)
        {
            case PopupManager.EPopupType.AMMO_STORAGE_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.AMMO_STORAGE);
                }
                break;

            case PopupManager.EPopupType.ARMORY_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.ARMORY);
                }
                break;

            // An empty case, so curtain shows are not logged and do not reach the error branch.
            case PopupManager.EPopupType.BLOCK_CURTAIN:
                {
                }
                break;

            case PopupManager.EPopupType.CANTOR_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.CANTOR);
                }
                break;

            case PopupManager.EPopupType.CATAPULT_WORKSHOP_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.CATAPULT_WORKSHOP);
                }
                break;

            case PopupManager.EPopupType.DEBUG_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.DEBUG);
                }
                break;

            case PopupManager.EPopupType.FIND_USER_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.FIND_USER);
                }
                break;

            case PopupManager.EPopupType.INFO_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.INFO);
                }
                break;

            case PopupManager.EPopupType.LABORATORY_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.LABORATORY);
                }
                break;

            case PopupManager.EPopupType.MAP_SLOT_CONTEXT_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.MAP_SLOT_CONTEXT);
                }
                break;

            case PopupManager.EPopupType.MESSAGE_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.MESSAGE);
                }
                break;

            case PopupManager.EPopupType.NOTIFICATION_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.NOTIFICATION);
                }
                break;

            case PopupManager.EPopupType.PROFILE_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.PROFILE);
                }
                break;

            case PopupManager.EPopupType.SHOP_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.SHOP);
                }
                break;

            case PopupManager.EPopupType.STORY_CHARACTER_TEXT_POPUP:
                {
                }
                break;

            case PopupManager.EPopupType.SUMMARY_POPUP:
                {
                    // The event name differs from the popup type name here, as it does for
                    // VIDEO_POPUP, PROMOTED_POPUP and ACHIEVEMENT_POPUP.
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.BATTLE_SUMMARY);
                }
                break;

            case PopupManager.EPopupType.UPGRADE_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.UPGRADE);
                }
                break;

            case PopupManager.EPopupType.USERNAME_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.USERNAME);
                }
                break;

            case PopupManager.EPopupType.VIDEO_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.FREE_GEMS_VIDEO);
                }
                break;
            case PopupManager.EPopupType.DEFENCE_RAPORT_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.DEFENCE_RAPORT);
                }
                break;
            case PopupManager.EPopupType.LEAGUE_INFO_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.LEAGUE_INFO);
                }
                break;
            case PopupManager.EPopupType.MY_LEAGUE_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.MY_LEAGUE);
                }
                break;

            case PopupManager.EPopupType.TOP_PLAYERS_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.TOP_PLAYERS);
                }
                break;

            case PopupManager.EPopupType.ACHIEVEMENT_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.ACHIEVEMENTS);
                }
                break;

            case PopupManager.EPopupType.CLANS_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.CLANS);
                }
                break;
            case PopupManager.EPopupType.OPTIONS_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.OPTIONS);
                }break;

            case PopupManager.EPopupType.PROMOTED_POPUP:
                {
                    Singleton.BIManager.LogEvent<BIManager.POPUP_OPENED_BAEVENT>(BIManager.POPUP_OPENED_BAEVENT.PROMOTED_LEADERBOARDS);
                }
                break;
            default:
                // Reached by any popup type without a case above, including types added later.
                DebugUtils.LogError("Undefined popup! Please add BI log to all popups!");
                break;
        }
    }
}
