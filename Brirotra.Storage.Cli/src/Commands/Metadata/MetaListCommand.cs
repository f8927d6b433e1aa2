/*
 * Lists every metadata key and value attached to an entry, either as a sorted two-column table or
 * as indented JSON. The entry must exist before the metadata dictionary is fetched once. Both
 * output helpers only format that dictionary and write to the console, returning completed tasks
 * without awaiting anything.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;
using MetadataFormatters = Brirotra.Storage.Cli.Utilities.MetadataFormatters;

namespace Brirotra.Storage.Cli.Commands.Metadata;

public class MetaListCommand : CommandBase
{
    private Argument<string>? _pathArgument;
    private Option<string>? _formatOption;
    
    public override string Name => "meta-list";
    public override string Description => "List all metadata for an entry";
    public override string[] Aliases => new[] { "meta-ls" };
    public override bool RequiresStorage => true;
    
    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to entry",
            Arity = ArgumentArity.ExactlyOne
        };
    
        _formatOption = new Option<string>("--format", new[] { "-f" })
        {
            Description = "Output format (table, json)",
            DefaultValueFactory = _ => "table"
        };
        
        command.Add(_pathArgument);
        command.Add(_formatOption);
    }
    
    private string _targetPath = string.Empty;
    private string _format = "table";
    
    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        _format = parseResult.GetValue(_formatOption!) ?? "table";
    }
    
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);
    
        await RequireEntryAsync(context, targetPath, cancellationToken);
    
        var metadata = await context.Storage.GetMetadataAsync(targetPath, cancellationToken);
    
        // Only 'json' in any letter case selects JSON. Every other format value, including
        // misspellings, falls back to the table instead of raising an error.
        if (_format.ToLower() == "json")
        {
            await OutputJsonAsync(context, targetPath, metadata);
        }
        else
        {
            await OutputTableAsync(context, targetPath, metadata);
        }
    }
    
    private Task OutputTableAsync(CommandContext context, StoragePath path, 
                              IReadOnlyDictionary<string, object> metadata)
    {
        context.Console.WriteLine();
        context.Console.WriteLine($"Metadata for: {path}");
        
        // An entry without metadata still prints its header, then a notice, and returns before the
        // column headings.
        if (metadata.Count == 0)
        {
            context.Console.WriteLine("No metadata found.");
            context.Console.WriteLine();
            return Task.CompletedTask;
        }
        
        context.Console.WriteLine($"Total: {metadata.Count} metadata entries");
        context.Console.WriteLine();
        context.Console.WriteLine("Key                | Value");
        // The dash run before the bar is 19 wide to match the key column padding used for each
        // row.
        context.Console.WriteLine("-------------------|" + new string('-', 50));
        
        // Rows are sorted by key with the default string comparer, so table order does not depend
        // on the dictionary's own enumeration order.
        foreach (var kvp in metadata.OrderBy(k => k.Key))
        {
            // Use the table formatter with length limit
            var valueStr = MetadataFormatters.FormatTable(kvp.Value, 
                maxLength: 100,  // Limit to 100 chars per value
                maxLines: 3 // Show first 3 array elements
            );
            // Keys are left-aligned in 19 characters. A longer key is printed in full and pushes
            // its bar to the right for that row only.
            context.Console.WriteLine($"{kvp.Key,-19}| {valueStr}");
        }
        
        context.Console.WriteLine();
        context.Console.WriteLine("Use 'meta-get <path> <key>' to see full metadata values.");
        context.Console.WriteLine();
        
        return Task.CompletedTask;
    }
    
    private Task OutputJsonAsync(CommandContext context, StoragePath path, 
                             IReadOnlyDictionary<string, object> metadata)
    {
        // The metadata is copied into a plain Dictionary for serialization. Values are typed
        // object, so System.Text.Json writes each according to its runtime type. Keys keep
        // enumeration order rather than the table's sorted order.
        var json = global::System.Text.Json.JsonSerializer.Serialize(new
        {
            path = path.ToString(),
            count = metadata.Count,
            metadata = metadata.ToDictionary(k => k.Key, v => v.Value)
        }, new global::System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        
        context.Console.WriteLine(json);
        return Task.CompletedTask;
    }
}
