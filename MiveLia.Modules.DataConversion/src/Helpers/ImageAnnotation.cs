namespace MiveLia.Modules.DataConversion.Helpers;

/// <summary>
/// The boxes of one image. Path names the image (a full path, or the file name for COCO) or the
/// annotation file it was read from.
/// </summary>
public class ImageAnnotation
{
    public ImageAnnotation(string? path, List<ImageAnnotationObject> imageAnnotationObjects)
    {
        Path = path;
        ImageAnnotationObjects = imageAnnotationObjects;
    }

    public string? Path { get; }

    public List<ImageAnnotationObject> ImageAnnotationObjects { get; }
}
