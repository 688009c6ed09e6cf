/*
 * Response shapes for event sync: an ok flag, a processed count, and errors that each carry type
 * and message text.
 */
using System.Collections.Generic;

namespace WorkingTimer.SharedModels.Models
{
    public class ErpSyncError
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }

    public class EventsSyncResponse
    {
        public bool Ok { get; set; }
        public int Processed { get; set; }
        public IEnumerable<ErpSyncError> Errors { get; set; }
    }
}
