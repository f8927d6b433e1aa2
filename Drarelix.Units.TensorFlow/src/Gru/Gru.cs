/*
 * Builds a GRU recurrent layer as a separate per-step function and hands it to the outer scope for
 * sequencing. Build creates the step function and declares its one-step input. CreateGruCell then
 * emits the gate arithmetic into that function, and Build declares the result as the step output.
 * Finally Build calls scope.Seq with the whole input and output tensors. CreateGruCell splits the
 * kernel, recurrent kernel and bias into three gate blocks: index 0 is the update gate, 1 the
 * reset gate and 2 the candidate. It also keeps a static hidden-state tensor that Build may ask
 * the scope to clear. SplitBias separates each bias block into its input row and its recurrent
 * row.
 */
using Brirotra;
using Drarelix.Units.Base.Api;
using Drarelix.Units.Math.Api;
using Drarelix.Units.TensorFlow.Api;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Lib = System.ValueTuple<Drarelix.Viper.Api.IUnitResolver, string>;


namespace Drarelix.Units.TensorFlow.Layers.Gru
{
    // <summary>
    // GRU cell unit.
    // </summary>
    public static class Gru
    {
        public static void Build(IFunctionScope scope, IUnitResolver lib, ITensor input, int units, bool resetAfter, bool goBackwards, bool returnState, bool returnSequences, bool stateful, Array kernel, Array recurrentKernel, Array bias,
            string activation, string recurrentActivation, ITensor output)
        {
            // The cell is its own function object. Its step input takes a shape built from
            // input.Shape[0] alone, while the full input tensor is passed to Seq at the end.
            var cell = new StatementListFunction("gru_cell");

            // create function inputs

            var gru_input = new Tensor(new Shape(input.Shape[0]), input.Type, MemorySegment.Buffer);
            var cell_input = cell.DeclareInputParameter("cell_input", gru_input, "Input features to GRU cell.");

            var cell_output = CreateGruCell(cell, lib, gru_input, new Dimension(units, "", null), kernel, recurrentKernel, bias, activation, recurrentActivation, out var state_arrays);
            var cell_output_ref = cell.DeclareOutputParameter("cell_output", cell_output, "Output features from GRU cell.");

            // These option checks run after the cell is built but before scope is first used. An
            // unsupported reset_after or return_state therefore throws without adding anything to
            // scope.
            if (!resetAfter)
                throw new NotImplementedException("GRU Layer: reset_after = false not implemented.");

            if (returnState)
                throw new NotImplementedException("GRU Layer: return_state = true not implemented.");

            // Only non-stateful layers ask the scope to clear the static state tensors collected
            // by CreateGruCell; stateful layers leave them as they are.
            if (!stateful)
                scope.Clear(lib, state_arrays);

            output.Shape.Trim();

            // Seq receives the step function, its declared input and output parameters, the
            // return_sequences and go_backwards flags, and the whole-sequence input and output
            // tensors.
            scope.Seq(cell, returnSequences, goBackwards, cell_input, cell_output_ref, input, output);
        }

        /// <summary>
        /// Emits one GRU step into cell and returns the tensor holding the new hidden state. With x
        /// the input and h the hidden state: z = recurrent(Wz x + bz + Uz h + bzr), r =
        /// recurrent(Wr x + br + Ur h + brr), candidate = activation(Wh x + bh + r * (Uh h + bhr)),
        /// and new h = (1 - z) * candidate + z * h. Each b term is added only when bias is
        /// non-null.
        /// </summary>
        static ITensor CreateGruCell(this IFunctionScope cell, IUnitResolver lib, ITensor input, Dimension n1, Array kernel, Array recurrentKernel, Array bias, string activation, string recurrent, out List<ITensor> stateArrays, ITensor output=null)
        {
            stateArrays = new List<ITensor>();
            var type = input.Type;
            // n2 is the flattened input width and n1 the unit count. Input kernels are therefore
            // n1 by n2 and recurrent kernels n1 by n1; for 8 units and 5 features that is 8x5 and
            // 8x8.
            var n2 = input.Shape.FlatDimension;
            var kernelshape = new Shape { n1, n2 };
            var recurrentKernelShape = new Shape { n1, n1 };
            var biasshape = new Shape { Dimension.Identity, n1 };
            var vectorshape = new Shape { Dimension.Identity, n1 };

            // Both kernels must be rank 2, and a bias, when given, must be rank 2 as well because
            // SplitBias expects two rows per gate. Any mismatch throws ArgumentException.
            if (recurrentKernel.Rank != kernel.Rank)
                throw new ArgumentException();
            if (kernel.Rank != 2)
                throw new ArgumentException();
            if (bias != null && bias.Rank != kernel.Rank)
                throw new ArgumentException();

            var kernelSplit = kernel.Split(0, 3);
            var recurrentKernelSplit = recurrentKernel.Split(0, 3);
            var (biasSplit, recurrentBiasSplit) = SplitBias(bias);

            // State vector

            var h1 = new Tensor(vectorshape, input.Type, MemorySegment.Static, label: "hidden");
            // The hidden state lives in static memory and is listed in stateArrays so Build can
            // clear it. Every recurrent product below reads it.
            stateArrays.Add(h1);

            // A caller-supplied output tensor is reused; otherwise a buffer tensor with the same
            // vector shape as the state is created.
            if (output == null)
                output = new Tensor(vectorshape, input.Type, MemorySegment.Buffer);

            var Wz = kernelSplit[0].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(kernelshape, type, "wz");
            var Zz = cell.DotT(lib, Wz, input);

            if (bias != null)
            {
                var bz = biasSplit[0].ToReadonlyBuffer(biasshape, type, "bzi");
                Zz = cell.Add(lib, Zz, bz);
            }

            var Wr = kernelSplit[1].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(kernelshape, type, "wr");
            var Rr = cell.DotT(lib, Wr, input);

            if (bias != null)
            {
                var br = biasSplit[1].ToReadonlyBuffer(biasshape, type, "bri");
                Rr = cell.Add(lib, Rr, br);
            }

            var Wh = kernelSplit[2].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(kernelshape, type, "wh");
            var Hh = cell.DotT(lib, Wh, input);

            if (bias != null)
            {
                var bh = biasSplit[2].ToReadonlyBuffer(biasshape, type, "bhi");
                Hh = cell.Add(lib, Hh, bh);
            }

            var Uz = recurrentKernelSplit[0].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(recurrentKernelShape, type, "uz");
            var Uz2 = cell.DotT(lib, Uz, h1);

            if (bias != null)
            {
                var br = recurrentBiasSplit[0].ToReadonlyBuffer(biasshape, type, "bzr");
                Uz2 = cell.Add(lib, Uz2, br);
            }

            var Ur = recurrentKernelSplit[1].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(recurrentKernelShape, type, "ur");
            var Ur2 = cell.DotT(lib, Ur, h1);

            if (bias != null)
            {
                var cr = recurrentBiasSplit[1].ToReadonlyBuffer(biasshape, type, "brr");
                Ur2 = cell.Add(lib, Ur2, cr);
            }

            var Uh = recurrentKernelSplit[2].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(recurrentKernelShape, type, "uh");
            var Uh2 = cell.DotT(lib, Uh, h1);

            if (bias != null)
            {
                var ch = recurrentBiasSplit[2].ToReadonlyBuffer(biasshape, type, "bhr");
                Uh2 = cell.Add(lib, Uh2, ch);
            }

            var Zz_2 = cell.Activation(lib, recurrent, cell.Add(lib, Zz, Uz2));
            var Rr_2 = cell.Activation(lib, recurrent, cell.Add(lib, Rr, Ur2));
            // The reset gate multiplies the recurrent term after its recurrent bias has been
            // added, not the hidden state before the product.
            var Hh_2 = cell.Activation(lib, activation, cell.Add(lib, Hh, cell.Mul(lib, Uh2, Rr_2)));

            // Blends the candidate and the old state by the update gate. h1 is passed as the
            // trailing argument of this Add, and it is the same static tensor that the recurrent
            // products read.
            var Hh3 = cell.Add(lib, cell.Mul(lib, cell.Sub(lib, 1f, Zz_2), Hh_2), cell.Mul(lib, Zz_2, h1), h1);

            // The blended result is copied into output, which Build then declares as the step
            // output.
            cell.Copy(lib, Hh3, output);
            output.Shape.Trim();
            return output;
        }

        /// <summary>
        /// Turns each of the three bias blocks into two 1-by-len arrays of the same element type:
        /// row 0 becomes the input bias and row 1 the recurrent bias. For example, a block of shape
        /// 2x4 yields two 1x4 arrays. A null bias returns two nulls, which CreateGruCell never
        /// indexes because each use is guarded by its own bias check.
        /// </summary>
        static (Array[] kernel, Array[] recurrent) SplitBias(Array bias)
        {
            if (bias == null)
                return (null, null);

            var biasSplit = bias != null ? bias.Split(0, 3) : null;
            var kernel = new Array[biasSplit.Length];
            var recurrent = new Array[biasSplit.Length];
            for (int i = 0; i < biasSplit.Length; i++)
            {
                var arr = biasSplit[i];
                var t = arr.GetType().GetElementType();
                // A block without exactly two rows throws a general Exception rather than
                // ArgumentException.
                if (arr.GetLength(0) != 2)
                    throw new Exception("GRU cell error. Unexpected bias shape.");
                var len = arr.GetLength(1);
                var b1 = Array.CreateInstance(t, 1, len);
                var b2 = Array.CreateInstance(t, 1, len);
                for (int j = 0; j < len; j++)
                {
                    b1.SetValue(arr.GetValue(0, j), 0, j);
                    b2.SetValue(arr.GetValue(1, j), 0, j);
                }
                kernel[i] = b1;
                recurrent[i] = b2;
            }

            return (kernel, recurrent);
        }
    }
}
