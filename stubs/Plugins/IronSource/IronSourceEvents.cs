// Stand-in for the IronSource ads plug-in's IronSourceEvents, so the game's code runs here.
using System;

/// <summary>What the ad network reports. With no ads, only the failure events are ever raised.</summary>
public static class IronSourceEvents
{
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    internal static void InterstitialAdLoadFailed(IronSourceError error)
    {
        if (onInterstitialAdLoadFailedEvent != null) onInterstitialAdLoadFailedEvent(error);
    }

    internal static void InterstitialAdShowFailed(IronSourceError error)
    {
        if (onInterstitialAdShowFailedEvent != null) onInterstitialAdShowFailedEvent(error);
    }

    internal static void RewardedVideoAdShowFailed(IronSourceError error)
    {
        if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(error);
    }
}
