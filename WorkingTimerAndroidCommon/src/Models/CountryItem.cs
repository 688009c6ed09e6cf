/*
 * A Java object holding a country code and name. ToString returns the name, so adapters display
 * it.
 */
using Android.Runtime;

namespace WorkingTimer.AndroidCommon.Models {
    public class CountryItem : Java.Lang.Object {
        
        public string Code { get; set; }
        
        public string Name { get; set; }

        public override string ToString() => Name;
    }
}
