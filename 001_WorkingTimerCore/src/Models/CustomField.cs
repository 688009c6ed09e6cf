namespace WorkingTimer.Core.Models
{
    /// <summary>
    /// Custom field attached to a profile through ProfileId.
    /// </summary>
    public class ProfileCustomField : CustomField
    {
        public System.Guid ProfileId { get; set; }
        public Profile Profile { get; set; }
    }

    /// <summary>
    /// Custom field attached to a project through ProjectId.
    /// </summary>
    public class ProjectCustomField : CustomField
    {
        public System.Guid ProjectId { get; set; }
    }

    public class WorkRecordCustomField : CustomField
    {
        public System.Guid WorkRecordId { get; set; }
    }
}
