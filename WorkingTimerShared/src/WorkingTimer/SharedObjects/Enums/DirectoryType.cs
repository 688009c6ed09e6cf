namespace WorkingTimer.SharedObjects.Enums
{
    /// <summary>
    /// The directory kinds IStorageInfo.GetFileStorageRoot takes.
    /// </summary>
    public static class DirectoryType
    {
        public const int Root = 0;
    }
}
