/*
 * Holds the cloud event sync loop back until the static CanSync flag is set, polling it every 2
 * seconds, then starts CloudManager's loop with the same token.
 */
using System.Threading;
using System.Threading.Tasks;
using WorkingTimer.SharedLogic.Logic;

namespace WorkingTimer.SharedLogic.Services
{
    public class EventSyncService
    {
        private readonly CloudManager _cloudManager;
        public static bool CanSync { get; set; }

        #region Constructors

        public EventSyncService(CloudManager cloudManager)
        {
            _cloudManager = cloudManager;
        }

        #endregion

        public async Task StartSync(CancellationToken clToken)
        {
            while (!clToken.IsCancellationRequested && !CanSync)
            {
                await Task.Delay(2000);
            }
            // Cancellation during the wait also falls through to here, passing the cancelled token
            // on.
            await _cloudManager.StartEventSyncLoop(clToken, false);
        }
    }
}
