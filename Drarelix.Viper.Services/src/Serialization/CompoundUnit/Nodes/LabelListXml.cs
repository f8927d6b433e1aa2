/*
 * Converts a label list node to and from a LabelListNode element that stores width, height and one
 * Label child per label, in list order.
 */
namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Xml.Linq;
    using System.Xml.XPath;

    using Drarelix.Viper.Model;
    using static Drarelix.Viper.Model.Node;
    using Drarelix.Viper.Services.Serialization.Helpers;

    class LabelListXml
    {
        public static LabelList Parse(UnitId ownerUnitId, XElement element)
        {
            var info = NodeInfoXml.Parse(element, ownerUnitId);
            var nodeId = XmlHelpers.ParseNodeId(element);

            var labels = new List<string>();

            // A missing width or height attribute falls back to 120, so an element with neither
            // loads as a 120 by 120 node.
            const double defaultValue = 120;
            double width = element.Attribute("width")?.Value?.ParseDouble() ?? defaultValue;
            double height = element.Attribute("height")?.Value?.ParseDouble() ?? defaultValue;
        
            foreach (var labelElement in element.XPathSelectElements("Label"))
            { 
                // Each label is trimmed, so leading or trailing whitespace in a label does not
                // survive a save and reload. An element with no Label children gives an empty
                // list.
                labels.Add(labelElement.Value.Trim());
            }

            return new LabelList(nodeId, info, width, height, labels.ToImmutableArray());
        }

        public static XElement GetXml(LabelList node)
        {
            // <LabelListNode id="5a68c116">
            //  <Label>A</Label>
            //  <Label>B</Label>
            //  <Label>C</Label>
            // </LabelListNode>
            var xml = 
                new XElement("LabelListNode",
                    new XAttribute("id", node.Id),
                    new XAttribute("width", node.Width),
                    new XAttribute("height", node.Height)
                );

            foreach (var info in NodeInfoXml.GetXml(node.Info))
                xml.Add(info);

            // Labels are written in the order the node holds them, and Parse reads them back in
            // document order.
            foreach (var label in node.Labels)
                xml.Add(new XElement("Label", label));

            return xml;
        }
    }
}
