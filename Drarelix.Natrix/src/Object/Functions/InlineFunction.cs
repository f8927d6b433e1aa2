/*
 * Binds a named static method in a loaded assembly to a unit's parameters and runs it. The
 * constructor splits the call text into a method name and an ordered list of argument names. Build
 * loads the assembly and matches each method parameter either to an injected scope or parser or to
 * the next argument name. It then invokes the method and returns the tensor it produced. Out
 * parameters are filled by the method and then published to the scope under their return socket's
 * pipe name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Object.Functions;

/// <summary>
/// Inject code from cs DLL
/// </summary>
public class InlineFunction : Function
{
    public string AssemblyName { get; }
    public string ClassName { get; }
    public string Method { get; private set; }
    public List<string> Arguments { get; }

    public InlineFunction(string name, string assemblyName, string className, string call) : base(name)
    {
        AssemblyName = assemblyName;
        ClassName = className;
        Arguments = new List<string>();

        // The call text must look like name(arg, arg); parameter names are letters, digits,
        // underscores and spaces, and the spaces around a captured argument are trimmed off.
        var m = Regex.Match(call, @"^\s?(?<function>[a-zA-Z0-9_]+)\(\s?(?>\s?(?<param>[a-zA-Z0-9_\s]+)\s?,?)*\s?\)\s?$", RegexOptions.ExplicitCapture);
        if (!m.Success)
        {
            throw new DrarelixException("Failed to parse call: " + call);
        }

        // For Add(a, b), Method is Add and Arguments holds a and b in order.
        Method = m.Groups["function"].Value;
        foreach (var arg in m.Groups["param"].Captures.Cast<Capture>().Select(x => x.Value.Trim()))
        {
            Arguments.Add(arg);
        }
    }

    public IArrayBuffer? Build(IFunctionScope scope, IEnumerable<UnitParameter> unitParameters, IExpressionParser parser)
    {
        // GetMethod finds only public methods, and several overloads that share the name make it
        // throw an AmbiguousMatchException.
        var assembly = Assembly.Load(new AssemblyName(AssemblyName));
        var type = assembly.GetType(ClassName);
        var methodInfo = type.GetMethod(Method);
        if (methodInfo == null)
        {
            throw new FormatException("Unable to resolve static method " + Method + " in class " + ClassName);
        }

        // Unpack parameters and output resources 
        var unitDictionary = unitParameters.ToDictionary(x => x.Name, x => x);
        var returns = new List<(int index, ReturnSocketParameter socket)>();
        var arguments = new List<object?>();

        int parameterIndex = 0;
        IArrayBuffer? output = null;

        foreach (var methodInfoParameter in methodInfo.GetParameters())
        {
            // Inject output/this scope 
            if (methodInfoParameter.ParameterType == typeof(IFunctionScope))
            {
                // Injected parameters do not consume an entry of Arguments, so argument names line
                // up only with the remaining parameters.
                arguments.Add(scope);
                continue;
            }

            // Inject parser
            if (methodInfoParameter.ParameterType == typeof(IExpressionParser))
            {
                arguments.Add(parser);
                continue;
            }

            // Takes argument names in order. A method that needs more non-injected parameters than
            // names were given throws here, and a name that is not a unit parameter throws at the
            // dictionary lookup.
            string argument = Arguments[parameterIndex++];

            var unitParameter = unitDictionary[argument];

            if (methodInfoParameter.IsOut)
            {
                // Collect / assign return socket parameter
                if (unitParameter is not ReturnSocketParameter returnSocketParameter)
                {
                    throw new ArgumentException("Unable to bind parameter " + argument + ". C# out parameters must be assigned with a <ReturnSocket>");
                }

                // Records the argument position and leaves null; Invoke writes out values back
                // into the parameters array, which is read after the call.
                returns.Add((arguments.Count, returnSocketParameter));
                arguments.Add(null);
                continue;
            }

            if (!parser.TryGetValue(argument, out var value))
            {
                throw new ArgumentException("Unable to bind parameter " + argument);
            }

            arguments.Add(value);

            if (unitParameter is OutputSocketParameter outputSocketParameter)
            {
                // The value bound to an output socket counts as the result; when the socket has a
                // pipe, the value is also stored in the scope under that name.
                output = (IArrayBuffer)value;

                if (string.IsNullOrWhiteSpace(outputSocketParameter.Pipe) == false)
                {
                    scope.Variables[outputSocketParameter.Pipe] = output;
                }
            }
        }

        var parameters = arguments.ToArray();

        // Run 
        try
        {
            methodInfo.Invoke(null, parameters);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            // Rethrows the method's own exception instead of the reflection wrapper.
            throw ex.InnerException;
        }

        // Assign returned socket variables
        foreach (var rSocket in returns)
        {
            // Return sockets are read after output sockets, so the last return socket's value
            // becomes the result.
            output = (IArrayBuffer)parameters[rSocket.index];
            scope.Variables[rSocket.socket.Pipe] = output;
        }

        // Check that we found a output tensor
        if (output == null)
        {
            throw new ArgumentException();
        }

        return output;
    }
}
