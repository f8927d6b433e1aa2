using Brirotra.Storage.Cli.Core;
using Spectre.Console;
using System.CommandLine;
using System.CommandLine.Parsing;

namespace Brirotra.Storage.Cli.Interactive;

/// <summary>
/// Interactive mode for the CLI with command loop.
/// </summary>
public class InteractiveMode
{
    protected readonly CommandContext _context;
    protected readonly CommandRegistry _registry;
    private readonly Prompt _prompt;

    public InteractiveMode(CommandContext context, CommandRegistry registry)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _prompt = new Prompt(context);

        // Mark context as interactive
        _context.IsInteractive = true;
    }

    /// <summary>
    /// Runs the interactive mode loop
    /// </summary>
    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        ShowWelcome();

        // Any exception other than cancellation is reported and the loop continues, so a single
        // failing command never ends the session.
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var promptText = _prompt.Build();
                var input = ReadInput(promptText);

                // Null means end of input; the loop ends and the goodbye message (and history save
                // in the subclass) still runs.
                if (input == null)
                    break; // EOF (Ctrl+D)

                // Exit words are checked before parsing, so "exit", "quit" and "q" can never reach
                // a registered command of the same name.
                if (string.IsNullOrWhiteSpace(input))
                    continue;

                // Check for exit commands
                if (IsExitCommand(input))
                    break;

                // Execute the command
                await ExecuteAsync(input, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _context.Console.WriteError($"Unexpected error: {ex.Message}");
            }
        }

        ShowGoodbye();
    }

    /// <summary>
    /// Reads input from console with prompt.
    /// </summary>
    protected virtual string? ReadInput(string prompt)
    {
        if (_context.ColorEnabled)
        {
            // With colour on, the prompt is Spectre markup, its path escaped by Prompt.
            AnsiConsole.Markup(prompt);
        }
        else
        {
            _context.Console.Write(prompt);
        }

        return _context.Console.ReadLine();
    }

    /// <summary>
    /// Executes a command line.
    /// </summary>
    private async Task ExecuteAsync(string input, CancellationToken cancellationToken)
    {
        try
        {
            var args = CommandParser.Parse(input);
            if (args.Length == 0)
                return;

            var commandName = args[0];
            var remainingArgs = args.Skip(1).ToArray();

            // Special handling: if any additional args is --help / -h, redirect to help command
            // Exception: if first arg is "help" and it has --help, treat remaining args as help target
            if (remainingArgs.Any(arg => arg == "--help" || arg == "-h"))
            {
                // Any "--help" or "-h" among the arguments runs "help <command>" instead, before
                // the command is looked up, so an unknown command is passed to help rather than
                // reported here.
                var helpCommand = _registry.Find("help");
                if (helpCommand is CommandBase helpCommandBase)
                {
                    // Parse errors are printed inside ParseArguments; false only means stop.
                    if (!helpCommandBase.ParseArguments(new[] { commandName }, _context, out var helpParseResult))
                        return;
                    
                    helpCommandBase.ApplyParsedArguments(helpParseResult);
                    // Always call help, even if it's for another help invocation
                    await helpCommand.ExecuteAsync(_context, cancellationToken);
                    return;
                }
            }

            var command = _registry.Find(commandName);
            if (command == null)
            {
                _context.Console.WriteError($"Unknown command: {commandName}");
                _context.Console.WriteLine("Type 'help' for available commands.");
                return;
            }

            // Parse command arguments if it's a command base
            if (command is CommandBase commandBase)
            {
                // ParseShape and ParseValueType report their own message and then throw
                // ArgumentException, which is caught here.
                try
                {
                    // Use our explicit parse & apply routine
                    if (!commandBase.ParseArguments(remainingArgs, _context, out var parseResult))
                        return;

                    commandBase.ApplyParsedArguments(parseResult);
                }
                catch (ArgumentException ex)
                {
                    _context.Console.WriteError(ex.Message);
                    return;
                }
            }

            // Execute the command
            await command.ExecuteAsync(_context, cancellationToken);
        }
        catch (Exception ex)
        {
            _context.Console.WriteError($"Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Checks if input is an exit command
    /// </summary>
    private bool IsExitCommand(string input)
    {
        // Surrounding whitespace is trimmed and case ignored, so "  Quit " exits.
        var trimmed = input.Trim().ToLower();
        return trimmed == "exit" || trimmed == "quit" || trimmed == "q";
    }

    /// <summary>
    /// Shows welcome message
    /// </summary>
    private void ShowWelcome()
    {
        if (!_context.ColorEnabled)
        {
            _context.Console.WriteLine();
            _context.Console.WriteLine("╔════════════════════════════════════════════════════════════╗");
            _context.Console.WriteLine("║           Brirotra Storage CLI - Interactive Mode         ║");
            _context.Console.WriteLine("╚════════════════════════════════════════════════════════════╝");
            _context.Console.WriteLine();

            if (string.IsNullOrEmpty(_context.OpenFilePath))
            {
                _context.Console.WriteLine("No file open. Use 'open <file>' to open a storage file.");
            }
            else
            {
                _context.Console.WriteLine($"File opened: {_context.OpenFilePath}");
            }

            _context.Console.WriteLine();
            _context.Console.WriteLine("Type 'help' for commands, 'exit' to quit");
            _context.Console.WriteLine();
        }
        else
        {
            var fileInfo = string.IsNullOrEmpty(_context.OpenFilePath)
                ? "[gray]No file open[/] - use [cyan]'open <file>'[/] to get started"
                : $"File: [yellow]{Markup.Escape(_context.OpenFilePath)}[/]";

            // Spectre markup is used only on the colour path; the plain banner must not contain
            // markup tags.
            AnsiConsole.Write(new Panel(
                new Markup(
                    $"[cyan]Brirotra Storage CLI[/]\n" +
                    $"Version 1.0\n\n" +
                    $"{fileInfo}\n\n" +
                    $"[dim]Type 'help' for commands, 'exit' to quit[/]"
                )
            )
            {
                Border = BoxBorder.Rounded,
                BorderStyle = new Style(Color.Cyan1)
            });

            AnsiConsole.WriteLine();
        }
    }

    /// <summary>
    /// Shows goodbye message
    /// </summary>
    protected virtual void ShowGoodbye()
    {
        _context.Console.WriteLine();
        _context.Console.WriteLine("Goodbye!");
    }
}
