/*
 * Exposes Core.Signal.PowToDb as extension methods. mref is sent under the argument name ref,
 * alongside amin, topdb, input and output, and the IFactoryScope form forwards through OutputScope
 * with addMeta true.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;

#nullable enable

namespace Drarelix.Natrix.Middleware.Signal.PowToDb;

public static class CSharpBinding
{
    /// <summary>
    /// mref, amin and topdb have no defaults, so every call must supply all three before the
    /// optional buffers.
    /// </summary>
    public static IArrayBuffer PowerToDb(this IFunctionScope scope, double mref, double amin, double topdb, IArrayBuffer? input = null, IArrayBuffer? output = null, bool addMeta = false)
        => scope.CallFunctionUnit(
            addMeta,
            "Core.Signal.PowToDb",
            ("input", input),
            ("ref", mref),
            ("amin", amin),
            ("topdb", topdb),
            ("output", output)
        );

    public static IArrayBuffer PowerToDb(this IFactoryScope factory, double mref, double amin, double topdb, IArrayBuffer? input = null, IArrayBuffer? output = null)
        => factory.OutputScope.PowerToDb(mref, amin, topdb, input, output, addMeta: true);
}
