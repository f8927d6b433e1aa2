/*
 * Builds a loop statement that applies a cell function to consecutive slices of an input tensor,
 * appends the loop to the scope's body, and returns the tensor the cell writes into. The cell's
 * input and output parameters must already be assigned tensors, and their shapes fix the slice
 * sizes and the result shape. The output is either allocated here in the buffer segment or checked
 * against the computed shape. It then takes over the input's timing properties.
 */
using System;
using System.Linq;
using Brirotra;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.Object;

public static class FunctionScopeExtensions
{
	public static ITensor Seq(this IFunctionScope computeScope, Function cell, bool returnSequences, bool goBackwards, FunctionParameter inputParam, FunctionParameter outputParam, ITensor input, ITensor output = default, bool timeDistributed = false)
	{
		if (outputParam.Assignment is not Tensor outputTensor)
		{
			throw new ArgumentException();
		}

		if (inputParam.Assignment is not Tensor cellInput)
		{
			throw new ArgumentException();
		}

		// The clone is taken before Trim so outputInnerShape keeps the cell output shape as
		// assigned; the time-distributed slice size below is read from it.
		Shape innerOutput = new Shape(outputTensor.Shape);
		Shape outputInnerShape = innerOutput.Clone();
		innerOutput.Trim();
		// With returnSequences, every input axis after the first becomes an outer axis, so the
		// result holds one cell output per step instead of a single one.
		if (returnSequences)
		{
			foreach (var dim in input.Shape.Skip(1))
			{
				innerOutput.AddOuter(dim);
			}
		}
		if (timeDistributed)
		{		
			innerOutput.AddOuter(input.Shape.Last());
		}

		// A caller-supplied output must already have exactly the computed shape; otherwise a new
		// tensor of the input's value type is allocated.
		if (output == null)
		{
			output = new Tensor(innerOutput, input.Type, MemorySegment.Buffer);
		}
		else if (output.Shape != innerOutput)
		{
			throw new ArgumentException($"Invalid output shape. Expected {innerOutput}.");
		}

		NAssert.SameShape(innerOutput, output.Shape);		
		NAssert.BDividesA(input, cellInput);
		
		// The step count is the flat input size divided by the flat cell input size, e.g. 120
		// input values and a 12-value cell input give 10 steps.
		var loop = new LoopStatement(input.Shape.Flat / cellInput.Shape.Flat);
		// Each step reads the next cell-input-sized slice of the input, walking from the end when
		// goBackwards is set.
		var inputSlice = loop.CreateIteratorParameter(input, cellInput.Shape.Flat, true, true, goBackwards);

		IExpression outputSlice = output;
		// Time-distributed steps each write one untrimmed cell output, sequence mode writes one
		// cell-output-sized slice per step, and otherwise every step is bound to the whole output
		// tensor.
		if (timeDistributed)
		{
			outputSlice = loop.CreateIteratorParameter(output, outputInnerShape.Flat, false, true, false);
		}
		else if (returnSequences)
		{
			outputSlice = loop.CreateIteratorParameter(output, outputTensor.Shape.Flat, false, true, false);
		}
		// Arguments are bound by the parameters' own names, so they always match the cell's
		// declared parameters.
		var call = new FunctionCall(cell, null);
		call.BindArgument(inputParam.Name, inputSlice);
		call.BindArgument(outputParam.Name, outputSlice);
		loop.Body.Add(call);
		computeScope.Body.Add(loop);
		
		// Frequency and shift are copied from the input; the irregular-timestamp flag is only ever
		// added here, never cleared on a supplied output.
		output.Frequency = input.Frequency;
		output.Shifted = input.Shifted;
		if (input.Attributes.HasFlag(TensorAttributes.IrregularTimestamps))
		{
			output.Attributes |= TensorAttributes.IrregularTimestamps;
		}

		return(output);
	}
}
