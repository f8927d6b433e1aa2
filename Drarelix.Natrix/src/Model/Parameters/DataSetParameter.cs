/*
 * A parameter naming a resource by key, with expressions for its shape and for the condition under
 * which it applies. The expressions are kept as unevaluated strings, and there is no default
 * value.
 */
namespace Drarelix.Natrix.Model.Parameters
{
    public class DataSetParameter
        : UnitParameter
    {
        public string ResourceKey { get; }

        public string ConditionalExpression { get; }

        public string ShapeExpression { get; }

        public DataSetParameter(string name, string displayName, string description, int sortOrder, Unit owner, string resourceKey, string conditionalExpression, string shapeExpression)
            : base(name, displayName, description, sortOrder, owner)
        {
            ResourceKey = resourceKey;
            ShapeExpression = shapeExpression;
            ConditionalExpression = conditionalExpression;
        }


        public override object GetDefaultValue()
        {
            return null;
        }
    }
}
