using System;

namespace WorkingTimer.Core.Models
{
    /// <summary>
    /// A day note of one profile, as a snapshot carries it.
    /// </summary>
    public class Note : BaseModel
    {
        public Guid ProfileGuid { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public string Content { get; set; }
    }
}
