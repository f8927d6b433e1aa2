/*
 * Wraps a Shape as a compile constant. StringValue renders it through GetShapeString with "(", ")"
 * and "," as delimiters, while ToString uses the Shape's own ToString.
 */
namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// A shape expression
    /// </summary>
    public class ShapeConstant : ICompileConstant
    {
        public Shape Value { get; }

        public string StringValue => Value.GetShapeString("(", ")", ",");

        public ShapeConstant(Shape value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
