/*
 * Maps each unit id to node ids, each with the set of UI commands for that node.
 */
using System.Collections.Immutable;
using Drarelix.Viper.Model;
namespace Drarelix.Viper.Services.Api;

public sealed record UpdateUiResult(IImmutableDictionary<UnitId, IImmutableDictionary<NodeId, IImmutableSet<UiCommand>>> ExecutableNodeUiCommands);
