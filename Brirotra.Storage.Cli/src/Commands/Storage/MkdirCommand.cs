/*
 * Creates a storage directory from one required path. ApplyParsedArguments stores the path and the
 * --parents flag, which ExecuteCoreAsync then reads. Execution rejects an empty path and resolves
 * the rest. With --parents it returns quietly when a directory already exists there; otherwise it
 * asks storage to create the directory and reports success. An IOException whose message contains
 * "already exists" is printed and rethrown as an InvalidOperationException.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
///     Command to create directories in storage.
/// </summary>
public class MkdirCommand : CommandBase
{
    /// <summary>
    /// Stays empty when the argument is missing, which ExecuteCoreAsync rejects.
    /// </summary>
    private string _targetPath = string.Empty;
    private bool _parents;

    private Argument<string>? _pathArgument;
    private Option<bool>? _parentsOption;

    public override string Name => "mkdir";
    public override string Description => "Create a new directory";
    public override string[] Aliases => ["md"];
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path for new directory",
            Arity = ArgumentArity.ExactlyOne
        };

        _parentsOption = new Option<bool>("--parents", "-p")
        {
            Description = "Create parent directories as needed"
        };

        command.Add(_pathArgument);
        command.Add(_parentsOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        _parents = parseResult.GetValue(_parentsOption!);
    }

    protected override async Task ExecuteCoreAsync(
        CommandContext context,
        CancellationToken cancellationToken)
    {
        // Prints usage text before throwing, so the user sees guidance as well as the failure.
        if (string.IsNullOrEmpty(_targetPath))
        {
            context.Console.WriteError("Error: Missing required argument <path>");
            context.Console.WriteLine("Usage: mkdir <path> [options]");
            context.Console.WriteLine("Use 'help mkdir' for more information.");
            throw new ArgumentException("Missing required path argument");
        }

        // Uses ResolvePath, unlike the ls command, which uses ResolvePathArgument.
        var targetPath = context.ResolvePath(_targetPath);

        try
        {
            // The storage creates missing parents itself; with --parents an existing directory is
            // no error.
            if (_parents && (await context.Storage.TryGetAsync(targetPath, cancellationToken))?.Type == EntryType.Directory)
                return;

            // Reached without --parents, or when nothing is at the path, or when something other
            // than a directory is there.
            await context.Storage.CreateDirectoryAsync(targetPath, cancellationToken);
            context.Console.WriteLine($"Directory created: '{targetPath}'");
        }
        catch (IOException ex) when (ex.Message.Contains("already exists"))
        {
            context.Console.WriteError($"Directory already exists: '{targetPath}'");
            // Replaces the IOException with an InvalidOperationException. Only messages containing
            // "already exists" are caught, so other IO errors propagate unchanged.
            throw new InvalidOperationException($"Directory already exists: '{targetPath}'");
        }
    }
}
