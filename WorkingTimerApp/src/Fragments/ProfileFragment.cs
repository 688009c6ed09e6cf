/*
 * Provides the screen for editing one work profile, split into three tabs: general profile
 * settings, finance model rates and per-day calendar hours. OnCreateView binds the views and wires
 * the tabs and the save and reset buttons. OnActivityCreated resolves the services, subscribes
 * UpdateProfile to profile-change notifications and wires the pickers, checkboxes and spinners.
 * UpdateProfile fills every field from a profile and ends with SetupData, which loads the finance
 * model and the calendar. The minute fields set by the time pickers, _profile and _usedModel are
 * shared state that the save methods read back. OnDestroyView removes the subscription.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WorkingTimer.App.Dialogs;
using WorkingTimer.App.Helpers;
using WorkingTimer.App.Utils;
using WorkingTimer.AndroidCommon;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Models;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.Enums;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;
using WorkingTimerApp.Core;

namespace WorkingTimer.App.Fragments
{
    /// <summary>
    /// Holds one profile at a time in _profile. Every edit stays in view text or private fields
    /// until one of the three save buttons writes it through ProfileManager or FinancesManager.
    /// </summary>
    class ProfileFragment : AndroidX.Fragment.App.Fragment
    {
        #region Private Fields

        /// <summary>
        /// Screen codes passed to ShowScreen; the NavigationItemSelected handler in OnCreateView
        /// maps each tab's menu item id to one of these.
        /// </summary>
        private const int SCREEN_GENERAL = 0;
        private const int SCREEN_FIN_MODEL = 1;
        private const int SCREEN_CALENDAR = 2;

        /// <summary>
        /// Sub-layouts of the inflated view: most profile controls are looked up inside
        /// _partProfile and the project controls inside _partProject. _partProject is hidden at the
        /// end of OnActivityCreated.
        /// </summary>
        private View _partProfile;
        private View _partProject;

        private ScrollView svProfile;

        private Button bCreateProfile;
        private Button bDeleteProfile;
        private CheckBox cbProfileFlexible;
        private TextView bProfileFlexible;
        private EditText etProfileCash;
        private EditText etProfileName;
        private TextView bProfileWorkTime;
        private TextView bProfileBreak;
        private TextView bProfileRounding;
        private TextView bProfilePlannedIn;
        private TextView bProfilePlannedOut;
        private EditText etProfileHolidays;
        private Spinner sWorkPeriod;
        private Spinner sWeekStart;
        private Spinner sCurency;
        private Spinner sCountry;
        private TextView bWeekendOvertime;
        private TextView bWeekendWorkDay;
        private TextView bHolidayOvertime;
        private TextView bHolidayWorkDay;
        private CheckBox cbWeekendOvertime;
        private CheckBox cbWeekendWorkDay;
        private CheckBox cbHolidayOvertime;
        private CheckBox cbHolidayWorkDay;
        private EditText etVacationRemaining;
        private EditText etProfileSickDays;
        private View _vMenu;
        private RelativeLayout _rlWorkHours;
        private RelativeLayout _rlBreakTime;
        private RelativeLayout _rlRounding;
        private RelativeLayout _rlPlannedArrival;
        private RelativeLayout _rlPlannedLeave;
        private RelativeLayout _rlVacation;
        private TextView _tvWeekendOvertime;
        private TextView _tvWeekendWorkDay;
        private TextView _tvHolidayOvertime;
        private TextView _tvHolidayWorkDay;

        // Projects
        private Button bProjectStartDate;
        private Button bProjectDeadline;
        private CheckBox cbProjectNotify;
        private Button bProjectNotify;
        private EditText etProjectBudget;
        private EditText etDesc;

        private Button bHelpFlexible;
        private Button bHelpWorkTime;
        private Button bHelpBreak;
        private Button bHelpRounding;
        private Button bHelpHolidays;
        private Button bHelpMoney;
        private ImageButton bRemovePlannedIn;
        private ImageButton bRemovePlannedOut;

        private Button bRemoveStartDate;
        private Button bRemoveDeadline;

        /// <summary>
        /// Created in OnActivityCreated from the hosting Activity, so it stays null until then;
        /// only the help button handlers use it.
        /// </summary>
        private HelpDialog hlpDialog;

        /// <summary>
        /// _profileManager is filled lazily through ProfileManager below; the other services are
        /// resolved in OnActivityCreated, and _obsProvider is also used to unsubscribe in
        /// OnDestroyView.
        /// </summary>
        private ProfileManager _profileManager;
        private FinancesManager _finManager;
        private PeriodInfoManager _periodInfoManager;
        private IAnalytics _analytics;
        private Identity _identity;
        private ObservableProvider _obsProvider;

        private IPreferenceStore _preferenceStore;

        /// <summary>
        /// Resolves from App.ContainerScope on first use and caches the result, so these two work
        /// before OnActivityCreated has assigned the other services.
        /// </summary>
        private ProfileManager ProfileManager => _profileManager ?? (_profileManager = App.ContainerScope.GetInstance<ProfileManager>());
        private IPreferenceStore PreferenceStore => _preferenceStore ?? (_preferenceStore = App.ContainerScope.GetInstance<IPreferenceStore>());

        // Calendar screen
        private LinearLayout _llWorkData;
        private EditText _etRegular;
        private EditText _etOvertime;
        private EditText _etSaturday;
        private EditText _etSunday;
        private EditText _etHoliday;
        private EditText _etShiftAfternoon;
        private EditText _etShiftNight;
        private CheckBox _cbUseShifts;

        // FinModel screen
        private Button _bSaveFinModel;
        private Button _bResetFinModel;

        private View _viewProfile;
        private View _viewFinModel;
        private View _viewCalendarSettings;

        /// <summary>
        /// Filled in OnCreateView with one entry for each of the seven days. LoadCalendar indexes
        /// every DayOfWeek value, so a missing key would throw there, and SaveCalendar serialises
        /// the entries sorted by key.
        /// </summary>
        private readonly Dictionary<DayOfWeek, TextView> _workHoursViews = new Dictionary<DayOfWeek, TextView>();
        private readonly Dictionary<DayOfWeek, ImageView> _workHoursCloseButtons = new Dictionary<DayOfWeek, ImageView>();
        private BottomNavigationView _bnvTabs;

        private Button _bSaveCalendar;
        private Button _bResetCalendar;

        #endregion

        #region Custom data type(s)

        /// <summary>
        /// Finance model for the current profile, set by SetupData and SaveFinances. When no model
        /// is stored it is a new, unsaved FinanceModel that holds defaults.
        /// </summary>
        private FinanceModel _usedModel;
        /// <summary>
        /// Current profile; UpdateProfile replaces it with a new Profile when it receives null, so
        /// after the first update it is never null.
        /// </summary>
        private Profile _profile;

        #endregion

        #region Public Fields
        /// <summary>
        /// Null until the first profile has been received.
        /// </summary>
        public long? ProfileId => _profile?.Id;

        /// <summary>
        /// Minute values edited through the time pickers and read by SaveProfile. A null planned
        /// time means no planned arrival or leave; it is stored as 0.
        /// </summary>
        private int _worktime;
        private int _breakTime;
        private int _rounding;
        private int? _plannedStart;
        private int? _plannedEnd;
        #endregion

        #region Base Method(s)

        /// <summary>
        /// Only looks up views and wires handlers that do not need services; the picker, checkbox
        /// and help wiring waits for OnActivityCreated.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.fragmentProfile, container, false);

            _vMenu = v.FindViewById(Resource.Id.vMenu);

            _bnvTabs = v.FindViewById<BottomNavigationView>(Resource.Id.bnvTabs);
            // Menu item ids not listed below fall through and leave the visible screen unchanged.
            _bnvTabs.NavigationItemSelected += (o, a) =>
            {
                var itemId = a.Item.ItemId;
                if (itemId == Resource.Id.itemProfileTab)
                    ShowScreen(SCREEN_GENERAL);
                else if (itemId == Resource.Id.itemFinModelTab)
                    ShowScreen(SCREEN_FIN_MODEL);
                else if (itemId == Resource.Id.itemCalendarTab)
                    ShowScreen(SCREEN_CALENDAR);
            };

            _viewProfile = v.FindViewById(Resource.Id.view_profile);
            _viewFinModel = v.FindViewById(Resource.Id.view_fin_model);
            _viewCalendarSettings = v.FindViewById(Resource.Id.view_calendar_settings);

            // Each day's text view holds that day's specific work time as text; the matching close
            // button below clears it.
            _workHoursViews[DayOfWeek.Monday] = v.FindViewById<TextView>(Resource.Id.tv_work_hours_monday);
            _workHoursViews[DayOfWeek.Tuesday] = v.FindViewById<TextView>(Resource.Id.tv_work_hours_tuesday);
            _workHoursViews[DayOfWeek.Wednesday] = v.FindViewById<TextView>(Resource.Id.tv_work_hours_wednesday);
            _workHoursViews[DayOfWeek.Thursday] = v.FindViewById<TextView>(Resource.Id.tv_work_hours_thursday);
            _workHoursViews[DayOfWeek.Friday] = v.FindViewById<TextView>(Resource.Id.tv_work_hours_friday);
            _workHoursViews[DayOfWeek.Saturday] = v.FindViewById<TextView>(Resource.Id.tv_work_hours_saturday);
            _workHoursViews[DayOfWeek.Sunday] = v.FindViewById<TextView>(Resource.Id.tv_work_hours_sunday);

            _workHoursCloseButtons[DayOfWeek.Monday] = v.FindViewById<ImageView>(Resource.Id.iv_remove_work_hours_monday);
            _workHoursCloseButtons[DayOfWeek.Tuesday] = v.FindViewById<ImageView>(Resource.Id.iv_remove_work_hours_tuesday);
            _workHoursCloseButtons[DayOfWeek.Wednesday] = v.FindViewById<ImageView>(Resource.Id.iv_remove_work_hours_wednesday);
            _workHoursCloseButtons[DayOfWeek.Thursday] = v.FindViewById<ImageView>(Resource.Id.iv_remove_work_hours_thursday);
            _workHoursCloseButtons[DayOfWeek.Friday] = v.FindViewById<ImageView>(Resource.Id.iv_remove_work_hours_friday);
            _workHoursCloseButtons[DayOfWeek.Saturday] = v.FindViewById<ImageView>(Resource.Id.iv_remove_work_hours_saturday);
            _workHoursCloseButtons[DayOfWeek.Sunday] = v.FindViewById<ImageView>(Resource.Id.iv_remove_work_hours_sunday);

            _bSaveCalendar = v.FindViewById<Button>(Resource.Id.b_save_calendar);
            // The handler awaits SaveCalendar, so the save runs asynchronously without blocking
            // the click.
            _bSaveCalendar.Click += async (a, b) => await SaveCalendar();

            _bResetCalendar = v.FindViewById<Button>(Resource.Id.b_reset_calendar);
            _bResetCalendar.Click += (a, b) => ResetCalendar();

            _partProfile = v.FindViewById(Resource.Id.part_profile);
            _partProject = v.FindViewById(Resource.Id.part_project);

            svProfile = v.FindViewById<ScrollView>(Resource.Id.profileScroll);

            etProfileName = v.FindViewById<EditText>(Resource.Id.etProfileName);
            etProfileCash = v.FindViewById<EditText>(Resource.Id.etProfileCash);
            cbProfileFlexible = v.FindViewById<CheckBox>(Resource.Id.cbProfileFlexible);
            bProfileFlexible = v.FindViewById<TextView>(Resource.Id.bProfileFlexible);
            bCreateProfile = v.FindViewById<Button>(Resource.Id.bCreateProfile);
            bDeleteProfile = v.FindViewById<Button>(Resource.Id.bDeleteProfile);
            sWorkPeriod = v.FindViewById<Spinner>(Resource.Id.sWorkPeriod);
            sWeekStart = v.FindViewById<Spinner>(Resource.Id.sWeekStart);

            etProfileCash.AddTextChangedListener(new MoneyTextWatcher(etProfileCash));

            // These lookups search only inside _partProfile, so these ids must be inside that
            // sub-layout rather than anywhere in v.
            bProfileWorkTime = _partProfile.FindViewById<TextView>(Resource.Id.bProfileWorkTime);
            bProfileBreak = _partProfile.FindViewById<TextView>(Resource.Id.bProfileBreak);
            bProfilePlannedIn = _partProfile.FindViewById<TextView>(Resource.Id.bProfilePlannedIn);
            bProfilePlannedOut = _partProfile.FindViewById<TextView>(Resource.Id.bProfilePlannedOut);
            bProfileRounding = _partProfile.FindViewById<TextView>(Resource.Id.bProfileRounding);
            etProfileHolidays = _partProfile.FindViewById<EditText>(Resource.Id.etProfileHolidays);

            bWeekendOvertime = _partProfile.FindViewById<TextView>(Resource.Id.bWeekendOvertime);
            bWeekendWorkDay = _partProfile.FindViewById<TextView>(Resource.Id.bWeekendWorkDay);
            bHolidayOvertime = _partProfile.FindViewById<TextView>(Resource.Id.bHolidayOvertime);
            bHolidayWorkDay = _partProfile.FindViewById<TextView>(Resource.Id.bHolidayWorkDay);

            cbWeekendOvertime = _partProfile.FindViewById<CheckBox>(Resource.Id.cbWeekendOvertime);
            cbWeekendWorkDay = _partProfile.FindViewById<CheckBox>(Resource.Id.cbWeekendWorkDay);
            cbHolidayOvertime = _partProfile.FindViewById<CheckBox>(Resource.Id.cbHolidayOvertime);
            cbHolidayWorkDay = _partProfile.FindViewById<CheckBox>(Resource.Id.cbHolidayWorkDay);

            etVacationRemaining = _partProfile.FindViewById<EditText>(Resource.Id.etVacationRemaining);
            etProfileSickDays = _partProfile.FindViewById<EditText>(Resource.Id.etProfileSickDays);

            _rlWorkHours = _partProfile.FindViewById<RelativeLayout>(Resource.Id.rl_profile_work_hours);
            _rlBreakTime = _partProfile.FindViewById<RelativeLayout>(Resource.Id.rl_profile_break_time);
            _rlRounding = _partProfile.FindViewById<RelativeLayout>(Resource.Id.rl_profile_rounding);
            _rlPlannedArrival = _partProfile.FindViewById<RelativeLayout>(Resource.Id.rl_profile_planned_arrival);
            _rlPlannedLeave = _partProfile.FindViewById<RelativeLayout>(Resource.Id.rl_profile_planned_leave);
            _rlVacation = _partProfile.FindViewById<RelativeLayout>(Resource.Id.rl_profile_remaining_vacation);

            // These four use the same ids as bWeekendOvertime and its siblings, so
            // FlexibleOnClick's Clickable changes apply to the labels whose clicks toggle the
            // checkboxes.
            _tvWeekendOvertime = _partProfile.FindViewById<TextView>(Resource.Id.bWeekendOvertime);
            _tvWeekendWorkDay = _partProfile.FindViewById<TextView>(Resource.Id.bWeekendWorkDay);
            _tvHolidayOvertime = _partProfile.FindViewById<TextView>(Resource.Id.bHolidayOvertime);
            _tvHolidayWorkDay = _partProfile.FindViewById<TextView>(Resource.Id.bHolidayWorkDay);

            // Both handlers read the profile id from the button's Tag, which UpdateProfile sets to
            // the profile's Id or to -1 for a new profile.
            bDeleteProfile.Click += (o, a) => DeleteProfile((long)(o as View).Tag);
            bCreateProfile.Click += async (o, a) => await SaveProfile((long)(o as View).Tag);

            // Project fields
            bProjectStartDate = _partProject.FindViewById<Button>(Resource.Id.bProjectStartDate);
            bProjectDeadline = _partProject.FindViewById<Button>(Resource.Id.bProjectDeadline);
            cbProjectNotify = _partProject.FindViewById<CheckBox>(Resource.Id.cbProjectNotify);
            bProjectNotify = _partProject.FindViewById<Button>(Resource.Id.bProjectNotifyTime);
            etProjectBudget = _partProject.FindViewById<EditText>(Resource.Id.etProjectBudget);
            etDesc = _partProject.FindViewById<EditText>(Resource.Id.etDesc);

            // The flexible and money help buttons are looked up in the whole view, the rest only
            // inside _partProfile.
            bHelpFlexible = v.FindViewById<Button>(Resource.Id.b_help_profile_flexible);
            bHelpWorkTime = _partProfile.FindViewById<Button>(Resource.Id.b_help_profile_work_time);
            bHelpBreak = _partProfile.FindViewById<Button>(Resource.Id.b_help_profile_break);
            bHelpRounding = _partProfile.FindViewById<Button>(Resource.Id.b_help_profile_rounding);
            bHelpHolidays = _partProfile.FindViewById<Button>(Resource.Id.b_help_profile_holidays);
            bHelpMoney = v.FindViewById<Button>(Resource.Id.b_help_profile_money);

            bRemovePlannedIn = _partProfile.FindViewById<ImageButton>(Resource.Id.b_profile_remove_start);
            bRemovePlannedOut = _partProfile.FindViewById<ImageButton>(Resource.Id.b_profile_remove_end);

            bRemoveStartDate = _partProject.FindViewById<Button>(Resource.Id.bRemoveStartDate);
            bRemoveDeadline = _partProject.FindViewById<Button>(Resource.Id.bRemoveDeadline);

            // Both spinners stay empty until SetupCountryAndCurrency fills them in
            // OnActivityCreated.
            sCurency = v.FindViewById<Spinner>(Resource.Id.sCurrency);
            sCountry = v.FindViewById<Spinner>(Resource.Id.sCountry);

            // Finances screen
            _llWorkData = v.FindViewById<LinearLayout>(Resource.Id.llWorkData);

            _etRegular = v.FindViewById<EditText>(Resource.Id.etMoneyRegular);
            _etOvertime = v.FindViewById<EditText>(Resource.Id.etMoneyOvertime);
            _etSaturday = v.FindViewById<EditText>(Resource.Id.etMoneySaturday);
            _etSunday = v.FindViewById<EditText>(Resource.Id.etMoneySunday);
            _etHoliday = v.FindViewById<EditText>(Resource.Id.etMoneyHoliday);
            _etShiftAfternoon = v.FindViewById<EditText>(Resource.Id.etMoneyShiftAfternoon);
            _etShiftNight = v.FindViewById<EditText>(Resource.Id.etMoneyShiftNight);

            _etRegular.AddTextChangedListener(new MoneyTextWatcher(_etRegular));
            _etOvertime.AddTextChangedListener(new MoneyTextWatcher(_etOvertime));
            _etSaturday.AddTextChangedListener(new MoneyTextWatcher(_etSaturday));
            _etSunday.AddTextChangedListener(new MoneyTextWatcher(_etSunday));
            _etHoliday.AddTextChangedListener(new MoneyTextWatcher(_etHoliday));
            _etShiftAfternoon.AddTextChangedListener(new MoneyTextWatcher(_etShiftAfternoon));
            _etShiftNight.AddTextChangedListener(new MoneyTextWatcher(_etShiftNight));

            _cbUseShifts = v.FindViewById<CheckBox>(Resource.Id.cbMoneyUseShifts);

            _bSaveFinModel = v.FindViewById<Button>(Resource.Id.bSaveFinModel);
            _bResetFinModel = v.FindViewById<Button>(Resource.Id.bResetFinModel);

            // SetupData also sets _cbUseShifts.Checked, which runs this handler, so loading a
            // model enables or disables the two shift fields as well.
            _cbUseShifts.CheckedChange += (o, a) =>
            {
                _etShiftAfternoon.Enabled = a.IsChecked;
                _etShiftNight.Enabled = a.IsChecked;
            };

            _bSaveFinModel.Click += async (o, a) => await SaveFinances();
            _bResetFinModel.Click += (o, a) => ResetFinances();

            return v;
        }

        /// <summary>
        /// Fills the currency spinner with every available currency, sorted by code, and the
        /// country spinner with one CountryItem for each country, sorted by name. Only when
        /// setDefaults is true are both preselected from the device locale; this fragment passes
        /// false and selects through UpdateProfile instead.
        /// </summary>
        public static void SetupCountryAndCurrency(Activity activity, Spinner sCountry, Spinner sCurrency, bool setDefaults = false)
        {
            // The list order is the adapter order, which lets the setDefaults loop below use the
            // same index for SetSelection.
            var items = Java.Util.Currency.AvailableCurrencies.OrderBy(x => x.CurrencyCode).ToList();

            var adapter = new ArrayAdapter(activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, items);
            sCurrency.Adapter = adapter;

            var allCountries = new List<CountryItem>();

            //Acquire all locales
            var locales = Java.Util.Locale.GetAvailableLocales();

            // Some locales throw when asked for an ISO3 country code, so the two-letter code is
            // used instead.
            foreach (Java.Util.Locale loc in locales)
            {
                try
                {
                    allCountries.Add(new CountryItem()
                    {
                        Name = loc.DisplayCountry,
                        Code = loc.ISO3Country
                    });
                }
                catch
                {
                    allCountries.Add(new CountryItem()
                    {
                        Name = loc.DisplayCountry,
                        Code = loc.Country
                    });
                }
            }

            // Many locales share a country; grouping by code keeps one entry for each. Entries
            // with an empty code or name and the codes "001" and "ZG" are dropped.
            var countries = allCountries
                .GroupBy(x => x.Code)
                .Select(x => x.FirstOrDefault())
                .Where(x => !string.IsNullOrEmpty(x.Code) && !string.IsNullOrEmpty(x.Name) && x.Code != "001" && x.Code != "ZG")
                .OrderBy(x => x.Name)
                .ToArray();

            // The adapter holds CountryItem objects, which UpdateProfile and SaveProfile read back
            // through GetItemAtPosition and SelectedItem.
            var adapterCoutries = new ArrayAdapter(activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, countries);
            sCountry.Adapter = adapterCoutries;

            if (setDefaults)
            {
                // Compares against the ISO3 code, so a country stored under its two-letter
                // fallback code is not preselected here.
                for (int i = 0; i < countries.Length; i++)
                {
                    if (Java.Util.Locale.Default.ISO3Country == countries[i].Code)
                    {
                        sCountry.SetSelection(i);
                        break;
                    }
                }

                // Selects the currency whose code matches the device locale's currency; when none
                // matches, the selection is left as it is.
                Java.Util.Currency currObj = Java.Util.Currency.GetInstance(Java.Util.Locale.Default);

                for (int i = 0; i < items.Count; i++)
                {
                    if (currObj.CurrencyCode == items[i].CurrencyCode)
                    {
                        sCurrency.SetSelection(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the period and week-start spinners from string-array resources and links them so
        /// the week start is enabled only for a period other than index 0.
        /// </summary>
        public static void SetupWorkPeriods(Activity activity, Spinner sWorkPeriod, Spinner sWeekStart)
        {
            // Set periods
            var adapter = ArrayAdapter.CreateFromResource(activity, Resource.Array.work_periods, Android.Resource.Layout.SimpleSpinnerItem);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            sWorkPeriod.Adapter = adapter;
            // The first period entry, index 0, has no week start, so the week-start spinner is
            // disabled and reset to index 0.
            sWorkPeriod.ItemSelected += (o, arg) =>
            {
                // Position 0 disables the week start; positions 1 and 2 enable it. This matches
                // hasPeriods in FlexibleOnClick.
                var visible = arg.Position > 0;
                sWeekStart.Enabled = visible;
                if (!visible)
                    sWeekStart.SetSelection(0);
            };

            // Set work week start
            var adapterDays = ArrayAdapter.CreateFromResource(activity, Resource.Array.weekStartDays, Android.Resource.Layout.SimpleSpinnerItem);
            adapterDays.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            sWeekStart.Adapter = adapterDays;
        }

        /// <summary>
        /// Runs after OnCreateView, so every view field is already bound when the handlers below
        /// are attached.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var scope = App.ContainerScope;

            _finManager = scope.GetInstance<FinancesManager>();
            _periodInfoManager = scope.GetInstance<PeriodInfoManager>();
            _analytics = scope.GetInstance<IAnalytics>();
            _identity = scope.GetInstance<Identity>();

            _obsProvider = scope.GetInstance<ObservableProvider>();
            // From here on, UpdateProfile runs on each profile-change notification until
            // OnDestroyView unsubscribes.
            _obsProvider.SubscribeOnObservable<ProfileFragment, ProfileChangedObservable, Profile>(UpdateProfile);

            hlpDialog = new HelpDialog(Activity);

            // Time pickers
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, bProfileWorkTime, () => _worktime, x => _worktime = (x.Item1 * 60) + x.Item2, false);
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, bProfileBreak, () => _breakTime, x => _breakTime = (x.Item1 * 60) + x.Item2, false);
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, bProfileRounding, () => _rounding, x => _rounding = x.Item1 * 60 + x.Item2, false);
            // When no time is set, the planned pickers open at 420 (07:00) and 930 (15:30).
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, bProfilePlannedIn, () => _plannedStart ?? 420, x => _plannedStart = (x.Item1 * 60) + x.Item2, true);
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, bProfilePlannedOut, () => _plannedEnd ?? 930, x => _plannedEnd = (x.Item1 * 60) + x.Item2, true);

            // Checkbox events
            cbProfileFlexible.Click += (o, a) => FlexibleOnClick();
            // Performs a real click on the checkbox, so its Click handler runs FlexibleOnClick.
            // The other labels below only flip Checked, which fires CheckedChange but not Click.
            bProfileFlexible.Click += (o, a) => cbProfileFlexible.PerformClick();
            bProjectNotify.Click += (o, a) => cbProjectNotify.Checked = !cbProjectNotify.Checked;

            // Clears both the text and the field, so SaveProfile stores 0 for a removed planned
            // time on a fixed-hours profile.
            bRemovePlannedIn.Click += (a, b) =>
            {
                bProfilePlannedIn.Text = string.Empty;
                _plannedStart = null;
            };
            bRemovePlannedOut.Click += (a, b) =>
            {
                bProfilePlannedOut.Text = string.Empty;
                _plannedEnd = null;
            };

            // Only the button text is cleared; no field holds the project dates.
            bRemoveStartDate.Click += (o, a) => bProjectStartDate.Text = string.Empty;
            bRemoveDeadline.Click += (o, a) => bProjectDeadline.Text = string.Empty;

            bWeekendOvertime.Click += (o, a) => cbWeekendOvertime.Checked = !cbWeekendOvertime.Checked;
            bWeekendWorkDay.Click += (o, a) => cbWeekendWorkDay.Checked = !cbWeekendWorkDay.Checked;
            bHolidayOvertime.Click += (o, a) => cbHolidayOvertime.Checked = !cbHolidayOvertime.Checked;
            bHolidayWorkDay.Click += (o, a) => cbHolidayWorkDay.Checked = !cbHolidayWorkDay.Checked;

            // The overtime and work-day options exclude each other: checking one unchecks its
            // partner, while unchecking changes nothing.
            cbWeekendOvertime.CheckedChange += (o, a) =>
            {
                if (a.IsChecked)
                    cbWeekendWorkDay.Checked = !a.IsChecked;
            };
            cbWeekendWorkDay.CheckedChange += (o, a) =>
            {
                if (a.IsChecked)
                    cbWeekendOvertime.Checked = !a.IsChecked;
            };
            cbHolidayOvertime.CheckedChange += (o, a) =>
            {
                if (a.IsChecked)
                    cbHolidayWorkDay.Checked = !a.IsChecked;
            };
            cbHolidayWorkDay.CheckedChange += (o, a) =>
            {
                if (a.IsChecked)
                    cbHolidayOvertime.Checked = !a.IsChecked;
            };

            bHelpFlexible.Click += (a, b) => hlpDialog.Show(HelpDialog.HELP_PROFILE_FLEXIBLE);
            bHelpWorkTime.Click += (a, b) => hlpDialog.Show(HelpDialog.HELP_PROFILE_WORK_TIME);
            bHelpBreak.Click += (a, b) => hlpDialog.Show(HelpDialog.HELP_PROFILE_BREAK);
            bHelpRounding.Click += (a, b) => hlpDialog.Show(HelpDialog.HELP_PROFILE_ROUNDING);
            bHelpHolidays.Click += (a, b) => hlpDialog.Show(HelpDialog.HELP_PROFILE_HOLIDAYS);
            bHelpMoney.Click += (a, b) => hlpDialog.Show(HelpDialog.HELP_PROFILE_MONEY);

            // The spinners must be set up before FlexibleOnClick, which reads
            // sWorkPeriod.SelectedItemPosition; that call also sets the initial enabled state
            // before any profile arrives.
            SetupWorkPeriods(Activity, sWorkPeriod, sWeekStart);
            SetupCountryAndCurrency(Activity, sCountry, sCurency);
            FlexibleOnClick();

            // The project section is always hidden on this screen.
            _partProject.Visibility = ViewStates.Gone;
        }

        #endregion

        #region Screens

        /// <summary>
        /// Switches tabs by visibility only; no data is reloaded on a tab change.
        /// </summary>
        private void ShowScreen(int screen)
        {
            var screenProfile = screen == SCREEN_GENERAL;
            var screenFin = screen == SCREEN_FIN_MODEL;
            // Exactly one of the three tab views is visible at any time.
            var screenCalendar = screen == SCREEN_CALENDAR;

            _viewProfile.Visibility = screenProfile ? ViewStates.Visible : ViewStates.Gone;
            _viewFinModel.Visibility = screenFin ? ViewStates.Visible : ViewStates.Gone;
            _viewCalendarSettings.Visibility = screenCalendar ? ViewStates.Visible : ViewStates.Gone;

            // Each tab switch starts at the top of the scroll view.
            svProfile.ScrollTo(0, 0);
        }

        /// <summary>
        /// Returns the tabs to the general profile tab by selecting the same item id that the tab
        /// handler maps to SCREEN_GENERAL.
        /// </summary>
        public void ResetTabs()
        {
            _bnvTabs.SelectedItemId = Resource.Id.itemProfileTab;
        }

        #endregion

        #region Data methods

        /// <summary>
        /// Fills every control from the given profile in stages. Values are computed on the calling
        /// thread, UI changes are posted with RunOnUiThread, the finance model and remaining
        /// vacation are awaited between posts, and SetupData runs last. If the fragment has no
        /// Activity, the posted UI updates are skipped.
        /// </summary>
        public async Task UpdateProfile(Profile profile)
        {
            // A null profile or a non-positive Id is treated as a new profile; defaults are 480
            // minutes of work (8:00), a 30-minute break and 1-minute rounding.
            var isNew = profile == null || profile.Id <= 0;

            // Reset controls
            _profile = profile ?? new Profile();
            // Stored values are cast to int for the picker fields; for a new profile the defaults
            // are used.
            _worktime = isNew ? 480 : (int)profile.Worktime;
            _breakTime = isNew ? 30 : (int)profile.BreakTime;
            _rounding = isNew ? 1 : (int)profile.TimeRound;
            _plannedStart = isNew ? null : (int?)profile.PlannedIn;
            _plannedEnd = isNew ? null : (int?)profile.PlannedOut;

            if (isNew)
            {
                // For a new profile the period and week start are preset from the country: a 7-day
                // period starting at spinner index 6, otherwise 0 for both.
                var isAngloAmerican = CalendarHelper.IsAngloAmerican(_profile);

                _profile.WorkPeriod = isAngloAmerican ? 7 : 0;
                _profile.WeekStartDay = isAngloAmerican ? 6 : 0;
            }

            // A stored Worktime of 0 marks a flexible profile, so its fields are shown as blank
            // just as for a new one.
            var isEmpty = isNew || profile.Worktime == 0;

            // For a new or flexible profile the work time is blank, while break and rounding still
            // show a value: 30 and 1 for a new profile, or the stored values for a flexible one,
            // which SaveProfile has forced to 0.
            var workTime = isEmpty ? string.Empty : DateTimeUtils.FormatTime(PreferenceStore, (int)profile.Worktime);
            var breakTime = DateTimeUtils.FormatTime(PreferenceStore, isEmpty ? _breakTime : (int)profile.BreakTime);
            var rounding = DateTimeUtils.FormatTime(PreferenceStore, isEmpty ? _rounding : (int)profile.TimeRound);
            // The holidays field is left blank for a new or flexible profile.
            var vacation = !isEmpty ? profile.Holidays.ToString() : string.Empty;

            Activity?.RunOnUiThread(() =>
            {
                // Set screen states
                _vMenu.Visibility = isNew ? ViewStates.Gone : ViewStates.Visible;
                bDeleteProfile.Visibility = isNew ? ViewStates.Gone : ViewStates.Visible;
                // The id is stored on the buttons as a Java Long so the click handlers can cast it
                // back to a long; -1 marks a new profile.
                bDeleteProfile.Tag = (Java.Lang.Long)(profile?.Id ?? -1);
                bCreateProfile.Tag = (Java.Lang.Long)(profile?.Id ?? -1);

                // Set values on the spinners
                sWorkPeriod.SetSelection(_profile.WorkPeriod == 7 ? 2 : _profile.WorkPeriod == 14 ? 1 : 0);
                sWeekStart.SetSelection(_profile.WeekStartDay);

                // Preselect currency
                Java.Util.Currency currObj = null;

                try
                {
                    // The US currency is set first so currObj still holds a currency if the lookup
                    // on the next line throws; the loop below reads its CurrencyCode.
                    currObj = Java.Util.Currency.GetInstance(Java.Util.Locale.Us);
                    // Uses the profile's stored currency code, falling back to the device locale's
                    // currency when the code is not found.
                    currObj = Java.Util.Currency.AvailableCurrencies.FirstOrDefault(c => c.CurrencyCode.Equals(profile?.Currency)) ?? Java.Util.Currency.GetInstance(Java.Util.Locale.Default);
                }
                catch
                {
                }

                // Selects the first currency whose code equals currObj's code; when none matches,
                // the spinner keeps its current selection.
                for (int i = 0; i < sCurency.Adapter.Count; i++)
                {
                    var item = sCurency.Adapter.GetItem(i) as Java.Util.Currency;
                    if (item.CurrencyCode == currObj.CurrencyCode)
                    {
                        sCurency.SetSelection(i);
                        break;
                    }
                }

                // With no stored country, the device locale's ISO3 code is preselected.
                var selCountry = string.IsNullOrEmpty(profile?.Country) ? Java.Util.Locale.Default.ISO3Country : profile?.Country;
                // The loop does not break, but the country codes are unique after the GroupBy in
                // SetupCountryAndCurrency, so at most one entry is selected.
                for (int i = 0; i < sCountry.Adapter.Count; i++)
                {
                    var item = sCountry.GetItemAtPosition(i) as CountryItem;
                    if (item.Code == selCountry)
                    {
                        sCountry.SetSelection(i);
                    }
                }
            });

            // A new profile with no finance model shows the rate from profile.CashPerHour; an
            // existing finance model's Regular rate takes precedence.
            if (profile != null)
            {
                try
                {
                    // On failure the cash field keeps its previous text and the exception goes to
                    // analytics.
                    var finModel = await _finManager.GetModelByProfile(profile.Id);

                    Activity?.RunOnUiThread(() =>
                    {
                        decimal? regular = null;

                        if (finModel != null)
                        {
                            regular = finModel.Regular;
                        }
                        else if (profile != null)
                        {
                            regular = InputUtils.Double2Decimal(profile.CashPerHour);
                        }

                        // The field is set to empty text when neither a model nor a profile
                        // supplied a rate.
                        etProfileCash.Text = (regular?.ToString() ?? string.Empty);
                    });
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                }
            }

            Activity?.RunOnUiThread(() =>
            {
                // Checkboxes
                cbWeekendOvertime.Checked = !isEmpty && profile.IsWeekendOvertime;
                cbWeekendWorkDay.Checked = !isEmpty && profile.IsWeekendWorkDay;
                cbHolidayWorkDay.Checked = !isEmpty && profile.IsHolidayWorkDay;
                cbHolidayOvertime.Checked = !isEmpty && profile.IsHolidayOvertime;

                // Set input values
                bProfileBreak.Text = breakTime;
                etProfileName.Text = profile?.Name ?? string.Empty;
                bProfileRounding.Text = rounding;
                etProfileHolidays.Text = vacation;
                bProfileWorkTime.Text = workTime;
                // The same button creates or updates; SaveProfile picks between the two by the id
                // held in its Tag.
                bCreateProfile.SetText(isNew ? Resource.String.profile_create : Resource.String.profile_update);

                // Planned times are shown only when start and end differ; SaveProfile stores a
                // cleared time as 0, so two cleared times both read back as 0 and are hidden.
                var showPlanned = profile?.PlannedIn != profile?.PlannedOut;
                bProfilePlannedIn.Text = isEmpty || !showPlanned ? string.Empty : DateTimeUtils.FormatTime(PreferenceStore, (int)profile.PlannedIn, true);
                bProfilePlannedOut.Text = isEmpty || !showPlanned ? string.Empty : DateTimeUtils.FormatTime(PreferenceStore, (int)profile.PlannedOut, true);
                etProfileSickDays.Text = (isEmpty ? string.Empty : profile.SickDays.ToString());

                // Flexibility
                cbProfileFlexible.Checked = profile?.Worktime == 0;
                FlexibleOnClick();
            });

            // The checkbox is read here, after the UI-thread post above, so its value depends on
            // that post having already run.
            if (cbProfileFlexible.Checked)
            {
                Activity?.RunOnUiThread(() => etVacationRemaining.Text = string.Empty);
            }
            else
            {
                try
                {
                    // Only for fixed-hours profiles; on failure the field keeps its previous text
                    // and the exception goes to analytics.
                    int vac = await _periodInfoManager.GetRemainingVacation(profile);

                    Activity?.RunOnUiThread(() =>
                    {
                        etVacationRemaining.Text = vac.ToString();
                    });
                }
                catch (Exception e)
                {
                    _analytics.TrackException(e);
                }
            }

            // Runs after the earlier posts in the same queue, so the scroll and focus apply to the
            // filled form.
            Activity?.RunOnUiThread(() =>
            {
                svProfile.ScrollTo(0, 0);
                etProfileName.RequestFocus();
            });

            // The finance and calendar tabs are refreshed last, after _profile has been replaced.
            await SetupData();
        }

        /// <summary>
        /// Validates the form and collects every error into one toast before anything is saved. It
        /// then loads or creates the profile, copies the values across, saves it, keeps any finance
        /// model's Regular rate in line, updates Identity, sends a change notification, stores the
        /// remaining vacation and reloads the activity's profile list.
        /// </summary>
        private async Task SaveProfile(long id)
        {
            var name = etProfileName.Text;
            var worktime = bProfileWorkTime.Text;
            var holidaysStr = etProfileHolidays.Text;
            var cashStr = etProfileCash.Text;
            var isFlexible = cbProfileFlexible.Checked;

            var message = new StringBuilder();

            // Resources is null when the fragment is not attached; the method then returns without
            // validating or saving.
            var res = Activity?.Resources;
            if (res == null)
                return;

            // A blank name and a name longer than BaseConfig.PROFILE_NAME_LIMIT each add their own
            // message; only one of the two can apply.
            if (string.IsNullOrWhiteSpace(name))
            {
                message.Append(res.GetString(Resource.String.toast_prof_invalid_name));
            }
            else if (name.Length > BaseConfig.PROFILE_NAME_LIMIT)
            {
                message.Append(res.GetString(Resource.String.toast_profile_name_long));
            }

            // Work time text such as "8:00" is padded to "08:00". Only this local string changes;
            // the saved value comes from _worktime.
            if (!isFlexible && worktime.Length > 0 && worktime.Length == 4)
                worktime = "0" + worktime;

            long holidays = 0;
            decimal remainingVacation = 0;
            // Holidays and remaining vacation are parsed only for non-flexible profiles; otherwise
            // both are saved as 0.
            if (!isFlexible && holidaysStr.Length > 0)
            {
                if (!long.TryParse(holidaysStr, out holidays))
                {
                    message.Append(res.GetString(Resource.String.toast_holidays_incorrect));
                }

                var remainingStr = etVacationRemaining.Text;
                if (!string.IsNullOrEmpty(remainingStr))
                {
                    // A remaining-vacation value that cannot be parsed is silently kept at 0, with
                    // no error message.
                    decimal.TryParse(remainingStr, out remainingVacation);
                }
            }

            // The cash field is always required, even for flexible profiles; empty text fails to
            // parse and blocks the save.
            if (!decimal.TryParse(cashStr, out var price))
            {
                message.Append(res.GetString(Resource.String.toast_profile_invalid_cash));
            }

            // When any check failed, the collected messages are shown together and nothing is
            // saved.
            if (message.ToString().Length > 0)
            {
                Toast.MakeText(Activity.ApplicationContext, message.ToString(), ToastLength.Long).Show();
                return;
            }

            // A non-positive id comes from the -1 tag set for a new profile and creates a fresh
            // Profile.
            var profile = id > 0 ? await ProfileManager.GetProfile(id) : null;
            var tmpProf = profile ?? new Profile();

            tmpProf.Name = name;

            // A flexible profile is stored with zero work time, and zero work time also forces
            // break and rounding to zero. That keeps the rule "Worktime == 0 means flexible" that
            // UpdateProfile relies on.
            if (isFlexible)
                _worktime = 0;

            if (_worktime == 0)
            {
                _breakTime = 0;
                _rounding = 0;
            }

            // Sick days that fail to parse are saved as 0.
            int.TryParse(etProfileSickDays.Text, out var sickDays);

            tmpProf.Worktime = _worktime;
            tmpProf.BreakTime = _breakTime;
            tmpProf.TimeRound = _rounding;
            tmpProf.Holidays = holidays;
            // The validated decimal is stored as a double; UpdateProfile and ResetModelData
            // convert it back with InputUtils.Double2Decimal.
            tmpProf.CashPerHour = (double)price;
            // Inverse of the mapping in UpdateProfile: index 1 -> 14 days, index 2 -> 7 days,
            // index 0 -> 0.
            tmpProf.WorkPeriod = sWorkPeriod.SelectedItemPosition == 1 ? 14 : sWorkPeriod.SelectedItemPosition == 2 ? 7 : 0;
            // The spinner index is stored as the week start; UpdateProfile passes it straight back
            // to SetSelection.
            tmpProf.WeekStartDay = sWeekStart.SelectedItemPosition;
            // Stores the selected currency's code, or null when no currency item is selected.
            tmpProf.Currency = (sCurency.SelectedItem as Java.Util.Currency)?.CurrencyCode;
            tmpProf.Country = (sCountry.SelectedItem as CountryItem).Code;
            tmpProf.SickDays = sickDays;

            // Flags restart from Normal so flags that were cleared do not carry over. The checkbox
            // handlers allow at most one of each overtime/work-day pair.
            tmpProf.WorkDaysFlags = WorkDayFlags.Normal;
            if (cbWeekendOvertime.Checked)
                tmpProf.WorkDaysFlags |= WorkDayFlags.WeekendOvertime;
            if (cbWeekendWorkDay.Checked)
                tmpProf.WorkDaysFlags |= WorkDayFlags.WeekendWork;
            if (cbHolidayOvertime.Checked)
                tmpProf.WorkDaysFlags |= WorkDayFlags.BankHolidayOvertime;
            if (cbHolidayWorkDay.Checked)
                tmpProf.WorkDaysFlags |= WorkDayFlags.BankHolidayWork;

            // Planned times keep their previous stored values on a flexible profile; a
            // non-flexible profile stores a cleared time as 0.
            if (!isFlexible)
            {
                tmpProf.PlannedIn = _plannedStart ?? 0;
                tmpProf.PlannedOut = _plannedEnd ?? 0;
            }

            // Save
            await ProfileManager.SetProfile(tmpProf);

            // An existing finance model has its Regular rate kept in line with the profile's
            // hourly cash value. When no model exists, none is created here.
            var finModel = await _finManager.GetModelByProfile(tmpProf.Id);
            if (finModel != null)
            {
                finModel.Regular = InputUtils.Double2Decimal(tmpProf.CashPerHour);
                await _finManager.SaveModel(finModel);
            }

            // Identity is updated before the change notification is sent.
            _identity.UpdateProfile(tmpProf);

            await App.ContainerScope.GetInstance<WorkingTimer.SharedObjects.Observables.ProfileChangedObservable>().Notify(tmpProf, false);

            try
            {
                // A failure here is only reported to analytics; the profile save above still
                // counts and the success toast is still shown.
                _periodInfoManager.SetRemainingVacation(tmpProf.Id, remainingVacation);
            }
            catch (Exception e)
            {
                _analytics.TrackException(e);
            }

            // The -1 tag of a new profile selects the "added" message; any positive id selects
            // "updated".
            Toast.MakeText(Activity.ApplicationContext,
                id <= 0 ? Resource.String.toast_profile_added : Resource.String.toast_profile_updated,
                ToastLength.Long).Show();

            // The activity reloads its profile list as the last step.
            await (Activity as MainActivity)?.LoadProfiles();
        }

        /// <summary>
        /// Asks for confirmation first; the profile is deleted only from the positive button, and
        /// Cancel just closes the dialog.
        /// </summary>
        private void DeleteProfile(long id)
        {
            // Dialogs are not shown while the app is in the background.
            if (!App.IsOnForeground)
                return;

            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            dialog.SetTitle(Resource.String.general_alert);
            dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            dialog.SetMessage(Resource.String.dialog_delete_profile);
            dialog.SetPositiveButton("OK", async (a, b) =>
            {
                // The steps run in order: delete, reload the list, notify the activity, then
                // reselect a profile.
                await ProfileManager.Delete(id);

                var activity = Activity as MainActivity;
                await activity?.LoadProfiles();
                activity?.AfterProfileDeleted();

                // After deletion the profile still selected in Identity is reselected, or 0 when
                // there is none.
                var selected = _identity.SelectedProfile?.Id ?? 0;
                activity?.SelectProfile(selected);
            });

            dialog.SetNegativeButton("Cancel", (o, a) => (o as Dialog).Dismiss());

            dialog.Show();
        }

        /// <summary>
        /// Runs from the flexible checkbox click, at the end of OnActivityCreated and at the end of
        /// UpdateProfile's UI post. It sets enabled, clickable and visible states from the checkbox
        /// and the period spinner.
        /// </summary>
        private void FlexibleOnClick()
        {
            // The fields below are enabled only for a fixed-hours profile.
            var isFixedHours = !cbProfileFlexible.Checked;
            // Uses the same rule as the period spinner handler: only a period index above 0 has a
            // week start.
            var hasPeriods = sWorkPeriod.SelectedItemPosition > 0;

            bProfileBreak.Enabled = isFixedHours;
            bProfileRounding.Enabled = isFixedHours;
            etProfileHolidays.Enabled = isFixedHours;
            bProfileWorkTime.Enabled = isFixedHours;
            bProfilePlannedIn.Enabled = isFixedHours;
            bProfilePlannedOut.Enabled = isFixedHours;
            etVacationRemaining.Enabled = isFixedHours;
            etProfileSickDays.Enabled = isFixedHours;
            sWeekStart.Enabled = hasPeriods;

            // DisableInput only swaps the background drawable; the controls themselves are enabled
            // or disabled by the lines above.
            DisableInput(_rlWorkHours, !isFixedHours);
            DisableInput(_rlRounding, !isFixedHours);
            DisableInput(_rlBreakTime, !isFixedHours);
            DisableInput(_rlPlannedArrival, !isFixedHours);
            DisableInput(_rlPlannedLeave, !isFixedHours);
            DisableInput(_rlVacation, !isFixedHours);

            _tvWeekendOvertime.Clickable = isFixedHours;
            _tvWeekendWorkDay.Clickable = isFixedHours;
            _tvHolidayOvertime.Clickable = isFixedHours;
            _tvHolidayWorkDay.Clickable = isFixedHours;

            bRemovePlannedOut.Visibility = isFixedHours ? ViewStates.Visible : ViewStates.Gone;
            bRemovePlannedIn.Visibility = isFixedHours ? ViewStates.Visible : ViewStates.Gone;

            // The finance and calendar tabs are hidden for flexible profiles.
            _bnvTabs.Visibility = isFixedHours ? ViewStates.Visible : ViewStates.Gone;

            cbWeekendOvertime.Enabled = isFixedHours;
            cbWeekendWorkDay.Enabled = isFixedHours;
            cbHolidayOvertime.Enabled = isFixedHours;
            cbHolidayWorkDay.Enabled = isFixedHours;

            if (isFixedHours)
            {
                // set default work time
                _worktime = _profile == null || _profile.Worktime == 0 ? 480 : (int)_profile.Worktime;
                bProfileWorkTime.Text = DateTimeUtils.FormatTime(PreferenceStore, _worktime);
            }
        }

        #region Finance model data

        /// <summary>
        /// Overwrites _usedModel in memory only; callers save it themselves.
        /// </summary>
        private void ResetModelData()
        {
            // Does nothing until both a profile and a model are loaded.
            if (_profile == null || _usedModel == null) return;

            decimal defValue = 0;
            try
            {
                // If the conversion throws, every rate below is reset to 0.
                defValue = InputUtils.Double2Decimal(_profile.CashPerHour);
            }
            catch
            {
            }

            // Every rate is reset to the profile's hourly cash value, and shifts are turned off.
            _usedModel.Regular = defValue;
            _usedModel.Holiday = defValue;
            _usedModel.OverTime = defValue;
            _usedModel.Saturday = defValue;
            _usedModel.Sunday = defValue;
            _usedModel.ShiftAfternoon = defValue;
            _usedModel.ShiftNight = defValue;
            _usedModel.UseShifts = false;
        }

        /// <summary>
        /// Loads the finance model for _profile and fills the finance tab, then reloads the
        /// calendar tab in the same UI post.
        /// </summary>
        private async Task SetupData()
        {
            // Returns early if views or services are not ready yet, because UpdateProfile can be
            // notified before OnCreateView or OnActivityCreated has run.
            if (_profile == null || _finManager == null || _etRegular == null || _llWorkData == null) return;

            // When no model is stored, a new one is built from the profile's hourly cash value; it
            // is not saved until the user saves or resets.
            _usedModel = await _finManager.GetModelByProfile(_profile.Id);

            if (_usedModel == null)
            {
                _usedModel = new FinanceModel() { ProfileId = _profile.Id };
                ResetModelData();
            }

            Activity?.RunOnUiThread(() =>
            {
                // The regular rate is always shown, even for project profiles.
                _etRegular.Text = _usedModel.Regular.ToString();

                // Project profiles show only the regular rate, read-only; the other rates are
                // hidden.
                if (!_profile.IsProject)
                {
                    _etOvertime.Text = _usedModel.OverTime.ToString();
                    _etSaturday.Text = _usedModel.Saturday.ToString();
                    _etSunday.Text = _usedModel.Sunday.ToString();
                    _etHoliday.Text = _usedModel.Holiday.ToString();
                    _etShiftAfternoon.Text = _usedModel.ShiftAfternoon.ToString();
                    _etShiftNight.Text = _usedModel.ShiftNight.ToString();
                    _cbUseShifts.Checked = _usedModel.UseShifts;
                }

                var visiblity = (_profile.IsProject ? ViewStates.Gone : ViewStates.Visible);

                _etRegular.Enabled = !_profile.IsProject;
                _llWorkData.Visibility = visiblity;

                // Runs on the UI thread with the model fields, so the calendar always reflects the
                // _profile loaded at this point.
                LoadCalendar();
            });
        }

        /// <summary>
        /// Rebinds each day's picker, text and close button from _profile.WorkHoursPerDay. It runs
        /// from SetupData, SaveCalendar and ResetCalendarData, and each run replaces the previous
        /// click listeners.
        /// </summary>
        private void LoadCalendar()
        {
            // Enum.GetValues yields the days from Sunday to Saturday, so the seven keys filled in
            // OnCreateView are all visited.
            foreach (DayOfWeek dayOfWeek in Enum.GetValues(typeof(DayOfWeek)))
            {
                // A negative entry means no specific hours for that day; the field is left blank
                // and the profile's general Worktime is only used as the picker's starting value.
                var isSpecific = _profile.WorkHoursPerDay[dayOfWeek] >= 0;
                // For example, a Monday entry of 360 shows as Time2String(360) with its close
                // button visible; an entry of -1 shows blank and the picker starts at the
                // profile's Worktime, such as 480.
                var value = isSpecific ? _profile.WorkHoursPerDay[dayOfWeek] : _profile.Worktime;

                // No setter is given; SaveCalendar takes each day's value from the view's text
                // rather than from a field.
                ViewUtils.SetOnClickTimePicker(this, PreferenceStore, _workHoursViews[dayOfWeek],
                    value, null, false);

                _workHoursViews[dayOfWeek].Text = isSpecific ? FormatUtils.Time2String(value) : string.Empty;

                _workHoursCloseButtons[dayOfWeek].Visibility = isSpecific ? ViewStates.Visible : ViewStates.Gone;
                // Clearing only empties the text; the stored value changes when SaveCalendar next
                // writes the blank field as -1.
                _workHoursCloseButtons[dayOfWeek].SetOnClickListener(new OnClickListener(v =>
                {
                    _workHoursViews[dayOfWeek].Text = string.Empty;
                    v.Visibility = ViewStates.Gone;
                }));
            }
        }

        #endregion

        #region Fin methods

        /// <summary>
        /// Builds the finance model from the seven rate fields and the shift checkbox, saves it,
        /// confirms with a dialog and asks the activity to refresh its finance data.
        /// </summary>
        private async Task SaveFinances()
        {
            // Falls back to the selected profile when this fragment has not yet received one.
            if (_profile == null)
            {
                _profile = _identity.SelectedProfile;
                if (_profile == null) return;
            }

            var finModel = await _finManager.GetModelByProfile(_profile.Id);
            // The stored model is reused so its identity is kept; otherwise a new model is bound
            // to the profile on the next line.
            _usedModel = finModel ?? new FinanceModel();
            _usedModel.ProfileId = _profile.Id;

            // A field that is empty or cannot be parsed is saved as a rate of 0.
            try
            {
                _usedModel.Holiday = decimal.Parse(_etHoliday.Text);
            }
            catch (Exception)
            {
                _usedModel.Holiday = 0;
            }

            try
            {
                _usedModel.OverTime = decimal.Parse(_etOvertime.Text);
            }
            catch (Exception)
            {
                _usedModel.OverTime = 0;
            }

            try
            {
                _usedModel.Regular = decimal.Parse(_etRegular.Text);
            }
            catch (Exception)
            {
                _usedModel.Regular = 0;
            }

            try
            {
                _usedModel.Saturday = decimal.Parse(_etSaturday.Text);
            }
            catch (Exception)
            {
                _usedModel.Saturday = 0;
            }

            try
            {
                _usedModel.Sunday = decimal.Parse(_etSunday.Text);
            }
            catch (Exception)
            {
                _usedModel.Sunday = 0;
            }

            try
            {
                _usedModel.ShiftAfternoon = decimal.Parse(_etShiftAfternoon.Text);
            }
            catch (Exception)
            {
                _usedModel.ShiftAfternoon = 0;
            }

            try
            {
                _usedModel.ShiftNight = decimal.Parse(_etShiftNight.Text);
            }
            catch (Exception)
            {
                _usedModel.ShiftNight = 0;
            }

            // The shift flag is saved as it is; the two shift rates are saved even when shifts are
            // off.
            _usedModel.UseShifts = _cbUseShifts.Checked;

            await _finManager.SaveModel(_usedModel);

            // The confirmation dialog is shown before the activity is told to update.
            SpecterDialog.ShowDialog(Activity, Resource.String.dialog_fin_model_updated);

            (Activity as MainActivity)?.UpdateWithFinances();
        }

        /// <summary>
        /// Asks for confirmation before resetting every rate to the profile's hourly cash value;
        /// nothing changes on No.
        /// </summary>
        private void ResetFinances()
        {
            if (!App.IsOnForeground)
                return;

            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            dialog.SetTitle(Resource.String.general_alert);
            dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            dialog.SetMessage(Resource.String.dialog_reset_prices);
            dialog.SetPositiveButton(Resource.String.general_yes, async (o, a) =>
            {
                // When SetupData has not yet produced a model, ResetModelData returns without
                // changing anything.
                ResetModelData();

                var saveResult = await _finManager.SaveModel(_usedModel);
                // The model is reloaded and the toast shown only when SaveModel returns a positive
                // result.
                if (saveResult > 0)
                {
                    await SetupData();

                    // Waits half a second after the reload before showing the toast.
                    await Task.Delay(500);
                    Toast.MakeText(Activity.ApplicationContext, Resource.String.toast_fin_model_reset, ToastLength.Long).Show();
                }
            });
            dialog.SetNegativeButton(Resource.String.general_no, (o, a) => (o as Dialog).Dismiss());
            dialog.Show();
        }

        #endregion

        #region Calendar methods

        /// <summary>
        /// Writes the seven day fields into _profile as one comma-separated string, saves the
        /// calendar settings and reloads the calendar tab.
        /// </summary>
        private async Task SaveCalendar()
        {
            if (_profile == null) return;

            // Serialises the seven per-day entries in DayOfWeek order (Sunday = 0 first) as
            // minutes, with -1 for a blank field, e.g. "-1,480,480,480,480,360,-1". LoadCalendar
            // reads the same order back through WorkHoursPerDay, so changing the ordering shifts
            // every day's value.
            var workHoursPerDay = string.Join(',', _workHoursViews
                .OrderBy(x => x.Key)
                .Select(x => string.IsNullOrEmpty(x.Value.Text)
                    ? -1 // -1 means not specified value
                    : FormatUtils.String2Time(x.Value.Text)));

            _profile.WorkHoursPerDayStr = workHoursPerDay;

            // LoadCalendar then reads WorkHoursPerDay from this same _profile, so the reload shows
            // what was just saved.
            await ProfileManager.SaveCalendarSettings(_profile);

            Activity?.RunOnUiThread(() => LoadCalendar());
        }

        /// <summary>
        /// Asks for confirmation with the same message resource used for the price reset, then
        /// clears every day's specific hours.
        /// </summary>
        private void ResetCalendar()
        {
            if (!App.IsOnForeground)
                return;

            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
            dialog.SetTitle(Resource.String.general_alert);
            dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            dialog.SetMessage(Resource.String.dialog_reset_prices);
            dialog.SetPositiveButton(Resource.String.general_yes, async (o, a) => await ResetCalendarData());
            dialog.SetNegativeButton(Resource.String.general_no, (o, a) => (o as Dialog).Dismiss());
            dialog.Show();
        }

        /// <summary>
        /// Does nothing until a profile has been loaded.
        /// </summary>
        private async Task ResetCalendarData()
        {
            if (_profile == null) return;

            // A null string drops every per-day override, so after reloading each day falls back
            // to the general daily work time.
            _profile.WorkHoursPerDayStr = null;

            await ProfileManager.SaveCalendarSettings(_profile);

            Activity?.RunOnUiThread(() => LoadCalendar());
        }

        #endregion

        /// <summary>
        /// Only changes the background drawable: text_box_disabled when disable is true, text_box
        /// otherwise. Enabled state and clicks are not touched.
        /// </summary>
        private void DisableInput<TView>(TView view, bool disable = true) where TView : View
        {
            view.SetBackgroundResource(disable ? Resource.Drawable.text_box_disabled : Resource.Drawable.text_box);
        }
        #endregion

        /// <summary>
        /// Runs before the base teardown so no notification reaches this fragment during or after
        /// view destruction.
        /// </summary>
        public override void OnDestroyView()
        {
            // Removes the subscription made in OnActivityCreated, so UpdateProfile is no longer
            // called on views that have been destroyed.
            _obsProvider?.UnsubscribeObservables<ProfileFragment>();

            base.OnDestroyView();
        }
    }
}
