/*
 * A parsed expression evaluated against an IExpressionParser, lazily when requested.
 */
namespace Drarelix.Natrix.Utils;

public interface IResourceExpression
{
    object Evaluate(IExpressionParser environment, bool evalLazy = false);
}
