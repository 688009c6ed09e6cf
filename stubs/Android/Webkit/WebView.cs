// A plain stand-in of the Android platform for running the app on .NET: WebView. It keeps the
// address it was asked to load (no page is fetched or drawn).
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
    public class WebView : FrameLayout
    {
        public WebView(Context context) : base(context) { }

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Url { get; private set; }

        public void LoadUrl(string url) => Url = url;

        public void SetWebViewClient(WebViewClient client) { }
    }

    public class WebViewClient : Java.Lang.Object { }
}
