namespace Brirotra.Storage.Cli.Utilities;

public static partial class MetadataFormatters
{
    /// <summary>
    /// Numbers joined by ", " in brackets, cut to maxLength with "..." and the item count when longer.
    /// </summary>
    private static string FormatArrayCompact<T>(T[] arr, int maxLength)
    {
        if (arr.Length == 0) return "[]";
        var text = "[" + string.Join(", ", arr.Select(x => FormatCompact(x, maxLength))) + "]";
        if (text.Length <= maxLength)
            return text;
        var suffix = $", ... ({arr.Length})]";
        return text.Substring(0, Math.Max(1, maxLength - suffix.Length)).TrimEnd(',', ' ') + suffix;
    }
}
