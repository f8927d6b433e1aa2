/*
 * Positional record grouping parameter names, description, JSON binding, global flag, unit and
 * path.
 */
namespace Drarelix.Viper.Model.Deprecated;

public record FunctionUnitParameterInfo(string Name, string DisplayName, string Description, string JsonBinding, bool IsGlobal, UnitId UnitId, string DisplayPath);
