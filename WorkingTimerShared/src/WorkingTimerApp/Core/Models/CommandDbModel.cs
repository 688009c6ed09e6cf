/*
 * sqlite-net row for the commands table: an auto-increment id, the owning account, a command type
 * string, a timestamp and a data string, all NOT NULL.
 */
using SQLite;

namespace WorkingTimerApp.Core.Models
{
    [Table(DbNames.TABLE_COMMANDS)]
    public class CommandDbModel
    {
        [Column(DbNames.COLUMN_ID_NAME)]
        [PrimaryKey]
        [AutoIncrement]
        [NotNull]
        public long Id { get; set; }

        [Column(DbNames.COLUMN_ACCOUNT_ID)]
        [NotNull]
        public long AccountId { get; set; }

        [Column(DbNames.Commands.command_type)]
        [NotNull]
        public string CommandType { get; set; }

        [Column(DbNames.COLUMN_TIMESTAMP)]
        [NotNull]
        public long Timestamp { get; set; }

        [Column(DbNames.Commands.data)]
        [NotNull]
        public string Data { get; set; }
    }
}
