using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using AndroidX.Fragment.App;
using WorkingTimer.SharedLogic.Logic;
using static WorkingTimer.App.App;

namespace WorkingTimer.App.Fragments
{
    /// <summary>
    /// Class WhatsNewFragment.
    /// Implements the <see cref="AndroidX.Fragment.App.Fragment" />
    /// </summary>
    /// <seealso cref="AndroidX.Fragment.App.Fragment" />
    public class WhatsNewFragment : Fragment
    {
        #region Methods

        /// <summary>
        /// Called to have the fragment instantiate its user interface view.
        /// </summary>
        /// <param name="inflater">The LayoutInflater object that can be used to inflate any views in the fragment.</param>
        /// <param name="container">If non-null, this is the parent view that the fragment's UI should be attached to.The fragment should not add the view itself, but this can be used to generate the LayoutParams of the view.</param>
        /// <param name="savedInstanceState">If non-null, this fragment is being re-constructed from a previous saved state as given here.</param>
        /// <returns>Return the View for the fragment's UI, or null.</returns>
        /// <remarks>
        /// It is recommended to <b>only</b> inflate the layout in this method and move
        /// logic that operates on the returned View to <see cref="OnViewCreated" />.
        /// If you return a View from here, you will later be called in
        /// <see cref="OnDestroyView" /> when the view is being released.
        /// </remarks>
        /// <formatter:wrap>
        /// true
        /// </formatter:wrap>
        /// <formatter:keep-lines>
        /// 0
        /// </formatter:keep-lines>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This calls the base OnCreate, not OnCreateView, from inside view creation.
            base.OnCreate(savedInstanceState);
            // Passing false inflates without attaching, so the framework adds the returned view to
            // the container itself.
            var view = inflater.Inflate(Resource.Layout.fragment_whats_new, container, false);

            // Webpage Showing What's New
            var webView = view.FindViewById<WebView>(Resource.Id.webViewWhatsNew);
            webView.SetWebViewClient(new WebViewClient());
            // The URL comes from WhatsNewManager through the container scope.
            var url = ContainerScope.GetInstance<WhatsNewManager>().GetWhatsNewUrl();
            if (string.IsNullOrEmpty(url))
            {
                // An empty or null URL falls back to this fixed page.
                url = "https://timetracker.example/whatsnew/android";
            }
            webView.LoadUrl(url);

            return view;
        }

        #endregion Methods
    }
}
