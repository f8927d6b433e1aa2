/*
 * Renders sampled tensor data to the command console as a NumPy-like table, CSV rows or indented
 * JSON, chosen by a format name. For tables, each sample is flattened to a row-major list of
 * strings and rebuilt into nested brackets using the per-sample shape and strides. Samples are
 * treated as time-coded when reflection finds public Begin, Duration and Value properties on them;
 * in that case the timestamp and duration are shown with, or placed ahead of, the data values. The
 * samples and indices lists are parallel: indices[i] is the stream position of samples[i].
 * FormatValue is also public for single values.
 */
using System.Text;
using System.Text.Json;
using Brirotra.Storage;
using Brirotra.Storage.Services.Core;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Formatting utilities for tensor data output
/// </summary>
public static class TensorFormatters
{
    /// <summary>
    /// When ellipsis is on, any sample list or dimension longer than 6 shows only its first 3 and
    /// last 3 entries, so 7 entries show 6 and hide one.
    /// </summary>
    private const int ELLIPSIS_THRESHOLD = 6;

    /// <summary>
    /// Format shape as NumPy-style string (e.g., "[3, 4, 2]")
    /// </summary>
    public static string FormatShape(StorageShape shape)
    {
        // Example: dimensions of size 3, 4 and 2 give "[3, 4, 2]".
        string dims = string.Join(", ", shape.Dimensions.Select(d => d.Size));
        return $"[{dims}]";
    }

    /// <summary>
    /// Output samples in specified format
    /// </summary>
    public static void OutputFormat(
        CommandContext context,
        StoragePath path,
        TensorStream stream,
        List<object> samples,
        List<int> indices,
        string format,
        string description)
    {
        // Lower-casing makes "CSV" and "Csv" match; the lower-cased text is what the error message
        // shows.
        format = format.ToLower();
        
        switch (format)
        {
            case "table":
                // "table" and "table-full" differ only in whether long lists and dimensions are
                // shortened with an ellipsis.
                OutputTableFormat(context, path, stream, samples, indices, description, useEllipsis: true);
                break;
            case "table-full":
                OutputTableFormat(context, path, stream, samples, indices, description, useEllipsis: false);
                break;
            case "csv":
                OutputCsvFormat(context, stream, samples, indices);
                break;
            case "json":
                OutputJsonFormat(context, path, stream, samples, indices);
                break;
            default:
                throw new ArgumentException($"Unknown format: {format}. Valid formats: table, table-full, csv, json");
        }
    }

    /// <summary>
    /// Table format - NumPy-style with ellipsis
    /// </summary>
    private static void OutputTableFormat(
        CommandContext context,
        StoragePath path,
        TensorStream stream,
        List<object> samples,
        List<int> indices,
        string description,
        bool useEllipsis)
    {
        context.Console.WriteLine();
        context.Console.WriteLine($"Tensor: {path}");
        // Prints the per-sample shape times the stream's total count, e.g. "[3, 4] × 100".
        context.Console.WriteLine($"Shape: {FormatShape(stream.StorageShape)} × {stream.Count}");
        context.Console.WriteLine($"Data Type: {stream.Type}");
        context.Console.WriteLine(description);
        context.Console.WriteLine();
        
        // Every sample must flatten to exactly the product of these sizes, because FormatRecursive
        // indexes the flat list by stride offsets.
        string formatted = FormatArraysAsNumPy(samples, 
            stream.StorageShape.Dimensions.Select(d => d.Size).ToArray(),
            useEllipsis);
        context.Console.WriteLine(formatted);
        context.Console.WriteLine();
    }

    /// <summary>
    /// CSV format - one row per sample
    /// </summary>
    private static void OutputCsvFormat(
        CommandContext context,
        TensorStream stream,
        List<object> samples,
        List<int> indices)
    {
        int[] sampleShape = stream.StorageShape.Dimensions.Select(d => d.Size).ToArray();
        // Product of the sample dimensions: [2, 3] gives 6 value columns, and an empty shape gives
        // 1 through the Aggregate seed.
        int flatLength = sampleShape.Aggregate(1, (a, b) => a * b);
        
        // Header
        var header = new StringBuilder("sample");
        // FlattenArray puts Begin and Duration ahead of the values for time-coded samples, which
        // matches these two header columns.
        if (stream.IsTimeCoded)
            header.Append(",timestamp,duration");
        
        // Generate flat column names
        for (int i = 0; i < flatLength; i++)
        {
            var multiIndex = GetMultiIndex(i, sampleShape);
            // Column names come from the row-major multi-index: for shape [2, 3], column 4 is
            // "v_1_1"; for an empty shape the single column is "v_".
            header.Append($",v_{string.Join("_", multiIndex)}");
        }
        
        context.Console.WriteLine(header.ToString());
        
        // Data rows
        for (int i = 0; i < samples.Count; i++)
        {
            // The first cell is the sample's stream index from the parallel indices list, not its
            // position in samples.
            var row = new StringBuilder(indices[i].ToString());
            
            // Flatten the sample recursively
            var flatValues = FlattenArray(samples[i]);
            foreach (var val in flatValues)
            {
                row.Append($",{val}");
            }
            
            context.Console.WriteLine(row.ToString());
        }
    }

    /// <summary>
    /// JSON format
    /// </summary>
    private static void OutputJsonFormat(
        CommandContext context,
        StoragePath path,
        TensorStream stream,
        List<object> samples,
        List<int> indices)
    {
        // Property names become the JSON keys as written; total_samples is the stream count and
        // returned_samples is how many were sampled, while indices are not emitted.
        var output = new
        {
            path = path.ToString(),
            type = stream.Type.ToString(),
            shape = stream.StorageShape.Dimensions.Select(d => d.Size).ToArray(),
            total_samples = stream.Count,
            returned_samples = samples.Count,
            data = samples
        };
        
        string json = JsonSerializer.Serialize(output, new JsonSerializerOptions 
        { 
            WriteIndented = true 
        });
        context.Console.WriteLine(json);
    }

    /// <summary>
    /// Format arrays as NumPy-style with optional ellipsis
    /// </summary>
    private static string FormatArraysAsNumPy(List<object> samples, int[] sampleShape, bool useEllipsis)
    {
        // No samples yield "[]" without headers or brackets per sample.
        if (samples.Count == 0)
            return "[]";
        
        var result = new StringBuilder();
        result.Append("[");
        
        int nSamples = samples.Count;
        
        // Example: 10 samples print indices 0, 1 and 2, then an ellipsis line, then 7, 8 and 9.
        if (useEllipsis && nSamples > ELLIPSIS_THRESHOLD)
        {
            // First 3 samples
            for (int i = 0; i < 3; i++)
            {
                // Samples in the shown head, or in the full list, are separated by a blank line.
                if (i > 0)
                    result.Append("\n\n");
                result.Append(FormatSingleArrayAsNumPy(samples[i], sampleShape, useEllipsis, indent: 1));
            }
            result.Append("\n ...\n");
            // Last 3 samples
            for (int i = nSamples - 3; i < nSamples; i++)
            {
                result.Append("\n");
                result.Append(FormatSingleArrayAsNumPy(samples[i], sampleShape, useEllipsis, indent: 1));
            }
        }
        else
        {
            // All samples
            for (int i = 0; i < nSamples; i++)
            {
                if (i > 0)
                    result.Append("\n\n");
                result.Append(FormatSingleArrayAsNumPy(samples[i], sampleShape, useEllipsis, indent: 1));
            }
        }
        
        result.Append("]");
        return result.ToString();
    }

    /// <summary>
    /// Format a single array as NumPy-style
    /// </summary>
    private static string FormatSingleArrayAsNumPy(object sample, int[] shape, bool useEllipsis, int indent)
    {
        // Check if sample is TimeCoded<T> (has Begin, Duration, Value properties)
        var sampleType = sample.GetType();
        // Time-coded detection is structural: any sample type with public properties named Begin,
        // Duration and Value takes the time-coded path.
        var beginProp = sampleType.GetProperty("Begin");
        var durationProp = sampleType.GetProperty("Duration");
        var valueProp = sampleType.GetProperty("Value");
        
        if (beginProp != null && durationProp != null && valueProp != null)
        {
            // This is a TimeCoded<T>, extract and format the data
            return FormatTimeCodedSample(sample, shape, useEllipsis, indent);
        }
        
        // Regular array
        var flatValues = FlattenArray(sample);
        // Formatting starts at dimension 0 and flat offset 0, and brackets are rebuilt from the
        // shape rather than from the array's own nesting.
        return FormatRecursive(flatValues, shape, 0, 0, useEllipsis, indent);
    }

    /// <summary>
    /// Format TimeCoded<T> sample with timestamp and duration
    /// </summary>
    private static string FormatTimeCodedSample(object sample, int[] dataShape, bool useEllipsis, int indent)
    {
        var sampleType = sample.GetType();
        var beginProp = sampleType.GetProperty("Begin");
        var durationProp = sampleType.GetProperty("Duration");
        var valueProp = sampleType.GetProperty("Value");
        
        // Repeats the caller's property lookup so the method still returns text when called
        // directly on a sample without these properties.
        if (beginProp == null || durationProp == null || valueProp == null)
        {
            // Shouldn't happen, but fallback just in case
            return sample.ToString() ?? "null";
        }
        
        var begin = beginProp.GetValue(sample);
        var duration = durationProp.GetValue(sample);
        var value = valueProp.GetValue(sample);
        
        // Two spaces per indent level; the data block is formatted one level deeper.
        string indentStr = new string(' ', indent * 2);
        
        var result = new StringBuilder();
        result.Append($"{indentStr}TimeCoded(");
        result.Append($"\n{indentStr}  timestamp={FormatValue(begin)},");
        result.Append($"\n{indentStr}  duration={FormatValue(duration)},");
        result.Append($"\n{indentStr}  data=");
        
        // Format the data - it's an array that should be formatted recursively
        if (value is Array arr)
        {
            // Recursion handles all brackets internally
            string formattedArray = FormatSingleArrayAsNumPy(arr, dataShape, useEllipsis, indent + 1);
            var lines = formattedArray.Split('\n');
            // Bracketed output starts on its own line under "data="; any other output is placed
            // inline after trimming.
            if (lines.Length > 0 && lines[0].TrimStart().StartsWith("["))
            {
                // First line is "[...", add newline then the bracket
                result.Append("\n");
                result.Append(formattedArray);
            }
            else
            {
                // Otherwise strip any leading whitespace
                result.Append(formattedArray.TrimStart());
            }
        }
        else
        {
            // A non-array value, such as a scalar, is printed inline through FormatValue.
            result.Append(FormatValue(value));
        }
        
        result.Append($"\n{indentStr})");
        
        return result.ToString();
    }

    /// <summary>
    /// Format array recursively without scalar brackets
    /// </summary>
    private static string FormatRecursive(
        List<string> flatValues,
        int[] shape,
        int dimIndex,
        int offset,
        bool useEllipsis,
        int indent)
    {
        // All dimensions are consumed, so offset points at exactly one scalar in the flat list.
        if (dimIndex == shape.Length)
        {
            // Scalar value - NO brackets
            return flatValues[offset];
        }
        
        var result = new StringBuilder();
        int dimSize = shape[dimIndex];
        // Stride is the product of the remaining dimensions: for shape [2, 3, 4] it is 12 at dim
        // 0, 4 at dim 1 and 1 at dim 2, so element [1, 2, 3] sits at 12 + 8 + 3 = 23.
        int stride = GetStride(shape, dimIndex + 1);
        
        result.Append("[");
        
        // The ellipsis is decided per dimension, independently of how many samples are shown.
        if (useEllipsis && dimSize > ELLIPSIS_THRESHOLD)
        {
            // Top 3
            for (int i = 0; i < 3; i++)
            {
                if (i > 0)
                {
                    // Add separators
                    if (dimIndex == shape.Length - 1)
                        result.Append(" "); // Innermost dimension - space
                    else
                    {
                        // Outer dimensions put each sub-block on a new line, indented one space
                        // past the current depth so nested brackets line up.
                        result.Append("\n"); // Add newline
                        if (dimIndex < shape.Length - 1)
                            result.Append(' ', indent + 1); // Indent continuation lines
                    }
                }
                result.Append(FormatRecursive(flatValues, shape, dimIndex + 1, offset + i * stride, useEllipsis, indent + 1));
            }
            
            // Marks the hidden middle entries between the top 3 and bottom 3.
            result.Append(" ... ");
            
            // Bottom 3
            for (int i = dimSize - 3; i < dimSize; i++)
            {
                // Each bottom entry gets its separator before it, including the first one after
                // the ellipsis.
                if (dimIndex < shape.Length - 1)
                {
                    result.Append("\n");
                    result.Append(' ', indent + 1);
                }
                else
                    result.Append(" ");
                result.Append(FormatRecursive(flatValues, shape, dimIndex + 1, offset + i * stride, useEllipsis, indent + 1));
            }
        }
        else
        {
            // All elements
            for (int i = 0; i < dimSize; i++)
            {
                if (i > 0)
                {
                    // Add separators
                    if (dimIndex == shape.Length - 1)
                        result.Append(" "); // Innermost dimension - space
                    else
                    {
                        result.Append("\n"); // Add newline
                        if (dimIndex < shape.Length - 1)
                            result.Append(' ', indent + 1); // Indent continuation lines
                    }
                }
                result.Append(FormatRecursive(flatValues, shape, dimIndex + 1, offset + i * stride, useEllipsis, indent + 1));
            }
        }
        
        result.Append("]");
        return result.ToString();
    }

    /// <summary>
    /// Get stride for dimension indexing
    /// </summary>
    private static int GetStride(int[] shape, int fromDim)
    {
        // An empty product is 1, so for the innermost dimension (fromDim equal to shape.Length)
        // each step advances one flat element.
        int stride = 1;
        for (int i = fromDim; i < shape.Length; i++)
            stride *= shape[i];
        return stride;
    }

    /// <summary>
    /// Flatten array into list of strings (row-major order)
    /// Handles TimeCoded<T> by including timestamp and duration
    /// </summary>
    private static List<string> FlattenArray(object sample)
    {
        var result = new List<string>();
        
        // Check if this is TimeCoded<T>
        var sampleType = sample.GetType();
        var beginProp = sampleType.GetProperty("Begin");
        var durationProp = sampleType.GetProperty("Duration");
        var valueProp = sampleType.GetProperty("Value");
        
        // For time-coded samples, begin and duration come first; a Value that is not an Array adds
        // nothing further.
        if (beginProp != null && durationProp != null && valueProp != null)
        {
            // TimeCoded<T> - flatten timestamp, duration, and value
            var begin = beginProp.GetValue(sample);
            var duration = durationProp.GetValue(sample);
            var value = valueProp.GetValue(sample);
            
            result.Add(FormatValue(begin));
            result.Add(FormatValue(duration));
            
            // Flatten the inner value recursively
            if (value is Array arr)
            {
                FlattenArrayRecursive(arr, result);
            }
        }
        else if (sample is Array arr)
        {
            // Regular array
            FlattenArrayRecursive(arr, result);
        }
        else
        {
            // A scalar sample flattens to a single string.
            result.Add(FormatValue(sample));
        }
        
        return result;
    }

    /// <summary>
    /// Recursively flatten array elements
    /// </summary>
    private static void FlattenArrayRecursive(Array arr, List<string> result)
    {
        // Enumerating a rectangular array visits its elements in row-major order, and jagged
        // arrays are descended into, so both layouts give the same flat order.
        foreach (var element in arr)
        {
            if (element is Array subArr)
            {
                FlattenArrayRecursive(subArr, result);
            }
            else
            {
                result.Add(FormatValue(element));
            }
        }
    }

    /// <summary>
    /// Format a value for output
    /// </summary>
    public static string FormatValue(object? value)
    {
        // Null is shown as the literal text "null".
        if (value == null)
            return "null";
        
        // Arrays of up to 5 items are joined in full, and longer ones show 3 items plus a count,
        // e.g. int[7] gives "1, 2, 3, ... (7 total)"; floats and doubles keep at most 6 decimals
        // without trailing zeros, so 1.50 gives "1.5".
        return value switch
        {
            string[] arr when arr.Length == 0 => "[]",
            string[] arr when arr.Length == 1 => arr[0],
            string[] arr when arr.Length <= 5 => string.Join(", ", arr),
            string[] arr => $"{arr[0]}, {arr[1]}, {arr[2]}, ... ({arr.Length} total)",
            
            int[] arr when arr.Length == 0 => "[]",
            int[] arr when arr.Length == 1 => arr[0].ToString(),
            int[] arr when arr.Length <= 5 => string.Join(", ", arr),
            int[] arr => $"{arr[0]}, {arr[1]}, {arr[2]}, ... ({arr.Length} total)",
            
            long[] arr when arr.Length == 0 => "[]",
            long[] arr when arr.Length == 1 => arr[0].ToString(),
            long[] arr when arr.Length <= 5 => string.Join(", ", arr),
            long[] arr => $"{arr[0]}, {arr[1]}, {arr[2]}, ... ({arr.Length} total)",
            
            float[] arr when arr.Length == 0 => "[]",
            float[] arr when arr.Length == 1 => arr[0].ToString("0.######"),
            float[] arr when arr.Length <= 5 => string.Join(", ", arr.Select(x => x.ToString("0.######"))),
            float[] arr => $"{arr[0]:0.######}, {arr[1]:0.######}, {arr[2]:0.######}, ... ({arr.Length} total)",
            
            double[] arr when arr.Length == 0 => "[]",
            double[] arr when arr.Length == 1 => arr[0].ToString("0.######"),
            double[] arr when arr.Length <= 5 => string.Join(", ", arr.Select(x => x.ToString("0.######"))),
            double[] arr => $"{arr[0]:0.######}, {arr[1]:0.######}, {arr[2]:0.######}, ... ({arr.Length} total)",
            
            float f => f.ToString("0.######"),
            double d => d.ToString("0.######"),
            
            _ => value.ToString() ?? "null"
        };
    }

    /// <summary>
    /// Get multi-dimensional index from linear index
    /// </summary>
    private static int[] GetMultiIndex(int linearIndex, int[] shape)
    {
        // The last dimension varies fastest: linear 23 with shape [2, 3, 4] gives 23 % 4 = 3, then
        // 5 % 3 = 2, then 1 % 2 = 1, so [1, 2, 3].
        int[] result = new int[shape.Length];
        for (int i = shape.Length - 1; i >= 0; i--)
        {
            result[i] = linearIndex % shape[i];
            linearIndex /= shape[i];
        }
        return result;
    }
}
