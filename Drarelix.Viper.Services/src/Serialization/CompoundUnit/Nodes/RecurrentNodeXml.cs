/*
 * Converts a recurrent node to and from a RecurrentNode element that carries only the node id and
 * the NodeInfoXml items, with no settings of its own.
 */
using System.Xml.Linq;

using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

internal class RecurrentNodeXml
{
    public static Recurrent Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);
        return new Recurrent(nodeId, info);
    }

    public static XElement GetXml(Recurrent node)
    {
        var xml = new XElement(
            "RecurrentNode",
            new XAttribute("id", node.Id)
        );

        foreach (var info in NodeInfoXml.GetXml(node.Info))
            xml.Add(info);

        return xml;
    }
}
