/*
 * Shape of a stored event. It has a local numeric Id and a string EventId, account and entity
 * references, a timestamp, payload and metadata, and two sync flags.
 */
namespace LorneVex.Core.Mobile.Models
{
    public interface IEventDbModel
    {
        /// <summary>
        /// Local event id, mostly used for database.
        /// </summary>
        long Id { get; set; }

        string EventType { get; set; }

        long AccountId { get; set; }

        string EventId { get; set; }

        string EntityId { get; set; }

        string EntityType { get; set; }

        long Timestamp { get; set; }
        object Data { get; set; }
        Metadata Metadata { get; set; }

        bool IsSyncLocaly { get; set; }

        bool IsSyncOnServer { get; set; }
    }
}
