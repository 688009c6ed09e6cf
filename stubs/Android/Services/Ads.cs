// A plain stand-in of an outside service for running the app on .NET: Google Mobile Ads' rewarded
// video ad. No ad is ever filled here: IsLoaded stays false, LoadAd answers through the listener's
// OnRewardedVideoAdFailedToLoad with "no fill", and Show does nothing.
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
