/*
 * Offers more work report tries in exchange for watching a rewarded video ad. Tapping the confirm
 * button loads an ad with a listener holding two callbacks. The first, given the reward, adds a
 * try in the WorkReportManager and then awaits the callback passed to the constructor. The second
 * shows the ad once it has loaded, after logging an analytics event and closing the dialog.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Threading.Tasks;
using WorkingTimer.App.Implementations;
using WorkingTimer.SharedLogic.Logic;
using static WorkingTimer.App.App;

namespace WorkingTimer.App.Fragments
{
    public class WorkReportLimitDialogFragment : DialogFragment
    {
        private const string AD_ID = "<AD_UNIT_ID>";
        private const string AD_ID_TEST = "ca-app-pub-3940256099942544/5224354917";

        private IRewardedVideoAd _rewardAd;
        /// <summary>
        /// Null after the system re-creates the fragment through the parameterless constructor; the
        /// reward then only adds the try.
        /// </summary>
        private readonly Func<Task> _onSuccess;

        public WorkReportLimitDialogFragment() { }

        public WorkReportLimitDialogFragment(Func<Task> onSuccess)
        {
            _onSuccess = onSuccess;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_work_report_limit_dialog, container);
            var btnConfirm = view.FindViewById<Button>(Resource.Id.btnConfirm);
            btnConfirm.Click += (o, e) =>
            {
                // Each tap replaces the ad and its listener, and the show callback reads this
                // field when it runs, so it uses the latest ad.
                _rewardAd = MobileAds.GetRewardedVideoAdInstance(this.Activity);
                _rewardAd.RewardedVideoAdListener = new RewardedVideoAdListener(
                      async (reward) =>
                      {
                          // Adding more try to manager
                          ContainerScope.GetInstance<WorkReportManager>().AddMoreTry();

                          if (_onSuccess != null)
                              await _onSuccess();
                      },
                      () =>
                      {
                          // show the ad
                          if (_rewardAd.IsLoaded)
                          {
                              // When the ad has not loaded, nothing is logged or shown and the
                              // dialog stays open.
                              ContainerScope.GetInstance<IAnalytics>().TrackEvent("work_report_more_try", "ads", "show");
                              Dismiss();
                              _rewardAd.Show();
                          }
                      });

                _rewardAd.LoadAd(AD_ID, new AdRequest.Builder().Build());
            };

            return view;
        }
    }
}
