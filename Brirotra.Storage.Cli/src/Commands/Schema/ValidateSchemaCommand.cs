/*
 * Implements the "validate-schema" command. It reads the schema JSON from the _schema blob and
 * lists the directories directly under the given path, skipping names that start with '_'. Each
 * session is checked against every track of the schema through Check. Problems from all sessions
 * are gathered first, then printed together, and any problem fails the command with an exception.
 */
using System.CommandLine;
using System.Text;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Services;

namespace Brirotra.Storage.Cli.Commands.Schema;

/// <summary>
/// Checks every session directory (a child of the path whose name does not start with '_')
/// against the schema in /_schema: each track must be a tensor of the schema's shape sizes,
/// type, time coding and frequency; a missing track is a problem unless the track is optional.
/// </summary>
public class ValidateSchemaCommand : CommandBase
{
    private string _path = string.Empty;
    private Argument<string> _pathArgument = null!;

    public override string Name => "validate-schema";
    public override string Description => "Check the sessions against the storage schema";
    public override string[] Aliases => new[] { "schema-validate" };
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Directory holding the sessions (default: /)",
            Arity = ArgumentArity.ZeroOrOne
        };
        command.Add(_pathArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _path = parseResult.GetValue(_pathArgument) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var schemaPath = new StoragePath("_schema");
        // A null from TryGetAsync means there is no schema entry, which stops the command before
        // anything is read.
        if (await context.Storage!.TryGetAsync(schemaPath, cancellationToken) == null)
        {
            throw new InvalidOperationException("No schema defined. Use 'schema-init' or 'schema-set' first.");
        }

        StorageSchema schema;
        // The blob is read completely inside this block, so it is closed before the sessions are
        // listed.
        await using (var readStream = await context.Storage.OpenBlobAsync(schemaPath, EntryOpenMode.Read, cancellationToken: cancellationToken))
        {
            using var reader = new StreamReader(readStream, Encoding.UTF8);
            // A null parse result falls back to the empty schema; with no tracks, every session
            // passes.
            schema = StorageSchema.FromJson(await reader.ReadToEndAsync(cancellationToken)) ?? StorageSchema.Empty;
        }

        var basePath = context.ResolvePathArgument(_path);
        // Only directories count as sessions, and the '_' filter also keeps the _schema entry and
        // other reserved names out.
        var sessions = (await context.Storage.ListAsync(basePath, false, false, cancellationToken))
            .Where(e => e.Type == EntryType.Directory && !e.Name.StartsWith("_"))
            .ToList();

        var problems = new List<string>();
        foreach (var session in sessions)
        {
            foreach (var track in schema.Tracks)
            {
                // Each track is looked up as a child named by its Id inside the session directory;
                // a null entry means the track is absent.
                var entry = await context.Storage.TryGetAsync(session.Path.Combine(track.Id), cancellationToken);
                var problem = Check(track, entry);
                if (problem != null)
                {
                    problems.Add($"{session.Path}/{track.Id}: {problem}");
                }
            }
        }

        // All problems are printed before the failure, so one run shows every mismatch and not
        // just the first.
        foreach (var problem in problems)
        {
            context.Console.WriteError(problem);
        }

        if (problems.Count > 0)
        {
            // The message counts problems and all listed sessions, for example "2 problem(s) in 5
            // session(s)".
            throw new InvalidDataException($"Schema validation failed: {problems.Count} problem(s) in {sessions.Count} session(s)");
        }

        context.Console.WriteSuccess($"{sessions.Count} session(s) match the schema ({schema.Tracks.Count} tracks).");
    }

    /// <summary>Returns what is wrong with the entry for the track, or null when it matches.</summary>
    private static string? Check(TrackDefinition track, StorageEntry? entry)
    {
        if (entry == null)
        {
            // An absent optional track is accepted; an absent required one is reported as
            // "missing".
            return track.Optional ? null : "missing";
        }
        if (entry.Type != EntryType.Tensor)
        {
            return $"is a {entry.Type}, not a tensor";
        }
        // Only the dimension sizes are compared, in order, so a schema shape of [2,3] matches an
        // entry of [2,3] whatever the dimension names are, but not one of [3,2].
        var sizes = entry.TensorShape!.Dimensions.Select(d => d.Size);
        if (!sizes.SequenceEqual(track.Shape.Dimensions.Select(d => d.Size)))
        {
            return $"shape {entry.TensorShape} differs from {track.Shape}";
        }
        if (entry.TensorType != track.Type)
        {
            return $"type {entry.TensorType} differs from {track.Type}";
        }
        if (entry.TensorIsTimeCoded != track.IsTimeCoded)
        {
            return track.IsTimeCoded ? "is not time-coded" : "is time-coded";
        }
        // A track frequency of 0 or less accepts any frequency; with a track at 100, an entry
        // without a frequency yields "frequency none differs from 100".
        if (track.Frequency > 0 && entry.TensorFrequency != track.Frequency)
        {
            return $"frequency {entry.TensorFrequency?.ToString() ?? "none"} differs from {track.Frequency}";
        }
        return null;
    }
}
