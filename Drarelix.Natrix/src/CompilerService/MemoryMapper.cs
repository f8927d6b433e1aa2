/*
 * Assigns byte offsets to array buffers across all functions in two passes. The counting pass
 * records how many call and loop references each source buffer gets. The allocating pass gives a
 * buffer an offset at its first reference and, for the Buffer segment only, frees it once its
 * count reaches zero. Each MemorySegment has its own best-fit allocator. Offsets end up in
 * MappedMemory, and each segment's block size and peak usage end up in Segments. Buffers are
 * always reduced to their SourceBuffer, so views of one buffer share a single offset and a single
 * count.
 */
using System.Collections.Generic;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.CompilerService
{
	public class MemoryMapper : StatementTraverser
	{
		public Dictionary<MemorySegment, MemorySegmentInfo> Segments { get; private set; }
		public IReadOnlyDictionary<IArrayBuffer, long> MappedMemory => _memoryMap;

		private enum MemoryMapperPass
		{
			Count,
			Allocate,
		}

		private Dictionary<MemorySegment, IAllocator> _allocators;
		private readonly Dictionary<IArrayBuffer, int> _refCount;
		private Dictionary<IArrayBuffer, long> _memoryMap;
		private readonly Stack<DynamicFunction> _functionStack;
		private MemoryMapperPass _pass;
		private readonly ILinkedExternalCalls _calls;

		public MemoryMapper(ILinkedExternalCalls calls)
		{
			_calls = calls;
			_refCount = new Dictionary<IArrayBuffer, int>();
			_functionStack = new Stack<DynamicFunction>();
			_memoryMap = new Dictionary<IArrayBuffer, long>();
			Reset();
		}

		/// <summary>
		/// Called from the constructor; sets up one BestFit allocator for every MemorySegment
		/// value.
		/// </summary>
		private void Reset()
		{
			Segments = new Dictionary<MemorySegment, MemorySegmentInfo>();
			_memoryMap = new Dictionary<IArrayBuffer, long>(_memoryMap);
			_functionStack.Clear();

			_allocators = new Dictionary<MemorySegment, IAllocator>();
			foreach (MemorySegment segment in System.Enum.GetValues(typeof(MemorySegment)))
			{
				_allocators.Add(segment, new BestFit());
			}
		}

		public void MapMemory(IEnumerable<DynamicFunction> functions)
		{
			// References are counted over all functions first, so a buffer used by several
			// functions stays allocated, at one offset, from its first use to its last.
			_pass = MemoryMapperPass.Count;
			foreach (var function in functions)
			{
				TraverseFunction(function);
			}

			foreach (var function in functions)
			{
				_pass = MemoryMapperPass.Allocate;
				TraverseFunction(function);

				// Rebuilt after each function from the allocators' running totals, so after the
				// last function it covers every function; segments with a block size of zero are
				// left out.
				Segments.Clear();
				foreach (var allocator in _allocators)
				{
					if (allocator.Value.BlockSize > 0)
					{
						Segments.Add(allocator.Key,
							new MemorySegmentInfo(allocator.Value.BlockSize, allocator.Value.PeakUsage));
					}
				}
			}

			// Every Buffer-segment allocation must be freed by the end of the last function;
			// other segments are never released.
			var leak = _allocators[MemorySegment.Buffer].Current;
			if (leak != 0)
			{
				throw new System.InvalidOperationException($"Not all memory have been returned. {leak} bytes left.");
			}
		}

		private void CountReference(IArrayBuffer memory)
		{
			memory = memory.SourceBuffer;
			// A buffer not seen yet reads as 0, so its first reference stores 1.
			_refCount.TryGetValue(memory, out var count);
			_refCount[memory] = count + 1;
		}

		private void Allocate(IArrayBuffer memory)
		{
			memory = memory.SourceBuffer;

			var mem = _allocators[memory.Segment].Allocate(memory.ByteSize);
			// Add throws on a second mapping of the same buffer; PreReference checks the map first
			// to avoid this.
			_memoryMap.Add(memory, mem);
		}

		private void Release(IArrayBuffer memory)
		{
			memory = memory.SourceBuffer;

			// A buffer passed to three calls counts 3 and is freed after the post-reference of the
			// third call.
			var newCount = _refCount[memory] - 1;
			_refCount[memory] = newCount;

			if (newCount == 0)
			{
				_allocators[memory.Segment].Free((int)_memoryMap[memory]);
			}
		}

		/// <summary>
		/// For external calls, only arguments named by the linked implementation's parameters
		/// count; for other calls, every argument counts. An iterator parameter stands for its
		/// source buffer. The sequence is enumerated once before and once after the call body.
		/// </summary>
		private IEnumerable<IArrayBuffer> GetMemoryArguments(FunctionCall call)
		{
			if (call.Function is ExternalFunction)
			{
				if (!_calls.TryGetValue(call, out var impl))
				{
					throw new DrarelixException("Missing function link.");
				}

				foreach (var argument in impl.Parameters)
				{
					IExpression expression = call.GetArgument(argument.Parameter.Name).Value;
					IteratorParameter parameter = expression as IteratorParameter;
					if (parameter != null)
					{
						expression = parameter.Source;
					}

					var arrayBuffer = expression as IArrayBuffer;

					if (arrayBuffer != null)
					{
						yield return arrayBuffer;
					}
				}
			}
			else
			{
				foreach (var argument in call.Arguments)
				{
					IExpression expression = argument.Value;
					IteratorParameter parameter = expression as IteratorParameter;
					if (parameter != null)
					{
						expression = parameter.Source;
					}

					var arrayBuffer = expression as IArrayBuffer;

					if (arrayBuffer != null)
					{
						yield return arrayBuffer;
					}
				}
			}
		}

		protected override void TraverseFunction(DynamicFunction function)
		{
			_functionStack.Push(function);
			base.TraverseFunction(function);
			// The popped function must be the one pushed, or the walk is out of step.
			if (_functionStack.Pop() != function)
			{
				throw new DrarelixException("Assert failed.");
			}
		}

		/// <summary>
		/// Iterator sources are referenced before the body and released after it, so they stay
		/// allocated for the whole loop.
		/// </summary>
		protected override void TraverseStatement(LoopStatement loop)
		{
			foreach (var param in loop.Iterators)
			{
				PreReference(param.Source);
			}

			foreach (var statement in loop.Body)
			{
				TraverseStatement(statement);
			}

			foreach (var param in loop.Iterators)
			{
				PostReference(param.Source);
			}
		}

		protected override void TraverseStatement(FunctionCall call)
		{
			// Bounds calls are skipped entirely: they count no references and their body is not
			// walked.
			if (call.Function.Name == "Core.Base.Bounds")
			{
				return;
			}

			foreach (var argument in GetMemoryArguments(call))
			{
				PreReference(argument);
			}

			// Arguments are held while the callee's body is walked, so buffers the callee
			// allocates cannot overlap them.
			base.TraverseStatement(call);

			foreach (var argument in GetMemoryArguments(call))
			{
				PostReference(argument);
			}
		}

		private void PreReference(IArrayBuffer buffer)
		{
			buffer = buffer.SourceBuffer;

			switch (_pass)
			{
				case MemoryMapperPass.Count:
					CountReference(buffer);
					break;
				case MemoryMapperPass.Allocate:
					if (!_memoryMap.ContainsKey(buffer))
					{
						Allocate(buffer);
					}

					break;
			}
		}

		private void PostReference(IArrayBuffer buffer)
		{
			buffer = buffer.SourceBuffer;

			switch (_pass)
			{
				case MemoryMapperPass.Count:
					break;
				case MemoryMapperPass.Allocate:
					// Only Buffer-segment memory is freed; buffers in other segments keep their
					// offsets.
					if (buffer.Segment == MemorySegment.Buffer)
					{
						Release(buffer);
					}

					break;
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}
	}
}
