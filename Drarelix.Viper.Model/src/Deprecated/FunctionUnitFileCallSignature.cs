using System.Collections.Immutable;

namespace Drarelix.Viper.Model.Deprecated;

/// <summary>
/// Describes how another Function Unit accesses the specified Function Unit.
/// </summary>
/// <param name="FunctionName">The name of the function being accessed.</param>
/// <param name="ClassName">The assigned alias of the class hosting the function accessed.</param>
/// <param name="Parameters">The parameters expected by the accessed function.</param>
public sealed record FunctionUnitFileCallSignature(
    string FunctionName,
    string ClassName,
    IImmutableList<FunctionUnitAliasParameter> Parameters
);
