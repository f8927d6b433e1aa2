/*
 * Holds the quantization settings of the edge export and copies them to and from one XML element.
 * Update rebuilds the element from scratch: the root gets attributes for type, integer-only and
 * mul optimization. A RepresentativeData child gets the data-set attributes plus Directory and
 * ProjectFile children. Three error-limit children each carry an enabled attribute and the limit
 * as text. Parse reads the same element, attribute and child names back through the Brirotra.Xml
 * helpers, so both methods must change together when the layout changes.
 */
namespace Brirotra.Natrix.Project;

using System.Globalization;
using System.Xml;
using Brirotra.Xml;

/// <summary>
/// Quantization options of the edge export: the type, the representative data and the error
/// limits the quantized model is checked against.
/// </summary>
public class QuantizationConfig
{
  public QuantizationType Type { get; set; }
  public bool IntegerOnly { get; set; }
  public QuantizationRepresentativeDataSetType RepresentativeData { get; set; }
  public string RecursiveDirectory { get; set; }
  public string RecursiveDirectoryFileFilter { get; set; }
  public bool FilesHaveHeader { get; set; }
  public bool FilesHaveTimeColumn { get; set; }
  public string ProjectFile { get; set; }
  public bool MulOptimizationEnabled { get; set; }

  public double QuantizedMaxAbsoluteError { get; set; }
  public bool QuantizedMaxAbsoluteErrorEnabled { get; set; }
  public double QuantizedMaxMeanError { get; set; }
  public bool QuantizedMaxMeanErrorEnabled { get; set; }
  public double QuantizedMaxArgmaxError { get; set; }
  public bool QuantizedMaxArgmaxErrorEnabled { get; set; }

  public void Update(XmlElement element)
  {
    // RemoveAll drops every attribute and child first, so repeated Update calls on the same
    // element do not pile up duplicate RepresentativeData or error elements; anything else stored
    // on this element is lost too.
    element.RemoveAll();
    element.SetAttribute("type", this.Type.ToString());
    // bool.ToString writes "True" or "False".
    element.SetAttribute("integerOnly", this.IntegerOnly.ToString());
    element.SetAttribute("mulOptimization", this.MulOptimizationEnabled.ToString());

    var data = element.AddElement("RepresentativeData");
    data.SetAttribute("type", this.RepresentativeData.ToString());
    data.SetAttribute("filter", this.RecursiveDirectoryFileFilter);
    data.SetAttribute("hasHeader", this.FilesHaveHeader.ToString());
    data.SetAttribute("hasTimeColumn", this.FilesHaveTimeColumn.ToString());
    data.AddElement("Directory").InnerText = this.RecursiveDirectory;
    data.AddElement("ProjectFile").InnerText = this.ProjectFile;

    var maxAbsoluteError = element.AddElement("MaxAbsoluteError");
    maxAbsoluteError.SetAttribute("enabled", this.QuantizedMaxAbsoluteErrorEnabled.ToString());
    // The invariant culture keeps the decimal point as '.', so a limit of 0.5 is written "0.5" on
    // every machine and not "0,5" under a comma culture.
    maxAbsoluteError.InnerText = this.QuantizedMaxAbsoluteError.ToString(CultureInfo.InvariantCulture);

    var maxMeanError = element.AddElement("MaxMeanError");
    maxMeanError.SetAttribute("enabled", this.QuantizedMaxMeanErrorEnabled.ToString());
    maxMeanError.InnerText = this.QuantizedMaxMeanError.ToString(CultureInfo.InvariantCulture);

    var maxArgmaxError = element.AddElement("MaxArgmaxError");
    maxArgmaxError.SetAttribute("enabled", this.QuantizedMaxArgmaxErrorEnabled.ToString());
    maxArgmaxError.InnerText = this.QuantizedMaxArgmaxError.ToString(CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// A missing element or value gives the fallbacks: 16-bit dynamic quantization over a
  /// recursive directory search, mul optimization on and the error limits off.
  /// </summary>
  public void Parse(XmlElement? element)
  {
    // A null second argument reads the attribute on the element itself, while a child name such as
    // "RepresentativeData" reads it on that child.
    this.Type = element.GetEnumAttribute("type", null, () => QuantizationType.Dynamic16Bit);
    this.IntegerOnly = element.GetBoolAttribute("integerOnly", null, () => false);
    this.MulOptimizationEnabled = element.GetBoolAttribute("mulOptimization", null, () => true);
    // This "type" attribute lives on the RepresentativeData child, so it does not clash with the
    // quantization type read on the root at the start of Parse.
    this.RepresentativeData = element.GetEnumAttribute("type", "RepresentativeData", () => QuantizationRepresentativeDataSetType.RecursiveDirectorySearch);
    this.RecursiveDirectoryFileFilter = element.GetStringAttribute("filter", "RepresentativeData", () => "*.csv");
    this.FilesHaveHeader = element.GetBoolAttribute("hasHeader", "RepresentativeData", () => false);
    this.FilesHaveTimeColumn = element.GetBoolAttribute("hasTimeColumn", "RepresentativeData", () => false);
    // These read the text of the Directory and ProjectFile children that Update writes as
    // InnerText.
    this.RecursiveDirectory = element.GetStringValue("RepresentativeData/Directory");
    this.ProjectFile = element.GetStringValue("RepresentativeData/ProjectFile");
    // Reads the text of the MaxAbsoluteError child, with 0 when it is absent; its enabled flag is
    // a separate attribute on the same child.
    this.QuantizedMaxAbsoluteError = element.GetDoubleValue("MaxAbsoluteError", () => 0);
    this.QuantizedMaxAbsoluteErrorEnabled = element.GetBoolAttribute("enabled", "MaxAbsoluteError", () => false);
    this.QuantizedMaxMeanError = element.GetDoubleValue("MaxMeanError", () => 0);
    this.QuantizedMaxMeanErrorEnabled = element.GetBoolAttribute("enabled", "MaxMeanError", () => false);
    this.QuantizedMaxArgmaxError = element.GetDoubleValue("MaxArgmaxError", () => 0);
    this.QuantizedMaxArgmaxErrorEnabled = element.GetBoolAttribute("enabled", "MaxArgmaxError", () => false);
  }
}
