/*
 * Converts a kernel node to and from a KernelNode element that must carry param and resource
 * attributes.
 */
namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes
{
    using System;
    using System.Xml.Linq;
    using Drarelix.Viper.Model;
    using static Drarelix.Viper.Model.Node;

    internal class KernelNodeXml
    {
        public static Kernel Parse(UnitId ownerUnitId, XElement element)
        {
            var info = NodeInfoXml.Parse(element, ownerUnitId);
            var nodeId = XmlHelpers.ParseNodeId(element);

            // Both attributes are mandatory. A missing one raises FormatException naming the
            // element, for example "Attribute 'param' is required for <KernelNode>-element."
            var externalParameterName = 
                element.Attribute("param")?.Value 
                ?? throw new FormatException("Attribute 'param' is required for <" + element.Name.LocalName + ">-element.");

            var resourceName =
                element.Attribute("resource")?.Value 
                ?? throw new FormatException("Attribute 'resource' is required for <" + element.Name.LocalName + ">-element.");

            // The constructor takes the resource name before the parameter name, the reverse of
            // the order in which the attributes are read.
            return new Kernel(nodeId, info, resourceName, externalParameterName);
        }

        public static XElement GetXml(Kernel node)
        {
            // <KernelNode id="9e18d2c0" param="mykernel" resource="Kernel"/>
            var xml = new XElement(
                "KernelNode",
                    new XAttribute("id", node.Id)
                );

            foreach (var info in NodeInfoXml.GetXml(node.Info))
                xml.Add(info);

            // param and resource are added after the NodeInfoXml items, so they follow any
            // attributes those items add.
            xml.Add(new XAttribute("param", node.ExternalParameterName));
            xml.Add(new XAttribute("resource", node.ResourceName));

            return xml;
        }
    }
}
