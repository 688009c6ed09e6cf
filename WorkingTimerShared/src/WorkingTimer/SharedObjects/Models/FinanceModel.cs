/*
 * Maps one row of the finance_models table through SQLite attributes, holding a profile's pay
 * rates. It can also write that row as one comma-separated line. ToCSVString emits ten columns in
 * a fixed order and ends with a newline.
 */
using SQLite;
using System;
using System.Globalization;
using System.Text;

namespace WorkingTimer.SharedObjects.Models
{
    /// <summary>
    /// Pay rates for one profile; each rate defaults to 0.
    /// </summary>
    [Table("finance_models")]
    public class FinanceModel
    {

        /// <summary>
        /// Starts at -1 until the database assigns an id.
        /// </summary>
        [Column("id"), PrimaryKey, AutoIncrement, NotNull]
        public long Id { get; set; } = -1;

        /// <summary>
        /// Links the rates to a profile row by its numeric key; it has no initializer, so it holds
        /// 0 until set.
        /// </summary>
        [Column("profile_id")]
        public long ProfileId { get; set; }

        [Column("money_per_hour")]
        public decimal Regular { get; set; } = 0;

        [Column("money_per_overtime")]
        public decimal OverTime { get; set; } = 0;

        [Column("money_per_saturday")]
        public decimal Saturday { get; set; } = 0;

        [Column("money_per_sunday")]
        public decimal Sunday { get; set; } = 0;

        [Column("money_per_holiday")]
        public decimal Holiday { get; set; } = 0;

        [Column("used_shifts")]
        public bool UseShifts { get; set; } = false;

        /// <summary>
        /// The two shift rates are stored and written whatever UseShifts holds; nothing here checks
        /// the flag first.
        /// </summary>
        [Column("money_per_shifts_afternoon")]
        public decimal ShiftAfternoon { get; set; } = 0;
        [Column("money_per_shifts_night")]
        public decimal ShiftNight { get; set; } = 0;

        /// <summary>
        /// Marked Ignore, so it is never read from or written to the table, and ToCSVString leaves
        /// it out.
        /// </summary>
        [Ignore]
        public Guid ProfileGuid { get; set; }

        /// <summary>
        /// One CSV line in column order; decimals use the invariant culture, so a decimal point
        /// is always written.
        /// </summary>
        public string ToCSVString()
        {
            StringBuilder builder = new StringBuilder();
            // Until the row is saved, this first field carries the -1 start value.
            builder.Append(Id);
            builder.Append(",");
            builder.Append(ProfileId);
            builder.Append(",");
            builder.Append(Regular.ToString(CultureInfo.InvariantCulture));
            builder.Append(",");
            builder.Append(OverTime.ToString(CultureInfo.InvariantCulture));
            builder.Append(",");
            builder.Append(Saturday.ToString(CultureInfo.InvariantCulture));
            builder.Append(",");
            builder.Append(Sunday.ToString(CultureInfo.InvariantCulture));
            builder.Append(",");
            builder.Append(Holiday.ToString(CultureInfo.InvariantCulture));
            builder.Append(",");
            // The flag becomes 1 or 0 rather than True or False, so a true UseShifts writes 1.
            builder.Append(UseShifts ? 1 : 0);
            builder.Append(",");
            builder.Append(ShiftAfternoon.ToString(CultureInfo.InvariantCulture));
            builder.Append(",");
            builder.Append(ShiftNight.ToString(CultureInfo.InvariantCulture));
            // Only a line feed ends the line, so several models' lines can be joined into one
            // body; every field is numeric, so none needs quoting.
            builder.Append("\n");

            return builder.ToString();
        }

    }
}
