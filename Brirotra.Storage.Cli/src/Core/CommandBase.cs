using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.Parsing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Brirotra.Storage.Cli.Exceptions;

namespace Brirotra.Storage.Cli.Core;

/// <summary>
/// Base class for all commands providing common functionality including argument parsing,
/// storage validation, and error handling.
/// </summary>
public abstract class CommandBase : ICommand
{
    /// <summary>
    /// Gets the name of the command
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// Gets the description of the command
    /// </summary>
    public abstract string Description { get; }

    /// <summary>
    /// Executes the command-specific logic.
    /// </summary>
    protected abstract Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken);

    /// <summary>
    /// Gets an array of alternative names for this command.
    /// Aliases allow users to invoke the command using different names.
    /// </summary>
    public virtual string[] Aliases => Array.Empty<string>();

    /// <summary>
    /// Gets the category for grouping commands in help output.
    /// Examples: "File Operations", "Storage Navigation", "Data Analysis", "Tools"
    /// </summary>
    public virtual string Category => DeriveCategory();

    /// <summary>
    /// Indicates whether the command requires an open storage file.
    /// When true, the command will check if storage is open before executing and
    /// fail gracefully if not. Commands can override this to change behavior.
    /// Defaults to true for safety - most commands work with storage files.
    /// </summary>
    public virtual bool RequiresStorage => true;

    /// <summary>
    /// Derives the category from the command's namespace.
    /// Pascal case namespace names get word-separated with spaces.
    /// "Commands" namespace defaults to "General" category.
    /// Example: "FileOperations" becomes "File Operations"
    /// </summary>
    private string DeriveCategory()
    {
        // Takes the last namespace segment: "X.Commands.FileOperations" gives "FileOperations"; a
        // type with no namespace gives an empty category.
        var namespaceLastPart = (GetType().Namespace ?? "").Split('.').Last();
        if (namespaceLastPart == "Commands")
            return "General";
        
        // Puts a space before each capital except the first: "DataAnalysis" becomes "Data
        // Analysis".
        return Regex.Replace(namespaceLastPart, @"(?<!^)([A-Z])", " $1");
    }

    /// <summary>
    /// Executes the command with comprehensive error handling and storage validation.
    /// This is the main entry point for command execution.
    /// </summary>
    public async Task<int> ExecuteAsync(CommandContext context, CancellationToken cancellationToken)
    {
        try
        {
            // Check if command requires storage and if it's open
            if (RequiresStorage && context.Storage == null)
            {
                context.Console.WriteError($"Error: Command '{Name}' requires an open storage file.");
                context.Console.WriteLine();
                context.Console.WriteLine("Use 'open <file>' to open a storage file first.");
                context.Console.WriteLine($"Example: open data.h5");
                return 1;
            }

            // Execute command
            await ExecuteCoreAsync(context, cancellationToken);
            return 0;
        }
        catch (CommandFailedException)
        {
            // The command has written its error already.
            return 1;
        }
        catch (OperationCanceledException)
        {
            context.Console.WriteWarning("Operation cancelled.");
            return 130;
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Error: {ex.Message}");
            
            if (context.IsInteractive)
            {
                // The exception type name is shown only in interactive mode.
                context.Console.WriteError($"Type: {ex.GetType().Name}");
            }
            
            return 1;
        }
    }

    /// <summary>
    /// Configures command-line arguments and options.
    /// Override this method to define command-specific arguments and options using System.CommandLine.
    /// </summary>
    /// <param name="command">The command to configure with arguments and options</param>
    public virtual void ConfigureArguments(Command command)
    {
        // Base implementation - commands can override to add arguments/options
    }

    /// <summary>
    /// Parses arguments for this command.
    /// Validates required arguments and presents helpful error messages.
    /// </summary>
    /// <param name="args">Raw command line arguments</param>
    /// <param name="context">Command context for error output</param>
    /// <param name="parseResult">The parse result if successful</param>
    /// <returns>True if parsing succeeded; false if there were errors or missing required arguments</returns>
    public bool ParseArguments(string[] args, CommandContext context, out ParseResult parseResult)
    {
        // Create a command dynamically to parse
        Command commandDef = new Command(Name, Description);
        ConfigureArguments(commandDef);
        
        // Parse args against the command
        parseResult = commandDef.Parse(args);
        
        // Check if there were parsing errors
        if (parseResult.Errors.Any())
        {
            // Check for missing required arguments
            var requiredArgErrors = parseResult.Errors
                .Where(e => e.Message.Contains("Required argument missing", StringComparison.OrdinalIgnoreCase))
                .ToList();

            // The short usage hint is shown only when every error is a missing argument; any other
            // error lists all messages instead.
            if (requiredArgErrors.Count > 0 && requiredArgErrors.Count == parseResult.Errors.Count)
            {
                // All errors are just missing required arguments
                context.Console.WriteError($"Missing required arguments for '{Name}'.");
                context.Console.WriteLine($"Usage: {Name} {GetUsage()}");
                context.Console.WriteLine($"\nType 'help {Name}' for more information.");
            }
            else
            {
                // Other parsing errors - just display them
                foreach (var error in parseResult.Errors)
                {
                    context.Console.WriteError(error.Message);
                }
            }
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Gets the usage string for this command
    /// </summary>
    protected virtual string GetUsage()
    {
        // Create a temporary command definition to extract argument info
        var commandDef = new Command(Name, Description);
        ConfigureArguments(commandDef);

        var parts = new List<string>();
        
        // Always include positional arguments first
        foreach (var arg in commandDef.Arguments)
        {
            // Required arguments (arity minimum above 0) are shown as <name>, optional ones as
            // [name]: "<path> [count] [options]".
            string argName = arg.Name!;
            if (arg.Arity.MinimumNumberOfValues > 0)
                parts.Add($"<{argName}>");
            else
                parts.Add($"[{argName}]");
        }
        
        // Add options if they exist
        if (commandDef.Options.Any())
        {
            parts.Add("[options]");
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Applies parsed arguments to the command instance (called after ParseArguments succeeds).
    /// Use this to transfer values from ParseResult to instance fields.
    /// </summary>
    public virtual void ApplyParsedArguments(ParseResult parseResult)
    {
        // Base implementation - commands can override to apply parsed arguments
    }

    // ============================================================================
    // HELPER METHODS
    // ============================================================================

    /// <summary>
    /// Resolves a path relative to the current path.
    /// </summary>
    protected StoragePath ResolvePath(CommandContext context, string path)
    {
        return context.ResolvePath(path);
    }

    /// <summary>
    /// Validates that an entry exists and matches the required type.
    /// </summary>
    protected async Task<StorageEntry> RequireEntryAsync(
        CommandContext context,
        StoragePath path,
        CancellationToken cancellationToken,
        EntryType? requiredType = null)
    {
        // Relies on storage being open, which ExecuteAsync checks when RequiresStorage is true.
        var entry = await context.Storage!.TryGetAsync(path, cancellationToken);
        if (entry == null)
        {
            throw new FileNotFoundException($"Entry not found: '{path}'");
        }

        if (requiredType.HasValue && entry.Type != requiredType.Value)
        {
            throw new InvalidOperationException(
                $"Entry '{path}' is not a {requiredType.Value} (it's a {entry.Type})");
        }

        return entry;
    }

    /// <summary>
    /// Validates that a file or directory exists.
    /// </summary>
    protected FileInfo RequireFile(CommandContext context, string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File not found: '{filePath}'");
        }

        return new FileInfo(filePath);
    }

    /// <summary>
    /// Confirms an action with the user (in interactive mode).
    /// </summary>
    protected async Task<bool> ConfirmAsync(CommandContext context, string message)
    {
        // Outside interactive mode this always returns true, so destructive commands run without
        // asking.
        if (!context.IsInteractive)
        {
            return true; // Auto-confirm in non-interactive mode
        }

        context.Console.Write($"{message} (y/N): ");
        var response = context.Console.ReadLine();
        await Task.CompletedTask; // Make this method async-friendly

        // Only "y" (any case, trimmed) confirms; null or anything else means no.
        return response?.Trim().Equals("y", StringComparison.OrdinalIgnoreCase) ?? false;
    }

    /// <summary>
    /// Formats a byte count into human-readable format (KB, MB, GB).
    /// </summary>
    protected string FormatBytes(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        double len = bytes;
        int order = 0;
        // Divides by 1024 until below 1024 or at TB: 1536 gives "1.5 KB", 5 TB stays in TB.
        // Negative values are never scaled.
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }
        return $"{len:0.##} {sizes[order]}";
    }

    /// <summary>
    /// Parses a shape string into a StorageShape.
    /// </summary>
    protected StorageShape ParseShape(CommandContext context, string shapeStr)
    {
        if (StorageShape.TryParse(shapeStr, out var shape))
        {
            return shape;
        }

        context.Console.WriteError($"Invalid shape format: '{shapeStr}'.");
        context.Console.WriteError("Expected formats:");
        context.Console.WriteError("  - '10,20,30' - comma-separated sizes");
        context.Console.WriteError("  - '40:features' - size with axis name");
        context.Console.WriteError("  - '3:classes[a,b,c]' - size with name and labels");
        throw new ArgumentException($"Invalid shape: {shapeStr}");
    }

    /// <summary>
    /// Parses a value type string.
    /// </summary>
    protected ImValueType ParseValueType(CommandContext context, string typeStr)
    {
        ImValueType type;
        try
        {
            // Enum.Parse also accepts numeric strings, so "3" parses if it is a defined value or
            // even if it is not.
            type = Enum.Parse<ImValueType>(typeStr, ignoreCase: true);
        }
        catch
        {
            context.Console.WriteError($"Invalid type: '{typeStr}'. Valid types: float32, float64, int8, int16, int32, int64, uint8, uint16, uint32, uint64");
            throw new ArgumentException($"Invalid type: {typeStr}");
        }

        // Check if quantized
        if (type.IsQFormat() || type.IsDFormat())
        {
            context.Console.WriteError($"Quantized type {type} not supported. Use regular types only.");
            throw new ArgumentException($"Quantized type not supported: {type}");
        }

        return type;
    }

    /// <summary>
    /// Parses a value type string allowing quantized types.
    /// Quantized types: q7, q15, q31, d8, d16, d32 (fixed-point formats)
    /// </summary>
    protected ImValueType ParseValueTypeAllowQuantized(CommandContext context, string typeStr)
    {
        try
        {
            return Enum.Parse<ImValueType>(typeStr, ignoreCase: true);
        }
        catch
        {
            context.Console.WriteError($"Invalid type: '{typeStr}'. Valid types: float32, float64, int8-64, uint8-64, q7, q15, q31, d8, d16, d32");
            throw new ArgumentException($"Invalid type: {typeStr}");
        }
    }

    /// <summary>
    /// Truncates a line if --no-trunc is not specified.
    /// In interactive mode, truncates to console width and adds a visual indicator.
    /// </summary>
    protected string TruncateIfNeeded(CommandContext context, string line, bool noTrunc)
    {
        // Non-interactive mode or--no-trunc: no truncation
        if (!context.IsInteractive || noTrunc)
            return line;

        // Interactive mode: truncate if needed
        try
        {
            int consoleWidth = Console.WindowWidth;
            // Cuts to width minus one and adds an arrow: with width 80, a 100-character line
            // becomes 79 characters plus the arrow.
            if (consoleWidth > 0 && line.Length > consoleWidth)
            {
                return line.Substring(0, consoleWidth - 1) + "→";
            }
        }
        catch
        {
            // If console width cannot be determined, just show the line as-is
        }

        return line;
    }
}
