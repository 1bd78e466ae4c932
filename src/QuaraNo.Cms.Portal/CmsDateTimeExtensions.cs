namespace QuaraNo.Cms
{
    public static class CmsDateTimeExtensions
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC (an unspecified kind counts as local time).
        /// </summary>
        public static long ToTimestamp(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
    }
}
