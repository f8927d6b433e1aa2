/*
 * Defines the compound kind of unit, which holds a node collection and a connection collection and
 * always passes the Compound type to the base unit. CreateEmpty builds one with both collections
 * empty. ToString gives a short summary with counts, while PrintMembers extends the record's
 * generated printing with the two collections.
 */
using System.Text;

namespace Drarelix.Viper.Model;

public partial record Unit
{
    public sealed record Compound(UnitId Id, UnitInfo Info, NodeCollection Nodes, ConnectionCollection Connections) : Unit(Id, UnitType.Compound, Info)
    {
        public static Compound CreateEmpty(UnitId id, UnitInfo info)
        {
            return new Compound(id, info,
                NodeCollection.Empty,
                ConnectionCollection.Empty);
        }

        public override string ToString()
        {
            return $"[{Id}] Compound: {Nodes.Count} Nodes, {Connections.Count} Connections";
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            // The base returns true only when it wrote members, so the comma separator is added
            // only in that case.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }

            builder.Append("Nodes = ");
            // Casting to object? selects the Append(object) overload, which writes the
            // collection's own ToString text.
            builder.Append((object?)Nodes);
            builder.Append(", Connections = ");
            builder.Append((object?)Connections);

            return true;
        }
    }
}
