using System;
using Android.OS;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class StorageInfo : IStorageInfo
    {
        /// <summary>
        /// userId is ignored, and every user gets the same shared storage root.
        /// </summary>
        public string GetFileStorageRoot(int userId)
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }
    }
}
