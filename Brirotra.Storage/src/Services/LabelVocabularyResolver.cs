using Brirotra.Storage.Services.Core;
using Brirotra.Storage.Services.DTOs;

namespace Brirotra.Storage.Services;

/// <summary>
/// Gives label tracks (.label files) of the same name one shared vocabulary: the track shape
/// becomes [n:label] with the labels, so every session's label tensor has the same axes.
/// </summary>
public static class LabelVocabularyResolver
{
    public static IEnumerable<SessionImportDto> InjectLabelVocabularies(IEnumerable<SessionImportDto> sessions)
    {
        return Inject(sessions.ToList(), new Dictionary<string, List<string>>());
    }

    /// <summary>
    /// As InjectLabelVocabularies, but a vocabulary starts with the labels of a label tensor of that
    /// name already stored in a session under basePath, so earlier imports keep their indices.
    /// </summary>
    public static async Task<IEnumerable<SessionImportDto>> InjectAndReconcileLabelVocabulariesAsync(
        IEnumerable<SessionImportDto> sessions, IStorage storage, StoragePath basePath, CancellationToken cancellationToken = default)
    {
        var list = sessions.ToList();
        var known = new Dictionary<string, List<string>>();
        if (await storage.TryGetAsync(basePath, cancellationToken) is { Type: EntryType.Directory })
        {
            foreach (var name in list.SelectMany(s => s.Tracks).Where(IsLabelTrack).Select(t => t.Name).Distinct())
            {
                foreach (var session in await storage.ListAsync(basePath, false, false, cancellationToken))
                {
                    var entry = session.Type == EntryType.Directory ? await storage.TryGetAsync(session.Path.Combine(name), cancellationToken) : null;
                    var labels = entry?.TensorShape?.Rank == 1 ? entry.TensorShape[0].Labels : null;
                    if (labels != null)
                    {
                        known[name] = labels.ToList();
                        break;
                    }
                }
            }
        }
        return Inject(list, known);
    }

    private static bool IsLabelTrack(TrackImportDto track)
    {
        return Path.GetExtension(track.SourceFilePath.ToString()).Equals(".label", StringComparison.OrdinalIgnoreCase);
    }

    private static List<SessionImportDto> Inject(List<SessionImportDto> sessions, Dictionary<string, List<string>> vocabularies)
    {
        var labelTracks = sessions.SelectMany(s => s.Tracks).Where(IsLabelTrack).ToList();
        foreach (var group in labelTracks.GroupBy(t => t.Name))
        {
            var vocabulary = vocabularies.TryGetValue(group.Key, out var known) ? known : [];
            var found = group.SelectMany(t => TrackFileReader.ReadLabels(t.SourceFilePath.ToString()).Select(r => r.Label))
                .Distinct().Where(l => !vocabulary.Contains(l)).OrderBy(l => l, StringComparer.Ordinal);
            vocabularies[group.Key] = vocabulary.Concat(found).ToList();
        }
        return sessions.Select(s => s with
        {
            Tracks = s.Tracks.Select(t => IsLabelTrack(t) && vocabularies[t.Name].Count > 0
                ? t with { Shape = new StorageShape(new StorageDimension(vocabularies[t.Name].Count, "label", vocabularies[t.Name])) }
                : t).ToList()
        }).ToList();
    }
}
