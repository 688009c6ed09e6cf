// A plain stand-in of the Android platform for running the app on .NET: Android.Net (Uri and a
// connectivity manager that reports the network as connected).
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _value;

        private Uri(string value) { _value = value; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => _value;
    }

    public sealed class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }

    public sealed class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }
}
