/*
 * Copies one storage entry to a path that must not exist yet. Both paths are resolved against the
 * context's current path. The source is required to exist, and the destination is looked up: any
 * hit aborts the command with an IOException. Only after both checks does the storage perform the
 * copy, so nothing is ever overwritten.
 */
using System;
using System.CommandLine;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
/// Copies a tensor or folder to a new location.
/// </summary>
public class CpCommand : CommandBase
{
    private Argument<string> _sourceArgument = null!;
    private Argument<string> _destArgument = null!;
    /// <summary>
    /// Filled by ApplyParsedArguments; both arguments are ExactlyOne, and the null fallback keeps
    /// these fields non-null strings.
    /// </summary>
    private string _sourcePath = string.Empty;
    private string _destPath = string.Empty;

    public override string Name => "cp";
    public override string Description => "Copy an entry";
    public override string[] Aliases => new[] { "copy" };
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _sourceArgument = new Argument<string>("source")
        {
            Description = "Source path",
            Arity = ArgumentArity.ExactlyOne
        };

        _destArgument = new Argument<string>("destination")
        {
            Description = "Destination path",
            Arity = ArgumentArity.ExactlyOne
        };

        command.Add(_sourceArgument);
        command.Add(_destArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _sourcePath = parseResult.GetValue(_sourceArgument) ?? string.Empty;
        _destPath = parseResult.GetValue(_destArgument) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var sourcePath = context.ResolvePathArgument(_sourcePath);
        // No specific type requirement for copy source necessarily, generic entry is fine
        await RequireEntryAsync(context, sourcePath, cancellationToken);

        // The destination is resolved after the source check, so a missing source fails before the
        // destination is looked at.
        var destPath = context.ResolvePathArgument(_destPath);
        
        // Check if destination already exists
        var destEntry = await context.Storage!.TryGetAsync(destPath, cancellationToken);
        // Any existing entry blocks the copy, group or tensor alike. Naming an existing folder as
        // the destination therefore fails instead of copying into it.
        if (destEntry is not null)
        {
            context.Console.WriteError($"Destination already exists: '{destPath}'");
            throw new IOException($"Destination already exists: '{destPath}'");
        }

        // Create progress reporter
        var progress = new Progress<double>(p =>
        {
        });

        // Reached only once both checks have passed; the cancellation token is handed straight to
        // the storage call.
        await context.Storage.CopyAsync(sourcePath, destPath, progress, cancellationToken);
        
        // Reports the resolved paths rather than the text the user typed.
        context.Console.WriteLine($"Copied: '{sourcePath}' -> '{destPath}'");
    }
}
