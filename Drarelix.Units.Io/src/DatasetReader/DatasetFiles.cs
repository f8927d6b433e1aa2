using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Drarelix.Units.Io.CsvFileReader;
using Drarelix.Viper.Api;

namespace Drarelix.Units.Io.DatasetReader;

/// <summary>
/// Lists the data files of the sessions of a project (.improj), in the order of its database and
/// relative to its folder, with the columns of the first (see <see cref="CsvHeader"/>).
/// </summary>
public static class DatasetFiles
{
	public static ValueCollection ReadFile(string filePath)
	{
		var files = XDocument.Load(filePath).XPathSelectElements("/MiveLia/Database/DataSet/Session|/MiveLia/Database/DataSet/Segment")
			.Select(session => Path.GetFullPath(session.Element("DataFile")!.Value, Path.GetDirectoryName(filePath)!))
			.ToList();
		var values = CsvHeader.ReadFile(files[0]);
		values.Add("files", string.Concat(files.Select(file => file + ";")));
		return values;
	}
}
