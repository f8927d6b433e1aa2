/*
 * One context tree node, which refers to its children by path instead of holding them, plus an
 * error flag and names.
 */
using System.Collections.Immutable;
using GalnoZo.Embryo.Entities;

namespace Drarelix.Viper.Model;

public record ContextTreeItem(
    LinkedNodePath Path,
    IImmutableList<LinkedNodePath> ChildItemPaths,
    bool HasErrors,
    string UnitName,
    string NodeName
);
