/*
 * Implements the "meta-clear" command, which deletes every metadata key of one storage entry.
 * ConfigureArguments registers the path argument and ApplyParsedArguments copies its parsed value.
 * ExecuteCoreAsync then resolves the path, requires the entry to exist, asks for confirmation and
 * removes the keys one at a time.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Metadata;

/// <summary>
/// Removes every metadata key of an entry, after a confirmation in interactive mode.
/// </summary>
public class MetaClearCommand : CommandBase
{
    private Argument<string>? _pathArgument;

    public override string Name => "meta-clear";
    public override string Description => "Remove all metadata of an entry";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to entry",
            Arity = ArgumentArity.ExactlyOne
        };

        command.Add(_pathArgument);
    }

    private string _targetPath = string.Empty;

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // The null-forgiving operator relies on ConfigureArguments having run before this; a
        // missing value becomes an empty string.
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);
        await RequireEntryAsync(context, targetPath, cancellationToken);

        var metadata = await context.Storage!.GetMetadataAsync(targetPath, cancellationToken);
        // An entry without metadata ends here, before the confirmation, so the user is never asked
        // to remove zero keys.
        if (metadata.Count == 0)
        {
            context.Console.WriteLine($"No metadata found for '{targetPath}'");
            return;
        }

        if (!await ConfirmAsync(context, $"Remove all {metadata.Count} metadata keys of '{targetPath}'?"))
        {
            return;
        }

        // ToList takes a snapshot of the keys before any removal starts, and each key is removed
        // with its own storage call.
        foreach (var key in metadata.Keys.ToList())
        {
            await context.Storage.RemoveMetadataAsync(targetPath, key, cancellationToken);
        }

        // The count reported is the one read before the removals, for example 3 when the entry had
        // keys a, b and c.
        context.Console.WriteLine($"Removed {metadata.Count} metadata keys from '{targetPath}'");
    }
}
