// A plain stand-in of an outside library for running the app on .NET: Xamarin.Android's
// AndroidClientHandler (HTTP through Android's own stack); here it is .NET's HttpClientHandler.
namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}
