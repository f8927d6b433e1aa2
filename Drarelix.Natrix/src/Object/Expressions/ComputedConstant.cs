/*
 * Fills a buffer's initial values on demand. Compute evaluates each argument string through the
 * parser, passes the results in order to the supplied function, and stores the returned array in
 * the buffer.
 */
using System;
using System.Linq;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Expressions
{
    /// <summary>
    /// A constant array whose values are computed from evaluated arguments
    /// </summary>
    public class ComputedConstant : IExpression
    {
        private string[] _arguments;
        private Func<object[], object> _execute;
        private IExpressionParser _parser;

        public IArrayBuffer Buffer { get; }

        public ComputedConstant(Func<object[], object> execute, IExpressionParser parser, string[] arguments, IArrayBuffer buffer)
        {
            Buffer = buffer;
            _arguments = arguments;
            _execute = execute;
            _parser = parser;
        }

        public void Compute()
        {
            // Returns early once the buffer holds values, so repeated calls do not evaluate again.
            // A null result leaves the buffer empty, so the next call runs again.
            if (Buffer.InitValues != null) return;
            var args = _arguments.Select(e => _parser.Evaluate(e, true)).ToArray();
            var value = (Array)_execute.Invoke(args);
            Buffer.InitValues = value;
            if (value != null)
            {
                // The shape and element type are taken from the returned array and replace what
                // the buffer had before.
                Buffer.Shape = new Shape(value);
                Buffer.Type = value.GetValueType();
            }
        }
    }
}
