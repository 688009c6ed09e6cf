/*
 * Fills the app's service collection: first the shared registrations built from the given
 * settings, then the Android-backed singletons. A few are built eagerly here, among them the
 * database, which opens and migrates its file while the container is being set up. The container
 * creates the rest on first request.
 */
using Android.Content;
using LorneVex.Core.Mobile.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.AndroidCommon.Implementations;
using WorkingTimer.AndroidCommon.Providers;
using WorkingTimer.AndroidCommon.Stores;
using WorkingTimer.App.Implementations;
using WorkingTimer.App.Services;
using WorkingTimer.Monitoring;
using WorkingTimer.SharedLogic;
using WorkingTimer.SharedLogic.Auth;
using WorkingTimer.SharedLogic.Interfaces;
using WorkingTimer.SharedObjects.Interfaces;
using WorkingTimerApp.Core;
using WorkingTimerApp.Core.Interfaces;

namespace WorkingTimer.App
{
    /// <summary>
    /// The shared registrations with the app's settings, and the platform's services.
    /// </summary>
    public class AppContainerSetup : ContainerSetup
    {
        private readonly Context _context;
        /// <summary>
        /// Passed to the shared registrations; the app passes its AppConfig, so any server
        /// overrides reach them there.
        /// </summary>
        private readonly BaseConfig _config;

        public AppContainerSetup(Context context, BaseConfig config)
        {
            _context = context;
            _config = config;
        }

        protected override void RegisterDependencies(IServiceCollection cb)
        {
            RegisterCommonDependencies(cb, _config);

            cb.AddSingleton(_context);
            // Built now rather than on first request, so the database file is created or migrated
            // during registration, on the calling thread.
            cb.AddSingleton<ISQLite>(new SQLiteDatabase(_context.FilesDir.AbsolutePath));
            cb.AddSingleton<IPreferenceStore>(new PreferenceStore(_context, "wt"));
            cb.AddSingleton<IAnalytics, Analytics>();
            cb.AddSingleton<IConnectionValidator, ConnectionValidator>();
            cb.AddSingleton<ILocStore, LocStore>();
            cb.AddSingleton<MetadataProvider>();
            // Both interfaces resolve through the concrete MetadataProvider registration, so they
            // share one instance instead of each getting its own.
            cb.AddSingleton<IWTMetadataProvider>(sp => sp.GetService<MetadataProvider>());
            cb.AddSingleton<IMetadataProvider>(sp => sp.GetService<MetadataProvider>());
            cb.AddSingleton<IDeviceInfoProvider, DeviceInfoProvider>();
            cb.AddSingleton<IEmailSender, EmailSender>();
            cb.AddSingleton<IStorageInfo, StorageInfo>();
            cb.AddSingleton<IPermissionValidator, PermissionValidator>();
            cb.AddSingleton<IHttpClientHandlerProvider, AndroidHttpClientHandlerProvider>();
            cb.AddSingleton<IGoogleConnection, GoogleConnection>();
            cb.AddSingleton<IFacebookConnection, FacebookConnection>();
            cb.AddSingleton<ICommandFileStore, CommandFileStore>();
            cb.AddSingleton<IStringProvider, StringProvider>();
            cb.AddSingleton<IExceptionConvertor, AndroidExceptionConvertor>();

            cb.AddSingleton<Payments>();
            cb.AddSingleton<SubscriptionService>();
            cb.AddSingleton<AdsLoader>();
            cb.AddSingleton<AvatarService>();
        }
    }
}
