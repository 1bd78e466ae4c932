/*
 * Fills the request's scope and context before later code of the request reads them, then either
 * ends the request with a redirect or passes it on. The domain result stays in the context's
 * storage under its type. Only NotAuthorizedException and InvalidRequestException become JSON
 * replies; other exceptions pass through.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Controllers;

namespace QuaraNo.Cms.Requests
{
    /// <summary>
    /// Starts the request context of each request: resolves its domain, redirects a domain's
    /// other host names to its primary one where the domain asks for that, and answers the CMS's
    /// exceptions with their status.
    /// </summary>
    public class CmsRequestMiddleware
    {
        private readonly RequestDelegate _next;

        public CmsRequestMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext httpContext, CmsRequestScope requestScope, IDomainRequestService domainService, CmsApplicationInfo applicationInfo)
        {
            requestScope.HttpContext = httpContext;
            var requestContext = httpContext.RequestServices.GetRequiredService<CmsRequestContext>();

            var result = domainService.GetDomain(httpContext);
            requestContext.Storage(result);
            requestContext.Domain = result.Domain;
            requestContext.DomainDns = result.DomainDns;

            // Redirects only where the domain forces its primary host, the host used is not that
            // one (no host at all counts as another), and the profile is neither Portal nor
            // Database. For example, host id 7 on a domain whose default is 3 goes to host 3.
            if (result.Domain != null && result.Domain.ForcePrimaryDns && result.DomainDns?.Id != result.Domain.FkDefaultDns
                && applicationInfo.ApplicationProfile != CmsApplicationProfile.Portal
                && applicationInfo.ApplicationProfile != CmsApplicationProfile.Database)
            {
                var primary = httpContext.RequestServices.GetRequiredService<EntityCollectionCache<Entities.DomainDnsEntity>>()
                    .Collection.FirstOrDefault(d => d.Id == result.Domain.FkDefaultDns);
                // A default host missing from the cache leaves the request served on the host it
                // came in on.
                if (primary != null)
                {
                    var request = httpContext.Request;
                    // Keeps the scheme, path base, path and query. The pipeline after this
                    // middleware does not run.
                    httpContext.Response.Redirect($"{request.Scheme}://{primary.Dns}{request.PathBase}{request.Path}{request.QueryString}");
                    return;
                }
            }

            // The filters let an exception pass once the response has started, because its status
            // and headers can no longer change.
            try
            {
                await _next(httpContext);
            }
            catch (NotAuthorizedException exception) when (!httpContext.Response.HasStarted)
            {
                await WriteError(httpContext, HttpStatusCode.Unauthorized, exception.Message);
            }
            catch (InvalidRequestException exception) when (!httpContext.Response.HasStarted)
            {
                await WriteError(httpContext, HttpStatusCode.BadRequest, exception.Message);
            }
        }

        private static async Task WriteError(HttpContext httpContext, HttpStatusCode status, string message)
        {
            // Drops what earlier code set on the response, so the reply holds only the error JSON.
            httpContext.Response.Clear();
            httpContext.Response.StatusCode = (int)status;
            httpContext.Response.ContentType = "application/json";
            await httpContext.Response.WriteAsync(JsonConvert.SerializeObject(new VerboseResponseResult { Error = message }));
        }
    }
}
