using System;
using Android.OS;
using WorkingTimer.SharedObjects.Interfaces;

namespace WorkingTimer.AndroidCommon.Implementations
{
    public class StorageInfo : IStorageInfo
    {
        /// <summary>
        /// directoryType is ignored, and every kind gets the same shared storage root.
        /// </summary>
        public string GetFileStorageRoot(int directoryType)
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }
    }
}
