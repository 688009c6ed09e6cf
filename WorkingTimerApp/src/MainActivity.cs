/*
 * Hosts the app's main screen. It has a three-page pager (summary, records table, year view), a
 * secondary area that ShowSndScreen fills with one fragment at a time, left and right drawers, and
 * a floating actions menu. OnCreate wires everything in order: it subscribes ObsProvider handlers
 * for sync, profile, counting, screen and subscription events, finds views and fragments, attaches
 * click handlers, and starts a background task. That task refreshes the access token, loads
 * profiles and, for signed-in users, starts cloud event sync. Profiles flow LoadProfiles →
 * ProfilesLoadedObservable → SelectProfile → ProfileChangedObservable, and RefreshMainScreen
 * recomputes the summary numbers off the UI thread. State is shared through Identity (profile list
 * and selection), ScreenManager's current screen, CounterService's counting flags, and flags on
 * this activity such as _isCountingOn and _remoteDataInit.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.ViewPager.Widget;
using Firebase.Crashlytics;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.FloatingActionButton;
using Microsoft.Extensions.DependencyInjection;
using Refractored.Controls;
using LorneVex.Core.Interfaces;
using LorneVex.Core.Mobile.Interfaces;
using LorneVex.Core.Mobile.Observables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WorkingTimer.App.Adapters;
using WorkingTimer.App.Extensions;
using WorkingTimer.App.Fragments;
using WorkingTimer.App.Helpers;
using WorkingTimer.App.Implementations;
using WorkingTimer.App.Models;
using WorkingTimer.App.Receivers;
using WorkingTimer.App.Services;
using WorkingTimer.App.UI;
using WorkingTimer.App.Utils;
using WorkingTimer.AndroidCommon;
using WorkingTimer.AndroidCommon.Implementations;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedObjects;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using WorkingTimer.SharedObjects.Observables;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.LogicModels;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedLogic.Services;
using WorkingTimerApp.Core.Extensions;
using WorkingTimerApp.Core.Interfaces;
using WorkingTimerApp.Core.Observables;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using IPermissionValidator = WorkingTimerApp.Core.Interfaces.IPermissionValidator;
using View = Android.Views.View;

namespace WorkingTimer.App
{
    /// <summary>
    /// Registered portrait-only with a no-action-bar theme. Because MainLauncher is false, another
    /// activity has to start this one. StartLoginActivity finishes it when handing back to the
    /// login screen.
    /// </summary>
    [Activity(
        Label = "WorkingTimer MainActivity",
        MainLauncher = false,
        ScreenOrientation = ScreenOrientation.Portrait,
        Icon = "@mipmap/ic_launcher_new",
        Theme = "@style/AppTheme.NoActionBar")]
    public class MainActivity : AppCompatActivity
    {
        private const string TAG = "MAIN ACTIVITY";
        /// <summary>
        /// Profile count at which ShowCreateProfileScreen refuses to create another profile, unless
        /// the account has the standard subscription. Editing an existing profile ignores it.
        /// </summary>
        private const int PROFILES_LIMIT = 5;
        /// <summary>
        /// Package ids appended to a market details URI by ShowRateApp and ShowRateAppPro to open
        /// the store page.
        /// </summary>
        private const string APP_PNAME = "com.lornevex.workingtimer";
        private const string APP_PNAME_PRO = "com.lornevex.workingtimerpro";
        /// <summary>
        /// SharedPreferences file name and keys. UsePlannedDates reads and writes PREFS_PLANNED
        /// inside the PREFS file to remember the day planned dates were last applied.
        /// </summary>
        private const string PREFS = "working_timer";
        private const string PREFS_PLANNED = "planned_days";
        private const string PREFS_START_TIME = "startTime";
        private const string PREFS_COUNTER_DAY = "counterDay";
        private const string PREFS_COUNTER_MONTH = "counterMonth";
        private const string PREFS_COUNTER_YEAR = "counterYear";

        private readonly List<string> PERMISSIONS = new List<string> { "publish_actions" };
        private const string PENDING_PUBLISH_KEY = "pendingPublishReauthorization";
        private const string DEVELOPER_EMAIL = "support@mail.example";
        private const string APP_LINK = "http://play.google.com/store/apps/details?id=com.lornevex.workingtimer";
        private const string APP_IMAGE_LINK = "http://lh6.ggpht.com/4glS-NE-bzo5EPaNjHfHBz-kpKVmFR2NA7NQd8yWmcj3zwDIytoxmFht34lDcM9Tcnc=w300-rw";

        private const int SHARE_FB = 0;
        private const int SHARE_EMAIL = 1;
        private const int SHARE_TWITTER = 2;

        /// <summary>
        /// The three-page pager. OnCreate adds pages in a fixed order: 0 is sMain (summary), 1 the
        /// records table, 2 the year view. Checks such as CurrentItem == 1 in GoBack and the break
        /// dialog depend on this order, and so do the bottom navigation cases and the PageScrolled
        /// switch.
        /// </summary>
        private SpecterViewPager mainScreens;

        #region Layouts

        /// <summary>
        /// sMain is the summary page inside the pager. sSnd is the secondary container that
        /// replaces the pager while a secondary screen is open.
        /// </summary>
        private View sMain;
        private View sSnd;
        /// <summary>
        /// Holds the secondary fragments inside sSnd. ShowSndScreen hides it only for the about
        /// screen, where iAbout shows instead.
        /// </summary>
        private View sInputs;

        #region Fragments

        /// <summary>
        /// Fragments declared in the layout and fetched by id in OnCreate, not created here.
        /// ShowSndScreen toggles their root views so that one of them at most is visible at a time.
        /// </summary>
        private DayEditFragment fDayEdit;
        private NoteFragment fNoteEdit;
        private ProfileFragment fProfile;
        private TableFragment fTable;
        private YearFragment fYear;
        private SettingsFragment fSettings;
        private ShopFragment fShop;
        private OvertimeManagementFragment fOvertimeMng;
        private FeedbackFragment fFeedback;
        private WhatsNewFragment fWhatsNew;
        private FaqFragment fFaq;
        private ProjectsFragment fProjects;
        private ProjectDetailFragment fProjectDetail;
        private CompanyFragment fCompany;
        private NotificationsFragment fNotifications;
        private PickProfileForCompanyFragment fProfilePicker;
        private AccountDetailFragment fAccountDetail;

        #endregion

        /// <summary>
        /// Bottom tabs for home, records and year. Each tab moves the pager, and the page-change
        /// listener moves the check mark when the user swipes.
        /// </summary>
        private BottomNavigationView _bnvNavigation;

        #endregion

        private View iAbout;

        #region Main actions

        /// <summary>
        /// The floating button opens and closes _vMainActionsMenu. ShowMainActions rotates and
        /// shifts it to match the menu state, and ShowMainActionButton hides it entirely on pages
        /// that have no actions.
        /// </summary>
        private FloatingActionButton _fabActions;
        private View _vMainActionsMenu;
        private View _vMainActionRecord;
        private View _vMainActionNote;
        private View _vMainActionWorkReport;
        private View _vMainActionBulkInsert;
        private View _vMainActionBreak;
        private View _vMainActionTransferOvertime;

        #endregion

        #region Left Menu

        /// <summary>
        /// One DrawerLayout hosts both menus: the left app menu and the right profile list. The
        /// toolbar buttons keep them exclusive, so opening one closes the other.
        /// </summary>
        private DrawerLayout _mainDrawer;
        private ListView _lvMenuRight;
        private MenuRightAdapter _profilesAdapter;
        private ImageButton _ibAddProfile;

        #endregion

        /// <summary>
        /// Bottom navigation item checked by the last page change. The page-change listener
        /// unchecks it before checking the new one.
        /// </summary>
        private IMenuItem _prevMenuItem;

        #region Menus

        /// <summary>
        /// Toolbar button that shows the selected profile's name. Touching it opens that profile
        /// for editing. SelectProfile and RefreshMainScreen rewrite its text.
        /// </summary>
        private Button bProfile;
        private ImageButton ibBack;
        private ImageButton ibMenuLeft;
        /// <summary>
        /// Row of per-profile buttons, rebuilt from Identity.Profiles by LoadProfileMenu each time
        /// the profile list changes.
        /// </summary>
        private LinearLayout llProfileMenu;
        private ImageButton _ibProfiles;
        private ImageButton _ibNotifications;
        /// <summary>
        /// Toolbar progress bar driven by SetLoaderVisibility. When hidden it becomes Invisible
        /// rather than Gone, so it keeps its space in the layout.
        /// </summary>
        private ProgressBar pbLoader;

        #endregion

        #region Main screen

        private TextView tvMonth;
        private TextView tvYear;
        private TextView tvCounter;
        private TextView _tvPause;
        private TextView tvOverTime;
        private TextView tvWorkedHours;
        private TextView _tvMoney;
        /// <summary>
        /// Start/stop counting button. Its background tells the state: green when stopped, red when
        /// counting, gray while paused, when UpdateUIWithPause also disables it.
        /// </summary>
        private View bCountingOnOff;
        private TextView _tvCountingTitle;
        /// <summary>
        /// Pause switch. OnCountingChange enables it only while counting is on, and
        /// UpdateUIWithPause keeps its checked state equal to CounterService.GetIsPaused.
        /// </summary>
        private Switch sPause;
        private View _bPause;
        private TextView _tvPauseTitle;
        private TextView _tvPauseCounter;
        private ImageButton ibMainHours;
        private ImageButton ibMainOt;
        private ImageButton ibMainMoney;

        #endregion

        #region Send screen

        /// <summary>
        /// Scroll view of the secondary area. ShowSndScreen scrolls it back to the top every time a
        /// screen opens, so a new screen never starts halfway down.
        /// </summary>
        private ScrollView svInputs;

        #endregion

        /// <summary>
        /// Eye toggle that flips isCashVisible. When cash is hidden, RefreshMainScreen blanks the
        /// money amount while the card stays in place.
        /// </summary>
        private ImageButton ibCashEye;
        private View vMoney;
        private View vVacation;
        private TextView tvMainVacation;
        private View _cvOvertime;
        private View _cvMoney;
        /// <summary>
        /// Unread-notification dot and its container. ReloadNotifications sets the dot.
        /// HideRightToolbarButtons hides the container together with the profiles button.
        /// </summary>
        private View _vNotificationBadge;
        private View _vNotificationContainer;

        /// <summary>
        /// Sync-error dialog, built on first use by ShowSyncError and then reused, so repeated
        /// failures do not stack dialogs.
        /// </summary>
        private AlertDialog syncErrorDialog;
        /// <summary>
        /// Set by ShowSndScreen for each secondary screen. GoBack reads it when leaving that screen
        /// to decide whether an interstitial ad may be shown.
        /// </summary>
        private bool _canShowFullAd;
        /// <summary>
        /// Set once an interstitial has been shown. The next GoBack clears it and re-initializes
        /// AdsLoader with true.
        /// </summary>
        private bool _isFullAdShowen;
        /// <summary>
        /// When false, any drawer state change closes both drawers (the handler is attached in
        /// OnStart). ProfilesLoadedObservable sets it to true.
        /// </summary>
        private bool _isDrawerEnabled = true;
        /// <summary>
        /// Time captured once in OnCreate. LoadMainScreen builds the period and year labels from it
        /// rather than from the current time.
        /// </summary>
        private System.DateTimeOffset _now;

        private bool isBackButtonShown = false;
        private bool isProfileLongClicked = false;
        /// <summary>
        /// True while sSnd replaces the pager. ShowSndScreen sets it and GoBack clears it when
        /// returning to the pager.
        /// </summary>
        private bool isSndVisible = false;
        /// <summary>
        /// Whether money amounts are shown. It starts true and flips with the eye toggle.
        /// </summary>
        private bool isCashVisible = true;

        /// <summary>
        /// One parked action, replayed by OnRequestPermissionsResult once storage permission is
        /// granted. RestoreCSV and BackupData each overwrite it, so only the latest request
        /// survives.
        /// </summary>
        private Func<Task>? _onPermissionGrantedAction;

        private static readonly object _lock = new object();
        /// <summary>
        /// Static, so every MainActivity instance shares it. With an initial count of 1, one
        /// LoadProfiles fetch at most runs at a time across them.
        /// </summary>
        private static readonly SemaphoreSlim _profilesSemaphor = new SemaphoreSlim(1);
        /// <summary>
        /// Last counting state handled by OnCountingChange, which uses it to ignore repeated
        /// updates. UpdateUIWithPause reads it to color the pause button.
        /// </summary>
        private bool _isCountingOn;
        /// <summary>
        /// Set after a successful event sync, or when the user proceeds past a sync error. Once it
        /// is true, ShowCloudLoading no longer shows the blocking loader.
        /// </summary>
        private bool _remoteDataInit = false;
        /// <summary>
        /// Set when the user picks "proceed" in the sync-error dialog. From then on ShowSyncError
        /// returns at once.
        /// </summary>
        private bool _hasProceed = false;
        /// <summary>
        /// Set by LoadDataFromCloud when the cloud load returns without throwing. LoadProfiles then
        /// skips asking the server whether the user has data, and refreshes the summary before
        /// showing the create-profile screen.
        /// </summary>
        private bool _initEventSyncDone = false;
        private bool _tryShowExistingAccountPicker = false;

        /// <summary>
        /// Screen density from OnCreate. ShowMainActions scales the button's 60-unit shift with it:
        /// at density 2.0 the button moves 120 pixels.
        /// </summary>
        private float _displayMulti = 1.0f;

        /// <summary>
        /// Assigned from App.ContainerScope in OnCreate, before the first lazy property below is
        /// read.
        /// </summary>
        private IServiceScope _scope;
        /// <summary>
        /// Backing fields for the lazily resolved service properties below. Each stays null until
        /// its property is first read, and is then reused for the activity's lifetime.
        /// </summary>
        private IAnalytics _analytics;
        private Identity _identity;
        private IdentityService _identityService;
        private DataManager _dataManager;
        private ProfileManager _profileManager;
        private IProfileStore _profileStore;
        private WorkDayManager _workDayManager;
        private SyncManager _syncManager;
        private NoteManager _noteManager;
        private PeriodInfoManager _periodInfoManager;
        private MetaInfoApiGate _metaInfoApiGate;
        private FinancesManager _financesManager;
        private CloudManager _cloudManager;
        private WorkReportManager _workReportManager;
        private IPreferenceStore _preferences;
        private IUnsyncedEventsHandler _unsyncedEventsManager;
        private WhatsNewManager _whatsNewManager;
        private RealtimeEventSync _realtimeEventSync;
        private IPermissionValidator _permValidator;
        private ObservableProvider _obsProvider;
        private AdsLoader _adsLoader;
        private SubscriptionService _subSrv;
        private IQueryBus _queryBus;
        private IAppNotificationStore _appNotifyStore;
        /// <summary>
        /// Blocking cloud-sync loader. Its IsShowing state doubles as the "initial cloud load in
        /// progress" flag that IsCloudSyncOn reads.
        /// </summary>
        private LoaderDialog _loaderDialog;
        private AlertDialog.Builder _oldDataSyncDialog = null;
        /// <summary>
        /// Broadcast receivers for counter updates and Wi-Fi state. They are registered in OnCreate
        /// and unregistered in OnDestroy.
        /// </summary>
        private CounterReceiver _countingReceiver;
        private NetworkChangeReceiver _networkReceiver;
        /// <summary>
        /// All services are resolved lazily from _scope and cached. _scope must be assigned before
        /// any of them is first touched, which OnCreate does before calling Identity.
        /// </summary>
        private IAnalytics Analytics => _analytics ??= _scope.GetInstance<IAnalytics>();
        private Identity Identity => _identity ??= _scope.GetInstance<Identity>();
        private IdentityService IdentityService => _identityService ??= _scope.GetInstance<IdentityService>();
        private DataManager DataManager => _dataManager ??= _scope.GetInstance<DataManager>();
        private ProfileManager ProfileManager => _profileManager ??= _scope.GetInstance<ProfileManager>();
        private IProfileStore ProfileStore => _profileStore ??= _scope.GetInstance<IProfileStore>();
        private WorkDayManager WorkDayManager => _workDayManager ??= _scope.GetInstance<WorkDayManager>();
        private SyncManager SyncManager => _syncManager ??= _scope.GetInstance<SyncManager>();
        private NoteManager NoteManager => _noteManager ??= _scope.GetInstance<NoteManager>();
        private PeriodInfoManager PeriodInfoManager => _periodInfoManager ??= _scope.GetInstance<PeriodInfoManager>();
        private MetaInfoApiGate MetaInfoApiGate => _metaInfoApiGate ??= _scope.GetInstance<MetaInfoApiGate>();
        private FinancesManager FinancesManager => _financesManager ??= _scope.GetInstance<FinancesManager>();
        private CloudManager CloudManager => _cloudManager ??= _scope.GetInstance<CloudManager>();
        private WorkReportManager WorkReportManager => _workReportManager ??= _scope.GetInstance<WorkReportManager>();
        private IPreferenceStore Preferences => _preferences ??= _scope.GetInstance<IPreferenceStore>();
        private IUnsyncedEventsHandler UnsyncedEventsManager => _unsyncedEventsManager ??= _scope.GetInstance<IUnsyncedEventsHandler>();
        private WhatsNewManager WhatsNewManager => _whatsNewManager ??= _scope.GetInstance<WhatsNewManager>();
        private RealtimeEventSync RealtimeEventSync => _realtimeEventSync ??= _scope.GetInstance<RealtimeEventSync>();
        private IPermissionValidator PermValidator => _permValidator ??= _scope.GetInstance<IPermissionValidator>();
        private ObservableProvider ObsProvider => _obsProvider ??= _scope.GetInstance<ObservableProvider>();
        private AdsLoader AdsLoader => _adsLoader ??= _scope.GetInstance<AdsLoader>();
        private SubscriptionService SubSrv => _subSrv ??= _scope.GetInstance<SubscriptionService>();
        private IQueryBus QueryBus => _queryBus ??= _scope.GetInstance<IQueryBus>();
        private IAppNotificationStore AppNotifyStore => _appNotifyStore ??= _scope.GetInstance<IAppNotificationStore>();

        /// <summary>
        /// Builds the screen in a fixed order: identity first, then observable subscriptions and
        /// receivers, then view and fragment lookups with their handlers, then the pager, and last
        /// the background startup task. The subscriptions exist before that task runs, so the
        /// notifications it causes, such as ProfilesLoadedObservable from LoadProfiles, reach them.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Marked foreground before anything below can show dialogs that check this flag.
            App.IsOnForeground = true;
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials is initialized with this activity before any of its APIs can be
            // used from here.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.main_screen);
            // Only the density is kept from the device metrics. It scales the action button
            // animation.
            var d = WhatsNewDialogFragment.GetDeviceMetrics(this);
            _displayMulti = d.Density;
            // The scope has to be set here, before the Identity read on the next line resolves the
            // first lazy service.
            _scope = App.ContainerScope;

            // Anonymous sessions have no account to restore, so only signed-in users go through
            // the restore below.
            var isAnonym = Identity.IsSignInAnonymous();
            // A signed-in user whose account is not loaded yet gets it restored from local storage
            // before anything else reads Identity.Account.
            if ((!isAnonym) && Identity.Account == null)
            {
                Identity.RestoreUserProfile();
                // The backing field is used here; it was filled by the Identity access just above.
                Analytics.TrackBackendEvent("auto_sign_in", _identity.Account?.Email ?? string.Empty);
            }

            // Subscribe to observer pattern events
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                AccountUnauthorizedObservable,
                object>(_ =>
                {
                    // The token refresh is forced only for a signed-in user with a real user id.
                    // Anonymous sessions are left alone.
                    if (!Identity.IsSignInAnonymous() && Identity.GetUserId() != 0)
                    {
                        // Passes isForce true. TryRefreshAccessToken signs the user out if the
                        // refresh reports failure, so an unauthorized response can end the
                        // session.
                        return TryRefreshAccessToken(true);
                    }

                    return Task.CompletedTask;
                });

            // The start of a sync only shows the toolbar progress bar. The sync-done handler hides
            // it again when the sync succeeds.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                EventSyncStartObservable,
                object>(async _ =>
                {
                    SetLoaderVisibility(true);
                });

            // The bool payload is the sync result: true for success, false for failure.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                EventSyncDoneObservable,
                bool>(async result =>
                {
                    // A successful sync marks remote data as initialized. A failed sync shows the
                    // error only if the cloud loader was showing, meaning the initial load was in
                    // progress.
                    if (result)
                    {
                        _remoteDataInit = true;
                        SetLoaderVisibility(false);
                        // With nothing selected yet, the synced data may hold the first profiles,
                        // so they are loaded.
                        if (Identity.SelectedProfile == null)
                        {
                            await LoadProfiles();
                        }
                        else
                        {
                            // With a profile already selected the UI is already populated, so only
                            // the cloud loader dialog needs closing.
                            HideCloudLoading();
                        }
                    }
                    else if (IsCloudSyncOn())
                    {
                        // Dismissing first makes IsCloudSyncOn false. Later failed syncs stay
                        // silent until ShowCloudLoading opens the loader again.
                        HideCloudLoading();
                        ShowSyncError();
                    }
                });

            ObsProvider.SubscribeOnObservable<
                MainActivity,
                WorkDaysSyncObservable,
                IEnumerable<WorkDay>>(wds =>
                {
                    var now = System.DateTimeOffset.Now;
                    var profId = Identity.SelectedProfile?.Id;
                    if (!profId.HasValue)
                    {
                        return Task.CompletedTask;
                    }

                    // Computed but not used further; the handler always completes without side
                    // effects.
                    bool hasWorkDaysForCurrentMonth = wds.Any(w => w is { } && w.ProfileId == profId && w.Month == now.Month && w.Year == now.Year);

                    return Task.CompletedTask;
                });

            // The int payload is ignored. Any work-day change refreshes the summary, and the table
            // too when it is on screen.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                WorkDaysChangedObservable,
                int>(_ =>
                {
                    var currScreen = ScreenManager.GetInstance().CurrentScreen;
                    // The records table is reloaded only while it is the current screen. The main
                    // screen summary is always refreshed.
                    if (currScreen == ScreenManager.RECORDS_SCREEN)
                    {
                        fTable.LoadTable();
                    }

                    RefreshMainScreen();
                    return Task.CompletedTask;
                });

            // Raised by LoadProfiles with the stored profiles. This handler turns a loaded list
            // into the live UI: it sets the selection, enables paging, rebuilds the profile menus,
            // shows the summary, restores a running counter and offers the what's-new prompt.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                ProfilesLoadedObservable,
                Profile[]>(async profiles =>
                {
                    // Any exception is tracked and logged, so a failure partway leaves the UI in
                    // whatever state it had reached.
                    try
                    {
                        // An empty or null list keeps the current profiles and UI untouched.
                        if (profiles is null || profiles.Length == 0)
                        {
                            return;
                        }

                        // Identity's list is replaced with a new list built from the array, so
                        // later edits to it do not change the payload.
                        Identity.Profiles = profiles.ToList();

                        // Falls back to the first profile when none is flagged selected.
                        var selProf = profiles.FirstOrDefault(p => p.IsSelected) ?? profiles.FirstOrDefault();
                        // The first setup selects its profile in memory only. With no stored
                        // selection it is selected in full, so the screens hear of it.
                        if (!profiles.Any(p => p.IsSelected))
                        {
                            Identity.SelectProfile(0);
                        }
                        // SelectProfile returns early when selProf's id already equals Identity's
                        // selection. In that case ProfileChangedObservable is not raised from
                        // here.
                        await SelectProfile(selProf);

                        // OnCreate disabled paging and the bottom navigation until profiles
                        // existed. Both are enabled again here.
                        SetScreensEnabled(true);
                        _isDrawerEnabled = true;
                        LoadProfileMenu();
                        ShowMainScreen();

                        // Resumes a counter whose start time survived in storage while the service
                        // flag is off (see TryRestoreCounting).
                        TryRestoreCounting();

                        // The what's-new check receives the platform name "android" and the
                        // device's ISO 639-2 language. Its callback may arrive off the UI thread,
                        // so showing the dialog is posted there and skipped while the app is in
                        // the background.
                        await WhatsNewManager.TryShowWhatsNew((url) =>
                        {
                            RunOnUiThread(() =>
                            {
                                if (App.IsOnForeground)
                                {
                                    WhatsNewDialogFragment.ShowDialog(SupportFragmentManager, url);
                                }
                            });
                        }, "android", Java.Util.Locale.Default.ISO3Language);
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackException(ex);
                        Android.Util.Log.Debug("InitProfiles", ex.Message);
                    }
                });

            // Reacts to a selected or edited profile. The payload is the profile that changed.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                ProfileChangedObservable,
                Profile>(async (profile) =>
                {
                    // The first profile ever selected takes the full path: select it, load the
                    // list, then show the main screen.
                    if (Identity.SelectedProfile == null)
                    {
                        await SelectProfile(profile);
                        await LoadProfiles();
                        ShowMainScreen();
                        return;
                    }

                    // The summary labels and numbers reload only while the summary is the current
                    // screen. The pager refreshes page 0 when the user arrives on it later.
                    if (ScreenManager.GetInstance().CurrentScreen == ScreenManager.MAIN_SCREEN)
                    {
                        LoadMainScreen();
                    }

                    RunOnUiThread(() =>
                    {
                        // The toolbar label changes only when the changed profile is the selected
                        // one.
                        if (profile?.Id == Identity.SelectedProfile?.Id)
                        {
                            bProfile.Text = profile.Name;
                        }

                        // Both drawers close after a profile change, so the user sees the updated
                        // screen.
                        HideMenus();
                        _mainDrawer.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
                    });

                    // Every profile change tries to apply planned dates for the current selection.
                    // UsePlannedDates limits this to once per day after a run that adds days.
                    await UsePlannedDates();
                });

            ObsProvider.SubscribeOnObservable<
                MainActivity,
                FinanceModelSyncObservable,
                FinanceModel>((finModel) =>
                {
                    // Only finance changes for the selected profile trigger a refresh.
                    if (finModel.ProfileId == Identity.SelectedProfile?.Id)
                    {
                        RefreshMainScreen();
                    }

                    return Task.CompletedTask;
                });

            ObsProvider.SubscribeOnObservable<
                MainActivity,
                ProfileSyncObservable,
                Profile>(async (profile) =>
                {
                    // A sync that stores a profile again gives it a new local id: it takes the
                    // old entry's place, and the selection follows it.
                    var index = Identity.Profiles.FindIndex(p => p.ProfileGuid == profile?.ProfileGuid && p.Id != profile.Id);
                    if (index >= 0)
                    {
                        // Checked before the list entry is replaced, because afterwards the list
                        // no longer holds the old id to compare with.
                        var wasSelected = Identity.Profiles[index].Id == Identity.SelectedProfile?.Id;
                        Identity.Profiles[index] = profile;
                        // SelectProfile compares ids, and the new id differs from the old selected
                        // one, so this is a full reselection: store writes, an Identity update and
                        // a ProfileChangedObservable notification.
                        if (wasSelected) await SelectProfile(profile);
                        LoadProfileMenu();
                    }

                    // A null profile signals a bulk change, so the whole list is reloaded.
                    if (profile == null)
                    {
                        await LoadProfiles();
                    }
                    else if (profile.ProfileGuid == Identity.SelectedProfile?.ProfileGuid)
                    {
                        RefreshMainScreen();
                    }
                });

            ObsProvider.SubscribeOnObservable<
                MainActivity,
                CountingStateChangedObservable,
                (long, long)>((data) =>
                {
                    // A positive first value starts counting from that time. Otherwise a positive
                    // second value is forwarded as an end time. Both zero does nothing.
                    if (data.Item1 > 0)
                    {
                        StartCountingService(startTime: data.Item1);
                    }
                    else if (data.Item2 > 0)
                    {
                        // StartCountingService treats any positive endTime as a stop. The value
                        // itself is not passed on to CounterService.
                        StartCountingService(endTime: data.Item2);
                    }

                    return Task.CompletedTask;
                });

            // The payload pairs a ScreenManager screen code with an optional parameter whose type
            // depends on the screen: RecordRow, Guid, DateTime or bool.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                ShowScreenObservable,
                (int, object)>(async (data) =>
                {
                    switch (data.Item1)
                    {
                        case ScreenManager.DAY_EDIT_SCREEN:
                            // The cast needs a RecordRow or null. Null opens a new day for today
                            // in ShowDayEditScreen, and any other type throws here.
                            await ShowDayEditScreen((RecordRow)data.Item2);
                            break;
                        case ScreenManager.GO_BACK:
                            RunOnUiThread(() => GoBack());
                            break;
                        case ScreenManager.PROJECTS_SCREEN:
                            // Data is loaded before the screen is shown, and the view change is
                            // posted to the UI thread because this handler may run off it.
                            await fProjects.LoadData();
                            RunOnUiThread(() => ShowSndScreen(data.Item1, true, data.Item2));
                            break;
                        case ScreenManager.PROJECT_DETAIL_SCREEN:
                            // A parameter that is not a Guid loads with Guid.Empty.
                            var id = data.Item2 is Guid ? (Guid)data.Item2 : Guid.Empty;
                            await fProjectDetail.LoadEntity(id);
                            RunOnUiThread(() => ShowSndScreen(data.Item1, true, data.Item2));
                            break;
                        case ScreenManager.OVERTIME_MNG_SCREEN:
                            // The parameter is the first day of the month whose overtime is managed.
                            var date = (DateTime)data.Item2;
                            RunOnUiThread(() => ShowOvertimeMngScreen(date.Year, date.Month));
                            break;
                        default:
                            // Any other screen code goes straight to ShowSndScreen with ads
                            // allowed, and the parameter is passed through unchanged.
                            RunOnUiThread(() => ShowSndScreen(data.Item1, true, data.Item2));
                            break;
                    }
                });

            // Every realtime event refreshes the summary, whatever its content or profile.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                OnRealtimeEventObservable,
                IEvent>(ev =>
                {
                    RefreshMainScreen();
                    return Task.CompletedTask;
                });
            // After a purchase, subscription info is reloaded and then applied from Identity's
            // subscription state. ApplySubscription hides ads when it reports a subscription.
            ObsProvider.SubscribeOnObservable<
                MainActivity,
                ItemPurchasedObservable,
                int>(async _ =>
                {
                    await SubSrv.LoadSubscriptionInfo(true);
                    await ApplySubscription(Identity.HasSubscription());
                });

            // The callback receives a loaded ad view and places it centred in the rlAds container
            // on the UI thread. ChangeAdsVisiblity controls whether that container is shown.
            AdsLoader.SetupCallbacks((adView) =>
            {
                RunOnUiThread(() =>
                {
                    var param = new RelativeLayout.LayoutParams(
                        ViewGroup.LayoutParams.WrapContent,
                        ViewGroup.LayoutParams.WrapContent);
                    param.AddRule(LayoutRules.CenterInParent);

                    // A view can have only one parent. The ad view is detached from its previous
                    // container before AddView, which would otherwise throw.
                    if (adView.Parent is RelativeLayout currParent)
                    {
                        currParent.RemoveView(adView);
                    }
                    FindViewById<RelativeLayout>(Resource.Id.rlAds).AddView(adView, param);
                });
            });

            // Subscription changes go straight to ApplySubscription with the bool payload as the
            // subscription state.
            ObsProvider.SubscribeOnObservable<MainActivity, SubscriptionObservable, bool>(ApplySubscription);
            // Any notification id triggers a full reload, which recomputes the unread badge from
            // the newest id.
            ObsProvider.SubscribeOnObservable<MainActivity, AppNotificationObservable, Guid>((notificationId) =>
            {
                return ReloadNotifications();
            });

            _countingReceiver = new CounterReceiver(this);
            // Both receivers are unregistered in OnDestroy. Registering here without that would
            // leak them.
            RegisterReceiver(_countingReceiver, new IntentFilter("com.lornevex.workingtimer.counter"));
            _networkReceiver = new NetworkChangeReceiver();
            var networkChangeIntentFilter = new IntentFilter();
            // Only the Wi-Fi state-change action is in the filter, so other connectivity
            // broadcasts never reach this receiver.
            networkChangeIntentFilter.AddAction("android.net.wifi.STATE_CHANGE");
            RegisterReceiver(_networkReceiver, networkChangeIntentFilter);
            // Unsynced events load on a pool thread and nothing awaits the task, so its exceptions
            // are not observed here.
            _ = Task.Run(async () => await UnsyncedEventsManager.LoadUnsyncedEvents());

            _now = DateTimeOffset.Now;
            sMain = FindViewById(Resource.Id.sMain);
            sSnd = FindViewById(Resource.Id.sSnd);
            sInputs = FindViewById(Resource.Id.sInputs);
            // iAbout lives inside sSnd, so it is looked up from that container rather than the
            // whole activity.
            iAbout = sSnd.FindViewById(Resource.Id.iAbout);

            // Each cast throws if a layout id maps to a fragment of another type. All fragments
            // are looked up before any handler below can use them.
            var lfm = SupportFragmentManager;
            fProfile = (ProfileFragment)lfm.FindFragmentById(Resource.Id.fProfile);
            fSettings = (SettingsFragment)lfm.FindFragmentById(Resource.Id.fSettings);
            fTable = (TableFragment)lfm.FindFragmentById(Resource.Id.fTable);
            fYear = (YearFragment)lfm.FindFragmentById(Resource.Id.fYear);
            fDayEdit = (DayEditFragment)lfm.FindFragmentById(Resource.Id.fDayEdit);
            fNoteEdit = (NoteFragment)lfm.FindFragmentById(Resource.Id.fNoteEdit);
            fShop = (ShopFragment)lfm.FindFragmentById(Resource.Id.fShop);
            fOvertimeMng = (OvertimeManagementFragment)lfm.FindFragmentById(Resource.Id.fOt);
            fFeedback = (FeedbackFragment)lfm.FindFragmentById(Resource.Id.fFeedback);
            fWhatsNew = (WhatsNewFragment)lfm.FindFragmentById(Resource.Id.fWhatsNew);
            fFaq = (FaqFragment)lfm.FindFragmentById(Resource.Id.fFaq);
            fProjects = (ProjectsFragment)lfm.FindFragmentById(Resource.Id.fProjects);
            fProjectDetail = (ProjectDetailFragment)lfm.FindFragmentById(Resource.Id.fProject);
            fCompany = (CompanyFragment)lfm.FindFragmentById(Resource.Id.fCompany);
            fNotifications = (NotificationsFragment)lfm.FindFragmentById(Resource.Id.fNotifications);
            fProfilePicker = (PickProfileForCompanyFragment)lfm.FindFragmentById(Resource.Id.fpfProfilePicker);
            fAccountDetail = (AccountDetailFragment)lfm.FindFragmentById(Resource.Id.fAccountDetail);

            llProfileMenu = FindViewById<LinearLayout>(Resource.Id.llProfileMenu);
            bProfile = FindViewById<Button>(Resource.Id.bProfile);
            tvMonth = sMain.FindViewById<TextView>(Resource.Id.tvMonth);
            tvYear = sMain.FindViewById<TextView>(Resource.Id.tvYear);

            _bnvNavigation = FindViewById<BottomNavigationView>(Resource.Id.bnvNavigation);

            // Each tab only moves the pager. The pager's own listeners then set the current screen
            // and refresh the page. Home also calls ShowMainScreen, which closes any open
            // secondary screen first.
            _bnvNavigation.NavigationItemSelected += (o, a) =>
            {
                switch (a.Item.ItemId)
                {
                    case Resource.Id.menuNavigationHome:
                        ShowMainScreen();
                        mainScreens.SetCurrentItem(0, true);
                        break;
                    case Resource.Id.menuNavigationRecords:
                        mainScreens.SetCurrentItem(1, true);
                        break;
                    case Resource.Id.menuNavigationYear:
                        mainScreens.SetCurrentItem(2, true);
                        break;
                }
            };

            _mainDrawer = FindViewById<DrawerLayout>(Resource.Id.dlMain);
            _lvMenuRight = _mainDrawer.FindViewById<ListView>(Resource.Id.lvMenuRight);
            _ibAddProfile = FindViewById<ImageButton>(Resource.Id.ibAddProfile);
            // The add button opens the profile screen for a new profile with a back button.
            // ShowCreateProfileScreen enforces the profile limit.
            _ibAddProfile.Click += (_, _) => ShowCreateProfileScreen(null, true);

            _vNotificationBadge = FindViewById<View>(Resource.Id.vNotificationBadge);
            _vNotificationContainer = FindViewById<View>(Resource.Id.vNotificationContainer);

            bCountingOnOff = sMain.FindViewById(Resource.Id.bCountingOnOff);
            _tvCountingTitle = sMain.FindViewById<TextView>(Resource.Id.tvCountingTitle);
            sPause = sMain.FindViewById<Switch>(Resource.Id.sPause);
            _bPause = sMain.FindViewById(Resource.Id.bPause);
            _tvPauseCounter = sMain.FindViewById<TextView>(Resource.Id.tvPauseCounter);
            _tvPauseTitle = sMain.FindViewById<TextView>(Resource.Id.tvPauseTitle);

            var ibCounterSettings = sMain.FindViewById<ImageButton>(Resource.Id.ibCounterSettings);
            // Counter options are edited in a dialog that writes to the preference store.
            ibCounterSettings.Click += (_, _) => CounterSettingsDialog.ShowDialog(SupportFragmentManager, Preferences);

            ibMainHours = sMain.FindViewById<ImageButton>(Resource.Id.ibHours);
            ibMainOt = sMain.FindViewById<ImageButton>(Resource.Id.ibOt);
            ibMainMoney = sMain.FindViewById<ImageButton>(Resource.Id.ibMoney);

            tvCounter = sMain.FindViewById<TextView>(Resource.Id.tvCounter);
            _tvPause = sMain.FindViewById<TextView>(Resource.Id.tvPause);
            tvOverTime = sMain.FindViewById<TextView>(Resource.Id.tvOverTime);
            tvWorkedHours = sMain.FindViewById<TextView>(Resource.Id.tvWorkedHours);
            svInputs = FindViewById<ScrollView>(Resource.Id.svInputs);
            ibCashEye = sMain.FindViewById<ImageButton>(Resource.Id.ibCashEye);
            vVacation = sMain.FindViewById(Resource.Id.vVacation);
            vMoney = sMain.FindViewById(Resource.Id.vMoney);
            tvMainVacation = sMain.FindViewById<TextView>(Resource.Id.tvMainVacation);
            _cvMoney = sMain.FindViewById(Resource.Id.cvMoney);
            _cvOvertime = sMain.FindViewById(Resource.Id.cvOvertime);
            _tvMoney = sMain.FindViewById<TextView>(Resource.Id.tvMoney);

            // Typefaces are set in code: Roboto regular for the year and profile label, Roboto
            // bold for the month, overtime, hours and vacation values.
            ViewUtils.SetTypeface(this, tvYear, ViewUtils.RobotoRegular);
            ViewUtils.SetTypeface(this, bProfile, ViewUtils.RobotoRegular);
            ViewUtils.SetTypeface(this, tvMonth, ViewUtils.RobotoBold);
            ViewUtils.SetTypeface(this, tvOverTime, ViewUtils.RobotoBold);
            ViewUtils.SetTypeface(this, tvWorkedHours, ViewUtils.RobotoBold);
            ViewUtils.SetTypeface(this, tvMainVacation, ViewUtils.RobotoBold);

            ibBack = FindViewById<ImageButton>(Resource.Id.ibBack);
            ibMenuLeft = FindViewById<ImageButton>(Resource.Id.ibMenuLeft);

            pbLoader = FindViewById<ProgressBar>(Resource.Id.pbLoader);

            _ibProfiles = FindViewById<ImageButton>(Resource.Id.ibProfiles);
            _ibNotifications = FindViewById<ImageButton>(Resource.Id.ibNotifications);
            _ibNotifications.Click += async (_, _) =>
            {
                await ObsProvider.ShowScreen(ScreenManager.NOTIFICATIONS_SCREEN, 0);
            };

            // Taps on the overlay, its content and the actions list all call ShowMainActions. That
            // call hides the open menu, so a tap anywhere on it closes it.
            _vMainActionsMenu = FindViewById<View>(Resource.Id.vMainActionsMenu);
            _vMainActionsMenu.Click += (a, s) => ShowMainActions();
            _vMainActionsMenu.FindViewById(Resource.Id.vMainActionsMenuCntnt).Click += (a, s) => ShowMainActions();
            _vMainActionsMenu.FindViewById(Resource.Id.llMainActions).Click += (a, s) => ShowMainActions();

            _vMainActionRecord = FindViewById<View>(Resource.Id.vMainActionRecord);
            // Adds a new record row to the table fragment.
            _vMainActionRecord.Click += async (a, s) => await fTable.AddNewLine();

            _vMainActionNote = FindViewById<View>(Resource.Id.vMainActionNote);
            // Opens a new note for today. After the note is saved or deleted, the table is
            // reloaded with true.
            _vMainActionNote.Click += (a, s) => ShowNoteEditScreen(null, _ =>
            {
                fTable.LoadTable(true);
            });

            _vMainActionWorkReport = FindViewById<View>(Resource.Id.vMainActionWorkReport);
            _vMainActionWorkReport.Click += (a, s) =>
            {
                // This action and the ones below first force the menu closed, then open their
                // dialog or screen.
                ShowMainActions(true);
                ShowOnExportDialog();
            };

            _vMainActionBulkInsert = FindViewById<View>(Resource.Id.vMainActionBulkInsert);
            _vMainActionBulkInsert.Click += async (a, s) =>
            {
                ShowMainActions(true);
                // Bulk insert targets the year and month currently selected in the records table,
                // not today's month.
                await ShowBulkInsertScreen(fTable.SelectedYear, fTable.SelectedMonth);
            };

            _vMainActionBreak = FindViewById<View>(Resource.Id.vMainActionBreak);
            _vMainActionBreak.Click += (a, s) =>
            {
                ShowMainActions(true);
                var now = System.DateTime.Now;
                // The break dialog opens for today's date.
                AddBreakDialog.ShowDialog(SupportFragmentManager, now.Year, now.Month, now.Day, (isOk) =>
                {
                    // The confirmation and table reload happen only when the dialog reports
                    // success while the records page is showing.
                    if (isOk && mainScreens.CurrentItem == 1)
                    {
                        SpecterDialog.ShowDialog(this, Resource.String.break_added);
                        fTable.LoadTable();
                    }
                });
            };

            _vMainActionTransferOvertime = FindViewById<View>(Resource.Id.vMainActionTransferOvertime);
            _vMainActionTransferOvertime.Click += (a, s) =>
            {
                ShowMainActions(true);
                // Overtime management opens for the table's selected year and month.
                ShowOvertimeMngScreen(fTable.SelectedYear, fTable.SelectedMonth);
            };

            _fabActions = FindViewById<FloatingActionButton>(Resource.Id.fabActions);
            _fabActions.Click += (a, s) => ShowMainActions();

            // The toolbar progress bar starts hidden until a sync starts.
            SetLoaderVisibility(false);

            // The counting button calls StartCountingService with no times. It starts counting
            // with a start time of 0, or stops counting when it is already on.
            bCountingOnOff.Click += (s, a) => StartCountingService();
            // The pause button acts only while counting is on. The switch below always calls
            // PauseCounting, and the pause row does so only while the switch is enabled, which
            // OnCountingChange ties to counting being on.
            _bPause.Click += (_, __) =>
            {
                if (_isCountingOn)
                {
                    PauseCounting();
                }
            };
            sPause.Click += (_, _) => PauseCounting();
            sMain.FindViewById(Resource.Id.llPause).Click += (_, __) =>
            {
                if (sPause.Enabled)
                {
                    PauseCounting();
                }
            };

            // The handler ignores the event type and returns true, so every touch the listener
            // passes on opens the selected profile for editing and is consumed.
            bProfile.SetOnTouchListener(new TouchListener(
                (v, e) =>
                {
                    ShowCreateProfileScreen(Identity.SelectedProfile, true);
                    return true;
                }));

            // The info icons show explanation dialogs for hours worked and overtime.
            ibMainHours.Click += (o, a) => SpecterDialog.ShowDialog(this, Resource.String.hours_worked_this_month);
            ibMainOt.Click += (o, a) => SpecterDialog.ShowDialog(this, Resource.String.overtime);

            ibBack.Click += (o, a) => GoBack();
            // The two drawers are exclusive. Tapping a drawer's button while that drawer is open
            // closes it. Otherwise the other drawer closes first and this one opens. The profiles
            // button below mirrors this for the right drawer.
            ibMenuLeft.Click += (sender, ea) =>
            {
                if (_mainDrawer.IsDrawerOpen((int)GravityFlags.Left))
                {
                    _mainDrawer.CloseDrawer((int)GravityFlags.Left);
                    return;
                }

                if (_mainDrawer.IsDrawerOpen((int)GravityFlags.Right))
                {
                    _mainDrawer.CloseDrawer((int)GravityFlags.Right);
                }

                _mainDrawer.OpenDrawer((int)GravityFlags.Left);
            };
            _ibProfiles.Click += (sender, ea) =>
            {
                if (_mainDrawer.IsDrawerOpen((int)GravityFlags.Right))
                {
                    _mainDrawer.CloseDrawer((int)GravityFlags.Right);
                    return;
                }

                if (_mainDrawer.IsDrawerOpen((int)GravityFlags.Left))
                {
                    _mainDrawer.CloseDrawer((int)GravityFlags.Left);
                }

                _mainDrawer.OpenDrawer((int)GravityFlags.Right);
            };

            ibCashEye.Click += (o, a) =>
            {
                isCashVisible = !isCashVisible;
                ibCashEye.SetImageResource(isCashVisible ? Resource.Drawable.ic_eye_on : Resource.Drawable.ic_eye_off_1);
                RefreshMainScreen();
            };

            // Page titles are supplied in the same order as the pages: summary, records, year.
            var adapter = new SpecterPagerAdapter();
            mainScreens = FindViewById<SpecterViewPager>(Resource.Id.svpScreens);
            adapter.AddView(sMain, mainScreens);
            adapter.AddView(fTable.View, mainScreens);
            adapter.AddView(fYear.View, mainScreens);
            adapter.SetTitles(GetPageTitles());
            mainScreens.Adapter = adapter;
            mainScreens.CurrentItem = 0;
            // Swiping and the bottom navigation stay off until profiles load.
            // ProfilesLoadedObservable turns them back on.
            SetScreensEnabled(false);

            mainScreens.PageScrolled += async (s, e) =>
            {
                // PageScrolled fires continuously while dragging. A zero offset means the pager
                // has settled on a page, so the work below runs once per arrival.
                if (e.PositionOffset != 0)
                {
                    return;
                }

                var scrMan = ScreenManager.GetInstance();
                switch (e.Position)
                {
                    case 0:
                        // The summary and year pages hide the action button. On the records page,
                        // RefreshTableScreen decides from the table's state.
                        ShowMainActionButton(false);
                        scrMan.SetCurrentScreen(ScreenManager.MAIN_SCREEN);
                        RefreshMainScreen();
                        break;
                    case 1:
                        scrMan.SetCurrentScreen(ScreenManager.RECORDS_SCREEN);
                        RefreshTableScreen();
                        break;
                    case 2:
                        ShowMainActionButton(false);
                        scrMan.SetCurrentScreen(ScreenManager.YEAR_SCREEN);
                        // The event handler is async void, so an exception from the year refresh
                        // is not caught by this handler.
                        await fYear.Refresh();
                        break;
                }
            };

            // Keeps the bottom navigation check mark in step with swiping.
            mainScreens.AddOnPageChangeListener(new MainMenuOnPageChangeListener(pos =>
            {
                // Before any page change no item has been remembered, so the default checked item
                // 0 is cleared instead.
                if (_prevMenuItem != null)
                {
                    _prevMenuItem.SetChecked(false);
                }
                else
                {
                    _bnvNavigation.Menu.GetItem(0).SetChecked(false);
                }

                _bnvNavigation.Menu.GetItem(pos).SetChecked(true);
                _prevMenuItem = _bnvNavigation.Menu.GetItem(pos);
            }));

            // The secondary area starts hidden, so the pager shows first.
            sSnd.Visibility = ViewStates.Gone;
            SetUpLeftMenu();

            // Order matters. The token is refreshed before profiles are loaded, and the cloud
            // event loop and realtime queue start only for signed-in users.
            _ = Task.Run(async () =>
            {
                try
                {
                    // A non-forced refresh. When the refresh reports failure the user is signed
                    // out before profiles are loaded.
                    await TryRefreshAccessToken(false);
                    await LoadProfiles();
                    if (!Identity.IsSignInAnonymous())
                    {
                        // Both the cloud event loop and the realtime queue use the app-wide
                        // cancellation token, so cancelling it stops them.
                        await CloudManager.StartEventSyncLoop(App.CancellationTokenSource.Token);
                        await RealtimeEventSync.InitServiceBusQueue(App.CancellationTokenSource.Token);
                    }
                }
                catch (Exception ex)
                {
                    Analytics.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// Decides the subscription from preferences alone: a stored product id and a validity time
        /// that has not passed. Example: with now at T milliseconds, a stored validity of T + 1 and
        /// a non-empty product id gives true. A validity of T - 1, or an empty product id, gives
        /// false.
        /// </summary>
        private bool HasSubscriptionLocal()
        {
            var hasSub = !string.IsNullOrEmpty(Preferences.GetValue("subscription-product-id", string.Empty));
            var validTo = Preferences.GetValue("subscription-api-valid", 0L);
            // The stored validity is a Unix time in milliseconds. A missing value reads as 0 and
            // so always counts as expired.
            var isValidNow = validTo >= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            hasSub = hasSub && isValidNow;
            // Identity's subscription flag is overwritten from the local preferences on every
            // call, as 1 or 0.
            Identity.SetSubscription(hasSub ? 1 : 0);
            return hasSub;
        }

        /// <summary>
        /// Called on every OnStart, on purchases and on subscription changes. Ads are shown for
        /// non-subscribers and hidden for subscribers, and AdsLoader.Init runs with false on every
        /// call.
        /// </summary>
        private async Task ApplySubscription(bool hasSub)
        {
            AdsLoader.Init(this, false);
            ChangeAdsVisiblity(!hasSub);
            // The realtime queue is started only for signed-in subscribers.
            if (hasSub && !Identity.IsSignInAnonymous())
            {
                await RealtimeEventSync.InitServiceBusQueue(App.CancellationTokenSource.Token);
            }

            return;
        }

        /// <summary>
        /// Refreshes the access token for signed-in users who are online. On success the user info
        /// is reloaded, and a false result signs the user out.
        /// </summary>
        private async Task TryRefreshAccessToken(bool isForce)
        {
            // Anonymous sessions and offline devices skip the refresh entirely, so no sign-out
            // happens while offline.
            if (Identity.IsSignInAnonymous() ||
                !(await ConnectionValidator.IsConnected(this)))
            {
                return;
            }

            try
            {
                var refRes = await IdentityService.TryRefreshToken(isForce);
                // A failed refresh (false, not an exception) signs the user out. Exceptions are
                // only tracked.
                if (refRes)
                {
                    await IdentityService.LoadUserInfo();
                    return;
                }

                await SignOut();
            }
            catch (Exception ex)
            {
                Analytics.TrackException(ex);
            }
        }

        /// <summary>
        /// Builds the left drawer's fixed items and its header. The adapter reports a tapped
        /// position, which indexes menuItems, so the list order is the menu order.
        /// </summary>
        private void SetUpLeftMenu()
        {
            var menuItems = new List<MenuLeftItem>
            {
                new MenuLeftItem(Resource.Drawable.ic_email, Resource.String.personalization, () =>
                {
                    // On the profile screen, choosing personalization only closes the drawer. With
                    // no selected profile, nothing happens.
                    if (ScreenManager.GetInstance().CurrentScreen == ScreenManager.PROFILE_SCREEN)
                    {
                        _mainDrawer.CloseDrawer((int)GravityFlags.Left);
                    }
                    else if (Identity.SelectedProfile is not null)
                    {
                        ShowCreateProfileScreen(Identity.SelectedProfile, true);
                    }
                }),
                new MenuLeftItem(Resource.Drawable.ic_gear, Resource.String.general_settings, ShowSettingsScreen),
                new MenuLeftItem(Resource.Drawable.ic_box, Resource.String.projects, () => ObsProvider.ShowScreen(ScreenManager.PROJECTS_SCREEN, 0)),
                new MenuLeftItem(Resource.Drawable.ic_coins, Resource.String.prices, async () => await ShowShopScreen()),
                new MenuLeftItem(Resource.Drawable.ic_star, Resource.String.rate_app, ShowRateApp),
                new MenuLeftItem(Resource.Drawable.ic_new, Resource.String.whats_new, ShowWhatsNew),
                new MenuLeftItem(Resource.Drawable.ic_bug, Resource.String.send_report, SendReport),
                new MenuLeftItem(Resource.Drawable.ic_thumbsup, Resource.String.feedback, SendIdeas),
                new MenuLeftItem(Resource.Drawable.ic_about, Resource.String.about, ShowAboutScreen)
            };
            var lvMenu = _mainDrawer.FindViewById<ListView>(Resource.Id.lvMenuLeft);
            // The adapter reports the tapped position, which indexes menuItems to run that item's
            // Click.
            lvMenu.Adapter = new MenuLeftAdapter(this, menuItems, (i) => menuItems[i].Click());

            var tvUserName = FindViewById<TextView>(Resource.Id.tvUserName);
            var tvAccountType = FindViewById<TextView>(Resource.Id.tvAccountType);

            // Anonymous users see a generic greeting with an empty account line.
            if (Identity.IsSignInAnonymous())
            {
                tvUserName.SetText(Resource.String.our_friend);
                tvAccountType.Text = string.Empty;
            }
            else
            {
                tvUserName.Text = Identity.Account?.GetName() ?? string.Empty;
                // The account line names the sign-in provider only for external sign-ins.
                tvAccountType.Text = Identity.IsSignInAsExternal() ? Identity.GetUserSignInProvider() : string.Empty;
            }

            // The header opens the company screen through ObsProvider. Account info opens the
            // account detail screen directly.
            FindViewById(Resource.Id.v_open_settings).Click += async (o, a) =>
            {
                await ObsProvider.ShowScreen(ScreenManager.COMPANY_SCREEN, 0);
            };
            FindViewById(Resource.Id.v_acc_info).Click += (o, a) => ShowSndScreen(ScreenManager.ACCOUNT_DETAIL_SCREEN);
        }

        /// <summary>
        /// Exporting is allowed for subscribers or when WorkReportManager.CanExport agrees.
        /// Otherwise, and only in the foreground, the limit dialog opens. Its callback calls this
        /// method again, so the check runs anew after the user acts on that dialog.
        /// </summary>
        private void ShowOnExportDialog()
        {
            var canExport = Identity.HasSubscription() || WorkReportManager.CanExport();
            if (!canExport)
            {
                if (App.IsOnForeground)
                {
                    var fr = new WorkReportLimitDialogFragment(() =>
                    {
                        ShowOnExportDialog();
                        return Task.CompletedTask;
                    });
                    fr.Show(SupportFragmentManager, "WorkReportLimitDialogFragment");

                }
                return;
            }

            // The report covers the year and month selected in the records table. After a
            // successful export the rate-app dialog may be offered.
            var dialog = new WorkReportDialogFragment(
                identity: Identity,
                prefStore: _scope.GetInstance<IPreferenceStore>(),
                manager: WorkReportManager,
                year: fTable.SelectedYear,
                month: fTable.SelectedMonth,
                onSuccess: () => RateAppDialogFragment.TryShowRateDialog(SupportFragmentManager, Preferences)
            );
            dialog.Show(SupportFragmentManager, "WorkReportDialogFragment");
        }

        /// <summary>
        /// Toggles the floating actions menu, or forces it closed. Example: with the menu Gone and
        /// forceHide false, vis is Visible and isChanging is true, so the button rotates to 135
        /// degrees and shifts 60 * density on Y. The next call hides the menu and animates the
        /// button back to 0 rotation and 0 shift.
        /// </summary>
        private void ShowMainActions(bool forceHide = false)
        {
            var profile = Identity.SelectedProfile;
            // The menu toggles: it hides if currently visible or if forceHide is set, otherwise it
            // shows.
            var hideMenu = _vMainActionsMenu.Visibility == ViewStates.Visible || forceHide;
            var vis = hideMenu ? ViewStates.Gone : ViewStates.Visible;
            // The button is animated only on a real visibility change, so a forced hide of an
            // already hidden menu does not spin it.
            var isChanging = _vMainActionsMenu.Visibility != vis;
            // Visibility is computed before posting to the UI thread, so the decision uses the
            // state at call time.
            RunOnUiThread(() =>
            {
                // Breaks are not offered for project profiles.
                _vMainActionBreak.Visibility = profile?.IsProject ?? false ? ViewStates.Gone : ViewStates.Visible;
                _vMainActionsMenu.Visibility = vis;
                if (isChanging)
                {
                    _fabActions.Animate()
                        .Rotation(!hideMenu ? 135 : 0)
                        .TranslationY(hideMenu ? 0 : 60 * _displayMulti)
                        .WithLayer()
                        .SetDuration(300)
                        .SetInterpolator(new Android.Views.Animations.OvershootInterpolator())
                        .Start();
                }

                if (!hideMenu)
                {
                    // Transferring overtime is offered only for month-based work periods. With no
                    // selected profile it is shown.
                    _vMainActionTransferOvertime.Visibility = profile?.IsMonthWorkPeriod() ?? true ? ViewStates.Visible : ViewStates.Gone;
                }
            });
        }

        /// <summary>
        /// Shows or hides the floating button. The null check covers calls made before OnCreate has
        /// found the button. Hiding the button also force-closes the actions menu.
        /// </summary>
        public void ShowMainActionButton(bool show)
        {
            if (_fabActions is null)
            {
                return;
            }

            var newVis = show ? ViewStates.Visible : ViewStates.Gone;
            RunOnUiThread(() =>
            {
                _fabActions.Visibility = newVis;
            });
            if (!show)
            {
                ShowMainActions(true);
            }
        }

        private async Task SignOut()
        {
            // IdentityService.SignOut returns an error message. Null or empty means success.
            var errorMessage = await IdentityService.SignOut();
            var isSuccessful = string.IsNullOrEmpty(errorMessage);
            if (isSuccessful)
            {
                // Subscription info is cleared only when sign-out succeeded.
                SubSrv.ClearSubscriptionInfo(true);
            }


            // On success the login screen replaces this activity. On failure the returned message
            // is shown as a dialog.
            RunOnUiThread(() =>
            {
                if (isSuccessful)
                {
                    StartLoginActivity();
                }
                else
                {
                    SpecterDialog.ShowDialog(this, errorMessage);
                }
            });
        }

        /// <summary>
        /// isSignUp adds a boolean "signup" extra set to true, for the login activity to read.
        /// </summary>
        private void StartLoginActivity(bool isSignUp = false)
        {
            var intent = new Intent(this, typeof(LoginActivity));
            if (isSignUp)
            {
                var bundle = new Bundle();
                bundle.PutBoolean("signup", true);
                intent.PutExtras(bundle);
            }

            StartActivity(intent);
            // The activity finishes so that back from the login screen does not return here.
            Finish();
        }

        /// <summary>
        /// Rebuilds both profile lists from Identity.Profiles: toolbar buttons in list order and
        /// drawer entries sorted by name. The drawer items are built on the calling thread, and
        /// only the view changes are posted to the UI thread.
        /// </summary>
        private void LoadProfileMenu()
        {
            RunOnUiThread(() =>
            {
                llProfileMenu.RemoveAllViews();
                foreach (var prf in Identity.Profiles)
                {
                    AddProfileToMenu(prf);
                }

                // With no profiles the right-side toolbar buttons are hidden.
                HideRightToolbarButtons(!Identity.HasAnyProfiles);
            });

            var profileItems = new List<ProfileListItem>();
            if (Identity.HasAnyProfiles)
            {
                // Drawer entries are sorted by name, unlike the toolbar buttons above, which
                // follow Identity.Profiles order.
                profileItems = Identity.Profiles
                    .Select(p => new ProfileListItem()
                    {
                        Id = p.Id,
                        Name = p.Name,
                        CompanyName = p.CompanyName
                    })
                    .OrderBy(p => p.Name)
                    .ToList();
            }

            RunOnUiThread(() =>
            {
                // The adapter is created once and then refilled, so the list keeps its adapter
                // instance.
                if (_profilesAdapter is null)
                {
                    _profilesAdapter = new MenuRightAdapter(this, profileItems);
                }
                else
                {
                    _profilesAdapter.SetItems(profileItems);
                }

                _lvMenuRight.Adapter = _profilesAdapter;
            });
        }

        /// <summary>
        /// Page titles for the pager, in page order.
        /// </summary>
        private List<string> GetPageTitles()
        {
            var pageTitles = new List<string>();
            pageTitles.Add(Resources.GetString(Resource.String.filter_day));
            pageTitles.Add(Resources.GetString(Resource.String.filter_month));
            pageTitles.Add(Resources.GetString(Resource.String.filter_year));
            return pageTitles;
        }

        /// <summary>
        /// Asks whether to replace existing data. Yes runs RestoreCSV with deleteOld true, No with
        /// deleteOld false, and both go on to restore.
        /// </summary>
        public void RestoreData(bool isAutomatic = false)
        {
            // Dialogs are built only while the activity is in the foreground.
            if (!App.IsOnForeground)
            {
                return;
            }

            var alert = new AlertDialog.Builder(this);
            alert.SetTitle(Resource.String.msg_backup_restore);
            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            alert.SetMessage(Resource.String.msg_confirm_restore);
            alert.SetPositiveButton(Resource.String.action_yes, async (a, b) =>
            {
                await RestoreCSV(true, isAutomatic);
            });
            alert.SetNegativeButton(Resource.String.action_no, async (a, b) =>
            {
                await RestoreCSV(false, isAutomatic);
            });
            alert.Show();
        }

        /// <summary>
        /// Imports a backup through DataManager.Import and reports the outcome. The loader dialog
        /// cannot be cancelled by the user, and the finally block dismisses it on every path.
        /// </summary>
        private async Task RestoreCSV(bool deleteOld, bool isAutomatic = false)
        {
            if (!PermValidator.CanAccessFileStorage())
            {
                // Without storage access the restore is parked and replayed from
                // OnRequestPermissionsResult. Only one action is kept, so a later request replaces
                // an earlier one.
                _onPermissionGrantedAction = () => RestoreCSV(deleteOld, isAutomatic);
                return;
            }

            if (!App.IsOnForeground)
            {
                return;
            }

            var loaderDialog = new LoaderDialog(this);
            loaderDialog.SetCancelable(false);
            loaderDialog.SetCanceledOnTouchOutside(false);
            RunOnUiThread(() => loaderDialog.Show());
            try
            {
                // Starts as an error so an exception thrown by Import is reported as a restore
                // error. A missing backup file is reported as missing storage permission.
                var importStatus = DataManager.IMPORT_STATUS_ERROR;
                try
                {
                    importStatus = await DataManager.Import(deleteOld, isAutomatic);
                }
                catch (Exception ex)
                {
                    Analytics.TrackException(ex);
                }

                switch (importStatus)
                {
                    case DataManager.IMPORT_STATUS_ERROR:
                        RunOnUiThread(() =>
                        {
                            loaderDialog.Dismiss();
                            SpecterDialog.ShowDialog(this, Resource.String.msg_restore_error);
                        });
                        break;
                    case DataManager.IMPORT_STATUS_ERROR_FILE:
                        RunOnUiThread(() =>
                        {
                            loaderDialog.Dismiss();
                            SpecterDialog.ShowDialog(this, Resource.String.msg_no_storage_permission);
                        });
                        break;
                    default:
                        // Any other status counts as success. Profiles reload, so the restored
                        // data shows.
                        await LoadProfiles();
                        RunOnUiThread(() => SpecterDialog.ShowDialog(this, Resource.String.msg_success_restore));
                        break;
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException(ex);
                RunOnUiThread(() => SpecterDialog.ShowDialog(this, Resource.String.msg_restore_error));
            }
            finally
            {
                try
                {
                    // The activity may already be gone when this runs, so a failing dismiss is
                    // swallowed.
                    RunOnUiThread(() => loaderDialog.Dismiss());
                }
                catch { }
            }
        }

        /// <summary>
        /// Exports data as JSON. On success it notifies OnBackupObservable and records the backup
        /// time. Without storage access the same call, with the same isAutomatic, is parked for
        /// replay after permission is granted.
        /// </summary>
        public async Task BackupData(bool isAutomatic = false)
        {
            // An automatic backup is skipped when there are no profiles to back up.
            if (isAutomatic && !(await ProfileStore.AnyProfiles()))
            {
                return;
            }

            if (!PermValidator.CanAccessFileStorage())
            {
                _onPermissionGrantedAction = () => BackupData(isAutomatic);
                return;
            }


            SetLoaderVisibility(true);
            var exportStatus = await DataManager.ExportJSON(isAutomatic);
            // The automatic variant fails silently.
            if (exportStatus == DataManager.EXPORT_STATUS_ERROR)
            {
                if (!isAutomatic)
                {
                    SpecterDialog.ShowDialog(this, Resource.String.msg_backup_error);
                }

                SetLoaderVisibility(false);
                return;
            }

            if (!isAutomatic)
            {
                SpecterDialog.ShowDialog(this, Resource.String.msg_success_backup);
            }

            // Backup observers are notified only after a successful export.
            await App.ContainerScope.GetInstance<OnBackupObservable>().Notify(0, false);

            SetLoaderVisibility(false);
            // The backup time is stored only when the export did not report an error.
            BackupUtils.SetBackupTime(this, isAutomatic);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_home, menu);
            return true;
        }

        /// <summary>
        /// Every selection is tracked with its title before dispatch. Backup runs on a pool thread
        /// that nothing awaits, so its exceptions are caught and tracked inside that task.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Analytics.TrackUXEvent("menu_click", item.TitleFormatted.ToString());
            switch (item.ItemId)
            {
                case Resource.Id.action_create_profile:
                    ShowCreateProfileScreen(Identity.SelectedProfile, true);
                    return true;
                case Resource.Id.action_restore:
                    RestoreData();
                    return true;
                case Resource.Id.action_backup:
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await BackupData();
                        }
                        catch (Exception ex)
                        {
                            Analytics.TrackException(ex);
                        }
                    });
                    return true;
                case Resource.Id.action_send_report:
                    SendReport();
                    return true;
                case Resource.Id.menu_rate_app:
                    ShowRateApp();
                    return true;
                case Resource.Id.action_info:
                    ShowAboutScreen();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Returns the app-wide scope, the same one OnCreate assigns to _scope.
        /// </summary>
        public IServiceScope GetContainerScope()
        {
            return App.ContainerScope;
        }

        /// <summary>
        /// Refreshes subscription info, applies the locally stored subscription state, hooks the
        /// drawer guard, sets the Crashlytics user id and reloads the notification badge. OnStart
        /// is async void, so it returns to the framework at the first await, before these steps
        /// finish.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            await SubSrv.LoadSubscriptionInfo(true);
            await SubSrv.CheckSubscription();
            await ApplySubscription(HasSubscriptionLocal());

            InputUtils.HideKeyboard(this, true);
            _mainDrawer.DrawerStateChanged += (s, e) =>
            {
                if (!_isDrawerEnabled)
                {
                    HideMenus();
                }
            };

            // The Crashlytics user id is set only for signed-in accounts with a positive user id.
            if (!Identity.IsSignInAnonymous())
            {
                var acc = Identity.Account;
                if (acc?.UserId > 0)
                {
                    FirebaseCrashlytics.Instance.SetUserId(acc.UserId.ToString());
                }
            }

            InputUtils.HideKeyboard(this, true);
            await ReloadNotifications();
        }

        private void TryRestoreLastAutomaticBackup()
        {
            // Nothing is offered when no automatic backup exists or the activity is in the
            // background.
            var date = DataManager.GetAutomaticBackupFileCreationDate(OldData.LEGACY_DATA);
            if (date == null || !App.IsOnForeground)
            {
                return;
            }

            var dateFormatter = Java.Text.DateFormat.GetDateInstance(Java.Text.DateFormat.Medium, Java.Util.Locale.Default);
            // The backup date is formatted with the device locale's medium date style.
            string backupDate = dateFormatter.Format(new Java.Util.Date(new DateTimeOffset(date.Value).ToUnixTimeMilliseconds()));
            RunOnUiThread(() =>
            {
                // Confirming the dialog restores the backup, and profiles reload only if a backup
                // was found.
                RestoreAutomaticBackupDialog.ShowDialog(SupportFragmentManager, backupDate, async () =>
                {
                    var backupFound = await _dataManager.TryResoreAutomaticBackupOnDataWipe(OldData.LEGACY_DATA);
                    if (backupFound)
                    {
                        await LoadProfiles();
                    }
                });
            });
        }

        /// <summary>
        /// Shows the counter and pause text. The same pause text goes to both pause labels. It then
        /// derives the on/off state from the status text and restyles the pause controls.
        /// </summary>
        public void UpdateCountingStatus(string status, string pauseStatus)
        {
            tvCounter.Text = status;
            _tvPause.Text = pauseStatus;
            _tvPauseCounter.Text = pauseStatus;

            // An empty status string means counting is off.
            OnCountingChange(!string.IsNullOrEmpty(status));
            UpdateUIWithPause();
        }

        private void OnCountingChange(bool isOn)
        {
            // Repeated status updates with the same on/off state are ignored. Without this, every
            // counter tick while stopped would reopen the day edit screen below.
            if (_isCountingOn == isOn)
            {
                return;
            }

            _isCountingOn = isOn;

            try
            {
                if (isOn)
                {
                    _tvCountingTitle.SetText(Resource.String.stop_counting);
                    _tvCountingTitle.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                    bCountingOnOff.SetBackgroundResource(Resource.Drawable.button_red);

                    sPause.Enabled = true;

                    _bPause.SetBackgroundResource(Resource.Drawable.button_yellow);
                    _tvPauseTitle.Gravity = GravityFlags.Center;

                    UpdateUIWithPause();
                }
                else
                {
                    _tvCountingTitle.SetText(Resource.String.start_counting);
                    _tvCountingTitle.Gravity = GravityFlags.Center;
                    bCountingOnOff.SetBackgroundResource(Resource.Drawable.button_green);

                    sPause.Enabled = false;

                    _bPause.SetBackgroundResource(Resource.Drawable.button_gray);
                    _tvPauseTitle.Gravity = GravityFlags.Center;

                    // Stopping clears all counter texts so no stale time remains on screen.
                    tvCounter.Text = string.Empty;
                    _tvPause.Text = string.Empty;
                    _tvPauseCounter.Text = string.Empty;

                    // After counting stops, the record it wrote (if any id was stored) is opened
                    // for editing.
                    var recordId = Preferences.GetValue<long>("last_counting_record_id", 0);
                    if (recordId > 0)
                    {
                        ShowDayEditScreen(recordId);
                    }
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException(ex);
            }
        }

        /// <summary>
        /// Example: if PREFS_PLANNED already holds today's date in the device's date format,
        /// nothing runs. If it holds an earlier date or is empty, TryUsePlannedDates runs for the
        /// selected profile.
        /// </summary>
        private async Task UsePlannedDates()
        {
            var prefs = GetSharedPreferences(PREFS, 0);
            var plannedDays = prefs.GetString(PREFS_PLANNED, string.Empty);
            var today = Android.Text.Format.DateFormat.GetDateFormat(this).Format(new Java.Util.Date());
            // Planned dates are applied at most once per day for a positive result. Today's date
            // is stored only when days were added, so a run that adds nothing is retried next
            // time.
            if (plannedDays.Count() != 0 && plannedDays.Equals(today))
            {
                return;
            }

            bool addedDays = await WorkDayManager.TryUsePlannedDates(Identity.SelectedProfile);
            if (addedDays)
            {
                // Commit writes the preference synchronously before returning.
                var editor = prefs.Edit();
                editor.PutString(PREFS_PLANNED, today);
                editor.Commit();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
        }


        /// <summary>
        /// Sets the foreground flag before the base call, so dialogs may show again as soon as the
        /// activity resumes. Ads resume afterwards.
        /// </summary>
        protected override async void OnResume()
        {
            App.IsOnForeground = true;
            base.OnResume();
            AdsLoader.ResumeView();
        }

        protected override void OnPause()
        {
            // The foreground flag is cleared before pausing, so callbacks arriving during the
            // pause skip their dialogs.
            App.IsOnForeground = false;
            AdsLoader.PauseView();
            base.OnPause();
        }

        /// <summary>
        /// Receivers and observable handlers are released here, the counterpart of their setup in
        /// OnCreate.
        /// </summary>
        protected override void OnDestroy()
        {
            UnregisterReceiver(_countingReceiver);
            UnregisterReceiver(_networkReceiver);
            AdsLoader.DestroyView();
            // Observable handlers capture this activity and are removed with it.
            ObsProvider.UnsubscribeObservables<MainActivity>();
            base.OnDestroy();
        }

        /// <summary>
        /// System back goes through GoBack, so it behaves the same as the toolbar back button.
        /// </summary>
        public override void OnBackPressed()
        {
            GoBack();
        }

        /// <summary>
        /// FinishAffinity closes this activity and the activities below it with the same affinity
        /// in the task.
        /// </summary>
        public void ExitApp()
        {
            FinishAffinity();
        }

        /// <summary>
        /// Undoes one UI layer per call, in priority order: keyboard, open drawers, the actions
        /// menu, the no-profile state, the secondary screen, a non-summary pager page, and finally
        /// exiting the app. Each step returns, so one back press undoes only the top layer.
        /// </summary>
        public void GoBack()
        {
            // When HideKeyboard returns true, hiding the keyboard is the whole back action.
            if (InputUtils.HideKeyboard(this, true))
            {
                return;
            }

            //main screen - main menu
            if (AnyMenuOpen())
            {
                HideMenus();
                return;
            }

            if (_vMainActionsMenu?.Visibility == ViewStates.Visible)
            {
                ShowMainActions(true);
                return;
            }

            //profiles screen - main screen | exit app
            if (!Identity.HasAnyProfiles)
            {
                // Without profiles, back keeps the user on the create-profile screen instead of
                // leaving the app.
                ShowCreateProfileScreen(null, false);
                return;
            }

            // After an interstitial was shown, the ads loader is re-initialized so the next one
            // can load.
            if (_isFullAdShowen)
            {
                _isFullAdShowen = false;
                AdsLoader.Init(this, true);
            }


            if (isSndVisible)
            {
                var scrMan = ScreenManager.GetInstance();
                // The project detail and profile picker screens go back to their parent screens
                // instead of the main pager.
                if (scrMan.CurrentScreen == ScreenManager.PROJECT_DETAIL_SCREEN)
                {
                    InputUtils.HideKeyboard(this, true);
                    _ = Task.Run(() => ObsProvider.ShowScreen(ScreenManager.PROJECTS_SCREEN, 0));
                    return;
                }

                if (scrMan.CurrentScreen == ScreenManager.BIND_PROFILE_PICK_SCREEN)
                {
                    InputUtils.HideKeyboard(this, true);
                    _ = Task.Run(() => ObsProvider.ShowScreen(ScreenManager.NOTIFICATIONS_SCREEN, 0));
                    return;
                }

                // Leaving a secondary screen brings back the pager, the bottom navigation and the
                // menu button in place of the back button.
                mainScreens.Visibility = ViewStates.Visible;
                _bnvNavigation.Visibility = ViewStates.Visible;
                sSnd.Visibility = ViewStates.Gone;

                isSndVisible = false;
                ShowBackButton(false);
                HideRightToolbarButtons(false);
                // The action button reappears only on the records page, and only when the table
                // allows it.
                ShowMainActionButton(mainScreens.CurrentItem == 1 && fTable.CanShowActionButton);

                // An interstitial is shown at most once when leaving a secondary screen that
                // allowed ads.
                if (_canShowFullAd && !_isFullAdShowen && AdsLoader.IsFullAdReady())
                {
                    AdsLoader.TryShowFullAd(this);
                    _isFullAdShowen = true;
                }

                scrMan.HideSndScreen();
                return;
            }

            // From the records or year page, back returns to the summary page rather than exiting.
            if (mainScreens.CurrentItem != 0)
            {
                if (!Identity.HasAnyProfiles)
                {
                    ShowCreateProfileScreen(null, false);
                }
                else
                {
                    ShowMainScreen();
                }

                return;
            }

            ExitApp();
        }

        /// <summary>
        /// Opens the feedback screen with ads off. With no third argument it opens in bug-report
        /// mode. SendIdeas below passes true to switch it to ideas mode.
        /// </summary>
        private void SendReport()
        {
            ShowSndScreen(ScreenManager.FEEDBACK_SCREEN, false);
        }

        private void SendIdeas()
        {
            ShowSndScreen(ScreenManager.FEEDBACK_SCREEN, false, true);
        }

        /// <summary>
        /// Opens the store page for APP_PNAME through a market details URI and tracks a rate event.
        /// </summary>
        private void ShowRateApp()
        {
            StartActivity(new Intent(
                Intent.ActionView,
                Android.Net.Uri.Parse("market://details?id=" + APP_PNAME)));
            Analytics.TrackUXEvent("rate", "");
        }

        private void ShowRateAppPro()
        {
            StartActivity(new Intent(
                Intent.ActionView,
                Android.Net.Uri.Parse("market://details?id=" + APP_PNAME_PRO)));
            Analytics.TrackUXEvent("rate_app_pro", "");
        }

        /// <summary>
        /// Logs the change, then posts it to the UI thread, so it can be called from background
        /// handlers such as the sync observers.
        /// </summary>
        public void SetLoaderVisibility(bool isVisible)
        {
            Android.Util.Log.Info("LOADER", isVisible ? "VISIBLE" : "INVISIBLE");
            RunOnUiThread(() =>
            {
                SetProgressBarVisibility(isVisible);
                pbLoader.Visibility = isVisible ? ViewStates.Visible : ViewStates.Invisible;
            });
        }

        private void ShowAboutScreen()
        {
            ShowSndScreen(ScreenManager.ABOUT_SCREEN);
        }

        private void ShowWhatsNew()
        {
            Analytics.TrackEvent("whats-new", "screen");
            ShowSndScreen(ScreenManager.WHAT_NEW_SCREEN);
        }

        private void ShowFaq()
        {
            Analytics.TrackEvent("faq", "screen");
            ShowSndScreen(ScreenManager.FAQ_SCREEN);
        }

        /// <summary>
        /// Replaces the pager with the secondary area and shows one fragment for the screen code
        /// while hiding the rest. It changes views directly, which is why callers running off the
        /// UI thread wrap it in RunOnUiThread. Some screens also start loading their data here, on
        /// pool threads.
        /// </summary>
        private void ShowSndScreen(int screen, bool canShowAds = true, object parameter = null)
        {
            ScreenManager.GetInstance().SetCurrentScreen(screen);
            // Screens in NO_AD_SCREENS never allow the interstitial, whatever canShowAds says.
            _canShowFullAd = !(ScreenManager.NO_AD_SCREENS.Contains(screen)) && canShowAds;

            mainScreens.Visibility = ViewStates.Gone;
            sSnd.Visibility = ViewStates.Visible;
            HideMenus();
            ShowMainActionButton(false);
            svInputs.ScrollTo(0, 0);

            iAbout.Visibility = screen == ScreenManager.ABOUT_SCREEN ? ViewStates.Visible : ViewStates.Gone;
            sInputs.Visibility = screen != ScreenManager.ABOUT_SCREEN ? ViewStates.Visible : ViewStates.Gone;

            // The day edit fragment serves both the day edit screen and the bulk insert screen.
            SetFragmentVisibility(fDayEdit, screen == ScreenManager.DAY_EDIT_SCREEN || screen == ScreenManager.BULK_INSERT_SCREEN);

            SetFragmentVisibility(fNoteEdit, screen == ScreenManager.NOTE_EDIT_SCREEN);

            var isShowingProfile = screen == ScreenManager.PROFILE_SCREEN;
            SetFragmentVisibility(fProfile, isShowingProfile);
            if (isShowingProfile)
            {
                // The profile fragment's tabs are reset every time the profile screen opens.
                fProfile.ResetTabs();
            }

            SetFragmentVisibility(fSettings, screen == ScreenManager.SETTINGS_SCREEN);

            SetFragmentVisibility(fShop, screen == ScreenManager.SHOP_SCREEN);

            SetFragmentVisibility(fOvertimeMng, screen == ScreenManager.OVERTIME_MNG_SCREEN);

            if (screen == ScreenManager.FEEDBACK_SCREEN)
            {
                // The parameter is expected to be a bool. Null means the bug-report mode.
                fFeedback.SetIsIdeas((bool)(parameter ?? false));
            }

            SetFragmentVisibility(fFeedback, screen == ScreenManager.FEEDBACK_SCREEN);

            SetFragmentVisibility(fWhatsNew, screen == ScreenManager.WHAT_NEW_SCREEN);

            SetFragmentVisibility(fFaq, screen == ScreenManager.FAQ_SCREEN);

            SetFragmentVisibility(fProjects, screen == ScreenManager.PROJECTS_SCREEN);

            SetFragmentVisibility(fProjectDetail, screen == ScreenManager.PROJECT_DETAIL_SCREEN);

            SetFragmentVisibility(fCompany, screen == ScreenManager.COMPANY_SCREEN);
            if (screen == ScreenManager.COMPANY_SCREEN)
            {
                // Company data loads on a pool thread after the fragment is made visible. The
                // notifications and account detail screens below follow the same pattern.
                _ = Task.Run(() => fCompany.LoadData());
            }

            SetFragmentVisibility(fNotifications, screen == ScreenManager.NOTIFICATIONS_SCREEN);
            if (screen == ScreenManager.NOTIFICATIONS_SCREEN)
            {
                _ = Task.Run(() => fNotifications.LoadData());
            }

            SetFragmentVisibility(fProfilePicker, screen == ScreenManager.BIND_PROFILE_PICK_SCREEN);
            if (screen == ScreenManager.BIND_PROFILE_PICK_SCREEN)
            {
                // The parameter must be a boxed Guid here; any other value makes the cast throw.
                fProfilePicker.LoadData((Guid)parameter);
            }

            SetFragmentVisibility(fAccountDetail, screen == ScreenManager.ACCOUNT_DETAIL_SCREEN);
            if (screen == ScreenManager.ACCOUNT_DETAIL_SCREEN)
            {
                _ = Task.Run(() => fAccountDetail.LoadData());
            }

            if (screen == ScreenManager.SHOP_SCREEN)
            {
                Analytics.TrackViewContent(Identity, "Shop", "screen");
            }

            isSndVisible = true;
            ShowBackButton(true);
            _bnvNavigation.Visibility = ViewStates.Gone;
            // The right toolbar buttons stay visible only on the profile and finance model
            // screens.
            HideRightToolbarButtons(!isShowingProfile && screen != ScreenManager.FINANCE_MODEL_SCREEN);
        }

        private void SetFragmentVisibility(AndroidX.Fragment.App.Fragment fr, bool isVisible)
        {
            // Fragments whose view is not created yet are skipped.
            if (fr?.View == null)
            {
                return;
            }

            fr.View.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Tracks the menu click, then opens the finance model screen. That screen keeps the right
        /// toolbar buttons visible.
        /// </summary>
        private void ShowFinanceModelScreen()
        {
            Analytics.TrackUXEvent("menu_click", "FinanceModel");
            ShowSndScreen(ScreenManager.FINANCE_MODEL_SCREEN);
        }

        /// <summary>
        /// The screen is posted to the UI thread first and item info loads afterwards, so the shop
        /// can appear before its prices arrive.
        /// </summary>
        private async Task ShowShopScreen()
        {
            RunOnUiThread(() => ShowSndScreen(ScreenManager.SHOP_SCREEN));
            await fShop.LoadItemsInfo();
        }

        /// <summary>
        /// The settings status is refreshed after the screen becomes visible.
        /// </summary>
        private void ShowSettingsScreen()
        {
            Analytics.TrackUXEvent("menu_click", "Settings");
            ShowSndScreen(ScreenManager.SETTINGS_SCREEN);
            fSettings.RefreshStatus();
        }

        public void ShowOvertimeMngScreen(int year = 0, int month = 0)
        {
            var now = DateTimeOffset.Now;
            // Zero for year or month means the current one. The load runs before the screen is
            // shown.
            fOvertimeMng.Load(year == 0 ? now.Year : year, month == 0 ? now.Month : month);
            ShowSndScreen(ScreenManager.OVERTIME_MNG_SCREEN);
        }

        /// <summary>
        /// Opens the day editor for a table row, or for a new day when record is null. The fragment
        /// gets the work day before the screen is shown.
        /// </summary>
        public async Task ShowDayEditScreen(RecordRow record)
        {
            bool isNew = record == null;

            var now = DateTimeOffset.Now;

            // A null record opens a new work day (Id 0) for today. A selected profile is required
            // either way.
            var workDay = new WorkDay()
            {
                Id = isNew ? 0 : record.WorkDayId,
                Day = isNew ? now.Day : record.Day,
                Month = isNew ? now.Month : record.Month,
                Year = isNew ? now.Year : record.Year,
                ProfileId = Identity.SelectedProfile.Id
            };
            await fDayEdit.SetWorkDay(workDay);
            ShowSndScreen(ScreenManager.DAY_EDIT_SCREEN);
        }

        /// <summary>
        /// Opens the day editor by work day id. It does nothing without a selected profile.
        /// </summary>
        public void ShowDayEditScreen(long workDayId)
        {
            var profile = Identity.SelectedProfile;
            if (profile == null)
            {
                return;
            }

            // The work day is fetched off the UI thread and then applied on it.
            Task.Run(async () =>
            {
                // The fetched work day is handed to the fragment as returned.
                WorkDay workDay = await WorkDayManager.GetWorkDay(workDayId);
                try
                {
                    RunOnUiThread(async () =>
                    {
                        await fDayEdit.SetWorkDay(workDay);
                        ShowSndScreen(ScreenManager.DAY_EDIT_SCREEN);
                    });
                }
                catch (Exception ex)
                {
                    _analytics.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// Switches the day edit fragment to bulk mode for the given year and month, then shows it
        /// under the bulk insert screen code.
        /// </summary>
        public async Task ShowBulkInsertScreen(int year, int month)
        {
            Analytics.TrackEvent("bulk_insert", "screen");
            await fDayEdit.ShowAsBulkInsert(true, year, month);
            ShowSndScreen(ScreenManager.BULK_INSERT_SCREEN);
        }

        /// <summary>
        /// A null note becomes a new note for today on the selected profile. The fragment's
        /// Callback is replaced on every call, so only the latest caller's callback runs.
        /// </summary>
        public void ShowNoteEditScreen(Note note = null, Action<bool> callback = null)
        {
            if (note is null)
            {
                note = new Note()
                {
                    ProfileId = Identity.SelectedProfile.Id,
                    Day = DateTimeOffset.Now.Day,
                    Month = DateTimeOffset.Now.Month,
                    Year = DateTimeOffset.Now.Year
                };
            }

            fNoteEdit.SetNote(note);
            fNoteEdit.Callback = async ((Note note, bool isdelete) data) =>
            {
                // A note with empty content is deleted instead of saved.
                var isDelete = data.isdelete || string.IsNullOrEmpty(data.note.Content);
                if (isDelete)
                {
                    await NoteManager.DeleteNote(data.note);
                }
                else
                {
                    await NoteManager.SetNote(note);
                }

                InputUtils.HideKeyboard(this, true);

                // The callback receives whether the note was deleted.
                callback?.Invoke(isDelete);
            };
            ShowSndScreen(ScreenManager.NOTE_EDIT_SCREEN);
        }

        /// <summary>
        /// An id that no longer resolves to a profile does nothing.
        /// </summary>
        public async Task ShowEditProfileScreen(long profileId)
        {
            var prof = await ProfileManager.GetProfile(profileId);
            if (prof != null)
            {
                ShowCreateProfileScreen(prf: prof, isBack: true);
            }
        }

        public void ShowCreateProfileScreen(Profile prf, bool isBack)
        {
            InputUtils.HideKeyboard(this, true);

            // A new profile (null or Id <= 0) is refused once PROFILES_LIMIT (5) profiles exist,
            // unless the account has the standard subscription. Editing an existing profile is
            // never limited.
            if ((prf == null || prf.Id <= 0) &&
                Identity.Profiles.Count >= PROFILES_LIMIT &&
                !Identity.IsSubscriptionStandard())
            {
                Toast.MakeText(this, Resource.String.use_only_five_profiles, ToastLength.Long).Show();
                return;
            }

            // Reopening the profile screen for the profile already shown would reload it over
            // unsaved edits, so it is skipped.
            if (ScreenManager.GetInstance().CurrentScreen == ScreenManager.PROFILE_SCREEN && prf?.Id == fProfile.ProfileId)
            {
                return;
            }

            // The fragment update runs on a pool thread while the screen switches at once.
            Task.Run(() => fProfile.UpdateProfile(prf));
            // Passes canShowAds false, so leaving the profile screen never shows an interstitial.
            ShowSndScreen(ScreenManager.PROFILE_SCREEN, false);

            // With no profiles the user is held on the profile screen: no back button, no paging,
            // no right toolbar.
            if (!Identity.HasAnyProfiles)
            {
                ShowBackButton(false);
                SetScreensEnabled(false);
                HideRightToolbarButtons(true);
            }
            else
            {
                ShowBackButton(isBack);
            }

            // Both drawers close, since the profile screen can be opened from either.
            _mainDrawer.CloseDrawer((int)GravityFlags.Right);
            _mainDrawer.CloseDrawer((int)GravityFlags.Left);

            Analytics.TrackUXEvent("show_profile_screen", string.Empty);
        }

        /// <summary>
        /// Sets the current screen and loads the summary. On the UI thread it then returns the
        /// pager to page 0 and closes the cloud loader. The action button is hidden because the
        /// summary page has none.
        /// </summary>
        public void ShowMainScreen()
        {
            var scrMan = ScreenManager.GetInstance();
            scrMan.SetCurrentScreen(ScreenManager.MAIN_SCREEN);
            LoadMainScreen();

            RunOnUiThread(() =>
            {
                InputUtils.HideKeyboard(this, true);

                ShowBackButton(false);
                Analytics.TrackUXEvent("show_main_screen", string.Empty);

                _bnvNavigation.Visibility = ViewStates.Visible;
                mainScreens.Visibility = ViewStates.Visible;
                sSnd.Visibility = ViewStates.Gone;
                mainScreens.SetCurrentItem(0, true);
                mainScreens.RequestLayout();

                HideCloudLoading();
            });
            ShowMainActionButton(false);
        }

        /// <summary>
        /// Swaps the back button and the menu button, which are never visible together.
        /// </summary>
        private void ShowBackButton(bool show)
        {
            ibBack.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            ibMenuLeft.Visibility = !show ? ViewStates.Visible : ViewStates.Gone;
            isBackButtonShown = show;
        }

        /// <summary>
        /// Passing no argument hides the profiles button and the notification container. Passing
        /// false shows them.
        /// </summary>
        private void HideRightToolbarButtons(bool hide = true)
        {
            _ibProfiles.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
            _vNotificationContainer.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
        }

        private void HideMenus()
        {
            _mainDrawer.CloseDrawer((int)GravityFlags.Left);
            _mainDrawer.CloseDrawer((int)GravityFlags.Right);
        }

        private bool AnyMenuOpen()
        {
            return _mainDrawer.IsDrawerOpen((int)GravityFlags.Left) || _mainDrawer.IsDrawerOpen((int)GravityFlags.Right);
        }

        /// <summary>
        /// Resolves the id through ProfileManager. An id that resolves to null leaves the selection
        /// unchanged.
        /// </summary>
        public async Task SelectProfile(long id)
        {
            var profile = await ProfileManager.GetProfile(id);
            await SelectProfile(profile);
        }

        /// <summary>
        /// Makes the given profile the selected one, persists it, and raises
        /// ProfileChangedObservable. A null profile, or the one already selected, is a no-op.
        /// </summary>
        public async Task SelectProfile(Profile profile)
        {
            if (Identity.SelectedProfile?.Id == profile?.Id || profile == null)
            {
                return;
            }

            // The new profile is flagged selected before the old one is cleared. If the second
            // write fails, the store still has a selected profile rather than none.
            profile.IsSelected = true;
            // Example: with profile 5 selected and profile 3 chosen, profile 3 is stored as
            // selected, then 5 as not selected. Identity then switches to 3 and observers are
            // notified.
            await ProfileManager.ChangeSelection(profile.Id, true);
            if (Identity.SelectedProfile != null)
            {
                await ProfileManager.ChangeSelection(Identity.SelectedProfile.Id, false);
            }

            // Identity is switched only after both store writes, so handlers of
            // ProfileChangedObservable see the new selection as SelectedProfile.
            Identity.SelectProfile(profile.Id);
            await ObsProvider.RaisNotification<ProfileChangedObservable, Profile>(profile);

            // The toolbar label follows the selection on the UI thread.
            RunOnUiThread(() => bProfile.Text = profile.Name);
        }

        /// <summary>
        /// Refreshing for finances reloads the records table without passing a profile.
        /// </summary>
        public void UpdateWithFinances()
        {
            RefreshTableScreen(null);
        }

        /// <summary>
        /// Loads the stored profiles and hands them to ProfilesLoadedObservable. When there are
        /// none, it decides between loading cloud data and showing the create-profile screen. A
        /// fetch that throws leaves profs empty, so it is handled as "no profiles".
        /// </summary>
        public async Task LoadProfiles()
        {
            // Serializes the profile fetch across concurrent callers. The semaphore is released in
            // the finally block, so only the fetch and the early-return check run exclusively; the
            // branches below run outside it.
            await _profilesSemaphor.WaitAsync();
            var profs = new List<Profile>();
            try
            {
                var allProfs = await ProfileManager.GetAll();
                profs = allProfs.ToList();
                if (profs.Count > 0 &&
                    Identity.Profiles.Select(x => x.Id).ToHashSet() == profs.Select(x => x.Id).ToHashSet())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException(ex);
            }
            finally
            {
                _profilesSemaphor.Release();
            }

            // With no local profiles, a signed-in user whose initial sync has not run is checked
            // for cloud data first. Cloud data is loaded instead of prompting to create a profile.
            if (profs.Count == 0)
            {
                // Identity's list is emptied to match the empty store.
                Identity.Profiles = new List<Profile>();
                //no local profiles
                // let's check if there is a confiration info
                if (!Identity.IsSignInAnonymous() && !_initEventSyncDone)
                {
                    var hasProfiles = await MetaInfoApiGate.HasUserAnyData();
                    if (hasProfiles)
                    {

                        await LoadDataFromCloud();
                        // Event sync is enabled on every path once profile loading has decided
                        // what to do.
                        EventSyncService.CanSync = true;
                        return;
                    }
                    else
                    {
                        EventSyncService.CanSync = true;
                    }
                }
                // Reached by anonymous users, after the initial sync, or when the server reports
                // no data. Each case ends on the create-profile screen with paging off.
                RunOnUiThread(() =>
                {
                    if (_initEventSyncDone)
                    {
                        RefreshMainScreen();
                        HideCloudLoading();
                    }
                    ShowCreateProfileScreen(null, false);
                    SetScreensEnabled(false);
                });
            }
            else
            {
                try
                {
                    EventSyncService.CanSync = true;
                    await ObsProvider.RaisNotification<ProfilesLoadedObservable, Profile[]>(profs.ToArray());
                    // Called for its side effect of checking storage access; the result is not
                    // used.
                    PermValidator.CanAccessFileStorage();
                }
                catch (Exception ex)
                {
                    Analytics.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// Does nothing while any profile remains. After the last one is gone, it resets the
        /// toolbar label and opens the profile screen for a blank profile without a back button.
        /// </summary>
        public void AfterProfileDeleted()
        {
            // Only the removal of the last profile switches to the create-profile screen.
            if (Identity.HasAnyProfiles)
            {
                return;
            }

            bProfile.SetText(Resource.String.your_profile);
            ShowCreateProfileScreen(new Profile(), false);
            HideRightToolbarButtons();
        }

        /// <summary>
        /// Adds one toolbar button per profile. A tap selects the profile and a long press opens it
        /// for editing.
        /// </summary>
        private void AddProfileToMenu(Profile profile)
        {
            if (profile == null)
            {
                return;
            }

            var bProfile = (Button)LayoutInflater.Inflate(Resource.Layout.item_profile_button, null);
            bProfile.Text = profile.Name;
            // The tag holds the profile id as a long; the click handlers unbox it with a direct
            // cast.
            bProfile.Tag = profile.Id;
            llProfileMenu.AddView(bProfile);

            // The button was inflated without a parent, so its layout parameters are read only
            // after AddView has attached it to the LinearLayout.
            var lparams = (LinearLayout.LayoutParams)bProfile.LayoutParameters;
            // A 2-pixel gap separates stacked profile buttons.
            lparams.BottomMargin = 2;
            bProfile.LayoutParameters = lparams;

            ViewUtils.SetViewOnHover(bProfile,
              Resource.Color.app_blue, Resource.Color.light_yellow);

            bProfile.Click += async (o, a) =>
            {
                // A long click is followed by a click event. The flag makes that click skip
                // selection, and the flag is reset here for the next tap.
                if (!isProfileLongClicked)
                {
                    await SelectProfile((long)(o as View).Tag);
                }

                isProfileLongClicked = false;
            };

            bProfile.LongClick += async (o, a) =>
            {
                isProfileLongClicked = true;
                var view = (View)o;

                // A view without a tag opens a blank profile instead.
                var data = new Profile();
                if (view.Tag != null)
                {
                    var prf = await ProfileManager.GetProfile((long)view.Tag);
                    data = prf;
                }

                ShowCreateProfileScreen(data, true);
            };
        }

        /// <summary>
        /// Replays the parked restore or backup once storage permission is granted. Other request
        /// codes and denials leave the parked action in place.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Only the storage request with a first result of Granted runs the parked action. It
            // is cleared after it completes, so it runs at most once.
            if (requestCode == PermissionValidator.EXTERNAL_STORAGE_PERMISSIONS && grantResults.Any() && grantResults[0] == Permission.Granted)
            {
                if (_onPermissionGrantedAction is not null)
                {
                    await _onPermissionGrantedAction();
                    _onPermissionGrantedAction = null;
                }
            }
        }

        /// <summary>
        /// Fills the period and year labels on the UI thread from the selected profile and _now,
        /// then refreshes the summary numbers.
        /// </summary>
        private void LoadMainScreen()
        {
            RunOnUiThread(() =>
            {
                var prof = Identity.SelectedProfile;
                if (prof == null)
                {
                    return;
                }

                try
                {
                    // A WorkPeriod of 0 labels the period by the calendar date. Other periods use
                    // the first day of the current period.
                    var periodStart = prof.GetCurrentFirstDayOfPeriod(_now.Year, _now.Month);
                    tvMonth.Text = CalendarHelper.GetPeriodDesc(
                        prof,
                        this,
                        prof.WorkPeriod == 0 ? _now.DateTime : periodStart);
                    // The year shown comes from the time captured in OnCreate, not from the
                    // current time.
                    tvYear.Text = _now.Year.ToString();
                }
                catch
                {
                    // Period formatting failures are tracked with the device's country and
                    // language.
                    _analytics.TrackEvent("invalid_calendar", "issue", Java.Util.Locale.Default.ISO3Country + ", " + Java.Util.Locale.Default.ISO3Language);
                }
            });
            RefreshMainScreen();
        }

        private void ShareApp(int shareType)
        {
        }

        /// <summary>
        /// Shows the action button unless the table hides it, then reloads the table.
        /// </summary>
        public void RefreshTableScreen(Profile profile = null)
        {
            ShowMainActionButton(!fTable.IsActionButtonHidden);
            fTable.LoadTable();
        }

        /// <summary>
        /// Recomputes the summary for the selected profile's current period. It returns at once
        /// when there are no profiles or no selection.
        /// </summary>
        public void RefreshMainScreen()
        {
            if (!Identity.HasAnyProfiles)
            {
                return;
            }

            var profile = Identity.SelectedProfile;
            if (profile == null)
            {
                return;
            }

            // Month data and vacation are computed off the UI thread, and only the view updates
            // are posted back.
            Task.Run(async () =>
            {
                try
                {
                    var now = DateTime.Now;
                    var month = profile.GetCurrentFirstDayOfPeriod(now.Year, now.Month);

                    var mainData = await WorkDayManager.LoadMonthData(
                        profile,
                        month,
                        FinancesManager,
                        PeriodInfoManager);

                    var daysGroups = mainData.Item1;
                    var summary = mainData.Item2;

                    var hours = summary.Hours;
                    var overtime = summary.Overtime;

                    var roundTime = profile.TimeRound;
                    // A TimeRound of zero or less leaves hours and overtime unrounded.
                    if (roundTime > 0)
                    {
                        // Truncates down to a multiple of TimeRound. For example, 487 with a step
                        // of 15 gives 487 - 7 = 480. C# % keeps the dividend's sign, so negative
                        // overtime moves toward zero: -37 gives -37 - (-7) = -30.
                        hours = hours - hours % roundTime;
                        overtime = overtime - overtime % roundTime;
                    }

                    var vacation = await PeriodInfoManager.CalculateRemainingVacation();

                    RunOnUiThread(() =>
                    {
                        bProfile.Text = profile.Name;

                        var isProject = profile.IsProject;
                        var holidays = profile.Holidays;
                        // Hours and overtime are formatted by FormatUtils.Time2String, with the
                        // localized short hours suffix appended.
                        var time = FormatUtils.Time2String(hours) + Resources.GetString(Resource.String.hours_short);
                        var timeOt = FormatUtils.Time2String(overtime) + Resources.GetString(Resource.String.hours_short);

                        tvWorkedHours.Text = time;

                        // Project profiles and profiles with zero work time show overtime in
                        // neutral black. Others show it blue when non-negative and red when
                        // negative.
                        if (isProject || profile.Worktime == 0)
                        {
                            tvOverTime.SetTextColor(new Color(ContextCompat.GetColor(this, Resource.Color.black)));
                        }
                        else
                        {
                            tvOverTime.SetTextColor(new Color(ContextCompat.GetColor(this, overtime >= 0 ? Resource.Color.app_blue : Resource.Color.app_red)));
                            if (holidays > 0)
                            {
                                tvMainVacation.Text = CalendarHelper.FormatVacations(profile, this, vacation);
                            }
                        }

                        // Vacation is shown only for non-project profiles that have holidays.
                        var showVacation = !isProject && holidays > 0;

                        // With cash hidden via the eye toggle the amount is blanked, not removed.
                        var cashAmount = isCashVisible ? LocalFormatUtils.FormatMoney(Identity.SelectedProfile, summary.Money) : string.Empty;

                        // Project profiles show money in place of overtime.
                        _cvOvertime.Visibility = !isProject ? ViewStates.Visible : ViewStates.Gone;
                        _cvMoney.Visibility = isProject ? ViewStates.Visible : ViewStates.Gone;
                        tvOverTime.Text = timeOt;
                        _tvMoney.Text = cashAmount;

                        vVacation.Visibility = showVacation ? ViewStates.Visible : ViewStates.Gone;
                    });
                }
                catch (Exception ex)
                {
                    Analytics.TrackException(ex);
                }
            });
        }

        /// <summary>
        /// Turns swiping and the bottom navigation on or off together.
        /// </summary>
        private void SetScreensEnabled(bool isEnabled)
        {
            RunOnUiThread(() =>
            {
                mainScreens.SetOnTouchEnabled(isEnabled);
                _bnvNavigation.Visibility = isEnabled ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>
        /// Offers two choices: proceed with local data, or retry the cloud load. The dialog cannot
        /// be cancelled, so one of the two must be picked.
        /// </summary>
        private void ShowSyncError()
        {
            // Once the user chose to proceed without sync, the error is never shown again.
            if (_hasProceed)
            {
                return;
            }

            RunOnUiThread(() =>
            {
                // The dialog is built once and reused, and shown only if it is not already
                // showing.
                if (syncErrorDialog == null)
                {
                    AlertDialog.Builder? builder = new AlertDialog.Builder(this);
                    builder.SetMessage(Resource.String.msg_data_sync_error).SetTitle(Resource.String.data_sync_error_title).SetCancelable(false).SetPositiveButton(Resource.String.btn_proceed_info, async (a, b) =>
                        {
                            // Proceeding marks remote data as initialized so the cloud loader is
                            // not shown again, then loads local profiles.
                            _hasProceed = true;
                            _remoteDataInit = true;
                            await LoadProfiles();
                            syncErrorDialog?.Dismiss();
                        }).SetNegativeButton(Resource.String.btn_retry_sync, async (a, b) =>
                        {
                            await LoadDataFromCloud();
                            syncErrorDialog?.Dismiss();
                        });
                    syncErrorDialog = builder.Create();
                }

                if (!syncErrorDialog.IsShowing)
                {
                    syncErrorDialog.Show();
                }
            });
        }

        /// <summary>
        /// Shows the cloud loader and loads cloud events. The loader is closed elsewhere, by the
        /// sync-done handler, ShowMainScreen or the no-profile branch of LoadProfiles.
        /// </summary>
        private async Task LoadDataFromCloud()
        {
            ShowCloudLoading();
            try
            {
                await CloudManager.TryLoadCloudEvents(true, true);
                // The initial sync is marked done only when loading does not throw.
                _initEventSyncDone = true;
            }
            catch (Exception ex)
            {
                Analytics.TrackException(ex);
            }
        }

        private void ShowCloudLoading()
        {
            // The cloud loader is never shown for anonymous users or after remote data is
            // initialized.
            if (_remoteDataInit ||
                Identity.IsSignInAnonymous())
            {
                return;
            }

            RunOnUiThread(() =>
            {
                // A new dialog is created whenever none is showing, and it replaces the reference
                // to any dismissed one.
                if (_loaderDialog?.IsShowing != true)
                {
                    _loaderDialog = new LoaderDialog(this);
                    _loaderDialog.SetCancelable(false);
                    _loaderDialog.SetCanceledOnTouchOutside(false);
                    _loaderDialog.Show(Resources.GetString(Resource.String.sync));
                }
            });
        }

        private bool IsCloudSyncOn()
        {
            // Cloud sync counts as in progress exactly while the loader dialog is showing.
            return _loaderDialog?.IsShowing ?? false;
        }

        /// <summary>
        /// Does nothing when no loader has been created yet.
        /// </summary>
        private void HideCloudLoading()
        {
            _loaderDialog?.Dismiss();
        }

        /// <summary>
        /// Shows or hides the ad container. If the layout has no such container, nothing changes.
        /// </summary>
        private void ChangeAdsVisiblity(bool isOn)
        {
            RunOnUiThread(() =>
            {
                var container = FindViewById<RelativeLayout>(Resource.Id.rlAds);

                if (container != null)
                {
                    container.Visibility = isOn ? ViewStates.Visible : ViewStates.Gone;
                }
            });
        }

        private void TryRestoreCounting()
        {
            // Counting is resumed when a start time was persisted but the service flag is off, for
            // example after the process restarted.
            if (CounterService.IsStartTimeSet(this) && !CounterService.IsCountingOn)
            {
                StartCountingService();
                UpdateUIWithPause();
            }
        }

        /// <summary>
        /// CounterService owns the pause state. The UI is then redrawn from
        /// CounterService.GetIsPaused.
        /// </summary>
        private void PauseCounting()
        {
            CounterService.PauseCounting(this);
            UpdateUIWithPause();
        }

        /// <summary>
        /// Example: counting on and not paused gives an enabled red start/stop button, a yellow
        /// pause button, a centred pause title and an empty pause counter. When paused, the
        /// start/stop button is gray and the pause title sits left-aligned and vertically centred.
        /// </summary>
        private void UpdateUIWithPause()
        {
            var isPaused = CounterService.GetIsPaused(this);
            // While paused, the start/stop button is disabled and greyed out.
            bCountingOnOff.Enabled = !isPaused;
            bCountingOnOff.SetBackgroundResource(isPaused ? Resource.Drawable.button_gray : (CounterService.IsCountingOn ? Resource.Drawable.button_red : Resource.Drawable.button_green));
            _bPause.SetBackgroundResource(_isCountingOn ? Resource.Drawable.button_yellow : Resource.Drawable.button_gray);
            _tvPauseTitle.Gravity = isPaused ? GravityFlags.CenterVertical | GravityFlags.Left : GravityFlags.Center;
            if (!isPaused)
            {
                _tvPauseCounter.Text = string.Empty;
            }
            // The switch is updated only when its state differs, so setting it does not re-trigger
            // its own handling.
            if (sPause.Checked != isPaused)
            {
                sPause.Checked = isPaused;
            }
        }

        private void StartCountingService(long startTime = 0, long endTime = 0)
        {
            try
            {
                // The tracked flag is "true" when counting was off before this call.
                Analytics.TrackEvent("Counting", "UX", !CounterService.IsCountingOn ? "true" : "false");
                // Toggles counting, and an end time only stops it. Stopping only clears the flag;
                // starting also starts the service with the given start time, where 0 is passed
                // when none is given.
                if (CounterService.IsCountingOn || endTime > 0)
                {
                    CounterService.IsCountingOn = false;
                }
                else
                {
                    CounterService.IsCountingOn = true;
                    CounterService.StartCounting(ApplicationContext, startTime);
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException(ex);
            }
        }

        /// <summary>
        /// Reloads the notification store, then sets the unread badge from the newest id it
        /// returns.
        /// </summary>
        private async Task ReloadNotifications()
        {
            var firstId = await AppNotifyStore.ReloadData();
            var lastReadIdStr = Preferences.GetValue<string>("lastReadNotificationId", string.Empty);
            // The badge shows only when the store has a newest notification and the last-read id
            // parses and differs from it. An empty or unparsable last-read value shows no badge.
            var hasUnreadNots = firstId != Guid.Empty && Guid.TryParse(lastReadIdStr, out var guLast) && guLast != firstId;
            _vNotificationBadge.Visibility = hasUnreadNots ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Opens the login activity in sign-up mode and finishes this one.
        /// </summary>
        public void ShowSignUp()
        {
            StartLoginActivity(true);
        }
    }
}
