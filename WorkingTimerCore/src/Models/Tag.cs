/*
 * Defines tags and the join entities that link a tag to profiles, projects and work records
 * many-to-many. Each join holds the tag's id and reference plus the int id and reference of the
 * other side.
 */
using System.Collections.Generic;

namespace WorkingTimer.Core.Models
{

    public abstract class EntityToTag
    {
        public int TagId { get; set; }
        public Tag Tag { get; set; }
    }
    public class ProfileToTag : EntityToTag
    {
        /// <summary>
        /// The join uses the profile's int Id from BaseModel, not its ProfileGuid or EntityId.
        /// </summary>
        public int ProfileId { get; set; }
        public Profile Profile { get; set; }
    }
    public class ProjectToTag : EntityToTag
    {
        public int ProjectId { get; set; }
        public Project Project { get; set; }
    }

    /// <summary>
    /// Each collection holds this tag's join rows for one kind of entity.
    /// </summary>
    public class Tag : BaseModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsCompany { get; set; }

        public ICollection<WorkRecordToTag> ToWorkRecords { get; set; }
        public ICollection<ProfileToTag> ToProfiles { get; set; }
        public ICollection<ProjectToTag> ToProjects { get; set; }
    }

    public class WorkRecordToTag : EntityToTag
    {
        public int WorkRecordId { get; set; }
        public WorkRecord WorkRecord { get; set; }
    }
}
