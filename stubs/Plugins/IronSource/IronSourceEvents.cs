// Stand-in for the IronSource ads plug-in's IronSourceEvents, so the game's code runs here.
using System;
using UnityEngine;

/// <summary>
/// What the ad network reports. As the SDK's native callbacks are, each event is raised on the main
/// thread at the start of the next frame, one callback each.
/// </summary>
public static class IronSourceEvents
{
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    internal static void InterstitialAdLoadFailed(IronSourceError error)
    {
        EngineLoop.RunOnMainThread(() => onInterstitialAdLoadFailedEvent?.Invoke(error));
    }

    internal static void InterstitialAdShowFailed(IronSourceError error)
    {
        EngineLoop.RunOnMainThread(() => onInterstitialAdShowFailedEvent?.Invoke(error));
    }

    /// <summary>A rewarded video was shown and watched to its end: opened, started, ended, rewarded, closed.</summary>
    internal static void RewardedVideoWatched(IronSourcePlacement placement)
    {
        EngineLoop.RunOnMainThread(() => onRewardedVideoAdOpenedEvent?.Invoke());
        EngineLoop.RunOnMainThread(() => onRewardedVideoAdStartedEvent?.Invoke());
        EngineLoop.RunOnMainThread(() => onRewardedVideoAdEndedEvent?.Invoke());
        EngineLoop.RunOnMainThread(() => onRewardedVideoAdRewardedEvent?.Invoke(placement));
        EngineLoop.RunOnMainThread(() => onRewardedVideoAdClosedEvent?.Invoke());
    }
}
