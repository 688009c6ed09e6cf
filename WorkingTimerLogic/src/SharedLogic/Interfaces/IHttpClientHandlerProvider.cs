using System.Net.Http;

namespace WorkingTimer.SharedLogic.Interfaces
{
    /// <summary>
    /// Each gate calls this only once, when its static client is first created, so later returned
    /// handlers are never used.
    /// </summary>
    public interface IHttpClientHandlerProvider
    {
        /// <summary>
        /// Returns HttpClientHandler.
        /// HttpClientHandler is derived from the HttpMessageHandler class and is used
        /// to send an HTTP request and receive an HTTP response from a resource
        /// identified by a URI.
        /// </summary>
        HttpClientHandler Provide();
    }
}
