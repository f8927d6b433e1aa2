/*
 * Holds the settings the C writers read: memory and handle names, prefixes for internal and
 * external symbols, whether to write a header, extra header fragments and notes. The constructor
 * fills in the defaults.
 */
using System;
using System.Collections.Generic;
using Drarelix.Viper.Fragments;

namespace Drarelix.Viper.CodeGen.C
{
    public class COptions
    {
        public string BufferMemory { get; set; }
        public string StateMemory { get; set; }
        public string HandleName { get; set; }
        public string InternalPrefix { get; set; }
        public string ExternalPrefix { get; set; }
        public bool WriteHeader { get; set; }
        public string StateMemorySectionName { get; set; }
        /// <summary>
        /// This list has no setter, so callers add to the list the constructor creates; HFileWriter
        /// appends each fragment's code to the header verbatim.
        /// </summary>
        public IList<CodeFragment> ExtraHeaderFileFragments { get; }
        public IEnumerable<string> Notes { get; set; }
        public bool UseModelMemorySection { get; set; }

        public COptions()
        {
            InternalPrefix = "_";
            // HFileWriter upper-cases this prefix to build macro names, e.g. "IMAI_" +
            // "RET_SUCCESS" gives IMAI_RET_SUCCESS.
            ExternalPrefix = "IMAI_";
            BufferMemory = "buffer";
            StateMemory = "state";
            HandleName = "handle";
            WriteHeader = true;
            StateMemorySectionName = null;
            ExtraHeaderFileFragments = new List<CodeFragment>();
            Notes = Array.Empty<string>();
        }
    }
}
