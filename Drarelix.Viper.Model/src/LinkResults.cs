using GalnoZo.Embryo.Entities;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

/// <summary>
/// The result of a (partial) link operation.
/// </summary>
public sealed partial record LinkResults
{
    /// <summary>
    /// Sets every required property, in the order they are declared.
    /// </summary>
    [SetsRequiredMembers]
    public LinkResults(Project projectSnapshot, HardwareDevices.Hardware hardwareSnapshot, IImmutableDictionary<LinkedNodePath, LinkContext> contexts, IImmutableDictionary<UnitId, IImmutableList<LinkedNodePath>> unitNodePaths, IImmutableDictionary<UnitId, ContextTree> unitNodeContextTrees)
    {
        ProjectSnapshot = projectSnapshot;
        HardwareSnapshot = hardwareSnapshot;
        Contexts = contexts;
        UnitNodePaths = unitNodePaths;
        UnitNodeContextTrees = unitNodeContextTrees;
    }

    /// <summary>
    /// The <see cref="Project"/> that was used as input.
    /// </summary>
    public required Project ProjectSnapshot { get; init; }

    /// <summary>
    /// The <see cref="Hardware"/> from <see cref="Project.Device"/>.
    /// </summary>
    public required HardwareDevices.Hardware HardwareSnapshot { get; init; }

    /// <summary>
    /// Link context for each node path, holding its errors and dynamic parameters.
    /// </summary>
    public required IImmutableDictionary<LinkedNodePath, LinkContext> Contexts { get; init; }

    /// <summary>
    /// Paths of all <see cref="LinkedNode"/>s belonging to a given unit.
    /// </summary>
    public required IImmutableDictionary<UnitId, IImmutableList<LinkedNodePath>> UnitNodePaths { get; init; }

    public required IImmutableDictionary<UnitId, ContextTree> UnitNodeContextTrees { get; init; }

    /// <summary>
    /// Returns <see langword="true"/> if the given <paramref name="unitId"/> was included in the
    /// linking process and it had one or more <see cref="Errors"/> that originated from a unit
    /// that was included in the linking process.
    /// </summary>
    public bool HasValidationErrors(UnitId unitId)
    {
        if (UnitNodePaths.TryGetValue(unitId, out var nodePaths))
        {
            foreach (var nodePath in nodePaths)
            {
                // Paths with no context are skipped rather than counted as errors.
                if (Contexts.TryGetValue(nodePath, out var context) && context.Errors.Count > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns <see langword="true"/> if the given <paramref name="unitId"/> was included in the
    /// linking process and it was, <i>at least once</i>, included as an entry point.
    /// </summary>
    public bool IsEntryPoint(UnitId unitId)
    {
        if (UnitNodePaths.TryGetValue(unitId, out var nodePaths))
        {
            // A path with no NodeIdPath is a top-level link of the unit itself, which marks it as
            // an entry point.
            return nodePaths.Any(p => p.NodeIdPath is null);
        }

        return false;
    }

    /// <summary>
    /// Returns <see langword="true"/> if the given <paramref name="unitId"/> was <i>not</i> included
    /// in the linking process. Note that this does not implicitly provide any indication about whether the
    /// unit is valid or not.
    /// </summary>
    public bool IsUnused(UnitId unitId)
        => !UnitNodePaths.ContainsKey(unitId);

    public LinkedNodePath? FindLinkedNodePath(UnitId unitId, RelativeNodePath? relativeNodePath)
    {
        // When the node is reached through another unit, the path is built from that unit's
        // context tree, and unitId is not used.
        if (relativeNodePath is (var viaUnitId, var viaNodeId) && UnitNodeContextTrees.TryGetValue(viaUnitId, out var contextTree) && contextTree.Items.Any())
        {
            // The shortest path through the via unit is its least nested node path; a null
            // NodeIdPath counts as depth 0, so an entry-point path wins. MinBy is only safe here
            // because Items was checked to be non-empty.
            return contextTree.Items.Keys.MinBy(p => p.NodeIdPath?.Length ?? 0).AddNodeIdPath(viaNodeId);
        }

        // Otherwise the first recorded path of the unit is used; this is null when the unit was
        // not linked.
        return UnitNodePaths.GetValueOrDefault(unitId)?.FirstOrDefault();
    }

    public EntityCollection<ParameterId, InputParameter> GetDynamicInputs(LinkedNodePath? linkedNodePath, NodeId nodeId)
    {
        // Any missing link (no path, no context, or no entry for the node) falls through to an
        // empty collection rather than null.
        if (linkedNodePath is { } path && Contexts.GetValueOrDefault(path) is { } context && context.DynamicInputs.GetValueOrDefault(nodeId) is { } inputs)
        {
            return inputs;
        }

        return EntityCollection<ParameterId, InputParameter>.Empty;
    }

    public EntityCollection<ParameterId, OutputParameter> GetDynamicOutputs(LinkedNodePath? linkedNodePath, NodeId nodeId)
    {
        if (linkedNodePath is { } path && Contexts.GetValueOrDefault(path) is { } context && context.DynamicOutputs.GetValueOrDefault(nodeId) is { } outputs)
        {
            return outputs;
        }

        return EntityCollection<ParameterId, OutputParameter>.Empty;
    }
}
