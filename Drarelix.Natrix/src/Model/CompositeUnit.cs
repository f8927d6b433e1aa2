using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Model;

/// <summary>
/// A library unit based on a composite of library units and statements.
/// </summary>
public class CompositeUnit : LibraryUnit
{
    /// <summary>
    /// Units stacked inside this one, in list order.
    /// </summary>
    public List<StackedUnit> Stacked { get; }

    public CompositeUnit(string name):base(name)
    {
        Stacked = new List<StackedUnit>();
    }
}
