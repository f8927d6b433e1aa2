/*
 * Builds a GRU layer as a cell function that Seq runs over the input. Build declares a separate
 * dynamic function with one input and one output parameter and fills it through CreateGruCell with
 * the gate expressions and a static hidden state. It then hands the cell, both parameters and the
 * outer buffers to Seq. SplitBias turns each gate's two-row bias into separate input and recurrent
 * rows. Only reset_after true and return_state false are handled, and other settings throw.
 */
using System;
using System.Numerics;

using Drarelix.Natrix.Middleware.Math;
using Drarelix.Natrix.Middleware.Math.Add;
using Drarelix.Natrix.Middleware.Math.DotT;
using Drarelix.Natrix.Middleware.Math.Mul;
using Drarelix.Natrix.Middleware.Math.SubIR;
using Drarelix.Natrix.Middleware.Layers.Activation;

using Drarelix.Natrix.BaseUnits.Clear;
using Drarelix.Natrix.BaseUnits.Copy;

using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Middleware.Layers.Gru
{
    public static class Factory
    {
        public static void Build(IFunctionScope scope, IArrayBuffer input, int units, bool resetAfter, bool goBackwards, bool returnState, bool returnSequences, bool stateful, System.Array kernel, System.Array recurrentKernel, System.Array bias, string activation, string recurrentActivation, IArrayBuffer output)
        {
            var cell = new DynamicFunction("gru_cell", new Variables(), scope.Resources, scope.IdFactory);
            var cellInput = cell.DeclareBuffer(new Shape { input.Shape[0] }, input.Type);
            var cellInputParameter = cell.DeclareInputParameter("cell_input", cellInput);
            var cellOutput = cell.CreateGruCell(cellInput, units, kernel, recurrentKernel, bias, activation, recurrentActivation);
            var cellOutputParameter = cell.DeclareOutputParameter("cell_output", cellOutput);

            if (resetAfter == false)
                throw new NotImplementedException("GRU Layer: reset_after = false not implemented.");
            if (returnState == true)
                throw new NotImplementedException("GRU Layer: return_state = true not implemented.");

            // Unless stateful, the cell's static arrays, which include the hidden state, are
            // cleared in the outer scope before Seq runs. A stateful layer leaves them as they
            // are.
            if (stateful == false)
                scope.Clear(cell.StaticArrays);

            output.Shape.Trim();

            scope.Seq(cell, returnSequences, goBackwards, cellInputParameter, cellOutputParameter, input, output);
        }

        /// <summary>
        /// With x the input and h the static state, this computes z = recurrent(Wz·x + bzi + Uz·h +
        /// bzr) and r = recurrent(Wr·x + bri + Ur·h + brr). It then computes hh = activation(Wh·x +
        /// bhi + r ⊙ (Uh·h + bhr)) and the new h = (1 − z) ⊙ hh + z ⊙ h, which is copied to output.
        /// The reset gate is applied after the recurrent product, the form Build requires.
        /// </summary>
        static IArrayBuffer CreateGruCell(this IFunctionScope cell, IArrayBuffer input, int n1, System.Array kernel, System.Array recurrentKernel, System.Array bias, string activation, string recurrent, IArrayBuffer output = null)
        {
            // Declare cell arrays ...
            var dtype = input.Type;
            // n1 is the unit count and n2 the flat input length. For example, 4 units over 3
            // features give 4×3 input kernels, 4×4 recurrent kernels, and 1×4 biases and state.
            var n2 = input.Shape.Flat;

            var kernelShape = new Shape { n1, n2 };
            var recurrentKernelShape = new Shape { n1, n1 };
            var biasShape = new Shape { 1, n1 };
            var initialStateShape = new Shape { 1, n1 };

            // Both kernels must be rank 2, and a bias, if given, must match that rank, or an
            // ArgumentException is thrown.
            if (recurrentKernel.Rank != kernel.Rank)
                throw new ArgumentException();
            if (kernel.Rank != 2)
                throw new ArgumentException();
            if (bias != null && bias.Rank != kernel.Rank)
                throw new ArgumentException();

            // Each weight array is split into three parts, used in order for the z, r and h terms
            // below.
            var kernels = kernel.Split(0, 3);
            var recurrentKernels = recurrentKernel.Split(0, 3);
            var (biasesInput, biasesRecurrent) = SplitBias(bias);

            // Every recurrent product reads this state, and the final update overwrites it.
            var state = cell.DeclareStatic(initialStateShape, dtype, "hidden");

            var idf = cell.IdFactory;

            // Without a caller-given output, a 1×units buffer is declared to receive the copied
            // state.
            if (output == null)
                output = cell.DeclareBuffer(initialStateShape, input.Type);

            var wz = kernels[0].Transpose(0, 1).ToReadonlyBuffer(idf.NextId(), kernelShape, dtype, "wz");
            var exprKernelZ = cell.DotT(wz, input);
            // Each bias add is skipped when bias is null, so the null arrays returned by SplitBias
            // are never indexed.
            if (bias != null)
            {
                var bzi = biasesInput[0].ToReadonlyBuffer(idf.NextId(), biasShape, dtype, "bzi"); // "bz" # bias for z gate in input
                exprKernelZ = cell.Add(exprKernelZ, bzi);
            }
            var wr = kernels[1].Transpose(0, 1).ToReadonlyBuffer(idf.NextId(), kernelShape, dtype, "wr");
            var exprKernelR = cell.DotT(wr, input);
            if (bias != null)
            {
                var bri = biasesInput[1].ToReadonlyBuffer(idf.NextId(), biasShape, dtype, "bri");
                exprKernelR = cell.Add(exprKernelR, bri);
            }
            var wh = kernels[2].Transpose(0, 1).ToReadonlyBuffer(idf.NextId(), kernelShape, dtype, "wh");
            var exprKernelH = cell.DotT(wh, input);
            if (bias != null)
            {
                var bhi = biasesInput[2].ToReadonlyBuffer(idf.NextId(), biasShape, dtype, "bhi");
                exprKernelH = cell.Add(exprKernelH, bhi);
            }

            var uz = recurrentKernels[0].Transpose(0, 1).ToReadonlyBuffer(idf.NextId(), recurrentKernelShape, dtype, "uz");
            var exprRecurrentKernelZ = cell.DotT(uz, state);
            if (bias != null)
            {
                var bzr = biasesRecurrent[0].ToReadonlyBuffer(idf.NextId(), biasShape, dtype, "bzr");
                exprRecurrentKernelZ = cell.Add(exprRecurrentKernelZ, bzr);
            }
            var ur = recurrentKernels[1].Transpose(0, 1).ToReadonlyBuffer(idf.NextId(), recurrentKernelShape, dtype, "ur");
            var exprRecurrentKernelR = cell.DotT(ur, state);
            if (bias != null)
            {
                var brr = biasesRecurrent[1].ToReadonlyBuffer(idf.NextId(), biasShape, dtype, "brr");
                exprRecurrentKernelR = cell.Add(exprRecurrentKernelR, brr);
            }
            var uh = recurrentKernels[2].Transpose(0, 1).ToReadonlyBuffer(idf.NextId(), recurrentKernelShape, dtype, "uh");
            var exprRecurrentKernelH = cell.DotT(uh, state);
            if (bias != null)
            {
                var bhr = biasesRecurrent[2].ToReadonlyBuffer(idf.NextId(), biasShape, dtype, "bhr");
                exprRecurrentKernelH = cell.Add(exprRecurrentKernelH, bhr);
            }

            var exprZ = cell.Activation(recurrent, cell.Add(exprKernelZ, exprRecurrentKernelZ), false);
            var exprR = cell.Activation(recurrent, cell.Add(exprKernelR, exprRecurrentKernelR), false);
            // The reset gate scales only the recurrent candidate term, after that term's bias is
            // added.
            var exprHh = cell.Activation(activation, cell.Add(exprKernelH, cell.Mul(exprRecurrentKernelH, exprR, null, false)), false);
            // This Add writes into state itself, so the new hidden value replaces the old one
            // before the copy to output.
            var exprH = cell.Add(cell.Mul(cell.Sub(1f, exprZ, null, false), exprHh, null, false), cell.Mul(exprZ, state, null, false), state, false);
            cell.Copy(exprH, output);
            output.Shape.Trim();
            return output;
        }

        /// <summary>
        /// Returns per-gate input and recurrent bias rows, or a pair of nulls for a null bias.
        /// </summary>
        static System.ValueTuple<System.Array[], System.Array[]> SplitBias(System.Array bias)
        {
            if (bias == null)
                return default;

            var multiBiases = bias?.Split(0, 3);
            var biases = new System.Array[multiBiases.Length];
            var recurrentBiases = new System.Array[multiBiases.Length];

            for (int iGate = 0; iGate < multiBiases.Length; ++iGate)
            {
                var multiBias = multiBiases[iGate];

                var type = multiBias.GetType().GetElementType();
                // Each gate part must have exactly two rows. Row 0 becomes the input bias and row
                // 1 the recurrent bias, each copied into a 1×unitCount array of the same element
                // type. For example, [[a, b], [c, d]] gives [[a, b]] and [[c, d]].
                if (multiBias.GetLength(0) != 2)
                    throw new Exception("GRU cell error. Unexpected bias shape.");

                int unitCount = multiBias.GetLength(1);
                var biasGateX = System.Array.CreateInstance(type, 1, unitCount);
                var biasGateH = System.Array.CreateInstance(type, 1, unitCount);

                for (int i = 0; i < unitCount; ++i)
                {
                    biasGateX.SetValue(multiBias.GetValue(0, i), 0, i);
                    biasGateH.SetValue(multiBias.GetValue(1, i), 0, i);
                }

                biases[iGate] = biasGateX;
                recurrentBiases[iGate] = biasGateH;
            }

            return (biases, recurrentBiases);
        }
    }
}
