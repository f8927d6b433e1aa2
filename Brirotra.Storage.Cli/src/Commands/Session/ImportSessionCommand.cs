/*
 * Resolves a file or directory argument to .imsession files, parses each one with ImsessionParser,
 * and converts it with ImsessionConverter into a SessionImportDto. Label vocabularies are then
 * injected, and the sessions are written through StorageService while a Spectre progress bar runs.
 * ConfigureArguments must run before ApplyParsedArguments, because the latter reads values through
 * the Argument and Option instances created there. ApplyParsedArguments in turn fills the private
 * fields that ExecuteCoreAsync reads. A dry run stops after parsing and vocabulary injection and
 * never creates a StorageService.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Services;
using Brirotra.Storage.Services.DTOs;
using Spectre.Console;

namespace Brirotra.Storage.Cli.Commands.Session;

/// <summary>
/// Import a session from .imsession file into storage using StorageService.
/// </summary>
public class ImportSessionCommand : CommandBase
{
    /// <summary>
    /// These hold the parsed command-line values; ApplyParsedArguments sets them and
    /// ExecuteCoreAsync and FindImsessionFiles read them.
    /// </summary>
    private string _path = string.Empty;
    private string? _basePath;
    private bool _recursive;
    private bool _overwrite;
    private bool _dryRun;

    // Argument declarations
    private Argument<string> _pathArgument = null!;

    // Option declarations
    private Option<string?> _basePathOption = null!;
    private Option<bool> _recursiveOption = null!;
    private Option<bool> _overwriteOption = null!;
    private Option<bool> _dryRunOption = null!;

    /// <inheritdoc/>
    public override string Name => "import-session";

    /// <inheritdoc/>
    public override string Description => "Import .imsession file(s) into storage using StorageService";

    /// <inheritdoc/>
    public override string[] Aliases => [];

    /// <inheritdoc/>
    public override string Category => "Session";

    /// <inheritdoc/>
    public override bool RequiresStorage => true;

    /// <inheritdoc/>
    public override void ConfigureArguments(Command command)
    {
        // ExactlyOne makes parsing fail when the path is absent, so ExecuteCoreAsync always sees a
        // user-supplied path string.
        _pathArgument = new Argument<string>("path")
        {
            Description = ".imsession file or directory containing .imsession files",
            Arity = ArgumentArity.ExactlyOne
        };

        _basePathOption = new Option<string?>("--base-path", "-b")
        {
            Description = "Base path in storage where sessions will be imported (default: root)"
        };

        _recursiveOption = new Option<bool>("--recursive", "-r")
        {
            Description = "Recursively scan directories for .imsession files"
        };

        _overwriteOption = new Option<bool>("--overwrite", "-f")
        {
            Description = "Overwrite existing sessions/tracks if they already exist"
        };

        _dryRunOption = new Option<bool>("--dry-run", "-n")
        {
            Description = "Parse and validate files without actually importing"
        };

        // Registering these exact instances lets ApplyParsedArguments look their values up in the
        // ParseResult; a fresh instance would not match.
        command.Add(_pathArgument);
        command.Add(_basePathOption);
        command.Add(_recursiveOption);
        command.Add(_overwriteOption);
        command.Add(_dryRunOption);
    }

    /// <inheritdoc/>
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _path = parseResult.GetValue(_pathArgument) ?? string.Empty;
        // When --base-path is omitted, the value becomes "/", so the import targets the storage
        // root.
        _basePath = parseResult.GetValue(_basePathOption) ?? "/";
        _recursive = parseResult.GetValue(_recursiveOption);
        _overwrite = parseResult.GetValue(_overwriteOption);
        _dryRun = parseResult.GetValue(_dryRunOption);
    }

    /// <inheritdoc/>
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // Relative paths are resolved against the process's current directory before the file or
        // directory check.
        var fullPath = Path.GetFullPath(_path);
        var imsessionFiles = FindImsessionFiles(fullPath);

        // An empty list covers three cases: a missing path, a single file without the .imsession
        // extension, and a directory with no matches. Only the first two print their own message
        // beforehand.
        if (imsessionFiles.Count == 0)
        {
            AnsiConsole.MarkupLine("[red]No .imsession files found[/]");
            throw new FileNotFoundException("No .imsession files found");
        }

        AnsiConsole.MarkupLine($"[cyan]Found {imsessionFiles.Count} .imsession file(s)[/]");

        // Parse and convert all .imsession files to DTOs
        var sessions = new List<SessionImportDto>();
        foreach (var filePath in imsessionFiles)
        {
            try
            {
                // Markup.Escape keeps brackets in file names, track names or error text from being
                // read as Spectre markup.
                AnsiConsole.MarkupLine($"[dim]Parsing: {Markup.Escape(Path.GetFileName(filePath))}[/]");
                var imsessionData = ImsessionParser.Parse(filePath);
                var sessionDto = ImsessionConverter.Convert(imsessionData);
                AnsiConsole.MarkupLine($"  [green]✓[/] Session: [bold]{Markup.Escape(sessionDto.Path.Name)}[/] ({sessionDto.Tracks.Count} tracks)");
                foreach (var track in sessionDto.Tracks)
                {
                    AnsiConsole.MarkupLine($"    - {Markup.Escape(track.Name ?? string.Empty)} ({track.EntryType})");
                }
                sessions.Add(sessionDto);
            }
            catch (Exception ex)
            {
                AnsiConsole.MarkupLine($"  [red]✗[/] Failed to parse: {Markup.Escape(ex.Message)}");
                // In a real import, the first parse failure aborts before anything reaches
                // storage. In a dry run the failure is only printed, so every file still gets
                // checked.
                if (!_dryRun)
                {
                    // Only the message of the parse error is carried over, prefixed with the file
                    // name.
                    throw new InvalidDataException($"Failed to parse {Path.GetFileName(filePath)}: {ex.Message}");
                }
                // In dry run, continue with other files
            }
        }

        // This can only trigger in a dry run where every file failed. Outside a dry run, any
        // failure already threw, and at least one file was found.
        if (sessions.Count == 0)
        {
            AnsiConsole.MarkupLine("[red]No valid sessions to import[/]");
            throw new InvalidOperationException("No valid sessions to import");
        }

        if (_dryRun)
        {
            // This variant receives only the sessions, not context.Storage, so the dry run works
            // without the target location.
            sessions = LabelVocabularyResolver.InjectLabelVocabularies(sessions).ToList();
            AnsiConsole.MarkupLine($"\n[yellow]Dry run - {sessions.Count} session(s) validated successfully[/]");
            return;
        }

        // Create StorageService and import
        var storageService = new StorageService(context.Storage);

        // The finally block disposes the service even when vocabulary reconciliation or the import
        // throws.
        try
        {
            var importOptions = new ImportOptions
            {
                BasePath = new StoragePath(_basePath ?? "/"),
                OverwriteExisting = _overwrite,
                IncludeSourceMetadata = true
            };
            // Unlike the dry run, this passes the storage and the target base path, and it
            // replaces the session list before the import uses it.
            sessions = (await LabelVocabularyResolver.InjectAndReconcileLabelVocabulariesAsync(
                sessions,
                context.Storage,
                importOptions.BasePath,
                cancellationToken)).ToList();

            AnsiConsole.MarkupLine($"\n[cyan]Importing {sessions.Count} session(s) to storage...[/]");
            await AnsiConsole.Progress()
                .Columns(new ProgressColumn[]
                {
                    new TaskDescriptionColumn(),
                    new ProgressBarColumn(),
                    new PercentageColumn(),
                    new SpinnerColumn()
                })
                .StartAsync(async ctx =>
                {
                    // The reporter yields fractions that are scaled to the 0–100 bar; for example,
                    // a report of 0.25 sets the value to 25.
                    var task = ctx.AddTask("[green]Importing sessions[/]", maxValue: 100);
                    var progress = new Progress<double>(p => task.Value = p * 100);

                    try
                    {
                        await storageService.ImportSessionsAsync(sessions, importOptions, progress, cancellationToken);
                        task.StopTask();
                    }
                    catch (Exception ex)
                    {
                        // Stopping the task before printing keeps the error text from mixing with
                        // the live progress display.
                        task.StopTask();
                        AnsiConsole.MarkupLine($"\n[red]Import failed: {Markup.Escape(ex.Message)}[/]");
                        if (ex.InnerException != null)
                        {
                            AnsiConsole.MarkupLine($"[dim]{Markup.Escape(ex.InnerException.Message)}[/]");
                        }
                        // The rethrow keeps the original stack, skips the success output below,
                        // and leaves disposal to the finally block.
                        throw;
                    }
                });

            AnsiConsole.MarkupLine($"[green]✓ Successfully imported {sessions.Count} session(s)[/]");
            AnsiConsole.MarkupLine("\n[cyan]Imported sessions:[/]");
            foreach (var session in sessions)
            {
                // The listed paths are rebuilt from --base-path and each session's name rather
                // than read back from storage.
                var sessionPath = new StoragePath(_basePath ?? "/").Combine(session.Path.Name);
                AnsiConsole.MarkupLine($"  • {Markup.Escape(sessionPath.ToString())}");
            }
        }
        finally
        {
            if (storageService != null)
            {
                await storageService.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Returns an empty list instead of throwing when nothing matches, and ExecuteCoreAsync turns
    /// that into its error. The single-file extension check ignores case, while matching of the
    /// directory pattern depends on the file system.
    /// </summary>
    private List<string> FindImsessionFiles(string path)
    {
        var files = new List<string>();

        if (File.Exists(path))
        {
            // Single file
            if (Path.GetExtension(path).Equals(".imsession", StringComparison.OrdinalIgnoreCase))
            {
                files.Add(path);
            }
            else
            {
                AnsiConsole.MarkupLine($"[yellow]Warning: File does not have .imsession extension: {path}[/]");
            }
        }
        else if (Directory.Exists(path))
        {
            // Directory - find .imsession files
            var searchOption = _recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Only the top directory is searched unless --recursive was given.
            files.AddRange(Directory.GetFiles(path, "*.imsession", searchOption));
        }
        else
        {
            AnsiConsole.MarkupLine($"[red]Path not found: {path}[/]");
        }

        return files;
    }
}
