/*
 * Adapts the Google Mobile Ads rewarded-video listener interface to two delegates. The reward
 * callback and the loaded callback are forwarded, and the other events do nothing.
 */
using Android.Gms.Ads.Reward;
using Android.Runtime;
using System;

namespace WorkingTimer.App.Implementations
{
    public class RewardedVideoAdListener : Java.Lang.Object, IRewardedVideoAdListener
    {
        private readonly Action<IRewardItem> _onReward;
        private readonly Action _onReady;
        /// <summary>
        /// Either delegate may be null; the ?. calls then do nothing.
        /// </summary>
        public RewardedVideoAdListener(Action<IRewardItem> onReward, Action onReady)
        {
            _onReward = onReward;
            _onReady = onReady;
        }

        public void OnRewarded(IRewardItem reward)
        {
            _onReward?.Invoke(reward);
        }

        public void OnRewardedVideoAdClosed()
        {
            
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            
        }

        public void OnRewardedVideoAdLeftApplication()
        {
            
        }

        public void OnRewardedVideoAdLoaded()
        {
            _onReady?.Invoke();
        }

        public void OnRewardedVideoAdOpened()
        {
            
        }

        public void OnRewardedVideoCompleted()
        {
            
        }

        public void OnRewardedVideoStarted()
        {
            
        }
    }
}
