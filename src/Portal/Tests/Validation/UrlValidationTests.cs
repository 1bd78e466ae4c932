using QuaraNo.Cms.Validation;

namespace QuaraNo.Cms.Portal.Tests.Validation;

public class UrlValidationTests
{
    [Theory]
    [InlineData("http://mailcow.email")]
    [InlineData("https://www.testsite.example")]
    public void AbsoluteTests(string url)
    {
        Assert.True(UrlValidation.AbsoluteUrl(ref url));
    }

    [Theory]
    [InlineData("/?id=1")]
    [InlineData("/path/to/html")]
    public void RelativeTests(string url)
    {
        Assert.True(UrlValidation.RelativeUrl(ref url));
    }

    [Theory]
    [InlineData("mailcow.email")]
    [InlineData("testsite.example")]
    [InlineData("127.0.0.1")]
    public void HostnameTests(string hostname)
    {
        // An IPv4 address is accepted as a hostname as well as DNS names.
        Assert.True(UrlValidation.Hostname(ref hostname));
    }

    [Fact]
    public void UrlWithoutScheme()
    {
        Assert.True(Uri.IsWellFormedUriString("testsite.example/path/to/something", UriKind.RelativeOrAbsolute));

        Assert.True(Uri.TryCreate("testsite.example/path/to/something", UriKind.RelativeOrAbsolute, out var uri));
        // The parse succeeds but gives a relative URI, so the host is not recognised without a
        // scheme.
        Assert.False(uri!.IsAbsoluteUri);
    }

    [Theory]
    [InlineData("testsite.example/path/to/something", "http://testsite.example/path/to/something", true)]
    [InlineData("https://testsite.example/path/to/something", "https://testsite.example/path/to/something", true)]
    [InlineData("/path/to/something", null, false)]
    public void SanitizeUrl(string urlSource, string? sanitizedUrl, bool absoluteOrRelativeUrl)
    {
        // Every input is well-formed, so differing Sanitize results do not come from a parse
        // failure.
        Assert.True(Uri.IsWellFormedUriString(urlSource, UriKind.RelativeOrAbsolute));

        if (absoluteOrRelativeUrl)
            Assert.Equal(sanitizedUrl, UrlValidation.Sanitize(ref urlSource));
        else
            Assert.Throws<UriFormatException>(() => UrlValidation.Sanitize(ref urlSource));
    }
}
