/*
 * Wraps a Shape as a compile constant; StringValue uses GetShapeString, while ToString uses the
 * shape's own ToString.
 */
using Brirotra;

namespace Drarelix.Viper.Object.Expressions;

public class ShapeConstant : ICompileConstant
{
    public Shape Value { get; }
    public string? StringValue => Value.GetShapeString();

    public ShapeConstant(Shape value)
    {
        Value = value;
    }

    public override string ToString()
    {
        return Value.ToString();
    }
}
