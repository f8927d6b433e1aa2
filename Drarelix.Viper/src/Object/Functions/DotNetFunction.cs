/*
 * Describes a function backed by a static .NET method, given either as an assembly name, a class
 * name and a call string such as Scale(src, dst), or directly as a delegate. The call string
 * supplies the method name and the argument names. GetMethod returns the delegate's method when
 * there is one, and otherwise resolves it by reflection on every call.
 */
using System.Reflection;
using System.Text.RegularExpressions;

namespace Drarelix.Viper.Object.Functions;

public class DotNetFunction : Function
{
    public string AssemblyName { get; }
    public string ClassName { get; }
    public string Method { get; }
    public List<string> Arguments { get; }

    private Delegate? _factory;

    public DotNetFunction(string name, string assemblyName, string className, string call) : base(name)
    {
        AssemblyName = assemblyName;
        ClassName = className;
        Arguments = new List<string>();

        // Parse arguments
        var match = Regex.Match(call, @"^\s?(?<function>[a-zA-Z0-9_]+)\(\s?((?>\s?(?<param>[a-zA-Z0-9_\s]+)\s?),?)*\s?\)\s?$", RegexOptions.ExplicitCapture);
        // For "Scale(src, dst)", Method is Scale and Arguments are src and dst; names may contain
        // only letters, digits, underscores and whitespace, and anything else makes parsing fail.
        if (!match.Success)
        {
            throw new DrarelixException("Failed to parse call: " + call);
        }

        Method = match.Groups["function"].Value;
        foreach (var arg in match.Groups["param"].Captures.Select(x => x.Value))
        {
            Arguments.Add(arg);
        }
    }

    /// <summary>
    /// AssemblyName, ClassName and Method stay unset on this path, so GetMethod depends on _factory
    /// being non-null.
    /// </summary>
    public DotNetFunction(string name, Delegate factory) : base(name)
    {
        _factory = factory;
        Arguments = new List<string>();
    }

    public MethodInfo GetMethod()
    {
        if (_factory != null)
        {
            return _factory.Method;
        }

        // Nothing is cached: each call loads the assembly and looks up the type again, and a
        // missing class ends in the same FormatException as a missing method.
        var assembly = Assembly.Load(new AssemblyName(AssemblyName));
        var type = assembly.GetType(ClassName);

        var method = type?.GetMethod(Method);
        if (method == null)
        {
            throw new FormatException("Unable to resolve static method " + Method + " in class " + ClassName);
        }

        return method;
    }
}
