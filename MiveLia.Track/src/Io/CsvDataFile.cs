/*
 * Converts between CSV text and in-memory numeric series, either time-coded float vectors or plain
 * float rows. Each writer clones the invariant culture with the chosen decimal separator and
 * writes the optional header. It then writes one row per entry, throwing InvalidDataException when
 * a row's value count differs from the first row's. The readers parse rows with the same culture,
 * reject NaN and infinite values, convert millisecond times back to seconds and drop rows without
 * values. Null options fall back to DataCsvFormatOptions defaults, and the path overloads open the
 * file and call the stream versions.
 */
using System.Globalization;
using Brirotra;
using Brirotra.Io;
using Brirotra.Io.Csv;

namespace MiveLia.Track.Io;

/// <summary>
/// Format options for csv data files. Data columns can be used with these options
/// to establish shape including dimension names.
/// </summary>
public class DataCsvFormatOptions
{
    /// <summary>
    /// Column for header, true by default.
    /// </summary>
    public bool HasHeader { get; set; } = true;

    /// <summary>
    /// Use decimal point specified by string, alternatives: . ,
    /// By default <c>.</c>
    /// </summary>
    public char DecimalPoint { get; set; } = '.';

    /// <summary>
    /// Delimiter for fields.
    /// By default <c>,</c>
    /// </summary>
    public char FieldDelimiter { get; set; } = ',';

    /// <summary>
    /// Has time column, true as default.
    /// </summary>
    public bool HasTimeColumn { get; set; } = true;

    /// <summary>
    /// Has duration column, false as default.
    /// </summary>
    public bool HasDurationColumn { get; set; }

    /// <summary>
    /// Time unit, seconds or milliseconds.
    /// </summary>
    public TimeFormat TimeUnit { get; set; }
}

/// <summary>Data file helper class</summary>
public static class CsvDataFile
{
    /// <summary>
    /// Write a list of data.
    /// </summary>
    /// <exception cref="InvalidDataException">The number of columns is not consistent.</exception>
    public static void Write(Stream target, IEnumerable<TimeCoded<float[]>> data, DataCsvFormatOptions? options, string[] columnNames)
    {
        options ??= new DataCsvFormatOptions();
        if (target is null) throw new ArgumentNullException();
        if (data is null) throw new ArgumentNullException();

        // The copy is sorted by Begin so rows come out in time order whatever the input order;
        // List.Sort is not stable, so entries with equal Begin may swap.
        List<TimeCoded<float[]>> dataList = new List<TimeCoded<float[]>>(data);
        dataList.Sort((a, b) => a.Begin.CompareTo(b.Begin));
        // With no entries nothing is written at all, not even the header.
        if (dataList.Count == 0) return;

        // InvariantCulture is read-only, so a clone is needed before its decimal separator can be
        // changed.
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = options.DecimalPoint.ToString();

        using var writer = new CsvWriter(target, options.FieldDelimiter, culture);
        // The first entry fixes the expected value count for every later row.
        var dimensionsCount = dataList[0].Value.Length;

        if (options.HasHeader)
        {
            // Column names are written as given and are not checked against the number of data
            // columns.
            writer.WriteLine(columnNames);
        }

        foreach (var entry in dataList)
        {
            // Rows before a mismatching entry are already written when this throws, so the target
            // is left with partial output.
            if (entry.Value.Length != dimensionsCount) throw new InvalidDataException("The number of columns is not consistent.");
            var begin = entry.Begin;
            var duration = entry.Duration;
            // Times are held in seconds and scaled for millisecond output, e.g. Begin 1.5 is
            // written as 1500.
            if (options.TimeUnit == TimeFormat.Milliseconds)
            {
                begin *= 1000;
                duration *= 1000;
            }

            // A duration column implies a time column, so begin and duration are both written even
            // when HasTimeColumn is false.
            if (options.HasDurationColumn)
            {
                writer.WriteLine(new double[] { begin, duration }.Concat(entry.Value.Select(c => (double)c)).ToArray());
            }
            else if (options.HasTimeColumn)
            {
                writer.WriteLine(new double[] { begin }.Concat(entry.Value.Select(c => (double)c)).ToArray());
            }
            else
            {
                writer.WriteLine(entry.Value.Select(c => (double)c).ToArray());
            }
        }
    }

    /// <summary>
    /// Write a list of data.
    /// </summary>
    /// <exception cref="InvalidDataException">The number of columns is not consistent.</exception>
    public static void Write(Stream target, IEnumerable<float[]> data, DataCsvFormatOptions? options, string[] columnNames)
    {
        options ??= new DataCsvFormatOptions();
        if (target is null) throw new ArgumentNullException();
        if (data is null) throw new ArgumentNullException();

        // Unlike the time-coded overload, rows keep their input order, and only DecimalPoint,
        // FieldDelimiter and HasHeader take effect.
        var dataList = data.ToList();

        if (!dataList.Any()) return;

        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = options.DecimalPoint.ToString();

        using var writer = new CsvWriter(target, options.FieldDelimiter, culture);
        var columnCount = dataList[0].Length;

        if (options.HasHeader)
        {
            writer.WriteLine(columnNames);
        }

        foreach (var entry in dataList)
        {
            if (entry.Length != columnCount) throw new InvalidDataException("The number of columns is not consistent.");
            writer.WriteLine(entry.Select(c => (double)c).ToArray());
        }
    }

    /// <summary>
    /// Write a list of data.
    /// </summary>
    public static void Write(string path, IEnumerable<TimeCoded<float[]>> data, DataCsvFormatOptions options, string[] columnNames)
    {
        using var stream = File.OpenWrite(path);
        // File.OpenWrite does not truncate an existing file, so the length is reset to keep bytes
        // of a longer old file from remaining after the new data.
        stream.SetLength(0);
        Write(stream, data, options, columnNames);
    }

    /// <summary>
    /// Read a list of data.
    /// </summary>
    public static IList<TimeCoded<float[]>> Read(Stream source, DataCsvFormatOptions? options, out string[] columnNames)
    {
        if (source is null) throw new ArgumentNullException();
        options ??= new DataCsvFormatOptions();
        var data = new List<TimeCoded<float[]>>(1024);

        using var csv = new CsvReader(source, options.HasHeader, options.FieldDelimiter, true);
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = options.DecimalPoint.ToString();
        foreach (var line in csv)
        {
            // Contains matches a whole field equal to lowercase nan; other values that parse to
            // NaN or infinity are rejected by the check after parsing.
            if (line.Contains("nan")) throw new InvalidDataException("Data file contain NaN values.");

            var begin = options.HasTimeColumn ? double.Parse(line[0], culture) : 0;
            var duration = options.HasDurationColumn ? double.Parse(line[1], culture) : 0;
            // Two columns are skipped whenever a duration column is set, so with HasTimeColumn
            // false the first column is still discarded and begin stays 0.
            var values = line
                .Skip(options.HasDurationColumn ? 2 : options.HasTimeColumn ? 1 : 0)
                .Select(x => float.Parse(x, culture))
                .ToArray();

            if (values.Any(x => float.IsNaN(x) || float.IsInfinity(x))) throw new FormatException("Data file can't contain NaN or Inf values.");
            // Rows with no value columns, such as a row holding only a time, are dropped.
            if (values.Any())
            {
                if (options.TimeUnit == TimeFormat.Milliseconds)
                {
                    // Undoes the scaling done by Write, e.g. 1500 becomes 1.5.
                    begin /= 1000.0;
                    duration /= 1000.0;
                }

                data.Add(new TimeCoded<float[]>(begin, duration, values.ToArray()));
            }
        }

        columnNames = csv.Header;
        // Rows keep file order; unlike Write, this does not sort by Begin.
        return data;
    }

    /// <summary>
    /// Read a list of data.
    /// </summary>
    public static IList<float[]> ReadFixedFrequency(Stream source, DataCsvFormatOptions? options, out string[] columnNames)
    {
        if (source is null) throw new ArgumentNullException();
        options ??= new DataCsvFormatOptions();

        var data = new List<float[]>(1024);

        using var csv = new CsvReader(source, options.HasHeader, options.FieldDelimiter, true);
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = options.DecimalPoint.ToString();
        foreach (var row in csv)
        {
            if (row.Contains("nan")) throw new InvalidDataException("Data file contain NaN values.");

            // Every field is parsed as a value, so the time settings are ignored and a time column
            // would be read as data.
            var values = row
                .Select(x => float.Parse(x, culture))
                .ToArray();
            if (values.Any(x => float.IsNaN(x) || float.IsInfinity(x))) throw new FormatException("Data file can't contain NaN or Inf values.");
            if (values.Any()) data.Add(values.ToArray());
        }

        columnNames = csv.Header;
        return data;
    }

    /// <summary>
    /// Read a list of data.
    /// </summary>
    public static IList<TimeCoded<float[]>> Read(string path, DataCsvFormatOptions? options, out string[] columnNames)
    {
        using var stream = File.OpenRead(path);
        // The stream can be closed on return because Read builds the whole list first.
        return Read(stream, options, out columnNames);
    }
}
