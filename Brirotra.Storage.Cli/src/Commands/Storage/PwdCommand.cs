/*
 * Prints the context's current path as text. It takes no arguments and reports that it needs no
 * storage.
 */
using System.ComponentModel;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
/// pwd command - print working directory
/// </summary>
public class PwdCommand : CommandBase
{
    public override string Name => "pwd";
    public override string Description => "Print working directory";
    public override string[]? Aliases => global::System.Array.Empty<string>();

    public override bool RequiresStorage => false;

    protected override global::System.Threading.Tasks.Task ExecuteCoreAsync(CommandContext context, global::System.Threading.CancellationToken cancellationToken)
    {
        context.Console.WriteLine(context.CurrentPath.ToString());
        // Nothing is awaited, so the already completed task is returned directly.
        return global::System.Threading.Tasks.Task.CompletedTask;
    }
}
