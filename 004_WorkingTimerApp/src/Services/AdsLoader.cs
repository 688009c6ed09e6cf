// A plain stand-in of the app's ad loading for running it on this machine: the ad network is not
// reached and no ad is ever filled.
using System;
using Android.App;
using Android.Views;

namespace WorkingTimer.App.Services
{
    /// <summary>
    /// Banner and full-screen ads. Here the ad network is a stand-in that never fills a request,
    /// so no banner reaches the callback and no full-screen ad is ever ready.
    /// </summary>
    public class AdsLoader
    {
        private Action<View> _onBannerLoaded;
        private bool _isFullAdLoaded;

        public void SetupCallbacks(Action<View> onBannerLoaded) => _onBannerLoaded = onBannerLoaded;

        /// <summary>
        /// Requests a banner, or a full-screen ad when isFullAd is set; nothing is filled.
        /// </summary>
        public void Init(Activity activity, bool isFullAd)
        {
            if (isFullAd)
                _isFullAdLoaded = false;
        }

        public void ResumeView() { }

        public void PauseView() { }

        public void DestroyView() => _onBannerLoaded = null;

        public bool IsFullAdReady() => _isFullAdLoaded;

        public void TryShowFullAd(Activity activity) { }
    }
}
