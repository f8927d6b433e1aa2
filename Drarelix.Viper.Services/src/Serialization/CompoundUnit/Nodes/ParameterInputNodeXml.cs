/*
 * Writes and reads parameter input nodes, which cover every option kind and the tensor input.
 * GetXml takes the element name from the input's value type and the contract children from the
 * contract's runtime type. Parse takes the contract parser from its caller, which chose it from
 * the element name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Services.Serialization;
using Brirotra.Xml;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;

internal class ParameterInputNodeXml
{
    public static XElement GetXml(ParameterInput node)
    {
        // Unknown raises NotSupportedException, and any value outside the listed members raises
        // ArgumentOutOfRangeException, so such nodes cannot be saved.
        var nodeTypeName = node.ExternalInput.ValueType switch
        {
            ParameterValueType.Tensor => "TensorInputNode",
            ParameterValueType.Integer => "Int32OptionNode",
            ParameterValueType.Real => "DoubleOptionNode",
            ParameterValueType.Boolean => "BooleanOptionNode",
            ParameterValueType.Shape => "ShapeOptionNode",
            ParameterValueType.String => "StringOptionNode",
            ParameterValueType.FileReference => "FileOptionNode",
            ParameterValueType.DirectoryReference => "DirectoryOptionNode",
            ParameterValueType.Regularizer => "RegularizerOptionNode",
            ParameterValueType.Unknown => throw new NotSupportedException("ValueType is Unknown"),
            _ => throw new ArgumentOutOfRangeException(),
        };

        var xml = new XElement(nodeTypeName,
                    new XAttribute("id", node.Id)
                );

        foreach (var info in NodeInfoXml.GetXml(node.Info))
            xml.Add(info);

        if (!string.IsNullOrWhiteSpace(node.KerasJsonBinding))
        {
            xml.Add(new XElement("KerasJson", node.KerasJsonBinding));
        }

        // The param attribute stores only the parameter id's name, and Parse rebuilds the id from
        // this element through XmlHelpers.ParseParameterId.
        xml.Add(new XAttribute("param", node.ExternalInput.Id.Name));

        // This checks only for null, unlike the output writer, so an empty description still
        // writes an empty Description element.
        if (node.ExternalInput.Description is not null)
            xml.Add(new XElement("Description", node.ExternalInput.Description));

        // The contract is matched on its own runtime type, separately from the element name chosen
        // above. An Unknown contract gives null, which XElement.Add ignores, so no contract
        // content is written.
        IEnumerable<XElement> content = node.ExternalInput.ValueContract switch
        {
            ParameterValueContract.Boolean contract => ValueContract.GetBooleanXml(contract),
            ParameterValueContract.FileReference contract => ValueContract.GetFileReferenceXml(contract),
            ParameterValueContract.DirectoryReference contract => ValueContract.GetDirectoryReferenceXml(contract),
            ParameterValueContract.Integer contract => ValueContract.GetIntegerXml(contract),
            ParameterValueContract.Real contract => ValueContract.GetDoubleXml(contract),
            ParameterValueContract.Regularizer contract => ValueContract.GetRegularizerXml(contract),
            ParameterValueContract.Shape contract => ValueContract.GetShapeXml(contract),
            ParameterValueContract.String contract => ValueContract.GetStringXml(contract),
            ParameterValueContract.Tensor contract => ValueContract.GetTensorXml(contract),
            ParameterValueContract.Unknown => null,
            _ => throw new ArgumentOutOfRangeException(),
        };

        xml.Add(content);

        return xml;
    }

    /// <summary>
    /// parseValueContract reads the contract from this same element. NodeXml.Parse supplies the
    /// parser that matches the element name, for example ParseIntegerContract for Int32OptionNode.
    /// </summary>
    public static ParameterInput Parse(UnitId ownerUnitId, XElement element, Func<XElement, ParameterValueContract> parseValueContract)
    {
        var info = NodeInfoXml.Parse(element, ownerUnitId);
        var nodeId = XmlHelpers.ParseNodeId(element);
        var id = XmlHelpers.ParseParameterId(element);
        var description = XmlHelpers.ParseDescription(element);
        // The second constructor argument is passed as null, and no value for it is read from the
        // element.
        var input = new InputParameter(id, null, description, parseValueContract(element));
        var json = element.XPathSelectElement("KerasJson")?.Value;
        return new ParameterInput(nodeId, info, input, json);
    }
}
