/*
 * A time picker dialog that takes its starting hours and minutes from SetInitTime, which must be
 * called before the dialog is shown. It reports the chosen time through onTimeSet, and both
 * dismissal and cancellation call onDismis.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text.Format;
using AndroidX.Fragment.App;
using LorneVex.Core.Mobile.Interfaces;
using Widget = Android.Widget;

namespace WorkingTimer.AndroidCommon.Fragments
{

    public class TimePickerFragment : AndroidX.Fragment.App.DialogFragment, TimePickerDialog.IOnTimeSetListener
    {

        private TimePickerDialog _tpDialog;
        private int _initHours;
        private int _initMinute;
        private bool _canShow24HFormat = true;

        Action _onDismis;
        Action<(int hours, int minutes)> _onTimeSet;

        public TimePickerFragment()
        {

        }

        public TimePickerFragment(Context context, IPreferenceStore prefStore, bool isTimeOfDay = false)
        {
            // Time-of-day pickers follow the stored use24HourFormat preference, which defaults to
            // the system setting; other pickers always use the 24-hour layout. For example,
            // preference false with isTimeOfDay true gives AM/PM.
            var use24HFormat = prefStore.GetValue<bool>("use24HourFormat", DateFormat.Is24HourFormat(context));
            _canShow24HFormat = use24HFormat || !isTimeOfDay;
        }

        public void SetupCallbacks(Action onDismiss, Action<(int hours, int minutes)> onTimeSet)
        {
            _onDismis = onDismiss;
            _onTimeSet = onTimeSet;
        }

        public override void Dismiss()
        {
            base.Dismiss();
            _onDismis?.Invoke();
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            _onDismis?.Invoke();
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Create a new instance of TimePickerDialog and return it
            return new TimePickerDialog(Activity, this, _initHours, _initMinute, _canShow24HFormat);
        }

        public void SetCurrentTime(int hours, int minutes)
        {
            _tpDialog?.UpdateTime(hours, minutes);
        }

        public void OnTimeSet(Widget.TimePicker view, int hrs, int minute)
        {
            // Hours come back from 0 to 23 whichever layout was shown.
            _onTimeSet?.Invoke((hours: hrs, minutes: minute));
        }

        /// <summary>
        /// These values are only read by OnCreateDialog, so changing them after the dialog exists
        /// has no effect.
        /// </summary>
        public void SetInitTime(int hours, int minute)
        {
            _initHours = hours;
            _initMinute = minute;
        }
    }
}
