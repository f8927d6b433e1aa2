using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Content type detection and validation utilities.
/// </summary>
public static class ContentTypeHelper
{
    /// <summary>
    /// Extensions are stored lowercase with a leading dot, and lookups are normalized to match
    /// that.
    /// </summary>
    private static readonly string[] AudioExtensions = [".wav", ".mp3", ".flac", ".aac", ".ogg", ".wma", ".m4a", ".opus", ".wv", ".ape", ".mpc", ".dff", ".dsf"];
    private static readonly string[] VideoExtensions = [".mp4", ".mkv", ".avi", ".mov", ".wmv", ".webm", ".m4v", ".mpg", ".mpeg", ".flv", ".3gp", ".ogv", ".asf"];
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff", ".tif", ".webp", ".dng", ".svg", ".heic", ".heif"];
    private static readonly string[] TextExtensions = [".txt", ".log", ".md", ".json", ".xml", ".yaml", ".yml", ".csv", ".tsv", ".html", ".css", ".js", ".ts"];
    private static readonly string[] ModelExtensions = [".h5", ".onnx", ".pt", ".pth", ".pb", ".tflite", ".caffemodel", ".mlmodel"];

    /// <summary>
    /// Attempts to detect content type from file extension.
    /// </summary>
    public static ContentType AutoDetectFromFileExtension(string filePath)
    {
        // A path with no extension produces an empty string, which matches no list and so falls
        // through to Unknown.
        var ext = Path.GetExtension(filePath).ToLowerInvariant();

        // The lists are checked in order, so if an extension were added to two lists, the earlier
        // list would win.
        if (AudioExtensions.Contains(ext)) return ContentType.Audio;
        if (VideoExtensions.Contains(ext)) return ContentType.Video;
        if (ImageExtensions.Contains(ext)) return ContentType.Image;
        if (TextExtensions.Contains(ext)) return ContentType.Text;
        if (ModelExtensions.Contains(ext)) return ContentType.Model;

        return ContentType.Unknown;
    }

    /// <summary>
    /// Parses a content type string value.
    /// </summary>
    public static ContentType? ParseContentType(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // ContentType enum includes: Unknown, Audio, Video, Image, Sensor, Text, Label, Tabular, Model
        if (Enum.TryParse<ContentType>(value, ignoreCase: true, out var result))
            return result;

        return null;
    }

    /// <summary>
    /// Checks if a string value is a valid content type.
    /// </summary>
    public static bool IsValidContentType(string? value)
    {
        return ParseContentType(value).HasValue;
    }

    /// <summary>
    /// Gets all valid content type names.
    /// </summary>
    public static string[] GetAllContentTypeNames()
    {
        return Enum.GetNames<ContentType>();
    }

    /// <summary>
    /// Gets a display string for all content types.
    /// </summary>
    public static string GetContentTypeNamesForDisplay()
    {
        return string.Join(", ", GetAllContentTypeNames());
    }

    /// <summary>
    /// Gets icon/label for content type.
    /// </summary>
    public static string GetIcon(ContentType contentType)
    {
        return contentType switch
        {
            ContentType.Audio => "🎵",
            ContentType.Video => "🎥",
            ContentType.Image => "🖼️",
            ContentType.Sensor => "📡",
            ContentType.Text => "📝",
            ContentType.Tabular => "🔢",
            ContentType.Label => "🏷️",
            ContentType.Model => "🧠",
            ContentType.Unknown => "📄",
            _ => "📄"
        };
    }
}
