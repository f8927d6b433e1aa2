/*
 * Turns the command line into an optional HDF5 file path, a command name and its arguments, then
 * either runs that one command against the file or starts an interactive shell. Main sets the
 * console encoding and number culture, rewrites one help-flag pattern, and parses with
 * System.CommandLine. It builds a CommandContext that OpenFileAsync fills with the opened storage,
 * the file path and the root path. ExecuteDirectCommandAsync finds the command in the registry,
 * parses and applies its arguments, and runs it. Main's finally block disposes the storage
 * whichever mode ran, and the exit code is 1 for failures, 0 for usage or interactive mode, or the
 * command's own result.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Interactive;
using Brirotra.Storage.Hdf5;

namespace Brirotra.Storage.Cli;

/// <summary>
/// Main entry point for the Brirotra Storage CLI.
/// Provides both interactive shell and direct command modes.
/// </summary>
class Program
{
    static async Task<int> Main(string[] args)
    {
        // Set UTF-8 encoding for proper Unicode character and emoji support
        Console.OutputEncoding = System.Text.Encoding.UTF8;

        // Set culture for number formatting: space-separated thousands (e.g., 1 400 605)
        var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
        // A clone is needed because the invariant culture is read-only. With a space as the group
        // separator, a grouped format such as "N0" renders 1400605 as "1 400 605" wherever the
        // current culture is used.
        culture.NumberFormat.NumberGroupSeparator = " ";
        System.Globalization.CultureInfo.CurrentCulture = culture;
        System.Globalization.CultureInfo.CurrentUICulture = culture;
        
        // Pre-process args: detect "--help <command>" or "-h <command>" pattern
        // and convert to "<file> help <command>" before parsing
        if (args.Length >= 2)
        {
            // The flag may sit anywhere, but args[1] must not be an option. For example, "data.h5
            // ls --help" becomes "data.h5 help ls". Every argument after args[1] is dropped, so
            // "data.h5 ls /data -h" also becomes "data.h5 help ls".
            bool hasHelpFlag = args.Any(arg => arg is "--help" or "-h");
            if (hasHelpFlag && args.Length >= 2 && !args[1].StartsWith("-"))
            {
                // Pattern: <command> --help/-h <helpTarget>
                // Convert to: <command> help <helpTarget>
                var firstArg = args[0];
                var helpTarget = args[1];
                args = [firstArg, "help", helpTarget];
            }
        }
        
        // Commands are not declared as System.CommandLine subcommands. The parser only splits
        // positionals, and the CommandRegistry resolves the command name itself.
        var rootCommand = new RootCommand("Brirotra Storage CLI - Manage HDF5 tensor storage files");

        // Global options
        var noColorOption = new Option<bool>("--no-color")
        {
            Description = "Disable colored output"
        };

        // Positional arguments: file, command and command arguments
        var fileArg = new Argument<string>("file")
        {
            Description = "HDF5 file to open",
            Arity = ArgumentArity.ZeroOrOne
        };

        var commandArg = new Argument<string>("command")
        {
            Description = "Command to execute (ls, cd, info, etc.)",
            Arity = ArgumentArity.ZeroOrOne
        };

        var commandArgsArg = new Argument<string[]>("args")
        {
            Description = "Command arguments",
            Arity = ArgumentArity.ZeroOrMore
        };

        rootCommand.Add(noColorOption);
        rootCommand.Add(fileArg);
        rootCommand.Add(commandArg);
        rootCommand.Add(commandArgsArg);
        
        // Initialize command registry
        var registry = new CommandRegistry();
        registry.RegisterAll();
        
        var parseResult = rootCommand.Parse(args);
        
        // Check if help was requested or no command given
        if (parseResult.Errors.Any())
        {
            // Parse errors are reported before any file is opened, so a malformed command line
            // never creates or locks a file.
            var errorConsole = new SystemConsole();
            foreach (var error in parseResult.Errors)
            {
                errorConsole.WriteError(error.Message);
            }
            return 1;
        }
        
        var filePath = parseResult.GetValue(fileArg);
        var commandName = parseResult.GetValue(commandArg);
        var commandArgs = parseResult.GetValue(commandArgsArg) ?? [];
        var noColor = parseResult.GetValue(noColorOption);
        
        var console = new SystemConsole();
        var context = new CommandContext
        {
            Console = console,
            ColorEnabled = !noColor,
            Config = Configuration.Load()
        };
        
        // Handle help requests
        if (args.Any(arg => arg is "--help" or "-h") && string.IsNullOrEmpty(filePath))
        {
            // The general usage is shown only when a help flag appears and no file was given. With
            // a file, help flags reach the help command through the rewrite above or through
            // ExecuteDirectCommandAsync.
            ShowUsage(console);
            return 0;
        }
        
        // Open file if provided
        if (!string.IsNullOrEmpty(filePath))
        {
            // OpenFileAsync creates the file when the path does not exist, so a new path gives an
            // empty file rather than an error.
            if (!await OpenFileAsync(context, filePath))
            {
                return 1;
            }
        }
        else if (!string.IsNullOrEmpty(commandName))
        {
            // Command without file - error
            console.WriteError("Error: File path required for direct command execution.");
            console.WriteLine();
            console.WriteLine("Usage: ralneno-storage <file> <command> [args]");
            console.WriteLine("Example: ralneno-storage data.h5 ls /data");
            return 1;
        }
        
        // If neither a file nor a command was given, execution reaches interactive mode with
        // Storage still null. The null check in finally covers that case and the case where no
        // open ever happened.
        try
        {
            if (!string.IsNullOrEmpty(commandName))
            {
                // Direct command mode - execute single command
                var commandArgsArray = commandArgs.Where(arg => arg != commandName).ToArray();
                // The Where above removes every argument equal to the command name, not only its
                // first copy. For example, "data.h5 info info" runs info with no arguments.
                return await ExecuteDirectCommandAsync(context, registry, commandName, commandArgsArray);
            }
            else
            {
                // Interactive mode
                var interactive = new InteractiveModeWithReadLine(context, registry);
                // Interactive mode has no cancellation source and always yields exit code 0 once
                // RunAsync returns.
                await interactive.RunAsync(CancellationToken.None);
                return 0;
            }
        }
        finally
        {
            // Cleanup
            if (context.Storage != null)
            {
                await context.Storage.DisposeAsync();
            }
        }
    }
    
    /// <summary>
    /// Prints static examples followed by the registry's commands, grouped by category. Categories
    /// are ordered by key and names are sorted within each group.
    /// </summary>
    private static void ShowUsage(IConsole console)
    {
        console.WriteLine("Brirotra Storage CLI v1.0");
        console.WriteLine();
        console.WriteLine("Usage:");
        console.WriteLine("  ralneno-storage <file> [command] [args] [options]");
        console.WriteLine();
        console.WriteLine("Interactive mode:");
        console.WriteLine("  ralneno-storage data.h5");
        console.WriteLine();
        console.WriteLine("Direct command mode:");
        console.WriteLine("  ralneno-storage data.h5 ls");
        console.WriteLine("  ralneno-storage data.h5 ls /data --recursive");
        console.WriteLine("  ralneno-storage data.h5 cd /data");
        console.WriteLine("  ralneno-storage data.h5 info /tensor");
        console.WriteLine("  ralneno-storage data.h5 tree");
        // Generate commands list dynamically from registry
        console.WriteLine();
        console.WriteLine("Available commands:");
        
        // ShowUsage receives only the console, so it fills a fresh registry instead of using the
        // one Main built.
        var cmdRegistry = new CommandRegistry();
        cmdRegistry.RegisterAll();
        // Group by category
        var commandsByCategory = cmdRegistry.GetAllCommands()
            .GroupBy(c => c.Category)
            .OrderBy(g => g.Key);
        
        foreach (var group in commandsByCategory)
        {
            // Get sorted names in this category
            var names = group.Select(c => c.Name).OrderBy(n => n);
            var namesStr = string.Join(", ", names);
            // The category text is left-aligned in 20 columns. A key of 20 or more characters is
            // not cut, so the names follow it with no gap.
            console.WriteLine($"  {group.Key,-20}{namesStr}");
        }
        
        console.WriteLine();
        console.WriteLine("Global options:");
        console.WriteLine("  --no-color              Disable colored output");
        console.WriteLine();
        console.WriteLine("Examples:");
        console.WriteLine("  ralneno-storage data.h5 ls /data");
        console.WriteLine("  ralneno-storage data.h5 tree --depth 2");
        console.WriteLine("  ralneno-storage data.h5 info /training/images");
        console.WriteLine("  ralneno-storage data.h5 meta-list /data");
        console.WriteLine("  ralneno-storage data.h5 head /tensor --count 5");
        console.WriteLine();
        console.WriteLine("For command-specific help:");
        console.WriteLine("  ralneno-storage data.h5 help <command>");
        console.WriteLine("  ralneno-storage data.h5 <command> --help");
        console.WriteLine();
    }
    
    /// <summary>
    /// Returns false instead of throwing, so Main can exit with 1. The context is changed only
    /// after OpenAsync succeeds, so a failed open leaves Storage null.
    /// </summary>
    private static async Task<bool> OpenFileAsync(CommandContext context, string filePath)
    {
        try
        {
            // Determine open mode based on file existence
            var openMode = File.Exists(filePath) ? EntryOpenMode.Open : EntryOpenMode.Create;
            
            context.Storage = await Hdf5Storage.OpenAsync(filePath, openMode);
            context.OpenFilePath = filePath;
            // Every session, direct or interactive, starts navigation at the storage root.
            context.CurrentPath = StoragePath.Root;
            return true;
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Failed to open file '{filePath}': {ex.Message}");
            return false;
        }
    }
    
    /// <summary>
    /// The help check runs before the registry lookup. Help is therefore shown even for a name that
    /// matches no command, which the help command receives as its argument. If "help" is missing or
    /// is not a CommandBase, execution falls through to the normal lookup.
    /// </summary>
    private static async Task<int> ExecuteDirectCommandAsync(CommandContext context, CommandRegistry registry, string commandName, string[] commandArgs)
    {
        // Check for --help/-h in command args BEFORE registry lookup
        // This allows: <command> --help  →  help <command>
        // And: <file> <command> --help  →  help <command>
        if (commandArgs.Any(arg => arg is "--help" or "-h"))
        {
            // Redirect to help command with the user's command as argument
            // E.g., "ls --help" → "help ls"
            var helpCmd = registry.Find("help");
            if (helpCmd is CommandBase helpBase)
            {
                // Parse help with the user's command name (not "help")
                if (!helpBase.ParseArguments([commandName], context, out var helpParsed))
                {
                    return 1;
                }
                helpBase.ApplyParsedArguments(helpParsed);
                
                // Execute directly on help command (skip registry lookup which would find original command)
                return await helpCmd.ExecuteAsync(context, CancellationToken.None);
            }
        }
        
        // A null result means no registered command matched. The same category listing as in
        // ShowUsage is printed, followed by a hint that repeats the open file path.
        var command = registry.Find(commandName);
        if (command == null)
        {
            context.Console.WriteError($"Unknown command: {commandName}");
            context.Console.WriteLine();
            context.Console.WriteLine("Available commands:");
            
            // Generate command list dynamically from registry
            var commandsByCategory = registry.GetAllCommands()
                .GroupBy(c => c.Category)
                .OrderBy(g => g.Key);
            
            foreach (var group in commandsByCategory)
            {
                var names = group.Select(c => c.Name).OrderBy(n => n);
                var namesStr = string.Join(", ", names);
                context.Console.WriteLine($"  {group.Key,-20}{namesStr}");
            }
            context.Console.WriteLine();
            context.Console.WriteLine($"Type 'ralneno-storage {context.OpenFilePath} help' for more information.");
            return 1;
        }
        
        // Parse arguments and apply them to the command
        if (command is CommandBase commandBase)
        {
            // Commands that do not derive from CommandBase skip argument parsing entirely, so
            // commandArgs never reaches them. For CommandBase, ApplyParsedArguments runs only
            // after ParseArguments succeeds. An ArgumentException from either step becomes an
            // error message and exit code 1.
            try
            {
                if (!commandBase.ParseArguments(commandArgs, context, out var parsed))
                {
                    return 1;
                }
                commandBase.ApplyParsedArguments(parsed);
            }
            catch (ArgumentException ex)
            {
                context.Console.WriteError(ex.Message);
                return 1;
            }
        }
        
        try
        {
            // The command's own return value becomes the process exit code. Any exception is
            // reduced to a "Command failed" message and exit code 1, and Main's finally block
            // still disposes the storage.
            return await command.ExecuteAsync(context, CancellationToken.None);
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Command failed: {ex.Message}");
            return 1;
        }
    }
}
