/*
 * Opens an HDF5 file as the session's storage and resets navigation to the root. Any storage
 * already open is disposed first. The file's existence is then checked unless --create was given,
 * and an open mode is chosen from the flags. On success, the storage, the absolute file path and
 * the root path are stored on the shared CommandContext for other commands; failures are reported
 * on the console and rethrown.
 */
using System;
using System.CommandLine;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Hdf5;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Opens an HDF5 storage file.
/// </summary>
public class OpenCommand : CommandBase
{
    private Argument<string> _fileArgument = null!;
    private Option<bool> _createOption = null!;
    private Option<bool> _readOnlyOption = null!;
    /// <summary>
    /// Holds the raw argument text; the absolute form is computed for OpenFilePath only after a
    /// successful open.
    /// </summary>
    private string _filePath = string.Empty;
    private bool _createIfNotExists;
    private bool _readOnly;

    public override string Name => "open";
    public override string Description => "Open an HDF5 storage file";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => false;

    public override void ConfigureArguments(Command command)
    {
        _fileArgument = new Argument<string>("path")
        {
            Description = "Path to HDF5 file to open"
        };

        _createOption = new Option<bool>("--create", "-c")
        {
            Description = "Create file if it doesn't exist",
            Arity = ArgumentArity.Zero
        };

        _readOnlyOption = new Option<bool>("--readonly", "-r")
        {
            Description = "Open file in read-only mode",
            Arity = ArgumentArity.Zero
        };

        command.Add(_fileArgument);
        command.Add(_createOption);
        command.Add(_readOnlyOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _filePath = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _createIfNotExists = parseResult.GetValue(_createOption);
        _readOnly = parseResult.GetValue(_readOnlyOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // Close existing storage if open
        if (context.Storage is not null)
        {
            // This runs before the existence check and the open call, so any failure below leaves
            // the context with no storage open at all.
            context.Console.WriteWarning($"Closing existing storage: {context.OpenFilePath}");
            await context.Storage.DisposeAsync();
            context.Storage = null;
            context.OpenFilePath = null;
        }

        // Check if file exists when create is not specified
        if (!_createIfNotExists && !File.Exists(_filePath))
        {
            context.Console.WriteError($"File not found: {_filePath}");
            context.Console.WriteLine("Use --create flag to create a new file.");
            throw new FileNotFoundException($"File not found: {_filePath}", _filePath);
        }

        // Determine open mode
        EntryOpenMode openMode;
        // --readonly takes precedence: with both flags, Metadata mode is used, and the existence
        // check above has already been skipped because of --create.
        if (_readOnly)
        {
            openMode = EntryOpenMode.Metadata; // Read-only
        }
        else if (_createIfNotExists)
        {
            openMode = EntryOpenMode.ReadWriteCreate;
        }
        else
        {
            openMode = EntryOpenMode.ReadWrite;
        }

        try
        {
            var storage = await Hdf5Storage.OpenAsync(_filePath, openMode, cancellationToken);
            
            context.Storage = storage;
            // Stored as an absolute path, so a later lcd does not change which file size reports
            // on.
            context.OpenFilePath = Path.GetFullPath(_filePath);
            context.CurrentPath = StoragePath.Root; // Start at root
            
            // Only the read-only flag is distinguished, so an open with --create is also reported
            // as read-write.
            var modeStr = _readOnly ? "read-only" : "read-write";
            context.Console.WriteSuccess($"Opened {_filePath} ({modeStr})");
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Failed to open file: {ex.Message}");
            // The rethrow keeps the original exception after the console message.
            throw;
        }
    }
}
