using System;
using System.Linq;
using System.Collections.Generic;
using Drarelix.Natrix.Utils;
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.Object
{
    public static class FunctionScopeExtensions
    {
        #region Seq

        /// <summary>
        /// Add a Seq layer to the function
        /// </summary>
        /// <param name="computeScope">Scope where the layer is calculated</param>
        /// <param name="cell">Cell function to call</param>
        /// <param name="returnSequences">Return sequences mode</param>
        /// <param name="goBackwards">Traverse the sequence backwards</param>
        /// <param name="inputParam">input function parameter</param>
        /// <param name="outputParam">output function parameter</param>
        /// <param name="input">Input array</param>
        /// <param name="output">Optional Output array</param>
        /// <param name="timeDistributed">Optional TimeDistributed for output</param>
        /// <returns>Output array added by Seq</returns>
        public static IArrayBuffer Seq(this IFunctionScope computeScope, Function cell, bool returnSequences, bool goBackwards, FunctionParameter inputParam, FunctionParameter outputParam, IArrayBuffer input, IArrayBuffer? output = null, bool timeDistributed = false)
        {
            // outShape starts from the cell's output shape; the untrimmed copy keeps the per-step
            // size used for time-distributed slicing.
            var outShape = new Shape(outputParam.Assignment.Shape);
            var cellOutShape = outShape.Clone();
            outShape.Trim();

            if (returnSequences)
            {
                // With sequences returned, every input axis after the first is appended as an
                // outer axis around the cell output.
                foreach (var axis in input.Shape.Skip(1))
                {
                    outShape.AddOuter(axis); //Equal to input, except first axis is removed
                }
            };

            if (timeDistributed)
            {
                // Time-distributed output gets the input's outermost axis as an extra outer
                // dimension.
                outShape.AddOuter(input.Shape.Last());
            }

            if (output == null)
            {
                output = computeScope.DeclareBuffer(outShape, input.Type); //Normal buffered output
            }
            else if (output.Shape != outShape)
            {
                throw new ArgumentException($"Invalid output shape. Expected {outShape}.");
            }

            NAssert.SameShape(outShape, output.Shape);
            NAssert.BDividesA(input, inputParam.Assignment);

            // Iteration count is the input size over one cell-input step; e.g. input 10x4 with
            // cell input 4 gives 10 iterations.
            var loop = new LoopStatement(input.Shape.Flat / inputParam.Assignment.Shape.Flat);

            // Input is always sliced per iteration, optionally in reverse order when goBackwards
            // is set.
            var loopIn = loop.CreateIteratorParameter(input, inputParam.Assignment.Shape.Flat, true, true, goBackwards);

            IExpression loopOut;
            if (timeDistributed)
            {
                loopOut = loop.CreateIteratorParameter(output, cellOutShape.Flat, false, true, false);
            }
            else if (returnSequences)
            {
                loopOut = loop.CreateIteratorParameter(output, outputParam.Assignment.Shape.Flat, false, true, false);
            }
            else
            {
                // Without sequences or time distribution every iteration writes to the same whole
                // buffer, so only the last step remains.
                loopOut = output;
            }

            var call = new FunctionCall(cell, null);

            call.BindArgument(inputParam.Name, loopIn);
            call.BindArgument(outputParam.Name, loopOut);

            loop.AddBody(call);

            computeScope.Body.Add(loop);

            // The output carries over the input's data rate factor.
            output.DataRateFactor = input.DataRateFactor;

            return output;
        }
        #endregion Seq

        #region External model calls

        /// <summary>
        /// Call a function unit from another unit being compiled
        /// </summary>
        /// <param name="scope">Scope in which to call</param>
        /// <param name="addMeta">Log this call to meta data</param>
        /// <param name="unitName">Unit name to call</param>
        /// <param name="args">Named arguments</param>
        /// <returns>The output buffer of the function unit</returns>
        /// <exception cref="FormatException">If unable to parse given function unit</exception>
        public static IArrayBuffer CallFunctionUnit(this IFunctionScope scope, bool addMeta, string unitName, params (string name, object value)[] args)
        {
            var unit = scope.Resources.UnitLibrary.ResolveUnit<LibraryUnit>(unitName);

            IArrayBuffer output;

            // Duplicate argument names throw here, because ToDictionary rejects repeated keys.
            var argsDictionary = args.ToDictionary(x=>x.name, x=>x.value);

            switch (unit)
            {
                // Only function units are callable; any other library unit type is rejected.
                case FunctionUnit functionUnit:
                    output = scope.CallFunction(functionUnit.Function, unit.Parameters, unit.Contracts, argsDictionary);
                    break;
                default:
                    throw new FormatException("Unknown unit type");
            }
            if (addMeta)
            {
                // The layer is logged only after the call succeeded, with the same argument map.
                scope.Meta.AddLayer(unit, output, argsDictionary);
            }
            return output;
        }

        /// <summary>
        /// Call a function in the current compile scope
        /// </summary>
        /// <param name="scope">Scope in in the current ObjectFile</param>
        /// <param name="function">Callable function object</param>
        /// <param name="parameters">A set of parameters to describe required arguments</param>
        /// <param name="contracts">A set of contract to check on function output</param>
        /// <param name="args">Map og argument values</param>
        /// <param name="postParse">Callback for any additional setup for the before parsing process</param>
        /// <returns>A variable expression represending the return value</returns>
        public static IArrayBuffer CallFunction(this IFunctionScope scope, Function function, IEnumerable<UnitParameter> parameters, IEnumerable<Contract> contracts, IDictionary<string, object> args, Action<IExpressionParser>? postParse = null)
        {
            var parser = new ImunitExpressionParser(scope.IdFactory);

            // Values must be set before Resolve, which derives the output from parameters and
            // scope variables.
            parser.SetValues(args);

            var output = parser.Resolve(parameters, scope.Variables, false);

            // The callback runs after resolving but before contracts are checked, so it can still
            // adjust values they see.
            postParse?.Invoke(parser);

            parser.CheckContracts(contracts);

            if (function is InlineFunction inline)
            {
                // Inline functions emit their own code and return their own output; no call
                // statement is added.
                return inline.Build(scope, parameters, parser);
            }

            var call = new FunctionCall(function, parser);
            call.BindArguments(parser.Values);

            scope.Body.Add(call);
            return output;
        }
        #endregion External model calls
    }

}
