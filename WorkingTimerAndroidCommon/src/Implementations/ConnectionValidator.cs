/*
 * Reports connectivity by resolving the name in the static Host through DNS on a pool thread. The
 * task completes with true when an address comes back and false when the lookup throws.
 */
using Android.Content;
using Java.Net;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.Interfaces;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class ConnectionValidator : IConnectionValidator
    {
        private readonly Context _context;

        /// <summary>
        /// The host name resolved; the app's start sets it from BaseConfig.ConnectionCheckHost.
        /// </summary>
        public static string Host { get; set; }

        public ConnectionValidator(Context context)
        {
            _context = context;
        }

        public Task<bool> IsConnected()
        {
            return IsConnected(_context);
        }

        public static Task<bool> IsConnected(Context context)
        {
            var taskSource = new TaskCompletionSource<bool>();
            Task.Run(() =>
            {
                try
                {
                    // Only name resolution is checked, not whether the host answers. The lookup
                    // blocks the pool thread until it succeeds or fails.
                    var ipAddr = InetAddress.GetByName(Host);
                    System.Console.WriteLine(ipAddr.ToString());
                    // The return skips the fallback SetResult(false) below, because setting the
                    // result a second time would throw InvalidOperationException.
                    taskSource.SetResult(!string.IsNullOrEmpty(ipAddr.ToString()));
                    return;
                }
                catch (System.Exception)
                {
                }

                taskSource.SetResult(false);
            });
            return taskSource.Task;
        }
    }
}
