/*
 * Copies a range of rows from a stored tensor into a NumPy .npy file, optionally turning quantized
 * integers into float64 first. ConfigureArguments builds the command-line arguments,
 * ApplyParsedArguments copies their parsed values into fields, and ExecuteCoreAsync then uses
 * those fields. ExecuteCoreAsync resolves and checks the path, opens the tensor, and hands it to
 * ExportNpyDataByTypeAsync. That method casts the untyped stream to its typed form by value type.
 * The generic ExportNpyDataAsync then buffers the requested rows in memory and writes them with a
 * single SaveNpy call.
 */
using System.CommandLine;
using System.Threading;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Tensor;

public class ExportNpyCommand : CommandBase
{
    /// <summary>
    /// Parsed values kept between ApplyParsedArguments and ExecuteCoreAsync; a null _count means
    /// every row from _start to the end.
    /// </summary>
    private string _tensorPath = string.Empty;
    private string _outputFile = string.Empty;
    private int _start;
    private int? _count;
    private bool _dequantize;

    /// <summary>
    /// Created in ConfigureArguments and null until then, so ApplyParsedArguments must run after it
    /// because it reads values through these same objects.
    /// </summary>
    private Argument<string> _tensorArgument = null!;
    private Argument<string> _fileArgument = null!;
    private Option<int> _startOption = null!;
    private Option<int?> _countOption = null!;
    private Option<bool> _dequantizeOption = null!;

    public override string Name => "export-npy";
    public override string Description => "Export tensor data to NumPy NPY file";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(global::System.CommandLine.Command command)
    {
        _tensorArgument = new Argument<string>("tensor")
        {
            Description = "Path to tensor",
            Arity = ArgumentArity.ExactlyOne
        };

        _fileArgument = new Argument<string>("file")
        {
            Description = "Output NPY file path",
            Arity = ArgumentArity.ExactlyOne
        };

        // --start defaults to 0, so an omitted option reads as the first row.
        _startOption = new Option<int>("--start", "-s")
        {
            Description = "Start index",
            DefaultValueFactory = _ => 0
        };

        // Nullable so that leaving --count out can be told apart from passing 0; null is resolved
        // to the remaining row count in ExportNpyDataAsync.
        _countOption = new Option<int?>("--count", "-n")
        {
            Description = "Number of samples to export (default: all)"
        };

        _dequantizeOption = new Option<bool>("--dequantize", "-d")
        {
            Description = "Dequantize quantized tensors to float64"
        };

        command.Add(_tensorArgument);
        command.Add(_fileArgument);
        command.Add(_startOption);
        command.Add(_countOption);
        command.Add(_dequantizeOption);
    }

    public override void ApplyParsedArguments(global::System.CommandLine.ParseResult parseResult)
    {
        // Missing values become empty strings, never null, so path resolution and the writer
        // always receive a string.
        _tensorPath = parseResult.GetValue(_tensorArgument) ?? string.Empty;
        _outputFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _start = parseResult.GetValue(_startOption);
        _count = parseResult.GetValue(_countOption);
        _dequantize = parseResult.GetValue(_dequantizeOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // The path is resolved against the context first; the entry check then runs on the
        // resolved path, before any tensor is opened.
        var targetPath = context.ResolvePathArgument(_tensorPath);
        await RequireEntryAsync(context, targetPath, cancellationToken, Brirotra.Storage.EntryType.Tensor);

        // await using disposes the stream when the method returns, after the summary line is
        // printed, so tensor.Type can still be read there.
        await using var tensor = await context.Storage.OpenTensorAsync(targetPath, cancellationToken: cancellationToken);

        var rowsWritten = await ExportNpyDataByTypeAsync(tensor, _outputFile, _start, _count, _dequantize, cancellationToken);

        // The note appears only when the flag is set and the tensor type is quantized;
        // --dequantize on a float tensor exports the data as stored and prints no note.
        var dequantMsg = _dequantize && tensor.Type.IsQuantized() ? " (dequantized to float64)" : "";
        context.Console.WriteLine($"Exported {rowsWritten} samples from '{targetPath}' to '{_outputFile}'{dequantMsg}");
    }

    private async Task<int> ExportNpyDataByTypeAsync(Brirotra.Storage.TensorStream tensor, string outputFile, int start, int? count, bool dequantize, CancellationToken cancellationToken)
    {
        // Each ImValueType maps to the array element type its rows are read as. Quantized kinds
        // share the element type of the plain integer of the same width, so QuantizedInt8 maps to
        // sbyte[] and QuantizedUInt16 to ushort[]. Types not listed throw NotSupportedException
        // before any file is written.
        return tensor.Type switch
        {
            Brirotra.Storage.ImValueType.Float32 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<float[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.Float64 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<double[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.Int8 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<sbyte[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.Int16 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<short[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.Int32 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<int[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.Int64 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<long[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.UInt8 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<byte[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.UInt16 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<ushort[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.UInt32 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<uint[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.UInt64 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<ulong[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.QuantizedInt8 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<sbyte[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.QuantizedInt16 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<short[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.QuantizedInt32 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<int[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.QuantizedUInt8 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<byte[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.QuantizedUInt16 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<ushort[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            Brirotra.Storage.ImValueType.QuantizedUInt32 => await ExportNpyDataAsync((Brirotra.Storage.TensorStream<uint[]>)tensor, outputFile, start, count, dequantize, cancellationToken),
            _ => throw new NotSupportedException($"Type {tensor.Type} not supported for NPY export")
        };
    }

    private async Task<int> ExportNpyDataAsync<T>(Brirotra.Storage.TensorStream<T[]> tensor, string outputFile, int start, int? count, bool dequantize, CancellationToken cancellationToken) where T : struct
    {
        // Without --count the range runs to the end, so 100 rows with start 10 gives 90. A given
        // count is passed through as is, with no clamp against the rows left.
        var actualCount = count ?? (tensor.Count - start);
        
        // If dequantizing a quantized tensor, convert to float64
        if (dequantize && tensor.Type.IsQuantized())
        {
            // Rows are collected in memory because SaveNpy takes the whole set at once, so memory
            // use grows with the exported range.
            var dequantizedSamples = new List<double[]>();
            await foreach (var sample in tensor.GetSliceAsync(start, actualCount, cancellationToken))
            {
                // Each row is passed as a plain Array, together with the tensor's Shifted, Offset
                // and Scale values, and comes back as a double[] row.
                var dequantized = QuantizationHelper.Dequantize((Array)sample, tensor.Type, tensor.Shifted, tensor.Offset, tensor.Scale);
                dequantizedSamples.Add(dequantized);
            }

            DataFileHelper.SaveNpy(outputFile, dequantizedSamples.ToArray());
            // The count returned is the number of rows the slice actually yielded, and
            // ExecuteCoreAsync reports that number.
            return dequantizedSamples.Count;
        }
        else
        {
            // Non-quantized tensors, and quantized ones without --dequantize, are written with
            // their stored element type, so quantized rows keep their raw integer values.
            var samples = new List<T[]>();
            await foreach (var sample in tensor.GetSliceAsync(start, actualCount, cancellationToken))
            {
                samples.Add(sample);
            }

            DataFileHelper.SaveNpy(outputFile, samples.ToArray());
            return samples.Count;
        }
    }
}
