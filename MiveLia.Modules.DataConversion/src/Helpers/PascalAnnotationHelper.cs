using MiveLia.Modules.DataConversion.Services;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MiveLia.Modules.DataConversion.Helpers;

/// <summary>
/// Reads Pascal VOC files (one .xml per image, boxes as pixel corners xmin, ymin, xmax, ymax).
/// </summary>
class PascalAnnotationHelper : IAnnotationHelper
{
    /// <summary>
    /// Returns null for a null path; boxes are scaled to the image size taken from the image.
    /// </summary>
    public ImageAnnotation? GetImageAnnotation(string filePath, ImageInfo image)
    {
        if (filePath is null)
        {
            return null;
        }

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File {filePath} not found.");
        }

        try
        {
            double Value(XElement box, string name) => double.Parse(box.Element(name)!.Value, NumberStyles.Float, CultureInfo.InvariantCulture);

            var objects = XDocument.Load(filePath).Root!.Elements("object").Select(x =>
            {
                var box = x.Element("bndbox")!;
                double xMin = Value(box, "xmin"), yMin = Value(box, "ymin"), xMax = Value(box, "xmax"), yMax = Value(box, "ymax");
                return new ImageAnnotationObject(
                    new BoundingBox((xMin + xMax) / 2 / image.Width, (yMin + yMax) / 2 / image.Height, (xMax - xMin) / image.Width, (yMax - yMin) / image.Height),
                    x.Element("name")?.Value);
            }).ToList();
            return new ImageAnnotation(image.FilePath, objects);
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to parse file {filePath}. {ex.Message}");
        }
    }

    /// <summary>
    /// Pascal VOC has one file per image, so there is no set file to read.
    /// </summary>
    public IEnumerable<ImageAnnotation> GetImageSetAnnotations(string filePath, IEnumerable<ImageInfo> imageSet)
    {
        throw new NotSupportedException();
    }

    public void CreateImageSetAnnotations(IEnumerable<ImageAnnotation> annotations, string filePath)
    {
        throw new NotSupportedException();
    }

    public void CreateImageAnnotations(ImageAnnotation annotation, string filePath)
    {
        throw new NotSupportedException();
    }
}
