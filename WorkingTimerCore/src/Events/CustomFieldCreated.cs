/*
 * Custom-field creation event that adds the parent entity id, the parent entity type and a
 * template id, all as strings, to BaseCustomFieldChanged.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CustomFieldCreated : BaseCustomFieldChanged
    {
        public CustomFieldCreated() { }

        public CustomFieldCreated(Guid customFieldId, long accountId)
            : base(customFieldId, accountId, nameof(CustomFieldCreated))
        { }

        public string ParentEntityId { get; set; }
        public string ParentEntityType { get; set; }
        public string TemplateId { get; set; }
    }
}
