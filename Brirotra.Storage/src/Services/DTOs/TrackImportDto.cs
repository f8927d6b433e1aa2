namespace Brirotra.Storage.Services.DTOs;

/// <summary>
/// A track to import from a file on disk (SourceFilePath): .wav, .data/.csv tables, .label lists or
/// .npy arrays; a Blob track keeps the file's bytes.
/// </summary>
public sealed record TrackImportDto
{
    public string Name { get; init; }

    public StoragePath SourceFilePath { get; init; }

    public EntryType EntryType { get; init; }

    public double? Frequency { get; init; }

    /// <summary>The sample shape; when null it follows from the file.</summary>
    public StorageShape Shape { get; init; }

    public bool IsTimeCoded { get; init; }

    public ContentType ContentType { get; init; }

    public Dictionary<string, object> Metadata { get; init; } = new();
}
