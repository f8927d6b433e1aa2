/*
 * Round-trips rows through CsvWriter and CsvReader: the header, a field holding the delimiter and
 * quotes, and NaN. It also checks that a row with a different column count is refused. The last
 * test covers the auto header on numeric data with the delimiter argument '?'.
 */
using System.Globalization;
using System.Linq;
using Brirotra.Io.Csv;

namespace Brirotra.Tests;

public class CsvTests
{
    [Fact]
    public void WrittenRowsReadBackWithHeaderQuotesAndNaN()
    {
        var stream = new MemoryStream();
        using (var writer = new CsvWriter(stream, ',', CultureInfo.InvariantCulture))
        {
            writer.WriteLine("name", "value");
            writer.WriteLine("a,\"b\"", "1.5");
            writer.WriteLine(new object[] { "c", double.NaN });
        }

        using var reader = new CsvReader(new MemoryStream(stream.ToArray()));
        // Rows come from enumerating the reader. Header is checked after that, once the lines have
        // been read.
        var rows = reader.ToList();

        Assert.Equal(new[] { "name", "value" }, reader.Header);
        Assert.Equal(new[] { "a,\"b\"", "1.5" }, rows[0]);
        // NaN is expected to come back as an empty field.
        Assert.Equal(new[] { "c", "" }, rows[1]);
    }

    [Fact]
    public void RowWithOtherColumnCountIsRefused()
    {
        using var reader = new CsvReader(new MemoryStream("a,b\n1,2\n3\n"u8.ToArray()));
        Assert.Throws<InvalidDataException>(() => reader.ToList());
    }

    [Fact]
    public void AutoHeaderAndDetectedDelimiter()
    {
        using var reader = new CsvReader(new MemoryStream("1;2\n3;4\n"u8.ToArray()), CsvReader.AutoBool.Auto, '?');
        var rows = reader.ToList();
        // The first line is all numbers, so under Auto both lines stay as data rows. The header
        // names are generated as column1 and column2.
        Assert.Equal(new[] { "column1", "column2" }, reader.Header);
        Assert.Equal(2, rows.Count);
    }
}
