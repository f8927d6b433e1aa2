#nullable enable

namespace Drarelix.Natrix.Model;

/// <summary>
/// Represents a stacked unit.
/// </summary>
public class StackedUnit
{
    public string UnitName { get; }

    /// <summary>
    /// The keys are parameter names in the unit and the values are unevaluated expression strings.
    /// </summary>
    public Dictionary</* parameter name in unit */ string, /* expression */ string> ArgumentExpressions { get; }

    public StackedUnit(string unit)
    {
        UnitName = unit;
        ArgumentExpressions = new Dictionary<string,string>();
    }
}
