using System.Collections.Generic;
using Drarelix.Natrix.ResourceManager.CodeResources;

namespace Drarelix.Natrix.Backends.C
{
    /// <summary>
    /// Options used by the <see cref="CFileWriter"/> and <see cref="CHeaderWriter"/> classes.
    /// </summary>
    public class COptions
    {
        // General 

        /// <summary>
        /// Gets or sets a value indicating whether the source code should be in the form of class functions.
        /// </summary>
        public bool ObjectOriented { get; set; }

        /// <summary>
        /// Gets or sets the handle name to use if no project file is available.
        /// </summary>
        public string HandleName { get; set; }

        // Memory settings

        /// <summary>
        /// Gets or sets the function parameter name to use for the temporary memory.
        /// </summary>
        public string BufferMemory { get; set; }

        /// <summary>
        /// Gets or sets the function parameter name to use for the permanent memory.
        /// </summary>
        public string StateMemory { get; set; }


        // Naming convention

        /// <summary>
        /// Gets or sets the prefix used for functions and variables that should not be accessible outside of the C-module.
        /// </summary>
        public string InternalPrefix { get; set; }

        /// <summary>
        /// Gets or sets the prefix used for functions and variables that should be accessible outside of the C-module.
        /// </summary>
        public string ExternalPrefix { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the code writer should add additional debug information.
        /// </summary>
        public bool WriteDebugComments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the code writer writes the header.
        /// </summary>
        public bool WriteHeader { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the code writer write the stats header.
        /// </summary>
        public bool WriteStatsHeader { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the code writer should write macros with the statistics.
        /// </summary>
        public bool WriteStatsDefines { get; set; }

        /// <summary>
        /// Gets a list extra source-code that should be put in the central header file.
        /// </summary>
        public IList<CodeFragment> ExtraHeaderFileFragments { get; }

        /// <summary>
        /// Initializes a new <see cref="COptions"/> class.
        /// </summary>
        public COptions()
        {
            // Defaults: the prefix is "_" for internal names, and the memory parameters are named
            // "buffer" and "state".
            ExternalPrefix = "IMAI_";
            InternalPrefix = "_";
            WriteDebugComments = false;
            BufferMemory = "buffer";
            StateMemory = "state";
            ObjectOriented = false;
            HandleName = "handle";
            // The header, the statistics table and the statistics macros are all written unless
            // they are switched off.
            WriteHeader = true;
            WriteStatsHeader = true;
            WriteStatsDefines = true;
            // The list is created here and exposed without a setter; callers add fragments to it.
            ExtraHeaderFileFragments = new List<CodeFragment>();
        }
    }
}
