/*
 * Lists a local directory: subdirectories first, then files with their sizes, each group sorted
 * alphabetically without regard to case, followed by a total count. With no path, the process
 * working directory is listed; a relative path resolves against it. Hidden entries are dropped
 * unless --all was given.
 */
using System;
using System.CommandLine;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Lists the contents of a local directory (shell command).
/// </summary>
public class LlsCommand : CommandBase
{
    private Argument<string> _pathArgument = null!;
    private Option<bool> _showHiddenOption = null!;
    private string _targetPath = string.Empty;
    private bool _showHidden;

    public override string Name => "lls";
    public override string Description => "List local directory contents";
    public override string[] Aliases => new[] { "ldir" };
    public override bool RequiresStorage => false;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Local directory path to list (defaults to current directory)",
            Arity = ArgumentArity.ZeroOrOne
        };

        _showHiddenOption = new Option<bool>("--all", "-a")
        {
            Description = "Show hidden files and directories"
        };

        command.Add(_pathArgument);
        command.Add(_showHiddenOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _showHidden = parseResult.GetValue(_showHiddenOption);
    }

    protected override Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // Unlike lcd, this path gets no environment variable expansion.
        var path = string.IsNullOrEmpty(_targetPath) 
            ? Directory.GetCurrentDirectory() 
            : Path.GetFullPath(_targetPath);

        if (!Directory.Exists(path))
        {
            throw new DirectoryNotFoundException($"Directory not found: '{path}'");
        }

        // Both arrays hold full paths; Path.GetFileName strips them down to names only at print
        // time.
        var dirs = Directory.GetDirectories(path);
        var files = Directory.GetFiles(path);

        // Filter hidden if needed
        if (!_showHidden)
        {
            // Filtering happens before the total line is built, so hidden items are left out of
            // the counts as well as the listing.
            dirs = dirs.Where(d => !IsHidden(d)).ToArray();
            files = files.Where(f => !IsHidden(f)).ToArray();
        }

        // Sort alphabetically
        Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
        Array.Sort(files, StringComparer.OrdinalIgnoreCase);

        // Display directories first
        foreach (var dir in dirs)
        {
            var dirName = Path.GetFileName(dir);
            context.Console.WriteLine($"[DIR]  {dirName}/");
        }

        // Then files
        foreach (var file in files)
        {
            var fileName = Path.GetFileName(file);
            var fileInfo = new FileInfo(file);
            // FormatBytes comes from the base class; its text is right-aligned in 10 columns after
            // a name padded to 40.
            var size = FormatBytes(fileInfo.Length);
            context.Console.WriteLine($"[FILE] {fileName,-40} {size,10}");
        }

        context.Console.WriteLine();
        context.Console.WriteLine($"Total: {dirs.Length + files.Length} items ({dirs.Length} directories, {files.Length} files)");

        return Task.CompletedTask;
    }

    /// <summary>
    /// Tests only the Hidden bit of the attributes. Any exception while reading them, such as an
    /// entry removed after enumeration, counts as not hidden, so the entry is still listed.
    /// </summary>
    private bool IsHidden(string path)
    {
        try
        {
            var attributes = File.GetAttributes(path);
            return (attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
        }
        catch
        {
            return false;
        }
    }
}
