/*
 * Builds a track schema by sampling one session folder and storing it as a JSON blob at _schema.
 * Option values are captured into fields during parsing, and ExecuteCoreAsync then works in order:
 * it stops with a warning if a schema exists and --force is not set. It then lists the
 * non-underscore folders under the chosen path and picks the named session or the first one. Each
 * tensor in that session is opened to derive a TrackDefinition, and the resulting JSON is shown.
 * When interactive and not forced it asks for confirmation, then replaces any old schema blob. A
 * tensor that fails to open is skipped with a warning rather than aborting the run.
 */
using System;
using System.CommandLine;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Services;

namespace Brirotra.Storage.Cli.Commands.Schema
{
    /// <summary>
    /// Command for initializing the schema from an existing container's tensor data.
    /// Inspects tracks within the container and writes the schema as a metadata blob at /_schema.
    /// </summary>
    public class InitSchemaCommand : CommandBase
    {
        /// <summary>
        /// These are filled by ApplyParsedArguments from the option objects below.
        /// ConfigureArguments must run first, because those option fields are read there with the
        /// null-forgiving operator.
        /// </summary>
        private string? _sessionName;
        private string? _path;
        private bool _force;
        private Option<string>? _sessionOption;
        private Option<string>? _pathOption;
        private Option<bool>? _forceOption;

        public override string Name => "schema-init";
        public override string Description => "Initialize track schema from existing session data";
        public override string[] Aliases => [];
        public override bool RequiresStorage => true;

        public override void ConfigureArguments(global::System.CommandLine.Command command)
        {
            _sessionOption = new Option<string>("--session", "-s")
            {
                Description = "Session name to use as template (defaults to first session found)",
                Arity = ArgumentArity.ExactlyOne
            };
            _pathOption = new Option<string>("--path", "-p")
            {
                Description = "Path to session container directory (e.g., '/data' if sessions are under /data/session1, /data/session2)"
            };
            // Arity Zero makes --force a pure flag that takes no value.
            _forceOption = new Option<bool>("--force", "-f")
            {
                Description = "Overwrite existing schema without confirmation",
                Arity = ArgumentArity.Zero
            };

            command.Add(_sessionOption);
            command.Add(_pathOption);
            command.Add(_forceOption);
        }

        public override void ApplyParsedArguments(ParseResult parseResult)
        {
            _sessionName = parseResult.GetValue<string?>(_sessionOption!);
            _path = parseResult.GetValue<string?>(_pathOption!);
            _force = parseResult.GetValue<bool>(_forceOption!);
        }

        protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
        {
            // Check if schema already exists
            StoragePath schemaPath = new("_schema");
            // The lookup comes before any other work so that an existing schema without --force
            // ends the command with no writes. The entry is kept to decide later whether a delete
            // is needed.
            StorageEntry? existingSchema = await context.Storage.TryGetAsync(schemaPath, cancellationToken);
            if (existingSchema != null && !_force)
            {
                context.Console.WriteWarning("Schema already exists. Use --force to overwrite.");
                return;
            }

            // Determine the path to look for sessions
            StoragePath sessionsPath = string.IsNullOrEmpty(_path) ? StoragePath.Root : new StoragePath(_path);

            // Find session folders within the specified path
            var sessionsList = (await context.Storage.ListAsync(sessionsPath, false, true, cancellationToken))
                .Where(e => e.Type == EntryType.Folder && !e.Path.Name.StartsWith("_"))
                .ToList();

            // Underscore-prefixed folders are filtered out above, so a container holding only such
            // folders also lands here. The hint shown depends on whether --path was given.
            if (sessionsList.Count == 0)
            {
                if (string.IsNullOrEmpty(_path))
                {
                    context.Console.WriteError("No sessions found at root level.");
                    context.Console.WriteError("If sessions are in a subdirectory (e.g., /data), use --path /data");
                }
                else
                {
                    context.Console.WriteError($"No sessions found in '{_path}'. Import some data first.");
                }
                return;
            }

            // Find specified session or use first one
            StorageEntry templateSession;
            // The name match ignores case. If several folders differ only in case, the first in
            // listing order is used.
            if (!string.IsNullOrEmpty(_sessionName))
            {
                var found = sessionsList.FirstOrDefault(s =>
                    s.Path.Name.Equals(_sessionName, StringComparison.OrdinalIgnoreCase));

                if (found == null)
                {
                    context.Console.WriteError($"Session '{_sessionName}' not found.");
                    context.Console.WriteLine();
                    context.Console.WriteLine("Available sessions:");
                    // At most ten names are printed. For example, with 14 sessions the extra line
                    // reads "... and 4 more".
                    foreach (var s in sessionsList.Take(10))
                    {
                        context.Console.WriteLine($"  {s.Path.Name}");
                    }

                    if (sessionsList.Count > 10)
                    {
                        context.Console.WriteLine($"  ... and {sessionsList.Count - 10} more");
                    }
                    return;
                }

                templateSession = found;
            }
            else
            {
                // Use first session as template
                templateSession = sessionsList.First();
            }

            context.Console.WriteLine($"Using session '{templateSession.Path.Name}' as template...");
            context.Console.WriteLine();

            // List tensors in the session
            var tensorEntries = (await context.Storage.ListAsync(templateSession.Path, false, true, cancellationToken))
                .Where(e => e.Type == EntryType.Tensor)
                .ToList();

            // Only entries typed as tensors count, so a session holding only folders or blobs
            // stops here.
            if (tensorEntries.Count == 0)
            {
                context.Console.WriteError($"Session '{templateSession.Path.Name}' has no tensors.");
                return;
            }

            // Build track definitions from tensor information
            var trackDefinitions = new global::System.Collections.Generic.List<TrackDefinition>();

            foreach (var tensorEntry in tensorEntries)
            {
                // Each tensor is opened in its own try block, so one unreadable tensor only
                // produces a warning while the rest still contribute. The await using disposes
                // each stream within its iteration.
                try
                {
                    await using var tensorStream = await context.Storage.OpenTensorAsync(
                        tensorEntry.Path,
                        true,
                        TensorStreamMode.Read,
                        cancellationToken);

                    // The entry name serves as both the track name and the second constructor
                    // argument. A missing frequency becomes 0. Shifted is kept only for Q-format
                    // value types, and Scale and Offset only for D-format types; otherwise they
                    // are null.
                    var trackName = tensorEntry.Path.Name;
                    var shape = tensorStream.StorageShape;
                    var valueType = tensorStream.Type;

                    // Create track definition
                    var trackDef = new TrackDefinition(
                        trackName,
                        tensorEntry.Path.Name,
                        shape,
                        valueType,
                        Frequency: tensorStream.Frequency ?? 0,
                        IsTimeCoded: tensorStream.IsTimeCoded,
                        Shifted: valueType.IsQFormat() ? tensorStream.Shifted : null,
                        Scale: valueType.IsDFormat() ? tensorStream.Scale : null,
                        Offset: valueType.IsDFormat() ? tensorStream.Offset : null
                    );

                    trackDefinitions.Add(trackDef);
                }
                catch (Exception ex)
                {
                    context.Console.WriteWarning($"Could not read tensor '{tensorEntry.Path.Name}': {ex.Message}");
                }
            }

            // This is reached only when every tensor failed to open, since the earlier check
            // guarantees at least one tensor entry.
            if (trackDefinitions.Count == 0)
            {
                context.Console.WriteError("Could not extract track definitions from any tensors.");
                return;
            }

            // Create and write schema
            var schema = StorageSchema.Create(trackDefinitions);

            context.Console.WriteLine("Schema to be created:");
            context.Console.WriteLine();
            context.Console.WriteLine(schema.ToJson());
            context.Console.WriteLine();

            // Confirm unless forced
            if (!_force && context.IsInteractive)
            {
                // Confirmation is skipped with --force or in a non-interactive context. A
                // non-interactive run without --force only gets this far when no schema existed,
                // so it writes without asking.
                if (!await ConfirmAsync(context, "Create this schema?"))
                {
                    context.Console.WriteLine("Cancelled.");
                    return;
                }
            }

            // Delete existing schema if present and force is true
            if (existingSchema != null)
            {
                // This point is only reachable with --force, because an existing schema without it
                // returned early. Deleting first clears the path for the CreateNew open below.
                await context.Storage.DeleteAsync(schemaPath, cancellationToken);
            }

            // Write schema as metadata blob
            await using var metadataStream = await context.Storage.OpenBlobAsync(
                schemaPath,
                EntryOpenMode.CreateNew,
                cancellationToken: cancellationToken);

            // The JSON is rendered again and written as UTF-8 bytes. The blob stream is disposed
            // by await using when the method returns.
            var schemaJson = schema.ToJson();
            var jsonBytes = Encoding.UTF8.GetBytes(schemaJson);
            await metadataStream.WriteAsync(jsonBytes, cancellationToken);

            // The count reflects only tensors that were read successfully, not every tensor entry
            // in the session.
            context.Console.WriteLine($"Schema created with {schema.Tracks.Count} tracks.");
        }
    }
}
