/*
 * Assigns byte offsets to tensor storage in two walks over the same functions, keyed by each
 * tensor's source buffer so that views share one entry. The count walk adds one reference for
 * every use: each memory argument of a call and each loop iterator's source. The allocate walk
 * gives a buffer an offset from its segment's best-fit allocator on its first use and, for the
 * Buffer segment, frees it after the use that brings its count to zero. Native calls are resolved
 * through the implementations linked in the supplied external calls. Offsets are exposed through
 * MappedMemory, and block size and peak usage per segment through Segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.CompilerService;

/// <summary>
/// Implements a memory mapping algorithm.
///
/// This must be done after memory slots have been optimized as
/// this can influence lifetime analysis.
/// </summary>
public class MemoryMapper : StatementTraverser
{
    /// <summary>
    /// One best-fit allocator for each MemorySegment value; these are never reset between
    /// functions, so peak usage accumulates over the whole run.
    /// </summary>
    private Dictionary<MemorySegment, IAllocator> _allocators;

    /// <summary>
    /// This counts each use of the memory.
    /// </summary>
    private readonly Dictionary<ITensor, int> _refCount;

    /// <summary>
    /// The offset given to each source buffer; it is filled only during the allocate walk.
    /// </summary>
    private Dictionary<ITensor, long> _memoryMap;
    private readonly Stack<StatementListFunction> _functionStack;
    /// <summary>
    /// Chooses what PreReference and PostReference do: count uses or allocate and release.
    /// </summary>
    private MemoryMapperPass _pass;
    private readonly ILinkedExternalCalls _calls;

    private enum MemoryMapperPass
    {
        Count,
        Allocate
    }

    public Dictionary<MemorySegment,MemorySegmentInfo> Segments { get; private set; }
    public IReadOnlyDictionary<ITensor, long> MappedMemory => _memoryMap;

    public MemoryMapper(ILinkedExternalCalls calls)
    {
        _calls = calls;
        _refCount = new Dictionary<ITensor, int>();
        _functionStack = new Stack<StatementListFunction>();
        _memoryMap = new Dictionary<ITensor, long>();
        Reset();
    }

    private void Reset()
    {
        Segments = new Dictionary<MemorySegment, MemorySegmentInfo>();
        // Keeps any existing offsets, copied into a new dictionary.
        _memoryMap = new Dictionary<ITensor, long>(_memoryMap);
        _functionStack.Clear();
        _allocators = new Dictionary<MemorySegment, IAllocator>();
        foreach (MemorySegment segment in Enum.GetValues(typeof(MemorySegment)))
        {
            _allocators.Add(segment, new BestFit());
        }
    }

    public void MapMemory(IEnumerable<StatementListFunction> functions)
    {
        // Both passes walk the functions in the same order, so reference counts from the first
        // pass match the releases in the second. References are counted over all functions first,
        // so a buffer used by several functions stays allocated, at one offset, from its first
        // use to its last.
        _pass = MemoryMapperPass.Count;
        foreach (var fn in functions)
        {
            TraverseFunction(fn);
        }

        foreach (var fn in functions)
        {
            _pass = MemoryMapperPass.Allocate;
            TraverseFunction(fn);
            // Rebuilt after every function from the shared allocators, so the final contents
            // describe the whole run, and segments that never received a block are left out.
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

        // Every use in the Buffer segment is matched by a release, so a nonzero amount here means
        // some buffer's count never reached zero.
        var buffered = _allocators[MemorySegment.Buffer].Current;

        if (buffered != 0)
        {
            throw new InvalidOperationException($"Not all memory have been returned. {buffered} bytes left.");
        }
    }

    private void CountReference(ITensor memory)
    {
        memory = memory.SourceBuffer;

        // A buffer not yet seen starts at zero and so reaches one here.
        _refCount.TryGetValue(memory, out var refCount);

        _refCount[memory] = refCount + 1;
    }

    private void Allocate(ITensor memory)
    {
        memory = memory.SourceBuffer;

        // Only called for a buffer with no offset yet; adding the same buffer twice would throw.
        var offset = _allocators[memory.Segment].Allocate(memory.ByteSize, memory.ByteAlignment);
        _memoryMap.Add(memory, offset);
    }

    private void Release(ITensor memory)
    {
        memory = memory.SourceBuffer;

        var refCount = _refCount[memory] - 1;
        _refCount[memory] = refCount;


        // Example: a buffer used by two calls is counted twice; it is allocated before the first
        // call, drops to one after it, and is freed after the second.
        if (refCount == 0 && _allocators[memory.Segment].Current > 0)
        {
            _allocators[memory.Segment].Free((int)_memoryMap[memory]);
        }
    }

    /// <summary>
    /// Get all memory arguments.
    /// If the function is external, get from the type and not what is supplied. 
    /// This is because the external method may receive a shared struct (e.g. Position)
    /// but should only free the actual memory (e.g. XYZ)
    /// </summary>
    /// <param name="call">Function call</param>
    private IEnumerable<ITensor> GetMemoryArguments(FunctionCall call)
    {
        if (call.Function is NativeFunction)
        {
            if (!_calls.TryGetValue(call, out var impl))
            {
                throw new DrarelixException("Missing function link.");
            }

            foreach (var parameter in impl.Parameters)
            {
                // Arguments are looked up by the names of the linked implementation's parameters,
                // so a call argument that the implementation does not declare is not counted.
                var value = call.GetArgument(parameter.Parameter.Name).Value;
                if (value is IteratorParameter iterator)
                {
                    value = iterator.Source;
                }
                if (value is ITensor memory)
                {
                    yield return memory;
                }
            }
        }
        else
        {
            foreach (var argument in call.Arguments)
            {
                var value = argument.Value;
                if (value is IteratorParameter iterator)
                {
                    value = iterator.Source;
                }
                if (value is ITensor memory)
                {
                    yield return memory;
                }
            }
        }
    }

    /// <summary>
    /// Checks that the walk of the body leaves this same function on top of the stack.
    /// </summary>
    protected override void TraverseFunction(StatementListFunction function)
    {
        _functionStack.Push(function);
        base.TraverseFunction(function);

        if (_functionStack.Pop() != function)
        {
            throw new DrarelixException("Assert failed.");
        }
    }

    /// <summary>
    /// The iterators' sources are held for the whole loop body and released only after the last
    /// statement.
    /// </summary>
    protected override void TraverseStatement(LoopStatement loop)
    {
        foreach (var iterator in loop.Iterators)
        {
            PreReference(iterator.Source);
        }
        foreach (var statement in loop.Body)
        {
            TraverseStatement(statement);
        }
        foreach (var iterator in loop.Iterators)
        {
            PostReference(iterator.Source);
        }
    }

    protected override void TraverseStatement(FunctionCall call)
    {
        // The same sequence is enumerated again after the base handling, so each argument is
        // acquired and released exactly once, and the counts from both walks line up.
        var bufferArgs = GetMemoryArguments(call).ToList();

        foreach (var buffer in bufferArgs)
        {
            PreReference(buffer);
        }

        base.TraverseStatement(call);

        foreach (var memory in GetMemoryArguments(call))
        {
            PostReference(memory);
        }
    }

    private void PreReference(ITensor buffer)
    {
        buffer = buffer.SourceBuffer;
        switch (_pass)
        {
            case MemoryMapperPass.Count:
                CountReference(buffer);
                break;

            case MemoryMapperPass.Allocate:
                // Only the first use allocates; every later use reuses the recorded offset.
                if (!_memoryMap.ContainsKey(buffer))
                {
                    Allocate(buffer);
                }
                break;
        }
    }

    private void PostReference(ITensor buffer)
    {
        buffer = buffer.SourceBuffer;
        switch (_pass)
        {
            case MemoryMapperPass.Count:
                break;

            case MemoryMapperPass.Allocate:
                // Only Buffer-segment memory is released, so other segments keep every allocation
                // until the end.
                if (buffer.Segment == MemorySegment.Buffer)
                {
                    Release(buffer);
                }
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
