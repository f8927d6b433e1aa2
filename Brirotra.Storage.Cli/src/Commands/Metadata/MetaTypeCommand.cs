/*
 * Sets the content type of the entry at a path after parsing the given name through
 * ContentTypeHelper. An invalid name prints an error plus the list of valid names and throws
 * before storage is touched. A valid one is passed to SetContentTypeAsync and confirmed with the
 * type's icon. Unlike the other commands here, no RequireEntryAsync check runs first.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Metadata;

public class MetaTypeCommand : CommandBase
{
    private Argument<string>? _pathArgument;
    private Argument<string>? _typeArgument;
    
    public override string Name => "meta-type";
    public override string Description => "Set the content type for a blob or tensor";
    public override bool RequiresStorage => true;
    
    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to the blob or tensor",
            Arity = ArgumentArity.ExactlyOne
        };
        
        _typeArgument = new Argument<string>("type")
        {
            Description = "Content type: Generic, Audio, Video, Image, Sensor, Text, Features, Annotations, Model",
            Arity = ArgumentArity.ExactlyOne
        };
        
        command.Add(_pathArgument);
        command.Add(_typeArgument);
    }
    
    private string _path = string.Empty;
    private string _contentType = string.Empty;

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _path = parseResult.GetValue(_pathArgument!) ?? string.Empty;
        _contentType = parseResult.GetValue(_typeArgument!) ?? string.Empty;
    }
    
    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var sourcePath = context.ResolvePathArgument(_path);

        // Parse the content type
        var type = ContentTypeHelper.ParseContentType(_contentType);
        // ParseContentType returns null for a name it does not recognise, which is the only
        // failure case handled here. The later .Value reads rely on this check having passed.
        if (type == null)
        {
            context.Console.WriteError($"Invalid content type '{_contentType}'.");
            context.Console.WriteLine($"Valid types: {ContentTypeHelper.GetContentTypeNamesForDisplay()}");
            throw new ArgumentException($"Invalid content type: {_contentType}");
        }

        await context.Storage.SetContentTypeAsync(sourcePath, type.Value, cancellationToken);

        var icon = ContentTypeHelper.GetIcon(type.Value);
        context.Console.WriteSuccess($"{icon} Content type set to '{type.Value}' for {sourcePath}");
    }
}
