/*
 * Prints a contiguous range of samples from a tensor: a negative start or end counts back from the
 * sample count, and end is exclusive. After resolving and checking the bounds, it reads the
 * samples with TensorSampleReader, dequantized to float64 when asked, and passes them with their
 * tensor indices to TensorFormatters in the chosen format.
 */
using System.CommandLine;
using System.Linq;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Extract a slice of samples from a tensor.
/// </summary>
public class SliceCommand : CommandBase
{
    private string _targetPath = string.Empty;
    private int _start;
    private int _end;
    private string _format = "table";
    private bool _dequantize;

    public override string Name => "slice";
    public override string Description => "Extract a range of samples from a tensor";
    public override string[] Aliases => new[] { "range" };
    public override bool RequiresStorage => true;

    private Argument<string> _pathArgument = null!;
    private Argument<int> _startArgument = null!;
    private Argument<int> _endArgument = null!;
    private Option<string> _formatOption = null!;
    private Option<bool> _dequantizeOption = null!;

    public override void ConfigureArguments(Command command)
    {
        _pathArgument = new Argument<string>("path")
        {
            Description = "Path to tensor",
            Arity = ArgumentArity.ExactlyOne
        };

        _startArgument = new Argument<int>("start")
        {
            Description = "Start index (0-based, negative = from end)",
            Arity = ArgumentArity.ExactlyOne
        };

        _endArgument = new Argument<int>("end")
        {
            Description = "End index (exclusive, negative = from end)",
            Arity = ArgumentArity.ExactlyOne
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
        command.Add(_startArgument);
        command.Add(_endArgument);
        command.Add(_formatOption);
        command.Add(_dequantizeOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _start = parseResult.GetValue(_startArgument);
        _end = parseResult.GetValue(_endArgument);
        _format = parseResult.GetValue(_formatOption) ?? "table";
        _dequantize = parseResult.GetValue(_dequantizeOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        var targetPath = context.ResolvePathArgument(_targetPath);
        await RequireEntryAsync(context, targetPath, cancellationToken, EntryType.Tensor);
        await using var tensorStream = await context.Storage.OpenTensorAsync(
            targetPath,
            throwIfNotFound: true,
            mode: TensorStreamMode.Read,
            cancellationToken);

        // Handle negative indices
        var start = _start < 0 ? tensorStream.Count + _start : _start;
        // With 10 samples, start -3 becomes 7 and end -1 becomes 9, selecting indices 7 and 8; a
        // start of -11 becomes -1 and is rejected below.
        var end = _end < 0 ? tensorStream.Count + _end : _end;

        // Validate range
        if (start < 0 || start >= tensorStream.Count)
        {
            // Start must fall inside the tensor after resolution, so on an empty tensor every
            // start fails here. Messages show the raw arguments, not the resolved values.
            context.Console.WriteError($"Start index {_start} is out of range.");
            throw new ArgumentOutOfRangeException(nameof(_start));
        }

        if (end < 0)
        {
            // Only a negative resolved end is an error; an end past the count is clamped below
            // instead.
            context.Console.WriteError($"End index {_end} is out of range.");
            throw new ArgumentOutOfRangeException(nameof(_end));
        }

        // Treat end beyond count as end of stream
        if (end > tensorStream.Count)
        {
            // Example: with 10 samples, slice 5 100 reads indices 5 through 9.
            end = tensorStream.Count;
        }

        if (start >= end)
        {
            // Equal bounds such as 3 3 are rejected instead of giving an empty result.
            context.Console.WriteError($"Start index {_start} must be less than end index {_end}.");
            throw new ArgumentException("Start must be less than end.");
        }

        // Read samples
        var actualCount = end - start;
        // Here 0 <= start < end <= Count, so actualCount is between 1 and Count - start.
        var samples = await TensorSampleReader.ReadSamplesAsync(
            tensorStream, 
            start: start, 
            count: actualCount, 
            dequantize: _dequantize, 
            cancellationToken);

        // Extract indices for the actual range
        var indices = Enumerable.Range(start, actualCount).ToList();

        // Output based on format
        var message = $"Showing {actualCount} samples (index {start} to {end - 1}):";
        // The indices list gives the formatter each sample's position in the tensor; the message
        // shows end - 1 because end is exclusive.
        TensorFormatters.OutputFormat(context, targetPath, tensorStream, samples, indices, _format, message);
    }
}
