/*
 * Immutable settings record with one shared default instance and static validators that check raw
 * text for two integer fields against fixed inclusive bounds. Each validator yields messages
 * lazily. Blank or non-numeric text yields one message and stops. Otherwise a parsed value outside
 * the bounds yields one range message, and a valid value yields none.
 */
namespace Drarelix.Viper.Model;

public sealed record MlCoretoolsOptions(
    bool SkipCleanup,
    bool Sparsity,
    int MaxBlockDependency,
    int RecursionLimit,
    EthosUMemoryMode EthosUMemoryMode,
    EthosUOptimize EthosUOptimize,
    EthosUTensorAllocator EthosUTensorAllocator,
    EthosUSystemConfig EthosUSystemConfig)
{
    /// <summary>
    /// MaxBlockDependency 3 sits exactly at its upper bound and RecursionLimit 1,000 lies inside
    /// 1..100,000, so this default passes both validators.
    /// </summary>
    public static readonly MlCoretoolsOptions Default = new(
        SkipCleanup: false,
        Sparsity: false,
        MaxBlockDependency: 3,
        RecursionLimit: 1_000,
        EthosUMemoryMode: EthosUMemoryMode.SharedSram,
        EthosUOptimize: EthosUOptimize.Performance,
        EthosUTensorAllocator: EthosUTensorAllocator.HillClimb,
        EthosUSystemConfig: EthosUSystemConfig.Pse84M55U55400MHz);

    /// <summary>
    /// Bounds are inclusive, because the validators report only values strictly below the minimum
    /// or above the maximum, so 0 and 3 are both accepted.
    /// </summary>
    public const int MaxBlockDependencyMinValue = 0;

    public const int MaxBlockDependencyMaxValue = 3;

    public const int RecursionLimitMinValue = 1;

    public const int RecursionLimitMaxValue = 100_000;

    /// <summary>
    /// Callers see nothing until they enumerate the result, and an empty sequence means the text is
    /// valid. For example, "5" parses and passes the minimum check, then yields the "no more than
    /// 3" message.
    /// </summary>
    public static IEnumerable<string> GetMaxBlockDependencyErrors(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            yield return "Max Block Dependency is required.";
            // Stopping here keeps parsing from running on blank input, so only one message is
            // produced.
            yield break;
        }

        // TryParse fails for text such as "3.5" or "99999999999" (beyond int range), so these get
        // the number message rather than a range message.
        if (!int.TryParse(value, out var intValue))
        {
            yield return "Max Block Dependency must be a valid number.";
            yield break;
        }

        if (intValue < MaxBlockDependencyMinValue)
        {
            yield return $"Max Block Dependency must be at least {MaxBlockDependencyMinValue}.";
        }

        if (intValue > MaxBlockDependencyMaxValue)
        {
            yield return $"Max Block Dependency must be no more than {MaxBlockDependencyMaxValue}.";
        }
    }

    /// <summary>
    /// Same pattern with bounds 1..100,000: "0" yields the "at least 1" message and "100000" yields
    /// nothing.
    /// </summary>
    public static IEnumerable<string> GetRecursionLimitErrors(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            yield return "Recursion Limit is required.";
            yield break;
        }

        if (!int.TryParse(value, out var intValue))
        {
            yield return "Recursion Limit must be a valid number.";
            yield break;
        }

        if (intValue < RecursionLimitMinValue)
        {
            yield return $"Recursion Limit must be at least {RecursionLimitMinValue}.";
        }

        if (intValue > RecursionLimitMaxValue)
        {
            yield return $"Recursion Limit must be no more than {RecursionLimitMaxValue}.";
        }
    }
}
