/*
 * Entry screen of the login flow that offers anonymous sign-in, sign-in and sign-up. The anonymous
 * button and the close control both start anonymous sign-in. The button is swapped for a rotating
 * loader, the identity service signs in, the event is tracked and the host LoginActivity's
 * AfterSignIn is awaited. The sign-in and sign-up buttons hand off to LoginActivity screens.
 * OnResume puts the button back and stops the loader, so the option works again after returning.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using LorneVex.Core.Mobile.Interfaces;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.Auth;

namespace WorkingTimer.App.Fragments
{
    public class LoginCrossroads : Fragment
    {
        private TextView _bSignInAnonym;
        private ImageView _ivSignInAnonymLoader;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with a null root, so the container's layout parameters are not applied to
            // the view.
            var view = inflater.Inflate(Resource.Layout.fragment_login_crossroads, null);

            _ivSignInAnonymLoader = view.FindViewById<ImageView>(Resource.Id.lc_iv_signin_anonym_loader);
            
            _bSignInAnonym = view.FindViewById<TextView>(Resource.Id.lc_b_signin_anonym);
            _bSignInAnonym.Click += async (s, e) =>
            {
                await OnSignInAnonym();
            };

            var bCreateLoginScreen = view.FindViewById<Button>(Resource.Id.lc_b_create_login_screen);
            bCreateLoginScreen.Click += (s, e) =>
            {
                (Activity as LoginActivity).ShowSignInScreen();
            };

            // Closing this screen counts as choosing anonymous sign-in, not as a dismissal.
            view.FindViewById(Resource.Id.fcl_close).Click += async (s, e) =>
            {
                await OnSignInAnonym();
            };

            var bCreateSignUpScreen = view.FindViewById<Button>(Resource.Id.fcl_b_create_screen_sign_up);
            bCreateSignUpScreen.Click += (sender, e) =>
            {
                (Activity as LoginActivity)?.ShowSignUpForm();
            };

            return view;
        }

        /// <summary>
        /// Visibility changes at once, while the animation start is posted to the UI thread. The
        /// returned task is the sign-in itself, which both click handlers await.
        /// </summary>
        private Task OnSignInAnonym()
        {
            _bSignInAnonym.Visibility = ViewStates.Invisible;
            _ivSignInAnonymLoader.Visibility = ViewStates.Visible;
            Activity?.RunOnUiThread(() =>
            {
                var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Activity, Resource.Animation.rotate);
                _ivSignInAnonymLoader.StartAnimation(animation);
            });
            return SignInAnonymous();
        }

        public override void OnResume()
        {
            base.OnResume();
            _bSignInAnonym.Visibility = ViewStates.Visible;
            _ivSignInAnonymLoader.Visibility = ViewStates.Invisible;
            _ivSignInAnonymLoader.ClearAnimation();
        }

        /// <summary>
        /// Sign-in, analytics and AfterSignIn run in that order. AfterSignIn is reached through the
        /// host cast to LoginActivity, so this fragment has to be hosted there.
        /// </summary>
        private async Task SignInAnonymous()
        {
            var scope = App.ContainerScope;
            var idSrv = scope.GetInstance<IdentityService>();
            idSrv.SignInAnonymous();
            var analytics = scope.GetInstance<IAnalytics>();
            analytics.TrackSignIn("anonym", true, string.Empty);
            await (Activity as LoginActivity).AfterSignIn();
        }
    }
}
