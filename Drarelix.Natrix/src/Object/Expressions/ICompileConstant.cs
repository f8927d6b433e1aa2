/*
 * An expression that also exposes its value as a string.
 */
namespace Drarelix.Natrix.Object.Expressions;

public interface ICompileConstant : IExpression
{
    string StringValue { get; }
}
