using Brirotra;

namespace Drarelix.Viper.Model;

/// <summary>
/// A reference to a resource for an unit.
/// </summary>
/// <param name="UnitId">The unit id for the unit that owns the resources.</param>
/// <param name="Path">The path to the resource relative to the unit filepath.</param>
public readonly record struct UnitResourceRef(UnitId UnitId, FileSystemPath Path);
