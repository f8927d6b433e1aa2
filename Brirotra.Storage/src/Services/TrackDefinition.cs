namespace Brirotra.Storage.Services;

/// <summary>One track of a storage schema: the tensor every session is expected to hold under Id.</summary>
public sealed record TrackDefinition(
    string Id,
    string Name,
    StorageShape Shape,
    ImValueType Type,
    double Frequency = 0,
    bool IsTimeCoded = false,
    bool Optional = false,
    int? Shifted = null,
    double? Scale = null,
    double? Offset = null);
