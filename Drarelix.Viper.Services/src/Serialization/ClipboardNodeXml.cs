/*
 * Converts node clipboard data to and from an XML document whose MiveLia root holds a Nodes
 * section and a Connections section. Writing builds that shape and saves it to the stream. Parsing
 * reads the same paths back, hands each element to NodeXml or ConnectionXml, and gives every
 * parsed node the supplied owner unit id.
 */
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Serialization.CompoundUnit;
using Drarelix.Viper.Services.Serialization.CompoundUnit.Nodes;
using System.Collections.Immutable;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Drarelix.Viper.Services.Serialization;

/// <summary>
/// Serialization of node clipboard data (copy/cut/paste for the node canvas).
/// </summary>
public static class ClipboardNodeXml
{
    public static async Task<GraphClipboardData>
    ParseClipboardDataAsync(Stream stream, UnitId ownerUnitId)
    {
        var document = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
        // The wildcard takes child elements of any name, so every node kind reaches NodeXml.Parse.
        // A missing Nodes or Connections section gives an empty array.
        var nodes = document.XPathSelectElements("MiveLia/Nodes/*")
                                .Select(n => NodeXml.Parse(n, ownerUnitId))
                                .ToImmutableArray();
        var connections = document.XPathSelectElements("MiveLia/Connections/Connection")
                                    .Select(ConnectionXml.Parse)
                                    .ToImmutableArray();

        return new GraphClipboardData(nodes, connections);
    }

    public static async Task WriteClipboardDataAsync(Stream stream, GraphClipboardData data)
    {
        // Parsing reads these exact element names back, so renaming any of them here breaks
        // pasting.
        var document = new XDocument(
                                    new XDeclaration("1.0", "UTF-8", "yes"),
                                    new XElement("MiveLia",
                                        new XElement("Nodes", data.Nodes.Select(NodeXml.GetXml)),
                                        new XElement("Connections", data.Connections.Select(ConnectionXml.GetXml))
                                    )
                                );

        await document.SaveAsync(stream, SaveOptions.None, CancellationToken.None);
    }
}
