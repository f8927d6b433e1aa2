using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;

namespace Drarelix.Natrix.Middleware.Math.Div;

/// <summary>
/// Provides bindings to call the Div unit via asynchronous (IAsync) interface.
/// </summary>
public static class CSharpBinding
{
    /// <summary>
    /// Divides the 2 arrays element wise. (a / b)
    /// </summary>
    /// <param name="scope">The Function scope.</param>
    /// <param name="a">The multi-dimensional buffer.</param>
    /// <param name="b">The multi-dimensional buffer.</param>
    /// <param name="output">The multi-dimensional buffer.</param>
    /// <param name="addMeta">Indicates whether meta info (source, line number, expression text) should be added to new nodes. Use {addMeta: true} only for describing custom (not from prebuild) functions.</param>
    /// <returns>IArrayBuffer.</returns>
    public static IArrayBuffer Div(this IFunctionScope scope, IArrayBuffer a, IArrayBuffer b, IArrayBuffer output = default(IArrayBuffer), bool addMeta = false)
    {
        // Element-wise a / b through the Core.Math.Div unit; a default output is passed on
        // unchanged to the unit.
        return scope.CallFunctionUnit(addMeta, "Core.Math.Div",
        ("a", a),
        ("b", b),
        ("output", output));
    }

    /// <summary>
    /// Factory overload: builds in the output scope and always records meta info for the new node.
    /// </summary>
    public static IArrayBuffer Div(this IFactoryScope factory, IArrayBuffer a, IArrayBuffer b, IArrayBuffer? output = default(IArrayBuffer))
    {
        // The named addMeta argument selects the IFunctionScope overload; without it this call
        // would resolve to itself.
        return factory.OutputScope.Div(a, b, output, addMeta: true);
    }
}
