/*
 * Contract for reading and writing image annotations, either one annotation for a single image or
 * a set of annotations for several images, each tied to an annotation file path.
 */
using MiveLia.Modules.DataConversion.Services;

namespace MiveLia.Modules.DataConversion.Helpers;

interface IAnnotationHelper
{
    public ImageAnnotation? GetImageAnnotation(string filePath, ImageInfo image);
    public IEnumerable<ImageAnnotation> GetImageSetAnnotations(string filePath, IEnumerable<ImageInfo> imageSet);
    public void CreateImageSetAnnotations(IEnumerable<ImageAnnotation> annotations, string filePath);
    public void CreateImageAnnotations(ImageAnnotation annotation, string filePath);
}
