/*
 * Holds an immutable set of connections keyed by id, plus two per-node indexes, one over source
 * ends and one over target ends, so lookups by node avoid scanning every connection. Every change
 * (AddNew, RemoveConnection, RemoveConnections) returns a new collection from a record `with` copy
 * that updates the id list, the dictionary, the id counter and both indexes together; the receiver
 * is left unchanged. Node queries read id sets from an index and resolve them through the
 * dictionary. Each index also counts connections per connector, so it knows when a parameter stops
 * being connected.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Model;

public record ConnectionCollection : IEnumerable<Connection>
{
    public static readonly ConnectionCollection Empty = new ConnectionCollection(ImmutableArray<Connection>.Empty);

    /// <summary>
    /// Builds all derived state from one snapshot; duplicate connection ids in the input make
    /// ToImmutableDictionary throw an ArgumentException.
    /// </summary>
    public ConnectionCollection(IReadOnlyCollection<Connection> connections)
    {
        Ids = ImmutableArray.ToImmutableArray(connections.Select(c => c.Id));

        Connections = connections.ToImmutableDictionary(c => c.Id, c => c);

        // The next id is one past the highest existing id, not the count: ids 0, 3 and 7 give 8,
        // and an empty input gives 0.
        IdGenerator = connections.Any() ? connections.Select(c => c.Id.Id + 1).Max() : 0;

        NodeSourceConnectionIds = new NodeConnectionIdCache(connections, c => c.SourceNodeId, c => c.SourceParameterId);

        NodeTargetConnectionIds = new NodeConnectionIdCache(connections, c => c.TargetNodeId, c => c.TargetParameterId);
    }

    /// <summary>
    /// Keeps ids in the order they were supplied and added, whereas enumeration goes through the
    /// dictionary's values.
    /// </summary>
    public IImmutableList<ConnectionId> Ids { get; private init; }
    public IImmutableDictionary<ConnectionId, Connection> Connections { get; private init; }

    /// <summary>
    /// Only grows across a chain of AddNew and RemoveConnection calls, so an id removed from this
    /// instance is not handed out again by the collections derived from it.
    /// </summary>
    private int IdGenerator { get; init; }

    private NodeConnectionIdCache NodeSourceConnectionIds { get; init; }

    private NodeConnectionIdCache NodeTargetConnectionIds { get; init; }

    public int Count => Connections.Count;

    /// <summary>
    /// The factory receives the freshly reserved id and must build a connection carrying exactly
    /// that id; any other id throws InvalidOperationException before anything is stored.
    /// </summary>
    public ConnectionCollection AddNew(
        Func<ConnectionId, Connection> createConnection,
        out Connection connection)
    {
        var id = new ConnectionId(IdGenerator);
        connection = createConnection(id);

        if (connection.Id != id)
            throw new InvalidOperationException();

        // All five members change together so both indexes stay in step with the dictionary; the
        // current instance is not modified.
        return this with
        {
            Ids = Ids.Add(id),
            Connections = Connections.Add(id, connection),
            IdGenerator = IdGenerator + 1,
            NodeSourceConnectionIds = NodeSourceConnectionIds.Add(
                connection.Id,
                connection.SourceNodeId,
                connection.SourceParameterId),
            NodeTargetConnectionIds = NodeTargetConnectionIds.Add(
                connection.Id,
                connection.TargetNodeId,
                connection.TargetParameterId)
        };
    }

    public bool ContainsId(ConnectionId id) => Connections.ContainsKey(id);

    public Connection? FindConnection(ConnectionId id) => Connections.GetValueOrDefault(id);

    /// <summary>
    /// Lazily yields the connections whose source end is on the node, resolving each indexed id
    /// through the dictionary and skipping any id it cannot find; order follows the hash set, not
    /// insertion, and an unknown node yields nothing.
    /// </summary>
    public IEnumerable<Connection> GetConnectionsBySource(NodeId sourceNodeId)
    {
        foreach (var connectionId in NodeSourceConnectionIds.GetConnectionIds(sourceNodeId))
        {
            if (Connections.TryGetValue(connectionId, out var connection))
            {
                yield return connection;
            }
        }
    }

    /// <summary>
    /// Same as the source lookup, but reads the target-end index.
    /// </summary>
    public IEnumerable<Connection> GetConnectionsByTarget(NodeId targetNodeId)
    {
        foreach (var connectionId in NodeTargetConnectionIds.GetConnectionIds(targetNodeId))
        {
            if (Connections.TryGetValue(connectionId, out var connection))
            {
                yield return connection;
            }
        }
    }

    /// <summary>
    /// Returns each distinct parameter of the node that has at least one connection starting at it,
    /// or an empty list for an unknown node.
    /// </summary>
    public IImmutableList<ParameterId> GetConnectedParameterIdsBySource(NodeId sourceNodeId)
        => NodeSourceConnectionIds.GetConnectedParameterIds(sourceNodeId);

    public IImmutableList<ParameterId> GetConnectedParameterIdsByTarget(NodeId targetNodeId)
        => NodeTargetConnectionIds.GetConnectedParameterIds(targetNodeId);

    public bool TryGetConnection(ConnectionId id, [MaybeNullWhen(false)] out Connection connection) =>
        Connections.TryGetValue(id, out connection);

    public ConnectionCollection RemoveConnection(ConnectionId id)
    {
        // An unknown id returns the same instance, so a second removal of the same id has no
        // further effect.
        if (!Connections.TryGetValue(id, out var connection))
            return this;

        // IdGenerator is not touched here, so the next AddNew still uses a fresh id.
        return this with
        {
            Ids = Ids.Remove(id),
            Connections = Connections.Remove(id),
            NodeSourceConnectionIds = NodeSourceConnectionIds.Remove(
                connection.Id,
                connection.SourceNodeId,
                connection.SourceParameterId),
            NodeTargetConnectionIds = NodeTargetConnectionIds.Remove(
                connection.Id,
                connection.TargetNodeId,
                connection.TargetParameterId)
        };
    }

    /// <summary>
    /// Applies the removals one after another; absent ids are skipped by RemoveConnection, and a
    /// repeated id removes its connection only once.
    /// </summary>
    public ConnectionCollection RemoveConnections(IEnumerable<ConnectionId> ids)
        => ids.Aggregate(this, (connections, id) => connections.RemoveConnection(id));

    public override string ToString() => $"Count: { Connections.Count }";

    /// <summary>
    /// Enumerates dictionary values, whose order need not match Ids.
    /// </summary>
    public IEnumerator<Connection> GetEnumerator() => Connections.Values.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Indexes one end of each connection, the end chosen by the two selector functions, in three
    /// maps kept in sync: node to connection ids, node to distinct connected parameters, and
    /// connector to connection count. The count lets Remove drop a parameter from a node's list
    /// only when its last connection goes.
    /// </summary>
    private record NodeConnectionIdCache
    {
        public NodeConnectionIdCache(
            IReadOnlyCollection<Connection> connections,
            Func<Connection, NodeId> getNodeId,
            Func<Connection, ParameterId> getParameterId)
        {
            ConnectionIdsByNodeId = connections.GroupBy(getNodeId).ToImmutableDictionary(
                g => g.Key,
                g => g.Select(c => c.Id).ToImmutableHashSet() as IImmutableSet<ConnectionId>);

            // Distinct keeps the first-seen order of parameters within each node's group.
            ConnectedParameterIdsByNodeId = connections.GroupBy(getNodeId).ToImmutableDictionary(
                g => g.Key,
                g => g.Select(getParameterId).Distinct().ToImmutableArray() as IImmutableList<ParameterId>);

            // Example: two connections at node N parameter P and one at N parameter Q give counts
            // (N,P)=2 and (N,Q)=1.
            ConnectionCountsByConnectorId = connections
                .GroupBy(c => new ConnectorId(getNodeId(c), getParameterId(c)))
                .ToImmutableDictionary(g => g.Key, c => c.Count());
        }

        private IImmutableDictionary<NodeId, IImmutableSet<ConnectionId>> ConnectionIdsByNodeId { get; init; }

        private IImmutableDictionary<NodeId, IImmutableList<ParameterId>> ConnectedParameterIdsByNodeId { get; init; }

        private IImmutableDictionary<ConnectorId, int> ConnectionCountsByConnectorId { get; init; }

        /// <summary>
        /// Unknown nodes yield an empty set instead of throwing.
        /// </summary>
        public IImmutableSet<ConnectionId> GetConnectionIds(NodeId nodeId) =>
            ConnectionIdsByNodeId.GetValueOrDefault(nodeId, ImmutableHashSet<ConnectionId>.Empty);

        public IImmutableList<ParameterId> GetConnectedParameterIds(NodeId nodeId) =>
            ConnectedParameterIdsByNodeId.GetValueOrDefault(nodeId, ImmutableArray<ParameterId>.Empty);

        /// <summary>
        /// Drops every entry for the node from all three maps at once, including each of its
        /// connector counts.
        /// </summary>
        public NodeConnectionIdCache RemoveAll(NodeId nodeId)
        {
            return this with
            {
                ConnectionIdsByNodeId = ConnectionIdsByNodeId.Remove(nodeId),
                ConnectedParameterIdsByNodeId = ConnectedParameterIdsByNodeId.Remove(nodeId),
                ConnectionCountsByConnectorId = ConnectionCountsByConnectorId.RemoveRange(
                    ConnectionCountsByConnectorId.Keys.Where(k => k.NodeId == nodeId))
            };
        }

        public NodeConnectionIdCache Add(
            ConnectionId connectionId,
            NodeId nodeId,
            ParameterId parameterId)
        {
            // A node without entries starts from an empty set and an empty list, so SetItem below
            // creates its entries.
            if (!ConnectionIdsByNodeId.TryGetValue(nodeId, out var connectionIds))
            {
                connectionIds = ImmutableHashSet<ConnectionId>.Empty;
            }

            if (!ConnectedParameterIdsByNodeId.TryGetValue(nodeId, out var parameterIds))
            {
                parameterIds = ImmutableArray<ParameterId>.Empty;
            }

            var connectorId = new ConnectorId(nodeId, parameterId);
            var connectionCount = ConnectionCountsByConnectorId.GetValueOrDefault(connectorId, 0);

            // The parameter is appended only if absent, keeping the list distinct, while the
            // connector count always rises by one.
            return this with
            {
                ConnectionIdsByNodeId = ConnectionIdsByNodeId.SetItem(nodeId, connectionIds.Add(connectionId)),
                ConnectedParameterIdsByNodeId = ConnectedParameterIdsByNodeId.SetItem(
                    nodeId,
                    parameterIds.Contains(parameterId) ? parameterIds : parameterIds.Add(parameterId)),
                ConnectionCountsByConnectorId = ConnectionCountsByConnectorId.SetItem(
                    connectorId,
                    connectionCount + 1)
            };
        }

        public NodeConnectionIdCache Remove(
            ConnectionId connectionId,
            NodeId nodeId,
            ParameterId parameterId)
        {
            var result = this;

            // A node whose id set becomes empty is dropped from the map rather than kept with an
            // empty set, matching what the constructor would build.
            if (ConnectionIdsByNodeId.TryGetValue(nodeId, out var connectionIds))
            {
                connectionIds = connectionIds.Remove(connectionId);

                if (connectionIds.Count == 0)
                {
                    result = result with
                    {
                        ConnectionIdsByNodeId = ConnectionIdsByNodeId.Remove(nodeId)
                    };
                }
                else
                {
                    result = result with
                    {
                        ConnectionIdsByNodeId = ConnectionIdsByNodeId.SetItem(nodeId, connectionIds)
                    };
                }
            }

            if (ConnectedParameterIdsByNodeId.TryGetValue(nodeId, out var parameterIds))
            {
                var connectorId = new ConnectorId(nodeId, parameterId);
                // A connector with no recorded count is treated as having one, so the decrement
                // reaches zero and the parameter is removed from the list.
                var connectionCount = ConnectionCountsByConnectorId.GetValueOrDefault(connectorId, 1);

                connectionCount -= 1;

                // Continuing the example, removing one (N,P) connection leaves count 1 and P stays
                // listed; removing the second brings it to 0, removes P and its count entry, and
                // also drops N's list entry if Q was already gone.
                if (connectionCount == 0)
                {
                    parameterIds = parameterIds.Remove(parameterId);

                    if (parameterIds.Count == 0)
                    {
                        result = result with
                        {
                            ConnectedParameterIdsByNodeId = ConnectedParameterIdsByNodeId.Remove(nodeId)
                        };
                    }
                    else
                    {
                        result = result with
                        {
                            ConnectedParameterIdsByNodeId = ConnectedParameterIdsByNodeId.SetItem(nodeId, parameterIds)
                        };
                    }

                    result = result with
                    {
                        ConnectionCountsByConnectorId = ConnectionCountsByConnectorId.Remove(connectorId)
                    };
                }
                else
                {
                    result = result with
                    {
                        ConnectionCountsByConnectorId = ConnectionCountsByConnectorId.SetItem(
                            connectorId,
                            connectionCount)
                    };
                }
            }

            // result accumulates the successive `with` copies, so both the id-set update and the
            // parameter and count updates reach the returned cache.
            return result;
        }
    }
}
