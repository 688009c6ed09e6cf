/*
 * Formats a Java Date with the short date format for the locale of the given activity's context.
 */
using Android.App;
using Android.OS;
using Android.Text.Format;
using Java.Util;


namespace WorkingTimer.App.Extensions
{
  public static class ActivityExtension
  {
    public static string GetLocalizedDate(this Activity activity, Date date)
    {
      return DateFormat.GetDateFormat(activity).Format(date);
    }
  }
}
