using System.Collections.Concurrent;
using QuaraNo.Common.Encryption;
using QuaraNo.Common.Threading;

namespace QuaraNo.Common.Locking
{
    /// <summary>
    /// In-process locks per key of <typeparamref name="TModel"/>: an action runs only while it holds its
    /// key; actions on other keys run alongside.
    /// </summary>
    public class NativeLock<TModel, TKey> where TKey : notnull
    {
        private readonly ConcurrentDictionary<TKey, string> _owners = new();
        private readonly RandomHelper _randomHelper;

        public NativeLock(RandomHelper randomHelper)
        {
            _randomHelper = randomHelper;
        }

        /// <summary>
        /// Runs the action on this thread while holding the key; false at once, without running it,
        /// when the key is held.
        /// </summary>
        public bool LockedAction(TKey key, Action<CancellationToken> action) => LockedAction(key, Timeout.InfiniteTimeSpan, action);

        /// <summary>
        /// As <see cref="LockedAction(TKey, Action{CancellationToken})"/>, the action on its own thread:
        /// when it outlasts the timeout, its token is cancelled, the key released and
        /// <see cref="LockingTimeoutException"/> thrown. The action's own exception is rethrown.
        /// </summary>
        public bool LockedAction(TKey key, TimeSpan timeout, Action<CancellationToken> action)
        {
            // A random owner per acquisition: an action abandoned on timeout cannot release the key
            // that a later action holds.
            var owner = _randomHelper.RandomString(16);
            if (!_owners.TryAdd(key, owner))
                return false;
            var cancellation = new CancellationTokenSource();
            try
            {
                if (timeout == Timeout.InfiniteTimeSpan)
                {
                    action(cancellation.Token);
                    return true;
                }
                var task = Task.Factory.StartNew(() => action(cancellation.Token), CancellationToken.None,
                    TaskCreationOptions.LongRunning, TaskScheduler.Default);
                if (Task.WhenAny(task, Task.Delay(timeout)).GetAwaiter().GetResult() != task)
                {
                    cancellation.Cancel();
                    throw new LockingTimeoutException($"Lock {typeof(TModel).Name} {key} held past {timeout}");
                }
                task.GetAwaiter().GetResult();
                return true;
            }
            finally
            {
                _owners.TryRemove(new KeyValuePair<TKey, string>(key, owner));
            }
        }
    }
}
