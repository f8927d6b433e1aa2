/*
 * Keeps an immutable list of track definitions and converts it to and from a versioned JSON
 * document. WithTrack and WithoutTrack copy the list and return a new schema, leaving the original
 * and Empty as they were. ToJson and FromJson carry each track's shape, labels, type and
 * quantization settings.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Brirotra.Storage.Services;

/// <summary>
/// The tracks every session directory of a storage file should hold; kept as JSON in the blob
/// /_schema. Instances are immutable: the With/Without methods return new schemas.
/// </summary>
public sealed class StorageSchema
{
    private StorageSchema(IReadOnlyList<TrackDefinition> tracks, int version = CurrentVersion)
    {
        Tracks = tracks;
        Version = version;
    }

    private const int CurrentVersion = 1;

    /// <summary>The version of the schema format.</summary>
    public int Version { get; }

    /// <summary>
    /// A single instance shared by every caller; no method changes it.
    /// </summary>
    public static StorageSchema Empty { get; } = new([]);

    public IReadOnlyList<TrackDefinition> Tracks { get; }

    public IEnumerable<string> TrackIds => Tracks.Select(t => t.Id);

    public static StorageSchema Create(IEnumerable<TrackDefinition> tracks) => new(tracks.ToList());

    public TrackDefinition GetTrack(string id) => Tracks.FirstOrDefault(t => t.Id == id);

    public bool HasTrack(string id) => GetTrack(id) != null;

    /// <summary>Adds the track, or replaces the one with its Id in place.</summary>
    public StorageSchema WithTrack(TrackDefinition track)
    {
        var tracks = Tracks.ToList();
        // Ids are compared exactly; a replaced track keeps its position, so the order of Tracks
        // stays stable.
        int index = tracks.FindIndex(t => t.Id == track.Id);
        if (index >= 0)
        {
            tracks[index] = track;
        }
        else
        {
            tracks.Add(track);
        }
        // Built with the default version, so a schema that FromJson read with another version
        // comes back as CurrentVersion after any change.
        return new StorageSchema(tracks);
    }

    public StorageSchema WithoutTrack(string id) => new(Tracks.Where(t => t.Id != id).ToList());

    public string ToJson()
    {
        var tracks = new JsonArray();
        foreach (var t in Tracks)
        {
            var shape = new JsonArray();
            foreach (var d in t.Shape.Dimensions)
            {
                var dim = new JsonObject { ["size"] = d.Size, ["name"] = d.Name };
                if (d.Labels != null)
                {
                    // Labels are written only when present, so FromJson reads their absence as
                    // null.
                    dim["labels"] = new JsonArray(d.Labels.Select(l => (JsonNode)l).ToArray());
                }
                shape.Add(dim);
            }
            // Unset optional values are written as JSON null rather than left out.
            tracks.Add(new JsonObject
            {
                ["id"] = t.Id,
                ["name"] = t.Name,
                ["shape"] = shape,
                ["type"] = t.Type.ToString(),
                ["frequency"] = t.Frequency,
                ["isTimeCoded"] = t.IsTimeCoded,
                ["optional"] = t.Optional,
                ["shifted"] = t.Shifted,
                ["scale"] = t.Scale,
                ["offset"] = t.Offset,
            });
        }
        return new JsonObject { ["version"] = Version, ["tracks"] = tracks }.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>Parses the JSON of ToJson; returns null for empty text.</summary>
    public static StorageSchema FromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        var root = JsonNode.Parse(json)!.AsObject();
        var tracks = new List<TrackDefinition>();
        // A document without "tracks" gives a schema with no tracks.
        foreach (var node in root["tracks"]?.AsArray() ?? [])
        {
            // A dimension without a name gets an empty one, and one without labels gets null.
            var dims = node["shape"]!.AsArray().Select(d => new StorageDimension(
                (int)d["size"], (string)d["name"] ?? "", d["labels"]?.AsArray().Select(l => (string)l).ToArray())).ToArray();
            // A missing or null frequency becomes 0 and missing flags become false, while an
            // unknown type name makes Enum.Parse throw.
            tracks.Add(new TrackDefinition(
                (string)node["id"],
                (string)node["name"],
                new StorageShape(dims),
                Enum.Parse<ImValueType>((string)node["type"]),
                (double?)node["frequency"] ?? 0,
                (bool?)node["isTimeCoded"] ?? false,
                (bool?)node["optional"] ?? false,
                (int?)node["shifted"],
                (double?)node["scale"],
                (double?)node["offset"]));
        }
        // A missing version is taken as the current one.
        return new StorageSchema(tracks, (int?)root["version"] ?? CurrentVersion);
    }
}
