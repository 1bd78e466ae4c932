/*
 * Checks that CssInlineHelper copies a style-block rule onto each matching element as a style
 * attribute, while keeping the style block in the head.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Html;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Mail;

[SuppressMessage("Builder", "RCS1061:Merge 'if' with nested 'if'.", Justification = "<Pending>")]
public class SendViewAsMessageServiceTests
{
    [Fact]
    public virtual void MoveCssInlineTest()
    {
        string html = "<html><head><style>p { color: red; }</style></head><body><p></p></body></html>";
        
        var tool = new CssInlineHelper();
        var result = tool.MoveCssInline(html);

        Assert.NotNull(result);
        // The rule "p { color: red; }" becomes style="color: red" on the paragraph, with no
        // trailing semicolon.
        Assert.Equal("<html><head><style>p { color: red; }</style></head><body><p style=\"color: red\"></p></body></html>", result);
    }
}
