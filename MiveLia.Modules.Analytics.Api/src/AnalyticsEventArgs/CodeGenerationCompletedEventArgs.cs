/*
 * Holds the results of a code generation run as strings. The constructor takes numbers, with the
 * optional memory figures as nullable values, and formats each one with the invariant culture. A
 * float such as 0.75 therefore becomes "0.75" on any machine, never "0,75" under a comma-decimal
 * culture. Figures that were not supplied stay null and are not turned into text.
 */
using System.Globalization;

namespace MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;

public class CodeGenerationCompletedEventArgs : AnalyticsEventArgsBase
{
    public string Architecture { get; }
    public string Target { get; }

    public string BufferMemorySize { get; }

    public string BufferMemoryEfficiency { get; }

    public string BufferMemoryPeakUsage { get; }

    public string StateMemorySize { get; }

    public string StateMemoryEfficiency { get; }

    public string StateMemoryPeakUsage { get; }

    public string ReadonlyMemorySize { get; }

    public string ReadonlyMemoryEfficiency { get; }

    public string ReadonlyMemoryPeakUsage { get; }

    public string LayerCount { get; }

    public string ParameterCount { get; }

    /// <summary>
    /// Only the architecture and the layer and parameter counts are required; the target and all
    /// nine memory figures default to null.
    /// </summary>
    public CodeGenerationCompletedEventArgs(string architecture, int layerCount, int parameterCount,
        string target = null, int? bufferMemorySize = null, float? bufferMemoryEfficiency = null,
        int? bufferMemoryPeakUsage = null, int? stateMemorySize = null, float? stateMemoryEfficiency = null,
        int? stateMemoryPeakUsage = null, int? readonlyMemorySize = null, float? readonlyMemoryEfficiency = null,
        int? readonlyMemoryPeakUsage = null)
    {
        Architecture = architecture;
        Target = target;
        // The null-conditional call leaves the property null when no value was passed, so an
        // absent figure stays distinct from a reported zero.
        BufferMemorySize = bufferMemorySize?.ToString(CultureInfo.InvariantCulture);
        BufferMemoryEfficiency = bufferMemoryEfficiency?.ToString(CultureInfo.InvariantCulture);
        BufferMemoryPeakUsage = bufferMemoryPeakUsage?.ToString(CultureInfo.InvariantCulture);
        StateMemorySize = stateMemorySize?.ToString(CultureInfo.InvariantCulture);
        StateMemoryEfficiency = stateMemoryEfficiency?.ToString(CultureInfo.InvariantCulture);
        StateMemoryPeakUsage = stateMemoryPeakUsage?.ToString(CultureInfo.InvariantCulture);
        ReadonlyMemorySize = readonlyMemorySize?.ToString(CultureInfo.InvariantCulture);
        ReadonlyMemoryEfficiency = readonlyMemoryEfficiency?.ToString(CultureInfo.InvariantCulture);
        ReadonlyMemoryPeakUsage = readonlyMemoryPeakUsage?.ToString(CultureInfo.InvariantCulture);
        // The counts are plain ints, so they are always formatted; for example, 1200 yields
        // "1200".
        LayerCount = layerCount.ToString(CultureInfo.InvariantCulture);
        ParameterCount = parameterCount.ToString(CultureInfo.InvariantCulture);
    }
}
