/*
 * Runs onboarding after sign-in and chooses between three panels: a cloud-loading status, a picker
 * of existing data sources (another account, old anonymous data, backups), and the setup
 * slideshow. OnCreateView resolves services from App.ContainerScope and wires every button. The
 * host then calls Setup, which for signed-in users loads cloud data and finishes at once if
 * profiles exist, while for anonymous users it offers the backups it was given. ShowSubScreen
 * keeps one panel visible and records it in _currentSubscreen, which the first skip button reads.
 * Done and skip actions start the main activity through LoginActivity.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using WorkingTimer.App.Adapters;
using WorkingTimer.App.Implementations;
using WorkingTimer.AndroidCommon;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Utils;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedLogic.Services;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimer.SharedObjects.Models;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Xamarin.Essentials;

namespace WorkingTimer.App.Fragments
{
  public class InitSetupFragment : AndroidX.Fragment.App.Fragment
  {
    /// <summary>
    /// Panel ids accepted by ShowSubScreen.
    /// </summary>
    const int SUBSCREEN_CLOUD = 0;
    const int SUBSCREEN_ACCOUNT_PICKER = 1;
    const int SUBSCREEN_INIT_SCREENS = 2;

    private Color _colorText;
    private Color _colorRed;

    private ViewPager2 _vp2Screens;
    private TabLayout _tlIndicator;
    private Button _bSkip;
    private Button _bSkip01;

    private Button _bNext;

    private View _llCloudLoading;

    private View _llExistingAccount;

    private View _llInitScreens;

    private Button _bCloudSyncAgain;
    private TextView _tvCloudSyncMessage;
    private ProgressBar _pbCloudSync;

    private TextView _tvAccountPickerTitle;
    private Button _bAccountPicker;

    private TextView _tvSyncOldDataTitle;
    private Button _bSyncOldData;

    private TextView _tvAutomaticBackupTitle;
    private Button _bAutomaticBackup;

    private TextView _tvBackupTitle;
    private Button _bBackup;

    private TextView _tvThereIsBackup;

    private Identity _identity;
    private IProfileStore _profileStore;
    private MetaInfoApiGate _metaInfoApiGate;
    private CloudManager _cloudManager;
    private IAnalytics _analytics;
    private IConnectionValidator _connectionValidator;
    private IdentityService _identityService;
    private ISyncManager _syncManager;
    /// <summary>
    /// Set by Setup to repeat itself with the same arguments; the retry button calls it.
    /// </summary>
    private Func<Task> _setupAgain;

    /// <summary>
    /// -1 until ShowSubScreen first runs.
    /// </summary>
    private int _currentSubscreen = -1;
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      var view = inflater.Inflate(WorkingTimer.App.Resource.Layout.Fragment_InitSetup, container, false);

      _colorText = new Color(ContextCompat.GetColor(Activity, Resource.Color.mainText));
      _colorRed = new Color(ContextCompat.GetColor(Activity, Resource.Color.specterred));

      _identity = App.ContainerScope.GetInstance<Identity>();
      _profileStore = App.ContainerScope.GetInstance<IProfileStore>();
      _metaInfoApiGate = App.ContainerScope.GetInstance<MetaInfoApiGate>();
      _analytics = App.ContainerScope.GetInstance<IAnalytics>();
      _cloudManager = App.ContainerScope.GetInstance<CloudManager>();
      _connectionValidator = App.ContainerScope.GetInstance<IConnectionValidator>();
      _identityService = App.ContainerScope.GetInstance<IdentityService>();
      _syncManager = App.ContainerScope.GetInstance<ISyncManager>();

      _vp2Screens = view.FindViewById<ViewPager2>(Resource.Id.vp2_screens);
      _tlIndicator = view.FindViewById<TabLayout>(Resource.Id.tl_indicator);

      _llCloudLoading = view.FindViewById(Resource.Id.ll_cloud_loading);
      _llExistingAccount = view.FindViewById(Resource.Id.ll_existing_account);
      _llInitScreens = view.FindViewById(Resource.Id.ll_init_screens);

      _bCloudSyncAgain = view.FindViewById<Button>(Resource.Id.b_cloud_sync_again);
      _bCloudSyncAgain.Click += async (a, b) => await _setupAgain();

      _bSkip01 = view.FindViewById<Button>(Resource.Id.b_skip01);
      // From the cloud or picker panel this skips to the slideshow; on the slideshow it leaves
      // onboarding.
      _bSkip01.Click += (a, b) =>
      {
        if(_currentSubscreen != SUBSCREEN_INIT_SCREENS)
          ShowSubScreen(SUBSCREEN_INIT_SCREENS);
        else
          (Activity as LoginActivity)?.StartMainActivity();
      };

      _pbCloudSync = view.FindViewById<ProgressBar>(Resource.Id.pb_cloud_sync);
      _tvCloudSyncMessage = view.FindViewById<TextView>(Resource.Id.tv_cloud_sync_desc);


      _tvAccountPickerTitle = view.FindViewById<TextView>(Resource.Id.tv_account_picker_title);
      _bAccountPicker = view.FindViewById<Button>(Resource.Id.b_account_picker);
      // Signs out before going back to sign-in, so another account can be chosen.
      _bAccountPicker.Click += async (a, b) =>
      {
        await _identityService.SignOut();
        (Activity as LoginActivity)?.ShowSignInScreen();
      };

      _tvSyncOldDataTitle = view.FindViewById<TextView>(Resource.Id.tv_sync_old_data_title);
      _bSyncOldData = view.FindViewById<Button>(Resource.Id.b_sync_old_data);
      // Merges old anonymous data into the signed-in account, then finishes only if a profile now
      // exists; otherwise a dialog shows refresh_no_events.
      _bSyncOldData.Click += async (a, b) =>
      {
        await _syncManager.SyncOldDataWithCurrentAccount();

        var any = await _profileStore.AnyProfiles();

        if (any)
          OnDone();
        else
          SpecterDialog.ShowDialog(Activity, Resource.String.refresh_no_events);
      };

      _tvAutomaticBackupTitle = view.FindViewById<TextView>(Resource.Id.tv_automatic_backup_title);
      _bAutomaticBackup = view.FindViewById<Button>(Resource.Id.b_automatic_backup);
      _bAutomaticBackup.Click += async (a, b) =>
      {
        // Restores from a CSV backup, with true here for the automatic backup and false for the
        // manual one below. The callback ignores isOk and decides only by whether any profile
        // exists afterwards.
        await (Activity as LoginActivity)?.RestoreCSV(async (isOk) =>
        {
          var any = await _profileStore.AnyProfiles();

          if (any)
            OnDone();
          else
            SpecterDialog.ShowDialog(Activity, Resource.String.refresh_no_events);
        }, true);
      };

      _tvBackupTitle = view.FindViewById<TextView>(Resource.Id.tv_backup_title);
      _tvThereIsBackup = view.FindViewById<TextView>(Resource.Id.tv_there_is_backup);
      _bBackup = view.FindViewById<Button>(Resource.Id.b_backup);
      _bBackup.Click += async (a, b) =>
      {
        await (Activity as LoginActivity)?.RestoreCSV(async (isOk) =>
        {
          var any = await _profileStore.AnyProfiles();

          if (any)
            OnDone();
          else
            SpecterDialog.ShowDialog(Activity, Resource.String.refresh_no_events);
        }, false);
      };

      // Swiping is off, so pages change only through MoveNext, called from page 0's callback or
      // the next button.
      _vp2Screens.UserInputEnabled = false;
      // The adapter's done callback is a task-returning wrapper around OnDone.
      _vp2Screens.Adapter = new InitSetupSlidesAdapter(this, App.ContainerScope.GetInstance<IPreferenceStore>(), MoveNext, () =>
      {
        OnDone();
        return Task.CompletedTask;
      });

      // The tab configuration is empty, so the tabs act only as a position indicator.
      var mediator = new TabLayoutMediator(_tlIndicator, _vp2Screens, new TabLayoutMediatorImpl((tab, pos) => { }));
      mediator.Attach();
      // Next is visible only on page 1, and skip only on page 0. Both buttons are assigned further
      // down, before any later tab change can fire this handler.
      _tlIndicator.TabSelected += (_, a) =>
      {
        _bNext.Visibility = a.Tab.Position == 1 ? ViewStates.Visible : ViewStates.Invisible;
        _bSkip.Visibility = a.Tab.Position > 0 ? ViewStates.Invisible : ViewStates.Visible;
      };
      // The TabLayout's first child holds the tab views. Each one is made non-clickable and given
      // a touch listener that returns true for every touch, so tapping a dot cannot change the
      // page.
      var tabStrip = _tlIndicator.GetChildAt(0) as LinearLayout;
      for (int i = 0; i < tabStrip.ChildCount; ++i)
      {
        var tabView = tabStrip.GetChildAt(i);
        tabView.Clickable = false;
        tabView.SetOnTouchListener(new TouchListener((_, x) => true));
      }

      _bNext = view.FindViewById<Button>(Resource.Id.b_next);
      // Acts only on page 1: it saves the profile and either shows the returned message or
      // advances to page 2.
      _bNext.Click += (a, b) =>
      {
        if (_vp2Screens.CurrentItem != 1)
          return;
        var err = (_vp2Screens.Adapter as InitSetupSlidesAdapter).SaveProfile();

        if (!string.IsNullOrEmpty(err))
          SpecterDialog.ShowDialog(Activity, err);
        else
          MoveNext();
      };
      _bSkip = view.FindViewById<Button>(Resource.Id.b_skip);
      // Acts only on page 0 and leaves onboarding without saving a profile.
      _bSkip.Click += (a, b) =>
      {
        if(_vp2Screens.CurrentItem != 0)
          return;
        (Activity as LoginActivity)?.StartMainActivity();
      };

      return view;
    }

    /// <summary>
    /// Returns true when the device is online and the account either has no cloud data or loaded
    /// it. Returns false when offline or when loading threw, after showing the error state and
    /// retry button on the cloud panel. UI changes go through Activity?.RunOnUiThread, so they are
    /// skipped when the fragment has no activity.
    /// </summary>
    async Task<bool> TryLoadDataFromCloud()
    {
      var isConnected = await _connectionValidator.IsConnected();

      if (isConnected)
      {
        // Hidden while the data check and any load run, and shown again at the end or on failure.
        Activity?.RunOnUiThread(() => _bSkip01.Visibility = ViewStates.Gone);

        bool hasAnyEvents;

        hasAnyEvents = await _metaInfoApiGate.HasUserAnyData();

        if (hasAnyEvents)
        {
          Activity?.RunOnUiThread( () =>
          {
            _pbCloudSync.Visibility = ViewStates.Visible;
            _tvCloudSyncMessage.SetTextColor(_colorText);
            _tvCloudSyncMessage.Text = Context?.Resources?.GetString(Resource.String.cloud_loading_data);
            _bCloudSyncAgain.Visibility = ViewStates.Gone;

            ShowSubScreen(SUBSCREEN_CLOUD);
            _bSkip01.Visibility = ViewStates.Gone;
          });

          var isSyncOk = false;
          try
          {
            await _cloudManager.TryLoadCloudEvents(true, true);
            isSyncOk = true;
          }
          catch (Exception ex)
          {
            _analytics.TrackException(ex);
          }

          if (!isSyncOk)
          {
            // Checks the connection again to choose the message: still online gives
            // cloud_syncing_error, offline gives cloud_loading_error.
            var isConnectedResult = await _connectionValidator.IsConnected();

            Activity?.RunOnUiThread( () =>
            {
              _pbCloudSync.Visibility = ViewStates.Invisible;
              _bCloudSyncAgain.Visibility = ViewStates.Visible;
              _bSkip01.Visibility = ViewStates.Visible;

              _tvCloudSyncMessage.SetTextColor(_colorRed);
              _tvCloudSyncMessage.Text = Context?.Resources?.GetString(isConnectedResult
                ? Resource.String.cloud_syncing_error
                : Resource.String.cloud_loading_error);
            });

            return false;
          }
        }

        // Reached only when online and the cloud data is either absent or loaded.
        EventSyncService.CanSync = true;
      }
      else
      {
        Activity?.RunOnUiThread(() =>
        {
          _pbCloudSync.Visibility = ViewStates.Invisible;

          _tvCloudSyncMessage.SetTextColor(_colorRed);
          _tvCloudSyncMessage.Text = Context?.Resources?.GetString(Resource.String.cloud_loading_error);
          _bCloudSyncAgain.Visibility = ViewStates.Visible;

          ShowSubScreen(SUBSCREEN_CLOUD);
        });

        return false;
      }

      Activity?.RunOnUiThread(() => _bSkip01.Visibility = ViewStates.Visible);
      return true;
    }

    /// <summary>
    /// A backup string counts only if it is longer than 3 characters: "abc" is ignored while "abcd"
    /// is shown, appended to its title.
    /// </summary>
    public async Task Setup(bool hasAnotherAccounts = false, bool hasAnonymData = false, string automatickBackupStr = null, string backupStr = null)
    {
      bool hasAutBackup = !String.IsNullOrEmpty(automatickBackupStr) && automatickBackupStr.Length > 3;
      bool hasBackup = !String.IsNullOrEmpty(backupStr) && backupStr.Length > 3;
      _setupAgain = () => Setup(hasAnotherAccounts, hasAnonymData, automatickBackupStr, backupStr);

      if (!_identity.IsSignInAnonymous())
      {
        var cloudLoadSuccess = await TryLoadDataFromCloud();

        // On failure the cloud panel stays visible with its retry button, which repeats this call.
        if (!cloudLoadSuccess)
          return;

        var any = await _profileStore.AnyProfiles();

        if (any)
        {
          OnDone();
          return;
        }

        _tvAccountPickerTitle.Visibility = hasAnotherAccounts ? ViewStates.Visible : ViewStates.Gone;
        _bAccountPicker.Visibility = hasAnotherAccounts ? ViewStates.Visible : ViewStates.Gone;

        _tvSyncOldDataTitle.Visibility = hasAnonymData ? ViewStates.Visible : ViewStates.Gone;
        _bSyncOldData.Visibility = hasAnonymData ? ViewStates.Visible : ViewStates.Gone;

        // Signed-in users are never offered backups, whatever backup strings were passed.
        _bAutomaticBackup.Visibility = ViewStates.Gone;
        _tvAutomaticBackupTitle.Visibility = ViewStates.Gone;
        _bBackup.Visibility = ViewStates.Gone;
        _tvBackupTitle.Visibility = ViewStates.Gone;
        _tvThereIsBackup.Visibility = ViewStates.Gone;

        // Otherwise the final check below shows the slideshow; the backup flags are ignored for
        // non-anonymous users.
        if (hasAnotherAccounts || hasAnonymData)
          ShowSubScreen(SUBSCREEN_ACCOUNT_PICKER);
      }
      else
      {
        if (hasBackup)
        {
          _bBackup.Visibility = ViewStates.Visible;
          _tvBackupTitle.Visibility = ViewStates.Visible;
          _tvBackupTitle.Text = Context?.Resources?.GetString(Resource.String.backup_title) + " " + backupStr;
        }
        else
        {
          _bBackup.Visibility = ViewStates.Gone;
          _tvBackupTitle.Visibility = ViewStates.Gone;
        }

        if (hasAutBackup)
        {
          _bAutomaticBackup.Visibility = ViewStates.Visible;
          _tvAutomaticBackupTitle.Visibility = ViewStates.Visible;
          _tvAutomaticBackupTitle.Text = Context?.Resources?.GetString(Resource.String.autom_backup_title) + " " + automatickBackupStr;
        }
        else
        {
          _bAutomaticBackup.Visibility = ViewStates.Gone;
          _tvAutomaticBackupTitle.Visibility = ViewStates.Gone;
        }

        _tvThereIsBackup.Visibility = ((hasBackup || hasAutBackup) ? ViewStates.Visible : ViewStates.Gone);

        // For anonymous users the picker offers backups and other accounts; the old-anonymous-data
        // option stays hidden.
        if (hasAutBackup || hasBackup || hasAnotherAccounts)
        {
          _tvAccountPickerTitle.Visibility = hasAnotherAccounts ? ViewStates.Visible : ViewStates.Gone;
          _bAccountPicker.Visibility = hasAnotherAccounts ? ViewStates.Visible : ViewStates.Gone;

          _tvSyncOldDataTitle.Visibility = ViewStates.Gone;
          _bSyncOldData.Visibility = ViewStates.Gone;

          ShowSubScreen(SUBSCREEN_ACCOUNT_PICKER);
        }
      }

      // Example: an anonymous user with only hasAnonymData true gets the slideshow, because that
      // flag is ignored for anonymous users. Signed-in users who returned early above never reach
      // this check.
      if (_identity.IsSignInAnonymous() ? !(hasAutBackup || hasBackup || hasAnotherAccounts) : !(hasAnotherAccounts || hasAnonymData))
        ShowSubScreen(SUBSCREEN_INIT_SCREENS);
    }

    /// <summary>
    /// Must run on the UI thread. The first skip button is hidden on the slideshow, where the
    /// page-0 skip button is used instead.
    /// </summary>
    private void ShowSubScreen(int i)
    {
      _llCloudLoading.Visibility = i == SUBSCREEN_CLOUD ? ViewStates.Visible : ViewStates.Gone;
      _llExistingAccount.Visibility = i == SUBSCREEN_ACCOUNT_PICKER ? ViewStates.Visible : ViewStates.Gone;
      _llInitScreens.Visibility = i == SUBSCREEN_INIT_SCREENS ? ViewStates.Visible : ViewStates.Gone;

      _bSkip01.Visibility = i == SUBSCREEN_INIT_SCREENS ? ViewStates.Gone : ViewStates.Visible;

      _currentSubscreen = i;
    }

    /// <summary>
    /// Advances one page with animation; pages only move forward through this.
    /// </summary>
    private void MoveNext()
    {
      _vp2Screens.SetCurrentItem(_vp2Screens.CurrentItem + 1, true);
    }

    /// <summary>
    /// Does nothing if the host is not a LoginActivity or the fragment has no activity.
    /// </summary>
    private void OnDone()
    {
      (Activity as LoginActivity)?.StartMainActivity();
    }
  }
}
