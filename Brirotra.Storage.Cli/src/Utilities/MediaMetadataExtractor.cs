using TagLib;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Extracts media metadata from image/video/audio files using TagLibSharp
/// </summary>
public static class MediaMetadataExtractor
{
    // Common media file extensions
    private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mkv", ".avi", ".mov", ".wmv", ".mpg", ".mpeg", ".m2v", ".webm", ".ogv", ".asf", ".divx" };
    /// <summary>
    /// The three lists do not overlap, so the order of the checks in ExtractMetadata and
    /// GetMediaType decides nothing today; an extension added to two lists would be classified by
    /// the first list that is tested.
    /// </summary>
    private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff", ".tif", ".webp", ".dng", ".svg", ".pcx", ".pbm", ".pgm", ".ppm", ".pnm" };
    private static readonly string[] AudioExtensions = { ".mp3", ".wav", ".flac", ".aac", ".ogg", ".oga", ".wma", ".m4a", ".opus", ".wv", ".ape", ".mpc", ".mpp", ".dsf", ".dff" };

    /// <summary>
    /// Check if file is a supported media file
    /// </summary>
    public static bool IsMediaFile(string filePath)
    {
        // Matching is case-insensitive because the extension is lowered with the invariant
        // culture. A path with no extension gives an empty string, which matches no list.
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        return VideoExtensions.Contains(ext) || ImageExtensions.Contains(ext) || AudioExtensions.Contains(ext);
    }

    /// <summary>
    /// Extract metadata from media file (width, height, duration, etc.)
    /// Returns null if file cannot be read or is not a media file
    /// </summary>
    public static Dictionary<string, object>? ExtractMetadata(string filePath)
    {
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        
        // The extension gate comes before TagLib is opened, so files with unknown extensions are
        // never parsed.
        if (!IsMediaFile(filePath))
            return null;

        try
        {
            // Any failure to open or parse the file is swallowed by the catch below, so callers
            // see only null, never an exception.
            using var file = TagLib.File.Create(filePath);
            var properties = file.Properties;

            var metadata = new Dictionary<string, object>();

            // Video files
            if (VideoExtensions.Contains(ext))
            {
                // Width and height are added as a pair or not at all, so consumers never see one
                // dimension without the other.
                if (properties.VideoWidth > 0 && properties.VideoHeight > 0)
                {
                    metadata["width"] = properties.VideoWidth;
                    metadata["height"] = properties.VideoHeight;
                }
                
                if (properties.Duration > TimeSpan.Zero)
                    metadata["duration"] = properties.Duration.TotalSeconds;
                
                if (properties.AudioSampleRate > 0)
                    metadata["sample_rate"] = properties.AudioSampleRate;
                
                if (properties.AudioChannels > 0)
                    metadata["channels"] = properties.AudioChannels;
            }
            // Image files
            else if (ImageExtensions.Contains(ext))
            {
                // TagLibSharp puts image dimensions in VideoWidth/VideoHeight for images
                var width = properties.VideoWidth > 0 ? properties.VideoWidth : properties.PhotoWidth;
                var height = properties.VideoHeight > 0 ? properties.VideoHeight : properties.PhotoHeight;
                
                if (width > 0 && height > 0)
                {
                    metadata["width"] = width;
                    metadata["height"] = height;
                }
            }
            // Audio files
            else if (AudioExtensions.Contains(ext))
            {
                if (properties.Duration > TimeSpan.Zero)
                    metadata["duration"] = properties.Duration.TotalSeconds;
                
                if (properties.AudioSampleRate > 0)
                    metadata["sample_rate"] = properties.AudioSampleRate;
                
                if (properties.AudioChannels > 0)
                    metadata["channels"] = properties.AudioChannels;
                
                if (properties.AudioBitrate > 0)
                    metadata["bitrate"] = properties.AudioBitrate;
            }

            // A readable file whose properties are all zero also yields null, so null covers both
            // "unreadable" and "nothing known".
            return metadata.Count > 0 ? metadata : null;
        }
        catch
        {
            // File can't be read as media file - return null silently
            return null;
        }
    }

    /// <summary>
    /// Get media type from file extension
    /// </summary>
    public static string? GetMediaType(string filePath)
    {
        var ext = Path.GetExtension(filePath).ToLowerInvariant();
        
        if (VideoExtensions.Contains(ext)) return "video";
        if (ImageExtensions.Contains(ext)) return "image";
        if (AudioExtensions.Contains(ext)) return "audio";
        
        return null;
    }
}
