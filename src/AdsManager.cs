/*
 * Wraps the IronSource SDK to show rewarded videos with a daily cap per source, and to forward
 * interstitial calls. The constructor starts and initializes the SDK, and InitInternal and
 * DeinitInternal attach and detach the rewarded-video callbacks. TryToShowVideoAd asks
 * IsVideoAdAvailable, which compares a watch counter in the player profile with a limit from
 * balance data. That check may reset the counter once enough hours have passed since the first
 * counted watch. On success it raises a blocking curtain, mutes sound and shows the placement;
 * each rewarded-video callback hides the curtain, restores sound and raises onVideoAdClosed with a
 * result code.
 */
using System;
using System.Globalization;
using UnityEngine;
using static Usefull;

public class AdsManager : BaseSingletonObject
{
    public delegate void OnAdCloseDelegate();
    /// <summary>
    /// Receives one VideoAdShowResultEnum value, chosen by which SDK callback fired.
    /// </summary>
    public delegate void OnAdCloseWithRewardDelegate(VideoAdShowResultEnum result);
    public delegate void OnVideoAdPrepared();

    /// <summary>
    /// Each value matches one rewarded-video callback: closed, ended, rewarded, show failed. The
    /// handlers raise onVideoAdClosed independently, so one showing can deliver more than one
    /// result if the SDK fires several callbacks.
    /// </summary>
    public enum VideoAdShowResultEnum
    {
        VIDEO_AD_CLOSED,
        VIDEO_AD_ENDED,
        VIDEO_AD_REWARD,
        VIDEO_AD_FAILED
    };

    /// <summary>
    /// Selects the profile counter, first-watch timestamp, daily limit, reset window and placement
    /// name used for a showing.
    /// </summary>
    public enum VideoAdSourceEnum
    {
        VIDEO_AD_ARMORY_PRODUCTION,
        VIDEO_AD_FREE_GEMS
    };

    /// <summary>
    /// Set by TryToShowInterstitialAdInternal and cleared by OnInterstitialAdWasClosed;
    /// ShouldInterstitialAdBeShown and IsFullScreenAdVisible read it.
    /// </summary>
    private bool _fullScreenAdInProgress = false;
    private const string appKey = "YOUR_IRONSOURCE_APP_KEY";

    /// <summary>
    /// Each event starts with an empty delegate, so raising it with no subscribers does not throw a
    /// NullReferenceException.
    /// </summary>
    public event OnAdCloseDelegate onInterstitialAdClosed = delegate { };
    public event OnAdCloseWithRewardDelegate onVideoAdClosed = delegate { };
    public event OnVideoAdPrepared onVideoAdPrepared = delegate { };

    /// <summary>
    /// Runs the SDK start-up when the object is constructed, before InitInternal subscribes any
    /// callbacks. setUserId comes before init so the SDK initializes with the advertiser id already
    /// registered as the user id.
    /// </summary>
    public AdsManager()
    {
        IronSource.Agent.reportAppStarted();
        
        var advertisingId = IronSource.Agent.getAdvertiserId();
        Debug.Log("IronSource.Agent.getAdvertiserId : " + advertisingId);

        Debug.Log("IronSource.Agent.validateIntegration");
        IronSource.Agent.validateIntegration();
        
        IronSource.Agent.setUserId(advertisingId);
        IronSource.Agent.init(appKey);
    }

    #region Interstitials

    /// <summary>
    /// Subscribes the same seven handlers that DeinitInterstitials removes; the two lists must stay
    /// identical, since removing a different method leaves the old subscription in place.
    /// </summary>
    private void InitInterstitials()
    {
        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailEvent;
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
    }

    private void DeinitInterstitials()
    {
        IronSourceEvents.onInterstitialAdReadyEvent -= InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent -= InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent -= InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent -= InterstitialAdShowFailEvent;
        IronSourceEvents.onInterstitialAdClickedEvent -= InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent -= InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialAdClosedEvent;
    }

    /// <summary>
    /// Returns false while the options popup is open; the nested null checks cover the cases where
    /// no popup manager or no current popup exists.
    /// </summary>
    public bool TryToShowInterstitialAd()
    {
        if (Singleton.GuiManager.Popups != null)
        {
            if (Singleton.GuiManager.Popups.currentPopup != null)
            {
                if (Singleton.GuiManager.Popups.currentPopup.popupType == PopupManager.EPopupType.OPTIONS_POPUP)
                {
                    return false;
                }
            }
        }

        return false;
    }

    private bool TryToShowInterstitialAdInternal()
    {
        bool result = false;

        _fullScreenAdInProgress = true;

        return result;
    }

    /// <summary>
    /// Clears the in-progress flag before raising onInterstitialAdClosed, so subscribers that query
    /// IsFullScreenAdVisible already see false.
    /// </summary>
    private void OnInterstitialAdWasClosed()
    {
        _fullScreenAdInProgress = false;

        onInterstitialAdClosed();
    }

    private bool ShouldInterstitialAdBeShown()
    {
        // nie pokazuj sie w pewnych sytuacjach

        if (_fullScreenAdInProgress)
        {
            return false;
        }

        return true;
    }

    public void LoadInterstitialButtonClicked()
    {
        Debug.Log("LoadInterstitialButtonClicked");
        IronSource.Agent.loadInterstitial();
    }
    
    public void ShowInterstitialButtonClicked()
    {
        Debug.Log("ShowInterstitialButtonClicked");
        // Checks readiness first so no show is requested without a loaded interstitial; otherwise
        // the call only logs.
        if (IronSource.Agent.isInterstitialReady())
        {
            IronSource.Agent.showInterstitial();
        }
        else
        {
            Debug.Log("IronSource.Agent.isInterstitialReady - False");
        }
    }

    void InterstitialAdReadyEvent()
    {
        Debug.Log("I got InterstitialAdReadyEvent");
    }

    void InterstitialAdLoadFailedEvent(IronSourceError error)
    {
        Debug.Log("I got InterstitialAdLoadFailedEvent, code: " 
            + error.getCode() + ", description : " + error.getDescription());
    }

    void InterstitialAdShowSucceededEvent()
    {
        Debug.Log("I got InterstitialAdShowSucceededEvent");
    }

    void InterstitialAdShowFailEvent(IronSourceError error)
    {
        Debug.Log("I got InterstitialAdShowFailEvent, code :  "
            + error.getCode() + ", description : " + error.getDescription());
    }

    void InterstitialAdClickedEvent()
    {
        Debug.Log("I got InterstitialAdClickedEvent");
    }

    void InterstitialAdOpenedEvent()
    {
        Debug.Log("I got InterstitialAdOpenedEvent");
    }

    void InterstitialAdClosedEvent()
    {
        Debug.Log("I got InterstitialAdClosedEvent");
    }

    #endregion

    #region RewardedVideoAds

    /// <summary>
    /// Called from InitInternal; DeinitRewardedAds must remove exactly these five handlers.
    /// </summary>
    private void InitRewardedAds()
    {
        Debug.Log("Init rewarded ads events");
        // Add Rewarded Video Events
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
    }

    private void DeinitRewardedAds()
    {
        Debug.Log("Deinit rewarded ads events");

        // Remove Rewarded Video Events
        IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
    }

    /// <summary>
    /// Returns true when a show request was sent to the SDK, not when the video finished; the
    /// outcome arrives later through onVideoAdClosed. The curtain and mute set here are undone only
    /// by the rewarded-video callbacks.
    /// </summary>
    public bool TryToShowVideoAd(VideoAdSourceEnum source)
    {
        bool result = false;

        DebugUtils.Log("ShowRewardedVideoButtonClicked");
                
        if (IsVideoAdAvailable(source))
        {
            Usefull.ShortCalls.ShowCurtain(BlockCurtain.ECurtainType.ADS_MANAGER_SHOW_VIDEO);
            Singleton.SoundsManager.MuteAllSoundsForAds(true);
            ShowRewardedAdBasedOnPlacement(source);
            result = true;
        }
        else
        {
            DebugUtils.Log("IronSource.Agent.isRewardedVideoAvailable - False");
        }

        return result;
    }
    /// <summary>
    /// Returns true when the source's counter has reached its limit and the reset window has not
    /// passed. It has a side effect: if the window has passed, the counter is set to 0 and false is
    /// returned. Example: limit 5, counter 5, window 24 hours, first watch 25 hours ago: 25 &gt;=
    /// 24, so the counter becomes 0 and the method returns false; at 23 hours it returns true.
    /// </summary>
    public bool IsVideoAdLimitReached(VideoAdSourceEnum source)
    {
        int userAdsWatched = 0;
        // Sources outside the switch keep counter 0 and this limit, so 0 >= 100 is false and they
        // are never capped.
        int dailyAdsLimit = 100/*just in case*/;

        switch (source)
        {
            case VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION:
                {
                    userAdsWatched = Singleton.DataManager.ProfileManager.JSONData.ads.adsCounter;
                    dailyAdsLimit = Singleton.DataManager.BalconomyManager.Viewer.GetVideoAdLimitPerDay();
                }
                break;
            case VideoAdSourceEnum.VIDEO_AD_FREE_GEMS:
                {
                    userAdsWatched = Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsCounter;
                    dailyAdsLimit = Singleton.DataManager.BalconomyManager.Viewer.GetFreeGemsVideoAdLimitPerDay();
                }
                break;
            default:
                {
                    //for new placements
                }
                break;
        }

        // A limit of 0 or less skips the reset check, so such a source stays capped: counter 0 >=
        // limit 0 leads to returning true.
        if (userAdsWatched >= dailyAdsLimit)
        {
            //poczekaj jeszcze chwilę, może użytkownik ma pełny licznik jeszcze z weekendu/popołudnia
            if (dailyAdsLimit > 0 && CheckIfDailyVideoCapShouldBeReset(source) == true)
            {
                DebugUtils.Log("userAdsWatched reset! ");

                // Only the counter is reset. The old first-watch timestamp stays until
                // IncreaseVideoAdWatchedFromSource sees counter 0 and overwrites it with the next
                // watch time, which starts the new window.
                ResetTargetSourceAdLimit(source);
            }
            else
            {
                DebugUtils.LogWarning("Daily ads limit reached! ");
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// The limit is checked first, so the reset inside IsVideoAdLimitReached can happen even when
    /// the SDK has no video ready.
    /// </summary>
    public bool IsVideoAdAvailable(VideoAdSourceEnum source)
    {
        //sprawdzamy tylko limit tutaj, IronSource sam wie kiedy wyświetlać
        if (IsVideoAdLimitReached(source))
        {
            return false;
        }

        return (IronSource.Agent.isRewardedVideoAvailable() == true ? true : false);
    }

    /// <summary>
    /// Nothing in this class calls this, so the counter grows only when a caller reports a watched
    /// video. The first watch after a zero counter stores the current real UTC time, which
    /// CheckIfDailyVideoCapShouldBeReset later parses with the same format string; the two formats
    /// must match or ParseExact throws a FormatException.
    /// </summary>
    public void IncreaseVideoAdWatchedFromSource(VideoAdSourceEnum source)
    {
        switch (source)
        {
            case VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION:
                {
                    if (Singleton.DataManager.ProfileManager.JSONData.ads.adsCounter == 0)
                    {
                        Singleton.DataManager.ProfileManager.JSONData.ads.adsFirstWatchTimestamp = Singleton.TimeMachine.GetRealUtcTime().ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    }

                    Singleton.DataManager.ProfileManager.JSONData.ads.adsCounter += 1;
                }
                break;
            case VideoAdSourceEnum.VIDEO_AD_FREE_GEMS:
                {
                    if (Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsCounter == 0)
                    {
                        Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsFirstWatchTimestamp = Singleton.TimeMachine.GetRealUtcTime().ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    }

                    Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsCounter += 1;
                }
                break;
        }
    }

    /// <summary>
    /// Returns true when at least hoursToReset hours have passed since the stored first-watch time,
    /// and an empty timestamp means nothing was counted yet, so there is no reset. Example: window
    /// 24, first watch stored 30 hours earlier: 30 &gt;= 24, true.
    /// </summary>
    private bool CheckIfDailyVideoCapShouldBeReset(VideoAdSourceEnum source)
    {
        string startTimeStampy = string.Empty;
        double hoursToReset = 666.0f;
        
        switch (source)
        {
            case VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION:
                {
                    startTimeStampy = Singleton.DataManager.ProfileManager.JSONData.ads.adsFirstWatchTimestamp;
                    hoursToReset = Singleton.DataManager.BalconomyManager.Data.economy.adsSettings.adsHoursToResetLimit;
                }
                break;
            case VideoAdSourceEnum.VIDEO_AD_FREE_GEMS:
                {
                    startTimeStampy = Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsFirstWatchTimestamp;
                    hoursToReset = Singleton.DataManager.BalconomyManager.Data.economy.adsSettings.freeGemsAdsHoursToResetLimit;
                }
                break;
        }

        //nie było pierwszego picta, więc nie mamy indykatora czasu 
        if (String.IsNullOrEmpty(startTimeStampy) == true)
        {
            return false;
        }

        // The stored time and the current time both come from TimeMachine.GetRealUtcTime, so the
        // difference is not shifted by a local time zone.
        DateTime adStart = System.DateTime.ParseExact(startTimeStampy, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        if (Singleton.TimeMachine.GetRealUtcTime().Subtract(adStart).TotalHours >= hoursToReset)
        {
            return true;
        }

        return false;
    }
    private void ResetTargetSourceAdLimit(VideoAdSourceEnum source)
    {
        switch (source)
        {
            case VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION:
                {
                    Singleton.DataManager.ProfileManager.JSONData.ads.adsCounter = 0;
                }
                break;
            case VideoAdSourceEnum.VIDEO_AD_FREE_GEMS:
                {
                    Singleton.DataManager.ProfileManager.JSONData.ads.freeGemsAdsCounter = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Maps each source to its SDK placement name; a source missing from the switch sends no show
    /// request.
    /// </summary>
    private void ShowRewardedAdBasedOnPlacement(VideoAdSourceEnum source)
    {
        switch (source)
        {
            case VideoAdSourceEnum.VIDEO_AD_ARMORY_PRODUCTION:
                {
                    DebugUtils.Log("Ad placement shown: ArmoryVideo");
                    IronSource.Agent.showRewardedVideo("ArmoryVideo");
                }
                break;
            case VideoAdSourceEnum.VIDEO_AD_FREE_GEMS:
                {
                    DebugUtils.Log("Ad placement shown: VideoTent");
                    IronSource.Agent.showRewardedVideo("VideoTent");
                }
                break;
        }
    }

    /// <summary>
    /// Only a change to available raises onVideoAdPrepared; a change to unavailable is just logged.
    /// </summary>
    void RewardedVideoAvailabilityChangedEvent(bool canShowAd)
    {
        DebugUtils.Log("I got RewardedVideoAvailabilityChangedEvent, value = " + canShowAd);
        if (canShowAd == true)
        {
            onVideoAdPrepared();
        }
    }

    /// <summary>
    /// Hides the curtain and restores sound before raising the event, so subscribers run with the
    /// curtain already gone and sound back.
    /// </summary>
    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
    {
        DebugUtils.Log("I got RewardedVideoAdRewardedEvent, amount = " + placement.getRewardAmount() + " name = " + placement.getRewardName());

        Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.ADS_MANAGER_SHOW_VIDEO);
        Singleton.SoundsManager.MuteAllSoundsForAds(false);
        onVideoAdClosed(AdsManager.VideoAdShowResultEnum.VIDEO_AD_REWARD);
    }

    void RewardedVideoAdClosedEvent()
    {
        DebugUtils.Log("I got RewardedVideoAdClosedEvent");
        Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.ADS_MANAGER_SHOW_VIDEO);
        Singleton.SoundsManager.MuteAllSoundsForAds(false);
        onVideoAdClosed(AdsManager.VideoAdShowResultEnum.VIDEO_AD_CLOSED);
    }

    void RewardedVideoAdEndedEvent()
    {
        DebugUtils.Log("I got RewardedVideoAdEndedEvent");
        Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.ADS_MANAGER_SHOW_VIDEO);
        Singleton.SoundsManager.MuteAllSoundsForAds(false);
        onVideoAdClosed(AdsManager.VideoAdShowResultEnum.VIDEO_AD_ENDED);
    }

    /// <summary>
    /// A failed show still undoes the curtain and mute set by TryToShowVideoAd, so the game is not
    /// left blocked.
    /// </summary>
    void RewardedVideoAdShowFailedEvent(IronSourceError error)
    {
        DebugUtils.Log("I got RewardedVideoAdShowFailedEvent, code :  " + error.getCode() + ", description : " + error.getDescription());
        Usefull.ShortCalls.HideCurtain(BlockCurtain.ECurtainType.ADS_MANAGER_SHOW_VIDEO);
        Singleton.SoundsManager.MuteAllSoundsForAds(false);
        onVideoAdClosed(AdsManager.VideoAdShowResultEnum.VIDEO_AD_FAILED);
    }

    #endregion

    ~AdsManager() 
    {
    }

    /// <summary>
    /// Rewarded callbacks are attached after base initialization and detached in DeinitInternal
    /// before base teardown, mirroring the order.
    /// </summary>
    protected override void InitInternal()
    {
        base.InitInternal();
        InitRewardedAds();
    }

    protected override void DeinitInternal()
    {
        DeinitRewardedAds();
        base.DeinitInternal();
    }

    /// <summary>
    /// Passes the pause flag unchanged to the SDK.
    /// </summary>
    public void OnApplicationPause(bool isPaused)
    {
        IronSource.Agent.onApplicationPause(isPaused);
    }

    /// <summary>
    /// Reflects only the interstitial flag; rewarded videos shown through TryToShowVideoAd do not
    /// set it.
    /// </summary>
    public bool IsFullScreenAdVisible()
    {
        return _fullScreenAdInProgress;
    }
}
