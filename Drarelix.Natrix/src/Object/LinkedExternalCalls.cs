using System.Collections.Generic;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.Object
{
    /// <summary>
    /// Represents linked external FunctionCall statements to the backing LibaryFunctions
    /// </summary>
    public class LinkedExternalCalls : Dictionary<FunctionCall, FunctionImplementation>, ILinkedExternalCalls
    {
        /// <summary>
        /// Clone to prevent original data from modification
        /// </summary>
        /// <returns>A clone of self</returns>
        public LinkedExternalCalls Clone()
        {
            // Shallow copy: keys and implementations are shared, only the dictionary itself is
            // new.
            var newCalls = new LinkedExternalCalls();
            foreach (var pair in this)
            {
                newCalls.Add(pair.Key, pair.Value);
            }
            return newCalls;
        }
    }
}
