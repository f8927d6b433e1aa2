using System.Collections.Generic;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.Object
{
    /// <summary>
    /// Links external FunctionCall statements to the implementations chosen for them.
    /// </summary>
    public interface ILinkedExternalCalls : IDictionary<FunctionCall, FunctionImplementation>
    {
    }
}
