/*
 * Reads and writes one connection as a Connection element whose Source and Target children each
 * carry a node and a param attribute.
 */
using Drarelix.Viper.Model;
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using Brirotra;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit
{
    internal class ConnectionXml
    {
        /// <summary>
        /// index is the zero-based position among the Connection elements, so the first one gets id
        /// 1. GetXml writes no id, so ids are assigned again by position on every load.
        /// </summary>
        public static Connection Parse(XElement element, int index)
        {
            var connectionId = new ConnectionId(index + 1);

            // All four attributes are required. A missing Source or Target element gives null
            // through the ?. chain and ends in the same FormatException as a missing attribute.
            string sourceNode = element.XPathSelectElement("Source")?.Attribute("node")?.Value ??
                                throw new FormatException("Attribute 'node' is required for <Source>-element.");
            string sourceParameter = element.XPathSelectElement("Source")?.Attribute("param")?.Value ??
                                     throw new FormatException(
                                         "Attribute 'param' is required for <Source>-element.");

            string targetNode = element.XPathSelectElement("Target")?.Attribute("node")?.Value ??
                                throw new FormatException(
                                    "Attribute 'node' is required for <Target>-element.");
            string targetParameter = element.XPathSelectElement("Target")?.Attribute("param")?.Value ??
                                     throw new FormatException(
                                         "Attribute 'param' is required for <Target>-element.");

            return new Connection(
                connectionId,
                new ConnectorId(
                    new NodeId(sourceNode),
                    new ParameterId(sourceParameter)),
                new ConnectorId(
                    new NodeId(targetNode),
                    new ParameterId(targetParameter)));
        }

        public static XElement GetXml(Connection connection)
        {
            var element = new XElement("Connection");

            // Parse finds Source and Target by name, so their order here does not matter on
            // reading; only the node and param values round-trip.
            var source = new XElement("Source",
                new XAttribute("node", connection.SourceNodeId.Id),
                new XAttribute("param", connection.SourceParameterId.Name));

            var target = new XElement("Target",
                new XAttribute("node", connection.TargetNodeId.Id),
                new XAttribute("param", connection.TargetParameterId.Name));

            element.Add(source);
            element.Add(target);

            return element;
        }
    }
}
