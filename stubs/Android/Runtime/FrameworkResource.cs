// A plain stand-in of the Android platform for running the app on .NET: the framework's own
// resource ids (Android.Resource) and permission names (Android.Manifest) that the app names.
namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Id
        {
            public const int Message = 0x0102000b;
            public const int Text1 = 0x01020014;
            public const int Title = 0x01020016;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public sealed class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
        }
    }

    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
