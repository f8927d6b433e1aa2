/*
 * Holds the code-generation settings for the Pelrebex edge export and moves them to and from an
 * XML element. Target is stored as the "target" attribute and every other setting as a child
 * element. Parse reads values by the same names that Update writes, with the current property
 * values offered as fallbacks. One target value is remapped on load. GetXmlDocument places the
 * settings under a "Pelrebex" element inside the document returned by ImProject.CreateXmlDocument,
 * so they can be saved alone.
 */
using System.Xml;
using Brirotra.Xml;
using Drarelix.Viper.Services.MlCoretools;

namespace Brirotra.Natrix.Project;

public class PelrebexEdgeConfig
{
    public PelrebexPsocTarget Target { get; set; } = PelrebexPsocTarget.XMC7200;
    public string OutputDirectory { get; set; } = "Pelrebex";
    public string OutputFilePrefix { get; set; } = "model";
    public string CPrefix { get; set; } = "IMAI_";
    public PreprocessorOptimization CmsisPreprocessor { get; set; } = PreprocessorOptimization.None;

    /// <summary>
    /// Off by default. Like EnableSparsity, it is written as "True" or "False" by bool.ToString.
    /// </summary>
    public bool EnableQuantization { get; set; } = false;

    public PelrebexQuantizationDataSource QuantizationDataSource { get; set; } = PelrebexQuantizationDataSource.ProjectDirectory;

    /// <summary>
    /// Empty by default, and stays empty unless a parsed value or a caller sets it. The same holds
    /// for the other path strings below.
    /// </summary>
    public string QuantizationProjectFile { get; set; } = "";

    public string QuantizationRecursiveDirectory { get; set; } = "";

    public bool EnableSparsity { get; set; } = false;

    public PelrebexValidationDataSource ValidationDataSource { get; set; } = PelrebexValidationDataSource.None;

    public string ValidationProjectFile { get; set; } = "";

    public string ValidationRecursiveDirectory { get; set; } = "";

    /// <summary>
    /// Stored as plain integer text in ValidationMaxDataFiles.
    /// </summary>
    public int ValidationMaxDataFiles { get; set; } = 1000;


    public void Update(XmlElement element)
    {
        // Clears the old target attribute and child elements first, so repeated updates replace
        // the content and do not append to it.
        element.RemoveAll();
        // The enum name is stored in an attribute, which Parse reads back with GetEnumAttribute.
        element.SetAttribute("target", Target.ToString());
        element.AddElement("OutputDirectory").InnerText = OutputDirectory;
        element.AddElement("OutputFilePrefix").InnerText = OutputFilePrefix;
        element.AddElement("CPrefix").InnerText = CPrefix;
        element.AddElement("CmsisPreprocessor").InnerText = CmsisPreprocessor.ToString();

        element.AddElement("EnableQuantization").InnerText = EnableQuantization.ToString();
        element.AddElement("QuantizationDataSource").InnerText = QuantizationDataSource.ToString();
        element.AddElement("QuantizationProjectFile").InnerText = QuantizationProjectFile;
        element.AddElement("QuantizationRecursiveDirectory").InnerText = QuantizationRecursiveDirectory;
        element.AddElement("EnableSparsity").InnerText = EnableSparsity.ToString();
        element.AddElement("ValidationDataSource").InnerText = ValidationDataSource.ToString();
        element.AddElement("ValidationProjectFile").InnerText = ValidationProjectFile;
        element.AddElement("ValidationRecursiveDirectory").InnerText = ValidationRecursiveDirectory;
        element.AddElement("ValidationMaxDataFiles").InnerText = ValidationMaxDataFiles.ToString();
    }

    /// <summary>
    /// Unlike the other classes' parse methods, this one has no null guard, so the element is
    /// dereferenced directly.
    /// </summary>
    public void Parse(XmlElement element)
    {
        Target = element.GetEnumAttribute("target", null, () => Target);
        // A stored XMC7100 target is replaced with XMC7100_2 on load. A file saved with the first
        // name therefore comes back with the second, and the next Update writes XMC7100_2.
        if (Target == PelrebexPsocTarget.XMC7100)
        {
            Target = PelrebexPsocTarget.XMC7100_2;
        }
        OutputDirectory = element.GetStringValue("OutputDirectory", () => OutputDirectory);
        OutputFilePrefix = element.GetStringValue("OutputFilePrefix", () => OutputFilePrefix);
        CPrefix = element.GetStringValue("CPrefix", () => CPrefix);
        CmsisPreprocessor = element.GetEnumValue("CmsisPreprocessor", () => CmsisPreprocessor);
        EnableQuantization = element.GetBoolValue("EnableQuantization", () => EnableQuantization);
        QuantizationDataSource = element.GetEnumValue("QuantizationDataSource", () => QuantizationDataSource);
        QuantizationProjectFile = element.GetStringValue("QuantizationProjectFile", () => QuantizationProjectFile);
        QuantizationRecursiveDirectory = element.GetStringValue("QuantizationRecursiveDirectory", () => QuantizationRecursiveDirectory);
        EnableSparsity = element.GetBoolValue("EnableSparsity", () => EnableSparsity);
        ValidationDataSource = element.GetEnumValue("ValidationDataSource", () => ValidationDataSource);
        ValidationProjectFile = element.GetStringValue("ValidationProjectFile", () => ValidationProjectFile);
        ValidationRecursiveDirectory = element.GetStringValue("ValidationRecursiveDirectory", () => ValidationRecursiveDirectory);
        // Read as a 32-bit integer, matching the decimal text that Update writes.
        ValidationMaxDataFiles = element.GetInt32Value("ValidationMaxDataFiles", () => ValidationMaxDataFiles);
    }

    /// <summary>
    /// Wraps the settings in a project document under an "Pelrebex" element, so they can be saved
    /// on their own.
    /// </summary>
    public XmlDocument GetXmlDocument()
    {
        // The settings element is appended under this document's root element, so that root must
        // exist.
        var document = ImProject.CreateXmlDocument();
        Update(document.DocumentElement.AddElement("Pelrebex"));
        return document;
    }
}
