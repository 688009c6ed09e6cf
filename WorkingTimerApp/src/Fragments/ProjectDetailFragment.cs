/*
 * Edits one project in two panes switched by a bottom navigation bar: a form (name, fiscal year,
 * budget, archived flag, description, deadline date and time) and a stats pane. OnCreateView
 * caches the views and must run before LoadEntity. LoadEntity loads or creates the project in
 * _currentProject, fills the form, wires the deadline pickers to write straight into that project,
 * and loads stats once the project is stored. SaveProject validates the form, copies it back,
 * stores the project and navigates back; TryDeleteProject deletes it and navigates back.
 */
using System;
using WorkingTimer.App.Extensions;
using WorkingTimer.Core.Models;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedObjects.Interfaces;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using WorkingTimer.AndroidCommon;
using WorkingTimer.App.Adapters;
using System.Collections.Generic;
using WorkingTimer.AndroidCommon.Fragments;
using WorkingTimer.Core.Enums;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.App.Utils;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.App.Services;
using Android.Content.Res;
using static Android.Widget.TextView;
using System.Linq;
using WorkingTimer.SharedObjects.Auth;
using LorneVex.Core.Mobile.Interfaces;
using Project = WorkingTimer.Core.Models.Project;
using Xamarin.Essentials;
using WorkingTimer.AndroidCommon.Models;
using Android.Graphics;
using MassTransit;
using Google.Android.Material.BottomNavigation;
using AndroidX.Core.View;

namespace WorkingTimer.App.Fragments
{
    public class ProjectDetailFragment : Fragment
    {
        /// <summary>
        /// SaveProject rejects names whose length is at least this value, so the longest accepted
        /// name is 255 characters.
        /// </summary>
        private const int PROJECT_NAME_LIMIT = 256;

        private ObservableProvider _obsProvider;
        private IProjectStore _projectStore;
        private SubscriptionService _subSrv;
        private Identity _identity;
        private IWorkDaysStore _workdayStore;
        private IAnalytics _analytics;
        private IPreferenceStore _preferenceStore;

        private ObservableProvider ObsProvider => _obsProvider ??= App.ContainerScope.GetInstance<ObservableProvider>();
        private IProjectStore ProjectStore => _projectStore ??= App.ContainerScope.GetInstance<IProjectStore>();
        private SubscriptionService SubSrv => _subSrv ??= App.ContainerScope.GetInstance<SubscriptionService>();
        private Identity Identity => _identity ??= App.ContainerScope.GetInstance<Identity>();
        private IWorkDaysStore WorkdayStore => _workdayStore ??= App.ContainerScope.GetInstance<IWorkDaysStore>();
        private IAnalytics Analytics => _analytics ??= App.ContainerScope.GetInstance<IAnalytics>();
        private IPreferenceStore PreferenceStore => _preferenceStore ??= App.ContainerScope.GetInstance<IPreferenceStore>();

        // Project elements
        #region Project elements
        private EditText _etName;
        private Button _bDelete;
        private Button _bSave;
        private Spinner _sFiscalYear;
        private EditText _etBudget;
        private CheckBox _cbIsArchived;
        private EditText _etDesc;
        private TextView _tvDeadlineDate;
        private TextView _tvDeadlineTime;
        private ScrollView _scScroll;
        private BottomNavigationView _bnvMenu;
        private View _vDetail;
        private View _vStats;
        private View _llMenu;
        #endregion

        // Stats elements
        #region Stats elements
        private TextView _tvStatsName;
        private TextView _tvStatWorkingDays;
        private TextView _tvStatsWorkedHours;
        private TextView _tvStatsEarnedMoney;
        #endregion

        /// <summary>
        /// The project being edited, null until LoadEntity runs; the deadline pickers and
        /// SaveProject mutate this instance directly.
        /// </summary>
        private Project _currentProject;

        /// <summary>
        /// Inflates with no parent, caches the views and hooks the delete, save and navigation
        /// handlers. The fiscal-year spinner gets a 'none' entry at index 0, then nine years from
        /// five before to three after the current one: in 2024 that is 2019 to 2027 at indices 1 to
        /// 9, so year thisYear+i sits at index i+6, the mapping LoadEntity relies on.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.project_detail_screen, null);
            _scScroll = view.FindViewById<ScrollView>(Resource.Id.scMain);
            _etName = view.FindViewById<EditText>(Resource.Id.etName);
            _bDelete = view.FindViewById<Button>(Resource.Id.bProjectDelete);
            _bDelete.Click += async (a, b) => await TryDeleteProject();
            _bSave = view.FindViewById<Button>(Resource.Id.bSave);
            _bSave.Click += async (a, b) => await SaveProject();
            _sFiscalYear = view.FindViewById<Spinner>(Resource.Id.sFiscalYear);
            _etDesc = view.FindViewById<EditText>(Resource.Id.etDesc);
            _etBudget = view.FindViewById<EditText>(Resource.Id.etBudget);
            _cbIsArchived = view.FindViewById<CheckBox>(Resource.Id.cbIsArchived);
            _tvDeadlineDate = view.FindViewById<TextView>(Resource.Id.tvDeadlineDate);
            _tvDeadlineTime = view.FindViewById<TextView>(Resource.Id.tvDeadlineTime);
            
            _llMenu = view.FindViewById<View>(Resource.Id.llDetailMeu);
            _vDetail = view.FindViewById<View>(Resource.Id.inDetail);
            _vStats = view.FindViewById<View>(Resource.Id.inStats);
            _tvStatsName = view.FindViewById<TextView>(Resource.Id.tvStatsName);
            _tvStatWorkingDays = view.FindViewById<TextView>(Resource.Id.tvStatsWorkingDays);
            _tvStatsWorkedHours = view.FindViewById<TextView>(Resource.Id.tvStatsWorkedHours);
            _tvStatsEarnedMoney = view.FindViewById<TextView>(Resource.Id.tvStatsEarnedMoney);
            _bnvMenu = view.FindViewById<BottomNavigationView>(Resource.Id.bnvDetailMenu);
            _bnvMenu.NavigationItemSelected += (o, a) =>
            {
                switch (a.Item.ItemId)
                {
                    case Resource.Id.detail:
                        ShowDetail();
                    break;

                    case Resource.Id.stats:
                        ShowStats();
                    break;
                }
            };

            var fiscalYears = new List<string>();
            fiscalYears.Add(Activity.Resources.GetString(Resource.String.property_none));
            int thisYear = DateTime.Now.Year;

            for (int i = -5; i < 4; i++)
                fiscalYears.Add((thisYear + i).ToString());

            var fiscalYearAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerDropDownItem, fiscalYears);
            _sFiscalYear.Adapter = fiscalYearAdapter;

            return view;
        }

        private void ShowDetail()
        {
            _vDetail.Visibility = ViewStates.Visible;
            _vStats.Visibility = ViewStates.Gone;
        }

        private void ShowStats()
        {
            _vDetail.Visibility = ViewStates.Gone;
            _vStats.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Fills the stats pane from the project's work records. It returns early when the fragment
        /// is detached or no profile is selected, because the string resources and money formatting
        /// need both.
        /// </summary>
        private async Task LoadStats()
        {
            if (Activity == null || Identity.SelectedProfile == null)
                return;

            _tvStatsName.Text = _currentProject.Name;
            var workdays = await WorkdayStore.GetByProject(_currentProject.EntityId);
            // Counts distinct calendar dates, so several records on one day count once; unlike the
            // two totals below, NotScheduled records are not filtered out here.
            int workingDayCount = workdays.GroupBy(x => new { x.Day, x.Month, x.Year }).Count();
            // GetHours values are treated as minutes: they are summed for Time2String and divided
            // by 60 in the money total.
            long minutesWorked = workdays.Count == 0 ? 0 : workdays.Where(wd => wd.RecordType != WorkRecordType.NotScheduled).Sum(x => x.GetHours());
            // A record with a positive Money uses that amount; otherwise its rate is multiplied by
            // its duration in hours, e.g. CashPerHour 20 and GetHours 90 give 20 × 1.5 = 30.
            decimal moneySpent = workdays.Count == 0 ? 0 : workdays.Where(wd => wd.RecordType != WorkRecordType.NotScheduled)
                .Select(wd => wd.Money > 0 ? wd.Money : (decimal)wd.CashPerHour * (wd.GetHours() / 60m)).Sum();

            _tvStatWorkingDays.Text = $"{workingDayCount} {Activity.Resources.GetString(Resource.String.stats_working_days)}";
            _tvStatsWorkedHours.Text = minutesWorked.Time2String() + " " + Activity.Resources.GetString(Resource.String.stats_working_time);

            string earnedMoney = Identity.SelectedProfile.FormatMoney(moneySpent);

            // A null or zero budget fails this test, so the ' / budget' suffix appears only for a
            // positive budget.
            if (_currentProject.Budget > 0)
                earnedMoney += " / " + Identity.SelectedProfile.FormatMoney(_currentProject.Budget.Value);

            _tvStatsEarnedMoney.Text = earnedMoney;
        }

        /// <summary>
        /// Guid.Empty means a new project, and an id the store does not return also falls back to a
        /// new project with a fresh NewId Guid.
        /// </summary>
        public async Task LoadEntity(Guid id)
        {
            _etName.RequestFocus();

            if (id == Guid.Empty)
            {
                _currentProject = new Project 
                { 
                    EntityId = NewId.NextGuid()
                };
            }
            else
            {
                _currentProject = await ProjectStore.Get(id) ?? new Project
                {
                    EntityId = NewId.NextGuid()
                };
            }

            // An Id of zero or less marks an unsaved project, so the detail/stats menu stays
            // hidden until the project has been stored.
            _llMenu.Visibility = _currentProject.Id <= 0 ? ViewStates.Gone : ViewStates.Visible;
            // Resets to the detail tab on every load; assigning SelectedItemId behaves like a tap,
            // so the navigation handler shows the form pane.
            _bnvMenu.SelectedItemId = Resource.Id.detail;

            // Ownership is set to the current user on every load. This also fills the cached
            // Identity that SaveProject later reads through _identity.
            _currentProject.AccountId = Identity.GetUserId();            
            _etName.Text = _currentProject.Name;
            _bDelete.Visibility = id != Guid.Empty && await ProjectStore.CanDeleteProject(_currentProject.EntityId) ? ViewStates.Visible : ViewStates.Gone;
            _bSave.Text = Activity.Resources.GetString(_currentProject.Id <= 0 ? Resource.String.projectscreen_create : Resource.String.projectscreen_save);
            // The picker reports a zero-based month, hence +1 here and -1 in the initialiser
            // below. With no deadline yet, the picked value is taken as is; otherwise only the
            // date changes and the old hour, minute, second and offset are kept.
            ViewUtils.SetOnClickDatePicker(this, _tvDeadlineDate, data =>
            {
                _tvDeadlineDate.Text = DateTimeUtils.FormatDate(data.Year, data.Month + 1, data.Day);

                if (!_currentProject.Deadline.HasValue)
                {
                    _currentProject.Deadline = data.ToDateTimeOffset();

                    return;
                }

                var origLimit = _currentProject.Deadline.Value;
                _currentProject.Deadline = new DateTimeOffset(data.Year, data.Month + 1, data.Day, origLimit.Hour, origLimit.Minute, origLimit.Second, origLimit.Offset);
            }, date => 
            {
                var showDate = _currentProject?.Deadline ?? DateTime.Now;
                date.SetDate(new SimpleDate(showDate.Year, showDate.Month - 1, showDate.Day));
            });

            _tvDeadlineDate.Text = _currentProject.Deadline.HasValue 
                ? DateTimeUtils.FormatDate(_currentProject.Deadline.Value.Year, _currentProject.Deadline.Value.Month, _currentProject.Deadline.Value.Day)
                : string.Empty;

            // The initial time is given in minutes since midnight, e.g. 14:30 gives 14 × 60 + 30 =
            // 870. Without a deadline the current time is used, and picking a time then anchors
            // the deadline to today's date.
            var workDayDeadline = _currentProject?.Deadline ?? DateTime.Now;
            ViewUtils.SetOnClickTimePicker(this, PreferenceStore, _tvDeadlineTime, workDayDeadline.Hour * 60 + workDayDeadline.Minute, data =>
            {
                _tvDeadlineTime.Text = DateTimeUtils.FormatTime(PreferenceStore, data.Item1, data.Item2, true);

                var deadline = _currentProject.Deadline ?? DateTime.Now;
                _currentProject.Deadline = new DateTimeOffset(deadline.Year, deadline.Month, deadline.Day, data.Item1, data.Item2, 0, deadline.Offset);
            }, true);

            _tvDeadlineTime.Text = _currentProject.Deadline.HasValue 
                ? DateTimeUtils.FormatTime(PreferenceStore, _currentProject.Deadline.Value.Hour, _currentProject.Deadline.Value.Minute, true)
                : string.Empty;

            // FiscalYear 0 selects 'none'. Otherwise the same nine-year window is searched; a year
            // outside it calls no SetSelection, so the spinner keeps its current selection.
            if (_currentProject.FiscalYear == 0)
            {
                _sFiscalYear.SetSelection(0);
            }
            else
            {
                for (int i = -5; i < 4; i++)
                {
                    if (_currentProject.FiscalYear == DateTime.Now.Year + i)
                    {
                        _sFiscalYear.SetSelection(i + 6);

                        break;
                    }
                }
            }

            _cbIsArchived.Checked = _currentProject.IsArchived;
            _etBudget.Text = _currentProject.Budget?.ToString() ?? string.Empty;
            _etDesc.Text = _currentProject.Desc;

            if (_currentProject.Id > 0)
                await LoadStats();
        }

        private async Task TryDeleteProject()
        {
            // For a null project the null-conditional comparison yields false, so the second test
            // is what stops a null project.
            if (_currentProject?.EntityId == Guid.Empty || _currentProject == null)
                return;

            await ProjectStore.Delete(_currentProject.EntityId);
            await ObsProvider.GoToPrevScreen();
        }

        private async Task SaveProject()
        {
            // The name is written before validation, so a rejected save still leaves the typed
            // name on _currentProject. The checks run as blank, too long, duplicate, then plan
            // limit; the first one that fails shows a dialog and returns.
            _currentProject.Name = _etName.Text;

            if (string.IsNullOrWhiteSpace(_currentProject.Name))
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.miscellaneous_no_project_name);

                return;
            }

            if (_currentProject.Name.Length >= PROJECT_NAME_LIMIT)
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.miscellaneous_too_long_project_name);

                return;
            }

            // The duplicate-name check applies only to projects with a default Id, so renaming a
            // stored project is not checked.
            bool projectExists = _currentProject.Id == default && await ProjectStore.CheckProjectNameExists(_currentProject.Name);

            if (projectExists)
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.miscellaneous_project_already_exists);

                return;
            }

            // An empty or unparsable budget leaves the previous Budget unchanged rather than
            // clearing it.
            if (decimal.TryParse(_etBudget.Text, out var budget))
                _currentProject.Budget = budget;

            // The free-plan limit applies only when the project is active both before and after
            // this save and the user has no subscription.
            bool checkSubLimit = !_currentProject.IsArchived && !_cbIsArchived.Checked && !_identity.HasSubscription();

            // Counts the other active projects. With three of them the save is refused; editing
            // one of three active projects counts two and passes.
            if (checkSubLimit && (await ProjectStore.GetProjects()).Where(x => !x.IsArchived && x.Id != _currentProject.Id).Count() >= 3)
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.miscellaneous_free_plan_project_limit_reached);

                return;
            }

            _currentProject.IsArchived = _cbIsArchived.Checked;
            _currentProject.Desc = _etDesc.Text;

            // The 'none' entry does not parse, so it leaves FiscalYear at its previous value.
            if (int.TryParse(_sFiscalYear.SelectedItem.ToString(), out int fiscalYear))
                _currentProject.FiscalYear = fiscalYear;

            await ProjectStore.SetProject(_currentProject);
            await ObsProvider.GoToPrevScreen();

            Analytics.TrackEvent("project_created", "project", Identity.SelectedProfile?.Worktime == 0 ? "true" : "false");
        }
    }
}
