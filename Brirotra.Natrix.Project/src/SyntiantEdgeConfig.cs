/*
 * Holds the settings for producing a Syntiant model output and converts them to and from XML. The
 * constructor sets defaults. Parse overwrites each setting from the element, but keeps the current
 * value when that entry is absent, so parsing onto a fresh instance keeps the defaults for
 * anything missing. Update writes every setting back, and GetXmlDocument wraps Update's output in
 * a new document under a Syntiant element.
 */
using Brirotra.Xml;

namespace Brirotra.Natrix.Project
{
	public class SyntiantEdgeConfig
	{
		/// <summary>
		/// PosteriorHandlerFilePath is not set here and stays null until Parse or a caller assigns
		/// it.
		/// </summary>
		public SyntiantEdgeConfig()
		{
			Chip = SyntiantChip.NDP120_B0;
			OutputDirectory = "Syntiant";
			OutputModelName = "Model";
			RepresentativeDataSource = SyntiantRepresentativeDataSource.ExternalProjectFile;
			ProjectFile = "";
			RecursiveDirectory = "";
			RecursiveDirectoryFileFilter = "*.csv";
			SyntiantPosteriorHandlerMode = SyntiantPosteriorHandlerMode.Generate;
		}

		/// <summary>
		/// Output file name minus extension
		/// </summary>
		public string OutputModelName { get; set; }

		/// <summary>
		/// Output directory
		/// </summary>
		public string OutputDirectory { get; set; }

		public double ConfidenceThreshold { get; set; } = 0.85;

		public SyntiantChip Chip { get; set; }

		public SyntiantRepresentativeDataSource RepresentativeDataSource { get; set; }

		public SyntiantPosteriorHandlerMode SyntiantPosteriorHandlerMode { get; set; }

		public string PosteriorHandlerFilePath { get; set; }

		public string RecursiveDirectory { get; set; }

		public string RecursiveDirectoryFileFilter { get; set; }

		public string ProjectFile { get; set; }

		public void Update(System.Xml.XmlElement element)
		{
			// Clearing the element first means repeated Update calls replace the earlier output
			// instead of adding duplicate children.
			element.RemoveAll();

			// The chip is stored as an attribute while every other setting is child element text,
			// and Parse reads it back with the matching attribute accessor.
			element.SetAttribute("chip", Chip.ToString());

			element.AddElement("OutputDirectory").InnerText = OutputDirectory;
			element.AddElement("OutputModelName").InnerText = OutputModelName;
			element.AddElement("RepresentativeDataSource").InnerText = RepresentativeDataSource.ToString();
			element.AddElement("RecursiveDirectory").InnerText = RecursiveDirectory;
			element.AddElement("RecursiveDirectoryFileFilter").InnerText = RecursiveDirectoryFileFilter;
			element.AddElement("ProjectFile").InnerText = ProjectFile;
			element.AddElement("SyntiantPosteriorHandlerMode").InnerText = SyntiantPosteriorHandlerMode.ToString();
			// Invariant culture keeps the decimal separator a period, so 0.85 is written as "0.85"
			// whatever the machine locale.
			element.AddElement("ConfidenceThreshold").InnerText = ConfidenceThreshold.ToString(System.Globalization.CultureInfo.InvariantCulture);
			element.AddElement("PosteriorHandlerFilePath").InnerText = PosteriorHandlerFilePath;
		}

		public void Parse(System.Xml.XmlElement element)
		{
			// Each fallback lambda returns the property's current value. For example, an element
			// with no ConfidenceThreshold child leaves the threshold at 0.85 on a freshly
			// constructed instance.
			Chip = element.GetEnumAttribute("chip", null, () => Chip);
			OutputDirectory = element.GetStringValue("OutputDirectory", () => OutputDirectory);
			OutputModelName = element.GetStringValue("OutputModelName", () => OutputModelName);
			RepresentativeDataSource = element.GetEnumValue("RepresentativeDataSource", () => RepresentativeDataSource);
			RecursiveDirectory = element.GetStringValue("RecursiveDirectory", () => RecursiveDirectory);
			RecursiveDirectoryFileFilter = element.GetStringValue("RecursiveDirectoryFileFilter", () => RecursiveDirectoryFileFilter);
			ProjectFile = element.GetStringValue("ProjectFile", () => ProjectFile);
			SyntiantPosteriorHandlerMode = element.GetEnumValue("SyntiantPosteriorHandlerMode", () => SyntiantPosteriorHandlerMode);
			ConfidenceThreshold = element.GetDoubleValue("ConfidenceThreshold", () => ConfidenceThreshold);
			PosteriorHandlerFilePath = element.GetStringValue("PosteriorHandlerFilePath", () => PosteriorHandlerFilePath);
		}

		public System.Xml.XmlDocument GetXmlDocument()
		{
			// AddElement is called on DocumentElement, so the created document must already have a
			// root element.
			var document = ImProject.CreateXmlDocument();
			Update(document.DocumentElement.AddElement("Syntiant"));
			return document;
		}
	}
}
