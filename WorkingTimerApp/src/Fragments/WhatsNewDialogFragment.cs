using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;

using System;

using WorkingTimer.App.Implementations;

using Dialog = Android.App.Dialog;

namespace WorkingTimer.App.Fragments
{
    /// <summary>
    /// Whats New DialogPage.
    /// </summary>
    /// <seealso cref="DialogFragment" />
    public class WhatsNewDialogFragment : DialogFragment
    {
        #region Fields

        /// <summary>
        /// The width of the dialog relative to the screen.
        /// </summary>
        private const double DIALOG_WIDTH = 0.85;

        /// <summary>
        /// The height of the dialog relative to the screen.
        /// </summary>
        private const double DIALOG_HEIGHT = 0.85;

        /// <summary>
        /// The dialog.
        /// </summary>
        private Dialog _dialog;

        /// <summary>
        /// The URL to show
        /// </summary>
        private readonly string _url;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WhatsNewDialogFragment"/> class.
        /// </summary>
        public WhatsNewDialogFragment()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WhatsNewDialogFragment"/> class.
        /// </summary>
        public WhatsNewDialogFragment(string url)
        {
            // Only this constructor sets the URL; it is also kept in the arguments so that a
            // fragment recreated through the parameterless constructor can read it in OnCreateView.
            _url = url;
            var args = new Bundle();
            args.PutString(nameof(_url), url);
            Arguments = args;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>The dialog.</returns>
        public static WhatsNewDialogFragment ShowDialog(FragmentManager fManager, string url)
        {
            // A blank or whitespace URL shows nothing and returns null, so callers must handle a
            // null result.
            if (String.IsNullOrWhiteSpace(url)) return null;
            var dialogFragment = new WhatsNewDialogFragment(url);
            // The class name is used as the fragment tag, so a lookup by that tag finds this
            // dialog.
            dialogFragment.Show(fManager, nameof(WhatsNewDialogFragment));
            return dialogFragment;
        }

        /// <summary>
        /// Called to have the fragment instantiate its user interface view.
        /// </summary>
        /// <param name="inflater">The LayoutInflater object that can be used to inflate any views in the fragment.</param>
        /// <param name="container">If non-null, this is the parent view that the fragment's UI should be attached to. The fragment should not add the view itself, but this can be used to generate the LayoutParams of the view.</param>
        /// <param name="savedInstanceState">If non-null, this fragment is being re-constructed from a previous saved state, given here.</param>
        /// <returns>
        /// Return the View for the fragment's UI, or null. This will be added to the fragment container.
        /// </returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflating with the container attaches the layout to it directly, unlike
            // WhatsNewFragment, which passes false.
            var view = inflater.Inflate(Resource.Layout.fragment_whats_new_dialog, container);

            // Close dialog button
            var btnClose = view.FindViewById<ImageButton>(Resource.Id.btnClose);
            btnClose.Click += (o, e) => Dismiss();

            // Webpage Showing What's New
            var webViewWhatsNew = view.FindViewById<WebView>(Resource.Id.webViewWhatsNew);
            // A plain WebViewClient keeps link navigation inside this WebView instead of handing
            // it to an external browser.
            webViewWhatsNew.SetWebViewClient(new WebViewClient());
            webViewWhatsNew.LoadUrl(_url ?? Arguments?.GetString(nameof(_url)));
            // Tapping the page or the root view closes the dialog, in addition to the close
            // button.
            webViewWhatsNew.Click += (o, e) => Dismiss();

            view.Click += (o, e) => Dismiss();

            return view;
        }

        /// <summary>
        /// Creates the dialog without a title, cancelable also by touching outside of it.
        /// </summary>
        /// <param name="savedInstanceState">If the fragment is being re-created from a previous saved state, this is the state.</param>
        /// <returns>
        /// Return the dialog.
        /// </returns>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            _dialog = base.OnCreateDialog(savedInstanceState);

            // The no-title feature has to be requested here, before the dialog's content is set.
            _dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            _dialog.SetCancelable(true);
            _dialog.SetCanceledOnTouchOutside(true);
            return _dialog;
        }

        /// <summary>
        /// Called when the Fragment is visible to the user.  This is generally
        /// tied to <see cref="Activity.OnStart" /> of the containing
        /// Activity's lifecycle.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // The size is set in OnStart because the dialog window only exists after it has been
            // created and shown.
            var displaymetrics = GetDeviceMetrics(Activity);
            // Each side is 85% of the screen, truncated to whole pixels; for example, a 1080 x
            // 1920 screen gives a 918 x 1632 dialog.
            Dialog.Window.SetLayout((int)(displaymetrics.WidthPixels * DIALOG_WIDTH), (int)(displaymetrics.HeightPixels * DIALOG_HEIGHT));
        }

        /// <summary>
        /// Gets the device metrics.
        /// </summary>
        /// <returns>The device metrics.</returns>
        /// <param name="context">Context.</param>
        public static DisplayMetrics GetDeviceMetrics(Android.Content.Context context)
        {
            var metrics = new DisplayMetrics();
            // DefaultDisplay reports the size of the app's display, which may leave out system
            // bars.
            var windowManager = context.GetSystemService(Android.Content.Context.WindowService).JavaCast<IWindowManager>();
            var display = windowManager.DefaultDisplay;
            display.GetMetrics(metrics);
            return metrics;
        }

        #endregion Methods
    }
}
