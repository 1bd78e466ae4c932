/*
 * Posts JSON `EmailModel` bodies to the two `ValidateTestController` actions through the shared
 * test web host and checks the `Succes` flag of each `VerboseResponseResult`. A well-formed
 * address passes `ValidateEmail` and a malformed one fails it. The same malformed address passes
 * `DontValidateEmail`, where model errors for `Email` are ignored. The class fixture gives every
 * test in the class the same host.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Validation;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class ControllerModelstateValidationTests : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public ControllerModelstateValidationTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void DoesDateTypeValidationValidateOnIgnoreTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                // The request context gives the `UrlHelper` used to build the action URLs, and the
                // nested usings dispose it before the scope.
                using (var context = scope.CreateLocalRequestSystemAccountContext())
                {
                    var url = context.UrlHelper();

                    // The lambda only selects the action to route to; the `null!` argument just
                    // satisfies the method signature inside the expression.
                    var answer = _webhost.Post<VerboseResponseResult<object>>(url.Action<ValidateTestController>(c => c.ValidateEmail(null!)),
                        new EmailModel { Email = "someone@mail.example" });
                   
                    Assert.True(answer?.Content?.Succes);
                    
                    answer = _webhost.Post<VerboseResponseResult<object>>(url.Action<ValidateTestController>(c => c.ValidateEmail(null!)),
                            new EmailModel { Email = "someone@.nl" });

                    // "someone@.nl" breaks the `CmsEmail` rule, so `ModelState` is invalid and the
                    // action takes the `SetError` branch.
                    Assert.False(answer?.Content?.Succes);
                                      
                    // Same invalid address, but `IgnoreModelErrors` on `DontValidateEmail` names
                    // `Email`, so the expected outcome flips to success.
                    answer = _webhost.Post<VerboseResponseResult<object>>(url.Action<ValidateTestController>(c => c.DontValidateEmail(null!)),
                          new EmailModel { Email = "someone@.nl" });

                    Assert.True(answer?.Content?.Succes);
                }
            }
        }

     
        public class EmailModel
        {
            /// <summary>
            /// This attribute is the source of the model-state error the test observes.
            /// </summary>
            [CmsEmail]
            public string? Email { get; set; }
        }
    }
}
