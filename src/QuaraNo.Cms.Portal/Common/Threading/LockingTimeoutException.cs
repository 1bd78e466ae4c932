namespace QuaraNo.Common.Threading
{
    /// <summary>
    /// An action that held a lock ran past its time; the lock was released.
    /// </summary>
    public class LockingTimeoutException : TimeoutException
    {
        public LockingTimeoutException(string message) : base(message)
        {
        }
    }
}
