/*
 * Positional record pairing node and connection lists; its equality compares the list references,
 * not their elements.
 */
using System.Collections.Immutable;

namespace Drarelix.Viper.Model
{
    public record GraphClipboardData(IImmutableList<Node> Nodes, IImmutableList<Connection> Connections);
}
