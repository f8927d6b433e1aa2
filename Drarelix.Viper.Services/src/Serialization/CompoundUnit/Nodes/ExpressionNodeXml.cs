using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

/// <summary>
/// XML serialization delegate for <see cref="Drarelix.Viper.Model.Node.Expression"/> node type.
/// </summary>
internal class ExpressionNodeXml
{
    /// <summary>
    /// Parses an <see cref="Node.Expression"/> node from an XML element.
    /// </summary>
    /// <param name="ownerUnitId"> Unit id of the owner unit. </param>
    /// <param name="element"> The XML element to parse. </param>
    /// <returns> Parsed expression node. </returns>
    public static Node.Expression Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);

        // A missing Expression element gives empty text, but the type lookup on the next line then
        // throws, so the element is in effect required.
        var expressionText = element.XPathSelectElement("Expression")?.Value ?? string.Empty;
        var outputType = element.XPathSelectElement("Expression")?.Attribute("type")?.Value.ParseParameterValueType() ?? throw new System.FormatException("Attribute 'type' is required for <Expression>-element.");
        // The output display name defaults to "Output", the same default GetXml uses when the
        // display name is null.
        var outputName = element.XPathSelectElement("Expression")?.Attribute("output")?.Value ?? "Output";

        var inputs = new List<InputParameter>();
        foreach (var inputElement in element.XPathSelectElements("Input"))
        {
            inputs.Add(new InputParameter(
                XmlHelpers.ParseParameterId(inputElement),
                  null,
                null,
                ValueContract.ParseTypeValueContract(inputElement)));
        }
        var inputParams = EntityCollection<ParameterId, InputParameter>.Empty.AddRange(inputs.Select(i => (i.Id, i)));
        // The output parameter's id is always "output"; only its display name comes from the XML.
        var output = OutputParameter.Create(outputType, "output", outputName, null);

        var node = new Node.Expression(
            nodeId,
            info,
            inputParams,
            output,
            expressionText);

        return node;
    }

    /// <summary>
    /// Gets the XML representation of the specified <see cref="Node.Expression"/> node.
    /// </summary>
    /// <param name="node"> The node to serialize. </param>
    /// <returns> XML representation of the node. </returns>
    public static XElement GetXml(Node.Expression node)
    {
        var element = new XElement("ExpressionNode", new XAttribute("id", node.Id));
        foreach (var attribute in NodeInfoXml.GetXml(node.Info))
        {
            element.Add(attribute);
        }

        // The expression text is stored as the element content, with the output type and name as
        // attributes.
        element.Add(new XElement("Expression",
           new XAttribute("type", node.Output.ValueType),
           new XAttribute("output", node.Output.DisplayName ?? "Output"),
           node.ExpressionText));

        foreach (var (paramId, input) in node.Inputs.Entities)
        {
            // The value contract is written inside each Input element, where Parse reads it.
            element.Add(new XElement("Input",
                new XAttribute("param", paramId.Name),
                new XAttribute("type", input.ValueType),
                ValueContract.GetTypeValueContractXml(input.ValueContract)));
        }

        return element;
    }
}
