/*
 * Probes how `CmsRequestContext` scopes behave and returns the findings as JSON for a caller to
 * assert on. `CreateLocal` opens a child scope and resolves its `CmsRequestContext`. On a separate
 * thread it opens a nested scope and a local request context from `CmsRequestContextStack`, then
 * reports whether an `HttpContext` is visible and whether the context is a `RequestHelper`.
 * `TestScopes` opens two scopes side by side. It records whether their scoped services, stacks,
 * local request contexts, singletons and transients are equal, along with the stack counts.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using QuaraNo.Cms;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Portal.Tests.Cms;
using QuaraNo.Cms.Requests;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Mvc
{
    public class RequestStackController : CmsControllerBase
    {
        public RequestStackController(CmsRequestContext requestContext) : base(requestContext)
        {
           
        }

        public IActionResult Hello()
        {
            var helper = this.Url;

            return Content("Hello");
        }

        public JsonResult CreateLocal()
        {
            using (var scope = RequestContext.CreateScope())
            {
                CreateLocalResponse? response = null;

                // The resolved context is used as a nullable value; the worker thread below
                // dereferences it with `!`.
                using (var context = scope.ServiceProvider.GetService<CmsRequestContext>())
                {
                    var outcome = new CreateLocalResponse
                    {
                        HasContext = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext is not null,
                        IsRequestHelper = context is RequestHelper,
                        Key = "sc1"
                    };

                    using ManualResetEvent wait = new ManualResetEvent(false);

                    // The nested scope is opened on a new thread, so `HasContext` shows whether
                    // the `HttpContext` is visible off the request thread.
                    Thread thread = new(() =>
                    {
                        using (var scope2 = context!.CreateScope())
                        {
                            // The local context and `scope2` are disposed before `Set`, so the
                            // worker finishes its cleanup before the request thread continues.
                            using (var localContext = scope2.ServiceProvider.GetRequiredService<CmsRequestContextStack>().CreateLocalRequestContext())
                            {
                                response = new CreateLocalResponse
                                {
                                    Key = "sc2",
                                    HasContext = scope2.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext is not null,
                                    IsRequestHelper = localContext is RequestHelper
                                };
                            }
                        }

                        wait.Set();
                    });

                    thread.Start();

                    wait.WaitOne();

                    // Throws inside the action if the worker did not assign `response`.
                    Assert.NotNull(response);

                    return Json(response);
                }
            }
        }

        public JsonResult TestScopes()
        {
            var response = new ScopeTestModel();

            // Both scopes come from the same request context and are open at the same time.
            using (var scope = RequestContext.CreateScope())
            {
                using (var scope2 = RequestContext.CreateScope())
                {
                    var scoped1 = scope.ServiceProvider.GetService<AScopedModel>();
                    var scoped2 = scope2.ServiceProvider.GetService<AScopedModel>();

                    // The result records whether two separate scopes resolve the same scoped
                    // instance.
                    response.ScopedModelEqual = scoped1.Equals(scoped2);

                    var stack1 = scope.ServiceProvider.GetService<CmsRequestContextStack>();
                    var stack2 = scope2.ServiceProvider.GetService<CmsRequestContextStack>();

                    response.CmsRequestContextStackEqual = stack1.Equals(stack2);

                    // Each stack creates one local context here; `Count1` and `Count2` are read
                    // after these creations.
                    var localrequest1 = stack1.CreateLocalRequestContext();
                    var localrequest2 = stack2.CreateLocalRequestContext();

                    response.CreateLocalRequestContextEqual = localrequest1.Equals(localrequest2);

                    response.Count1 = stack1.Count;
                    response.Count2 = stack2.Count;

                    // A second local context from `stack1`; the counts read afterward show how
                    // this creation changed each stack.
                    var localRequestOnStack = stack1.CreateLocalRequestContext();

                    response.localRequestOnStackEqual = localrequest1.Equals(localRequestOnStack);
                    response.localRequestOnStackEqual2 = localrequest2.Equals(localRequestOnStack);

                    response.localRequestOnStack1Count = stack1.Count;
                    response.localRequestOnStack2Count = stack2.Count;

                    // Singletons are resolved through the local contexts, so the flags show
                    // whether all three contexts share one instance.
                    var singleton1 = localrequest1.GetService<ASingletonModel>();
                    var singleton2 = localrequest2.GetService<ASingletonModel>();
                    var singleton3 = localRequestOnStack.GetService<ASingletonModel>();

                    response.SingletonEqual1 = singleton1.Equals(singleton2);
                    response.SingletonEqual2 = singleton2.Equals(singleton3);

                    var transient1 = localrequest1.GetService<ATransientModel>();
                    var transient2 = localrequest2.GetService<ATransientModel>();
                    var transient3 = localRequestOnStack.GetService<ATransientModel>();

                    // These three comparisons cover every pair of the three transient instances.
                    response.TransientEqual1 = transient1.Equals(transient2);
                    response.TransientEqual2 = transient2.Equals(transient3);
                    response.TransientEqual3 = transient1.Equals(transient3);
                }
            }

            return Json(response);
        }
    }
}
