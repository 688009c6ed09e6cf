/*
 * Event that records a purchase state for an account. All of it is built in the constructor.
 * EventId and EntityId come fresh from MassTransit's NewId, so constructing the same payment twice
 * gives two distinct events.
 */
using System;
using MassTransit;
using LorneVex.Core.Interfaces;
using WorkingTimer.Core.Interfaces;

namespace WorkingTimer.SharedObjects.Events
{
    public class PaymentEvent : IWtEvent
    {
        public long Id { get; set; }
        public Guid EntityId { get; set; }
        /// <summary>
        /// Version is fixed at 1 and has no setter.
        /// </summary>
        public int Version => 1;
        public string EventType { get; set; }
        public Guid ProfileGuid { get; set; }
        public Guid EventId { get; set; }
        public string EntityType { get; set; }
        public long Timestamp { get; set; }
        public long AccountId { get; set; }
        public string ProductId { get; set; }
        public string Token { get; set; }
        public WTPurchaseState State { get; set; }

        public PaymentEvent(long accountId, string pid, string token, WTPurchaseState state, DateTime transDate)
        {
            EventType = "Payment";
            // ProfileGuid is left empty; the event is tied to AccountId rather than to a profile.
            ProfileGuid = Guid.Empty;
            EventId = NewId.NextGuid();
            EntityId = NewId.NextGuid();
            EntityType = "payment";
            AccountId = accountId;
            // The Timestamp is in Unix milliseconds. The DateTimeOffset constructor treats a Local
            // or Unspecified transDate as local time and a Utc one as offset zero, so the Kind
            // changes the stored value.
            Timestamp = new DateTimeOffset(transDate).ToUnixTimeMilliseconds();
            ProductId = pid;
            Token = token;
            State = state;
        }
    }
}
