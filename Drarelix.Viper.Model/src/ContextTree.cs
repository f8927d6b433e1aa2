/*
 * Holds a unit's context tree as an immutable map from node paths to their items.
 */
using System.Collections.Immutable;
using GalnoZo.Embryo.Entities;

namespace Drarelix.Viper.Model;

public record ContextTree(UnitId Id, IImmutableDictionary<LinkedNodePath, ContextTreeItem> Items);
