using System.Collections.Immutable;
using Brirotra.Storage;
using Brirotra.Storage.Services.DTOs;

namespace Brirotra.Storage.Cli.Commands.Session;

/// <summary>
/// Converts .imsession format data to Brirotra.Storage.Services SessionImportDto.
/// </summary>
/// <remarks>
/// Mapping Table:
/// .imsession Field → SessionImportDto Field
///
/// Timeline:
///   Id              → Metadata["timeline_id"]
///
/// Track:
///   Id              → Metadata["track_id"]
///   Name            → Name
///   PayloadType     → EntryType, ContentType
///   PayloadFile     → SourceFilePath (resolved relative to .imsession)
///   PayloadHash     → Metadata["source_hash"]
///   TimeCodedType   → IsTimeCoded, Metadata["source_timecoded_type"]
///   Offset          → Metadata["source_offset"] (legacy)
///   Frequency       → Frequency, Metadata["source_frequency"]
///   Begin           → Metadata["source_begin"] (legacy)
///   Length          → Metadata["source_length"] (legacy)
///   Count           → Metadata["source_count"]
///   Shape           → Shape (converted to StorageShape)
///
/// Shape:
///   Axis            → StorageDimension
///     Name          → StorageDimension.Name
///     Size          → StorageDimension.Size
/// </remarks>
internal class ImsessionConverter
{
    /// <summary>
    /// Convert a .imsession file to a SessionImportDto.
    /// </summary>
    public static SessionImportDto Convert(ImsessionData imsessionData)
    {
        // Payload paths are resolved relative to the descriptor's own folder, so a relative
        // descriptor path is first made absolute.
        var directory = Path.GetDirectoryName(Path.GetFullPath(imsessionData.FilePath))!;
        // The session is named after the descriptor file, so two descriptors with the same file
        // name in different folders map to the same storage path.
        var sessionName = Path.GetFileNameWithoutExtension(imsessionData.FilePath);
        // Tracks without a resolvable payload come back as null and are dropped here; a session
        // may end up with zero tracks without failing.
        var tracks = imsessionData.Tracks
            .Select(track => ConvertTrack(track, directory))
            .Where(track => track != null)
            .Cast<TrackImportDto>()
            .ToImmutableList();

        var sessionDto = new SessionImportDto
        {
            Path = new StoragePath(sessionName),
            Tracks = tracks,
            Metadata = new()
            {
                ["timeline_id"] = imsessionData.TimelineId,
                ["source_file"] = imsessionData.FilePath
            }
        };

        return sessionDto;
    }

    /// <summary>
    /// Convert a .imsession track to a TrackImportDto.
    /// </summary>
    private static TrackImportDto? ConvertTrack(ImsessionTrack track, string baseDirectory)
    {
        if (string.IsNullOrEmpty(track.PayloadFile))
        {
            Console.WriteLine($"Warning: Track '{track.Name}' has no payload file, skipping");
            return null;
        }

        // Resolve relative or absolute paths
        // Normalize path separators first (Windows paths use \ but Unix uses /)
        var normalizedPayloadPath = track.PayloadFile
            .Replace('\\', Path.DirectorySeparatorChar)
            .Replace('/', Path.DirectorySeparatorChar);
        // Path.Combine returns the payload path unchanged when it is absolute, so absolute entries
        // ignore baseDirectory.
        var resolvedPath = Path.GetFullPath(Path.Combine(baseDirectory, normalizedPayloadPath));

        if (!File.Exists(resolvedPath))
        {
            Console.WriteLine($"Warning: Track '{track.Name}' payload file not found: {resolvedPath}");
            return null;
        }

        // Determine EntryType & support for payload files
        var extension = Path.GetExtension(resolvedPath).ToLowerInvariant();
        // The extension takes precedence over PayloadType, so a .wav file is File even if its type
        // says otherwise.
        var entryType = DetermineEntryType(track.PayloadType, extension);

        // Create TrackImportDto with mapped properties
        var trackDto = new TrackImportDto
        {
            Name = track.Name,
            SourceFilePath = new StoragePath(resolvedPath),
            EntryType = entryType
        };

        // File-based entries carry frequency, shape, timing and content type
        if (entryType == EntryType.File)
        {
            // Set Frequency from track metadata when positive
            if (track.Frequency is > 0)
            {
                // The parser already discards non-positive frequencies, so this check only repeats
                // that rule.
                trackDto = trackDto with { Frequency = track.Frequency.Value };
            }

            // Set shape from track metadata
            if (track.Shape is not null && track.Shape.Axes.Count > 0)
            {
                var storageShape = ConvertShape(track.Shape);
                if (storageShape is not null)
                {
                    trackDto = trackDto with { Shape = storageShape };
                }
            }
            
            // Determine if this track is time-coded based on TimeCodedType and file type
            var isTimeCoded = (track.TimeCodedType) switch
            {
                "TimestampBegin" => true,     // Event-based: explicit timestamps
                "TimestampBeginDuration" => true,  // Event-based: explicit timestamps + duration
                "FixedFrequency" => false,    // Fixed frequency: index-based timing
                "OnlyOffset" => false,         // Offset only: index-based
                null => false,                    // Default: index-based
                _ => false                       // Unknown: default to index-based
            };
            // Label files are always time-coded
            if (extension == ".label") isTimeCoded = true;
            // Event entries never get IsTimeCoded, Frequency, Shape or ContentType set; only File
            // entries do.
            trackDto = trackDto with { IsTimeCoded = isTimeCoded };

            // Determine content type from payload type
            var contentType = DetermineContentType(track.PayloadType);
            if (contentType is not null)
            {
                trackDto = trackDto with { ContentType = contentType.Value };
            }
        }

        // Add metadata
        var metadata = new Dictionary<string, object>
        {
            ["track_id"] = track.Id
        };

        // Metadata is attached to every entry type, including Event tracks that skipped the
        // File-only properties above.
        if (!string.IsNullOrEmpty(track.TimeCodedType))
        {
            metadata["source_timecoded_type"] = track.TimeCodedType;
        }

        if (track.PayloadHash != null)
        {
            metadata["source_hash"] = track.PayloadHash;
        }

        if (track.Offset.HasValue)
        {
            // Offset, Begin, Length and Count are copied only when present; the parser currently
            // never sets Begin, Length or Count, so only Offset can appear.
            metadata["source_offset"] = track.Offset;
        }

        if (track.Begin.HasValue)
        {
            metadata["source_begin"] = track.Begin;
        }

        if (track.Length.HasValue)
        {
            metadata["source_length"] = track.Length;
        }

        if (track.Count.HasValue)
        {
            metadata["source_count"] = track.Count;
        }

        if (track.Frequency.HasValue)
        {
            // This records the parsed frequency even for Event tracks, where the Frequency
            // property itself stays unset.
            metadata["source_frequency"] = track.Frequency;
        }

        trackDto = trackDto with { Metadata = metadata };

        return trackDto;
    }

    /// <summary>
    /// Determine EntryType from file extension and payload type.
    /// </summary>
    private static EntryType DetermineEntryType(string? payloadType, string fileExtension)
    {
        // First, try to determine from file extension
        var entryType = fileExtension switch
        {
            ".data" => EntryType.File,
            ".label" => EntryType.File,
            ".labelxml" => EntryType.Event,
            ".wav" => EntryType.File,
            ".npy" => EntryType.File,
            _ => (EntryType?)null
        };

        if (entryType.HasValue)
        {
            return entryType.Value;
        }

        // Fall back to PayloadType if extension doesn't determine
        if (string.IsNullOrEmpty(payloadType))
        {
            // Unknown extensions with no payload type are treated as Event entries rather than
            // rejected.
            return EntryType.Event; // Default to event for metadata files
        }

        // Comparison is case-insensitive, so "AudioWav" and "audiowav" map the same way.
        return payloadType.ToLowerInvariant() switch
        {
            "audiowav" => EntryType.File,
            "datacsv" => EntryType.File,
            "datanpy" => EntryType.File,
            "labelcsv" => EntryType.File,
            "labelxml" => EntryType.Event,
            "videomp4" => EntryType.Event,
            "videoavi" => EntryType.Event,
            "imagejpg" => EntryType.Event,
            "imagepng" => EntryType.Event,
            _ => EntryType.Event // Default for unknown types
        };
    }

    /// <summary>
    /// Determine ContentType from .imsession PayloadType.
    /// </summary>
    private static ContentType? DetermineContentType(string? payloadType)
    {
        if (string.IsNullOrEmpty(payloadType))
        {
            return null;
        }

        return payloadType.ToLowerInvariant() switch
        {
            "audiowav" => ContentType.Raw,       // Use Raw for WAV files
            "datacsv" => ContentType.Tensor,      // Data in tensor format
            "datanpy" => ContentType.Tensor,      // NumPy arrays are tensors
            "labelcsv" => ContentType.Label,      // Label data
            "labelxml" => ContentType.Label,      // Label data
            "videomp4" => ContentType.Video,      // Video
            "videoavi" => ContentType.Video,      // Video
            "imagejpg" => ContentType.Image,      // Image
            "imagepng" => ContentType.Image,      // Image
            _ => ContentType.Unknown              // Unknown type
        };
    }

    /// <summary>
    /// Convert .imsession shape to storage StorageShape.
    /// </summary>
    private static StorageShape? ConvertShape(ImsessionShape shape)
    {
        // Empty shapes yield null so the track keeps no shape instead of a zero-dimensional one.
        if (shape.Axes.Count == 0)
        {
            return null;
        }

        // Convert axes to StorageDimension
        var dimensions = shape.Axes.Select(axis => new StorageDimension(
            axis.Size,
            axis.Name,
            null
        ));

        // Axis order is kept as listed in the XML, and axis labels are not carried into the
        // storage shape.
        return new StorageShape(dimensions.ToArray());
    }
}
