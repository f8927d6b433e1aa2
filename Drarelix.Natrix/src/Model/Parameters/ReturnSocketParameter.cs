/*
 * Describes a return socket by its pipe name and shape expression; ToString shows only the name
 * and the pipe.
 */
using Drarelix.Natrix.Object.Functions;

namespace Drarelix.Natrix.Model.Parameters
{
    public class ReturnSocketParameter
        : UnitParameter
    {
        public string Pipe { get; }

        public string ShapeExpression { get; }

        /// <summary>
        /// Not set by the constructor; it stays null until assigned, unlike the read-only
        /// properties.
        /// </summary>
        public string ParameterOverrideExpression { get; set; }


        public ReturnSocketParameter(string name, string displayName, string description, int sortOrder, Unit owner, string pipe, string shapeExpression)
            
            : base(name,displayName, description, sortOrder, owner)
        {
            Pipe = pipe;
            ShapeExpression = shapeExpression;
        }

        public override string ToString()
        {
            return Name + ", pipe=" + Pipe;
        }

        public override  object GetDefaultValue()
        {
            return null;
        }
    }
}
