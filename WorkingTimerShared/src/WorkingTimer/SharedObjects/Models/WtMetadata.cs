/*
 * Extends the shared Metadata with account id, country code and language code.
 */
using LorneVex.Core.Mobile.Models;

namespace WorkingTimer.SharedObjects.Models
{
    public class WtMetadata : Metadata
    {
        public long AccountId { get; set; }
        public string CountryCode { get; set; }
        public string LanguageCode { get; set; }
    }
}
