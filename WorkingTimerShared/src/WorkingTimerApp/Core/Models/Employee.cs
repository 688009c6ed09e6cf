/*
 * sqlite-net row for the employees table. Email, company id and the entity id string are required;
 * first name, last name and profile id are optional, alongside a confirmation flag. CreatedAt
 * defaults to construction time and is stored only through Timestamp.
 */
using System;
using SQLite;

namespace WorkingTimerApp.Core.Models
{
    [Table(DbNames.TABLE_EMPLOYEES)]
    public class Employee
    {
        [Column(DbNames.COLUMN_ID_NAME)]
        [PrimaryKey]
        [AutoIncrement]
        [NotNull]
        public int Id { get; set; }

        [Column(DbNames.COLUMN_ACCOUNT_ID)]
        [NotNull]
        public long AccountId { get; set; }

        /// <summary>
        /// Same conversion as in Company: Unix milliseconds from CreatedAt going out, and CreatedAt
        /// rebuilt at offset zero on load.
        /// </summary>
        [Column(DbNames.COLUMN_TIMESTAMP)]
        [NotNull]
        public long Timestamp { get => CreatedAt.ToUnixTimeMilliseconds(); set => CreatedAt = DateTimeOffset.FromUnixTimeMilliseconds(value); }

        [Column(DbNames.Employees.email)]
        [NotNull]
        public string Email { get; set; }

        [Column(DbNames.Employees.company_id)]
        [NotNull]
        public int CompanyId { get; set; }

        [Column(DbNames.Employees.first_name)]
        public string FirstName { get; set; }

        [Column(DbNames.Employees.last_name)]
        public string LastName { get; set; }

        [Column(DbNames.Employees.profile_id)]
        public string ProfileId { get; set; }

        [Column(DbNames.Employees.is_confirmed)]
        public bool IsConfirmed { get; set; }

        [Ignore]
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;

        [Column(DbNames.Employees.entity_id)]
        [NotNull]
        public string EntityId { get; set; }
    }
}
