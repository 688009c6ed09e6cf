using System;
using System.Text.RegularExpressions;
using WorkingTimerApp.Core;

namespace WorkingTimer.App
{
    /// <summary>
    /// The app's settings. When the environment variable WT_SERVER_URL gives a server's base
    /// address (such as http://127.0.0.1:5080/), every outside address the app calls points there.
    /// </summary>
    public class AppConfig : BaseConfig
    {
        public const string SERVER_URL_VARIABLE = "WT_SERVER_URL";

        private readonly string _server = Environment.GetEnvironmentVariable(SERVER_URL_VARIABLE)?.TrimEnd('/') + "/";

        private bool HasServer => _server.Length > 1;

        public override string NewApiUrl => HasServer ? _server : base.NewApiUrl;
        public override string IdentityUrl => HasServer ? _server : base.IdentityUrl;
        public override string RefreshIdentityUrl => HasServer ? _server : base.RefreshIdentityUrl;
        public override string ExternalIdentityUrl => HasServer ? _server : base.ExternalIdentityUrl;
        public override string RealtimeApiUrl => HasServer ? _server : base.RealtimeApiUrl;
        public override string ConnectionCheckHost => HasServer ? new Uri(_server).Host : base.ConnectionCheckHost;
        /// <summary>
        /// No message broker runs on the server's machine, so a send there fails within a second
        /// instead of retrying for half a minute.
        /// </summary>
        public override string ServiceBusUri => HasServer
            ? Regex.Replace(base.ServiceBusUri, "sb://[^/]+/", $"sb://{new Uri(_server).Host}/") + ";OperationTimeout=00:00:01"
            : base.ServiceBusUri;
    }
}
