/*
 * At construction, parses a call such as "Scale(width, height)" into a method name and argument
 * names. On Execute, it resolves that method by reflection from the named assembly and class and
 * invokes it statically with the values the caller passes. The argument names are stored only as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Drarelix.Natrix.Model.Parameters
{
    public class ExternalParameter
        : UnitParameter
    {
        public string AssemblyName { get; }

        public string ClassName { get; }

        public string Method { get; private set; }

        public List<string> Arguments { get; }

        public string ConditionalExpression { get; }

        public ExternalParameter(string name, string displayName, string description, int sortOrder, Unit owner, string assemblyName, string className, string call, string conditionalExpression)
            : base(name, displayName, description, sortOrder, owner)
        {
            AssemblyName = assemblyName;
            ClassName = className;
            Arguments = new List<string>();
            ConditionalExpression = conditionalExpression;

            // Allows one optional space around the name and the brackets. Arguments are runs of
            // letters, digits, underscores and whitespace separated by commas. For "Scale(width,
            // height)" the param group captures "width" and "height"; "Scale()" yields none.
            var match = Regex.Match(call, @"^\s?(?<function>[a-zA-Z0-9_]+)\(\s?(?>\s?(?<param>[a-zA-Z0-9_\s]+)\s?,?)*\s?\)\s?$", RegexOptions.ExplicitCapture);
            if (!match.Success)
            {
                // Any other form, such as a dotted name or a quoted argument, is rejected here,
                // when the parameter is built.
                throw new DrarelixException("Failed to parse call: " + call);
            }

            Method = match.Groups["function"].Value;
            var parameters = match.Groups["param"];
            // Each capture of the repeated group is one argument; Trim drops whitespace the
            // pattern lets into a capture.
            foreach (var param in parameters.Captures.Cast<Capture>().Select(x => x.Value.Trim()))
            {
                Arguments.Add(param);
            }

        }

        public object Execute(object[] args)
        {
            // The assembly, type and method are resolved again on every call; nothing is cached.
            Assembly assembly = Assembly.Load(new AssemblyName(AssemblyName));
            Type type = assembly.GetType(ClassName);
            MethodInfo method = type.GetMethod(Method);
            if (method == null)
            {
                throw new FormatException("Unable to resolve static method " + Method + " in class " + ClassName);
            }
            else
            {

                try
                {
                    // A null target means the method must be static, and args must match its
                    // parameters in count and type.
                    return method.Invoke(null, args);
                }
                catch (TargetInvocationException e)
                {
                    if (e.InnerException != null)
                    {
                        // Unwraps the reflection wrapper so callers see the exception raised by
                        // the invoked method itself.
                        throw e.InnerException;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        public override string ToString()
        {
            var args = string.Join(",", Arguments);
            return $"{Name} = {Method}({args})";
        }

        public override object GetDefaultValue()
        {
            return null;
        }

    }
}
