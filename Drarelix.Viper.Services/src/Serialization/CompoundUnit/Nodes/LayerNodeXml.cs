/*
 * Converts a layer node to and from a LayerNode element with an optional KerasJson child.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

internal class LayerNodeXml
{
    public static Layer Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);
        // A missing KerasJson child passes null to the Layer constructor.
        var json = element.XPathSelectElement("KerasJson")?.Value;
        return new Layer(nodeId, info, json);
    }

    public static XElement GetXml(Layer node)
    {
        var xml = new XElement(
            "LayerNode",
            new XAttribute("id", node.Id)
        );

        foreach (var info in NodeInfoXml.GetXml(node.Info))
            xml.Add(info);

        // A null, empty or whitespace-only binding writes no child, so it reloads as null.
        if (!string.IsNullOrWhiteSpace(node.KerasJsonBinding))
        {
            xml.Add(new XElement("KerasJson", node.KerasJsonBinding));
        }

        return xml;
    }
}
