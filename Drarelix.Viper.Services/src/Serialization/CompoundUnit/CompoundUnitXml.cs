/*
 * Converts a compound unit to and from XML: a Compound element with a unit attribute, the unit's
 * info, a Nodes list and a Connections list. Parse reads the info, then the nodes, then the
 * connections. That order matters because a connection is kept only if both of its end nodes were
 * parsed. GetXml writes the same parts in the same order, passing info, nodes and connections to
 * their own helpers.
 */
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Unit;
using Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Brirotra;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit
{
    internal class CompoundUnitXml
    {
        /// <summary>
        /// The unit attribute that GetXml writes is not read here; the caller supplies the id,
        /// which also becomes the owner of every node.
        /// </summary>
        public static Compound Parse(UnitId id, XElement element)
        {
            UnitInfo info = UnitInfoXml.Parse(id, element);
            NodeCollection nodes = ParseNodes(element.XPathSelectElements("Nodes/*"), id);
            ConnectionCollection connections = ParseConnections(element.XPathSelectElements("Connections/Connection"),
                nodes);

            return new Compound(id, info, nodes, connections);
        }

        public static XElement GetXml(Compound unit)
        {
            var element = new XElement("Compound", new XAttribute("unit", unit.Id));
            // Info yields both attributes and child elements; adding them puts the attributes on
            // Compound and the elements ahead of Nodes.
            foreach (var item in UnitInfoXml.GetXml(unit.Info).ToArray()) element.Add(item);
            element.Add(CreateNodesElement(unit.Nodes));
            element.Add(CreateConnectionsElement(unit.Connections));
            return element;
        }

        private static NodeCollection ParseNodes(IEnumerable<XElement> elements, UnitId ownerUnitId)
        {
            return new NodeCollection(elements.Select(element => NodeXml.Parse(element, ownerUnitId)).ToList());
        }

        private static XElement CreateNodesElement(NodeCollection nodes)
        {
            var element = new XElement("Nodes");
            foreach (Node node in nodes) element.Add(NodeXml.GetXml(node));
            return element;
        }

        private static ConnectionCollection ParseConnections(IEnumerable<XElement> elements, NodeCollection nodes)
        {
            // Select passes each element's zero-based position to ConnectionXml.Parse, so ids
            // follow document order before filtering. If the second of three connections names a
            // node that was not parsed, it is dropped without an error and the other two keep ids
            // 1 and 3.
            return new ConnectionCollection(elements
                .Select(ConnectionXml.Parse)
                .Where(connection => nodes.ContainsId(connection.SourceConnectorId.NodeId) &&
                                     nodes.ContainsId(connection.TargetConnectorId.NodeId)).ToList());
        }

        private static XElement CreateConnectionsElement(ConnectionCollection connections)
        {
            var element = new XElement("Connections");
            foreach (Connection connection in connections) element.Add(ConnectionXml.GetXml(connection));
            return element;
        }
    }
}
