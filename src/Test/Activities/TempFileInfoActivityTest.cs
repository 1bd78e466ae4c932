/*
 * Checks how TempFileInfoActivity.NormalizeFilename turns upload names into hyphenated file names.
 */
using QuaraNo.Cms.Activities;
using Xunit;

namespace QuaraNo.Cms.Test.Activities
{
    public class TempFileInfoActivityTest
    {
        [Fact]
        public void NormalizeUploadFilename()
        {
            Assert.Equal("dit-is-een-filename.txt", TempFileInfoActivity.NormalizeFilename("dit is een filename.txt"));
            Assert.Equal("Dit-is-een-filename.txt", TempFileInfoActivity.NormalizeFilename("Dit is een filename.txt"));
            // Spaces become hyphens and the apostrophe is dropped outright, so "file's" becomes
            // "files". Letter case and any extension are kept, and a name without an extension is
            // handled too.
            Assert.Equal("files-met-een-quote.txt", TempFileInfoActivity.NormalizeFilename("file's met een quote.txt"));
            Assert.Equal("files-met-een-quote", TempFileInfoActivity.NormalizeFilename("file's met een quote"));
        }
    }
}
