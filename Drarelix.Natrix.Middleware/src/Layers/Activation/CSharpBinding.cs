/*
 * Three extension overloads expose an activation layer, and each one ends in a call to the
 * "Core.Layers.Activation" function unit with named input, activation and output arguments. The
 * factory overload forwards through its output scope to the scope overload.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.Middleware.Layers.Activation;

public static class CSharpBinding
{
    public static IArrayBuffer Activation(this IFunctionScope scope, string activation, IArrayBuffer input = null, bool addMeta = false)
    {
        // Output is passed as null, so the function unit receives no target buffer from this
        // overload.
        return scope.CallFunctionUnit(addMeta, "Core.Layers.Activation", ("input", input), ("activation", activation), ("output", null));
    }

    public static IArrayBuffer Activation(this IFunctionScope scope, string activation, IArrayBuffer input, IArrayBuffer output)
    {
        return scope.CallFunctionUnit(false, "Core.Layers.Activation", ("input", input), ("activation", activation), ("output", output));
    }

    public static IArrayBuffer Activation(
        this IFactoryScope factory,
        string activation,
        IArrayBuffer input = null
    )
    {
        // The cast throws if OutputScope is not an IFunctionScope, and this path always requests
        // metadata.
        return Activation((IFunctionScope)factory.OutputScope, activation, input, true);
    }
}
