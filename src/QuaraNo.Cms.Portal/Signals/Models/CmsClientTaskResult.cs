namespace QuaraNo.Cms.Signals.Models
{
    /// <summary>
    /// Where a task that reports to a client stands.
    /// </summary>
    public enum CmsClientTaskState
    {
        /// <summary>The task began; the message is its id.</summary>
        Started,
        InProgress,
        /// <summary>The task returned; nothing follows.</summary>
        Done,
        /// <summary>The task threw; the message is the exception's; nothing follows.</summary>
        Failed
    }

    /// <summary>
    /// One update of a task to its client: its state, a message and/or data.
    /// </summary>
    public class CmsClientTaskResult<T>
    {
        public CmsClientTaskState State { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }
    }
}
