/*
 * Makes the input layer's output by constructing an ArrayBufferView over the given input buffer
 * with the requested shape, returned through the out parameter.
 */
using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.BaseUnits.Copy;

namespace Drarelix.Natrix.Middleware.Layers.Input;

public static class Factory
{
    public static void Build(IFunctionScope scope, IArrayBuffer input, Shape shape, out IArrayBuffer output)
    {
        output = new Drarelix.Natrix.Object.Expressions.ArrayBufferView(input, shape);
        return;
    }
}
