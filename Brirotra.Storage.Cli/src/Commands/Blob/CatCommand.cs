/*
 * Prints a blob from storage to the console, either decoded as UTF-8 text or as a hex dump of 16
 * bytes per line with offsets and a printable-ASCII column. ConfigureArguments builds the argument
 * and option objects, ApplyParsedArguments copies their parsed values into plain fields, and
 * ExecuteCoreAsync works only from those fields, so the three must run in that order. Execution
 * resolves the path, requires a blob entry there, reads the whole blob into one array sized by its
 * reported length, and only then picks the output format.
 */
using System.CommandLine;
using System.Text;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Blob;

public class CatCommand : CommandBase
{
    private Argument<string>? _blobArgument;
    private Option<string>? _formatOption;

    public override string Name => "cat";
    public override string Description => "Display blob contents";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;
    
    public override void ConfigureArguments(Command command)
    {
        _blobArgument = new Argument<string>("blob")
        {
            Description = "Blob path",
            Arity = ArgumentArity.ExactlyOne
        };
        
        _formatOption = new Option<string>("--format", new[] { "-f" })
        {
            Description = "Output format (text, hex)",
            DefaultValueFactory = _ => "text"
        };
        
        command.Add(_blobArgument);
        command.Add(_formatOption);
    }
    
    private string _blobPath = string.Empty;
    private string _format = "text";
    
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // The null-forgiving operators assume ConfigureArguments has already created these
        // objects.
        _blobPath = parseResult.GetValue(_blobArgument!) ?? string.Empty;
        _format = parseResult.GetValue(_formatOption!) ?? "text";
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
            var blobSize = blob.Length;
            // The whole blob is held in memory at once, in an array sized by the blob's reported
            // length. An empty blob gives a zero-length buffer, and the read loop never runs.
            var buffer = new byte[blobSize];
            // Only the bytes actually read are shown below, so a stream that ends early prints fewer
            // bytes than the reported size.
            var bytesRead = 0;
            int read;
            // ReadAsync may return fewer bytes than asked for, so the loop keeps reading into the
            // unfilled tail until the buffer is full or a read returns 0.
            while (bytesRead < buffer.Length &&
                   (read = await blob.ReadAsync(buffer.AsMemory(bytesRead), cancellationToken)) > 0)
                bytesRead += read;
            
            // Lower-casing makes the match case-insensitive, so '-f HEX' selects the hex dump. Any
            // other value throws, but only after the blob has been read.
            var format = _format.ToLower();
            switch (format)
            {
                case "hex":
                    // Hex dump format
                    context.Console.WriteLine($"Blob: {sourcePath} (size: {blobSize} bytes)");
                    context.Console.WriteLine();
                    DisplayHexDump(context, buffer.AsSpan(0, bytesRead));
                    break;
                    
                case "text":
                    // Text format
                    var text = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                    context.Console.WriteLine(text);
                    break;
                    
                default:
                    throw new ArgumentException($"Unknown format: {format}. Valid formats: text, hex");
            }
        }
    }
    
    private static void DisplayHexDump(CommandContext context, ReadOnlySpan<byte> data)
    {
        const int bytesPerLine = 16;
        var sb = new StringBuilder();
        
        // Each pass renders one line for bytes i through i+15. For 20 bytes, the lines start at
        // offsets 00000000 and 00000010.
        for (var i = 0; i < data.Length; i += bytesPerLine)
        {
            sb.Clear();
            
            // Offset (8 hex digits)
            sb.Append($"{i:X8}  ");
            
            // Hex bytes (16 per line)
            var lineBytes = Math.Min(bytesPerLine, data.Length - i);
            // The loop always runs 16 slots and pads missing bytes with three spaces each. On a
            // short last line (4 of 20 bytes leaves 12 blank slots), this keeps the ASCII column
            // aligned with full lines. The extra gap after slot 7 is added even for padded slots
            // for the same reason.
            for (var j = 0; j < bytesPerLine; j++)
            {
                if (j < lineBytes)
                    sb.Append($"{data[i + j]:X2} ");
                else
                    sb.Append("   ");
                
                // Add extra space after 8 bytes
                if (j == 7)
                    sb.Append(' ');
            }
            
            // ASCII representation
            sb.Append(" ");
            for (var j = 0; j < lineBytes; j++)
            {
                var b = data[i + j];
                // Only bytes 32 through 126 are shown as characters. Control bytes and anything
                // from 127 up print as dots.
                sb.Append(b is >= 32 and < 127 ? (char)b : '.');
            }
            
            context.Console.WriteLine(sb.ToString());
        }
    }
}
