/*
 * Checks that both external storage read and write permissions are granted. When they are not, it
 * returns false at once and prompts on the UI thread: a rationale dialog appears, and once it is
 * dismissed the system permission request is issued.
 */
using System;
using Android;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using WorkingTimer.App.Dialogs;
using WorkingTimer.SharedLogic.Providers;
using WorkingTimerApp.Core.Interfaces;
using Xamarin.Essentials;

namespace WorkingTimer.App.Implementations
{
    public class PermissionValidator : IPermissionValidator
    {
        /// <summary>
        /// Request code passed to RequestPermissions; the permission result callback gets it back
        /// to identify this request.
        /// </summary>
        public const int EXTERNAL_STORAGE_PERMISSIONS = 1;

        public bool CanAccessFileStorage()
        {
            var activity = Platform.CurrentActivity;

            // Without a current activity there is nothing to check against or prompt from, so the
            // result is false with no dialog.
            if (activity == null) return false;
            
            if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadExternalStorage) != Permission.Granted ||
                ContextCompat.CheckSelfPermission(activity, Manifest.Permission.WriteExternalStorage) != Permission.Granted) {
                
                activity.RunOnUiThread(() => {
                    // In the background no dialog or request appears, and the caller has still
                    // received false.
                    if (!App.IsOnForeground) return; 
                    
                    var dialog = new PermissionDescDialog(activity);

                    dialog.Show(Resource.String.rationale_external_storage);
                    dialog.DismissEvent += (sender, args) => {
                        ActivityCompat.RequestPermissions(activity,
                            new[] {Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage}, EXTERNAL_STORAGE_PERMISSIONS);
                    };
                });

                return false;
            }

            return true;
        }
    }
}
