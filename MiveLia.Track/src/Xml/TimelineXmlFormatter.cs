/*
 * Converts between timeline entities and the Timeline elements of a session document. Parse walks
 * each Timeline and its Tracks/Track children and builds TimelineEntity and TrackEntity objects
 * from attributes, optional child elements and Shape axes. WriteElement does the reverse.
 * ReadRange and WriteRange are the two halves of the range format, which is either a legacy child
 * element or a lowercase attribute.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Xml;
using Brirotra;
using Brirotra.Xml;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;

namespace MiveLia.Track.Xml;

/// <summary>
/// Turns the Timeline elements of a .imsession document (root MiveLia) into timelines and back:
/// MiveLia/Timeline[@id,@name]/Tracks/Track[@name,@id,@type,@timecoded,@frequency] holding
/// PayloadFile, PayloadHash, Offset, Begin, Length, Count and Shape/Axis[@name,@size]/Label[@index].
/// </summary>
public class TimelineXmlFormatter
{
    /// <summary>
    /// Numbers are parsed and written with the invariant culture so a session file reads the same
    /// on any machine, e.g. 44100.5 is never written as 44100,5.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// Reads every Timeline child of the root. A track without Count or hash is marked for a full payload
    /// scan, since its range and statistics are unknown.
    /// </summary>
    public IEnumerable<ITimelineEntity> Parse(XmlElement root)
    {
        var timelines = new List<ITimelineEntity>();

        foreach (XmlElement timelineNode in root.SelectNodes("Timeline")!)
        {
            // GetAttribute returns an empty string for a missing attribute, so length zero means
            // no original session; a present but malformed value makes Guid.Parse throw.
            var originalSessionId = timelineNode.GetAttribute("originalSessionId");
            var timeline = new TimelineEntity
            {
                Name = timelineNode.GetAttribute("name"),
                OriginalSessionId = originalSessionId.Length == 0 ? null : Guid.Parse(originalSessionId),
            };

            // A missing or unparsable id leaves Id as TimelineEntity sets it, whereas a track with
            // a bad id gets a new Guid.
            if (Guid.TryParse(timelineNode.GetAttribute("id"), out var id))
                timeline.Id = id;

            foreach (XmlElement trackNode in timelineNode.SelectNodes("Tracks/Track")!)
            {
                timeline.Tracks.Add(ParseTrack(trackNode, timeline));
            }

            timelines.Add(timeline);
        }

        return timelines;
    }

    private static TrackEntity ParseTrack(XmlElement node, ITimelineEntity timeline)
    {
        var frequency = node.GetAttribute("frequency");
        var timeCoded = node.GetAttribute("timecoded");
        // Count is read once because it feeds both the Count property and the scan decision in
        // State.
        var count = ReadRange(node, "Count", "count");

        // Missing attributes read as empty strings: no frequency gives 0, no type gives null and
        // no id gives a new Guid. With frequency="100" and no timecoded attribute the track is
        // FixedFrequency; with neither attribute it is TimestampBegin. Malformed numbers or enum
        // names throw.
        return new TrackEntity(timeline)
        {
            Id = Guid.TryParse(node.GetAttribute("id"), out var id) ? id : Guid.NewGuid(),
            Name = node.GetAttribute("name"),
            PayloadStreamFormat = node.GetAttribute("type") is { Length: > 0 } type ? type : null,
            FileName = node.SelectSingleNode("PayloadFile")?.InnerText.Trim(),
            PayloadMd5 = node.SelectSingleNode("PayloadHash")?.InnerText.Trim(),
            Frequency = frequency.Length == 0 ? 0 : double.Parse(frequency, Invariant),
            // As in the storage tool: a frequency with no timecoded attribute means fixed frequency.
            TimeCoded = timeCoded.Length > 0
                ? Enum.Parse<TimeCodedType>(timeCoded)
                : frequency.Length > 0 ? TimeCodedType.FixedFrequency : TimeCodedType.TimestampBegin,
            Offset = TimeSpan.FromSeconds(ReadRange(node, "Offset", "offset") ?? 0),
            Begin = TimeSpan.FromSeconds(ReadRange(node, "Begin", "begin") ?? 0),
            Length = TimeSpan.FromSeconds(ReadRange(node, "Length", "length") ?? 0),
            Count = (int)(count ?? 0),
            State = count is null || node.SelectSingleNode("PayloadHash") is null ? TrackContextState.FullPayloadScanNeeded : TrackContextState.None,
            IsLabelDataTrack = node.GetAttribute("labeldata") == "true",
            Shape = ParseShape(node.SelectSingleNode("Shape") as XmlElement),
        };
    }

    /// <summary>A range value is a child element in the legacy form, else an attribute.</summary>
    private static double? ReadRange(XmlElement node, string element, string attribute)
    {
        // A child element wins over the attribute: <Count>12</Count> gives 12 even if count="5" is
        // also set. Without the element the attribute is used, and it is empty when absent.
        var text = node.SelectSingleNode(element)?.InnerText.Trim() ?? node.GetAttribute(attribute);
        // Empty text returns null, so callers choose the default, such as 0 seconds or a count of
        // 0.
        return text.Length == 0 ? null : double.Parse(text, Invariant);
    }

    private static Shape ParseShape(XmlElement shapeNode)
    {
        // A track without a Shape element gets a default Shape.
        if (shapeNode is null)
            return new Shape();

        var axes = new List<Dimension>();
        foreach (XmlElement axisNode in shapeNode.SelectNodes("Axis")!)
        {
            // size fixes the length of the names array, so a Label index outside 0 to size-1
            // throws IndexOutOfRangeException.
            var size = int.Parse(axisNode.GetAttribute("size"), Invariant);
            var names = new string[size];
            foreach (XmlElement labelNode in axisNode.SelectNodes("Label")!)
            {
                names[int.Parse(labelNode.GetAttribute("index"), Invariant)] = labelNode.InnerText;
            }

            // With no Label elements the dimension gets null names; otherwise gaps become empty
            // strings, e.g. size 3 with only index 1 labelled gives an empty name, that name, then
            // another empty name.
            axes.Add(new Dimension(size, axisNode.GetAttribute("name"),
                names.All(x => x is null) ? null : names.Select(x => x ?? string.Empty).ToImmutableList()));
        }

        // Axes are stored outermost first, as the Shape constructor takes them.
        return new Shape(axes);
    }

    /// <summary>
    /// Appends a Timeline element for the timeline to parent (the MiveLia root). With writeLegacy
    /// the range values (Offset, Begin, Length, Count) are child elements, as older readers expect;
    /// otherwise they are attributes. Without includeChildren the tracks are left out.
    /// </summary>
    public void WriteElement(XmlElement parent, ITimelineEntity timeline, bool writeLegacy = false, bool includeChildren = true)
    {
        // The version is set only when the parent lacks one, so writing several timelines to the
        // same root sets it once.
        if (!parent.HasAttribute("version"))
            parent.SetAttribute("version", "1.0");

        var timelineNode = parent.AddElement("Timeline");
        timelineNode.SetAttribute("id", timeline.Id.ToString());
        if (timeline.Name is not null)
            timelineNode.SetAttribute("name", timeline.Name);
        if (timeline.OriginalSessionId is { } originalSessionId)
            timelineNode.SetAttribute("originalSessionId", originalSessionId.ToString());

        // The Tracks element is written even when children are excluded, so the Timeline always
        // has a Tracks container.
        var tracksNode = timelineNode.AddElement("Tracks");
        if (!includeChildren)
            return;

        foreach (var track in timeline.Tracks)
        {
            WriteTrack(tracksNode.AddElement("Track"), track, writeLegacy);
        }
    }

    private static void WriteTrack(XmlElement node, ITrackEntity track, bool writeLegacy)
    {
        // A null name is written as an empty attribute, which Parse reads back as an empty string
        // rather than null.
        node.SetAttribute("name", track.Name ?? string.Empty);
        node.SetAttribute("id", track.Id.ToString());
        if (track.PayloadStreamFormat is not null)
            node.SetAttribute("type", track.PayloadStreamFormat);
        // timecoded is always written, so Parse never has to infer it from the frequency.
        node.SetAttribute("timecoded", track.TimeCoded.ToString());
        // A zero frequency is omitted and Parse reads the missing attribute back as 0. The
        // round-trip format R keeps the double exact.
        if (track.Frequency != 0)
            node.SetAttribute("frequency", track.Frequency.ToString("R", Invariant));
        if (track.IsLabelDataTrack)
            node.SetAttribute("labeldata", "true");

        if (track is ILocalTrackEntity { FileName: { } fileName })
            node.AddElement("PayloadFile").InnerText = fileName;
        if (track.PayloadMd5 is not null)
            node.AddElement("PayloadHash").InnerText = track.PayloadMd5;

        WriteRange(node, "Offset", track.Offset.TotalSeconds.ToString("R", Invariant), writeLegacy);
        WriteRange(node, "Begin", track.Begin.TotalSeconds.ToString("R", Invariant), writeLegacy);
        WriteRange(node, "Length", track.Length.TotalSeconds.ToString("R", Invariant), writeLegacy);
        WriteRange(node, "Count", track.Count.ToString(Invariant), writeLegacy);

        if (track.Shape is { } shape)
        {
            var shapeNode = node.AddElement("Shape");
            // Axes are written in the reverse of the Shape's enumeration order.
            foreach (var dimension in shape.Reverse())
            {
                var axisNode = shapeNode.AddElement("Axis");
                axisNode.SetAttribute("name", dimension.Name ?? string.Empty);
                axisNode.SetAttribute("size", dimension.Size.ToString(Invariant));
                // A dimension without index names writes no Label elements, which Parse reads back
                // as null names.
                var names = dimension.IndexNames ?? ImmutableList<string>.Empty;
                for (var i = 0; i < names.Count; i++)
                {
                    var labelNode = axisNode.AddElement("Label");
                    labelNode.SetAttribute("index", i.ToString(Invariant));
                    labelNode.InnerText = names[i];
                }
            }
        }
    }

    private static void WriteRange(XmlElement node, string element, string value, bool writeLegacy)
    {
        // In legacy mode the value is written as a child element, e.g. <Offset>1.5</Offset>.
        // Otherwise it is written as offset="1.5", the lowercase attribute that ReadRange falls
        // back to.
        if (writeLegacy)
            node.AddElement(element).InnerText = value;
        else
            node.SetAttribute(element.ToLowerInvariant(), value);
    }
}
