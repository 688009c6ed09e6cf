/*
 * Title-less dialog that the user cannot cancel. It shows an issue message chosen by a string
 * resource id and a spinning refresh button that invokes the OnRefresh action. The caller puts the
 * message id in a Bundle under the ISSUE key and passes it through SetArguments before showing;
 * OnCreateView reads it again from Arguments.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.Util;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace WorkingTimer.App.Fragments
{
    internal class AppIssueDialog : DialogFragment
    {
        public const string ISSUE = "issue";
        public const string CHECK_GPS = "check-gps";

        public const int ISSUE_NO = 0;
        public const int ISSUE_INTENRET = 1;
        public const int ISSUE_GPS = 2;

        private const int REFRESH_RETRY_TIME = 5000;
        private const int ANIM_TIME = 1000;

        private Dialog _dialog;

        /// <summary>
        /// Write-only. The refresh button invokes it on every click.
        /// </summary>
        public System.Action OnRefresh { private get; set; }

        private int _issueTextId;
        private bool _checkGps;

        private ImageButton _ibRefresh;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.dialog_app_issue, container);

            _ibRefresh = (ImageButton) view.FindViewById(Resource.Id.b_refresh);
            _ibRefresh.Click += (a, b) => OnRefresh.Invoke();

            // Reading Arguments here lets a recreated dialog show its message even though
            // SetArguments was not called on the new instance.
            if (Arguments != null)
                _issueTextId = Arguments.GetInt(ISSUE);
            SetIssueText(_issueTextId, view);
            
            // The full-turn rotation is attached to the refresh button and started at once.
            var anim = new RotateAnimation(0f, 360f);
            anim.RepeatMode = RepeatMode.Restart;
            _ibRefresh.Animation = anim;
            anim.StartNow();

            return view;
        }
        
        public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
        {
            _dialog = base.OnCreateDialog(savedInstanceState);

            _dialog.RequestWindowFeature((int) WindowFeatures.NoTitle);
            _dialog.SetCancelable(false);
            _dialog.SetCanceledOnTouchOutside(false);
            return _dialog;
        }

        public void SetArguments(Android.OS.Bundle args)
        {
            Arguments = args;
            _issueTextId = args.GetInt(ISSUE);
            // _checkGps stays false when the bundle has no CHECK_GPS key.
            _checkGps = args.ContainsKey(CHECK_GPS) && args.GetBoolean(CHECK_GPS);
        }

        public override void Dismiss()
        {
            // base.Dismiss runs only after OnCreateDialog has created the dialog; calls made
            // before that are ignored.
            if (_dialog != null)
            {
                base.Dismiss();
            }
        }

        private void SetIssueText(int resId, View view)
        {
            _issueTextId = resId;

            // With a null view, or a layout without tv_issue, only the id is stored.
            var issueTextView = (TextView) view?.FindViewById(Resource.Id.tv_issue);

            if (issueTextView != null)
                issueTextView.Text = Activity.GetString(resId);
        }
    }
}
