/*
 * Uploads a local file into a storage blob, choosing the destination path, compression settings
 * and content type from command-line input. ConfigureArguments registers the symbols,
 * ApplyParsedArguments copies parsed values into fields, and ExecuteCoreAsync reads those fields,
 * so the three must run in that order. Execution opens the blob for writing and streams the file
 * into it. It then stores any media metadata extracted from the file as entries on the same path
 * and prints them.
 */
using System.CommandLine;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Exceptions;
using Brirotra.Storage.Cli.Utilities;
using Brirotra.Storage.Services;

namespace Brirotra.Storage.Cli.Commands.Blob;

/// <summary>
/// Command to import file contents into a blob.
/// </summary>
public class ImportBlobCommand : CommandBase
{
    /// <summary>
    /// These fields stay at their initial values until ApplyParsedArguments runs. The nullable ones
    /// remain null when the option was not given on the command line.
    /// </summary>
    private string _sourceFile = string.Empty;
    private string _blobPath = string.Empty;
    private string? _compressionType;
    private int? _compressionLevel;
    private string? _contentTypeStr;

    /// <summary>
    /// Assigned only in ConfigureArguments. ApplyParsedArguments looks values up through these same
    /// instances, so it must run after configuration.
    /// </summary>
    private Argument<string> _fileArgument = null!;
    private Argument<string> _blobArgument = null!;
    private Option<string> _compressionTypeOption = null!;
    private Option<int?> _compressionLevelOption = null!;
    private Option<string> _contentTypeOption = null!;

    /// <inheritdoc/>
    public override string Name => "import-blob";

    /// <inheritdoc/>
    public override string Description => "Import file contents into a blob";

    /// <inheritdoc/>
    public override string[] Aliases => new[] { "put" };

    /// <inheritdoc/>
    public override bool RequiresStorage => true;

    /// <summary>
    /// Configures symbols that this command handles.
    /// </summary>
    /// <param name="command">Command to configure</param>
    public override void ConfigureArguments(Command command)
    {
        _fileArgument = new Argument<string>("file")
        {
            Description = "Source file to upload",
            Arity = ArgumentArity.ExactlyOne
        };
        // Zero-or-one arity lets the blob be omitted, which triggers the filename fallback in
        // ExecuteCoreAsync.
        _blobArgument = new Argument<string>("blob")
        {
            Description = "Destination blob path (default: current directory + filename)",
            Arity = ArgumentArity.ZeroOrOne
        };

        _compressionTypeOption = new Option<string>("--compression", "-c")
        {
            Description = "Compression type (none, gzip, szip, lzf)"
        };
        _compressionLevelOption = new Option<int?>("--compression-level")
        {
            Description = "Compression level (0-9 for gzip, default: 6)"
        };
        _contentTypeOption = new Option<string>("--content-type", "-t")
        {
            Description = "Content type: Generic, Audio, Video, Image, Sensor, Text, Features, Annotations, Model. Auto-detected from file extension if not specified."
        };

        command.Add(_fileArgument);
        command.Add(_blobArgument);
        command.Add(_compressionTypeOption);
        command.Add(_compressionLevelOption);
        command.Add(_contentTypeOption);
    }

    /// <summary>
    /// Applies parsed System.CommandLine values.
    /// </summary>
    /// <param name="parseResult">Parse result</param>
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _sourceFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _blobPath = parseResult.GetValue(_blobArgument) ?? string.Empty;
        _compressionType = parseResult.GetValue(_compressionTypeOption);
        _compressionLevel = parseResult.GetValue(_compressionLevelOption);
        _contentTypeStr = parseResult.GetValue(_contentTypeOption);
    }

    /// <inheritdoc/>
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var sourceFileInfo = RequireFile(context, _sourceFile);
        // The size is read before the upload and reported once the copy finishes.
        var fileSize = sourceFileInfo.Length;

        // Determine target path: if not specified, use filename
        string blobPathStr;
        if (string.IsNullOrEmpty(_blobPath))
        {
            // Only the last path segment is kept, so "data/run1.wav" becomes "run1.wav", appended
            // to the session's current path.
            var fileName = Path.GetFileName(_sourceFile);
            var currentPath = context.CurrentPath;
            var combined = currentPath.Combine(fileName);
            blobPathStr = combined.ToString();
        }
        else
        {
            blobPathStr = _blobPath;
        }

        // Both the derived and the explicit path go through ResolvePathArgument before use.
        var targetPath = context.ResolvePathArgument(blobPathStr);

        // Parse compression options
        var compressionOptions = ParseCompressionOptions(context, _compressionType, _compressionLevel);

        // Parse or auto-detect content type
        ContentType contentType;
        // A blank or whitespace-only value counts as unspecified and falls through to
        // extension-based detection.
        if (!string.IsNullOrWhiteSpace(_contentTypeStr))
        {
            var parsedContentType = ContentTypeHelper.ParseContentType(_contentTypeStr);
            // On a failed parse the error and the list of valid names are printed, then the throw
            // stops the command before any blob is opened.
            if (!parsedContentType.HasValue)
            {
                context.Console.WriteError($"Invalid content type '{_contentTypeStr}'.");
                context.Console.WriteLine($"Valid types: {ContentTypeHelper.GetContentTypeNamesForDisplay()}");
                throw new ArgumentException($"Invalid content type: {_contentTypeStr}");
            }
            contentType = parsedContentType.Value;
        }
        else
        {
            // Auto-detect from file extension
            contentType = ContentTypeHelper.AutoDetectFromFileExtension(_sourceFile);
        }

        // Using declarations dispose at the end of the method in reverse order, so the blob stays
        // open until after the metadata below has been written.
        await using var blob = await context.Storage.OpenBlobAsync(targetPath, EntryOpenMode.Write,
            compressionOptions, contentType, cancellationToken);

        await using var sourceStream = File.OpenRead(_sourceFile);
        await sourceStream.CopyToAsync(blob, cancellationToken);

        context.Console.WriteLine($"Uploaded {fileSize} bytes to '{targetPath}'");

        // Auto-extract and store media metadata based on file type (if applicable)
        var mediaMetadata = MediaMetadataExtractor.ExtractMetadata(_sourceFile);
        // A null or empty result skips both storing metadata and printing the report.
        if (mediaMetadata != null && mediaMetadata.Count > 0)
        {
            foreach (var metadata in mediaMetadata)
            {
                await context.Storage.SetMetadataAsync(targetPath, metadata.Key, metadata.Value, cancellationToken);
            }

            context.Console.WriteLine();
            context.Console.WriteLine("Auto-detected metadata:");
            foreach (var metadata in mediaMetadata)
            {
                // Doubles are shown with two decimals, so 3.14159 prints as "3.14". Ints and
                // strings print as-is, and anything else goes through ToString.
                var formattedValue = metadata.Value switch
                {
                    double d => $"{d:F2}",
                    int i => i.ToString(),
                    string s => s,
                    _ => metadata.Value.ToString()
                };
                context.Console.WriteLine($"  {metadata.Key}: {formattedValue}");
            }
        }
    }

    private CompressionOptions? ParseCompressionOptions(CommandContext context, string? compressionType, int? compressionLevel)
    {
        // With no compression type, null is returned and no compression options reach
        // OpenBlobAsync; any given level is then ignored.
        if (string.IsNullOrWhiteSpace(compressionType))
            return null;

        // Matching is case-insensitive, so "GZIP" selects gzip, and any unlisted name throws.
        var algorithm = compressionType.ToLowerInvariant() switch
        {
            "none" => CompressionType.None,
            "gzip" => CompressionType.GZip,
            "szip" => CompressionType.SZip,
            "lzf" => CompressionType.LZF,
            _ => throw new ArgumentException($"Unknown compression type: {compressionType}. Valid values: none, gzip, szip, lzf")
        };

        // An unset level defaults to 6 for gzip and 0 otherwise. An explicit level is passed
        // through unchanged, so "--compression lzf --compression-level 9" yields level 9.
        var level = compressionLevel ?? (algorithm == CompressionType.GZip ? 6 : 0);
        return new CompressionOptions(algorithm, level);
    }
}
