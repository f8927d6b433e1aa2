/*
 * Applies a wrapped function unit to slices of the input by building a per-slice function and
 * passing it to scope.Seq. Build derives the slice shape, calls the unit with the layer's
 * arguments plus that slice, declares the trimmed result as the function's output, and uses the
 * tensor Seq returns as the layer output.
 */
using Brirotra;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Parser;
using Drarelix.Viper.Utils;

using System.Linq;

using Lib = System.ValueTuple<Drarelix.Viper.Api.IUnitResolver, string>;

namespace Drarelix.Units.TensorFlow.Layers.TimeDistributed
{
    public static class TimeDistributed
    {
        public static void Build(IFunctionScope scope, IUnitResolver lib, IExpressionParser parser, ITensor input, UnitLayer layer, out ITensor output)
        {
            // Strip away the first dimension from input, use rest as input to the
            // sub-layer.
            var move_shape = new Shape(input.Shape);
            // The last dimension is dropped only when the rank is above one: [10, 4] becomes [10],
            // while [10] stays [10].
            if (move_shape.Count > 1)
                move_shape.RemoveLast();

            // Crate a scope for the sub-layer.
            var loop_function = new StatementListFunction("td_cell");
            var loop_input_tensor = new Tensor(move_shape, input.Type, MemorySegment.Buffer);
            var loop_func_input = loop_function.DeclareInputParameter("input", loop_input_tensor, null);

            // Wrap the sub-layer output as a function.
            var args = layer.Arguments.ToDictionary(k => k.Key, v => v.Value);
            // The entry named after the declared input parameter is overwritten with the slice
            // tensor, replacing any argument of that name.
            args[loop_func_input.Name] = loop_input_tensor;

            ITensor splitted_move_output;
            if (layer.Unit is Drarelix.Viper.Model.Unit.Function op)
            {
                splitted_move_output = loop_function.CallFunctionUnit(lib, op, args);
            }
            else
            {
                throw new System.NotImplementedException("Only Function units are supported at the moment");
            }

            // Trim to remove unit dimensions from the output.
            splitted_move_output.Shape.Trim();

            var loop_func_output = loop_function.DeclareOutputParameter("data_out", splitted_move_output, null);

            // Unlike GRU and LSTM, null is passed where those layers pass their output tensor, and
            // the tensor that Seq returns becomes the output.
            output = scope.Seq(loop_function, false, false, loop_func_input, loop_func_output, input, null, true);

        }
    }
}
