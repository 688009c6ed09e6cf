// A plain stand-in of an outside service for running the app on .NET: Google Mobile Ads' rewarded
// video ad, banner view and interstitial. No ad is ever filled here: IsLoaded stays false, LoadAd
// answers through the listener's OnRewardedVideoAdFailedToLoad or OnAdFailedToLoad with "no fill",
// and Show does nothing.
using Android.Gms.Ads.Reward;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        private static readonly UnfilledRewardedVideoAd _rewardedVideoAd = new UnfilledRewardedVideoAd();

        /// <summary>The one rewarded video ad of the app.</summary>
        public static IRewardedVideoAd GetRewardedVideoAdInstance(global::Android.Content.Context context) => _rewardedVideoAd;

        private sealed class UnfilledRewardedVideoAd : Java.Lang.Object, IRewardedVideoAd
        {
            public bool IsLoaded => false;

            public IRewardedVideoAdListener RewardedVideoAdListener { get; set; }

            public void LoadAd(string adUnitId, AdRequest request)
            {
                RewardedVideoAdListener?.OnRewardedVideoAdFailedToLoad(AdRequest.ErrorCodeNoFill);
            }

            public void Show() { }
        }
    }

    /// <summary>Hears how a banner or an interstitial request ended.</summary>
    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }

        public virtual void OnAdFailedToLoad(int errorCode) { }
    }

    public sealed class AdSize : Java.Lang.Object
    {
        /// <summary>A banner as wide as the screen.</summary>
        public static readonly AdSize SmartBanner = new AdSize();

        private AdSize() { }
    }

    /// <summary>A banner view; its request is never filled, so it never shows an ad.</summary>
    public class AdView : global::Android.Views.ViewGroup
    {
        public AdView(global::Android.Content.Context context) : base(context) { }

        public AdSize AdSize { get; set; }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request) => AdListener?.OnAdFailedToLoad(AdRequest.ErrorCodeNoFill);

        public void Resume() { }

        public void Pause() { }

        public void Destroy() { }
    }

    /// <summary>A full-screen ad; its request is never filled.</summary>
    public sealed class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(global::Android.Content.Context context) { }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public bool IsLoaded => false;

        public void LoadAd(AdRequest request) => AdListener?.OnAdFailedToLoad(AdRequest.ErrorCodeNoFill);

        public void Show() { }
    }

    public sealed class AdRequest : Java.Lang.Object
    {
        /// <summary>The ad request succeeded, but no ad was returned.</summary>
        public const int ErrorCodeNoFill = 3;

        private AdRequest() { }

        public sealed class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }
}

namespace Android.Gms.Ads.Reward
{
    public interface IRewardedVideoAd
    {
        bool IsLoaded { get; }
        IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        void LoadAd(string adUnitId, AdRequest request);
        void Show();
    }

    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);
        void OnRewardedVideoAdClosed();
        void OnRewardedVideoAdFailedToLoad(int errorCode);
        void OnRewardedVideoAdLeftApplication();
        void OnRewardedVideoAdLoaded();
        void OnRewardedVideoAdOpened();
        void OnRewardedVideoCompleted();
        void OnRewardedVideoStarted();
    }

    public interface IRewardItem
    {
        int Amount { get; }
        string Type { get; }
    }
}
