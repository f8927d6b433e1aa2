/*
 * Moves an entry from one path to another and refuses when the destination is already taken. The
 * two positional arguments are registered in ConfigureArguments, copied into string fields by
 * ApplyParsedArguments, and read by ExecuteCoreAsync, so the three calls must happen in that
 * order. Execution resolves both paths against the context and checks the source with
 * RequireEntryAsync. It then probes the destination and only after that asks storage to move.
 */
using System.ComponentModel;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
/// mv command - move or rename entries
/// </summary>
public class MvCommand : CommandBase
{
    public override string Name => "mv";
    public override string Description => "Move or rename an entry";
    public override string[]? Aliases => ["move", "rename", "ren"];
    public override bool RequiresStorage => true;

    /// <summary>
    /// Both argument objects are assigned only in ConfigureArguments, and ApplyParsedArguments
    /// reads them, so ApplyParsedArguments must not run first.
    /// </summary>
    private global::System.CommandLine.Argument<string> _sourceArgument = null!;
    private global::System.CommandLine.Argument<string> _destArgument = null!;
    private string _sourcePath = string.Empty;
    private string _destPath = string.Empty;

    public override void ConfigureArguments(global::System.CommandLine.Command command)
    {
        _sourceArgument = new global::System.CommandLine.Argument<string>("source")
        {
            Description = "Source path",
            Arity = global::System.CommandLine.ArgumentArity.ExactlyOne
        };
        _destArgument = new global::System.CommandLine.Argument<string>("destination")
        {
            Description = "Destination path",
            Arity = global::System.CommandLine.ArgumentArity.ExactlyOne
        };

        command.Add(_sourceArgument);
        command.Add(_destArgument);
    }

    public override void ApplyParsedArguments(global::System.CommandLine.ParseResult parseResult)
    {
        // A missing value becomes an empty string instead of null, so the path fields are never
        // null when execution resolves them.
        _sourcePath = parseResult.GetValue(_sourceArgument) ?? string.Empty;
        _destPath = parseResult.GetValue(_destArgument) ?? string.Empty;
    }

    protected override async global::System.Threading.Tasks.Task ExecuteCoreAsync(CommandContext context, global::System.Threading.CancellationToken cancellationToken)
    {
        var sourcePath = context.ResolvePathArgument(_sourcePath);
        await RequireEntryAsync(context, sourcePath, cancellationToken);

        var destPath = context.ResolvePathArgument(_destPath);

        // Check destination doesn't already exist
        var destExists = await context.Storage.TryGetAsync(destPath, cancellationToken) != null;
        // An existing destination is reported on the console and also thrown as an IOException.
        // The throw keeps MoveAsync from running, so nothing is ever overwritten.
        if (destExists)
        {
            context.Console.WriteError($"Destination already exists: '{destPath}'");
            throw new global::System.IO.IOException($"Destination already exists: '{destPath}'");
        }

        await context.Storage.MoveAsync(sourcePath, destPath, cancellationToken);
        context.Console.WriteLine($"Moved: '{sourcePath}' -> '{destPath}'");
    }
}
