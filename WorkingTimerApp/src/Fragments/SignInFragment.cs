/*
 * One fragment serves both sign-in and sign-up, chosen by the constructor flag, which switches the
 * title, the button text and the name fields. Submitting in sign-up mode first creates the account
 * and stops on its error. It then signs in with the same e-mail and password and shows any error
 * in a dialog. On success it hands control to the hosting LoginActivity.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using LorneVex.Core.Mobile.Models;
using WorkingTimer.AndroidCommon;
using WorkingTimer.SharedLogic.Auth;

namespace WorkingTimer.App.Fragments
{
    /// <summary>
    /// The e-mail sign-in form, or with isSignUp the sign-up form (names, e-mail, password), which
    /// signs the new account in.
    /// </summary>
    public class SignInFragment : Fragment
    {
        private readonly bool _isSignUp;

        public SignInFragment(bool isSignUp)
        {
            _isSignUp = isSignUp;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_sign_in, container, false);
            var firstName = view.FindViewById<EditText>(Resource.Id.si_et_first_name);
            var lastName = view.FindViewById<EditText>(Resource.Id.si_et_last_name);
            var email = view.FindViewById<EditText>(Resource.Id.si_et_email);
            var password = view.FindViewById<EditText>(Resource.Id.si_et_password);
            var submit = view.FindViewById<Button>(Resource.Id.si_b_submit);

            view.FindViewById<TextView>(Resource.Id.si_tv_title).SetText(_isSignUp ? Resource.String.sign_up : Resource.String.sign_in);
            submit.SetText(_isSignUp ? Resource.String.sign_up : Resource.String.sign_in);
            // The name fields are hidden for sign-in; their text is sent only on sign-up.
            firstName.Visibility = lastName.Visibility = _isSignUp ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById(Resource.Id.si_b_forgot_password).Click += (s, e) => (Activity as LoginActivity)?.ShowForgotPasswordScreen();

            submit.Click += async (s, e) =>
            {
                var identityService = App.ContainerScope.GetInstance<IdentityService>();
                if (_isSignUp)
                {
                    var signUp = await identityService.SignUp(new SignUpModel
                    {
                        Email = email.Text, Password = password.Text, FirstName = firstName.Text, LastName = lastName.Text
                    });
                    if (!signUp.IsOk)
                    {
                        // Posted to the UI thread because the await may resume elsewhere; with no
                        // Activity attached nothing is shown.
                        Activity?.RunOnUiThread(() => SpecterDialog.ShowDialog(Activity, signUp.Error));
                        return;
                    }
                }
                // Sign-in reports failure as a message; null or empty means success.
                var error = await identityService.SignIn(email.Text, password.Text);
                if (!string.IsNullOrEmpty(error))
                {
                    Activity?.RunOnUiThread(() => SpecterDialog.ShowDialog(Activity, error));
                    return;
                }
                // Runs the account-details and first-setup steps in the hosting activity.
                await (Activity as LoginActivity).AfterSignIn();
            };
            return view;
        }
    }
}
