/*
 * Stores and reads backup bookkeeping in the private "backup" shared preferences: the times of the
 * last manual and last automatic backup, in milliseconds from the Java Date epoch, and a flag that
 * enables automatic backups. Readers treat a null activity as a missing value and return 0, "-" or
 * true. Writers do nothing for a null activity.
 */
using Android.Content;
using Android.App;
using Java.Text;
using Java.Util;

namespace WorkingTimer.App.Helpers
{
    public static class BackupUtils
    {
        public static string GetLastBackup(Activity activity)
        {
            // 0 means no backup was recorded and is shown as "-". Any other value is formatted as
            // a medium-length date in the device's default locale.
            long l = GetBackupPrefs(activity)?.GetLong("lastBackup", 0) ?? 0;

            if (l == 0)
                return "-";

            var formatter = DateFormat.GetDateInstance(DateFormat.Medium, Locale.Default);

            return formatter.Format(new Java.Util.Date(l));
        }

        public static long GetLastAutomaticBackupTime(Activity activity)
        {
            return GetBackupPrefs(activity)?.GetLong("lastAutoBackup", 0) ?? 0;
        }

        public static string GetLastAutomaticBackup(Activity activity)
        {
            long l = GetLastAutomaticBackupTime(activity);

            if (l == 0)
                return "-";

            var formatter = DateFormat.GetDateInstance(DateFormat.Medium, Locale.Default);

            return formatter.Format(new Java.Util.Date(l));
        }

        public static void SetBackupTime(Activity activity, bool isAutomatic)
        {
            if(activity == null)
                return;
            
            var editor = GetBackupPrefs(activity).Edit();
            editor.PutLong(isAutomatic ? "lastAutoBackup": "lastBackup", new Java.Util.Date().Time);
            // Commit writes to storage before returning, so a read right after sees the new time.
            editor.Commit();
        }

        public static ISharedPreferences GetBackupPrefs(Activity activity)
        {
            return activity?.GetSharedPreferences("backup", FileCreationMode.Private);
        }

        public static void EnableAutomaticBackup(Activity activity, bool isEnabled)
        {
            if(activity == null)
                return;
            
            var editor = GetBackupPrefs(activity).Edit();
            editor.PutBoolean("lastAutoBackupEnabled", isEnabled);
            editor.Commit();
        }

        public static bool IsAutomaticBackupEnabled(Activity activity)
        {
            // Defaults to true when the flag was never written or there is no activity.
            return GetBackupPrefs(activity)?.GetBoolean("lastAutoBackupEnabled", true) ?? true;
        }
    }
}
