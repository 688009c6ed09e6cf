/*
 * Sends a database dump together with a stored "dump" preference value to the developer endpoint,
 * at most about once a day. A semaphore lets one send run at a time, and the time of the last
 * successful send, kept in preferences as Unix milliseconds, decides whether a new send is due.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LorneVex.Core.Mobile.Interfaces;
using WorkingTimer.SharedLogic.API;

namespace WorkingTimer.SharedLogic.Logic {
    public class DumpManager {
        private readonly IPreferenceStore prefStore;
        private readonly MetaInfoApiGate apiGate;
        private readonly ISQLite sqlite;
        /// <summary>
        /// Lets one caller in at a time, so two overlapping calls cannot both pass the daily check
        /// and send twice.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public DumpManager(IPreferenceStore prefStore, MetaInfoApiGate apiGate, ISQLite sqlite) {
            this.prefStore = prefStore;
            this.apiGate = apiGate;
            this.sqlite = sqlite;
        }

        public async Task SendDumpData() {
            try {
                await this._semaphore.WaitAsync();
                var lastSendTick = this.prefStore.GetValue<long>("last_dump_send_time", 0);
                if (lastSendTick > 0) {
                    var lastSend = DateTimeOffset.FromUnixTimeMilliseconds(lastSendTick);
                    // Example: a last send 20 hours ago gives about 0.83 days, so the call returns
                    // without sending, and the finally still releases the semaphore.
                    if ((DateTimeOffset.UtcNow - lastSend).TotalDays < 1) {
                        return;
                    }
                }

                try {
                    //dont crash on dump sent if no db on sdcard
                    var sqliteDump = await this.sqlite.GetDatabaseDump();
                    var dumpData = this.prefStore.GetValue<string>("dump", null);

                    var data = JsonConvert.SerializeObject(new {
                        sqliteDump,
                        dumpData
                    });

                    await this.apiGate.SendDataToDeveloper(data);
                    // The timestamp is saved only after SendDataToDeveloper returns, so a failed
                    // dump or send is swallowed and tried again on the next call.
                    this.prefStore.SetValue("last_dump_send_time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                }
                catch {
                    //ignore any error
                }
            }
            finally {
                this._semaphore.Release();
            }
        }
    }
}
