/*
 * Deletion event for a custom field template; it generates a new event id and passes the template
 * id as the entity id.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    public class CustomFieldTemplateDeleted : CustomFieldTemplateEvent
    {
        public CustomFieldTemplateDeleted() { }

        public CustomFieldTemplateDeleted(Guid customFieldTemplateId, long accountId)
        : base(NewId.NextGuid(), 
               nameof(CustomFieldTemplateDeleted), 
               customFieldTemplateId, accountId) { }
    }
}
