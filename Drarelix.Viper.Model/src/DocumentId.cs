namespace Drarelix.Viper.Model;

/// <summary>
/// Type names the kind of document, e.g. "CompoundUnit"; Id numbers documents across all kinds.
/// </summary>
public readonly record struct DocumentId(string Type, int Id);
