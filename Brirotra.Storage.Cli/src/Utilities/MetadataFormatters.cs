namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Helper methods for formatting metadata values in different output modes.
/// </summary>
public static partial class MetadataFormatters
{
    /// <summary>
    /// Format metadata value for compact single-line display (like list command).
    /// Truncates large values to prevent cluttering output.
    /// </summary>
    public static string FormatCompact(object? value, int maxLength = 40)
    {
        // Arrays are matched before scalars and the fallback. A null maps to the literal text
        // "null" rather than to an empty cell.
        return value switch
        {
            null => "null",
            string str => TruncateString(str, maxLength),
            string[] arr => FormatStringArrayCompact(arr, maxLength),
            int[] arr => FormatArrayCompact(arr, maxLength),
            long[] arr => FormatArrayCompact(arr, maxLength),
            float[] arr => FormatArrayCompact(arr, maxLength),
            double[] arr => FormatArrayCompact(arr, maxLength),
            int i => i.ToString(),
            long l => l.ToString(),
            float f => f.ToString("0.######"),
            double d => d.ToString("0.######"),
            bool b => b ? "true" : "false",
            _ => TruncateString(value.ToString() ?? "?", maxLength)
        };
    }

    /// <summary>
    /// Format metadata value for table cell display (like metadata get --output table).
    /// More generous than compact, shows up to 3 lines.
    /// </summary>
    public static string FormatTable(object? value, int maxLength = 100, int maxLines = 3)
    {
        // Multi-item string arrays get half of maxLength and a single line, leaving room for the
        // item count; for example, with maxLength 100 the first item is cut to 50.
        return value switch
        {
            string[] arr when arr.Length == 0 => "[]",
            string[] arr when arr.Length == 1 => TruncateString(arr[0], maxLength, maxLines),
            string[] arr => $"{TruncateString(arr[0], maxLength / 2, 1)}, ... ({arr.Length} items)",
            int[] arr when arr.Length == 0 => "[]",
            int[] arr when arr.Length <= 5 => string.Join(", ", arr),
            int[] arr => $"{arr[0]}, {arr[1]}, {arr[2]}, ... ({arr.Length} items)",
            long[] arr when arr.Length == 0 => "[]",
            long[] arr when arr.Length <= 5 => string.Join(", ", arr),
            long[] arr => $"{arr[0]}, {arr[1]}, {arr[2]}, ... ({arr.Length} items)",
            float[] arr when arr.Length == 0 => "[]",
            float[] arr when arr.Length <= 5 => string.Join(", ", arr.Select(x => x.ToString("0.######"))),
            float[] arr => $"{arr[0]:0.######}, {arr[1]:0.######}, {arr[2]:0.######}, ... ({arr.Length} items)",
            double[] arr when arr.Length == 0 => "[]",
            double[] arr when arr.Length <= 5 => string.Join(", ", arr.Select(x => x.ToString("0.######"))),
            double[] arr => $"{arr[0]:0.######}, {arr[1]:0.######}, {arr[2]:0.######}, ... ({arr.Length} items)",
            float f => f.ToString("0.######"),
            double d => d.ToString("0.######"),
            _ => TruncateString(value?.ToString() ?? "null", maxLength, maxLines)
        };
    }

    /// <summary>
    /// Format metadata value for detailed display (like --output raw, show command).
    /// No truncation, shows everything.
    /// </summary>
    public static string FormatFull(object? value)
    {
        // Array elements go one per line with no cap. Floats keep up to six decimals with trailing
        // zeros dropped, so 1.5f prints as "1.5".
        return value switch
        {
            string[] arr => string.Join(Environment.NewLine, arr),
            int[] arr => string.Join(Environment.NewLine, arr),
            long[] arr => string.Join(Environment.NewLine, arr),
            float[] arr => string.Join(Environment.NewLine, arr.Select(x => x.ToString("0.######"))),
            double[] arr => string.Join(Environment.NewLine, arr.Select(x => x.ToString("0.######"))),
            float f => f.ToString("0.######"),
            double d => d.ToString("0.######"),
            _ => value?.ToString() ?? "null"
        };
    }

    private static string FormatStringArrayCompact(string[] arr, int maxLength)
    {
        if (arr.Length == 0) return "[]";
        if (arr.Length == 1) return TruncateString(arr[0], maxLength);
        
        // Show first item + count
        var first = arr[0];
        // Seven characters are kept back for the suffix. With maxLength 40, a 50-character first
        // item becomes 33 characters plus ", ...". This assumes maxLength is at least 7, or
        // Substring throws.
        if (first.Length > maxLength - 7) // Account for ", ..."
            return first.Substring(0, maxLength - 7) + ", ...";
        return first + ", ...";
    }

    private static string TruncateString(string s, int maxLength, int maxLines = int.MaxValue)
    {
        // Null or empty input is returned unchanged, so a null comes back as null rather than as a
        // string.
        if (string.IsNullOrEmpty(s))
            return s;

        // Split on line breaks (handles \r\n, \r, and \n)
        var lines = s.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        
        // Check if exceeds line limit
        if (lines.Length > maxLines)
        {
            // When there are too many lines, only the first maxLines are kept, joined with spaces,
            // and the total line count is appended. This path assumes maxLength is at least 7.
            var truncated = string.Join(" ", lines.Take(maxLines));
            if (truncated.Length > maxLength)
                truncated = truncated.Substring(0, maxLength - 7);
            return $"{truncated} ... ({lines.Length} lines)";
        }

        // Always flatten multiline strings to single line for consistent display
        if (lines.Length > 1)
        {
            s = string.Join(" ", lines);
        }

        // This records whether the text was multiline before flattening, because s itself no
        // longer holds line breaks.
        bool wasMultiline = lines.Length > 1;

        // Check character limit  
        if (s.Length > maxLength)
            return s.Substring(0, maxLength - 4) + " ...";

        // Add consistent trailing indicator for very compact displays
        if (wasMultiline && maxLength <= 40)
        {
            // In narrow displays a trailing "..." marks text that was flattened, even when it
            // fits. For example, "a\nb" with maxLength 40 becomes "a b...".
            return s.Length > maxLength - 3 
                ? s.Substring(0, maxLength - 3) + "..." 
                : s + "...";
        }

        return s;
    }
}
