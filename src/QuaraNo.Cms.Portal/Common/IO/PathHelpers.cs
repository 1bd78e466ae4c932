namespace QuaraNo.Common.IO
{
    public static class PathHelpers
    {
        /// <summary>
        /// The full path of a new, empty file of a unique name in the temporary folder.
        /// </summary>
        public static string GetTempFileName() => Path.GetTempFileName();

        /// <summary>
        /// The full path, with either slash read as this system's separator.
        /// </summary>
        public static string Normalize(string path) =>
            Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));

        public static FileInfo FileInfo(string folder, string name) => new(Normalize(Path.Combine(folder, name)));
    }
}
