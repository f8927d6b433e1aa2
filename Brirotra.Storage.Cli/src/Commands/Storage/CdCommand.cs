/*
 * Sets the shared CommandContext.CurrentPath that later commands resolve relative paths against.
 * ApplyParsedArguments copies the parsed path into a field. ExecuteCoreAsync then either resets to
 * the root when no path was given, or resolves the path, looks the entry up in the open storage
 * and accepts it only if it is a group.
 */
using System.CommandLine;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;
using System;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
/// Changes the current directory in the storage.
/// </summary>
public class CdCommand : CommandBase
{
    /// <summary>
    /// Left null until ConfigureArguments creates it, so ConfigureArguments has to run before
    /// ApplyParsedArguments reads through it.
    /// </summary>
    private Argument<string> _pathArgument = null!;
    private string _targetPath = string.Empty;

    public override string Name => "cd";
    public override string Description => "Change current directory in storage";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to navigate to (absolute or relative, use .. for parent, / for root)",
            Arity = ArgumentArity.ZeroOrOne
        };
        
        command.Add(_pathArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // A missing optional argument becomes an empty string, which ExecuteCoreAsync treats as a
        // jump to the root.
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(_targetPath))
        {
            context.CurrentPath = StoragePath.Root;
            return;
        }

        // The context turns relative forms such as ".." into a StoragePath, and that result, not
        // the raw text, is what gets stored and reported.
        var targetPath = context.ResolvePathArgument(_targetPath);
        
        var entry = await context.Storage!.TryGetAsync(targetPath, cancellationToken);

        if (entry is null)
        {
            // The error is both written to the console and thrown, so the current path stays
            // unchanged.
            context.Console.WriteError($"Directory not found: '{targetPath}'");
            throw new global::System.IO.DirectoryNotFoundException($"Directory not found: '{targetPath}'");
        }

        // Only groups count as directories, so an existing tensor path is rejected here.
        if (entry.Type != EntryType.Group)
        {
            context.Console.WriteError($"'{targetPath}' is not a directory (it's a {entry.Type}).");
            throw new global::System.InvalidOperationException($"'{targetPath}' is not a directory.");
        }

        context.CurrentPath = targetPath;
        context.Console.WriteSuccess($"Changed directory to '{targetPath}'.");
    }
}
