/*
 * Reads and writes the XML form of an API input node: an element with an id, the shared node-info
 * attributes and one <Argument> child that describes the incoming data. Parse takes the common
 * parts from NodeInfoXml and XmlHelpers, then reads the argument's name, description, shape, value
 * type and frequency. GetXml writes the same attribute names back under an "ApiInputNode" element.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.XPath;
using Brirotra;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Object;
using Drarelix.Viper.Services.Serialization.Helpers;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

internal static class ApiInputNodeXml
{
    public static ApiInput Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var id = XmlHelpers.ParseNodeId(element);
        var argument = element.XPathSelectElement("Argument");
        if (argument == null)
        {
            throw new FormatException("Expected <Argument>-element.");
        }
        // Only shape is mandatory: it throws FormatException when the attribute is absent or
        // ParseShape yields null. Otherwise name defaults to "data", type to Float32 and frequency
        // to 16000.
        var parameterName = argument.Attribute("name")?.Value ?? "data";
        var description = argument.Attribute("description")?.Value;
        var shape = argument.Attribute("shape")?.Value.ParseShape() ??
                    throw new FormatException("Attribute 'shape' is required for <Argument>-element.");
        var valueType = argument.Attribute("type")?.Value.ParseImValueType() ?? ImValueType.Float32;
        var frequency = argument.Attribute("frequency")?.Value.ParseDouble() ?? 16000;

        return new ApiInput(
            id,
            info,
            parameterName,
            description,
            shape,
            valueType,
            frequency);
    }

    public static XElement GetXml(ApiInput node)
    {
        var element = new XElement(
            "ApiInputNode",
            new XAttribute("id", node.Id));

        foreach (var attribute in NodeInfoXml.GetXml(node.Info))
        {
            element.Add(attribute);
        }

        // A null SourceParameterName is written as "data_in". A null description becomes null
        // content, which LINQ to XML skips, so the attribute is left out. Frequency uses the
        // invariant culture so the decimal separator is a period regardless of machine locale.
        element.Add(new XElement("Argument",
            new XAttribute("name", node.SourceParameterName ?? "data_in"),
            new XAttribute("type", node.ValueType),
            new XAttribute("shape", node.Shape.GetShapeString()),
            new XAttribute("frequency", node.Frequency.ToString(CultureInfo.InvariantCulture)),
            node.Description != null ? new XAttribute("description", node.Description) : null));

        return element;
    }
}
