/*
 * Prints help text for the CLI, either a general listing built from every command in the registry
 * or a detailed page for one named command. The detailed page builds a throwaway
 * System.CommandLine Command and lets the target command add its arguments and options to it
 * through ConfigureArguments. It then reads arity and descriptions back from that object to render
 * the usage, argument and option sections. Examples come from a fixed table keyed by command name,
 * with a fallback built from the same argument list. The registry is supplied at construction and
 * is only read.
 */
using System;
using System.CommandLine;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Shows help information for commands.
/// </summary>
public class HelpCommand : CommandBase
{
    /// <summary>
    /// Source of both the full command list and the name lookup; the constructor rejects null, so
    /// later calls can dereference it directly.
    /// </summary>
    private readonly CommandRegistry _registry;
    /// <summary>
    /// Null when no command name was given; ExecuteCoreAsync checks with IsNullOrEmpty, so an empty
    /// string also selects the general listing.
    /// </summary>
    private string _commandName;
    /// <summary>
    /// Assigned in ConfigureArguments and read in ApplyParsedArguments, so the help command's own
    /// configuration has to happen first.
    /// </summary>
    private Argument<string> _commandArgument;

    public HelpCommand(CommandRegistry registry)
    {
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
    }

    public override string Name => "help";
    public override string Description => "Show help information";
    public override string[] Aliases => new[] { "?", "--help", "-h" };
    public override bool RequiresStorage => false;

    public override void ConfigureArguments(Command command)
    {
        _commandArgument = new Argument<string>("command")
        {
            Description = "Command to get help for",
            Arity = ArgumentArity.ZeroOrOne
        };
        
        command.Add(_commandArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _commandName = parseResult.GetValue(_commandArgument);
    }

    protected override Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // A given name shows the detailed page for that command; no name shows the full listing.
        if (!string.IsNullOrEmpty(_commandName))
        {
            ShowCommandHelp(context, _commandName);
        }
        else
        {
            ShowGeneralHelp(context);
        }
        
        // All work is synchronous; the completed task only satisfies the async signature.
        return Task.CompletedTask;
    }

    private void ShowGeneralHelp(CommandContext context)
    {
        context.Console.WriteLine("Brirotra Storage CLI - Manage HDF5 tensor storage files");
        context.Console.WriteLine();
        context.Console.WriteLine("Usage:");
        context.Console.WriteLine("  ralneno-storage <file> [command] [args]");
        context.Console.WriteLine();
        context.Console.WriteLine("Interactive mode:");
        context.Console.WriteLine("  ralneno-storage data.h5");
        context.Console.WriteLine();
        context.Console.WriteLine("Direct command:");
        context.Console.WriteLine("  ralneno-storage data.h5 ls /data");
        context.Console.WriteLine();
        context.Console.WriteLine("Available Commands:");
        context.Console.WriteLine();

        // Group commands by category
        var categories = _registry.GetAllCommands()
            .GroupBy(c => c.Category)
            .OrderBy(g => g.Key);

        foreach (var group in categories)
        {
            context.Console.WriteLine($"{group.Key}:");
            foreach (var cmd in group.OrderBy(c => c.Name))
            {
                // Aliases are appended in parentheses only when there are any. For example, cp
                // with alias "copy" prints "cp" padded to 15 columns, then "Copy an entry (copy)".
                var aliases = cmd.Aliases.Length > 0 
                    ? $" ({string.Join(", ", cmd.Aliases)})" 
                    : "";
                context.Console.WriteLine($"  {cmd.Name,-15} {cmd.Description}{aliases}");
            }
            context.Console.WriteLine();
        }

        context.Console.WriteLine("For detailed help on a command:");
        context.Console.WriteLine("  help <command>");
        context.Console.WriteLine();
    }

    private void ShowCommandHelp(CommandContext context, string commandName)
    {
        // Find receives the raw user text; whether aliases or other letter cases match is decided
        // by the registry.
        var command = _registry.Find(commandName);
        
        if (command == null)
        {
            context.Console.WriteError($"Unknown command: {commandName}");
            context.Console.WriteLine("Type 'help' to see all available commands.");
            // An unknown name is reported and the method returns normally instead of throwing.
            return;
        }

        // Create a temporary command instance to configure its arguments
        var tempCommand = new Command(command.Name, command.Description);
        // For the commands in this document, ConfigureArguments assigns new Argument and Option
        // objects to the command's own fields before adding them. This call therefore also
        // replaces those fields on the registered instance.
        command.ConfigureArguments(tempCommand);

        context.Console.WriteLine($"Command: {command.Name}");
        context.Console.WriteLine();

        // Usage, arguments, options and examples are all read from tempCommand, so they reflect
        // exactly what ConfigureArguments added.
        ShowUsageSyntax(context, command, tempCommand);

        context.Console.WriteLine("Description:");
        context.Console.WriteLine($"  {command.Description}");
        context.Console.WriteLine();

        ShowArguments(context, tempCommand);
        ShowOptions(context, tempCommand);

        if (command.Aliases.Length > 0)
        {
            context.Console.WriteLine("Aliases:");
            context.Console.WriteLine($"  {string.Join(", ", command.Aliases)}");
            context.Console.WriteLine();
        }

        ShowExamples(context, command, tempCommand);

        context.Console.WriteLine("Requirements:");
        // Reads the same RequiresStorage flag that decides whether the command needs an open file.
        context.Console.WriteLine($"  Open storage file: {(command.RequiresStorage ? "Required" : "Not required")}");
        context.Console.WriteLine();
    }

    private void ShowUsageSyntax(CommandContext context, ICommand command, Command tempCommand)
    {
        context.Console.WriteLine("Usage:");
        var usage = $"  {command.Name}";
        
        // Add arguments to usage
        foreach (var arg in tempCommand.Arguments)
        {
            var argName = arg.Name;
            // A minimum arity of zero marks an argument optional. For example, cd's ZeroOrOne path
            // renders "cd [path]", and cp's two ExactlyOne arguments render "cp <source>
            // <destination>".
            if (arg.Arity.MinimumNumberOfValues == 0)
            {
                argName = $"[{argName}]"; // Optional
            }
            else
            {
                argName = $"<{argName}>"; // Required
            }
            usage += $" {argName}";
        }
        
        // All options are summarised as one "[options]" marker; their individual names appear only
        // in the Options section.
        if (tempCommand.Options.Any())
        {
            usage += " [options]";
        }
        
        context.Console.WriteLine(usage);
        context.Console.WriteLine();
    }

    private void ShowArguments(CommandContext context, Command tempCommand)
    {
        // A section with nothing to show is left out entirely, heading included.
        if (!tempCommand.Arguments.Any()) return;

        context.Console.WriteLine("Arguments:");
        foreach (var arg in tempCommand.Arguments)
        {
            var required = arg.Arity.MinimumNumberOfValues > 0 ? "Required" : "Optional";
            context.Console.WriteLine($"  {arg.Name,-12} {arg.Description} ({required})");
        }
        context.Console.WriteLine();
    }

    private void ShowOptions(CommandContext context, Command tempCommand)
    {
        if (!tempCommand.Options.Any()) return;

        context.Console.WriteLine("Options:");
        foreach (var option in tempCommand.Options)
        {
            var aliases = new global::System.Collections.Generic.List<string>();
            
            // Add primary name if it's not empty and different from aliases
            if (!string.IsNullOrEmpty(option.Name) && !option.Aliases.Contains(option.Name))
            {
                aliases.Add(option.Name);
            }
            
            // Add all aliases
            aliases.AddRange(option.Aliases);
            
            var aliasesText = string.Join(", ", aliases);
            // Names are padded to 25 columns so short name lists line up their descriptions;
            // longer lists push the description to the right.
            context.Console.WriteLine($"  {aliasesText,-25} {option.Description}");
        }
        context.Console.WriteLine();
    }

    private void ShowExamples(CommandContext context, ICommand command, Command tempCommand)
    {
        context.Console.WriteLine("Examples:");
        var examples = GenerateExamples(command, tempCommand);
        foreach (var example in examples)
        {
            context.Console.WriteLine($"  {example}");
        }
        context.Console.WriteLine();
    }

    private global::System.Collections.Generic.List<string> GenerateExamples(ICommand command, Command tempCommand)
    {
        var examples = new global::System.Collections.Generic.List<string>();
        
        // Generate examples based on command name and arguments
        var cmdName = command.Name;
        
        // Known command names get hand-written examples that are not checked against the command's
        // actual arguments; any other name falls through to the generated example.
        switch (cmdName)
        {
            case "ls":
                examples.Add($"{cmdName}");
                examples.Add($"{cmdName} /data");
                examples.Add($"{cmdName} /data --recursive");
                break;
            case "mkdir":
                examples.Add($"{cmdName} /data/new-folder");
                examples.Add($"{cmdName} /data/nested/folder --parents");
                break;
            case "cd":
                examples.Add($"{cmdName} /data");
                examples.Add($"{cmdName} ..");
                examples.Add($"{cmdName} /");
                break;
            case "info":
                examples.Add($"{cmdName} /data/tensor1");
                examples.Add($"{cmdName} /data");
                break;
            case "rm":
                examples.Add($"{cmdName} /data/old-tensor");
                examples.Add($"{cmdName} /data/folder");
                break;
            case "cp":
                examples.Add($"{cmdName} /data/tensor1 /backup/tensor1");
                break;
            case "mv":
                examples.Add($"{cmdName} /data/old-name /data/new-name");
                break;
            case "create-tensor":
                examples.Add($"{cmdName} /data/my-tensor float32 [100,50]");
                break;
            case "append":
                examples.Add($"{cmdName} /data/tensor data.csv");
                examples.Add($"{cmdName} /data/tensor data.npy");
                break;
            case "export":
                examples.Add($"{cmdName} /data/tensor output.csv");
                examples.Add($"{cmdName} /data/tensor output.npy");
                break;
            case "import":
                examples.Add($"{cmdName} /data/new-tensor data.csv");
                examples.Add($"{cmdName} /data/new-tensor data.npy");
                break;
            case "head":
                examples.Add($"{cmdName} /data/tensor");
                examples.Add($"{cmdName} /data/tensor 20");
                break;
            case "tail":
                examples.Add($"{cmdName} /data/tensor");
                examples.Add($"{cmdName} /data/tensor 10");
                break;
            case "slice":
                examples.Add($"{cmdName} /data/tensor 0:100");
                examples.Add($"{cmdName} /data/tensor 50:150");
                break;
            case "meta-set":
                examples.Add($"{cmdName} /data/tensor author \"John Doe\"");
                examples.Add($"{cmdName} /data/tensor version 1.2");
                break;
            case "meta-get":
                examples.Add($"{cmdName} /data/tensor author");
                break;
            case "meta-list":
                examples.Add($"{cmdName} /data/tensor");
                break;
            default:
                // Generic example
                if (tempCommand.Arguments.Any())
                {
                    // Uses the same bracket rule as ShowUsageSyntax, angle brackets for required
                    // and square for optional, so an optional "path" gives "[path]".
                    var args = string.Join(" ", tempCommand.Arguments.Select(a => 
                        a.Arity.MinimumNumberOfValues > 0 ? $"<{a.Name}>" : $"[{a.Name}]"));
                    examples.Add($"{cmdName} {args}");
                }
                else
                {
                    examples.Add($"{cmdName}");
                }
                break;
        }
        
        return examples;
    }
}
