namespace QuaraNo.Common.Imaging
{
    /// <summary>
    /// Base of the image engines a host registers for image conversion.
    /// </summary>
    public abstract class ImageConversionHelper
    {
    }
}

namespace QuaraNo.Common.ImageMagick
{
    /// <summary>
    /// The ImageMagick image engine.
    /// </summary>
    public class ImageMagickHelper : QuaraNo.Common.Imaging.ImageConversionHelper
    {
    }
}
