/*
 * A project with a planned start and deadline, actual start and end, an optional customer and
 * budget, an archive flag and a fiscal year.
 */
using System;
using System.Collections.Generic;

namespace WorkingTimer.Core.Models
{
    public class Project : BaseModel
    {
        public string Name { get; set; }
        public DateTimeOffset? Start { get; set; }
        public DateTimeOffset? Deadline { get; set; }
        public DateTimeOffset? ActualStart { get; set; }
        public DateTimeOffset? ActualEnd { get; set; }
        public string Desc { get; set; }
        public Guid? CustomerGuid { get; set; }
        public decimal? Budget { get; set; }
        public bool IsArchived { get; set; }
        public int FiscalYear { get; set; }
        public bool CanBeDeleted { get; set; }

        /// <summary>
        /// Tags and custom fields are linked through join entities, not directly.
        /// </summary>
        public virtual ICollection<ProjectToTag> ToTags { get; set; }
        public virtual ICollection<ProjectCustomField> ToCustomFields { get; set; }
    }
}
