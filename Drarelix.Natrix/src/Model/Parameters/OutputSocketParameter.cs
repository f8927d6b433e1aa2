/*
 * Describes an output socket with expression strings for its shape, type and rate and for the
 * condition under which it exists, plus its pipe name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Natrix.Model.Parameters
{
    public class OutputSocketParameter
        : UnitParameter
    {
        public string ShapeExpression { get; }

        public string TypeExpression { get; }

        public string RateExpression { get; }

        public string ConditionalExpression { get; }

        public string Pipe { get; }

        /// <summary>
        /// The arguments map in order (shape, type, rate, conditional, pipe) onto the *Expression
        /// properties and Pipe.
        /// </summary>
        public OutputSocketParameter(string name, string displayName, string description, int sortOrder, Unit owner, string shape, string type, string rate, string conditional, string pipe)
            : base(name,displayName, description, sortOrder, owner)
        {
            ShapeExpression = shape;
            TypeExpression = type;
            RateExpression = rate;
            ConditionalExpression = conditional;
            Pipe = pipe;
        }

        public override string ToString()
        {
            // TypeExpression and RateExpression are not included in this text.
            return $"{Name} shape='{ShapeExpression}', pipe={Pipe}, conditional='{ConditionalExpression}'";
        }

        public override  object GetDefaultValue()
        {
            return null;
        }
    }
}
