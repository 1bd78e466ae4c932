namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>
    /// What to run and how to watch it.
    /// </summary>
    public class CmsMonitorExecutionSettings
    {
        /// <summary>
        /// Names the run in the history; one is generated when empty.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Who started the run.
        /// </summary>
        public string Source { get; set; }

        public Action Action { get; set; }

        /// <summary>
        /// Receives the exception the action threw.
        /// </summary>
        public Action<Exception> Error { get; set; }

        /// <summary>
        /// After this time (counted from the action's start) the run is given up as cancelled;
        /// no limit when null.
        /// </summary>
        public TimeSpan? MaxExecutionTime { get; set; }

        /// <summary>
        /// Skip the run while one under the same identifier is active.
        /// </summary>
        public bool UniqueExecution { get; set; }
    }
}
