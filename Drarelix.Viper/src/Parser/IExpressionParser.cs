/*
 * Expression evaluator contract. It evaluates strings directly or parses them into
 * IResourceExpression objects that evaluate against a parser. It runs named functions eagerly or
 * lazily, interpolates strings with "<###>" as the default error text, and gets and sets named
 * values singly or in bulk.
 */
using Brirotra.Logger;
using System.Collections.Generic;

namespace Drarelix.Viper.Parser
{
    public interface IExpressionParser
    {
        object Evaluate(string expression, bool evalLazy = false);
        string InterpolateString(string str, string errorString = "<###>");

        Dictionary<string, object> Values { get; }

        IResourceExpression Parse(string expression);
        bool TryRunFunctionLazy(string name, out object result, params IResourceExpression[] args);
        object RunFunction(string name, params object[] args);

        bool TryGetValue(string name, out object output);
        object GetValue(string name);
        void SetValue(string name, object value);
        void SetValues(IReadOnlyDictionary<string, object> values);
    }
}
