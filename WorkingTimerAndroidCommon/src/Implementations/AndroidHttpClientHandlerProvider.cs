/*
 * Supplies HttpClient handlers that use the Android native network stack and decompress gzip and
 * deflate responses automatically.
 */
using System.Net.Http;
using Xamarin.Android.Net;
using WorkingTimer.SharedLogic.Interfaces;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class AndroidHttpClientHandlerProvider : IHttpClientHandlerProvider
    {
        public HttpClientHandler Provide()
        {
            // Each call returns a new handler, so no handler is shared between callers.
            return new AndroidClientHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            };
        }
    }
}
