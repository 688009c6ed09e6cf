using System;
using Android.App;
using Android.Gms.Ads;
using Android.Views;

namespace WorkingTimer.App.Services
{
    /// <summary>
    /// Banner and full-screen ads through the Mobile Ads SDK. A loaded banner view is handed to the
    /// callback that the main screen sets; the full-screen ad is an interstitial, shown once loaded.
    /// </summary>
    public class AdsLoader
    {
        /// <summary>
        /// Only the AD_ID constants are loaded below; the test ids are never used.
        /// </summary>
        private const string BANNER_AD_ID = "<AD_UNIT_ID>";
        private const string BANNER_AD_ID_TEST = "ca-app-pub-3940256099942544/6300978111";
        private const string FULL_AD_ID = "<AD_UNIT_ID>";
        private const string FULL_AD_ID_TEST = "ca-app-pub-3940256099942544/1033173712";

        private Action<View> _onBannerLoaded;
        private AdView _adView;
        private InterstitialAd _fullAd;

        public void SetupCallbacks(Action<View> onBannerLoaded) => _onBannerLoaded = onBannerLoaded;

        /// <summary>
        /// Requests a full-screen ad when isFullAd is set, otherwise a new banner in place of the
        /// old one.
        /// </summary>
        public void Init(Activity activity, bool isFullAd)
        {
            if (isFullAd)
            {
                _fullAd = new InterstitialAd(activity) { AdUnitId = FULL_AD_ID };
                _fullAd.LoadAd(new AdRequest.Builder().Build());
                return;
            }

            _adView?.Destroy();
            var adView = new AdView(activity) { AdSize = AdSize.SmartBanner, AdUnitId = BANNER_AD_ID };
            adView.AdListener = new BannerListener(() => _onBannerLoaded?.Invoke(adView));
            _adView = adView;
            adView.LoadAd(new AdRequest.Builder().Build());
        }

        public void ResumeView() => _adView?.Resume();

        public void PauseView() => _adView?.Pause();

        public void DestroyView()
        {
            _adView?.Destroy();
            _adView = null;
            _onBannerLoaded = null;
        }

        public bool IsFullAdReady() => _fullAd?.IsLoaded == true;

        public void TryShowFullAd(Activity activity)
        {
            if (IsFullAdReady())
                _fullAd.Show();
        }

        private class BannerListener : AdListener
        {
            private readonly Action _onLoaded;

            public BannerListener(Action onLoaded) => _onLoaded = onLoaded;

            public override void OnAdLoaded() => _onLoaded();
        }
    }
}
