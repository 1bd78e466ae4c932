namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>
    /// One run in the monitor's history.
    /// </summary>
    public class CmsMonitorExecutionHistory
    {
        public string Identifier { get; init; }
        public string Source { get; init; }
        public MonitorExecutionState State { get; set; }
        public bool Active => State == MonitorExecutionState.Running;
    }

    /// <summary>
    /// Keeps the history of monitored runs.
    /// </summary>
    public interface ICmsMonitorLogger
    {
        /// <summary>
        /// Adds an active entry; null, adding none, when <paramref name="unique"/> and an entry under the
        /// identifier is active.
        /// </summary>
        CmsMonitorExecutionHistory Start(string identifier, string source, bool unique);

        /// <summary>
        /// Closes the entry with Finished, Error or Canceled.
        /// </summary>
        void End(CmsMonitorExecutionHistory entry, MonitorExecutionState state);

        IEnumerable<CmsMonitorExecutionHistory> Overview();
    }
}
