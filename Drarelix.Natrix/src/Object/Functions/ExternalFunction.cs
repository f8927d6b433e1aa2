/*
 * Stands for a function whose body comes from implementations registered through Add, kept in
 * insertion order with no duplicate check, each carrying code, language and constraints for
 * callers to list and filter.
 */
using System.Collections.Generic;

namespace Drarelix.Natrix.Object.Functions
{
    public class ExternalFunction : Function
    {
        private readonly List<FunctionImplementation> _implementations;

        public IReadOnlyList<FunctionImplementation> Implementations
        {
            get { return _implementations; }
        }

        public ExternalFunction(string name) : base(name)
        {
            _implementations = new List<FunctionImplementation>();
        }

        public void Add(FunctionImplementation implementation)
        {
            _implementations.Add(implementation);
        }

        public override string ToString()
        {
            return "[External] " + base.ToString();
        }

    }
}
