/*
 * Runs after Android reports that this app's package was replaced by an update, and asks
 * CloudManager to reload events with newer handlers.
 */
using System;
using Android.App;
using Android.Content;
using WorkingTimer.SharedLogic.Logic;
using WorkingTimer.SharedLogic.Providers;

namespace WorkingTimer.App.Receivers
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { Intent.ActionMyPackageReplaced })]
    public class AppUpdatedReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context? context, Intent? intent)
        {
            // OnReceive is async void, so the empty catch keeps any failure from reaching the
            // process.
            try {
                var cloudManager = App.ContainerScope.GetInstance<CloudManager>();
                await cloudManager.TryReloadEventsWithNewerHandlers();
            } catch {}
        }
    }
}
