using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Xml.Linq;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

/// <summary>
/// XML serialization delegate for <see cref="Drarelix.Viper.Model.Node.Device"/> node type.
/// </summary>
internal class DeviceNodeXml
{
    /// <summary>
    /// Parses an <see cref="Node.Device"/> node from an XML element.
    /// </summary>
    /// <param name="ownerUnitId"> Unit id of the owner unit. </param>
    /// <param name="element"> The XML element to parse. </param>
    /// <returns> Parsed device node. </returns>
    public static Node.Device Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);
        // The board and device attributes are required, and a missing one throws FormatException
        // naming the element; boardName is optional.
        var boardId = element.Attribute("board")?.Value ?? throw new System.FormatException($"Attribute 'board' is required for <{element.Name.LocalName}>-element."); ;
        var boardName = element.Attribute("boardName")?.Value;
        var deviceId = element.Attribute("device")?.Value.ParseInteger() ?? throw new System.FormatException($"Attribute 'device' is required for <{element.Name.LocalName}>-element."); ;
        var parameterValues = new Dictionary<ParameterId, object?>();

        // Every child element is treated as a parameter override and must carry a "param"
        // attribute, otherwise parsing throws.
        foreach (var paramElem in element.Elements())
        {
            var paramName = paramElem.Attribute("param")?.Value ?? throw new System.FormatException($"Attribute 'param' is required for <{paramElem.Name.LocalName}>-element."); ;

            // A child whose value fails to parse is dropped silently instead of failing the node.
            if (XmlHelpers.TryParseParameterValue(paramElem, out var value))
            {
                // Dictionary.Add throws when two children share the same param name.
                parameterValues.Add(new ParameterId(paramName), value);
            }
        }
        var parameterOverrides = EntityCollection<ParameterId, object?>.Empty.AddRange(parameterValues);

        var node = new Node.Device(
            nodeId,
            info,
            new BoardId(boardId),
            boardName,
            new Model.HardwareDevices.Boards.DeviceId(deviceId),
            parameterOverrides);

        return node;
    }

    /// <summary>
    /// Gets the XML representation of the specified <see cref="Node.Device"/> node.
    /// </summary>
    /// <param name="node"> The node to serialize. </param>
    /// <returns> XML representation of the node. </returns>
    public static XElement GetXml(Node.Device node)
    {
        var element = new XElement("DeviceNode", new XAttribute("id", node.Id));
        foreach (var attribute in NodeInfoXml.GetXml(node.Info))
        {
            element.Add(attribute);
        }

        element.Add(new XAttribute("board", node.BoardId.Id.ToString()));
        // boardName is written only when it is set, matching the optional read in Parse.
        if (node.BoardName is not null)
        {
            element.Add(new XAttribute("boardName", node.BoardName));
        }
        element.Add(new XAttribute("device", node.DeviceId.Id));

        foreach (var (paramId, value) in node.ParameterValueOverrides.Entities)
        {
            // Each override is written as the value element itself, tagged with its parameter
            // name, with no wrapper element around it.
            var paramValueElem = XmlHelpers.GetParameterValueXml(value);
            paramValueElem.Add(new XAttribute("param", paramId.Name));
            element.Add(paramValueElem);
        }

        return element;
    }
}
