namespace Drarelix.Natrix.CompilerService;

[Flags]
public enum Optimizations
{
    None,
    /// <summary>
    /// Default is defined as BatchNormalizationRemoval, so the two share the value 1.
    /// </summary>
    Default = BatchNormalizationRemoval,
    BatchNormalizationRemoval = 1,
};
