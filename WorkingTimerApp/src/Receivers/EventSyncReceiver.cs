/*
 * Broadcast receiver type that exposes the INTENT_FILTER_ACTION string for intents addressed to
 * it.
 */
using Android.Content;

namespace WorkingTimer.App.Receivers
{
    [BroadcastReceiver]
    public class EventSyncReceiver : BroadcastReceiver
    {
        public const string INTENT_FILTER_ACTION = "com.lornevex.workingtimer.counter";
        
        public override void OnReceive(Context? context, Intent? intent)
        {
        }
    }
}
