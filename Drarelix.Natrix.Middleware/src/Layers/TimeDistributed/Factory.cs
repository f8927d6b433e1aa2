/*
 * Wraps a layer's unit function in a per-step cell function and has Seq run it over the input,
 * returning the buffer Seq creates. The cell shares the outer scope's resources and id factory.
 */
using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.BaseUnits.Copy;
using Drarelix.Natrix.Hdf5;

namespace Drarelix.Natrix.Middleware.Layers.TimeDistributed;

public static class Factory
{
    public static void Build(IFunctionScope scope, IExpressionParser parser, IArrayBuffer input, TensorFlowLayer layer, out IArrayBuffer output)
    {
        // The step shape is the input shape minus its last entry, so {10, 4, 6} gives {10, 4}; a
        // single-entry shape is kept whole.
        var cell_shape = new Shape(input.Shape);
        if (cell_shape.Count > 1)
            cell_shape.RemoveLast();
        var cell_scope = new DynamicFunction("td_cell", new Variables(), scope.Resources, scope.IdFactory);
        var cell_input = cell_scope.DeclareBuffer(cell_shape, input.Type);
        var cell_input_par = cell_scope.DeclareInputParameter("data_in", cell_input); // parameters must be added in build order
        cell_scope.Variables["data"] = cell_input;

        var cell_output = cell_scope.CallFunction(layer.Unit.Function, layer.Unit.Parameters, layer.Unit.Contracts, layer.Arguments);
        cell_output.Shape.Trim();

        var cell_output_par = cell_scope.DeclareOutputParameter("data_out", cell_output);

        // When the wrapped function adds no nodes to the body, a Copy is emitted so the cell still
        // writes its output parameter.
        if (cell_scope.Body.Count == 0)
            CSharpBinding.Copy(cell_scope, cell_input, cell_output);

        output = scope.Seq(cell_scope, false, false, cell_input_par, cell_output_par, input, null, true);
    }
}
