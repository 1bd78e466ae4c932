/*
 * Checks that `FileDownloadWithMimetype` takes its `Filename` from the file unless a third
 * argument overrides it. It also checks that `Mimetype` stays null when no mimetype is passed.
 */
using System.IO;
using QuaraNo.Cms.Download;
using QuaraNo.Common.IO;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Download
{
    public class Downloads
    {
        [Fact]
        public void FileDownloadWithMimetypeTest()
        {
            var file = new FileInfo(PathHelpers.GetTempFileName());

            // The first argument is `null!`; the test only reads `Filename` and `Mimetype`.
            var download = new FileDownloadWithMimetype(null!, file);

            Assert.Equal(download.Filename, file.Name);

            download = new FileDownloadWithMimetype(null!, file, "tmp.pdf");

            Assert.Equal("tmp.pdf", download.Filename);

            var mime = download.Mimetype;

            // Even with a ".pdf" name, `Mimetype` is expected to be null.
            Assert.Null(mime);
        }
    }
}
