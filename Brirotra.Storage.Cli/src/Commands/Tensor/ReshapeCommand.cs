/*
 * Changes an existing tensor's shape by parsing a comma-separated or bracketed size list into
 * unnamed dimensions and passing them to Storage.ReshapeAsync. RunAsync does the work and reports
 * the outcome as a return code, which ExecuteCoreAsync turns into an exception.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;
using Brirotra.Storage.Cli.Exceptions;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Reshape a tensor to a new shape (metadata-only operation).
/// </summary>
public class ReshapeCommand : CommandBase
{
    public override string Name => "reshape";
    public override string Description => "Reshape a tensor to a new shape (must have same total element count)";
    public override string[] Aliases => [];
    public override bool RequiresStorage => true;

    private string _path = "";
    private string _shapeStr = "";

    private Argument<string> _pathArgument = null!;
    private Argument<string> _shapeArgument = null!;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to tensor to reshape",
            Arity = ArgumentArity.ExactlyOne
        };

        _shapeArgument = new Argument<string>("shape")
        {
            Description = "New shape (e.g., '224,224,3' or '[100,10]')",
            Arity = ArgumentArity.ExactlyOne
        };

        command.Add(_pathArgument);
        command.Add(_shapeArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // Null becomes empty, and an empty shape string then fails in ParseShape with the "at
        // least one dimension" error.
        _path = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _shapeStr = parseResult.GetValue(_shapeArgument) ?? string.Empty;
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // RunAsync writes its own errors; a failing run ends with exit code 1 through CommandFailedException.
        if (await RunAsync(context, cancellationToken) != 0)
        {
            throw new CommandFailedException($"{Name} failed");
        }
    }

    private async Task<int> RunAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var path = context.ResolvePath(_path);

        // Parse shape
        StorageShape newShape;
        try
        {
            // Parse errors are caught separately, so they are reported as shape errors and storage
            // is never called.
            newShape = ParseShape(_shapeStr);
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Error parsing shape: {ex.Message}");
            return 1;
        }

        // Only the four exception types below become return code 1; any other type leaves RunAsync
        // unhandled.
        try
        {
            // Progress reports from the reshape are discarded.
            var progress = new Progress<double>(_ => { });
            
            context.Console.WriteLine($"Reshaping tensor at {path} to {newShape}...");
            
            await context.Storage.ReshapeAsync(path, newShape, progress, cancellationToken).ConfigureAwait(false);
            
            context.Console.WriteSuccess($"Successfully reshaped tensor to {newShape}");
            return 0;
        }
        catch (FileNotFoundException ex)
        {
            // FileNotFoundException derives from IOException, so it must be caught first; as a
            // result, a missing tensor gets no backup warning.
            context.Console.WriteError($"Error: {ex.Message}");
            return 1;
        }
        catch (InvalidOperationException ex)
        {
            context.Console.WriteError($"Error: {ex.Message}");
            return 1;
        }
        catch (ArgumentException ex)
        {
            context.Console.WriteError($"Error: {ex.Message}");
            return 1;
        }
        catch (IOException ex)
        {
            context.Console.WriteError($"Error: {ex.Message}");
            context.Console.WriteWarning("If a backup was created, it may need manual cleanup.");
            return 1;
        }
    }

    private StorageShape ParseShape(string shapeStr)
    {
        // Remove brackets and split by comma
        shapeStr = shapeStr.Trim().TrimStart('[').TrimEnd(']');
        // Empty entries are dropped, so '3,,4' gives two dimensions, but '3, ,4' keeps a blank
        // entry that fails the integer check below.
        var dims = shapeStr.Split(',', StringSplitOptions.RemoveEmptyEntries);

        if (dims.Length == 0)
        {
            throw new ArgumentException("Shape must contain at least one dimension");
        }

        var dimensions = new StorageDimension[dims.Length];
        for (int i = 0; i < dims.Length; i++)
        {
            // Each size must parse as an int above zero, so '0', '-2' or '1.5' throws
            // ArgumentException, which RunAsync reports as a shape error.
            if (!int.TryParse(dims[i].Trim(), out int size) || size <= 0)
            {
                throw new ArgumentException($"Invalid dimension size: '{dims[i].Trim()}' (must be positive integer)");
            }
            // Parsed dimensions all get empty names.
            dimensions[i] = new StorageDimension(size, "");
        }

        return new StorageShape(dimensions);
    }
}
