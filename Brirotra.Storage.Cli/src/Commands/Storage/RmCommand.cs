/*
 * Deletes one entry after asking the user to confirm. The path argument is registered in
 * ConfigureArguments, stored as a string by ApplyParsedArguments, and then resolved against the
 * context in ExecuteCoreAsync. The entry returned by RequireEntryAsync supplies its type for the
 * prompt text. DeleteAsync is called only when ConfirmAsync returns true.
 */
using System.ComponentModel;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
/// rm command - remove entries
/// </summary>
public class RmCommand : CommandBase
{
    public override string Name => "rm";
    public override string Description => "Remove an entry (tensor, blob, or directory)";
    public override string[]? Aliases => ["del", "delete", "remove"];
    public override bool RequiresStorage => true;

    private string _targetPath = string.Empty;

    private global::System.CommandLine.Argument<string> _pathArgument = null!;

    public override void ConfigureArguments(global::System.CommandLine.Command command)
    {
        _pathArgument = new global::System.CommandLine.Argument<string>("path")
        {
            Description = "Path to entry to remove",
            Arity = global::System.CommandLine.ArgumentArity.ExactlyOne
        };

        command.Add(_pathArgument);
    }

    public override void ApplyParsedArguments(global::System.CommandLine.ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
    }

    protected override async global::System.Threading.Tasks.Task ExecuteCoreAsync(CommandContext context, global::System.Threading.CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);
        var entry = await RequireEntryAsync(context, targetPath, cancellationToken);

        // Confirm deletion
        var entryTypeName = entry.Type == EntryType.Directory ? "directory (and all contents)" : entry.Type.ToString().ToLower();
        // If the prompt is declined, a message is printed and the method returns normally, without
        // deleting or throwing.
        if (!await ConfirmAsync(context, $"Are you sure you want to delete {entryTypeName} '{targetPath}'?"))
        {
            context.Console.WriteLine("Deletion cancelled.");
            return;
        }

        await context.Storage.DeleteAsync(targetPath, cancellationToken);
        context.Console.WriteLine($"Deleted: '{targetPath}'");
    }
}
