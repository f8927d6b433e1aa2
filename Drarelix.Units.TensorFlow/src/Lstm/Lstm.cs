/*
 * Builds an LSTM recurrent layer as a per-step function and hands it to the outer scope for
 * sequencing. Build declares the step input and output around the cell from CreateLstmCell,
 * optionally clears the state, and calls scope.Seq. CreateLstmCell splits the weights and a
 * one-dimensional bias into four gate blocks: input, forget, candidate and output at indices 0 to
 * 3. It also keeps two static state tensors, hidden and cell.
 */
using System;
using System.Linq;
using System.Collections.Generic;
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

using Lib = System.ValueTuple<Drarelix.Viper.Api.IUnitResolver, string>;

namespace Drarelix.Units.TensorFlow.Layers.Lstm
{
    // <summary>
    // LSTM cell unit.
    // </summary>
    public static class Lstm
    {
        public static void Build(IFunctionScope scope, IUnitResolver lib, ITensor input, int units, bool returnSequences, bool returnState, bool stateful, bool goBackwards, Array kernel, Array recurrentKernel, Array bias,
            string activation, string recurrentActivation, ITensor output)
        {
            // return_state is rejected before anything is built, whereas the GRU layer checks its
            // options only after building its cell.
            if (returnState)
                throw new NotImplementedException("LSTM parameter return_state=true is not yet supported.");

            var cell = new StatementListFunction("lstm_cell");

            // create function inputs

            var lstm_input = new Tensor(new Shape(input.Shape[0]), input.Type, MemorySegment.Buffer);
            var cell_input = cell.DeclareInputParameter("src", lstm_input, "Input features to LSTM cell.");

            var cell_output = CreateLstmCell(cell, lib, lstm_input, new Dimension(units, "", null), kernel, recurrentKernel, bias, activation, recurrentActivation, out var state_arrays);

            var layer_output = cell.DeclareOutputParameter("dst", cell_output, "Input features from LSTM cell.");

            // Non-stateful layers ask the scope to clear both state tensors, hidden and cell;
            // stateful layers leave them alone.
            if (!stateful)
                scope.Clear(lib, state_arrays);

            scope.Seq(cell, returnSequences, goBackwards, cell_input, layer_output, input, output);
        }

        /// <summary>
        /// Emits one LSTM step into cell and returns the tensor holding the new hidden state. For
        /// each gate g, the pre-activation is Wg x + Ug h, plus bg when a bias is given. The input,
        /// forget and output gates use the recurrent activation, while the candidate uses
        /// activation. Then new c = f * c + i * candidate, and new h = o * activation(new c).
        /// </summary>
        static ITensor CreateLstmCell(this IFunctionScope cell, IUnitResolver lib, ITensor input, Dimension n1, Array kernel, Array recurrentKernel, Array bias, string activation, string recurrent, out List<ITensor> stateArrays, ITensor output=null)
        {
            stateArrays = new List<ITensor>();
            var type = input.Type;
            var n2 = input.Shape.FlatDimension;
            var shapekernel = new Shape { n1, n2 };
            var recurrentKernelShape = new Shape { n1, n1 };
            var biasshape = new Shape { Dimension.Identity, n1 };
            var vectorshape = new Shape { Dimension.Identity, n1 };

            if (recurrentKernel.Rank != kernel.Rank)
                throw new ArgumentException();
            if (kernel.Rank != 2)
                throw new ArgumentException();
            // Unlike the GRU cell, the bias must be one rank below the kernels: a single vector
            // with no separate recurrent rows. AddOuterDim gives it a leading dimension before the
            // four-way split.
            if (bias != null && bias.Rank != kernel.Rank - 1)
                throw new ArgumentException();

            var kernelSplit = kernel.Split(0, 4);
            var recurrentKernelSplit = recurrentKernel.Split(0, 4);
            var biasSplit = bias != null ? bias.AddOuterDim().Split(0, 4) : null;

            if (output == null)
                output = new Tensor(vectorshape, input.Type, MemorySegment.Buffer);
            
            // Stateful vectors          
            var h1 = new Tensor(vectorshape, type, MemorySegment.Static);
            var c1 = new Tensor(vectorshape, type, MemorySegment.Static);
            // Both state tensors live in static memory. stateArrays lists them in the order hidden
            // then cell, and Build passes that list to Clear.
            stateArrays.Add(h1);
            stateArrays.Add(c1);

            // Activation kernel

            var Wi = kernelSplit[0].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(shapekernel, type);
            var Ui = recurrentKernelSplit[0].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(recurrentKernelShape, type);

            // h1 is written only by the final Mul below, so every gate reads the hidden state as
            // it was before this step.
            var Ii = cell.Add(lib, cell.DotT(lib, Wi, input), cell.DotT(lib, Ui, h1));
            if (bias != null)
            {
                var bi = biasSplit[0].ToReadonlyBuffer(biasshape, type);
                Ii = cell.Add(lib, Ii, bi);
            }

            Ii = cell.Activation(lib, recurrent, Ii);

            // Forget kernel

            var Wf = kernelSplit[1].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(shapekernel, type);
            var Uf = recurrentKernelSplit[1].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(recurrentKernelShape, type);

            var Ff = cell.Add(lib, cell.DotT(lib, Wf, input), cell.DotT(lib, Uf, h1));
            if (bias != null)
            {
                var bf = biasSplit[1].ToReadonlyBuffer(biasshape, type);
                Ff = cell.Add(lib, Ff, bf);
            }
            Ff = cell.Activation(lib, recurrent, Ff);


            // Activation vector

            var Wc = kernelSplit[2].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(shapekernel, type);
            var Uc = recurrentKernelSplit[2].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(recurrentKernelShape, type);

            var Cc = cell.Add(lib, cell.DotT(lib, Wc, input), cell.DotT(lib, Uc, h1));
            if (bias != null)
            {
                var bc = biasSplit[2].ToReadonlyBuffer(biasshape, type);
                Cc = cell.Add(lib, Cc, bc);
            }
            Cc = cell.Activation(lib, activation, Cc);

            // Output kernel

            var Wo = kernelSplit[3].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(shapekernel, type);
            var Uo = recurrentKernelSplit[3].Transpose(new[] { 0, 1 }).ToReadonlyBuffer(recurrentKernelShape, type);

            var Oo = cell.Add(lib, cell.DotT(lib, Wo, input), cell.DotT(lib, Uo, h1));
            if (bias != null)
            {
                var bo = biasSplit[3].ToReadonlyBuffer(biasshape, type);
                Oo = cell.Add(lib, Oo, bo);
            }

            Oo = cell.Activation(lib, recurrent, Oo);

            // c1 is the trailing argument of this Add, and it is the same static cell state that
            // the forget gate scales.
            var c2 = cell.Add(lib, cell.Mul(lib, Ff, c1), cell.Mul(lib, Ii, Cc), c1);

            // h1 is likewise the trailing argument of the final Mul. The candidate activation is
            // applied again, this time to the new cell state.
            var h2 = cell.Mul(lib, Oo, cell.Activation(lib, activation, c2), h1);

            // Unlike the GRU cell, the output shape is not trimmed after the copy.
            cell.Copy(lib, h2, output);

            return output;
        }

    }
}
