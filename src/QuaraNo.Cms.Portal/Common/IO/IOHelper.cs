namespace QuaraNo.Common.IO
{
    /// <summary>
    /// File system steps the CMS takes on its folders.
    /// </summary>
    public class IOHelper
    {
        /// <summary>
        /// Creates the folder when it does not exist yet and gives its full path.
        /// </summary>
        public virtual string EnsureDirectory(string path)
        {
            Directory.CreateDirectory(path);
            return Path.GetFullPath(path);
        }
    }
}
