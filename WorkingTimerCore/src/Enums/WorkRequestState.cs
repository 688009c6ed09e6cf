namespace WorkingTimer.Core.Enums
{
    public enum WorkRequestState
    {
        /// <summary>
        /// Unknown is 0 so an unset request state is never read as Pending.
        /// </summary>
        Unknown = 0,
        Pending = 1,
        Cancelled = 2,
        Rejected = 3,
        Accepted = 4,
        Expired = 5,

        // Other names the code uses for the values above.
        PENDING = Pending,
        REJECTED = Rejected,
        ACCEPTED = Accepted,
        EXPIRED = Expired
    }
}
