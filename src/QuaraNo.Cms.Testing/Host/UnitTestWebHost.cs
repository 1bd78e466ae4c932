using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;

namespace QuaraNo.Cms.Testing.Host
{
    /// <summary>
    /// A response of the test host: status, headers and the body, read as text or as JSON.
    /// </summary>
    public class UnitTestResponse<T>
    {
        public HttpStatusCode Status { get; set; }
        public HttpResponseHeaders Headers { get; set; }
        public T Content { get; set; }
    }

    public class UnitTestResponse : UnitTestResponse<string>
    {
    }

    /// <summary>
    /// A test host that hands out clients on its in-memory server.
    /// </summary>
    public interface IUnitTestWebHost
    {
        HttpClient CreateClient();
    }

    /// <summary>
    /// Starts the startup class <typeparamref name="T"/> on an in-memory test server, with Autofac as
    /// the container and <see cref="ContentPath"/> as the content root, on first use.
    /// </summary>
    public class UnitTestWebHost<T> : IUnitTestWebHost where T : class
    {
        private readonly Lazy<IHost> _host;

        public UnitTestWebHost()
        {
            _host = new Lazy<IHost>(StartHost, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <summary>
        /// The content root: appsettings.json and the views are read from here.
        /// </summary>
        public string ContentPath { get; set; }

        /// <summary>
        /// The host name requests are made for when a path is given.
        /// </summary>
        public string Hostname { get; set; } = "localhost";

        public IHost Host => _host.Value;

        protected bool IsStarted => _host.IsValueCreated;

        protected virtual IHost StartHost()
        {
            var builder = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
                .UseServiceProviderFactory(new AutofacServiceProviderFactory())
                .ConfigureWebHost(web =>
                {
                    if (!string.IsNullOrEmpty(ContentPath))
                    {
                        web.UseContentRoot(ContentPath);
                    }
                    web.UseTestServer().UseStartup<T>();
                });
            if (!string.IsNullOrEmpty(ContentPath))
            {
                builder.UseContentRoot(ContentPath);
            }
            return builder.Start();
        }

        public IServiceScope CreateNewScope() => Host.Services.CreateScope();

        public virtual string GetUserAgent() => "QuaraNoUnitTest";

        /// <summary>
        /// A client on the test server whose base address is <see cref="Hostname"/>.
        /// </summary>
        public HttpClient CreateClient()
        {
            var client = Host.GetTestServer().CreateClient();
            client.BaseAddress = new Uri($"http://{Hostname}/");
            return client;
        }

        public string GetResponseString(string url) => GetResponse(url).Item2;

        public (HttpStatusCode, string) GetResponse(string url) => GetResponse(url, (Action<HttpRequestMessage>)null);

        public (HttpStatusCode, string) GetResponse(string url, Action<HttpRequestMessage> configure)
        {
            var response = Send(HttpMethod.Get, url, null, null, configure);
            return (response.Status, response.Content);
        }

        /// <summary>
        /// Posts the model as JSON.
        /// </summary>
        public (HttpStatusCode, string) GetResponse(string url, object model, Action<HttpRequestMessage> configure = null)
        {
            var response = Send(HttpMethod.Post, url, model, null, configure);
            return (response.Status, response.Content);
        }

        /// <summary>
        /// Gets the url with the given Host header, without following redirects.
        /// </summary>
        public UnitTestResponse GetResponse(string url, string host) => Send(HttpMethod.Get, url, null, host, null);

        public UnitTestResponse Post(string url, object model) => Send(HttpMethod.Post, url, model, null, null);

        public UnitTestResponse<TResult> Post<TResult>(string url, object model)
        {
            var response = Post(url, model);
            return new UnitTestResponse<TResult>
            {
                Status = response.Status,
                Headers = response.Headers,
                Content = string.IsNullOrEmpty(response.Content) ? default : JsonConvert.DeserializeObject<TResult>(response.Content)
            };
        }

        protected UnitTestResponse Send(HttpMethod method, string url, object model, string host, Action<HttpRequestMessage> configure)
        {
            using var client = CreateClient();
            using var request = new HttpRequestMessage(method, url);
            if (model != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            }
            if (!string.IsNullOrEmpty(host))
            {
                request.Headers.Host = host;
            }
            configure?.Invoke(request);
            using var response = client.SendAsync(request).GetAwaiter().GetResult();
            return new UnitTestResponse
            {
                Status = response.StatusCode,
                Headers = response.Headers,
                Content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult()
            };
        }
    }

    /// <summary>
    /// The host as a test fixture: shared by a test class and stopped when the class is done.
    /// </summary>
    public class UnitTestHostContext<T> : UnitTestWebHost<T>, IDisposable where T : class
    {
        public void Dispose()
        {
            if (IsStarted)
            {
                Host.StopAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
                Host.Dispose();
            }
        }
    }
}
