/*
 * Pairs a display name with an Android resource id for its background.
 */
using Android.Widget;

namespace WorkingTimer.App.Models
{
    public class RecordTypeItemModel
    {
        public string Name { get; set; }
        public int BackResourceId { get; set; }
    }
}
