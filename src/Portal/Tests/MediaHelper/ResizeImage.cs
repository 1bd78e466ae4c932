/*
 * Checks the thumbnail path through MediaHelper from end to end. It resolves MediaHelper from the
 * host's services and shrinks a JPEG whose file name contains a space to fit 250 by 250.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Media;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.IO;
using QuaraNo.Common.ImageSharp;
using QuaraNo.Common.Imaging;
using QuaraNo.Common.Mimetypes;

// seek: https://graphicdesign.stackexchange.com/questions/24256/lanczos-vs-bicubic-resampling
namespace QuaraNo.Cms.Portal.Tests.MediaHelper;

public class ResizeImage : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public ResizeImage(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void ResizeImageWithSpacesTest()
    {
        string path = "./Resources/MediaHelper/monkey photo.jpg";

        using (var serviceScope = this._webhost.CreateNewScope())
        {
            var mediaHelper = serviceScope.ServiceProvider.GetService<QuaraNo.Cms.Media.MediaHelper>();
            // The thumbnail is produced by this conversion helper, so the test fails early if the
            // host left it unset.
            Assert.NotNull(mediaHelper?.ImageConversionHelper);

            var input = new FileInfo(PathHelpers.Normalize(path));
            var mimetype = Image.Jpg;

            Assert.True(input.Exists);
            Assert.True(mediaHelper.ValidateImageMimetype(mimetype));
            
            // The returned FileInfo must point at a file that exists, which shows that the path
            // with a space reached the converter intact.
            var result = mediaHelper.CreateThumbnail(input, Image.Jpg, ThumbnailScaling.ShrinkToFit, 250, 250);
            
            Assert.NotNull(result);
            Assert.True(result.Exists, "Output file does not exist");
            
        }
    }
}
