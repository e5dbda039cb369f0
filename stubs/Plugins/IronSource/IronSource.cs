// Stand-in for the IronSource ads plug-in's IronSource agent, so the game's code runs here.
using UnityEngine;

/// <summary>
/// A plain ad network with a rewarded video always ready: showing it plays the video at once, and
/// IronSourceEvents raises what a watched video raises (opened, started, ended, rewarded with the
/// placement, closed) on the main thread in the next frame, as the SDK delivers its callbacks. It has
/// no interstitial: loading reports a load failure and showing a show failure, the same way.
/// </summary>
public class IronSource
{
    private const int NoFill = 509;

    /// <summary>What every placement rewards; the ad network's dashboard sets it for a real app.</summary>
    private const string RewardName = "reward";
    private const int RewardAmount = 1;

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
        Debug.Log("IronSource: initialized, a rewarded video is ready, no interstitials");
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
        return true;
    }

    /// <summary>Plays the video through to its end; the player watches it and closes it.</summary>
    public void showRewardedVideo(string placementName)
    {
        IronSourceEvents.RewardedVideoWatched(new IronSourcePlacement(placementName, RewardName, RewardAmount));
    }

    public void onApplicationPause(bool isPaused)
    {
        _paused = isPaused;
    }
}
