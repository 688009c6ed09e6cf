/*
 * Hosts a web view that loads the FAQ page inside the app.
 */
using Android.Views;
using Android.Webkit;
using AndroidX.Fragment.App;
using Android.OS;

namespace WorkingTimer.App.Fragments
{

    public class FaqFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var view = inflater.Inflate(Resource.Layout.fragment_faq, container, false);
            var webView = view.FindViewById<WebView>(Resource.Id.wvFaq);
            // A plain WebViewClient keeps link navigation inside this web view instead of handing
            // it to an external browser.
            webView.SetWebViewClient(new WebViewClient());

            var faqUrl = string.Empty;
            // The built-in FAQ address is loaded whenever faqUrl has no value.
            if (string.IsNullOrEmpty(faqUrl))
            {
                faqUrl = "https://timesheet-help.example/faq";
            }
            webView.LoadUrl(faqUrl);

            return view;
        }
    }
}
