/*
 * sqlite-net row for the companies table. Name, email, country and the entity id string are
 * required, while the address, ic, VAT and phone fields are optional. CreatedAt is not stored
 * itself; it travels only through the Timestamp column.
 */
using System;
using SQLite;

namespace WorkingTimerApp.Core.Models
{
    [Table(DbNames.TABLE_COMPANIES)]
    public class Company
    {
        [Column(DbNames.COLUMN_ID_NAME)] [PrimaryKey]
        [AutoIncrement]
        [NotNull]
        public int Id { get; set; }

        [Column(DbNames.COLUMN_ACCOUNT_ID)]
        [NotNull]
        public long AccountId { get; set; }

        /// <summary>
        /// Computed as Unix milliseconds from CreatedAt on each read. Loading a row rebuilds
        /// CreatedAt at offset zero (0 gives the Unix epoch), so the local offset from the Now
        /// default does not survive a round trip.
        /// </summary>
        [Column(DbNames.COLUMN_TIMESTAMP)]
        [NotNull]
        public long Timestamp { get => CreatedAt.ToUnixTimeMilliseconds(); set => CreatedAt = DateTimeOffset.FromUnixTimeMilliseconds(value); }

        [Column(DbNames.Companies.name)]
        [NotNull]
        public string Name { get; set; }

        [Column(DbNames.Companies.email)]
        [NotNull]
        public string Email { get; set; }

        [Column(DbNames.Companies.country)]
        [NotNull]
        public string Country { get; set; }

        [Column(DbNames.Companies.city)]
        public string City { get; set; }

        [Column(DbNames.Companies.ic)]
        public string IC { get; set; }

        [Column(DbNames.Companies.street)]
        public string Street { get; set; }

        [Column(DbNames.Companies.street2)]
        public string Street2 { get; set; }

        [Column(DbNames.Companies.zip)]
        public string Zip { get; set; }

        [Column(DbNames.Companies.vat)]
        public string VAT { get; set; }

        [Column(DbNames.Companies.phone)]
        public string Phone { get; set; }

        [Ignore]
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.Now;

        [Column(DbNames.COLUMN_ENTITY_ID)]
        [NotNull]
        public string EntityId { get; set; }
    }
}
