/*
 * Copies a blob's bytes out of storage into a file on the host filesystem. The blob path is
 * resolved through the command context and must name an existing blob. The destination path is
 * handed to File.Create as given, so a relative path is taken from the process's working
 * directory.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Blob;

/// <summary>
/// Export blob contents to a host file.
/// </summary>
public class ExportBlobCommand : CommandBase
{
    private Argument<string>? _blobArgument;
    private Argument<string>? _fileArgument;

    public override string Name => "export-blob";
    public override string Description => "Export blob contents to a file";
    public override string[] Aliases => new[] { "get" };
    public override bool RequiresStorage => true;
    
    public override void ConfigureArguments(Command command)
    {
        _blobArgument = new Argument<string>("blob")
        {
            Description = "Source blob path",
            Arity = ArgumentArity.ExactlyOne
        };
        
        _fileArgument = new Argument<string>("file")
        {
            Description = "Destination file path",
            Arity = ArgumentArity.ExactlyOne
        };
        
        command.Add(_blobArgument);
        command.Add(_fileArgument);
    }
    
    private string _blobPath = string.Empty;
    private string _outputFile = string.Empty;

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _blobPath = parseResult.GetValue(_blobArgument!) ?? string.Empty;
        _outputFile = parseResult.GetValue(_fileArgument!) ?? string.Empty;
    }
    
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var sourcePath = context.ResolvePathArgument(_blobPath);
        
        await RequireEntryAsync(context, sourcePath, cancellationToken, EntryType.Blob);
        
        var blob = await context.Storage.OpenBlobAsync(
            sourcePath,
            EntryOpenMode.Read,
            cancellationToken: cancellationToken
        );
        
        await using (blob)
        {
            // The size is captured before copying and is what the message reports, not a count of
            // bytes actually copied.
            var blobSize = blob.Length;
            
            // File.Create makes the file or truncates an existing one to zero length, so an
            // earlier file at that path is overwritten. The file is created only after the blob
            // has been opened successfully.
            await using (var outputStream = File.Create(_outputFile))
            {
                // Copying streams in chunks, so unlike cat the whole blob is never held in memory
                // at once.
                await blob.CopyToAsync(outputStream, cancellationToken);
                await outputStream.FlushAsync(cancellationToken);
                context.Console.WriteLine($"Downloaded {blobSize} bytes from '{sourcePath}' to '{_outputFile}'");
            }
        }
    }
}
