using System.Collections.Generic;

namespace LorneVex.Core.Mobile.Models
{
    /// <summary>
    /// Result of an events sync call, with a count of processed items and the failures.
    /// </summary>
    public class EventsSyncResponse
    {
        /// <summary>
        /// Is true when the response status code is 200
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// Number of processed items
        /// </summary>
        public int Processed { get; set; }

        /// <summary>
        /// The list of failed items.
        /// For more information check the Type property.
        /// </summary>
        public IEnumerable<EventSyncError> Errors { get; set; }
    }

    public class EventSyncError
    {
        /// <summary>
        /// Tells what kind of failure happened to one item.
        /// </summary>
        public string Type { get; set; }

        public string Message { get; set; }
    }
}
