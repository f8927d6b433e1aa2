/*
 * Calls public static methods by name on a class loaded by reflection from a named assembly,
 * resolving the class on first use and caching it.
 */
using System.Reflection;

namespace Drarelix.Viper.Object.Expressions;

public class ExternalAssembly : IReflectionExpression
{
    private readonly string _assemblyName;
    private readonly string _className;
    private Type? _target;

    public ExternalAssembly(string assemblyName, string className)
    {
        _assemblyName = assemblyName;
        _className = className;
    }

    public object? Invoke(string function, params object?[]? args)
    {
        // If the class is not found, _target stays null and loading is retried on the next call,
        // after this call throws FormatException.
        if (_target == null)
        {
            var assembly = Assembly.Load(new AssemblyName(_assemblyName));
            _target = assembly.GetType(_className);
        }

        // Lookup is by name alone, so an overloaded name makes GetMethod throw
        // AmbiguousMatchException.
        var method = _target?.GetMethod(function);
        if (method == null)
        {
            throw new FormatException("Unable to resolve static method " + function + " in class " + _className);
        }

        try
        {
            return method.Invoke(null, args);
        }
        catch (TargetInvocationException ex)
        {
            // Unwraps the reflection wrapper so callers see the exception the target method threw.
            throw ex.InnerException ?? ex;
        }
    }
}
