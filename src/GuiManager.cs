/*
 * Holds shared GUI settings and reacts to a few app-wide events for the user interface. League
 * numbers 1 to 7 map to a fill colour and a gradient colour, and any other number falls back to
 * white. Once initialised, the object listens for scene loads through Singleton.ScenesManager and
 * drops that subscription on deinit. Handlers turn a profile pull result or a banned-account
 * answer into a popup or a mail composer. A start and a stop method share one field, and the
 * download callback always stops before starting, so that field tracks a single spinning
 * indicator.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class GuiManager : BaseSingletonObject
{
    public const float GUI_SCALE = 0.01f;
    /// <summary>
    /// Fade duration handed to both message popups built in this class.
    /// </summary>
    public const float STANDARD_FADE_TIME = 0.2f;
    public const float SLIDE_VS_CLICK_TOLERANCE = 25f;

    public Color baseEmptyLabelTextColor = new Color(0.37254903f, 0.78431374f, 0.78431374f, 1.0f);

    /// <summary>
    /// Read by GetLeagueColor, where league 3 returns colorLeague3 and so on; each colour has alpha
    /// 0.86, so it is slightly see-through.
    /// </summary>
    public Color colorLeague1 = new Color(0.41568628f, 0.31764707f, 0.3137255f, 0.86f);
    public Color colorLeague2 = new Color(0.52156866f, 0.59607846f, 0.7019608f, 0.86f);
    public Color colorLeague3 = new Color(0.69411767f, 0.54509807f, 0.32156864f, 0.86f);
    public Color colorLeague4 = new Color(0.19607843f, 0.54509807f, 0.7411765f, 0.86f);
    public Color colorLeague5 = new Color(0.47058824f, 0.2f, 0.54901963f, 0.86f);
    public Color colorLeague6 = new Color(0.6156863f, 0.1882353f, 0.28235295f, 0.86f);
    public Color colorLeague7 = new Color(0.26666668f, 0.22352941f, 0.7607843f, 0.86f);

    /// <summary>
    /// Counterparts read by GetLeagueGradientColor, with the same 1 to 7 numbering and the same
    /// alpha.
    /// </summary>
    public Color gradientColorLeague1 = new Color(0.54901963f, 0.37254903f, 0.23529412f, 0.86f);
    public Color gradientColorLeague2 = new Color(0.77254903f, 0.8392157f, 0.8745098f, 0.86f);
    public Color gradientColorLeague3 = new Color(0.96862745f, 0.7176471f, 0.25882354f, 0.86f);
    public Color gradientColorLeague4 = new Color(0.22352941f, 0.78431374f, 0.9843137f, 0.86f);
    public Color gradientColorLeague5 = new Color(0.6313726f, 0.1882353f, 0.6039216f, 0.86f);
    public Color gradientColorLeague6 = new Color(0.8352941f, 0.18039216f, 0.20784314f, 0.86f);
    public Color gradientColorLeague7 = new Color(0.3254902f, 0.22745098f, 0.972549f, 0.86f);

    public const string sDefaultItemIco = "shopRandomIcon";
    public const string sDefaultCharacterName = "characterRigged11";
    public const string sDefaultCharacterIconName = "_36_c_avatarIcoUnknown";
    public const string sDefaultBackgroundName = "profileBackground_00";
    public const string sDefaultDecorName = "profileDecor_00";
    public const string sDefaultGiftIcoName = "giftBoxItem";

    /// <summary>
    /// Both folder prefixes end in a slash, so a resource name can be appended directly, for
    /// example giving Textures/ProfileBackgrounds/profileBackground_00.
    /// </summary>
    public const string sProfileBackgroundsPath = "Textures/ProfileBackgrounds/";
    public const string sProfileDecorsPath = "Textures/ProfileDecors/";

    /// <summary>
    /// Maps league numbers 1 to 7 onto the matching colour field; 0, negative numbers and anything
    /// above 7 all return Color.white, so callers need no range check.
    /// </summary>
    public Color GetLeagueColor(int iLeague)
    {
        switch (iLeague)
        {
            case 1: return colorLeague1;
            case 2: return colorLeague2;
            case 3: return colorLeague3;
            case 4: return colorLeague4;
            case 5: return colorLeague5;
            case 6: return colorLeague6;
            case 7: return colorLeague7;
        }

        return Color.white;
    }

    /// <summary>
    /// Same mapping as GetLeagueColor but over the gradient fields, with white for any number
    /// outside 1 to 7.
    /// </summary>
    public Color GetLeagueGradientColor(int iLeague)
    {
        switch (iLeague)
        {
            case 1: return gradientColorLeague1;
            case 2: return gradientColorLeague2;
            case 3: return gradientColorLeague3;
            case 4: return gradientColorLeague4;
            case 5: return gradientColorLeague5;
            case 6: return gradientColorLeague6;
            case 7: return gradientColorLeague7;
        }
        return Color.white;
    }

    public PopupManager Popups { get; set; }
    public MessageManager Messages { get; set; }

    public string CurrentTheme { get; set; }
    public string CurrentParalax { get; set; }

    public bool activeQuestViewed { get; set; }

    /// <summary>
    /// Starting state before InitInternal runs: no theme selected, the default parallax, and the
    /// active quest counted as already viewed.
    /// </summary>
    public GuiManager()
    {
        CurrentTheme = "none";
        CurrentParalax = "default";
        activeQuestViewed = true;
    }

    ~GuiManager()
    {
    }

    protected override void InitInternal()
    {
        base.InitInternal();

        // Paired with the removal in DeinitInternal; event subscriptions stack, so a second init
        // without a deinit in between would run OnSceneLoad twice per scene event.
        Singleton.ScenesManager.OnSceneLoad += OnSceneLoad;
    }

    protected override void DeinitInternal()
    {
        // When Singleton.IsValid is false the unsubscribe is skipped and only the base deinit
        // runs.
        if (Singleton.IsValid)
        {
            Singleton.ScenesManager.OnSceneLoad -= OnSceneLoad;
        }

        base.DeinitInternal();
    }

    void OnSceneLoad(ScenesManager.ESceneType sceneType, ScenesManager.LevelStatePhase phase)
    {
        // BEGIN returns early. The END branch does nothing, so no phase currently triggers any
        // work here.
        if ((ScenesManager.LevelStatePhase.BEGIN == phase))
        {
            return;
        }

        if ((ScenesManager.LevelStatePhase.END == phase))
        {
        }
    }

    /// <summary>
    /// Runs with the user's answer: false does nothing, while true fetches the prepared
    /// banned-account email from DataManager and hands it to showMailComposer.
    /// </summary>
    void OnUseChooseContactWithSupport_Banned(bool bResult)
    {
        if (bResult)
        {
            DataManager.EmailDescription emailDescription = Singleton.DataManager.GetEmailDescriptionForBannedAccount();

            Singleton.ExternalUtillsManager.Implementation.showMailComposer(emailDescription);
        }
    }

    /// <summary>
    /// Chooses a popup per pull result: a hacked profile gets the hack message, the four
    /// incompatible, unreadable or uninitialised results share the auto-pull error message, and
    /// every other result shows nothing. Both popups use identical parameters apart from the
    /// message id.
    /// </summary>
    void User_OnProfileAutoPullError(DataManager.ProfileDataManager.ProfileDataPullResult obj)
    {
        switch (obj)
        {
            case DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_ERROR_PROFILE_HACKED:
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
                    new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_HACK,
                                                   MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT,
                                                   string.Empty,
                                                   string.Empty,
                                                   true,
                                                   STANDARD_FADE_TIME), false);
                break;
            case DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_CANCELED_PROFILE_IS_INCOMPATIBLE:
            case DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_ERROR_DESERIALIZE_PROFILE:
            case DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_ERROR_DESERIALIZE_VERSION:
            case DataManager.ProfileDataManager.ProfileDataPullResult.SYNC_PULL_CANCELED_PROFILE_NOT_INITIALIZED:
                Usefull.ShortCalls.ShowPopup(PopupManager.EPopupType.MESSAGE_POPUP,
                    new MessagePopup.MessageParams(MessagePopup.EMenuMassage.MESSAGE_AUTO_PROFILE_PULL_ERROR,
                                                   MessagePopup.EMessegeType.__MESSAGE_TYPE_COUNT,
                                                   string.Empty,
                                                   string.Empty,
                                                   true,
                                                   STANDARD_FADE_TIME), false);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Graphic currently shown as the download indicator; set by StartDownloadingVisualisation and
    /// cleared by StopDownloadingVisualisation, so null means nothing is shown.
    /// </summary>
    BaseGraphicControl _lastDownloadingAnimationGraphic = null;
    /// <summary>
    /// Stores the graphic even when it is null, then activates it and turns on rotation only if a
    /// RotateBehaviour is attached; a graphic without one is shown but stays still.
    /// </summary>
    void StartDownloadingVisualisation(BaseGraphicControl downloadingProgresGraphic)
    {
        _lastDownloadingAnimationGraphic = downloadingProgresGraphic;

        if (_lastDownloadingAnimationGraphic != null)
        {
            _lastDownloadingAnimationGraphic.Activate(true);

            RotateBehaviour rotateBehaviour = _lastDownloadingAnimationGraphic.GetComponent<RotateBehaviour>();
            if (rotateBehaviour)
            {
                rotateBehaviour.EnableRotate(true);
            }
        }
    }

    /// <summary>
    /// Undoes the start in reverse order, rotation off and then deactivate, and clears the field so
    /// that a second call does nothing.
    /// </summary>
    void StopDownloadingVisualisation()
    {
        if (_lastDownloadingAnimationGraphic != null)
        {
            RotateBehaviour rotation = _lastDownloadingAnimationGraphic.GetComponent<RotateBehaviour>();
            if (rotation)
            {
                rotation.EnableRotate(false);
            }

            _lastDownloadingAnimationGraphic.Activate(false);

            _lastDownloadingAnimationGraphic = null;
        }
    }

    /// <summary>
    /// Stopping first on a start hides an indicator left from an earlier download before the new
    /// one is shown, even when the same graphic is passed twice.
    /// </summary>
    void OnLevelDownloadCallback(bool startDownload, BaseGraphicControl downloadingProgresGraphic)
    {
        if (startDownload)
        {
            StopDownloadingVisualisation();
            StartDownloadingVisualisation(downloadingProgresGraphic);
        }
        else
        {
            StopDownloadingVisualisation();
        }
    }

    /// <summary>
    /// Returns false while no PopupManager has been assigned instead of throwing.
    /// </summary>
    public bool IsAnyPopupShown()
    {
        if (Popups != null)
            return Popups.IsAnyPopupShown();
        return false;
    }

    /// <summary>
    /// Same null rule as IsAnyPopupShown, with the given popup left out of the check.
    /// </summary>
    public bool IsAnyPopupShownExept(BasePopup exceptPopup)
    {
        if (Popups != null)
            return Popups.IsAnyPopupShownExcept(exceptPopup);
        return false;
    }
}
