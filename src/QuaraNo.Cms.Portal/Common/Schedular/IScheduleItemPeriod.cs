namespace QuaraNo.Common.Schedular
{
    /// <summary>
    /// A daily window of time in which a scheduled item may run.
    /// </summary>
    public interface IScheduleItemPeriod
    {
        /// <summary>
        /// Time of day the window opens.
        /// </summary>
        TimeSpan TimeStart { get; }

        /// <summary>
        /// Time of day the window closes (not included); earlier than the start for a window past
        /// midnight; none: open until midnight.
        /// </summary>
        TimeSpan? TimeEnd { get; }
    }
}
