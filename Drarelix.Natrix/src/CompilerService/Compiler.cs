/*
 * Turns up to three dynamic functions (init, input, output) into an ObjectFile by running a fixed
 * chain of passes over them: optimize, collect buffers, apply quantization parameters and solve
 * them if any are given, resolve lazy expressions, link external calls, compute constants,
 * quantize constant data and check quantization constraints, merge constants, map memory and make
 * names unique. The order carries meaning: quantization constraints are checked against the
 * ExternalCalls that linking produced, and MemoryMapper needs those links to find each call's
 * buffer arguments. Messages collects every diagnostic sent through Write and is passed on to the
 * ObjectFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Utils;
using Brirotra.Logger;

namespace Drarelix.Natrix.CompilerService
{
	public class Compiler
	{
		public List<CompileMessage> Messages { get; }

		public Compiler()
		{
			Messages = new List<CompileMessage>();
		}

		public ObjectFile Compile(Guid modelId, Language language, Optimizations optimizations,
			IQParamDict quantization,
			DynamicFunction init, DynamicFunction input, DynamicFunction output)
		{
			// Null slots are dropped, and Distinct means one function object passed as both init
			// and input is processed once.
			var functions = new[] { init, input, output }.Where(x => x != null).Distinct().ToArray();

			// Remove any empty object in quantization
			if (quantization != null && quantization.Count == 0)
			{
				// An empty dictionary is treated like null, so every quantization step below is
				// skipped.
				quantization = null;
			}

			var optimizer = new Optimizer(optimizations);
			optimizer.Optimize(functions);

			var tool = new BufferTool();
			foreach (var function in functions)
			{
				tool.Traverse(function);
			}

			// Inject quantization parameters
			if (quantization != null)
			{
				foreach (var arrayBuffer in tool.Allocated)
				{
					// Buffers with no entry for their Id keep their type and are left unquantized.
					if (quantization.TryGetValue(arrayBuffer.Id, out var qparam))
					{
						arrayBuffer.Quantized = qparam;
						arrayBuffer.Type = qparam.GetIntTypeFromBitCount();
					}
				}

				// Write is handed to the solver as its reporting callback.
				QSolver.Solve(functions, Write);
			}

			LazyExpressionTool.Resolve(functions);

			// Map all calls
			var impSelector = new ImpSelector(language);
			impSelector.Link(functions);

			// Compute constants before folding them
			foreach (var computedConstant in tool.ComputedConstants)
			{
				computedConstant.Compute();
			}

			if (quantization != null)
			{
				// Quantize all constants
				foreach (var arrayBuffer in tool.Allocated)
				{
					if (arrayBuffer.InitValues != null && quantization.TryGetValue(arrayBuffer.Id, out var qparam))
					{
						// This is the integer type set from the bit count above, so init values
						// become integers, each element passed through Quantize; the dynamic cast
						// picks the Quantize overload from the element's runtime type.
						var targetType = arrayBuffer.Type.GetCliType();
						arrayBuffer.InitValues = arrayBuffer.InitValues.ChangeType(targetType,
							x => qparam.Quantize((dynamic)x));
					}
				}

				// Validate calls
				foreach (var call in impSelector.ExternalCalls)
				{
					// Only quantization constraints are checked here, because ImpSelector already
					// filtered implementations on all the others.
					var constrains = call.Value.Constraints.Where(x => x.IsQuantizationConstraint);
					foreach (var constraint in constrains)
					{
						var context = call.Key.ParserContext;
						switch (constraint.Validate(context))
						{
							// A failed constraint stops compilation, while a warning is recorded
							// in Messages and compilation goes on.
							case ConstraintResult.Failed:
								throw new DrarelixException(
									$"[Quantization] {call.Key.GetShortSignature(call.Value)} {constraint.ToString(context)}");
							case ConstraintResult.Warning:
								Write($"[Quantization] {call.Key.GetShortSignature(call.Value)} {constraint.ToString(context)}",
									Severity.Warn);
								break;
							case ConstraintResult.Accepted:
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
					}
				}
			}

			optimizer.MergeConstants(functions);

			var memoryMapper = new MemoryMapper(impSelector.ExternalCalls);
			memoryMapper.MapMemory(functions);

			var resolver = new UniqueNameResolver(Array.Empty<string>());
			resolver.UniqueNames(functions);

			return new ObjectFile(modelId, init, input, output,
				memoryMapper.MappedMemory, memoryMapper.Segments,
				impSelector.ExternalCalls, impSelector.Functions, Messages);
		}

		public void Write(string message, Severity severity = Severity.Info)
		{
			Messages.Add(new CompileMessage { Text = message, Severity = severity });
		}
	}
}
