namespace Brirotra.Storage.Services.DTOs;

/// <summary>A session to import: a directory named after Path.Name, holding one entry per track.</summary>
public sealed record SessionImportDto
{
    public StoragePath Path { get; init; }

    public IReadOnlyList<TrackImportDto> Tracks { get; init; } = [];

    public Dictionary<string, object> Metadata { get; init; } = new();
}
