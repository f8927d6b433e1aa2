/*
 * Implements a CLI command that resolves a path argument, loads the entry at that path and prints
 * a report chosen by the entry's type. Directories get counts of their children. Tensors and blobs
 * get size, compression, chunk size and metadata, and tensors also get shape, dimension names and
 * labels, data type and time range. ApplyParsedArguments reads the argument object that
 * ConfigureArguments creates, so it must run after it. ExecuteCoreAsync then works only from the
 * stored path string. If opening or reading a tensor or blob stream fails, the failure becomes a
 * warning, printed after the lines already taken from the entry record.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
/// Show detailed information about a storage entry.
/// </summary>
public class InfoCommand : CommandBase
{
    /// <summary>
    /// Holds an empty string rather than null when no path was given, and is passed unchanged to
    /// ResolvePathArgument.
    /// </summary>
    private string _targetPath = string.Empty;
    /// <summary>
    /// Stays null until ConfigureArguments assigns it, so ApplyParsedArguments depends on that call
    /// having happened first.
    /// </summary>
    private Argument<string> _pathArgument = null!;

    public override string Name => "info";
    public override string Description => "Show detailed information about an entry";
    public override string[] Aliases => new[] { "stat", "details" };
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        // ZeroOrOne arity lets the command be invoked with no path at all.
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to get information about (defaults to current directory)",
            Arity = ArgumentArity.ZeroOrOne
        };
        command.Add(_pathArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // The null-coalescing keeps _targetPath non-null when the optional argument is absent.
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        StoragePath targetPath = context.ResolvePathArgument(_targetPath);
        // The entry is fetched first because its Type decides which report the switch below
        // prints.
        StorageEntry entry = await RequireEntryAsync(context, targetPath, cancellationToken).ConfigureAwait(false);

        switch (entry.Type)
        {
            case EntryType.Directory:
                // The child counts shown in the directory report come only from this listing; the
                // entry itself contributes just its path and metadata.
                StorageEntry[] directoryEntries = await context.Storage.ListAsync(targetPath, false, true, cancellationToken).ConfigureAwait(false);
                DisplayDirectoryInfo(context, entry, directoryEntries.ToList());
                break;

            case EntryType.Tensor:
                await DisplayTensorInfo(context, entry, cancellationToken).ConfigureAwait(false);
                break;

            case EntryType.Blob:
                await DisplayBlobInfo(context, entry, cancellationToken).ConfigureAwait(false);
                break;

            // Types other than the three handled ones get only their path and type, with no sizes
            // or metadata.
            default:
                context.Console.WriteLine($"Path: {entry.Path}");
                context.Console.WriteLine($"Type: {entry.Type}");
                break;
        }
    }

    private void DisplayDirectoryInfo(CommandContext context, StorageEntry entry, List<StorageEntry> entries)
    {
        context.Console.WriteLine($"Path: {entry.Path}");
        context.Console.WriteLine("Type: Directory");
        context.Console.WriteLine();

        // Total below is the full list count, so children of any other type are included in Total
        // without appearing in any of these three rows.
        int directoryCount = entries.Count(e => e.Type == EntryType.Directory);
        int tensorCount = entries.Count(e => e.Type == EntryType.Tensor);
        int blobCount = entries.Count(e => e.Type == EntryType.Blob);

        context.Console.WriteLine("Contents:");
        context.Console.WriteLine($"  Directories: {directoryCount}");
        context.Console.WriteLine($"  Tensors:     {tensorCount}");
        context.Console.WriteLine($"  Blobs:       {blobCount}");
        context.Console.WriteLine($"  Total:       {entries.Count}");

        // Display metadata if present
        if (entry.Metadata != null && entry.Metadata.Count > 0)
        {
            DisplayMetadataTable(context, entry.Metadata);
        }
    }

    private async Task DisplayTensorInfo(CommandContext context, StorageEntry entry, CancellationToken cancellationToken)
    {
        context.Console.WriteLine($"Path: {entry.Path}");
        context.Console.WriteLine("Type: Tensor");

        // Display content type
        var icon = ContentTypeHelper.GetIcon(entry.ContentType);
        context.Console.WriteLine($"Content Type: {icon} {entry.ContentType}");

        context.Console.WriteLine();

        // Sizes and modification time come from the entry record, so they print even when opening
        // the stream below fails.
        DisplaySizeInfo(context, entry.ByteSize, entry.PhysicalSize);

        if (entry.ModifiedUtc.HasValue)
        {
            context.Console.WriteLine($"Modified: {entry.ModifiedUtc.Value:u}");
        }

        context.Console.WriteLine();

        // Open tensor to get detailed information
        try
        {
            // await using disposes the stream when the try block ends, including when a later line
            // throws. The catch covers both the open and every display step, so partial tensor
            // output may come before the warning.
            await using TensorStream tensor = await context.Storage.OpenTensorAsync(entry.Path, throwIfNotFound: true, cancellationToken: cancellationToken).ConfigureAwait(false);

            context.Console.WriteLine($"Shape:     {tensor.StorageShape}");
            DisplayDimensionDetails(context, tensor.StorageShape);
            context.Console.WriteLine($"Count:     {tensor.Count}");
            context.Console.WriteLine($"Data Type: {tensor.Type}");
            context.Console.WriteLine($"Mode:      {tensor.Mode}");

            // Show time range for time-coded tensors
            if (tensor.IsTimeCoded && tensor.Count > 0)
            {
                await DisplayTimeRangeAsync(context, tensor, cancellationToken).ConfigureAwait(false);
            }

            // Show Q/D format parameters
            if (tensor.Type.IsQFormat())
            {
                context.Console.WriteLine($"Shifted:   {tensor.Shifted}");
            }
            else if (tensor.Type.IsDFormat())
            {
                context.Console.WriteLine($"Scale:     {tensor.Scale}");
                context.Console.WriteLine($"Offset:    {tensor.Offset}");
            }

            // Show frequency
            if (tensor.Frequency.HasValue)
            {
                context.Console.WriteLine($"Frequency: {tensor.Frequency.Value} Hz");
            }

            context.Console.WriteLine($"Compression: {FormatCompression(tensor.Compression)}");
            // N0 adds digit grouping with no decimals, for example 65536 prints as 65,536 in a
            // culture using comma separators.
            context.Console.WriteLine($"Chunk Size:  {tensor.ChunkSize:N0} samples per chunk");

            // Display metadata if present
            if (tensor.Metadata.Count > 0)
            {
                DisplayMetadataTable(context, tensor.Metadata);
            }
        }
        catch (Exception ex)
        {
            context.Console.WriteWarning($"Could not open tensor: {ex.Message}");
        }
    }

    private async Task DisplayBlobInfo(CommandContext context, StorageEntry entry, CancellationToken cancellationToken)
    {
        context.Console.WriteLine($"Path: {entry.Path}");
        context.Console.WriteLine("Type: Blob");

        // Display content type
        var icon = ContentTypeHelper.GetIcon(entry.ContentType);
        context.Console.WriteLine($"Content Type: {icon} {entry.ContentType}");

        context.Console.WriteLine();

        DisplaySizeInfo(context, entry.ByteSize, entry.PhysicalSize);

        if (entry.ModifiedUtc.HasValue)
        {
            context.Console.WriteLine($"Modified: {entry.ModifiedUtc.Value:u}");
        }

        context.Console.WriteLine();
        
        // Open blob to get detailed information
        try
        {
            // Like the tensor path, any failure while opening or printing is reduced to a warning
            // after the entry-level lines.
            await using BlobStream blob = await context.Storage.OpenBlobAsync(entry.Path, cancellationToken: cancellationToken).ConfigureAwait(false);

            context.Console.WriteLine($"Compression: {FormatCompression(blob.Compression)}");
            context.Console.WriteLine($"Chunk Size:  {blob.ChunkSize:N0} bytes per chunk");

            // Display metadata if present
            if (blob.Metadata.Count > 0)
            {
                DisplayMetadataTable(context, blob.Metadata);
            }
        }
        catch (Exception ex)
        {
            context.Console.WriteWarning($"Could not open blob: {ex.Message}");
        }
    }

    private async Task DisplayTimeRangeAsync(CommandContext context, TensorStream tensor, CancellationToken cancellationToken)
    {
        try
        {
            // Both samples are read as plain objects, and the property lookups come from the first
            // sample's runtime type and are reused on the last sample. For example, a first Begin
            // of 1.5 and a last Begin of 10.0 with Duration 0.5 give 1.5s - 10.5s, 9s total. The
            // (double) casts unbox, so properties of another numeric type throw; the empty catch
            // suppresses that and prints nothing.
            object firstSample = await tensor.GetObjectAsync(0, cancellationToken).ConfigureAwait(false);
            object lastSample = await tensor.GetObjectAsync(tensor.Count - 1, cancellationToken).ConfigureAwait(false);

            Type firstType = firstSample.GetType();
            var beginProp = firstType.GetProperty("Begin");
            var durationProp = firstType.GetProperty("Duration");

            // Sample types without both Begin and Duration silently skip the time range line.
            if (beginProp != null && durationProp != null)
            {
                double firstBegin = (double)beginProp.GetValue(firstSample)!;
                double lastBegin = (double)beginProp.GetValue(lastSample)!;
                double lastDuration = (double)durationProp.GetValue(lastSample)!;

                double startTime = firstBegin;
                double endTime = lastBegin + lastDuration;
                double totalDuration = endTime - startTime;

                context.Console.WriteLine($"Time Range: {startTime:G9}s - {endTime:G9}s ({tensor.Count} samples, {totalDuration:G9}s total)");
            }
        }
        catch
        {
            // Skip time range if unable to determine
        }
    }

    /// <summary>
    /// Displays the logical (uncompressed) size and, when available, the physical size and compression savings.
    /// </summary>    
    private void DisplaySizeInfo(CommandContext context, long? logicalSize, long? physicalSize)
    {
        // Without a logical size nothing is printed, even when a physical size is known.
        if (!logicalSize.HasValue)
            return;

        context.Console.WriteLine($"Logical Size:  {FormatBytes(logicalSize.Value)} ({logicalSize.Value:N0} bytes)");

        // Check if PhysicalSize is available
        if (physicalSize.HasValue && physicalSize.Value > 0)
        {
            context.Console.WriteLine($"Physical Size: {FormatBytes(physicalSize.Value)} ({physicalSize.Value:N0} bytes)");

            // Calculate space saved by compression
            if (logicalSize.Value > 0)
            {
                // For example, logical 1000 and physical 250 give 75.0% saved and a 4.00x ratio.
                // If physical exceeds logical the percentage is negative, and together with the
                // 0.1 threshold this hides both growth and negligible savings.
                double savingsPercent = (1.0 - ((double)physicalSize.Value / logicalSize.Value)) * 100;
                if (savingsPercent > 0.1)
                {
                    context.Console.WriteLine($"Space Saved:   {savingsPercent:F1}% (compression ratio: {(double)logicalSize.Value / physicalSize.Value:F2}x)");
                }
            }
        }
        else if (logicalSize.Value == 0L)
        {
            context.Console.WriteLine("(empty - no data stored)");
        }
    }

    private string FormatCompression(CompressionOptions compression)
    {
        // Only Deflate includes its level; every other non-None type prints just its enum name.
        if (compression.Type == CompressionType.None)
        {
            return "None";
        }

        if (compression.Type == CompressionType.Deflate)
        {
            return $"{compression.Type} (level {compression.Level})";
        }

        return compression.Type.ToString();
    }

    private void DisplayMetadataTable(CommandContext context, IReadOnlyDictionary<string, object> metadata)
    {
        context.Console.WriteLine();
        context.Console.WriteLine("Metadata:");
        context.Console.WriteLine();

        context.Console.WriteLine("Key                | Value");
        // The header's "Key" is padded to 19 characters so its bar lines up with the -19 padded
        // keys written below.
        context.Console.WriteLine("-------------------|" + new string('-', 50));

        // Sorting by key gives a stable row order. Keys longer than 19 characters push their
        // separator out of alignment.
        foreach (KeyValuePair<string, object> kvp in metadata.OrderBy(k => k.Key))
        {
            // Values are shortened to 100 characters and 3 lines, which is why the hint at the end
            // points to meta-get for the full value.
            string formattedValue = MetadataFormatters.FormatTable(kvp.Value, maxLength: 100, maxLines: 3);
            context.Console.WriteLine($"{kvp.Key,-19}| {formattedValue}");
        }

        context.Console.WriteLine();
        context.Console.WriteLine("Use 'meta-get <path> <key>' to see full metadata values.");
    }

    private void DisplayDimensionDetails(CommandContext context, StorageShape shape)
    {
        // Check if any dimension has names or labels
        var hasInfo = false;
        // This first pass only decides whether the Dimensions section appears at all. A non-null
        // Labels list counts even when it is empty.
        for (int i = 0; i < shape.Rank; i++)
        {
            var dim = shape[i];
            if (!string.IsNullOrEmpty(dim.Name) || dim.Labels != null)
            {
                hasInfo = true;
                break;
            }
        }

        if (!hasInfo)
            return;

        context.Console.WriteLine();
        context.Console.WriteLine("Dimensions:");

        for (int i = 0; i < shape.Rank; i++)
        {
            var dim = shape[i];

            // Size is left-aligned in a five-character field so the Name text starts in the same
            // column for sizes up to five digits.
            context.Console.Write($"  [{i}] Size: {dim.Size,-5}");
            if (!string.IsNullOrEmpty(dim.Name))
            {
                context.Console.Write($" Name: {dim.Name}");
            }
            // Labels go on their own indented line. Otherwise the else branch ends the line
            // started by Write.
            if (dim.Labels != null)
            {
                context.Console.WriteLine();
                context.Console.Write("      Labels: ");
                // Up to ten labels are listed in full. Longer lists show the first five and the
                // total, for example 12 labels print five quoted names then "... (12 total)".
                if (dim.Labels.Count <= 10)
                {
                    context.Console.WriteLine($"[{string.Join(", ", dim.Labels.Select(l => $"\"{l}\""))}]");
                }
                else
                {
                    var first5 = dim.Labels.Take(5).Select(l => $"\"{l}\"");
                    context.Console.WriteLine($"[{string.Join(", ", first5)}, ... ({dim.Labels.Count} total)]");
                }
            }
            else
            {
                context.Console.WriteLine();
            }
        }
    }
}
