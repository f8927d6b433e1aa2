/*
 * Prints the size of the open storage file as seen by the file system, using the absolute path
 * OpenCommand stored on the context. The size is shown both formatted and as an exact byte count.
 */
using System;
using System.CommandLine;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Shows storage file size information.
/// </summary>
public class SizeCommand : CommandBase
{
    public override string Name => "size";
    public override string Description => "Show storage file size";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    protected override Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        try
        {
            var filePath = context.OpenFilePath;
            
            // A missing path, or a file no longer on disk, only produces a warning and the command
            // ends normally.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                context.Console.WriteWarning("Unable to determine file size");
                return Task.CompletedTask;
            }

            var fileInfo = new FileInfo(filePath);
            var sizeBytes = fileInfo.Length;
            var formattedSize = FormatBytes(sizeBytes);

            context.Console.WriteLine($"File: {filePath}");
            // N0 adds group separators with no decimals; for example, 1048576 prints as
            // "1,048,576" under an English culture.
            context.Console.WriteLine($"Size: {formattedSize} ({sizeBytes:N0} bytes)");
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Failed to get file size: {ex.Message}");
            // The error is printed and then rethrown, so the caller still sees the failure.
            throw;
        }

        return Task.CompletedTask;
    }
}
