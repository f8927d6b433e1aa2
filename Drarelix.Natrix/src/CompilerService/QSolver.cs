/*
 * Derives quantization parameters for array buffers from the constraints of functions reachable
 * from the given dynamic functions. Run drains a worklist of dynamic functions, and
 * TraverseStatement collects groups of buffers that must share a scale, groups that must share
 * scale and offset, and one optimized scale per buffer from rounding constraints. Solve applies
 * these in a fixed order: optimized scales first, then each same-scale group is raised to its
 * largest scale, then offsets in each scale-and-offset group are aligned to the first member's.
 * The scale pass can therefore override an optimized scale.
 */
using Drarelix.Natrix.BaseUnits;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.CompilerService
{
	public class QSolver
	{
		/// <summary>
		/// Worklist of dynamic functions still to walk; _done keeps those already taken off it, so
		/// calls to them are not queued again.
		/// </summary>
		private readonly HashSet<DynamicFunction> _todo;
		private readonly HashSet<DynamicFunction> _done;

		private readonly SetCollection<IArrayBuffer> _sameScale;
		private readonly SetCollection<IArrayBuffer> _sameScaleOffset;
		/// <summary>
		/// Optimized scale per buffer, with the formula text used only for the log; Dictionary.Add
		/// throws if a second optimized rounding constraint targets the same buffer.
		/// </summary>
		private readonly Dictionary<IArrayBuffer, (string Formula, double Value)> _optimizedRounded;

		private QSolver(params DynamicFunction[] items)
		{
			_todo = new HashSet<DynamicFunction>(items);
			_done = new HashSet<DynamicFunction>();

			_sameScale = new SetCollection<IArrayBuffer>();
			_sameScaleOffset = new SetCollection<IArrayBuffer>();
			_optimizedRounded = new Dictionary<IArrayBuffer, (string, double)>();
		}

		public static void Solve(DynamicFunction[] items, WriteLog log)
		{
			QSolver solver = new QSolver(items);

			solver.Run();

			foreach (KeyValuePair<IArrayBuffer, (string Formula, double Value)> current in solver._optimizedRounded)
			{
				log($"[Quantization] Solver: Optimizes scale for {current.Key.Name} to {current.Value.Value} from {current.Value.Formula}", Brirotra.Logger.Severity.Info);
				current.Key.Quantized.SetScaleKeepMin(current.Value.Value);
			}

			foreach (IReadOnlyCollection<IArrayBuffer> current in solver._sameScale)
			{
				// Example: scales 0.5 and 0.25 in one group both become 0.5.
				double quantizedScale = current.Max(x => x.Quantized.Scale);

				foreach (IArrayBuffer buffer in current)
				{
					buffer.Quantized.SetScaleKeepMin(quantizedScale);
				}

				log($"[Quantization] Solver: Same Scale ({current.First().Quantized.Scale}): {string.Join(",", current.Select(x => x.Name))}", Brirotra.Logger.Severity.Info);
			}

			foreach (IReadOnlyCollection<IArrayBuffer> current in solver._sameScaleOffset)
			{
				// Offsets within 1e-7 of the first member's offset are left as they are.
				double value = current.First().Quantized.Offset;

				log("[Quantization] Solver: Same Scale and offset : " + string.Join(", ", current.Select(x => x.Name)), Brirotra.Logger.Severity.Info);

				foreach (IArrayBuffer tensor in current)
				{
					if (Math.Abs(tensor.Quantized.Offset - value) > 0.0000001)
					{
						tensor.Quantized.SetOffsetKeepScale(value);
						log($"    Adjusts offset keep scale Tensor: {tensor.Name} diff of {tensor.Quantized.Offset - value}", Brirotra.Logger.Severity.Info);
					}
				}
			}
		}

		private void Run()
		{
			while (_todo.Count > 0)
			{
				// A function is marked done before it is traversed, so a function that calls
				// itself is not queued again; calls found during traversal can add entries and
				// extend the loop.
				DynamicFunction function = _todo.First();
				_todo.Remove(function);
				_done.Add(function);

				TraverseFunction(function);
			}
		}

		private void TraverseFunction(DynamicFunction function)
		{
			foreach (IStatement statement in function.Body)
			{
				TraverseStatement(statement);
			}
		}

		private void TraverseStatement(IStatement statement)
		{
			switch (statement)
			{
				case FunctionCall { Function: ExternalFunction externalFunction } functionCall:
				{
					IExpressionParser context = functionCall.ParserContext;

					foreach (FunctionImplementation implementation in externalFunction.Implementations)
					{
						// An implementation applies only if each of its conditional constraints
						// evaluates to true; one with none applies always, and several
						// implementations of the same function may all apply.
						if (!implementation.Constraints.OfType<ConditionalConstraint>().Any(x => !context.Evaluate(x.Expression, false).Equals(true)))
						{
							foreach (ImplementationConstraint constraint in implementation.Constraints)
							{
								switch (constraint)
								{
									case QSameScaleConstraint scale:
									{
										// Each constraint expression must evaluate to an
										// IArrayBuffer or the cast throws; buffers without
										// quantization data are left out of the group.
										IArrayBuffer[] tensors = scale.Tensors.Select(x => (IArrayBuffer)context.Evaluate(x, false)).Where(x => x.Quantized != null).ToArray();
										_sameScale.Join(tensors);
										break;
									}
									case QSameScaleAndOffset scale:
									{
										IArrayBuffer[] tensors = scale.Tensors.Select(x => (IArrayBuffer)context.Evaluate(x, false)).Where(x => x.Quantized != null).ToArray();
										// Joining the scale groups too means Solve's scale pass
										// covers these buffers before their offsets are aligned.
										_sameScale.Join(tensors);
										_sameScaleOffset.Join(tensors);
										break;
									}
									case QRoundingErrorConstraint rounding:
									{
										if (rounding.Optimize)
										{
											string formula = rounding.StringFormula(context);

											IArrayBuffer x = rounding.GetScaleBuffer(context);

											// Target buffers without quantization data are
											// skipped, so no optimized value is computed for them.
											if (x.Quantized != null)
											{
												double value = rounding.OptimizeNoRounding(context);
												_optimizedRounded.Add(x, (formula, value));
											}
										}
										break;
									}
								}
							}
						}
					}

					break;
				}
				// Calls to functions already traversed still link their arguments but are not
				// queued again.
				case FunctionCall { Function: DynamicFunction dynamicFunction } functionCall:
				{
					if (!_done.Contains(dynamicFunction))
					{
						_todo.Add(dynamicFunction);
					}

					foreach (CallArgument arg in functionCall.Arguments)
					{
						// An iterator passed to a callee parameter ties the iterator's source
						// buffer to the buffer assigned to that parameter, in both groupings, but
						// only when both are quantized.
						if (arg.Value is IteratorParameter iterator && dynamicFunction.TryGetParameter(arg.Name, out FunctionParameter target))
						{
							IArrayBuffer source = iterator.Source;
							IArrayBuffer destination = target.Assignment;

							if (source.Quantized != null && destination.Quantized != null)
							{
								_sameScale.Join(source, destination);
								_sameScaleOffset.Join(source, destination);
							}
						}
					}

					break;
				}
				case LoopStatement loop:
					foreach (IStatement body in loop.Body)
					{
						TraverseStatement(body);
					}

					break;
				// Calls to any other function kind also land here, because the patterns above
				// match only external and dynamic functions.
				default: throw new ArgumentOutOfRangeException(nameof(statement));
			}
		}
	}
}
