/*
 * Reads and writes confusion records as comma-separated rows of predicted label, actual label,
 * start, duration and score, with optional session and confidence columns accepted on read. A
 * blank label on disk becomes ConfusionMatrix.EpsilonLabel in memory, and Save turns it back into
 * a blank, so labels survive a round trip. Numbers are parsed and written with the invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brirotra.Io.Csv;
using System.Security.Cryptography;

namespace Brirotra.ConfusionMatrix
{
    /// <summary>
    /// Load/save .csv files for confusion data
    /// </summary>
    public static class ConfusionCsvFile
    {
        public static IReadOnlyList<ConfusionSession> Load(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                // ToList reads the lazy stream overload to the end while the file is still open;
                // returning the enumerable itself would leave enumeration running against a
                // disposed stream.
                return Load(stream).ToList();
            }
        }

        /// <summary>
        /// Rows are yielded lazily, so the stream must stay open until enumeration finishes, and
        /// the reader is disposed only when it finishes or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<ConfusionSession> Load(Stream stream)
        {
            using (var reader = new CsvReader(stream, true, ',', true))
            {
                foreach (var row in reader)
                {
                    var predicted = row[0];
                    if (string.IsNullOrWhiteSpace(predicted)) { predicted = ConfusionMatrix.EpsilonLabel; }

                    var actual = row[1];
                    if (string.IsNullOrWhiteSpace(actual)) { actual = ConfusionMatrix.EpsilonLabel; }

                    var startStr = row[2];
                    // Start, duration and score are required: a blank or non-numeric value stops
                    // the whole load with FormatException, and only '.' is accepted as the decimal
                    // point.
                    if (string.IsNullOrWhiteSpace(startStr)
                        || !double.TryParse(startStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var start))
                    {
                        throw new FormatException("Failed to parse start attribute '" + startStr + "'");
                    }

                    var durationStr = row[3];
                    if (string.IsNullOrWhiteSpace(durationStr)
                        || !double.TryParse(durationStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var duration))
                    {
                        throw new FormatException("Failed to parse duration attribute '" + durationStr + "'");
                    }

                    var scoreStr = row[4];
                    if (string.IsNullOrWhiteSpace(scoreStr)
                        || !double.TryParse(scoreStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var score))
                    {
                        throw new FormatException("Failed to parse score attribute '" + scoreStr + "'");
                    }

                    // Session is absent in files written by Save, which writes only five columns.
                    var session = row.Length > 5 ? row[5] : null;
                    
                    // Confidence is 1 when the column is missing; when the column is present but
                    // unparseable, TryParse leaves it at 0 and the row is still returned after a
                    // console message.
                    double confidence = 1;
                    if (row.Length > 6)
                    {
                        var cStr = row[6];
                        if (string.IsNullOrWhiteSpace(cStr) || !double.TryParse(cStr, NumberStyles.Float, CultureInfo.InvariantCulture, out confidence))
                        {
                            Console.WriteLine("Failed to parse score attribute '" + cStr + "'");
                        }
                    }

                    // A session value such as "id:name" is split by the ConfusionSession
                    // constructor into SessionId and SessionName.
                    yield return new ConfusionSession(predicted, actual, score, start, duration, session, confidence);
                }
            }
        }

        public static void Save(string filePath, IEnumerable<ConfusionSession> items)
        {
            // File.OpenWrite does not truncate an existing file, so the stream overload clears it
            // before writing.
            using (var stream = File.OpenWrite(filePath))
            {
                Save(stream, items);
            }
        }

        public static void Save(Stream stream, IEnumerable<ConfusionSession> items)
        {
            // Rewinding and truncating require a seekable stream and make sure old contents are
            // replaced rather than partly overwritten.
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(0);
            using (var writer = new CsvWriter(stream))
            {
                // Only five columns are written, so a file saved here loads back with no session
                // and a confidence of 1.
                writer.WriteLine("Predicted", "Actual", "Start", "Duration", "Score");
                foreach (var item in items) 
                {
                    var pred = item.PredictedSymbol;
                    // EpsilonLabel is written as an empty cell, which Load maps back to
                    // EpsilonLabel.
                    if (pred == Brirotra.ConfusionMatrix.ConfusionMatrix.EpsilonLabel) { pred = ""; }

                    var actual = item.ActualSymbol;
                    if (actual == Brirotra.ConfusionMatrix.ConfusionMatrix.EpsilonLabel) { actual = ""; }

                    writer.WriteLine(pred, actual, item.Start, item.Duration, item.Score);
                }
            }
        }
    }
}
