/*
 * Implements the "append" command, which reads rows from a CSV or NPY file and appends each row as
 * one sample to an existing tensor in storage. Setup runs in two steps. ConfigureArguments builds
 * the argument and option objects and keeps them in fields. ApplyParsedArguments then reads their
 * values into the path, file and flag fields that ExecuteCoreAsync uses, so the calls must come in
 * that order. Execution checks the target entry and the data file, opens the tensor in append
 * mode, and picks a generic loader with a matching string parser based on whether the tensor is
 * time-coded and on its element type. Time-coded tensors take CSV only: a first pass over the file
 * works out the timestamp, duration and header layout, and a second pass appends the rows.
 */
namespace Brirotra.Storage.Cli.Commands.Tensor;

using global::System.CommandLine;
using Brirotra.Storage.Cli.Core;
using Brirotra.Storage.Cli.Utilities;

public class AppendCommand : CommandBase
{
    private string _tensorPath = string.Empty;
    private string _dataFile = string.Empty;
    private bool _skipHeader;

    /// <summary>
    /// These stay null until ConfigureArguments assigns them, and ApplyParsedArguments reads
    /// through them, so it must not run first.
    /// </summary>
    private Argument<string> _tensorArgument = null!;
    private Argument<string> _fileArgument = null!;
    private Option<bool> _skipHeaderOption = null!;

    public override string Name => "append";
    public override string Description => "Append data to a tensor from CSV or NPY file";
    public override string[] Aliases => Array.Empty<string>();
    public override bool RequiresStorage => true;

    public override void ConfigureArguments(Command command)
    {
        _tensorArgument = new Argument<string>("tensor")
        {
            Description = "Path to tensor",
            Arity = ArgumentArity.ExactlyOne
        };
        _fileArgument = new Argument<string>("file")
        {
            Description = "CSV or NPY file with data to append",
            Arity = ArgumentArity.ExactlyOne
        };
        _skipHeaderOption = new Option<bool>("--skip-header", "-s")
        {
            Description = "Skip first line (CSV header row)"
        };

        command.Add(_tensorArgument);
        command.Add(_fileArgument);
        command.Add(_skipHeaderOption);
    }

    public override void ApplyParsedArguments(ParseResult parseResult)
    {
        // A missing value becomes an empty string rather than null, so the later path resolution
        // and file check get a non-null input.
        _tensorPath = parseResult.GetValue(_tensorArgument) ?? string.Empty;
        _dataFile = parseResult.GetValue(_fileArgument) ?? string.Empty;
        _skipHeader = parseResult.GetValue(_skipHeaderOption);
    }

    protected override async Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        StoragePath targetPath = context.ResolvePathArgument(_tensorPath);
        await RequireEntryAsync(context, targetPath, cancellationToken, EntryType.Tensor);
        RequireFile(context, _dataFile);

        // await using disposes the stream when the method ends, whether appending finished or
        // threw partway.
        await using TensorStream tensor = await context.Storage.OpenTensorAsync(targetPath, false, TensorStreamMode.Append, cancellationToken);
        int samplesAppended = await AppendDataByTypeAsync(tensor, _dataFile, _skipHeader, cancellationToken);

        context.Console.WriteLine($"Appended {samplesAppended} samples to '{targetPath}'");
    }

    private async Task<int> AppendDataByTypeAsync(TensorStream tensor, string dataFile, bool skipHeader, CancellationToken cancellationToken)
    {
        // Check if this is a TimeCoded tensor
        if (tensor.IsTimeCoded)
        {
            // Time-coded tensors are routed away before the switch below, because their stream is
            // cast to TensorStream<TimeCoded<T[]>> rather than TensorStream<T[]>.
            return await AppendTimeCodedDataByTypeAsync(tensor, dataFile, skipHeader, cancellationToken);
        }

        // Each case casts the untyped stream to the typed stream for that element type and pairs
        // it with the parser for the same type. Any element type outside these ten cases throws
        // NotSupportedException.
        return tensor.Type switch
        {
            var t when t == ImValueType.Float => await AppendDataAsync<float>((TensorStream<float[]>)tensor, dataFile, skipHeader, TypeParsers.ParseFloat, cancellationToken),
            var t when t == ImValueType.Double => await AppendDataAsync<double>((TensorStream<double[]>)tensor, dataFile, skipHeader, TypeParsers.ParseDouble, cancellationToken),
            var t when t == ImValueType.Sint8 => await AppendDataAsync<sbyte>((TensorStream<sbyte[]>)tensor, dataFile, skipHeader, TypeParsers.ParseSByte, cancellationToken),
            var t when t == ImValueType.Sint16 => await AppendDataAsync<short>((TensorStream<short[]>)tensor, dataFile, skipHeader, TypeParsers.ParseInt16, cancellationToken),
            var t when t == ImValueType.Sint32 => await AppendDataAsync<int>((TensorStream<int[]>)tensor, dataFile, skipHeader, TypeParsers.ParseInt32, cancellationToken),
            var t when t == ImValueType.Sint64 => await AppendDataAsync<long>((TensorStream<long[]>)tensor, dataFile, skipHeader, TypeParsers.ParseInt64, cancellationToken),
            var t when t == ImValueType.Uint8 => await AppendDataAsync<byte>((TensorStream<byte[]>)tensor, dataFile, skipHeader, TypeParsers.ParseByte, cancellationToken),
            var t when t == ImValueType.Uint16 => await AppendDataAsync<ushort>((TensorStream<ushort[]>)tensor, dataFile, skipHeader, TypeParsers.ParseUInt16, cancellationToken),
            var t when t == ImValueType.Uint32 => await AppendDataAsync<uint>((TensorStream<uint[]>)tensor, dataFile, skipHeader, TypeParsers.ParseUInt32, cancellationToken),
            var t when t == ImValueType.Uint64 => await AppendDataAsync<ulong>((TensorStream<ulong[]>)tensor, dataFile, skipHeader, TypeParsers.ParseUInt64, cancellationToken),
            _ => throw new NotSupportedException($"Type {tensor.Type} not supported for append")
        };
    }

    private async Task<int> AppendDataAsync<T>(TensorStream<T[]> tensor, string dataFile, bool skipHeader, Func<string, T> parser, CancellationToken cancellationToken)
        where T : struct
    {
        int samplesAppended = 0;

        // Only NPY gets its own branch, so every other detected format is read as CSV here.
        var format = DataFileHelper.DetectFormat(dataFile);

        if (format == DataFileHelper.FileFormat.Npy)
        {
            // Load NPY file
            T[][] lines = DataFileHelper.LoadNpy<T>(dataFile);

            // Each row in NPY is a sample
            foreach (var line in lines)
            {
                // Each NPY row is passed to AppendAsync as it is. Unlike the CSV branch, its
                // length is not compared with the tensor shape in this method.
                await tensor.AppendAsync(line, cancellationToken);
                samplesAppended++;
            }
        }
        else
        {
            // CSV format
            int expectedElements = (int)tensor.StorageShape.TotalElements;

            // expectedElements is the element count of one sample: for a 2x3 shape, each CSV line
            // must hold 6 values.
            using var reader = new StreamReader(dataFile);
            bool isFirstLine = true;
            string? line;

            // Blank lines are skipped before the header check, so the "first line" for
            // --skip-header means the first non-blank line.
            while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
            {
                // Skip empty lines
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                // Skip first line if --skip-header flag is set
                if (isFirstLine && skipHeader)
                {
                    // Only one line is dropped; any later header-like line is parsed as data and
                    // would fail in the parser.
                    isFirstLine = false;
                    continue;
                }

                // The flag is also cleared on a data line, so no later line can ever be treated as
                // a header.
                isFirstLine = false;

                // Parse values from CSV line
                var values = line.Split(',', StringSplitOptions.TrimEntries);

                // With a 2x3 shape, the line "1,2,3" throws here and stops the command. Rows read
                // before it have already been passed to AppendAsync.
                if (values.Length != expectedElements)
                {
                    throw new ArgumentException($"CSV line has {values.Length} values but tensor shape requires {expectedElements} elements");
                }

                // Parse T[] from CSV values
                var data = values.Select(v => parser(v)).ToArray();

                // Each accepted CSV line becomes one sample. Exceptions from the parser are not
                // caught and end the command.
                await tensor.AppendAsync(data, cancellationToken);
                samplesAppended++;
            }
        }

        // The count equals the number of AppendAsync calls that completed.
        return samplesAppended;
    }

    private async Task<int> AppendTimeCodedDataByTypeAsync(TensorStream tensor, string dataFile, bool skipHeader, CancellationToken cancellationToken)
    {
        // Check if file is CSV
        var format = DataFileHelper.DetectFormat(dataFile);
        // NPY files are rejected because the timestamp and duration columns are read from CSV
        // fields.
        if (format != DataFileHelper.FileFormat.Csv)
        {
            throw new NotSupportedException("TimeCoded tensors only support CSV format for append");
        }

        // Detect TimeCoded columns
        var timeCodedInfo = DetectTimeCodedColumns(dataFile, skipHeader);
        // Null means the first meaningful line was neither a timestamp header nor headerless
        // numeric data.
        if (timeCodedInfo == null)
        {
            throw new ArgumentException("CSV file does not contain TimeCoded data (missing Timestamp column)");
        }

        // Unlike the plain path, this passes the untyped stream; each generic call does its own
        // cast to the time-coded stream type.
        return tensor.Type switch
        {
            var t when t == ImValueType.Float => await AppendTimeCodedDataAsync<float>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseFloat, cancellationToken),
            var t when t == ImValueType.Double => await AppendTimeCodedDataAsync<double>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseDouble, cancellationToken),
            var t when t == ImValueType.Sint8 => await AppendTimeCodedDataAsync<sbyte>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseSByte, cancellationToken),
            var t when t == ImValueType.Sint16 => await AppendTimeCodedDataAsync<short>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseInt16, cancellationToken),
            var t when t == ImValueType.Sint32 => await AppendTimeCodedDataAsync<int>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseInt32, cancellationToken),
            var t when t == ImValueType.Sint64 => await AppendTimeCodedDataAsync<long>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseInt64, cancellationToken),
            var t when t == ImValueType.Uint8 => await AppendTimeCodedDataAsync<byte>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseByte, cancellationToken),
            var t when t == ImValueType.Uint16 => await AppendTimeCodedDataAsync<ushort>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseUInt16, cancellationToken),
            var t when t == ImValueType.Uint32 => await AppendTimeCodedDataAsync<uint>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseUInt32, cancellationToken),
            var t when t == ImValueType.Uint64 => await AppendTimeCodedDataAsync<ulong>(tensor, dataFile, timeCodedInfo, skipHeader, TypeParsers.ParseUInt64, cancellationToken),
            _ => throw new NotSupportedException($"Type {tensor.Type} not supported for TimeCoded append")
        };
    }

    private async Task<int> AppendTimeCodedDataAsync<T>(TensorStream tensor, string dataFile, TimeCodedCsvInfo timeCodedInfo, bool skipHeader, Func<string, T> parser, CancellationToken cancellationToken)
        where T : struct
    {
        // The cast succeeds only if the stream's sample type is TimeCoded<T[]> for the same T the
        // switch picked.
        var typedTensor = (TensorStream<TimeCoded<T[]>>)tensor;
        int samplesAppended = 0;

        using var reader = new StreamReader(dataFile);
        bool isFirstLine = true;
        string? line;
        // This counts only data elements. The timestamp and optional duration columns come on top
        // of it in each CSV line.
        int expectedDataElements = (int)tensor.StorageShape.TotalElements;

        while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
        {
            // Skip empty lines and comments
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
            {
                // Blank lines and '#' lines are always skipped. A leading '#' line also uses up
                // the first-line slot, so with "# timestamp,x" on top followed by data,
                // --skip-header does not drop the first data row. A leading blank line does not
                // use up the slot.
                if (isFirstLine && line.TrimStart().StartsWith("#"))
                  isFirstLine = false;
                continue;
            }

            // Skip header row if requested or if it's detected as a header
            if (isFirstLine && (skipHeader || timeCodedInfo.HasHeader))
            {
                // The header is dropped if the user asked for it or if detection found an
                // uncommented header row.
                isFirstLine = false;
                continue;
            }
            isFirstLine = false;

            // Parse CSV line
            var values = line.Split(',', StringSplitOptions.TrimEntries);

            // Every row must have the column count of the detected first line: the header
            // "timestamp,duration,x,y" requires 4 fields per row.
            if (values.Length != timeCodedInfo.TotalColumns)
            {
                throw new ArgumentException($"CSV line has {values.Length} values but expected {timeCodedInfo.TotalColumns} (including timestamp/duration)");
            }

            // Parse timestamp
            double timestamp = double.Parse(values[0], global::System.Globalization.CultureInfo.InvariantCulture);

            // Parse duration (default to 0 if not present)
            double duration = timeCodedInfo.HasDuration
                ? double.Parse(values[1], global::System.Globalization.CultureInfo.InvariantCulture)
                : 0.0;

            // Parse data values
            int dataOffset = timeCodedInfo.DataColumnOffset;
            // Timestamp and duration are parsed with the invariant culture, so '.' is the decimal
            // separator whatever the locale, and a non-numeric value throws FormatException. With
            // 4 columns and a duration column, the offset is 2, so dataLength is 2.
            int dataLength = values.Length - dataOffset;

            // TotalColumns comes from the file itself, so this is the check that ties the row to
            // the tensor's shape.
            if (dataLength != expectedDataElements)
            {
                throw new ArgumentException($"CSV line has {dataLength} data values but tensor shape requires {expectedDataElements} elements");
            }

            var data = new T[dataLength];
            for (int i = 0; i < dataLength; i++)
            {
                // The data columns start right after the timestamp and optional duration columns.
                data[i] = parser(values[dataOffset + i]);
            }

            // Create TimeCoded wrapper and append
            var timeCodedData = new TimeCoded<T[]>(timestamp, duration, data);
            // Each row is wrapped with its own timestamp and duration and appended as one sample.
            await typedTensor.AppendAsync(timeCodedData, cancellationToken);
            samplesAppended++;
        }

        return samplesAppended;
    }

    /// <summary>
    /// Reads only the first non-blank line to infer the layout. A first field containing
    /// "timestamp" in any case marks a header, and a second field containing "duration" adds a
    /// duration column. A numeric first field means headerless data with the timestamp in column 0
    /// and no duration. Any other first line gives null.
    /// </summary>
    private TimeCodedCsvInfo? DetectTimeCodedColumns(string csvFile, bool skipHeader)
    {
        using var reader = new StreamReader(csvFile);

        // Read first non-empty line (skip comments)
        string? line;
        // This pass opens its own reader, so the append pass rereads the file from the start.
        while ((line = reader.ReadLine()) != null)
        {
            string trimmed = line.TrimStart();
            if (!string.IsNullOrWhiteSpace(trimmed))
            {
                // A '#' line is still examined as a possibly commented header: "# Timestamp,
                // Duration, a" is stripped to "Timestamp, Duration, a" and gives offset 2 with 3
                // columns.
                bool isComment = trimmed.StartsWith("#");
                if (isComment)
                {
                    // Remove comment marker and continue
                    trimmed = trimmed.TrimStart('#').TrimStart();
                }

                var values = trimmed.Split(',', StringSplitOptions.TrimEntries);

                if (values.Length == 0)
                    continue;

                // Check if it's a header row
                bool isHeader = values[0].Contains("timestamp", StringComparison.OrdinalIgnoreCase);

                // If not a header and not a comment, check if it's numeric data (no header row)
                if (!isHeader && !isComment)
                {
                    // The numeric test uses NumberStyles.Float with the invariant culture:
                    // "1.5,3,4" gives offset 1 and 3 total columns.
                    if (double.TryParse(values[0], global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out _))
                    {
                        // First value is numeric, no header row: assume the first column is the timestamp
                        return new TimeCodedCsvInfo
                        {
                            HasTimestamp = true,
                            HasDuration = false,
                            DataColumnOffset = 1,
                            TotalColumns = values.Length,
                            HasHeader = false
                        };
                    }

                    // A non-numeric, non-header first line such as "a,b,c" gives null, which the
                    // caller turns into an ArgumentException.
                    return null;
                }

                // If it's a header row, determine columns
                if (isHeader)
                {
                    // "timestamp,duration,x,y" gives offset 2 and 4 columns. "timestamp,x" gives
                    // offset 1 and 2 columns.
                    bool hasDuration = values.Length > 1 && values[1].Contains("duration", StringComparison.OrdinalIgnoreCase);
                    return new TimeCodedCsvInfo
                    {
                        HasTimestamp = true,
                        HasDuration = hasDuration,
                        DataColumnOffset = hasDuration ? 2 : 1,
                        TotalColumns = values.Length,
                        HasHeader = !isComment  // A commented header is skipped as a comment
                    };
                }

                // A comment that is not a header row
                return null;
            }
        }

        // Reached only when the file is empty or has only blank lines.
        return null;
    }

    /// <summary>
    /// Carries the detected column layout from the detection pass to the append pass, which uses
    /// the offset, total column count and header flag.
    /// </summary>
    private class TimeCodedCsvInfo
    {
        public bool HasTimestamp { get; set; }
        public bool HasDuration { get; set; }
        public int DataColumnOffset { get; set; }
        public int TotalColumns { get; set; }
        public bool HasHeader { get; set; }
        /// <summary>
        /// For "timestamp,duration,x,y" this is 4 - 2 = 2.
        /// </summary>
        public int DataColumns => TotalColumns - DataColumnOffset;
    }
}
