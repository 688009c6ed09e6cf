using System;
using System.Threading;
using Android.App;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.AndroidCommon.Implementations;

namespace WorkingTimer.App
{
    /// <summary>
    /// The application: builds the container before any activity exists and keeps the app-wide
    /// state the screens share.
    /// </summary>
    [Application]
    public class App : Application
    {
        public static IServiceScope ContainerScope { get; private set; }

        public static bool IsOnForeground { get; set; }

        /// <summary>
        /// Ends the sync loop and the realtime queue when the app goes away; each start of the app
        /// has its own.
        /// </summary>
        public static CancellationTokenSource CancellationTokenSource { get; private set; }

        public App(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            CancellationTokenSource = new CancellationTokenSource();
            var config = new AppConfig();
            ConnectionValidator.Host = config.ConnectionCheckHost;
            ContainerScope = new AppContainerSetup(this, config).CreateContainer().CreateScope();
        }
    }
}
