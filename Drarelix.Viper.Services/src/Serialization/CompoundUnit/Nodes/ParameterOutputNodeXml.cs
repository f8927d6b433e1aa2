/*
 * Converts parameter output nodes to and from a TensorOutputNode element with a param attribute
 * and an optional Description child.
 */
namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes
{
    using Drarelix.Viper.Model;
    using static Drarelix.Viper.Model.Node;
    using System.Xml.Linq;

    class ParameterOutputNodeXml
    {
        /// <summary>
        /// valueType comes from the caller, not from the element; NodeXml.Parse passes Tensor for
        /// TensorOutputNode.
        /// </summary>
        public static ParameterOutput Parse(UnitId ownerUnitId, XElement element, ParameterValueType valueType)
        {
            var info = NodeInfoXml.Parse(element, ownerUnitId);
            var nodeId = XmlHelpers.ParseNodeId(element);
            var parameterId = XmlHelpers.ParseParameterId(element);
            var description = XmlHelpers.ParseDescription(element);
            var parameter = new OutputParameter(parameterId, null, description, valueType);

            return new ParameterOutput(nodeId, info, parameter);
        }

        public static XElement GetXml(ParameterOutput node)
        {
            // <TensorOutputNode id="1f39630b" param="">
            var xml =
                new XElement("TensorOutputNode",
                    new XAttribute("id", node.Id),
                    new XAttribute("param", node.ExternalOutput.Id.Name)
                );

            foreach (var info in NodeInfoXml.GetXml(node.Info))
                xml.Add(info);

            // A null, empty or whitespace-only description writes no child, so on reload the
            // description is whatever ParseDescription returns when no Description element is
            // present.
            if (!string.IsNullOrWhiteSpace(node.ExternalOutput.Description))
                xml.Add(new XElement("Description", node.ExternalOutput.Description));

            return xml;
        }
    }
}
