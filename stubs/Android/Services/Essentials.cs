// A plain stand-in of an outside library for running the app on .NET: the two members of
// Xamarin.Essentials' Platform that the app calls (the NuGet package's netstandard build lacks these
// Android overloads). Init remembers the activity; CurrentActivity answers it.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static volatile Activity _currentActivity;

        /// <summary>Records the activity as the current one.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            _currentActivity = activity;
        }

        /// <summary>The activity last passed to Init, or null before any.</summary>
        public static Activity CurrentActivity => _currentActivity;
    }
}
