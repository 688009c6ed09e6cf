namespace WorkingTimer.SharedLogic.Handlers
{
    /// <summary>
    /// What an event handler returns: 0 when the event was applied; any other value leaves it
    /// unsynced.
    /// </summary>
    public static class HandleResult
    {
        public const long Ok = 0;
    }
}
