/*
 * Parses text by recursive descent into a tree of IResourceExpression nodes, then evaluates that
 * tree against this instance. ParseBinary handles one precedence level per call and reaches
 * ParseUnary, ParsePostfix and ParsePrimary at the bottom. Operators become CallExpressions named
 * by their symbol, so every function and operator goes through TryRunFunction. That method tries
 * registered overloads first, then an IReflectionExpression receiver, then built-in arithmetic. A
 * subclass fills the function table through AddFunction, and callers put names into Values before
 * evaluating expressions that read them.
 */
using System.Globalization;
using System.Text;
using Drarelix.Viper.Lexer;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Parser;

/// <summary>
/// Evaluator of the expression language of unit files. It knows numbers, quoted strings, true,
/// false, null, names from <see cref="Values"/>, calls f(a, b), member calls a.f(b) (the same as
/// f(a, b)), member reads a.f (the same as f(a)), the unary operators - and !, and the binary
/// operators * / % + - &lt; &lt;= &gt; &gt;= == != &amp;&amp; || from the tightest to the loosest.
/// Functions come from AddFunction and are chosen by the best <see cref="Signature.Score"/>; a
/// member call on an <see cref="IReflectionExpression"/> that no function takes goes to its Invoke.
/// </summary>
public abstract class ExpressionParser : IExpressionParser
{
    /// <summary>
    /// The tokenizer breaks words at these characters, so each one stands as its own token: a.b(c)
    /// reads as a . b ( c ).
    /// </summary>
    private static readonly char[] Split = "(),.+-*/%<>=!&|".ToCharArray();

    /// <summary>
    /// Binary operators, loosest first; within a level the longer operator is tried first.
    /// </summary>
    private static readonly string[][] BinaryLevels =
    {
        new[] { "||" },
        new[] { "&&" },
        new[] { "==", "!=" },
        new[] { "<=", ">=", "<", ">" },
        new[] { "+", "-" },
        new[] { "*", "/", "%" },
    };

    /// <summary>
    /// Function name mapped to all its overloads; registering the same name again adds an overload
    /// rather than replacing one.
    /// </summary>
    private readonly Dictionary<string, List<(Signature Signature, Func<object[], object> Body)>> _functions = new();

    /// <summary>
    /// The names a VariableReference reads; SetValue and SetValues overwrite existing entries.
    /// </summary>
    public Dictionary<string, object> Values { get; } = new();

    /// <summary>
    /// Each overload records its parameter types for Signature.Score and wraps the delegate so it
    /// takes an object array, converting each element with Arg.
    /// </summary>
    protected void AddFunction<T0, TR>(string name, Func<T0, TR> f) =>
        Register(name, a => f(Arg<T0>(a[0])), typeof(T0));

    protected void AddFunction<T0, T1, TR>(string name, Func<T0, T1, TR> f) =>
        Register(name, a => f(Arg<T0>(a[0]), Arg<T1>(a[1])), typeof(T0), typeof(T1));

    protected void AddFunction<T0, T1, T2, TR>(string name, Func<T0, T1, T2, TR> f) =>
        Register(name, a => f(Arg<T0>(a[0]), Arg<T1>(a[1]), Arg<T2>(a[2])), typeof(T0), typeof(T1), typeof(T2));

    protected void AddFunction<T0, T1, T2, T3, TR>(string name, Func<T0, T1, T2, T3, TR> f) =>
        Register(name, a => f(Arg<T0>(a[0]), Arg<T1>(a[1]), Arg<T2>(a[2]), Arg<T3>(a[3])),
            typeof(T0), typeof(T1), typeof(T2), typeof(T3));

    protected void AddFunction<T0, T1, T2, T3, T4, TR>(string name, Func<T0, T1, T2, T3, T4, TR> f) =>
        Register(name, a => f(Arg<T0>(a[0]), Arg<T1>(a[1]), Arg<T2>(a[2]), Arg<T3>(a[3]), Arg<T4>(a[4])),
            typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4));

    protected void AddFunction<T0, T1, T2, T3, T4, T5, TR>(string name, Func<T0, T1, T2, T3, T4, T5, TR> f) =>
        Register(name, a => f(Arg<T0>(a[0]), Arg<T1>(a[1]), Arg<T2>(a[2]), Arg<T3>(a[3]), Arg<T4>(a[4]), Arg<T5>(a[5])),
            typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));

    private void Register(string name, Func<object[], object> body, params Type[] parameters)
    {
        if (!_functions.TryGetValue(name, out var overloads))
        {
            _functions[name] = overloads = new();
        }
        overloads.Add((new Signature(name, parameters), body));
    }

    /// <summary>
    /// Widens an argument the signature accepted by score (an int or float for a double).
    /// </summary>
    private static T Arg<T>(object value) => value switch
    {
        T t => t,
        null => default,
        _ => (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture),
    };

    /// <summary>
    /// Parses again on every call; callers that evaluate one text often can keep the result of
    /// Parse instead.
    /// </summary>
    public object Evaluate(string expression, bool evalLazy = false) => Parse(expression).Evaluate(this, evalLazy);

    /// <summary>
    /// Replaces each {expression} with its value: with x = 2, "a{x}b{" gives "a2b{". An opening
    /// brace with no closing brace ends the scan and the rest is copied as it is. Braces cannot
    /// nest, because the first } after a { closes it.
    /// </summary>
    public string InterpolateString(string str, string errorString = "<###>")
    {
        var result = new StringBuilder();
        int start;
        int pos = 0;
        while ((start = str.IndexOf('{', pos)) >= 0)
        {
            int end = str.IndexOf('}', start);
            if (end < 0)
            {
                break;
            }
            result.Append(str, pos, start - pos);
            try
            {
                // Any failure, whether in parsing or in evaluation, puts errorString in place of
                // that one expression and the scan goes on.
                result.Append(Convert.ToString(Evaluate(str.Substring(start + 1, end - start - 1)), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                result.Append(errorString);
            }
            pos = end + 1;
        }
        return result.Append(str, pos, str.Length - pos).ToString();
    }

    /// <summary>
    /// Throws <see cref="FileParseException"/> on a syntax error.
    /// </summary>
    public IResourceExpression Parse(string expression)
    {
        // ParseError and ParseErrorUnexpectedToken throw, so each branch below that calls them
        // ends parsing.
        var reader = TokenReader.Parse(expression, "expression", true, Split);
        if (reader.IsEof())
        {
            reader.ParseError("Empty expression.");
        }
        var result = ParseBinary(reader, 0);
        // Input left over after a full expression, such as "1 2", is an error rather than being
        // ignored.
        if (!reader.IsEof())
        {
            reader.ParseErrorUnexpectedToken("an operator or the end of the expression");
        }
        return result;
    }

    /// <summary>
    /// Each argument is evaluated with evalLazy set to true before the function is chosen.
    /// </summary>
    public bool TryRunFunctionLazy(string name, out object result, params IResourceExpression[] args) =>
        TryRunFunction(name, args.Select(x => x.Evaluate(this, true)).ToArray(), out result);

    public object RunFunction(string name, params object[] args)
    {
        if (TryRunFunction(name, args, out var result))
        {
            return result;
        }
        // The message lists the runtime type names of the arguments, or null, to show which
        // overload was missing.
        throw new DrarelixException($"No function {name}({string.Join(", ", args.Select(x => x?.GetType().Name ?? "null"))}).");
    }

    public bool TryGetValue(string name, out object output) => Values.TryGetValue(name, out output);

    public object GetValue(string name) =>
        Values.TryGetValue(name, out var value) ? value : throw new DrarelixException($"Unknown name '{name}'.");

    public void SetValue(string name, object value) => Values[name] = value;

    public void SetValues(IReadOnlyDictionary<string, object> values)
    {
        foreach (var (name, value) in values)
        {
            SetValue(name, value);
        }
    }

    private bool TryRunFunction(string name, object[] args, out object result)
    {
        if (_functions.TryGetValue(name, out var overloads))
        {
            // A null score means the overload cannot take these arguments, and the lowest score
            // wins. OrderBy is stable, so on equal scores the overload registered first is chosen.
            var best = overloads
                .Select(x => (x.Body, Score: x.Signature.Score(args)))
                .Where(x => x.Score != null)
                .OrderBy(x => x.Score)
                .FirstOrDefault();
            // When nothing matches, FirstOrDefault yields a default tuple whose Body is null.
            if (best.Body != null)
            {
                result = best.Body(args);
                return true;
            }
        }
        // Any name no overload took goes here, operators included, when the first argument is a
        // reflection expression: a == b with a reflection expression as a calls a.Invoke("==", b).
        if (args.Length > 0 && args[0] is IReflectionExpression reflection)
        {
            result = reflection.Invoke(name, args.Skip(1).ToArray());
            return true;
        }
        return TryRunOperator(name, args, out result);
    }

    /// <summary>
    /// Operators on plain numbers and booleans. Two ints give an int (so 7 / 2 is 3), any other
    /// pair of numbers gives a double.
    /// </summary>
    private static bool TryRunOperator(string op, object[] args, out object result)
    {
        // The result stays null for an unsupported operator or type, and that null is what signals
        // failure.
        result = null;
        if (args.Length == 1)
        {
            result = (op, args[0]) switch
            {
                ("-", int i) => -i,
                ("-", long l) => -l,
                ("-", float f) => -f,
                ("-", double d) => -d,
                ("!", bool flag) => !flag,
                _ => null,
            };
            return result != null;
        }
        if (args.Length != 2)
        {
            return false;
        }

        var (a, b) = (args[0], args[1]);
        switch (op)
        {
            // Equality takes any two values, including null and non-numbers, so it always
            // succeeds.
            case "==":
                result = ValueEquals(a, b);
                return true;
            case "!=":
                result = !ValueEquals(a, b);
                return true;
        }
        // Past this point, operators other than == and != take only int, long, float or double;
        // strings and booleans fail here.
        if (!IsNumber(a) || !IsNumber(b))
        {
            return false;
        }
        // 7 / 2 gives 3 here, while 7 / 2.0 goes to the double branch and gives 3.5.
        if (a is int ia && b is int ib)
        {
            result = op switch
            {
                "+" => ia + ib, "-" => ia - ib, "*" => ia * ib, "/" => ia / ib, "%" => ia % ib,
                "<" => ia < ib, "<=" => ia <= ib, ">" => ia > ib, ">=" => ia >= ib,
                _ => null,
            };
            return result != null;
        }
        // Every mix other than two ints lands here, so a long plus an int gives a double.
        var (da, db) = (Convert.ToDouble(a), Convert.ToDouble(b));
        result = op switch
        {
            "+" => da + db, "-" => da - db, "*" => da * db, "/" => da / db, "%" => da % db,
            "<" => da < db, "<=" => da <= db, ">" => da > db, ">=" => da >= db,
            _ => null,
        };
        return result != null;
    }

    private static bool IsNumber(object value) => value is int or long or float or double;

    /// <summary>
    /// Numbers compare by value, so 2 == 2.0; anything else by Equals.
    /// </summary>
    private static bool ValueEquals(object a, object b) =>
        IsNumber(a) && IsNumber(b) ? Convert.ToDouble(a) == Convert.ToDouble(b) : Equals(a, b);

    /// <summary>
    /// Level 0 holds ||, the loosest operator, and the recursion runs down to unary at the end of
    /// BinaryLevels. "1 + 2 * 3" parses as 1 + (2 * 3), which is 7.
    /// </summary>
    private static IResourceExpression ParseBinary(TokenReader reader, int level)
    {
        if (level == BinaryLevels.Length)
        {
            return ParseUnary(reader);
        }
        // The loop folds operators of the same level to the left: "8 - 2 - 1" becomes (8 - 2) - 1,
        // which is 5.
        var left = ParseBinary(reader, level + 1);
        while (true)
        {
            // Operators are taken in array order, so "<=" is matched before "<".
            var op = BinaryLevels[level].FirstOrDefault(reader.IsCharacter);
            if (op == null)
            {
                return left;
            }
            reader.Advance(op.Length);
            var right = ParseBinary(reader, level + 1);
            // Only && and || get their own node so they can short-circuit; every other operator
            // becomes a call named by its symbol.
            left = op is "&&" or "||" ? new LogicExpression(op == "&&", left, right) : new CallExpression(op, left, right);
        }
    }

    private static IResourceExpression ParseUnary(TokenReader reader)
    {
        // A ! that starts != is left for the equality level. Unary operators bind tighter than
        // binary ones, so -2 * 3 is (-2) * 3.
        if (reader.IsCharacter('-') || (reader.IsCharacter('!') && !reader.IsCharacter("!=")))
        {
            var op = reader.Current().Text;
            reader.Advance();
            // Recursion allows stacked signs: "--3" is -(-3), which is 3.
            return new CallExpression(op, ParseUnary(reader));
        }
        return ParsePostfix(reader);
    }

    private static IResourceExpression ParsePostfix(TokenReader reader)
    {
        var node = ParsePrimary(reader);
        // Member access binds tighter than unary minus, so -a.f is -(f(a)).
        while (reader.IsCharacter('.'))
        {
            reader.Advance();
            if (!reader.IsString())
            {
                reader.ParseErrorUnexpectedToken("a member name");
            }
            var name = reader.Current().Text;
            reader.Advance();
            // The receiver becomes the first argument, which is how a.f(b) turns into f(a, b) and
            // a.f into f(a).
            var args = new List<IResourceExpression> { node };
            if (reader.IsCharacter('('))
            {
                args.AddRange(ParseArguments(reader));
            }
            node = new CallExpression(name, args.ToArray());
        }
        return node;
    }

    private static IResourceExpression ParsePrimary(TokenReader reader)
    {
        // Parentheses restart at the loosest level, so (1 + 2) * 3 is 9.
        if (reader.IsCharacter('('))
        {
            reader.Advance();
            var inner = ParseBinary(reader, 0);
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

        var word = reader.Current().Text;
        // A word starting with a digit is a number; ParseNumber advances the reader itself.
        if (char.IsDigit(word[0]))
        {
            return new ConstantExpression(ParseNumber(reader));
        }
        reader.Advance();
        switch (word)
        {
            case "true":
                return new ConstantExpression(true);
            case "false":
                return new ConstantExpression(false);
            case "null":
                return new ConstantExpression(null);
        }
        // A name directly followed by ( is a call. Any other name, including one that matches a
        // function, is read from Values when evaluated.
        return reader.IsCharacter('(')
            ? new CallExpression(word, ParseArguments(reader))
            : new VariableReference(word);
    }

    /// <summary>
    /// The tokenizer splits 1.5e-3 into 1 . 5e - 3; this joins them again.
    /// </summary>
    private static object ParseNumber(TokenReader reader)
    {
        var text = reader.Current().Text;
        reader.Advance();
        // "1.5e-3" arrives as tokens 1 . 5e - 3. This step makes "1.5e", the next step makes
        // "1.5e-3", and the double parse gives 0.0015.
        if (reader.IsCharacter('.') && reader.IsString(1) && char.IsDigit(reader.Current(1).Text[0]))
        {
            text += "." + reader.Current(1).Text;
            reader.Advance(2);
        }
        if ((text.EndsWith('e') || text.EndsWith('E')) && (reader.IsCharacter('-') || reader.IsCharacter('+')) && reader.IsString(1))
        {
            text += reader.Current().Text + reader.Current(1).Text;
            reader.Advance(2);
        }

        // The narrowest type wins: 5 becomes an int, 3000000000 a long, and 1.5 a double.
        // NumberStyles.None rejects signs, which the unary - handles instead.
        if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var i))
        {
            return i;
        }
        if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var l))
        {
            return l;
        }
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
        {
            return d;
        }
        // ParseError throws, so the return below is never reached.
        reader.ParseError($"Invalid number '{text}'.");
        return null;
    }

    private static IResourceExpression[] ParseArguments(TokenReader reader)
    {
        Expect(reader, '(');
        var args = new List<IResourceExpression>();
        // "f()" gives an empty argument list. Each argument is a full expression at the loosest
        // level.
        if (!reader.IsCharacter(')'))
        {
            args.Add(ParseBinary(reader, 0));
            while (reader.IsCharacter(','))
            {
                reader.Advance();
                args.Add(ParseBinary(reader, 0));
            }
        }
        Expect(reader, ')');
        return args.ToArray();
    }

    /// <summary>
    /// Consumes the expected single-character token or raises a parse error naming it.
    /// </summary>
    private static void Expect(TokenReader reader, char token)
    {
        if (!reader.IsCharacter(token))
        {
            reader.ParseErrorUnexpectedToken(token);
        }
        reader.Advance();
    }

    private sealed class ConstantExpression : IResourceExpression
    {
        private readonly object _value;

        public ConstantExpression(object value) => _value = value;

        public object Evaluate(IExpressionParser environment, bool evalLazy = false) => _value;
    }

    private sealed class VariableReference : IResourceExpression
    {
        private readonly string _name;

        public VariableReference(string name) => _name = name;

        /// <summary>
        /// An unknown name throws when it is evaluated, not when it is parsed.
        /// </summary>
        public object Evaluate(IExpressionParser environment, bool evalLazy = false) => environment.GetValue(_name);
    }

    private sealed class CallExpression : IResourceExpression
    {
        private readonly string _name;
        private readonly IResourceExpression[] _args;

        public CallExpression(string name, params IResourceExpression[] args)
        {
            _name = name;
            _args = args;
        }

        /// <summary>
        /// All arguments are evaluated first, left to right, then the function is chosen from their
        /// runtime values.
        /// </summary>
        public object Evaluate(IExpressionParser environment, bool evalLazy = false) =>
            environment.RunFunction(_name, _args.Select(x => x.Evaluate(environment, evalLazy)).ToArray());
    }

    /// <summary>
    /// &amp;&amp; and || evaluate the right side only when the left side does not decide.
    /// </summary>
    private sealed class LogicExpression : IResourceExpression
    {
        private readonly bool _and;
        private readonly IResourceExpression _left;
        private readonly IResourceExpression _right;

        public LogicExpression(bool and, IResourceExpression left, IResourceExpression right)
        {
            _and = and;
            _left = left;
            _right = right;
        }

        public object Evaluate(IExpressionParser environment, bool evalLazy = false)
        {
            var left = AsBool(_left.Evaluate(environment, evalLazy));
            // For &&, a false left side is returned as is; for ||, a true left side is. The result
            // is therefore always a bool.
            if (left != _and)
            {
                return left;
            }
            return AsBool(_right.Evaluate(environment, evalLazy));
        }

        /// <summary>
        /// Anything that is not a bool, null included, throws, naming the operator and the value.
        /// </summary>
        private bool AsBool(object value) =>
            value as bool? ?? throw new DrarelixException($"Operator {(_and ? "&&" : "||")} needs true or false, not '{value}'.");
    }
}
