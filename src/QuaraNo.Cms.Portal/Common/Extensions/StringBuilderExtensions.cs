using System.Text;

namespace QuaraNo.Common.Extensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends a file name as one double-quoted console argument. On Unix the characters a shell still
        /// reads inside double quotes (<c>\ " $ `</c>) are escaped; Windows names hold none of those.
        /// </summary>
        public static StringBuilder AppendConsoleFileName(this StringBuilder builder, PlatformID platform, string fileName)
        {
            var unix = platform is PlatformID.Unix or PlatformID.MacOSX;
            builder.Append('"');
            foreach (var c in fileName)
            {
                if (unix && c is '\\' or '"' or '$' or '`')
                    builder.Append('\\');
                builder.Append(c);
            }
            return builder.Append('"');
        }
    }
}
