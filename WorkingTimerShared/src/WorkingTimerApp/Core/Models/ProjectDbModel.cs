/*
 * sqlite-net row for the projects table. Name, account, archive flag, entity id string and fiscal
 * year are required; budget, description, deadline and start date are optional. AccountId is an
 * int here, while the other models in this folder use long.
 */
using SQLite;

namespace WorkingTimerApp.Core.Models
{
    [Table(DbNames.TABLE_PROJECTS)]
    public class ProjectDbModel
    {
        [Column(DbNames.COLUMN_ID_NAME)]
        [PrimaryKey]
        [AutoIncrement]
        [NotNull]
        public int Id { get; set; }

        [Column(DbNames.Projects.name)]
        [NotNull]
        public string Name { get; set; }

        [Column(DbNames.Projects.account_id)]
        [NotNull]
        public int AccountId { get; set; }

        [Column(DbNames.Projects.is_archived)]
        [NotNull]
        public bool IsArchived { get; set; }

        [Column(DbNames.Projects.budget)]
        public decimal? Budget { get; set; }

        [Column(DbNames.Projects.description)]
        public string Desc { get; set; }

        /// <summary>
        /// Deadline and Start are nullable long values, so an unset date is stored as SQL NULL.
        /// </summary>
        [Column(DbNames.Projects.deadline)]
        public long? Deadline { get; set; }

        [Column(DbNames.COLUMN_ENTITY_ID)]
        [NotNull]
        public string EntityId { get; set; }

        [Column(DbNames.Projects.fiscal_year)]
        [NotNull]
        public int FiscalYear { get; set; }

        [Column(DbNames.Projects.start_date)]
        public long ? Start { get; set; }
    }
}
