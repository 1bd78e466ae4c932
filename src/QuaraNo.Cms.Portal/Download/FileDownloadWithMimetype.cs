using Microsoft.AspNetCore.Mvc;

namespace QuaraNo.Cms.Download
{
    /// <summary>
    /// Sends a file as a download (attachment) under <see cref="Filename"/>, typed <see cref="Mimetype"/>
    /// or, without one, as application/octet-stream.
    /// </summary>
    public class FileDownloadWithMimetype : PhysicalFileResult
    {
        public FileDownloadWithMimetype(CmsRequestContext requestContext, FileInfo file, string filename = null, string mimetype = null)
            : base(file.FullName, mimetype ?? "application/octet-stream")
        {
            Filename = filename ?? file.Name;
            Mimetype = mimetype;
            FileDownloadName = Filename;
        }

        public string Filename { get; }

        /// <summary>
        /// The mimetype given; null when none was.
        /// </summary>
        public string Mimetype { get; }
    }
}
