namespace Drarelix.Viper.Model.Deprecated;

/// <summary>
/// Parameters for interoperating with external binaries.
/// </summary>
/// <param name="DotNetAssembly">The assembly in CLI format.</param>
/// <param name="DotNetClass">The class in CLI format.</param>
public readonly record struct FunctionUnitInterop(
    string DotNetAssembly,
    string DotNetClass
);
