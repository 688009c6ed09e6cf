/*
 * Prompts the user to rate the app, with one preference value deciding when the prompt may return.
 * TryShowRateDialog reads that value and shows the dialog only when the app is in the foreground
 * and the prompt is due. Each of the three buttons rewrites the value and dismisses the dialog.
 * OnCreateDialog and OnStart make the window a titleless, cancelable dialog sized from the screen.
 */
using System;
using LorneVex.Core.Mobile.Interfaces;
using AndroidX.Fragment.App;
using Microsoft.Extensions.DependencyInjection;
using Android.Views;
using Android.OS;
using Android.Widget;
using WorkingTimer.AndroidCommon;
using Dialog = Android.App.Dialog;

namespace WorkingTimer.App.Fragments
{
    public class RateAppDialogFragment : DialogFragment
    {
        private Dialog _dialog;
        private readonly IPreferenceStore _prefStore;

        public RateAppDialogFragment(IPreferenceStore prefStore = null)
        {
            // Falls back to the container's preference store when none is passed.
            _prefStore = prefStore ?? App.ContainerScope.ServiceProvider.GetService<IPreferenceStore>();
        }

        public static void TryShowRateDialog(FragmentManager fragmentManager, IPreferenceStore prefStore)
        {
            if (!App.IsOnForeground)
                return;

            var dialog = new RateAppDialogFragment(prefStore);
            // A value of 0 means the value was never set, so the dialog shows. A positive value is
            // a Unix-millisecond time before which the dialog stays hidden. A negative value
            // suppresses it for good.
            long nextPromptTimestamp = prefStore.GetValue("next_rate_propmt", 0L);

            if (nextPromptTimestamp > 0L)
            {
                var nextPrompt = DateTimeOffset.FromUnixTimeMilliseconds(nextPromptTimestamp);

                if (nextPrompt > DateTimeOffset.UtcNow)
                    return;
            }
            else if (nextPromptTimestamp < 0L)
            {
                return;
            }

            dialog.Show(fragmentManager, nameof(RateAppDialogFragment));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.dialog_rate_app, container);

            view.FindViewById<Button>(Resource.Id.bLater).Click += (a, b) =>
            {
                // Postpones the prompt by one year from now.
                _prefStore.SetValue("next_rate_propmt", DateTimeOffset.UtcNow.AddYears(1).ToUnixTimeMilliseconds());
                Dismiss();
                App.ContainerScope.ServiceProvider.GetService<IAnalytics>().TrackUXEvent("rate_app_dialog", "never");
            };

            view.FindViewById<Button>(Resource.Id.bSoonest).Click += (a, b) =>
            {
                _prefStore.SetValue("next_rate_propmt", DateTimeOffset.UtcNow.AddDays(5).ToUnixTimeMilliseconds());
                Dismiss();
                App.ContainerScope.ServiceProvider.GetService<IAnalytics>().TrackUXEvent("rate_app_dialog", "later");
            };
            
            view.FindViewById<Button>(Resource.Id.bNever).Click += (a, b) =>
            {
                // Stores -1 so TryShowRateDialog never shows the dialog again, then opens the
                // app's store page through an ActionView intent.
                _prefStore.SetValue("next_rate_propmt", -1L);
                Activity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.lornevex.workingtimer")));
                App.ContainerScope.ServiceProvider.GetService<IAnalytics>().TrackUXEvent("rate_app_dialog", "success");
                Dismiss();
            };

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            _dialog = base.OnCreateDialog(savedInstanceState);
            _dialog.RequestWindowFeature((int)Android.Views.WindowFeatures.NoTitle);
            // Both the back press and a touch outside the dialog dismiss it.
            _dialog.SetCancelable(true);
            _dialog.SetCanceledOnTouchOutside(true);
            
            return _dialog;
        }

        public override void OnStart()
        {
            base.OnStart();

            var metrics = Resources.DisplayMetrics;

            int width = metrics.WidthPixels;
            int height = metrics.HeightPixels;

            // Width is 6/7 of the screen width, using integer division. Height is the screen
            // height divided by 1.7, truncated. A 1080 × 2340 screen gives 925 × 1376.
            Dialog.Window.SetLayout(width * 6 / 7, (int)(height / 1.7));
        }
    }
}
