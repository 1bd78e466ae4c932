namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>
    /// Runs actions on their own thread, records them in the history and never throws their exceptions.
    /// </summary>
    public interface ICmsMonitorExecutionService
    {
        ICmsMonitorLogger MonitorLogger { get; }
        CmsMonitorExecutionTask Execute(string identifier, Action action);
        CmsMonitorExecutionTask Execute(string identifier, TimeSpan maxExecutionTime, Action action);
        CmsMonitorExecutionTask Execute(CmsMonitorExecutionSettings settings);
        Task<CmsMonitorExecutionTask> ExecuteAsync(string identifier, TimeSpan maxExecutionTime, Action action);
        Task<CmsMonitorExecutionTask> ExecuteAsync(CmsMonitorExecutionSettings settings);
    }
}
