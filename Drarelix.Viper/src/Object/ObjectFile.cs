/*
 * Holds the result of compiling a model: its generated functions, a per-tensor memory map, the
 * memory segments with their sizes, the linked external calls, the compile log and extra include
 * fragments. The constructor snapshots the function, log and include sequences into new lists. The
 * dictionaries and the call map are kept as the references passed in. Metadata lives on each
 * function and is merged only on request.
 */
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Viper.Object
{
	public class ObjectFile
	{
		public Guid ModelId { get; set; }

        public EdgeApi EdgeApi { get; }

        public IReadOnlyList<StatementListFunction> Functions { get; }

		public IReadOnlyDictionary<ITensor, long> MemoryMap { get; }

        public IReadOnlyDictionary<MemorySegment, MemorySegmentInfo> MemorySegments { get; }
		
		public ILinkedExternalCalls Calls { get; }

		public List<CompileMessage> Log { get; }

		public List<CIncludeFragment> DynamicIncludes { get; }

		public ObjectFile(Guid modelId, EdgeApi api, IReadOnlyDictionary<ITensor, long> memoryMap, IReadOnlyDictionary<MemorySegment, MemorySegmentInfo> memorySegments, ILinkedExternalCalls calls, IEnumerable<StatementListFunction> functions, IEnumerable<CompileMessage> log, IEnumerable<CIncludeFragment> dynamicIncludes)
        {
            EdgeApi = api;
            ModelId = modelId;
			Calls = calls;
			Functions = functions.ToList();
			MemoryMap = memoryMap;
			MemorySegments = memorySegments;
			Log = log.ToList();
			DynamicIncludes = dynamicIncludes.ToList();
		}

        /// <summary>
        /// Unions every function's Meta into a new MetaData in list order, so when two functions
        /// set the same key the later function's value wins.
        /// </summary>
        public MetaData GetMergedMetaData()
        {
            MetaData result = new MetaData();

            foreach (var f in Functions)
            {
                result.UnionWith(f.Meta);
            }

            return result;
        }
    }
}
