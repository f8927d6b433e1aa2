using System.Collections.Immutable;
using static Drarelix.Viper.Model.HyperText;

namespace Drarelix.Viper.Model;

/// <summary>
///     Representing the information about a single unit.
/// </summary>
/// <param name="DisplayName">Name to display in the graphical editor.</param>
/// <param name="DisplayPath">Path to place the unit in the tool box.</param>
/// <param name="Documentation">Documentation for the unit.</param>
/// <param name="KerasName">Used when exporting unit into Keras Python code.</param>
/// <param name="Style">Visual style of this unit and its representation in a model graph.</param>
/// <param name="Contracts">
///     A model is only valid when all nodes properly support their contracts and the are all fulfilled
///     (exactly once).
/// </param>
/// <param name="Tags">Arbitrary tags for categorizing this unit.</param>
/// <param name="UiEvents">Events used by the user interface for this unit.</param>
/// <param name="VirtualFactory">
///     When this unit is virtual or derived from somewhere else, this defines where the target is or
///     can be created.
/// </param>
/// <param name="DynamicIncludeExpressions">The expressions that should be evaluated when generating code.</param>
public record UnitInfo(
    string DisplayName,
    string DisplayPath,
    Container Documentation,
    string KerasName,
    NodeStyle Style,
    IImmutableList<Contract> Contracts,
    IImmutableList<UnitTag> Tags,
    UiEvents UiEvents,
    WeakMethod VirtualFactory,
    IImmutableList<string> DynamicIncludeExpressions
)
{
    /// <summary>
    ///     Default value of <see cref="UnitInfo" />.
    /// </summary>
    public static readonly UnitInfo Empty = new(
        null, null, null, null, new NodeStyle(UnitNodeStyleAttributes.None), ImmutableArray<Contract>.Empty,
        ImmutableArray<UnitTag>.Empty, null, null, ImmutableArray<string>.Empty
    );
}
