/*
 * Copies a tree of images into a target folder, giving each image its own session folder that
 * holds the image and a .labelxml label file. Conversion first scans the source recursively and,
 * depending on the chosen annotation format, pairs each jpg, jpeg or png image with its PascalVoc,
 * Yolo, Coco or LabelXml annotations, or with none, reading each image's size and channel count
 * along the way. The resulting samples are then written one at a time, with class names optionally
 * renamed through a map. Progress goes to an optional callback in steps of about 10%, both while
 * parsing and while converting. A scan that finds no samples throws NothingToConvertException
 * before anything is created in the target.
 */
using System.Collections.ObjectModel;
using MiveLia.Modules.DataConversion.Api;
using MiveLia.Modules.DataConversion.Helpers;
using MiveLia.Track.Io;
using MiveLia.Track.Repositories;
using System.IO;
using System.Runtime.InteropServices;
using BoundingBox = MiveLia.Modules.DataConversion.Helpers.BoundingBox;

namespace MiveLia.Modules.DataConversion.Services;

internal class ImageDataConversionService : IImageDataConversionService
{
    /// <summary>
    /// Extensions are compared ignoring case, so ".JPG" counts as an image; every other file is
    /// either an annotation file or ignored, depending on the format.
    /// </summary>
    readonly HashSet<string> _supportedImageFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg", ".png" };

    /// <summary>
    /// NoLabels maps to an empty set so that the lookup in ScanDirectory also succeeds for it; a
    /// format missing from this map would make that lookup throw KeyNotFoundException.
    /// </summary>
    readonly ReadOnlyDictionary<ImageAnnotationFormat, HashSet<string>> _annotationFileExtensionsByAnnotationFormat =
        new(new Dictionary<ImageAnnotationFormat, HashSet<string>>
        {
            { ImageAnnotationFormat.PascalVoc, new HashSet<string> { ".xml" } },
            { ImageAnnotationFormat.Coco, new HashSet<string> { ".json" } },
            { ImageAnnotationFormat.Yolo, new HashSet<string> { ".txt" } },
            { ImageAnnotationFormat.LabelXml, new HashSet<string> { ".labelxml" } },
            { ImageAnnotationFormat.NoLabels, new HashSet<string>() }
        });

    /// <summary>
    /// Walks all subfolders, skips files it cannot access, and leaves out files marked hidden,
    /// system or compressed.
    /// </summary>
    readonly EnumerationOptions _enumerationOptions = new()
    {
        IgnoreInaccessible = true, RecurseSubdirectories = true,
        AttributesToSkip = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Compressed
    };

    /// <summary>
    /// Lists every file under the source root and turns the list into samples; Statistics is left
    /// null.
    /// </summary>
    private ImageDatasetScanResults ScanDirectory(string directoryPath, ImageAnnotationFormat expectedAnnotationFormat,
        Action<string>? onProgressCallback)
    {
        var allFiles = Directory.GetFiles(directoryPath, "*", _enumerationOptions).ToList();

        var allImageSamples = GetImageSamples(allFiles, expectedAnnotationFormat,
            _annotationFileExtensionsByAnnotationFormat[expectedAnnotationFormat], onProgressCallback);

        return new ImageDatasetScanResults(null, allImageSamples);
    }

    public void ConvertImageDataset(string sourceRootDirectoryPath, string targetRootDirectoryPath,
        ImageAnnotationFormat annotationFormat, Action<string>? onProgressCallback,
        IReadOnlyDictionary<string, string>? classMap = null)
    {
        var scanResults =
            ScanDirectory(sourceRootDirectoryPath, annotationFormat, onProgressCallback);

        if (scanResults.ImageSamples.Count == 0)
        {
            throw new NothingToConvertException();
        }

        if (!Directory.Exists(targetRootDirectoryPath)) Directory.CreateDirectory(targetRootDirectoryPath);

        var allImageSamples = scanResults.ImageSamples.ToList();
        var filesCount = allImageSamples.Count;
        // Progress is reported every tenth of the samples, rounded up: with 20 samples the
        // threshold is 2, so a message goes out after every second file, at 10%, 20% and so on up
        // to 100%. The threshold is at least 1 here because zero samples already threw.
        var reportProgressThreshold = (int)Math.Ceiling(0.1 * filesCount);
        onProgressCallback?.Invoke($"Converted 0 of {filesCount} files (0%)");
        int convertedFilesCount = 0;
        int converted = 0;
        for (var i = 0; i < filesCount; i++)
        {
            var imageSample = allImageSamples[i];
            ConvertSession(sourceRootDirectoryPath, targetRootDirectoryPath, imageSample, classMap);
            convertedFilesCount++;
            if (convertedFilesCount % reportProgressThreshold == 0)
            {
                converted += 10;
                onProgressCallback?.Invoke($"Converted {convertedFilesCount} of {filesCount} files ({converted}%)");
            }
        }
    }

    /// <summary>
    /// Mirrors the image's folder under the target root to choose its session folder, then creates
    /// that folder if it does not exist.
    /// </summary>
    private void ConvertSession(string sourceRootDirectoryPath, string targetRootPath,
        ImageSample imageSample, IReadOnlyDictionary<string, string>? classMap)
    {
        var directoryPath = Path.GetDirectoryName(imageSample.ImageInfo.FilePath);
        var directoryName = directoryPath?.Split(Path.DirectorySeparatorChar).Last();
        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(imageSample.ImageInfo.FilePath);
        var relativeDirectoryPath = Path.GetRelativePath(sourceRootDirectoryPath, directoryPath!);
        // An image whose name matches its folder's name uses that folder as its session, so
        // source/a/b/b.jpg goes to target/a/b; otherwise it gets a folder named after the file, so
        // source/a/img1.jpg goes to target/a/img1 and source/x.jpg goes to target/x. A relative
        // path of "." means the image sits directly in the source root.
        var sessionDirectoryPath = fileNameWithoutExtension == directoryName
            ? Path.Combine(targetRootPath,
                relativeDirectoryPath == "." ? directoryName : relativeDirectoryPath) 
            : Path.Combine(targetRootPath,
                relativeDirectoryPath == "." ? "" : relativeDirectoryPath, fileNameWithoutExtension);
        // Refuses a session path that does not start with the target root, as when the relative
        // path climbs out through "..", so nothing is written outside the target.
        if (!sessionDirectoryPath.StartsWith(targetRootPath))
        {
            throw new Exception("Failed to correctly resolve target directory for file " + imageSample.ImageInfo.FilePath + ".");
        }
        if (!Directory.Exists(sessionDirectoryPath))
            Directory.CreateDirectory(sessionDirectoryPath);

        ConvertSession(imageSample, sessionDirectoryPath, classMap);
    }

    /// <summary>
    /// Copies the image into the session folder, overwriting any file of the same name, then writes
    /// a .labelxml file next to it with the same base name.
    /// </summary>
    private void ConvertSession(ImageSample imageSample, string sessionDirectoryPath,
        IReadOnlyDictionary<string, string>? classMap)
    {
        var imageFilePath = imageSample.ImageInfo.FilePath;
        var imageFileName = Path.GetFileName(imageFilePath);
        var labelXmlFileName = Path.ChangeExtension(imageFileName, ".labelxml");

        File.Copy(imageFilePath, Path.Combine(sessionDirectoryPath, imageFileName), true);

        // Each object whose name is in the map is replaced, in the sample's own list, by a copy
        // that carries the mapped name, so the sample itself is changed; names absent from the map
        // are kept.
        if (imageSample.ImageAnnotation != null && classMap != null)
        {
            for (int i = 0; i < imageSample.ImageAnnotation.ImageAnnotationObjects.Count; i++)
            {
                var imageAnnotationObject = imageSample.ImageAnnotation.ImageAnnotationObjects[i];
                if (imageAnnotationObject.Name != null && classMap.ContainsKey(imageAnnotationObject.Name))
                {
                    imageSample.ImageAnnotation.ImageAnnotationObjects[i] =
                        imageAnnotationObject with { Name = classMap[imageAnnotationObject.Name] };
                }
            }
        }

        // The label file is always written, and a sample without an annotation gets one with no
        // labels. Each object becomes a bounding box label carrying a fixed 100 and an empty
        // string beside its name and box.
        using (var labelXmlFile = File.Create(Path.Combine(sessionDirectoryPath, labelXmlFileName)))
        {
            XmlLabelFile.Write(labelXmlFile,
                imageSample.ImageAnnotation?.ImageAnnotationObjects
                    .Select(x => new BoundingBoxLabelModel(x.Name, 100, string.Empty, x.BoundingBox.X, x.BoundingBox.Y,
                        x.BoundingBox.Width, x.BoundingBox.Height)) ?? Array.Empty<BoundingBoxLabelModel>());
        }
    }

    /// <summary>
    /// Counts only image files for the progress messages and picks the reader for the format; the
    /// threshold here is again a tenth of that count, rounded up.
    /// </summary>
    private List<ImageSample> GetImageSamples(List<string> files, ImageAnnotationFormat annotationFormat,
        HashSet<string> annotationFileExtensions, Action<string>? onProgressCallback)
    {
        var filesCount = files.Count(x => _supportedImageFormats.Contains(Path.GetExtension(x)));
        var reportProgressThreshold = (int)Math.Ceiling(0.1 * filesCount);
        onProgressCallback?.Invoke($"Parsing 1 of {filesCount} (0%)");
        // A format value not handled below throws ArgumentOutOfRangeException.
        return annotationFormat switch
        {
            ImageAnnotationFormat.NoLabels => GetNoLabelsImageSamples(files, onProgressCallback, reportProgressThreshold,
                filesCount),
            ImageAnnotationFormat.LabelXml => GetLabelXmlImageSamples(files, reportProgressThreshold, onProgressCallback,
                filesCount),
            ImageAnnotationFormat.PascalVoc or ImageAnnotationFormat.Yolo => GetYoloOrPascalImageSamples(files,
                annotationFormat, annotationFileExtensions, onProgressCallback, reportProgressThreshold, filesCount),
            ImageAnnotationFormat.Coco => GetCocoImageSamples(files, annotationFileExtensions, onProgressCallback,
                reportProgressThreshold, filesCount),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Treats each folder as one sample: its first image file, paired with the folder's first
    /// .labelxml file if there is one.
    /// </summary>
    private List<ImageSample> GetLabelXmlImageSamples(List<string> files, double reportProgressThreshold,
        Action<string>? onProgressCallback, int filesCount)
    {
        var progress = 0;
        // The Select runs lazily, so the progress messages and file reads happen while the final
        // ToList enumerates.
        var imageSamples = files
            .GroupBy(Path.GetDirectoryName)
            .Select((x, i) =>
            {
                if ((i + 1) % reportProgressThreshold == 0)
                {
                    progress += 10;
                    onProgressCallback?.Invoke($"Parsing {i} of {filesCount} ({progress}%)");
                }
                var imageFilePath = x.FirstOrDefault(y => _supportedImageFormats.Contains(Path.GetExtension(y)));
                if (imageFilePath == null) return null;
                
                var imageInfo = GetImageInfo(imageFilePath);
                
                MiveLia.Modules.DataConversion.Helpers.ImageAnnotation? imageAnnotation = null;
                
                var annotationFilePath = x.FirstOrDefault(y => _annotationFileExtensionsByAnnotationFormat[ImageAnnotationFormat.LabelXml].Contains(Path.GetExtension(y)));
                
                // A folder with no label file yields an unannotated sample only when it holds
                // nothing but images; any other file in it drops the folder.
                if (annotationFilePath == null)
                {
                    if (x.FirstOrDefault(y => !_supportedImageFormats.Contains(Path.GetExtension(y))) != null)
                        return null;
                    return new ImageSample(imageInfo, null);
                }

                using var file = File.OpenRead(annotationFilePath);

                // Only bounding box labels are kept, each turned into an annotation object with
                // its box and text.
                var readLabels = XmlLabelFile.Read(file);
                imageAnnotation = new MiveLia.Modules.DataConversion.Helpers.ImageAnnotation(annotationFilePath,
                    readLabels.OfType<IBoundingBoxLabel>().Select(y => new ImageAnnotationObject(
                        new BoundingBox(y.X, y.Y, y.Width, y.Height), y.Text)).ToList());

                return new ImageSample(imageInfo, imageAnnotation);
            });
        return imageSamples.OfType<ImageSample>().ToList();
    }

    /// <summary>
    /// Files are grouped by base name across all folders at once, so files with the same base name
    /// in different folders fall into one group. A group with no image, or with several images such
    /// as a.jpg plus a.png, is dropped.
    /// </summary>
    private List<ImageSample> GetYoloOrPascalImageSamples(List<string> files, ImageAnnotationFormat annotationFormat,
        HashSet<string> annotationFileExtensions, Action<string>? onProgressCallback, double reportProgressThreshold,
        int filesCount)
    {
        IAnnotationHelper annotationHelper = annotationFormat switch
        {
            ImageAnnotationFormat.PascalVoc => new PascalAnnotationHelper(),
            ImageAnnotationFormat.Yolo => new YoloAnnotationHelper(),
            _ => throw new ArgumentOutOfRangeException(nameof(annotationFormat), annotationFormat, null)
        };
        var progress = 0;
        var imageSamples = files
            .GroupBy(Path.GetFileNameWithoutExtension)
            .Where(x => x.Count(y => _supportedImageFormats.Contains(Path.GetExtension(y))) == 1)
            .Select((x, i) =>
            {
                if ((i + 1) % reportProgressThreshold == 0)
                {
                    progress += 10;
                    onProgressCallback?.Invoke($"Parsing {i} of {filesCount} ({progress}%)");
                }
                var annotationFilePath = x.FirstOrDefault(y => annotationFileExtensions.Contains(Path.GetExtension(y)));
                // A group that has no annotation file but holds some other non-image file, such as
                // a.csv, is dropped.
                if (annotationFilePath == null)
                {
                    if (x.FirstOrDefault(y => !_supportedImageFormats.Contains(Path.GetExtension(y))) != null)
                        return null;
                }

                var imageFilePath = x.FirstOrDefault(y => _supportedImageFormats.Contains(Path.GetExtension(y)));
                if (imageFilePath == null) return null;

                var imageInfo = GetImageInfo(imageFilePath);

                var imageAnnotation =
                    annotationHelper.GetImageAnnotation(annotationFilePath!, imageInfo);

                return new ImageSample(imageInfo, imageAnnotation);
            });
        return imageSamples.OfType<ImageSample>().ToList();
    }

    /// <summary>
    /// Every image file becomes a sample without an annotation; other files are ignored.
    /// </summary>
    private List<ImageSample> GetNoLabelsImageSamples(List<string> files, Action<string>? onProgressCallback,
        double reportProgressThreshold, int filesCount)
    {
        var progress = 0;
        return files.Where(x => _supportedImageFormats.Contains(Path.GetExtension(x))).Select((x,i) =>
        {
            if ((i + 1) % reportProgressThreshold == 0)
            {
                progress += 10;
                onProgressCallback?.Invoke($"Parsing {i} of {filesCount} ({progress}%)");
            }
            return new ImageSample(GetImageInfo(x), null);
        }).ToList();
    }

    /// <summary>
    /// A COCO json file applies to the images in its own folder. Every image read under a json is
    /// kept by file path, and its annotation is looked up by file name among that json's results.
    /// </summary>
    private List<ImageSample> GetCocoImageSamples(List<string> files, HashSet<string> annotationFileExtensions,
        Action<string>? onProgressCallback, double reportProgressThreshold, int filesCount)
    {
        var annotationHelper = new CocoAnnotationHelper();
        var imageFilePaths = files.Where(x => _supportedImageFormats.Contains(Path.GetExtension(x))).ToList();
        // Maps each folder that holds images to its image files, so that a json file finds the
        // images of its own folder through its folder path.
        var imagesDirectoryPathsByDirectoryPath = imageFilePaths.GroupBy(Path.GetDirectoryName)
            .Where(x => x.Key != null).ToDictionary(x => x.Key!);
        var annotationFilePaths =
            files.Where(x => annotationFileExtensions.Contains(Path.GetExtension(x)));
        var imageInfosByImageFilePath = new Dictionary<string, ImageInfo>();
        var annotationsByImagePath = new Dictionary<string, ImageAnnotation>();
        int counter = 0;
        int progress = 0;
        foreach (var annotationFilePath in annotationFilePaths)
        {
            var annotationDirectoryPath = Path.GetDirectoryName(annotationFilePath);
            if (annotationDirectoryPath != null &&
                imagesDirectoryPathsByDirectoryPath.TryGetValue(annotationDirectoryPath, out var imageFilePathGroup))
            {
                // The images of a folder are read again for each json file that lies in that
                // folder.
                var imageInfos = imageFilePathGroup.Select(GetImageInfo).ToList();
                if (imageInfos.Count % reportProgressThreshold == 0)
                {
                    counter += imageInfos.Count;
                    progress += 10;
                    onProgressCallback?.Invoke($"Parsing {counter} of {filesCount} ({progress}%)");
                }
                var annotationsSubset = annotationHelper.GetImageSetAnnotations(annotationFilePath, imageInfos).ToList();
                // Results are keyed by their Path and matched below against the image's file name
                // only, not its full path.
                var annotationsSubsetByFileName = annotationsSubset.Where(x => x.Path != null).ToLookup(x => x.Path!);
                foreach (var imageInfo in imageInfos)
                {
                    // If two json files share a folder, each image is kept once and a later json's
                    // annotation replaces an earlier one.
                    imageInfosByImageFilePath[imageInfo.FilePath] = imageInfo;
                    var imageAnnotation = annotationsSubsetByFileName[Path.GetFileName(imageInfo.FilePath)].FirstOrDefault();
                    if (imageAnnotation != null) annotationsByImagePath[imageInfo.FilePath] = imageAnnotation;
                }
            }
        }

        // With no json file next to any image this returns an empty list, which makes
        // ConvertImageDataset throw NothingToConvertException.
        if (imageInfosByImageFilePath.Count == 0) return [];
        var imageSamples = imageFilePaths.Where(x => imageInfosByImageFilePath.ContainsKey(x)).Select(x =>
        {
            // Only images seen next to a json file are kept; images in a folder without one are
            // skipped.
            var imageInfo = imageInfosByImageFilePath[x];
            annotationsByImagePath.TryGetValue(x, out var imageAnnotation);
            return new ImageSample(imageInfo, imageAnnotation);
        }).ToList();
        return imageSamples;
    }

    /// <summary>
    /// Reads the image with System.Drawing to get its width, height and channel count: 24-bit RGB
    /// gives 3, 32-bit ARGB or premultiplied ARGB gives 4, and 1-bit or 8-bit indexed gives 1. Any
    /// other pixel format throws NotSupportedException, which nothing in this class catches, so one
    /// such image stops the whole scan.
    /// </summary>
    private (int, int, int) GetImageWidthHeightChannels(string imagePath)
    {
        using var stream = File.OpenRead(imagePath);
        using var image = new System.Drawing.Bitmap(stream);
        var width = image.Width;
        var height = image.Height;
        var channels = image.PixelFormat switch
        {
            System.Drawing.Imaging.PixelFormat.Format24bppRgb => 3,
            System.Drawing.Imaging.PixelFormat.Format32bppPArgb or System.Drawing.Imaging.PixelFormat.Format32bppArgb =>
                4,
            System.Drawing.Imaging.PixelFormat.Format1bppIndexed
                or System.Drawing.Imaging.PixelFormat.Format8bppIndexed => 1,
            _ => throw new NotSupportedException($"Pixel format {image.PixelFormat} is not supported.")
        };
        return (width, height, channels);
    }

    private ImageInfo GetImageInfo(string imagePath)
    {
        var (width, height, channels) = GetImageWidthHeightChannels(imagePath);
        return new ImageInfo(width, height, channels, imagePath);
    }
}
