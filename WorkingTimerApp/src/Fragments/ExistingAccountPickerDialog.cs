/*
 * A confirm-or-cancel dialog that runs an async callback supplied by the caller when the user
 * proceeds. Callers go through ShowDialog, which builds the fragment with the profile list and the
 * callback and shows it with its class name as the tag. Cancel, back or a touch outside only close
 * it.
 */
using Android.Views;
using Android.App;
using Android.Widget;
using Android.OS;
using AndroidX.Fragment.App;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace WorkingTimer.App.Fragments
{

    public class ExistingAccountPickerDialog : AndroidX.Fragment.App.DialogFragment
    {
        private Dialog _dialog;
        private readonly List<(long, int)> _profilesByAccount;
        private readonly Func<Task> _callback;

        public static ExistingAccountPickerDialog ShowDialog(AndroidX.Fragment.App.FragmentManager fManager, List<(long, int)> profilesByAccount, Func<Task> callback)
        {
            var dialog = new ExistingAccountPickerDialog(profilesByAccount, callback);
            dialog.Show(fManager, nameof(ExistingAccountPickerDialog));
            return dialog;
        }

        /// <summary>
        /// Instances built with this constructor leave the list and the callback null, so proceed
        /// then only dismisses.
        /// </summary>
        public ExistingAccountPickerDialog() : base()
        {
        }

        public ExistingAccountPickerDialog(List<(long, int)> profilesByAccount, Func<Task> callback) : base()
        {
            _profilesByAccount = profilesByAccount;
            _callback = callback;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_existing_account_picker, container);
            view.FindViewById<Button>(Resource.Id.btnProceed).Click += async (a, b) =>
            {
                // The dialog is dismissed before the callback is awaited, so it closes at once
                // while the callback's work goes on.
                _dialog?.Dismiss();
                if (_callback != null)
                    await _callback();
            };
            view.FindViewById<Button>(Resource.Id.btnCancel).Click += (a, b) =>
            {
                _dialog?.Dismiss();
            };
            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Stored so the button handlers can dismiss it; being cancelable and cancelled on an
            // outside touch lets the user close it without either button.
            _dialog = base.OnCreateDialog(savedInstanceState);
            _dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            _dialog.SetCancelable(true);
            _dialog.SetCanceledOnTouchOutside(true);
            return _dialog;
        }
    }
}
