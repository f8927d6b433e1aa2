/*
 * Builds an LSTM layer as a cell function that Seq runs over the input sequence. Build makes the
 * cell scope, which shares the outer scope's resources and id factory, and CreateLstmCell fills it
 * with one time step that reads and overwrites two static arrays holding the previous hidden and
 * cell state.
 */
using System;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Middleware.Math.Mul;
using Drarelix.Natrix.Middleware.Math.Add;
using Drarelix.Natrix.Middleware.Math.DotT;
using Drarelix.Natrix.Middleware.Layers.Activation;
using Drarelix.Natrix.BaseUnits.Copy;
using Drarelix.Natrix.BaseUnits.Clear;
using Drarelix.Natrix.Model;

namespace Drarelix.Natrix.Middleware.Layers.Lstm;

public static class Factory
{
    public static void Build(IFunctionScope scope, IArrayBuffer input, int units, bool returnSequences, bool returnState, bool stateful, bool goBackwards, Array kernel, Array recurrentKernel, Array bias, string activation, string recurrentActivation, IArrayBuffer output)
    {
        // Requesting the final states fails at build time, before anything is added to the scope.
        if (returnState)
            throw new NotImplementedException("LSTM parameter return_state=true is not yet supported.");

        var cell_scope = new DynamicFunction("lstm_cell", new Variables(), scope.Resources, scope.IdFactory);
        var cell_input = cell_scope.DeclareBuffer(new Shape(input.Shape[0]), input.Type);
        var cell_input_par = cell_scope.DeclareInputParameter($"_{cell_input.Name}", cell_input); // parameters must be added in build order

        var cell_output = cell_scope.CreateLstmCell(cell_input, units, kernel, recurrentKernel, bias, activation, recurrentActivation);
        var cell_output_par = cell_scope.DeclareOutputParameter($"_{cell_output.Name}", cell_output);

        // The Clear is emitted into the outer scope ahead of Seq, so each run resets h and c; with
        // stateful set, the state carries over between runs.
        if (!stateful) // we must clear shared memory arrays between individual sequences
            scope.Clear(cell_scope.StaticArrays);

        scope.Seq(cell_scope, returnSequences, goBackwards, cell_input_par, cell_output_par,
                input, output, false);
    }

    /// <summary>
    /// Emits one step: four gates, each an activation of the matching weight part times input plus
    /// recurrent part times h_tm1 plus bias, then c = forget·c_tm1 + input·candidate and h =
    /// output·activation(c).
    /// </summary>
    static IArrayBuffer CreateLstmCell(this IFunctionScope cell, IArrayBuffer input, int n1, Array kernel, Array recurrentKernel, Array bias, string activation, string recurrent, IArrayBuffer output = null)
    {
            var type = input.Type;
            // n0 is the flattened input size and n1 the unit count; 5 features and 3 units give
            // kernel parts {3, 5}, recurrent parts {3, 3}, and bias and state {1, 3}.
            var n0 = input.Shape.Flat;
            var f_shape = new Shape { n1, n0 };
            var g_shape = new Shape { n1, n1 };
            var v_shape = new Shape { 1, n1 };
            var h_shape = new Shape { 1, n1 };

            var ids = cell.IdFactory;

            // Both weight arrays must be rank 2 and a given bias rank 1, or an ArgumentException
            // is thrown.
            if (recurrentKernel.Rank != kernel.Rank)
                throw new ArgumentException();

            if (kernel.Rank != 2)
                throw new ArgumentException();

            if (bias != null && bias.Rank != kernel.Rank - 1)
                throw new ArgumentException();

            // Four parts on axis 0, used in order as input gate, forget gate, candidate and output
            // gate.
            var Wk = kernel!.Split(0, 4);
            var Ug = recurrentKernel!.Split(0, 4);
            // The bias gains an outer dimension so it splits like the kernels; it stays null
            // without a bias, and each use of it is guarded.
            var _b = bias?.AddOuterDim()!.Split(0, 4);

            // Build passes no output, so a fresh {1, n1} buffer is declared.
            if (output == null)
                output = cell.DeclareBuffer(h_shape, input.Type);

            var h_tm1 = cell.DeclareStatic(h_shape, type);
            var c_tm1 = cell.DeclareStatic(h_shape, type);

            // Transposed weight parts become read-only buffers, each taking the next id from the
            // id factory shared with the outer scope.
            var f = Wk[0].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), f_shape, type);
            var g = Ug[0].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), g_shape, type);
            var recurrentDot = cell.Add(cell.DotT(f, input), cell.DotT(g, h_tm1));
            if (bias != null)
            {
                var b = _b[0].ToReadonlyBuffer(ids.NextId(), v_shape, type);
                recurrentDot = cell.Add(recurrentDot, b);
            }
            recurrentDot = cell.Activation(recurrent, recurrentDot);

            var f_0 = Wk[1].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), f_shape, type);
            var g_0 = Ug[1].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), g_shape, type);
            var recurrentDot_0 = cell.Add(cell.DotT(f_0, input), cell.DotT(g_0, h_tm1));
            if (bias != null)
            {
                var b = _b[1].ToReadonlyBuffer(ids.NextId(), v_shape, type);
                recurrentDot_0 = cell.Add(recurrentDot_0, b);
            }
            recurrentDot_0 = cell.Activation(recurrent, recurrentDot_0);

            var f_1 = Wk[2].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), f_shape, type);
            var g_1 = Ug[2].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), g_shape, type);
            var context = cell.Add(cell.DotT(f_1, input), cell.DotT(g_1, h_tm1));
            if (bias != null)
            {
                var b = _b[2].ToReadonlyBuffer(ids.NextId(), v_shape, type);
                context = cell.Add(context, b);
            }
            context = cell.Activation(activation, context);

            var f_2 = Wk[3].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), f_shape, type);
            var g_2 = Ug[3].Transpose(0, 1).ToReadonlyBuffer(ids.NextId(), g_shape, type);
            var recurrentDot_1 = cell.Add(cell.DotT(f_2, input), cell.DotT(g_2, h_tm1));
            if (bias != null)
            {
                var b = _b[3].ToReadonlyBuffer(ids.NextId(), v_shape, type);
                recurrentDot_1 = cell.Add(recurrentDot_1, b);
            }
            recurrentDot_1 = cell.Activation(recurrent, recurrentDot_1);

            // Writing into c_tm1 makes this the previous state of the next step; the Mul that
            // reads c_tm1 is emitted first, so it sees the old value.
            var c = cell.Add(cell.Mul(recurrentDot_0, c_tm1), cell.Mul(recurrentDot, context), c_tm1);
            // h is likewise stored in h_tm1, then copied to output so the declared output buffer
            // also holds it.
            var h = cell.Mul(recurrentDot_1, cell.Activation(activation, c), h_tm1);

            cell.Copy(h, output);

            return output;
        }
}
