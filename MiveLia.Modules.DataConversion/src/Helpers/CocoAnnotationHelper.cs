using MiveLia.Modules.DataConversion.Services;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;

namespace MiveLia.Modules.DataConversion.Helpers;

/// <summary>
/// Reads COCO files (one .json for a folder of images: "images", "annotations" with pixel boxes
/// [x, y, width, height], "categories").
/// </summary>
class CocoAnnotationHelper : IAnnotationHelper
{
    /// <summary>
    /// COCO keeps all images of a folder in one file; read it with GetImageSetAnnotations.
    /// </summary>
    public ImageAnnotation? GetImageAnnotation(string filePath, ImageInfo image)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// One annotation per image of the set listed in the file, keyed by the image's file name.
    /// Boxes are scaled to the size the file gives for the image.
    /// </summary>
    public IEnumerable<ImageAnnotation> GetImageSetAnnotations(string filePath, IEnumerable<ImageInfo> imageSet)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File {filePath} not found.");
        }

        try
        {
            var coco = JObject.Parse(File.ReadAllText(filePath));
            var names = coco["categories"]?.ToDictionary(x => (long)x["id"]!, x => (string?)x["name"]) ?? [];
            var boxes = coco["annotations"]?.ToLookup(x => (long)x["image_id"]!) ?? Enumerable.Empty<JToken>().ToLookup(x => 0L);
            var fileNames = imageSet.Select(x => Path.GetFileName(x.FilePath)).ToHashSet();

            return coco["images"]!
                .Where(x => fileNames.Contains(Path.GetFileName((string)x["file_name"]!)))
                .Select(image =>
                {
                    double width = (double)image["width"]!, height = (double)image["height"]!;
                    var objects = boxes[(long)image["id"]!].Select(x =>
                    {
                        var box = x["bbox"]!.Select(v => (double)v).ToArray();
                        names.TryGetValue((long)x["category_id"]!, out var name);
                        return new ImageAnnotationObject(
                            new BoundingBox((box[0] + box[2] / 2) / width, (box[1] + box[3] / 2) / height, box[2] / width, box[3] / height), name);
                    }).ToList();
                    return new ImageAnnotation(Path.GetFileName((string)image["file_name"]!), objects);
                }).ToList();
        }
        catch (Exception ex)
        {
            throw new Exception($"Failed to parse file {filePath}. {ex.Message}");
        }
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
