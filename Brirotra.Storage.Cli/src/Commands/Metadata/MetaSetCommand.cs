/*
 * Stores one metadata value on an existing entry, converting the command-line text to a string,
 * int, double or bool as --type asks. The entry check runs first, then the conversion, then the
 * single storage write. A bad type name or unparsable value therefore stops before anything is
 * written.
 */
using System.CommandLine;
using System.Globalization;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.Metadata;

public class MetaSetCommand : CommandBase
{
    private Argument<string>? _pathArgument;
    private Argument<string>? _keyArgument;
    private Argument<string>? _valueArgument;
    private Option<string>? _typeOption;

    public override string Name => "meta-set";
    public override string Description => "Set a metadata key-value pair";
    public override string[] Aliases => Array.Empty<string>();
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
            Description = "Metadata key",
            Arity = ArgumentArity.ExactlyOne
        };
        
        _valueArgument = new Argument<string>("value")
        {
            Description = "Metadata value",
            Arity = ArgumentArity.ExactlyOne
        };
        
        _typeOption = new Option<string>("--type")
        {
            Description = "Value type (string, int, float, bool)",
            DefaultValueFactory = _ => "string"
        };
        
        command.Add(_pathArgument);
        command.Add(_keyArgument);
        command.Add(_valueArgument);
        command.Add(_typeOption);
    }
    
    private string _targetPath = string.Empty;
    private string _key = string.Empty;
    private string _value = string.Empty;
    private string _type = "string";

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        _key = parseResult.GetValue(_keyArgument!) ?? string.Empty;
        _value = parseResult.GetValue(_valueArgument!) ?? string.Empty;
        _type = parseResult.GetValue(_typeOption!) ?? "string";
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);

        await RequireEntryAsync(context, targetPath, cancellationToken);

        object parsedValue;
        try
        {
            parsedValue = ParseValue(_value, _type);
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Failed to parse value '{_value}' as {_type}: {ex.Message}");
            throw;
        }

        await context.Storage.SetMetadataAsync(targetPath, _key, parsedValue, cancellationToken);
        context.Console.WriteLine($"Metadata '{_key}' set successfully for '{targetPath}'");
    }

    private object ParseValue(string value, string type)
    {
        // Type names match case-insensitively. Numbers use the invariant culture, so '1.5' parses
        // as 1.5 under any locale. 'float' yields a double, while int parsing rejects '1.0' and
        // values beyond Int32 range. bool.Parse accepts only true or false in any letter case, so
        // '1' fails.
        return type.ToLower() switch
        {
            "string" => value,
            "int" => int.Parse(value, CultureInfo.InvariantCulture),
            "float" => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture),
            "bool" => bool.Parse(value),
            _ => throw new ArgumentException($"Unsupported type: {type}")
        };
    }
}
