/*
 * Prints the process working directory, the same value that lcd sets and lls lists by default. It
 * takes no arguments and needs no open storage.
 */
using System;
using System.CommandLine;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Prints the current local directory (shell command).
/// </summary>
public class LpwdCommand : CommandBase
{
    public override string Name => "lpwd";
    public override string Description => "Print local working directory";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => false;

    protected override Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // Read fresh on every call, so the output reflects any earlier lcd.
        var currentDir = Directory.GetCurrentDirectory();
        context.Console.WriteLine(currentDir);
        return Task.CompletedTask;
    }
}
