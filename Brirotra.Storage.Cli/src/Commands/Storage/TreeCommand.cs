/*
 * Lists every entry under a storage path recursively and prints it as an indented tree, with
 * aligned columns for size, tensor shape, element type, frequency, compression and metadata.
 * ConfigureArguments creates the argument and option objects, and ApplyParsedArguments reads them
 * back into fields, so the two must run in that order before ExecuteCoreAsync. ExecuteCoreAsync
 * fetches the entries and folds them into a TreeNode tree. It computes every column width in
 * advance from all entries plus a synthetic root entry, then prints the headers, the root line and
 * the child lines depth-first, and ends with counts by entry type. The width calculators and the
 * row formatters build the same strings, so a change to one must be mirrored in the other or the
 * columns drift. At the storage root it also reports how many tracks the "_schema" blob declares.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Storage;

/// <summary>
/// Command to display a tree of the storage hierarchy
/// </summary>
public class TreeCommand : CommandBase
{
    /// <summary>
    /// These fields hold the parsed options; ApplyParsedArguments overwrites every one of them, so
    /// the initializers matter only if execution runs without it.
    /// </summary>
    private string _targetPath = string.Empty;
    /// <summary>
    /// int.MaxValue means no depth limit; DisplayTree skips nodes whose depth exceeds this value.
    /// </summary>
    private int _maxDepth = int.MaxValue;
    private bool _noMetadata = false;
    private bool _showMetaColumns = false;
    /// <summary>
    /// Null means every metadata key with at least one non-null value becomes a column; a list
    /// narrows that set.
    /// </summary>
    private List<string>? _selectedMetaKeys = null;
    private bool _noTrunc = false;
    
    /// <summary>
    /// Created in ConfigureArguments and read back in ApplyParsedArguments, whose null-forgiving
    /// operators assume ConfigureArguments has already run.
    /// </summary>
    private Argument<string>? _pathArgument;
    private Option<int>? _depthOption;
    private Option<bool>? _noMetadataOption;
    private Option<bool>? _metaColumnsOption;
    private Option<string>? _columnsOption;
    private Option<bool>? _noTruncOption;

    /// <summary>
    /// Gets the command name
    /// </summary>
    public override string Name => "tree";

    /// <summary>
    /// Gets the command description
    /// </summary>
    public override string Description => "Display directory tree structure";

    /// <summary>
    /// Gets the command aliases
    /// </summary>
    public override string[] Aliases => new[] { "l" };

    /// <summary>
    /// Gets whether this command requires storage to be open
    /// </summary>
    public override bool RequiresStorage => true;

    /// <summary>
    /// Configures command-specific arguments and options
    /// </summary>
    /// <param name="command">The command to configure</param>
    public override void ConfigureArguments(Command command)
    {
        // Configure arguments
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to display tree for (defaults to current directory)",
            Arity = ArgumentArity.ZeroOrOne
        };

        // Configure options
        _depthOption = new Option<int>("--depth", "-d")
        {
            Description = "Maximum depth to display",
            DefaultValueFactory = _ => int.MaxValue
        };

        // Zero arity makes this a switch: its presence alone sets it true.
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

        // ExactlyOne arity means the flag must be followed by a value; giving one switches column
        // mode on by itself in ApplyParsedArguments.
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

        // Add to command
        command.Add(_pathArgument);
        command.Add(_depthOption);
        command.Add(_noMetadataOption);
        command.Add(_metaColumnsOption);
        command.Add(_columnsOption);
        command.Add(_noTruncOption);
    }

    /// <summary>
    /// Applies parsed arguments from the command line
    /// </summary>
    /// <param name="parseResult">Parse result containing the arguments</param>
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // An omitted path yields an empty string, which is passed unchanged to ResolvePathArgument
        // at execution time.
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        // Without -d the default factory supplies int.MaxValue. With -d 1 only direct children of
        // the target print, and with -d 0 only the root line prints.
        _maxDepth = parseResult.GetValue(_depthOption!);
        _noMetadata = parseResult.GetValue(_noMetadataOption!);
        _showMetaColumns = parseResult.GetValue(_metaColumnsOption!);
        _noTrunc = parseResult.GetValue(_noTruncOption!);
        
        var columnsValue = parseResult.GetValue(_columnsOption!);
        if (!string.IsNullOrEmpty(columnsValue))
        {
            // When columns are specified, automatically enable meta-columns
            _showMetaColumns = true;
            // Example: "units, rate,,gain" becomes ["units", "rate", "gain"]; the split drops the
            // empty piece and Trim removes the spaces. The list only filters, so columns still
            // appear in alphabetical order and a name given twice yields one column.
            _selectedMetaKeys = columnsValue.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(k => k.Trim())
                .ToList();
        }
        else
        {
            // Reset so that an empty --columns value shows every key.
            _selectedMetaKeys = null;
        }
    }

    /// <summary>
    /// Executes the core command logic
    /// </summary>
    /// <param name="context">Command context</param>
    /// <param name="cancellationToken">Cancellation token</param>
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // The path is resolved before the try block so the error message below can name it.
        var targetPath = context.ResolvePathArgument(_targetPath);

        try
        {
            // List all entries recursively
            var entries = await context.Storage.ListAsync(targetPath, recursive: true, includeMetadata: !_noMetadata, cancellationToken);
            
            // Materialized once because the sequence is counted, sorted in place by BuildTree and
            // iterated several more times.
            var entriesList = entries.ToList();
            
            // An empty listing prints only the path and a placeholder line, with no headers,
            // summary or schema line.
            if (entriesList.Count == 0)
            {
                context.Console.WriteLine(targetPath.ToString());
                context.Console.WriteLine("└── (empty)");
                return;
            }

            // Get metadata for the root entry to include it in the tree
            var rootMetadata = _noMetadata ? new Dictionary<string, object?>() : await context.Storage.GetMetadataAsync(targetPath, cancellationToken);

            // Create a root entry for the target path
            var rootEntry = new StorageEntry(
                targetPath,
                EntryType.Directory,
                null,
                null,
                null,
                null,
                null,
                null,
                false,
                rootMetadata
            );
            
            // Build tree structure
            var root = BuildTree(entriesList, targetPath);
            
            // Collect all entries (including root) for metadata column calculations
            var allEntriesForCalculation = new List<StorageEntry> { rootEntry };
            // The synthetic root entry takes part in the width calculations so its metadata can
            // widen columns. It is not added to entriesList, so the summary counts leave it out.
            allEntriesForCalculation.AddRange(entriesList);
            
            // Collect all unique metadata keys and calculate column widths when -m is specified
            var metadataKeys = _showMetaColumns 
                ? allEntriesForCalculation
                    .Where(e => e.Metadata != null)
                    .SelectMany(e => e.Metadata!.Keys)
                    .Distinct()
                    .Where(key => allEntriesForCalculation.Any(e => e.Metadata != null && e.Metadata.ContainsKey(key) && e.Metadata[key] != null))
                    .OrderBy(k => k)
                    .ToList()
                : new List<string>();

            // Filter metadata keys if specific columns are selected
            if (_showMetaColumns && _selectedMetaKeys != null && _selectedMetaKeys.Count > 0)
            {
                // Intersecting keeps the alphabetical order from above and drops requested names
                // that no entry has with a non-null value, so the user's order and unknown names
                // have no effect.
                metadataKeys = metadataKeys
                    .Where(k => _selectedMetaKeys.Contains(k))
                    .ToList();
            }

            var rootDisplayPath = targetPath.ToString();
            
            // Pre-calculate maximum widths for alignment
            int maxNameWidth = Math.Max(
                StringDisplayWidth.GetDisplayWidth(rootDisplayPath), 
                CalculateMaxNameWidth(root, "", 0)
            );
            // Each minimum equals the length of its header label ("Size", "Shape", "Type", "Freq",
            // "Comp"), so labels fit even when no entry fills the column.
            int maxSizeWidth = Math.Max(4, CalculateMaxSizeWidth(allEntriesForCalculation));
            int maxShapeCountWidth = Math.Max(5, CalculateMaxShapeCountWidth(allEntriesForCalculation));
            int maxTypeWidth = Math.Max(4, CalculateMaxTypeWidth(allEntriesForCalculation));
            int maxFrequencyWidth = Math.Max(4, CalculateMaxFrequencyWidth(allEntriesForCalculation));
            int maxCompressionWidth = Math.Max(4, CalculateMaxCompressionWidth(allEntriesForCalculation));
            
            // Calculate metadata column widths
            var metadataColumnWidths = CalculateMetadataWidths(allEntriesForCalculation, metadataKeys);
            
            // Display fixed headers
            DisplayColumnHeaders(context, maxNameWidth, maxSizeWidth, maxShapeCountWidth, 
                maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths);

            // Display root directory with its entry info
            var rootFormattedInfo = GetFormattedInfo(rootEntry, maxSizeWidth, maxShapeCountWidth, 
                maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths);
            // Name padding goes by display width from StringDisplayWidth rather than string
            // length, because name lines carry icons and box-drawing characters.
            var paddedRootPath = StringDisplayWidth.PadRightToDisplayWidth(rootDisplayPath, maxNameWidth);
            var rootLine = paddedRootPath + "  " + rootFormattedInfo;
            // Every printed line passes through TruncateIfNeeded, which receives the --no-trunc
            // flag.
            context.Console.WriteLine(TruncateIfNeeded(context, rootLine, _noTrunc));

            // Display children
            DisplayTree(context, root, "", true, 0, maxNameWidth, maxSizeWidth, maxShapeCountWidth,
                maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths);

            // The counts come from entriesList only, so the root itself is excluded. An entry of
            // any other type adds to the total but to none of the three groups.
            var totalEntries = entriesList.Count;
            var tensorCount = entriesList.Count(e => e.Type == EntryType.Tensor);
            var blobCount = entriesList.Count(e => e.Type == EntryType.Blob);
            var groupCount = entriesList.Count(e => e.Type == EntryType.Directory);
            
            context.Console.WriteLine();
            context.Console.WriteLine($"{totalEntries} entries ({groupCount} directories, {tensorCount} tensors, {blobCount} blobs)");
            
            // Either test matches the storage root, so the schema line appears only when the tree
            // starts there.
            if (targetPath == StoragePath.Root || targetPath.ToString() == "/")
            {
                await ShowSchemaInfoAsync(context, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            // The message is written and the same exception rethrown, so handling beyond the
            // message is left to the caller.
            context.Console.WriteError($"Failed to display tree for {targetPath}: {ex.Message}");
            throw;
        }
    }
    
    /// <summary>
    /// Folds the flat entry list into a tree keyed by path segment. Each path is made relative to
    /// basePath and split on '/', and missing nodes are created along the way. Example: with base
    /// "/a", entry "/a/b/c" gives ["b", "c"]. Node "b" is created if it is absent, and "c" is
    /// created under it holding the entry.
    /// </summary>
    private TreeNode BuildTree(List<StorageEntry> entries, StoragePath basePath)
    {
        var root = new TreeNode { Name = basePath.ToString() };
        
        // Sort entries by path to ensure consistent ordering
        entries.Sort((a, b) => string.Compare(a.Path.ToString(), b.Path.ToString(), StringComparison.Ordinal));
        
        // The sort reorders the caller's list in place. A node's Entry is set only when the node
        // is created, so a parent must come before its children to receive its own entry. Ordinal
        // order guarantees this, since a path sorts before every longer path that starts with it.
        // Sibling output order follows the same ordinal order, so "B" precedes "a".
        foreach (var entry in entries)
        {
            var entryPath = entry.Path.ToString();
            // Trimming makes "/a/" and "/a" give the same prefix and turns the root "/" into an
            // empty string, which selects the root branch below.
            var baseStr = basePath.ToString().TrimEnd('/');
            
            // Remove the base path from the entry path
            var relativePath = entryPath;
            // For a non-root base, the base plus '/' is stripped. An entry not under that prefix
            // keeps its full path and is placed by all of its segments.
            if (!string.IsNullOrEmpty(baseStr) && baseStr != "/")
            {
                if (entryPath.StartsWith(baseStr + "/"))
                {
                    relativePath = entryPath.Substring(baseStr.Length + 1);
                }
            }
            else if (entryPath.StartsWith("/"))
            {
                // For the root, only the leading '/' is dropped, so "/x/y" becomes "x/y".
                relativePath = entryPath.Substring(1);
            }
            
            // An empty relative path, as for the root entry itself when listing from the root,
            // adds no node.
            if (!string.IsNullOrEmpty(relativePath))
            {
                // RemoveEmptyEntries makes "x//y" produce two segments, not three.
                var pathSegments = relativePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                var currentNode = root;
                
                for (int i = 0; i < pathSegments.Length; i++)
                {
                    var segment = pathSegments[i];
                    // Siblings are found by linear search with exact string equality, so lookup
                    // cost grows with the number of siblings.
                    var childNode = currentNode.Children.FirstOrDefault(c => c.Name == segment);
                    
                    if (childNode == null)
                    {
                        // Nodes created for intermediate segments carry no entry. If that
                        // directory's own entry arrives later, the existing node is reused without
                        // it, which the sort above prevents.
                        childNode = new TreeNode
                        {
                            Name = segment,
                            Entry = i == pathSegments.Length - 1 ? entry : null // Only set entry on the last segment
                        };
                        currentNode.Children.Add(childNode);
                    }
                    
                    currentNode = childNode;
                }
            }
        }
        
        return root;
    }

    
    /// <summary>
    /// Prints one node, then recurses depth-first into its children. The prefix is the ancestors'
    /// accumulated indentation, and isLast picks the connector. Example: a last child at depth 2,
    /// whose parent was not last, prints as "│   └── " followed by its icon and name.
    /// </summary>
    private void DisplayTree(CommandContext context, TreeNode node, string prefix, bool isLast, int depth,
        int maxNameWidth, int maxSizeWidth, int maxShapeCountWidth,
        int maxTypeWidth, int maxFrequencyWidth, int maxCompressionWidth,
        List<string> metadataKeys, Dictionary<string, int> metadataColumnWidths)
    {
        // Depth 0 is the root node, which is printed by the caller rather than here. The check
        // runs before a node is printed, so a node at depth d appears only when d is at most the
        // limit.
        if (depth > _maxDepth)
        {
            return;
        }
        
        // Display current node (children of root)
        if (depth > 0)
        {
            var nodePrefix = isLast ? "└── " : "├── ";
            // Entry is dereferenced without a check; each node printed here relies on BuildTree
            // having attached its entry.
            var icon = EntryIconHelper.GetIcon(node.Entry!.Type, node.Entry.ContentType, EntryIconHelper.IconStyle.Emoji);
            var suffix = EntryIconHelper.GetSuffix(node.Entry.Type);
            // Built exactly as in CalculateMaxNameWidth, so the two must change together or the
            // padding misaligns.
            var nodeNamePart = $"{prefix}{nodePrefix}{icon}{node.Name}{suffix}";
            
            var formattedInfo = GetFormattedInfo(node.Entry, maxSizeWidth, maxShapeCountWidth,
                maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths);
            
            // Pad name part to max width
            var paddedNodeName = StringDisplayWidth.PadRightToDisplayWidth(nodeNamePart, maxNameWidth);
            
            // Combine padded name with formatted information
            var fullLine = paddedNodeName + "  " + formattedInfo;
            context.Console.WriteLine(TruncateIfNeeded(context, fullLine, _noTrunc));
        }
        
        // Calculate prefix for children
        var childPrefix = depth > 0 ? prefix + (isLast ? "    " : "│   ") : "";
        
        // Children print in insertion order, which is the ordinal path order established by
        // BuildTree.
        for (int i = 0; i < node.Children.Count; i++)
        {
            var child = node.Children[i];
            // The last child gets "└── " and passes blank indentation to its descendants; the
            // others get "├── " and a vertical bar.
            var isChildLast = i == node.Children.Count - 1;
            DisplayTree(context, child, childPrefix, isChildLast, depth + 1, maxNameWidth, maxSizeWidth,
                maxShapeCountWidth, maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths);
        }
    }

    /// <summary>
    /// Returns the widest name line over the whole subtree, using the same icon, name and suffix
    /// text as DisplayTree. It ignores _maxDepth, so nodes hidden by -d still widen the name
    /// column.
    /// </summary>
    private int CalculateMaxNameWidth(TreeNode node, string prefix, int depth)
    {
        int maxWidth = 0;
        
        if (depth > 0)
        {
            var nodePrefix = "└── "; // Use longest prefix for calculation
            var icon = EntryIconHelper.GetIcon(node.Entry!.Type, node.Entry.ContentType, EntryIconHelper.IconStyle.Emoji);
            var suffix = EntryIconHelper.GetSuffix(node.Entry.Type);
            var nodeNamePart = $"{prefix}{nodePrefix}{icon}{node.Name}{suffix}";
            int nodeWidth = StringDisplayWidth.GetDisplayWidth(nodeNamePart);
            maxWidth = Math.Max(maxWidth, nodeWidth);
        }
        
        // "│   " and "    " are both four characters, as are the two connectors, so one fixed
        // choice gives the same width as the isLast-dependent prefixes DisplayTree builds.
        var childPrefix = depth > 0 ? prefix + "│   " : "";
        
        foreach (var child in node.Children)
        {
            int childWidth = CalculateMaxNameWidth(child, childPrefix, depth + 1);
            maxWidth = Math.Max(maxWidth, childWidth);
        }
        
        return maxWidth;
    }
    
    /// <summary>
    /// Uses the FormatBytes text length, which is also the text later right-aligned in the size
    /// column; entries without a size are ignored, and 0 results when none have one.
    /// </summary>
    private int CalculateMaxSizeWidth(List<StorageEntry> entries)
    {
        return entries
            .Where(e => e.ByteSize != null)
            .Select(e => FormatBytes(e.ByteSize!.Value).Length)
            .DefaultIfEmpty(0)
            .Max();
    }
    
    /// <summary>
    /// Mirrors the shape text built in FormatTensorInfo. Example: a time-coded tensor whose shape
    /// prints as S, with count 10, gives "T" + S + " × 10", whose length is S's length plus 6.
    /// </summary>
    private int CalculateMaxShapeCountWidth(List<StorageEntry> entries)
    {
        return entries
            .Where(e => e.Type == EntryType.Tensor && e.TensorShape != null)
            .Select(e => 
            {
                var timeCoded = e.TensorIsTimeCoded ? "T" : "";
                return $"{timeCoded}{e.TensorShape}{(e.TensorCount != null ? $" × {e.TensorCount}" : "")}".Length;
            })
            .DefaultIfEmpty(0)
            .Max();
    }
    
    /// <summary>
    /// Measures the lower-cased enum name, the same text FormatTensorInfo prints in the type
    /// column.
    /// </summary>
    private int CalculateMaxTypeWidth(List<StorageEntry> entries)
    {
        return entries
            .Where(e => e.Type == EntryType.Tensor && e.TensorType != null)
            .Select(e => e.TensorType!.Value.ToString().ToLower().Length)
            .DefaultIfEmpty(0)
            .Max();
    }
    
    /// <summary>
    /// The "0.#" format keeps at most one decimal: 44100 gives "44100", 12.5 gives "12.5", and 0.04
    /// gives "0".
    /// </summary>
    private int CalculateMaxFrequencyWidth(List<StorageEntry> entries)
    {
        return entries
            .Where(e => e.Type == EntryType.Tensor && e.TensorFrequency != null)
            .Select(e => e.TensorFrequency!.Value.ToString("0.#").Length)
            .DefaultIfEmpty(0)
            .Max();
    }
    
    /// <summary>
    /// Measures the space-saved percentage. Example: ByteSize 1000 and PhysicalSize 250 give (1 −
    /// 0.25) × 100 = 75, printed as "75%". Ratios of 0.1 or less, including negative ones where
    /// physical exceeds logical, contribute 0, matching the blank cells the formatters print. F0
    /// rounding turns 0.3 into "0%".
    /// </summary>
    private int CalculateMaxCompressionWidth(List<StorageEntry> entries)
    {
        return entries
            .Where(e => e.Type != EntryType.Directory && e.ByteSize != null && e.PhysicalSize != null && 
                       e.ByteSize.Value > 0 && e.PhysicalSize.Value > 0)
            .Select(e => 
            {
                var compressionRatio = (1.0 - (double)e.PhysicalSize!.Value / e.ByteSize!.Value) * 100.0;
                return compressionRatio > 0.1 ? $"{compressionRatio:F0}%".Length : 0;
            })
            .DefaultIfEmpty(0)
            .Max();
    }

    /// <summary>
    /// In column mode, each key gets the wider of its name and its longest formatted value. In
    /// count mode, a single "_count" width of at least 4 (for "Meta") is stored only when some
    /// entry has metadata. The absence of "_count" tells the header and row builders to omit the
    /// column.
    /// </summary>
    private Dictionary<string, int> CalculateMetadataWidths(List<StorageEntry> entries, List<string> metadataKeys)
    {
        var widths = new Dictionary<string, int>();
        
        if (_showMetaColumns)
        {
            foreach (var key in metadataKeys)
            {
                var maxKeyLength = key.Length;
                // Entries holding the key with a null value still count here, measured by whatever
                // FormatCompact returns for null.
                var maxValueLength = entries
                    .Where(e => e.Metadata != null && e.Metadata.ContainsKey(key))
                    .Select(e => FormatMetadataValue(e.Metadata![key]).Length)
                    .DefaultIfEmpty(0)
                    .Max();
                    
                widths[key] = Math.Max(maxKeyLength, maxValueLength);
            }
        }
        else
        {
            // Count only
            var maxCountLength = entries
                .Where(e => e.Metadata != null && e.Metadata.Count > 0)
                .Select(e => e.Metadata!.Count.ToString().Length)
                .DefaultIfEmpty(0)
                .Max();
                
            if (maxCountLength > 0)
            {
                widths["_count"] = Math.Max(maxCountLength, 4);
            }
        }
        
        return widths;
    }

    /// <summary>
    /// Routing every metadata value through this one method keeps the measured widths and the
    /// printed cells in agreement.
    /// </summary>
    private string FormatMetadataValue(object? value)
    {
        return MetadataFormatters.FormatCompact(value, maxLength: 40);
    }

    /// <summary>
    /// Dispatches on the entry type; any other type gets an empty string, leaving that row with
    /// only its name.
    /// </summary>
    private string GetFormattedInfo(StorageEntry entry, int maxSizeWidth, int maxShapeCountWidth, 
        int maxTypeWidth, int maxFrequencyWidth, int maxCompressionWidth, List<string> metadataKeys, Dictionary<string, int> metadataColumnWidths)
    {
        return entry.Type switch
        {
            EntryType.Directory => FormatDirectoryInfo(entry, maxSizeWidth, maxShapeCountWidth, 
                maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths),
            EntryType.Tensor => FormatTensorInfo(entry, maxSizeWidth, maxShapeCountWidth, 
                maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths),
            EntryType.Blob => FormatBlobInfo(entry, maxSizeWidth, maxShapeCountWidth, 
                maxTypeWidth, maxFrequencyWidth, maxCompressionWidth, metadataKeys, metadataColumnWidths),
            _ => ""
        };
    }
    
    /// <summary>
    /// Labels are padded to the same widths the rows use, so headers sit over their cells.
    /// </summary>
    private void DisplayColumnHeaders(CommandContext context, int maxNameWidth, int maxSizeWidth, 
        int maxShapeCountWidth, int maxTypeWidth, int maxFrequencyWidth, int maxCompressionWidth, 
        List<string> metadataKeys, Dictionary<string, int> metadataColumnWidths)
    {
        // Build metadata header string if needed
        string metaHeader = "";
        if (_showMetaColumns && metadataKeys.Count > 0)
        {
            foreach (var key in metadataKeys)
            {
                // The indexer cannot miss, because CalculateMetadataWidths stores one width per
                // key whenever column mode is on.
                metaHeader += " │ " + key.PadRight(metadataColumnWidths[key]);
            }
        }
        else if (!_showMetaColumns && metadataColumnWidths.ContainsKey("_count"))
        {
            metaHeader = " │ " + "Meta".PadRight(metadataColumnWidths["_count"]);
        }
        
        // The layout (two spaces after the name, then " │ " between columns) must match the row
        // strings built by the Format methods and the name lines.
        var headers = $"{"Name".PadRight(maxNameWidth)}  {"Size".PadRight(maxSizeWidth)} │ {"Shape".PadRight(maxShapeCountWidth)} │ {"Type".PadRight(maxTypeWidth)} │ {"Freq".PadRight(maxFrequencyWidth)} │ {"Comp".PadRight(maxCompressionWidth)}{metaHeader}";
        
        var truncatedHeaders = TruncateIfNeeded(context, headers, _noTrunc);
        context.Console.WriteLine(truncatedHeaders);
        // The rule takes the header's untruncated character count and is then truncated
        // separately.
        context.Console.WriteLine(TruncateIfNeeded(context, new string('─', headers.Length), _noTrunc));
    }
    
    private string FormatDirectoryInfo(StorageEntry entry, int maxSizeWidth, int maxShapeCountWidth, 
        int maxTypeWidth, int maxFrequencyWidth, int maxCompressionWidth, List<string> metadataKeys, Dictionary<string, int> metadataColumnWidths)
    {
        // Directories: just show metadata with empty columns before/after
        var metaString = BuildMetadataString(entry, metadataKeys, metadataColumnWidths);
        // Directories fill every data column with blanks of full width, so their metadata cells
        // line up with those of tensors and blobs.
        var emptySize = new string(' ', maxSizeWidth);
        var emptyShape = new string(' ', maxShapeCountWidth);
        var emptyType = new string(' ', maxTypeWidth);
        var emptyFreq = new string(' ', maxFrequencyWidth);
        var emptyComp = new string(' ', maxCompressionWidth);
        return $"{emptySize} │ {emptyShape} │ {emptyType} │ {emptyFreq} │ {emptyComp}{metaString}";
    }
    
    private string FormatTensorInfo(StorageEntry entry, int maxSizeWidth, int maxShapeCountWidth, 
        int maxTypeWidth, int maxFrequencyWidth, int maxCompressionWidth, List<string> metadataKeys, Dictionary<string, int> metadataColumnWidths)
    {
        // Sizes are right-aligned with PadLeft, while the other columns are left-aligned.
        var size = entry.ByteSize != null ? FormatBytes(entry.ByteSize.Value).PadLeft(maxSizeWidth) : new string(' ', maxSizeWidth);
        
        var timeCoded = entry.TensorIsTimeCoded ? "T" : "";
        // With no shape, the whole cell is blank, so a count never appears on its own.
        var shapeCount = entry.TensorShape != null ? $"{timeCoded}{entry.TensorShape}{(entry.TensorCount != null ? $" × {entry.TensorCount}" : "")}" : new string(' ', maxShapeCountWidth);
        var shapeCountStr = shapeCount.PadRight(maxShapeCountWidth);
        
        var typeStr = entry.TensorType != null ? entry.TensorType.Value.ToString().ToLower().PadRight(maxTypeWidth) : new string(' ', maxTypeWidth);
        var freqStr = entry.TensorFrequency != null ? $"{entry.TensorFrequency.Value:0.#}".PadRight(maxFrequencyWidth) : new string(' ', maxFrequencyWidth);
        
        // Calculate compression ratio if both sizes are available
        string compressionStr;
        // Requiring both sizes to be positive keeps a zero ByteSize out of the division, and a
        // zero PhysicalSize yields a blank cell rather than 100%.
        if (entry.ByteSize != null && entry.PhysicalSize != null && entry.ByteSize.Value > 0 && entry.PhysicalSize.Value > 0)
        {
            var compressionRatio = (1.0 - (double)entry.PhysicalSize.Value / entry.ByteSize.Value) * 100.0;
            compressionStr = compressionRatio > 0.1 ? $"{compressionRatio:F0}%".PadRight(maxCompressionWidth) : new string(' ', maxCompressionWidth);
        }
        else
        {
            compressionStr = new string(' ', maxCompressionWidth);
        }
        
        var metaString = BuildMetadataString(entry, metadataKeys, metadataColumnWidths);
        
        return $"{size} │ {shapeCountStr} │ {typeStr} │ {freqStr} │ {compressionStr}{metaString}";
    }
    
    private string FormatBlobInfo(StorageEntry entry, int maxSizeWidth, int maxShapeCountWidth, 
        int maxTypeWidth, int maxFrequencyWidth, int maxCompressionWidth, List<string> metadataKeys, Dictionary<string, int> metadataColumnWidths)
    {
        // Blobs show only size and compression; the tensor-specific columns are blanks of full
        // width.
        var size = entry.ByteSize != null ? FormatBytes(entry.ByteSize.Value).PadLeft(maxSizeWidth) : new string(' ', maxSizeWidth);
        var emptyShape = new string(' ', maxShapeCountWidth);
        var emptyType = new string(' ', maxTypeWidth);
        var emptyFreq = new string(' ', maxFrequencyWidth);
        
        // Calculate compression ratio for blobs too
        string compressionStr;
        if (entry.ByteSize != null && entry.PhysicalSize != null && entry.ByteSize.Value > 0 && entry.PhysicalSize.Value > 0)
        {
            var compressionRatio = (1.0 - (double)entry.PhysicalSize.Value / entry.ByteSize.Value) * 100.0;
            compressionStr = compressionRatio > 0.1 ? $"{compressionRatio:F0}%".PadRight(maxCompressionWidth) : new string(' ', maxCompressionWidth);
        }
        else
        {
            compressionStr = new string(' ', maxCompressionWidth);
        }
        
        var metaString = BuildMetadataString(entry, metadataKeys, metadataColumnWidths);
        return $"{size} │ {emptyShape} │ {emptyType} │ {emptyFreq} │ {compressionStr}{metaString}";
    }

    /// <summary>
    /// Builds the trailing metadata cells for one row. In column mode each key gets a cell, with
    /// "-" when the entry lacks the key; a key present with a null value goes through
    /// FormatMetadataValue instead. In count mode the cell holds the number of keys or is blank,
    /// and it is left out entirely when no entry had metadata.
    /// </summary>
    private string BuildMetadataString(StorageEntry entry, List<string> metadataKeys, Dictionary<string, int> metadataColumnWidths)
    {
        if (_showMetaColumns && metadataKeys.Count > 0)
        {
            // Show actual metadata values in columns
            var metaParts = "";
            foreach (var key in metadataKeys)
            {
                var value = entry.Metadata != null && entry.Metadata.ContainsKey(key) 
                    ? FormatMetadataValue(entry.Metadata[key]) 
                    : "-";
                metaParts += " │ " + value.PadRight(metadataColumnWidths[key]);
            }
            return metaParts;
        }
        else if (!_showMetaColumns && metadataColumnWidths.ContainsKey("_count"))
        {
            // Show just count
            var metaCount = entry.Metadata != null && entry.Metadata.Count > 0 
                ? $"{entry.Metadata.Count}" 
                : "";
            // The stored "_count" width is at least 4, so an entry without metadata still gets a
            // blank cell that keeps the row aligned.
            return metaCount.Length > 0 ? " │ " + metaCount.PadRight(metadataColumnWidths["_count"]) : 
                   (metadataColumnWidths["_count"] > 0 ? " │ " + new string(' ', metadataColumnWidths["_count"]) : "");
        }
        
        return "";
    }
    
    /// <summary>
    /// Prints the number of tracks in the "_schema" blob, if one exists. It reads the blob as UTF-8
    /// text and hands it to StorageSchema.FromJson. A missing blob returns early, and any failure
    /// while opening, reading or parsing is swallowed, so the tree output already printed stands.
    /// </summary>
    private async Task ShowSchemaInfoAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var schemaPath = new StoragePath("_schema");
        if (await context.Storage.TryGetAsync(schemaPath, cancellationToken) == null)
        {
            return;
        }
        try
        {
            // Open schema blob and read JSON
            await using var blobStream = await context.Storage.OpenBlobAsync(schemaPath, EntryOpenMode.Read, cancellationToken: cancellationToken);
            // The await using and using declarations dispose the stream and reader when the try
            // block exits, including on exceptions.
            using var reader = new StreamReader(blobStream, Encoding.UTF8);
            var json = await reader.ReadToEndAsync(cancellationToken);
            var schema = Brirotra.Storage.Services.StorageSchema.FromJson(json);
            
            if (schema != null)
            {
                // A null result from FromJson prints nothing.
                context.Console.WriteLine($"Schema: {schema.Tracks.Count} track(s) defined");
            }
        }
        catch
        {
            // Ignore errors displaying schema info
        }
    }

    /// <summary>
    /// Represents a node in the directory tree structure for display purposes.
    /// </summary>
    private class TreeNode
    {
        /// <summary>
        /// Gets or sets the name of the tree node.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets the storage entry associated with this tree node.
        /// </summary>
        public StorageEntry? Entry { get; set; }
        
        /// <summary>
        /// Gets the collection of child tree nodes.
        /// </summary>
        public List<TreeNode> Children { get; } = new();
    }
}
