/*
 * Checks that culture set on nested local request contexts is tracked on the scope's
 * CmsRequestContextStack, applied to CultureInfo.CurrentCulture, and restored when an inner
 * context is disposed. It also checks that message lookups, view rendering and the first request
 * culture provider follow whichever culture is active. Each test opens its own service scope from
 * the shared host fixture, resolves CultureHelper and the stack, and expects an empty stack before
 * creating contexts. RenderTestLabelTranslationView instead builds its scope from the host's
 * IServiceScopeFactory and returns both the rendered view text and a direct localizer lookup for
 * comparison.
 */
using System;
using System.Linq;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit build one PortalTestHostContext and share it across every test in
    /// this class, so tests must isolate state through their own service scopes rather than through
    /// the host.
    /// </summary>
    public class CultureTests : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost = null;

        public CultureTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void RequestContextCultureTests()
        {
            // Declared outside the using blocks so the outermost context can still be inspected
            // after its disposal at the end of the test.
            CmsRequestContext rqCtx = null;

            using (var scope = _webhost.CreateNewScope())
            {
                var cultureHelper = scope.ServiceProvider.GetService<Culture.CultureHelper>();
                var rqCtxService = scope.ServiceProvider.GetService<CmsRequestContextStack>();
                Assert.NotNull(rqCtxService);
	            // The count starts at 0 in a fresh scope and each CreateLocalRequestContext adds
	            // one: it goes 1, 2, 3 as contexts nest, then back to 2 after the innermost is
	            // disposed.
	            Assert.Equal(0, rqCtxService.Count);

	            using (var rqCtx1 = scope.CreateLocalRequestContext())
	            {
                    rqCtx = rqCtx1; // To check if rqCtx is disposed
	            	Assert.Equal(1, rqCtxService.Count);

	                // Current is the context created most recently, which here is the
	                // LocalRequestContext just opened.
	                Assert.Equal(typeof(LocalRequestContext), rqCtxService.Current?.GetType());

	          		using (var rqCtx2 = scope.CreateLocalRequestContext())
                    {
                        // First set culture
                        var culture = rqCtx2.SetCulture(new CultureInfo("nl-NL"));
                        Assert.NotNull(culture);
						Assert.NotEqual(rqCtx2, rqCtx1);
						// SetCulture on a context changes the thread's current culture, not only a
						// value stored on the context.
						Assert.True(CultureInfo.CurrentCulture.ToString() == "nl-NL");

						using (var rqCtx3 = scope.CreateLocalRequestContext())
	                	{

	                		var culture2 = rqCtx3.SetCulture(new CultureInfo("en-GB"));
	                        Assert.NotNull(culture2);
							Assert.NotEqual(rqCtx3, rqCtx2);
							Assert.True(CultureInfo.CurrentCulture.ToString() == "en-GB");

							Assert.NotNull(rqCtxService);
							Assert.Equal(3, rqCtxService.Count);

							// Collects RequestedCulture from each stacked context's culture
							// container; rqCtx1 never had a culture set, so its null is filtered
							// out, leaving 2 entries. The first entry being en-GB means GetStack
							// yields the newest context first.
							var cultures = rqCtxService.GetStack().Select(c => c.Storage<CmsRequestContextCultureContainer>()?.RequestedCulture).Where(i => i != null).ToList();
							Assert.Equal(2, cultures.Count);
							Assert.Equal("en-GB", cultures.First().Name);
						}

						// Disposing rqCtx3 pops it (3 to 2) and brings CurrentCulture back to
						// nl-NL, so disposal restores the culture of the enclosing context.
						Assert.Equal(2, rqCtxService.Count);
						Assert.True(CultureInfo.CurrentCulture.ToString() == "nl-NL");
	                }
	            }
            }

            Assert.NotNull(rqCtx);
            // Reads the private instance field _disposed by reflection; the test expects the field
            // to exist and its value to differ from 0 once the outer using block has ended.
            var instPrivDisposed = rqCtx.GetType().GetField("_disposed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.NotNull(instPrivDisposed);
            Assert.NotEqual(0, instPrivDisposed.GetValue(rqCtx));
        }


        [Fact]
        public void RequestContextCultureTranslateTests()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                var cultureHelper = scope.ServiceProvider.GetService<Culture.CultureHelper>();
                var rqCtxService = scope.ServiceProvider.GetService<CmsRequestContextStack>();
                Assert.NotNull(rqCtxService);
                Assert.Equal(0, rqCtxService.Count);

                using (var rqCtx1 = scope.CreateLocalRequestContext())
                {
                    // First set culture
                    rqCtx1.SetCulture(AvailableCultures.English);

                    // SetCulture accepts an AvailableCultures value as well as a CultureInfo;
                    // English is expected to map to en-GB.
                    Assert.Equal("en-GB", cultureHelper.Current.Name);

                    var msg = rqCtx1.CmsMessages("account_domain");
                    // The lookup follows the culture just set; the comparison ignores case, so
                    // only the letters of the translation matter.
                    Assert.Equal("Domain", msg, StringComparer.InvariantCultureIgnoreCase);

                  	// Add a new request context
                    using (var rqCtx2 = scope.CreateLocalRequestContext())
	                {
	                    // First set culture
	                    rqCtx1.SetCulture(AvailableCultures.Dutch);

	                    // The assertion expects cultureHelper.Current to follow the latest
	                    // SetCulture call, which here is made on the outer rqCtx1 while rqCtx2 is
	                    // open.
	                    Assert.Equal("nl-NL", cultureHelper.Current.Name);

	                    var msg2 = rqCtx1.CmsMessages("account_domain");
	                    Assert.Equal("Domein", msg2, StringComparer.InvariantCultureIgnoreCase);
	                }
                }
            }
        }

        protected void RequestContextCultureViewTests()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                var cultureHelper = scope.ServiceProvider.GetService<Culture.CultureHelper>();
                var rqCtxService = scope.ServiceProvider.GetService<CmsRequestContextStack>();
                Assert.NotNull(rqCtxService);
                Assert.Equal(0, rqCtxService.Count);

                var requestLocSettings = scope.ServiceProvider.GetService<Microsoft.Extensions.Options.IOptions<Microsoft.AspNetCore.Builder.RequestLocalizationOptions>>()?.Value;
                Assert.NotNull(requestLocSettings);

                var cultureBeforeAction = cultureHelper.Current;

                var renderSvc = scope.ServiceProvider.GetService<IViewRenderService>();
                // Renders with the scope's own render service, outside any local request context;
                // the view is expected to produce empty output in that case.
                var viewOutputGlobal = renderSvc.RenderToString("~/Portal/Views/CmsTest/TestCulture.cshtml", null);

                Assert.Equal("", viewOutputGlobal);

                using (var rqCtx1 = scope.CreateLocalRequestContext())
                {
                    // First set culture
                    rqCtx1.SetCulture(AvailableCultures.English);

                    Assert.Equal("en-GB", cultureHelper.Current.Name);

                    // A render service taken from the context renders under that context's
                    // culture; the TestCulture view is expected to output just the culture name.
                    var viewOutput1en = rqCtx1.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestCulture.cshtml", null);
                    Assert.Equal("en-GB", viewOutput1en);

                    var viewTransOutput1en = rqCtx1.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestLabelTranslation.cshtml", null);
                    Assert.Equal("Domain", viewTransOutput1en, StringComparer.InvariantCultureIgnoreCase);

                    // Add a new request context
                    using (var rqCtx2 = scope.CreateLocalRequestContext())
                    {
                        // Now set culture to dutch
                        rqCtx2.SetCulture(AvailableCultures.Dutch);

                        var viewOutput2nl = rqCtx2.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestCulture.cshtml", null);
                        Assert.Equal("nl-NL", viewOutput2nl);

                        var viewTransOutput2nl = rqCtx2.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestLabelTranslation.cshtml", null);
                        Assert.Equal("Domein", viewTransOutput2nl, StringComparer.InvariantCultureIgnoreCase);
                    }

                    // After rqCtx2 is disposed, the helper reports en-GB again, confirming that
                    // the inner Dutch setting was undone.
                    Assert.Equal("en-GB", cultureHelper.Current.Name);

                    var viewOutput3en = rqCtx1.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestCulture.cshtml", null);
                    Assert.Equal("en-GB", viewOutput3en);
                }
            }
        }

        protected void RequestContextCultureViewMultipleScopesTests()
        {
            // Declared outside the first scope so it stays the helper resolved there.
            Culture.CultureHelper cultureHelper = null;

            using (var scope = _webhost.CreateNewScope())
            {
                cultureHelper = scope.ServiceProvider.GetService<Culture.CultureHelper>();

                var rqCtxServiceA = scope.ServiceProvider.GetService<CmsRequestContextStack>();
                Assert.NotNull(rqCtxServiceA);
                Assert.Equal(0, rqCtxServiceA.Count);

                using (var rqCtx1 = scope.CreateLocalRequestContext())
                {
                    // First set culture
                    rqCtx1.SetCulture(AvailableCultures.English);

                    Assert.Equal("en-GB", cultureHelper.Current.Name);

                    var viewOutput1en = rqCtx1.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestCulture.cshtml", null);
                    Assert.Equal("en-GB", viewOutput1en);

                    var viewTransOutput1en = rqCtx1.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestLabelTranslation.cshtml", null);
                    Assert.Equal("Domain", viewTransOutput1en, StringComparer.InvariantCultureIgnoreCase);
                }
            }

            using (var scope = _webhost.CreateNewScope())
            {
                var rqCtxServiceB = scope.ServiceProvider.GetService<CmsRequestContextStack>();
                Assert.NotNull(rqCtxServiceB);
                // The second scope starts with its own empty stack, showing that contexts from the
                // first scope do not carry over.
                Assert.Equal(0, rqCtxServiceB.Count);

                using (var rqCtx1 = scope.CreateLocalRequestContext())
                {
                    // First set culture
                    var currentCulture = rqCtx1.SetCulture(AvailableCultures.Dutch);

                    var requestLocSettings = scope.ServiceProvider.GetService<Microsoft.Extensions.Options.IOptions<Microsoft.AspNetCore.Builder.RequestLocalizationOptions>>()?.Value;
                    Assert.NotNull(requestLocSettings);

                    var httpContextAccessor = scope.ServiceProvider.GetService<Microsoft.AspNetCore.Http.IHttpContextAccessor>();
                    Assert.NotNull(httpContextAccessor);

                    // Falls back to a DefaultHttpContext bound to the scope's provider when the
                    // accessor has no current request, so the culture provider still gets a
                    // context with services.
                    var httpContext = httpContextAccessor.HttpContext ?? new Microsoft.AspNetCore.Http.DefaultHttpContext() { RequestServices = scope.ServiceProvider };
                    Assert.NotNull(httpContext);

                    // Takes the first registered request culture provider and expects it to report
                    // nl-NL, the culture set on rqCtx1 rather than one parsed from the request.
                    var cultureProvider = requestLocSettings.RequestCultureProviders.First();

                    // Blocks on the provider's Task with Result.
                    var result = cultureProvider.DetermineProviderCultureResult(httpContext).Result;
                    Assert.NotNull(result);
                    Assert.NotEmpty(result.Cultures);
                    Assert.Equal("nl-NL", result.Cultures.First().ToString());

                    var culturePr = result.Cultures.First();
                    Assert.True(currentCulture.Name == culturePr.ToString());

                    var currentCulture1 = CultureInfo.CurrentCulture;

                    Assert.Equal("nl-NL", cultureHelper.Current.Name);

                    var viewOutput1nl = rqCtx1.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestCulture.cshtml", null);
                    Assert.Equal("nl-NL", viewOutput1nl);

                    var stringLocalizer = rqCtx1.GetService<QuaraNo.Common.Localization.ICmsStringLocalizer<Resources.CmsMessages>>();
                    Assert.NotNull(stringLocalizer);
                    Assert.Equal("Domein", stringLocalizer["account_domain"]);

                    var viewTransOutput1nl = rqCtx1.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestLabelTranslation.cshtml", null);
                    Assert.Equal("Domein", viewTransOutput1nl, StringComparer.InvariantCultureIgnoreCase);
                }
            }
        }

        protected void RenderWithCultureTest()
        {
            // Each call renders in its own scope and request context, so the Dutch run cannot
            // inherit state from the English one.
            var result = RenderTestLabelTranslationView(AvailableCultures.English);
            var result2 = RenderTestLabelTranslationView(AvailableCultures.Dutch);

            // Translations must be different
            Assert.NotEqual(result.concreteOutput, result2.concreteOutput);

            // Only the Dutch view output is compared against a direct localizer lookup; the
            // English run is checked by its expected text alone.
            Assert.Equal(result2.concreteOutput, result2.viewOutput);
            Assert.NotEqual(result.viewOutput, result2.viewOutput);
            Assert.Equal("Domein", result2.viewOutput);

            Assert.Equal("Domain", result.viewOutput);
        }

        protected (string viewOutput, string concreteOutput) RenderTestLabelTranslationView(AvailableCultures language)
        {
            // Uses the host root's IServiceScopeFactory directly instead of the fixture's
            // CreateNewScope helper.
            var scopeFactory = _webhost.Host.Services.GetService<IServiceScopeFactory>();

            // Create a scope for the rendering
            using (var scope = scopeFactory.CreateScope())
            {
                using (var rqCtx = scope.CreateLocalRequestContext())
                {
                    // First set culture
                    var culture = rqCtx.SetCulture(language);

                    var viewOutput = rqCtx.GetRenderService().RenderToString("~/Portal/Views/CmsTest/TestLabelTranslation.cshtml", null);
                    Assert.NotNull(viewOutput);

                    // The plain IStringLocalizer comes from the scope, not the context, so its
                    // result at 274 depends on the thread culture that SetCulture changed.
                    var stringLocalizer = scope.ServiceProvider.GetService<Microsoft.Extensions.Localization.IStringLocalizer<Resources.CmsMessages>>();
                    Assert.NotNull(stringLocalizer);

                    var concreteOutput = stringLocalizer["account_domain"];
                    Assert.NotNull(concreteOutput);

                    return (viewOutput, concreteOutput);
                }
            }
        }
    }
}
