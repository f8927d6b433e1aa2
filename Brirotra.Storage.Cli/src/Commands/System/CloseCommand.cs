/*
 * Closes the open storage by disposing it, then clears the context's storage, file path and
 * current path so later commands find no open file. The context is reset only after disposal
 * succeeds; a failing dispose is printed and rethrown.
 */
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Close the currently open storage file.
/// </summary>
public class CloseCommand : CommandBase
{
    public override string Name => "close";
    public override string Description => "Close the currently open storage file";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // Read before OpenFilePath is cleared so the success message can still name the file, with
        // "storage" used when no path is recorded.
        var filePath = context.OpenFilePath ?? "storage";

        try
        {
            await context.Storage.DisposeAsync();
            context.Storage = null!;
            context.OpenFilePath = null;
            context.CurrentPath = StoragePath.Root;
            context.Console.WriteSuccess($"Closed {filePath}");
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Failed to close storage: {ex.Message}");
            throw;
        }
    }
}
