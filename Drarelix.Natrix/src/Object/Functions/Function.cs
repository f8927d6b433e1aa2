/*
 * Holds the name and named parameter list shared by all function kinds, and builds the readable
 * signature used in messages and ToString. Parameters are created through the Declare methods,
 * which go through a private Add that rejects a repeated name, so names stay unique and a lookup
 * by name finds at most one match. Input and output declarations also bind a buffer and move it to
 * the stack segment.
 */
using Drarelix.Natrix.Object.Expressions;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.Object.Functions
{
    public abstract class Function
    {
        private readonly List<FunctionParameter> _parameters;

        /// <summary>
        /// Name of the function.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// All function parameters.
        /// </summary>
        public virtual IEnumerable<FunctionParameter> Parameters
        {
            // Subclasses can override this property; Signature reads it, while HasParameter and
            // TryGetParameter search the private list directly.
            get { return _parameters; }
        }
        /// <summary>
        /// Function description
        /// </summary>
        public string Description { get; set; }
        public FunctionAttributes Attributes { get; set; }

        /// <summary>
        /// Constructor, which creates a function with the given name
        /// and no parameters.
        /// </summary>
        /// <param name="name"></param>
        public Function(string name)
        {
            Name = name;
            _parameters = new List<FunctionParameter>();
        }

        public FunctionParameter DeclareParameter(string name, ParameterAttributes attributes)
        {
            var result = new FunctionParameter(this, name, attributes);
            Add(result);
            return result;
        }

        public FunctionParameter DeclareInputParameter(string name, IArrayBuffer buffer)
        {
            // Declaring first means a duplicate name throws before the caller's buffer has its
            // segment changed.
            var result = DeclareParameter(name, ParameterAttributes.Input);
            result.Assignment = buffer;
            buffer.Segment = MemorySegment.Stack;
            return result;
        }

        public FunctionParameter DeclareOutputParameter(string name, IArrayBuffer buffer)
        {
            var result = DeclareParameter(name, ParameterAttributes.Output);
            result.Assignment = buffer;
            buffer.Segment = MemorySegment.Stack;
            return result;
        }

        public bool HasParameter(string name)
        {
            return _parameters.Any(x => x.Name == name);
        }

        public bool TryGetParameter(string name, out FunctionParameter result)
        {
            // Cannot throw for multiple matches because Add keeps names unique; an unknown name
            // yields null and false.
            result = _parameters.SingleOrDefault(x => x.Name == name);
            return result != null;
        }

        private void Add(FunctionParameter param)
        {
            // Name comparison is ordinal and case-sensitive, so x and X may both be declared.
            if (_parameters.Any(x => x.Name == param.Name))
                throw new System.ArgumentException($"Parameter {param.Name} already exist.");
            _parameters.Add(param);
        }


        /// <summary>
        /// Get human readable signature of the function.
        /// </summary>
        public string Signature
        {
            get
            {
                return $"{Name}({string.Join(", ", Parameters.Select(x => x.Name))})";
            }
        }

        public override string ToString()
        {
            return Signature;
        }
    }
}
