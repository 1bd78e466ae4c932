/*
 * Checks AppendConsoleFileName quoting: for both the Unix and the Win32Windows platform id, a path
 * with a space and an apostrophe comes back wrapped in double quotes with its inner text
 * unchanged.
 */
using System;
using System.Text;
using QuaraNo.Cms.Portal.TestHelper;
using Xunit;
using QuaraNo.Common.Extensions;

namespace QuaraNo.Cms.Portal.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void EscapeFilenamesTest()
        {
            var builder = new StringBuilder();
            builder.AppendConsoleFileName(PlatformID.Unix, "/path1/path2/some file'name.jpg");
            Assert.Equal("\"/path1/path2/some file'name.jpg\"", builder.ToString());

            // A new builder keeps the first result out of the second assertion.
            builder = new StringBuilder();
            builder.AppendConsoleFileName(PlatformID.Win32Windows, "/path1/path2/some file'name.jpg");
            Assert.Equal("\"/path1/path2/some file'name.jpg\"", builder.ToString());
        }
    }
}
