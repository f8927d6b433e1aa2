/*
 * Reads and writes the XML form of an API output node, which has the same id, node-info and
 * <Argument> layout as the input node but keeps only a name and an optional description. Parse
 * takes the id and shared info through XmlHelpers and NodeInfoXml before reading the argument.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

internal static class ApiOutputNodeXml
{
    public static ApiOutput Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var id = XmlHelpers.ParseNodeId(element);
        var argument = element.XPathSelectElement("Argument");
        if (argument == null)
        {
            throw new FormatException("Expected <Argument>-element");
        }
        // An absent name attribute is read as "data", while a missing <Argument> child raises
        // FormatException.
        var parameterName = argument.Attribute("name")?.Value ?? "data";
        var description = argument.Attribute("description")?.Value;

        return new ApiOutput(
            id,
            info,
            parameterName,
            description);
    }

    public static XElement GetXml(ApiOutput node)
    {
        var element = new XElement(
            "ApiOutputNode",
            new XAttribute("id", node.Id));

        foreach (var attribute in NodeInfoXml.GetXml(node.Info))
        {
            element.Add(attribute);
        }

        // A null SourceParameterName is written as "data_out". The description attribute is
        // dropped when null because LINQ to XML ignores null content.
        element.Add(new XElement("Argument",
            new XAttribute("name", node.SourceParameterName ?? "data_out"),
            node.Description == null ? null : new XAttribute("description", node.Description)));

        return element;
    }
}
