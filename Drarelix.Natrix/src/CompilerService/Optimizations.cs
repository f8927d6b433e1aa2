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
    /// <summary>
    /// Folds a Mul into the kernel of the dot or conv1d before it; this is the bit that
    /// --no-mul-opt clears.
    /// </summary>
    OldSqueeze = BatchNormalizationRemoval,
    /// <summary>
    /// The basic level that the code templates compile with.
    /// </summary>
    O1 = BatchNormalizationRemoval,
    /// <summary>
    /// Marks builds for the edge track and sampler templates and debug builds; the compiler
    /// reads none of them.
    /// </summary>
    EdgeTrack = 2,
    Sampler = 4,
    Debug = 8,
    SuggestedOptimizations = O1 | OldSqueeze,
};
