/*
 * Reorders a tensor's axes in storage. RunAsync parses the axis list from text, prints what it
 * will do, calls the storage's TransposeAsync, and returns 0 on success or 1 after printing a
 * message for the exception types it catches; other exceptions pass through unchanged.
 * ExecuteCoreAsync maps a result of 1 to CommandFailedException.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Exceptions;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Transpose a tensor by permuting its axes.
/// </summary>
public class TransposeCommand : CommandBase
{
    private string _path = "";
    private string _axisOrderStr = "";

    public override string Name => "transpose";
    public override string Description => "Transpose a tensor by permuting its axes";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    private Argument<string> _pathArgument = null!;
    private Argument<string> _axisOrderArgument = null!;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to tensor to transpose",
            Arity = ArgumentArity.ExactlyOne
        };

        _axisOrderArgument = new Argument<string>("axes")
        {
            Description = "Axis permutation (e.g., '0,2,1' to swap last two axes, or '2,1,0' to reverse all)",
            Arity = ArgumentArity.ExactlyOne
        };

        command.Add(_pathArgument);
        command.Add(_axisOrderArgument);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _path = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _axisOrderStr = parseResult.GetValue(_axisOrderArgument) ?? string.Empty;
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
        var resolvedPath = context.ResolvePath(_path);

        // Parse axis order
        int[] axisOrder;
        try
        {
            // A parse failure ends the run with 1 before storage is touched.
            axisOrder = ParseAxisOrder(_axisOrderStr);
        }
        catch (Exception ex)
        {
            context.Console.WriteError($"Error parsing axis order: {ex.Message}");
            return 1;
        }

        try
        {
            // Progress values reported to this handler are discarded.
            var progress = new Progress<double>(p =>
            {
            });

            context.Console.WriteLine($"Transposing tensor at {resolvedPath} with axis order [{string.Join(", ", axisOrder)}]...");

            // ConfigureAwait(false) lets the code after this await resume on a different thread
            // than the caller's.
            await context.Storage.TransposeAsync(resolvedPath, axisOrder, progress, cancellationToken).ConfigureAwait(false);

            context.Console.WriteSuccess($"Successfully transposed tensor");
            return 0;
        }
        catch (FileNotFoundException ex)
        {
            // FileNotFoundException derives from IOException, so its handler must come before the
            // IOException one; the compiler rejects the reverse order.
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
            // Only general I/O failures get the backup warning; a missing file is handled above
            // and never reaches here.
            context.Console.WriteWarning("If a backup was created, it may need manual cleanup.");
            return 1;
        }
    }

    /// <summary>
    /// Accepts forms like "0,2,1", "[0, 2, 1]" or "0, 2, 1": trimming, then stripping brackets,
    /// then splitting on commas gives [0, 2, 1]. Empty entries are dropped, so "1,,0" gives [1, 0].
    /// Only form and sign are checked here, not duplicates or range against the tensor's rank.
    /// </summary>
    private int[] ParseAxisOrder(string axisOrderStr)
    {
        // Remove any whitespace and brackets
        axisOrderStr = axisOrderStr.Trim().TrimStart('[').TrimEnd(']');

        // Split by comma
        var parts = axisOrderStr.Split(',', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length == 0)
        {
            throw new ArgumentException("Axis order must contain at least one axis");
        }

        var result = new int[parts.Length];
        for (var i = 0; i < parts.Length; i++)
        {
            // Rejects non-integers such as "x" and negatives such as "-1"; each part is trimmed
            // first, so spaces around commas are allowed.
            if (!int.TryParse(parts[i].Trim(), out var axis) || axis < 0)
            {
                throw new ArgumentException($"Invalid axis index: '{parts[i].Trim()}' (must be non-negative integer)");
            }
            result[i] = axis;
        }

        return result;
    }
}
