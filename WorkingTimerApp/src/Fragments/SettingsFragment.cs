/*
 * Settings tab that shows local backup status for anonymous users and sync status for signed-in
 * users, and holds the 24-hour-format and automatic-backup toggles. OnCreateView binds views,
 * wires the toggles and picks which status block is visible from the sign-in state.
 * OnActivityCreated then wires backup and restore, runs PrepareData, and subscribes to backup
 * notifications so RefreshStatus reruns after each backup. PrepareData also starts an automatic
 * backup for anonymous users when the last one is at least a day old. Services are resolved lazily
 * from App.ContainerScope, and the subscription is removed in OnDestroy.
 */
namespace WorkingTimer.App.Fragments
{
    using System;
    using System.Threading.Tasks;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using AndroidX.Fragment.App;
    using Microsoft.Extensions.DependencyInjection;
    using Java.Util;
    using LorneVex.Core.Mobile.Interfaces;
    using WorkingTimer.App.Helpers;
    using WorkingTimer.SharedLogic;
    using WorkingTimer.SharedLogic.Logic;
    using WorkingTimer.SharedLogic.Providers;
    using WorkingTimer.SharedObjects.Auth;
    using WorkingTimer.SharedObjects.Observables;
    using Resources = WorkingTimer.App.Resource;

    public class SettingsFragment : Fragment
    {
        private ObservableProvider _obsProvider;

        private IPreferenceStore _prefStore;

        private Identity _identity;

        private View _layoutBackup;

        private View _layoutSynced;

        private Button _bBackup;

        private Button _bRestore;

        private TextView _tvLastBackup;

        private TextView _tvLastSync;

        private TextView _tvLastAutoBackup;

        private Button _bAutomaticBackupRestore;

        private CheckBox _cbAutomaticBackup;

        private TextView _tvUnsyncedEvents;

        private CheckBox _cbUse24HourFormat;

        private Android.Graphics.Color _colorGreen;

        private Android.Graphics.Color _colorRed;

        /// <summary>
        /// Resolved from the container on first access and cached for the fragment's lifetime;
        /// Identity below works the same way.
        /// </summary>
        private IPreferenceStore PrefStore => _prefStore ?? (_prefStore = App.ContainerScope.GetInstance<IPreferenceStore>());

        private Identity Identity => _identity ?? (_identity = App.ContainerScope.GetInstance<Identity>());

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Use this to return your custom view for this Fragment
            View view = inflater.Inflate(Resource.Layout.fragment_tab_settings, container, false);

            this._layoutBackup = view.FindViewById(Resource.Id.layout_backup);
            this._layoutSynced = view.FindViewById(Resource.Id.layout_synced);

            this._bBackup = view.FindViewById<Button>(Resource.Id.b_backup);
            this._bRestore = view.FindViewById<Button>(Resource.Id.b_restore);
            this._tvLastBackup = view.FindViewById<TextView>(Resource.Id.tv_last_backup);
            this._tvLastSync = view.FindViewById<TextView>(Resource.Id.tv_last_sync);
            this._cbUse24HourFormat = view.FindViewById<CheckBox>(Resource.Id.cb_use_24_hour_format);
            this._tvUnsyncedEvents = view.FindViewById<TextView>(Resource.Id.tv_unsynced_events);
            this._tvLastAutoBackup = view.FindViewById<TextView>(Resource.Id.tv_last_auto_backup);
            this._bAutomaticBackupRestore = view.FindViewById<Button>(Resource.Id.b_restore_auto_backup);
            this._bAutomaticBackupRestore.Click += (a, b) => { RestoreAutomaticBackup(); };
            // Uses Click rather than CheckedChange, so RefreshStatus setting Checked from the
            // stored value does not write the preference back.
            this._cbUse24HourFormat.Click += (a, b) =>
            {
                PrefStore.SetValue("use24HourFormat", this._cbUse24HourFormat.Checked);
            };
            this._cbAutomaticBackup = view.FindViewById<CheckBox>(Resource.Id.cb_automatic_backup);
            // Setting Checked in code, as PrepareData does, also raises this event when the state
            // changes, which passes the stored value back to EnableAutomaticBackup.
            this._cbAutomaticBackup.CheckedChange += (o, a) =>
            {
                BackupUtils.EnableAutomaticBackup(Activity, a.IsChecked);
            };

            Button bDumpData = view.FindViewById<Button>(Resource.Id.b_dump_data);
            bDumpData.Click += async (a, b) =>
            {
                var dumpManager = App.ContainerScope.GetInstance<DumpManager>();
                await dumpManager.SendDumpData();
            };

            // Anonymous users see the local backup block, others see the sync block; RefreshStatus
            // fills in whichever one applies.
            bool isAnonymous = Identity.IsSignInAnonymous();
            this._layoutBackup.Visibility = isAnonymous ? ViewStates.Visible : ViewStates.Gone;
            this._layoutSynced.Visibility = isAnonymous ? ViewStates.Gone : ViewStates.Visible;
            this._colorGreen = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.colorGreen));
            this._colorRed = new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(Activity, Resource.Color.colorRed));

            return view;
        }

        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Status is refreshed only after the manual backup completes, so the last-backup text
            // includes it.
            this._bBackup.Click += async (o, a) =>
            {
                await (Activity as MainActivity)?.BackupData();
                RefreshStatus();
            };
            this._bRestore.Click += (a, b) =>
            {
                (Activity as MainActivity)?.RestoreData();
            };

            await PrepareData();

            // Subscribed only after PrepareData finishes; the notification payload is ignored and
            // only triggers a status refresh.
            this._obsProvider = App.ContainerScope.GetInstance<ObservableProvider>();
            this._obsProvider.SubscribeOnObservable<SettingsFragment, OnBackupObservable, int>(_ =>
            {
                RefreshStatus();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Refreshes status, then, for anonymous users only, syncs the automatic-backup checkbox
        /// with the stored setting and decides whether to back up now. A stored time of 0 means no
        /// automatic backup has happened yet: the code calls SetBackupTime instead of backing up,
        /// and because lastBackup was read before that call, the auto-backup restore button stays
        /// disabled. Otherwise, with automatic backup on, a backup runs once a whole day has passed
        /// and a profile is selected: 23 hours gives Days 0 and skips, 25 hours gives Days 1 and
        /// backs up. Failures go to analytics.
        /// </summary>
        private async Task PrepareData()
        {
            RefreshStatus();

            if (!Identity.IsSignInAnonymous())
                return;

            Activity?.RunOnUiThread(() =>
            {
                _cbAutomaticBackup.Checked = BackupUtils.IsAutomaticBackupEnabled(Activity);
            });

            long lastBackup = BackupUtils.GetLastAutomaticBackupTime(Activity);
            if (lastBackup == 0)
            {
                BackupUtils.SetBackupTime(Activity, true);
            }
            else if (BackupUtils.IsAutomaticBackupEnabled(Activity))
            {
                TimeSpan timeSpan = DateTimeOffset.Now.Subtract(DateTimeOffset.FromUnixTimeMilliseconds(lastBackup));
                if (timeSpan.Days >= 1 && Identity.SelectedProfile != null)
                {
                    try
                    {
                        await (this.Activity as MainActivity).BackupData(true);
                    }
                    catch (Exception ex)
                    {
                        App.ContainerScope.GetInstance<IAnalytics>().TrackException(ex);
                    }
                }
            }

            this._bAutomaticBackupRestore.Enabled = lastBackup > 0;
        }

        /// <summary>
        /// Passes true to RestoreData, taking the automatic-backup restore path rather than the one
        /// used by the plain restore button.
        /// </summary>
        private void RestoreAutomaticBackup()
        {
            (this.Activity as MainActivity)?.RestoreData(true);
        }

        /// <summary>
        /// Returns early when there is no activity, the fragment is detached, the app is in the
        /// background, or views are not bound yet (_tvLastBackup is null before OnCreateView).
        /// </summary>
        public void RefreshStatus()
        {
            if (Activity == null || this.IsDetached || !App.IsOnForeground || this._tvLastBackup == null)
                return;

            // The system 24-hour setting is the default when the user has never toggled the stored
            // preference.
            bool defValue = Android.Text.Format.DateFormat.Is24HourFormat(Activity);
            var prefStore = App.ContainerScope.GetInstance<IPreferenceStore>();
            bool use24HourFormat = prefStore.GetValue("use24HourFormat", defValue);
            _cbUse24HourFormat.Checked = use24HourFormat;
            if (Identity.IsSignInAnonymous())
            {
                string lastBackup = BackupUtils.GetLastBackup(Activity);
                this._tvLastBackup.Text = $"{Activity?.Resources?.GetString(Resource.String.last_backup)} {lastBackup}";

                string lastAutomaticBackup = BackupUtils.GetLastAutomaticBackup(Activity);
                this._tvLastAutoBackup.Text = $"{Activity?.Resources?.GetString(Resource.String.last_auto_backup)} {lastAutomaticBackup}";
            }
            else
            {
                SyncManager syncManager = App.ContainerScope.GetInstance<SyncManager>();
                var lastSync = syncManager.GetLastSync();
                string strLastSync = Activity?.Resources?.GetString(Resource.String.last_sync);
                // With no recorded sync only the label is shown; otherwise the date is appended in
                // the locale's medium date format.
                if (lastSync != null)
                {
                    Java.Text.DateFormat dateFormat = Java.Text.DateFormat.GetDateInstance(Java.Text.DateFormat.Medium, Locale.Default);
                    strLastSync += $" {dateFormat.Format(new Java.Util.Date(lastSync.Value.ToUnixTimeMilliseconds()))}";
                }

                _tvLastSync.Text = strLastSync;

                // The unsynced count is fetched off the UI thread and then posted back to it; if
                // resources are gone by then, nothing is updated. Zero shows the synced text in
                // green, while any other count, say 3, shows the unsynced text followed by 3 in
                // red.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    int unsyncedEventCount = await syncManager.UnsyncedEventCount();
                    var res = Activity?.Resources;
                    if (res == null) return;

                    Activity?.RunOnUiThread(() =>
                    {
                        _tvUnsyncedEvents.Text = unsyncedEventCount == 0 ? res.GetString(Resource.String.events_synced) : $"{res.GetString(Resource.String.events_unsynced)} {unsyncedEventCount}";
                        _tvUnsyncedEvents.SetTextColor(unsyncedEventCount == 0 ? _colorGreen : _colorRed);
                    });
                });
            }
        }

        public override void OnDestroy()
        {
            // Null-conditional because _obsProvider is assigned only after PrepareData finishes in
            // OnActivityCreated.
            this._obsProvider?.UnsubscribeObservables<SettingsFragment>();
            base.OnDestroy();
        }
    }
}
