using System.Globalization;

namespace Brirotra.Storage.Services.Core;

/// <summary>One row of a .label file: a label from Begin for Length seconds.</summary>
public sealed record LabelRow(double Begin, double Length, string Label, double Confidence);

/// <summary>
/// Reads the track files of a session: tables (.data/.csv: a header line, then numbers; the first
/// column is the time in seconds when its header names a time) and label lists (.label: time,
/// length, label, optional confidence and comment). Fields are separated by ',' or ';'.
/// </summary>
public static class TrackFileReader
{
    public static (string[] Header, List<double[]> Rows) ReadTable(string filePath)
    {
        string[] header = null;
        var rows = new List<double[]>();
        foreach (string[] fields in Lines(filePath))
        {
            if (header == null && rows.Count == 0 && !IsNumber(fields[0]))
            {
                header = fields;
                continue;
            }
            rows.Add(fields.Select(f => double.Parse(f, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray());
        }
        return (header ?? Enumerable.Range(0, rows.FirstOrDefault()?.Length ?? 0).Select(i => $"v{i}").ToArray(), rows);
    }

    public static List<LabelRow> ReadLabels(string filePath)
    {
        var rows = new List<LabelRow>();
        foreach (string[] fields in Lines(filePath))
        {
            if (!IsNumber(fields[0]))
            {
                continue;
            }
            if (fields.Length < 3)
            {
                throw new FormatException($"Label line needs time, length and label: '{string.Join(",", fields)}'");
            }
            double confidence = fields.Length > 3 && IsNumber(fields[3]) ? Parse(fields[3]) : 1.0;
            rows.Add(new LabelRow(Parse(fields[0]), Parse(fields[1]), fields[2], confidence));
        }
        return rows;
    }

    private static IEnumerable<string[]> Lines(string filePath)
    {
        foreach (string line in File.ReadLines(filePath))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            char separator = line.Contains(',') ? ',' : ';';
            yield return line.Split(separator).Select(f => f.Trim().Trim('"')).ToArray();
        }
    }

    private static bool IsNumber(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

    private static double Parse(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
}
