using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Model;

/// <summary>
/// A library unit that relays to a primitive function.
/// </summary>
public class FunctionUnit : LibraryUnit
{
    public Function Function { get; set; }

    public FunctionUnit(string name) : base(name)
    {
    }
}
