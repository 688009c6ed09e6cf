/*
 * A date picker dialog whose date and bounds come from SetDate, which must run before the dialog
 * is created because OnCreateDialog reads the stored date. Confirming reports the picked date
 * through onDateSet, and both dismissal and cancellation call onDismis. OnDateChanged keeps the
 * stored date in step with the picker as the user scrolls.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Widget;
using WorkingTimer.AndroidCommon.Models;

namespace WorkingTimer.AndroidCommon.Fragments
{
    public class DateDialogFragment : AndroidX.Fragment.App.DialogFragment, DatePickerDialog.IOnDateSetListener, DatePicker.IOnDateChangedListener
    {
        DatePickerDialog dialog;
        DatePicker picker;
        SimpleDate _date;
        DateTimeOffset? _minDate;
        DateTimeOffset? _maxDate;

        Action _onDismis;
        Action<SimpleDate> _onDateSet;

        public void SetupCallbacks(Action onDismis, Action<SimpleDate> onDateSet)
        {
            _onDismis = onDismis;
            _onDateSet = onDateSet;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Zero makes the dialog fall back to the context's default theme.
            var theme = 0;
            dialog = new DatePickerDialog(Activity, theme, this,
                _date.Year, _date.Month, _date.Day);

            UpdateDate();

            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int month, int day)
        {
            // Year, month and day pass through unchanged, so Month follows the picker's zero-based
            // months, where January is 0.
            _onDateSet?.Invoke(new SimpleDate { Year = year, Month = month, Day = day });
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

        public void SetDate(SimpleDate date, DateTimeOffset? minDate = null, DateTimeOffset? maxDate = null)
        {
            _date = date;
            _minDate = minDate;
            _maxDate = maxDate;
        }

        void UpdateDate()
        {
            try
            {
                // The picker is fetched and initialised once per fragment; later calls only
                // reapply the bounds.
                if (picker == null)
                {
                    picker = dialog.DatePicker;
                    picker.Init(_date.Year, _date.Month, _date.Day, this);
                }

                if (_minDate != null)
                {
                    // The picker takes its bounds in Unix milliseconds.
                    picker.MinDate = _minDate.Value.ToUnixTimeMilliseconds();
                }

                if (_maxDate != null)
                {
                    picker.MaxDate = _maxDate.Value.ToUnixTimeMilliseconds();
                }
            }
            catch (Exception ex)
            {
                // Any failure here is logged under DATEDIALOG and the dialog still shows, without
                // whichever bounds were not set.
                Android.Util.Log.Error("DATEDIALOG", ex.Message);
            }
        }

        public void OnDateChanged(DatePicker vPicker, int year, int month, int day)
        {
            this._date = new SimpleDate
            {
                Year = year,
                Month = month,
                Day = day
            };
        }
    }
}
