/*
 * Turns expression text into a tree of CallExpression, ConstantExpression and VariableReference
 * nodes, then evaluates that tree against this same instance. Parsing is recursive descent:
 * ParseConditional, then ParseBinary one precedence level at a time, then ParseUnary and
 * ParsePrimary. While evaluating, VariableReference reads names from Values, and CallExpression
 * calls back into RunFunction. RunFunction picks the cheapest registered overload and coerces its
 * arguments; if no overload fits, it falls back to TryOperator. Functions and values must be
 * registered before any expression that uses them is evaluated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Drarelix.Natrix.Lexer;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.Utils
{
    /// <summary>
    /// Evaluates the expressions of unit files: numbers, quoted strings, true/false, names,
    /// calls f(a, b), member calls a.f(b) and a.f (both call f with a first), the operators
    /// ! - * / % + - &lt; &gt; &lt;= &gt;= == != &amp;&amp; || and c ? a : b. Functions are
    /// overloaded by argument types; an operator with no matching function falls back to
    /// number, string and equality rules.
    /// </summary>
    public class ExpressionParser : IExpressionParser
    {
        /// <summary>
        /// These characters are passed to the tokenizer as separators. Every bracket and operator
        /// the grammar reads is made of them, and so is the '.' that ParseNumber has to rejoin.
        /// </summary>
        private static readonly char[] Split = "()[],.+-*/%<>=!&|?:".ToCharArray();

        /// <summary>
        /// A name maps to all of its overloads in the order they were added. Adding the same name
        /// again appends an overload instead of replacing the earlier one.
        /// </summary>
        private readonly Dictionary<string, List<Delegate>> _functions = new Dictionary<string, List<Delegate>>();

        /// <summary>
        /// Names read by VariableReference. A value may be a LazyExpression, which is expanded only
        /// when evaluation runs with evalLazy set.
        /// </summary>
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void AddFunction(string name, Delegate function)
        {
            if (!_functions.TryGetValue(name, out var list))
            {
                _functions[name] = list = new List<Delegate>();
            }

            list.Add(function);
        }

        /// <summary>
        /// The text is parsed again on every call; no tree is cached. evalLazy is passed down to
        /// every node.
        /// </summary>
        public object Evaluate(string expression, bool evalLazy = false)
        {
            return Parse(expression).Evaluate(this, evalLazy);
        }

        /// <summary>
        /// Replaces every {expression} in str by its value; a part that fails gives errorString.
        /// </summary>
        public string InterpolateString(string str, string errorString = "<###>")
        {
            // A null input gives null, not an empty string.
            if (str == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            var pos = 0;
            while (pos < str.Length)
            {
                var start = str.IndexOf('{', pos);
                var end = start < 0 ? -1 : str.IndexOf('}', start);
                // If no '{' is left, start is -1, which forces end to -1, so the rest of the text
                // is copied as it is. A '{' with no later '}' behaves the same way, so "a{b" comes
                // back unchanged.
                if (end < 0)
                {
                    sb.Append(str, pos, str.Length - pos);
                    break;
                }

                // Worked example: "x={1+2}!" appends "x=", evaluates "1+2" to 3, then copies "!",
                // giving "x=3!". The first '}' after a '{' always ends the expression.
                sb.Append(str, pos, start - pos);
                try
                {
                    // evalLazy is true here so lazy values are expanded. The invariant culture
                    // makes 1.5 print as "1.5". A null result prints as an empty string.
                    sb.Append(Convert.ToString(Evaluate(str.Substring(start + 1, end - start - 1), true), CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    // Any failure, whether in parsing or in evaluation, replaces only this one
                    // part; the rest of the string is still processed.
                    sb.Append(errorString);
                }

                pos = end + 1;
            }

            return sb.ToString();
        }

        public IResourceExpression Parse(string expression)
        {
            var reader = TokenReader.Parse(expression, "expression", true, Split);
            var result = ParseConditional(reader);
            // Tokens left after a whole conditional expression are an error, so "1 2" is rejected
            // instead of being read as 1.
            if (!reader.IsEof())
            {
                reader.ParseErrorUnexpectedToken("end of expression");
            }

            return result;
        }

        public bool TryRunFunctionLazy(string name, out object result, params IResourceExpression[] args)
        {
            // Every argument is evaluated, with lazy values expanded, before an overload is
            // chosen. Nothing is skipped here, unlike the && and || handling in CallExpression.
            return TryRun(name, args.Select(x => x.Evaluate(this, true)).ToArray(), out result);
        }

        public object RunFunction(string name, params object[] args)
        {
            if (TryRun(name, args, out var result))
            {
                return result;
            }

            // The message lists the runtime type name of each argument, or "null" for a null
            // argument, for example "No function f(Int32, String)."
            throw new FormatException($"No function {name}({string.Join(", ", args.Select(x => x?.GetType().Name ?? "null"))}).");
        }

        public bool TryGetValue(string name, out object output)
        {
            return Values.TryGetValue(name, out output);
        }

        public object GetValue(string name)
        {
            return TryGetValue(name, out var value) ? value : throw new FormatException("Unknown name '" + name + "'.");
        }

        public void SetValue(string name, object value)
        {
            Values[name] = value;
        }

        public void SetValues(IDictionary<string, object> values)
        {
            foreach (var pair in values)
            {
                Values[pair.Key] = pair.Value;
            }
        }

        private bool TryRun(string name, object[] args, out object result)
        {
            // The overload that needs the fewest numeric widenings wins.
            if (_functions.TryGetValue(name, out var list))
            {
                // Overloads that cannot take the arguments have a cost of -1 and are dropped.
                // Example: for f(int) and f(double) called with the int 3, the costs are 0 and 1,
                // so f(int) is chosen. Called with 2.5, f(int) is rejected and f(double) costs 0.
                // OrderBy is stable, so on equal cost the overload added first wins.
                var best = list
                    .Select(f => (f, cost: Cost(f.Method.GetParameters().Select(p => p.ParameterType).ToArray(), args)))
                    .Where(x => x.cost >= 0)
                    .OrderBy(x => x.cost)
                    .Select(x => x.f)
                    .FirstOrDefault();
                if (best != null)
                {
                    var types = best.Method.GetParameters().Select(p => p.ParameterType).ToArray();
                    // Arguments that needed widening are converted to the parameter types before
                    // the call. A long passed to an int parameter goes through Convert.ChangeType,
                    // which throws if the value is out of int range.
                    result = best.DynamicInvoke(args.Select((a, i) => Coerce(a, types[i])).ToArray());
                    return true;
                }
            }

            // This runs when the name has no registration or no overload fits. A registered
            // function therefore takes priority over a built-in operator for the argument types it
            // accepts.
            return TryOperator(name, args, out result);
        }

        private static int Cost(Type[] types, object[] args)
        {
            // The argument count must equal the parameter count exactly.
            if (types.Length != args.Length)
            {
                return -1;
            }

            var cost = 0;
            for (var i = 0; i < args.Length; i++)
            {
                // A null argument matches only a parameter that is not a value type. A non-null
                // argument matches any parameter type it is an instance of, object included, at no
                // cost.
                if (args[i] == null ? types[i].IsValueType : types[i].IsInstanceOfType(args[i]))
                {
                    continue;
                }

                // Each widening adds 1 to the cost. An integral argument (int, long, short or
                // byte) may go to a double, float or int parameter, and a float may go to a double
                // parameter. A double argument is never narrowed.
                if (IsNumber(args[i]) && !(args[i] is double || args[i] is float) && (types[i] == typeof(double) || types[i] == typeof(float) || types[i] == typeof(int)) ||
                    args[i] is float && types[i] == typeof(double))
                {
                    cost++;
                    continue;
                }

                return -1;
            }

            return cost;
        }

        private static object Coerce(object value, Type type)
        {
            // Values that are null or already of the target type pass through unchanged; for
            // example, a byte 5 becomes the int 5.
            return value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static bool IsNumber(object value)
        {
            // Only these six types count as numbers. A decimal or unsigned value falls through to
            // Equals, or matches no operator at all.
            return value is int || value is double || value is float || value is long || value is short || value is byte;
        }

        private static bool TryOperator(string name, object[] args, out object result)
        {
            result = null;
            // "!" applies only to a bool. "neg" is the name ParseUnary gives to prefix minus, so
            // it stays distinct from binary "-".
            if (args.Length == 1 && name == "!" && args[0] is bool b)
            {
                result = !b;
            }
            else if (args.Length == 1 && name == "neg" && IsNumber(args[0]))
            {
                // An int stays an int; any other number becomes a double, so neg of the long 3
                // gives -3.0.
                result = args[0] is int i ? -i : -Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
            }
            else if (args.Length == 2 && (name == "==" || name == "!="))
            {
                // Two numbers are compared as doubles, so 1 == 1.0 is true. Everything else uses
                // object.Equals, so "1" == 1 is false.
                var equal = IsNumber(args[0]) && IsNumber(args[1])
                    ? Convert.ToDouble(args[0], CultureInfo.InvariantCulture) == Convert.ToDouble(args[1], CultureInfo.InvariantCulture)
                    : Equals(args[0], args[1]);
                result = name == "==" ? equal : !equal;
            }
            else if (args.Length == 2 && name == "+" && (args[0] is string || args[1] is string))
            {
                // If either side is a string, both sides are concatenated: "a" + 1 gives "a1", and
                // a null side adds nothing.
                result = Convert.ToString(args[0], CultureInfo.InvariantCulture) + Convert.ToString(args[1], CultureInfo.InvariantCulture);
            }
            else if (args.Length == 2 && IsNumber(args[0]) && IsNumber(args[1]))
            {
                // Two ints use integer arithmetic: 7 / 2 gives 3, and dividing by zero throws. Any
                // other mix is computed as doubles, so 7 / 2.0 gives 3.5.
                if (args[0] is int a && args[1] is int c)
                {
                    result = name switch
                    {
                        "+" => a + c, "-" => a - c, "*" => a * c, "/" => a / c, "%" => a % c,
                        "<" => a < c, ">" => a > c, "<=" => a <= c, ">=" => a >= c, _ => null
                    };
                }
                else
                {
                    var x = Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
                    var y = Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
                    result = name switch
                    {
                        "+" => x + y, "-" => x - y, "*" => x * y, "/" => x / y, "%" => x % y,
                        "<" => x < y, ">" => x > y, "<=" => x <= y, ">=" => x >= y, _ => null
                    };
                }
            }

            // None of these operators produces null, so a null result means no rule applied. The
            // unmatched case inside each switch, such as "&&", also ends up here.
            return result != null;
        }

        private IResourceExpression ParseConditional(TokenReader reader)
        {
            // The condition is parsed at binary level, so a conditional used as a condition needs
            // parentheses. Both branches recurse into ParseConditional, so a ? b : c ? d : e
            // groups as a ? b : (c ? d : e).
            var condition = ParseBinary(reader, 0);
            if (!reader.IsCharacter('?'))
            {
                return condition;
            }

            reader.Advance();
            var whenTrue = ParseConditional(reader);
            Expect(reader, ':');
            return new CallExpression("?:", condition, whenTrue, ParseConditional(reader));
        }

        /// <summary>
        /// Levels run from loosest to tightest binding. The two-character comparisons are listed
        /// ahead of "&lt;" and "&gt;" so FirstOrDefault tries them first.
        /// </summary>
        private static readonly string[][] Levels =
        {
            new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<=", ">=", "<", ">" }, new[] { "+", "-" }, new[] { "*", "/", "%" }
        };

        /// <summary>
        /// Each level reads its operands from the next, tighter level, then loops to build
        /// left-associative trees. For example, 8 - 3 - 2 becomes (8 - 3) - 2, giving 3. In 1 + 2 *
        /// 3, the "+" level reads 2 * 3 as its right operand.
        /// </summary>
        private IResourceExpression ParseBinary(TokenReader reader, int level)
        {
            if (level == Levels.Length)
            {
                return ParseUnary(reader);
            }

            var left = ParseBinary(reader, level + 1);
            while (true)
            {
                var op = Levels[level].FirstOrDefault(reader.IsCharacter);
                if (op == null)
                {
                    return left;
                }

                reader.Advance(op.Length);
                left = new CallExpression(op, left, ParseBinary(reader, level + 1));
            }
        }

        private IResourceExpression ParseUnary(TokenReader reader)
        {
            // Prefix operators stack and bind tighter than any binary operator, so --x becomes
            // neg(neg(x)). A literal such as -2 is neg applied to 2.
            if (reader.IsCharacter('!'))
            {
                reader.Advance();
                return new CallExpression("!", ParseUnary(reader));
            }

            if (reader.IsCharacter('-'))
            {
                reader.Advance();
                return new CallExpression("neg", ParseUnary(reader));
            }

            var result = ParsePrimary(reader);
            // Member access binds tighter than a prefix operator, so -a.f becomes neg(f(a)).
            // Chains nest from left to right: a.f(b).g becomes g(f(a, b)).
            while (reader.IsCharacter('.'))
            {
                reader.Advance();
                if (!reader.IsString())
                {
                    reader.ParseErrorUnexpectedToken("a member name");
                }

                var name = reader.Current().Text;
                reader.Advance();
                result = new CallExpression(name, new[] { result }.Concat(ParseArguments(reader) ?? Enumerable.Empty<IResourceExpression>()).ToArray());
            }

            return result;
        }

        private IResourceExpression ParsePrimary(TokenReader reader)
        {
            // Parentheses only group; they create no node of their own.
            if (reader.IsCharacter('('))
            {
                reader.Advance();
                var inner = ParseConditional(reader);
                Expect(reader, ')');
                return inner;
            }

            if (reader.IsQuotedString())
            {
                var text = reader.Current().Text;
                reader.Advance();
                return new ConstantExpression(text);
            }

            if (!reader.IsString())
            {
                reader.ParseErrorUnexpectedToken("a value");
            }

            var token = reader.Current();
            reader.Advance();
            // A token that starts with a digit must parse as a number, so a token like "2x" is
            // reported as an invalid number.
            if (char.IsDigit(token.Text[0]))
            {
                return new ConstantExpression(ParseNumber(reader, token));
            }

            // Only the exact lowercase spellings are literals; "True" is treated as a name.
            switch (token.Text)
            {
                case "true":
                    return new ConstantExpression(true);
                case "false":
                    return new ConstantExpression(false);
            }

            var args = ParseArguments(reader);
            // A name followed by "(" is a call and a bare name is a variable, so f() is a call
            // with no arguments while f is a lookup.
            return args == null ? new VariableReference(token.Text) : new CallExpression(token.Text, args);
        }

        /// <summary>
        /// The tokenizer splits "1.5e-3" into "1" "." "5e" "-" "3", so the parts are joined here.
        /// </summary>
        private static object ParseNumber(TokenReader reader, Token token)
        {
            var text = token.Text;
            // The decimal part is joined only when the token after '.' starts with a digit. For
            // example, "1" "." "5" becomes "1.5", but 1.x is left as a member call, x(1).
            if (reader.IsCharacter('.') && reader.IsString(1) && char.IsDigit(reader.Current(1).Text[0]))
            {
                text += "." + reader.Current(1).Text;
                reader.Advance(2);
            }

            // An exponent is joined only when the part so far ends in 'e' and a sign follows, so
            // "1.5e" "-" "3" becomes "1.5e-3".
            if ((text.EndsWith("e") || text.EndsWith("E")) && (reader.IsCharacter('-') || reader.IsCharacter('+')) && reader.IsString(1))
            {
                text += reader.Current().Text + reader.Current(1).Text;
                reader.Advance(2);
            }

            // Parsing as int is tried first, so "3" gives an int. "3.0", or a whole number beyond
            // int range such as 3000000000, gives a double.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
            {
                return i;
            }

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
            {
                return d;
            }

            reader.ParseError("Invalid number " + text);
            return null;
        }

        private IResourceExpression[] ParseArguments(TokenReader reader)
        {
            // Returning null, rather than an empty array, lets callers tell a bare name apart from
            // an empty argument list.
            if (!reader.IsCharacter('('))
            {
                return null;
            }

            reader.Advance();
            var args = new List<IResourceExpression>();
            while (!reader.IsCharacter(')'))
            {
                args.Add(ParseConditional(reader));
                // Without a comma the loop stops, and Expect then requires ")", so "f(a b)" is an
                // error.
                if (!reader.IsCharacter(','))
                {
                    break;
                }

                reader.Advance();
            }

            Expect(reader, ')');
            return args.ToArray();
        }

        /// <summary>
        /// Reports an error when the current token is not chr; otherwise it consumes that token.
        /// </summary>
        private static void Expect(TokenReader reader, char chr)
        {
            if (!reader.IsCharacter(chr))
            {
                reader.ParseErrorUnexpectedToken(chr);
            }

            reader.Advance();
        }
    }
}
