namespace QuaraNo.Cms
{
    public static class CmsStringExtensions
    {
        /// <summary>
        /// Writes carriage returns and line feeds as <c>\r</c> and <c>\n</c>, so the value stays on one
        /// line (e.g. in a header).
        /// </summary>
        public static string EscapeNewline(this string value) => value?.Replace("\r", "\\r").Replace("\n", "\\n");
    }
}
