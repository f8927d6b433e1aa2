namespace Brirotra.Storage.Services;

public sealed class ImportOptions
{
    /// <summary>The directory the sessions are imported into.</summary>
    public StoragePath BasePath { get; init; } = StoragePath.Root;

    /// <summary>Replace a session directory that already exists instead of failing.</summary>
    public bool OverwriteExisting { get; init; }

    /// <summary>Copy the metadata of sessions and tracks onto their entries.</summary>
    public bool IncludeSourceMetadata { get; init; }
}
