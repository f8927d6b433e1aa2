/*
 * Stores quantization ranges keyed by their Id and moves them between memory and CSV files.
 * LoadQFile merges rows into the collection, so a repeated Id widens the stored range rather than
 * replacing it. SaveQFile writes the five-column form that LoadQFile reads back. QuantizeFile
 * turns a CSV of real samples into integer samples using one stored range.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Brirotra.Io.Csv;

namespace Drarelix.Natrix.CompilerService;



public class QParamDict : KeyedCollection<int, QParam>, IQParamDict
{


    /// <summary>
    /// ChangeItemKey finds the old key through GetKeyForItem, so Id must still hold the old value
    /// when it is called and is updated only afterwards.
    /// </summary>
    public void Move(int sourceKey, int destKey)
    {
        var item = this[sourceKey];
        ChangeItemKey(item, destKey);
        item.Id = destKey;
    }

    /// <summary>
    /// Writes a header line, then every row with its first column kept as is and the other columns
    /// quantized with the range stored under key.
    /// </summary>
    public void QuantizeFile(int key, string inputFile, string outputFile)
    {
        var param = this[key];
        using (var reader = new CsvReader(File.OpenRead(inputFile), true, ',', false)) {
            using (var writer = new CsvWriter(File.Create(outputFile))) {
                writer.WriteLine(new[] { "# time, data" });
                foreach (var columns in reader) {
                    // Parsed with the invariant culture, like LoadQFile.
                    var row = columns.Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    for (var i = 1; i < row.Length; i++) {
                        row[i] = param.Quantize(row[i]);
                    }
                    writer.WriteLine(row);
                }
            }
        }
    }

    /// <summary>
    /// The name column is trimmed of spaces, underscores and 'K', so "_K12" saved by SaveQFile
    /// reads back as 12. Rows of 9, 7, 5 or 3 columns keep min, max, bits and saturated in
    /// different places, and any other length throws FormatException. A 3-column row uses the
    /// current value of bits, which earlier longer rows overwrite, and is always marked saturated.
    /// </summary>
    public void LoadQFile(string path, int bits = 16)
    {
        using (var reader = new CsvReader(File.OpenRead(path), true, ',', true)) {
            foreach (var row in reader) {
                var key = int.Parse(row[0].Trim(' ', '_', 'K'));
                if (row.Length == 9) {
                    var min = double.Parse(row[3], CultureInfo.InvariantCulture);
                    var max = double.Parse(row[4], CultureInfo.InvariantCulture);
                    bits = int.Parse(row[5]);
                    var saturated = bool.Parse(row[8]);
                    Merge(new QParam(key, bits, min, max, saturated));
                } else if (row.Length == 7) {
                    var min = double.Parse(row[3], CultureInfo.InvariantCulture);
                    var max = double.Parse(row[4], CultureInfo.InvariantCulture);
                    bits = int.Parse(row[5]);
                    var saturated = bool.Parse(row[6]);
                    Merge(new QParam(key, bits, min, max, saturated));
                } else if (row.Length == 5) {
                    var min = double.Parse(row[1], CultureInfo.InvariantCulture);
                    var max = double.Parse(row[2], CultureInfo.InvariantCulture);
                    bits = int.Parse(row[3]);
                    var saturated = bool.Parse(row[4]);
                    Merge(new QParam(key, bits, min, max, saturated));
                } else if (row.Length == 3) {
                    var min = double.Parse(row[1], CultureInfo.InvariantCulture);
                    var max = double.Parse(row[2], CultureInfo.InvariantCulture);
                    Merge(new QParam(key, bits, min, max, true));
                } else {
                    throw new FormatException();
                }
            }
        }
    }

    /// <summary>
    /// A known Id widens the stored entry in place; an unknown one is added.
    /// </summary>
    public void Merge(QParam param)
    {
        if (TryGetValue(GetKeyForItem(param), out var oldParam)) {
            oldParam.Merge(param);
        } else {
            Add(param);
        }
    }

    public void SaveQFile(string path)
    {
        using (var stream = File.OpenWrite(path)) {
            using (var csv = new CsvWriter(stream)) {
                // OpenWrite does not truncate, so the stream is cleared to keep no bytes from a
                // longer earlier file.
                stream.SetLength(0);
                csv.WriteLine(new[] { "# name", "range_min", "range_max", "bits", "saturated" });
                foreach (var param in Items.OrderBy(x => x.Id)) {
                    csv.WriteLine(new object[] { $"_K{param.Id}", param.Min, param.Max, param.Bits, param.Saturated });
                }
            }
        }
    }

    protected override int GetKeyForItem(QParam item)
    {
        return item.Id;
    }

    /// <summary>
    /// Uses the lookup dictionary when KeyedCollection has built it, and otherwise scans the items
    /// with the key comparer.
    /// </summary>
    public bool TryGetValue(int key, out QParam item)
    {
        if (Dictionary != null) {
            return Dictionary.TryGetValue(key, out item);
        }
        foreach (var i in Items) {
            var k = GetKeyForItem(i);
            if (Comparer.Equals(key, k)) {
                item = i;
                return true;
            }
        }
        item = null;
        return false;
    }
}
