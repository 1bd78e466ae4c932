/*
 * Builds an inline Content-Disposition for a long file name with a non-ASCII letter. It asserts
 * that EscapeNewline leaves no CR or LF in ToString's output.
 */
using System.Net.Mime;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Net.Mime
{
    public class ContentDispositionTest
    {
        [Fact]
        public void ContentDispositionStringForHeaderShouldHaveEscapedNewlinesTest()
        {
            string filename = "test bla blawegba rh arha en deze is bést lang.zip";


            var cd = new ContentDisposition()
            {
                FileName = filename,
                Inline = true
            };


            var headerval = cd.ToString().EscapeNewline();

            Assert.DoesNotContain("\r", headerval);
            Assert.DoesNotContain("\n", headerval);

        }
    }
}
