/*
 * Shows a confirmation dialog for deleting the account. The delete button sends a
 * DeleteAccountCommand through the bus, and only on a true result does it send the host back and
 * close the dialog. OnCreateDialog builds and stores the dialog that the button handlers later
 * dismiss, and OnResume stretches its window to full width.
 */
using Android.Views;
using Android.App;
using Android.OS;
using WorkingTimer.AndroidCommon.CustomElements;
using WorkingTimer.Core.Commands;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.Widget;
using System.Threading.Tasks;
using WorkingTimer.AndroidCommon;
using WorkingTimer.SharedObjects.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace WorkingTimer.App.Fragments
{

    public class DeleteAccountDialogFragment : AndroidX.Fragment.App.DialogFragment
    {
        /// <summary>
        /// Set in OnCreateDialog and used by both button handlers to dismiss the dialog.
        /// </summary>
        private Dialog _dialog;

        public DeleteAccountDialogFragment() : base()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_delete_account, container, false);

            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            view.FindViewById<LoadingButton>(Resource.Id.btnDelete).Click += async (o, a) =>
            {
                var btn = (LoadingButton)o;
                // The finally block clears the loading state whether the delete succeeds, fails or
                // throws.
                btn.SetIsLoading(true);
                try
                {
                    var success = await TryDeleteAccount();
                    // On a false result the dialog stays open so the user can retry or cancel;
                    // TryDeleteAccount has already shown the error message.
                    if (success)
                    {
                        (Activity as MainActivity)?.GoBack();
                        _dialog.Dismiss();
                    }
                }
                finally
                {
                    btn.SetIsLoading(false);
                }
            };


            var btnCancel = view.FindViewById<AppCompatButton>(Resource.Id.btnCancel);
            btnCancel.SetText(Resource.String.Cancel);
            btnCancel.Click += (a, b) =>
            {
                _dialog.Dismiss();
            };

            return view;
        }

        private async Task<bool> TryDeleteAccount()
        {
            // Resolves the bus from the app container on each call; a false result shows a generic
            // error dialog and is still returned to the caller.
            var result = await App.ContainerScope.ServiceProvider.GetService<IBus>().SendRemoteAsync(new DeleteAccountCommand());
            if (!result)
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.Oops_something_went_wrong);
            }
            return result;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Width matches the parent and height wraps the content; this is applied again every
            // time the fragment resumes.
            Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            _dialog = base.OnCreateDialog(savedInstanceState);
            _dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            _dialog.SetCancelable(true);
            _dialog.SetCanceledOnTouchOutside(true);
            return _dialog;
        }
    }
}
