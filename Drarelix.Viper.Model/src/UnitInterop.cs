using System.Collections.Immutable;
using Drarelix.Viper.Fragments;

namespace Drarelix.Viper.Model;

/// <summary>
///     This describes a unit that exist in a model graph.
/// </summary>
/// <param name="Node">The source node (serialisable view).</param>
/// <param name="Unit">The deserialised unit.</param>
/// <param name="UnitParameterValues">Parameters for the unit in question. (arguments per fragment id)</param>
/// <param name="IpcEndpointConfigs">The ipc endpoint infos (if any) for the unit in question.</param>
public sealed record UnitInterop(
    Node Node,
    Unit.Function Unit,
    IImmutableDictionary<string, object> UnitParameterValues,
    IImmutableList<IpcEndpointConfig> IpcEndpointConfigs
);
