/*
 * Broadcast receiver that forwards the counter's elapsed-time and pause-time text to the main
 * screen, posting the update through RunOnUiThread.
 */
using Android.Content;

namespace WorkingTimer.App.Services
{
    /// <summary>
    /// Hands the counter's ticks to the main screen.
    /// </summary>
    public class CounterReceiver : BroadcastReceiver
    {
        private readonly MainActivity _activity;

        public CounterReceiver(MainActivity activity)
        {
            _activity = activity;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _activity.RunOnUiThread(() => _activity.UpdateCountingStatus(
                intent.GetStringExtra(CounterService.EXTRA_STATUS), intent.GetStringExtra(CounterService.EXTRA_PAUSE)));
        }
    }
}
