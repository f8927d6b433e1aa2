/*
 * Pairs a function parameter with the alias an implementation uses for it; call arguments are
 * found through the parameter's name.
 */
using System;

namespace Drarelix.Natrix.Object.Functions
{
    public class ImplementationParameter
    {
        public string Alias { get; set; }
        public FunctionParameter Parameter { get; set; }

        public ImplementationParameter(FunctionParameter parameter, string alias)
        {
            Parameter = parameter;
            Alias = alias;
        }
    }
}
