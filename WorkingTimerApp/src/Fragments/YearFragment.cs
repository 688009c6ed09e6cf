/*
 * Shows per-period work statistics for one year, with a three-card pager for picking the year
 * above a list of periods. OnCreateView resolves its services from the app container, subscribes
 * to sync and profile-change notifications, wires the pager and buttons, and builds the first
 * three year cards around the current year. Moving the pager to an outer card shifts actualYear by
 * one, rebuilds the cards so the chosen year is in the middle again, and calls LoadPeriods.
 * LoadPeriods queries the query bus for the displayed year and fills the list adapter.
 * OnDestroyView removes the subscriptions made in OnCreateView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Animation;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.App.Adapters;
using WorkingTimer.App.Helpers;
using WorkingTimer.App.Implementations;
using WorkingTimer.App.Models;
using WorkingTimer.App.UI;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.SharedLogic.Providers;
using Android.OS;
using Android.Graphics.Drawables;
using WorkingTimer.AndroidCommon.Models;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;

using WorkingTimerApp.Core.Extensions;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Queries;

using Android.Content;
using Xamarin.Essentials;

namespace WorkingTimer.App.Fragments
{
    class YearFragment : Fragment
    {
        private Identity _identity;
        private IQueryBus _busQuery;

        private ListView lvMonths;
        private MonthsListAdapter adapter;

        private SpecterViewPager svpYears;
        private SpecterPagerAdapter spaYears;

        private ImageButton ibPrevYear;
        private ImageButton ibNextYear;

        private ProgressBar _pbLoader;

        /// <summary>
        /// Year shown on the middle card and sent in YearStatsQuery; ResetYears changes it by
        /// exactly one per outer-page selection.
        /// </summary>
        private int actualYear;

        private ObservableProvider _obsProvider;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            //Simple DI ~~
            var scope = App.ContainerScope;
            _identity = scope.GetInstance<Identity>();
            _obsProvider = scope.GetInstance<ObservableProvider>();
            _busQuery = scope.GetInstance<IQueryBus>();

            _obsProvider.SubscribeOnObservable<YearFragment, WorkDaysSyncObservable, IEnumerable<WorkDay>>(async wds =>
            {
                var profileId = _identity.SelectedProfile?.Id;
                if (profileId == null)
                    return;

                // Reloads only when a synced work day belongs to the selected profile and falls in
                // the displayed year, so syncs for other years or profiles leave the list alone.
                if (wds != null && wds.Any(w => w != null && w.ProfileId == profileId && w.Year == actualYear))
                    await LoadPeriods();
            });
            _obsProvider.SubscribeOnObservable<YearFragment, ProfileChangedObservable, Profile>(async _ => await Refresh());

            var view = inflater.Inflate(Resource.Layout.fragment_year, container, false);

            ibNextYear = view.FindViewById<ImageButton>(Resource.Id.ibNextYear);
            ibPrevYear = view.FindViewById<ImageButton>(Resource.Id.ibPreviousYear);

            _pbLoader = view.FindViewById<ProgressBar>(Resource.Id.pbLoader);

            // The pager always holds previous, current and next year at indexes 0, 1 and 2, so
            // these buttons just scroll to an outer card and let the page listener do the year
            // change.
            ibNextYear.Click += (o, a) => { svpYears.SetCurrentItem(2, true); };
            ibPrevYear.Click += (o, a) => { svpYears.SetCurrentItem(0, true); };

            lvMonths = view.FindViewById<ListView>(Resource.Id.lvMonths);

            svpYears = view.FindViewById<SpecterViewPager>(Resource.Id.svpYears);
            svpYears.SetOnTouchEnabled(true);
            svpYears.SetOnPageChangeListener(new PageChangeListener(null, null, (page) =>
            {
                // Page 1 is the centred state that ResetYears restores, so selecting it again must
                // not trigger another shift.
                if (page != 1)
                {
                    new Handler().PostDelayed(async () =>
                    {
                        // If the fragment is detached the cards are not rebuilt, but LoadPeriods
                        // still runs and returns early on its own Activity check.
                        if (Activity != null)
                            Activity?.RunOnUiThread(() => ResetYears(page));
                        await LoadPeriods();
                    }, 500);
                }
            }));

            actualYear = DateTimeOffset.Now.Year;
            ResetYears();

            return view;
        }

        public Task Refresh()
        {
            return LoadPeriods();
        }

        /// <summary>
        /// The first call creates the adapter with the middle card; the default page 1 then only
        /// adds the outer cards around it.
        /// </summary>
        private void ResetYears(int page = 1)
        {
            var inflater = LayoutInflater.FromContext(Activity);

            if (spaYears == null)
            {
                spaYears = new SpecterPagerAdapter();
                var view = inflater.Inflate(Resource.Layout.card_year, null);

                view.FindViewById<TextView>(Resource.Id.txtActualYear).Text = $"{actualYear}";

                spaYears.AddView(view, svpYears);
            }

            if (page == 0 || page == 2)
            {
                // For page 2 both calls pass index 0, for page 0 they pass 2 then 1, so the card
                // the user moved to is the one left behind.
                spaYears.RemoveView(svpYears, page == 2 ? 0 : 2);
                spaYears.RemoveView(svpYears, page == 2 ? 0 : 1);

                // Page 0 gives -1 and page 2 gives +1; for example, 2024 with page 2 becomes 2025,
                // and the new outer cards read 2024 and 2026.
                actualYear += (page - 1);
            }

            var previousView = inflater.Inflate(Resource.Layout.card_year, null);
            previousView.FindViewById<TextView>(Resource.Id.txtActualYear).Text = $"{(actualYear - 1)}";

            spaYears.AddView(previousView, svpYears, 0);

            var nextView = inflater.Inflate(Resource.Layout.card_year, null);
            nextView.FindViewById<TextView>(Resource.Id.txtActualYear).Text = $"{(actualYear + 1)}";

            spaYears.AddView(nextView, svpYears, 2);

            // Recentres on the middle card so both directions stay available.
            svpYears.CurrentItem = 1;
        }

        private async Task LoadPeriods()
        {
            var profile = App.ContainerScope.GetInstance<Identity>().SelectedProfile;

            // Skips loading while no profile is selected or another screen is showing.
            if (Activity == null || profile == null || ScreenManager.GetInstance().CurrentScreen != Screens.StatisticsScreen)
                return;

            if (adapter == null)
            {
                // The lambda reads the selected profile each time it is called, so the adapter
                // follows profile changes without being rebuilt.
                adapter = new MonthsListAdapter(this, () => App.ContainerScope.GetInstance<Identity>().SelectedProfile);
                lvMonths.Adapter = adapter;
            }
            else if (lvMonths.Adapter != adapter)
                lvMonths.Adapter = adapter;

            Activity?.RunOnUiThread(() => ShowLoading(true));

            try
            {
                var timesPerMonth = await _busQuery.QueryAsync<Dictionary<int, PeriodModel>, YearStatsQuery>(new YearStatsQuery { Year = actualYear });

                // Names are given by position: after ordering by key, the first item gets the
                // year's first period and each next item the following period, so the keys must be
                // consecutive periods.
                var models = timesPerMonth.OrderBy(x => x.Key).Select(m => new PeriodListItem(m.Value)).ToList();
                var startPeriod = profile.GetFirstDayOfPeriodInYear(actualYear);

                foreach (var model in models)
                {
                    model.Name = CalendarHelper.GetPeriodDesc(profile, Activity, startPeriod);
                    startPeriod = profile.GetNextPeriod(startPeriod, 1);
                }

                adapter.AddItems(models);
                Activity?.RunOnUiThread(() =>
                {
                    adapter.NotifyDataSetChanged();
                    ShowLoading(false);
                });
            }
            catch (Exception ex)
            {
                // Query or naming failures are only reported to analytics.
                var analytics = App.ContainerScope.GetInstance<IAnalytics>();

                analytics.TrackException(ex);
            }
        }

        private void ShowLoading(bool show)
        {
            // Invisible keeps the list's layout space while loading, whereas the loader is removed
            // from layout entirely when hidden.
            lvMonths.Visibility = show ? ViewStates.Invisible : ViewStates.Visible;

            _pbLoader.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        public override void OnDestroyView()
        {
            // Pairs with both subscriptions made in OnCreateView, so a recreated view subscribes
            // again without keeping handlers that use the old views.
            _obsProvider.UnsubscribeObservables<YearFragment>();
            base.OnDestroyView();
        }
    }
}
