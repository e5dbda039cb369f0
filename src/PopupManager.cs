/*
 * Keeps track of every popup window under this object. It decides by level whether a requested
 * popup may show now or must wait in a first-in-first-out queue, and it keeps the shared
 * background mask, layers and focus in step with the foremost visible popup. Child popups found at
 * Start are registered directly; other types get an empty BasePopupProxy object built from
 * GetPopupDescriptor's window name, which ReplacePopupProxy later swaps for the loaded popup while
 * keeping its queue slots. ShowPopup either shows through ShowPopupAndMask or enqueues, and
 * PopupHided pulls the queue head once its level is free. allPopups, allPopupsExceptBars,
 * popupsList and currentPopup are shared by all of these, popupsList exists only after Start, and
 * GetLabelBounds measures text on a hidden reference label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Usefull;
using Color = UnityEngine.Color;

using UnityEngine;

public class PopupManager : BaseControlContainer
{
   
    /// <summary>
    /// Typed handles are filled only by SetPopupHandler, either from LinkPopupToParent or for child
    /// popups found at Start, so each stays null while only a proxy exists for its type.
    /// GetForemostPopup, CanIShowThisPopup and HideCurtain read BlockCurtain directly, so a
    /// BlockCurtain child is expected to be present when Start runs.
    /// </summary>
    public BlockCurtain BlockCurtain { get; private set; }
    public MessagePopup MessagePopup { get; private set; }
    public ShopPopup ShopPopup { get; private set; }
    public AmmoStoragePopup AmmoStoragePopup { get; private set; }
    public ArmoryPopup ArmoryPopup { get; private set; }
    public InfoPopup InfoPopup { get; private set; }
    public FindUserPopup FindUserPopup { get; private set; }
    public SummaryPopup SummaryPopup { get; private set; }
    public LaboratoryPopup LaboratoryPopup { get; private set; }
    public CatapultWorkshopPopup CatapultWorkshopPopup { get; private set; }
    public UpgradePopup UpgradePopup { get; private set; }
    public CantorPopup CantorPopup { get; private set; }
	public DebugPopup DebugPopup { get; private set; }
    public NotificationPopup NotificationPopup { get; private set; }
    public MapSlotContextPopup MapSlotContextPopup { get; private set;}
    public UsernamePopup UsernamePopup { get; private set;}
    public StoryCharacterTextPopup StoryCharacterTextPopup { get; private set; }
    public ProfilePopup ProfilePopup { get; private set; }
    public DefenceRaportPopup DefenceRaportPopup { get; private set; }
    public LeagueInfoPopup LeagueInfoPopup { get; private set; }
    public MyLeaguePopup MyLeaguePopup { get; private set; }
    public TopPlayersPopup TopPlayersPopup { get; private set; }
    public VideoPopup VideoPopup { get; private set; }
    public AchievementPopup AchievementPopup { get; private set; }
    public ClansPopup ClansPopup { get; private set; }
    public PromotedPopup PromotedPopup { get; private set; }
    public OptionsPopup OptionsPopup { get; private set; }      
    
    /// <summary>
    /// Values key GetPopupDescriptor and SetPopupHandler and are matched against
    /// BasePopup.popupType. Members count up from 0 in declaration order, while DEBUG_POPUP has its
    /// own explicit value, so inserting members elsewhere does not shift it.
    /// </summary>
    public enum EPopupType
    {
        BLOCK_CURTAIN,
        MESSAGE_POPUP,
        SHOP_POPUP,
		USERNAME_POPUP,
        AMMO_STORAGE_POPUP,
        ARMORY_POPUP,
        INFO_POPUP,
        FIND_USER_POPUP,
        SUMMARY_POPUP,
        LABORATORY_POPUP,
        CATAPULT_WORKSHOP_POPUP,
        UPGRADE_POPUP,
        CANTOR_POPUP,
        NOTIFICATION_POPUP,
        MAP_SLOT_CONTEXT_POPUP,
        STORY_CHARACTER_TEXT_POPUP,
        PROFILE_POPUP,
        DEFENCE_RAPORT_POPUP,
        LEAGUE_INFO_POPUP,
        MY_LEAGUE_POPUP,
        TOP_PLAYERS_POPUP,
        VIDEO_POPUP,
        ACHIEVEMENT_POPUP,
        CLANS_POPUP,
        PROMOTED_POPUP,
        OPTIONS_POPUP,
		DEBUG_POPUP=42
    }
    /// <summary>
    /// Order matters because levels are compared with &gt;=. LEVEL_BARS is lowest and LEVEL_CURTAIN
    /// highest, and popups at either of those two levels are kept out of allPopupsExceptBars. For
    /// example, a LEVEL_2 request is blocked while any LEVEL_2 to LEVEL_6 popup in that list is
    /// shown.
    /// </summary>
    public enum EPopupLevel
    {
        LEVEL_BARS = 0,
        LEVEL_0,
        LEVEL_1,
        LEVEL_2,
        LEVEL_3,
        LEVEL_4,
        LEVEL_5,
        LEVEL_6,
        LEVEL_CURTAIN
    }
       
   
    /// <summary>
    /// Static data for one popup type: its type, its stacking level and the window name that a
    /// proxy loads. The parameterless constructor leaves the name null, type BLOCK_CURTAIN (0) and
    /// level LEVEL_BARS (0).
    /// </summary>
    public class PopupDescriprtor
    {
        public PopupDescriprtor() { }
        public PopupDescriprtor(EPopupType eType, EPopupLevel eLevel, string window = null)
        {
            ePopupType = eType;
            ePopupLevel = eLevel;
            windowName = window;
        }
        /// <summary>
        /// A non-null name is what lets CreatePopupProxy build a proxy. Every named EPopupType has
        /// a case in GetPopupDescriptor, so only a value outside the enum gets a null name.
        /// </summary>
        public bool IsLazyLoaded() { return windowName != null; }
        
        public EPopupType ePopupType;
        public EPopupLevel ePopupLevel;
        public string windowName;
    }
 
    //STRUCTS
    private struct PopupWithParams
    {
        /// <summary>
        /// Pairs a queued popup with the params it was requested with, so it shows later exactly as
        /// asked.
        /// </summary>
        public BasePopup popup;
        public BasePopup.PopupParams popupParams;
    }

    //VARIABLES

    private Color _cDarkerMaskColor = new Color ( 0.0f, 0.0f, 0.0f, 0.7058824f); 

    /// <summary>
    /// Shared dimming sprite, stretched to full screen and hidden at Start, then shown and hidden
    /// by ShowBackgroundMask and moved in z to the current popup. Start uses it without a null
    /// check, so it must be assigned before Start runs.
    /// </summary>
    public GameObject backgroundMask;

    /// <summary>
    /// Off-screen label created once at Start; GetLabelBounds copies another label's settings onto
    /// it to measure text.
    /// </summary>
    private GameObject referLabel;
    private TextMesh referLabelMesh;
    private TextFieldExtension referLabelExtension;


    /// <summary>
    /// Waiting popups in arrival order: ShowPopup appends, PopupHided takes only index 0,
    /// HideCurtain and ReplacePopupProxy edit entries, and HideAllPopups empties it.
    /// </summary>
    private List<PopupWithParams> popupsList;
    /// <summary>
    /// Recomputed by ShowBackgroundMask through GetForemostPopup; the previous value receives
    /// OnFocusLost when it changes.
    /// </summary>
    public BasePopup currentPopup { get; private set; }
    
    /// <summary>
    /// Every registered popup and proxy, in registration order. GetPopup returns the first entry
    /// with a matching type.
    /// </summary>
    private List<BasePopup>allPopups = new List<BasePopup>();   //includes level warteki bars
    /// <summary>
    /// Holds only popups whose level is neither LEVEL_BARS nor LEVEL_CURTAIN, so BlockCurtain and
    /// DEBUG_POPUP are absent. Level checks, mask decisions and the foremost search all scan this
    /// list.
    /// </summary>
    private List<BasePopup> allPopupsExceptBars = new List<BasePopup>();
  

    /// <summary>
    /// The order of steps matters: HideAllPopups clears popupsList, so the list must exist first.
    /// Its call to ShowBackgroundMask reaches GetForemostPopup, which reads BlockCurtain, and that
    /// handle is set in AddStaticPopups.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // On the BEGIN phase of any scene close, OnSceneClose hides everything.
        Singleton.ScenesManager.OnSceneClose += OnSceneClose;
        // Registering here makes Singleton.GuiManager.Popups non-null, which PreloadWindow
        // requires before it does anything.
        Singleton.GuiManager.Popups = this;
   
        popupsList = new List<PopupWithParams>();
        AddStaticPopups();

        // Creates the reference label only once, even if Start logic runs with it already set.
        if (referLabel == null)
        {
            referLabel = Instantiate(Resources.Load("Prefabs/GUI/Controls/ReferLabel")) as GameObject;
            referLabel.transform.parent = transform;
            referLabel.transform.localScale = Vector3.one; 
            // Parks the label far along x from the popup layout; its text is used only for
            // measurement.
            referLabel.transform.localPosition = new Vector3(1000000, 0, -100);
            referLabelMesh = referLabel.GetComponent<TextMesh>();
            referLabelExtension = referLabel.GetComponent<TextFieldExtension>();
        }
       
        // Stretches the mask, resets its scale to one and hides it at once with zero fade.
        Usefull.Sprite.SetSpriteToFullscreen(backgroundMask.GetComponent<tk2dSlicedSprite>(), 3);
        backgroundMask.transform.localScale = new Vector3 (1, 1, 1);
        backgroundMask.GetComponent<BaseGraphicControl>().Hide(0);
        // Starts with every popup hidden, an empty queue and no current popup.
        HideAllPopups();

    }

    /// <summary>
    /// Reparenting through transform.parent preserves world scale and so alters localScale under a
    /// scaled parent; saving and restoring the local scale keeps the prefab's own value. This only
    /// attaches the object, raises a clipping REFRESH and sets the typed handle. Registration in
    /// allPopups happens through AddPopup or ReplacePopupProxy.
    /// </summary>
    public void LinkPopupToParent(GameObject go, EPopupType popupType)
    {
        Vector3 scale = go.transform.localScale;
        go.transform.parent = gameObject.transform;
        go.transform.localScale = scale;
        Singleton.SiEventManager.RaiseSiEvent(GUIClippingViewport.ClippingEvents.EventType.REFRESH);

        SetPopupHandler(go, popupType);
        
    }


    /// <summary>
    /// Maps a type to its typed property via GetComponent, overwriting any earlier handle. If the
    /// object lacks that component, the property becomes null. Every named EPopupType has a case,
    /// and any other value changes nothing.
    /// </summary>
    private void SetPopupHandler(GameObject go, EPopupType popupType)
    {

        switch (popupType)
        {
            case EPopupType.BLOCK_CURTAIN:
                BlockCurtain = go.GetComponent<BlockCurtain>();
                break;

            case EPopupType.MESSAGE_POPUP:
                MessagePopup = go.GetComponent<MessagePopup>();
                break;

            case EPopupType.SHOP_POPUP:
                ShopPopup = go.GetComponent<ShopPopup>();
                break;

            case EPopupType.AMMO_STORAGE_POPUP:
                AmmoStoragePopup = go.GetComponent<AmmoStoragePopup>();
                break;

            case EPopupType.ARMORY_POPUP:
                ArmoryPopup = go.GetComponent<ArmoryPopup>();
                break;

            case EPopupType.INFO_POPUP:
                InfoPopup = go.GetComponent<InfoPopup>();
                break;

            case EPopupType.FIND_USER_POPUP:
                FindUserPopup = go.GetComponent<FindUserPopup>();
                break;

            case EPopupType.SUMMARY_POPUP:
                SummaryPopup = go.GetComponent<SummaryPopup>();
                break;

            case EPopupType.LABORATORY_POPUP:
                LaboratoryPopup = go.GetComponent<LaboratoryPopup>();       
                break;

            case EPopupType.CATAPULT_WORKSHOP_POPUP:
                CatapultWorkshopPopup = go.GetComponent<CatapultWorkshopPopup>();
                break;

            case EPopupType.UPGRADE_POPUP:
                UpgradePopup = go.GetComponent<UpgradePopup>();
                break;

            case EPopupType.CANTOR_POPUP:
                CantorPopup = go.GetComponent<CantorPopup>();
                break;

            case EPopupType.NOTIFICATION_POPUP:
                NotificationPopup = go.GetComponent<NotificationPopup>();
                break;
				
			case EPopupType.DEBUG_POPUP:
				DebugPopup = go.GetComponent<DebugPopup>();
				break;

            case EPopupType.MAP_SLOT_CONTEXT_POPUP:
                MapSlotContextPopup = go.GetComponent<MapSlotContextPopup>();
                break;

		    case EPopupType.USERNAME_POPUP:
                UsernamePopup = go.GetComponent<UsernamePopup>();
                break;
              
            case EPopupType.PROFILE_POPUP:
                ProfilePopup = go.GetComponent<ProfilePopup>();
                break;

		  	case EPopupType.STORY_CHARACTER_TEXT_POPUP:
                StoryCharacterTextPopup = go.GetComponent<StoryCharacterTextPopup>();
               break;
            
            case EPopupType.DEFENCE_RAPORT_POPUP:
                DefenceRaportPopup = go.GetComponent<DefenceRaportPopup>();
               break;

			case EPopupType.LEAGUE_INFO_POPUP:
	            LeagueInfoPopup = go.GetComponent<LeagueInfoPopup>();
                break;

			case EPopupType.MY_LEAGUE_POPUP:
                MyLeaguePopup = go.GetComponent<MyLeaguePopup>();
                break;
            
            case EPopupType.TOP_PLAYERS_POPUP:
                TopPlayersPopup = go.GetComponent<TopPlayersPopup>();
                break;

            case EPopupType.VIDEO_POPUP:
                VideoPopup = go.GetComponent<VideoPopup>();
                break;

		  	case EPopupType.ACHIEVEMENT_POPUP:
                AchievementPopup = go.GetComponent<AchievementPopup>();
                break;

            case EPopupType.CLANS_POPUP:
                ClansPopup = go.GetComponent<ClansPopup>();
                break;

            case EPopupType.PROMOTED_POPUP:
                PromotedPopup = go.GetComponent<PromotedPopup>();
                break;

            case EPopupType.OPTIONS_POPUP:
                OptionsPopup = go.GetComponent<OptionsPopup>();
               break;

        }

    }
    

    private void AddStaticPopups()
    {
        //add static popups; currently BlockCurtain and xBars
        for (int i = 0; i < transform.childCount; ++i)
        {
            // Children without a BasePopup are skipped. Child order becomes registration order,
            // which decides ties in GetPopup and GetForemostPopup.
            var popup = transform.GetChild(i).GetComponent<BasePopup>();
            if (popup == null) continue;

            SetPopupHandler(popup.gameObject, popup.popupType);
            AddPopup(popup);

        }
    }

    /// <summary>
    /// Fixed table from type to level and window name. For example, INFO_POPUP maps to LEVEL_2 with
    /// "InfoPopup", so it can show over SHOP_POPUP at LEVEL_1, while a SHOP_POPUP request made
    /// during it is queued. DEBUG_POPUP shares LEVEL_CURTAIN with BLOCK_CURTAIN.
    /// </summary>
    public static PopupDescriprtor GetPopupDescriptor(PopupManager.EPopupType eType)
    {
        switch (eType)
        {
            case EPopupType.BLOCK_CURTAIN:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_CURTAIN, "BlockCurtain");

            case EPopupType.MESSAGE_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_6, "MessagePopup");

            case EPopupType.SHOP_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "ShopPopup");

            case EPopupType.AMMO_STORAGE_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "AmmoStoragePopup");

            case EPopupType.ARMORY_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "ArmoryPopup");

            case EPopupType.INFO_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_2, "InfoPopup");

            case EPopupType.FIND_USER_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "FindUserPopup");

            case EPopupType.SUMMARY_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "SummaryPopup");

            case EPopupType.LABORATORY_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "LaboratoryPopup");

            case EPopupType.CATAPULT_WORKSHOP_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "CatapultWorkshopPopup");

            case EPopupType.UPGRADE_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_2, "UpgradePopup");

            case EPopupType.CANTOR_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_3, "CantorPopup");

		    case EPopupType.DEBUG_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_CURTAIN, "DebugPopup");

            case EPopupType.NOTIFICATION_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "NotificationPopup");

            case EPopupType.MAP_SLOT_CONTEXT_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "MapSlotContextPopup");

            case EPopupType.USERNAME_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "UsernamePopup");

            case EPopupType.STORY_CHARACTER_TEXT_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_3, "StoryCharacterTextPopup");

            case EPopupType.PROFILE_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_2, "ProfilePopup");

            case EPopupType.DEFENCE_RAPORT_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_3, "DefenceRaportPopup");
		
			case EPopupType.LEAGUE_INFO_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "LeagueInfoPopup");

			case EPopupType.MY_LEAGUE_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "MyLeaguePopup");

			case EPopupType.TOP_PLAYERS_POPUP:
				return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "TopPlayersPopup");

			case EPopupType.VIDEO_POPUP:
				return new PopupDescriprtor(eType, EPopupLevel.LEVEL_2, "VideoPopup");

            case EPopupType.ACHIEVEMENT_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "AchievementPopup");

			case EPopupType.CLANS_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "ClansPopup");

            case EPopupType.PROMOTED_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_3, "PromotedPopup");

            case EPopupType.OPTIONS_POPUP:
                return new PopupDescriprtor(eType, EPopupLevel.LEVEL_1, "OptionsPopup");

            // Returns a null window name, which makes CreatePopupProxy return null so that
            // ShowPopup silently does nothing.
            default:
                return new PopupDescriprtor();
        }

    }

    /// <summary>
    /// There is no duplicate check, so adding the same popup twice lists it twice. descriptor must
    /// already be set, because its level decides which lists take the popup.
    /// </summary>
    public void AddPopup(BasePopup popup)
    {
	    var componentRenderingOrder = popup.GetComponent<ComponentRenderPriorityOffset>();
        if (componentRenderingOrder != null)
        {
                componentRenderingOrder.SetRenderQueueValue();
        }
        allPopups.Add(popup);
        if ((popup.descriptor.ePopupLevel != EPopupLevel.LEVEL_BARS) && (popup.descriptor.ePopupLevel != EPopupLevel.LEVEL_CURTAIN))
        {
            allPopupsExceptBars.Add(popup);
        }
    }


    protected override void Update()
    {
        base.Update();
    }


    /// <summary>
    /// Clearing the queue here keeps popups queued in a closing scene from appearing later.
    /// </summary>
    private void OnSceneClose(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        if (phase == ScenesManager.LevelStatePhase.BEGIN)
        {
            HideAllPopups();
        }
    }
    
       /// <summary>
       /// The queue is cleared before anything hides, so PopupHided finds nothing to pull
       /// meanwhile. The forced mask hide runs while popups are still visible, so currentPopup is
       /// reset to null directly afterwards. Bars and the curtain are hidden too.
       /// </summary>
       private void HideAllPopups(float fFadeTime = 0f)
    {
        popupsList.Clear();
        ShowBackgroundMask(false, fFadeTime, true);
        foreach (var popup in allPopups)
        {
            popup.Hide(fFadeTime);

        }
        currentPopup = null;
    }

	/// <summary>
	/// Hides the level-checked popups only: bars, BlockCurtain and DEBUG_POPUP stay, and the queue
	/// and mask are left untouched. Entries that are null, as destroyed Unity objects compare, are
	/// skipped.
	/// </summary>
	public void HideAllPopupsExceptBars(float fFadeTime = 0f)
    {
        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] != null)
            {
                allPopupsExceptBars[i].Hide(fFadeTime);
            }
        }
    }

    //POPUPS
   
    public void RegisterLoadedCallback(EPopupType popupType, PopupLoaded popupLoadedCallback)
    {
        // Expects a popup of this type to be registered already, for example by ShowPopup. If the
        // entry is still a proxy, the callback waits on its popupLoaded event; otherwise the popup
        // has already loaded and the callback runs immediately.
        BasePopup popup = GetPopup(popupType);

        // This is an exact type match, so a subclass of BasePopupProxy takes the immediate-call
        // branch.
        if (popup.GetType() == typeof(BasePopupProxy))
	    {
            (popup as BasePopupProxy).popupLoaded += popupLoadedCallback;
        }
	    else
        {
            popupLoadedCallback();
        }
    }

    /// <summary>
    /// Does nothing for unregistered types. For an already loaded popup there is nothing to detach,
    /// because Register invoked the callback instead of storing it.
    /// </summary>
    public void UnregisterLoadedCallback(EPopupType popupType, PopupLoaded popupLoadedCallback)
    {
        BasePopup popup = GetPopup(popupType);
        if (popup == null)
        {
            return;
        }

        if (popup.GetType() == typeof(BasePopupProxy))
	    {
            (popup as BasePopupProxy).popupLoaded -= popupLoadedCallback;
            DebugUtils.Log("Successfully unregistered callback:" + popupType);
        }
	    else
	    {
            DebugUtils.Log("Trying to unregister callback for already-loaded popup:" + popupType);
	    }
    }

    /// <summary>
    /// Builds an empty "proxyPopup" child with a BasePopupProxy that receives the descriptor and
    /// the first params. The caller must register the result with AddPopup.
    /// </summary>
    private BasePopup CreatePopupProxy(EPopupType popupType, BasePopup.PopupParams popupParams = null)
    {
        //check if the type can be lazy loaded
        var popupDescriptor = GetPopupDescriptor(popupType);
        if (!popupDescriptor.IsLazyLoaded()) return null;

        GameObject newGO = new GameObject("proxyPopup");
        newGO.transform.parent = gameObject.transform;
        BasePopupProxy popupProxyComponent = newGO.AddComponent<BasePopupProxy>();
        popupProxyComponent.InitParameters(popupDescriptor, popupParams);
        return popupProxyComponent;
    }

    //WindowPreload
    public static void PreloadWindow(EPopupType ePopupType)
    {
        // Returns silently until a manager has registered itself in Start, and it skips types
        // already registered as proxy or popup. Nothing is registered here, so GetPopup keeps
        // returning null for the type until something else adds it. The coroutine runs on
        // Singleton.Instance, not on this object.
        if (Singleton.GuiManager.Popups == null) return;

        //if already created ignore
        var popup = Singleton.GuiManager.Popups.GetPopup(ePopupType);
        if (popup != null) return;

        var popupDescriprtor = GetPopupDescriptor(ePopupType);

        Singleton.Instance.StartCoroutine(BasePopupProxy.PreloadWindowCoroutine(popupDescriprtor));
    }

    public void ShowPopup(EPopupType popupType, BasePopup.PopupParams popupParams = null, bool bForce = false)
    {
        // An unregistered type gets a new proxy that goes through the same level check below.
        BasePopup popup = GetPopup(popupType);

        if (popup == null)
        {
            popup = CreatePopupProxy(popupType, popupParams);
            if (popup == null) return;

            AddPopup(popup);
        }
        else
        {
            //the popup could have been set to the desired parent and still be in a proxy state
            if (popup.GetComponent<BasePopupProxy>() != null)
            {
                // GetPopup returned the first entry of this type, so when that entry is a proxy
                // this scan finds the same entry. Showing a type whose entry is still a proxy
                // therefore only logs and returns.
                for (int i = 0; i < allPopups.Count; ++i)
                {
                    if (allPopups[i].popupType == popupType)
                    {
                        if (allPopups[i].GetComponent<BasePopupProxy>() != null)
                        {
                            DebugUtils.LogWarning("Try to show popup, that is already on popup list, as a proxy. Chesk if ShowPopup isn't call twice");
                            return;
                        }
                    }
                }
            }
           


            // maksymalnie jeden popup LEVEL_BARS moze byc wyswietlony (tzn nie moze byc w toku ale moze sie wyswietlic juz wyswietlony)
            if (popup.descriptor.ePopupLevel == EPopupLevel.LEVEL_BARS)
            {
                // A bars popup that is already shown or showing is not shown again.
                if (popup.IsShowOrShowInProgress()) return;
            }
        }


        // When the level is blocked, the popup is appended to the queue with its params, and
        // ShowPopupQueue only logs the new state.
        bool bCanIShowThisPopup = CanIShowThisPopup(popup.descriptor.ePopupLevel);
        if (bCanIShowThisPopup)
        {
            ShowPopupAndMask(popup, popupParams);
        }
        else
        {
            //dodaje do kolejki
            PopupWithParams popupToAdd;
            popupToAdd.popup = popup;
            popupToAdd.popupParams = popupParams;
            popupsList.Add(popupToAdd);
            ShowPopupQueue();
        }

        //hide foreground popup if current popup's level is higher
        if (bForce && !bCanIShowThisPopup)
        {
            // Only queued requests with bForce get here. The foremost popup is hidden over 0.2s if
            // its level is at least the requested one, unless it is the curtain or LEVEL_6. For
            // example, forcing SHOP (LEVEL_1) while INFO (LEVEL_2) is shown hides INFO. The forced
            // popup still sits at the tail of the queue, so PopupHided shows it next only if
            // nothing else was waiting.
            var foregroundPopup = GetForemostPopup();
            if (foregroundPopup != null && foregroundPopup.descriptor.ePopupLevel >= popup.descriptor.ePopupLevel &&
                foregroundPopup.descriptor.ePopupLevel != EPopupLevel.LEVEL_CURTAIN &&
                foregroundPopup.descriptor.ePopupLevel != EPopupLevel.LEVEL_6)
                    foregroundPopup.Hide(0.2f);
        }
    }


    /// <summary>
    /// Hides every level-checked entry of this type with the given fade. Bars and curtain-level
    /// popups are not in the scanned list, and unregistered types are a no-op.
    /// </summary>
    public void HidePopupIfExists(EPopupType popupType, float fFadeTime = 0.2f)
    {
        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] != null)
            {
                if (allPopupsExceptBars[i].GetComponent<BasePopup>().popupType == popupType)
                {
                    allPopupsExceptBars[i].GetComponent<BaseControl>().Hide(fFadeTime);
                }
            }

        }
    }

    public void HidePopup(BasePopup popup)
    {
    }

    public void HideCurtain(BlockCurtain.ECurtainType eCurtainType)
    {
        //if only LEVEL_CURTAIN on stack
        if (popupsList.Count == 0)
        {
            // With an empty queue the curtain is hidden whatever its curtain type is.
            BlockCurtain.Hide(0.2f);
        }
        else
        {
            //find if visible on visible
            if ((BlockCurtain.IsShowOrShowInProgress()) && (BlockCurtain.GetCurtainType() == eCurtainType))
            {
                BlockCurtain.Hide(0.2f);
            }
            else
            {
                //if not then it should be on stack
                for (int i = 0; i < popupsList.Count; ++i)
                {
                    // Removes only the first queued curtain request of the matching type. Queued
                    // curtain entries are expected to carry BlockCurtainParams. If the visible
                    // curtain has another type and nothing queued matches, nothing changes.
                    if (popupsList[i].popup.popupType == EPopupType.BLOCK_CURTAIN)
                    {
                        if ((popupsList[i].popupParams as BlockCurtain.BlockCurtainParams).eCurtainType == eCurtainType)
                        {
                            popupsList.RemoveAt(i);
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the queue head is tried, so a later entry that could show still waits behind a blocked
    /// head, and at most one popup is shown per call. For example, with queue [INFO L2, SHOP L1]
    /// and nothing at level 2 or higher shown, INFO is removed and shown. SHOP then stays blocked
    /// by INFO until a later call.
    /// </summary>
    public void PopupHided(BasePopup popup)
    {
        if (popupsList.Count > 0)
        {
            //take first from queue
            PopupWithParams popupFromQueue = popupsList[0];
            if (CanIShowThisPopup(popupFromQueue.popup.descriptor.ePopupLevel))
            {
                // The entry is dequeued before showing, so the logged count already excludes it.
                popupsList.RemoveAt(0);
                ShowPopupQueue();
                ShowPopupAndMask(popupFromQueue.popup, popupFromQueue.popupParams);
            }
        }
    }

    /// <summary>
    /// Swaps a proxy for its loaded popup. The first entry of the type is removed from each
    /// registry, and every queued entry of the type is rewritten to the new popup with the given
    /// params. The popup is then re-added at the end of the registries, which moves it behind
    /// popups registered later. The returned entry must be a BasePopupProxy for the cast; it is
    /// null when no entry of the type existed.
    /// </summary>
    public BasePopupProxy ReplacePopupProxy(BasePopup popup, EPopupType popupType, BasePopup.PopupParams popupParams)
    {
        BasePopup popupToRemove = null;
        for (int i = 0; i < allPopups.Count; ++i)
        {
            if (allPopups[i].popupType == popupType)
            {
                popupToRemove = allPopups[i];
                allPopups.Remove(popupToRemove);
                break;
            }
        }

        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i].popupType == popupType)
            {
                popupToRemove = allPopupsExceptBars[i];
                allPopupsExceptBars.Remove(popupToRemove);
                break;
            }
        }

        for (int i = 0; i < popupsList.Count; ++i)
        {
            if (popupsList[i].popup.popupType == popupType)
            {
                popupToRemove = popupsList[i].popup;
                PopupWithParams popupWithParams;
                popupWithParams.popup = popup;
                popupWithParams.popupParams = popupParams;
                popupsList[i] = popupWithParams;
            }
        }

        AddPopup(popup);

        return (BasePopupProxy)popupToRemove;
    }



    private void ShowPopupAndMask(BasePopup popup, BasePopup.PopupParams popupParams)
    {
        // A proxy only receives ShowWindow; mask, layers and focus are left until the real popup
        // shows.
        popup.ShowWindow(popupParams);

        if (popup.GetType() == typeof(BasePopupProxy)) return; //we're still proxy; don't tweak ourselves

        //koryguje maske
        if (popup.descriptor.ePopupType == EPopupType.BLOCK_CURTAIN)
        {
            // Returning here also skips the currentPopup and focus update that ShowBackgroundMask
            // would make.
            if ((popupParams as BlockCurtain.BlockCurtainParams).eCurtainType == BlockCurtain.ECurtainType.LATE_LOAD_PAGES)
            {
                return; //block curtain late pages nie moze podnosic maski
            }
        }


        // The mask is raised only for a masked popup that ShowWindow actually put into showing.
        // Its fade time is read from popupParams, so a masked popup needs non-null params. Popups
        // without a mask do not recompute currentPopup here.
        if ((popup.maskEnable) && (popup.IsShowOrShowInProgress()))
        {
            ShowBackgroundMask(true, popupParams.fFadingTime);
        }
    }

    /// <summary>
    /// A missing mask returns before any focus update.
    /// </summary>
    public void ShowBackgroundMask(bool bShow, float fFadeTime, bool bForce = false)
    {
        if (backgroundMask == null)
        {
            return;
        }

        //FORCE hide tho mask
        if (!bShow)
        {
            // Only a forced call hides the mask unconditionally; an unforced hide request waits
            // for CanIHideMask below.
            if (bForce)
            {
                backgroundMask.GetComponent<BaseGraphicControl>().Hide(fFadeTime);
            }
        }

        // This check also runs when bShow is true, so a visible mask is hidden whenever no visible
        // masked popup remains in allPopupsExceptBars.
        if (backgroundMask.GetComponent<BaseGraphicControl>().IsShowOrShowInProgress())
        {
            if (CanIHideMask())
            {
                backgroundMask.GetComponent<BaseGraphicControl>().Hide(fFadeTime);
                }
        }
        else
        {
            if (bShow)
            {
                backgroundMask.GetComponent<BaseGraphicControl>().Show(fFadeTime);
            }
        }


        var lastPopup = currentPopup;
        // Recomputed on every call. OnFocusGain below fires each time the foremost popup exists,
        // even when it is unchanged.
        currentPopup = GetForemostPopup();

        if (currentPopup != null)
        {
            for (int i = 0; i < allPopupsExceptBars.Count; ++i)
            {
                if (allPopupsExceptBars[i].descriptor.ePopupType == EPopupType.BLOCK_CURTAIN) continue;
                // Popups that are hidden or hiding are moved to the GUI_MENU layer, as are the
                // current popup and the mask, keeping their layers in step.
                if (allPopupsExceptBars[i].IsHideOrHideInProgress())
                {
                    LayerUtils.SetLayerRecursively(allPopupsExceptBars[i].gameObject, LayerMask.NameToLayer("GUI_MENU"));
                }
            }

            LayerUtils.SetLayerRecursively(currentPopup.gameObject, LayerMask.NameToLayer("GUI_MENU")); //force coherence
            //set the same as current popup                 
            LayerUtils.SetLayerRecursively(backgroundMask, LayerMask.NameToLayer("GUI_MENU"));

            // Puts the mask at the current popup's depth, with x and y at zero.
            backgroundMask.transform.position = new Vector3(0, 0, currentPopup.transform.position.z);
            // Outside SCENE_OTHER the stored darker colour is used; inside SCENE_OTHER it is black
            // at alpha 0.7.
            if (Singleton.ScenesManager.GetSceneType() != ScenesManager.ESceneType.SCENE_OTHER)
            {
                backgroundMask.GetComponent<BaseGraphicControl>().SetColor(_cDarkerMaskColor, true, true); //czerni o pol tonu jezeli nie dynamic
            }
            else
            {
                Color c = Color.black;
                c.a = 0.7f;
                backgroundMask.GetComponent<BaseGraphicControl>().SetColor(c, true, true);
            }
            currentPopup.OnFocusGain();
        }

        // Fires even when no popup is foremost any more.
        if (lastPopup != null && lastPopup != currentPopup)
        {
            lastPopup.OnFocusLost();
        }
    }


    private BasePopup GetForemostPopup()
    {
        //first return BlockCurtain cause it's the highest priority
        if (BlockCurtain.IsShowOrShowInProgress())
        {
            return BlockCurtain;
        }

        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] == null) continue;

            if (allPopupsExceptBars[i].descriptor.ePopupLevel == EPopupLevel.LEVEL_6 &&
                allPopupsExceptBars[i].IsShowOrShowInProgress())
            {
                return allPopupsExceptBars[i];
            }
        }

        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] == null) continue;

            if (allPopupsExceptBars[i].descriptor.ePopupLevel == EPopupLevel.LEVEL_5 &&
                allPopupsExceptBars[i].IsShowOrShowInProgress())
            {
                return allPopupsExceptBars[i];
            }
        }

        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] == null) continue;

            if (allPopupsExceptBars[i].descriptor.ePopupLevel == EPopupLevel.LEVEL_4 &&
                allPopupsExceptBars[i].IsShowOrShowInProgress())
            {
                return allPopupsExceptBars[i];
            }
        }
        
        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] == null) continue;

            if (allPopupsExceptBars[i].descriptor.ePopupLevel == EPopupLevel.LEVEL_3 &&
                allPopupsExceptBars[i].IsShowOrShowInProgress())
            {
                return allPopupsExceptBars[i];
            }
        }
        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] == null) continue;

            if (allPopupsExceptBars[i].descriptor.ePopupLevel == EPopupLevel.LEVEL_2 &&
                allPopupsExceptBars[i].IsShowOrShowInProgress())
            {
                return allPopupsExceptBars[i];
            }
        }

        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] == null) continue;

            if (allPopupsExceptBars[i].descriptor.ePopupLevel == EPopupLevel.LEVEL_1 &&
                allPopupsExceptBars[i].IsShowOrShowInProgress())
            {
                return allPopupsExceptBars[i];
            }
        }

        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] == null) continue;

            if (allPopupsExceptBars[i].descriptor.ePopupLevel == EPopupLevel.LEVEL_0 &&
                allPopupsExceptBars[i].IsShowOrShowInProgress())
            {
                return allPopupsExceptBars[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Bars are always allowed. A curtain-level request, including DEBUG_POPUP, waits only on
    /// BlockCurtain. Any other level is blocked by a shown or showing popup of equal or higher
    /// level in allPopupsExceptBars. For example, LEVEL_2 is allowed over SHOP (L1) but blocked by
    /// CANTOR (L3) or another L2.
    /// </summary>
    private bool CanIShowThisPopup(EPopupLevel popupLevel)
    {

        if (popupLevel == EPopupLevel.LEVEL_BARS)
        {
            return true;
        }

        //jezeli poziom popup jest mniejszy niz gdziekolwiek w layery widocznych to nie moge go wyswietlic
        if (popupLevel == EPopupLevel.LEVEL_CURTAIN)
        {
            return !BlockCurtain.IsShowOrShowInProgress();
        }

        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] != null)
            {
                if (allPopupsExceptBars[i].descriptor.ePopupLevel >= popupLevel)
                {
                    if (allPopupsExceptBars[i].IsShowOrShowInProgress() == true)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Only level-checked popups count, so a visible masked curtain does not keep the mask up.
    /// </summary>
    private bool CanIHideMask()
    {
        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] != null)
            {
                if (allPopupsExceptBars[i].IsShowOrShowInProgress())
                {
                    if (allPopupsExceptBars[i].maskEnable == true)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Any state other than HIDE counts, so popups that are showing or still hiding count as well.
    /// </summary>
    public bool IsAnyPopupShown()
    {
        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] != null)
            {
                if (allPopupsExceptBars[i].GetVisibilityState() != BaseControl.VisibilityState.HIDE)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike IsAnyPopupShown, this counts only the fully SHOW state, skipping exceptPopup.
    /// </summary>
    public bool IsAnyPopupShownExcept(BasePopup exceptPopup)
    {
        for (int i = 0; i < allPopupsExceptBars.Count; ++i)
        {
            if (allPopupsExceptBars[i] != null && allPopupsExceptBars[i] != exceptPopup)
            {
                if (allPopupsExceptBars[i].GetVisibilityState() == BaseControl.VisibilityState.SHOW)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Linear search in registration order. It may return a proxy, and it returns null when the
    /// type is unregistered.
    /// </summary>
    public BasePopup GetPopup(EPopupType popupType)
    {
        for (int i = 0; i < allPopups.Count; ++i)
        {
            if (allPopups[i].popupType == popupType)
            {
                return allPopups[i];
            }
        }
        return null;
    }


    //koleje popupow
    public int GetQueueLength()
    {
        return popupsList.Count;
    }

    public bool IsAnyPopupShownOrInQueue()
    {
        // Uses IsAnyPopupShown's broad test, so a popup that is still fading out also counts.
        if (IsAnyPopupShown()) return true;

        if (popupsList.Count > 0) return true;

        return false;
    }

    private void ShowPopupQueue()
    {
        // Only logs the queue head and count; queued popups are shown by PopupHided.
        if (popupsList.Count > 0)
        {
            DebugUtils.Log("firstPopupFromQueue = " + popupsList[0].popup.name + "     | Queue Count = " + popupsList.Count);
        } 
        else
        {
            DebugUtils.Log("Queue Count = " + popupsList.Count);
        }
    }

    //MESSY METHODS - no chance to clear this out - better fix tmPro

    public Vector2 GetLabelBounds(TextMesh labelMesh, TextFieldExtension labelExtension, string sText = null)
    {
        // Returns the label size as world bounds times 100. With sText, the text passes through
        // the reference label's SetTextOnLabel after the label's settings are copied, so the
        // measured string is the one that extension produces.
        string strToSetup;
        
        if (sText == null)
        {
            strToSetup = labelMesh.text;
        }
        else
        {
            CopyLabelParameters(labelMesh, labelExtension);
            referLabelExtension.SetTextOnLabel(sText, true);
            strToSetup = referLabelMesh.text;
        }
        // Leading and trailing spaces get special handling only for single-line text.
        bool isSingleLine = strToSetup.IndexOf('\n') < 0;
        bool startsWithSpace = false;
        bool endsWithSpace = false;

        
        if (isSingleLine) {
            startsWithSpace = strToSetup.StartsWith(" ");
            endsWithSpace = strToSetup.EndsWith(" ");
        
        }

        if (referLabelMesh != null)
        {
            // The reference label is used when the label's BaseControl is inactive or the text is
            // padded with spaces.
            if (labelMesh.gameObject.GetComponent<BaseControl>().IsActive() == false || startsWithSpace || endsWithSpace)
            {
                //when true you can't calculate the size of the label properlym otherwise send it here.
                if (sText == null)
                {
                    // Without sText, the settings have not been copied yet.
                    CopyLabelParameters(labelMesh, labelExtension);
                }
                float characterOffset = 0;
                if (startsWithSpace || endsWithSpace)
                {
                    // For example, with " 12" the dot's width w is measured, then ". 12" with
                    // width W, giving W - w. The dot pins the space inside the measured bounds,
                    // and its width is taken back out, once per padded side.
                    referLabelMesh.text = ".";
                    
                    characterOffset = referLabelMesh.GetComponent<Renderer>().bounds.size.x;
                    if (startsWithSpace) strToSetup = "." + strToSetup;
                    if (endsWithSpace) strToSetup = strToSetup + ".";
                }
                referLabelMesh.text = strToSetup;
                var bounds = (Vector2)referLabelMesh.GetComponent<Renderer>().bounds.size;
                if (startsWithSpace) bounds.x -= characterOffset;
                if (endsWithSpace) bounds.x -= characterOffset;
                // Dividing by 0.01f multiplies by 100, so a bounds width of 1.5 returns 150; the
                // fallback below uses the same factor.
                return bounds / 0.01f; //scaled
            }
            
        }
        return (Vector2)labelMesh.GetComponent<Renderer>().bounds.size/ 0.01f;
    }

    private void CopyLabelParameters(TextMesh labelMesh, TextFieldExtension labelExtension)
    {
      
        // Font fields are assigned only when they differ; wrap limits and scale are always copied.
        if (referLabelMesh.characterSize != labelMesh.characterSize)
        {
            referLabelMesh.characterSize = labelMesh.characterSize;
        }

        if (referLabelMesh.fontSize != labelMesh.fontSize)
        {
            referLabelMesh.fontSize = labelMesh.fontSize;
        }


        if (referLabelMesh.fontStyle != labelMesh.fontStyle)
        {
            referLabelMesh.fontStyle = labelMesh.fontStyle;
        }
        if (referLabelMesh.font != labelMesh.font)
        {
            referLabelMesh.font = labelMesh.font;
        }
        

        // Copying the wrap limits makes SetTextOnLabel break lines as the source label would.
        referLabelExtension.maxWidth = labelExtension.maxWidth;
        referLabelExtension.maxChars = labelExtension.maxChars;
        referLabelExtension.maxLines = labelExtension.maxLines;

        //WAZNE!
        referLabel.transform.localScale = new Vector3(labelMesh.transform.lossyScale.x / 0.01f,
                                                      labelMesh.transform.lossyScale.y / 0.01f, 1);
    }
}
