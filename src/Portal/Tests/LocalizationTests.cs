/*
 * Checks that CultureHelper.SetCulture changes the thread's current culture without any request
 * context. It also checks that ICmsStringLocalizer<CmsMessages> is the concrete
 * CmsStringLocalizer, with a factory and an inner localizer that exposes strings, and that it
 * returns a real translation for a known key.
 */
using System.Linq;
using System.Threading;

using Microsoft.Extensions.DependencyInjection;
using Xunit;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.Localization;
using QuaraNo.Common.Encryption;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Resources;

namespace QuaraNo.Cms.Portal.Tests
{
    public class LocalizationTests : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost = null;

        public LocalizationTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }


        [Fact]
        public void StringLocalizeTest()
        {

            using (var scope = _webhost.CreateNewScope())
            {
                var cultureHelper = scope.ServiceProvider.GetService<Culture.CultureHelper>();

                Assert.NotNull(cultureHelper);
                // Switching to Dutch and then back to English verifies that both directions work
                // and leaves en-GB active for the lookup at 339.
                cultureHelper.SetCulture(AvailableCultures.Dutch);

                Assert.Equal("nl-NL", Thread.CurrentThread.CurrentCulture.Name);
                cultureHelper.SetCulture(AvailableCultures.English);

                Assert.Equal("en-GB", Thread.CurrentThread.CurrentCulture.Name);

                var stringLocalizer = scope.ServiceProvider.GetService<ICmsStringLocalizer<CmsMessages>>();
                Assert.NotNull(stringLocalizer);

                // The as cast yields null for any other implementation, so the NotNull assertion
                // pins the registered concrete type.
                var localStringLocalizer = stringLocalizer as CmsStringLocalizer<CmsMessages>;
                Assert.NotNull(localStringLocalizer);
                Assert.NotNull(localStringLocalizer.LocalizerFactory);
                Assert.NotNull(localStringLocalizer.StringLocalizer);


                // Passing true includes strings from parent cultures as well.
                var allStrings = localStringLocalizer.StringLocalizer.GetAllStrings(true).ToList();
                Assert.NotNull(allStrings);
                Assert.NotEmpty(allStrings);

                var key = "label_forgot_password";

                var translation = stringLocalizer[key];
                Assert.NotNull(translation);
                // A standard string localizer returns the key itself when no resource is found, so
                // requiring a different value demands an actual resource entry.
                Assert.NotEqual(key, translation);
            }

        }
    }
}
