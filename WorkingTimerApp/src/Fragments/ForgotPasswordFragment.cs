/*
 * Lets a user request a password reset by email from inside LoginActivity. The submit button runs
 * ResetPassword. It rejects an empty field with a dialog, resolves the identity service and
 * analytics from the container on first use, logs an event and awaits ForgotPassRequest. The back
 * button and a successful request both return to the sign-in screen.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using WorkingTimer.AndroidCommon;
using AndroidX.Fragment.App;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedLogic.Auth;
using System;

namespace WorkingTimer.App.Fragments
{
    public class ForgotPasswordFragment : Fragment
    {
        private EditText _etEmail;
        private Button _bSubmit;
        private IAnalytics _analytics;
        private ImageButton _ibBack;
        private IdentityService _idSrv;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_forgot_password, container, false);

            _etEmail = view.FindViewById<EditText>(Resource.Id.ff_et_email);
            _bSubmit = view.FindViewById<Button>(Resource.Id.ff_b_submit);
            _bSubmit.Click += async (sender, e) =>
            {
                await ResetPassword();
            };
            _ibBack = view.FindViewById<ImageButton>(Resource.Id.show_login_screen);
            _ibBack.Click += (sender, e) =>
            {
                GoBack();
            };

            return view;
        }

        private async System.Threading.Tasks.Task ResetPassword()
        {
            var email = _etEmail.Text;
            // Only null or empty text is rejected; no format check happens before the request.
            if (string.IsNullOrEmpty(email))
            {
                SpecterDialog.ShowDialog(Activity, Resource.String.email_is_not_valid);
                return;
            }
            // Services are resolved on the first submit and kept in fields for later ones.
            if (_idSrv == null)
                _idSrv = App.ContainerScope.GetInstance<IdentityService>();
            if (_analytics == null)
                _analytics = App.ContainerScope.GetInstance<IAnalytics>();
            _analytics.TrackEvent("Forgot password", "identity", string.Empty, 0);
            var resp = await _idSrv.ForgotPassRequest(email);
            if (resp.IsOk)
            {
                GoBack();
            }
            // The server message is shown for success and failure alike (a failure carries it as
            // the error), after navigating back on success.
            SpecterDialog.ShowDialog(Activity, resp.Error ?? resp.Message);
        }

        /// <summary>
        /// Assumes the host is LoginActivity; the direct cast throws for any other host.
        /// </summary>
        private void GoBack()
        {
            ((LoginActivity)Activity).ShowSignInScreen();
        }
    }
}
