namespace Drarelix.Natrix.Object.Expressions;

/// <summary>
/// A lazily evaluated expression.
/// </summary>
public class LazyExpression : IExpression
{
    public string Expression { get; }

    public LazyExpression(string expression)
    {
        Expression = expression;
    }
}
