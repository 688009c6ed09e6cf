/*
 * Account settings screen: it shows the signed-in user's names, contact email, login email,
 * password fields and avatar, and sends changes to the backend as commands through IBus.
 * OnCreateView binds the views, wires each button, registers the avatar picker and subscribes to
 * realtime events. LoadData fills the fields from the Identity service, so it must run after
 * OnCreateView because it writes to the bound view fields. A UserAccountModified event reloads
 * user info and then calls LoadData, and OnDestroyView removes that subscription. The two submit
 * methods check input locally, show a dialog for each outcome and leave the fields as typed when a
 * step fails.
 */
using System;
using System.Net.Mail;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using WorkingTimer.AndroidCommon;
using WorkingTimer.AndroidCommon.CustomElements;
using WorkingTimer.AndroidCommon.Listeners;
using WorkingTimer.AndroidCommon.Utils;
using AndroidX.Fragment.App;
using Refractored.Controls;
using WorkingTimer.App.Services;
using WorkingTimer.Core.Commands;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimerApp.Core.Observables;
using LorneVex.Core.Interfaces;
using LorneVex.WorkingTimer.Core.Events;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using WorkingTimerApp.Core;

namespace WorkingTimer.App.Fragments
{
    public class AccountDetailFragment : Fragment
    {
        private EditText _etEmail;
        private EditText _etFirstName;
        private EditText _etLastName;

        private EditText _etPassword;
        private EditText _etPasswordRe;
        private EditText _etContactEmail;
        /// <summary>
        /// LoadData shows this only for an account that is neither signed in externally nor
        /// confirmed.
        /// </summary>
        private View _vConfirmEmail;
        
        /// <summary>
        /// Both avatar views start hidden in OnCreateView and are always passed together to
        /// AvatarService.LoadAvatar.
        /// </summary>
        private ImageView _ivAvatar;
        private CircleImageView _civAvatar;
        
        /// <summary>
        /// LoadData makes one of these visible and hides the other: _vNoAccount for an anonymous
        /// sign-in, _vAccountContainer otherwise.
        /// </summary>
        private View _vAccountContainer;
        private View _vNoAccount;

        private LoadingButton _lbConfirmEmail;
        /// <summary>
        /// LoadData hides this for external sign-ins, whose login email and password are also
        /// disabled for editing.
        /// </summary>
        private LoadingButton _lbSaveSignIn;
        
        /// <summary>
        /// Registered in OnCreateView; launching it opens the system content picker, and its
        /// callback stores and redisplays the chosen image.
        /// </summary>
        private ActivityResultLauncher _avatarGetContent;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_account_detail, container, false);

            _etEmail = view.FindViewById<EditText>(Resource.Id.et_email);
            _etFirstName = view.FindViewById<EditText>(Resource.Id.et_first_name);
            _etLastName = view.FindViewById<EditText>(Resource.Id.et_last_name);
            _etPassword = view.FindViewById<EditText>(Resource.Id.et_password);
            _etPasswordRe = view.FindViewById<EditText>(Resource.Id.et_password_re);
            _vConfirmEmail = view.FindViewById(Resource.Id.confirm_email_txt);
            _vNoAccount = view.FindViewById(Resource.Id.v_no_account);
            _vAccountContainer = view.FindViewById(Resource.Id.v_account_container);
            _etContactEmail = view.FindViewById<EditText>(Resource.Id.et_contact_email);

            view.FindViewById(Resource.Id.b_sign_up).Click += (_, _) =>
            {
                (Activity as MainActivity)?.ShowSignUp();
            };
            
            _ivAvatar = view.FindViewById<ImageView>(Resource.Id.iv_avatar);
            _civAvatar = view.FindViewById<CircleImageView>(Resource.Id.civ_avatar);
            // Hidden until LoadAvatar runs, so no stale image shows while the avatar loads.
            _ivAvatar.Visibility = ViewStates.Gone;
            _civAvatar.Visibility = ViewStates.Gone;

            view.FindViewById<LoadingButton>(Resource.Id.b_save_user_info).Click += async (o, a) =>
            {
                // The sender is the clicked LoadingButton. The finally block clears its loading
                // state even when the submit throws, so the button does not stay in the loading
                // state.
                var lb = (LoadingButton)o;
                lb.SetIsLoading(true);
                try
                {
                    await SubmitUserProfileChange();
                }
                finally
                {
                    lb.SetIsLoading(false);
                }
            };
            _lbSaveSignIn = view.FindViewById<LoadingButton>(Resource.Id.b_save_sign_in);
            _lbSaveSignIn.Click += async (o, a) =>
            {
                var lb = (LoadingButton)o;
                lb.SetIsLoading(true);
                try
                {
                    await SubmitLoginChange();
                }
                finally
                {
                    lb.SetIsLoading(false);
                }
            };

            _lbConfirmEmail = view.FindViewById<LoadingButton>(Resource.Id.b_confirm);
            _lbConfirmEmail.Click += async (o, a) =>
            {
                var lb = (LoadingButton)o;
                lb.SetIsLoading(true);
                try
                {
                    // SendRemoteAsync yields a bool: true shows the confirmation-sent message,
                    // false the generic error.
                    var result = await this.GetService<IBus>().SendRemoteAsync(new ConfirmUserProfileEmailCommand());
                    SpecterDialog.ShowDialog(Activity, result ? Resource.String.settings_confirm_email_sent : Resource.String.global_error);
                }
                finally
                {
                    lb.SetIsLoading(false);
                }
            };
            
            
            _avatarGetContent =
                RegisterForActivityResult(
                    new ActivityResultContracts.GetContent(),
                    new ActivityResultCallback<System.Uri>(
                        async uri =>
                        {
                            // GetContent delivers null when the user leaves the picker without
                            // choosing, in which case nothing is saved.
                            if (uri == null)
                                return;

                            var srv = (this.GetService<AvatarService>());

                            // The save is awaited before LoadAvatar, so the reload runs only after
                            // the new image has been stored.
                            await srv.SaveAvatar(uri);
                            await srv.LoadAvatar(Activity, _civAvatar, _ivAvatar);
                        }));

            view.FindViewById(Resource.Id.b_select_picture).Click += (a, b) =>
            {
                // The MIME filter limits the picker to images.
                _avatarGetContent.Launch("image/*");
            };

            view.FindViewById<AppCompatButton>(Resource.Id.delete_account_btn).Click += (_, _) =>
            {
                var deleteAccountDialog = new DeleteAccountDialogFragment();
                deleteAccountDialog.Show(FragmentManager, "delete-account");
            };


            // Only UserAccountModified events are handled here; all other realtime events are
            // ignored.
            this.GetService<ObservableProvider>().SubscribeOnObservable<AccountDetailFragment, OnRealtimeEventObservable, IEvent>(async e =>
            {
                if (e is UserAccountModified)
                {
                    // The reload is awaited before LoadData, which reads Identity.Account.
                    await this.GetService<IdentityService>().ReloadUserInfo();
                    await LoadData();
                }
            });
            
            return view;
        }

        public override void OnDestroyView()
        {
            // Removes the subscription made in OnCreateView, so the event handler no longer
            // touches this fragment's views after they are released.
            this.GetService<ObservableProvider>().UnsubscribeObservables<AccountDetailFragment>();
            
            base.OnDestroyView();
        }

        /// <summary>
        /// Switches between the no-account panel and the account form. It fills the form from
        /// Identity.Account and then loads the avatar. View changes go through RunOnUiThread,
        /// because this also runs from the realtime event handler.
        /// </summary>
        public async System.Threading.Tasks.Task LoadData()
        {
            var identity = this.GetService<Identity>();
            if (identity.IsSignInAnonymous())
            {
                // If the fragment has no Activity, the ?. skips the view update.
                Activity?.RunOnUiThread(() =>
                {
                    _vNoAccount.Visibility = ViewStates.Visible;
                    _vAccountContainer.Visibility = ViewStates.Gone;
                });
                return;
            }
            
            Activity?.RunOnUiThread(() =>
            {
                _vNoAccount.Visibility = ViewStates.Gone;
                _vAccountContainer.Visibility = ViewStates.Visible;
                // An external sign-in disables the login email and password fields and hides their
                // save button, leaving only the profile fields editable.
                var signInAsExternaly = identity.IsSignInAsExternal();
                _lbSaveSignIn.Visibility = signInAsExternaly ? ViewStates.Gone : ViewStates.Visible;
                _etPassword.Enabled = !signInAsExternaly;
                _etPasswordRe.Enabled = !signInAsExternaly;
                _etEmail.Enabled = !signInAsExternaly;
                var account = identity.Account;
                _etEmail.Text = account.Email;
                _etFirstName.Text = account.FirstName;
                _etLastName.Text = account.LastName;
                _etContactEmail.Text = string.IsNullOrWhiteSpace(account.ContactEmail) ? account.Email : account.ContactEmail;
                // The confirm-email notice stays hidden for external sign-ins and for confirmed
                // accounts.
                _vConfirmEmail.Visibility = signInAsExternaly || account.IsConfirmed ? ViewStates.Gone : ViewStates.Visible;
            });
                
            // Runs after the UI-thread block has been posted, outside it, and receives the same
            // two avatar views that OnCreateView hid.
            await this.GetService<AvatarService>().LoadAvatar(Activity, _civAvatar, _ivAvatar);

        }

        /// <summary>
        /// Sends the first name, last name and contact email as one UpdateUserProfileCommand. It
        /// rejects blank names, skips the send when nothing changed, and reloads user info only
        /// after the backend reports success.
        /// </summary>
        private async System.Threading.Tasks.Task SubmitUserProfileChange()
        {
            var cmd = new UpdateUserProfileCommand()
            {
                FirstName = _etFirstName.Text,
                LastName = _etLastName.Text,
                ContactEmail = _etContactEmail.Text,
            };
            // Both names are required; the contact email may be left blank.
            if(string.IsNullOrWhiteSpace(cmd.FirstName) || string.IsNullOrWhiteSpace(cmd.LastName))
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.settings_missing_input_err);
                return;
            }
            
            var account = this.GetService<Identity>().Account;
            // Nothing is sent when the names and the contact email all equal the values shown from the stored account.
            if(cmd.FirstName == account.FirstName && cmd.LastName == account.LastName
                && cmd.ContactEmail == (string.IsNullOrWhiteSpace(account.ContactEmail) ? account.Email : account.ContactEmail))
                return;

            // On false the generic error is shown and the entered values stay in the fields.
            var result = await this.GetService<IBus>().SendRemoteAsync(cmd);
            if(!result)
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.global_error);
                return;
            }
            
            SpecterDialog.ShowDialog(Activity, Resource.String.settings_save_success);
            
            // Runs after the success dialog has been shown, so the local Identity data is
            // refreshed only once the backend has accepted the change.
            await this.GetService<IdentityService>().ReloadUserInfo();
        }

        /// <summary>
        /// Sends the login email and, optionally, a new password as a
        /// ChangeUserProfileLoginInfoCommand. Checks run in this order: email present, email
        /// parseable, passwords matching, password length. The first failing check shows its
        /// message and stops.
        /// </summary>
        private async System.Threading.Tasks.Task SubmitLoginChange()
        {
            var cmd = new ChangeUserProfileLoginInfoCommand()
            {
                Password = _etPassword.Text,
                Email = _etEmail.Text
            };

            if (string.IsNullOrWhiteSpace(cmd.Email))
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.settings_missing_email);
                return;
            }

            // The MailAddress constructor throws for malformed input such as "abc". Any exception
            // here gets the same message as a missing email.
            try
            {
                _ = new MailAddress(cmd.Email);
            }
            catch
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.settings_missing_email);
                return;
            }

            // The password checks are skipped only when both password fields are blank, so the
            // email can change alone. If either field has text, both must match: "abc" with an
            // empty repeat field fails as a mismatch, not as too short.
            if (!(string.IsNullOrWhiteSpace(cmd.Password) && string.IsNullOrWhiteSpace(_etPasswordRe.Text)))
            {
                if (cmd.Password != _etPasswordRe.Text)
                {
                    SpecterDialog.ShowDialog(Activity, Resource.String.settings_pass_no_match);
                    return;
                }

                // Reached only after the two entries are equal, so this length check applies to
                // both.
                if (cmd.Password.Length < BaseConfig.PASSWORD_MIN_LENGTH)
                {
                    SpecterDialog.ShowDialog(Activity, Resource.String.settings_pass_short);
                    return;
                }
            }

            var result = await this.GetService<IBus>().SendRemoteAsync(cmd);
            if (!result)
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.global_error);
                return;
            }

            // The success text reflects what was sent: email only when the password is blank,
            // email and password otherwise.
            var resultText = string.IsNullOrWhiteSpace(cmd.Password) ? Resource.String.settings_save_success_email : Resource.String.settings_save_success_email_pass;
            SpecterDialog.ShowDialog(Activity, resultText);
            
            // The password fields are cleared only after a successful send.
            _etPassword.Text = string.Empty;
            _etPasswordRe.Text = string.Empty;
        }
    }
}
