/*
 * Implements the "meta-get" command, also reachable as "meta-show", which prints the value of a
 * single metadata key of an entry. The path and key arguments are both required and are copied by
 * ApplyParsedArguments. ExecuteCoreAsync resolves the path, requires the entry, loads all of its
 * metadata and formats the one value asked for.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Metadata;

/// <summary>
/// Shows the full value of one metadata key; arrays print one item per line.
/// </summary>
public class MetaGetCommand : CommandBase
{
    private Argument<string>? _pathArgument;
    private Argument<string>? _keyArgument;

    public override string Name => "meta-get";
    public override string Description => "Show the full value of a metadata key";
    public override string[] Aliases => new[] { "meta-show" };
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to entry",
            Arity = ArgumentArity.ExactlyOne
        };

        _keyArgument = new Argument<string>("key")
        {
            Description = "Metadata key to show",
            Arity = ArgumentArity.ExactlyOne
        };

        command.Add(_pathArgument);
        command.Add(_keyArgument);
    }

    private string _targetPath = string.Empty;
    private string _key = string.Empty;

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        // A missing key becomes an empty string, which then fails the lookup below unless an empty
        // key is stored.
        _key = parseResult.GetValue(_keyArgument!) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);
        await RequireEntryAsync(context, targetPath, cancellationToken);

        var metadata = await context.Storage!.GetMetadataAsync(targetPath, cancellationToken);
        // All metadata is loaded and searched in memory; the key must match as the dictionary
        // compares it.
        if (!metadata.TryGetValue(_key, out var value))
        {
            // An absent key ends the command with an exception instead of printing an empty value.
            throw new KeyNotFoundException($"Metadata key '{_key}' not found for '{targetPath}'.");
        }

        context.Console.WriteLine(MetadataFormatters.FormatFull(value));
    }
}
