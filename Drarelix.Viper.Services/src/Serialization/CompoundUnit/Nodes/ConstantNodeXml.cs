using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Xml.Linq;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

/// <summary>
/// XML serialization delegate for <see cref="Drarelix.Viper.Model.Node.Constant"/> node type.
/// </summary>
internal class ConstantNodeXml
{
    /// <summary>
    /// Parses an <see cref="Node.Constant"/> node from an XML element.
    /// </summary>
    /// <param name="ownerUnitId"> Unit id of the owner unit. </param>
    /// <param name="element"> The XML element to parse. </param>
    /// <returns> Parsed constant node. </returns>
    public static Node.Constant Parse(UnitId ownerUnitId, XElement element)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);

        object? value;
        var valueElem = element.Element("Value");
        // With no Value element or no type attribute, the type defaults to String.
        var valueTypeValue = valueElem?.Attribute("type")?.Value.ParseParameterValueType() ?? ParameterValueType.String;
        // The type's default value is the fallback whenever the stored value is missing, of a
        // different type, or fails to parse.
        var defaultValue = ParameterValueContract.FromValueType(valueTypeValue).GetDefaultValue();
        // Only the first child node is considered, and it must be an element whose kind matches
        // the declared type before parsing is tried.
        if (valueElem is not null
             && valueElem.FirstNode is XElement valueNode
             && XmlHelpers.ParameterValueIsOfType(valueNode, valueTypeValue)
             && XmlHelpers.TryParseParameterValue(valueNode, out var valueNew))
        {
            value = valueNew;
        }
        else
        {
            value = defaultValue;
        }

        var node = new Node.Constant(
            nodeId,
            info,
            valueTypeValue,
            value);

        return node;
    }

    /// <summary>
    /// Gets the XML representation of the specified <see cref="Node.Constant"/> node.
    /// </summary>
    /// <param name="node"> The node to serialize. </param>
    /// <returns> XML representation of the node. </returns>
    public static XElement GetXml(Node.Constant node)
    {
        var element = new XElement("ConstantNode", new XAttribute("id", node.Id));

        foreach (var attribute in NodeInfoXml.GetXml(node.Info))
        {
            element.Add(attribute);
        }

        //Force value to match type to prevent errors on reading from XML log file
        object? value;
        switch (node.ValueType)
        {
            case ParameterValueType.Tensor:
                // A tensor stored as an expression constant cannot be written; other expression
                // values are written as null.
                if (node.Value is Object.Expressions.ITensor)
                {
                    throw new NotImplementedException("Constant node not implemented for tensor type arguments");
                }
                value = null;
                break;

            case ParameterValueType.Integer:
                value = node.Value is int valInt ? valInt : null;
                break;

            case ParameterValueType.Real:
                value = node.Value is double valDecimal ? valDecimal : null;
                break;

            case ParameterValueType.Boolean:
                value = node.Value is bool valBool ? valBool : null;
                break;

            case ParameterValueType.Shape:
                value = node.Value is Brirotra.Shape valShape ? valShape : null;
                break;

            // These types are stored as their string form.
            case ParameterValueType.FileReference:
            case ParameterValueType.DirectoryReference:
                value = node.Value?.ToString();
                break;

            case ParameterValueType.Regularizer:
                value = node.Value is Regularizer valRegular ? valRegular : null;
                break;
            case ParameterValueType.String:
                value = node.Value?.ToString();
                break;
            // Any value type not listed makes serialization throw, so adding a new value type
            // requires a new case here.
            default:
                throw new NotImplementedException($"Constant node not implemented for value type {node.ValueType}");
        }
        element.Add(new XElement("Value",
            new XAttribute("type", node.ValueType.ToString()),
            XmlHelpers.GetParameterValueXml(value)));
        return element;
    }
}
