/*
 * Prints the leading samples of a stored tensor as a CLI command. ConfigureArguments registers a
 * path argument and count, format and dequantize options, ApplyParsedArguments copies the parsed
 * values into fields, and ExecuteCoreAsync reads only those fields, so the parse step must run
 * first. Execution resolves the path, checks that the entry is a tensor, opens it read-only and
 * reads up to the requested number of samples from index 0. It then passes them to the shared
 * formatters with a summary line.
 */
using System.CommandLine;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Display the first N samples from a tensor.
/// </summary>
public class HeadCommand : CommandBase
{
    private string _targetPath = string.Empty;
    /// <summary>
    /// Matches the option's default of 20, but ApplyParsedArguments always overwrites it.
    /// </summary>
    private int _count = 20;
    private string _format = "table";
    private bool _dequantize;

    public override string Name => "head";
    public override string Description => "Display first N samples from a tensor";
    public override string[] Aliases => ["first"];
    public override bool RequiresStorage => true;

    /// <summary>
    /// Assigned in ConfigureArguments; ApplyParsedArguments reads these, so it depends on
    /// ConfigureArguments having run on the same instance.
    /// </summary>
    private Argument<string> _pathArgument = null!;
    private Option<int> _countOption = null!;
    private Option<string> _formatOption = null!;
    private Option<bool> _dequantizeOption = null!;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to tensor",
            Arity = ArgumentArity.ExactlyOne
        };

        _countOption = new Option<int>("--count", "-n")
        {
            Description = "Number of samples to display",
            DefaultValueFactory = _ => 20
        };

        _formatOption = new Option<string>("--format", "-f")
        {
            Description = "Output format (table, table-full, csv, json)",
            DefaultValueFactory = _ => "table"
        };

        _dequantizeOption = new Option<bool>("--dequantize", "-d")
        {
            Description = "Dequantize quantized tensors to float64"
        };

        command.Add(_pathArgument);
        command.Add(_countOption);
        command.Add(_formatOption);
        command.Add(_dequantizeOption);
    }

    public override void ApplyParsedArguments(global::System.CommandLine.ParseResult parseResult)
    {
        // A missing path becomes an empty string, which ResolvePathArgument then resolves during
        // execution.
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _count = parseResult.GetValue(_countOption);
        // Falls back to "table" when no format value is obtained.
        _format = parseResult.GetValue(_formatOption) ?? "table";
        _dequantize = parseResult.GetValue(_dequantizeOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);

        await RequireEntryAsync(
            context,
            targetPath,
            cancellationToken,
            EntryType.Tensor);

        // The await using disposes the stream when the method ends, including on the early
        // empty-tensor return.
        await using var tensorStream = await context.Storage.OpenTensorAsync(
            targetPath,
            throwIfNotFound: true,
            mode: TensorStreamMode.Read,
            cancellationToken: cancellationToken);

        // Clamps the request to the tensor's length: with --count 20 on a 5-sample tensor this
        // gives 5, which later produces "Showing all 5 samples:".
        var actualCount = Math.Min(_count, tensorStream.Count);
        // Zero when the tensor has no samples or --count 0 was given; the method returns before
        // any read.
        if (actualCount == 0)
        {
            context.Console.WriteLine("Tensor is empty (0 samples).");
            return;
        }

        // Read samples
        var samples = await TensorSampleReader.ReadSamplesAsync(
            tensorStream,
            start: 0,
            count: actualCount,
            dequantize: _dequantize,
            cancellationToken);

        // Create indices list
        var indices = Enumerable.Range(0, actualCount).ToList();

        // Create summary message
        var message = actualCount == tensorStream.Count
            ? $"Showing all {actualCount} samples:"
            : $"Showing first {actualCount} of {tensorStream.Count} samples:";

        // Output using shared formatters
        TensorFormatters.OutputFormat(context, targetPath, tensorStream, samples, indices, _format, message);
    }
}
