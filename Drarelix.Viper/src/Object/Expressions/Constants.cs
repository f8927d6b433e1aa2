/*
 * Defines the constant-expression interface with an optional string form, and a converter that
 * maps runtime values to expression nodes.
 */
using Brirotra;

namespace Drarelix.Viper.Object.Expressions;

public interface ICompileConstant : IExpression
{
    public string? StringValue { get; }
}

public static class ConstantTool
{
    public static IExpression ToExpression(object? value)
    {
        // Case order matters: scalars, strings, bools and Shape come first; tensors and existing
        // expressions pass through unchanged; null, ShapeBroadcast and any other Array become
        // NullConstant; ImValueType becomes its Int32 value; anything else throws
        // ArgumentException.
        return value switch
        {
            int v => new Int32Constant(v),
            long v => new Int64Constant(v),
            float v => new FloatConstant(v),
            double v => new DoubleConstant(v),
            string v => new StringConstant(v),
            bool v => new BoolConstant(v),
            Shape s => new ShapeConstant(s),
            ITensor t => t,
            null => new NullConstant(), // Yes! Nulls are valid constants. 
            ShapeBroadcast _ => new NullConstant(), 
            Array _ => new NullConstant(),
            IExpression constant => constant,
            ImValueType v => new Int32Constant((int)v),
            IDictionary<string, string> v => new SettingsDictionaryConstant(v),
            _ => throw new ArgumentException(),
        };
    }
}
