using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

/// <summary>
/// XML serialization delegate for <see cref="Drarelix.Viper.Model.Node.Assert"/> node type.
/// </summary>
internal static class AssertNodeXml
{
    /// <summary>
    /// Parses an <see cref="Node.Assert"/> node from an XML element.
    /// </summary>
    /// <param name="ownerUnitId"> Unit id of the owner unit. </param>
    /// <param name="element"> The XML element to parse. </param>
    /// <returns> Parsed assert node. </returns>
    public static Node.Assert Parse(UnitId ownerUnitId, XElement element)
    {
        // Shared node metadata is read first, and the node id is taken from the element's "id"
        // attribute, which GetXml writes alongside the metadata attributes.
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);

        var inputs = new List<InputParameter>();
        foreach (var inputElement in element.XPathSelectElements("Inputs/Input"))
        {
            inputs.Add(new InputParameter(
                XmlHelpers.ParseParameterId(inputElement),
                null,
                null,
                ValueContract.ParseTypeValueContract(inputElement)));
        }
        // Inputs are keyed by parameter id; the display name and description are left null because
        // the XML carries only id and value contract.
        var inputParam = EntityCollection<ParameterId, InputParameter>.Empty.AddRange(inputs.Select(i => (i.Id, i)));

        // Tests are keyed by their position, so the first test parsed gets key 0, the second 1,
        // and so on, keeping document order.
        var tests = EntityCollection<int, AssertTest>.Empty;
        foreach (var testElement in element.XPathSelectElements("Tests/Test"))
        {
            // A missing "assert" or "error" attribute becomes an empty string rather than failing
            // the parse.
            string expressionText = testElement.Attribute("assert")?.Value ?? string.Empty;
            string assertError = testElement.Attribute("error")?.Value ?? string.Empty;
            tests = tests.Add(tests.Count, new AssertTest(expressionText, assertError));
        }

        var node = new Node.Assert(
            nodeId,
            info,
            inputParam,
            tests);

        return node;
    }

    /// <summary>
    /// Gets the XML representation of the specified <see cref="Node.Assert"/> node.
    /// </summary>
    /// <param name="node"> The node to serialize. </param>
    /// <returns> XML representation of the node. </returns>
    public static XElement GetXml(Node.Assert node)
    {
        var element = new XElement("AssertNode", new XAttribute("id", node.Id));
        foreach (var attribute in NodeInfoXml.GetXml(node.Info))
        {
            element.Add(attribute);
        }

        var inputs = new XElement("Inputs");
        element.Add(inputs);
        foreach (var (paramId, input) in node.Inputs.Entities)
        {
            // The value contract is written inside each Input element, where Parse reads it.
            inputs.Add(new XElement("Input", new XAttribute("param", paramId.Name), new XAttribute("type", input.ValueType), ValueContract.GetTypeValueContractXml(input.ValueContract)));
        }

        var tests = new XElement("Tests");
        element.Add(tests);
        // Each id is looked up again with TryGet, and any id that has no entry is skipped rather
        // than written as an empty test.
        foreach (var testId in node.Tests.Ids)
        {
            if (node.Tests.TryGet(testId, out var testValue))
            {
                tests.Add(new XElement("Test",
                        new XAttribute("assert", testValue.ExpressionText),
                        new XAttribute("error", testValue.ErrorMessage)));
            }
        }

        return element;
    }
}
