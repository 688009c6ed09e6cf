/*
 * Model of an employee's work request in a company; its history items and related entity ids are
 * stored through JSON string properties that mirror the typed collections.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using WorkingTimer.Core.Enums;

namespace WorkingTimer.Core.Models
{
    public class WorkRequest
    {
        public int Id { get; set; }
        public Guid EntityId { get; set; }
        public Guid CompanyId { get; set; }
        public Guid EmployeeId { get; set; }
        public long AccountId { get; set; }
        public WorkRequestType RequestType { get; set; }

        public WorkRequestState State { get; set; }

        /// <summary>
        /// Defaults to the UTC time at which the object was constructed.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

        public Guid LastMessageId { get; set; }

        public RequestHistoryItem[] RequestHistory { get; set; } = Array.Empty<RequestHistoryItem>();

        /// <summary>
        /// Each read serializes RequestHistory anew; writing null resets it to an empty array
        /// instead of storing null.
        /// </summary>
        public string RequestHistoryJson
        {
            get => JsonConvert.SerializeObject(RequestHistory);
            set => RequestHistory = value == null
                ? Array.Empty<RequestHistoryItem>()
                : JsonConvert.DeserializeObject<RequestHistoryItem[]>(value);
        }

        public List<Guid> RelatedEntityIds { get; set; } = new List<Guid>();

        /// <summary>
        /// Follows the same pattern: an empty list reads as "[]", and assigning null yields a new
        /// empty list.
        /// </summary>
        public string RelatedEntityIdsJson
        {
            get => JsonConvert.SerializeObject(RelatedEntityIds);
            set => RelatedEntityIds = value == null
                ? new List<Guid>()
                : JsonConvert.DeserializeObject<List<Guid>>(value);
        }
    }
}
