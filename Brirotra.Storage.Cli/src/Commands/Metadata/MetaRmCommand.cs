/*
 * Removes one metadata key from an existing entry, failing if the key is absent. It calls
 * RequireEntryAsync, GetMetadataAsync and RemoveMetadataAsync in that order. The metadata read
 * serves only to confirm that the key exists before the separate removal call.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Metadata;

public class MetaRmCommand : CommandBase
{
    private Argument<string>? _pathArgument;
    private Argument<string>? _keyArgument;

    public override string Name => "meta-rm";
    public override string Description => "Remove a metadata key";
    public override string[] Aliases => new[] { "meta-remove", "meta-delete" };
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
            Description = "Metadata key to remove",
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
        _key = parseResult.GetValue(_keyArgument!) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);

        await RequireEntryAsync(context, targetPath, cancellationToken);

        var metadata = await context.Storage.GetMetadataAsync(targetPath, cancellationToken);
        // The lookup follows the dictionary's own key comparer. A missing key gets a console error
        // and then a KeyNotFoundException, so the removal call is never made.
        if (!metadata.ContainsKey(_key))
        {
            context.Console.WriteError($"Metadata key '{_key}' not found for '{targetPath}'");
            throw new KeyNotFoundException($"Metadata key '{_key}' not found.");
        }

        await context.Storage.RemoveMetadataAsync(targetPath, _key, cancellationToken);
        context.Console.WriteLine($"Metadata key '{_key}' removed from '{targetPath}'");
    }
}
