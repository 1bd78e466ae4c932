/*
 * Settable IWebHostEnvironment for tests; every property starts as null behind null!, so a test
 * must assign whatever names, paths or file providers the code under test reads.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;

namespace QuaraNo.Cms.Portal.TestHelper
{
    public class MockupHostingEnvironment : IWebHostEnvironment
    {
        public string EnvironmentName { get; set; } = null!;
        public string ApplicationName { get; set; } = null!;
        public string WebRootPath { get; set; } = null!;
        public IFileProvider WebRootFileProvider { get; set; } = null!;
        public string ContentRootPath { get; set; } = null!;
        public IFileProvider ContentRootFileProvider { get; set; } = null!;
    }
}
