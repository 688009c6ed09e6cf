using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using WorkingTimer.App.Fragments;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace WorkingTimer.App
{
    /// <summary>
    /// The launcher: sign in (by e-mail or anonymously), sign up, forgotten password, feedback and
    /// the first setup. A user already signed in goes straight on to the main screen.
    /// </summary>
    [Activity(Label = "WorkingTimer", MainLauncher = true)]
    public class LoginActivity : AppCompatActivity
    {
        private IdentityService IdentityService => App.ContainerScope.GetInstance<IdentityService>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.activity_login);

            if (Intent?.GetBooleanExtra("signup", false) == true)
                ShowSignUpForm();
            else if (IdentityService.IsSignIn())
                StartMainActivity();
            else
                Show(new LoginCrossroads());
        }

        public void ShowSignInScreen() => Show(new SignInFragment(isSignUp: false));

        public void ShowSignUpForm() => Show(new SignInFragment(isSignUp: true));

        public void ShowForgotPasswordScreen() => Show(new ForgotPasswordFragment());

        public void StartMainActivity()
        {
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }

        /// <summary>
        /// After any sign-in: the account's details, then the first setup, which loads the
        /// account's cloud data or creates the first profile. Local profiles of another account
        /// are offered first.
        /// </summary>
        public async Task AfterSignIn()
        {
            var identity = App.ContainerScope.GetInstance<Identity>();
            if (!identity.IsSignInAnonymous())
            {
                await IdentityService.LoadUserInfo();
                var otherAccounts = await App.ContainerScope.GetInstance<IProfileStore>().GetProfilesByUserId(identity.GetUserId());
                if (otherAccounts.Any())
                {
                    RunOnUiThread(() => ExistingAccountPickerDialog.ShowDialog(SupportFragmentManager,
                        otherAccounts.Select(x => (x.accountId, x.count)).ToList(), () => ShowInitSetup(hasAnotherAccounts: true)));
                    return;
                }
            }
            await ShowInitSetup();
        }

        private async Task ShowInitSetup(bool hasAnotherAccounts = false)
        {
            var setup = new InitSetupFragment();
            Show(setup);
            // The committed transaction runs on the main loop first, so the setup's views exist.
            await Task.Yield();
            var syncManager = App.ContainerScope.GetInstance<ISyncManager>();
            var backupDate = App.ContainerScope.GetInstance<DataManager>().GetAutomaticBackupFileCreationDate();
            RunOnUiThread(async () => await setup.Setup(hasAnotherAccounts, await syncManager.CanPromptSync(), backupDate?.ToString()));
        }

        /// <summary>
        /// Restores the local backup (the automatic one when asked) over the local data, then
        /// reports whether it worked.
        /// </summary>
        public async Task RestoreCSV(Func<bool, Task> onDone, bool isAutomatic)
        {
            var result = await App.ContainerScope.GetInstance<DataManager>().Import(true, isAutomatic);
            await onDone(result != DataManager.IMPORT_STATUS_ERROR && result != DataManager.IMPORT_STATUS_ERROR_FILE);
        }

        private void Show(Fragment fragment)
            => SupportFragmentManager.BeginTransaction().Replace(Resource.Id.login_container, fragment).Commit();
    }
}
