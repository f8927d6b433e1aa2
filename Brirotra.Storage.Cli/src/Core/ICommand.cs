using System.CommandLine;

namespace Brirotra.Storage.Cli.Core;

/// <summary>
/// Interface for all commands.
///
/// Commands use the modern System.CommandLine API:
/// - Name: Command name (also used as default alias)
/// - Description: Help text description
/// - Aliases: Additional names/shortcuts for the command
/// - ConfigureArguments: Configure System.CommandLine arguments/options
/// - ExecuteAsync: Execute the command logic
/// </summary>
public interface ICommand
{
    /// <summary>
    /// Command name (e.g., "ls", "mkfile", "rm")
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Human-readable description of the command
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Alternative names/shortcuts (e.g., ["l", "list"] for the "ls" command)
    /// </summary>
    string[] Aliases { get; }

    /// <summary>
    /// Command category for grouping in help output (e.g., "Navigation", "File Operations", "Import/Export").
    /// Commands without a category will be shown in a default group.
    /// </summary>
    string Category { get; }

    /// <summary>
    /// Whether this command requires an open storage connection
    /// </summary>
    bool RequiresStorage { get; }

    /// <summary>
    /// Executes the command logic
    /// </summary>
    /// <param name="context">Execution context with storage, console, and state</param>
    /// <param name="cancellationToken">Cancellation token for operation cancellation</param>
    /// <returns>Exit code (0 = success, non-zero = error)</returns>
    Task<int> ExecuteAsync(CommandContext context, CancellationToken cancellationToken);

    /// <summary>
    /// Configures System.CommandLine arguments and options for this command.
    /// Called when building the command structure.
    /// </summary>
    /// <param name="command">The System.CommandLine command to configure</param>
    void ConfigureArguments(Command command);
}
