/*
 * Common data of custom-field definition events: derived events pass the field id, the account and
 * their own event type through the protected constructor.
 */
using MassTransit;
using System;

namespace WorkingTimer.Core.Events
{
    /// <summary>
    /// A custom field's definition as created or modified.
    /// </summary>
    public abstract class BaseCustomFieldChanged : CustomFieldEvent
    {
        protected BaseCustomFieldChanged() { }

        /// <summary>
        /// Every call draws a fresh NewId guid and hands it to CustomFieldEvent ahead of the field
        /// id.
        /// </summary>
        protected BaseCustomFieldChanged(Guid customFieldId, long accountId, string eventType)
            : base(NewId.NextGuid(), eventType, customFieldId, accountId)
        { }

        public string DefaultValue { get; set; }
        public string Description { get; set; }
        public bool IsCompany { get; set; }
        public bool IsRequired { get; set; }
        public string MaxValue { get; set; }
        public string MinValue { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
