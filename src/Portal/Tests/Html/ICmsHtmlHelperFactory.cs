/*
 * Declares a factory contract whose one method returns an IHtmlHelper for tests.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace QuaraNo.Cms.Portal.Tests.Html
{
    public interface ICmsHtmlHelperFactory
    {
        IHtmlHelper Create();
    }
}
