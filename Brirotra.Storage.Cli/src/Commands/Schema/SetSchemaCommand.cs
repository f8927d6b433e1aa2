/*
 * Adds a track definition to the schema blob at "_schema", or overwrites an existing one with the
 * same ID, by merging the given options with the stored values. ApplyParsedArguments copies the
 * parsed values into nullable fields, where null means "not given", and ExecuteCoreAsync must run
 * after that. Execution reads the schema, treating a missing or unparsable one as empty. It
 * resolves each property from its option, else from the existing track, else from a default, then
 * builds a TrackDefinition. It replaces the stored blob with the new JSON and prints the resulting
 * definition.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Services;

namespace Brirotra.Storage.Cli.Commands.Schema;

/// <summary>
/// Command to add or update a track in the schema.
/// </summary>
public class SetSchemaCommand : CommandBase
{
    private string _trackId = string.Empty;
    /// <summary>
    /// Each nullable field stays null when its option is absent, which lets an update keep the
    /// existing track's value for that property instead of overwriting it.
    /// </summary>
    private string? _name;
    private string? _shape;
    private string? _type;
    private double? _frequency;
    private bool? _timeCoded;
    private int? _shift;
    private double? _scale;
    private double? _offset;

    // Arguments
    private Argument<string> _trackIdArg = null!;

    // Options
    private Option<string?> _nameOption = null!;
    private Option<string?> _shapeOption = null!;
    private Option<string?> _typeOption = null!;
    private Option<double?> _frequencyOption = null!;
    /// <summary>
    /// Nullable bool so that an omitted --time-coded can be told apart from an explicit false and
    /// can fall back to the stored value.
    /// </summary>
    private Option<bool?> _timeCodedOption = null!;
    private Option<int?> _shiftOption = null!;
    private Option<double?> _scaleOption = null!;
    private Option<double?> _offsetOption = null!;

    /// <inheritdoc/>
    public override string Name => "schema-set";

    /// <inheritdoc/>
    public override string Description => "Add or update a track in the schema";

    /// <inheritdoc/>
    public override string[] Aliases => [];

    /// <inheritdoc/>
    public override bool RequiresStorage => true;

    /// <inheritdoc/>
    public override void ConfigureArguments(Command command)
    {
        // Arguments
        _trackIdArg = new Argument<string>("track-id")
        {
            Description = "Track ID (used as key in schema)"
        };

        // Options
        _nameOption = new Option<string?>("--name", "-n")
        {
            Description = "Track name (defaults to track ID)"
        };

        _shapeOption = new Option<string?>("--shape", "-s")
        {
            Description = "Shape specification: '3' (size only), '40:features' (with axis name), '3:classes[a,b,c]' (with labels)"
        };

        _typeOption = new Option<string?>("--type", "-t")
        {
            Description = "Data type (float32, float64, int8, int16, int32, int64, uint8, uint16, uint32, uint64, q7, q15, q31, d8, d16, d32)"
        };

        _frequencyOption = new Option<double?>("--frequency", "-f")
        {
            Description = "Sample frequency in Hz"
        };

        _timeCodedOption = new Option<bool?>("--time-coded", "-T")
        {
            Description = "Whether the track is time-coded"
        };

        _shiftOption = new Option<int?>("--shift")
        {
            Description = "Shift value for Q-format types (Q7, Q15, Q31)"
        };

        _scaleOption = new Option<double?>("--scale")
        {
            Description = "Scale value for D-format types (D8, D16, D32)"
        };

        _offsetOption = new Option<double?>("--offset")
        {
            Description = "Offset value for D-format types (D8, D16, D32)"
        };

        command.Add(_trackIdArg);
        command.Add(_nameOption);
        command.Add(_shapeOption);
        command.Add(_typeOption);
        command.Add(_frequencyOption);
        command.Add(_timeCodedOption);
        command.Add(_shiftOption);
        command.Add(_scaleOption);
        command.Add(_offsetOption);
    }

    /// <inheritdoc/>
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _trackId = parseResult.GetValue(_trackIdArg) ?? string.Empty;
        _name = parseResult.GetValue(_nameOption);
        _shape = parseResult.GetValue(_shapeOption);
        _type = parseResult.GetValue(_typeOption);
        _frequency = parseResult.GetValue(_frequencyOption);
        _timeCoded = parseResult.GetValue(_timeCodedOption);
        _shift = parseResult.GetValue(_shiftOption);
        _scale = parseResult.GetValue(_scaleOption);
        _offset = parseResult.GetValue(_offsetOption);
    }

    /// <inheritdoc/>
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var schemaPath = new StoragePath("_schema");

        // Get or create schema
        StorageSchema schema;
        var existingEntry = await context.Storage.TryGetAsync(schemaPath, cancellationToken);
        if (existingEntry is not null)
        {
            await using var readStream = await context.Storage.OpenBlobAsync(
                schemaPath,
                EntryOpenMode.Read,
                cancellationToken: cancellationToken);
            using var reader = new StreamReader(readStream, global::System.Text.Encoding.UTF8);
            var json = await reader.ReadToEndAsync(cancellationToken);
            // Content that FromJson cannot parse is replaced by an empty schema. Writing back then
            // stores only the track being set, and earlier tracks are not carried over.
            schema = StorageSchema.FromJson(json) ?? StorageSchema.Empty;
        }
        else
        {
            schema = StorageSchema.Empty;
        }

        // Check if this is updating an existing track
        var existingTrack = schema.GetTrack(_trackId);
        // Recorded before the schema is changed, so the final message can say Added or Updated.
        var isUpdate = existingTrack is not null;

        // Parse shape - required for new tracks, optional for updates
        StorageShape shape;
        // Shape resolution has three cases: an explicit --shape is parsed, an update without it
        // keeps the stored shape, and a new track without it stops the command before anything is
        // written.
        if (!string.IsNullOrEmpty(_shape))
        {
            shape = ParseShape(context, _shape);
        }
        else if (existingTrack is not null)
        {
            shape = existingTrack.Shape;
        }
        else
        {
            context.Console.WriteError("--shape is required for new tracks.");
            return;
        }

        // Parse type - use existing or default to float32
        ImValueType type;
        // Type resolution follows the same order but never fails: a new track without --type
        // becomes Float32.
        if (!string.IsNullOrEmpty(_type))
        {
            type = ParseValueTypeAllowQuantized(context, _type);
        }
        else if (existingTrack is not null)
        {
            type = existingTrack.Type;
        }
        else
        {
            type = ImValueType.Float32;
        }

        // For quantized types, resolve Q-format or D-format parameters (from options or existing track)
        int? shift = _shift ?? existingTrack?.Shifted;
        double? scale = _scale ?? existingTrack?.Scale;
        double? offset = _offset ?? existingTrack?.Offset;

        // Validate quantized type requirements
        if (type.IsQFormat() && !shift.HasValue)
        {
            // These checks only print notes; a missing shift, scale or offset does not stop the
            // track from being written.
            context.Console.WriteWarning($"Note: Q-format type {type} typically requires --shift parameter.");
        }
        // Shift applies only to Q-format types, and scale and offset only to D-format types. The
        // definition below sets the other family's parameters to null, so changing a Q15 track to
        // float32 drops its stored shift.
        if (type.IsDFormat())
        {
            if (!scale.HasValue || !offset.HasValue)
            {
                context.Console.WriteWarning($"Note: D-format type {type} typically requires --scale and --offset parameters.");
            }
        }

        // Create track definition
        var trackDef = new TrackDefinition(
            Id: _trackId,
            Name: _name ?? existingTrack?.Name ?? _trackId,
            Shape: shape,
            Type: type,
            Frequency: _frequency ?? existingTrack?.Frequency ?? 0,
            IsTimeCoded: _timeCoded ?? existingTrack?.IsTimeCoded ?? false,
            Shifted: type.IsQFormat() ? shift : null,
            Scale: type.IsDFormat() ? scale : null,
            Offset: type.IsDFormat() ? offset : null);

        // Update schema
        schema = schema.WithTrack(trackDef);

        // Write schema
        if (existingEntry is not null)
        {
            // Only a previously stored schema is deleted before the new blob is created; on first
            // use there is nothing to delete.
            await context.Storage.DeleteAsync(schemaPath, cancellationToken);
        }

        // The record written here carries the merged values. A new track "accel" given only
        // --shape is stored with Name "accel", Frequency 0 and IsTimeCoded false.
        await using var writeStream = await context.Storage.OpenBlobAsync(
            schemaPath,
            EntryOpenMode.Create,
            cancellationToken: cancellationToken);

        // Encoded as UTF-8 bytes, matching the UTF-8 decoding used when the schema is read back.
        var newContent = schema.ToJson();
        var bytes = global::System.Text.Encoding.UTF8.GetBytes(newContent);
        await writeStream.WriteAsync(bytes, cancellationToken);

        if (isUpdate)
        {
            context.Console.WriteLine($"Updated track '{_trackId}'.");
        }
        else
        {
            context.Console.WriteLine($"Added track '{_trackId}'.");
        }

        context.Console.WriteLine();
        context.Console.WriteLine($"  Name:       {trackDef.Name}");
        context.Console.WriteLine($"  Shape:      {trackDef.Shape.ToDetailedString()}");
        context.Console.WriteLine($"  Type:       {trackDef.Type}");
        context.Console.WriteLine($"  Frequency:  {trackDef.Frequency} Hz");
        context.Console.WriteLine($"  Time-coded: {trackDef.IsTimeCoded}");
        // Optional parameters are printed only when set, so a float32 track shows none of these
        // three lines.
        if (trackDef.Shifted.HasValue)
        {
            context.Console.WriteLine($"  Shifted:      {trackDef.Shifted}");
        }
        if (trackDef.Scale.HasValue)
        {
            context.Console.WriteLine($"  Scale:      {trackDef.Scale}");
        }
        if (trackDef.Offset.HasValue)
        {
            context.Console.WriteLine($"  Offset:     {trackDef.Offset}");
        }
    }
}
