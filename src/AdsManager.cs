/*
 * Tracks whether interstitial and rewarded ads from AppLovin and Chartboost are ready to show, and
 * requests new ones when they are used up. The object persists across scenes as a single instance.
 * Start initializes AppLovin and, for each of the four ad kinds, either marks it ready or starts a
 * load. After that the flags change through two channels: AppLovin string events handled by
 * onAppLovinEventReceived, and static Chartboost events subscribed in OnEnable. The four show
 * methods play an ad and clear its flag until a load callback sets it again. A completed reward on
 * either network raises a "collect" alert on the main menu.
 */
using UnityEngine;
using ChartboostSDK;
using System;

namespace BowlingStars3D
{
    public class AdsManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake and then used by other scripts to reach the single surviving
        /// instance.
        /// </summary>
        public static AdsManager instance;
        public bool hasCBInterstitial;
        public bool hasALInterstitial;
        public bool hasCBRewardedVideo;
        public bool hasALRewardedVideo;
        void Awake()
        {
            // The first instance survives scene loads. Later copies destroy themselves, and
            // Unity's OnDisable then removes the Chartboost subscriptions they made in OnEnable.
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }
        void Start()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
            }
            AppLovin.InitializeSdk();
            // AppLovin reports events as string messages sent to the GameObject with this name.
            // They are received by onAppLovinEventReceived, so that method must stay public under
            // that name.
            AppLovin.SetUnityAdListener(gameObject.name);

            if (AppLovin.HasPreloadedInterstitial())
            {
                hasALInterstitial = true;
            }
            else
            {
                AppLovin.PreloadInterstitial();
            }

            if (AppLovin.IsIncentInterstitialReady())
            {
                hasALRewardedVideo = true;
            }
            else
            {
                AppLovin.LoadRewardedInterstitial();
            }

            // Readiness is checked at the Default location, but caching is requested at GameOver
            // for interstitials and MainMenu for rewarded videos, the locations the show methods
            // use.
            if (Chartboost.hasInterstitial(CBLocation.Default))
            {
                hasCBInterstitial = true;
            }
            else
            {
                Chartboost.cacheInterstitial(CBLocation.GameOver);
            }

            if (Chartboost.hasRewardedVideo(CBLocation.Default))
            {
                hasCBRewardedVideo = true;
            }
            else
            {
                Chartboost.cacheRewardedVideo(CBLocation.MainMenu);
            }
        }

        /// <summary>
        /// Events are matched by substring in an else-if chain, so the first branch whose text
        /// occurs wins; for example "LOADINTERFAILED" does not contain "LOADEDINTER" and reaches
        /// the third branch.
        /// </summary>
        public void onAppLovinEventReceived(string ev)
        {
            // After an interstitial closes the next one is preloaded; hasALInterstitial stays
            // false (cleared by ApplovinInterstitial) until LOADEDINTER arrives.
            if (ev.Contains("HIDDENINTER"))
            {
                AppLovin.PreloadInterstitial();
            }
            else if (ev.Contains("LOADEDINTER"))
            {
                hasALInterstitial = true;
            }
            else if (ev.Contains("LOADINTERFAILED"))
            {
                hasALInterstitial = false;
            }
            else if(ev.Contains("LOADEDREWARDED"))
            {
                hasALRewardedVideo = true;
            }
            else if(ev.Contains("REWARDAPPROVED"))
            {
                // A granted reward starts loading the next rewarded ad and shows the collect
                // alert; hasALRewardedVideo stays false until LOADEDREWARDED.
                AppLovin.LoadRewardedInterstitial();
                MainMenuController.instance.ShowAlert("collect", 2500);
            }
            else if (ev.Contains("LOADREWARDEDFAILED"))
            {
                hasALRewardedVideo = false;
            }
        }

        #region Chartboost
        /// <summary>
        /// Dismiss, close and display all route to didDisplayInterstitial, so each of them requests
        /// a fresh interstitial cache.
        /// </summary>
        void OnEnable()
        {
            Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
            Chartboost.didDismissInterstitial += didDisplayInterstitial;
            Chartboost.didCloseInterstitial += didDisplayInterstitial;
            Chartboost.didCacheInterstitial += didCacheInterstitial;
            Chartboost.didDisplayInterstitial += didDisplayInterstitial;
            Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
            Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
            Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
        }

        /// <summary>
        /// Completion clears the flag, re-caches at MainMenu and shows the same collect alert as
        /// the AppLovin reward path.
        /// </summary>
        void didCompleteRewardedVideo(CBLocation arg1, int arg2)
        {
            hasCBRewardedVideo = false;
            Chartboost.cacheRewardedVideo(CBLocation.MainMenu);
            MainMenuController.instance.ShowAlert("collect", 2500);
        }

        void didCacheRewardedVideo(CBLocation obj)
        {
            hasCBRewardedVideo = true;
        }

        void didFailToLoadRewardedVideo(CBLocation arg1, CBImpressionError arg2)
        {
            hasCBRewardedVideo = false;
        }

        /// <summary>
        /// Only requests the cache; hasCBInterstitial is set again later by didCacheInterstitial.
        /// </summary>
        void didDisplayInterstitial(CBLocation obj)
        {
            Chartboost.cacheInterstitial(CBLocation.GameOver);
        }

        void didCacheInterstitial(CBLocation obj)
        {
            hasCBInterstitial = true;
        }

        /// <summary>
        /// A Chartboost interstitial failure falls back to AppLovin: it marks AppLovin ready if one
        /// is preloaded, otherwise starts a preload. hasCBInterstitial is left as it was.
        /// </summary>
        void didFailToLoadInterstitial(CBLocation arg1, CBImpressionError arg2)
        {
            if (AppLovin.HasPreloadedInterstitial())
            {
                hasALInterstitial = true;
            }
            else
            {
                AppLovin.PreloadInterstitial();
            }
        }

        void OnDisable()
        {
            Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
            Chartboost.didDismissInterstitial -= didDisplayInterstitial;
            Chartboost.didCloseInterstitial -= didDisplayInterstitial;
            Chartboost.didCacheInterstitial -= didCacheInterstitial;
            Chartboost.didDisplayInterstitial -= didDisplayInterstitial;
            Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
            Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
            Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
        }


        #endregion

        /// <summary>
        /// The flag is cleared right after the show call, whatever its outcome, and is set again
        /// only by the cache callback.
        /// </summary>
        public void ChartboostRewarded()
        {
            Chartboost.showRewardedVideo(CBLocation.MainMenu);
            hasCBRewardedVideo = false;
        }

        public void ChartboostInterstitial()
        {
            Chartboost.showInterstitial(CBLocation.GameOver);
            hasCBInterstitial = false;
        }

        public void ApplovinInterstitial()
        {
            AppLovin.ShowInterstitial();
            hasALInterstitial = false;
        }

        public void ApplovinRewarded()
        {
            AppLovin.ShowRewardedInterstitial("MainMenu");
            hasALRewardedVideo = false;
        }
    }
}
