using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.CommandLine;
using System.IO;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;
using Brirotra.Storage.Services;
using Spectre.Console;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Create tensor and import data from NumPy NPY file.
///
/// RECIPE: Import NPY (create quantized tensor)
///   1) Inspect npy to determine data type → valueType (or explicit override)
///   2) Validate quantization params for the value type
///   3) Convert string names to content type → contentType
///   4) Validate dimension names count vs rank → dims with extracted names
///   5) Call CreateTensorAsync or CreateQuantizedTensorAsync depending on the value type
///   6) Load the NPY samples and append them to the tensor
/// </summary>
public class ImportNpyCommand : CommandBase
{
    private string _inputFile = string.Empty;
    private string _tensorPath = string.Empty;
    private TensorStreamMode _mode;
    private string? _typeStr;
    private int? _shifted;
    private double? _scale;
    private long? _offset;
    private double? _frequency;
    private string? _compressionType;
    private int? _compressionLevel;
    private string? _contentTypeStr;
    private string? _dimNames;

    private Argument<string> _fileArgument = null!;
    private Argument<string> _pathArgument = null!;
    private Option<TensorStreamMode> _modeOption = null!;
    private Option<string> _typeOption = null!;
    private Option<int?> _shiftedOption = null!;
    private Option<double?> _scaleOption = null!;
    private Option<long?> _offsetOption = null!;
    private Option<double?> _frequencyOption = null!;
    private Option<string> _compressionTypeOption = null!;
    private Option<int?> _compressionLevelOption = null!;
    private Option<string> _contentTypeOption = null!;
    private Option<string> _dimNamesOption = null!;

    public override string Name => "import-npy";
    public override string Description => "Create tensor and import data from NumPy NPY file";
    public override string[] Aliases => [];
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _fileArgument = new Argument<string>("file")
        {
            Description = "Input NPY file path",
            Arity = ArgumentArity.ExactlyOne
        };

        _pathArgument = new Argument<string>("tensor")
        {
            Description = "Path for new tensor (default: current directory + filename)",
            Arity = ArgumentArity.ZeroOrOne
        };

        _modeOption = new Option<TensorStreamMode>("--mode", "-m")
        {
            Description = "Stream mode (FileBacked or InMemory)"
        };

        _typeOption = new Option<string>("--type")
        {
            Description = "Override detected dtype with explicit type (float32, int32, q15, d8, etc.)"
        };

        _shiftedOption = new Option<int?>("--shifted")
        {
            Description = "Shift value for Q format quantization (required for Q7, Q15, Q31)"
        };

        _scaleOption = new Option<double?>("--scale")
        {
            Description = "Scale value for D format quantization (required for D8, D16, D32)"
        };

        _offsetOption = new Option<long?>("--offset")
        {
            Description = "Offset value for D format quantization (required for D8, D16, D32)"
        };

        _frequencyOption = new Option<double?>("--frequency", "-f")
        {
            Description = "Sampling frequency in Hz (e.g., 44100 for audio, 100 for sensors)"
        };

        _compressionTypeOption = new Option<string>("--compression", "-c")
        {
            Description = "Compression type (none, gzip, szip, lzf)"
        };

        _compressionLevelOption = new Option<int?>("--compression-level")
        {
            Description = "Compression level (0-9 for gzip, default: 6)"
        };

        _contentTypeOption = new Option<string>("--content-type", "-t")
        {
            Description = "Content type: Generic, Audio, Video, Image, Sensor, Text, Features, Annotations, Model (defaults to Generic)"
        };

        _dimNamesOption = new Option<string>("--dim-names")
        {
            Description = "Dimension names as comma-separated list (overrides auto-generated 'dim0', 'dim1', ...)"
        };

        command.Add(_fileArgument);
        command.Add(_pathArgument);
        command.Add(_modeOption);
        command.Add(_typeOption);
        command.Add(_shiftedOption);
        command.Add(_scaleOption);
        command.Add(_offsetOption);
        command.Add(_frequencyOption);
        command.Add(_compressionTypeOption);
        command.Add(_compressionLevelOption);
        command.Add(_contentTypeOption);
        command.Add(_dimNamesOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // Missing arguments become empty strings; an empty tensor path later selects the default
        // target path.
        _inputFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _tensorPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _mode = parseResult.GetValue(_modeOption);
        _typeStr = parseResult.GetValue(_typeOption);
        _shifted = parseResult.GetValue(_shiftedOption);
        _scale = parseResult.GetValue(_scaleOption);
        _offset = parseResult.GetValue(_offsetOption);
        _frequency = parseResult.GetValue(_frequencyOption);
        _compressionType = parseResult.GetValue(_compressionTypeOption);
        _compressionLevel = parseResult.GetValue(_compressionLevelOption);
        _contentTypeStr = parseResult.GetValue(_contentTypeOption);
        _dimNames = parseResult.GetValue(_dimNamesOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // The file must exist before inspection, because the header read below supplies both the
        // shape and the default value type.
        RequireFile(context, _inputFile);

        // STEP 1: Inspect npy to determine data type
        // → valueType (or explicit override)
        var (shapeArray, detectedValueType) = DataFileHelper.InspectNpy(_inputFile);
        // The detected type is kept separately so that an explicit override can be checked against
        // it.
        var valueType = detectedValueType;

        // Allow type override for quantized formats (e.g., float32 -> d8/d16/d32/q15)
        if (!string.IsNullOrEmpty(_typeStr))
        {
            // The override replaces the detected type for everything that follows, including the
            // generic type used to read the file, so the compatibility check below must pass
            // before any data is read.
            valueType = ParseValueTypeAllowQuantized(context, _typeStr);

            // Verify that the quantization type is compatible with the NPY file data type
            // Compare base data types (ignoring quantization format)
            var quantBaseType = valueType.GetDotNetType();
            var npyBaseType = detectedValueType.GetDotNetType();

            // The override may only change how the stored integers are interpreted, never their
            // width or sign. For example, an int16 file may become q15 and a uint16 file d16, but a
            // float32 file cannot become d8, since the loaded array element type must match the switch below.
            if (quantBaseType != npyBaseType)
            {
                throw new ArgumentException($"Quantization type {valueType} (base type: {quantBaseType.Name}) is incompatible with NPY file data type {detectedValueType} ({npyBaseType.Name})");
            }
        }

        // STEP 2: Validate quantization parameters
        QuantizationHelper.ValidateQuantizationParams(valueType, _shifted, _scale, _offset);

        // Parse compression options
        var compression = ParseCompressionOptions(context, _compressionType, _compressionLevel);

        // STEP 3: Convert string content type names to ContentType enum values
        // → contentType
        ContentType contentType;
        // A whitespace-only value counts as absent and falls back to Generic instead of failing to
        // parse.
        if (!string.IsNullOrWhiteSpace(_contentTypeStr))
        {
            var parsedContentType = ContentTypeHelper.ParseContentType(_contentTypeStr);
            if (parsedContentType == null)
            {
                // The valid names are printed before throwing so the user sees the accepted
                // choices as well as the error.
                context.Console.WriteError($"Invalid content type '{_contentTypeStr}'.");
                context.Console.WriteLine($"Valid types: {ContentTypeHelper.GetContentTypeNamesForDisplay()}");
                throw new ArgumentException($"Invalid content type: {_contentTypeStr}");
            }
            contentType = parsedContentType.Value;
        }
        else
        {
            contentType = ContentType.Generic;
        }

        // STEP 4: Validate dimension names count vs rank → dims with extracted names
        StorageDimension[] dims;
        if (!string.IsNullOrEmpty(_dimNames))
        {
            // Each name is trimmed but empty names are kept, so "a,,b" yields three names, one of
            // them empty.
            var names = _dimNames.Split(',').Select(n => n.Trim()).ToArray();
            // The count must equal the full rank from the file header, including the first
            // (sample) dimension. For a file of shape [100, 3], "time,axis" is accepted and "axis"
            // is rejected.
            if (names.Length != shapeArray.Length)
            {
                context.Console.WriteError($"Dimension names count ({names.Length}) must match shape rank ({shapeArray.Length})");
                throw new ArgumentException("Dimension names count must match shape rank");
            }

            dims = shapeArray.Select((size, idx) => new StorageDimension(size, names[idx])).ToArray();
        }
        else
        {
            dims = shapeArray.Select((size, idx) => new StorageDimension(size, $"dim{idx}")).ToArray();
        }

        var shape = new StorageShape(dims);

        // Determine target path
        string finalTensorPath;
        // When no tensor path is given, the tensor is named after the input file name, extension
        // included, under the current path; for data/x.npy the target is <current>/x.npy.
        if (string.IsNullOrEmpty(_tensorPath))
        {
            // Default: current directory + filename
            var filename = Path.GetFileName(_inputFile);
            var currentPath = context.CurrentPath;
            currentPath = currentPath.Combine(filename);
            finalTensorPath = currentPath.ToString();
        }
        else
        {
            finalTensorPath = _tensorPath;
        }

        // Both the default and an explicit path go through the same resolution, so relative paths
        // are taken against the context's current path.
        var targetPath = context.ResolvePathArgument(finalTensorPath);

        // Import data based on type
        var sampleCount = await ImportNpyDataByTypeAsync(context, targetPath, shape, valueType, _mode, compression, contentType, _inputFile, cancellationToken);

        // Q formats report only the shift and D formats only scale and offset, matching the
        // parameters each kind was created with; plain types add nothing to the summary line.
        var quantInfo = valueType.IsQFormat() ? $" (shifted={_shifted})" :
                        valueType.IsDFormat() ? $" (scale={_scale}, offset={_offset})" : "";
        context.Console.WriteLine($"Imported {sampleCount} samples from '{_inputFile}' to '{targetPath}' (shape: [{string.Join(", ", shapeArray)}], type: {valueType}{quantInfo})");
    }

    private async Task<int> ImportNpyDataByTypeAsync(CommandContext context, StoragePath path, StorageShape shape, ImValueType valueType, TensorStreamMode mode, CompressionOptions? compression, ContentType contentType, string npyFile, CancellationToken cancellationToken)
    {
        // Q and D formats map to the same CLR element type as their base integer of equal width
        // (Q15 reads shorts, D16 ushorts), so the file is loaded as the raw integers and the
        // quantization lives only in the tensor metadata.
        return valueType switch
        {
            ImValueType.FLOAT32 => await ImportNpyDataAsync<float>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.FLOAT64 => await ImportNpyDataAsync<double>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.INT8 => await ImportNpyDataAsync<sbyte>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.INT16 => await ImportNpyDataAsync<short>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.INT32 => await ImportNpyDataAsync<int>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.INT64 => await ImportNpyDataAsync<long>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.UINT8 => await ImportNpyDataAsync<byte>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.UINT16 => await ImportNpyDataAsync<ushort>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.UINT32 => await ImportNpyDataAsync<uint>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.UINT64 => await ImportNpyDataAsync<ulong>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.Q7 => await ImportNpyDataAsync<sbyte>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.Q15 => await ImportNpyDataAsync<short>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.Q31 => await ImportNpyDataAsync<int>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.D8 => await ImportNpyDataAsync<byte>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.D16 => await ImportNpyDataAsync<ushort>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            ImValueType.D32 => await ImportNpyDataAsync<uint>(context, path, shape, valueType, mode, compression, contentType, npyFile, cancellationToken),
            _ => throw new NotSupportedException($"Type {valueType} not supported for NPY import")
        };
    }

    /// <summary>
    /// Creates the tensor with the stream kind that suits the value type, then appends every sample
    /// from the file. The stream is disposed when the method returns, including when appending
    /// fails.
    /// </summary>
    private async Task<int> ImportNpyDataAsync<T>(CommandContext context, StoragePath path, StorageShape shape, ImValueType valueType, TensorStreamMode mode, CompressionOptions? compression, ContentType contentType, string npyFile, CancellationToken cancellationToken) where T : struct
    {
        // STEP 5: Call CreateTensorAsync with type-specific overloads
        // Create quantized tensor for Q and D formats
        await using var stream = valueType.IsQFormat() ?
            await context.Storage.CreateQuantizedTensorAsync<T[]>(path, shape, valueType, _shifted!.Value, frequency: _frequency, mode: mode, compression: compression, contentType: contentType, cancellationToken: cancellationToken) :
            valueType.IsDFormat() ?
            await context.Storage.CreateQuantizedTensorAsync<T[]>(path, shape, valueType, _scale!.Value, _offset!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken) :
            await context.Storage.CreateTensorAsync<T[]>(path, shape, valueType, frequency: _frequency, mode: mode, compression: compression, contentType: contentType, cancellationToken: cancellationToken);

        // Load the NPY file
        // NPY files have shape [N, D1, D2, ...] where N is the number of samples
        // This matches the Brirotra format where first dimension is always number of samples
        T[][] samples;

        // STEP 6: Append the loaded samples to the tensor
        samples = DataFileHelper.LoadNpy<T>(npyFile);
        // The first dimension of the file is the sample axis, so each element of samples is one
        // sample and the count returned is the number of appended samples, not the number of
        // scalar values.
        await stream.AppendManyAsync(samples.ToAsyncEnumerable(), cancellationToken: cancellationToken);

        return samples.Length;
    }

    private CompressionOptions? ParseCompressionOptions(CommandContext context, string? compressionType, int? compressionLevel)
    {
        // With no compression name, no options are returned, and any --compression-level value is
        // ignored.
        if (string.IsNullOrWhiteSpace(compressionType))
        {
            return null;
        }

        // Names are matched case-insensitively, so "GZIP" and "gzip" select the same algorithm.
        var algo = compressionType.ToLowerInvariant() switch
        {
            "none" => Brirotra.Storage.CompressionType.None,
            "gzip" => Brirotra.Storage.CompressionType.Gzip,
            "szip" => Brirotra.Storage.CompressionType.Szip,
            "lzf" => Brirotra.Storage.CompressionType.Lzf,
            _ => throw new ArgumentException($"Unknown compression type: {compressionType}. Valid values: none, gzip, szip, lzf")
        };

        // Only gzip gets a nonzero default level (6); every other algorithm defaults to 0 when no
        // level is given. An explicit level is passed through unchanged, without range checking
        // here.
        var defaultLevel = algo == Brirotra.Storage.CompressionType.Gzip ? 6 : 0;
        var level = compressionLevel ?? defaultLevel;
        return new CompressionOptions(algo, level);
    }
}
