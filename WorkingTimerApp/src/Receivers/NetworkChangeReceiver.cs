/*
 * Reacts to Wi-Fi state broadcasts. After a short pause it checks whether the device has a
 * connected active network, and if so reloads subscription info from SubscriptionService and then
 * notifies SubscriptionObservable.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Microsoft.Extensions.DependencyInjection;
using WorkingTimer.App.Services;
using WorkingTimer.SharedObjects.Observables;

namespace WorkingTimer.App.Receivers
{
    [BroadcastReceiver(Enabled = true)]
    public class NetworkChangeReceiver : BroadcastReceiver
    {
        private ConnectivityManager? connectivityManager;

        private ConnectivityManager? ConnectivityManager {
            get {
                // The cached manager is fetched again when it is missing or when its Java handle
                // is zero, which means the Java peer is gone.
                if (connectivityManager == null ||
                    connectivityManager.Handle == System.IntPtr.Zero)
                {
                    connectivityManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService) as ConnectivityManager;
                }
                return connectivityManager;
            }
        }

        public override async void OnReceive(Context? context, Intent? intent)
        {
            if (intent.Action != "android.net.wifi.STATE_CHANGE") return;

            await Task.Delay(500);

            // Comparing to true makes a missing manager or a missing active network count as
            // disconnected.
            var isConnected = ConnectivityManager?.ActiveNetworkInfo?.IsConnected == true;

            if (isConnected) {
                var srvProvider = App.ContainerScope.ServiceProvider;

                var subSrv = srvProvider.GetService<SubscriptionService>();
                // Loading with notifyObs false leaves the notification to the explicit call below,
                // which runs after the load completes.
                await subSrv.LoadSubscriptionInfo(notifyObs: false);

                var subObs = srvProvider.GetService<SubscriptionObservable>();
                await subObs.Notify();
            }
        }
    }
}
