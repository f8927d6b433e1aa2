/*
 * Holds a deferred constant: the argument expression strings are evaluated by the parser and
 * passed to a delegate, and its array result becomes the buffer's initial values, shape and
 * element type.
 */
using Brirotra;
using Drarelix.Viper.Parser;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.Object.Expressions;

public class ComputedConstant : IExpression
{
    private string[] _arguments;
    private Func<object?[], object?> _execute;
    private IExpressionParser _parser;

    public ITensor Buffer { get; }

    public ComputedConstant(Func<object?[], object?> execute, IExpressionParser parser, string[] arguments, ITensor buffer)
    {
        Buffer = buffer;
        _arguments = arguments;
        _execute = execute;
        _parser = parser;
    }

    public void Compute()
    {
        // A non-null InitValues means the buffer is already filled; a null delegate result leaves
        // it null, so the next call runs again.
        if (Buffer.InitValues != null)
        {
            return; // Compute only once
        }

        var args = _arguments
            .Select(e => _parser.Evaluate(e, true))
            .ToArray();
        // The result is cast to Array, so a non-null, non-array result throws
        // InvalidCastException.
        var result = (Array?)_execute(args);
        
        Buffer.InitValues = result;

        // Shape and Type are updated only for a non-null result; otherwise the buffer keeps its
        // earlier values.
        if (result != null)
        {
            Buffer.Shape = new Shape(result);
            Buffer.Type = result.GetValueType();
        }
    }
}
