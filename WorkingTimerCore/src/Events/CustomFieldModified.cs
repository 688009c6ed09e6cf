/*
 * Custom-field modification event that adds the parent entity id and type, as strings, to
 * BaseCustomFieldChanged.
 */
using System;

namespace WorkingTimer.Core.Events
{
    public class CustomFieldModified : BaseCustomFieldChanged
    {
        public CustomFieldModified() { }

        public CustomFieldModified(Guid customFieldId, long accountId)
            : base(customFieldId, accountId, nameof(CustomFieldModified))
        { }

        public string ParentEntityId { get; set; }
        public string ParentEntityType { get; set; }
    }
}
