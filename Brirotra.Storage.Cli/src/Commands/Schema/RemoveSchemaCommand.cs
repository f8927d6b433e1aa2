/*
 * Removes one track definition from the JSON schema blob stored at "_schema" and writes the
 * reduced schema back. ConfigureArguments registers the track-id argument and the --force flag.
 * ApplyParsedArguments copies their parsed values into fields, which ExecuteCoreAsync later reads,
 * so parsing must happen before execution. Execution loads the schema and stops with an error if
 * it is missing, unparsable or lacks the track. It then counts top-level sessions holding data
 * under that track ID, asks for confirmation when allowed, and replaces the schema blob. Session
 * data is only counted and reported, never removed.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Services;

namespace Brirotra.Storage.Cli.Commands.Schema;

/// <summary>
/// Command to remove a track from the schema.
/// </summary>
public class RemoveSchemaCommand : CommandBase
{
    /// <summary>
    /// Filled by ApplyParsedArguments; an absent argument value becomes an empty string rather than
    /// null.
    /// </summary>
    private string _trackId = string.Empty;
    /// <summary>
    /// True only when --force was given; it skips the confirmation prompt.
    /// </summary>
    private bool _force;

    // Arguments
    private Argument<string> _trackIdArg = null!;

    // Options
    private Option<bool> _forceOption = null!;

    /// <inheritdoc/>
    public override string Name => "schema-rm";

    /// <inheritdoc/>
    public override string Description => "Remove a track from the schema";

    /// <inheritdoc/>
    public override string[] Aliases => ["schema-remove"];

    /// <inheritdoc/>
    public override bool RequiresStorage => true;

    /// <inheritdoc/>
    public override void ConfigureArguments(Command command)
    {
        // Arguments
        _trackIdArg = new Argument<string>("track-id")
        {
            Description = "Track ID to remove"
        };

        // Options
        _forceOption = new Option<bool>("--force", "-f")
        {
            Description = "Remove without confirmation",
            Arity = ArgumentArity.Zero,
        };

        command.Add(_trackIdArg);
        command.Add(_forceOption);
    }

    /// <inheritdoc/>
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _trackId = parseResult.GetValue(_trackIdArg) ?? string.Empty;
        _force = parseResult.GetValue(_forceOption);
    }

    /// <inheritdoc/>
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var schemaPath = new StoragePath("_schema");

        // Existence is checked first so that a missing schema is reported as an error rather than
        // by trying to open a blob that is not there.
        var existingEntry = await context.Storage.TryGetAsync(schemaPath, cancellationToken);
        if (existingEntry is null)
        {
            context.Console.WriteError("No schema defined.");
            return;
        }

        // Read existing schema
        await using var readStream = await context.Storage.OpenBlobAsync(
            schemaPath,
            EntryOpenMode.Read,
            cancellationToken: cancellationToken);
        using var reader = new StreamReader(readStream, global::System.Text.Encoding.UTF8);
        var json = await reader.ReadToEndAsync(cancellationToken);
        // FromJson yields null for content it cannot parse, and the command then ends without
        // changing anything in storage.
        var schema = StorageSchema.FromJson(json);
        if (schema is null)
        {
            context.Console.WriteError("Schema contains invalid JSON.");
            return;
        }

        // Check if track exists
        var track = schema.GetTrack(_trackId);
        if (track is null)
        {
            context.Console.WriteError($"Track '{_trackId}' not found in schema.");
            context.Console.WriteLine();
            context.Console.WriteLine("Available tracks:");
            // Listing the IDs in sorted order gives the user a stable list from which to pick a
            // valid track-id.
            foreach (var id in schema.TrackIds.OrderBy(x => x))
            {
                context.Console.WriteLine($"  {id}");
            }
            return;
        }

        // Check for existing data in sessions
        var sessions = (await context.Storage.ListAsync(StoragePath.Root, recursive: false, cancellationToken: cancellationToken))
            .Where(e => e.Type == EntryType.Directory && !e.Path.ToString().StartsWith("/_"))
            .ToList();

        // Sessions are the root's immediate directories whose path text does not start with "/_".
        // Each is probed for a child named after the track ID, so three of five sessions
        // containing it give a count of 3 and a warning.
        int sessionsWithTrack = 0;
        foreach (var sessionEntry in sessions)
        {
            var trackPath = sessionEntry.Path.Combine(_trackId);
            var trackEntry = await context.Storage.TryGetAsync(trackPath, cancellationToken);
            if (trackEntry is not null)
            {
                sessionsWithTrack++;
            }
        }

        // Show track info
        context.Console.WriteLine($"Track '{_trackId}' ({track.Name}):");
        context.Console.WriteLine($"  Shape:      {track.Shape.ToDetailedString()}");
        context.Console.WriteLine($"  Type:       {track.Type}");
        context.Console.WriteLine($"  Frequency:  {track.Frequency} Hz");
        context.Console.WriteLine();

        // The warning is informational only: the tensor data under each session stays in place
        // after the track leaves the schema.
        if (sessionsWithTrack > 0)
        {
            context.Console.WriteWarning($"Warning: {sessionsWithTrack} session(s) have data for this track.");
            context.Console.WriteLine("Removing the track from the schema does NOT delete the tensor data.");
            context.Console.WriteLine();
        }

        // Confirm
        if (!_force && context.IsInteractive)
        {
            // The prompt appears only when --force is absent and the context is interactive. A
            // non-interactive run without --force goes ahead with the removal without asking.
            var confirmed = await ConfirmAsync(context, "Remove this track from schema?");
            if (!confirmed)
            {
                context.Console.WriteLine("Cancelled.");
                return;
            }
        }

        // Remove track
        schema = schema.WithoutTrack(_trackId);

        // Write updated schema
        await context.Storage.DeleteAsync(schemaPath, cancellationToken);

        // The stored schema is replaced in two steps: the old blob is deleted just above, and a
        // new blob is created here and filled with the re-serialized JSON as UTF-8 bytes.
        await using var writeStream = await context.Storage.OpenBlobAsync(
            schemaPath,
            EntryOpenMode.Create,
            cancellationToken: cancellationToken);

        var newContent = schema.ToJson();
        var bytes = global::System.Text.Encoding.UTF8.GetBytes(newContent);
        await writeStream.WriteAsync(bytes, cancellationToken);

        context.Console.WriteLine($"Removed track '{_trackId}' from schema.");
        // The count is taken from the schema after removal, so removing the only track reports 0.
        context.Console.WriteLine($"Schema now has {schema.Tracks.Count} track(s).");
    }
}
