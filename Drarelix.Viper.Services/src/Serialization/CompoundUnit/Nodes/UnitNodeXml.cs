/*
 * Converts a unit node between its XML element and the Unit model. Parse reads the node id, the
 * shared node info, the required unit attribute and one child element per parameter override.
 * GetXml writes the same shape back as a UnitNode element, so its output can be read again by
 * Parse.
 */
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using Unit = Drarelix.Viper.Model.Node.Unit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes
{
    internal class UnitNodeXml
    {
        public static Unit Parse(UnitId ownerUnitId, XElement element)
        {
            var nodeInfo = NodeInfoXml.Parse(element, ownerUnitId);
            var nodeId = XmlHelpers.ParseNodeId(element);
            var unit = element.Attribute("unit")?.Value ?? throw new FormatException("Attribute 'unit' is required for <" + element.Name.LocalName + ">-element.");
            // Legacy unit keys are remapped before the UnitId is built, so older files load under
            // current ids.
            unit = LegacyUnitIdMap.ReplaceLegacyKey(unit);

            var parameter = new Dictionary<ParameterId, object>();
            // Every child must carry a param attribute or a FormatException is thrown. A child
            // whose value TryParseParameterValue rejects is skipped, and a repeated param name
            // throws from Dictionary.Add.
            foreach (var paramElement in element.Elements().OfType<XElement>())
            {
                var paramId = paramElement.Attribute("param")?.Value ?? throw new FormatException("Attribute 'param' is required for <" + paramElement.Name.LocalName + ">-element.");
                if (XmlHelpers.TryParseParameterValue(paramElement, out object parameterValue))
                {
                    parameter.Add(new ParameterId(paramId), parameterValue);
                }
            }

            var xmlKeyPairs = EntityCollection<ParameterId, object>.Empty.AddRange(parameter);
            return new Unit(nodeId, nodeInfo, new UnitId(unit), xmlKeyPairs);
        }

        public static XElement GetXml(Unit node)
        {
            var element = new XElement("UnitNode",
                new XAttribute("id", node.Id));

            foreach (var xmlAttribute in NodeInfoXml.GetXml(node.Info))
            {
                element.Add(xmlAttribute);
            }

            element.Add(new XAttribute("unit", node.UnitId.Id));

            foreach (var (parameterId, value) in node.ParameterValueOverrides.Entities)
            {
                var valueElement = XmlHelpers.GetParameterValueXml(value);
                // The param attribute goes on the value element itself, which is where Parse looks
                // for it.
                valueElement.Add(new XAttribute("param", parameterId.Name));
                element.Add(valueElement);
            }
            return element;
        }
    }
}
