namespace Drarelix.Viper.Model.Deprecated;

/// <summary>
/// An alias of a parameter in a Function Unit, used when calling the function from
/// another file.
/// </summary>
/// <param name="Parameter">The parameter being aliased.</param>
/// <param name="Alias">The alias for the parameter within the scope it's being used.</param>
public readonly record struct FunctionUnitAliasParameter(
    string Parameter,
    string Alias
);
