/*
 * Names a static method by assembly, type and method, resolves it by reflection through a cache
 * shared by all equal records, and invokes it without a target instance.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace Drarelix.Viper.Services;

public sealed record MethodRef(string AssemblyName, string ClassName, string MethodName)
{
    static readonly ConcurrentDictionary<MethodRef, MethodInfo> Methods = new();

    public MethodInfo GetMethod()
    {
        if (!Methods.TryGetValue(this, out MethodInfo? method))
        {
            method = Assembly.Load(AssemblyName)
                ?.GetType(ClassName)
                ?.GetMethod(MethodName);
            // Only successful lookups are cached, so a name that fails to resolve is looked up
            // again on each call.
            if (method is not null) Methods.TryAdd(this, method);
        }

        return method;
    }

    public object? Execute(params object[] args)
    {
        return this.GetMethod()
            ?.Invoke(null, args);
    }
}
