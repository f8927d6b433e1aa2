/*
 * Base of the implementation constraints: each subclass validates against values the parser can
 * resolve, describes itself through the same parser, and may mark itself as a quantization
 * constraint.
 */
using System;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

public abstract class ImplementationConstraint
{
    public abstract ConstraintResult Validate(IExpressionParser parser);
    public abstract string ToString(IExpressionParser parser);
    public virtual bool IsQuantizationConstraint => false;

    /// <summary>
    /// Throws FormatException when the name is unknown or is bound to something other than an array
    /// buffer.
    /// </summary>
    protected static IArrayBuffer ResolveTensor(IExpressionParser parser, string name)
    {
        if (!parser.TryGetValue(name, out var input))
        {
            throw new FormatException("Unable to resolve tensor " + name + ".");
        }

        if (input is not IArrayBuffer inputTensor)
        {
            throw new FormatException($"Expected tensor, got {input.GetType().Name}.");
        }

        return inputTensor;
    }
}
