using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.Object
{
    /// <summary>
    /// A compiled ObjectFile
    /// </summary>
    public class ObjectFile
    {
        /// <summary>
        /// ID of the source Model
        /// </summary>
        public Guid ModelId { get; set; }

        /// <summary>
        /// Model initialization funtion
        /// </summary>
        public DynamicFunction InitFunction { get; }

        /// <summary>
        /// Sample input function
        /// </summary>
        public DynamicFunction InputFunction { get; }

        /// <summary>
        /// Results output function
        /// </summary>
        public DynamicFunction OutputFunction { get; }

        /// <summary>
        /// A mapping of all the data (segment, offset) found in the object file
        /// </summary>
        public IReadOnlyDictionary<IArrayBuffer, long> MemoryMap { get; }

        /// <summary>
        /// A collection of all external calls linked to this object file
        /// </summary>
        public ILinkedExternalCalls Calls { get; }

        /// <summary>
        /// A collection of all container functions
        /// </summary>
        public IReadOnlyList<DynamicFunction> Functions { get; }

        /// <summary>
        /// A set of memory segments and their usage
        /// </summary>
        public IReadOnlyDictionary<MemorySegment, MemorySegmentInfo> MemorySegments { get; }

        /// <summary>
        /// Log to include in the file
        /// </summary>
        public List<CompileMessage> Log { get; }

        /// <summary>
        /// Construct a new ObjectFile
        /// </summary>
        public ObjectFile(Guid modelId, DynamicFunction initFunction, DynamicFunction inputFunction, DynamicFunction outputFunction, IReadOnlyDictionary<IArrayBuffer, long> memoryMap, IReadOnlyDictionary<MemorySegment, MemorySegmentInfo> memorySegments, ILinkedExternalCalls calls, IEnumerable<DynamicFunction> functions, IEnumerable<CompileMessage> log)
        {
            ModelId = modelId;
            InitFunction = initFunction;
            InputFunction = inputFunction;
            OutputFunction = outputFunction;
            Calls = calls;
            Functions = functions.ToList();
            MemoryMap = memoryMap;
            MemorySegments = memorySegments;
            Log = log.ToList();
        }

        /// <summary>
        /// Return a new MetaData with the merged meta data of all functions
        /// </summary>
        /// <returns>A merged MetaData</returns>
        public MetaData GetMergedMetaData()
        {
            var mergedMeta = new MetaData();
            foreach (var function in Functions)
            {
                // Merged in function list order, so a later function overrides an earlier one on
                // the same object key.
                mergedMeta.UnionWith(function.Meta);
            }
            return mergedMeta;
        }
    }
}
