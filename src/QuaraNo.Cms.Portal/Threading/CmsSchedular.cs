using QuaraNo.Common.Schedular;

namespace QuaraNo.Cms.Threading
{
    /// <summary>
    /// A service that the scheduler runs at its scheduled moments.
    /// </summary>
    public interface CmsSchedularInstance
    {
        void Execute(CmsRequestContext context, DateTime moment);
    }

    /// <summary>
    /// A scheduled item and the windows of the day it may run in (none: any time).
    /// </summary>
    public class CmsSchedularModel
    {
        public List<IScheduleItemPeriod> Limits { get; set; }
    }

    /// <summary>
    /// A daily window of a scheduled item.
    /// </summary>
    public class CmsSchedularLimitModel : IScheduleItemPeriod
    {
        public TimeSpan TimeStart { get; set; }

        public TimeSpan? TimeEnd { get; set; }
    }

    /// <summary>
    /// The windows' rules.
    /// </summary>
    public static class CmsSchedularEntityExtension
    {
        /// <summary>
        /// The moment's time of day lies in the window: from its start up to (not including) its end,
        /// past midnight when the end is not after the start, until midnight when there is no end.
        /// </summary>
        public static bool IsValid(this IScheduleItemPeriod limit, DateTime moment)
        {
            var time = moment.TimeOfDay;
            if (limit.TimeEnd is not { } end)
                return time >= limit.TimeStart;
            return limit.TimeStart < end
                ? time >= limit.TimeStart && time < end
                : time >= limit.TimeStart || time < end;
        }

        /// <summary>
        /// The schedules that may run at the moment: without limits, or with a window holding it.
        /// </summary>
        public static Dictionary<CmsSchedularModel, List<DateTime>> MatchScheduleOnLimits(this Dictionary<CmsSchedularModel, List<DateTime>> schedules, DateTime moment) =>
            schedules.Where(s => s.Key.Limits == null || s.Key.Limits.Count == 0 || s.Key.Limits.Any(l => l.IsValid(moment)))
                .ToDictionary(s => s.Key, s => s.Value);
    }
}
