namespace Drarelix.Natrix.Object.Expressions;

/// <summary>
/// A value that can stand as an argument of a call: a buffer, a constant or a parameter.
/// </summary>
public interface IExpression
{
}
