/*
 * Changes the process working directory, which lls and lpwd read and which relative local paths
 * resolve against afterwards. Environment variables in the path are expanded, the result is made
 * absolute and must name an existing directory, and then it is applied and echoed in full.
 */
using System;
using System.CommandLine;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Changes the current local directory (shell command).
/// </summary>
public class LcdCommand : CommandBase
{
    private Argument<string> _pathArgument = null!;
    private string _targetPath = string.Empty;

    public override string Name => "lcd";
    public override string Description => "Change local directory";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => false;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Local directory path to change to",
            Arity = ArgumentArity.ExactlyOne
        };
        
        command.Add(_pathArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
    }

    protected override Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // ApplyParsedArguments turns a missing value into an empty string, and that case is
        // rejected here.
        if (string.IsNullOrEmpty(_targetPath))
        {
            throw new ArgumentException("Missing required argument: path");
        }

        // Expansion runs first, so "%TEMP%\x" becomes a real path before GetFullPath resolves any
        // relative part against the current directory.
        var fullPath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(_targetPath));
        
        if (!Directory.Exists(fullPath))
        {
            throw new DirectoryNotFoundException($"Directory not found: '{fullPath}'");
        }

        // This is a process-wide change, so it affects every later command that uses relative
        // local paths.
        Directory.SetCurrentDirectory(fullPath);
        context.Console.WriteSuccess($"Changed local directory to '{fullPath}'");
        
        return Task.CompletedTask;
    }
}
