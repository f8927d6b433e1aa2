/*
 * Base for implementation constraints, which check against a parser's state and describe
 * themselves through it; derived classes can look up tensors by name.
 */
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Parser;

namespace Drarelix.Viper.Object.Functions.ImplementationConstraints;

public abstract class ImplementationConstraint
{
    public abstract ConstraintResult Validate(IExpressionParser parser);
    public abstract string ToString(IExpressionParser parser);

    /// <summary>
    /// Throws FormatException both when the name is unknown and when it refers to a value that is
    /// not a tensor.
    /// </summary>
    protected static ITensor ResolveTensor(IExpressionParser parser, string name)
    {
        if (!parser.TryGetValue(name, out var v))
        {
            throw new FormatException("Unable to resolve tensor " + name + ".");
        }

        if (v is not ITensor t)
        {
            throw new FormatException("Expected tensor, got " + v.GetType().Name + ".");
        }

        return t;
    }
}
