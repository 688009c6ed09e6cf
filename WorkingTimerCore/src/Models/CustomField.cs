/*
 * Defines a custom field once in an abstract base, and each subclass ties it to a profile, project
 * or work record through that entity's Guid.
 */
namespace WorkingTimer.Core.Models
{
    /// <summary>
    /// A custom field's definition; the subclasses tie it to an entity.
    /// </summary>
    public abstract class CustomField : ICustomField
    {
        public int Id { get; set; }
        public long AccountId { get; set; }
        public System.Guid LastMessageId { get; set; }
        public string DefaultValue { get; set; }
        public string Description { get; set; }
        public bool IsCompany { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// MinValue, MaxValue and DefaultValue are plain strings whatever Type holds.
        /// </summary>
        public string MaxValue { get; set; }
        public string MinValue { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Of the three subclasses, only this one also carries a navigation reference besides the Guid.
    /// </summary>
    public class ProfileCustomField : CustomField
    {
        public System.Guid ProfileId { get; set; }
        public Profile Profile { get; set; }
    }

    public class ProjectCustomField : CustomField
    {
        public System.Guid ProjectId { get; set; }
    }

    public class WorkRecordCustomField : CustomField
    {
        public System.Guid WorkRecordId { get; set; }
    }
}
