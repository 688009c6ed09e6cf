/*
 * A Java object pairing a typed value with a name. ToString returns the name, so spinners display
 * it.
 */
using Android.Runtime;

namespace WorkingTimer.AndroidCommon.Models {
    public class SimpleSpinnerItem<TValue> : Java.Lang.Object {
        
        public TValue Value { get; set; }
        
        public string Name { get; set; }

        public override string ToString() => Name;
    }
}
