/*
 * Pairs an image's info with its optional annotation; the annotation can be replaced later, while
 * the image info cannot.
 */
using MiveLia.Modules.DataConversion.Helpers;

namespace MiveLia.Modules.DataConversion.Services;

public class ImageSample
{
    public ImageSample(ImageInfo imageInfo, ImageAnnotation? imageAnnotation = null)
    {
        ImageInfo = imageInfo;
        ImageAnnotation = imageAnnotation;
    }

    public ImageAnnotation? ImageAnnotation { get; set; }

    public ImageInfo ImageInfo { get; }
}
