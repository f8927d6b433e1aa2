/*
 * Dispatches node serialization by node kind. Parse picks a per-kind reader from the element's
 * local name, and GetXml picks a per-kind writer from the node's runtime type. The element names
 * the writers emit must match the names listed in Parse, or a saved node cannot be reloaded. The
 * parameter input and output kinds each share one reader, and Parse supplies the value kind, so
 * the element name alone carries that information.
 */
namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes
{
    using System;
    using System.Xml.Linq;
    using Drarelix.Viper.Model;
    using static Drarelix.Viper.Model.Node;

    class NodeXml
    {
        /// <summary>
        /// ownerUnitId is passed through to every per-kind reader. This method takes the element
        /// first, while the readers take the owner first.
        /// </summary>
        public static Drarelix.Viper.Model.Node Parse(XElement element, UnitId ownerUnitId)
        {
            // Matching uses LocalName, so any XML namespace on the element is ignored, and names
            // must match exactly, including case.
            switch (element.Name.LocalName)
            {
                case "ApiInputNode":
                    return ApiInputNodeXml.Parse(ownerUnitId, element);

                case "ApiOutputNode":
                    return ApiOutputNodeXml.Parse(ownerUnitId, element);

                // Nine input and option element names go to the same reader and differ only in the
                // contract parser handed in. For example, StringOptionNode uses
                // ValueContract.ParseStringContract to read its contract from the element.
                case "TensorInputNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseTensorContract);

                case "StringOptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseStringContract);

                case "FileOptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseFileReferenceContract);
                
                case "DirectoryOptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseDirectoryReferenceContract);

                case "Int32OptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseIntegerContract);

                case "DoubleOptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseDoubleContract);

                case "BooleanOptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseBooleanContract);

                case "ShapeOptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseShapeContract);

                case "RegularizerOptionNode":
                    return ParameterInputNodeXml.Parse(ownerUnitId, element, ValueContract.ParseRegularizerContract);

                // Output nodes are read only from TensorOutputNode and always get the Tensor value
                // type. This matches ParameterOutputNodeXml.GetXml, which always writes that
                // element name.
                case "TensorOutputNode":
                    return ParameterOutputNodeXml.Parse(ownerUnitId, element, ParameterValueType.Tensor);

                case "KernelNode":
                    return KernelNodeXml.Parse(ownerUnitId, element);

                case "UnitNode":
                    return UnitNodeXml.Parse(ownerUnitId, element);

                case "ExpressionNode":
                    return ExpressionNodeXml.Parse(ownerUnitId, element);

                case "DotNetNode":
                    return DotNetNodeXml.Parse(ownerUnitId, element); 

                case "LabelListNode":
                    return LabelListXml.Parse(ownerUnitId, element);
                
                case "ImageCollectionNode":
                    return ImageCollectionXml.Parse(ownerUnitId, element);

                case "ConstantNode":
                    return ConstantNodeXml.Parse(ownerUnitId, element);

                case "AssertNode":
                    return AssertNodeXml.Parse(ownerUnitId, element);

                case "LayerNode":
                    return LayerNodeXml.Parse(ownerUnitId, element);

                case "RecurrentNode":
                    return RecurrentNodeXml.Parse(ownerUnitId, element);

                case "DeviceNode":
                    return DeviceNodeXml.Parse(ownerUnitId, element);

                // Any other name, including one that is misspelled or differently cased, raises
                // FormatException with that name.
                default:
                    throw new FormatException("Unknown node type '" + element.Name.LocalName + "'");
            }
        }

        /// <summary>
        /// Tests the node against each type in the order listed and returns the element from the
        /// first writer that matches. The order of the tests decides which writer runs for a node
        /// that matches more than one type.
        /// </summary>
        public static XElement GetXml(Drarelix.Viper.Model.Node node)
        {
            var inputNode = node as Drarelix.Viper.Model.Node.ApiInput;  
            if (inputNode is not null)
            {
                return ApiInputNodeXml.GetXml(inputNode);
            }

            var outputNode = node as Drarelix.Viper.Model.Node.ApiOutput;
            if (outputNode is not null)
            {
                return ApiOutputNodeXml.GetXml(outputNode);
            }

            var assertNode = node as Drarelix.Viper.Model.Node.Assert;
            if (assertNode is not null)
            {
                return AssertNodeXml.GetXml(assertNode);
            }

            var dotnetNode = node as Drarelix.Viper.Model.Node.DotNet;
            if (dotnetNode is not null)
            {
                return DotNetNodeXml.GetXml(dotnetNode);
            }

            var expressionNode = node as Drarelix.Viper.Model.Node.Expression;
            if (expressionNode is not null)
            {
                return ExpressionNodeXml.GetXml(expressionNode); 
            }

            var kernelNode = node as Drarelix.Viper.Model.Node.Kernel;
            if (kernelNode is not null)
            {
                return KernelNodeXml.GetXml(kernelNode);
            }

            var labelNode = node as Drarelix.Viper.Model.Node.LabelList;
            if (labelNode is not null)
            {
                return LabelListXml.GetXml(labelNode);
            }

            // ImageCollection nodes go to ImageCollectionXml, which writes ImageCollectionNode,
            // the name Parse maps back to that reader.
            var cameraNode = node as Drarelix.Viper.Model.Node.ImageCollection;
            if (cameraNode is not null)
            {
                return ImageCollectionXml.GetXml(cameraNode);
            }

            var constantNode = node as Drarelix.Viper.Model.Node.Constant;
            if (constantNode is not null)
            {
                return ConstantNodeXml.GetXml(constantNode);
            }

            var layerNode = node as Drarelix.Viper.Model.Node.Layer;
            if (layerNode is not null)
            {
                return LayerNodeXml.GetXml(layerNode);
            }

            // ParameterInput nodes of every value type go through one writer. It picks the element
            // name from the value type, so Parse can dispatch the element back.
            var optionNode = node as Drarelix.Viper.Model.Node.ParameterInput;
            if (optionNode is not null)
            {
                return ParameterInputNodeXml.GetXml(optionNode);
            }

            // ParameterOutput nodes are always written as TensorOutputNode, so their value type is
            // not stored.
            var parameterNode = node as Drarelix.Viper.Model.Node.ParameterOutput;
            if (parameterNode is not null)
            {
                return ParameterOutputNodeXml.GetXml(parameterNode);
            }

            var recurrentNode = node as Drarelix.Viper.Model.Node.Recurrent;
            if (recurrentNode is not null)
            {
                return RecurrentNodeXml.GetXml(recurrentNode);
            }

            var unitNode = node as Drarelix.Viper.Model.Node.Unit;
            if (unitNode is not null)
            {
                return UnitNodeXml.GetXml(unitNode);
            }

            var deviceNode = node as Drarelix.Viper.Model.Node.Device;
            if (deviceNode is not null)
            {
                return DeviceNodeXml.GetXml(deviceNode);
            }

            // Reached when no type test matches, and also for a null node, because every as-cast
            // of null gives null.
            throw new ArgumentOutOfRangeException(nameof(node));
        }
    }
}
