/*
 * Confirmation dialog for restoring an automatic backup. It shows the supplied backup date text
 * and, when the user confirms, runs a caller-supplied asynchronous restore callback behind a
 * progress indicator before closing. Callers normally use ShowDialog, which builds the dialog with
 * the date and callback and shows it. OnCreateView reads the stored date and callback when it
 * wires the buttons.
 */
namespace WorkingTimer.App.Fragments
{
    using System;
    using System.Threading.Tasks;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Fragment.App;

    public class RestoreAutomaticBackupDialog : DialogFragment
    {
        private readonly Func<Task> _onSuccess;

        private readonly string _backupDate;

        public RestoreAutomaticBackupDialog(string backupDate, Func<Task> onSuccess)
        {
            _backupDate = backupDate;
            _onSuccess = onSuccess;
        }

        public static RestoreAutomaticBackupDialog ShowDialog(FragmentManager fManager, string backupDate, Func<Task> onSuccess)
        {
            var popup = new RestoreAutomaticBackupDialog(backupDate, onSuccess);
            // Any exception thrown by Show is swallowed, so the instance is returned whether or
            // not it was actually shown.
            try
            {
                popup.Show(fManager, nameof(RestoreAutomaticBackupDialog));
            }
            catch { }

            return popup;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_dialog_restore_automatic_backup, container);

            ProgressBar loader = view.FindViewById<ProgressBar>(Resource.Id.pb_loader);
            View form = view.FindViewById(Resource.Id.layout_form);

            TextView tvSubtitle = view.FindViewById<TextView>(Resource.Id.tv_subtitle);
            tvSubtitle.Text = _backupDate;

            Button bCancel = view.FindViewById<Button>(Resource.Id.b_cancel);
            bCancel.Click += (a, b) => { Dismiss(); };

            Button bRestore = view.FindViewById<Button>(Resource.Id.b_restore);
            // With a callback, the form is hidden and the loader shown while the callback runs;
            // Invisible, unlike Gone, keeps the form's space in the layout. Exceptions from the
            // callback are ignored. The dialog is dismissed in every case, including when there is
            // no callback at all.
            bRestore.Click += async (a, b) =>
            {
                if (_onSuccess != null)
                {
                    loader.Visibility = ViewStates.Visible;
                    form.Visibility = ViewStates.Invisible;
                    try
                    {
                        await _onSuccess();
                    }
                    catch { }
                }

                Dismiss();
            };

            return view;
        }
    }
}
