/*
 * Integration tests that resolve view-description services from a scope of the shared portal test
 * host and check that compiled views and the dynamic-form view cache are filled. xUnit creates one
 * PortalTestHostContext per test class and passes it to the constructor. Every test here therefore
 * runs against the same host but opens its own service scope.
 */
using System.Collections.Generic;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Html;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Views;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using QuaraNo.Cms.Portal.Test;
using QuaraNo.Cms;
using QuaraNo.Common.Configuration;
using QuaraNo.Common;

namespace QuaraNo.Cms.Portal.Tests.Common
{
    public class CmsViewDescriptorServiceTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;


        public CmsViewDescriptorServiceTests(PortalTestHostContext fixture)
        {
            // The fixture is stored as UnitTestWebHost<PortalTestStartup>, so
            // PortalTestHostContext must convert to that type. Each test creates its scopes from
            // it.
            _webhost = fixture;
        }


        [Fact]
        public void GetViewDescriptorViews()
        {
            var host = _webhost.Host;
            using (var scope = _webhost.CreateNewScope())
            {
                var serviceProvider = scope.ServiceProvider;

                var viewDescriptorsService = serviceProvider.GetService<ICmsViewDescriptorService>();
                Assert.NotNull(viewDescriptorsService);
                // The test passes only if at least one compiled view is found. An empty result
                // fails NotEmpty even when the service itself resolves.
                var descriptorModels = viewDescriptorsService.GetAllCompiledViews();
                Assert.NotNull(descriptorModels);
                Assert.NotEmpty(descriptorModels);
            }
        }

        [Fact]
        public void DynamicFormViewAttributeViewsTest()
        {
            var host = _webhost.Host;
            using (var scope = _webhost.CreateNewScope())
            {
                var serviceProvider = scope.ServiceProvider;

                var testViewModelsChace = serviceProvider
                    .GetService<ViewsDescriptionCache<DynamicFormViewAttribute>>();
                Assert.NotNull(testViewModelsChace);
                Assert.NotEmpty(testViewModelsChace.Cache);
                // The same view is looked up with and without the leading "~", so GetByPath must
                // treat both forms as the same entry.
                Assert.NotNull(testViewModelsChace.GetByPath("/Portal/Views/CmsTest/Forms/CmsElementTest.cshtml"));
                Assert.NotNull(testViewModelsChace.GetByPath("~/Portal/Views/CmsTest/Forms/CmsElementTest.cshtml"));
                Assert.Equal(DynamicFormNestedDataBinding.List,
                    testViewModelsChace.GetByPath("~/Portal/Views/CmsTest/Forms/CmsElementTest.cshtml")
                        .NestedDataBinding);

                var result = DynamicFormHelper.CreateWithModel(serviceProvider,
                    "~/Portal/Views/CmsTest/Forms/CmsElementTest.cshtml", null,
                    new CmsElementTestModel());
                Assert.NotNull(result);
                // The helper reports the binding as text, so the enum is compared through
                // ToString, which gives the member name "List".
                Assert.Equal(DynamicFormNestedDataBinding.List.ToString(), result.NestedDataBinding);
            }
        }
    }
}
