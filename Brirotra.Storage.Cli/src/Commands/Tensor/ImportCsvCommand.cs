/*
 * Implements the "import-csv" command, which turns a CSV file into a new tensor with one sample
 * per line. ApplyParsedArguments copies the arguments and options into fields. ExecuteCoreAsync
 * splits the file into fields, detects a header, works out the shape, compression, content type
 * and target path, and picks the generic ImportAsync for the element type. ImportAsync parses
 * every line before it creates and fills the tensor.
 */
using System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

namespace Brirotra.Storage.Cli.Commands.Tensor;

/// <summary>
/// Creates a tensor from a CSV file: one sample per line, one value per column. A first line
/// whose first field is not a number is taken as the header and names the columns.
/// </summary>
public class ImportCsvCommand : CommandBase
{
    private string _inputFile = string.Empty;
    private string? _tensorPath;
    /// <summary>
    /// The element type defaults to float32 both here and in the option's own default value
    /// factory.
    /// </summary>
    private string _typeStr = "float32";
    private string? _shapeStr;
    private double? _frequency;
    private string? _compressionType;
    private int? _compressionLevel;
    private string? _contentTypeStr;

    private Argument<string> _fileArgument = null!;
    private Argument<string> _pathArgument = null!;
    private Option<string> _typeOption = null!;
    private Option<string> _shapeOption = null!;
    private Option<double?> _frequencyOption = null!;
    private Option<string> _compressionTypeOption = null!;
    private Option<int?> _compressionLevelOption = null!;
    private Option<string> _contentTypeOption = null!;

    public override string Name => "import-csv";
    public override string Description => "Import a CSV file as a new tensor";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _fileArgument = new Argument<string>("file")
        {
            Description = "CSV file to import (one sample per line)",
            Arity = ArgumentArity.ExactlyOne
        };

        _pathArgument = new Argument<string>("tensor")
        {
            Description = "Target tensor path (default: current directory + filename)",
            Arity = ArgumentArity.ZeroOrOne
        };

        _typeOption = new Option<string>("--type")
        {
            Description = "Element type (float32, float64, int8-64, uint8-64)",
            DefaultValueFactory = _ => "float32"
        };

        _shapeOption = new Option<string>("--shape", "-s")
        {
            Description = "Sample shape (e.g. '2,3'); its elements must equal the column count. Default: one axis of the columns"
        };

        _frequencyOption = new Option<double?>("--frequency", "-f")
        {
            Description = "Sampling frequency in Hz"
        };

        _compressionTypeOption = new Option<string>("--compression", "-c")
        {
            Description = "Compression type (none, gzip)"
        };

        _compressionLevelOption = new Option<int?>("--compression-level")
        {
            Description = "Compression level (0-9 for gzip, default: 6)"
        };

        _contentTypeOption = new Option<string>("--content-type", "-t")
        {
            Description = "Content type (Generic, Audio, Video, Image, Sensor, Text, Label, Tabular, Model)"
        };

        command.Add(_fileArgument);
        command.Add(_pathArgument);
        command.Add(_typeOption);
        command.Add(_shapeOption);
        command.Add(_frequencyOption);
        command.Add(_compressionTypeOption);
        command.Add(_compressionLevelOption);
        command.Add(_contentTypeOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        _inputFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _tensorPath = parseResult.GetValue(_pathArgument);
        // The fallback covers a null from the parse result, so an element type is always set.
        _typeStr = parseResult.GetValue(_typeOption) ?? "float32";
        _shapeStr = parseResult.GetValue(_shapeOption);
        _frequency = parseResult.GetValue(_frequencyOption);
        _compressionType = parseResult.GetValue(_compressionTypeOption);
        _compressionLevel = parseResult.GetValue(_compressionLevelOption);
        _contentTypeStr = parseResult.GetValue(_contentTypeOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        RequireFile(context, _inputFile);
        var valueType = ParseValueType(context, _typeStr);

        // Blank lines are dropped before header detection, and each remaining line is split at
        // every comma with the fields trimmed.
        var lines = (await File.ReadAllLinesAsync(_inputFile, cancellationToken))
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Select(l => l.Split(',', StringSplitOptions.TrimEntries))
            .ToList();
        // A file with only blank lines stops here, so lines[0][0] below always exists.
        if (lines.Count == 0)
        {
            throw new ArgumentException($"CSV file is empty: '{_inputFile}'");
        }

        string[]? header = null;
        // Header detection looks only at the first field: "time,x,y" is taken as a header, while
        // "1.5e3,2,3" counts as data because the invariant float parse accepts it.
        if (!double.TryParse(lines[0][0], global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out _))
        {
            header = lines[0];
            lines.RemoveAt(0);
        }

        // The header sets the column count when there is one, otherwise the first data line does.
        // A header-only file keeps its header's width and imports zero samples.
        int columns = header?.Length ?? lines.FirstOrDefault()?.Length ?? 0;
        // Without --shape, the shape is a single axis named "columns" with the header passed along
        // with it.
        var shape = string.IsNullOrEmpty(_shapeStr)
            ? new StorageShape(new StorageDimension(columns, "columns", header))
            : ParseShape(context, _shapeStr);
        // The shape must hold exactly one sample per line: --shape 2,3 needs 6 columns, and a
        // 5-column CSV fails here before anything is created.
        if (shape.TotalElements != columns)
        {
            throw new ArgumentException($"Shape {shape} has {shape.TotalElements} elements but the CSV has {columns} columns");
        }

        // No --compression option gives null options rather than an explicit "none".
        var compression = ParseCompressionOptions(_compressionType, _compressionLevel);
        // Imports are tagged Tabular unless --content-type names another value; an unknown name
        // throws instead of falling back.
        var contentType = ContentType.Tabular;
        if (!string.IsNullOrEmpty(_contentTypeStr))
        {
            contentType = ContentTypeHelper.ParseContentType(_contentTypeStr)
                ?? throw new ArgumentException($"Invalid content type: {_contentTypeStr}");
        }

        // Without a tensor path the tensor is named after the input file under the current path.
        var targetPath = context.ResolvePathArgument(string.IsNullOrEmpty(_tensorPath)
            ? context.CurrentPath.Combine(Path.GetFileName(_inputFile)).ToString()
            : _tensorPath);

        // The lambdas are passed by position in the order float, double, signed 8 to 64 bit,
        // unsigned 8 to 64 bit. Reordering them would pair an element type with the wrong parser.
        var count = await TensorTypeDispatcher.DispatchAsync(valueType,
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseFloat, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseDouble, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseSByte, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseInt16, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseInt32, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseInt64, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseByte, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseUInt16, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseUInt32, cancellationToken),
            () => ImportAsync(context, targetPath, shape, valueType, compression, contentType, lines, TypeParsers.ParseUInt64, cancellationToken));

        context.Console.WriteLine($"Imported {count} samples from '{_inputFile}' to '{targetPath}' (shape: {shape}, type: {valueType})");
    }

    private async Task<int> ImportAsync<T>(CommandContext context, StoragePath path, StorageShape shape, ImValueType valueType, CompressionOptions? compression,
        ContentType contentType, List<string[]> lines, Func<string, T> parser, CancellationToken cancellationToken) where T : struct
    {
        // Every data line must have exactly TotalElements fields. i + 1 counts data lines after
        // blank-line and header removal, so it can differ from the line number in the file. ToList
        // parses all lines before the tensor is created, so a bad row or value throws before
        // anything is written.
        var samples = lines.Select((fields, i) => fields.Length == shape.TotalElements
            ? fields.Select(parser).ToArray()
            : throw new ArgumentException($"CSV line {i + 1} has {fields.Length} values but the tensor shape requires {shape.TotalElements}"))
            .ToList();

        // await using disposes the tensor stream when the method returns, after all samples have
        // been appended.
        await using var stream = await context.Storage!.CreateTensorAsync<T[]>(path, shape, valueType, frequency: _frequency,
            compression: compression, contentType: contentType, cancellationToken: cancellationToken);
        await stream.AppendManyAsync(samples.ToAsyncEnumerable(), cancellationToken: cancellationToken);
        // The returned count is the number of data lines, which ExecuteCoreAsync prints.
        return samples.Count;
    }

    private static CompressionOptions? ParseCompressionOptions(string? compressionType, int? compressionLevel)
    {
        // A missing or blank compression option gives null, which leaves the choice to
        // CreateTensorAsync.
        if (string.IsNullOrWhiteSpace(compressionType))
        {
            return null;
        }

        // Matching is case-insensitive, so "GZIP" and "Gzip" both select gzip.
        var algo = compressionType.ToLowerInvariant() switch
        {
            "none" => CompressionType.None,
            "gzip" => CompressionType.Gzip,
            _ => throw new ArgumentException($"Unknown compression type: {compressionType}. Valid values: none, gzip")
        };

        // An explicit level is passed through unchanged; otherwise gzip gets 6 and none gets 0.
        // For example, "-c gzip" gives Gzip at level 6.
        return new CompressionOptions(algo, compressionLevel ?? (algo == CompressionType.Gzip ? 6 : 0));
    }
}
