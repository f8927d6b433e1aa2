/*
 * Exports the samples of a stored tensor to a CSV file, one line per sample, with values separated
 * by commas. ConfigureArguments registers the arguments and options, and ApplyParsedArguments
 * copies the parsed values into fields; it must run before ExecuteCoreAsync, which reads only
 * those fields. ExecuteCoreAsync resolves and checks the tensor path, opens the tensor, and picks
 * one of three writers: time-coded with Timestamp and Duration columns, time-coded data only, or a
 * plain export chosen by element type. Each writer can emit a "# " header line built by
 * GenerateHeader and returns the number of rows written, which is reported to the console.
 */
using System.CommandLine;
using System.Linq;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Command to export tensor data to CSV
/// </summary>
public class ExportCsvCommand : CommandBase
{
    /// <summary>
    /// Parsed option values, set only in ApplyParsedArguments; they keep their defaults until it
    /// runs.
    /// </summary>
    private int _start;
    /// <summary>
    /// Null means "to the end": each writer then uses tensor.Count - start samples.
    /// </summary>
    private int? _count;
    private bool _includeHeader;
    private bool _dequantize;
    /// <summary>
    /// Only read for time-coded tensors; plain tensors ignore it.
    /// </summary>
    private bool _noTimestamps;

    public override string Name => "export-csv";
    public override string Description => "Export tensor data to CSV file";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    // Command arguments and options
    private Argument<string> _tensorArgument = null!;
    private Argument<string> _fileArgument = null!;
    private Option<int> _startOption = null!;
    private Option<int?> _countOption = null!;
    private Option<bool> _headerOption = null!;
    private Option<bool> _dequantizeOption = null!;
    private Option<bool> _noTimestampsOption = null!;

    private string _tensorPath = string.Empty;
    private string _outputFile = string.Empty;

    public override void ConfigureArguments(Command command)
    {
        _tensorArgument = new Argument<string>("tensor")
        {
            Description = "Path to tensor",
            Arity = ArgumentArity.ExactlyOne
        };

        _fileArgument = new Argument<string>("file")
        {
            Description = "Output CSV file path",
            Arity = ArgumentArity.ExactlyOne
        };

        // Defaults to 0, so leaving out --start exports from the first sample.
        _startOption = new Option<int>("--start", "-s")
        {
            Description = "Start index",
            DefaultValueFactory = _ => 0
        };

        // Nullable so that a missing option can be told apart from an explicit count of 0.
        _countOption = new Option<int?>("--count", "-n")
        {
            Description = "Number of samples to export (default: all)"
        };

        _headerOption = new Option<bool>("--header", "-h")
        {
            Description = "Include header with multi-dimensional indices"
        };

        _dequantizeOption = new Option<bool>("--dequantize", "-d")
        {
            Description = "Dequantize quantized tensors to float64"
        };

        _noTimestampsOption = new Option<bool>("--no-timestamps")
        {
            Description = "Omit timestamp/duration columns for TimeCoded tensors (export data only)"
        };

        command.Add(_tensorArgument);
        command.Add(_fileArgument);
        command.Add(_startOption);
        command.Add(_countOption);
        command.Add(_headerOption);
        command.Add(_dequantizeOption);
        command.Add(_noTimestampsOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // The ?? fallbacks keep the path fields non-null, so an absent value reaches the resolver
        // as an empty string.
        _tensorPath = parseResult.GetValue(_tensorArgument) ?? string.Empty;
        _outputFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _start = parseResult.GetValue(_startOption);
        _count = parseResult.GetValue(_countOption);
        _includeHeader = parseResult.GetValue(_headerOption);
        _dequantize = parseResult.GetValue(_dequantizeOption);
        _noTimestamps = parseResult.GetValue(_noTimestampsOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // The entry is checked as a Tensor before it is opened, so a wrong path or a non-tensor
        // entry fails before any output file is created.
        var targetPath = context.ResolvePathArgument(_tensorPath);
        await RequireEntryAsync(context, targetPath, cancellationToken, requiredType: EntryType.Tensor);

        // await using disposes the stream when the export finishes, and also when a writer throws.
        await using var tensor = await context.Storage.OpenTensorAsync(
            targetPath,
            throwIfNotFound: true,
            mode: TensorStreamMode.Open,
            cancellationToken: cancellationToken);

        // Determine appropriate method based on tensor type
        int samplesExported;

        // For TimeCoded tensors, check if we should export without timestamps
        if (tensor.IsTimeCoded && !_noTimestamps)
        {
            // This path takes no dequantize flag, so time-coded values with timestamps are always
            // written as raw stored values.
            samplesExported = await ExportTimeCodedCsvDataByTypeAsync(tensor, _outputFile, _start, _count, _includeHeader, cancellationToken);
            context.Console.WriteLine($"Exported {samplesExported} TimeCoded samples from '{targetPath}' to '{_outputFile}'");
        }
        else if (tensor.IsTimeCoded && _noTimestamps)
        {
            samplesExported = await ExportTimeCodedDataOnlyByTypeAsync(tensor, _outputFile, _start, _count, _includeHeader, _dequantize, cancellationToken);
            // The note appears only when dequantization was requested and the type is quantized;
            // for other types the flag has no effect.
            var conversionMsg = _dequantize && tensor.Type.IsQuantized() ? " (dequantized to float64)" : "";
            context.Console.WriteLine($"Exported {samplesExported} samples from '{targetPath}' to '{_outputFile}'{conversionMsg} (data only, timestamps omitted)");
        }
        else
        {
            samplesExported = await ExportCsvDataByTypeAsync(tensor, _outputFile, _start, _count, _includeHeader, _dequantize, cancellationToken);
            var conversionMsg = _dequantize && tensor.Type.IsQuantized() ? " (dequantized to float64)" : "";
            context.Console.WriteLine($"Exported {samplesExported} samples from '{targetPath}' to '{_outputFile}'{conversionMsg}");
        }
    }

    /// <summary>
    /// Exports tensor data based on ImValueType
    /// </summary>
    private async Task<int> ExportCsvDataByTypeAsync(TensorStream tensor, string outputFile, int start, int? count, bool includeHeader, bool dequantize, CancellationToken cancellationToken)
    {
        // Maps the stored element type to the concrete array type of the stream. Quantized types
        // share the raw integer array of their plain counterpart (QInt8 and Int8 both map to
        // sbyte[]), and dequantization is decided later from tensor.Type. Any unlisted type throws
        // before the output file is opened.
        return tensor.Type switch
        {
            ImValueType.Float32 => await ExportCsvDataAsync((TensorStream<float[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.Float64 => await ExportCsvDataAsync((TensorStream<double[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.Int8 => await ExportCsvDataAsync((TensorStream<sbyte[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.Int16 => await ExportCsvDataAsync((TensorStream<short[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.Int32 => await ExportCsvDataAsync((TensorStream<int[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.Int64 => await ExportCsvDataAsync((TensorStream<long[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.QInt8 => await ExportCsvDataAsync((TensorStream<sbyte[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.QInt16 => await ExportCsvDataAsync((TensorStream<short[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.QInt32 => await ExportCsvDataAsync((TensorStream<int[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.UInt8 => await ExportCsvDataAsync((TensorStream<byte[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.UInt16 => await ExportCsvDataAsync((TensorStream<ushort[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.UInt32 => await ExportCsvDataAsync((TensorStream<uint[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.UInt64 => await ExportCsvDataAsync((TensorStream<ulong[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.QUInt8 => await ExportCsvDataAsync((TensorStream<byte[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.QUInt16 => await ExportCsvDataAsync((TensorStream<ushort[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            ImValueType.QUInt32 => await ExportCsvDataAsync((TensorStream<uint[]>)tensor, outputFile, start, count, includeHeader, dequantize, cancellationToken),
            _ => throw new NotSupportedException($"Type {tensor.Type} not supported for CSV export")
        };
    }

    /// <summary>
    /// Exports tensor data to CSV
    /// </summary>
    private async Task<int> ExportCsvDataAsync<T>(TensorStream<T> tensor, string outputFile, int start, int? count, bool includeHeader, bool dequantize, CancellationToken cancellationToken)
    {
        // Example: with 100 samples, start 10 and no --count, 90 samples are requested (indices 10
        // to 99).
        var actualCount = count ?? (tensor.Count - start);
        var samplesExported = 0;
        var isQuantized = tensor.Type.IsQuantized();

        // StreamWriter creates or overwrites the file before any sample is read, so a failure
        // partway through leaves a partial file.
        await using var writer = new StreamWriter(outputFile);

        // Write header if requested
        if (includeHeader)
        {
            // The header has one label per flattened element of StorageShape, so each label lines
            // up with a value column in the rows below.
            var header = GenerateHeader(tensor.StorageShape);
            await writer.WriteLineAsync(header);
        }

        if (dequantize && isQuantized)
        {
            await foreach (var sample in tensor.GetSliceAsync(start, actualCount, cancellationToken))
            {
                // T is unconstrained, so the sample is cast through object to Array. Dequantize
                // uses the stream's Shifted, Offset and Scale and yields doubles, which are
                // written in invariant culture.
                var dequantized = QuantizationHelper.Dequantize((Array)(object)sample!,
                    tensor.Type, tensor.Shifted, tensor.Offset, tensor.Scale);
                var line = string.Join(",", dequantized.Select(d => d.ToString(global::System.Globalization.CultureInfo.InvariantCulture)));
                await writer.WriteLineAsync(line);
                samplesExported++;
            }
        }
        else
        {
            await foreach (var sample in tensor.GetSliceAsync(start, actualCount, cancellationToken))
            {
                var array = (Array)(object)sample!;
                // Cast<object> boxes each element so that FormatValueObject can handle every
                // element type through a single code path.
                var line = string.Join(",", array.Cast<object>().Select(v => FormatValueObject(v)));
                await writer.WriteLineAsync(line);
                samplesExported++;
            }
        }

        // Flushes explicitly before returning the count; disposal at scope end then closes the
        // file.
        await writer.FlushAsync();
        return samplesExported;
    }

    /// <summary>
    /// Generates header with multi-dimensional indices as comment
    /// Example: "# (0:0),(0:1),(1:0),(1:1)"
    /// </summary>
    private static string GenerateHeader(StorageShape shape)
    {
        var labels = new List<string>();
        // The element count is narrowed to int, and the numeric branch loops that many times.
        var totalElements = (int)shape.TotalElements;

        // For simple cases, use dimension labels if available
        if (shape.Rank == 1 && shape[0].Labels != null)
        {
            // 1D with labels: use the labels directly
            labels.AddRange(shape[0].Labels);
        }
        else if (shape.Rank == 2 && shape[0].Labels != null && shape[1].Labels != null)
        {
            // 2D with labels: use Cartesian product
            foreach (var label0 in shape[0].Labels)
            {
                // Labels are combined with the first dimension outermost, so the last dimension
                // varies fastest. Example: labels [a,b] and [x,y] give a_x,a_y,b_x,b_y.
                foreach (var label1 in shape[1].Labels)
                {
                    labels.Add($"{label0}_{label1}");
                }
            }
        }
        else
        {
            // Generic case: generate numeric indices
            // Format: (i:j:k...) for each flattened index
            var dimSizes = shape.Dimensions.Select(d => d.Size).ToArray();
            // Works as an odometer over the dimensions: it starts at all zeros and is advanced
            // once per flattened element.
            var currentIndex = new int[dimSizes.Length];

            for (int flat = 0; flat < totalElements; flat++)
            {
                // Example: shape 2x3 yields (0:0),(0:1),(0:2),(1:0),(1:1),(1:2).
                var indexStr = $"({string.Join(":", currentIndex)})";
                labels.Add(indexStr);

                // Increment multi-dimensional index
                for (int d = dimSizes.Length - 1; d >= 0; d--)
                {
                    // Increments the last dimension. When a digit reaches its size it resets to 0
                    // and the carry moves to the dimension before it; the final wrap back to all
                    // zeros happens only after the loop's last element.
                    currentIndex[d]++;
                    if (currentIndex[d] < dimSizes[d])
                        break;
                    currentIndex[d] = 0;
                }
            }
        }

        // The "# " prefix marks the header as a comment line in front of the value rows.
        return "# " + string.Join(",", labels);
    }

    /// <summary>
    /// Formats a single value for CSV output
    /// </summary>
    private static string FormatValueObject(object value) => value switch
    {
        float f => f.ToString(global::System.Globalization.CultureInfo.InvariantCulture),
        double d => d.ToString(global::System.Globalization.CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };

    /// <summary>
    /// Exports TimeCoded tensor data to CSV with timestamp and duration columns
    /// </summary>
    private async Task<int> ExportTimeCodedCsvDataByTypeAsync(TensorStream tensor, string outputFile, int start, int? count, bool includeHeader, CancellationToken cancellationToken)
    {
        // Same count rule as the plain export: null means from start to the end of the tensor.
        var actualCount = count ?? (tensor.Count - start);
        var samplesExported = 0;

        await using var writer = new StreamWriter(outputFile);

        // Write header if requested
        if (includeHeader)
        {
            var tensorHeader = GenerateHeader(tensor.StorageShape);
            // Strips the "# " prefix from the tensor header so that the Timestamp and Duration
            // labels come first under a single prefix.
            var header = $"# Timestamp,Duration,{tensorHeader.TrimStart('#', ' ')}";
            await writer.WriteLineAsync(header);
        }

        for (var i = start; i < start + actualCount; i++)
        {
            // Each record is fetched by index as an untyped object, and its Begin, Duration and
            // Value are then found by reflection on the runtime type.
            var record = await tensor.GetObjectAsync(i, cancellationToken);
            var recordType = record.GetType();
            var beginProp = recordType.GetProperty("Begin");
            var durationProp = recordType.GetProperty("Duration");
            var valueProp = recordType.GetProperty("Value");

            // A record missing any of the three properties is skipped and not counted, so the
            // returned total can be lower than the number requested.
            if (beginProp != null && durationProp != null && valueProp != null)
            {
                // These are unboxing casts, so Begin and Duration must be stored as double
                // exactly; any other numeric type throws InvalidCastException.
                var begin = (double)beginProp.GetValue(record)!;
                var duration = (double)durationProp.GetValue(record)!;
                var arrayValue = (Array)valueProp.GetValue(record)!;
                var values = string.Join(",", arrayValue.Cast<object>().Select(v => FormatValueObject(v)));

                // Invariant culture keeps '.' as the decimal separator, so numbers never add stray
                // commas to the row.
                var line = $"{begin.ToString(global::System.Globalization.CultureInfo.InvariantCulture)},{duration.ToString(global::System.Globalization.CultureInfo.InvariantCulture)},{values}";
                await writer.WriteLineAsync(line);
                samplesExported++;
            }
        }

        await writer.FlushAsync();
        return samplesExported;
    }

    /// <summary>
    /// Exports TimeCoded tensor data only (no timestamps/duration) to CSV
    /// </summary>
    private async Task<int> ExportTimeCodedDataOnlyByTypeAsync(TensorStream tensor, string outputFile, int start, int? count, bool includeHeader, bool dequantize, CancellationToken cancellationToken)
    {
        // Count and quantization are worked out as in the other writers; the row loop then runs
        // from start to start + actualCount - 1.
        var actualCount = count ?? (tensor.Count - start);
        var samplesExported = 0;
        var isQuantized = tensor.Type.IsQuantized();

        await using var writer = new StreamWriter(outputFile);

        // Write header if requested (data headers only, no timestamp/duration columns)
        if (includeHeader)
        {
            var tensorHeader = GenerateHeader(tensor.StorageShape);
            // The tensor header is written unchanged, with its "# " prefix and no time columns,
            // matching the value-only rows.
            await writer.WriteLineAsync(tensorHeader);
        }

        for (var i = start; i < start + actualCount; i++)
        {
            var record = await tensor.GetObjectAsync(i, cancellationToken);
            var valueProp = record.GetType().GetProperty("Value");

            if (valueProp != null)
            {
                var arrayValue = (Array)valueProp.GetValue(record)!;

                if (dequantize && isQuantized)
                {
                    // Uses the same dequantization parameters as the plain export, so a time-coded
                    // tensor exported without timestamps matches what a non-time-coded tensor of
                    // the same type would produce.
                    var dequantized = QuantizationHelper.Dequantize(arrayValue,
                        tensor.Type, tensor.Shifted, tensor.Offset, tensor.Scale);
                    var line = string.Join(",", dequantized.Select(d => d.ToString(global::System.Globalization.CultureInfo.InvariantCulture)));
                    await writer.WriteLineAsync(line);
                }
                else
                {
                    var values = string.Join(",", arrayValue.Cast<object>().Select(v => FormatValueObject(v)));
                    await writer.WriteLineAsync(values);
                }

                // Counted once for each record that has a Value property, whichever formatting
                // branch wrote it.
                samplesExported++;
            }
        }

        // Flushes buffered rows before the count is returned and the writer is disposed.
        await writer.FlushAsync();
        return samplesExported;
    }
}
