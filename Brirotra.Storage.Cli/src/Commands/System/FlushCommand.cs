/*
 * Flushes the open storage's pending changes to disk, passing the command's cancellation token
 * through, and prints a success line.
 */
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Flush all pending changes to disk.
/// </summary>
public class FlushCommand : CommandBase
{
    public override string Name => "flush";
    public override string Description => "Flush all pending changes to disk";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        try
        {
            await context.Storage.FlushAsync(cancellationToken);
            context.Console.WriteSuccess("Flushed all pending changes to disk");
        }
        catch (Exception ex)
        {
            // The error is shown to the user, then the same exception is rethrown so the caller
            // still sees the failure.
            context.Console.WriteError($"Failed to flush storage: {ex.Message}");
            throw;
        }
    }
}
