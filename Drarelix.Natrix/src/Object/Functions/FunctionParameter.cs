using Drarelix.Natrix.Object.Expressions;
using System;

namespace Drarelix.Natrix.Object.Functions
{
    public class FunctionParameter
    {
        /// <summary>
        /// Name of the function parameter as visible inside function body.
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// Parameter attributes.
        /// </summary>
        public ParameterAttributes Attributes { get; set; }
        /// <summary>
        /// Owner function.
        /// </summary>
        public Function OwnerFunction { get; }
        /// <summary>
        /// Assigned buffer in a call context or declared one 
        /// in function context.
        /// </summary>
        public IArrayBuffer Assignment { get; set; }

        /// <summary>
        /// The owner is fixed for the parameter's lifetime; the bound buffer can be replaced later
        /// through Assignment.
        /// </summary>
        public FunctionParameter(Function ownerFunction, string name, ParameterAttributes attributes, IArrayBuffer bound = null)
        {
            OwnerFunction = ownerFunction;
            Name = name;
            Attributes = attributes;
            Assignment = bound;
        }

        public override string ToString()
        {
            // Shows the attribute flags before the name, for example "[Input] x".
            return $"[{Attributes}] {Name}";
        }
    }
}
