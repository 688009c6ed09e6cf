/*
 * Holds this library's Android resource ids as static fields. The Xml static constructor has the
 * runtime update the id values the first time the class is used, and the private constructors
 * prevent instances.
 */
#pragma warning disable 1591

namespace WorkingTimer.AndroidCommon
{
public partial class Resource
{
    
    public partial class Styleable
    {
        
        private Styleable()
        {
        }
    }
    
    public partial class Xml
    {
        
        // aapt resource value: 0x7F0E0000
        public static int image_share_filepaths = 2131623936;
        
        static Xml()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        private Xml()
        {
        }
    }
}
}
#pragma warning restore 1591
