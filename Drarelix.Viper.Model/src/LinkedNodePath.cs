using System;
using System.Linq;
using System.Text;

namespace Drarelix.Viper.Model;

/// <summary>
/// Identifies a unit and a node path of the current (root) Node Set that is currently being linked for net list generation.
/// This path can identify a specific instance of a node in this node set, or nested Node Set,
/// so the same node may exist multiple times within the same node set.
/// </summary>
/// <remarks>
/// During so-called linking (net list generation) the net list consists not only of previously
/// <b>Loaded Nodes</b>.
/// Some nodes generate new groups of <b>Nodes</b>
/// into a <b>Node Set</b> during this Link process.
/// This is done using the <b>Event Mechanism</b>,
/// and constitutes models where the net list structure depends on user settings in the node.
/// These nodes are sometimes referred to as single-point or multi-point nodes.
/// </remarks>
public readonly record struct LinkedNodePath
{
    public LinkedNodePath(UnitId EntryPointUnitId, string NodeIdPath)
    {
        this.EntryPointUnitId = EntryPointUnitId;
        this.NodeIdPath = NodeIdPath;
    }

    public UnitId EntryPointUnitId { get; init; }

    /// <summary>
    /// Gets an identifier of the node in the node set in the entry point unit
    /// that is currently being linked for net list generation.
    /// </summary>
    public string NodeIdPath { get; init; }

    public override string ToString()
    {
        return $"[{EntryPointUnitId.Id}]{(NodeIdPath is not null ? $"/{NodeIdPath}" : string.Empty)}";
    }

    public LinkedNodePath AddNodeId(NodeId nodeId)
    {
        // A null path is the root, so the first segment is stored bare. Example: null plus "A"
        // gives "A", then "A" plus "B" gives "A/B".
        LinkedNodePath newPath = this with { NodeIdPath = NodeIdPath is null ? nodeId.Id : $"{NodeIdPath}/{nodeId.Id}" };
        return newPath;
    }

    public LinkedNodePath AddNodeIdPath(string nodeIdPath)
    {
        // The argument may itself contain '/', so several segments can be appended at once; "A"
        // plus "B/C" gives "A/B/C".
        LinkedNodePath newPath = this with { NodeIdPath = NodeIdPath is null ? nodeIdPath : $"{NodeIdPath}/{nodeIdPath}" };
        return newPath;
    }

    public RelativeNodePath ToRelative()
    {
        return new RelativeNodePath(EntryPointUnitId, NodeIdPath);
    }

    /// <summary>
    /// Root means null only; an empty or blank NodeIdPath is not root here, although NodeId treats
    /// it as having no node.
    /// </summary>
    public bool IsRootPath => NodeIdPath is null;

    public NodeId? NodeId
    {
        get
        {
            if (string.IsNullOrWhiteSpace(NodeIdPath))
            {
                // We're on the root path
                return null;
            }
            // Empty segments are dropped, so "A//B/" yields "B" as the last node id.
            string lastNodeId = NodeIdPath.Split('/', StringSplitOptions.RemoveEmptyEntries).Last();
            return new NodeId(lastNodeId);
        }
    }

    public LinkedNodePath? Parent => GetParent();

    private LinkedNodePath? GetParent()
    {
        if (IsRootPath)
        {
            // We're on the root path
            return null;
        }
        // Drops the last segment. Example: "A/B/C" gives "A/B", and "A" gives an empty string.
        var newPath = string.Join('/', NodeIdPath.Split('/', StringSplitOptions.RemoveEmptyEntries).SkipLast(1).ToArray());
        // If newPath is empty (considering the previous if statement), the parent is the null path
        newPath = string.IsNullOrWhiteSpace(newPath) ? null : newPath;
        var parentPath = this with { NodeIdPath = newPath };
        return parentPath;
    }

    /// <summary>
    /// Replaces the record's generated member printing so computed members appear too. Printing
    /// Parent recurses through ToString, which uses the custom format and stays shallow.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("EntryPointUnitId = ");
        builder.Append(EntryPointUnitId.ToString());
        builder.Append(", NodeIdPath = ");
        // The cast keeps a null path from failing overload resolution; StringBuilder appends
        // nothing for a null object.
        builder.Append((object)NodeIdPath);
        builder.Append(", IsRootPath = ");
        builder.Append(IsRootPath.ToString());
        builder.Append(", NodeId = ");
        builder.Append(this.NodeId.ToString());
        builder.Append(", Parent = ");
        builder.Append(Parent.ToString());
        return true;
    }

    public void Deconstruct(out UnitId EntryPointUnitId, out string NodeIdPath)
    {
        EntryPointUnitId = this.EntryPointUnitId;
        NodeIdPath = this.NodeIdPath;
    }
}
