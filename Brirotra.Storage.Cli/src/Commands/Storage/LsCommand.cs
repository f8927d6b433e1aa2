/*
 * Lists a storage directory as an aligned text table. ConfigureArguments registers the path
 * argument and flags. ApplyParsedArguments copies the parsed values into private fields, which
 * ExecuteCoreAsync then reads, so parsing must happen before execution. Execution fetches the
 * entries, puts a synthetic entry for the listed directory first and sorts the rest, then turns
 * each entry into an EntryDisplayInfo through CollectEntryInfo. It computes column widths across
 * every row before it prints the headers, the rows and a summary of counts. Metadata appears
 * either as one count column or, with -m or -c, as one column per key.
 */
using System.CommandLine;
using System.IO;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

// ReSharper disable LocalizableElement

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
///     Command to list directory contents with support for metadata columns and formatting options.
///     Displays file and folder information including name, size, type, and optional metadata.
/// </summary>
public class LsCommand : CommandBase
{
    /// <summary>
    /// Left empty when the path argument is omitted, and passed in that form to
    /// context.ResolvePathArgument.
    /// </summary>
    private string _targetPath = string.Empty;
    private bool _recursive;
    private bool _noMetadata;
    private bool _showMetaColumns;
    /// <summary>
    /// Null means no key filter. It is set only when -c gives a non-empty value, and its keys are
    /// already trimmed.
    /// </summary>
    private List<string>? _selectedMetaKeys;
    private bool _noTrunc;

    /// <summary>
    /// Kept so ApplyParsedArguments can read values back. They stay null until ConfigureArguments
    /// runs, which is why they are later used with the null-forgiving operator.
    /// </summary>
    private Argument<string>? _pathArgument;
    private Option<bool>? _recursiveOption;
    private Option<bool>? _noMetadataOption;
    private Option<bool>? _metaColumnsOption;
    private Option<string>? _columnsOption;
    private Option<bool>? _noTruncOption;

    public override string Name => "ls";
    public override string Description => "List directory contents";
    public override string[] Aliases => ["list", "dir"];
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to list (defaults to current directory)",
            Arity = ArgumentArity.ZeroOrOne
        };

        _recursiveOption = new Option<bool>("--recursive", "-r")
        {
            Description = "List entries recursively",
            Arity = ArgumentArity.Zero
        };

        _noMetadataOption = new Option<bool>("--no-metadata", "-n")
        {
            Description = "Skip metadata loading for improved performance",
            Arity = ArgumentArity.Zero
        };

        _metaColumnsOption = new Option<bool>("--meta-columns", "-m")
        {
            Description = "Show metadata as columns",
            Arity = ArgumentArity.Zero
        };

        // Takes exactly one value. Supplying it also switches on metadata columns in
        // ApplyParsedArguments, so -m is not actually needed with it.
        _columnsOption = new Option<string>("--columns", "-c")
        {
            Description = "Comma-separated list of metadata keys to display (requires -m)",
            Arity = ArgumentArity.ExactlyOne
        };
        
        _noTruncOption = new Option<bool>("--no-trunc")
        {
            Description = "Don't truncate long lines in interactive mode",
            Arity = ArgumentArity.Zero
        };

        command.Add(_pathArgument);
        command.Add(_recursiveOption);
        command.Add(_noMetadataOption);
        command.Add(_metaColumnsOption);
        command.Add(_columnsOption);
        command.Add(_noTruncOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // GetValue yields null for the omitted optional argument, and it is coalesced to empty
        // here.
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        _recursive = parseResult.GetValue(_recursiveOption!);
        _noMetadata = parseResult.GetValue(_noMetadataOption!);
        _showMetaColumns = parseResult.GetValue(_metaColumnsOption!);
        _noTrunc = parseResult.GetValue(_noTruncOption!);

        var columnsValue = parseResult.GetValue(_columnsOption!);

        // When -c is specified, enable metadata columns and filter to specific keys
        if (!string.IsNullOrEmpty(columnsValue))
        {
            // -c implies -m, so choosing keys always shows them as columns.
            _showMetaColumns = true;
            // Empty segments are dropped before trimming. For example "unit, scale,,source"
            // becomes ["unit", "scale", "source"].
            _selectedMetaKeys = [.. columnsValue.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim())];
        }
        else
        {
            // Cleared so that no key filter applies when -c is absent or empty.
            _selectedMetaKeys = null;
        }
    }

    protected override async Task ExecuteCoreAsync(
        CommandContext context,
        CancellationToken cancellationToken)
    {
        // Resolve path
        var targetPath = context.ResolvePathArgument(_targetPath);

        // Any failure is reported on the error stream and then rethrown unchanged, so the caller
        // still sees the exception.
        try
        {
            // Get directory listing with metadata
            var entries = await context.Storage.ListAsync(targetPath, _recursive, !_noMetadata, cancellationToken);
            
            // Convert to list and ensure there's an entry for the directory itself
            var entriesList = entries.ToList();

            // Load metadata for the directory itself if metadata loading is enabled
            var dirMetadata = !_noMetadata ? (await context.Storage.GetMetadataAsync(targetPath, cancellationToken)) : new Dictionary<string, object>();
            // Synthetic entry for the listed directory itself, later named ".". When metadata
            // loading is off it carries an empty dictionary and contributes no column keys.
            var dirEntry = new StorageEntry(
                path: targetPath,
                type: EntryType.Directory,
                byteSize: null,
                lastModified: null,
                tensorShape: null,
                tensorCount: null,
                tensorType: null,
                tensorFrequency: null,
                tensorIsTimeCoded: false,
                metadata: dirMetadata,
                physicalSize: null,
                contentType: ContentType.Generic);
        
            // Insert the directory entry at the beginning
            entriesList.Insert(0, dirEntry);
            
            // Always the entry just inserted at index 0. It is held aside so that sorting the rest
            // cannot move it.
            var currentDirEntry = entriesList[0];

            // Keep the current directory first and sort the rest by path
            var otherEntries = entriesList.Skip(1).ToList();
            // Ordinal comparison sorts by character code, so "Zeta" sorts before "alpha" and names
            // do not depend on culture.
            otherEntries.Sort((a, b) => string.Compare(a.Path.ToString(), b.Path.ToString(), StringComparison.Ordinal));
            entriesList = new List<StorageEntry> { currentDirEntry };
            entriesList.AddRange(otherEntries);
            
            // Collect information about all entries and metadata columns
            var metadataKeys = _showMetaColumns 
                ? entriesList
                    .Where(e => e.Metadata != null)
                    .SelectMany(e => e.Metadata!.Keys)
                    .Distinct()
                    .Where(key => entriesList.Any(e => e.Metadata != null && e.Metadata.ContainsKey(key) && e.Metadata[key] != null))
                    .OrderBy(k => k)
                    .ToList()
                : new List<string>();
            
            // When specific columns are selected, filter to only those
            if (_showMetaColumns && _selectedMetaKeys != null && _selectedMetaKeys.Count > 0)
            {
                // Keys keep the alphabetical order in which they were discovered, not the order
                // typed after -c. Keys whose value is null on every entry were already excluded.
                // Requested keys that no entry has are silently dropped: with keys a, b, z
                // present, -c "z,a" gives columns a then z.
                metadataKeys = metadataKeys.Where(k => _selectedMetaKeys.Contains(k)).ToList();
            }
            
            // One display row per entry, in the same order as entriesList, so the "." row prints
            // first.
            var entryInfo = new List<EntryDisplayInfo>();
            
            // Each row is built before any widths are measured, because widths depend on every
            // formatted cell.
            foreach (var entry in entriesList)
            {
                var info = CollectEntryInfo(entry, targetPath, metadataKeys);
                entryInfo.Add(info);
            }
            
            // Calculate max column widths
            int maxNameWidth = entryInfo.Any() ? entryInfo.Max(i => StringDisplayWidth.GetDisplayWidth(
                EntryIconHelper.GetIcon(i.EntryType, i.ContentType, EntryIconHelper.IconStyle.Emoji) + i.Name)) : 0;
            
            // Each minimum equals its header's length ("Shape" 5, "Type"/"Freq"/"Comp" 4), so
            // headers fit. DefaultIfEmpty(0) stops Max from throwing when no entry has a value.
            // The name width above is measured in display width, icon included.
            int maxShapeCountWidth = Math.Max(5, entryInfo.Where(i => i.ShapeCount != null).Select(i => i.ShapeCount!.Length).DefaultIfEmpty(0).Max());
            int maxTypeWidth = Math.Max(4, entryInfo.Where(i => i.Type != null).Select(i => i.Type!.Length).DefaultIfEmpty(0).Max());
            int maxFrequencyWidth = Math.Max(4, entryInfo.Where(i => i.Frequency != null).Select(i => i.Frequency!.Length).DefaultIfEmpty(0).Max());
            int maxCompressionWidth = Math.Max(4, entryInfo.Where(i => i.CompressionPercent != null).Select(i => i.CompressionPercent!.Length).DefaultIfEmpty(0).Max());
            
            // Calculate metadata column widths
            var metadataColumnWidths = new Dictionary<string, int>();
            if (_showMetaColumns)
            {
                foreach (var key in metadataKeys)
                {
                    // Width is the larger of the key's length and its longest cell, and "-"
                    // placeholders count. Key "unit" with cells "m" and "kg" gives 4.
                    metadataColumnWidths[key] = Math.Max(key.Length, 
                        entryInfo.Where(i => i.MetadataColumns != null && i.MetadataColumns.ContainsKey(key))
                                 .Select(i => i.MetadataColumns![key].Length)
                                 .DefaultIfEmpty(0).Max());
                }
            }
            else
            {
                // In count mode the width is the longest count string. Counts 3 and 12 give a
                // width of 2.
                int maxMetaWidth = entryInfo.Where(i => i.Metadata != null).Select(i => i.Metadata!.Length).DefaultIfEmpty(0).Max();
                // When no entry has metadata, no "_count" width is stored and both header and rows
                // omit the Meta column.
                if (maxMetaWidth > 0)
                {
                    // "_count" is a sentinel key, distinct from real metadata keys, that later
                    // methods check to decide whether to print the count column.
                    metadataColumnWidths["_count"] = maxMetaWidth;
                }
            }
            
            // Display column headers
            DisplayColumnHeaders(context, maxNameWidth, maxShapeCountWidth, maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths);
            
            // Display entries
            foreach (var info in entryInfo)
            {
                // Every row gets the same widths as the header, which keeps the │ separators
                // aligned.
                DisplayFormattedEntry(context, info, maxNameWidth, maxShapeCountWidth, maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths);
            }
            
            // Display summary
            var dirCount = entriesList.Count(e => e.Type == EntryType.Directory);
            // These counts include the synthetic "." entry, which counts as a directory.
            var tensorCount = entriesList.Count(e => e.Type == EntryType.Tensor);
            var blobCount = entriesList.Count(e => e.Type == EntryType.Blob);
            
            context.Console.WriteLine();
            // A folder holding 2 subfolders and 3 tensors prints "Total: 6 entries (3 directories,
            // 3 tensors, 0 blobs)", because "." is counted too.
            context.Console.WriteLine($"Total: {entriesList.Count} entries ({dirCount} directories, {tensorCount} tensors, {blobCount} blobs)");
        }
        catch (Exception ex)
        {
            // Written before rethrowing so the user sees which resolved path failed.
            context.Console.WriteError($"Failed to list {targetPath}: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Collects display information for a storage entry including formatted size, type, and metadata.
    /// </summary>
    /// <param name="entry">The storage entry to collect information for.</param>
    /// <param name="basePath">The base path being listed.</param>
    /// <param name="metadataKeys">The metadata keys to include as columns.</param>
    /// <returns>An EntryDisplayInfo object containing display-ready information.</returns>
    private EntryDisplayInfo CollectEntryInfo(StorageEntry entry, StoragePath basePath, List<string> metadataKeys)
    {
        // The listed path itself is shown as ".". Every other entry starts from its full path.
        var displayName = entry.Path == basePath ? "." : entry.Path.ToString();
        // The base prefix is stripped only when the base is non-empty and not the root, so root
        // listings show full paths.
        if (entry.Path != basePath && 
            !string.IsNullOrEmpty(basePath.ToString()) && 
            basePath != StoragePath.Root)
        {
            // Trailing slashes are trimmed so that bases "/data/" and "/data" strip the same
            // prefix. The remaining leading '/' is removed after the prefix: "/data/run1/x"
            // becomes "run1/x".
            var basePathStr = basePath.ToString().TrimEnd('/');
            if (displayName.StartsWith(basePathStr))
            {
                displayName = displayName.Substring(basePathStr.Length).TrimStart('/');
            }
        }
        
        // An unknown byte size shows as "?". Directory rows never print this field.
        var info = new EntryDisplayInfo
        {
            EntryType = entry.Type,
            ContentType = entry.ContentType,
            Name = displayName,
            Size = entry.ByteSize.HasValue ? FormatBytes(entry.ByteSize.Value) : "?"
        };
        
        // Calculate compression ratio for tensors and blobs
        if (entry.Type != EntryType.Directory && 
            entry.ByteSize.HasValue && 
            entry.PhysicalSize.HasValue && 
            entry.ByteSize.Value > 0 && 
            entry.PhysicalSize.Value > 0)
        {
            // Both sizes are known to be positive here, so there is no division by zero. ByteSize
            // 1000 with PhysicalSize 250 gives 0.75, which prints as "75%".
            var compressionRatio = 1.0 - (double)entry.PhysicalSize.Value / entry.ByteSize.Value;
            var compressionPercent = compressionRatio * 100.0;
            // Physical size at or above the logical size gives zero or a negative value, and the
            // cell stays empty. Values between 0.1 and 0.5 still round to "0%" with F0.
            if (compressionPercent > 0.1) // Only show if meaningful compression (> 0.1%)
            {
                info.CompressionPercent = $"{compressionPercent:F0}%";
            }
        }
        
        // Tensor-specific information
        if (entry.Type == EntryType.Tensor && entry.TensorShape != null)
        {
            // Shape, type and frequency are filled only when the tensor has a type. Tensors
            // without one get blank cells.
            if (entry.TensorType.HasValue)
            {
                // A "T" prefix on the shape cell marks time-coded tensors.
                var tCode = entry.TensorIsTimeCoded ? "T" : "";
                // With a tensor count of 5 the cell reads the shape text followed by " × 5". With
                // no count it is only the shape text.
                info.ShapeCount = entry.TensorCount == null ? 
                    $"{tCode}{entry.TensorShape}" : 
                    $"{tCode}{entry.TensorShape} × {entry.TensorCount.Value}";
                
                // The enum member name is lowercased for display.
                info.Type = entry.TensorType.Value.ToString().ToLower();
                
                if (entry.TensorFrequency.HasValue)
                {
                    // "0.#" keeps at most one decimal: 44.1 stays "44.1", 50.0 becomes "50",
                    // 12.345 becomes "12.3".
                    info.Frequency = entry.TensorFrequency.Value.ToString("0.#");
                }
            }
        }
        
        // Collect metadata columns or count
        if (_showMetaColumns && metadataKeys.Count > 0)
        {
            // Every selected key gets a cell, so each row has the same set of columns.
            info.MetadataColumns = [];
            
            foreach (var key in metadataKeys)
            {
                if (entry.Metadata != null && entry.Metadata.ContainsKey(key))
                {
                    // The value is formatted here, and that formatted text is what sets the column
                    // width.
                    info.MetadataColumns[key] = FormatMetadataValue(entry.Metadata[key]);
                }
                else
                {
                    // "-" marks an entry that lacks this key.
                    info.MetadataColumns[key] = "-";
                }
            }
        }
        else if (entry.Metadata != null && entry.Metadata.Count > 0)
        {
            // Count mode stores only the number of metadata entries, as text.
            info.Metadata = $"{entry.Metadata.Count}";
        }
        
        return info;
    }

    /// <summary>
    /// Formats a metadata value for compact display in the ls command.
    /// Uses the shared MetadataFormatters utility with truncation appropriate for column display.
    /// </summary>
    /// <param name="value">The metadata value to format.</param>
    /// <returns>A compact string representation of the value.</returns>
    private string FormatMetadataValue(object? value)
    {
        // Delegates to the shared compact formatter with a limit of 40, so column widths follow
        // that formatter's output.
        return MetadataFormatters.FormatCompact(value, 40);
    }

    /// <summary>
    /// Displays formatted column headers matching the output style of formatted entries.
    /// </summary>
    private void DisplayColumnHeaders(
        CommandContext context,
        int maxNameWidth,
        int maxShapeCountWidth, 
        int maxTypeWidth, 
        int maxFrequencyWidth, 
        int maxCompressionWidth,
        List<string> metadataKeys, 
        Dictionary<string, int> metadataColumnWidths)
    {
        // Build metadata headers
        var metadataHeaders = "";
        // One header cell per metadata key, in the same order the rows use.
        if (_showMetaColumns && metadataKeys.Count > 0)
        {
            foreach (var key in metadataKeys)
            {
                // The indexer needs a width for every key. ExecuteCoreAsync fills
                // metadataColumnWidths from this same key list.
                metadataHeaders += $" │ {key.PadRight(metadataColumnWidths[key])}";
            }
        }
        else if (!_showMetaColumns && metadataColumnWidths.ContainsKey("_count"))
        {
            // Present only when some entry had metadata, matching the rows' count column.
            metadataHeaders = $" │ {"Meta".PadRight(metadataColumnWidths["_count"])}";
        }
        
        // Name gets extra space to accommodate the icon character alignment
        string headerLine = $"{"Name".PadRight(maxNameWidth)}  {"Size",-10} │ {"Shape".PadRight(maxShapeCountWidth)} │ {"Type".PadRight(maxTypeWidth)} │ {"Freq".PadRight(maxFrequencyWidth)} │ {"Comp".PadRight(maxCompressionWidth)}{metadataHeaders}";
        
        // The header goes through the same TruncateIfNeeded call as the rows, so both honour
        // --no-trunc in the same way.
        string truncatedHeaderLine = TruncateIfNeeded(context, headerLine, _noTrunc);
        
        context.Console.WriteLine(truncatedHeaderLine);
        
        // Create separator line that matches the full line length
        string separatorLine = new string('─', headerLine.Length);
        // The separator length comes from the untruncated header and is then truncated the same
        // way, so both lines end together.
        string truncatedSeparatorLine = TruncateIfNeeded(context, separatorLine, _noTrunc);
        context.Console.WriteLine(truncatedSeparatorLine);
    }
    
    /// <summary>
    /// Displays a formatted entry with proper column alignment.
    /// </summary>
    private void DisplayFormattedEntry(
        CommandContext context,
        EntryDisplayInfo info,
        int maxNameWidth,
        int maxShapeCountWidth, 
        int maxTypeWidth, 
        int maxFrequencyWidth, 
        int maxCompressionWidth,
        List<string> metadataKeys, 
        Dictionary<string, int> metadataColumnWidths)
    {
        // Build metadata portion
        var metadataPart = "";
        // In column mode each row prints a cell per key, in header order.
        if (_showMetaColumns && info.MetadataColumns != null)
        {
            foreach (var key in metadataKeys)
            {
                // Falls back to "-" if a key has no cell, matching the placeholder used in
                // CollectEntryInfo.
                var value = info.MetadataColumns.ContainsKey(key) ? info.MetadataColumns[key] : "-";
                metadataPart += $" │ {value.PadRight(metadataColumnWidths[key])}";
            }
        }
        else if (!_showMetaColumns && metadataColumnWidths.ContainsKey("_count"))
        {
            var value = info.Metadata ?? "";
            // In count mode, rows without metadata get a blank cell of the same width so that
            // trailing separators stay aligned.
            metadataPart = value.Length > 0 ? $" │ {value.PadRight(metadataColumnWidths["_count"])}" : 
                          (metadataColumnWidths["_count"] > 0 ? $" │ {new string(' ', metadataColumnWidths["_count"])}": "");
        }
        
        // Prepare optional columns with proper padding
        string frequencyPart = info.Frequency?.PadRight(maxFrequencyWidth) ?? new string(' ', maxFrequencyWidth);
        // Empty optional cells are filled with spaces of full width to keep later columns aligned.
        string compressionPart = info.CompressionPercent?.PadRight(maxCompressionWidth) ?? new string(' ', maxCompressionWidth);
        
        // Get icon for this entry type with content type using Emoji style
        var icon = EntryIconHelper.GetIcon(info.EntryType, info.ContentType, EntryIconHelper.IconStyle.Emoji);

        // Each type fills different columns. An EntryType other than these three prints no line.
        switch (info.EntryType)
        {
            case EntryType.Directory:
                // Padding uses display width, not character count, because the emoji icon can take
                // more than one terminal cell.
                var dirNameWithPadding = StringDisplayWidth.PadRightToDisplayWidth(icon + info.Name, maxNameWidth);
                
                string dirLine = $"{dirNameWithPadding}  {new string(' ', 10)} │ {new string(' ', maxShapeCountWidth)} │ {new string(' ', maxTypeWidth)} │ {new string(' ', maxFrequencyWidth)} │ {new string(' ', maxCompressionWidth)}";
                
                // Directory rows leave every data column blank, including the fixed 10-character
                // size column.
                context.Console.WriteLine(TruncateIfNeeded(context, dirLine + metadataPart, _noTrunc));
                break;
                
            case EntryType.Tensor:
                // Prepare tensor-specific columns with proper padding
                string shapeCount = info.ShapeCount?.PadRight(maxShapeCountWidth) ?? new string(' ', maxShapeCountWidth);
                string type = info.Type?.PadRight(maxTypeWidth) ?? new string(' ', maxTypeWidth);
                
                // Pad the name based on display width (accounting for emoji/wide characters)
                var nameWithPadding = StringDisplayWidth.PadRightToDisplayWidth(icon + info.Name, maxNameWidth);
                
                // Only tensor rows fill shape, type and frequency.
                context.Console.WriteLine(TruncateIfNeeded(context, $"{nameWithPadding}  {info.Size,-10} │ {shapeCount} │ {type} │ {frequencyPart} │ {compressionPart}{metadataPart}", _noTrunc));
                break;
                
            case EntryType.Blob:
                var blobNameWithPadding = StringDisplayWidth.PadRightToDisplayWidth(icon + info.Name, maxNameWidth);
                
                // Blob rows show size and compression and leave the tensor columns blank.
                string blobLine = $"{blobNameWithPadding}  {info.Size,-10} │ {new string(' ', maxShapeCountWidth)} │ {new string(' ', maxTypeWidth)} │ {new string(' ', maxFrequencyWidth)} │ {compressionPart}";
                
                context.Console.WriteLine(TruncateIfNeeded(context, blobLine + metadataPart, _noTrunc));
                break;
        }
    }

    /// <summary>
    /// Helper class to store entry display information.
    /// </summary>
    private class EntryDisplayInfo
    {
        /// <summary>
        /// Copied from the entry so DisplayFormattedEntry can choose the row layout and icon.
        /// </summary>
        public EntryType EntryType { get; set; }
        public ContentType ContentType { get; set; }
        public string Name { get; set; } = "";
        public string Size { get; set; } = "";
        /// <summary>
        /// Null unless the entry is a tensor with a known type.
        /// </summary>
        public string? ShapeCount { get; set; }
        public string? Type { get; set; }
        public string? Frequency { get; set; }
        public string? CompressionPercent { get; set; }
        /// <summary>
        /// Count text, set only when metadata columns are off and the entry has metadata.
        /// </summary>
        public string? Metadata { get; set; }
        /// <summary>
        /// Formatted cells keyed by metadata key, set only in column mode.
        /// </summary>
        public Dictionary<string, string>? MetadataColumns { get; set; }
    }
}
