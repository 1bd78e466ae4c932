/*
 * Runs the same set of resize calls through two image conversion backends on two JPEG test images:
 * ImageSharpHelper, built directly, and ImageMagickHelper, resolved from the host's services. Each
 * case gives only one dimension, so the backend must derive the other. The cases cover both
 * CropForceAspectRatio and ShrinkToFit and every gravity value used here. All calls go through
 * ResizeImage, which writes to a new temporary file and reports only the backend's success flag.
 */
using System.Diagnostics;
using System.Drawing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using MimeKit.Cryptography;
using QuaraNo.Cms;
using QuaraNo.Cms.Media;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common;
using QuaraNo.Common.IO;
using QuaraNo.Common.ImageMagick;
using QuaraNo.Common.ImageSharp;
using QuaraNo.Common.Imaging;
using QuaraNo.Common.IO.Cli;
using QuaraNo.Common.Mimetypes;
using Process = QuaraNo.Common.IO.Cli.Process;

// seek: https://graphicdesign.stackexchange.com/questions/24256/lanczos-vs-bicubic-resampling
namespace QuaraNo.Cms.Portal.Tests.MediaHelper;

public class ImageSharpHelperTest : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public ImageSharpHelperTest(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Theory]
    [InlineData("./Resources/MediaHelper/monkey photo.jpg")]
    [InlineData("./Resources/MediaHelper/eiken-lamel-kamer-deur.jpg")]
    public void ImageSharpResizeImageWithSingleDimensionTest(string filePath)
    {
        var file = PathHelpers.FileInfo(filePath);
        // Assert.True on a nullable bool fails for null as well as for false, so a null FileInfo
        // or a missing file stops the test before any resize.
        Assert.True(file?.Exists, "File " + filePath + " does not exist");
        
        // Unlike the ImageMagick backend below, this helper is created directly, so this test does
        // not depend on the service container for it.
        var imageSharpHelper = new ImageSharpHelper();

        using (var serviceScope = this._webhost.CreateNewScope())
        {
            Mimetypes.FileType mimetype = Mimetypes.Image.Jpg;

            // Resize only by width, then by height and check if the resized image exists and isn't the same as the source image
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.CropForceAspectRatio, 100, null, ImageGravity.Top, ImageQuality.Low));
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.CropForceAspectRatio, null, 100, ImageGravity.Top, ImageQuality.Low));

            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Top, ImageQuality.Low));
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, null, 100, ImageGravity.Top, ImageQuality.Low));
            
            // The first ShrinkToFit call is repeated with gravity Top, then Left, Center, Right
            // and Bottom follow. Each gravity is thus passed once with the same width-only
            // request.
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Top, ImageQuality.Low));
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Left, ImageQuality.Low));
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Center, ImageQuality.Low));
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Right, ImageQuality.Low));
            Assert.True(ResizeImage(imageSharpHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Bottom, ImageQuality.Low));
        }
    }
    
    [Theory]
    [InlineData("./Resources/MediaHelper/monkey photo.jpg")]
    [InlineData("./Resources/MediaHelper/eiken-lamel-kamer-deur.jpg")]
    public void ImageMagickResizeImageWithSingleDimensionTest(string filePath)
    {
        var file = PathHelpers.FileInfo(filePath);
        Assert.True(file?.Exists, "File " + filePath + " does not exist");
        
        using (var serviceScope = this._webhost.CreateNewScope())
        {
            // Resolving from the scope means the test also fails if the host does not register
            // ImageMagickHelper.
            var imageMagickHelper = serviceScope.ServiceProvider.GetService<ImageMagickHelper>();
            Assert.NotNull(imageMagickHelper);

            Mimetypes.FileType mimetype = Mimetypes.Image.Jpg;

            // Resize only by width, then by height and check if the resized image exists and isn't the same as the source image
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.CropForceAspectRatio, 100, null, ImageGravity.Top, ImageQuality.Low));
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.CropForceAspectRatio, null, 100, ImageGravity.Top, ImageQuality.Low));

            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Top, ImageQuality.Low));
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, null, 100, ImageGravity.Top, ImageQuality.Low));
            
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Top, ImageQuality.Low));
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Left, ImageQuality.Low));
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Center, ImageQuality.Low));
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Right, ImageQuality.Low));
            Assert.True(ResizeImage(imageMagickHelper, file, mimetype, ThumbnailScaling.ShrinkToFit, 100, null, ImageGravity.Bottom, ImageQuality.Low));
        }
    }
    
    /// <summary>
    /// Both tests share this method, which takes the common ImageConversionHelper type so either
    /// backend can be passed. The result is only the boolean returned by the backend; the output
    /// image itself is not checked.
    /// </summary>
    protected virtual bool ResizeImage(ImageConversionHelper helper, FileInfo sourceFile,
        FileType mimetype,
        ThumbnailScaling scaling,
        int? width,
        int? height,
        ImageGravity? gravity,
        ImageQuality? quality)
    {
        // The output file takes the first extension listed for the mimetype, so the written image
        // gets a matching suffix. FirstOrDefault gives null if no extension is listed.
        var outputFile = PathHelpers.GetTempFileInfo(mimetype.Extensions.FirstOrDefault());

        // A null gravity becomes the enum's default value.
        var result = helper.ResizeImage(sourceFile, mimetype, scaling, width, height, null, outputFile, gravity.GetValueOrDefault(), quality);

        if (result)
        {
            // Only when a debugger is attached on macOS is the output opened in Preview for visual
            // inspection.
            if (Debugger.IsAttached && OS.Current == OS.RunningOS.MacOS)
            {
                Process.Execute("open", "-a \"/System/Applications/Preview.app\" \"" + outputFile.FullName + "\"");
            }
        }

        return result;
    }
}
