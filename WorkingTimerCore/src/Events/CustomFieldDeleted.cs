/*
 * Deletion event for a custom field, built directly on CustomFieldEvent with a freshly generated
 * event id.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class CustomFieldDeleted : CustomFieldEvent
    {
        public CustomFieldDeleted() { }

        public CustomFieldDeleted(Guid customFieldId, long accountId, string parentEntityType)
        : base(NewId.NextGuid(), nameof(CustomFieldDeleted), customFieldId, accountId)
        {
            // Stored alongside the base ids; no parent entity id is carried.
            ParentEntityType = parentEntityType;
        }

        public string ParentEntityType { get; set; }
    }
}
