/*
 * Converts a plain value into an expression node through an extension method on object.
 */
namespace Drarelix.Natrix.Object.Expressions;

public static class ConstantTool
{
    public static IExpression ToExpression(this object value)
    {
        // Buffers and expressions pass through unchanged. Null, ShapeBroadcast, Regularizer and
        // arrays all become NullConstant, and any other type throws ArgumentException.
        return value switch
        {
            int i => new Int32Constant(i),
            long l => new Int64Constant(l),
            float f => new FloatConstant(f),
            double d => new DoubleConstant(d),
            string s => new StringConstant(s),
            bool b => new BoolConstant(b),
            Shape s => new ShapeConstant(s),
            IArrayBuffer buffer => buffer,
            null => new NullConstant(),
            ShapeBroadcast or Regularizer or Array => new NullConstant(),
            IExpression e => e,
            _ => throw new ArgumentException(),
        };
    }
}
