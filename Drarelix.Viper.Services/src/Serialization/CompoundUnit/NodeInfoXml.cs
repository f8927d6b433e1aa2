/*
 * Reads and writes a node's display info as attributes: position, enabled flag and an optional
 * user name.
 */
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Serialization.Helpers;
using System.Collections.Generic;
using System.Xml.Linq;
using Brirotra;

namespace Drarelix.Viper.Services.Serialization.CompoundUnit
{
    internal class NodeInfoXml
    {
        public static NodeInfo Parse(XElement element, UnitId ownerUnitId)
        {
            string? name = element.Attribute("name")?.Value;

            // A missing x or y falls back to 0 and a missing enabled falls back to true, so a bare
            // node element gives an enabled node at (0, 0) with a null name.
            double x = element.Attribute("x")?.Value.ParseDouble() ?? 0;
            double y = element.Attribute("y")?.Value.ParseDouble() ?? 0;

            var position = new Point(x, y);

            var enabled = element.Attribute("enabled")?.Value.ParseBoolean() ?? true;

            return new NodeInfo(name, enabled, ownerUnitId, position);
        }

        public static IEnumerable<XAttribute> GetXml(NodeInfo nodeInfo)
        {
            yield return new XAttribute("x", nodeInfo.Position.X);
            yield return new XAttribute("y", nodeInfo.Position.Y);
            yield return new XAttribute("enabled", nodeInfo.IsEnabled);

            // The name is written only when it has non-whitespace text, so a blank name reads back
            // as null.
            if (!string.IsNullOrWhiteSpace(nodeInfo.UserName))
                yield return new XAttribute("name", nodeInfo.UserName);
        }
    }
}
