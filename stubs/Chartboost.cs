// Stand-in for the Chartboost ad SDK: a network that serves a blank ad. Caching succeeds, showing plays
// the ad through; its events reach the listeners on a later frame, never inside the call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation(), GameOver = new CBLocation(), MainMenu = new CBLocation();
    }

    public enum CBImpressionError { NoAdFound }

    public static class Chartboost
    {
        public static event Action<CBLocation> didCacheInterstitial, didDisplayInterstitial, didDismissInterstitial, didCloseInterstitial, didCacheRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial, didFailToLoadRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        static readonly HashSet<CBLocation> interstitials = new HashSet<CBLocation>(), videos = new HashSet<CBLocation>();

        public static bool hasInterstitial(CBLocation location) => interstitials.Contains(location);
        public static bool hasRewardedVideo(CBLocation location) => videos.Contains(location);

        public static void cacheInterstitial(CBLocation location) =>
            Engine.Post(() => { interstitials.Add(location); didCacheInterstitial?.Invoke(location); });

        public static void cacheRewardedVideo(CBLocation location) =>
            Engine.Post(() => { videos.Add(location); didCacheRewardedVideo?.Invoke(location); });

        public static void showInterstitial(CBLocation location) => Engine.Post(() =>
        {
            if (!interstitials.Remove(location)) { didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound); return; }
            didDisplayInterstitial?.Invoke(location);
            // didDismissInterstitial is never raised here, whereas the real SDK raises it when the
            // viewer dismisses an ad.
            didCloseInterstitial?.Invoke(location);
        });

        public static void showRewardedVideo(CBLocation location) => Engine.Post(() =>
        {
            if (!videos.Remove(location)) { didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound); return; }
            // The reward is always 0 here; the real SDK passes the reward set for that location.
            didCompleteRewardedVideo?.Invoke(location, 0);
        });
    }
}
