/*
 * Prints the schema blob stored at "_schema". When it is missing, it shows a hint about
 * schema-init and schema-set; when its JSON cannot be parsed, it shows an error. Otherwise it
 * prints the version and track count, followed by the schema JSON or, with --compact, an aligned
 * table built by DisplayCompactTable. ApplyParsedArguments must store the flag before
 * ExecuteCoreAsync reads it.
 */
using System.CommandLine;
using System.Text;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Services;

namespace Brirotra.Storage.Cli.Commands.Schema;

/// <summary>
/// Command to display the schema.
/// </summary>
public class ShowSchemaCommand : CommandBase
{
    /// <summary>
    /// True only when --compact was given; it switches the output from the full JSON to the table.
    /// </summary>
    private bool _compact;

    // Options
    private Option<bool> _compactOption = null!;

    /// <inheritdoc/>
    public override string Name => "schema";

    /// <inheritdoc/>
    public override string Description => "Show track schema stored in the HDF5 file";

    /// <inheritdoc/>
    public override string[] Aliases => ["schema-show"];

    /// <inheritdoc/>
    public override bool RequiresStorage => true;

    /// <inheritdoc/>
    public override void ConfigureArguments(Command command)
    {
        // Options
        _compactOption = new Option<bool>("--compact", "-c")
        {
            Description = "Show compact output (no indentation)",
            Arity = ArgumentArity.Zero,
        };

        command.Add(_compactOption);
    }

    /// <inheritdoc/>
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _compact = parseResult.GetValue(_compactOption);
    }

    /// <inheritdoc/>
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var schemaPath = new StoragePath("_schema");

        var entry = await context.Storage.TryGetAsync(schemaPath, cancellationToken);
        // A missing schema is a normal state here, so it is written as plain output with guidance
        // rather than as an error.
        if (entry is null)
        {
            context.Console.WriteLine("No schema defined.");
            context.Console.WriteLine();
            context.Console.WriteLine("Use 'schema-init' to create a schema from existing session data,");
            context.Console.WriteLine("or 'schema-set' to manually define tracks.");
            return;
        }

        await using var readStream = await context.Storage.OpenBlobAsync(
            schemaPath,
            EntryOpenMode.Read,
            cancellationToken: cancellationToken);

        using var reader = new StreamReader(readStream, Encoding.UTF8);
        var json = await reader.ReadToEndAsync(cancellationToken);

        var schema = StorageSchema.FromJson(json);
        if (schema is null)
        {
            context.Console.WriteError("Schema exists but contains invalid JSON.");
            return;
        }

        context.Console.WriteLine($"Schema version: {schema.Version}");
        context.Console.WriteLine($"Tracks: {schema.Tracks.Count}");
        context.Console.WriteLine();

        // Returning here also keeps DisplayCompactTable from running on an empty track list, where
        // its LINQ Max calls would throw.
        if (schema.Tracks.Count == 0)
        {
            context.Console.WriteLine("(no tracks defined)");
            return;
        }

        if (_compact)
        {
            DisplayCompactTable(context, schema);
        }
        else
        {
            context.Console.WriteLine(schema.ToJson());
        }
    }

    /// <summary>
    /// Each column is as wide as its longest value or its header, whichever is longer. For IDs "a"
    /// and "accel" the ID column is 5 wide, and "ID" is padded to match. Rows are sorted by ID.
    /// Frequency shows at most one decimal, e.g. 12.5 as "12.5 Hz" and 100 as "100 Hz", or "-" when
    /// not above zero. It is padded to the fixed 8-character Freq column.
    /// </summary>
    private void DisplayCompactTable(CommandContext context, StorageSchema schema)
    {
        var maxIdLen = Math.Max(2, schema.Tracks.Max(t => t.Id.Length));
        var maxNameLen = Math.Max(4, schema.Tracks.Max(t => t.Name.Length));
        var maxShapeLen = Math.Max(5, schema.Tracks.Max(t => t.Shape.ToDetailedString().Length));
        var maxTypeLen = Math.Max(4, schema.Tracks.Max(t => t.Type.ToString().Length));

        context.Console.WriteLine($"{"ID".PadRight(maxIdLen)} │ {"Name".PadRight(maxNameLen)} │ {"Shape".PadRight(maxShapeLen)} │ {"Type".PadRight(maxTypeLen)} │ Freq     │ TC");
        // The separator repeats each computed width, so its ┼ junctions line up with the │ borders
        // of the header and rows.
        context.Console.WriteLine($"{new string('─', maxIdLen)}─┼─{new string('─', maxNameLen)}─┼─{new string('─', maxShapeLen)}─┼─{new string('─', maxTypeLen)}─┼──────────┼────");

        foreach (var track in schema.Tracks.OrderBy(t => t.Id))
        {
            var freq = track.Frequency > 0 ? $"{track.Frequency:0.#} Hz" : "-";
            var tc = track.IsTimeCoded ? "Yes" : "No";

            context.Console.WriteLine($"{track.Id.PadRight(maxIdLen)} │ {track.Name.PadRight(maxNameLen)} │ {track.Shape.ToDetailedString().PadRight(maxShapeLen)} │ {track.Type.ToString().PadRight(maxTypeLen)} │ {freq.PadRight(8)} │ {tc}");
        }
    }
}
