/*
 * Picks and runs one of ten caller-supplied handlers according to an ImValueType, in async and
 * sync forms that share the same mapping. Only the handler that matches the type is invoked and
 * the other nine are never called. Quantized types, and any value outside the ten plain numeric
 * types, throw NotSupportedException.
 */
namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Provides type-safe dispatch for ImValueType to avoid duplicate switch statements
/// </summary>
public static class TensorTypeDispatcher
{
    /// <summary>
    /// Dispatch to the appropriate handler based on ImValueType
    /// </summary>
    public static async Task<TResult> DispatchAsync<TResult>(
        ImValueType type,
        Func<Task<TResult>> float32Handler,
        Func<Task<TResult>> float64Handler,
        Func<Task<TResult>> int8Handler,
        Func<Task<TResult>> int16Handler,
        Func<Task<TResult>> int32Handler,
        Func<Task<TResult>> int64Handler,
        Func<Task<TResult>> uint8Handler,
        Func<Task<TResult>> uint16Handler,
        Func<Task<TResult>> uint32Handler,
        Func<Task<TResult>> uint64Handler)
    {
        // The selected handler's task is awaited inside the switch arm, so any exception it throws
        // surfaces from this call. For example, Int16 runs int16Handler and nothing else.
        return type switch
        {
            ImValueType.Float32 => await float32Handler(),
            ImValueType.Float64 => await float64Handler(),
            ImValueType.Int8 => await int8Handler(),
            ImValueType.Int16 => await int16Handler(),
            ImValueType.Int32 => await int32Handler(),
            ImValueType.Int64 => await int64Handler(),
            ImValueType.Uint8 => await uint8Handler(),
            ImValueType.Uint16 => await uint16Handler(),
            ImValueType.Uint32 => await uint32Handler(),
            ImValueType.Uint64 => await uint64Handler(),
            _ => throw new NotSupportedException($"Type {type} not supported")
        };
    }

    /// <summary>
    /// Dispatch to the appropriate handler based on ImValueType (non-async)
    /// </summary>
    public static TResult Dispatch<TResult>(
        ImValueType type,
        Func<TResult> float32Handler,
        Func<TResult> float64Handler,
        Func<TResult> int8Handler,
        Func<TResult> int16Handler,
        Func<TResult> int32Handler,
        Func<TResult> int64Handler,
        Func<TResult> uint8Handler,
        Func<TResult> uint16Handler,
        Func<TResult> uint32Handler,
        Func<TResult> uint64Handler)
    {
        // Same mapping as DispatchAsync, returning the handler's value directly. A Quantized8
        // type, for instance, throws rather than falling back to int8Handler.
        return type switch
        {
            ImValueType.Float32 => float32Handler(),
            ImValueType.Float64 => float64Handler(),
            ImValueType.Int8 => int8Handler(),
            ImValueType.Int16 => int16Handler(),
            ImValueType.Int32 => int32Handler(),
            ImValueType.Int64 => int64Handler(),
            ImValueType.Uint8 => uint8Handler(),
            ImValueType.Uint16 => uint16Handler(),
            ImValueType.Uint32 => uint32Handler(),
            ImValueType.Uint64 => uint64Handler(),
            _ => throw new NotSupportedException($"Type {type} not supported")
        };
    }
}
