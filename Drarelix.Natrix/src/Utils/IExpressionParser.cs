using System.Collections.Generic;

namespace Drarelix.Natrix.Utils;

public interface IExpressionParser
{
    /// <summary>
    /// When evalLazy is true, evaluation can be deferred.
    /// </summary>
    public object Evaluate(string expression, bool evalLazy = false);

    /// <summary>
    /// When interpolation fails, errorString is put in place of the failed part.
    /// </summary>
    public string InterpolateString(string str, string errorString = "<###>");

    public Dictionary<string, object> Values { get; }
    public IResourceExpression Parse(string expression);

    /// <summary>
    /// Tries to perform the named function.
    /// </summary>
    /// <param name="name">Name of the function.</param>
    /// <param name="result">The result of the function.</param>
    /// <param name="args">Argument values.</param>
    /// <returns>Success or Failure.</returns>
    public bool TryRunFunctionLazy(string name, out object result, params IResourceExpression[] args);

    /// <summary>
    /// Runs a named function.
    /// </summary>
    /// <param name="name">Name of the function.</param>
    /// <param name="args">Argument values.</param>
    /// <returns>The result of the function</returns>
    public object RunFunction(string name, params object[] args);

    public bool TryGetValue(string name, out object output);

    public object GetValue(string name);

    public void SetValue(string name, object value);

    public void SetValues(IDictionary<string, object> values);
}
