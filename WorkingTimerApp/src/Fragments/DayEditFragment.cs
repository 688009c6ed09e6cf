/*
 * Edits working-time records on Android, either one record for a single day or the same times for
 * every day in a chosen date range. OnCreateView resolves the services, binds the views and wires
 * the listeners. SetWorkDay or ShowAsBulkInsert must then load a record, because those listeners
 * read the workDay field. Toggle clicks, time pickers and the two money fields all run
 * RecalculateMoney, which keeps the hourly rate and the total in step. It works from the shared
 * minute fields and the _isMoneyPerHourActive flag. Save copies that state into one WorkDay per
 * affected date and stores the note, expected hours and month info. It then replaces the day's
 * empty entries, navigates back and raises a WorkDaysChangedObservable notification.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Fragment.App;
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WorkingTimer.App.Dialogs;
using WorkingTimer.App.Models;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Models;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Extensions;
using WorkingTimer.Core.Models;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimerApp.Core.Observables;
using FinanceModel = WorkingTimer.SharedObjects.Models.FinanceModel;
using Profile = WorkingTimer.SharedObjects.Models.Profile;
using MonthInfo = WorkingTimer.SharedObjects.Models.MonthInfo;
using DayInfo = WorkingTimer.SharedObjects.Models.DayInfo;
using Note = WorkingTimer.SharedObjects.Models.Note;

namespace WorkingTimer.App.Fragments
{
    /// <summary>
    /// Keeps the form's edit state in fields between SetupWorkDay, the listeners and Save. The
    /// record, the minute values and the active money field live here rather than being read back
    /// from the views.
    /// </summary>
    public class DayEditFragment : Fragment
    {
        /// <summary>
        /// Each service below is resolved once from App.ContainerScope in OnCreateView and used
        /// from then on without re-resolving.
        /// </summary>
        WorkDayManager _wdManager;
        MainActivity activity;
        IPeriodInfoStore _periodInfoStore;
        INotesStore _noteStore;
        FinancesManager _finManager;
        IAnalytics _analytics;
        Identity _identity;
        ObservableProvider _obsProvider;
        IProjectStore _projectStore;
        IPreferenceStore _preferenceStore;

        /// <summary>
        /// These are lower-case three-letter codes compared in SetupWorkDay against the profile
        /// country or the device locale's ISO3 country. The Daycare toggle is visible only when one
        /// of them matches.
        /// </summary>
        static readonly string[] DaycareCountries = new[] { "aut", "deu", "cze" };

        /// <summary>
        /// Loaded per profile in SetupWorkDay and passed to the finance manager when
        /// RecalculateMoney looks up a default rate. When the store has none, all three rates fall
        /// back to the profile's CashPerHour.
        /// </summary>
        FinanceModel _finModel;
        EditText _etMoneyPerHour;
        EditText _etMoney;
        TextView _bIn;
        TextView _bOut;
        TextView _bBreak;
        Button _bNewLine;
        Button _bDelete;
        Button _bSave;
        EditText _etNote;
        CheckBox _cbPaid;
        CheckBox _cbBreak;
        TextView _bWorkHours;
        ImageButton _ibWorkHoursClose;
        TextView _tvDate;
        CheckedTextView _ctvPaied;
        CheckedTextView _ctvVacation;
        CheckedTextView _ctvIllness;
        CheckedTextView _ctvHomeoffice;
        CheckedTextView _ctvCompensatoryTimeOff;
        CheckedTextView _ctvUnpaidVacation;
        CheckedTextView _ctvPublicHoliday;
        CheckedTextView _ctvDoctorVisit;
        CheckedTextView _ctvSickday;
        CheckedTextView _ctvTechnicalDay;
        CheckedTextView _ctvTraining;
        CheckedTextView _ctvBreakTime;
        CheckedTextView _ctvDaycare;

        Group _gEditDate;
        Group _gEditDateBulk;
        Group _gRecordType;
        Group _gRecordTypeProject;

        TextView _tvHoursWorked;
        Spinner _sProjects;
        TextView _tvNoProjects;

        TextView _bFrom;
        TextView _bTo;
        CheckBox _cbSats;
        CheckBox _cbSuns;
        CheckBox _cbOlds;

        /// <summary>
        /// The record being edited. SetWorkDay or ShowAsBulkInsert must set it before any listener
        /// runs, since RecalculateMoney writes into it without a null check.
        /// </summary>
        WorkDay workDay;
        /// <summary>
        /// Bounds for the bulk From/To pickers, built in ShowAsBulkInsert as three months either
        /// side of the chosen month.
        /// </summary>
        DateTimeOffset? _minDate;
        DateTimeOffset? _maxDate;

        /// <summary>
        /// The inclusive bulk date range picked in ShowAsBulkInsert. Save refuses to run a bulk
        /// insert while either value is missing.
        /// </summary>
        DateTime? _fromDay;
        DateTime? _toDay;

        /// <summary>
        /// Resolved lazily on first use and cached in the backing field.
        /// </summary>
        IProjectStore ProjectStore => _projectStore ?? (_projectStore = App.ContainerScope.GetInstance<IProjectStore>());
        IPreferenceStore PreferenceStore => _preferenceStore ?? (_preferenceStore = App.ContainerScope.GetInstance<IPreferenceStore>());

        MoneyTextWatcher _moneyWatchPerHour;
        MoneyTextWatcher _moneyWatchTotal;
        /// <summary>
        /// Selects which money field drives the other. When true, the hourly rate is the source and
        /// the total is computed. When false, the total is the source and the rate is derived. It
        /// is set by touching a field, and in SetupWorkDay from whether the stored Money is zero.
        /// </summary>
        bool _isMoneyPerHourActive;
        bool _isBulkInsert;

        /// <summary>
        /// Minutes since midnight for in and out, and minutes of break; the pickers store Hour * 60
        /// + Minute. They are kept apart from workDay until RecalculateMoney or SaveWorkDay copies
        /// them in.
        /// </summary>
        int _inTime;
        int _outTime;
        int _breakTime;
        /// <summary>
        /// Expected working minutes for the day; null means none. A negative stored value is turned
        /// into null in SetupWorkDay.
        /// </summary>
        int? _workHours;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The cast ties this fragment to MainActivity, whose GoBack is used after saving or
            // deleting.
            activity = (MainActivity)Activity;

            IServiceScope scope = App.ContainerScope;
            _wdManager = scope.GetInstance<WorkDayManager>();
            _periodInfoStore = scope.GetInstance<IPeriodInfoStore>();
            _noteStore = scope.GetInstance<INotesStore>();
            _finManager = scope.GetInstance<FinancesManager>();
            _analytics = scope.GetInstance<IAnalytics>();
            _identity = scope.GetInstance<Identity>();
            _obsProvider = scope.GetInstance<ObservableProvider>();

            View v = inflater.Inflate(Resource.Layout.frag_dialog_edit_day, container, false);

            _gEditDate = v.FindViewById<Group>(Resource.Id.gEditDate);
            _gEditDateBulk = v.FindViewById<Group>(Resource.Id.gEditDateBulk);
            _gRecordType = v.FindViewById<Group>(Resource.Id.gRecordType);
            _gRecordTypeProject = v.FindViewById<Group>(Resource.Id.gRecordTypeProject);

            _etMoneyPerHour = v.FindViewById<EditText>(Resource.Id.etMoneyPerHour);
            _etMoney = v.FindViewById<EditText>(Resource.Id.etMoney);

            _bIn = v.FindViewById<TextView>(Resource.Id.bIn);
            _bOut = v.FindViewById<TextView>(Resource.Id.bOut);
            _bBreak = v.FindViewById<TextView>(Resource.Id.bBreak);
            _bNewLine = v.FindViewById<Button>(Resource.Id.bNewLine);
            _bDelete = v.FindViewById<Button>(Resource.Id.bDelete);
            _bSave = v.FindViewById<Button>(Resource.Id.bSave);
            _bNewLine.PaintFlags |= PaintFlags.UnderlineText;

            _etNote = v.FindViewById<EditText>(Resource.Id.etNote);

            _cbPaid = v.FindViewById<CheckBox>(Resource.Id.cbPaid);
            _cbBreak = v.FindViewById<CheckBox>(Resource.Id.cbBreak);
            // Switching the project break checkbox changes which fields are enabled and zeroes or
            // restores the money, so it goes through UpdateWithInfoModel.
            _cbBreak.Click += (_, _) => UpdateWithInfoModel();

            // These seven toggles form one exclusive group of main record types. Checking one
            // unchecks the rest through SetupMainRecortType, while unchecking leaves none checked.
            // SetupCheckedTextView flips Checked before the callback runs, so data.Checked is
            // already the new state.
            _ctvVacation = SetupCheckedTextView(v, Resource.Id.ctvVacation, data =>
            {
                if (data.Checked)
                    SetupMainRecortType(WorkRecordType.Vacation);
            });

            _ctvIllness = SetupCheckedTextView(v, Resource.Id.ctvIllness, data =>
            {
                if (data.Checked)
                    SetupMainRecortType(WorkRecordType.Illness);
            });

            _ctvDoctorVisit = SetupCheckedTextView(v, Resource.Id.ctvDoctorVisit, data =>
            {
                if (data.Checked)
                    SetupMainRecortType(WorkRecordType.DoctorVisit);
            });

            _ctvSickday = SetupCheckedTextView(v, Resource.Id.ctvSickday, data =>
            {
                if (data.Checked)
                    SetupMainRecortType(WorkRecordType.Sickday);
            });

            _ctvUnpaidVacation = SetupCheckedTextView(v, Resource.Id.ctvUnpaidVacation, data =>
            {
                if (data.Checked)
                    SetupMainRecortType(WorkRecordType.UnpaidVacation);
            });

            _ctvBreakTime = SetupCheckedTextView(v, Resource.Id.ctvBreakTime, data =>
            {
                if (data.Checked)
                    SetupMainRecortType(WorkRecordType.BreakTime);
            });

            _ctvDaycare = SetupCheckedTextView(v, Resource.Id.ctvDaycare, data =>
            {
                if (data.Checked)
                    SetupMainRecortType(WorkRecordType.Daycare);
            });

            // These toggles are independent flags with no exclusivity. A click only flips them and
            // refreshes the form through UpdateWithInfoModel.
            _ctvHomeoffice = SetupCheckedTextView(v, Resource.Id.ctvHomeoffice);
            _ctvCompensatoryTimeOff = SetupCheckedTextView(v, Resource.Id.ctvCompensatoryTimeOff);

            _ctvPaied = SetupCheckedTextView(v, Resource.Id.ctvPaied);
            _ctvPublicHoliday = SetupCheckedTextView(v, Resource.Id.ctvPublicHoliday);
            _ctvTechnicalDay = SetupCheckedTextView(v, Resource.Id.ctvTechnicalDay);
            _ctvTraining = SetupCheckedTextView(v, Resource.Id.ctvTraining);

            // Each watcher recalculates only while its own field is the source. The value
            // RecalculateMoney writes into the other field therefore does not start a second
            // computation in the opposite direction.
            _moneyWatchPerHour = new MoneyTextWatcher(_etMoneyPerHour, _ =>
            {
                if (_isMoneyPerHourActive)
                    RecalculateMoney();
            });
            // Touching a field marks it as the source before any typing. Returning false leaves
            // the touch unhandled, so the EditText still takes focus and places the cursor.
            _etMoneyPerHour.SetOnTouchListener(new TouchListener((view, e) =>
            {
                _isMoneyPerHourActive = true;
                return false;
            }));
            _etMoneyPerHour.AddTextChangedListener(_moneyWatchPerHour);

            _moneyWatchTotal = new MoneyTextWatcher(_etMoney, _ =>
            {
                if (!_isMoneyPerHourActive)
                    RecalculateMoney();
            });
            _etMoney.SetOnTouchListener(new TouchListener((view, e) =>
            {
                _isMoneyPerHourActive = false;
                return false;
            }));
            _etMoney.AddTextChangedListener(_moneyWatchTotal);

            _bDelete.Click += (__, _) => Delete();
            _bSave.Click += async (_, _) => await Save();
            _bNewLine.Click += async (_, _) => await AddNewLine();

            _bWorkHours = v.FindViewById<TextView>(Resource.Id.bWorkHours);
            _ibWorkHoursClose = v.FindViewById<ImageButton>(Resource.Id.ibWorkHoursClose);
            // Clearing the expected hours empties the text. Save treats an empty text as no value
            // and deletes any stored DayInfo for the date.
            _ibWorkHoursClose.Click += (_, _) =>
            {
                _bWorkHours.Text = string.Empty;
                _ibWorkHoursClose.Visibility = ViewStates.Gone;
            };

            _tvDate = v.FindViewById<TextView>(Resource.Id.tvDate);

            _tvHoursWorked = v.FindViewById<TextView>(Resource.Id.tvHoursWorked);

            _bFrom = v.FindViewById<TextView>(Resource.Id.bFrom);
            _bTo = v.FindViewById<TextView>(Resource.Id.bTo);
            _cbSats = v.FindViewById<CheckBox>(Resource.Id.cbSats);
            _cbSuns = v.FindViewById<CheckBox>(Resource.Id.cbSuns);
            _cbOlds = v.FindViewById<CheckBox>(Resource.Id.cbOlds);

            _sProjects = v.FindViewById<Spinner>(Resource.Id.sProjects);
            _tvNoProjects = v.FindViewById<TextView>(Resource.Id.tvNoProjects);

            return v;
        }

        /// <summary>
        /// Copies the current in and out minutes into workDay so that GetHours measures what the
        /// pickers show. It then recomputes the hours-worked label and whichever money field is not
        /// the source.
        /// </summary>
        void RecalculateMoney()
        {
            workDay.InTime = _inTime;
            workDay.OutTime = _outTime;

            Profile profile = _identity.SelectedProfile;
            if (profile == null)
                return;

            long hours;
            // A break-time record, or a project profile with the break box checked, counts the
            // whole span as break. BrkTime is set to 0 to get the full span from GetHours, which
            // is shown as the break. BrkTime is then set to that span, and money and hours worked
            // are both forced to zero.
            if (_ctvBreakTime.Checked || (profile.IsProject && _cbBreak.Checked))
            {
                workDay.BrkTime = 0;

                hours = workDay.GetHours();
                _bBreak.Text = DateTimeUtils.FormatTime(PreferenceStore, (int)hours, false);

                workDay.BrkTime = hours;

                workDay.Money = 0;
                _etMoney.Text = "0";

                _tvHoursWorked.Text = DateTimeUtils.FormatTime(PreferenceStore, 0, false);
                return;
            }
            else
            {
                workDay.BrkTime = _breakTime;

                hours = workDay.GetHours();
                _tvHoursWorked.Text = DateTimeUtils.FormatTime(PreferenceStore, (int)hours, false);
            }

            {
                // Only a new record whose rate and total both parse as zero gets a default rate
                // from the finance manager, using the holiday rate when the public-holiday toggle
                // is on. If that rate differs, it is written, the total is cleared and this pass
                // ends.
                bool isParsed = decimal.TryParse(_etMoney.Text, out decimal moneyTotal);
                bool isParsedMoneyPH = decimal.TryParse(_etMoneyPerHour.Text, out decimal oldMoneyPerHour);
                if (isParsed && moneyTotal == 0 && workDay.Id <= 0 && isParsedMoneyPH && oldMoneyPerHour == 0)
                {
                    decimal moneyPerHour = _ctvPublicHoliday.Checked
                        ? _finManager.GetCashPerHourInHoliday(profile, _finModel)
                        : _finManager.GetCashPerHourByWorkDay(profile, workDay, _finModel);

                    if (moneyPerHour != oldMoneyPerHour)
                    {
                        _etMoneyPerHour.Text = moneyPerHour.ToString();
                        _etMoney.Text = string.Empty;
                        return;
                    }
                }
            }

            // Vacation, sick day, illness and doctor visit with no recorded times are paid as a
            // normal day. The profile's Worktime is used as the hours, and the label is updated to
            // match.
            if (hours == 0L &&
                (_ctvVacation.Checked || _ctvSickday.Checked || _ctvIllness.Checked || _ctvDoctorVisit.Checked))
            {
                hours = profile.Worktime;
                _tvHoursWorked.Text = DateTimeUtils.FormatTime(PreferenceStore, (int)hours, false);
            }

            if (_isMoneyPerHourActive)
            {
                bool isParsed = decimal.TryParse(_etMoneyPerHour.Text, out decimal moneyPerHour);
                if (isParsed)
                {
                    // The hours here are minutes, hence the division by 60. For example, a rate of
                    // 20 over 450 minutes gives 150; the field shows it rounded to two places
                    // while workDay.Money keeps the unrounded value.
                    decimal cash = moneyPerHour * hours / 60;
                    _etMoney.Text = decimal.Round(cash, 2).ToString();
                    workDay.Money = cash;
                }
                else
                {
                    _etMoney.Text = string.Empty;
                }
            }
            else
            {
                bool isParsed = decimal.TryParse(_etMoney.Text, out decimal moneyTotal);
                if (isParsed)
                {
                    // The reverse direction divides the total by hours expressed as a decimal. For
                    // example, 150 over 450 minutes is 150 / 7.5 = 20.00. Zero hours shows "0"
                    // instead of dividing. workDay.Money is not updated on this path, and Save
                    // reads the total text instead.
                    _etMoneyPerHour.Text = hours == 0
                        ? "0"
                        : decimal.Round(moneyTotal / (hours / 60m), 2).ToString();
                }
                else
                    _etMoneyPerHour.Text = string.Empty;
            }
        }

        /// <summary>
        /// Sets which inputs are editable for the current toggles, then recalculates money. For a
        /// non-project profile, the break picker is disabled for illness, vacation, unpaid
        /// vacation, break time and daycare. For a project profile, it is disabled only by the
        /// break checkbox. The money fields are disabled for any break record.
        /// </summary>
        void UpdateWithInfoModel()
        {
            Profile profile = _identity.SelectedProfile;
            if (profile == null)
                return;

            bool isProjectBreak = profile.IsProject && _cbBreak.Checked;

            bool dayTypeAllowsBreak = !_ctvIllness.Checked && !_ctvVacation.Checked && !_ctvUnpaidVacation.Checked && !_ctvBreakTime.Checked && !_ctvDaycare.Checked;

            _bBreak.Enabled = (profile.IsProject && !_cbBreak.Checked) || (!profile.IsProject && dayTypeAllowsBreak);
            _etMoney.Enabled = !_ctvBreakTime.Checked && !isProjectBreak;
            _etMoneyPerHour.Enabled = !_ctvBreakTime.Checked && !isProjectBreak;

            RecalculateMoney();
        }

        /// <summary>
        /// The click handler flips the checked state itself, hands the view with its new state to
        /// the optional callback, and then refreshes enable states and money. Callbacks therefore
        /// must not call UpdateWithInfoModel themselves.
        /// </summary>
        CheckedTextView SetupCheckedTextView(View parent, int resId, Action<CheckedTextView> callback = null)
        {
            CheckedTextView textVew = parent.FindViewById<CheckedTextView>(resId);
            textVew.Click += (o, _) =>
            {
                CheckedTextView data = (CheckedTextView)o;
                data.Checked = !data.Checked;
                callback?.Invoke(data);
                UpdateWithInfoModel();
            };
            return textVew;
        }

        /// <summary>
        /// Checks only the toggle matching the given type and unchecks the other six of the
        /// exclusive group. A type outside the group would uncheck all seven.
        /// </summary>
        void SetupMainRecortType(WorkRecordType type)
        {
            _ctvVacation.Checked = type == WorkRecordType.Vacation;
            _ctvIllness.Checked = type == WorkRecordType.Illness;
            _ctvSickday.Checked = type == WorkRecordType.Sickday;
            _ctvDoctorVisit.Checked = type == WorkRecordType.DoctorVisit;
            _ctvUnpaidVacation.Checked = type == WorkRecordType.UnpaidVacation;
            _ctvBreakTime.Checked = type == WorkRecordType.BreakTime;
            _ctvDaycare.Checked = type == WorkRecordType.Daycare;
        }

        /// <summary>
        /// Starts an unsaved second entry for the same day, with Id and RelatedWdId both -1. Only
        /// the date, profile and holiday flag are carried over. Going through SetWorkDay leaves
        /// bulk mode and loads the usual new-record defaults.
        /// </summary>
        Task AddNewLine()
        {
            WorkDay newWorkDay = new WorkDay
            {
                Id = -1,
                Day = workDay.Day,
                Month = workDay.Month,
                Year = workDay.Year,
                ProfileId = workDay.ProfileId,
                RelatedWdId = -1,
                IsHoliday = workDay.IsHoliday,
            };
            return SetWorkDay(newWorkDay);
        }

        /// <summary>
        /// Copies the form state into wDay and persists everything tied to its date. In bulk mode
        /// it runs once per date, with the same form values each time.
        /// </summary>
        async Task SaveWorkDay(WorkDay wDay, DateTime[] holidays, bool isMassInsert)
        {
            Profile profile = _identity.SelectedProfile;
            if (profile == null)
                return;

            wDay.InTime = _inTime;
            wDay.OutTime = _outTime;

            bool isBreakWD = _ctvBreakTime.Checked;
            bool isIllnessWD = _ctvIllness.Checked;
            bool isVacationWD = _ctvVacation.Checked;
            bool isSickday = _ctvSickday.Checked;
            bool isCompensatoryTimeOffWD = _ctvCompensatoryTimeOff.Checked;
            bool isDaycare = _ctvDaycare.Checked;

            // Full-day types store no break; other records take the break minutes from the picker.
            wDay.BrkTime = (isVacationWD || isIllnessWD || isSickday || isBreakWD || isDaycare) ? 0 : _breakTime;
            wDay.IsDayPaid = _ctvPaied.Checked;

            wDay.IsHoliday = _ctvPublicHoliday.Checked;
            wDay.IsVacation = isVacationWD;
            wDay.IsIllness = isIllnessWD;

            // Break time wins over daycare when both toggles are on. For project profiles, this
            // value is replaced below.
            if (isBreakWD)
                wDay.RecordType = WorkRecordType.BreakTime;
            else if (isDaycare)
                wDay.RecordType = WorkRecordType.Daycare;
            else
                wDay.RecordType = WorkRecordType.Undefined;

            wDay.IsHomeoffice = _ctvHomeoffice.Checked;
            wDay.IsSickDay = isSickday;
            wDay.IsCompensatoryTimeOff = isCompensatoryTimeOffWD;
            wDay.IsTraining = _ctvTraining.Checked;
            wDay.IsUnpaidVacation = _ctvUnpaidVacation.Checked;

            // Set only when the loaded holiday list contains this date while the public-holiday
            // toggle is off.
            wDay.IsHolidayForce = !_ctvPublicHoliday.Checked && holidays.Any(x => x.Day == wDay.Day && x.Month == wDay.Month && x.Year == wDay.Year);

            wDay.IsTechnicalDay = _ctvTechnicalDay.Checked;
            wDay.IsDoctorVisit = _ctvDoctorVisit.Checked;

            // Only the active money field is stored, and the other is zeroed. A field that fails
            // to parse stores 0, because TryParse leaves its out value at the default.
            if (_isMoneyPerHourActive)
            {
                double.TryParse(_etMoneyPerHour.Text, out double hourriate);
                wDay.CashPerHour = hourriate;
                wDay.Money = 0;
            }
            else
            {
                decimal.TryParse(_etMoney.Text, out decimal money);
                wDay.Money = money;
                wDay.CashPerHour = 0;
            }

            // Project profiles ignore the record-type toggles for these two values and use their
            // own paid and break checkboxes.
            if (profile.IsProject)
            {
                wDay.IsDayPaid = _cbPaid.Checked;
                wDay.RecordType = _cbBreak.Checked ? WorkRecordType.BreakTime : WorkRecordType.Undefined;
            }

            // Stores the selected project's Guid text, or an empty string when the placeholder
            // (null Data) or nothing is selected.
            wDay.ProjectId = (_sProjects.SelectedItem as SpinnerItem<Guid?>)?.Data?.ToString() ?? string.Empty;

            // The time still available is the month's overtime minus compensatory time already
            // used, excluding this record by its Id. For example, 600 available, 120 used and 480
            // for this entry leaves need = 0, which is allowed. A negative need only shows the
            // toast; the record is still saved further down.
            if (isCompensatoryTimeOffWD)
            {
                long compensatoryTotalTime = await _wdManager.CalculateAvailableOvertime(wDay.Year, wDay.Month, 1);
                long totalCompFTime = await _wdManager.GetTotalCompensatoryTimeOff(wDay.Year, wDay.Month, wDay.Id);

                long remainCompTime = compensatoryTotalTime - totalCompFTime;
                long needCompTime = remainCompTime - wDay.GetHours();
                if (needCompTime < 0)
                {
                    Toast.MakeText(Activity, Resource.String.not_enough_compensatory_time, ToastLength.Long).Show();
                }
                else
                {
                    MonthInfo monthInfo = await _periodInfoStore.GetMonth(profile.Id, wDay.Year, wDay.Month);
                    // When the month info parses as a number greater than the remaining time, it
                    // is lowered to that remaining time.
                    if (!string.IsNullOrEmpty(monthInfo?.Info)
                        && long.TryParse(monthInfo.Info, out long loaded)
                        && loaded > needCompTime)
                    {
                        monthInfo.Info = needCompTime.ToString();
                        await _periodInfoStore.Set(monthInfo);
                    }
                }
            }

            // An empty note text deletes an existing note. A non-empty text updates the existing
            // note or creates one for the date. An empty text with no stored note changes nothing.
            string noteContent = _etNote.Text;
            Note note = await _noteStore.GetNoteByDay(wDay.Day, wDay.Month, wDay.Year, profile.Id);
            if (note != null && string.IsNullOrEmpty(noteContent))
            {
                await _noteStore.DeleteNote(note);
            }
            else if (!string.IsNullOrEmpty(noteContent))
            {
                if (note == null)
                    note = new Note
                    {
                        Day = wDay.Day,
                        Month = wDay.Month,
                        Year = wDay.Year,
                        ProfileId = profile.Id,
                    };
                note.Content = noteContent;
                await _noteStore.SetNote(note);
            }

            // An empty field means no expected hours, whatever _workHours holds. Storage is
            // touched only when the value differs from the stored one. A null value with a stored
            // record deletes it. The else branch is reached only with a value, and it reuses the
            // stored Id or 0 for a new row.
            long? workHours = !string.IsNullOrEmpty(_bWorkHours.Text) ? _workHours : null;
            DayInfo dayInfo = await _periodInfoStore.GetDay(profile.Id, wDay.Year, wDay.Month, wDay.Day);
            if (workHours != dayInfo?.Content?.WorkHours)
            {
                if (workHours == null && dayInfo != null)
                {
                    await _periodInfoStore.Delete(dayInfo);
                }
                else
                {
                    DayInfo contentNew = new DayInfo(profile.Id, wDay.Year, wDay.Month, wDay.Day, (int)workHours.Value)
                    {
                        Id = dayInfo?.Id ?? 0
                    };
                    await _periodInfoStore.Set(contentNew);
                }
            }

            // Before the record is created, entries for the same date with both times at zero are
            // removed. In bulk mode with the overwrite box checked, every existing entry for the
            // date is removed.
            IReadOnlyList<WorkDay> workDays = await _wdManager.GetWorkDaysByDate(wDay.Day, wDay.Month, wDay.Year, profile.Id);
            foreach (WorkDay day in workDays)
            {
                if (day.InTime == 0 && day.OutTime == 0)
                {
                    await _wdManager.DeleteWorkDay(day, profile);
                }
                else if (isMassInsert && _cbOlds.Checked)
                {
                    await _wdManager.DeleteWorkDay(day, profile);
                }
            }
            await _wdManager.CreateWorkDay(wDay, profile);
        }

        /// <summary>
        /// Loads the holidays once for the record's month, then saves either a single record or
        /// every selected day of the bulk range, and finally leaves the screen.
        /// </summary>
        async Task Save()
        {
            Profile profile = _identity.SelectedProfile;

            Resources res = Activity?.Resources;
            if (res == null || profile == null)
                return;

            // Now is the fallback. The first of the record's month is tried next, then its exact
            // date, so an invalid day still loads the right month's holidays.
            DateTime dateInMonth = DateTime.Now;
            try
            {
                dateInMonth = new DateTime(workDay.Year, workDay.Month, 1);
                dateInMonth = workDay.GetDateTime();
            }
            catch (Exception e)
            {
                _analytics.TrackException(e);
            }

            DateTime[] holidays = await _wdManager.LoadHolidays(profile, dateInMonth);

            // All missing or invalid inputs are collected into one message. It is shown only while
            // the app is in the foreground, but nothing is saved either way. If either date is
            // null, the lifted > comparison is false, so only the "required" messages appear.
            if (_isBulkInsert)
            {
                StringBuilder sbError = new StringBuilder();
                if (!_fromDay.HasValue)
                    sbError.Append(res.GetString(Resource.String.from_day_required));

                if (!_toDay.HasValue)
                    sbError.Append(res.GetString(Resource.String.to_day_required));

                if (_fromDay > _toDay)
                    sbError.Append(res.GetString(Resource.String.from_day_cant_be_later));

                if (_bIn.Text.Length == 0)
                    sbError.Append(res.GetString(Resource.String.in_time_required));

                if (_bOut.Text.Length == 0)
                    sbError.Append(res.GetString(Resource.String.out_time_required));

                string err = sbError.ToString();
                if (err?.Length > 0)
                {
                    if (App.IsOnForeground)
                        new HelpDialog(activity).Show(err);
                    return;
                }

                DateTime dt = _fromDay.Value;
                // Every record created by one bulk run shares this request id.
                Guid workRequestId = NewId.NextGuid();
                // The loop covers the range inclusively and skips Saturdays and Sundays unless
                // their boxes are checked. Each day gets a fresh WorkDay carrying only the date
                // and profile ids, and SaveWorkDay fills in the rest from the form. Days are saved
                // one after another.
                while (dt <= _toDay)
                {
                    if ((dt.DayOfWeek == DayOfWeek.Saturday && !_cbSats.Checked) ||
                        (dt.DayOfWeek == DayOfWeek.Sunday && !_cbSuns.Checked))
                    {
                        dt = dt.AddDays(1);
                        continue;
                    }

                    WorkDay wDay = new WorkDay
                    {
                        Year = dt.Year,
                        Month = dt.Month,
                        Day = dt.Day,
                        ProfileId = profile.Id,
                        ProfileGuid = profile.ProfileGuid,
                        WorkRequestId = workRequestId,
                    };
                    await SaveWorkDay(wDay, holidays, true);
                    dt = dt.AddDays(1);
                }
            }
            else
            {
                // A single save writes the loaded workDay itself, so its Id and stored fields
                // travel with it.
                await SaveWorkDay(workDay, holidays, false);
            }

            await AfterWorkDayModified();
        }

        /// <summary>
        /// Does nothing while the app is in the background. An unsaved record (Id at or below 0) is
        /// simply left. A saved one is deleted only after a yes in the confirmation dialog.
        /// </summary>
        void Delete()
        {
            Profile profile = _identity.SelectedProfile;
            if (!App.IsOnForeground || profile == null)
                return;

            if (workDay.Id <= 0)
            {
                activity.GoBack();
            }
            else
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(activity);
                alert.SetTitle(Resource.String.delete_title);
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage(Resource.String.delete_are_you_sure);
                alert.SetPositiveButton(Resource.String.yes, async (o, _) =>
                {
                    ((Dialog)o).Dismiss();
                    await _wdManager.DeleteWorkDay(workDay, profile);
                    await AfterWorkDayModified();
                });
                alert.SetNegativeButton(Resource.String.no_text, (o, _) => { ((Dialog)o).Dismiss(); });
                alert.Show();
            }
        }

        /// <summary>
        /// Hides the keyboard, returns to the previous screen and notifies listeners of
        /// WorkDaysChangedObservable with the value 0.
        /// </summary>
        Task AfterWorkDayModified()
        {
            InputUtils.HideKeyboard(Activity);
            activity.GoBack();
            return _obsProvider.RaisNotification<WorkDaysChangedObservable, int>(0);
        }

        /// <summary>
        /// Switches between the single-date and bulk-range views. Calling with false, as SetWorkDay
        /// does, only switches the view. Bulk mode with a year and month also loads a template
        /// record for the first of that month, resets the range inputs and wires the From/To
        /// pickers.
        /// </summary>
        public async Task ShowAsBulkInsert(bool isBulk, int year = 0, int month = 0)
        {
            _isBulkInsert = isBulk;

            _gEditDate.Visibility = isBulk ? ViewStates.Gone : ViewStates.Visible;
            _gEditDateBulk.Visibility = !isBulk ? ViewStates.Gone : ViewStates.Visible;

            if (!isBulk || year == 0 || month == 0)
                return;

            await SetupWorkDay(new WorkDay()
            {
                Id = 0,
                Day = 1,
                Month = month,
                Year = year,
                ProfileId = _identity.SelectedProfile.Id
            });

            DateTimeOffset now = DateTimeOffset.Now;
            // SimpleDate takes a zero-based month, as the picker callbacks show with their Month +
            // 1. Both pickers open on today.
            SimpleDate date = new SimpleDate(now.Year, now.Month - 1, now.Day);

            // For month 5, the pickers allow dates from the first of month 2 to day 31 of month 8.
            _minDate = new DateTimeOffset(year, month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(-3);
            _maxDate = new DateTimeOffset(year, month, DateTime.DaysInMonth(year, month), 0, 0, 0, TimeSpan.Zero).AddMonths(3);

            this.SetOnClickDatePicker(_bFrom, data =>
            {
                _bFrom.Text = DateTimeUtils.FormatDate(data.Year, data.Month + 1, data.Day);
                _fromDay = new DateTime(data.Year, data.Month + 1, data.Day);
            }, picker =>
            {
                picker.SetDate(date, _minDate, _maxDate);
            });

            this.SetOnClickDatePicker(_bTo, data =>
            {
                _bTo.Text = DateTimeUtils.FormatDate(data.Year, data.Month + 1, data.Day);
                _toDay = new DateTime(data.Year, data.Month + 1, data.Day);
            }, picker =>
            {
                picker.SetDate(date, _minDate, _maxDate);
            });

            // The range texts and the three boxes are reset on every bulk opening; the weekend
            // boxes start unchecked, so weekends are skipped by default.
            _bFrom.Text = string.Empty;
            _bTo.Text = string.Empty;

            _cbOlds.Checked = false;
            _cbSats.Checked = false;
            _cbSuns.Checked = false;
        }

        /// <summary>
        /// Public entry for editing one record. It leaves bulk mode first so the delete button and
        /// the date views match single-record editing.
        /// </summary>
        public async Task SetWorkDay(WorkDay record)
        {
            await ShowAsBulkInsert(false);
            await SetupWorkDay(record);
        }

        /// <summary>
        /// Loads a record into the form. It normalises the date, reloads saved records from the
        /// store, fills in defaults for empty records, and writes every view. It finally rewires
        /// the date and time pickers, so calling it again replaces the earlier listeners.
        /// </summary>
        async Task SetupWorkDay(WorkDay record)
        {
            Profile profile = _identity.SelectedProfile;
            if (profile == null)
                return;

            workDay = record;
            DateTime? date;
            // If the date fails, the record moves to the first of its month, or to the current
            // date if the month itself is invalid.
            try
            {
                date = workDay.GetDateTime();
            }
            catch (Exception e)
            {
                _analytics.TrackException(e);
                date = record.Month >= 1 && record.Month <= 12 && record.Year >= 1 && record.Year <= 9999
                    ? new DateTime(record.Year, record.Month, 1)
                    : DateTime.Now;
                workDay.Year = date.Value.Year;
                workDay.Month = date.Value.Month;
                workDay.Day = date.Value.Day;
            }

            // Delete is offered only for a saved record outside bulk mode.
            _bDelete.Visibility = _isBulkInsert || workDay.Id <= 0 ? ViewStates.Gone : ViewStates.Visible;

            _gRecordType.Visibility = !profile.IsProject ? ViewStates.Visible : ViewStates.Gone;
            _gRecordTypeProject.Visibility = profile.IsProject ? ViewStates.Visible : ViewStates.Gone;

            // The profile's country is preferred, with the device locale's ISO3 country as the
            // fallback, lower-cased to match DaycareCountries.
            string country = _identity.SelectedProfile.Country?.ToLower() ?? Java.Util.Locale.Default?.ISO3Country?.ToLower() ?? string.Empty;
            _ctvDaycare.Visibility = DaycareCountries.Contains(country) ? ViewStates.Visible : ViewStates.Gone;

            _finModel = await _finManager.GetModelByProfile(profile.Id)
                ?? new FinanceModel
                {
                    Regular = (decimal)profile.CashPerHour,
                    Holiday = (decimal)profile.CashPerHour,
                    OverTime = (decimal)profile.CashPerHour,
                };

            // A saved record is reloaded so the form shows stored values. If it is no longer
            // found, the passed record is used as is.
            bool isOldRecord = record.Id > 0;
            if (isOldRecord)
            {
                WorkDay w = await _wdManager.GetWorkDay(record.Id);
                if (w != null)
                {
                    workDay = w;
                }

                // A negative out time with a related record takes its out time from that record.
                // It also takes the break, but only when this record has none.
                if (workDay.RelatedWdId > 0 && workDay.OutTime < 0)
                {
                    WorkDay w2 = await _wdManager.GetWorkDay(workDay.RelatedWdId);
                    if (w2 != null)
                    {
                        workDay.OutTime = w2.OutTime;
                        if (workDay.BrkTime <= 0)
                            workDay.BrkTime = w2.BrkTime;
                    }
                }
            }

            // An empty, non-special record is treated as new: no break, paid, using finances and
            // not shifts, at the profile's rate.
            if (workDay.InTime == 0 && workDay.OutTime == 0 && !workDay.IsSpecialDay)
            {
                workDay.BrkTime = 0;
                workDay.IsDayPaid = true;

                // we are not editing entry that is not yet saved in db so we can use whatever value defaults we need
                workDay.UseFinances = true;
                workDay.UseShifts = false;

                workDay.CashPerHour = profile.CashPerHour;
            }

            // Project profiles and records not using finances fall back to the profile rate when
            // they carry none.
            if (profile.IsProject || !workDay.UseFinances)
            {
                if (workDay.CashPerHour == 0)
                {
                    workDay.CashPerHour = profile.CashPerHour;
                }
            }

            if (profile.IsProject)
            {
                _cbPaid.Checked = workDay.IsDayPaid;
                _cbBreak.Checked = workDay.RecordType == WorkRecordType.BreakTime;
            }

            string strtDate = DateTimeUtils.FormatDate(workDay.Year, workDay.Month, workDay.Day);
            // Only unsaved records can change date; the underlined date opens a picker.
            if (!isOldRecord)
            {
                SpannableString content = new SpannableString(strtDate);
                content.SetSpan(new UnderlineSpan(), 0, content.Length(), 0);
                _tvDate.TextFormatted = content;

                int pickerMonth = workDay.Month - 1;
                int pickerYear = workDay.Year;
                // The picker month is zero-based, so a month below 1 wraps to December of the
                // previous year.
                if (pickerMonth < 0)
                {
                    pickerMonth = 11;
                    pickerYear--;
                }
                // The picked date is written into workDay. It is also stored in the captured
                // pickerYear and pickerMonth so that reopening the picker starts on the last
                // choice.
                this.SetOnClickDatePicker(_tvDate, (data) =>
                {
                    workDay.Year = data.Year;
                    workDay.Month = data.Month + 1;
                    workDay.Day = data.Day;
                    pickerYear = data.Year;
                    pickerMonth = data.Month;

                    string strtDate = DateTimeUtils.FormatDate(workDay.Year, workDay.Month, workDay.Day);
                    SpannableString content = new SpannableString(strtDate);
                    content.SetSpan(new UnderlineSpan(), 0, content.Length(), 0);
                    _tvDate.TextFormatted = content;
                }, picker =>
                {
                    picker.SetDate(new SimpleDate(pickerYear, pickerMonth, workDay.Day));
                });
            }
            else
            {
                _tvDate.Text = strtDate;
                // A no-op listener replaces any date picker left from an earlier setup, so a saved
                // record's date cannot be changed.
                _tvDate.SetOnClickListener(new OnClickListener(_ => { }));
            }

            // The values are narrowed to int and written back so that workDay and the minute
            // fields agree. New records take the profile's default break, and saved ones keep
            // their own.
            _inTime = (int)workDay.InTime;
            workDay.InTime = _inTime;

            _outTime = (int)workDay.OutTime;
            workDay.OutTime = _outTime;

            _breakTime = (int)(workDay.Id > 0 ? workDay.BrkTime : profile.BreakTime);
            workDay.BrkTime = _breakTime;

            _bIn.Text = DateTimeUtils.FormatTime(PreferenceStore, _inTime, true);
            _bOut.Text = DateTimeUtils.FormatTime(PreferenceStore, _outTime, true);
            _bBreak.Text = DateTimeUtils.FormatTime(PreferenceStore, _breakTime, false);

            // The total is the source only when the record stores a non-zero Money; otherwise the
            // hourly rate drives the total.
            _isMoneyPerHourActive = workDay.Money == 0;

            // When the total is the source, it is shown and the rate is derived from it. Otherwise
            // the rate comes from the saved record, or from the finance manager for a new one.
            // RecalculateMoney then fills in the other field.
            if (isOldRecord && workDay.Money > 0 && !_isMoneyPerHourActive)
                _etMoney.Text = workDay.Money.ToString();
            else
            {
                decimal cash = isOldRecord
                    ? (decimal)workDay.CashPerHour
                    : await _finManager.GetCashPerHourByWorkDay(profile, workDay);
                _etMoneyPerHour.Text = cash.ToString();
            }
            RecalculateMoney();

            DayInfo dayInfo = await _periodInfoStore.GetDay(profile.Id, workDay.Year, workDay.Month, workDay.Day);
            // Expected hours come from the stored DayInfo, or else from the profile's value for
            // this weekday. A negative value means none, which shows an empty field and hides the
            // clear button.
            _workHours = dayInfo?.Content?.WorkHours ?? profile.WorkHoursPerDay[date.Value.DayOfWeek];
            if (_workHours < 0)
                _workHours = null;
            _bWorkHours.Text = _workHours == null
                ? string.Empty
                : DateTimeUtils.FormatTime(PreferenceStore, _workHours.Value, false);
            _ibWorkHoursClose.Visibility = string.IsNullOrEmpty(_bWorkHours.Text) ? ViewStates.Gone : ViewStates.Visible;

            // The pickers open on the workDay values but store their result in the minute fields.
            // RecalculateMoney then copies the in and out times into workDay.
            this.SetOnClickTimePicker(PreferenceStore, _bIn, () => workDay.InTime, data =>
            {
                _inTime = data.Hour * 60 + data.Minute;
                RecalculateMoney();
            }, true);
            this.SetOnClickTimePicker(PreferenceStore, _bOut, () => workDay.OutTime, data =>
            {
                _outTime = data.Hour * 60 + data.Minute;
                RecalculateMoney();
            }, true);
            // The break picker of a new record with no break opens on the profile's default break.
            this.SetOnClickTimePicker(PreferenceStore, _bBreak, () => workDay.BrkTime == 0 && workDay.Id <= 0 ? profile.BreakTime : workDay.BrkTime, data =>
            {
                _breakTime = data.Hour * 60 + data.Minute;
                RecalculateMoney();
            }, false);

            // The expected-hours picker opens on the current value, else the stored one, else the
            // profile's Worktime.
            long workHours = dayInfo?.Content == null ? profile.Worktime : dayInfo.Content.WorkHours;
            this.SetOnClickTimePicker(PreferenceStore, _bWorkHours, () => _workHours ?? workHours, data =>
            {
                _workHours = data.Hour * 60 + data.Minute;
                RecalculateMoney();

                _ibWorkHoursClose.Visibility = ViewStates.Visible;
            }, false);

            Note note = await _noteStore.GetNoteByDay(workDay.Day, workDay.Month, workDay.Year, profile.Id);
            _etNote.Text = note?.Content ?? string.Empty;

            // The holiday list lets the public-holiday toggle start checked for known holidays.
            // The toggles must be set before UpdateWithInfoModel, which reads them.
            DateTime[] holidays = await _wdManager.LoadHolidays(profile, date.Value);
            UpdateRecordTypes(holidays);

            // The new-line button is shown only for saved records.
            SetIsNewRecordShow(isOldRecord);
            UpdateWithInfoModel();

            await SetupProject(workDay.ProjectId);

            _bIn.RequestFocus();
        }

        /// <summary>
        /// Fills the project spinner, or shows the no-projects text when the store has none.
        /// Archived projects are left out unless one is the current selection. The current project
        /// is selected, or the placeholder at index 0 when there is no match, which includes an
        /// empty id.
        /// </summary>
        async Task SetupProject(string selectedProjectId)
        {
            Resources res = Activity?.Resources;
            if (res == null)
                return;

            var projects = await ProjectStore.GetProjects();
            bool hasAnyProject = projects.Any();

            _sProjects.Visibility = hasAnyProject ? ViewStates.Visible : ViewStates.Gone;
            _tvNoProjects.Visibility = hasAnyProject ? ViewStates.Gone : ViewStates.Visible;

            if (hasAnyProject)
            {
                var items = projects
                .Where(p => !p.IsArchived || p.EntityId.ToString() == selectedProjectId)
                .Select(p => new SpinnerItem<Guid?>
                {
                    Data = p.EntityId,
                    Name = p.Name,
                })
                .ToList();

                // The placeholder has null Data, and the sort below keeps it first, ahead of the
                // projects sorted by name.
                items = items.Prepend(new SpinnerItem<Guid?>
                {
                    Data = null,
                    Name = res.GetString(Resource.String.pick_project),
                })
                .ToList();
                items = items.OrderBy(x => x.Data != null).ThenBy(x => x.Name).ToList();

                // The adapter is rebuilt on every call, so each SetupWorkDay shows the current
                // project list.
                ArrayAdapter adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, items);
                _sProjects.Adapter = adapter;
                SpinnerItem<Guid?> selectedItem = items.FirstOrDefault(x => x.Data?.ToString() == selectedProjectId);
                _sProjects.SetSelection(selectedItem == null ? 0 : items.IndexOf(selectedItem));
            }
        }

        /// <summary>
        /// Sets every toggle from the record. Public holiday is checked by the record's own flags
        /// or by a matching date in the holiday list; a null list counts as no match.
        /// </summary>
        void UpdateRecordTypes(DateTime[] holidays)
        {
            _ctvPublicHoliday.Checked = workDay.IsHoliday || workDay.IsHolidayNative || holidays != null && holidays.Any(x => x.Day == workDay.Day && x.Month == workDay.Month && x.Year == workDay.Year);
            _ctvPaied.Checked = workDay.IsDayPaid;
            _ctvVacation.Checked = workDay.IsVacation;
            _ctvIllness.Checked = workDay.IsIllness;
            _ctvHomeoffice.Checked = workDay.IsHomeoffice;
            _ctvSickday.Checked = workDay.IsSickDay;
            _ctvCompensatoryTimeOff.Checked = workDay.IsCompensatoryTimeOff;
            _ctvTraining.Checked = workDay.IsTraining;
            _ctvUnpaidVacation.Checked = workDay.IsUnpaidVacation;
            _ctvDoctorVisit.Checked = workDay.IsDoctorVisit;
            _ctvTechnicalDay.Checked = workDay.IsTechnicalDay;
            _ctvBreakTime.Checked = workDay.RecordType == WorkRecordType.BreakTime;
            _ctvDaycare.Checked = workDay.RecordType == WorkRecordType.Daycare;
        }

        /// <summary>
        /// Invisible rather than Gone keeps the button's space in the layout.
        /// </summary>
        public void SetIsNewRecordShow(bool isNewRecordShow)
        {
            _bNewLine.Visibility = isNewRecordShow ? ViewStates.Visible : ViewStates.Invisible;
        }
    }
}
