namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>
    /// The outcome of a monitored run.
    /// </summary>
    public class CmsMonitorExecutionTask
    {
        public MonitorExecutionState State { get; internal set; }

        /// <summary>
        /// What the action threw, when it Failed.
        /// </summary>
        public Exception Exception { get; internal set; }
    }
}
