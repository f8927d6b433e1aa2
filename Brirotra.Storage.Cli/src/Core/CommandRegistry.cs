/*
 * Keeps the command lookup table: each command is stored under its name and under every alias in a
 * case-insensitive dictionary, so Find resolves "LS" the same as "ls". RegisterAll fills the table
 * with the fixed command set and passes the registry itself to the help command. GetAllCommands
 * reduces the alias entries back to one entry per command instance.
 */
namespace Brirotra.Storage.Cli.Core;

using Brirotra.Storage.Cli.Commands.Blob;
using Brirotra.Storage.Cli.Commands.Metadata;
using Brirotra.Storage.Cli.Commands.Schema;
using Brirotra.Storage.Cli.Commands.Session;
using Brirotra.Storage.Cli.Commands.Storage;
using Brirotra.Storage.Cli.Commands.System;
using Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Maintains the catalogue of available commands.
/// </summary>
public class CommandRegistry
{
    /// <summary>
    /// OrdinalIgnoreCase makes names and aliases that differ only in case the same key.
    /// </summary>
    private readonly Dictionary<string, ICommand> _commands = new(StringComparer.OrdinalIgnoreCase);

    public void Register(ICommand command)
    {
        // The indexer replaces rather than throws, so a later command with the same name or alias
        // silently takes over that key.
        _commands[command.Name] = command;

        foreach (string alias in command.Aliases)
        {
            _commands[alias] = command;
        }
    }

    /// <summary>
    /// Because a later Register wins on key clashes, the order of these calls decides which command
    /// owns a shared name or alias.
    /// </summary>
    public void RegisterAll()
    {
        // System commands
        Register(new HelpCommand(this));
        Register(new VersionCommand());
        Register(new ExitCommand());
        Register(new OpenCommand());
        Register(new CloseCommand());
        Register(new FlushCommand());
        Register(new SizeCommand());
        Register(new LpwdCommand());
        Register(new LcdCommand());
        Register(new LlsCommand());

        // Storage commands
        Register(new PwdCommand());
        Register(new CdCommand());
        Register(new LsCommand());
        Register(new TreeCommand());
        Register(new InfoCommand());

        // Tensor commands
        Register(new HeadCommand());
        Register(new SliceCommand());
        Register(new TailCommand());
        Register(new CreateTensorCommand());
        Register(new AppendCommand());
        Register(new ExportCsvCommand());
        Register(new ExportNpyCommand());
        Register(new ExportWavCommand());
        Register(new ImportCsvCommand());
        Register(new ImportNpyCommand());
        Register(new ImportWavCommand());
        Register(new SetDimCommand());
        Register(new ReshapeCommand());
        Register(new TransposeCommand());

        // Metadata commands
        Register(new MetaListCommand());
        Register(new MetaGetCommand());
        Register(new MetaExportCommand());
        Register(new MetaSetCommand());
        Register(new MetaRmCommand());
        Register(new MetaClearCommand());
        Register(new MetaTypeCommand());

        // File operations
        Register(new MkdirCommand());
        Register(new RmCommand());
        Register(new MvCommand());
        Register(new CpCommand());

        // Blob commands
        Register(new CreateBlobCommand());
        Register(new ImportBlobCommand());
        Register(new ExportBlobCommand());
        Register(new CatCommand());

        // Session commands
        Register(new ImportSessionCommand());

        // Schema commands
        Register(new ShowSchemaCommand());
        Register(new InitSchemaCommand());
        Register(new SetSchemaCommand());
        Register(new RemoveSchemaCommand());
        Register(new ValidateSchemaCommand());
    }

    public ICommand? Find(string name)
    {
        // Returns null for an unknown name, since TryGetValue leaves the out value as default.
        _commands.TryGetValue(name, out ICommand? command);
        return command;
    }

    public IEnumerable<ICommand> GetAllCommands()
    {
        // Distinct drops the repeated values created by aliases, as long as ICommand instances
        // compare by reference. The order follows the dictionary's enumeration.
        return _commands.Values.Distinct();
    }
}
