using System.Globalization;
using Brirotra.Io.Csv;
using MiveLia.Track.Repositories;

namespace MiveLia.Track.Io;

/// <summary>Methods for reading and writing csv-label files.</summary>
public static class CsvLabelFile
{
    /// <summary>Write labels to stream.</summary>
    public static void Write(Stream target, IEnumerable<ILabel> labels)
    {
        var sorted = labels.ToList();
        sorted.Sort((a, b) => a.Start.CompareTo(b.Start));

        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = ".";
        // The same array is reused for each row, overwritten field by field after the header line.
        object[] header = { "Time(Seconds)", "Length(Seconds)", "Label(string)", "Confidence(double)", "Comment(string)" };
        using var writer = new CsvWriter(target, ',', culture);

        writer.WriteLine(header);

        foreach (var value in sorted)
        {
            header[0] = value.Start;
            header[1] = value.Duration;
            header[2] = value.Text;
            header[3] = value.Confidence;
            header[4] = value.Comment;
            writer.WriteLine(header);
        }
    }

    /// <summary>Read labels from stream.</summary>
    /// <param name="source">Stream to read data from.</param>
    /// <param name="offset">An optional time offset for the decoded labels.</param>
    public static IEnumerable<ILabel> Read(Stream source, double offset = 0)
    {
        using var csv = new CsvReader(source, true, ',', true);

        foreach (var line in csv)
        {
            // Every row must have exactly five cells; the first mismatch aborts the read.
            if (line.Length != 5) throw new FormatException($"Expected 5 columns in label file. But found {line.Length} in file.");

            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ".";
            // The offset shifts only the start, never the duration.
            var start = double.Parse(line[0], culture) + offset;
            var duration = double.Parse(line[1], culture);
            var text = line[2];
            // An empty confidence cell reads as 0.
            var confidence = string.IsNullOrWhiteSpace(line[3]) ? 0 : double.Parse(line[3], culture);
            var comment = line[4];

            yield return new LabelModel(text, start, duration, confidence, comment);
        }
    }
}

/// <summary>"A text label with timestamp"</summary>
public class LabelModel : ILabel
{
    /// <summary>Never raised: a label read from a file is not edited in place.</summary>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    /// <inheritdoc />
    public string Text { get; set; }

    /// <inheritdoc />
    public double Start { get; set; }

    /// <inheritdoc />
    public double Duration { get; set; }

    /// <inheritdoc />
    public double Confidence { get; set; }

    /// <inheritdoc />
    public string? Comment { get; set; }

    /// <summary>Initializes a new instance of the <see cref="LabelModel" /> class.</summary>
    public LabelModel(string text, double start, double duration, double confidence, string? comment)
    {
        Text = text;
        Start = start;
        Duration = duration;
        Confidence = confidence;
        Comment = comment;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Confidence is shown as a percentage, e.g. 0.87 becomes 87 %.
        return $"{Text} {TimeSpan.FromSeconds(Start)} - {TimeSpan.FromSeconds(Start + Duration)} ({Confidence:P0})";
    }
}
