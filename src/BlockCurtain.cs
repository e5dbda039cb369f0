///------------------------------------------------------------------------------------------

using UnityEngine;

///------------------------------------------------------------------------------------------

public class BlockCurtain : BasePopup
{
    /// <summary>
    /// Activated with a localized text for most curtain types and deactivated for LATE_LOAD and
    /// LATE_LOAD_PAGES.
    /// </summary>
    public GameObject infoLabel;
    /// <summary>
    /// The spinner is started on each show and stopped at the start of each hide.
    /// </summary>
    public GameObject RotateCircle;
    
    /// <summary>
    /// After this many seconds of accumulated showing time, UpdateInternal hides the curtain by
    /// itself.
    /// </summary>
    const float BLOCK_CURTAIN_TIMEOUT = 60.0f;

    /// <summary>
    /// The explicit values have gaps, so an integer cast can yield an undeclared value;
    /// ShowWindowInternal handles any such value like CURTAIN_DEFAULT through its default branch.
    /// </summary>
    public enum ECurtainType
    {
        CURTAIN_DEFAULT = 0,
        CURTAIN_SEARCH_BATTLE = 1,
        CURTAIN_PROFILE_SYNC = 2,

        PROMOTE_LEVEL = 5,
        RESTORE_PURCHASES = 8,
        WAIT_FOR_DEEP_PUSH = 9,
        
        PROFILE_WINDOW_BLOCK_USER = 11,
        REPORT_WINDOW_SEND = 12,
        SHARE_WINDOW_SEND = 13,
        
        ADS_MANAGER_SHOW_ADS = 16,
        ADS_MANAGER_SHOW_VIDEO = 18,

        SHOPPING_MALL_TRY_TO_BUY_IN_APP = 19,
        
        LEVEL_WINDOW_PUBLISH_REPUBLISH = 20,
        LEVEL_WINDOW_AUTO_PUBLISH = 21,
        LEVEL_WINDOW_ON_UNPUBLISH = 23,

        LEVEL_EDIT_WINDOW_PUBLISH_REPUBLISH = 24,

        LOGIN_WINDOW_CREATE_USER = 30,
        LOGIN_WINDOW_PLAYED_BEFORE_LOGIN = 31,
        LOGIN_WINDOW_SECURE_ACCOUNT = 32,
        LOGIN_WINDOW_FACEBOOK_CREATE_LOGIN = 34,
        
        SHARE_GAME_ON_FACEBOOK = 35,
        SHARE_GAME_ON_TWITTER = 36,

        WAIT_FOR_LOGIN_BEFORE_PUSH_HANDLE = 52,
        
        LATE_LOAD = 53,
        LATE_LOAD_PAGES = 54,

        WAIT_FOR_REPLAY = 55,
        WAIT_FOR_PROFANITY_CHECK = 56,

        GET_USER_PROFILE = 57
    }

    public class BlockCurtainParams : PopupParams
    {
        public ECurtainType eCurtainType;

        /// <summary>
        /// The fade time defaults to 0.2 when the caller omits it.
        /// </summary>
        public BlockCurtainParams(ECurtainType eType, float fadeTime = 0.2f)
            : base (fadeTime)
        {
            eCurtainType = eType;
        }
    }

    private ECurtainType _currentCurtainType;
    private float _fCurtainShowTime;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }
    

    /// <summary>
    /// Shows the window.
    /// </summary>
    /// <param name="showParams">Show parameters.</param>
    public override void ShowWindow(PopupParams showParams)
    {
        base.ShowWindow(showParams);

        // showParams must be a BlockCurtainParams; any other PopupParams type throws
        // InvalidCastException at this cast.
        ShowWindowInternal(((BlockCurtainParams)showParams).fFadingTime, ((BlockCurtainParams)showParams).eCurtainType);
    }
    
    /// <summary>
    /// Shows the window internal.
    /// </summary>
    /// <param name="fFadeTime">Fade time.</param>
    protected void ShowWindowInternal(float fFadeTime, ECurtainType eType)
    {
        base.ShowWindowInternal(fFadeTime);

        // Stored so that GetCurtainType can report which curtain is currently up.
        _currentCurtainType = eType;
        RotateCircle.GetComponent<RotateBehaviour>().EnableRotate(true);

        string sLabelTID;

        // Picks a text ID for the label; types without their own case fall to the default ID.
        switch (_currentCurtainType)
        {
            case ECurtainType.CURTAIN_PROFILE_SYNC:
                sLabelTID = "POPBLOCKSYNC"; break;
            case ECurtainType.LATE_LOAD:
                sLabelTID = string.Empty; break;
            case ECurtainType.LATE_LOAD_PAGES:
                sLabelTID = string.Empty;break;
            case ECurtainType.LEVEL_EDIT_WINDOW_PUBLISH_REPUBLISH:
                sLabelTID = "TUTPUBLISH"; break;
            case ECurtainType.SHARE_GAME_ON_FACEBOOK:
                sLabelTID = "TUTFACEBOOK"; break;
            case ECurtainType.SHARE_GAME_ON_TWITTER:
                sLabelTID = "TUTTWITTER"; break;
            case ECurtainType.CURTAIN_DEFAULT:
            default:
                sLabelTID = "POPBLOCKWAIT"; break;
        }

        // An empty ID means no label, which is how the late-load types hide the text.
        if (sLabelTID != string.Empty)
        {
            infoLabel.SetActive(true);
            infoLabel.GetComponent<TextFieldExtension>().SetTextOnLabel(sLabelTID, true);
        }
        else
        {
            infoLabel.SetActive(false);
        }

        // The timer restarts on every show, so showing an open curtain again gives it a full
        // timeout from that moment.
        _fCurtainShowTime = 0;
    }

    /// <summary>
    /// Hides the internal.
    /// </summary>
    /// <param name="fFadeTime">Fade time.</param>
    protected override void HideInternal(float fFadeTime)
    {
        // The spinner is stopped even if base.HideInternal returns early because the curtain is
        // already hidden.
        RotateCircle.GetComponent<RotateBehaviour>().EnableRotate(false);

        base.HideInternal(fFadeTime);
    }

    protected override void UpdateInternal()
    {
        base.UpdateInternal();

        if (IsShowOrShowInProgress())
        {
            // Example: at a steady 60 frames per second the total passes 60 after about 3600
            // frames, and the curtain hides on the next frame.
            _fCurtainShowTime += Singleton.TimeMachine.deltaTimeReal;

            float fCurrentTimeout = BLOCK_CURTAIN_TIMEOUT;

            if (_fCurtainShowTime > fCurrentTimeout)
            {
                Hide();
            }
        }
    }

    public ECurtainType GetCurtainType()
    {
        return _currentCurtainType;
    } 


    /// <summary>
    /// Raises the window button click event.
    /// </summary>
    /// <param name="button">Button.</param>
    protected override void OnWindowButtonClick(GameObject button)
    {
        base.OnWindowButtonClick(button);
    }
}
