/*
 * Parses a call string such as "Cls.fn(a, x = b)" into an optional class name, a function name and
 * a list of parameters, each of which may carry an alias written before "=". Parse checks the
 * whole string against one pattern and collects every argument from its repeated group, then
 * splits each argument into alias and parameter. Key joins class and function names into one name.
 * A string that does not match raises DrarelixException, and an argument with more than one "="
 * raises FormatException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Natrix.ResourceManager
{
    public class UnitFileCallSignature
    {
        public string FunctionName { get; }

        public string ClassName { get; }

        public IReadOnlyList<AliasParameter> Parameters { get; }

        private UnitFileCallSignature(string className, string function, IReadOnlyList<AliasParameter> parameters)
        {
            this.FunctionName = function;
            this.ClassName = className;
            this.Parameters = parameters;
        }

        /// <summary>
        /// With class "a.b" and function "f" this gives "a.b.f"; with no class it is just "f".
        /// </summary>
        public string Key { get => string.IsNullOrWhiteSpace(this.ClassName) ? this.FunctionName : this.ClassName + "." + this.FunctionName; }

        [return: NotNull]
        public static UnitFileCallSignature Parse(string call)
        {
            // foo(a, b, c = d, e = f)
            var match = Regex.Match(call, @"^((?<class>[a-zA-Z0-9_.]+)\.)?(?<function>[a-zA-Z0-9_]+)\(\s?(?<param>[a-zA-Z0-9_=\s]+)(\s?,\s?(?<param>[a-zA-Z0-9_=\s]+))*\s?\)$", RegexOptions.ExplicitCapture);

            // The pattern needs at least one argument, so "foo()" fails to parse.
            if (!match.Success)
            {
                throw new DrarelixException($"Failed to parse call: {call}");
            }

            var function = match.Groups["function"].Value;
            // A repeated group keeps all of its captures in order, not just the last one.
            var parameters = match.Groups["param"].Captures.Cast<Capture>().Select(x => x.Value);
            var classname = match.Groups["class"]?.Value;

            var alias_parameters = new List<AliasParameter>();
            foreach (var parameter in parameters)
            {
                // "c = d" gives alias "c" and parameter "d", "a" gives parameter "a", and "a=b=c"
                // splits into three pieces and is rejected.
                var aliases = parameter.Split('=').Select(x => x.Trim()).ToArray();
                if (aliases.Length == 1)
                {
                    alias_parameters.Add(new AliasParameter { Parameter = aliases[0] });
                }
                else if (aliases.Length == 2)
                {
                    alias_parameters.Add(new AliasParameter { Alias = aliases[0], Parameter = aliases[1] });
                }
                else
                {
                    throw new FormatException("Invalid token");
                }
            }

            return new UnitFileCallSignature(classname, function, alias_parameters);
        }
    }
}
