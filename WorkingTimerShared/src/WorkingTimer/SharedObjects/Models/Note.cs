/*
 * SQLite row holding one note's text for a profile's day, month and year, with a CSV line writer.
 */
using SQLite;
using System;
using System.Text;

namespace WorkingTimer.SharedObjects.Models
{
    [Table("notes")]
    public class Note
    {
        [Column("id"), PrimaryKey, AutoIncrement, NotNull]
        public long Id { get; set; }

        /// <summary>
        /// -1 marks a note whose profile is not yet assigned.
        /// </summary>
        [Column("profile_id"), NotNull]
        public long ProfileId { get; set; } = -1;

        [Column("day")]
        public int Day { get; set; }

        [Column("month")]
        public int Month { get; set; }

        [Column("year")]
        public int Year { get; set; }

        [Column("content")]
        public string Content { get; set; } = "";

        [Ignore]
        public Guid ProfileGuid { get; set; }


        /// <summary>
        /// Writes Id, ProfileId, Day, Month, Year and Content in that order, separated by commas
        /// and ended by a newline. Content is appended as is, so any comma or newline inside it
        /// appears unchanged in the line.
        /// </summary>
        public string ToCSVString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(Id);
            builder.Append(",");
            builder.Append(ProfileId);
            builder.Append(",");
            builder.Append(Day);
            builder.Append(",");
            builder.Append(Month);
            builder.Append(",");
            builder.Append(Year);
            builder.Append(",");
            builder.Append(Content);
            builder.Append("\n");

            return builder.ToString();
        }

    }
}
