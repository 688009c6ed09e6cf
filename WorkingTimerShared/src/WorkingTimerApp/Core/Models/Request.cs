#nullable enable
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel.DataAnnotations;
using WorkingTimer.Core.Enums;

namespace WorkingTimerApp.Core.Models
{
    [Table("requests")]
    public class Request
    {
        [Column("id"), PrimaryKey, AutoIncrement, NotNull]
        public int Id { get; set; }

        /// <summary>
        /// ID of account
        /// </summary>
        [Column("account_id"), NotNull]
        public long AccountId { get; set; }

        /// <summary>
        /// ID of company entity
        /// </summary>
        [Column("entity_id"), NotNull]
        public Guid EntityId { get; set; }

        /// <summary>
        /// ID of company context
        /// </summary>
        [Column("company_id"), NotNull]
        public Guid CompanyId { get; set; }

        /// <summary>
        /// Sender of the request
        /// </summary>
        [Column("sender"), NotNull]
        public string Sender { get; set; } = default!;

        /// <summary>
        /// Time when request was created. Representing by long as unix timestamp in ms
        /// </summary>
        [Column("created_at"), NotNull]
        public long Timestamp
        {
            // Stored as Unix milliseconds so the column sorts and compares as a number; the offset
            // is dropped on the way in, and reading back always yields a UTC offset.
            get => CreatedAt.ToUnixTimeMilliseconds();
            set => CreatedAt = DateTimeOffset.FromUnixTimeMilliseconds(value);
        }

        /// <summary>
        /// Type of request
        /// </summary>
        [Column("type"), NotNull]
        public int RequestType { get; set; }

        /// <summary>
        /// Creator of request
        /// </summary>
        [Column("sender_id"), NotNull]
        public long SenderId { get; set; }

        /// <summary>
        /// Receiver of requets
        /// </summary>
        [Column("receiver_id"), NotNull]
        public long ReceiverId { get; set; }

        /// <summary>
        /// Name of receiver of requets
        /// </summary>
        [Column("receiver_name"), NotNull]
        public string ReceiverName { get; set; } = default!;

        [Column("state")]
        public WorkRequestState State { get; set; }

        /// <summary>
        /// History as JSON
        /// </summary>
        [Column("history")]
        public string HistoryJson
        {
            // History is kept in one column as a JSON array; an empty history is stored as "[]".
            get => JsonConvert.SerializeObject(History);
            // A null column maps to an empty array so callers never see null history.
            set => History = value == null ? Array.Empty<RequestHistoryItem>() : JsonConvert.DeserializeObject<RequestHistoryItem[]>(value);
        }


        /// <summary>
        /// CreatedAt is not a column itself; it is persisted only through Timestamp.
        /// </summary>
        [Ignore]
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;

        [Ignore]
        public RequestHistoryItem[] History { get; set; } = Array.Empty<RequestHistoryItem>();
    }


    public class RequestHistoryItem
    {
        public WorkRequestState State { get; set; }
        
        public DateTimeOffset CreatedAt { get; set; }

        public string? Comment { get; set; }
    }
}
