/*
 * Creates a blob at a path by opening it in write mode with optional compression settings and
 * disposing it straight away. The --compression text is mapped to a CompressionType and paired
 * with a level before the storage call. Without that option, null is passed to OpenBlobAsync
 * instead. Unlike the read commands, no RequireEntryAsync check precedes the open.
 */
using System.CommandLine;
using Brirotra.Storage;
using Brirotra.Storage.Hdf5;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Blob;

public class CreateBlobCommand : CommandBase
{
    private Argument<string>? _pathArgument;
    private Option<string>? _compressionTypeOption;
    private Option<int?>? _compressionLevelOption;
    
    private string _path = string.Empty;
    private string? _compressionType;
    private int? _compressionLevel;

    public override string Name => "create-blob";
    public override string Description => "Create a new empty blob";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;
    
    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path for new blob",
            Arity = ArgumentArity.ExactlyOne
        };
        
        _compressionTypeOption = new Option<string>("--compression", new[] { "-c" })
        {
            Description = "Compression type (none, gzip, szip, lzf)"
        };
        
        _compressionLevelOption = new Option<int?>("--compression-level")
        {
            Description = "Compression level (0-9 for gzip, default: 6)"
        };
        
        command.Add(_pathArgument);
        command.Add(_compressionTypeOption);
        command.Add(_compressionLevelOption);
    }
    
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _path = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        _compressionType = parseResult.GetValue(_compressionTypeOption!);
        _compressionLevel = parseResult.GetValue(_compressionLevelOption!);
    }
    
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_path);
        // Parsing happens before the storage call, so an unknown compression name throws before
        // anything is opened or created.
        var compression = ParseCompressionOptions(context, _compressionType, _compressionLevel);
        
        // Create blob by opening in Write mode and closing immediately
        var blob = await context.Storage.OpenBlobAsync(
            targetPath,
            EntryOpenMode.Write,
            compression,
            cancellationToken: cancellationToken
        );
        
        // Disposing the returned blob ends the write-mode open. The success message is printed
        // inside the using block, before disposal runs.
        await using (blob)
        {
            context.Console.WriteLine($"Created blob: '{targetPath}'");
        }
    }

    private CompressionOptions? ParseCompressionOptions(
        CommandContext context,
        string? compressionType,
        int? compressionLevel)
    {
        // Empty or whitespace-only text means no compression settings at all. In that case a
        // --compression-level given on its own is ignored.
        if (string.IsNullOrWhiteSpace(compressionType))
        {
            return null;
        }

        // Matching uses the invariant lower-case form, so 'GZip' and 'gzip' both map to
        // CompressionType.GZip.
        var type = compressionType.ToLowerInvariant() switch
        {
            "none" => CompressionType.None,
            "gzip" => CompressionType.GZip,
            "szip" => CompressionType.Szip,
            "lzf" => CompressionType.Lzf,
            _ => throw new ArgumentException($"Unknown compression type: {compressionType}. Valid values: none, gzip, szip, lzf")
        };

        // Default to 6 for gzip only
        var level = compressionLevel ?? (type == CompressionType.GZip ? 6 : 0);

        // When no level was given, gzip falls back to 6 and the other types to 0. An explicit
        // level passes through with no range check. For example, '-c lzf' yields (Lzf, 0) and '-c
        // gzip --compression-level 9' yields (GZip, 9).
        return new CompressionOptions(type, level);
    }
}
