/*
 * Keeps every entry in one list and locks on the list itself. Start checks uniqueness, trims and
 * appends under that lock, End changes an entry's state under it, and Overview returns a copied
 * array so callers can enumerate without the lock.
 */
namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>
    /// The history in memory: the latest <see cref="MaxEntries"/> runs; older ended ones are dropped.
    /// </summary>
    public class CmsMonitorMemoryLogger : ICmsMonitorLogger
    {
        public const int MaxEntries = 1000;
        private readonly List<CmsMonitorExecutionHistory> _history = new();

        public CmsMonitorExecutionHistory Start(string identifier, string source, bool unique)
        {
            lock (_history)
            {
                // Only active entries block a unique run; ended ones under the same identifier are
                // ignored.
                if (unique && _history.Exists(h => h.Active && h.Identifier == identifier))
                    return null;
                // At capacity only the oldest ended entry is removed; when all 1000 are active
                // none is removed, and the new entry is added anyway.
                if (_history.Count >= MaxEntries)
                {
                    var ended = _history.FindIndex(h => !h.Active);
                    if (ended >= 0)
                        _history.RemoveAt(ended);
                }
                var entry = new CmsMonitorExecutionHistory { Identifier = identifier, Source = source, State = MonitorExecutionState.Running };
                _history.Add(entry);
                return entry;
            }
        }

        public void End(CmsMonitorExecutionHistory entry, MonitorExecutionState state)
        {
            lock (_history)
                entry.State = state;
        }

        public IEnumerable<CmsMonitorExecutionHistory> Overview()
        {
            lock (_history)
                return _history.ToArray();
        }
    }
}
