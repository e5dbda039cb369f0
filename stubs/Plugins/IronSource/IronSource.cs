// Stand-in for the IronSource ads plug-in's IronSource agent, so the game's code runs here.
using UnityEngine;

/// <summary>
/// An ad network with no ads: no interstitial or rewarded video is ever ready, loading reports a
/// load failure and showing reports a show failure, through IronSourceEvents before the call returns.
/// </summary>
public class IronSource
{
    private const int NoFill = 509;

    private static readonly IronSource _agent = new IronSource();

    private string _appKey;
    private string _userId;
    private bool _paused;

    public static IronSource Agent
    {
        get { return _agent; }
    }

    public void init(string appKey)
    {
        _appKey = appKey;
        Debug.Log("IronSource: initialized, no ads will be available");
    }

    public void reportAppStarted()
    {
    }

    /// <summary>This machine has no advertising id: empty.</summary>
    public string getAdvertiserId()
    {
        return string.Empty;
    }

    public void validateIntegration()
    {
        Debug.Log("IronSource: integration stand-in, no ad network adapters");
    }

    public void setUserId(string userId)
    {
        _userId = userId;
    }

    public void loadInterstitial()
    {
        IronSourceEvents.InterstitialAdLoadFailed(new IronSourceError(NoFill, "No ads to show"));
    }

    public bool isInterstitialReady()
    {
        return false;
    }

    public void showInterstitial()
    {
        IronSourceEvents.InterstitialAdShowFailed(new IronSourceError(NoFill, "No ads to show"));
    }

    public bool isRewardedVideoAvailable()
    {
        return false;
    }

    public void showRewardedVideo(string placementName)
    {
        IronSourceEvents.RewardedVideoAdShowFailed(new IronSourceError(NoFill, "No ads to show for placement " + placementName));
    }

    public void onApplicationPause(bool isPaused)
    {
        _paused = isPaused;
    }
}
