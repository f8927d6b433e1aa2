/*
 * Imports a PCM or IEEE float WAV file into a new tensor in which each element is one sample
 * frame: an array holding one value per channel. ConfigureArguments registers the arguments and
 * options, and ApplyParsedArguments copies their parsed values into fields. ExecuteCoreAsync,
 * which must run after both, reads those fields and checks the format. It then derives the shape,
 * value type, compression and content type, and passes the open reader to ImportAudioByTypeAsync.
 * That method picks the CLR element type and calls ImportAudioDataAsync, which creates the tensor
 * and appends frames decoded by ReadSampleValue. With --update-schema set, UpdateSchemaAsync then
 * rewrites the _schema blob with a track for the tensor.
 */
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Exceptions;
using Brirotra.Storage.Cli.Utilities;
using NAudio.Wave;
using System.CommandLine;
using System.Text;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Imports audio data from WAV file into a new or existing tensor.
/// </summary>
public class ImportWavCommand : CommandBase
{
    public override string Name => "import-wav";
    public override string Description => "Create tensor and import audio data from WAV file (PCM only, max 8 channels)";
    public override string[] Aliases => [];
    public override bool RequiresStorage => true;

    /// <summary>
    /// These fields carry parsed values from ApplyParsedArguments to ExecuteCoreAsync. The nullable
    /// ones stay null when an option is left out, and later steps use that null to choose defaults
    /// such as Audio content type or gzip level 6.
    /// </summary>
    private string _inputFile = string.Empty;
    private string _tensorPath = string.Empty;
    private TensorStreamMode _mode;
    private string? _quantizationType;
    private int? _shifted;
    private double? _scale;
    private long? _offset;
    private string? _compressionType;
    private int? _compressionLevel;
    private string? _contentTypeStr;
    private string? _dimNames;
    private bool _updateSchema;

    /// <summary>
    /// ConfigureArguments creates these objects, and ApplyParsedArguments later uses them as keys
    /// to read parsed values, so the null! placeholders must be replaced before any parse result is
    /// applied.
    /// </summary>
    private Argument<string> _fileArgument = null!;
    private Argument<string> _pathArgument = null!;
    private Option<TensorStreamMode> _modeOption = null!;
    private Option<string?> _quantizationTypeOption = null!;
    private Option<int?> _shiftedOption = null!;
    private Option<double?> _scaleOption = null!;
    private Option<long?> _offsetOption = null!;
    private Option<string?> _compressionTypeOption = null!;
    private Option<int?> _compressionLevelOption = null!;
    private Option<string?> _contentTypeOption = null!;
    private Option<string?> _dimNamesOption = null!;
    private Option<bool> _updateSchemaOption = null!;

    public override void ConfigureArguments(Command command)
    {
        _fileArgument = new Argument<string>("file")
        {
            Description = "Path to input WAV file",
            Arity = ArgumentArity.ExactlyOne
        };

        // With zero-or-one arity the value is null when omitted, and ExecuteCoreAsync then builds
        // the path from the input file name.
        _pathArgument = new Argument<string>("tensor")
        {
            Description = "Destination tensor path (default: current directory + filename)",
            Arity = ArgumentArity.ZeroOrOne
        };

        _modeOption = new Option<TensorStreamMode>("--mode", "-m")
        {
            Description = "Stream mode (FileBacked or InMemory)"
        };

        _quantizationTypeOption = new Option<string?>("--quantization-type", "-q")
        {
            Description = "Override quantization type (q7, q15, q31, d8, d16, d32)"
        };

        _shiftedOption = new Option<int?>("--shifted")
        {
            Description = "Shift value for Q format quantization (Q7, Q15, Q31)"
        };

        _scaleOption = new Option<double?>("--scale")
        {
            Description = "Scale value for D format quantization (D8, D16, D32)"
        };

        _offsetOption = new Option<long?>("--offset")
        {
            Description = "Offset value for D format quantization (D8, D16, D32)"
        };

        _compressionTypeOption = new Option<string?>("--compression", "-c")
        {
            Description = "Compression type (none, gzip, szip, lzf)"
        };

        _compressionLevelOption = new Option<int?>("--compression-level")
        {
            Description = "Compression level (0-9 for gzip, default: 6)"
        };

        _contentTypeOption = new Option<string?>("--content-type", "-t")
        {
            Description = "Content type: Generic, Audio, Video, Image, Sensor, Text, Features, Annotations, Model (defaults to Audio)"
        };

        _dimNamesOption = new Option<string?>("--dim-names")
        {
            Description = "Dimension names as comma-separated list (e.g., 'left,right' for stereo)"
        };

        _updateSchemaOption = new Option<bool>("--update-schema")
        {
            Description = "Add or update track definition in /_schema after import"
        };

        // Positional arguments bind in the order they are added: the WAV file first, then the
        // optional tensor path.
        command.Add(_fileArgument);
        command.Add(_pathArgument);
        command.Add(_modeOption);
        command.Add(_quantizationTypeOption);
        command.Add(_shiftedOption);
        command.Add(_scaleOption);
        command.Add(_offsetOption);
        command.Add(_compressionTypeOption);
        command.Add(_compressionLevelOption);
        command.Add(_contentTypeOption);
        command.Add(_dimNamesOption);
        command.Add(_updateSchemaOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // Null results become empty strings, so the IsNullOrEmpty checks in ExecuteCoreAsync treat
        // an omitted tensor path as absent.
        _inputFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _tensorPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        // An omitted --mode yields default(TensorStreamMode), and an omitted --update-schema
        // yields false.
        _mode = parseResult.GetValue(_modeOption);
        _quantizationType = parseResult.GetValue(_quantizationTypeOption);
        _shifted = parseResult.GetValue(_shiftedOption);
        _scale = parseResult.GetValue(_scaleOption);
        _offset = parseResult.GetValue(_offsetOption);
        _compressionType = parseResult.GetValue(_compressionTypeOption);
        _compressionLevel = parseResult.GetValue(_compressionLevelOption);
        _contentTypeStr = parseResult.GetValue(_contentTypeOption);
        _dimNames = parseResult.GetValue(_dimNamesOption);
        _updateSchema = parseResult.GetValue(_updateSchemaOption);
    }

    protected override async Task ExecuteCoreAsync(
        CommandContext context,
        CancellationToken cancellationToken)
    {
        // The input file is checked first, before any path is resolved or storage is touched.
        RequireFile(context, _inputFile);

        // If tensor path not provided, use current directory + filename
        string tensorPath;
        if (string.IsNullOrEmpty(_tensorPath))
        {
            // Only the file name, extension included, is kept and appended to the current storage
            // path, so importing song.wav creates a tensor named song.wav there.
            string filename = global::System.IO.Path.GetFileName(_inputFile);
            var currentPathWithFile = context.CurrentPath.Combine(filename);
            tensorPath = currentPathWithFile.ToString();
        }
        else
        {
            tensorPath = _tensorPath;
        }

        // Both the derived path and an explicit one go through ResolvePathArgument, so they are
        // resolved the same way.
        var targetPath = context.ResolvePathArgument(tensorPath);
        
        // Open WAV file with NAudio
        using var reader = new WaveFileReader(_inputFile);
        // The reader stays open for the rest of the method: the import reads it to its end, and
        // SampleCount is read from it afterwards for the summary line.
        var waveFormat = reader.WaveFormat;

        // Validate format
        if (waveFormat.Encoding != WaveFormatEncoding.Pcm && 
            waveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
        {
            // An unsupported encoding is reported and the method returns without throwing. The
            // dimension-name and content-type errors below throw ArgumentException instead.
            context.Console.WriteError(
                $"Error: Only PCM and IEEE Float WAV formats are supported. Got: {waveFormat.Encoding}");
            return;
        }

        // Validate max 8 channels
        if (waveFormat.Channels > 8)
        {
            // A file with more than 8 channels ends the same way, before any tensor is created.
            context.Console.WriteError(
                $"Error: Maximum 8 channels supported. Got: {waveFormat.Channels}");
            return;
        }

        // Determine frequency from WAV sample rate
        double frequency = waveFormat.SampleRate;

        // Determine shape based on channels and optional dimension names
        StorageShape shape;
        // The shape has a single dimension whose size is the channel count, so each tensor element
        // is one frame, with one value per channel.
        if (!string.IsNullOrEmpty(_dimNames))
        {
            // Parse dimension names
            var names = _dimNames.Split(',').Select(n => n.Trim()).ToArray();
            // Exactly one name is accepted because the shape has one dimension: 'ch' passes, while
            // 'left,right' splits into 2 names and throws.
            if (names.Length != 1)
            {
                context.Console.WriteError(
                    $"Dimension names count ({names.Length}) must be 1 for WAV files (channel dimension)");
                throw new ArgumentException("Dimension names count must be 1 for WAV files");
            }

            shape = new StorageShape(new StorageDimension(waveFormat.Channels, names[0]));
        }
        else
        {
            // Without --dim-names the channel dimension gets an empty name.
            shape = new StorageShape(new StorageDimension(waveFormat.Channels, ""));
        }

        // Determine target value type - infer from WAV format
        ImValueType valueType;
        
        // An explicit type replaces inference; ReadSampleValue decodes by the file's bit depth and
        // scales a PCM sample to an integer type of another width; a float type still needs a
        // float file, and a float file a float type.
        if (!string.IsNullOrEmpty(_quantizationType))
        {
            // User specified quantization type - must be a quantized type
            valueType = ParseValueTypeAllowQuantized(context, _quantizationType);
        }
        else
        {
            // Infer from WAV format
            ImValueType audioType = waveFormat.Encoding switch
            {
                WaveFormatEncoding.Pcm when waveFormat.BitsPerSample == 16 => ImValueType.Int16,
                WaveFormatEncoding.Pcm when waveFormat.BitsPerSample == 24 => ImValueType.Int32,
                WaveFormatEncoding.Pcm when waveFormat.BitsPerSample == 32 => ImValueType.Int32,
                WaveFormatEncoding.IeeeFloat when waveFormat.BitsPerSample == 64 => ImValueType.Double,
                WaveFormatEncoding.IeeeFloat => ImValueType.Float,
                _ => throw new NotSupportedException($"Unsupported WAV format: {waveFormat.BitsPerSample}-bit {waveFormat.Encoding}")
            };
            // The switch maps 16-bit PCM to Int16 and both 24- and 32-bit PCM to Int32, with
            // 24-bit values kept in their 24-bit range. It maps 64-bit float to Double and any
            // other float file to Float. 8-bit PCM has no case and throws NotSupportedException
            // unless a type was given explicitly, because only the explicit branch skips this
            // switch.
            valueType = audioType;
        }

        // Validate quantization parameters
        QuantizationHelper.ValidateQuantizationParams(valueType, _shifted, _scale, _offset);

        // Parse compression options
        var compression = ParseCompressionOptions(context, _compressionType, _compressionLevel);

        // Parse content type (defaults to Audio for audio import)
        ContentType contentType;
        // Whitespace-only input counts as omitted. A null from ParseContentType marks an unknown
        // name; the valid names are then printed before the exception is thrown.
        if (!string.IsNullOrWhiteSpace(_contentTypeStr))
        {
            var parsedType = ContentTypeHelper.ParseContentType(_contentTypeStr);
            if (parsedType == null)
            {
                context.Console.WriteError($"Invalid content type '{_contentTypeStr}'.");
                context.Console.WriteLine("Valid types: " + ContentTypeHelper.GetContentTypeNamesForDisplay());
                throw new ArgumentException($"Invalid content type: {_contentTypeStr}");
            }
            contentType = parsedType.Value;
        }
        else
        {
            // Default to Audio for WAV imports
            contentType = ContentType.Audio;
        }

        // Both lines are printed before the tensor is created; the shape shown is just the channel
        // count.
        context.Console.WriteLine($"WAV file: {waveFormat.Channels} channel(s), {waveFormat.SampleRate} Hz, {waveFormat.BitsPerSample}-bit {waveFormat.Encoding}");
        context.Console.WriteLine($"Creating tensor with shape [{waveFormat.Channels}] and type {valueType}");

        // Create tensor and import data based on target type
        await ImportAudioByTypeAsync(context, reader, targetPath, shape, valueType, frequency, _mode, compression, contentType, cancellationToken);

        // Parameters are echoed only for the matching family: shifted for Q formats, scale and
        // offset for D formats, and nothing for plain types.
        string formatInfo = valueType.IsQFormat() ? $" (shifted={_shifted})" : (valueType.IsDFormat() ? $" (scale={_scale}, offset={_offset})" : "");
        // SampleCount counts sample frames (time steps), e.g. 48000 for one second of 48 kHz stereo.
        context.Console.WriteLine($"Imported {reader.SampleCount} samples from {_inputFile}{formatInfo}");
        
        // Update schema if requested
        if (_updateSchema)
        {
            // The schema is touched only after the import has finished, with the same shape, type
            // and frequency used to create the tensor.
            await UpdateSchemaAsync(context, targetPath, shape, valueType, frequency, cancellationToken);
        }
    }

    /// <summary>
    /// Reads the existing schema blob if there is one, falling back to an empty schema when it is
    /// missing or FromJson returns null. It then adds or replaces the track named after the tensor,
    /// and deletes and recreates the blob with the resulting JSON.
    /// </summary>
    private async Task UpdateSchemaAsync(
        CommandContext context,
        StoragePath tensorPath,
        StorageShape shape,
        ImValueType valueType,
        double frequency,
        CancellationToken cancellationToken)
    {
        // Load or create schema
        var schemaPath = new StoragePath("_schema");
        // A null result means no schema entry exists yet. The same result later decides whether
        // the old blob must be deleted before writing.
        var existingEntry = await context.Storage.TryGetAsync(schemaPath, cancellationToken);
        
        Services.StorageSchema schema;
        if (existingEntry != null)
        {
            var schemaStream = await context.Storage.OpenBlobAsync(
                schemaPath,
                EntryOpenMode.Read,
                null,
                ContentType.Generic,
                cancellationToken);
            
            try
            {
                using var reader = new StreamReader(schemaStream, global::System.Text.Encoding.UTF8);
                var schemaJson = await reader.ReadToEndAsync(cancellationToken);
                schema = Services.StorageSchema.FromJson(schemaJson) ?? Services.StorageSchema.Empty;
            }
            finally
            {
                // The read stream is released before the same path is deleted and reopened for
                // writing below.
                await schemaStream.DisposeAsync();
            }
        }
        else
        {
            schema = Services.StorageSchema.Empty;
        }

        // Create track definition
        var trackId = tensorPath.Name; // Use tensor name as track ID
        // Id and Name both come from the tensor path's Name, so tensors whose Names match map to
        // the same track id. Shifted is set only for Q formats, and Scale and Offset only for D
        // formats; each is null otherwise.
        var trackDef = new Services.TrackDefinition(
            Id: trackId,
            Name: trackId,
            Shape: shape,
            Type: valueType,
            Frequency: frequency,
            Optional: false,
            Shifted: valueType.IsQFormat() ? _shifted : null,
            Scale: valueType.IsDFormat() ? _scale : null,
            Offset: valueType.IsDFormat() ? _offset : null);

        // Add or update track in schema
        var isUpdate = schema.HasTrack(trackId);
        // isUpdate is computed before WithTrack so that it reports whether the track existed
        // before this change, which picks the "Updated" or "Added" message.
        schema = schema.WithTrack(trackDef);

        // Delete existing schema if present
        if (existingEntry != null)
        {
            // The old blob is removed before the path is reopened in Create mode.
            await context.Storage.DeleteAsync(schemaPath, cancellationToken);
        }

        // Save schema as JSON blob
        var schemaStreamForWrite = await context.Storage.OpenBlobAsync(
            schemaPath,
            EntryOpenMode.Create,
            null,
            ContentType.Generic,
            cancellationToken);

        try
        {
            // The schema is written as UTF-8 JSON, the same encoding it is read with above.
            var schemaJson = schema.ToJson();
            var schemaBytes = global::System.Text.Encoding.UTF8.GetBytes(schemaJson);
            await schemaStreamForWrite.WriteAsync(schemaBytes, cancellationToken);
            
            if (isUpdate)
            {
                context.Console.WriteLine($"Updated track '{trackId}' in schema.");
            }
            else
            {
                context.Console.WriteLine($"Added track '{trackId}' to schema.");
            }
        }
        finally
        {
            await schemaStreamForWrite.DisposeAsync();
        }
    }

    /// <summary>
    /// Maps each value type to the CLR type of its stored values and calls ImportAudioDataAsync
    /// with it, so T matches what ReadSampleValue must return. Types of equal width share a T:
    /// Int16 and QInt16 both use short, and UInt8 and D8 both use byte. The valueType argument
    /// keeps them apart when the tensor is created. Any other type throws ArgumentException before
    /// a tensor exists.
    /// </summary>
    private async Task ImportAudioByTypeAsync(
        CommandContext context,
        WaveFileReader reader,
        StoragePath path,
        StorageShape shape,
        ImValueType valueType,
        double frequency,
        TensorStreamMode mode,
        CompressionOptions? compression,
        ContentType contentType,
        CancellationToken cancellationToken)
    {
        // Use a helper method to handle generic type inference
        switch (valueType)
        {
            case ImValueType.Float:
                await ImportAudioDataAsync<float>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.Double:
                await ImportAudioDataAsync<double>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.Int16:
                await ImportAudioDataAsync<short>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.Int32:
                await ImportAudioDataAsync<int>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            // Q formats use signed element types and D formats unsigned ones, so a D tensor gets
            // the width's bias that ReadSampleValue adds for unsigned T.
            case ImValueType.QInt8:
                await ImportAudioDataAsync<sbyte>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.QInt16:
                await ImportAudioDataAsync<short>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.QInt32:
                await ImportAudioDataAsync<int>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.UInt8:
            case ImValueType.D8:
                await ImportAudioDataAsync<byte>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.UInt16:
            case ImValueType.D16:
                await ImportAudioDataAsync<ushort>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            case ImValueType.UInt32:
            case ImValueType.D32:
                await ImportAudioDataAsync<uint>(context, reader, path, shape, valueType, frequency, mode, compression, contentType, cancellationToken);
                break;
            default:
                throw new ArgumentException($"Unsupported type: {valueType}");
        }
    }

    /// <summary>
    /// Creates the tensor, then reads the WAV data in frame-aligned chunks until Read returns 0.
    /// Each interleaved frame becomes a new T[channels] array, and frames are appended in batches
    /// of 10000; a batch can span chunk boundaries. Reading continues from the reader's current
    /// position.
    /// </summary>
    private async Task ImportAudioDataAsync<T>(
        CommandContext context,
        WaveFileReader reader,
        StoragePath path,
        StorageShape shape,
        ImValueType valueType,
        double frequency,
        TensorStreamMode mode,
        CompressionOptions? compression,
        ContentType contentType,
        CancellationToken cancellationToken) where T : struct
    {
        // Create tensor for multi-channel audio data
        TensorStream<T[]> tensor;
        // Q formats take the shift, and D formats take the scale and offset. These .Value reads
        // throw InvalidOperationException if the needed option was left out; ExecuteCoreAsync
        // passes the same values to ValidateQuantizationParams first.
        if (valueType.IsQFormat())
        {
            tensor = await context.Storage.CreateQuantizedTensorAsync<T[]>(
                path,
                shape,
                valueType,
                _shifted!.Value,
                frequency,
                mode: mode,
                compression: compression,
                contentType: contentType,
                cancellationToken: cancellationToken);
        }
        else if (valueType.IsDFormat())
        {
            tensor = await context.Storage.CreateQuantizedTensorAsync<T[]>(
                path,
                shape,
                valueType,
                _scale!.Value,
                _offset!.Value,
                frequency,
                mode: mode,
                compression: compression,
                contentType: contentType,
                cancellationToken: cancellationToken);
        }
        else
        {
            tensor = await context.Storage.CreateTensorAsync<T[]>(
                path,
                shape,
                valueType,
                frequency,
                mode: mode,
                compression: compression,
                contentType: contentType,
                cancellationToken: cancellationToken);
        }

        // await using disposes the tensor when the method ends, after the last batch is appended,
        // or when an exception leaves it.
        await using var _ = tensor;

        // Read all samples and group by time step (interleaved channels)
        var waveFormat = reader.WaveFormat;
        var channels = waveFormat.Channels;
        // Bytes per sample is the bit depth divided by 8, e.g. 3 for 24-bit. Together with the
        // channel count it gives each sample's byte offset in the buffer.
        var bytesPerSample = waveFormat.BitsPerSample / 8;
        
        // Read data in chunks
        // AverageBytesPerSecond can be 0 for compressed formats, so ensure minimum buffer size
        int minBufferSize = 1024 * 1024; // 1MB minimum
        // One second of audio per read, never below 1 MB, cut down to whole blocks (frames), which
        // the reader demands; e.g. 48 kHz 16-bit stereo is 192000, so 1048576 is used, and 24-bit
        // stereo (blocks of 6) gets 1048572.
        int bufferSize = Math.Max(waveFormat.AverageBytesPerSecond, minBufferSize);
        bufferSize -= bufferSize % waveFormat.BlockAlign;
        byte[] buffer = new byte[bufferSize];
        
        // Collect samples in batches for efficient appending
        var sampleBatch = new List<T[]>(10000);
        
        while (true)
        {
            // A return of 0 ends the loop; every other read goes through the frame loop below.
            int bytesRead = reader.Read(buffer, 0, buffer.Length);
            if (bytesRead == 0)
                break;

            // This counts the whole frames in the chunk. For 16-bit stereo, a full 1048576-byte
            // read gives 1048576 / 2 / 2 = 262144 frames. That fills 26 batches of 10000 and
            // carries 2144 frames into the next chunk's batch.
            int samplesRead = bytesRead / bytesPerSample / channels;
            
            // Process samples (interleaved: ch0_sample0, ch1_sample0, ..., ch0_sample1, ch1_sample1, ...)
            for (int sampleIdx = 0; sampleIdx < samplesRead; sampleIdx++)
            {
                // Each frame gets its own array because the list holds references and is cleared
                // and refilled after every append.
                var sample = new T[channels];
                
                for (int ch = 0; ch < channels; ch++)
                {
                    // Channel ch of frame i starts at (i * channels + ch) * bytesPerSample. For
                    // 24-bit stereo, frame 2, channel 1 starts at (2 * 2 + 1) * 3 = 15.
                    int offset = (sampleIdx * channels + ch) * bytesPerSample;
                    T value = ReadSampleValue<T>(buffer, offset, waveFormat);
                    sample[ch] = value;
                }
                
                sampleBatch.Add(sample);
                
                // Append in batches of 10k to reduce method call overhead
                if (sampleBatch.Count >= 10000)
                {
                    // Use AppendManyAsync with IAsyncEnumerable for all tensors
                    await tensor.AppendManyAsync(sampleBatch.ToAsyncEnumerable(), cancellationToken: cancellationToken);
                    
                    // The list is reused after each append; arrays already handed over are not
                    // written again.
                    sampleBatch.Clear();
                }
            }
        }
        
        // Append any remaining samples
        if (sampleBatch.Count > 0)
        {
            // Use AppendManyAsync with IAsyncEnumerable for all tensors
            await tensor.AppendManyAsync(sampleBatch.ToAsyncEnumerable(), cancellationToken: cancellationToken);
        }
    }

    /// <summary>
    /// Decodes one little-endian sample at offset and boxes it into T. A PCM sample asked for as an
    /// integer type of another width is scaled to that type's range as a file of its depth holds
    /// it, e.g. 16-bit 256 becomes 1 as sbyte and 16777216 as int, and unsigned types take the bias
    /// of their width (24-bit as int or uint keeps its value). Any other T that does not match the
    /// decoded type throws InvalidCastException.
    /// </summary>
    private T ReadSampleValue<T>(byte[] buffer, int offset, WaveFormat format) where T : struct
    {
        // Float samples are returned without conversion, so T must be double for 64-bit files and
        // float for the rest.
        if (format.Encoding == WaveFormatEncoding.IeeeFloat)
        {
            if (format.BitsPerSample == 64)
                return (T)(object)BitConverter.ToDouble(buffer, offset);
            float value = BitConverter.ToSingle(buffer, offset);
            return (T)(object)value;
        }
        
        // PCM
        if (format.BitsPerSample == 8)
        {
            // 8-bit PCM is stored unsigned; the bias 128 maps it onto the signed range.
            byte value = buffer[offset];
            if (typeof(T) == typeof(sbyte))
            {
                // The bias moves 0 to -128 and 255 to 127.
                return (T)(object)(sbyte)(value - 128);
            }
            // Wider signed types shift the centred value to the top of the type: 8-bit 0 becomes
            // -32768 as short, and 255 becomes 32512.
            if (typeof(T) == typeof(short))
                return (T)(object)(short)((value - 128) << 8);
            // Unsigned types shift the raw byte, which is still biased, so the silence level 128
            // becomes 32768 as ushort.
            if (typeof(T) == typeof(ushort))
                return (T)(object)(ushort)(value << 8);
            if (typeof(T) == typeof(int))
                return (T)(object)((value - 128) << 24);
            if (typeof(T) == typeof(uint))
                return (T)(object)((uint)value << 24);
            // byte receives the raw, still biased byte.
            return (T)(object)value;
        }
        if (format.BitsPerSample == 16)
        {
            // The two bytes are read as a signed little-endian value, and the branches below
            // rescale it.
            short value = BitConverter.ToInt16(buffer, offset);
            // For unsigned types, convert to unsigned range
            if (typeof(T) == typeof(ushort))
            {
                // Adding 32768 maps -32768..32767 onto 0..65535.
                return (T)(object)(ushort)(value + 32768);
            }
            // Right shifts on int are arithmetic, so narrowing keeps the sign and rounds toward
            // negative infinity: 256 becomes 1 as sbyte, and -1 stays -1.
            if (typeof(T) == typeof(sbyte))
                return (T)(object)(sbyte)(value >> 8);
            if (typeof(T) == typeof(byte))
                return (T)(object)(byte)((value >> 8) + 128);
            if (typeof(T) == typeof(int))
                return (T)(object)(value << 16);
            // The sum is computed in long and then cast: -32768 << 16 is -2147483648, and adding
            // 2147483648 gives 0, while 32767 gives 4294901760.
            if (typeof(T) == typeof(uint))
                return (T)(object)(uint)((value << 16) + 2147483648L);
            return (T)(object)value;
        }
        if (format.BitsPerSample == 24)
        {
            // 24-bit PCM - read as 3 bytes
            byte b0 = buffer[offset];
            byte b1 = buffer[offset + 1];
            byte b2 = buffer[offset + 2];
            // The three bytes fill the top 24 bits of an int, and the arithmetic shift right by 8
            // copies the sign bit down. With b0..b2 = 0, 0, 128 the result is -8388608, and with
            // 255, 255, 127 it is 8388607.
            int value = (b2 << 24 | b1 << 16 | b0 << 8) >> 8; // Sign extend
            if (typeof(T) == typeof(uint))
            {
                // Adding 8388608 gives 0..16777215, the unsigned 24-bit range, not the full uint
                // range.
                return (T)(object)(uint)(value + 8388608);
            }
            if (typeof(T) == typeof(sbyte))
                return (T)(object)(sbyte)(value >> 16);
            if (typeof(T) == typeof(byte))
                return (T)(object)(byte)((value >> 16) + 128);
            if (typeof(T) == typeof(short))
                return (T)(object)(short)(value >> 8);
            if (typeof(T) == typeof(ushort))
                return (T)(object)(ushort)((value >> 8) + 32768);
            // int receives the value in its 24-bit range, so the Int32 tensor inferred for 24-bit
            // files holds -8388608..8388607 rather than values scaled to 32 bits.
            return (T)(object)value;
        }
        if (format.BitsPerSample == 32)
        {
            int value = BitConverter.ToInt32(buffer, offset);
            if (typeof(T) == typeof(uint))
            {
                // As with 16-bit, the bias is added in long: int.MinValue becomes 0 and
                // int.MaxValue becomes 4294967295.
                return (T)(object)(uint)(value + 2147483648L);
            }
            if (typeof(T) == typeof(sbyte))
                return (T)(object)(sbyte)(value >> 24);
            if (typeof(T) == typeof(byte))
                return (T)(object)(byte)((value >> 24) + 128);
            // Narrowing keeps the top bits: value >> 16 for 16-bit types and value >> 24 for 8-bit
            // ones.
            if (typeof(T) == typeof(short))
                return (T)(object)(short)(value >> 16);
            if (typeof(T) == typeof(ushort))
                return (T)(object)(ushort)((value >> 16) + 32768);
            return (T)(object)value;
        }
        
        // This is reached only when an explicit type skipped the format switch in
        // ExecuteCoreAsync, which rejects other PCM depths itself. It then throws on the first
        // sample, after the tensor has been created.
        throw new NotSupportedException($"Unsupported bit depth: {format.BitsPerSample}");
    }

    /// <summary>
    /// A missing or whitespace-only option yields null, meaning no compression options are passed
    /// to tensor creation. Names match case-insensitively, and an unknown name throws
    /// ArgumentException.
    /// </summary>
    private CompressionOptions? ParseCompressionOptions(CommandContext context, string? compressionType, int? compressionLevel)
    {
        if (string.IsNullOrWhiteSpace(compressionType))
        {
            return null; // Uncompressed
        }

        CompressionType type = compressionType.ToLowerInvariant() switch
        {
            "none" => CompressionType.None,
            "gzip" => CompressionType.GZip,
            "szip" => CompressionType.SZip,
            "lzf" => CompressionType.Lzf,
            _ => throw new ArgumentException($"Unknown compression type: {compressionType}. Valid values: none, gzip, szip, lzf")
        };

        // An omitted level defaults to 6 for gzip and 0 for the others. A given level is passed on
        // as is, e.g. lzf with level 9 keeps 9.
        int level = compressionLevel ?? (type == CompressionType.GZip ? 6 : 0);

        return new CompressionOptions(type, level);
    }
}
