// A plain stand-in of the Android platform for running the app on .NET: the org.json package.
// The app imports the namespace (WorkingTimerAndroidCommon's FacebookConnection.cs) but calls nothing in it; C# needs a
// type for the namespace to exist, so only org.json's exception stands here.
namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }
}
