/*
 * Shows a table of recorded work days for one selected period, either a calendar month or a run of
 * WorkPeriod days when the profile sets one, with fund, working-day and money summaries, and lets
 * the user page between periods. OnCreateView resolves managers from App.ContainerScope,
 * subscribes to sync and change observables that mostly end in LoadTable, and wires a three-page
 * date pager whose swipes reach ChangePeriod. LoadTable fetches holidays and month data off the UI
 * thread, GetRowViewModels turns the grouped work days into row models, and the header, list
 * adapter and footer summary are then refreshed on the UI thread. The selected period is held in
 * SelectedYear, SelectedMonth and FirstDayOfPeriod, which GetSelectedDate combines and every
 * loader reads, so those three are set before ResetTablePages or LoadTable runs. The header and
 * footer panels slide away when the list scrolls down and come back near its top.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Microsoft.Extensions.DependencyInjection;
using Plugin.InAppBilling;
using LorneVex.Core;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WorkingTimer.App.Adapters;
using WorkingTimer.App.Extensions;
using WorkingTimer.App.Helpers;
using WorkingTimer.App.Implementations;
using WorkingTimer.App.Models;
using WorkingTimer.App.UI;
using WorkingTimer.App.Utils;
using WorkingTimer.AndroidCommon;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.Core.Enums;
using WorkingTimer.Core.Interfaces;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Extensions;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedLogic.Services;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Extensions;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;
using WorkingTimerApp.Core.Extensions;
using WorkingTimerApp.Core.Observables;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace WorkingTimer.App.Fragments
{
    class TableFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// One-slot semaphore held by ChangePeriod while it recomputes the selected date and
        /// reloads. The next, previous and home handlers check CurrentCount == 0 so that taps made
        /// while a change is running are ignored instead of queued.
        /// </summary>
        private readonly SemaphoreSlim _periodChangeSemaphor = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Pager laid out as previous period at index 0, current at 1 and next at 2. Landing on 0
        /// or 2 starts a period change, and ResetTablePages then rebuilds the three pages around
        /// the new current one.
        /// </summary>
        private SpecterViewPager svpTableDates;
        private SpecterPagerAdapter tableDatesAdapter;
        private View iTableHead;
        private View iTableDates;

        private TextView tvSelectedMonth, tvSelectedYear, tvMonthFund, tvWorkingDayes;

        private ImageButton ibMonthPrev, ibMonthNext, ibCurDate;
        private ListView lvTable;
        private Button bOvertimeTransferRevert;

        private View vFoot;
        private View vHeader, vTopHeader;

        private TextView tvSummaryMoney, tvSummaryHrs, tvSummaryOt;

        /// <summary>
        /// True while the header and footer panels are shown. ScrollTablePanels flips it, LoadTable
        /// uses it for list padding and for the main action button, and CanShowActionButton exposes
        /// it.
        /// </summary>
        private bool isTablePanelsOn = true;

        private LayoutInflater _inflater;

        private IAnalytics _analytics;

        private WorkDayManager _dayManager;
        private NoteManager _notesManager;
        private PeriodInfoManager _periodInfoManager;
        private Identity _identity;
        private ILocStore _locStore;
        private RemoteDataLoadService _remoteDataLoadService;

        /// <summary>
        /// Localized short hours suffix appended to every formatted hour value in the header, the
        /// footer and the overtime button.
        /// </summary>
        private string _hrsShort = string.Empty;

        /// <summary>
        /// Resolved from the container on first access and cached in the backing field below, so
        /// later reads reuse the same instance.
        /// </summary>
        private ObservableProvider ObsProvider => _obsProvider ??= App.ContainerScope.GetInstance<ObservableProvider>();
        private ObservableProvider _obsProvider;

        private IPreferenceStore PreferenceStore => _preferenceStore ??= App.ContainerScope.GetInstance<IPreferenceStore>();
        private IPreferenceStore _preferenceStore;

        public bool IsActionButtonHidden { get; private set; }
        public int SelectedYear { get; private set; }
        public int SelectedMonth { get; private set; }
        /// <summary>
        /// Day of the month on which the selected period starts. 0 means not yet resolved, and
        /// GetSelectedDate then falls back to day 1. When the profile's WorkPeriod is 0 the value
        /// is ignored.
        /// </summary>
        public int FirstDayOfPeriod { get; private set; }

        public bool CanShowActionButton => isTablePanelsOn;

        /// <summary>
        /// Resolved from resources in OnCreateView and used by GetRowViewModels for row
        /// backgrounds, font colour and overtime colour.
        /// </summary>
        private Color colorWtGray, colorRed, colorGreen, colorBlack, colorWhite, colorGray, colorActDay,
            colorSaturday, colorHolidays, colorPublicHolidays, colorIllness, colorBreak;

        private FinancesManager _finManager;

        /// <summary>
        /// Created on the first successful load and refilled afterwards with SetData, so the list
        /// keeps a single adapter across reloads.
        /// </summary>
        private RecordsListAdapter mainAdapter;

        /// <summary>
        /// Set by the first LoadTable that passes its checks. After that, a non-forced load made
        /// outside the records screen returns early.
        /// </summary>
        private bool _isInit;

        #region Animation
        /// <summary>
        /// Built once by PrepareAnimations on the first scroll, when the panel heights are known.
        /// </summary>
        private Android.Views.Animations.Animation _animShowHeader, _animShowFooter, _animHideHeader, _animHideFooter;
        /// <summary>
        /// Scroll offset in pixels from the previous ScrollTablePanels call. Comparing it with the
        /// new offset gives the scroll direction.
        /// </summary>
        private int _scrollPos = 0;
        #endregion

        /// <summary>
        /// WorkPeriod and WeekStartDay seen at the last profile-change event. A later event
        /// recomputes the period start only if one of them differs.
        /// </summary>
        private int _usedWorkPeriod, _usedWorkPeriodDay;

        /// <summary>
        /// Loads colours and strings, resolves services, subscribes to observables and wires the
        /// views. The selected period starts at the current month, with FirstDayOfPeriod still 0.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _hrsShort = Activity.Resources.GetString(Resource.String.hrsShort);

            colorWtGray = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtDayesGray));
            colorRed = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtRed));
            colorGreen = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtGreen));
            colorBlack = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtBlack));
            colorWhite = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtWhite));
            colorGray = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtGray));
            colorActDay = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtActualDay));
            colorSaturday = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtSaturday));
            colorHolidays = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtHolidays));
            colorPublicHolidays = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtPublicHolidays));
            colorIllness = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtIllness));
            colorBreak = new Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.wtTableBreak));


            var date = DateTimeOffset.Now;
            SelectedMonth = date.Month;
            SelectedYear = date.Year;

            View view = inflater.Inflate(Resource.Layout.fragment_table, container, false);
            _inflater = inflater;

            SelectedMonth = DateTimeOffset.Now.Month;
            SelectedYear = DateTimeOffset.Now.Year;

            // All handlers below read these managers, so they are assigned before any subscription
            // is made.
            var scope = App.ContainerScope;
            _dayManager = scope.GetInstance<WorkDayManager>();
            _finManager = scope.GetInstance<FinancesManager>();
            _analytics = scope.GetInstance<IAnalytics>();
            _notesManager = scope.GetInstance<NoteManager>();
            _identity = scope.GetInstance<Identity>();
            _periodInfoManager = scope.GetInstance<PeriodInfoManager>();
            _locStore = scope.GetInstance<ILocStore>();
            _remoteDataLoadService = scope.GetInstance<RemoteDataLoadService>();

            // Reacts to a profile sync when a null profile arrives while one is selected, or when
            // the synced profile carries the selected profile's GUID. Pages are rebuilt on the UI
            // thread. If the pager holds a single page, ResetTablePages(2) removes nothing and
            // only adds neighbours.
            ObsProvider.SubscribeOnObservable<TableFragment, ProfileSyncObservable, Profile>(async (profile) =>
            {
                if (profile == null && _identity.SelectedProfile != null || profile != null && profile.ProfileGuid == _identity.SelectedProfile?.ProfileGuid)
                {
                    Activity?.RunOnUiThread(() => ResetTablePages(2));

                    LoadTable(true);
                }
            });

            // Reloads only if at least one synced day belongs to the selected profile and to the
            // selected month and year. Null entries and a null list are tolerated, and with no
            // profile selected the event is dropped.
            ObsProvider.SubscribeOnObservable<TableFragment, WorkDaysSyncObservable, IEnumerable<WorkDay>>(async (wds) =>
            {
                if (_identity.SelectedProfile?.Id is not long profileId)
                {
                    return;
                }

                var shouldReload = wds != null && wds.Any(w => w?.ProfileId == profileId && w?.Month == SelectedMonth && w?.Year == SelectedYear);
                if (shouldReload)
                {
                    LoadTable(true);
                }
            });

            ObsProvider.SubscribeOnObservable<TableFragment, FinanceModelSyncObservable, FinanceModel>(async (finModel) =>
            {
                if (finModel.ProfileId == _identity.SelectedProfile?.Id)
                {
                    LoadTable(true);
                }
            });

            // Same filter as the work-day sync: a note for the selected profile and the selected
            // month and year forces a reload.
            ObsProvider.SubscribeOnObservable<TableFragment, NotesSyncObservable, IEnumerable<Note>>(async (notes) =>
            {
                if (_identity.SelectedProfile?.Id is not long profileId)
                {
                    return;
                }

                var shouldReload = notes.Any(n => n.ProfileId == profileId && n.Month == SelectedMonth && n.Year == SelectedYear);
                if (shouldReload)
                {
                    LoadTable(true);
                }
            });

            // Overtime transfers, work-day changes and realtime events all force a reload with no
            // filtering.
            ObsProvider.SubscribeOnObservable<TableFragment, OvertimeTransferChangeObservable, long>(async (newOvertime) =>
            {
                LoadTable(true);
            });

            // Recomputes the period start when it is still unresolved for a period-based profile,
            // or when the work period or week start day changed since the last event. Pages are
            // rebuilt around page 2 once three pages exist, or built for the first time from a
            // single page. HomeButtonOnClick(true) then jumps to today's period and reloads.
            ObsProvider.SubscribeOnObservable<TableFragment, ProfileChangedObservable, Profile>(async (_) =>
            {
                var profile = _identity.SelectedProfile;

                var shouldUpdate = profile.WorkPeriod != _usedWorkPeriod || profile.WeekStartDay != _usedWorkPeriodDay;
                if (FirstDayOfPeriod == 0 && profile.WorkPeriod > 0 || shouldUpdate)
                {
                    var periodStart = profile.GetCurrentFirstDayOfPeriod(SelectedYear, SelectedMonth);
                    FirstDayOfPeriod = periodStart.Day;
                    ResetCurrentPeriod(profile, periodStart);
                }

                _usedWorkPeriod = profile.WorkPeriod;
                _usedWorkPeriodDay = profile.WeekStartDay;

                Activity?.RunOnUiThread(() => ResetTablePages(tableDatesAdapter.GetCount() >= 3 ? 2 : 1));

                HomeButtonOnClick(true);
            });

            ObsProvider.SubscribeOnObservable<TableFragment, WorkDaysChangedObservable, int>(async (_) =>
            {
                LoadTable(true);
            }); 

            ObsProvider.SubscribeOnObservable<TableFragment, OnRealtimeEventObservable, IEvent>(async (ev) =>
            {
                LoadTable(true);
            });

            vFoot = view.FindViewById(Resource.Id.vFoot);
            // An empty Touch handler leaves the event marked handled, because Xamarin's
            // TouchEventArgs.Handled defaults to true. Touches on the footer are therefore
            // consumed instead of reaching the list behind it; the table head below uses the same
            // handler.
            vFoot.Touch += delegate { };

            vHeader = view.FindViewById(Resource.Id.vHeader);
            vTopHeader = view.FindViewById(Resource.Id.vTopHeader);

            iTableHead = view.FindViewById(Resource.Id.iTableHead);

            iTableHead.Touch += delegate { };
            iTableDates = view.FindViewById(Resource.Id.iTableDates);

            tvMonthFund = iTableHead.FindViewById<TextView>(Resource.Id.tvMonthFund);
            tvWorkingDayes = iTableHead.FindViewById<TextView>(Resource.Id.tvWorkingDayes);

            tvSelectedMonth = iTableDates.FindViewById<TextView>(Resource.Id.tvSelectedMonth);
            tvSelectedYear = iTableDates.FindViewById<TextView>(Resource.Id.tvSelectedYear);

            ibMonthNext = view.FindViewById<ImageButton>(Resource.Id.ibMonthNext);
            ibMonthPrev = view.FindViewById<ImageButton>(Resource.Id.ibMonthPrev);
            ibCurDate = view.FindViewById<ImageButton>(Resource.Id.ibCurDate);

            bOvertimeTransferRevert = view.FindViewById<Button>(Resource.Id.bOvertimeTransferRevert);

            lvTable = view.FindViewById<ListView>(Resource.Id.lvTable);
            // Estimates the list's scroll offset, assuming every row is as tall as the first
            // visible child. For example, first visible row 4, row height 100 and child top at -30
            // give 30 + 400 = 430. An empty list has no child and is skipped.
            lvTable.SetOnScrollListener(new ScrollListener((lv, firstItem, b, c) =>
            {
                var child = lv.GetChildAt(0);
                if (child == null)
                {
                    return;
                }

                var newScroll = -child.Top + lv.FirstVisiblePosition * child.Height;
                ScrollTablePanels(newScroll, child.Height);
            },
            (v, state) => { }));

            // The pager starts with only the current-period page. ResetTablePages later inserts
            // the previous page at 0 and the next page at 2.
            tableDatesAdapter = new SpecterPagerAdapter();
            svpTableDates = view.FindViewById<SpecterViewPager>(Resource.Id.svpTableDates);
            svpTableDates.SetOnTouchEnabled(true);
            svpTableDates.Adapter = tableDatesAdapter;

            tableDatesAdapter.AddView(iTableDates, svpTableDates);
            // Converts the selected page into a signed period step: page 0 gives -1, 2 gives +1
            // and 1 gives 0. ResetTablePages sets the pager back to page 1, and ChangePeriod
            // ignores the resulting 0.
            svpTableDates.AddOnPageChangeListener(new PageChangeListener(null, null, page =>
            {
                ChangePeriod(page - 1);
            }));

            // Moves the pager to page 2, which reaches ChangePeriod(1) through the page listener.
            // This is skipped while a change holds the semaphore.
            ibMonthNext.Click += (a, b) =>
            {
                if (_periodChangeSemaphor.CurrentCount == 0)
                {
                    return;
                }
                svpTableDates.SetCurrentItem(2, true);
            };
            // Mirror of the next button: page 0 leads to ChangePeriod(-1).
            ibMonthPrev.Click += (a, b) =>
            {
                if (_periodChangeSemaphor.CurrentCount == 0)
                {
                    return;
                }
                svpTableDates.SetCurrentItem(0, true);
            };

            ibCurDate.Click += (a, b) => HomeButtonOnClick();

            // Opens the overtime transfer screen for the first day of the selected month, whatever
            // the period start day is.
            bOvertimeTransferRevert.Click += (a, b) => ObsProvider.ShowScreen(ObservablesRefs.OvertimeTransferFragment, new DateTime(SelectedYear, SelectedMonth, 1));

            // These header and footer labels only show explanatory hint dialogs.
            view.FindViewById(Resource.Id.lRecordOvertime).Click += (a, o) => SpecterDialog.ShowDialog(Activity, Resource.String.hintRecOt);
            view.FindViewById(Resource.Id.lRecordWorkDay).Click += (o, a) => SpecterDialog.ShowDialog(Activity, Resource.String.hintRecWrk);
            view.FindViewById(Resource.Id.lRecordMonthCash).Click += (o, a) => SpecterDialog.ShowDialog(Activity, Resource.String.hintMonthCash);
            view.FindViewById(Resource.Id.lRecordMonthFund).Click += (o, a) => SpecterDialog.ShowDialog(Activity, Resource.String.hintRecFund);
            view.FindViewById(Resource.Id.lRecordWorkingDays).Click += (o, a) => SpecterDialog.ShowDialog(Activity, Resource.String.hintRecWorkDays);

            return view;
        }

        /// <summary>
        /// Shifts the selected period by periodSpan steps: whole months when WorkPeriod is 0,
        /// otherwise periodSpan × WorkPeriod days from the period start. For example, with
        /// WorkPeriod 14 and a start on day 25 of a 31-day month, +1 gives day 8 of the next month.
        /// All three selection fields are set before the pages are rebuilt and the table reloads. A
        /// span of 0 does nothing.
        /// </summary>
        private void ChangePeriod(int periodSpan)
        {
            if (periodSpan == 0)
            {
                return;
            }

            var profile = _identity.SelectedProfile;
            var wperiod = profile.WorkPeriod;

            ShowLoader(true);
            // A blocking wait on the calling thread. The finally block always releases the
            // semaphore, re-enables pager touch and hides the loader, even if a rebuild step
            // throws.
            _periodChangeSemaphor.Wait();

            try
            {
                var date = GetSelectedDate();
                date = wperiod == 0 ? date.AddMonths(periodSpan) : date.AddDays(periodSpan * wperiod);

                SelectedMonth = date.Month;
                SelectedYear = date.Year;
                FirstDayOfPeriod = date.Day;

                // A span of -1 maps to page 0 and +1 to page 2, which tells ResetTablePages which
                // side of the old pages to keep as the new current page.
                ResetTablePages(periodSpan + 1);
                LoadTable();
            }
            finally
            {
                _periodChangeSemaphor.Release();
                svpTableDates.SetOnTouchEnabled(true);
                ShowLoader(false);
            }
        }

        /// <summary>
        /// Loader visibility is owned by MainActivity. Under any other host activity the call does
        /// nothing.
        /// </summary>
        private void ShowLoader(bool show)
        {
            if (Activity is not MainActivity mainActivity)
            {
                return;
            }

            mainActivity.SetLoaderVisibility(show);
        }

        /// <summary>
        /// Builds the four panel animations once, because they capture the panel heights at that
        /// moment. The header moves by its height minus the top header's height, so the top strip
        /// stays on screen; for example, a 300 px header with a 100 px top strip slides by 200 px.
        /// FillAfter keeps each panel at its end position after the 300 ms run.
        /// </summary>
        private void PrepareAnimations()
        {
            if (_animShowFooter != null)
            {
                return;
            }

            _animShowFooter = new Android.Views.Animations.TranslateAnimation(0, 0, vFoot.Height, 0);
            _animShowFooter.FillAfter = true;
            _animShowFooter.FillEnabled = true;
            _animShowFooter.Duration = 300;

            _animShowHeader = new Android.Views.Animations.TranslateAnimation(0, 0, -vHeader.Height + vTopHeader.Height, 0);
            _animShowHeader.FillAfter = true;
            _animShowHeader.FillEnabled = true;
            _animShowHeader.Duration = 300;
            // The show-header callbacks set the visibility of the footer and the header and
            // restore full list padding through ResetTableMargin(true).
            _animShowHeader.SetAnimationListener(new AnimationListener(
                _ =>
                {
                    vFoot.Visibility = ViewStates.Visible;
                    vHeader.Visibility = ViewStates.Gone;
                },
                null,
                _ =>
                {
                    vHeader.Visibility = ViewStates.Visible;
                    ResetTableMargin(true);
                }));


            _animHideFooter = new Android.Views.Animations.TranslateAnimation(0, 0, 0, vFoot.Height);
            _animHideFooter.FillAfter = true;
            _animHideFooter.FillEnabled = true;
            _animHideFooter.Duration = 300;
            // When the footer hides, the list padding shrinks to the top strip, and the footer is
            // then set to Gone.
            _animHideFooter.SetAnimationListener(new AnimationListener(_ => ResetTableMargin(false), null, _ =>  {vFoot.Visibility = ViewStates.Gone; }));

            _animHideHeader = new Android.Views.Animations.TranslateAnimation(0, 0, 0, -vHeader.Height + vTopHeader.Height);
            _animHideHeader.FillAfter = true;
            _animHideHeader.FillEnabled = true;
            _animHideHeader.Duration = 300;
        }


        /// <summary>
        /// Hides the panels when scrolling down past 6 row heights and shows them when scrolling up
        /// below 3 row heights. With 100 px rows that means hiding beyond 600 px and showing under
        /// 300 px. Scrolling back and forth between those bounds changes nothing, and
        /// isTablePanelsOn keeps an animation from restarting.
        /// </summary>
        private void ScrollTablePanels(int newScroll, int itemHeight)
        {
            if (Activity == null)
            {
                return;
            }

            var isScrollEventToTop = _scrollPos > newScroll;
            var isScrollEventToBottom = _scrollPos < newScroll;

            PrepareAnimations();

            if (isScrollEventToTop && newScroll < (itemHeight * 3) && !isTablePanelsOn)
            {
                isTablePanelsOn = true;

                vHeader.StartAnimation(_animShowHeader);
                vFoot.StartAnimation(_animShowFooter);
                (Activity as MainActivity)?.ShowMainActionButton(true);
                
            }

            if (isScrollEventToBottom && newScroll > (itemHeight * 6) && isTablePanelsOn)
            {
                isTablePanelsOn = false;

                vHeader.StartAnimation(_animHideHeader);
                vFoot.StartAnimation(_animHideFooter);
                (Activity as MainActivity)?.ShowMainActionButton(false);
            }

            // Updated on every call, including calls that trigger no animation, so each direction
            // check compares against the latest offset.
            _scrollPos = newScroll;
        }

        /// <summary>
        /// With the panels shown, the list is padded by the full header and footer heights. Without
        /// them it is padded only by the top header strip plus 2 px at the top, and by nothing at
        /// the bottom.
        /// </summary>
        private void ResetTableMargin(bool panelsOn = true)
        {
            lvTable.SetPadding(0, panelsOn ? vHeader.Height : (vTopHeader.Height + 2), 0, panelsOn ? vFoot.Height : 0);
        }

        /// <summary>
        /// Returns the table to the period that contains today. In month mode this is needed when
        /// the year or month differs. In period mode it is needed when today's period start lies
        /// outside [selected start, selected start + WorkPeriod); for example, with WorkPeriod 7
        /// and a difference of 10 days it resets. forceReset always resets. Nothing happens while a
        /// period change is running or without an activity.
        /// </summary>
        private void HomeButtonOnClick(bool forceReset = false)
        {
            if (_periodChangeSemaphor.CurrentCount == 0 || Activity == null)
            {
                return;
            }

            var now = DateTime.Now;
            var profile = _identity.SelectedProfile;
            // Month mode uses today's full date here. GetSelectedDate ignores its day when
            // WorkPeriod is 0, so only the month and year matter.
            var firstDayOfCurPeriod = profile.WorkPeriod <= 0 ? now : profile.GetCurrentFirstDayOfPeriod(now.Year, now.Month);
            var selDate = GetSelectedDate();
            var dateDiff = firstDayOfCurPeriod - selDate;

            if (forceReset ||
                (profile.WorkPeriod == 0 && (selDate.Year != firstDayOfCurPeriod.Year ||
                 selDate.Month != firstDayOfCurPeriod.Month))
                || (profile.WorkPeriod > 0 && (dateDiff.Days < 0 || dateDiff.Days >= profile.WorkPeriod)))
            {
                ShowLoader(true);
                ResetCurrentPeriod(profile, firstDayOfCurPeriod);
                UpdateWorkDays();
                LoadTable();
            }
        }

        /// <summary>
        /// Stores the given date as the selected period. When three pages exist, page 2 is
        /// relabelled with the new period, and ResetTablePages(2) then promotes it to the current
        /// page on the UI thread. With fewer pages only the fields change.
        /// </summary>
        private void ResetCurrentPeriod(Profile profile, DateTime now)
        {
            SelectedMonth = now.Month;
            SelectedYear = now.Year;
            FirstDayOfPeriod = now.Day;

            if (tableDatesAdapter.GetCount() >= 3)
            {
                Android.Views.View dPage = tableDatesAdapter.GetView(2);
                Activity?.RunOnUiThread(() =>
                {
                    dPage.FindViewById<TextView>(Resource.Id.tvSelectedMonth).Text = CalendarHelper.GetPeriodDesc(profile, Activity, now);
                    dPage.FindViewById<TextView>(Resource.Id.tvSelectedYear).Text = SelectedYear.ToString();
                    ResetTablePages(2);
                });
            }
        }

        /// <summary>
        /// Saves the day for the selected profile. Reloading is optional so that MakeBulkInsert can
        /// write many days and reload once at the end.
        /// </summary>
        public async Task SetWorkDay(WorkDay wd, bool isRefresh)
        {
            await _dayManager.CreateWorkDay(wd, _identity.SelectedProfile);
            if (isRefresh)
            {
                LoadTable(true);
            }
         }

        /// <summary>
        /// Builds the row passed to the filler screen. It defaults to a blank row for today, and
        /// all fields are copied from recordModel when one is given. Blank rows get the profile's
        /// default break time.
        /// </summary>
        public async Task AddNewLine(RecordRowViewModel recordModel = null)
        {
            var date = DateTimeOffset.Now;
            RecordRow rec = new RecordRow()
            {
                IsBlank = true,
                Day = date.Day,
                Month = date.Month,
                Year = date.Year
            };

            if (recordModel != null)
            {
                rec.Day = recordModel.Day;
                rec.Month = recordModel.Month;
                rec.Year = recordModel.Year;

                rec.Hours = recordModel.Hours;
                rec.IsBlank = recordModel.IsBlank;
                rec.IsFirstLine = recordModel.IsFirstLine;
                rec.IsLastLine = recordModel.IsLastLine;
                rec.IsOverNight = recordModel.IsOverNight;
                rec.IsSpecial = recordModel.IsSpecial;
                rec.IsValid = recordModel.IsValid;
                rec.Note = recordModel.Note;
                rec.OverTime = recordModel.OverTime;
                rec.TimeBreak = recordModel.TimeBreak;
                rec.TimeIn = recordModel.TimeIn;
                rec.TimeOut = recordModel.TimeOut;
                rec.UseFinances = recordModel.UseFinances;
                rec.UseShifts = recordModel.UseShifts;
                rec.WorkDayId = recordModel.WorkDayId;
                rec.IsHolidayNative = recordModel.IsHolidayNative;
                rec.IsDoctorVisit = recordModel.IsDoctorVisit;
                rec.IsTechnicalDay = recordModel.IsTechnicalDay;
                rec.IsPending = recordModel.IsPending;
            }

            if (rec.IsBlank)
            {
                rec.TimeBreak = _identity.SelectedProfile.BreakTime.Time2String();
            }

            await ObsProvider.ShowScreen(ObservablesRefs.FillerFragment, rec);
        }

        /// <summary>
        /// Writes one work day with the same in, out and break times for each date from fromDate up
        /// to, but excluding, toDate, since dayCount is the whole-day difference. For example,
        /// Monday to the following Monday gives 7 dates, of which 5 are written when both weekend
        /// flags are false. A null profile returns before the loader is shown.
        /// </summary>
        public async Task MakeBulkInsert(DateTime fromDate, DateTime toDate, long inTime, long outTime, long breakTime, Profile profile, bool isSats, bool isSuns, bool deleteOld)
        {
            if (profile == null)
            {
                return;
            }

            ShowLoader(true);

            var dayCount = (toDate - fromDate).Days;
            for (var dayNum = 0; dayNum < dayCount; dayNum++)
            {
                if (fromDate.DayOfWeek == DayOfWeek.Saturday && !isSats ||
                    (fromDate.DayOfWeek == DayOfWeek.Sunday && !isSuns))
                {
                    fromDate = fromDate.AddDays(1);
                    continue;
                }
                
                var wDay = new WorkDay()
                {
                    ProfileId = profile.Id,
                    Day = fromDate.Day,
                    Month = fromDate.Month,
                    Year = fromDate.Year,
                    InTime = inTime,
                    OutTime = outTime,
                    BrkTime = breakTime
                };

                // Existing records for the date whose in and out times are both 0 are
                // placeholders, and their Id is reused so the new record takes their place. With
                // several placeholders, the last one's Id wins. Other records are deleted only
                // when deleteOld is set and are kept otherwise.
                var workDays = await _dayManager.GetWorkDaysByDate(fromDate.Day, fromDate.Month, fromDate.Year, profile.Id);
                foreach (var dbWorkDay in workDays)
                {
                    if (dbWorkDay.InTime == 0 && dbWorkDay.OutTime == 0)
                    {
                        wDay.Id = dbWorkDay.Id;
                    }
                    else if (deleteOld)
                    {
                        await _dayManager.DeleteWorkDay(dbWorkDay, profile);
                    }
                }

                await SetWorkDay(wDay, false);

                fromDate = fromDate.AddDays(1);
            }

            LoadTable(true);
        }

        /// <summary>
        /// Start date of the selected period. The day is 1 when there is no profile, when
        /// WorkPeriod is 0 or when FirstDayOfPeriod is unresolved; otherwise it is
        /// FirstDayOfPeriod.
        /// </summary>
        private DateTime GetSelectedDate()
        {
            var actualFirstDay = _identity.SelectedProfile == null
                                    || _identity.SelectedProfile?.WorkPeriod == 0
                                    || FirstDayOfPeriod == 0
                                    ? 1
                                    : FirstDayOfPeriod;

            return new DateTime(SelectedYear, SelectedMonth, actualFirstDay);
        }

        /// <summary>
        /// Static, so the lock is shared by every TableFragment instance. A rebuild from one caller
        /// cannot interleave with a rebuild from another.
        /// </summary>
        private static readonly object _resetTableLock = new object();
        /// <summary>
        /// Rebuilds the pager so that the current period sits at index 1 with fresh neighbours. For
        /// page 2 on [prev, cur, next], index 0 is removed twice, leaving the old next page. For
        /// page 0, indexes 2 and then 1 are removed, leaving the old prev page. The survivor is
        /// relabelled with the selected date, new pages are inserted at 0 and 2, and the pager is
        /// set to item 1. With a single page, removal is skipped and only neighbours are added.
        /// </summary>
        private void ResetTablePages(int page)
        {
            lock (_resetTableLock)
            {
                var profile = _identity.SelectedProfile;
                if (Activity == null || profile == null)
                {
                    return;
                }

                var curDate = GetSelectedDate();
                int wperiod = profile.WorkPeriod;

                // Neighbour periods lie one month away in month mode, or WorkPeriod days away
                // otherwise.
                var span = wperiod == 0 ? -1 : -wperiod;
                var prevDate = wperiod == 0 ? curDate.AddMonths(span) : curDate.AddDays(span);

                var prevMonthDay = _inflater.Inflate(Resource.Layout.date_page_header_row, null);
                SetPeriodDescOnPage(prevMonthDay, profile, prevDate);

                span = wperiod == 0 ? 1 : wperiod;
                var nextDate = wperiod == 0 ? curDate.AddMonths(span) : curDate.AddDays(span);

                var nextMonthDay = _inflater.Inflate(Resource.Layout.date_page_header_row, null);
                SetPeriodDescOnPage(nextMonthDay, profile, nextDate);

                var pageCount = tableDatesAdapter.GetCount();

                if (page == 0 || page == 2)
                {
                    if (pageCount > 1)
                    {
                        tableDatesAdapter.RemoveView(svpTableDates, page == 2 ? 0 : 2);
                        tableDatesAdapter.RemoveView(svpTableDates, page == 2 ? 0 : 1);
                        pageCount = tableDatesAdapter.GetCount();
                    }
                }

                int curPosition = pageCount == 1 ? 0 : 1;
                SetPeriodDescOnPage(tableDatesAdapter.GetView(curPosition), profile, curDate);

                tableDatesAdapter.AddView(prevMonthDay, svpTableDates, 0);
                tableDatesAdapter.AddView(nextMonthDay, svpTableDates, 2);

                svpTableDates.CurrentItem = 1;
            }
        }

        /// <summary>
        /// Writes the period description and the year into a date page's two labels.
        /// </summary>
        private void SetPeriodDescOnPage(View datePage, Profile profile, DateTime period)
        {
            var header = _inflater.Inflate(Resource.Layout.date_page_header_row, null);

            datePage.FindViewById<TextView>(Resource.Id.tvSelectedMonth).Text = CalendarHelper.GetPeriodDesc(profile, Activity, period);
            datePage.FindViewById<TextView>(Resource.Id.tvSelectedYear).Text = period.Year.ToString();

        }

        /// <summary>
        /// Loads the fund and the working-day count off the UI thread, then writes the header on
        /// the UI thread. An unresolved FirstDayOfPeriod is computed there first, so the period
        /// description uses the real start day. Updating the overtime transfer button comes last.
        /// </summary>
        private async Task UpdateTableInfo()
        {
            var profile = _identity.SelectedProfile;
            if (profile == null)
            {
                return;
            }

            var date = GetSelectedDate();
            var (fund, fundWithUpdates) = await _dayManager.GetMonthFund(_identity.SelectedProfile, date);
            var workDays = await _dayManager.GetWorkingDays(_identity.SelectedProfile, date);

            Activity?.RunOnUiThread(() =>
            {
                if (FirstDayOfPeriod == 0)
                {
                    var periodStart = profile.GetCurrentFirstDayOfPeriod(SelectedYear, SelectedMonth);
                    FirstDayOfPeriod = periodStart.Day;
                }

                tvSelectedMonth.Text =
                    CalendarHelper.GetPeriodDesc(profile, Activity, SelectedYear, SelectedMonth, FirstDayOfPeriod);
                tvSelectedYear.Text = SelectedYear.ToString();

                var r = Activity?.Resources;
                if (r == null)
                {
                    return;
                }

                if (tvMonthFund != null)
                {
                    // The fund is shown as "-" when it is 0 or less. When updates change it, the
                    // adjusted value comes first with the base in brackets; for example, a base of
                    // 160 and an adjusted 152 give "152 (160)" followed by the hours suffix.
                    var fundStr = "-";
                    if (fund > 0)
                    {
                        if (fund != fundWithUpdates)
                        {
                            fundStr = $"{fundWithUpdates} ({fund}) {_hrsShort}";
                        }
                        else
                        {
                            fundStr = $"{fund} {_hrsShort}";
                        }
                    }

                    tvMonthFund.Text = fundStr;
                }

                if (tvWorkingDayes != null)
                {
                    tvWorkingDayes.Text = string.Format("{0} {1}", workDays, r.GetString(Resource.String.tvWrkDyTable));
                }

            });

            await UpdateTransferOvertimeButton();
        }

        /// <summary>
        /// Sums the transferred overtime and the compensatory time off for the selected month. The
        /// revert button is shown, with the formatted total, only when the sum is positive.
        /// </summary>
        private async Task UpdateTransferOvertimeButton()
        {
            var profile = _identity.SelectedProfile;
            if (profile == null)
            {
                return;
            }

            var monthlyRecord = await _periodInfoManager.GetTransfarredOvertime(profile, SelectedYear, SelectedMonth);
            var vacationRecord = await _dayManager.GetTotalCompensatoryTimeOff(SelectedYear, SelectedMonth);

            var transferredOt = monthlyRecord + vacationRecord;

            Activity?.RunOnUiThread(() =>
            {
                var show = transferredOt > 0;
                bOvertimeTransferRevert.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                if (show)
                {
                    bOvertimeTransferRevert.Text = Activity.Resources.GetString(Resource.String.butRevertOverTransfer) + " " + transferredOt.Time2String() + _hrsShort;
                }
            });
        }

        public async Task LoadTableAsync(bool forceLoad = false)
        {
        }

        public void LoadTable(bool forceLoad = false)
        {
            // On the records screen the table reloads even without forceLoad, and the action
            // button is synced to the panel state.
            var isRecordsScreen = ScreenManager.GetInstance().CurrentScreen == ScreenManager.RECORDS_SCREEN;

            // Skips a non-forced reload once the table has loaded, unless the records screen is
            // showing. The profile and activity checks come before any loader or padding changes.
            if (Activity == null || !forceLoad && _isInit && !isRecordsScreen)
            {
                return;
            }

            var profile = _identity.SelectedProfile;
            if (profile == null)
            {
                return;
            }

            if (isTablePanelsOn)
            {
                Activity?.RunOnUiThread(() => ResetTableMargin());
            }

            if (isRecordsScreen)
            {
                (Activity as MainActivity)?.ShowMainActionButton(isTablePanelsOn);
            }

            ShowLoader(true);
            _isInit = true;

            // The profile's own country takes precedence, and the locale store's country code is
            // used only when the profile has none.
            var countryCode = !string.IsNullOrEmpty(profile.Country) ? profile.Country : _locStore.GetCountryCode();
            // Holiday loading runs first. Its exceptions are swallowed so the month-data
            // continuation still runs. GetSelectedDate is read inside the continuation, so it sees
            // the selection as it is at that moment.
            Task.Run(() =>
            {
                try
                {
                    _remoteDataLoadService.LoadHolidaysAsync(SelectedYear, SelectedMonth, countryCode);
                }
                catch { }
            }).ContinueWith(async (t) =>
            {
                try
                {
                    var (workDays, sumamry) = await _dayManager.LoadMonthData(profile, GetSelectedDate(), _finManager, _periodInfoManager);

                    var viewModels = await GetRowViewModels(GetSelectedDate(), workDays);
                    // Only when both the summary and the rows exist is the table refreshed. The
                    // loader is hidden on every path, including exceptions.
                    if (sumamry != null && viewModels != null)
                    {
                        await UpdateTableInfo();

                        // A fragment detached during the load is not touched further; only the
                        // loader is hidden in finally.
                        if (IsDetached)
                        {
                           return;
                        }

                        Activity?.RunOnUiThread(() =>
                        {
                            // The first load creates and attaches the adapter, and later loads
                            // only replace its data.
                            if (mainAdapter == null)
                            {
                                if (Activity == null)
                                {
                                    return;
                                }

                                mainAdapter = new RecordsListAdapter(Activity, this, viewModels);
                                lvTable.Adapter = mainAdapter;
                            }
                            else
                            {
                                mainAdapter.SetData(viewModels);
                            }

                            RefreshSummary(sumamry);

                            ShowLoader(false);
                        });
                    }
                }
                catch (Exception ex)
                {
                    _analytics?.TrackException(ex);
                }
                finally
                {
                    Activity?.RunOnUiThread(() => ShowLoader(false));
                }
            });
        }

        /// <summary>
        /// Turns each work-day group into display rows, giving one row per stored entry except the
        /// second half of an overnight entry. Only the first row of a group carries the note, day
        /// code and validity colour. Hours and overtime appear only on the last row, so each day's
        /// totals show once. gi counts rows across all groups, which makes the white and gray
        /// background stripes alternate row by row.
        /// </summary>
        private async Task<List<RecordRowViewModel>> GetRowViewModels(DateTime periodDate, Dictionary<long, WorkDayGroup> workDays)
        {
            var results = new List<RecordRowViewModel>();
            if (Activity == null)
            {
                return results;
            }

            Resources resource = Activity.Resources;
            var gi = 0;

            foreach (var group in workDays.Values)
            {
                group.SortWorkDays();

                for (int i = 0; i < group.GetDaysCount(); i++)
                {
                    var wd = group.GetWorkDay(i);
                    // An entry with InTime -1 that is linked to another entry is the tail of an
                    // overnight split. Its out time is shown on the preceding row, so it gets no
                    // row of its own.
                    if (wd.InTime == -1 && wd.RelatedWdId != -1)
                    {
                        continue;
                    }

                    var model = new RecordRowViewModel()
                    {
                        Day = wd.Day,
                        Month = wd.Month,
                        Year = wd.Year,
                        WorkDayId = wd.Id,
                        IsFirstLine = i == 0,
                        IsLastLine = i == (group.GetDaysCount() - 1) || (i == group.GetDaysCount() - 2 && wd.OutTime == -1),
                        IsBlank = wd.Id <= 0 || (wd.InTime == 0 && wd.OutTime == 0),
                        IsValid = group.IsTimeValid()
                    };

                    // Placeholder days with no times are changed in place to zero pay rate and
                    // break and marked paid, before they are formatted below.
                    if (wd.InTime == 0 && wd.OutTime == 0)
                    {
                        wd.CashPerHour = 0;
                        wd.BrkTime = 0;
                        wd.IsDayPaid = true;
                        wd.UseFinances = true;
                    }

                    if (model.IsFirstLine)
                    {
                        model.FontColor = group.IsTimeValid() ? colorBlack : colorRed;

                        // Loads the day's note, or creates an empty note for that day and profile,
                        // so the row always has one to edit.
                        model.Note = await _notesManager.GetNoteByDay(wd.Day, wd.Month, wd.Year, wd.ProfileId);
                        if (model.Note == null)
                        {
                            model.Note = new Note()
                            {
                                Day = wd.Day,
                                Month = wd.Month,
                                Year = wd.Year,
                                ProfileId = wd.ProfileId
                            };
                        }

                        switch (wd.GetDateTime().DayOfWeek)
                        {
                            case DayOfWeek.Sunday: model.DayCode = resource.GetString(Resource.String.dtsSun); break;
                            case DayOfWeek.Monday: model.DayCode = resource.GetString(Resource.String.dtsMon); break;
                            case DayOfWeek.Tuesday: model.DayCode = resource.GetString(Resource.String.dtsTue); break;
                            case DayOfWeek.Wednesday: model.DayCode = resource.GetString(Resource.String.dtsWed); break;
                            case DayOfWeek.Thursday: model.DayCode = resource.GetString(Resource.String.dtsThu); break;
                            case DayOfWeek.Friday: model.DayCode = resource.GetString(Resource.String.dtsFri); break;
                            case DayOfWeek.Saturday: model.DayCode = resource.GetString(Resource.String.dtsSat); break;
                        }
                    }

                    model.IsSpecial = false;

                    model.IsPending = _identity.SelectedProfile.HasCompany() && (wd?.IsPending ?? false);

                    model.TimeIn = DateTimeUtils.FormatTime(PreferenceStore, (int)wd.InTime, isTimeInDay: true);
                    model.TimeOut = DateTimeUtils.FormatTime(PreferenceStore, (int)wd.OutTime, isTimeInDay: true);

                    if (wd.InTime == 0 && wd.OutTime == 0)
                    {
                        model.TimeIn = "-";
                        model.TimeOut = "-";
                    }

                    // For an overnight entry the out time comes from the next entry. The next
                    // entry's break is also used when this one has none.
                    if (wd.OutTime == -1 && wd.RelatedWdId != -1 && i + 1 < group.GetDaysCount())
                    {
                        var nextWD = group.GetWorkDay(i + 1);
                        model.TimeOut = DateTimeUtils.FormatTime(PreferenceStore, (int)nextWD.OutTime, isTimeInDay: true);
                        model.IsOverNight = true;
                        if (wd.BrkTime == 0)
                        {
                            wd.BrkTime = nextWD.BrkTime;
                        }
                    }

                    var ovt = group.GetOverTime();
                    var hrs = group.TotalHours;

                    model.TimeBreak = wd.BrkTime == 0 ? "-" : DateTimeUtils.FormatTime(PreferenceStore, (int)wd.BrkTime);
                    model.Hours = model.IsLastLine && hrs != 0 ? DateTimeUtils.FormatTime(PreferenceStore, (int)hrs) : "-";
                    model.OverTime = model.IsLastLine && ovt != 0 ? DateTimeUtils.FormatTime(PreferenceStore, (int)ovt) : "-";

                    model.IsHolidayNative = group.IsHolidayNative;

                    model.BackColor = gi % 2 == 0 ? colorWhite : colorWtGray;
                    model.OverTimeColor = colorGray;

                    if (ovt < 0)
                    {
                        model.OverTimeColor = colorRed;
                    }
                    else if (ovt > 0)
                    {
                        model.OverTimeColor = colorGreen;
                    }

                    // Base background precedence is today, then weekend, then public holiday. The
                    // status checks below override it, first match wins, and they also set the
                    // status caption.
                    if (group.IsActualDate)
                    {
                        model.BackColor = colorActDay;
                    }
                    else if (group.IsSaturday || group.IsSunday)
                    {
                        model.BackColor = colorSaturday;
                    }
                    else if (group.IsHoliday)
                    {
                        model.BackColor = colorPublicHolidays;
                    }

                    if (wd.IsIllness)
                    {
                        model.BackColor = colorIllness;
                        model.BackStatusText = resource.GetText(Resource.String.recIll);
                    }
                    else if (wd.IsSickDay)
                    {
                        model.BackColor = colorIllness;
                        model.BackStatusText = resource.GetText(Resource.String.recSickKid);
                    }
                    else if (wd.IsVacation)
                    {
                        model.BackColor = colorHolidays;
                        model.BackStatusText = resource.GetText(Resource.String.recVacation);
                    }
                    else if (wd.IsUnpaidVacation)
                    {
                        model.BackColor = colorHolidays;
                        model.BackStatusText = resource.GetText(Resource.String.recUnpaidVacation);
                    }
                    else if (wd.IsCompensatoryTimeOff)
                    {
                        model.BackColor = colorHolidays;
                        model.BackStatusText = resource.GetText(Resource.String.recCompensatory);
                    }
                    else if (wd.IsDoctorVisit)
                    {
                        model.BackColor = colorIllness;
                        model.BackStatusText = resource.GetText(Resource.String.recDoctor);
                    }
                    else if (wd.RecordType == WorkRecordType.DemoBreak)
                    {
                        model.BackColor = colorBreak;
                        model.BackStatusText = resource.GetText(Resource.String.hintMonthCash);
                    }
                    else if (wd.RecordType == WorkRecordType.DemoTechDay)
                    {
                        model.BackColor = colorIllness;
                        model.BackStatusText = resource.GetText(Resource.String.recordTech);
                    }

                    results.Add(model);
                    gi++;
                }
            }

            return results;
        }

        /// <summary>
        /// Counts the distinct day numbers in the selected period that have at least one holiday
        /// record, so several records on one day count once.
        /// </summary>
        private async Task<int> GetCurrentHolidays()
        {
            var profile = _identity.SelectedProfile;
            var date = GetSelectedDate();

            var lastDayOfPeriod = profile.GetLastDayOfPeriod(date);

            var wds = await _dayManager.GetWorkDaysInPeriod(date, lastDayOfPeriod, profile.Id);

            var holidaysDays = new HashSet<int>();
            foreach (var wd in wds)
            {
                if (wd.IsHoliday && !holidaysDays.Contains(wd.Day))
                {
                    holidaysDays.Add(wd.Day);
                }
            }

            return holidaysDays.Count;
        }

        /// <summary>
        /// Reloads only the working-day count in the background and writes it on the UI thread.
        /// Failures are reported to analytics instead of thrown.
        /// </summary>
        private void UpdateWorkDays()
        {
            Task.Run(async () =>
            {
                try
                {
                    var workDays = await _dayManager.GetWorkingDays(_identity.SelectedProfile, GetSelectedDate());

                    var workingDaysText = string.Format("{0} {1}", workDays, this.Resources.GetString(Resource.String.tvWrkDyTable));
                    Activity.RunOnUiThread(() => { tvWorkingDayes.Text = workingDaysText; });
                }
                catch (Exception ex)
                {
                    _analytics.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// Looks the footer labels up again on each call. Overtime of 0 shows "-", and money is
        /// formatted by the selected profile.
        /// </summary>
        private void RefreshSummary(WorkMonthSummary summary)
        {
            tvSummaryMoney = vFoot.FindViewById<TextView>(Resource.Id.tvSummaryMoney);
            tvSummaryHrs = vFoot.FindViewById<TextView>(Resource.Id.tvSummaryHrs);
            tvSummaryOt = vFoot.FindViewById<TextView>(Resource.Id.tvSummaryOt);

            tvSummaryHrs.Text = summary.Hours.Time2String() + _hrsShort;
            tvSummaryOt.Text = summary.Overtime == 0 ? "-" : summary.Overtime.Time2String() + _hrsShort;
            tvSummaryMoney.Text = _identity.SelectedProfile.FormatMoney(summary.Money);
        }

        public override void OnDestroyView()
        {
            // Drops every handler this type subscribed, so sync events after the view is destroyed
            // no longer call LoadTable. OnCreateView subscribes again when the view is recreated.
            ObsProvider.UnsubscribeObservables<TableFragment>();

            base.OnDestroyView();
        }
    }
}
