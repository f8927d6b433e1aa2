/*
 * Reads the legacy preprocessor section of an XML project file into an input shape, an element
 * type, a frequency and a list of unit layers. ParseXml finds the MiveLia/Model/Preprocessor
 * element through GetPreprocessorXmlElement and reads intype, the required inshape and infreq,
 * which defaults to 1. It then resolves each Unit child by its id, after replacing legacy keys,
 * and collects that unit's Argument children. ParseValue converts each argument according to its
 * type attribute, and arguments whose param name the unit does not declare are dropped.
 */
namespace Drarelix.Units.KerasModel.Hdf5;

using Brirotra;
using Brirotra.Xml;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Xml;


/// <summary>
/// Legacy support for Unit 3.0 and XML interface
/// </summary>
/// <param name="InputShape"> inshape </param>
/// <param name="InputType"> intype </param>
/// <param name="InputFrequence"> infreq </param>
/// <param name="Layers"></param>
public record LegacyPreprocessorList(Shape InputShape, ImValueType InputType, double InputFrequence, UnitLayer[] Layers)
{
    /// <summary>
    /// Gets regular DrarelixStudio.xml node specifically for the Model/Preprocessor element.
    /// </summary>
    /// <param name="xml">Complete DrarelixStudio.xml file contents.</param>
    /// <returns>XmlElement or null.</returns>
    public static XmlElement? GetPreprocessorXmlElement(string xml)
    {
        // A blank string is treated like a document without the element, and ParseXml turns both
        // into a null result. Malformed XML makes LoadXml throw.
        if (string.IsNullOrWhiteSpace(xml))
        {
            return null;
        }

        var doc = new XmlDocument();

        doc.LoadXml(xml);

        // The path is relative to the document node, so the root element itself must be MiveLia;
        // any other root gives null.
        return doc.SelectSingleNode("MiveLia/Model/Preprocessor") as XmlElement;
    }

    public static LegacyPreprocessorList? ParseXml(IUnitResolver resolver, string xml)
    {
        var type = ImValueType.Float32;
        var ppXml = GetPreprocessorXmlElement(xml);

        if (ppXml == null)
        {
            return null;
        }
        ValueTypeExtension.TryParseShortName(ppXml.Attributes["intype"].Value, out type);

        if (!Shape.TryParse(ppXml.GetAttribute("inshape"), out var shape))
        {
            throw new FormatException($"<{ppXml.Name}> element requires 'inshape' attribute.");
        }

        // A missing infreq attribute falls back to 1.
        var inputFrequence = ppXml.GetDoubleAttribute("infreq", null, () => 1);
        var layers = new List<UnitLayer>();

        foreach (XmlElement unitXml in ppXml.SelectNodes("Unit")!)
        {
            var id = LegacyUnitIdMap.ReplaceLegacyKey(unitXml.GetStringAttribute("id", null, () => throw new FormatException("Unit id attribute is required.")));
            var unit = resolver.GetUnit<Unit>(new(id));
            // This builds the set of parameter names the unit accepts: input parameter ids for
            // compound units, parameter names for function units, and an empty set otherwise,
            // which drops every argument.
            var nativeParams = unit switch
            {
                Unit.Compound compound => [..compound.Nodes.InputParameters.Ids.Select(p => p.Name)],
                Unit.Function native => [..native.Parameters.Select(p => p.Info.Name)],
                _ => new HashSet<string>(),
            };
            var parameterValues = new Dictionary<string, object?>();

            foreach (XmlElement argXML in unitXml.SelectNodes("Argument")!)
            {
                var param = argXML.GetStringAttribute("param", null, () => throw new FormatException("<Argument> element requires 'param' attribute."));
                // Each value is parsed, and its type attribute checked, before the name filter
                // below, so a malformed argument throws even if its param is unknown.
                var value = ParseValue(argXML);

                if (nativeParams.Contains(param))
                {
                    // An argument repeated for the same param makes Add throw ArgumentException.
                    parameterValues.Add(param, value);
                }
            }

            var layer = new UnitLayer(unit, parameterValues);

            layers.Add(layer);
        }

        return new LegacyPreprocessorList(shape, type, inputFrequence, layers.ToArray());
    }

    private static object? ParseValue(XmlElement argXml)
    {
        var type = argXml.GetStringAttribute("type", null, () => throw new FormatException("<Argument> element requires 'type' attribute."));

        // Type names are matched case-insensitively, with several aliases per type. Apart from the
        // regularizer and null types, an argument with an empty value throws FormatException.
        switch (type.ToLowerInvariant())
        {
            case "int":
            case "int32":
                return argXml.GetInt32Value(null, () => throw new FormatException("<Argument> element requires an value."));
            case "float":
            case "single":
            case "float32":
                return argXml.GetFloatValue(null, () => throw new FormatException("<Argument> element requires an value."));
            case "double":
            case "float64":
                return argXml.GetDoubleValue(null, () => throw new FormatException("<Argument> element requires an value."));
            case "string":
                return argXml.GetStringValue(null, () => throw new FormatException("<Argument> element requires an value."));
            case "shape":
                return argXml.GetShapeValue(() => throw new FormatException("<Argument> element requires an value."));
            case "regularizer":
                {
                    // A regularizer is read from the l1 and l2 attributes rather than from element
                    // text. Missing factors are 0, and two zeros give null, the same rule as the
                    // JSON path.
                    var l1 = argXml.GetDoubleAttribute("l1", null, () => 0);
                    var l2 = argXml.GetDoubleAttribute("l2", null, () => 0);

                    if (l1 == 0 && l2 == 0)
                    {
                        return null;
                    }
                    return new Regularizer(l1, l2);
                }
            case "boolean":
            case "bool":
                return argXml.GetBoolValue(null, () => throw new FormatException("<Argument> element requires an value."));
            case "none":
            case "null":
                return null;
            default:
                throw new ArgumentException("Unknown argument type '" + type + "'");
        }
    }
}
