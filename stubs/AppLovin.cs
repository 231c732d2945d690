// Stand-in for the AppLovin ad SDK: a network that serves a blank ad. Loading succeeds, showing plays the
// ad through; it answers on a later frame by SendMessage("onAppLovinEventReceived", …) to the listener.
using UnityEngine;

public static class AppLovin
{
    static string listener;
    static bool interstitial, rewarded;

    public static void SetSdkKey(string key) { }
    public static void InitializeSdk() { }
    public static void SetUnityAdListener(string objectName) => listener = objectName;
    public static bool HasPreloadedInterstitial() => interstitial;
    public static bool IsIncentInterstitialReady() => rewarded;
    public static void PreloadInterstitial() => Answer("LOADEDINTER", () => interstitial = true);
    public static void LoadRewardedInterstitial() => Answer("LOADEDREWARDED", () => rewarded = true);
    public static void ShowInterstitial() => Answer("HIDDENINTER", () => interstitial = false);
    public static void ShowRewardedInterstitial(string placement) => Answer("REWARDAPPROVED", () => rewarded = false);

    static void Answer(string ev, System.Action change) => Engine.Post(() =>
    {
        change();
        GameObject.Find(listener)?.SendMessage("onAppLovinEventReceived", ev);
    });
}
