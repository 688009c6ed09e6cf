/*
 * Java-object list entry pairing a profile's numeric Id with its name and company name.
 */
using Java.Lang;

namespace WorkingTimer.App.Models
{
    public class ProfileListItem : Object
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string CompanyName { get; set; }
    }
}
