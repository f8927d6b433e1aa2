/*
 * Converts project settings between objects and XML elements. It covers typed argument values,
 * custom column lists, edge code-generation settings with their compare test, and image training
 * options. Four settings classes (CustomColumnsList, Edge, EdgeCompareTest, ImageAdvancedOptions)
 * each pair a parse method, which fills properties from an element and passes fallback lambdas for
 * absent nodes, with an update method that writes them back. Edge, EdgeCompareTest and
 * ImageAdvancedOptions clear the target element with RemoveAll before writing, while
 * CustomColumnsList only appends. ArgumentElementHelper maps a typed object to an Argument element
 * whose type attribute names the value kind, recursing for layer arguments, and Edge hands its
 * DataTest and Quantization children to the objects it owns.
 */
namespace Brirotra.Natrix.Project;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Drarelix.Natrix.Middleware.Templates.Edge;
using Drarelix.Natrix.Utils;
using Brirotra.Xml;
using XmlExtensions = Brirotra.Xml.XmlExtensions;

#region CLASS:ArgumentElementHelper
/// <summary>
/// The type names WriteValue emits ("Int32", "Single", "Double", "Boolean", "String", "Shape",
/// "Null", "Regularizer", "Layer") each match a ParseValue case once lowercased, so a value written
/// by one is readable by the other.
/// </summary>
public static class ArgumentElementHelper
{
  /// <summary>
  /// Dispatches on the lowercased type attribute and reads the element's own value with the
  /// matching typed getter. Aliases such as "float", "single" and "float32" all give a float. The
  /// fallback lambdas throw FormatException, so an element without the data it needs ends the whole
  /// parse rather than yielding a default.
  /// </summary>
  public static object ParseValue(XmlElement argXml)
  {
    string type = argXml.GetStringAttribute("type", null, () =>
    {
      throw new System.FormatException("<Argument> element requires 'type' attribute.");
    });

    // Lowercasing makes the match case-insensitive: a type of "Int32" becomes "int32" and hits the
    // int case.
    switch (type.ToLowerInvariant())
    {
      case "int":
      case "int32":
        return argXml.GetInt32Value(null, () =>
        {
          throw new System.FormatException("<Argument> element requires an value.");
        });

      case "float":
      case "single":
      case "float32":
        return argXml.GetFloatValue(null, () =>
        {
          throw new System.FormatException("<Argument> element requires an value.");
        });

      case "double":
      case "float64":
        return argXml.GetDoubleValue(null, () =>
        {
          throw new System.FormatException("<Argument> element requires an value.");
        });

      case "string":
        return argXml.GetStringValue(null, () =>
        {
          throw new System.FormatException("<Argument> element requires an value.");
        });

      case "shape":
        return argXml.GetShapeValue(null, () =>
        {
          throw new System.FormatException("<Argument> element requires an value.");
        });

      // A regularizer is read from attributes rather than inner text, and a missing l1 or l2
      // counts as 0.
      case "regularizer":
        double l1 = argXml.GetDoubleAttribute("l1", null, () => { return 0; });
        double l2 = argXml.GetDoubleAttribute("l2", null, () => { return 0; });

        // Both coefficients zero means no regularizer, so null is returned. This mirrors
        // WriteValue, which omits zero coefficients: a Regularizer(0, 0) is written with no l1 or
        // l2 and comes back as null.
        if ((l1 == 0) && (l2 == 0))
        {
          return null;
        }

        // For example, l1="0.01" with no l2 gives l1 = 0.01 and l2 = 0, producing
        // Regularizer(0.01, 0).
        return new Drarelix.Natrix.Object.Regularizer(l1, l2);

      case "boolean":
      case "bool":
        return argXml.GetBoolValue(null, () =>
        {
          throw new System.FormatException("<Argument> element requires an value.");
        });

      case "none":
      case "null":
        return null;

      case "layer":
      case "tensorflowlayer":
        // A layer argument holds its definition in a single Unit child, whose id attribute names
        // the layer and whose Argument children carry its parameters.
        XmlElement unitXml = argXml.SelectSingleNode("Unit") as XmlElement;

        if (unitXml is null)
        {
          throw new System.FormatException("Expected <Unit> child element in parent <Argument type='Layer'> element.");
        }

        Layer l = new Layer(unitXml.GetStringAttribute("id"));

        // Each nested Argument must have a param attribute as its key, and its value is parsed
        // recursively, so layers may nest inside layer arguments.
        foreach (XmlElement argument in unitXml.SelectNodes("Argument"))
        {
          string strAttrValueParam = argument.GetStringAttribute("param", null, () =>
          {
            throw new System.FormatException("<Argument> element requires 'param' attribute.");
          });

          l.Add(strAttrValueParam, ParseValue(argument));
        }

        return l;

      default:
        // Unrecognised type names raise ArgumentException rather than FormatException, which
        // separates an unknown kind from a malformed value.
        throw new System.ArgumentException("Unknown argument type '" + type + "'");
    }
  }

  /// <summary>
  /// Writes value as inner text or attributes plus a type attribute, choosing the branch by runtime
  /// type. The order of the pattern cases matters only for null, which must be caught first. Any
  /// type not listed raises ArgumentException, including a boxed long or decimal.
  /// </summary>
  public static void WriteValue(XmlElement argXml, object value)
  {
    switch (value)
    {
      // Null is written with empty text and type "Null", which ParseValue maps back to null.
      case null:
        argXml.InnerText = string.Empty;
        argXml.SetAttribute("type", "Null");
        break;
      case string strValue:
        argXml.InnerText = strValue;
        argXml.SetAttribute("type", "String");
        break;
      case int intValue:
        argXml.InnerText = intValue.ToString();
        argXml.SetAttribute("type", "Int32");
        break;
      case float floatValue:
        // Invariant culture keeps the decimal separator a dot, so a value written under one locale
        // parses the same under another.
        argXml.InnerText = floatValue.ToString(CultureInfo.InvariantCulture);
        argXml.SetAttribute("type", "Single");
        break;
      case double doubleValue:
        argXml.InnerText = doubleValue.ToString(CultureInfo.InvariantCulture);
        argXml.SetAttribute("type", "Double");
        break;
      case bool boolValue:
        argXml.InnerText = boolValue.ToString(CultureInfo.InvariantCulture);
        argXml.SetAttribute("type", "Boolean");
        break;
      case Drarelix.Natrix.Object.Shape shapeValue:
        // The shape is turned into text with "[" and "]" as delimiters and "," as separator.
        argXml.InnerText = shapeValue.GetShapeString("[", "]", ",");
        argXml.SetAttribute("type", "Shape");
        break;
      case Drarelix.Natrix.Object.Regularizer regularizerValue:
        argXml.SetAttribute("type", "Regularizer");

        // Zero coefficients are left out, so ParseValue's zero fallback restores them and a
        // regularizer with both at zero reads back as null.
        if (regularizerValue.L1 != 0)
        {
          argXml.SetAttribute("l1", regularizerValue.L1.ToString(CultureInfo.InvariantCulture));
        }

        if (regularizerValue.L2 != 0)
        {
          argXml.SetAttribute("l2", regularizerValue.L2.ToString(CultureInfo.InvariantCulture));
        }

        break;
      case Drarelix.Natrix.Hdf5.TensorFlowLayer tensorFlowLayer:
        argXml.SetAttribute("type", "Layer");
        XmlElement unitXml = argXml.AddElement("Unit");
        // The cast throws InvalidCastException if the layer's Unit is not a
        // Drarelix.Natrix.Model.Unit, and its Key becomes the id that ParseValue passes to the
        // Layer constructor.
        unitXml.SetAttribute("id", ((Drarelix.Natrix.Model.Unit)tensorFlowLayer.Unit).Key);
        foreach (System.Collections.Generic.KeyValuePair<string, object> kvp in tensorFlowLayer.Arguments)
        {
          // Array-valued arguments are skipped because WriteValue has no array case, and its
          // default branch would throw.
          if (kvp.Value is Array)
          {
            continue;
          }

          XmlElement arg = unitXml.AddElement("Argument");
          arg.SetAttribute("param", kvp.Key);
          // Each argument recurses through WriteValue, so an argument that is itself a layer gets
          // its own nested Unit element.
          ArgumentElementHelper.WriteValue(arg, kvp.Value);
        }

        break;
      default:
        throw new System.ArgumentException("Unknown type " + value.GetType().Name);
    }
  }
}
#endregion

#region CLASS:AutoGeneratedColumn
public partial class AutoGeneratedColumn : CustomColumn
{
  /// <summary>
  /// Set only at construction. CustomColumnsList writes it as the internalName attribute and, when
  /// parsing, builds this subtype whenever that attribute is present.
  /// </summary>
  public string InternalName { get; }
}
#endregion

#region CLASS:CustomColumnsList
/// <summary>
/// Holds the project's user-defined columns and maps them to and from CustomColumn child elements.
/// </summary>
public class CustomColumnsList
{
  public List<CustomColumn> CustomColumns { get; }

  public CustomColumnsList()
  {
    CustomColumns = [];
  }

  /// <summary>
  /// A null element or no matches leaves the list unchanged. Parsing appends to the current list,
  /// so calling it twice duplicates entries.
  /// </summary>
  public void ParseXml(XmlElement? element)
  {
    if (element == null)
    {
      return;
    }

    XmlNodeList? customColumnNodes = element.SelectNodes("CustomColumn");

    if (customColumnNodes == null)
    {
      return;
    }

    foreach (XmlElement itemNode in customColumnNodes)
    {
      // A column with no usable id falls back to Guid.Empty and is skipped, so every parsed column
      // has a non-empty id.
      Guid columnId = itemNode.GetGuidAttribute("id", null, () => Guid.Empty);

      if (columnId == Guid.Empty)
      {
        continue;
      }

      string name = itemNode.GetStringAttribute("name");
      string? internalName = itemNode.GetStringAttribute("internalName");
      CustomColumns.Add(internalName != null ? new AutoGeneratedColumn(internalName, columnId, name) : new CustomColumn(name, columnId));
    }
  }

  /// <summary>
  /// Appends one CustomColumn element per column without clearing element first, so any children
  /// already there remain alongside the new ones.
  /// </summary>
  public void Update(XmlElement element)
  {
    foreach (CustomColumn column in CustomColumns)
    {
      XmlElement itemNode = element.AddElement("CustomColumn");
      AddAttribute(itemNode, "id", column.ColumnId.ToString());
      AddAttribute(itemNode, "name", column.Name);

      if (column is AutoGeneratedColumn autoGeneratedColumn)
      {
        AddAttribute(itemNode, "internalName", autoGeneratedColumn.InternalName);
      }
    }
  }

  /// <summary>
  /// Creates the attribute through the owning document because attributes must belong to the same
  /// document as the node. XmlAttributeCollection.Append replaces an existing attribute of the same
  /// name.
  /// </summary>
  private static void AddAttribute(XmlElement node, string key, string value)
  {
    XmlAttribute attribute = node.OwnerDocument!.CreateAttribute(key);
    attribute.Value = value;
    _ = node.Attributes!.Append(attribute);
  }
}
#endregion

#region CLASS:CustomColumn
public class CustomColumn
{
  public string Name { get; set; }
  public Guid ColumnId { get; }

  public CustomColumn(string name, Guid columnId)
  {
    this.Name = name;
    this.ColumnId = columnId;
  }
}
#endregion

#region CLASS:CustomColumnValue
public class CustomColumnValue
{
  public CustomColumnValueType ValueType { get; set; }
  public object? Value { get; set; }
}
#endregion

#region CLASS:Edge
/// <summary>
/// Settings for edge code generation: target platform, C prefix, output location, build scope,
/// Python bindings, plus an owned compare test and quantization config.
/// </summary>
public class Edge
{
  public TargetPlatform TargetPlatform { get; set; }
  public string CPrefix { get; set; }
  public bool KeepTrackOfTimestamps { get; set; }
  public bool PythonBindings { get; set; }
  public EdgeCompareTest CompareTest { get; }
  public string OutputDirectory { get; set; }
  public string OutputFileName { get; set; }
  public BuildTarget BuildTarget { get; set; }
  public QuantizationConfig Quantization { get; set; }

  public PelrebexTraveoTarget PelrebexTraveoTarget { get; set; }

  /// <summary>
  /// Constructor defaults are GenericC99, prefix "IMAI_", output "Gen"/"model", timestamps and
  /// Python bindings off, and preprocessor plus network built.
  /// </summary>
  public Edge()
  {
    this.CPrefix = @"IMAI_";
    this.TargetPlatform = TargetPlatform.GenericC99;
    this.OutputDirectory = @"Gen";
    this.OutputFileName = "model";
    this.KeepTrackOfTimestamps = false;
    this.PythonBindings = false;
    this.BuildTarget = BuildTarget.PreprocessorAndNetwork;
    this.CompareTest = new EdgeCompareTest();
    // Parse(null) is how CompareTest and Quantization receive their starting values, so both are
    // populated before Update or Parse use them.
    this.CompareTest.Parse(null);
    this.Quantization = new QuantizationConfig();
    this.Quantization.Parse(null);
  }

  /// <summary>
  /// RemoveAll drops all attributes and children first, so the element ends up holding only what is
  /// written here and repeated calls do not pile up nodes.
  /// </summary>
  public void Update(XmlElement element)
  {
    element.RemoveAll();
    // The key comes from GetTargetPlatformKey, which throws for an enum value it does not list.
    element.SetAttribute("arch", GetTargetPlatformKey(this.TargetPlatform));
    element.SetAttribute("cprefix", this.CPrefix);
    // Only the exact value "keep" reads back as true in Parse, so "none" round-trips to false.
    element.SetAttribute("timestamps", this.KeepTrackOfTimestamps ? "keep" : "none");
    element.SetAttribute("pelrebextraveotarget", PelrebexTraveoTarget.ToString());
    XmlElement outputDirXml = element.AddElement("OutputDirectory");
    outputDirXml.InnerText = this.OutputDirectory;
    XmlElement outputFileNameXml = element.AddElement("OutputFileName");
    outputFileNameXml.InnerText = this.OutputFileName;
    this.CompareTest.Update(element.AddElement("DataTest"));
    XmlElement layersXml = element.AddElement("Build");
    layersXml.SetAttribute("layers", this.BuildTarget.ToString());
    XmlElement pythonXml = element.AddElement("PythonBindings");
    pythonXml.SetAttribute("enabled", this.PythonBindings.ToString());
    this.Quantization.Update(element.AddElement("Quantization"));
  }

  /// <summary>
  /// Lowercases the token and maps aliases to platforms: "any" and "generic" give GenericC99, and
  /// "pelrebex" is an alias for PelrebexPSoC. Null or unknown tokens also give GenericC99, so a bad
  /// arch attribute never fails parsing.
  /// </summary>
  private TargetPlatform ParseTargetPlatform(string? token)
  {
    switch (token?.ToLower())
    {
      case "any":
      case "generic":
        return TargetPlatform.GenericC99;

      case "pelrebexaurix":
        return TargetPlatform.PelrebexAurix;

      case "pelrebex":
      case "pelrebexpsoc":
        return TargetPlatform.PelrebexPSoC;

      case "pelrebextraveo":
        return TargetPlatform.PelrebexTraveo;

      case "pelrebexxmc":
        return TargetPlatform.PelrebexXMC;

      case "syntiant":
        return TargetPlatform.Syntiant;

      default:
        return TargetPlatform.GenericC99;
    }
  }

  /// <summary>
  /// Returns the canonical key ParseTargetPlatform accepts, so GenericC99 is written as "any" and
  /// reads back as GenericC99.
  /// </summary>
  private string GetTargetPlatformKey(TargetPlatform architecture)
  {
    switch (architecture)
    {
      case TargetPlatform.GenericC99:
        return "any";
      case TargetPlatform.PelrebexAurix:
        return "pelrebexaurix";
      case TargetPlatform.PelrebexPSoC:
        return "pelrebexpsoc";
      case TargetPlatform.PelrebexTraveo:
        return "pelrebextraveo";
      case TargetPlatform.PelrebexXMC:
        return "pelrebexxmc";
      case TargetPlatform.Syntiant:
        return "syntiant";

      default:
        throw new ArgumentOutOfRangeException(nameof(architecture), architecture, null);
    }
  }

  /// <summary>
  /// A null element leaves every property as it was. Missing attributes take the fallbacks below,
  /// which need not match the constructor defaults.
  /// </summary>
  public void Parse(XmlElement? element)
  {
    if (element == null)
    {
      return;
    }

    // A missing timestamps attribute falls back to "keep" and so sets true, although the
    // constructor starts with false.
    this.KeepTrackOfTimestamps = element.GetStringAttribute("timestamps", null, () => "keep") == "keep";
    this.OutputDirectory = element.GetStringValue("OutputDirectory", () => "Gen");
    this.OutputFileName = element.GetStringValue("OutputFileName", () => "model");
    this.TargetPlatform = this.ParseTargetPlatform(element.GetStringAttribute("arch", null, () => "any"));
    // The fallback returns the current prefix, so an absent cprefix keeps whatever was set before,
    // "IMAI_" after construction.
    this.CPrefix = element.GetStringAttribute("cprefix", null, () => this.CPrefix);
    this.CompareTest.Parse(element.SelectSingleNode("DataTest") as XmlElement);
    PelrebexTraveoTarget = element.GetEnumAttribute<PelrebexTraveoTarget>("pelrebextraveotarget", null, () => Brirotra.Natrix.Project.PelrebexTraveoTarget.TraveoT2GLBELite);
    // The second argument names the child element to read: the Build child's layers attribute and
    // the PythonBindings child's enabled attribute, matching where Update writes them.
    this.BuildTarget = element.GetEnumAttribute("layers", "Build", () => BuildTarget.PreprocessorAndNetwork);
    this.PythonBindings = element.GetBoolAttribute("enabled", "PythonBindings", () => false);
    this.Quantization.Parse(element.SelectSingleNode("Quantization") as XmlElement);
  }

  /// <summary>
  /// Wraps this configuration in a new project document as an Edge child of the document element.
  /// </summary>
  public XmlDocument GetXmlDocument()
  {
    XmlDocument retval = ImProject.CreateXmlDocument();
    this.Update(retval.DocumentElement!.AddElement("Edge"));
    return retval;
  }

  /// <summary>
  /// SetLength(0) truncates the stream first, so a shorter document does not leave old trailing
  /// bytes. This requires a stream that supports seeking and writing.
  /// </summary>
  public void Write(System.IO.Stream stream)
  {
    stream.SetLength(0);
    this.GetXmlDocument().Save(stream);
  }
}
#endregion

#region CLASS:EdgeCompareTest
/// <summary>
/// Holds the settings for checking generated code against expected output: input and expected files
/// with their CSV layout, and five error limits, each with its own enabled flag.
/// </summary>
public class EdgeCompareTest
{
  public bool Enabled { get; set; }
  public string InputTestFile { get; set; }
  public TestFileFormat InputTestFileFormat { get; set; }
  public bool InputTestFileCsvHasHeader { get; set; }
  public bool InputTestFileCsvHasTimestamps { get; set; }
  public bool InputTestFileCsvHasDuration { get; set; }
  public string ExpectedTestFile { get; set; }
  public TestFileFormat ExpectedTestFileFormat { get; set; }
  public bool ExpectedTestFileCsvHasHeader { get; set; }
  public bool ExpectedTestFileCsvHasTimestamps { get; set; }
  public bool ExpectedTestFileCsvHasDuration { get; set; }

  public bool MaxAbsoluteErrorEnabled { get; set; }
  public double MaxAbsoluteError { get; set; }

  public double MaxRelativeError { get; set; }
  public bool MaxRelativeErrorEnabled { get; set; }

  public double MaxMeanError { get; set; }
  public bool MaxMeanErrorEnabled { get; set; }

  public double MaxArgmaxError { get; set; }
  public bool MaxArgmaxErrorEnabled { get; set; }

  public double MaxTimestampError { get; set; }
  public bool MaxTimestampErrorEnabled { get; set; }

  public bool UseDefaultConfig { get; set; }

  /// <summary>
  /// Clears the element, then writes each limit as a child whose text is the value in invariant
  /// culture and whose enabled attribute is the flag.
  /// </summary>
  public void Update(XmlElement element)
  {
    element.RemoveAll();
    element.SetAttribute("enabled", this.Enabled.ToString());
    element.SetAttribute("useDefaults", this.UseDefaultConfig.ToString());

    var maxAbsoluteError = element.AddElement("MaxAbsoluteError");
    maxAbsoluteError.SetAttribute("enabled", this.MaxAbsoluteErrorEnabled.ToString());
    maxAbsoluteError.InnerText = this.MaxAbsoluteError.ToString(CultureInfo.InvariantCulture);

    var maxRelativeError = element.AddElement("MaxRelativeError");
    maxRelativeError.SetAttribute("enabled", this.MaxRelativeErrorEnabled.ToString());
    maxRelativeError.InnerText = this.MaxRelativeError.ToString(CultureInfo.InvariantCulture);

    var maxMeanError = element.AddElement("MaxMeanError");
    maxMeanError.SetAttribute("enabled", this.MaxMeanErrorEnabled.ToString());
    maxMeanError.InnerText = this.MaxMeanError.ToString(CultureInfo.InvariantCulture);

    var maxArgmaxError = element.AddElement("MaxArgmaxError");
    maxArgmaxError.SetAttribute("enabled", this.MaxArgmaxErrorEnabled.ToString());
    maxArgmaxError.InnerText = this.MaxArgmaxError.ToString(CultureInfo.InvariantCulture);

    var maxTimestampError = element.AddElement("MaxTimestampError");
    maxTimestampError.SetAttribute("enabled", this.MaxTimestampErrorEnabled.ToString());
    maxTimestampError.InnerText = this.MaxTimestampError.ToString(CultureInfo.InvariantCulture);

    var inputFile = element.AddElement("InputFile");
    inputFile.InnerText = this.InputTestFile;
    inputFile.SetAttribute("type", this.InputTestFileFormat.ToString());
    // CSV layout flags are written only for CSV files. Parse defaults them to false, so for other
    // formats they read back as false whatever they held.
    if (this.InputTestFileFormat == TestFileFormat.CsvFile)
    {
      inputFile.SetAttribute("hasCsvHeader", this.InputTestFileCsvHasHeader.ToString());
      inputFile.SetAttribute("hasCsvTimestamps", this.InputTestFileCsvHasTimestamps.ToString());
      inputFile.SetAttribute("hasCsvDuration", this.InputTestFileCsvHasDuration.ToString());
    }

    var expectedOutputFile = element.AddElement("ExpectedOutputFile");
    expectedOutputFile.InnerText = this.ExpectedTestFile;
    expectedOutputFile.SetAttribute("type", this.ExpectedTestFileFormat.ToString());
    if (this.ExpectedTestFileFormat == TestFileFormat.CsvFile)
    {
      expectedOutputFile.SetAttribute("hasCsvHeader", this.ExpectedTestFileCsvHasHeader.ToString());
      expectedOutputFile.SetAttribute("hasCsvTimestamps", this.ExpectedTestFileCsvHasTimestamps.ToString());
      expectedOutputFile.SetAttribute("hasCsvDuration", this.ExpectedTestFileCsvHasDuration.ToString());
    }
  }

  /// <summary>
  /// No null check: the Edge constructor calls this with null to obtain the default limits.
  /// Absolute, mean and argmax checks default to enabled, relative and timestamp checks to
  /// disabled.
  /// </summary>
  public void Parse(XmlElement? element)
  {
    this.MaxAbsoluteError = element.GetDoubleValue("MaxAbsoluteError", () => 1e-5);
    this.MaxAbsoluteErrorEnabled = element.GetBoolAttribute("enabled", "MaxAbsoluteError", () => true);
    this.MaxRelativeError = element.GetDoubleValue("MaxRelativeError", () => 1e-5);
    this.MaxRelativeErrorEnabled = element.GetBoolAttribute("enabled", "MaxRelativeError", () => false);
    this.MaxMeanError = element.GetDoubleValue("MaxMeanError", () => 1e-5);
    this.MaxMeanErrorEnabled = element.GetBoolAttribute("enabled", "MaxMeanError", () => true);
    this.MaxArgmaxError = element.GetDoubleValue("MaxArgmaxError", () => 0);
    this.MaxArgmaxErrorEnabled = element.GetBoolAttribute("enabled", "MaxArgmaxError", () => true);
    this.MaxTimestampError = element.GetDoubleValue("MaxTimestampError", () => 0);
    this.MaxTimestampErrorEnabled = element.GetBoolAttribute("enabled", "MaxTimestampError", () => false);

    // With no child name, "enabled" is read from the DataTest element itself, unlike the per-limit
    // enabled attributes above, which are read from their children.
    this.Enabled = element.GetBoolAttribute("enabled", null, () => false);
    this.UseDefaultConfig = element.GetBoolAttribute("useDefaults", null, () => true);

    // No fallback is given for the file paths, unlike the other settings read here.
    this.InputTestFile = element.GetStringValue("InputFile");
    this.InputTestFileFormat = element.GetEnumAttribute("type", "InputFile", () => TestFileFormat.BrirotraDataFile);
    this.InputTestFileCsvHasHeader = element.GetBoolAttribute("hasCsvHeader", "InputFile", () => false);
    this.InputTestFileCsvHasTimestamps = element.GetBoolAttribute("hasCsvTimestamps", "InputFile", () => false);
    this.InputTestFileCsvHasDuration = element.GetBoolAttribute("hasCsvDuration", "InputFile", () => false);
    this.ExpectedTestFile = element.GetStringValue("ExpectedOutputFile");
    this.ExpectedTestFileFormat = element.GetEnumAttribute("type", "ExpectedOutputFile", () => TestFileFormat.BrirotraDataFile);
    this.ExpectedTestFileCsvHasHeader = element.GetBoolAttribute("hasCsvHeader", "ExpectedOutputFile", () => false);
    this.ExpectedTestFileCsvHasTimestamps = element.GetBoolAttribute("hasCsvTimestamps", "ExpectedOutputFile", () => false);
    this.ExpectedTestFileCsvHasDuration = element.GetBoolAttribute("hasCsvDuration", "ExpectedOutputFile", () => false);
  }
}
#endregion

#region CLASS:ImageAdvancedOptions
/// <summary>
/// Training options for image detection. The property initializers are the defaults.
/// </summary>
public class ImageAdvancedOptions
{
  public ODOptimizer Optimizer { get; set; }

  #region OD Parameters
  public double LearningRateInitial { get; set; } = 0.1;
  public double LearningRateFinal { get; set; } = 0.1;
  public double Momentum { get; set; } = 0.937;
  public double WeightDecay { get; set; } = 0.0005;
  public double ConfidenceThresholdValidation { get; set; } = 0.001;
  public double ConfidenceThresholdPrediction { get; set; } = 0.25;
  public double IouThreshold { get; set; } = 0.7;
  #endregion

  /// <summary>
  /// Each fallback returns the current property value, so elements that are absent keep whatever
  /// was already set. Optimizer is the exception and resets to Auto.
  /// </summary>
  public void ParseXml(XmlElement element)
  {
    if (element == null)
    {
      return;
    }

    this.Optimizer = element.GetEnumValue("Optimizer", () => ODOptimizer.Auto);

    #region ODOptions testing and setting of values
    this.LearningRateInitial = element.GetDoubleValue("LearningRateInitial", () => LearningRateInitial);
    this.LearningRateFinal = element.GetDoubleValue("LearningRateFinal", () => LearningRateFinal);
    this.Momentum = element.GetDoubleValue("Momentum", () => Momentum);
    this.WeightDecay = element.GetDoubleValue("WeightDecay", () => WeightDecay);
    this.ConfidenceThresholdValidation = element.GetDoubleValue("ConfidenceThresholdValidation", () => ConfidenceThresholdValidation);
    this.ConfidenceThresholdPrediction = element.GetDoubleValue("ConfidenceThresholdPrediction", () => ConfidenceThresholdPrediction);
    this.IouThreshold = element.GetDoubleValue("IouThreshold", () => IouThreshold);
    #endregion
  }

  /// <summary>
  /// Clears the element and writes one child per option. Numbers use invariant culture so ParseXml
  /// reads them the same under any locale.
  /// </summary>
  public void UpdateXml(XmlElement element)
  {
    element.RemoveAll();

    element.AddElement("Optimizer").InnerText = this.Optimizer.ToString(CultureInfo.InvariantCulture);

    #region ODOptions adding of attributes
    element.AddElement("LearningRateInitial").InnerText = this.LearningRateInitial.ToString(CultureInfo.InvariantCulture);
    element.AddElement("LearningRateFinal").InnerText = this.LearningRateFinal.ToString(CultureInfo.InvariantCulture);
    element.AddElement("Momentum").InnerText = this.Momentum.ToString(CultureInfo.InvariantCulture);
    element.AddElement("WeightDecay").InnerText = this.WeightDecay.ToString(CultureInfo.InvariantCulture);
    element.AddElement("ConfidenceThresholdValidation").InnerText = this.ConfidenceThresholdValidation.ToString(CultureInfo.InvariantCulture);
    element.AddElement("ConfidenceThresholdPrediction").InnerText = this.ConfidenceThresholdPrediction.ToString(CultureInfo.InvariantCulture);
    element.AddElement("IouThreshold").InnerText = this.IouThreshold.ToString(CultureInfo.InvariantCulture);
    #endregion
  }
}
#endregion
