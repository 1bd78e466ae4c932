/*
 * Tests CmsMarkdigHelper: PrependMailto wraps bare e-mail addresses in angle brackets, and ToHtml
 * turns markdown into HTML. The cases cover inline emphasis, fenced code, subscript and
 * superscript, and a full sample file checked against its stored HTML.
 */
using System;
using System.IO;
using System.Text;
using QuaraNo.Cms.MarkdownParser;

using QuaraNo.Common.IO;
using Xunit;

namespace markdig.cms.Tests
{
    public class MarkdigTests
    {
        public MarkdigTests()
        {
           
        }

        [Fact]
        public void TestPrependMailto()
        {
            // test basic e-mail as url.
            Assert.Equal("<jan@mail.example>", PrependMailto("jan@mail.example"));

            // test email as link multiline whitespace
            Assert.Equal("\n\n\t\t<jan@mail.example>\ntest", PrependMailto("\n\n\t\tjan@mail.example\ntest"));

            // test email as link 2 times
            Assert.Equal("<jan@mail.example>\n\n <jan@mail.example>", PrependMailto("jan@mail.example\n\n jan@mail.example"));

            // test mailto
            Assert.Equal("mailto:<jan@mail.example>", PrependMailto("mailto:jan@mail.example"));

            // A lone "@blala.nl" with no local part is left as it is, while the later mailto
            // address is still bracketed.
            Assert.Equal(" een willekeurige tekst @blala.nl en mailto:<jan@mail.example>", PrependMailto(" een willekeurige tekst @blala.nl en mailto:jan@mail.example"));

            // test email no prepend mailto. it's no valid email.
            Assert.Equal("tekst met een@dus maar geen mailadres", PrependMailto("tekst met een@dus maar geen mailadres"));
        }

        protected string PrependMailto(string markdown)
        {
            var helper = new CmsMarkdigHelper();
            // PrependMailto takes the text as a span of characters, so the string is passed with
            // AsSpan.
            return helper.PrependMailto(markdown.AsSpan());
        }

        [Fact]
        public void MarkdownFileTest()
        {
            // The paths are relative and resolved through PathHelpers; the Exists asserts fail
            // first if the resource files cannot be found.
            var testFileInfo = PathHelpers.FileInfo("./Resources/Cms/Markdown/test.md");
            var htmlFileInfo = PathHelpers.FileInfo("./Resources/Cms/Markdown/test.html");

            Assert.True(testFileInfo.Exists);
            Assert.True(htmlFileInfo.Exists);

            var test = File.ReadAllText(testFileInfo.FullName);
            var expected = File.ReadAllText(htmlFileInfo.FullName);

            Assert.NotNull(expected);

            var helper = new CmsMarkdigHelper();
            var html = helper.ToHtml(test);

            Assert.NotNull(html);
            // Exact string match, so every line ending and space in test.html must equal the
            // renderer output.
            Assert.Equal(expected, html);
        }

        /// <summary>
        /// Removes every newline, carriage return and tab, e.g. "&lt;p&gt;\n\tx&lt;/p&gt;" becomes
        /// "&lt;p&gt;x&lt;/p&gt;".
        /// </summary>
        protected string ClearHtml(string html)
        {
            var builder = new StringBuilder(html);
            builder.Replace("\n", "");
            builder.Replace("\r", "");
            builder.Replace("\t", "");
            return builder.ToString();
        }

        [Fact]
        public void BoldStrikeThoughInlinePreTest()
        {
            string markdown = "Text decoration like **bold**, *emphasize*, ~~strike through~~ & ```inline pre```.\n";
            var helper = new CmsMarkdigHelper();
            var html = helper.ToHtml(markdown, null);

            Assert.NotNull(html);
            // Besides the tags, the bare "&" in the text comes out escaped as "&amp;".
            Assert.Equal("<p>Text decoration like <strong>bold</strong>, <em>emphasize</em>, <del>strike through</del> &amp; <code>inline pre</code>.</p>\n", html);
        }

        [Fact]
        public void CodeBlockTest()
        {
            string markdown = "";
            markdown += "```\n";
            markdown += "Some code as pre\n";
            markdown += "Another line\n";
            markdown += "```\n";
            var helper = new CmsMarkdigHelper();
            var html = helper.ToHtml(markdown, null);

            Assert.NotNull(html);
            // A fence with no language gives a bare pre/code pair, and the content keeps its last
            // newline before </code>.
            Assert.Equal("<pre><code>Some code as pre\n" +
                         "Another line\n" +
                         "</code></pre>\n", html);
        }

        [Fact]
        public void SubscriptSuperscriptTest()
        {
            string test = "CO~2~ ~2~ ~~2~~";
            var helper = new CmsMarkdigHelper();
            var html = helper.ToHtml(test, null);

            Assert.NotNull(html);
            // Single tildes mean subscript while double tildes still mean strikethrough, so
            // "~~2~~" becomes <del>2</del>.
            Assert.Equal("<p>CO<sub>2</sub> <sub>2</sub> <del>2</del></p>\n", html);

            test = "E=MC^2^ ^2^";
            html = helper.ToHtml(test, null);
            Assert.NotNull(html);
            // Carets mark superscript, e.g. "MC^2^" becomes MC<sup>2</sup>.
            Assert.Equal("<p>E=MC<sup>2</sup> <sup>2</sup></p>\n", html);
        }
    }
}
