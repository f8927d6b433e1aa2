/*
 * Converts a .NET interop node to and from XML, with Parse and GetXml mirroring each other so that
 * a written element can be read back. Parse reads the shared node info and id, the three required
 * Interop attributes, the UI events, and then each Input and Output child in document order. Each
 * Input yields a parameter whose type comes from its value contract, plus an optional override
 * value taken from its first child element. GetXml writes the same layout, putting any override
 * value ahead of the value contract inside each Input so Parse finds it first.
 */
using GalnoZo.Embryo.Entities;
using Brirotra.Xml;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

/// <summary>
/// Contains extension methods for serializing and deserializing <see cref="Node.DotNet"/> objects
/// to and from XML format.
/// </summary>
internal static class DotNetNodeXml
{
    /// <summary>
    /// Parses an <see cref="Node.DotNet"/> node from an XML element.
    /// </summary>
    /// <param name="ownerUnitId"> Unit id of the owner unit. </param>
    /// <param name="element"> The XML element to parse. </param>
    /// <returns> Parsed .NET (interop) node. </returns>
    public static Node.DotNet Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);

        // A missing Interop element or a missing attribute on it throws FormatException. Each of
        // the three lines runs its own XPath lookup of the same element.
        var assemblyName = element.XPathSelectElement("Interop")?.Attribute("assembly")?.Value ?? throw new System.FormatException("Attribute 'assembly' is required for <Interop>-element.");
        var className = element.XPathSelectElement("Interop")?.Attribute("class")?.Value ?? throw new System.FormatException("Attribute 'class' is required for <Interop>-element.");
        var methodName = element.XPathSelectElement("Interop")?.Attribute("method")?.Value ?? throw new System.FormatException("Attribute 'method' is required for <Interop>-element.");
        var uiEvents = XmlHelpers.ParseUiEvents(element);

        var inputs = new List<InputParameter>();
        var inputOverrides = new Dictionary<ParameterId, object?>();
        // Only Input elements directly under the node element are matched, not ones nested in a
        // container element.
        foreach (var inputElement in element.XPathSelectElements("Input"))
        {
            var inputParamId = XmlHelpers.ParseParameterId(inputElement);
            inputs.Add(new InputParameter(
               inputParamId,
               null,
               null,
               ValueContract.ParseTypeValueContract(inputElement)));

            // Only the first child node is checked. If it is text or whitespace, no override is
            // recorded. If no override was written, the first child is the contract element, and
            // it becomes an override only if TryParseParameterValue accepts it.
            if ((inputElement.FirstNode is XElement child) && XmlHelpers.TryParseParameterValue(child, out var value))
            {
                // Dictionary.Add throws if two Input elements carry the same parameter id.
                inputOverrides.Add(inputParamId, value);
            }
        }

        var outputs = new List<OutputParameter>();
        foreach (var outputElement in element.XPathSelectElements("Output"))
        {
            // Outputs need an explicit type attribute because, unlike inputs, they have no value
            // contract to take the type from.
            var outputType = outputElement.Attribute("type")?.Value.ParseParameterValueType() ?? throw new System.FormatException("Attribute 'type' is required for <Output>-element.");
            var outputParamId = XmlHelpers.ParseParameterId(outputElement);
            outputs.Add(new OutputParameter(
               outputParamId,
               null,
               null,
               outputType));
        }

        var inputParams = EntityCollection<ParameterId, InputParameter>.Empty.AddRange(inputs.Select(i => (i.Id, i)));
        var outputParams = EntityCollection<ParameterId, OutputParameter>.Empty.AddRange(outputs.Select(o => (o.Id, o)));
        var inputOverridesCollection = EntityCollection<ParameterId, object?>.Empty.AddRange(inputOverrides);

        var node = new Node.DotNet(
            nodeId,
            info,
            assemblyName,
            className,
            methodName,
            uiEvents,
            inputParams,
            outputParams,
            inputOverridesCollection);

        return node;
    }

    /// <summary>
    /// Gets the XML representation of the specified <see cref="Node.DotNet"/> node.
    /// </summary>
    /// <param name="node"> The node to serialize. </param>
    /// <returns> XML representation of the node. </returns>
    public static XElement GetXml(Node.DotNet node)
    {
        var element = new XElement("DotNetNode", new XAttribute("id", node.Id));
        foreach (var attribute in NodeInfoXml.GetXml(node.Info))
        {
            element.Add(attribute);
        }
        // The UI events element is written only when UiEvents is set.
        if (node.UiEvents != null)
        {
            element.Add(XmlHelpers.CreateUiEventsElement(node.UiEvents));
        }

        var interopElement = new XElement("Interop",
                new XAttribute("assembly", node.AssemblyName),
                new XAttribute("class", node.ClassName),
                new XAttribute("method", node.MethodName)
        );
        element.Add(interopElement);

        foreach (var (paramId, input) in node.Inputs.Entities)
        {
            var inputElem = new XElement("Input",
                  new XAttribute("param", paramId.Name),
                  new XAttribute("type", input.ValueType)
            );
            element.Add(inputElem);

            // The override value must be added before the contract, because Parse reads only the
            // first child as the override.
            if (node.ParameterValueOverrides.TryGet(paramId, out var value))
            {
                inputElem.Add(XmlHelpers.GetParameterValueXml(value));
            }
            inputElem.Add(ValueContract.GetTypeValueContractXml(input.ValueContract));
        }

        // Outputs store just id and type, so any other OutputParameter data does not survive a
        // round trip.
        foreach (var (paramId, output) in node.Outputs.Entities)
        {
            element.Add(new XElement("Output",
                new XAttribute("param", paramId.Name),
                new XAttribute("type", output.ValueType)
           ));
        }

        return element;
    }
}
