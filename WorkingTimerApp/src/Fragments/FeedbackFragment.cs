/*
 * Collects a feedback message and sends it through ServiceApiGate as a FeedbackCommand with app
 * metadata attached. Anonymous users and users with no identity also type an email address. The
 * save button's handler calls SendFeedback. SendFeedback checks the input; on a failed check it
 * shows its own toast and returns null, otherwise it returns the gate's true/false result. On true
 * the fragment navigates back through whichever host activity it sits in, then thanks the user.
 * OnCreateView must run before OnActivityCreated or SetIsIdeas, since both use views it looks up.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using WorkingTimer.AndroidCommon.CustomElements;
using WorkingTimer.SharedLogic.API;
using WorkingTimer.SharedObjects.Auth;
using WorkingTimer.SharedObjects.Commands;
using WorkingTimer.SharedObjects.Interfaces;
using AndroidX.Fragment.App;
using System.Net.Mail;
using System.Threading.Tasks;
using System;

namespace WorkingTimer.App.Fragments
{
    public class FeedbackFragment : Fragment
    {
        private TextView _tvEmail;
        private EditText _etEmail;
        private EditText _etMessage;
        private LoadingButton _lbSave;
        private TextView _tvTitle;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_feedback, container, false);
            _tvEmail = view.FindViewById<TextView>(Resource.Id.fragment_feedback_tv_email);
            _etEmail = view.FindViewById<EditText>(Resource.Id.fragment_feedback_et_email);
            _etMessage = view.FindViewById<EditText>(Resource.Id.fragment_feedback_et_message);
            _lbSave = view.FindViewById<LoadingButton>(Resource.Id.fragment_feedback_lb_save);
            _tvTitle = view.FindViewById<TextView>(Resource.Id.fragment_feedback_tv_title);
            // The loading state and the disabled button last for the whole send. The finally block
            // restores both even if SendFeedback throws, so the button is usable again afterwards.
            _lbSave.Click += async (s, e) =>
            {
                _lbSave.SetIsLoading(true);
                try
                {
                    _lbSave.Enabled = false;
                    var resp = await SendFeedback();

                    // resp has three states: null means a check already showed its own message, so
                    // neither branch runs for it.
                    if (resp == true)
                    {
                        // Navigates back first, then shows the thanks toast.
                        GoBack();
                        ShowMessage(Resource.String.thanks_email);
                    }
                    else if (resp == false)
                    {
                        ShowMessage(Resource.String.send_my_suggestion_fail);
                    }
                }
                finally
                {
                    _lbSave.Enabled = true;
                    _lbSave.SetIsLoading(false);
                }
            };
            view.FindViewById<Button>(Resource.Id.fragment_feedback_b_back).Click += (s, e) =>
            {
                GoBack();
            };
            return view;
        }

        /// <summary>
        /// Chooses the back action by host type: MainActivity goes back, LoginActivity returns to
        /// sign-in, and any other host does nothing.
        /// </summary>
        private void GoBack()
        {
            if (Activity is MainActivity a)
                a.GoBack();
            else if (Activity is LoginActivity b)
                b.ShowSignInScreen();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            var identity = App.ContainerScope.GetInstance<Identity>();
            // Anonymous users and users with no identity type an address; signed-in users send
            // the account email instead.
            var emailVisibility = identity.IsSignInAnonymous() || !identity.HasSomeIdentity() ? ViewStates.Visible : ViewStates.Gone;
            _etEmail.Visibility = emailVisibility;
            _tvEmail.Visibility = emailVisibility;
        }

        /// <summary>
        /// Switches the title between the suggestion and problem wording; OnCreateView must have
        /// run so that _tvTitle is set.
        /// </summary>
        public void SetIsIdeas(bool isIdeas)
        {
            _tvTitle.SetText(isIdeas ? Resource.String.send_my_suggestion : Resource.String.send_my_problem);
        }

        private Task<bool?> SendFeedback()
        {
            var scope = App.ContainerScope;
            var identity = scope.GetInstance<Identity>();
            string email = _etEmail.Text;
            string content = _etMessage.Text;

            // Same condition as OnActivityCreated, so the typed address is checked only when its
            // field is visible; otherwise the account email is sent and the field is ignored.
            if (identity.IsSignInAnonymous() || !identity.HasSomeIdentity())
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    ShowMessage(Resource.String.email_is_not_valid);
                    return Task.FromResult<bool?>(null);
                }
                try
                {
                    // The MailAddress constructor throws on a malformed address. The instance is
                    // discarded and serves only as a format check.
                    new MailAddress(email);
                }
                catch
                {
                    ShowMessage(Resource.String.email_is_not_valid);
                    return Task.FromResult<bool?>(null);
                }
            }
            else
            {
                email = identity.Account.Email;
            }
            // Content is checked after the email, so when both are invalid only the email message
            // appears.
            if (string.IsNullOrWhiteSpace(content))
            {
                ShowMessage(Resource.String.message_is_empty);
                return Task.FromResult<bool?>(null);
            }
            var apiGate = scope.GetInstance<ServiceApiGate>();
            var mtdprv = scope.GetInstance<IWTMetadataProvider>();
            var metadata = mtdprv.ProvideForWT();
            var command = new FeedbackCommand
            {
                Email = email,
                Content = content,
                Metadata = metadata
            };
            // The task is returned unawaited; the click handler awaits it.
            return apiGate.SendFeedback(command);
        }

        /// <summary>
        /// Posts the toast to the UI thread; if the fragment is detached (Activity is null) the
        /// message is dropped.
        /// </summary>
        private void ShowMessage(int resId)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, resId, ToastLength.Short).Show();
            });
        }
    }
}
