/*
 * Links a project against a hardware description and gathers the results into per-path contexts
 * and per-unit context trees. Every compound without enabled parameter nodes is linked as its own
 * main unit, each on a separate task that shares one unit resolver, the board service and one set
 * of linker options. The graphs that come back are flattened into contexts keyed by node path,
 * with one extra context for each root. A record of which units were linked or generated at which
 * paths then drives CreateContextTree, which rebuilds each unit's path hierarchy with display
 * names and error flags.
 */
using Drarelix.Viper.CompilerService;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Unit;
using static Drarelix.Viper.Model.UnitTag;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using Drarelix.Viper.Services.Build;
using GalnoZo.Embryo.Entities;
using System.Collections.Immutable;

namespace Drarelix.Viper.Services;

/// <summary>
/// Linking service that validates projects against their hardware.
/// </summary>
public class ValidationService(IBoardService BoardService) : IValidationService
{
    /// <summary>
    /// Links a compound project with its hardware and produces linking contexts.
    /// </summary>
    /// <param name="project">An instance of globally unique compound project.</param>
    /// <param name="hardware">An instance of hardware to link the project to.</param>
    public async Task<LinkResults> LinkProjectAsync(
        Project project,
        Model.HardwareDevices.Hardware hardware)
    {
        // One resolver serves both candidate selection and the node filter, and it is shared by
        // every parallel link task below.
        var unitResolver = new UnitResolver(project, hardware);

        var mainUnitCandidates = GetRootCandidates(
            unitResolver.GetProjectUnits<Compound>());

        // Drops disabled nodes, and unit nodes whose resolved unit carries a DatasetGen tag; nodes
        // that are not unit nodes, and unit nodes whose unit cannot be resolved, are kept.
        Predicate<Node> nodeFilter = (Node node) =>
        {
            if (!node.Info.IsEnabled) return false;

            return node is not Node.Unit unitNode
                || unitResolver.TryGetUnit<Unit>(unitNode.UnitId) is not Unit unitD
                || !unitD.Info.Tags.
                    OfType<DatasetGen>().
                    Any();
        };

        var linkerOptions = new LinkerOptions
        {
            NodeFilter = nodeFilter,
            EnableTimestampTracking = true,
            EnableEnqueueDequeueApi = false,
            Globals = new Dictionary<string, object>()
            {
                { "global_use_cmsis", project.ProjectDefinition.UseCmsis
                }
            }
        };

        // Select is lazy, so the tasks start only when Task.WhenAll enumerates them; each
        // candidate is linked on its own thread-pool task, and the results come back in candidate
        // order.
        var tasks = mainUnitCandidates
            .Select(mainUnit => Task.Run(
                () => LinkedGraph.DoLink(
                    unitResolver,
                    BoardService,
                    mainUnit,
                    linkerOptions)));

        var roots = await Task.WhenAll(tasks);

        var contexts = new Dictionary<LinkedNodePath, LinkContext>();
        var allUnitPaths = new Dictionary<UnitId, IImmutableList<LinkedNodePath>>();
        var unitContextPaths = new Dictionary<UnitId, HashSet<LinkedNodePath>>();

        foreach (var graph in roots)
        {
            // A graph whose link produced no root contributes nothing at all: no external-call
            // errors, contexts or paths.
            if (graph.Root != null)
            {
                var f = new ImpSelector(Drarelix.Viper.Language.C);
                f.Link(graph.Functions);

                // External-call errors are attached only when the failing function maps back to a
                // node that is still enabled; TryAdd keeps the first error recorded for a node.
                foreach (var (fn, error) in f.ExternalCalls.Errors)
                {
                    if (graph.CallToNodeMap.TryGetValue(fn, out var nodeRef) &&
                        nodeRef.Node.Info.IsEnabled)
                    {
                        nodeRef.Context.Errors.TryAdd(
                            nodeRef.Node,
                            error);
                    }
                }

                var mainUnitId = graph.Root.Unit.Id;
                // For a main unit whose Id is 12, "[12]/" is 5 characters, so the first 5
                // characters of each linked NodePath are cut off to give a path relative to the
                // root; this assumes every NodePath begins with that prefix.
                var mainUnitPrefixLength = $"[{mainUnitId.Id}]/".Length;

                foreach (var (unit, linkedUnits) in graph.Linked)
                {
                    // Paths stored for this unit by an earlier graph are copied into a mutable
                    // list, so this graph's paths are appended to them rather than replacing them.
                    var allNodePaths = allUnitPaths.TryGetValue(
                        unit.Id, out var paths)
                            ? paths.ToList()
                            : [];

                    foreach (var linkedUnit in linkedUnits)
                    {
                        var rootPath = new LinkedNodePath(
                            mainUnitId,
                            linkedUnit.NodePath[mainUnitPrefixLength..]);

                        // Keys are reduced to their Id values so the context holds plain
                        // identifiers instead of the linker's node objects.
                        var values = linkedUnit.Values.ToImmutableDictionary(
                            kvp => kvp.Key.Id,
                            kvp => kvp.Value);

                        var errors = EntityCollection<NodeId, Exception>.Empty
                            .AddRange(linkedUnit.Errors.Select(
                                kvp => (kvp.Key.Id, kvp.Value)));

                        var warnings = EntityCollection<NodeId, string>.Empty
                            .AddRange(linkedUnit.Warnings.Select(
                                n => (n.Key.Id, n.Value)));

                        var notes = EntityCollection<NodeId, string>.Empty
                            .AddRange(linkedUnit.Notes.Select(
                                kvp => (kvp.Key.Id, kvp.Value)));

                        var generatedUnitDict = linkedUnit.GeneratedUnits
                            .ToImmutableDictionary(
                                kvp => kvp.Key.Id,
                                kvp => kvp.Value);

                        var deviceInConns = linkedUnit.DeviceInputConnectors
                            .ToImmutableDictionary(
                                kvp => kvp.Key.Id,
                                kvp => kvp.Value
                                    .ToEntityCollection(
                                        x => x.Id));

                        var deviceOutConns = linkedUnit.DeviceOutputConnectors
                            .ToImmutableDictionary(
                                kvp => kvp.Key.Id,
                                kvp => kvp.Value
                                    .ToEntityCollection(
                                        x => x.Id));

                        var syncNodes = linkedUnit.NodesWithTimeDomainSynchronization.
                            ToImmutableList();

                        var context = new LinkContext(
                            rootPath, 
                            linkedUnit.Unit.Id,
                            graph.HasConnectedTrackNodes,
                            graph.HasDeprecatedProtocolCaptureNode,
                            values,
                            errors,
                            warnings,
                            notes,
                            generatedUnitDict,
                            deviceInConns,
                            deviceOutConns,
                            syncNodes,
                            graph.Labels.ToImmutableList());

                        // Dictionary.Add throws on a duplicate key, so no two linked units across
                        // all graphs may produce the same root-relative path.
                        contexts.Add(rootPath, context);

                        allNodePaths.Add(rootPath);

                        // Each generated unit is recorded at the path of the node that generated
                        // it (rootPath plus that node's id), and the linked unit itself at
                        // rootPath; these pairs later decide which context trees exist.
                        var generatedUnitsWithPaths = linkedUnit.GeneratedUnits
                            .Select(kvp => (kvp.Value.Id, rootPath.AddNodeId(kvp.Key.Id)))
                            .Append((linkedUnit.Unit.Id, rootPath));

                        foreach (var (unitId, atPath) in generatedUnitsWithPaths)
                        {
                            // The first path for a unit creates its set; later paths join the
                            // existing set, and a repeated path is absorbed by the HashSet.
                            if (!unitContextPaths.TryAdd(unitId, [atPath]))
                            {
                                unitContextPaths[unitId].Add(atPath);
                            }
                        }
                    }

                    // Written after the inner loop, so the entry holds every path collected for
                    // this unit so far.
                    allUnitPaths[unit.Id] = allNodePaths.ToImmutableArray();
                }

                {
                    var rootUnitId = graph.Root.Unit.Id;

                    // The root context's path has no node part; CreateContextTree stops climbing
                    // parents once it reaches a path like this.
                    var rootPath = new LinkedNodePath(rootUnitId, null);

                    var values = graph.Root.Values.ToImmutableDictionary(
                        kvp => kvp.Key.Id,
                        kvp => kvp.Value);

                    var errors = EntityCollection<NodeId, Exception>.Empty
                        .AddRange(graph.Root.Errors.Select(
                            kvp => (kvp.Key.Id, kvp.Value)));

                    var warnings = EntityCollection<NodeId, string>.Empty
                        .AddRange(graph.Root.Warnings.Select(
                            n => (n.Key.Id, n.Value)));

                    var notes = EntityCollection<NodeId, string>.Empty
                        .AddRange(graph.Root.Notes.Select(
                            kvp => (kvp.Key.Id, kvp.Value)));

                    var generatedUnitDict = graph.Root.GeneratedUnits
                        .ToImmutableDictionary(
                            kvp => kvp.Key.Id,
                            kvp => kvp.Value);

                    var deviceInConns = graph.Root.DeviceInputConnectors
                        .ToImmutableDictionary(
                            kvp => kvp.Key.Id,
                            kvp => kvp.Value
                                .ToEntityCollection(
                                    x => x.Id));

                    var deviceOutConns = graph.Root.DeviceOutputConnectors
                        .ToImmutableDictionary(
                            kvp => kvp.Key.Id,
                            kvp => kvp.Value
                                .ToEntityCollection(
                                    x => x.Id));

                    var syncNodes =
                        graph.Root.NodesWithTimeDomainSynchronization.
                            ToImmutableList();

                    // Built the same way as the linked-unit contexts above, but from graph.Root,
                    // so each graph adds exactly one context at its bare root path.
                    contexts.Add(rootPath, new LinkContext(
                        rootPath, 
                        rootUnitId,
                        graph.HasConnectedTrackNodes,
                        graph.HasDeprecatedProtocolCaptureNode,
                        values,
                        errors,
                        warnings,
                        notes,
                        generatedUnitDict,
                        deviceInConns,
                        deviceOutConns,
                        syncNodes,
                        graph.Labels.ToImmutableList()));

                    var generatedUnitsRoot = graph.Root.GeneratedUnits
                        .Select(kvp => (kvp.Value.Id, rootPath.AddNodeId(kvp.Key.Id)))
                        .Append((rootUnitId, rootPath));

                    foreach (var (unitId, atPath) in generatedUnitsRoot)
                    {
                        if (!unitContextPaths.TryAdd(unitId, [atPath]))
                        {
                            unitContextPaths[unitId].Add(atPath);
                        }
                    }

                    // A bare root path is recorded only when the unit has no paths yet, so paths
                    // collected from linked units are never replaced by it.
                    if (!allUnitPaths.ContainsKey(rootUnitId))
                    {
                        allUnitPaths.Add(rootUnitId, ImmutableArray.Create(rootPath));
                    }
                }
            }
        }

        // One tree is built for each unit that was linked or generated at some path, from all the
        // paths collected for that unit.
        var unitTrees = unitContextPaths.ToImmutableDictionary(
            kvp => kvp.Key,
            kvp => CreateContextTree(kvp.Key, kvp.Value, contexts, project)
        );

        var results = new LinkResults(
            project, 
            hardware,
            contexts.ToImmutableDictionary(), 
            allUnitPaths.ToImmutableDictionary(),
            unitTrees);

        return results;
    }

    /// <summary>
    /// Climbs from each path through its Parent chain and collects every distinct path on the way,
    /// then turns each collected path into a tree item. For example,
    /// "MyUnit[2]/_General[1]/_Noop[11]" adds itself, "MyUnit[2]/_General[1]" and "MyUnit[2]"; a
    /// later path that shares "MyUnit[2]" stops climbing there.
    /// </summary>
    private ContextTree CreateContextTree(UnitId unitId, IEnumerable<LinkedNodePath> allRootPaths,
        IDictionary<LinkedNodePath, LinkContext> allContexts,
        Project project)
    {
        // P.ex: "MyUnit[2]/_Main[0]/OnOff[27]" and "MyUnit[2]/_General[1]/_Noop[11]"
        var allNodePaths = new List<LinkedNodePath>();

        foreach (var path in allRootPaths)
        {
            LinkedNodePath? unitPath = path;
            // Stopping at a path already present is enough, because all of that path's ancestors
            // were added by the same walk that added it.
            while (unitPath is not null && !allNodePaths.Contains(unitPath.Value))
            {
                allNodePaths.Add(unitPath.Value);
                unitPath = unitPath.Value.Parent;
            }
        }

        var allPaths = allNodePaths
            .Select(itemPath => CreateContextTreeItem(itemPath, allNodePaths, allContexts, project))
            .ToImmutableDictionary(c => c.Path);

        return new ContextTree(unitId, allPaths);
    }

    /// <summary>
    /// Builds one tree node: its direct children among the collected paths, a unit name, an error
    /// flag and the name the user gave the node in its parent compound. Every path, and the parent
    /// of every path that has a node id, must have an entry in allContexts, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private ContextTreeItem CreateContextTreeItem(LinkedNodePath path,
        IEnumerable<LinkedNodePath> allNodePaths,
        IDictionary<LinkedNodePath, LinkContext> allContexts,
        Project project)
    {
        // P.ex: "MyUnit[2]/_Main[0]/OnOff[27]" -> "MyUnit[2]/_Main[0]"
        var children = allNodePaths
            .Where(p => p.Parent == path)
            .ToImmutableList();

        // Because the context is looked up here, every ancestor added by CreateContextTree must
        // also have a context.
        var context = allContexts[path];
        var unitId = context.UnitId;
        var unit = project.FindUnit(unitId);
        var rootPath = project.FindUnitPath(unitId);
        // Name fallback order: the unit's display name, then its file name without extension, then
        // "Generated" when the project has neither, such as for a unit that only exists because
        // linking generated it.
        var unitName = unit?.Info.DisplayName
                        ?? rootPath?.NameWithoutExtension
                        ?? "Generated";
        // This is true only when the context has a non-null error collection with at least one
        // entry.
        var unitErrors = context.Errors?.Count > 0;

        string? itemName = null;

        // Only paths that have both a parent and a node id get an item name; root paths keep null.
        if (path.Parent is { } parent && path.NodeId is { } nodeId)
        {
            // The name comes from the parent context's unit, and only when that unit is a compound
            // that still holds the node id; any other case yields null.
            itemName = project.FindUnit(allContexts[parent].UnitId)
                is Unit.Compound parentCompound
                && parentCompound.Nodes.Nodes.GetValueOrDefault(nodeId)
                            is { } cNode
                        ? cNode.Info.UserName
                        : null;
        }

        return new(path, children, unitErrors, unitName, itemName);
    }

    /// <summary>
    /// A compound is a candidate main unit only if it has no enabled parameter input or output
    /// node: those are the sub-units that other graphs call.
    /// </summary>
    private IEnumerable<Compound> GetRootCandidates(IEnumerable<Compound> unfiltered)
    {
        // Units with parameter nodes are linked only under the graphs that call them.
        foreach (var unit in unfiltered.ToArray())
        {
            // A compound with no nodes at all passes this test and becomes a candidate.
            if (!unit.Nodes.Any(n =>
                n.Info.IsEnabled
                && (n is Node.ParameterInput || n is Node.ParameterOutput)))
            {
                yield return unit;
            }
        }
    }
}
