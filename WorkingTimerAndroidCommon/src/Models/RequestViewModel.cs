/*
 * Display model for one request entry: text fields ready to show, plus the entity Guid and a
 * numeric request type.
 */
using System;

namespace WorkingTimer.AndroidCommon.Models {
    public class RequestViewModel {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Date { get; set; }
        public string Sender { get; set; }
        public Guid EntityId { get; set; }
        public string State { get; set; }
        public int RequestType { get; set; }
    }
}
