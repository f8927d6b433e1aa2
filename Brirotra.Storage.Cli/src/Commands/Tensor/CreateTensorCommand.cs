/*
 * Turns a path, a shape string, a value-type name and optional flags into a storage shape, value
 * type, compression settings and content type, then asks the storage to create an empty tensor
 * with them. ConfigureArguments builds the argument and option objects and keeps them in fields.
 * ApplyParsedArguments reads the parsed values through those fields into plain fields.
 * ExecuteCoreAsync validates those values and hands them to CreateTensorByTypeAsync, which picks
 * the element array type from the value type and the time-coded flag. ConfigureArguments must run
 * before ApplyParsedArguments, because the option fields are only assigned there.
 */
using System.CommandLine;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Create command for tensors.
/// </summary>
public class CreateTensorCommand : CommandBase
{
    /// <summary>
    /// Parsed values stay in these fields between ApplyParsedArguments and ExecuteCoreAsync.
    /// Required strings fall back to empty when the parser yields null.
    /// </summary>
    private string _path = string.Empty;
    private string _shapeStr = string.Empty;
    private string _typeStr = string.Empty;
    /// <summary>
    /// Whatever the parser yields for --mode, passed unchanged to every create call.
    /// </summary>
    private TensorStreamMode _mode;
    /// <summary>
    /// Nullable so an absent --shifted stays null. The Q-format create calls read it with !.Value,
    /// so a Q7, Q15 or Q31 run that reaches creation needs it set. ExecuteCoreAsync first passes it
    /// to ValidateQuantizationParams.
    /// </summary>
    private int? _shifted;
    /// <summary>
    /// Scale and offset are read with !.Value only in the D-format create calls, after
    /// ValidateQuantizationParams has seen them.
    /// </summary>
    private double? _scale;
    private long? _offset;
    /// <summary>
    /// Passed as is, null included, to every create call, whatever the value type.
    /// </summary>
    private double? _frequency;
    /// <summary>
    /// Raw text, mapped to a CompressionType by ParseCompressionOptions.
    /// </summary>
    private string? _compressionType;
    private int? _compressionLevel;
    private string? _contentTypeStr;
    private string? _dimNames;
    /// <summary>
    /// When true, each element type is wrapped in TimeCoded&lt;T&gt; and the created tensor uses
    /// that wrapped type.
    /// </summary>
    private bool _timeCoded;

    // Command options stored as fields
    private Argument<string> _pathArgument = null!;
    /// <summary>
    /// Each of these fields stays null until ConfigureArguments assigns it. ApplyParsedArguments
    /// uses them as keys to read parsed values.
    /// </summary>
    private Argument<string> _shapeArgument = null!;
    private Argument<string> _typeArgument = null!;
    private Option<TensorStreamMode> _modeOption = null!;
    private Option<int?> _shiftedOption = null!;
    private Option<double?> _scaleOption = null!;
    private Option<long?> _offsetOption = null!;
    private Option<double?> _frequencyOption = null!;
    private Option<string?> _compressionTypeOption = null!;
    private Option<int?> _compressionLevelOption = null!;
    private Option<string?> _contentTypeOption = null!;
    private Option<string?> _dimNamesOption = null!;
    private Option<bool> _timeCodedOption = null!;

    public override string Name => "create-tensor";
    public override string Description => "Create a new tensor";
    public override string[] Aliases => Array.Empty<string>();
    /// <summary>
    /// True because ExecuteCoreAsync creates every tensor through context.Storage.
    /// </summary>
    public override bool RequiresStorage => true;

    /// <summary>
    /// Builds one argument or option per setting, stores each in its field so ApplyParsedArguments
    /// can read it back, then registers them all on the given command.
    /// </summary>
    public override void ConfigureArguments(Command command)
    {
        // Define arguments
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path for new tensor",
            Arity = ArgumentArity.ExactlyOne
        };

        // Kept as raw text. ExecuteCoreAsync parses it into a StorageShape and also echoes the raw
        // text in the success message.
        _shapeArgument = new Argument<string>("shape")
        {
            Description = "Tensor shape (e.g., '10,20,30')",
            Arity = ArgumentArity.ExactlyOne
        };

        // Names like q15 or d8 select the quantized branches in CreateTensorByTypeAsync. Other
        // names select the plain element types.
        _typeArgument = new Argument<string>("type")
        {
            Description = "Value type (e.g., 'float32', 'q15', 'd8')",
            Arity = ArgumentArity.ExactlyOne
        };

        _modeOption = new Option<TensorStreamMode>("--mode", "-m")
        {
            Description = "Stream mode (FileBacked or InMemory)"
        };

        // Only Q-format types use this. D-format and plain types ignore it.
        _shiftedOption = new Option<int?>("--shifted")
        {
            Description = "Shift value for Q format quantization (Q7, Q15, Q31)"
        };

        // Used only with --offset by the D-format create calls.
        _scaleOption = new Option<double?>("--scale")
        {
            Description = "Scale value for D format quantization (D8, D16, D32)"
        };

        _offsetOption = new Option<long?>("--offset")
        {
            Description = "Offset value for D format quantization (D8, D16, D32)"
        };

        _frequencyOption = new Option<double?>("--frequency", "-f")
        {
            Description = "Sampling frequency in Hz (e.g., 44100 for audio, 100 for sensors)"
        };

        _compressionTypeOption = new Option<string?>("--compression", "-c")
        {
            Description = "Compression type (none, gzip, szip, lzf)"
        };

        // When this is omitted, ParseCompressionOptions picks the level from the compression type.
        // The value is not range-checked in this class.
        _compressionLevelOption = new Option<int?>("--compression-level")
        {
            Description = "Compression level (0-9 for gzip, default: 6)"
        };

        _contentTypeOption = new Option<string?>("--content-type", "-t")
        {
            Description = "Content type: Generic, Audio, Video, Image, Sensor, Text, Features, Annotations, Model (defaults to Generic)"
        };

        // The number of comma-separated names must equal the shape rank, or ExecuteCoreAsync
        // throws.
        _dimNamesOption = new Option<string?>("--dim-names")
        {
            Description = "Dimension names as comma-separated list (e.g., 'width,height,channels')"
        };

        _timeCodedOption = new Option<bool>("--timecoded")
        {
            Description = "Create TimeCoded tensor (samples with begin timestamp and duration)"
        };

        // Register options and arguments with command
        command.Add(_pathArgument);
        // Positional arguments are matched in the order they are added, so the command line takes
        // path, then shape, then type.
        command.Add(_shapeArgument);
        command.Add(_typeArgument);
        command.Add(_modeOption);
        command.Add(_shiftedOption);
        command.Add(_scaleOption);
        command.Add(_offsetOption);
        command.Add(_frequencyOption);
        command.Add(_compressionTypeOption);
        command.Add(_compressionLevelOption);
        command.Add(_contentTypeOption);
        command.Add(_dimNamesOption);
        command.Add(_timeCodedOption);
    }

    /// <summary>
    /// Copies every parsed value into the plain fields. Nullable options stay null when absent, and
    /// required arguments are turned into empty strings when null.
    /// </summary>
    public override void ApplyParsedArguments(global::System.CommandLine.ParseResult parseResult)
    {
        _path = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _shapeStr = parseResult.GetValue(_shapeArgument) ?? string.Empty;
        _typeStr = parseResult.GetValue(_typeArgument) ?? string.Empty;
        _mode = parseResult.GetValue(_modeOption);
        _shifted = parseResult.GetValue(_shiftedOption);
        _scale = parseResult.GetValue(_scaleOption);
        _offset = parseResult.GetValue(_offsetOption);
        _frequency = parseResult.GetValue(_frequencyOption);
        _compressionType = parseResult.GetValue(_compressionTypeOption);
        _compressionLevel = parseResult.GetValue(_compressionLevelOption);
        _contentTypeStr = parseResult.GetValue(_contentTypeOption);
        _dimNames = parseResult.GetValue(_dimNamesOption);
        _timeCoded = parseResult.GetValue(_timeCodedOption);
    }

    /// <summary>
    /// Runs in order: resolve the path, parse shape and type, apply dimension names, validate
    /// quantization parameters, parse compression and content type, create the tensor, then report.
    /// Every validation failure throws before any storage call, so invalid input creates nothing.
    /// </summary>
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // Parse path
        var targetPath = context.ResolvePathArgument(_path);

        // Parse shape from command-line string
        var shape = ParseShape(context, _shapeStr);

        // Parse value type from command-line string
        var valueType = ParseValueTypeAllowQuantized(context, _typeStr);

        // Parse dimension names if provided (comma-separated string)
        if (!string.IsNullOrEmpty(_dimNames))
        {
            // Split string by commas and trim whitespace
            var dimNamesList = _dimNames.Split(',').Select(n => n.Trim()).ToArray();

            // Validate count matches shape rank
            if (dimNamesList.Length != shape.Rank)
            {
                // Writes the error to the console first, so the user sees the counts before the
                // exception ends the command.
                context.Console.WriteError($"Dimension names count ({dimNamesList.Length}) must match shape rank ({shape.Rank})");
                // Split keeps empty segments, so "x,,y" counts as three names with an empty middle
                // one. Each name is trimmed after splitting.
                throw new ArgumentException("Dimension names count must match shape rank");
            }

            // Rebuild shape with dimension names
            var dimensions = new StorageDimension[shape.Rank];
            // Rebuilds the shape with each size kept and the name at the same index. For example,
            // shape "10,20,30" with names "w, h ,c" gives dimensions (10,"w"), (20,"h") and
            // (30,"c").
            for (int i = 0; i < shape.Rank; i++)
            {
                dimensions[i] = new StorageDimension(shape[i].Size, dimNamesList[i]);
            }
            shape = new StorageShape(dimensions);
        }

        // Validate quantization parameters against value type
        Utilities.QuantizationHelper.ValidateQuantizationParams(valueType, _shifted, _scale, _offset);

        // Parse compression options
        CompressionOptions? compression = ParseCompressionOptions(context, _compressionType, _compressionLevel);

        // Parse content type (defaults to Generic if not specified)
        ContentType contentType = ContentType.Generic;
        // Generic is used when the option is null or empty. A whitespace-only value still goes to
        // ParseContentType.
        if (!string.IsNullOrEmpty(_contentTypeStr))
        {
            var parsedType = Utilities.ContentTypeHelper.ParseContentType(_contentTypeStr);
            // An unparsable name prints the error and the list of valid names, then throws, so no
            // tensor is created.
            if (!parsedType.HasValue)
            {
                context.Console.WriteError($"Invalid content type '{_contentTypeStr}'.");
                context.Console.WriteLine($"Valid types: {Utilities.ContentTypeHelper.GetContentTypeNamesForDisplay()}");
                throw new ArgumentException($"Invalid content type: {_contentTypeStr}");
            }
            contentType = parsedType.Value;
        }

        // Create tensor based on type
        await CreateTensorByTypeAsync(context, targetPath, shape, valueType, _mode, compression, contentType, _timeCoded, cancellationToken);

        // Build success message
        var quantizationInfo = ImValueTypeExtensions.IsQFormat(valueType) ? $" (shifted={_shifted})" :
            ImValueTypeExtensions.IsDFormat(valueType) ? $" (scale={_scale}, offset={_offset})" :
            "";
        // The message reports the raw --shape text and the quantization fields as entered, not the
        // parsed shape.
        var timeCodedInfo = _timeCoded ? " [timecoded]" : "";

        // Reached only after creation completes without throwing.
        context.Console.WriteLine($"Created tensor: '{targetPath}' with shape [{_shapeStr}] and type {valueType}{quantizationInfo}{timeCodedInfo}");
    }

    /// <summary>
    /// Chooses the CLR element array type that matches the value type and calls the storage create
    /// method for it. Q formats pass the shift, D formats pass scale and offset, and plain types
    /// pass neither.
    /// </summary>
    private async Task CreateTensorByTypeAsync(
        CommandContext context,
        StoragePath path,
        StorageShape shape,
        ImValueType valueType,
        TensorStreamMode mode,
        CompressionOptions? compression,
        ContentType contentType,
        bool timeCoded,
        CancellationToken cancellationToken)
    {
        // Handle TimeCoded tensors first
        if (timeCoded)
        {
            // Returns right after the time-coded path, so the plain-element switches below run
            // only for non-time-coded tensors.
            await CreateTimeCodedTensorByTypeAsync(context, path, shape, valueType, mode, compression, contentType, cancellationToken);
            return;
        }

        if (ImValueTypeExtensions.IsQFormat(valueType))
        {
            // This switch has no default, so only Q7, Q15 and Q31 reach a create call here.
            switch (valueType)
            {
                case ImValueType.Q7:
                    // The empty await using body creates the tensor and disposes the returned
                    // handle at once. The command only creates the tensor and never writes to it.
                    // Q7 uses sbyte[], Q15 uses short[] and Q31 uses int[].
                    await using (await context.Storage.CreateQuantizedTensorAsync<sbyte[]>(path, shape, valueType, _shifted!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Q15:
                    await using (await context.Storage.CreateQuantizedTensorAsync<short[]>(path, shape, valueType, _shifted!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Q31:
                    await using (await context.Storage.CreateQuantizedTensorAsync<int[]>(path, shape, valueType, _shifted!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
            }
        }
        else if (ImValueTypeExtensions.IsDFormat(valueType))
        {
            // D8, D16 and D32 map to byte[], ushort[] and uint[]. This switch also has no default.
            switch (valueType)
            {
                case ImValueType.D8:
                    await using (await context.Storage.CreateQuantizedTensorAsync<byte[]>(path, shape, valueType, _scale!.Value, _offset!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.D16:
                    await using (await context.Storage.CreateQuantizedTensorAsync<ushort[]>(path, shape, valueType, _scale!.Value, _offset!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.D32:
                    await using (await context.Storage.CreateQuantizedTensorAsync<uint[]>(path, shape, valueType, _scale!.Value, _offset!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
            }
        }
        else
        {
            // Each plain type maps to the array of the matching .NET primitive. For example,
            // Float32 maps to float[] and UInt64 maps to ulong[].
            switch (valueType)
            {
                case ImValueType.Float32:
                    await using (await context.Storage.CreateTensorAsync<float[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Float64:
                    await using (await context.Storage.CreateTensorAsync<double[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int8:
                    await using (await context.Storage.CreateTensorAsync<sbyte[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int16:
                    await using (await context.Storage.CreateTensorAsync<short[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int32:
                    await using (await context.Storage.CreateTensorAsync<int[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int64:
                    await using (await context.Storage.CreateTensorAsync<long[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt8:
                    await using (await context.Storage.CreateTensorAsync<byte[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt16:
                    await using (await context.Storage.CreateTensorAsync<ushort[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt32:
                    await using (await context.Storage.CreateTensorAsync<uint[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt64:
                    await using (await context.Storage.CreateTensorAsync<ulong[]>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                // Any value type not matched above throws here instead of creating anything.
                default:
                    throw new ArgumentException($"Unsupported type: {valueType}");
            }
        }
    }

    /// <summary>
    /// Same dispatch as CreateTensorByTypeAsync, but each element array is wrapped in
    /// TimeCoded&lt;T&gt;. The quantization parameters are passed the same way.
    /// </summary>
    private async Task CreateTimeCodedTensorByTypeAsync(
        CommandContext context,
        StoragePath path,
        StorageShape shape,
        ImValueType valueType,
        TensorStreamMode mode,
        CompressionOptions? compression,
        ContentType contentType,
        CancellationToken cancellationToken)
    {
        if (ImValueTypeExtensions.IsQFormat(valueType))
        {
            switch (valueType)
            {
                case ImValueType.Q7:
                    await using (await context.Storage.CreateQuantizedTensorAsync<TimeCoded<sbyte[]>>(path, shape, valueType, _shifted!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Q15:
                    await using (await context.Storage.CreateQuantizedTensorAsync<TimeCoded<short[]>>(path, shape, valueType, _shifted!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Q31:
                    await using (await context.Storage.CreateQuantizedTensorAsync<TimeCoded<int[]>>(path, shape, valueType, _shifted!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
            }
        }
        else if (ImValueTypeExtensions.IsDFormat(valueType))
        {
            switch (valueType)
            {
                case ImValueType.D8:
                    await using (await context.Storage.CreateQuantizedTensorAsync<TimeCoded<byte[]>>(path, shape, valueType, _scale!.Value, _offset!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.D16:
                    await using (await context.Storage.CreateQuantizedTensorAsync<TimeCoded<ushort[]>>(path, shape, valueType, _scale!.Value, _offset!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.D32:
                    await using (await context.Storage.CreateQuantizedTensorAsync<TimeCoded<uint[]>>(path, shape, valueType, _scale!.Value, _offset!.Value, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
            }
        }
        else
        {
            switch (valueType)
            {
                case ImValueType.Float32:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<float[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Float64:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<double[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int8:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<sbyte[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int16:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<short[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int32:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<int[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.Int64:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<long[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt8:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<byte[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt16:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<ushort[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt32:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<uint[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                case ImValueType.UInt64:
                    await using (await context.Storage.CreateTensorAsync<TimeCoded<ulong[]>>(path, shape, valueType, _frequency, mode, compression, contentType: contentType, cancellationToken: cancellationToken)) { }
                    break;
                // The message names the time-coded case, so the failing path can be told apart
                // from the plain one.
                default:
                    throw new ArgumentException($"Unsupported type for TimeCoded tensor: {valueType}");
            }
        }
    }

    /// <summary>
    /// Maps the --compression text to a CompressionOptions value, or to null when no compression
    /// was requested.
    /// </summary>
    private CompressionOptions? ParseCompressionOptions(CommandContext context, string? compressionType, int? compressionLevel)
    {
        // Null, empty or whitespace-only input returns null, so the create calls get no
        // compression options at all. That differs from "none", which returns options with type
        // None.
        if (string.IsNullOrWhiteSpace(compressionType))
        {
            return null;
        }

        // Matching ignores case, so "GZIP" and "gzip" both select Gzip. Any other text throws with
        // the list of accepted names.
        var type = compressionType.ToLowerInvariant() switch
        {
            "none" => Brirotra.Storage.CompressionType.None,
            "gzip" => Brirotra.Storage.CompressionType.Gzip,
            "szip" => Brirotra.Storage.CompressionType.Szip,
            "lzf" => Brirotra.Storage.CompressionType.Lzf,
            _ => throw new ArgumentException($"Unknown compression type: {compressionType}. Valid values: none, gzip, szip, lzf")
        };

        // Default compression level to 6 (good balance) for Gzip, 0 for others
        var level = compressionLevel ?? (type == Brirotra.Storage.CompressionType.Gzip ? 6 : 0);

        // An explicit level is passed through unchanged. For example, "gzip" with no level gives
        // level 6, "lzf" with no level gives 0, and "szip" with level 4 keeps 4.
        return new CompressionOptions(type, level);
    }
}
