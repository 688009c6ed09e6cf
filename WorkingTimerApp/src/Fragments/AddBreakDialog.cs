/*
 * Dialog for adding a break record to one day. The user picks a date and start and end times, sees
 * the break length, and Save stores a WorkDay with RecordType Break for the selected profile
 * through WorkDayManager. Times are kept as minutes since midnight in _inTime and _outTime; each
 * time-picker callback sets one of them and calls Recalculate. The caller learns the outcome
 * through the onComplete callback: false from the cancel button, true after a successful save.
 * Services are resolved from App.ContainerScope on first use and then cached in their fields.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Microsoft.Extensions.DependencyInjection;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.App.Implementations;
using WorkingTimer.AndroidCommon.Fragments;
using WorkingTimer.AndroidCommon.Models;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.Enums;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using Fragment = AndroidX.Fragment.App.Fragment;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace WorkingTimer.App.Fragments
{
    public class AddBreakDialog : DialogFragment
    {
        private Dialog _dialog;
        private TextView _bIn;
        private TextView _bOut;
        private TextView _bBreak;
        private TextView _tvDate;
        private Identity _identity;
        private WorkDayManager _workDayManager;
        private IPreferenceStore _preferenceStore;

        /// <summary>
        /// _month is 1-based (1 is January). The date picker works 0-based, so OnCreateView
        /// converts the month in both directions.
        /// </summary>
        private int _year;
        private int _month;
        private int _day;
        /// <summary>
        /// Set only by the four-argument constructor. Every call uses ?., so a dialog built with
        /// the parameterless constructor reports nothing.
        /// </summary>
        private readonly Action<bool> _onComplete;
        private int _inTime;
        private int _outTime;

        private Identity Identity => _identity ??= App.ContainerScope.ServiceProvider.GetService<Identity>();
        private WorkDayManager WorkDayManager => _workDayManager ??= App.ContainerScope.ServiceProvider.GetService<WorkDayManager>();
        private IPreferenceStore PreferenceStore => _preferenceStore ??=  App.ContainerScope.GetInstance<IPreferenceStore>();

        public static AddBreakDialog ShowDialog(FragmentManager fManager, int year, int month, int day, Action<bool> onComplete)
        {
            var dialog = new AddBreakDialog(year, month, day, onComplete);
            dialog.Show(fManager, nameof(AddBreakDialog));
            return dialog;
        }
        
        /// <summary>
        /// Android needs a parameterless constructor to recreate a fragment. An instance made this
        /// way has a zero date and no _onComplete callback.
        /// </summary>
        public AddBreakDialog(){}

        public AddBreakDialog(int year, int month, int day, Action<bool> onComplete)
        {
            _year = year;
            _month = month;
            _day = day;
            _onComplete = onComplete;
            // Keeps this instance, with its date, times and callback, across configuration
            // changes, instead of recreating it through the parameterless constructor.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.dialog_add_break, container);

            _bIn = view.FindViewById<TextView>(Resource.Id.b_in);
            _bOut = view.FindViewById<TextView>(Resource.Id.b_out);
            _bBreak = view.FindViewById<TextView>(Resource.Id.b_break);
            _tvDate = view.FindViewById<TextView>(Resource.Id.tv_date);
         
            _bIn.Text = string.Empty;
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, _bIn, 0, data =>
            {
                // Hours and minutes become minutes since midnight; 9:30 gives 570. Until a time is
                // picked, the value stays 0.
                _inTime = data.Item1 * 60 + data.Item2;
                Recalculate();
            }, true);
            
            _bOut.Text = string.Empty;
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, _bOut, 0, data =>
            {
                _outTime = data.Item1 * 60 + data.Item2;
                Recalculate();
            }, true);

            view.FindViewById(Resource.Id.b_cancel).Click += (_, _) =>
            {
                _onComplete?.Invoke(false);
                Dismiss();
            };

            view.FindViewById(Resource.Id.b_save).Click += async (_, _) =>
            {
                try
                {
                    await Save();
                }
                catch (Exception ex)
                {
                    // A failing save is only logged. The dialog stays open and _onComplete is not
                    // called.
                    Log.Error(nameof(AddBreakDialog), ex.ToString());
                }
            };

            SetDateText();
            // Converts to the picker's 0-based month: month 3 becomes 2, and a month of 0 becomes
            // 11 of the previous year. These values are captured once here and later picks do not
            // change them.
            var pickerMonth = _month - 1;
            var pickerYear = _year;
            if (pickerMonth < 0)
            {
                pickerMonth = 11;
                pickerYear--;
            }

            ViewUtils.SetOnClickDatePicker(this, _tvDate, data =>
            {
                _year = data.Year;
                // The picker reports a 0-based month, so 1 is added to restore the 1-based _month.
                _month = data.Month + 1;
                _day = data.Day;

                SetDateText();
            }, picker => picker.SetDate(new SimpleDate(pickerYear, pickerMonth, _day)));
            
            return view;
        }

        private void SetDateText()
        {
            var spannableString =
                new SpannableString(DateTimeUtils.FormatDate(_year, _month, _day));
            // The underline spans the whole formatted date, from 0 to its length.
            spannableString.SetSpan(new UnderlineSpan(), 0, spannableString.Length(), default);
            _tvDate.TextFormatted = spannableString;
        }

        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            _dialog = base.OnCreateDialog(savedInstanceState);
            _dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            _dialog.SetCancelable(true);
            // Back or a touch outside closes the dialog without invoking _onComplete; only the
            // cancel and save buttons report an outcome.
            _dialog.SetCanceledOnTouchOutside(true);
            return _dialog;
        }

        private void Recalculate()
        {
            // An end time earlier than the start time is treated as crossing midnight. For
            // example, in 22:00 (1320) and out 01:00 (60) give WorkDay.A_DAY − 1320 + 60, while
            // 12:00 to 12:30 gives 30. Equal times give 0.
            var duration = _inTime <= _outTime ? _outTime - _inTime : (WorkDay.A_DAY - _inTime + _outTime);
            _bBreak.Text = DateTimeUtils.FormatTime(PreferenceStore, duration, false);
        }

        private async Task Save()
        {
            var workDay = new WorkDay
            {
                InTime = _inTime,
                OutTime = _outTime,
                ProfileId = Identity.SelectedProfile.Id,
                Day = _day,
                Month = _month,
                Year = _year,
                RecordType = WorkRecordType.Break,
            };
            
            // If CreateWorkDay throws, the callback and Dismiss below do not run, and the click
            // handler logs the error.
            await WorkDayManager.CreateWorkDay(workDay, Identity.SelectedProfile);
            
            _onComplete?.Invoke(true);
            Dismiss();
        }
    }
}
