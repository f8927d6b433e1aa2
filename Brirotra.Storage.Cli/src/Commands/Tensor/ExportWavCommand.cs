/*
 * Writes a range of rows from a one-dimensional stored tensor into a WAV file through NAudio,
 * treating each row as one frame whose elements are the channels. ExecuteCoreAsync validates the
 * shape, channel count and frequency, and clamps the row range. It then takes one of two paths:
 * dequantized rows are read through TensorSampleReader and written as floats, or raw rows are
 * written in a format chosen from the value type. On the raw path, ExportRawDataAsync picks the
 * wave format and ExportByTypeAsync casts the stream to its typed form. The typed loops then pass
 * every element to WriteSample, which converts it to the format the writer was created with.
 */
using System.CommandLine;
using System.Threading;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;
using NAudio.Wave;

namespace Brirotra.Storage.Cli.Commands.Tensor;

public partial class ExportWavCommand : CommandBase
{
    /// <summary>
    /// Filled by ApplyParsedArguments and read by ExecuteCoreAsync; a null _count means every row
    /// from _start onward.
    /// </summary>
    private string _tensorPath = string.Empty;
    private string _outputFile = string.Empty;
    private int _start;
    private int? _count;
    private bool _dequantize;

    /// <summary>
    /// Created in ConfigureArguments and read back by ApplyParsedArguments, so the two must run in
    /// that order.
    /// </summary>
    private Argument<string> _pathArgument = null!;
    private Argument<string> _fileArgument = null!;
    private Option<int> _startOption = null!;
    private Option<int?> _countOption = null!;
    private Option<bool> _dequantizeOption = null!;

    public override string Name => "export-wav";
    public override string Description => "Export tensor data to WAV audio file (requires frequency, max 8 channels)";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(global::System.CommandLine.Command command)
    {
        _pathArgument = new Argument<string>("tensor")
        {
            Description = "Source tensor path in storage",
            Arity = ArgumentArity.ExactlyOne
        };

        _fileArgument = new Argument<string>("file")
        {
            Description = "Output WAV file path",
            Arity = ArgumentArity.ExactlyOne
        };

        _startOption = new Option<int>("--start", "-s")
        {
            Description = "Starting sample index (default: 0)",
            DefaultValueFactory = _ => 0
        };

        // Nullable so an absent --count means all remaining rows; a given value is clamped to the
        // rows left in ExecuteCoreAsync.
        _countOption = new Option<int?>("--count", "-n")
        {
            Description = "Number of samples to export (default: all)"
        };

        _dequantizeOption = new Option<bool>("--dequantize", "-d")
        {
            Description = "Dequantize quantized tensors to float32"
        };

        command.Add(_pathArgument);
        command.Add(_fileArgument);
        command.Add(_startOption);
        command.Add(_countOption);
        command.Add(_dequantizeOption);
    }

    public override void ApplyParsedArguments(global::System.CommandLine.ParseResult parseResult)
    {
        _tensorPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _outputFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _start = parseResult.GetValue(_startOption);
        _count = parseResult.GetValue(_countOption);
        _dequantize = parseResult.GetValue(_dequantizeOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var path = context.ResolvePathArgument(_tensorPath);
        // The tensor is opened before validation, and await using disposes it on every return
        // path, including the early error returns below.
        await using var tensor = await context.Storage.OpenTensorAsync(path, cancellationToken: cancellationToken);

        // A WAV frame is one row, so only rank 1 is accepted; the single dimension gives the
        // channel count.
        if (tensor.StorageShape.Rank != 1)
        {
            context.Console.WriteError($"Error: Only rank-1 tensors can be exported to WAV. Got rank {tensor.StorageShape.Rank}");
            return;
        }

        // More than 8 channels ends the command with an error, and no file is written.
        var channels = tensor.StorageShape[0].Size;
        if (channels > 8)
        {
            context.Console.WriteError($"Error: Maximum 8 channels supported. Got: {channels}");
            return;
        }

        int sampleRate;
        // Without a frequency there is no sample rate for the header, so the command stops; the
        // checks here print an error and return rather than throw.
        if (tensor.Frequency == null)
        {
            context.Console.WriteError("Error: Tensor must have a frequency value to export to WAV.");
            context.Console.WriteLine("Hint: Set frequency when creating the tensor with --frequency option.");
            return;
        }
        else
        {
            // The frequency is converted with an int cast and becomes the sample rate in the WAV
            // header.
            sampleRate = (int)tensor.Frequency.Value;
        }

        // The count is clamped to the rows left after _start. With 1000 rows, start 200 and
        // --count 5000, it gives min(5000, 800) = 800; without --count it is also 800.
        var actualCount = _count.HasValue ? Math.Min(_count.Value, tensor.Count - _start) : (tensor.Count - _start);
        
        // A start at or past the end, or a zero or negative count, gives 0 or less, so the command
        // stops here before any file is created.
        if (actualCount <= 0)
        {
            context.Console.WriteError($"Error: No samples to export (start={_start}, count={tensor.Count})");
            return;
        }

        // Time-coded tensors are still exported: only the value of each row is written, and frames
        // are assumed to be evenly spaced at sampleRate.
        if (tensor.IsTimeCoded)
        {
            context.Console.WriteWarning("Warning: Tensor is TimeCoded. Timestamps will be discarded and samples assumed to be evenly spaced at the declared frequency.");
        }

        context.Console.WriteLine($"Exporting {actualCount} samples ({channels} channel(s), {sampleRate} Hz) to {_outputFile}");

        // The dequantized path is taken only for quantized types with the flag set; on other types
        // --dequantize has no effect.
        if (_dequantize && tensor.Type.IsQuantized())
        {
            await ExportDequantizedAsync(context, tensor, _outputFile, sampleRate, channels, _start, actualCount, cancellationToken);
        }
        else
        {
            await ExportRawDataAsync(context, tensor, _outputFile, sampleRate, channels, _start, actualCount, cancellationToken);
        }

        context.Console.WriteLine($"Exported {actualCount} samples to {_outputFile}");
    }

    private async Task ExportDequantizedAsync(CommandContext context, Brirotra.Storage.TensorStream tensor, string outputFile, int sampleRate, int channels, int start, int count, CancellationToken cancellationToken)
    {
        // All requested rows are read before the file is opened, with true asking for dequantized
        // values; the loop below treats each row as a double[].
        var samples = await TensorSampleReader.ReadSamplesAsync(tensor, start, count, true, cancellationToken);

        // The format uses 32 bits per sample with the tensor's channel count; each dequantized
        // value is narrowed to float when written.
        var waveFormat = new WaveFormat(sampleRate, 32, channels);
        using var writer = new WaveFileWriter(outputFile, waveFormat);

        // Only the first channels values of each row are written, in channel order, so each row
        // forms one interleaved frame; a row shorter than channels would throw
        // IndexOutOfRangeException.
        foreach (double[] dequantized in samples)
        {
            // Write float32 samples
            for (int j = 0; j < channels; j++)
            {
                writer.WriteSample((float)dequantized[j]);
            }
        }
    }

    private async Task ExportRawDataAsync(CommandContext context, Brirotra.Storage.TensorStream tensor, string outputFile, int sampleRate, int channels, int start, int count, CancellationToken cancellationToken)
    {
        int bits;
        WaveFormat waveFormat;
        // Both float types get a 32-bit IEEE float format; Float64 values are narrowed to float in
        // WriteSample.
        if (tensor.Type == Brirotra.Storage.ImValueType.Float32 || tensor.Type == Brirotra.Storage.ImValueType.Float64)
        {
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);
            bits = 32;
        }
        else
        {
            // Integer types get a bit depth by width: 8-bit and 16-bit types get 16 bits, 32-bit
            // types get 32, and any other type falls back to 16. This choice must agree with
            // WriteSample, which picks 2 or 4 bytes from the writer's BitsPerSample, not from the
            // element type.
            bits = tensor.Type switch
            {
                Brirotra.Storage.ImValueType.Int16 or Brirotra.Storage.ImValueType.QuantizedInt8 or Brirotra.Storage.ImValueType.QuantizedInt16 => 16,
                Brirotra.Storage.ImValueType.Int32 or Brirotra.Storage.ImValueType.QuantizedInt32 => 32,
                Brirotra.Storage.ImValueType.QuantizedUInt8 => 16,
                Brirotra.Storage.ImValueType.QuantizedUInt16 => 16,
                Brirotra.Storage.ImValueType.QuantizedUInt32 => 32,
                _ => 16
            };
            waveFormat = new WaveFormat(sampleRate, bits, channels);
        }

        // The writer is created before ExportByTypeAsync checks the type; using disposes it, and
        // so closes the file, when this method ends, even if that call throws.
        using var writer = new WaveFileWriter(outputFile, waveFormat);
        await ExportByTypeAsync(context, tensor, writer, start, count, cancellationToken);
    }

    private async Task ExportByTypeAsync(CommandContext context, Brirotra.Storage.TensorStream tensor, WaveFileWriter writer, int start, int count, CancellationToken cancellationToken)
    {
        // Time-coded and plain streams have different row types, so each needs its own cast. Both
        // switches list the same value types, and any other type throws NotSupportedException.
        if (tensor.IsTimeCoded)
        {
            switch (tensor.Type)
            {
                case Brirotra.Storage.ImValueType.Float32:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<float[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.Float64:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<double[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                // Quantized types share the element type of the plain integer of the same width,
                // so the raw stored integers are written unchanged.
                case Brirotra.Storage.ImValueType.Int16:
                case Brirotra.Storage.ImValueType.QuantizedInt16:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<short[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.Int32:
                case Brirotra.Storage.ImValueType.QuantizedInt32:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<int[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedInt8:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<sbyte[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedUInt8:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<byte[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedUInt16:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<ushort[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedUInt32:
                    await ExportTimeCodedDataAsync((Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<uint[]>>)tensor, writer, start, count, cancellationToken);
                    break;
                default:
                    throw new NotSupportedException($"Type {tensor.Type} not supported for WAV export");
            }
        }
        else
        {
            switch (tensor.Type)
            {
                case Brirotra.Storage.ImValueType.Float32:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<float[]>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.Float64:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<double[]>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.Int16:
                case Brirotra.Storage.ImValueType.QuantizedInt16:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<short[]>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.Int32:
                case Brirotra.Storage.ImValueType.QuantizedInt32:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<int[]>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedInt8:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<sbyte[]>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedUInt8:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<byte[]>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedUInt16:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<ushort[]>)tensor, writer, start, count, cancellationToken);
                    break;
                case Brirotra.Storage.ImValueType.QuantizedUInt32:
                    await ExportTypedDataAsync((Brirotra.Storage.TensorStream<uint[]>)tensor, writer, start, count, cancellationToken);
                    break;
                default:
                    throw new NotSupportedException($"Type {tensor.Type} not supported for WAV export");
            }
        }
    }

    private async Task ExportTypedDataAsync<T>(Brirotra.Storage.TensorStream<T[]> tensor, WaveFileWriter writer, int start, int count, CancellationToken cancellationToken) where T : struct
    {
        // Rows are fetched one at a time by index over [start, start + count), and every element
        // of a row is written, so a row of channels values becomes one interleaved frame.
        for (int i = start; i < start + count; i++)
        {
            var data = await tensor.GetAsync(i, cancellationToken);

            foreach (var sample in data)
            {
                WriteSample(writer, sample);
            }
        }
    }

    /// <summary>
    /// Same loop as ExportTypedDataAsync, but each row's timestamp is dropped and only its Value
    /// array is written.
    /// </summary>
    private async Task ExportTimeCodedDataAsync<T>(Brirotra.Storage.TensorStream<Brirotra.Storage.TimeCoded<T[]>> tensor, WaveFileWriter writer, int start, int count, CancellationToken cancellationToken) where T : struct
    {
        for (int i = start; i < start + count; i++)
        {
            var timedData = await tensor.GetAsync(i, cancellationToken);

            foreach (var sample in timedData.Value)
            {
                WriteSample(writer, sample);
            }
        }
    }

    /// <summary>
    /// Writes one value in the writer's format: a float for IEEE float files, otherwise the same
    /// integer value as 16 or 32 bits, little-endian. D formats (byte, ushort, uint) hold the
    /// sample biased to unsigned as import-wav stores it (by 128, 32768, 2^31); the bias is taken
    /// off here.
    /// </summary>
    private static void WriteSample<T>(WaveFileWriter writer, T sample) where T : struct
    {
        // The float check comes first because float files are also 32 bits; without it, float data
        // would take the integer branch.
        if (writer.WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat)
        {
            writer.WriteSample(Convert.ToSingle(sample));
        }
        else if (writer.WaveFormat.BitsPerSample == 32)
        {
            // For uint the subtraction runs in long, so 0 becomes -2147483648 and 2^31 becomes 0.
            // Other types go through Convert.ToInt32, which throws OverflowException for values
            // outside the int range.
            writer.Write(BitConverter.GetBytes(sample is uint d ? (int)(d - 2147483648L) : Convert.ToInt32(sample)), 0, 4);
        }
        else
        {
            // Each case maps its own range onto signed values without rescaling: byte 200 becomes
            // 72 and ushort 65535 becomes 32767. As a result, 8-bit data covers only -128 to 127
            // of the 16-bit range, while sbyte and short pass through Convert.ToInt16 unchanged.
            writer.Write(BitConverter.GetBytes(sample switch { byte b => (short)(b - 128), ushort u => (short)(u - 32768), _ => Convert.ToInt16(sample) }), 0, 2);
        }
    }
}
