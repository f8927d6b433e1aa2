/*
 * Handles exit and its aliases quit and q: outside interactive mode it only warns, and in
 * interactive mode it prints a goodbye line.
 */
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Exit interactive mode.
/// </summary>
public class ExitCommand : CommandBase
{
    public override string Name => "exit";
    public override string Description => "Exit interactive mode";
    public override string[] Aliases => new[] { "quit", "q" };
    public override bool RequiresStorage => false;

    protected override Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // A non-interactive run gets a warning and completes normally instead of failing.
        if (!context.IsInteractive)
        {
            context.Console.WriteWarning("Exit command is only available in interactive mode.");
            return Task.CompletedTask;
        }

        context.Console.WriteLine("Goodbye!");
        return Task.CompletedTask;
    }
}
