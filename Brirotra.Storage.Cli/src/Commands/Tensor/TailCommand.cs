/*
 * Prints the last samples of a tensor, 20 unless --count says otherwise. It clamps the request to
 * the tensor's sample count, reads that many samples from the end through TensorSampleReader,
 * dequantized to float64 when asked, and passes them with their tensor indices to TensorFormatters
 * in the chosen format.
 */
using System.CommandLine;
using System.Linq;
using Brirotra.Storage;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Display the last N samples from a tensor.
/// </summary>
public class TailCommand : CommandBase
{
    private string _targetPath = string.Empty;
    /// <summary>
    /// Same default as the --count option's default value factory.
    /// </summary>
    private int _count = 20;
    private string _format = "table";
    private bool _dequantize;

    public override string Name => "tail";
    public override string Description => "Display last N samples from a tensor";
    public override string[] Aliases => new[] { "last" };
    public override bool RequiresStorage => true;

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

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _targetPath = parseResult.GetValue(_pathArgument) ?? string.Empty;
        _count = parseResult.GetValue(_countOption);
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

        // Calculate the actual count to read (may be less than requested if tensor is smaller)
        var actualCount = Math.Min(_count, tensorStream.Count);
        // Example: 100 samples with --count 20 gives start 80 and indices 80 to 99; a tensor of 5
        // samples gives start 0, and all 5 are read.
        var startIndex = tensorStream.Count - actualCount;

        // Zero means nothing would be read, as for a tensor with no samples; the command prints a
        // notice and returns without calling the reader.
        if (actualCount == 0)
        {
            context.Console.WriteLine("Tensor is empty (0 samples).");
            return;
        }

        // Read samples
        var samples = await TensorSampleReader.ReadSamplesAsync(
            tensorStream, 
            startIndex, 
            actualCount, 
            dequantize: _dequantize, 
            cancellationToken);

        // Extract indices for the actual range
        var indices = Enumerable.Range(startIndex, actualCount).ToList();

        // Output based on format
        var message = actualCount == tensorStream.Count
            ? $"Showing all {actualCount} samples:"
            : $"Showing last {actualCount} of {tensorStream.Count} samples:";
        // The header says "all" only when the whole tensor fits in the request, otherwise "last N
        // of Count".
        TensorFormatters.OutputFormat(context, targetPath, tensorStream, samples, indices, _format, message);
    }
}
