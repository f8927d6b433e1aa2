/*
 * Reads space-separated annotation lines into an ImageAnnotation tied to the image's own path.
 * Each line holds a class label followed by four bounding-box numbers. Both writing methods throw
 * NotSupportedException.
 */
using MiveLia.Modules.DataConversion.Services;
using Brirotra.Io.Csv;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MiveLia.Modules.DataConversion.Helpers;

class YoloAnnotationHelper : IAnnotationHelper
{
    public ImageAnnotation? GetImageAnnotation(string filePath, ImageInfo image)
    {
        // A null path means the image has no annotation, so it returns null instead of throwing.
        if(filePath is null)
        {
            return null;
        }

        if(!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File {filePath} not found.");
        }

        try
        {
            var objects = new List<ImageAnnotationObject>();
            using (var file = File.OpenRead(filePath))
            using (var reader = new CsvReader(file, false, ' ', false))
            {
                // Only rows with exactly five fields are used, and any other rows are skipped
                // without error.
                var rows = reader.Where(x => x.Length == 5);
                foreach (var row in rows)
                {
                    // Fields 1 to 4 are parsed with the invariant culture, so "0.5" parses on any
                    // locale. For example, "3 0.5 0.4 0.2 0.1" gives label "3" and box (0.5, 0.4,
                    // 0.2, 0.1).
                    var values = row.Skip(1).Select(x =>
                    {
                        if (!double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        {
                            throw new ArgumentException($"Bounding box has invalid value");
                        }
                        return value;
                    }).ToArray();
                    var obj = new ImageAnnotationObject(
                        new BoundingBox(values[0], values[1], values[2], values[3]),
                        row[0]);

                    objects.Add(obj);
                }
            }
            return new ImageAnnotation(image.FilePath, objects);
        }
        catch (Exception ex)
        {
            // Any parse or read error inside the try is rethrown with the file path prepended. The
            // missing-file check above sits outside it and keeps its own type.
            throw new Exception($"Failed to parse file {filePath}. {ex.Message}");
        }
    }

    public IEnumerable<ImageAnnotation> GetImageSetAnnotations(string filePath, IEnumerable<ImageInfo> imageSet)
    {
        if(filePath is null)
        {
            return Enumerable.Empty<ImageAnnotation>();
        }

        if(!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File {filePath} not found.");
        }
        return Enumerable.Empty<ImageAnnotation>();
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
