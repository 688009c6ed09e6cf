/*
 * Shows how much overtime a month has available and lets the user move part of it into the month's
 * transferred amount, or take part of that back. Load stores the year and month, fills the
 * retention spinner with 1–12 and starts Reload on a background task; changing the spinner also
 * runs Reload. Reload combines figures from WorkDayManager, PeriodInfoManager and the period
 * store, keeps the result in _availableOt and posts three values to the UI thread. Transfer and
 * remove edit the month's MonthInfo, whose Info text holds the transferred total, then notify
 * OvertimeTransferChangeObservable and navigate back in MainActivity. Load must run after
 * OnCreateView.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkingTimer.App.Models;
using WorkingTimer.App.Utils;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.App.Fragments
{
    public class OvertimeManagementFragment : Fragment
    {
        Identity _identity;
        private WorkDayManager _workDayMngr;
        private IPeriodInfoStore _periodInfoStore;
        private OvertimeTransferChangeObservable _obs;
        private PeriodInfoManager _periodInfoManager;
        private IAnalytics _analytics;
        
        private TextView _tvAvailableOvertime;
        private TextView _tvTransferredOvertime;
        private TextView _tvCompensatoryTimeOff;
        private Button _bTransfer;
        private Button _bRemove;
        private AndroidX.AppCompat.Widget.AppCompatSpinner _acsRetention;
        private TextView _tvMonth;
        private EditText _etHours;
        private EditText _etMinutes;
        /// <summary>
        /// _year and _month are set only by Load; Reload, transfer and remove all read them.
        /// </summary>
        private int _year;
        private int _month;
        /// <summary>
        /// Last result of Reload. TryTransfer checks each request against it, so it stays 0 until
        /// the first Reload finishes.
        /// </summary>
        private long _availableOt;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var scope = App.ContainerScope;
            _identity = scope.GetInstance<Identity>();
            _workDayMngr = scope.GetInstance<WorkDayManager>();
            _periodInfoStore = scope.GetInstance<IPeriodInfoStore>();
            _periodInfoManager = scope.GetInstance<PeriodInfoManager>();
            _obs = scope.GetInstance<OvertimeTransferChangeObservable>();
            _analytics = scope.GetInstance<IAnalytics>();

            var view = inflater.Inflate(Resource.Layout.fragment_overtime_management, container, false);
            _tvAvailableOvertime = view.FindViewById<TextView>(Resource.Id.fom_tv_available_overtime);
            _tvTransferredOvertime = view.FindViewById<TextView>(Resource.Id.fom_tv_transferred_overtime);
            _tvCompensatoryTimeOff = view.FindViewById<TextView>(Resource.Id.fom_tv_compensatory_time_off_value);
            _bTransfer = view.FindViewById<Button>(Resource.Id.fom_b_transfer);
            _bRemove = view.FindViewById<Button>(Resource.Id.fom_b_remove);
            _acsRetention = view.FindViewById<AndroidX.AppCompat.Widget.AppCompatSpinner>(Resource.Id.fom_acs_retention);
            _tvMonth = view.FindViewById<TextView>(Resource.Id.fom_tv_month);
            _etHours = view.FindViewById<EditText>(Resource.Id.fom_et_hours);
            _etMinutes = view.FindViewById<EditText>(Resource.Id.fom_et_minutes);
            _bTransfer.Click += (a, b) =>
            {
                TryTransfer();
            };
            _bRemove.Click += (a, b) =>
            {
                TryRemoveTrasferred();
            };
            // A new retention value recomputes all figures. Failures go to analytics because an
            // async event handler has no caller to throw to.
            _acsRetention.ItemSelected += async (a, b) =>
            {
                try
                {
                    await Reload();
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                }
            };
            return view;
        }

        public async Task Reload()
        {
            // Profile id 0 is used for the month lookup when no profile is selected.
            var profileId = _identity.SelectedProfile?.Id ?? 0;

            // The previous month wraps across the year: _month 1 gives prevMonth 12 and prevYear
            // _year − 1; _month 5 gives 4 and _year.
            var prevMonth = _month - 1 == 0 ? 12 : _month - 1;
            var prevYear = prevMonth == 12 ? _year - 1 : _year;

            // Spinner positions 0–11 map to the retention values 1–12 built in Load.
            var retention = _acsRetention.SelectedItemPosition + 1;
            var ot = await _workDayMngr.CalculateAvailableOvertime(_year, _month, retention);

            var prevMonthOt = await _periodInfoManager.GetTransfarredOvertime(_identity.SelectedProfile, prevYear, prevMonth);

            // Available amount is this month's calculated overtime plus the previous month's
            // transferred amount, minus this month's transfers and compensatory time off. For
            // example ot 600, prevMonthOt 120, transferredOt 60 and compensatory 30 give 630.
            var overtime = ot + prevMonthOt;

            var compensatoryTimeOff = await _workDayMngr.GetTotalCompensatoryTimeOff(_year, _month);

            var monthInfo = await _periodInfoStore.GetMonth(profileId, _year, _month);
            // Info holds the transferred total as text; a missing record, empty text or unparsable
            // text all count as 0.
            long transferredOt = string.IsNullOrEmpty(monthInfo?.Info) ? 0 : long.TryParse(monthInfo.Info, out var bt) ? bt : 0;
            overtime -= transferredOt + compensatoryTimeOff;
            _availableOt = overtime;
            // Reload may run on a thread-pool thread when started from Load, so view updates are
            // posted to the UI thread.
            Activity.RunOnUiThread(() =>
            {
                _tvAvailableOvertime.Text = FormatUtils.Time2String(overtime, false, false);
                _tvTransferredOvertime.Text = FormatUtils.Time2String(transferredOt, false, false);
                _tvCompensatoryTimeOff.Text = FormatUtils.Time2String(compensatoryTimeOff, false, false);
            });
        }

        public void Load(int year, int month)
        {
            _year = year;
            _month = month;
            var menu = new List<SpinnerItem<int>>();
            for (var i = 1; i <= 12; i++)
            {
                menu.Add(new SpinnerItem<int>() { Data = i, Name = i.ToString() });
            }
            var adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, menu);
            _acsRetention.Adapter = adapter;
            _tvMonth.Text = $"{_month}/{_year}";
            // Reload runs off the UI thread. Its exceptions are caught here because nothing awaits
            // this task.
            Task.Run(async () =>
            {
                try
                {
                    await Reload();
                }
                catch(Exception e)
                {
                    _analytics.TrackException(e);
                }
            });
        }

        /// <summary>
        /// Combines the fields as hours × 60 + minutes: 2 and 30 give 150. A field that fails to
        /// parse counts as 0, and if both fail the result is 0. This combined value is what gets
        /// compared with _availableOt and stored in Info.
        /// </summary>
        private int TryGetHours()
        {
            int hr = 0;
            int min = 0;
            var hasHours = int.TryParse(_etHours.Text, out hr);
            var hasMinutes = int.TryParse(_etMinutes.Text, out min);
            if (!hasHours && !hasMinutes)
                return 0;
            return hr * 60 + min;
        }

        private void TryTransfer()
        {
            var hours = TryGetHours();
            // A zero amount (blank or 0 input) is ignored with no message.
            if (hours == 0)
            {
                return;
            }
            // Checked against the value cached by the last Reload, not against a fresh
            // calculation.
            if(hours > _availableOt)
            {
                Toast.MakeText(Activity, Resource.String.transferred_overtime_will_exceed_the_accessible1, ToastLength.Long).Show();
                return;
            }
            _analytics.TrackEvent("overtime_transfere", "using", "1", 0);
            Task.Run(async () =>
            {
                // Read, parse and store failures are caught and reported to analytics; the user
                // sees no message.
                try
                {
                    var oldOvertime = await _periodInfoStore.GetMonth(_identity.SelectedProfile.Id, _year, _month);

                    // With no record yet, a new MonthInfo starts with the amount as its total.
                    // Otherwise the amount is added to the stored total: 90 stored plus 150 gives
                    // "240".
                    if (oldOvertime == null)
                    {
                        oldOvertime = new SharedObjects.Models.MonthInfo(_identity.SelectedProfile.Id, _year, _month, hours);
                    }
                    else
                    {
                        long prevOt = string.IsNullOrEmpty(oldOvertime.Info) ? 0 : long.Parse(oldOvertime.Info);
                        oldOvertime.Info = (prevOt + hours).ToString();
                    }

                    await _periodInfoStore.Set(oldOvertime);
                    // Observers are notified before navigating back. This path passes 1 and the
                    // remove path passes 0.
                    await _obs.Notify(1);
                    // Navigation is posted to the UI thread because this code runs inside
                    // Task.Run.
                    Activity.RunOnUiThread(() =>
                    {
                        (Activity as MainActivity).GoBack();
                    });
                }
                catch(Exception e)
                {
                    _analytics.TrackException(e);
                }
            });
        }

        private void TryRemoveTrasferred()
        {
            var hours = TryGetHours();
            if (hours == 0)
            {
                return;
            }

            Task.Run(async () =>
            {
                try
                {
                    var oldOvertime = await _periodInfoStore.GetMonth(_identity.SelectedProfile.Id, _year, _month);
                    // A month with no record has nothing to remove; the method returns with no
                    // message.
                    if (oldOvertime == null)
                    {
                        return;
                    }
                    var prevOt = long.Parse(oldOvertime.Info);
                    // No more can be removed than was transferred: with 90 stored, a request for
                    // 150 shows the toast on the UI thread.
                    if (prevOt < hours)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            Toast.MakeText(Activity, Resource.String.the_overtime_can_not_be_removed1, ToastLength.Long).Show();
                        });
                        return;
                    }
                    // Removing exactly the stored total deletes the record instead of storing "0".
                    // Otherwise the remainder is saved: 240 − 150 stores "90".
                    if (prevOt == hours)
                    {
                        await _periodInfoStore.Delete(oldOvertime);
                    }
                    else
                    {
                        oldOvertime.Info = (prevOt - hours).ToString();
                        await _periodInfoStore.Set(oldOvertime);
                    }
                    await _obs.Notify(0);
                    Activity.RunOnUiThread(() =>
                    {
                        (Activity as MainActivity).GoBack();
                    });
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                }
            });
        }
    }
}
