/*
 * Sends requests to a test host's in-memory server, using a fresh HttpClient for each call but one
 * CookieContainer for the lifetime of the client instance. Send builds each request: a JSON body
 * when a model is given on a non-GET call, the X-Requested-With header, an optional referer, extra
 * headers and the stored cookies. It stores every Set-Cookie it receives and, when FollowRedirects
 * is set, follows up to ten redirects. Convert then disposes the response and packs status,
 * headers, final address, session cookie and body (text or JSON) into an HttpWebHostResponse.
 * webhost must be set before any call.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using QuaraNo.Cms.Session;

namespace QuaraNo.Cms.Testing.Host
{
    /// <summary>
    /// What a client call gave: status, the body (as text or read as JSON), the address that
    /// answered and the session cookie the client holds.
    /// </summary>
    public class HttpWebHostResponse<T>
    {
        public HttpStatusCode Status { get; set; }
        public T Data { get; set; }
        public Uri RequestUri { get; set; }
        public string SessionCookie { get; set; }
        public HttpResponseHeaders Headers { get; set; }
    }

    /// <summary>
    /// A browser-like client of a test host: it keeps cookies between calls and follows redirects
    /// when asked.
    /// </summary>
    public class HttpWebHostClient
    {
        /// <summary>
        /// Convert reads the cookie of this name to fill SessionCookie.
        /// </summary>
        public const string SessionCookieName = CmsSession.CookieName;

        /// <summary>
        /// Shared by all calls of this instance, so a session begun by one call is sent on the
        /// next; a new instance starts with no cookies.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();

        public HttpWebHostClient()
        {
        }

        public HttpWebHostClient(IUnitTestWebHost webhost)
        {
            this.webhost = webhost;
        }

        /// <summary>
        /// The test host the calls go to.
        /// </summary>
        public IUnitTestWebHost webhost { get; set; }

        /// <summary>
        /// When false, a 3xx response is returned as it is, with its Location header left for the
        /// caller.
        /// </summary>
        public bool FollowRedirects { get; set; }

        public HttpWebHostResponse<string> Get(string url) => Convert<string>(Send(HttpMethod.Get, url, null, null, null), false);

        /// <summary>
        /// An empty body gives default(T) instead of a JSON error.
        /// </summary>
        public HttpWebHostResponse<T> Get<T>(string url) => Convert<T>(Send(HttpMethod.Get, url, null, null, null), true);

        /// <summary>
        /// Posts the model as JSON the way a page's script does (X-Requested-With), with an optional
        /// referer and extra headers.
        /// </summary>
        public HttpWebHostResponse<string> PostAjax(string url, Uri referer = null, object model = null, Dictionary<string, string> headers = null)
        {
            return Convert<string>(Send(HttpMethod.Post, url, model, referer, headers), false);
        }

        protected (HttpResponseMessage Response, string Body, Uri Uri) Send(HttpMethod method, string url, object model, Uri referer, Dictionary<string, string> headers)
        {
            using (var client = webhost.CreateClient())
            {
                var uri = new Uri(client.BaseAddress, url);
                for (int redirects = 0; ; redirects++)
                {
                    using var request = new HttpRequestMessage(method, uri);
                    // A model passed with GET is never sent, and after a redirect the model is
                    // cleared as well.
                    if (model != null && method != HttpMethod.Get)
                    {
                        request.Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                    }
                    request.Headers.Add("X-Requested-With", "XMLHttpRequest");
                    if (referer != null)
                    {
                        request.Headers.Referrer = referer;
                    }
                    foreach (var header in headers ?? new Dictionary<string, string>())
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    // Cookies are chosen for the current uri, so after a redirect to another path
                    // or host only the cookies matching that address go along.
                    var cookieHeader = _cookies.GetCookieHeader(uri);
                    if (!string.IsNullOrEmpty(cookieHeader))
                    {
                        request.Headers.Add("Cookie", cookieHeader);
                    }

                    var response = client.SendAsync(request).GetAwaiter().GetResult();
                    if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                    {
                        foreach (var setCookie in setCookies)
                        {
                            // Each cookie is stored under the address that answered, which
                            // supplies its default domain and path.
                            _cookies.SetCookies(uri, setCookie);
                        }
                    }

                    var status = (int)response.StatusCode;
                    // redirects is checked before it is incremented, so at most 10 redirects are
                    // followed; an 11th 3xx response is returned as it is.
                    if (FollowRedirects && status >= 300 && status < 400 && response.Headers.Location != null && redirects < 10)
                    {
                        uri = new Uri(uri, response.Headers.Location);
                        // The follow-up is a GET without body, whatever the first method was; the
                        // referer and extra headers are still sent.
                        method = HttpMethod.Get;
                        model = null;
                        response.Dispose();
                        continue;
                    }
                    // The body is read here because Convert disposes the response.
                    var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return (response, body, uri);
                }
            }
        }

        private HttpWebHostResponse<T> Convert<T>((HttpResponseMessage Response, string Body, Uri Uri) result, bool json)
        {
            using var response = result.Response;
            var converted = new HttpWebHostResponse<T>();
            converted.Status = response.StatusCode;
            converted.Headers = response.Headers;
            converted.RequestUri = result.Uri;
            // Looked up for the final address, so this is whatever session cookie the client holds
            // now, set by this call or an earlier one; null when there is none.
            converted.SessionCookie = _cookies.GetCookies(result.Uri)[SessionCookieName]?.Value;
            // The text branch casts through object, which only works when T is string.
            converted.Data = json
                ? (string.IsNullOrEmpty(result.Body) ? default : JsonConvert.DeserializeObject<T>(result.Body))
                : (T)(object)result.Body;
            return converted;
        }
    }
}
