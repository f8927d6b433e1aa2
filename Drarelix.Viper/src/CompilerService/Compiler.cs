/*
 * Runs the compilation pipeline over a set of functions and packages the result into an
 * ObjectFile. The order is fixed: functions are optimized and walked by BufferTool to collect
 * buffers and computed constants. They are then linked for the chosen language, and only after
 * that are the collected constants computed and merged, memory mapped and local names made
 * globally unique. ClassifyApi then inspects the public entry points to pick an EdgeApi shape, and
 * messages added through Write go into the object file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brirotra.Logger;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Functions;

namespace Drarelix.Viper.CompilerService;

public class Compiler
{
    public List<CompileMessage> Messages { get; } = new();

    public ObjectFile Compile(Guid modelId, Language language, IEnumerable<StatementListFunction> functions, IEnumerable<CIncludeFragment> dynamicIncludes, Optimizations optimizations = Optimizations.Default)
    {
        // Materialized once because every later stage walks the same functions, and an enumerable
        // could otherwise be evaluated again.
        var array = functions.ToArray();

        var optimizer = new Optimizer(optimizations);
        optimizer.Optimize(array);

        var writer = new BufferTool();
        foreach (var function in array)
            writer.Traverse(function);

        // Link
        var selector = new ImpSelector(language);
        selector.Link(array);

        // External calls
        var error = selector.ExternalCalls.Errors.Values.FirstOrDefault();
        if (error is not null)
            throw error;

        // Compute constants
        foreach (var item in writer.ComputedConstants)
            item.Compute();

        // Merge constants
        optimizer.MergeConstants(array);

        // Memory map
        var mapper = new MemoryMapper(selector.ExternalCalls);
        mapper.MapMemory(array);

        // Change local names to global unique names
        var resolver = new UniqueNameResolver(Array.Empty<string>());
        resolver.UniqueNames(array);

        var api = ClassifyApi(selector.Functions);
            
        return new ObjectFile(
            modelId,
            api,
            mapper.MappedMemory,
            mapper.Segments,
            selector.ExternalCalls,
            selector.Functions,
            Messages,
            dynamicIncludes);
    }

    /// <summary>
    /// Compares the public functions, leaving out init and destructor ones, with three fixed shapes
    /// and falls back to UserDefined. Parameter attributes are compared with ==, so a parameter
    /// carrying any extra flag prevents a match.
    /// </summary>
    private EdgeApi ClassifyApi(IEnumerable<StatementListFunction> functions)
    {
        var items = functions.Where(x =>
                x.Attributes.HasFlag(FunctionAttributes.Public) &&
                !x.Attributes.HasFlag(FunctionAttributes.Init) &&
                !x.Attributes.HasFlag(FunctionAttributes.Destructor))
            .ToList();

        if (items.Count == 1)
        {
            // this looks more like the flat function of old
            var func = items[0];
            if (func.Parameters.Count == 2)
            {
                if (func.Parameters[0].Attributes == ParameterAttributes.Input
                    && func.Parameters[1].Attributes == ParameterAttributes.Output)
                {
                    return EdgeApi.Synchronous;
                }
            }
        }

        // With two entry points either one may come first. A single Input on one and a single
        // Output on the other gives AsynchronousNoTime, two Inputs against two Outputs gives
        // AsynchronousTime, and mixed pairs such as Input plus Output on one function fall
        // through.
        if (items.Count == 2)
        {
            // this looks more like Execute/GetResult
            if ((items[0].Parameters.Count == 1 && items[1].Parameters.Count == 1) &&
                ((items[0].Parameters[0].Attributes == ParameterAttributes.Input && items[1].Parameters[0].Attributes == ParameterAttributes.Output) ||
                 (items[0].Parameters[0].Attributes == ParameterAttributes.Output && items[1].Parameters[0].Attributes == ParameterAttributes.Input)))
            {
                return EdgeApi.AsynchronousNoTime;
            }

            // this looks more like ExecuteWithTime/GetOutputWithTime
            if ((items[0].Parameters.Count == 2 && items[1].Parameters.Count == 2) &&
                ((items[0].Parameters[0].Attributes == ParameterAttributes.Input && 
                  items[0].Parameters[1].Attributes == ParameterAttributes.Input && 
                  items[1].Parameters[0].Attributes == ParameterAttributes.Output && 
                  items[1].Parameters[1].Attributes == ParameterAttributes.Output) || 
                 (items[0].Parameters[0].Attributes == ParameterAttributes.Output &&
                  items[0].Parameters[1].Attributes == ParameterAttributes.Output &&
                  items[1].Parameters[0].Attributes == ParameterAttributes.Input &&
                  items[1].Parameters[1].Attributes == ParameterAttributes.Input)))
            {
                return EdgeApi.AsynchronousTime;
            }
        }

        return EdgeApi.UserDefined;
    }

    /// <summary>
    /// Defaults to a warning. Messages only accumulate here and are passed to the ObjectFile built
    /// by Compile.
    /// </summary>
    public void Write(string message, Severity severity = Severity.Warn)
    {
        Messages.Add(new CompileMessage
            {
                Text = message,
                Severity = severity
            });
    }
}
