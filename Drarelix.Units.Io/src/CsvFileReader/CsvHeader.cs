using System.IO;
using System.Linq;
using Drarelix.Viper.Api;

namespace Drarelix.Units.Io.CsvFileReader;

/// <summary>
/// Reads the header line of a data track's .csv or .data file (as 006's CsvDataFile writes it):
/// the number of value columns and of the leading time columns ("Time (seconds)", "Length").
/// </summary>
public static class CsvHeader
{
	public static ValueCollection ReadFile(string filePath)
	{
		var names = File.ReadLines(filePath).First().Split(',');
		var timeColumns = names.TakeWhile(n => n.Trim() is "Time (seconds)" or "Length").Count();
		return new ValueCollection
		{
			{ "columns", names.Length - timeColumns },
			{ "time_columns", timeColumns },
		};
	}
}
