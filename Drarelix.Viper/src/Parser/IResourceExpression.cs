/*
 * Parsed expression that evaluates against an IExpressionParser as its environment, optionally
 * lazily.
 */
namespace Drarelix.Viper.Parser
{
    public interface IResourceExpression
    {
        object Evaluate(IExpressionParser environment, bool evalLazy = false);
    }
}
