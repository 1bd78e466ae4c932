namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>
    /// The state of a monitored run. A task ends Finished, Failed or Cancelled; its history entry
    /// says Finished, Error or Canceled.
    /// </summary>
    public enum MonitorExecutionState
    {
        Running,

        /// <summary>
        /// Not run: a unique run under the same identifier was still active.
        /// </summary>
        Skipped,

        Finished,

        /// <summary>
        /// Task: the action threw.
        /// </summary>
        Failed,

        /// <summary>
        /// Task: the action ran past its maximum time (and goes on unobserved).
        /// </summary>
        Cancelled,

        /// <summary>
        /// History: the action threw.
        /// </summary>
        Error,

        /// <summary>
        /// History: the action ran past its maximum time.
        /// </summary>
        Canceled
    }
}
