/*
 * Implements the "meta-export" command, which serializes the metadata of one entry to indented
 * JSON. ConfigureArguments registers a required path and an optional output file, and
 * ApplyParsedArguments copies both. ExecuteCoreAsync resolves the path, requires the entry, builds
 * a JSON object with the path and the sorted metadata, and writes it to the file or prints it.
 */
using System.CommandLine;
using System.Text.Json;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Metadata;

/// <summary>
/// Writes the metadata of an entry as JSON, to a file or, without one, to the console.
/// </summary>
public class MetaExportCommand : CommandBase
{
    private Argument<string>? _pathArgument;
    private Argument<string>? _fileArgument;

    public override string Name => "meta-export";
    public override string Description => "Export the metadata of an entry as JSON";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to entry",
            Arity = ArgumentArity.ExactlyOne
        };

        _fileArgument = new Argument<string>("file")
        {
            Description = "Output JSON file (defaults to the console)",
            Arity = ArgumentArity.ZeroOrOne
        };

        command.Add(_pathArgument);
        command.Add(_fileArgument);
    }

    private string _targetPath = string.Empty;
    private string? _outputFile;

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        // There is no fallback here: an omitted file stays null, and the export then goes to the
        // console.
        _outputFile = parseResult.GetValue(_fileArgument!);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);
        await RequireEntryAsync(context, targetPath, cancellationToken);

        var metadata = await context.Storage!.GetMetadataAsync(targetPath, cancellationToken);
        // The anonymous object becomes {"path": ..., "metadata": {...}}, with the keys sorted so
        // that the output order does not depend on storage order; keys b and a come out as a, then
        // b.
        var json = JsonSerializer.Serialize(new
        {
            path = targetPath.ToString(),
            metadata = metadata.OrderBy(k => k.Key).ToDictionary(k => k.Key, v => v.Value)
        }, new JsonSerializerOptions { WriteIndented = true });

        // Both a null and an empty file name choose the console, and in that case only the JSON is
        // printed, with no summary line.
        if (string.IsNullOrEmpty(_outputFile))
        {
            context.Console.WriteLine(json);
            return;
        }

        // WriteAllTextAsync replaces any existing file; the summary line is printed only after the
        // write has succeeded.
        await File.WriteAllTextAsync(_outputFile, json, cancellationToken);
        context.Console.WriteLine($"Exported {metadata.Count} metadata entries of '{targetPath}' to {_outputFile}");
    }
}
