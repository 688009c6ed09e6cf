/*
 * Shows a dialog with two check boxes and a radio button, each bound to a boolean in a preference
 * store, and saves every change as soon as the control is toggled. ShowDialog passes in the store.
 * OnCreateView reads each control's stored value, then attaches handlers that write it back.
 * OnCreateDialog gives a cancelable dialog with no title.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorneVex.Core.Mobile.Interfaces;

namespace WorkingTimer.App.Fragments
{
    public class CounterSettingsDialog : AndroidX.Fragment.App.DialogFragment
    {
        Dialog _dialog;

        private IPreferenceStore _prefs;

        /// <summary>
        /// Leaves _prefs null, so OnCreateView has to fill it before any control is read.
        /// </summary>
        public CounterSettingsDialog() {}

        public CounterSettingsDialog(IPreferenceStore prefs)
        {
            _prefs = prefs;
        }

        /// <summary>
        /// The class name is used as the fragment tag.
        /// </summary>
        public static CounterSettingsDialog ShowDialog(AndroidX.Fragment.App.FragmentManager fManager, IPreferenceStore prefs)
        {
            var dialog = new CounterSettingsDialog(prefs);
            dialog.Show(fManager, nameof(CounterSettingsDialog));
            return dialog;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Re-created by the system without a store, the dialog takes the app's.
            _prefs ??= App.ContainerScope.GetInstance<IPreferenceStore>();

            var view = inflater.Inflate(Resource.Layout.dialog_counter_settings, container);

            var cbHideNotify = view.FindViewById<CheckBox>(Resource.Id.cbHideNotify);
            // Defaults when nothing is stored: hide-notify is false, show-edit is true and
            // break-as-record is false.
            cbHideNotify.Checked = _prefs.GetValue<bool>("counter-hide-notify", false);
            cbHideNotify.CheckedChange += (c, _) =>
            {
                var cb = c as CheckBox;
                _prefs.SetValue("counter-hide-notify", cb.Checked);
            };

            var cbShowEdit = view.FindViewById<CheckBox>(Resource.Id.cbShowEdit);
            cbShowEdit.Checked = _prefs.GetValue<bool>("counter-show-edit", true);
            cbShowEdit.CheckedChange += (c, _) =>
            {
                var cb = c as CheckBox;
                _prefs.SetValue("counter-show-edit", cb.Checked);
            };

            var rbBreakAsRecord = view.FindViewById<RadioButton>(Resource.Id.rbBreakAsRecord);
            // Checked is set before the handler is attached, so loading the saved value neither
            // saves it again nor changes show-edit.
            rbBreakAsRecord.Checked = _prefs.GetValue<bool>("counter-break-as-record", false);
            // Setting cbShowEdit.Checked fires its own handler, which saves counter-show-edit too.
            // Checking this button disables show-edit and stores false; unchecking it enables
            // show-edit and stores true.
            rbBreakAsRecord.CheckedChange += (_, __) =>
            {
                var isChecked = rbBreakAsRecord.Checked;
                cbShowEdit.Enabled = !isChecked;
                cbShowEdit.Checked = !isChecked;
                _prefs.SetValue("counter-break-as-record", isChecked);
            };

            return view;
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
