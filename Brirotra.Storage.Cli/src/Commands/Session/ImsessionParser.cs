/*
 * Reads a .imsession XML file into an ImsessionData. The root must be MiveLia with a Timeline
 * child, and that child must hold a Tracks element; if any of these is missing, a FormatException
 * is thrown. Each Track element becomes an ImsessionTrack whose Shape axes and labels are parsed
 * alongside it. A failure in one track is printed and that track is dropped, so a valid file can
 * still yield zero tracks. Missing ids are replaced with new GUIDs, so parsing the same file twice
 * can give different ids.
 */
using System.Globalization;
using System.Xml;
using Brirotra.Storage;
using Brirotra.Storage.Services.DTOs;
using Brirotra.Storage.Services;

namespace Brirotra.Storage.Cli.Commands.Session;

/// <summary>
/// FilePath is stored exactly as passed to Parse; ImsessionConverter resolves payload paths
/// relative to its directory.
/// </summary>
internal record ImsessionData
{
    /// <summary>
    /// Path to the .imsession file.
    /// </summary>
    public required string FilePath { get; init; }

    /// <summary>
    /// Timeline ID (never empty - defaults to GUID if not in XML).
    /// </summary>
    public required string TimelineId { get; init; }

    /// <summary>
    /// Schema version from .imsession file.
    /// </summary>
    public required string Version { get; init; }

    /// <summary>
    /// List of tracks in the session.
    /// </summary>
    public required List<ImsessionTrack> Tracks { get; init; }
}

/// <summary>
/// Parser for .imsession XML files.
/// </summary>
internal class ImsessionParser
{
    /// <summary>
    /// Parse an .imsession file and return session data.
    /// </summary>
    public static ImsessionData Parse(string filePath)
    {
        // Failing here gives a plain file-not-found message before XmlDocument.Load is called.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File not found: {filePath}");
        }

        var doc = new XmlDocument();
        // Malformed XML makes Load throw an XmlException, which propagates to the caller
        // unchanged.
        doc.Load(filePath);

        var root = doc.DocumentElement;
        // The root name comparison is case-sensitive, so a root named "mivelia" is rejected.
        if (root == null || root.Name != "MiveLia")
        {
            throw new FormatException("Invalid .imsession file: missing MiveLia root element");
        }

        // Read version
        var version = root.GetAttribute("version");

        // Read timeline
        var timelineNode = root.SelectSingleNode("Timeline");
        // SelectSingleNode with a bare name searches only direct children, so a Timeline nested
        // deeper is not found.
        if (timelineNode == null)
        {
            throw new FormatException("Invalid .imsession file: missing Timeline element");
        }

        // A Timeline without an id gets a fresh GUID on every parse, which keeps TimelineId
        // non-null.
        var timelineId = timelineNode.Attributes?["id"]?.Value ?? Guid.NewGuid().ToString();

        // Read tracks
        var tracksNode = timelineNode.SelectSingleNode("Tracks");
        // Tracks must exist but may be empty; zero Track children produce an empty list without
        // error.
        if (tracksNode == null)
        {
            throw new FormatException("Invalid .imsession file: missing Tracks element");
        }

        var tracks = new List<ImsessionTrack>();
        var trackNodes = tracksNode.SelectNodes("Track");

        if (trackNodes != null)
        {
            foreach (XmlNode trackNode in trackNodes)
            {
                // A track whose name attribute is missing throws inside ParseTrack, is logged
                // here, and is skipped while the remaining tracks continue.
                try
                {
                    var track = ParseTrack(trackNode);
                    tracks.Add(track);
                }
                catch (Exception ex)
                {
                    // Log warning but continue parsing other tracks
                    Console.WriteLine($"Warning: Failed to parse track: {ex.Message}");
                }
            }
        }

        var imsessionData = new ImsessionData
        {
            FilePath = filePath,
            TimelineId = timelineId,
            Version = version,
            Tracks = tracks
        };

        return imsessionData;
    }

    /// <summary>
    /// Parse a track element from XML.
    /// </summary>
    private static ImsessionTrack ParseTrack(XmlNode trackNode)
    {
        // The name attribute is the only one a track cannot do without.
        var name = trackNode.Attributes?["name"]?.Value
            ?? throw new FormatException("Track missing 'name' attribute");

        var id = trackNode.Attributes?["id"]?.Value ?? Guid.NewGuid().ToString();
        // The raw type string is kept as written; the converter lowercases it when mapping entry
        // and content types.
        var type = trackNode.Attributes?["type"]?.Value;

        // Payload
        var payloadFile = trackNode.SelectSingleNode("PayloadFile")?.InnerText?.Trim();

        // Frequency
        var frequencyAttr = trackNode.Attributes?["frequency"]?.Value;
        double? frequency = null;
        // Only positive numbers in invariant format are accepted. For example, "2.5" gives 2.5 on
        // any machine culture, while "0", "-1", "abc" and "2,5" all leave frequency null.
        if (!string.IsNullOrEmpty(frequencyAttr) &&
            double.TryParse(frequencyAttr, NumberStyles.Float, CultureInfo.InvariantCulture, out var freq) &&
            freq > 0)
        {
            frequency = freq;
        }

        // TimeCoding
        var timeCodedType = trackNode.Attributes?["timecoded"]?.Value;

        // Default to FixedFrequency when timecoded attribute is missing but frequency is set
        if (string.IsNullOrEmpty(timeCodedType) && frequency.HasValue)
        {
            // For example, frequency="100" with no timecoded attribute records "FixedFrequency",
            // which the converter treats as index-based timing.
            timeCodedType = "FixedFrequency";
        }

        // Legacy single-range properties
        var offsetNode = trackNode.SelectSingleNode("Offset");
        double? offset = null;
        // Offset comes from a child element, not an attribute; empty or unparsable text leaves it
        // null.
        if (offsetNode != null)
        {
            var offsetStr = offsetNode.InnerText?.Trim();
            if (!string.IsNullOrEmpty(offsetStr) &&
                double.TryParse(offsetStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var offsetValue))
            {
                offset = offsetValue;
            }
        }

        double? begin = null;
        double? length = null;
        int? count = null;

        // Statistics
        double? valueTypeMin = null;
        double? valueTypeMax = null;

        // Shape
        var shape = ParseShape(trackNode.SelectSingleNode("Shape"));

        var track = new ImsessionTrack
        {
            Name = name,
            Id = id,
            PayloadType = type,
            PayloadFile = payloadFile,
            PayloadHash = null,
            TimeCodedType = timeCodedType,
            Offset = offset,
            Frequency = frequency,
            Begin = begin,
            Length = length,
            Count = count,
            ValueType = null,
            ValueTypeMin = valueTypeMin,
            ValueTypeMax = valueTypeMax,
            Shape = shape
        };

        return track;
    }

    /// <summary>
    /// Parse a shape element from XML.
    /// </summary>
    private static ImsessionShape? ParseShape(XmlNode? shapeNode)
    {
        // A missing Shape yields null. A Shape with no Axis children yields an empty axis list,
        // which the converter then leaves off the track.
        if (shapeNode == null)
        {
            return null;
        }

        var axes = new List<ImsessionAxis>();
        var axisNodes = shapeNode.SelectNodes("Axis");

        if (axisNodes != null)
        {
            foreach (XmlNode axisNode in axisNodes)
            {
                // A missing name becomes "unnamed", and a missing or unparsable size becomes 0.
                var name = axisNode.Attributes?["name"]?.Value ?? "unnamed";
                var size = ParseIntAttribute(axisNode, "size") ?? 0;

                // Parse labels
                var labels = new Dictionary<int, string>();
                var labelNodes = axisNode.SelectNodes("Label");

                if (labelNodes != null)
                {
                    foreach (XmlNode labelNode in labelNodes)
                    {
                        var index = ParseIntAttribute(labelNode, "index");
                        var labelName = labelNode.InnerText;

                        // Labels without a parsable index or with empty text are dropped. For a
                        // duplicate index the later label overwrites the earlier one, and the text
                        // is not trimmed.
                        if (index.HasValue && !string.IsNullOrEmpty(labelName))
                        {
                            labels[index.Value] = labelName;
                        }
                    }
                }

                var axis = new ImsessionAxis
                {
                    Name = name,
                    Size = size,
                    Labels = labels
                };

                axes.Add(axis);
            }
        }

        var importShape = new ImsessionShape
        {
            Axes = axes
        };

        return importShape;
    }

    /// <summary>
    /// Parse a double attribute value safely.
    /// </summary>
    private static double? ParseDoubleAttribute(XmlNode? node, string attributeName)
    {
        var attr = node?.Attributes?[attributeName]?.Value;
        // Invariant culture makes "1.5" parse the same everywhere; a null node or missing
        // attribute passes null to TryParse, which fails and returns null.
        if (double.TryParse(attr, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// Parse an integer attribute value safely.
    /// </summary>
    private static int? ParseIntAttribute(XmlNode? node, string attributeName)
    {
        var attr = node?.Attributes?[attributeName]?.Value;
        // This uses the current culture with integer style, so " 12 " gives 12 while "1.0" or a
        // missing attribute gives null.
        if (int.TryParse(attr, out var value))
        {
            return value;
        }
        return null;
    }
}
